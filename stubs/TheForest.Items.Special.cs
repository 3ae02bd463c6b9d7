// Stand-in for the game's held-only items (logs, planks, stones), which are not rebuilt here.
using UnityEngine;

namespace TheForest.Items.Special;

public class HeldOnlyItemController : MonoBehaviour
{
    public int _heldCount;
    public int _heldItemId;

    /// <summary>The held model; the host part makes it.</summary>
    public GameObject? _heldGo;

    public GameObject? GetCurrentHeldGo() => _heldGo;
}
