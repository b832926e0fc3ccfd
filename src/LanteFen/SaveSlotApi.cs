using System;
using System.IO;

namespace LanteFen;

// Mod saves take a prefix under the game's own save folder.

internal static class SaveSlotApi
{
    private const string VersionKey = "evrivik.saveslot.version";

    public const string Prefix = "evrivik_";

    /// <summary>
    /// Follows GameInstance, so a test copy reads and writes its own folder.
    /// </summary>
    public static string Directory => GameInstance.SaveDirectory;

    public static string PathOf(string name) => Path.Combine(Directory, Prefix + name);

    // A counter shared by every plugin copy, raised by BumpVersion.
    public static int Version =>
        AppDomain.CurrentDomain.GetData(VersionKey) is int v ? v : 0;

    /// <summary>
    /// Starts from 0 when never bumped.
    /// </summary>
    public static void BumpVersion() => AppDomain.CurrentDomain.SetData(VersionKey, Version + 1);

    // Moves a save from an older location to its prefixed name, unless one
    // already exists there.
    public static void Migrate(string oldPath, string name)
    {
        try
        {
            var newPath = PathOf(name);
            // An existing save under the new name is never overwritten. The old file then stays
            // where it is.
            if (File.Exists(oldPath) && !File.Exists(newPath))
            {
                File.Move(oldPath, newPath);
            }
        }
        catch (Exception)
        {
            // The save stays usable under the old name.
        }
    }
}
