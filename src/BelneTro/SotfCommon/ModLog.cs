/*
 * Logging shared by the mod: Init must run first, because Full, Trace and Changed read the
 * FullLogging entry and throw while it is unset. Trace and Changed stay silent unless that entry
 * is true, while Once ignores it.
 */
using System.Collections.Generic;
using BepInEx.Logging;
using BepInEx.Configuration;

namespace BelneTro.SotfCommon;

internal static class ModLog
{
    private static ManualLogSource _log;
    private static ConfigEntry<bool> _full;
    private static readonly HashSet<string> _once = new();
    private static readonly Dictionary<(int, string), int> _state = new();

    internal static void Init(ManualLogSource log, ConfigEntry<bool> full)
    {
        _log = log;
        _full = full;
    }

    internal static bool Full => _full.Value;

    internal static void Trace(string message)
    {
        if (_full.Value) _log.LogInfo(message);
    }

    internal static bool Changed(int id, string what, int state)
    {
        if (!_full.Value) return false;
        // Records the latest state per (id, what) pair and reports only changes: states 2, 2, 3
        // give true, false, true.
        if (_state.TryGetValue((id, what), out var old) && old == state) return false;
        _state[(id, what)] = state;
        return true;
    }

    internal static void Once(string key, string message, LogLevel level = LogLevel.Info)
    {
        // HashSet.Add is false for a key already seen, so each key logs once per session.
        if (_once.Add(key)) _log.Log(level, message);
    }
}
