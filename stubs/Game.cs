// Stand-in for the game's own assembly (global namespace, as in the game):
// only the types and members that the plugins use, without the game behind
// them. The methods that the plugins patch are never inlined, so that a patch
// always takes effect.
using System.IO;
using System.Runtime.CompilerServices;
using Il2CppInterop.Runtime.InteropTypes;
using Il2CppSystem.Collections.Generic;
using UnityEngine;

public enum BuildType
{
    Ladder,
    Lamp,
    Drill,
}

public enum ResourceType
{
    Dirt,
    Stone,
    Iron,
    Gold,
}

public class Build : Component
{
    public struct ResourceTypeQuantity
    {
        public ResourceType resourceType;
        public int quantity;
    }
}

public class CraftMenu : Component
{
    // The recipes: what each build costs.
    public static Dictionary<BuildType, List<Build.ResourceTypeQuantity>> _craftingCosts = new();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Open()
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RefreshCostItems()
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TryPurchase()
    {
    }
}

public class Driller : Component
{
}

public class Player : Driller
{
}

public class LightEmitter : Component
{
    public Component lightRenderer;
    public Component smallLightRenderer;
    public Component smallMask;
    public Component bigMask;
    public Component shadowMask;
    public Component backgroundMask;
}

public class Game : Component
{
    public bool _runEnded;
    public bool paused;
    public bool started;
    public float _runTimer;

    // Adds up the frame times; at 1 a second of the run has gone by.
    public float _runTimerTick;
}

public static class SaveSystem
{
    private static string _gameFileName;
    private static string _persistentFileName;

    public static string GameFileName
    {
        get => _gameFileName ?? Path.Combine(Application.persistentDataPath, "game.save");
        set => _gameFileName = value;
    }

    public static string PersistentFileName
    {
        get => _persistentFileName ?? Path.Combine(Application.persistentDataPath, "persistent.save");
        set => _persistentFileName = value;
    }
}

// Counts what it plays, so that a muted call can be told from a played one.
public class AudioManager : Component
{
    public int Played { get; private set; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PlayRandomized() => Played++;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public AudioSource PlaySpatialRandomized()
    {
        Played++;
        return new AudioSource();
    }
}

public class BlockManager : Component
{
    public Dictionary<Vector3Int, TileData> TileDatas = new();
}

public class TileData : Il2CppObjectBase
{
    public enum TileType
    {
        Default,
        Ore,
        Gravel,
        Bedrock,
    }

    public bool locked;
    public float health;
    public TileType tileType;
    public bool visibleOre;

    public void ShowOre() => visibleOre = true;

    // Redraws the ore; nothing is drawn here.
    public void RefreshOre()
    {
    }
}

public enum UpgradeType
{
    MiningSpeed,
    ExtraHits,
}

public enum TemporaryUpgradeRarity
{
    Common,
    Rare,
    Epic,
    Legendary,
}

public class TemporaryUpgradeChoice : Il2CppObjectBase
{
}

public class UpgradeManager : Component
{
    public static UpgradeManager Instance;

    // What each upgrade is worth now.
    public readonly System.Collections.Generic.Dictionary<UpgradeType, float> Values = new();

    public float GetValue(UpgradeType type) => Values.TryGetValue(type, out var value) ? value : 0f;
}
