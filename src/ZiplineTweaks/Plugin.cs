/*
 * Entry point: Load binds every config entry, runs a one-off migration of AccelerationMultiplier,
 * starts ModLog, patches HookTuner, HookBrake and StackSender with Harmony, and builds a hidden,
 * persistent GameObject that carries the StackTicker. The order matters: the patched methods read
 * Plugin's entries and call ModLog, so both must be set before PatchAll. The patch classes read
 * each entry's Value on every call and do not keep a copy.
 */
using System.IO;
using BelneTro.SotfCommon;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;
using HarmonyLib;
using Il2CppInterop.Runtime.Injection;
using UnityEngine;
using ZiplineTweaks.Logic;
using ZiplineTweaks.Patches;

namespace ZiplineTweaks;

/// <summary>
/// Zipline tweaks: on each ride the hook's top speed and pull are set from the
/// game's own values times the configured multipliers, and riders on other
/// ziplines pass through it (HookTuner). Every update the speed is capped near
/// the end of the line and follows the move forward/back keys of your own ride
/// (HookBrake). One press of use on a zipline sends every held item, one after
/// another (StackSender), spaced so they don't knock each other off.
/// </summary>
[BepInPlugin("galteno.sotf.ziplinetweaks", "ZiplineTweaks", Version)]
public class Plugin : BasePlugin
{
    /// <summary>
    /// The version given to BepInEx in the BepInPlugin attribute, and shown in the load message.
    /// </summary>
    internal const string Version = "0.1.6";

    /// <summary>
    /// Taken from BasePlugin.Log in Load. StackSender logs through it directly, bypassing ModLog's
    /// FullLogging gate.
    /// </summary>
    internal static ManualLogSource Logger = null!;

    /// <summary>
    /// All are null until Load binds them, so no patched method may run before Load.
    /// </summary>
    internal static ConfigEntry<bool> Enabled = null!;
    internal static ConfigEntry<float> PlayerMaxSpeed = null!;
    internal static ConfigEntry<float> ItemMaxSpeed = null!;
    internal static ConfigEntry<float> Acceleration = null!;
    internal static ConfigEntry<bool> PassThroughRiders = null!;
    internal static ConfigEntry<bool> SlowDown = null!;
    internal static ConfigEntry<float> SlowDownDistance = null!;
    internal static ConfigEntry<bool> SpeedKeys = null!;
    internal static ConfigEntry<float> HoldForward = null!;
    internal static ConfigEntry<float> HoldBack = null!;
    internal static ConfigEntry<bool> SendWholeStack = null!;
    internal static ConfigEntry<float> StackSpacing = null!;
    internal static ConfigEntry<string> StackSentMessage = null!;
    internal static ConfigEntry<float> MessageSeconds = null!;
    internal static ConfigEntry<bool> FullLogging = null!;

