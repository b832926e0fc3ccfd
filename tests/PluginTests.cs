using System.IO;
using BepInEx.Unity.IL2CPP;
using LanteFen;
using UnityEngine;
using Xunit;

namespace ObvoVia.Tests;

// The plugin, loaded once for the whole run by the stand-in chainloader, as
// BepInEx does in the game.
public class LoadedPlugin
{
    public LoadedPlugin()
    {
        Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
        new IL2CPPChainloader().LoadPlugins(typeof(Plugin).Assembly);
    }
}

[CollectionDefinition("Plugin")]
public class PluginCollection : ICollectionFixture<LoadedPlugin>
{
}

[Collection("Plugin")]
public class PluginTests
{
    [Fact]
    public void LoadedPluginRescalesCostsAndMutesExtraHits()
    {
        Assert.Contains(Il2CppUtil.Plugins(), info => info.Metadata.GUID == "evrivik.obvovia");

        CraftCosts.AddRecipe(BuildType.Drill, (ResourceType.Iron, 10));
        CraftCosts.RegisterDiscount("test", () => 0.5f);
        new CraftMenu().Open();
        CraftCosts.RegisterDiscount("test", () => 0f);
        Assert.Equal(5, CraftMenu._craftingCosts[BuildType.Drill][0].quantity);

        var audio = new AudioManager();
        ExtraHits.Run(audio.PlayRandomized);
        Assert.Equal(0, audio.Played);
    }
}
