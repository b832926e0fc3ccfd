/*
 * Small IL2CPP helpers: a driller counts as a player when it casts to Player, a plugin's GUID
 * comes from its BepInEx metadata, and the plugin listing yields nothing while no chainloader
 * exists.
 */
using System.Collections.Generic;
using BepInEx;
using BepInEx.Unity.IL2CPP;
using Il2CppInterop.Runtime;
using MetadataHelper = BepInEx.MetadataHelper;

namespace LanteFen;

internal static class Il2CppUtil
{
    public static bool IsPlayer(Driller driller) => driller != null && driller.TryCast<Player>() != null;

    public static string Guid(BasePlugin plugin) => MetadataHelper.GetMetadata(plugin).GUID;

    public static IEnumerable<PluginInfo> Plugins()
    {
        if (IL2CPPChainloader.Instance == null)
        {
            yield break;
        }

        foreach (var info in IL2CPPChainloader.Instance.Plugins.Values)
        {
            yield return info;
        }
    }
}
