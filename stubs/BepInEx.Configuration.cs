// Stand-in for BepInEx 6's settings file, which can't be had here: "[Section]" and "Key = value"
// lines with "#" comments, invariant culture. A saved value wins over the default; the file is
// written at each Bind and each set.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration;

public class ConfigDescription
{
    /// <summary>
    /// acceptableValues and tags are dropped here, whereas BepInEx keeps them and clamps set values
    /// to an acceptable range.
    /// </summary>
    public ConfigDescription(string description, object? acceptableValues, params object[] tags) => Description = description;

    public string Description { get; }
}

public abstract class ConfigEntryBase
{
    internal string Section = "", Key = "", Description = "";
    internal abstract object? Boxed { get; }
}

public sealed class ConfigEntry<T> : ConfigEntryBase
{
    private readonly ConfigFile _file;
    private T _value;

    internal ConfigEntry(ConfigFile file, T value)
    {
        _file = file;
        _value = value;
    }

    public T Value
    {
        get => _value;
        set
        {
            _value = value;
            _file.Save();
        }
    }

    internal override object? Boxed => _value;
}

public class ConfigFile
{
    private readonly string _path;
    private readonly Dictionary<(string, string), string> _saved = new();
    private readonly List<ConfigEntryBase> _entries = new();

    public ConfigFile(string path)
    {
        _path = path;
        if (!File.Exists(path)) return;
        var section = "";
        foreach (var raw in File.ReadAllLines(path))
        {
            var line = raw.Trim();
            var equals = line.IndexOf('=');
            if (line.StartsWith("[") && line.EndsWith("]")) section = line[1..^1];
            else if (!line.StartsWith("#") && equals > 0) _saved[(section, line[..equals].Trim())] = line[(equals + 1)..].Trim();
        }
    }

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
        Bind(section, key, defaultValue, new ConfigDescription(description, null));

    /// <summary>
    /// Binding the same section and key again adds a second entry here, whereas BepInEx returns the
    /// entry already bound.
    /// </summary>
    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description)
    {
        var value = _saved.TryGetValue((section, key), out var text)
            ? (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture)
            : defaultValue;
        var entry = new ConfigEntry<T>(this, value) { Section = section, Key = key, Description = description.Description };
        _entries.Add(entry);
        Save();
        return entry;
    }

    internal void Save()
    {
        var text = new StringBuilder();
        foreach (var section in _entries.GroupBy(e => e.Section))
        {
            text.Append($"[{section.Key}]\n\n");
            foreach (var e in section)
                text.Append($"# {e.Description}\n{e.Key} = {Convert.ToString(e.Boxed, CultureInfo.InvariantCulture)}\n\n");
        }
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        File.WriteAllText(_path, text.ToString());
    }
}
