/*
 * Tests the mining helpers, hit capture and perk values, each on a BlockManager that holds at most
 * one tile, at the origin cell. Mining direction, mineability and ore reveal are checked as
 * functions of the tile alone. A HitState is captured before a tile changes and compared after.
 * The perk test sets the static UpgradeManager.Instance and puts it back to null, so the other
 * tests run without one.
 */
using UnityEngine;
using Xunit;

namespace ObvoVia.Tests;

public class ObvoViaTests
{
    private static readonly Vector3Int Cell = new(0, 0, 0);

    /// <summary>
    /// A BlockManager made with new instead stands for a cell that holds no tile.
    /// </summary>
    private static BlockManager Blocks(TileData tile)
    {
        var blocks = new BlockManager();
        blocks.TileDatas[Cell] = tile;
        return blocks;
    }

    [Fact]
    public void ForwardIsOppositeTheHitAndSideSwapsIt()
    {
        // The hit's larger component picks the axis, and its sign is flipped. (0.8, -0.2) is
        // mostly x, so it gives -1 on x. (0.1, -1) is mostly y, so it gives +1 on y.
        Assert.Equal(new Vector3Int(-1, 0, 0), Mining.Forward(new Vector2(0.8f, -0.2f)));
        Assert.Equal(new Vector3Int(0, 1, 0), Mining.Forward(new Vector2(0.1f, -1f)));
        Assert.Equal(new Vector3Int(1, 0, 0), Mining.Side(new Vector3Int(0, 1, 0)));
    }

    [Fact]
    public void OnlyStandingUnlockedDirtOreAndGravelAreMineable()
    {
        foreach (var type in new[] { TileData.TileType.Default, TileData.TileType.Ore, TileData.TileType.Gravel })
        {
            Assert.True(Mining.IsMineable(Blocks(new TileData { tileType = type, health = 1f }), Cell));
        }

        Assert.False(Mining.IsMineable(Blocks(new TileData { tileType = TileData.TileType.Bedrock, health = 1f }), Cell));
        Assert.False(Mining.IsMineable(Blocks(new TileData { health = 1f, locked = true }), Cell));
        Assert.False(Mining.IsMineable(Blocks(new TileData { health = 0f }), Cell));
        Assert.False(Mining.IsMineable(new BlockManager(), Cell));
    }

    [Fact]
    public void RevealOreShowsOnlyAHiddenOre()
    {
        var ore = new TileData { tileType = TileData.TileType.Ore };
        var dirt = new TileData();
        Mining.RevealOre(Blocks(ore), Cell);
        Mining.RevealOre(Blocks(dirt), Cell);

        Assert.True(ore.visibleOre);
        Assert.False(dirt.visibleOre);
    }

    [Fact]
    public void APlayerBreaksAStandingTileThatIsGoneOrAtZero()
    {
        var tile = new TileData { health = 1f };
        var blocks = Blocks(tile);
        // Both captures see the tile at health 1. Only the player's capture counts a later drop to
        // zero, or a missing tile, as broken. A capture taken when health is already zero does
        // not.
        var byPlayer = HitState.Capture(blocks, Cell, new Player());
        var byDriller = HitState.Capture(blocks, Cell, new Driller());
        Assert.False(byPlayer.BrokeTile(blocks, Cell));

        tile.health = 0f;
        Assert.True(byPlayer.BrokeTile(blocks, Cell));
        Assert.False(byDriller.BrokeTile(blocks, Cell));
        Assert.False(HitState.Capture(blocks, Cell, new Player()).BrokeTile(blocks, Cell));
        Assert.True(byPlayer.BrokeTile(new BlockManager(), Cell));
    }

    [Fact]
    public void PerkValueComesFromTheUpgradeManagerWhenThereIsOne()
    {
        var perk = new PerkDefinition { Type = UpgradeType.ExtraHits, BaseValue = 0.1f };
        UpgradeManager.Instance = null;
        Assert.Equal(0.1f, perk.GetValue());

        UpgradeManager.Instance = new UpgradeManager();
        UpgradeManager.Instance.Values[UpgradeType.ExtraHits] = 0.3f;
        try
        {
            Assert.Equal(0.3f, perk.GetValue());
        }
        finally
        {
            // Reset in finally, so a failed assertion still leaves no manager for the other tests,
            // which share this static.
            UpgradeManager.Instance = null;
        }
    }
}
