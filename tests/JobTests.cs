/*
 * Drives the loaded plug-in through Host's lines and riders and checks each job by its numbers.
 * The jobs covered are the settings written at load, scaled ride speeds, riders passing through
 * each other, braking before the end, the move keys, the stack send and full logging. The settings
 * text, load log, Set, Printing, Steps and RideToEnd come from Scene, and Press is shared with
 * RuleTests.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Sons.Input;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization.Settings;
using Xunit;
using ZiplineTweaks.Example;
using ZiplineTweaks.Patches;

namespace ZiplineTweaks.Tests;

/// <summary>One test a job, through Plugin.Load and the stand-ins, as the host joins them.</summary>
public class JobTests : Scene
{
    [Fact]
    public void Load_binds_the_settings_and_moves_an_old_acceleration_default_once()
    {
        // The other settings are written at their defaults at load. The acceleration reads 3
        // although the old default 1 was found, and a marker file in the config folder records
        // that the move was made.
        Assert.Contains("PlayerMaxSpeedMultiplier = 3", SettingsAtLoad);
        Assert.Contains("SlowDownDistance = 30", SettingsAtLoad);
        Assert.Contains("FullLogging = False", SettingsAtLoad);
        Assert.Contains("AccelerationMultiplier = 3", SettingsAtLoad);
        Assert.Contains("was the old default 1", LoadLog);
        Assert.True(File.Exists(Path.Combine(ConfigDir, "galteno.sotf.ziplinetweaks.acceleration-0.1.1.done")));
        Assert.False(StackSender.Ticker.enabled);
    }

    [Fact]
    public void A_ride_starts_at_the_scaled_speed_and_pull()
    {
        var line = Host.Line(200f);
        var player = Host.Ride(line, Host.Rider("Rider"), true);
        var item = Host.Ride(line, Host.Rider("Log"), false);
        // The game gives a player 15 m/s and 150, so the threefold multipliers give 45 and 450; an
        // item's hook keeps the game's 15.
        Assert.Equal(45f, player._maxVelocity);
        Assert.Equal(450f, player._accelerationForce);
        Assert.Equal(15f, item._maxVelocity);

        // The game rides a hook again: its value is scaled from the game's, not from the last ride's.
        player.Initialize(player._hookTarget, true);
        Assert.Equal(45f, player._maxVelocity);

        // A multiplier not above 0 falls back to the game's 15, and its warning is printed only
        // once over two rides.
        Set(Plugin.PlayerMaxSpeed, -2f);
        var log = Printing(() =>
        {
            Assert.Equal(15f, Host.Ride(line, Host.Rider("Rider"), true)._maxVelocity);
            Host.Ride(line, Host.Rider("Rider"), true);
        });
        Assert.Single(Regex.Matches(log, "PlayerMaxSpeedMultiplier = -2 is not above 0"));
    }

    [Fact]
    public void Riders_at_once_pass_through_each_other()
    {
        var line = Host.Line(200f);
        var first = Host.Ride(line, Host.Rider("Rider"), true);
        var second = Host.Ride(line, Host.Rider("Log"), false);
        var (firstOwn, secondOwn) = (first._riderColliders[0], second._riderColliders[0]);
        // Each hook's list starts with its own collider and holds the colliders of riders already
        // on the line. A newcomer's collider is also added to the lists of those riders.
        Assert.Equal(new[] { firstOwn, secondOwn }, first._riderColliders);
        Assert.Equal(new[] { secondOwn, firstOwn }, second._riderColliders);

        Object.Destroy(first.gameObject);
        var third = Host.Ride(line, Host.Rider("Log"), false);
        // The destroyed first rider is left out of a later rider's list.
        Assert.Equal(new[] { third._riderColliders[0], secondOwn }, third._riderColliders);

        Set(Plugin.PassThroughRiders, false);
        Assert.Single(Host.Ride(line, Host.Rider("Log"), false)._riderColliders);
        // With pass-through off, the new hook gets only its own collider, and second's list, which
        // already holds three, is not extended.
        Assert.Equal(3, second._riderColliders.Count);
    }

    [Fact]
    public void A_fast_ride_slows_down_to_the_game_speed_before_the_end()
    {
        var (arrival, top) = RideToEnd(Host.Ride(Host.Line(200f), Host.Player, true));
        Assert.Equal(45f, top, 0.01f);
        // Top speed is the tripled 45 m/s, and braking brings the arrival down to about the game's
        // 15 m/s.
        Assert.InRange(arrival, 14.9f, 16.5f);

        Set(Plugin.SlowDown, false);
        Assert.Equal(45f, RideToEnd(Host.Ride(Host.Line(200f), Host.Player, true)).Arrival, 0.01f);
    }

    [Fact]
    public void The_move_keys_speed_up_and_slow_down_your_own_ride()
    {
        var line = Host.Line(400f);
        // A player hook with no line and an item ride alongside, so the test can show that the
        // keys change only your own ride.
        var copy = Host.Ride(null, Host.Rider("Other player"), true);
        var item = Host.Ride(line, Host.Rider("Log"), false);
        var mine = Host.Ride(line, Host.Player, true);
        InputSystem.Actions.Vertical.Value = 1f;
        Steps(6f);
        // Held forward for 6 s, the ride settles at 67.5 m/s, 1.5 times the 45 m/s maximum.
        Assert.Equal(67.5f, mine.GetVelocity().magnitude, 0.01f);
        Assert.Equal(15f, item._maxVelocity);
        Assert.Equal(45f, copy._maxVelocity);

        // Back: down at the braking rate, 30 m/s², not at once.
        InputSystem.Actions.Vertical.Value = -0.3f;
        Host.Step();
        // The speed falls from 67.5 to 67 in one step at 30 m/s². Another 2.5 s at that rate would
        // take 75 m/s off, yet the speed stops at 7.5 m/s.
        Assert.Equal(67f, mine.GetVelocity().magnitude, 0.01f);
        Steps(2.5f);
        Assert.Equal(7.5f, mine.GetVelocity().magnitude, 0.01f);
    }

    [Fact]
    public void One_press_sends_the_whole_held_stack_spaced_with_a_message()
    {
        LocalizationSettings.SelectedLocale = Locale.CreateLocale("fr-FR");
        var (sent, log) = Press(5);
        Assert.Equal(5, sent.Length);
        // A 3 m log: 0.95 m of the game's reach + 3 m, from rest under 9 m/s²: 0.937 s, in whole frames.
        Assert.All(sent.Zip(sent.Skip(1), (a, b) => b - a), gap => Assert.InRange(gap, 0.937f, 0.937f + Host.Frame + 0.001f));
        // The count fills the French text chosen for fr-FR, shown as a 4 s message.
        Assert.Contains("[Message line, 4 s] 5 objets envoyés sur la tyrolienne", log);
    }

    [Fact]
    public void Full_logging_alone_writes_the_traces_of_a_ride()
    {
        Assert.Empty(Printing(() => RideToEnd(Host.Ride(Host.Line(100f), Host.Player, true))));

        Set(Plugin.FullLogging, true);
        var log = Printing(() => RideToEnd(Host.Ride(Host.Line(100f), Host.Player, true)));
        // With the setting on, the first trace gives the scaled values beside the game's, and
        // braking near the end is traced as well.
        Assert.Contains("Zipline ride (player): max speed 45 m/s (game 15), acceleration 450 (game 150)", log);
        Assert.Contains("Zipline ride (player): slowing down", log);
    }

    /// <summary>
    /// Holds <paramref name="count"/> logs, presses use once and steps up to 10 s: the times at
    /// which items left and what was printed.
    /// </summary>
    internal static (float[] Sent, string Log) Press(int count, System.Action? meanwhile = null)
    {
        (Host.Held._heldItemId, Host.Held._heldCount) = (3, count);
        var sent = new System.Collections.Generic.List<float>();
        var log = Printing(() =>
        {
            var line = Host.Line(200f);
            line.OnActivateZipLine(new InputAction.CallbackContext());
            // Always steps the full 10 s of frames, even after the hands are empty.
            for (var t = 0f; t < 10f; t += Host.Frame)
            {
                // count is stepped down to the held count, and the current time is recorded once
                // for each item that left, so items leaving in the same step share a time.
                for (; count > Host.Held._heldCount; count--) sent.Add(Time.time);
                // meanwhile runs at every step while exactly one item has left, so a test can
                // change the hands right after the first send.
                if (sent.Count == 1) meanwhile?.Invoke();
                Host.Step();
            }
        });
        return (sent.ToArray(), log);
    }
}
