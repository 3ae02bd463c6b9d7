using System;
using System.Collections.Generic;

namespace ZiplineTweaks.Logic;

/// <summary>The plug-in's on-screen texts in the game's language; English where it has none.</summary>
internal static class Texts
{
    private static readonly Dictionary<string, Dictionary<string, string>> Languages = new()
    {
        ["en"] = new() { ["StackSent"] = "{0} items sent down the zipline" },
        ["it"] = new() { ["StackSent"] = "{0} oggetti mandati giù per la zipline" },
        ["fr"] = new() { ["StackSent"] = "{0} objets envoyés sur la tyrolienne" },
        ["de"] = new() { ["StackSent"] = "{0} Gegenstände die Seilrutsche hinuntergeschickt" },
        ["es"] = new() { ["StackSent"] = "{0} objetos enviados por la tirolina" },
    };

    /// <summary>The language part of the code counts: "it-IT" is "it".</summary>
    internal static string Get(string? localeCode, string key)
    {
        var language = (localeCode ?? "").Split('-')[0].ToLowerInvariant();
        return (Languages.TryGetValue(language, out var texts) ? texts : Languages["en"])[key];
    }

    /// <summary>Every language holds every English key, with the same {0}.</summary>
    internal static void SelfCheck()
    {
        foreach (var (language, texts) in Languages)
            foreach (var (key, english) in Languages["en"])
                if (!texts.TryGetValue(key, out var text) || text.Contains("{0}") != english.Contains("{0}"))
                    throw new InvalidOperationException($"Texts self-check failed: {language} has no {key} with the same {{0}}.");
    }
}
