/*
 * Tests how GameInstance gives a second running copy of the game its own test save folder, and how
 * SaveSlotApi names and migrates mod saves. Each test points Application.persistentDataPath at a
 * fresh temporary folder. The first test holds a named Mutex so that copy 0 counts as running.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

namespace LanteFen.Tests;

public class SaveTests
{
    [Fact]
    public void ASecondCopyGetsItsOwnTestSaves()
    {
        // The account folder gets the game's two saves, a prefixed mod save and an unrelated file.
        // The test folder starts with a stale file.
        var account = Directory.CreateTempSubdirectory().FullName;
        Application.persistentDataPath = account;
        foreach (var name in new[] { "persistent.save", "game.save", "evrivik_perks.json", "other.txt" })
        {
            File.WriteAllText(Path.Combine(account, name), name);
        }

        var testPath = Path.Combine(account, "coop_test_2");
        Directory.CreateDirectory(testPath);
        File.WriteAllText(Path.Combine(testPath, "stale.save"), "");

        // Copy 0 is already running; the index is worked out again.
        using var first = new Mutex(false, "EVRIVIK_BellaRoDigger_Instance_0", out _);
        // The index is cached in AppDomain data. Clearing it makes the next read look at the
        // running copies again, and index 1 gives folder suffix 2.
        AppDomain.CurrentDomain.SetData("evrivik.instance.index", null);

        Assert.Equal(1, GameInstance.Index);
        Assert.True(GameInstance.IsTest);
        Assert.Equal("_test2", GameInstance.Suffix);
        Assert.Equal(testPath, GameInstance.SaveDirectory);
        // Only persistent.save and the prefixed mod save are copied over. game.save and other.txt
        // stay behind, and stale.save is removed.
        Assert.Equal(new[] { "evrivik_perks.json", "persistent.save" }, Directory.GetFiles(testPath).Select(Path.GetFileName).Order());
        Assert.Equal("persistent.save", File.ReadAllText(Path.Combine(testPath, "persistent.save")));
        Assert.Equal(Path.Combine(testPath, "game.save"), SaveSystem.GameFileName);
        Assert.Equal(Path.Combine(testPath, "persistent.save"), SaveSystem.PersistentFileName);
        Assert.Equal(1, GameInstance.OthersRunning());
    }

    [Fact]
    public void ModSavesTakeThePrefixAndMoveThereOnce()
    {
        Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
        // The mod save folder is created before anything is migrated into it.
        Directory.CreateDirectory(SaveSlotApi.Directory);
        var oldPath = Path.Combine(Application.persistentDataPath, "perks.json");
        File.WriteAllText(oldPath, "ancienne");

        Assert.Equal(Path.Combine(GameInstance.SaveDirectory, "evrivik_perks.json"), SaveSlotApi.PathOf("perks.json"));
        SaveSlotApi.Migrate(oldPath, "perks.json");
        Assert.False(File.Exists(oldPath));
        Assert.Equal("ancienne", File.ReadAllText(SaveSlotApi.PathOf("perks.json")));

        // One already there is kept, and so is the old file.
        File.WriteAllText(oldPath, "autre");
        // Once the new file exists, Migrate leaves both files as they are.
        SaveSlotApi.Migrate(oldPath, "perks.json");
        Assert.Equal("ancienne", File.ReadAllText(SaveSlotApi.PathOf("perks.json")));
        Assert.True(File.Exists(oldPath));

        var version = SaveSlotApi.Version;
        SaveSlotApi.BumpVersion();
        Assert.Equal(version + 1, SaveSlotApi.Version);
    }
}
