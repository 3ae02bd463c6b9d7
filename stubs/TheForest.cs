// Stand-in for the game's local player and held items, which are not rebuilt here; the host
// part fills them in.
using UnityEngine;
using TheForest.Items.Special;

namespace TheForest.Utils;

public static class LocalPlayer
{
    public static PlayerInventory? Inventory;
    public static Transform? Transform;
}

public class PlayerInventory : MonoBehaviour
{
    public HeldOnlyItemController HeldOnlyItemController = null!;
}
