/*
 * Turns one use press on a zipline into sending the whole held stack. Prefix records the held
 * count and item id before the game's OnActivateZipLine runs. Postfix counts a send only if that
 * count fell by exactly one, then starts or continues a burst and arms the StackTicker with
 * NextAt. The ticker calls SendNext, which calls OnActivateZipLine again, so the same
 * Prefix/Postfix pair judges every later send. Finish ends the burst, writes the log line and
 * shows the HUD message. All of this shares the static fields below.
 */
using System;
using BelneTro.SotfCommon;
using BepInEx.Logging;
using HarmonyLib;
using Sons.Gameplay.ZipLines;
using TheForest.Items.Special;
using TheForest.Utils;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization.Settings;
using ZiplineTweaks.Logic;

namespace ZiplineTweaks.Patches;

/// <summary>
/// One press of use sends every held item, one after another, instead of one
/// per press. A send counts only if the held count dropped by one. The next
/// sends run from a ticker, spaced so the items don't knock each other off
/// the line.
/// </summary>
[HarmonyPatch(typeof(ZipLineController), nameof(ZipLineController.OnActivateZipLine))]
internal static class StackSender
{
    /// <summary>
    /// Set by Plugin.Load. It stays disabled except while a next send is waiting, so its Update
    /// only runs during a burst.
    /// </summary>
    internal static StackTicker Ticker = null!;

    /// <summary>
    /// Snapshot taken by Prefix and read by the Postfix of the same call: count 0 and id -1 when
    /// nothing is held.
    /// </summary>
    private static int _countBefore;
    private static int _idBefore;

    /// <summary>
    /// Burst state: _line and _itemId tie the burst to one line and one item, _sent counts the
    /// sends confirmed so far (the first press included), and _delay is worked out once when the
    /// burst starts.
    /// </summary>
    private static bool _bursting;
    private static ZipLineController _line = null!;
    private static int _itemId;
    private static int _sent;
    private static float _delay;

    /// <summary>
    /// Time.time at or after which StackTicker.Update calls SendNext.
    /// </summary>
    internal static float NextAt;

    /// <summary>
    /// Gives null when there is no inventory or no held-only controller.
    /// </summary>
    private static HeldOnlyItemController? Held()
    {
        var inventory = LocalPlayer.Inventory;
        return inventory == null ? null : inventory.HeldOnlyItemController?.TryCast<HeldOnlyItemController>();
    }

    private static void Prefix()
    {
        var held = Held();
        _countBefore = held == null ? 0 : held._heldCount;
        _idBefore = held == null ? -1 : held._heldItemId;
    }

    private static void Postfix(ZipLineController __instance)
    {
        // Nothing was held before the press, so the game had nothing to send.
        if (_countBefore <= 0) return;
        var held = Held();
        var after = held == null ? 0 : held._heldCount;
        // Anything but exactly one fewer counts as no send, for example 5 -> 5 when the game
        // refused.
        if (after != _countBefore - 1)
        {
            if (_bursting)
            {
                Finish("the game did not send the next item (ground too close, or the item cannot leave the hands)");
                return;
            }
            ModLog.Trace($"Zipline stack: the game sent no held item on this press (held {_countBefore} -> {after}): nothing more to send.");
            return;                                    // the game did not send one
        }
        if (_bursting)
        {
            // A press on another line, or with another item, while a burst is running ends the old
            // burst; this press did send one, so the block below starts a new burst for it.
            if (_line != __instance || _itemId != _idBefore)
                Finish("another line or item was used");
        }

        if (!_bursting)
        {
            // after <= 0 means the press sent the last item, so there is nothing left to burst.
            if (!Plugin.Enabled.Value || !Plugin.SendWholeStack.Value || after <= 0)
            {
                if (after > 0)
                    ModLog.Trace($"Zipline stack: {after} held item(s) kept, one per press as in the game ({(Plugin.Enabled.Value ? "SendWholeHeldStack off" : "mod turned off")}).");
                return;
            }
            _bursting = true;
            _line = __instance;
            _itemId = _idBefore;
            _sent = 0;
            _delay = Delay(__instance, held!);
        }

        // Example: holding 4, the first press leaves 3, so _sent is 1 and the next send is
        // scheduled; three SendNext calls bring _sent to 4 and after to 0, then Finish(null).
        _sent++;
        if (after > 0 && held!._heldItemId == _itemId)      // same item still in hand: send the next
        {
            NextAt = Time.time + _delay;
            Ticker.enabled = true;
        }
        else
        {
            // A null reason means the stack was emptied normally.
            Finish(after > 0 ? "the item in your hands changed" : null);
        }
    }

