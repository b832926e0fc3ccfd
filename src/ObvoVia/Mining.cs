using LanteFen;
using UnityEngine;

namespace ObvoVia;

internal static class Mining
{
    // The cell straight ahead is opposite to the hit direction; the side axis
    // swaps its components.
    public static Vector3Int Forward(Vector2 hitDirection) =>
        new(-Mathf.RoundToInt(hitDirection.x), -Mathf.RoundToInt(hitDirection.y), 0);

    /// <summary>
    /// Forward (1,0) gives side (0,1).
    /// </summary>
    public static Vector3Int Side(Vector3Int forward) => new(forward.y, forward.x, 0);

    /// <summary>
    /// A cell with no tile gives null.
    /// </summary>
    public static TileData Tile(BlockManager blocks, Vector3Int cell) =>
        blocks.TileDatas.ContainsKey(cell) ? blocks.TileDatas[cell] : null;

    /// <summary>
    /// Only unlocked Default, Ore or Gravel tiles with health left can be mined.
    /// </summary>
    public static bool IsMineable(BlockManager blocks, Vector3Int cell)
    {
        var tile = Tile(blocks, cell);
        return tile != null
               && !tile.locked
               && tile.health > 0
               && (tile.tileType == TileData.TileType.Default
                   || tile.tileType == TileData.TileType.Ore
                   || tile.tileType == TileData.TileType.Gravel);
    }

    // Shows the ore of a tile that still hides it.
    public static void RevealOre(BlockManager blocks, Vector3Int cell)
    {
        var tile = Tile(blocks, cell);
        // Only hidden ore is touched, so repeated calls do nothing.
        if (tile != null && tile.tileType == TileData.TileType.Ore && !tile.visibleOre)
        {
            tile.ShowOre();
            tile.RefreshOre();
        }
    }
}

internal struct HitState
{
    // Only hits by the player count.
    public bool ByPlayer;

    // Whether the tile still had health when the hit arrived.
    public bool WasStanding;

    // The tile's type before the hit.
    public TileData.TileType TileType;

    public static HitState Capture(BlockManager blocks, Vector3Int position, Driller driller)
    {
        // Taken before the hit, so BrokeTile can compare against it afterwards.
        var state = new HitState { ByPlayer = Il2CppUtil.IsPlayer(driller) };
        var tile = Mining.Tile(blocks, position);
        if (tile != null)
        {
            state.WasStanding = tile.health > 0;
            state.TileType = tile.tileType;
        }

        return state;
    }

    public bool BrokeTile(BlockManager blocks, Vector3Int position)
    {
        var tile = Mining.Tile(blocks, position);
        // A tile counts as broken when it stood before the hit and is now gone or at zero health.
        // A tile already at 0 never counts.
        return ByPlayer && WasStanding && (tile == null || !(tile.health > 0));
    }
}
