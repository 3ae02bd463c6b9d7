// Stand-in for BepInEx 6's IL2CPP plug-in base, which can't be had here.
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx.Unity.IL2CPP;

public abstract class BasePlugin
{
    /// <summary>Makes the log and the settings file from the class's BepInPlugin, as BepInEx does before Load.</summary>
    protected BasePlugin()
    {
        var info = GetType().GetCustomAttribute<BepInPlugin>()!;
        Log = new ManualLogSource(info.Name);
        Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
    }

    public ManualLogSource Log { get; }
    public ConfigFile Config { get; }

    public abstract void Load();
}
