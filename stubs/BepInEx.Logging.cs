// Stand-in for BepInEx 6's logging, which can't be had here: a line each on the console.
using System;

namespace BepInEx.Logging;

public enum LogLevel
{
    Warning = 4,
    Info = 16,
}

public class ManualLogSource
{
    private readonly string _source;

    public ManualLogSource(string sourceName) => _source = sourceName;

    public void Log(LogLevel level, object data) => Console.WriteLine($"[{level,-7}:{_source}] {data}");
    public void LogInfo(object data) => Log(LogLevel.Info, data);
    public void LogWarning(object data) => Log(LogLevel.Warning, data);
}
