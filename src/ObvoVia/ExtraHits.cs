using System;
using HarmonyLib;

namespace ObvoVia;

// While extra hits run, the game's randomized sounds are muted. Runs may
// nest; the depth is shared by every plugin copy.

internal static class ExtraHits
{
    private const string Key = "evrivik.perk.extraHits";

    public static bool Active => AppDomain.CurrentDomain.GetData(Key) is int depth && depth > 0;

    public static void Run(Action hits)
    {
        // The depth is shared through AppDomain data, so nesting works across plugin copies.
        var depth = AppDomain.CurrentDomain.GetData(Key) is int d ? d : 0;
        AppDomain.CurrentDomain.SetData(Key, depth + 1);
        try
        {
            hits();
        }
        finally
        {
            // Restores the saved depth instead of decrementing, so an exception inside hits still
            // returns to the outer level.
            AppDomain.CurrentDomain.SetData(Key, depth);
        }
    }
}

[HarmonyPatch(typeof(AudioManager), nameof(AudioManager.PlayRandomized))]
internal static class ExtraHitsMutePatch
{
    /// <summary>
    /// Returning false skips the sound while any run is active.
    /// </summary>
    private static bool Prefix() => !ExtraHits.Active;
}

// The spatial variant returns the source it played: none while muted.
[HarmonyPatch(typeof(AudioManager), nameof(AudioManager.PlaySpatialRandomized))]
internal static class ExtraHitsMuteSpatialPatch
{
    private static bool Prefix(ref UnityEngine.AudioSource __result)
    {
        if (!ExtraHits.Active)
        {
            return true;
        }

        // Callers get null instead of a playing source.
        __result = null;
        return false;
    }
}
