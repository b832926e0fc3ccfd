/*
 * Runs the plugin as the game would. xUnit builds LoadedPlugin once for every class in the Plugin
 * collection, and it loads the plugin through the chainloader, which installs the Harmony patches.
 * The tests then call the patched CraftMenu methods and ExtraHits. They read the results from the
 * static recipe table and from AudioManager's play count. Discounts and the patch owner live in
 * AppDomain data, so the tests reset or overwrite the discounts they register.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx.Unity.IL2CPP;
using HarmonyLib;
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
        // Set before loading because Plugin.Load reads GameInstance.Index before anything else. A
        // fresh temporary folder keeps the run away from existing saves.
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
        // Registering the same name again replaces its provider, so this turns the discount off
        // for the other tests.
        CraftCosts.RegisterDiscount("test", () => 0f);
        Assert.Equal(5, CraftMenu._craftingCosts[BuildType.Drill][0].quantity);

        var audio = new AudioManager();
        ExtraHits.Run(audio.PlayRandomized);
        Assert.Equal(0, audio.Played);
    }

    [Fact]
    public void DiscountsCombineAndRescaleEachCostThroughTheCraftMenu()
    {
        // Clears every registered provider, including any left by other tests, so only the three
        // below count.
        AppDomain.CurrentDomain.SetData("evrivik.craft.providers", null);
        CraftCosts.AddRecipe(BuildType.Ladder, (ResourceType.Dirt, 10), (ResourceType.Stone, 3), (ResourceType.Iron, 0));
        int[] Costs() => CraftMenu._craftingCosts[BuildType.Ladder].Select(cost => cost.quantity).ToArray();

        // Each takes its share off what is left: 1 × 0.8 × 0.5; a broken one is skipped.
        CraftCosts.RegisterDiscount("a", () => 0.2f);
        CraftCosts.RegisterDiscount("b", () => 0.5f);
        CraftCosts.RegisterDiscount("broken", () => throw new InvalidOperationException());
        new CraftMenu().RefreshCostItems();
        Assert.Equal(0.4f, CraftCosts.Factor, 5);
        // Costs round up, and a discounted cost stays at least 1. For example, 10 × 0.4 = 4, 3 ×
        // 0.4 = 1.2 → 2, and 0 → 1.
        Assert.Equal(new[] { 4, 2, 1 }, Costs());

        CraftCosts.RegisterDiscount("a", () => 0.9f);
        CraftCosts.RegisterDiscount("b", () => 0.9f);
        new CraftMenu().TryPurchase();
        // 0.1 × 0.1 would leave 0.01, but the factor stops at 0.25. So 10 × 0.25 = 2.5 → 3 and 3 ×
        // 0.25 = 0.75 → 1.
        Assert.Equal(0.25f, CraftCosts.Factor);
        Assert.Equal(new[] { 3, 1, 1 }, Costs());

        CraftCosts.RegisterDiscount("a", () => 0f);
        CraftCosts.RegisterDiscount("b", () => 0f);
        new CraftMenu().Open();
        // With no discount the recipe returns to its first amounts, not to amounts scaled from 3,
        // 1, 1, so each rescale starts from the original costs.
        Assert.Equal(new[] { 10, 3, 0 }, Costs());
    }

    [Fact]
    public void InstallByASecondOwnerPatchesNothing()
    {
        var other = new Harmony("evrivik.other");
        // The owner recorded by the loaded plugin stays, and a second caller gets no patches.
        CraftCosts.Install(other, "evrivik.other");

        Assert.Empty(other.GetPatchedMethods());
        Assert.Equal("evrivik.obvovia", AppDomain.CurrentDomain.GetData("evrivik.craft.owner"));
    }

    [Fact]
    public void NestedExtraHitsMuteBothSoundsUntilTheOuterRunEnds()
    {
        var audio = new AudioManager();
        var spatial = new AudioSource();
        ExtraHits.Run(() =>
        {
            ExtraHits.Run(audio.PlayRandomized);
            audio.PlayRandomized();
            // The inner Run ending leaves sounds muted until the outer one returns. A muted
            // spatial call returns null instead of a source.
            spatial = audio.PlaySpatialRandomized();
        });

        Assert.Equal(0, audio.Played);
        Assert.Null(spatial);
        audio.PlayRandomized();
        Assert.NotNull(audio.PlaySpatialRandomized());
        Assert.Equal(2, audio.Played);
    }
}
