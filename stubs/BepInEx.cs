// Stand-in for BepInEx 6, which can't be had here: the plug-in attribute and the config folder.
using System;
using System.IO;

namespace BepInEx;

[AttributeUsage(AttributeTargets.Class)]
public sealed class BepInPlugin : Attribute
{
    public BepInPlugin(string GUID, string Name, string Version)
    {
        this.GUID = GUID;
        this.Name = Name;
    }

    public string GUID { get; }
    public string Name { get; }
}

public static class Paths
{
    /// <summary>BepInEx/config under the folder the game runs from; the host part may point it elsewhere.</summary>
    public static string ConfigPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
}
