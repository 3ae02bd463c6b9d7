using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using Sons.Gameplay.ZipLines;
using Sons.Input;
using UnityEngine;
using UnityEngine.Localization.Settings;
using Xunit;
using ZiplineTweaks.Example;

// The plug-in's state is static, as in the game: one load, one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZiplineTweaks.Tests;

/// <summary>The plug-in loaded once for the whole run, with a settings file saved by an older version.</summary>
public abstract class Scene : IDisposable
{
    internal static readonly string ConfigDir = Path.Combine(Path.GetTempPath(), "ziplinetweaks-" + Guid.NewGuid());
    internal static readonly string SettingsAtLoad;
    internal static readonly string LoadLog;
    private static readonly StringWriter Printed = new();
    private readonly List<Action> _restore = new();

    static Scene()
    {
        Console.SetOut(Printed);
        Paths.ConfigPath = ConfigDir;
        Directory.CreateDirectory(ConfigDir);
        File.WriteAllText(Path.Combine(ConfigDir, "galteno.sotf.ziplinetweaks.cfg"), "[Zipline]\nAccelerationMultiplier = 1\n");
        Host.Load();
        SettingsAtLoad = File.ReadAllText(Path.Combine(ConfigDir, "galteno.sotf.ziplinetweaks.cfg"));
        LoadLog = Printed.ToString();
    }

    /// <summary>Sets a setting for this test only.</summary>
    protected void Set<T>(ConfigEntry<T> entry, T value)
    {
        var old = entry.Value;
        _restore.Add(() => entry.Value = old);
        entry.Value = value;
    }

    /// <summary>What the plug-in and the stand-ins print while <paramref name="act"/> runs.</summary>
    protected static string Printing(Action act)
    {
        var from = Printed.GetStringBuilder().Length;
        act();
        return Printed.ToString()[from..];
    }

    /// <summary>Steps frames until the game lets go of the rider: the speed then, and the highest on the way.</summary>
    protected static (float Arrival, float Top) RideToEnd(ZiplineHook hook)
    {
        var (arrival, top) = (0f, 0f);
        while (hook != null)
        {
            Host.Step();
            arrival = hook.GetVelocity().magnitude;
            top = Math.Max(top, arrival);
        }
        return (arrival, top);
    }

    protected static void Steps(float seconds)
    {
        for (var t = 0f; t < seconds; t += Host.Frame) Host.Step();
    }

    public void Dispose()
    {
        _restore.ForEach(restore => restore());
        InputSystem.Actions.Vertical.Value = 0f;
        LocalizationSettings.SelectedLocale = null;
        Host.Held._heldCount = 0;
        Steps(1f);
        // Rides left on the line would pass their colliders on to the next test's riders.
        foreach (var hook in UnityEngine.Object.FindObjectsOfType<ZiplineHook>().Where(h => h.enabled))
            UnityEngine.Object.Destroy(hook.gameObject);
    }
}
