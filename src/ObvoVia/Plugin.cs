using BepInEx;
using BepInEx.Unity.IL2CPP;
using HarmonyLib;
using LanteFen;

namespace ObvoVia;

[BepInPlugin("evrivik.obvovia", "ObvoVia", "1.0.0")]
public class Plugin : BasePlugin
{
    public override void Load()
    {
        // A second copy of the game is pointed at its test saves before the
        // game reads any.
        _ = GameInstance.Index;

        var guid = Il2CppUtil.Guid(this);
        var harmony = new Harmony(guid);
        harmony.PatchAll(typeof(Plugin).Assembly);
        // Install takes the same GUID as the Harmony instance; when a second owner calls it,
        // nothing is patched.
        CraftCosts.Install(harmony, guid);
    }
}