    /// <summary>Seconds between two sends of this line's item, from the held
    /// item's own measured size (its held model at send time) and the game's
    /// own clear distance, or HeldStackSpacing if set.</summary>
    private static float Delay(ZipLineController line, HeldOnlyItemController held)
    {
        var prefab = line._ziplineHookAsset;
        // A delay of 0 makes SendNext fire on the ticker's next Update.
        if (prefab == null)
        {
            ModLog.Once("nohook", "Zipline: the line has no hook prefab, held items are sent one per frame.", LogLevel.Warning);
            return 0f;
        }

        var clear = prefab._itemGroundClearance + prefab._itemCollisionRadius;
        var model = 0f;
        // Size of the held model is the longest edge of any renderer's bounds under it, inactive
        // ones included; bounds of 0.4 x 0.4 x 3 give 3.
        var go = held.GetCurrentHeldGo();
        if (go != null)
            foreach (var r in go.GetComponentsInChildren<Renderer>(true))
            {
                var size = r.bounds.size;
                model = Math.Max(model, Math.Max(size.x, Math.Max(size.y, size.z)));
            }

        // A positive HeldStackSpacing replaces the automatic gap of clear distance plus model
        // size.
        var spacing = Plugin.StackSpacing.Value > 0 ? Plugin.StackSpacing.Value : clear + model;
        var pullFactor = Plugin.Enabled.Value ? Speeds.Scaled(1f, Plugin.Acceleration.Value) : 1f;
        // Pull is the hook's force per physics step, scaled by the same multiplier HookTuner uses.
        // On a client the factor is capped at 1.
        var pull = prefab._accelerationForce * Time.fixedDeltaTime * (BoltNetwork.isClient ? Math.Min(1f, pullFactor) : pullFactor);
        var delay = Speeds.SendDelay(spacing, pull);
        ModLog.Trace($"Zipline stack: item {_itemId}, {held._heldCount} left, gap {spacing:0.00} m (game reach {clear:0.00} m + held model {model:0.00} m), pull {pull:0.00} m/s², {delay:0.00} s apart.");
        return delay;
    }

    /// <summary>Called by the ticker once the delay after the last send is
    /// over.</summary>
    internal static void SendNext()
    {
        // Disabled first so the ticker does not fire again next frame; Postfix turns it back on if
        // this send is confirmed.
        Ticker.enabled = false;
        var held = Held();
        if (_line == null) { Finish("the zipline is gone"); return; }
        if (!Plugin.Enabled.Value || !Plugin.SendWholeStack.Value) { Finish("turned off in the settings"); return; }
        if (held == null || held._heldCount <= 0 || held._heldItemId != _itemId)
        { Finish("the held items were dropped, used or swapped meanwhile"); return; }

        try
        {
            // Goes through the patched method, so Prefix and Postfix run again and decide whether
            // another send follows.
            _line.OnActivateZipLine(new InputAction.CallbackContext());
        }
        catch (Exception e)
        {
            Finish("error: " + e.Message);
        }
    }

    private static void Finish(string? why)
    {
        // Null-checked because Finish can run before Plugin.Load has set Ticker.
        if (Ticker != null) Ticker.enabled = false;
        if (!_bursting) return;
        _bursting = false;
        _line = null!;
        // Written to Plugin.Logger directly, so it appears even with FullLogging off.
        Plugin.Logger.LogInfo($"Zipline stack: {_sent} held item(s) (id {_itemId}) sent one after another" + (why == null ? "." : $"; stopped: {why}."));
        // The on-screen message needs at least two sends and a positive MessageSeconds.
        if (_sent < 2 || Plugin.MessageSeconds.Value <= 0f) return;
        var message = Plugin.StackSentMessage.Value;
        if (string.IsNullOrEmpty(message))
            message = Texts.Get(LocalizationSettings.SelectedLocale?.Identifier.Code, "StackSent");
        var hud = HudGui._instance;
        if (hud == null)
        {
            ModLog.Once("nohud", "Zipline stack: the game's message line (HudGui) was not found: no on-screen message.", LogLevel.Warning);
            return;
        }
        try
        {
            // {0} becomes the count of items sent. A failure here is only logged, because the
            // burst has already ended.
            hud.DisplayGeneralMessage(message.Replace("{0}", _sent.ToString()), Plugin.MessageSeconds.Value, null!);
        }
        catch (Exception e)
        {
            Plugin.Logger.LogWarning($"Zipline stack: game message line failed: {e.Message}");
        }
    }
}
