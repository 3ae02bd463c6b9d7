using System;
using System.Collections.Generic;
using BelneTro.SotfCommon;
using HarmonyLib;
using Sons.Gameplay.ZipLines;
using Sons.Input;
using TheForest.Utils;
using UnityEngine;
using ZiplineTweaks.Logic;

namespace ZiplineTweaks.Patches;

/// <summary>
/// Each update of a hook with a destination on this machine: sets its top
/// speed and pull from the settings, follows the rider's move forward/back
/// keys on your own ride, and caps the speed near the end of the line, eased
/// so it comes down smoothly.
/// </summary>
[HarmonyPatch(typeof(ZiplineHook), nameof(ZiplineHook.LateUpdate))]
internal static class HookBrake
{
    /// <summary>
    /// The last key direction seen on your own ride, shared by all hooks. It is used only to log
    /// changes.
    /// </summary>
    private static int _held;

    private static void Prefix(ZiplineHook __instance)
    {
        // No hook has been initialized with the mod on yet, so there is no game speed to scale
        // from.
        if (HookTuner.GameMaxSpeed < 0f) return;
        if (!Plugin.Enabled.Value) return;
        var destination = __instance.DestinationAnchor;
        if (destination == null)
        {
            // Gancio di un altro giocatore: copiato in rete, non ha modo di
            // vedere la destinazione e quindi niente freno
            if (ModLog.Full && ModLog.Changed(__instance.GetInstanceID(), "copy", 1))
                ModLog.Trace("Zipline hook: another player's ride seen here (no destination on this machine): left to the game.");
            return;
        }

        var player = __instance._riderIsAPlayer;
        var gameSpeed = HookTuner.GameMaxSpeed;
        var speed = Speeds.Scaled(gameSpeed, player ? Plugin.PlayerMaxSpeed.Value : Plugin.ItemMaxSpeed.Value);
        var acceleration = Speeds.Scaled(HookTuner.GameAcceleration, Plugin.Acceleration.Value);

        // your own keys, on your own ride only: the rider must be a player
        // and the hook's target and the local player must be one inside the
        // other, so items and other people's rides don't follow your keys.
        var hookTarget = __instance._hookTarget;
        var localPlayer = LocalPlayer.Transform;
        var mine = player && Plugin.SpeedKeys.Value
                   && hookTarget != null && localPlayer != null
                   && (hookTarget.IsChildOf(localPlayer) || localPlayer.IsChildOf(hookTarget));
        if (player && ModLog.Full && ModLog.Changed(__instance.GetInstanceID(), "keys", mine ? 1 : 0))
            ModLog.Trace($"Zipline ride (player): speed keys {(mine ? "on" : Plugin.SpeedKeys.Value ? "off: not your own ride" : "off (SpeedKeys setting)")}.");
        // Math.Sign makes any stick tilt count as a full press: -1, 0 or 1.
        var held = mine ? Math.Sign(InputSystem.GetAxis(InputSystem.Actions.Vertical)) : 0;
        if (held > 0)
        {
            var factor = Plugin.HoldForward.Value;
            speed = Speeds.Scaled(speed, factor);
            acceleration = Speeds.Scaled(acceleration, factor);
        }

        var result = speed;
        if (Plugin.SlowDown.Value)
        {
            // This is the distance left to the point where the game lets go of the rider. It can
            // be negative past that point.
            var distance = Vector3.Distance(__instance.transform.position, destination.transform.position)
                           - (player
                               ? __instance._playerEvacuationDistanceToDestination
                               : __instance._itemEvacuationDistanceToDestination);
            result = Speeds.BrakeCap(speed, gameSpeed, distance, Plugin.SlowDownDistance.Value);
            // Add returns false after the first time, so braking is logged once per ride.
            // HookTuner's Prefix clears the mark.
            if (result < speed && BrakeLogged.Add(__instance.Pointer))
                ModLog.Trace(
                    $"Zipline ride ({(player ? "player" : "item")}): slowing down {distance:0.0} m before the end " +
                    $"at {__instance.GetVelocity().magnitude:0.0} m/s, to {gameSpeed} m/s at the end.");
        }

        // Applied after the end-of-line cap, so the lower of the two wins. Example: 15 × 0.5 = 7.5
        // m/s.
        if (held < 0) result = Math.Min(result, Speeds.Scaled(gameSpeed, Plugin.HoldBack.Value));
        if (mine && held != _held)
        {
            _held = held;
            ModLog.Trace($"Zipline ride: {(held > 0 ? "speeding up" : held < 0 ? "slowing down" : "speed keys released")}, top {result} m/s.");
        }

        var braking = Speeds.Deceleration(speed, gameSpeed, Plugin.SlowDownDistance.Value);
        // Rewritten every update, so setting changes apply mid-ride and override the values set in
        // Initialize.
        __instance._maxVelocity = Speeds.Eased(result, __instance.GetVelocity().magnitude, braking, Time.deltaTime);
        // Reset every update, so letting go of forward brings the normal pull back.
        __instance._accelerationForce = acceleration;
    }

    /// <summary>Hook gia' avvertiti del rallentamento nella corsa corrente
    /// (il log dice quando si inizia a frenare, non ogni frame successivo).</summary>
    internal static readonly HashSet<nint> BrakeLogged = new();
}
