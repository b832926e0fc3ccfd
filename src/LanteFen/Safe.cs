using System;
using System.Collections.Generic;
using BepInEx.Logging;

namespace LanteFen;

// Every patch body that touches the game state goes through here, so an
// exception costs one feature and is reported once instead of reaching the
// game.
internal static class Safe
{
    /// <summary>
    /// One log source is shared by every Safe call in this assembly.
    /// </summary>
    private static readonly ManualLogSource Log = Logger.CreateLogSource("EVRIVIK Safe");
    /// <summary>
    /// Keyed by place, exception type and message. The same failure is logged once, but a new
    /// message logs again.
    /// </summary>
    private static readonly HashSet<string> Reported = new();

    public static void Run(string where, Action action)
    {
        try
        {
            action();
        }
        catch (Exception e)
        {
            Report(where, e);
        }
    }

    // For Prefix() bodies: an exception must let the vanilla code run.
    public static bool Prefix(string where, Func<bool> prefix)
    {
        try
        {
            return prefix();
        }
        catch (Exception e)
        {
            Report(where, e);
            // True lets the original method run.
            return true;
        }
    }

    private static void Report(string where, Exception e)
    {
        if (Reported.Add(where + e.GetType().Name + e.Message))
        {
            Log.LogError($"{where} : {e.GetType().Name} : {e.Message} (ignoré, le jeu continue)\n{e.StackTrace}");
        }
    }
}
