using System.Collections.Generic;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BelneTro.SotfCommon;

/// <summary>
/// Log sobria condivisa dalle mod: su cosa fa la mod parla SEMPRE
/// (il log in gioco deve poter dire "la mod ha fatto X"), mentre il
/// dettaglio su COME lo fa sta in <see cref="Trace"/>/<see cref="Changed"/>,
/// attivo solo col FullLogging (config Debug, default off). Il file cresce
/// senza tetto, quindi niente log ad ogni patch o su ogni frame.
/// </summary>
internal static class ModLog
{
    private static ManualLogSource _log = null!;
    private static ConfigEntry<bool> _full = null!;
    private static readonly HashSet<string> _once = new();
    private static readonly Dictionary<(int, string), int> _state = new();

    internal static void Init(ManualLogSource log, ConfigEntry<bool> full)
    {
        _log = log;
        _full = full;
    }

    /// <summary>True se FullLogging e' attivo: chiamanti con messaggio
    /// costoso lo usano cosi' non costruiscono stringhe inutili.</summary>
    internal static bool Full => _full.Value;

    internal static void Trace(string message)
    {
        if (_full.Value) _log.LogInfo(message);
    }

    /// <summary>Cambio di stato di una cosa: true solo se differisce
    /// dall'ultimo visto per quell'id e nome. Per una condizione letta ogni
    /// frame: senza questo uno stato stabile ogni frame diventerebbe una riga
    /// di log.</summary>
    internal static bool Changed(int id, string what, int state)
    {
        if (!_full.Value) return false;
        if (_state.TryGetValue((id, what), out var previous) && previous == state) return false;
        _state[(id, what)] = state;
        return true;
    }

    /// <summary>Messaggio che conta davvero per chi ha installato la mod
    /// (errore, cosa trovata e come verra' gestita): una volta sola,
    /// anche col FullLogging spento.</summary>
    internal static void Once(string key, string message, LogLevel level = LogLevel.Info)
    {
        if (_once.Add(key)) _log.Log(level, message);
    }
}
