using System.Collections.Generic;
using BelneTro.SotfCommon;
using BepInEx.Logging;
using HarmonyLib;
using Sons.Gameplay.ZipLines;
using UnityEngine;
using ZiplineTweaks.Logic;

namespace ZiplineTweaks.Patches;

/// <summary>
/// Sets the hook's top speed and pull before the game's Initialize runs
/// (Prefix), then lets this rider and the riders on other ziplines pass
/// through each other (Postfix).
/// </summary>
[HarmonyPatch(typeof(ZiplineHook), nameof(ZiplineHook.Initialize))]
internal static class HookTuner
{
    /// <summary>The game's top speed, kept from its first value (it never
    /// changes at runtime) so the brake always has a number to cap from.</summary>
    internal static float GameMaxSpeed = -1f;

    /// <summary>The game never changes _accelerationForce at runtime either,
    /// so kept from its first value: the brake scales the pull from it.</summary>
    internal static float GameAcceleration;

    // hooks ridden so far, each with its own rider colliders: a new hook and
    // the earlier ones get each other's colliders, so both ways round apply.
    // Destroyed hooks come off the list.
    private static readonly List<(ZiplineHook Hook, Collider[] Extra)> Riding = new();

    private static void Prefix(ZiplineHook __instance, bool riderIsAPlayer)
    {
        if (!Plugin.Enabled.Value)
        {
            ModLog.Trace($"Zipline ride ({(riderIsAPlayer ? "player" : "item")}): mod turned off (General/Enabled), the game's speeds.");
            return;
        }
        // The mark is cleared by hook pointer, so a hook that is ridden again logs its braking
        // point again.
        HookBrake.BrakeLogged.Remove(__instance.Pointer);

        // -1 means not captured yet. The capture happens before this Prefix writes scaled values.
        // Otherwise a later ride would scale an already scaled value, for example 15 × 3 = 45,
        // then 45 × 3 = 135.
        if (GameMaxSpeed < 0f)
        {
            GameMaxSpeed = __instance._maxVelocity;
            GameAcceleration = __instance._accelerationForce;
        }

        var requestedSpeed = riderIsAPlayer ? Plugin.PlayerMaxSpeed.Value : Plugin.ItemMaxSpeed.Value;
        Warn(requestedSpeed,
            riderIsAPlayer ? "PlayerMaxSpeedMultiplier" : "ItemMaxSpeedMultiplier");
        Warn(Plugin.Acceleration.Value, "AccelerationMultiplier");
        if (Plugin.SlowDown.Value) Warn(Plugin.SlowDownDistance.Value, "SlowDownDistance", "no slowing down");

        __instance._maxVelocity = Speeds.Scaled(GameMaxSpeed, requestedSpeed);
        __instance._accelerationForce = Speeds.Scaled(GameAcceleration, Plugin.Acceleration.Value);
        ModLog.Trace(
            $"Zipline ride ({(riderIsAPlayer ? "player" : "item")}): max speed {__instance._maxVelocity} m/s (game {GameMaxSpeed}), " +
            $"acceleration {__instance._accelerationForce} (game {GameAcceleration}), " +
            $"slowing down before the end {(Plugin.SlowDown.Value ? $"over {Plugin.SlowDownDistance.Value} m" : "off")}.");
    }

    private static void Postfix(ZiplineHook __instance)
    {
        // Pruning runs even when the mod is off, so the list never holds destroyed hooks, nor this
        // hook's entry from an earlier ride. Unity's == null is true for a destroyed object.
        Riding.RemoveAll(r => r.Hook == null || r.Hook == __instance);
        if (!Plugin.Enabled.Value) return;
        if (!Plugin.PassThroughRiders.Value)
        {
            ModLog.Trace("Zipline ride: riders knock each other off as in the game (PassThroughOtherRiders off).");
            return;
        }
        var own = __instance._riderColliders;
        if (own == null)
        {
            ModLog.Once("noriders", "Zipline ride: the hook has no rider collider list, riders will knock each other off as in the game.", LogLevel.Warning);
            return;
        }

        // This rider's colliders are copied before any others are added. That way `mine` holds
        // only this rider's colliders, and the other hooks get only those.
        var mine = new Collider[own.Count];
        for (var i = 0; i < mine.Length; i++) mine[i] = own[i];

        foreach (var (other, theirs) in Riding)
        {
            foreach (var collider in theirs)
            {
                if (collider != null) own.Add(collider);
            }

            var theirOwn = other._riderColliders;
            if (theirOwn != null)
            {
                foreach (var collider in mine)
                {
                    // A hook ridden again would otherwise hand its colliders to the others twice.
                    if (collider != null && !theirOwn.Contains(collider)) theirOwn.Add(collider);
                }
            }
        }

        ModLog.Trace($"Zipline ride: passes through {Riding.Count} other rider(s) on ziplines.");
        // The hook is added after the loop, so it is never paired with itself.
        Riding.Add((__instance, mine));
    }

    /// <summary>Avvertenza per un valore non sopra 0, una volta sola per
    /// sessione (Initialize arriva a ogni corsa).</summary>
    private static void Warn(float multiplier, string key, string fallback = "the game's value is used")
    {
        // The key includes the value, so each different value below the limit warns once.
        if (!Speeds.IsUsable(multiplier))
            ModLog.Once($"{key}={multiplier}", $"[Zipline] {key} = {multiplier} is not above 0: {fallback}.", LogLevel.Warning);
    }
}
