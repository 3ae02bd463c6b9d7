/*
 * Loads the plug-in, rides your player down a line of the given length and prints the speed at
 * each 10 m mark. It then fills the hands with a stack, presses use once, and prints when each
 * item leaves and how many rider colliders the items' hooks hold.
 */
using System;
using System.Globalization;
using System.Linq;
using Sons.Gameplay.ZipLines;
using Sons.Input;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization.Settings;

namespace ZiplineTweaks.Example;

/// <summary>
/// Loads the plug-in, rides a zipline and sends a held stack down it, and prints what happens.
/// Options: --locale CODE (en), --length METRES (200), --keys none|forward|back (none), --held N (5).
/// </summary>
internal static class Program
{
    private static int Main(string[] args)
    {
        // Returns the argument after the first occurrence of name. A flag that is absent, or last
        // on the command line, gives fallback.
        string Option(string name, string fallback)
        {
            var at = Array.IndexOf(args, name);
            return at >= 0 && at + 1 < args.Length ? args[at + 1] : fallback;
        }

        var length = float.Parse(Option("--length", "200"), CultureInfo.InvariantCulture);
        var keys = Option("--keys", "none");
        var heldCount = int.Parse(Option("--held", "5"));
        Host.Load();
        LocalizationSettings.SelectedLocale = Locale.CreateLocale(Option("--locale", "en"));

        Host.Ride(null, Host.Rider("Other player"), true);
        var line = Host.Line(length);
        // Forward sets the vertical axis to 1 and back sets it to -1; any other --keys value
        // leaves it at 0.
        InputSystem.Actions.Vertical.Value = keys == "forward" ? 1f : keys == "back" ? -1f : 0f;
        Console.WriteLine($"Your ride down {length} m of line, move keys: {keys}");
        var hook = Host.Ride(line, Host.Player, true);
        var (at, speed, mark) = (0f, 0f, 10f);
        // hook is never reassigned, so the loop ends only when the hook itself compares equal to
        // null as the ride ends.
        while (hook != null)
        {
            Host.Step();
            at = Host.Player.position.z;
            speed = hook.GetVelocity().magnitude;
            // Prints every 10 m mark passed during the last step, so a step from 19.8 to 31.2 m
            // prints both 20 and 30 with the same speed.
            for (; at >= mark; mark += 10f) Console.WriteLine($"  {mark,5:0} m  {speed,5:0.0} m/s");
        }
        Console.WriteLine($"  the game lets go at {at:0.0} m, at {speed:0.0} m/s");
        // Cleared so that the stack send below runs with no move key held.
        InputSystem.Actions.Vertical.Value = 0f;

        Console.WriteLine($"One press of use with {heldCount} logs in the hands:");
        (Host.Held._heldItemId, Host.Held._heldCount) = (7, heldCount);
        var start = Time.time;
        var lastSend = start;
        var before = heldCount;
        line.OnActivateZipLine(new InputAction.CallbackContext());
        // The burst has ended once the hands are empty, or nothing left them for 5 s.
        while (true)
        {
            // Prints one line for each item that left since the last check and restarts the 5 s
            // wait from the current time.
            for (; before > Host.Held._heldCount; before--, lastSend = Time.time)
                Console.WriteLine($"  item {heldCount - before + 1} left at {Time.time - start:0.00} s");
            if (Host.Held._heldCount == 0 || Time.time - lastSend > 5f) break;
            Host.Step();
        }
        // Enabled hooks whose rider is not a player belong to sent items still riding the line.
        var items = UnityEngine.Object.FindObjectsOfType<ZiplineHook>().Where(h => h.enabled && !h._riderIsAPlayer).ToArray();
        for (var i = 0; i < items.Length; i++)
            Console.WriteLine($"  item {i + 1}'s hook, still on the line, holds {items[i]._riderColliders.Count} rider collider(s)");
        return 0;
    }
}