    public override void Load()
    {
        // Set first, because the migration below logs through it.
        Logger = Log;
        Speeds.SelfCheck();
        Texts.SelfCheck();
        // Most zipline entries carry the "HostDecides" tag in their ConfigDescription. SpeedKeys,
        // SendWholeHeldStack, HeldStackSpacing, the Texts entries and FullLogging are bound with a
        // plain description string and no tag.
        Enabled = Config.Bind("General", "Enabled", true,
            new ConfigDescription(
                "True = ziplines use the settings below. False = the game's own zipline speed.",
                null,
                "HostDecides"));
        // The description's numbers follow from the game's 15 m/s: 3 x 15 = 45 m/s. A value of 0
        // or less is reported once by HookTuner.Warn through Speeds.IsUsable.
        PlayerMaxSpeed = Config.Bind("Zipline", "PlayerMaxSpeedMultiplier", 3f,
            new ConfigDescription(
                "Top speed of a player on a zipline, times the game's (game: 15 m/s, about 54 km/h). " +
                "Default 3 (45 m/s). Takes effect on the next ride. " +
                "Advised: 1 to 5 (faster may overshoot the end of the line). 0 or less = game speed.",
                null,
                "HostDecides"));
        // Bound before the migration below, which reads and may rewrite it.
        Acceleration = Config.Bind("Zipline", "AccelerationMultiplier", 3f,
            new ConfigDescription(
                "How hard the zipline pulls, times the game's. The game pulls gently (about 3 m/s²: " +
                "5 s and about 40 m of line to reach its 15 m/s), so a higher top speed needs a " +
                "stronger pull to be reached. Default 3 (top speed reached in about 5 s, as in the " +
                "game). Advised: 1 to 10. 0 or less = game value.",
                null,
                "HostDecides"));
        // migrazione default: l'AccelerationMultiplier di default e' stato
        // portato da 1 a 3 (v0.1.1); chi ha gia' il cfg con 1 e non ha mai
        // applicato la correzione la prende, una volta sola (marcatore nella
        // cartella config). Chi ha impostato un valore diverso lo tiene.
        var migration = Path.Combine(Paths.ConfigPath, "galteno.sotf.ziplinetweaks.acceleration-0.1.1.done");
        // The marker file in the BepInEx config folder makes this block run at most once per
        // config folder.
        if (!File.Exists(migration))
        {
            // An exact float comparison: any value other than 1 is left alone, and so is a 1 set
            // on purpose after the marker exists.
            if (Acceleration.Value == 1f)
            {
                Acceleration.Value = 3f;
                Logger.LogInfo("Zipline/AccelerationMultiplier was the old default 1: set to the new default 3 (once only).");
            }
            // The marker is written whether or not the value was changed, so the check never
            // repeats.
            File.WriteAllText(migration,
                "AccelerationMultiplier default 1 -> 3 migrated once (see NOTES).");
        }
        ItemMaxSpeed = Config.Bind("Zipline", "ItemMaxSpeedMultiplier", 1f,
            new ConfigDescription(
                "Top speed of logs and stones sent down a zipline, times the game's (game: 15 m/s). " +
                "Default 1 (unchanged). Advised: 1 to 3 (items stop 1 m before the end, faster ones " +
                "may overshoot). 0 or less = game speed.",
                null,
                "HostDecides"));
        PassThroughRiders = Config.Bind("Zipline", "PassThroughOtherRiders", true,
            new ConfigDescription(
                "True = logs, stones and players on ziplines no longer knock each other off the line, " +
                "so you can send items one after another. Trees, ground and buildings still stop them. " +
                "False = the game's behaviour. Default true. Takes effect on the next ride.",
                null,
                "HostDecides"));
        SlowDown = Config.Bind("Zipline", "SlowDownBeforeEnd", true,
            new ConfigDescription(
                "True = near the end of a line you slow down smoothly, so you reach the end at the " +
                "game's own top speed (15 m/s) instead of full speed. You never arrive slower than " +
                "in the game. False = full speed until the end. Default true.",
                null,
                "HostDecides"));
        // HookBrake reads this every frame as the braking length. HookTuner only warns about it
        // when SlowDownBeforeEnd is on.
        SlowDownDistance = Config.Bind("Zipline", "SlowDownDistance", 30f,
            new ConfigDescription(
                "Metres of line over which you slow down from top speed, counted back from where the " +
                "game lets go of you (3 m before the end; items 1 m). Shorter = harder braking. Slower " +
                "riders start braking later on their own. Default 30. Advised: 10 to 60. " +
                "0 or less = no slowing down.",
                null,
                "HostDecides"));
        // HookBrake applies these keys only when the rider is a player and the hook's target and
        // the local player are one inside the other.
        SpeedKeys = Config.Bind("Zipline", "SpeedKeys", true,
            "True = while riding a zipline, hold the game's move forward key to go faster and move " +
            "back to slow down (your own key bindings, gamepad stick too). False = those keys do " +
            "nothing on a zipline, as in the game. Default true.");
        HoldForward = Config.Bind("Zipline", "HoldForwardMultiplier", 1.5f,
            new ConfigDescription(
                "While you hold move forward: your top speed and pull, times their normal values. " +
                "Default 1.5 (45 -> 67.5 m/s). Advised: 1 to 3. You still slow down before the end. " +
                "0 or less = no change.",
                null,
                "HostDecides"));
        // Scales the game's top speed, not the configured one: 0.5 x 15 = 7.5 m/s, applied as a
        // cap below whatever HookBrake would otherwise allow.
        HoldBack = Config.Bind("Zipline", "HoldBackSpeedMultiplier", 0.5f,
            new ConfigDescription(
                "While you hold move back: your top speed, times the game's (15 m/s). Default 0.5 " +
                "(7.5 m/s). Advised: 0.2 to 1. The speed comes down as smoothly as before the end of " +
                "the line. 0 or less = the game's speed.",
                null,
                "HostDecides"));
        SendWholeStack = Config.Bind("Zipline", "SendWholeHeldStack", true,
            "True = one press of use on a zipline while carrying logs, planks or stones sends all " +
            "of them, one after another, as if you had pressed once per item (your bag is never " +
            "touched). False = one item per press, as in the game. Default true.");
        // With 0 or less, StackSender.Delay uses the hook prefab's clearance plus collision
        // radius, plus the longest edge of the held model.
        StackSpacing = Config.Bind("Zipline", "HeldStackSpacing", 0f,
            "Metres of line between two items sent by one press, before the next one leaves. 0 or " +
            "less = automatic: the game's own distance at which an item gets knocked off by the one " +
            "ahead (0.95 m) plus the size of the item you carry. Default 0. Advised: 0, or 1 to 10.");
        StackSentMessage = Config.Bind("Texts", "StackSentMessage", "",
            "On-screen message after one press sent several items; {0} = how many. Empty = automatic, " +
            "in the game's language.");
        MessageSeconds = Config.Bind("Texts", "MessageSeconds", 4f,
            "Seconds the on-screen message stays. Default 4. Advised: 2 to 8. 0 or less = no message.");
        // ModLog reads this entry's Value on every call, so Trace and Changed follow it without a
        // restart.
        FullLogging = Config.Bind("Debug", "FullLogging", false,
            "True = the BepInEx log gets every step useful to diagnose a problem (each ride: speeds set, " +
            "riders made to pass through, where braking starts, speed keys, spacing of held items sent " +
            "together). False = only loading, version and errors.");
        // Must come before PatchAll, since every patch class calls ModLog, which dereferences
        // these two.
        ModLog.Init(Logger, FullLogging);

        // Each PatchAll call takes one class whose HarmonyPatch attribute names its target method.
        var harmony = new Harmony("galteno.sotf.ziplinetweaks");
        harmony.PatchAll(typeof(HookTuner));
        harmony.PatchAll(typeof(HookBrake));
        harmony.PatchAll(typeof(StackSender));
        // The MonoBehaviour subclass must be registered with Il2Cpp before AddComponent can create
        // it.
        ClassInjector.RegisterTypeInIl2Cpp<StackTicker>();
        var host = new GameObject("ZiplineTweaks");
        // Keeps the host, and so the ticker, alive across scene loads; the hide flags keep it out
        // of the hierarchy and out of saving.
        UnityEngine.Object.DontDestroyOnLoad(host);
        host.hideFlags = HideFlags.HideAndDontSave;
        StackSender.Ticker = host.AddComponent<StackTicker>();
        // NextAt starts at 0, so an enabled ticker would call SendNext on its very first frame; it
        // stays off until StackSender.Postfix schedules a send.
        StackSender.Ticker.enabled = false;
        Logger.LogInfo($"ZiplineTweaks {Version} loaded.");
    }
}
