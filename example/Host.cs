using Sons.Gameplay.ZipLines;
using TheForest.Items.Special;
using TheForest.Utils;
using UnityEngine;

namespace ZiplineTweaks.Example;

/// <summary>
/// What BepInEx and the game do around the plug-in, and no more: the loader's call to Load, a
/// scene with the local player and a line, and the frames.
/// </summary>
public static class Host
{
    public const float Frame = 1f / 60f;

    public static Transform Player = null!;
    public static HeldOnlyItemController Held = null!;
    private static ZiplineHook _hookAsset = null!;

    /// <summary>As BepInEx's loader, once a process, then the game's scene.</summary>
    public static void Load()
    {
        if (_hookAsset != null) return;
        new Plugin().Load();
        var player = new GameObject("Player");
        player.AddComponent<Collider>();
        Player = LocalPlayer.Transform = player.transform;
        LocalPlayer.Inventory = player.AddComponent<PlayerInventory>();
        Held = LocalPlayer.Inventory.HeldOnlyItemController = player.AddComponent<HeldOnlyItemController>();
        // A log in the hands is about 3 m long.
        Held._heldGo = new GameObject("Held log");
        Held._heldGo.transform.parent = Player;
        Held._heldGo.AddComponent<Renderer>().bounds = new Bounds { size = new Vector3(0.5f, 0.5f, 3f) };
        HudGui._instance = new GameObject("Hud").AddComponent<HudGui>();
        // The game's hook prefab: an asset, not in play, so it gets no updates.
        _hookAsset = new GameObject("ZiplineHook").AddComponent<ZiplineHook>();
        _hookAsset.enabled = false;
    }

    /// <summary>A zipline from the origin, <paramref name="length"/> metres long.</summary>
    public static ZipLineController Line(float length)
    {
        var line = new GameObject("ZipLine").AddComponent<ZipLineController>();
        line._ziplineHookAsset = _hookAsset;
        line._destinationAnchor = new GameObject("ZipLine end").transform;
        line._destinationAnchor.position = new Vector3(0f, 0f, length);
        return line;
    }

    /// <summary>A ride starts as the game starts it; a null line is another player's ride copied over the network.</summary>
    public static ZiplineHook Ride(ZipLineController? line, Transform rider, bool riderIsAPlayer)
    {
        var hook = Object.Instantiate(_hookAsset);
        hook.DestinationAnchor = line?._destinationAnchor;
        rider.position = hook.transform.position = line == null ? default : line.transform.position;
        hook.Initialize(rider, riderIsAPlayer);
        return hook;
    }

    /// <summary>Another rider with a collider of its own.</summary>
    public static Transform Rider(string name)
    {
        var rider = new GameObject(name);
        rider.AddComponent<Collider>();
        return rider.transform;
    }

    public static void Step() => PlayerLoop.Step(Frame);
}
