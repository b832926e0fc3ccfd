using System;
using System.IO;
using System.Threading;
using BepInEx.Logging;
using UnityEngine;

namespace LanteFen;

// The first copy of the game started on this PC uses the normal save folder.
// Any further copy is a test one: it gets its own save folder, prepared from
// the real one. The mutex tells the copies apart; it is never released, it
// dies with the process. The answer is shared, so every plugin in the process
// reads the same one instead of starting a mutex of its own.
internal static class GameInstance
{
    private const string IndexKey = "evrivik.instance.index";
    private const string MutexKey = "evrivik.instance.mutex";
    private const string ErrorKey = "evrivik.instance.error";
    private const string MutexName = "EVRIVIK_BellaRoDigger_Instance_";

    // Number of copies told apart.
    public const int Max = 4;

    public static int Index
    {
        get
        {
            // The index is cached in AppDomain data, so the mutexes are probed once per process
            // and every plugin gets the same answer.
            if (AppDomain.CurrentDomain.GetData(IndexKey) is int known)
            {
                return known;
            }

            int index;
            Mutex held = null;
            for (index = 0; index < Max; index++)
            {
                // created is true only for the process that made this named mutex. An existing one
                // means another copy holds this index.
                var mutex = new Mutex(false, MutexName + index, out var created);
                if (created)
                {
                    held = mutex;
                    break;
                }

                mutex.Dispose();
            }

            // The mutex is kept referenced in AppDomain data for the life of the process. If all
            // Max names are taken, index ends at Max and held is null.
            AppDomain.CurrentDomain.SetData(MutexKey, held);
            AppDomain.CurrentDomain.SetData(IndexKey, index);
            if (index > 0)
            {
                PrepareTestSaves(index);
            }

            return index;
        }
    }

    public static bool IsTest => Index > 0;

    // Appended to every config file name, so two copies on one PC do not
    // overwrite each other's settings.
    public static string Suffix => IsTest ? "_test" + (Index + 1) : "";

    public static string SaveDirectory => DirectoryOf(Index);

    public static string Error => AppDomain.CurrentDomain.GetData(ErrorKey) as string;

    /// <summary>
    /// Index 0 is the normal folder. Index 2, for example, is the subfolder coop_test_3.
    /// </summary>
    private static string DirectoryOf(int index) =>
        index <= 0 ? Application.persistentDataPath : Path.Combine(Application.persistentDataPath, "coop_test_" + (index + 1));

    // How many other copies of the game are running right now.
    public static int OthersRunning()
    {
        var mine = Index;
        var others = 0;
        for (var i = 0; i < Max; i++)
        {
            if (i == mine)
            {
                continue;
            }

            // The handle is disposed at once, so this probe does not keep another copy's mutex
            // alive.
            if (Mutex.TryOpenExisting(MutexName + i, out var mutex))
            {
                mutex.Dispose();
                others++;
            }
        }

        return others;
    }

    // Empties the test folder, copies the persistent save and the mod saves
    // into it, and points the game's save files there.
    private static void PrepareTestSaves(int index)
    {
        var log = BepInEx.Logging.Logger.CreateLogSource("EVRIVIK Instance");
        try
        {
            var accountPath = Application.persistentDataPath;
            var testPath = DirectoryOf(index);
            Directory.CreateDirectory(testPath);
            // Only top-level files are removed; subfolders stay.
            foreach (var file in Directory.GetFiles(testPath))
            {
                File.Delete(file);
            }

            foreach (var file in Directory.GetFiles(accountPath))
            {
                var name = Path.GetFileName(file);
                // Only the persistent save and the mod saves are copied. game.save is not copied,
                // so the test copy starts with no game save.
                if (name == "persistent.save" || name.StartsWith("evrivik_", StringComparison.Ordinal))
                {
                    File.Copy(file, Path.Combine(testPath, name), true);
                }
            }

            var gameSave = testPath + "/game.save";
            var persistentSave = testPath + "/persistent.save";
            SaveSystem.GameFileName = gameSave;
            SaveSystem.PersistentFileName = persistentSave;
            // The paths are read back to confirm the game accepted the new ones.
            if (SaveSystem.GameFileName != gameSave || SaveSystem.PersistentFileName != persistentSave)
            {
                // Say so rather than write to the real save and look fine.
                throw new InvalidOperationException("chemins de sauvegarde du jeu non modifiables");
            }

            log.LogInfo($"Exemplaire n° {index + 1} du jeu sur ce PC : sauvegarde de test dans {testPath}");
        }
        catch (Exception e)
        {
            // Other plugins can read this message through Error.
            AppDomain.CurrentDomain.SetData(ErrorKey, e.Message);
            log.LogError($"Exemplaire n° {index + 1} : sauvegarde de test impossible ({e.Message}). CET EXEMPLAIRE ÉCRIT DANS LA VRAIE SAUVEGARDE.");
        }
    }
}
