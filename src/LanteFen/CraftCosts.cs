using System;
using System.Collections.Generic;
using HarmonyLib;

namespace LanteFen;

// One designated plugin rescales the craft costs from their vanilla values by
// the combined factor of every registered discount. The patch belongs to this
// shared class library so that several plugins installed together patch the
// craft menu only once.

internal static class CraftCosts
{
    /// <summary>
    /// Keys into AppDomain data, which every plugin copy in the process shares. The owner key is
    /// set once, by the first plugin to call Install.
    /// </summary>
    private const string OwnerKey = "evrivik.craft.owner";
    private const string ProvidersKey = "evrivik.craft.providers";

    // Never built for free, whatever the discounts say.
    private const float MinFactor = 0.25f;

    // Every BuildType value below this is checked; a non-recipe key is simply
    // absent from the dictionary.
    private const int MaxBuildId = 512;

    /// <summary>
    /// Vanilla quantities per build id, taken the first time a list is seen. Every rescale starts
    /// from these, so discounts never compound on an already scaled cost.
    /// </summary>
    private static readonly Dictionary<int, int[]> Originals = new();
    private static float _appliedFactor = 1f;
    private static bool _isOwner;

    public static void RegisterDiscount(string id, Func<float> discount)
    {
        // All plugin copies lock the same AppDomain object, so concurrent registrations cannot
        // drop each other's entry. Registering an id again replaces its discount.
        lock (AppDomain.CurrentDomain)
        {
            var providers = (AppDomain.CurrentDomain.GetData(ProvidersKey) as Dictionary<string, Func<float>>)
                            ?? new Dictionary<string, Func<float>>();
            providers[id] = discount;
            AppDomain.CurrentDomain.SetData(ProvidersKey, providers);
        }
    }

    // Combined factor: every discount takes its share off what is left,
    // never below MinFactor.
    public static float Factor
    {
        get
        {
            var factor = 1f;
            if (AppDomain.CurrentDomain.GetData(ProvidersKey) is Dictionary<string, Func<float>> providers)
            {
                foreach (var discount in providers.Values)
                {
                    try
                    {
                        // Each discount is clamped to 0..0.9 and taken off what remains. For
                        // example, 0.5 and 0.5 give 0.25, and a third 0.5 gives 0.125, which is
                        // raised to MinFactor.
                        factor *= 1f - UnityEngine.Mathf.Clamp(discount(), 0f, 0.9f);
                    }
                    catch (Exception)
                    {
                        // A broken provider must not take the others down with it.
                    }
                }
            }

            return UnityEngine.Mathf.Max(MinFactor, factor);
        }
    }

    public static void Install(Harmony harmony, string owner)
    {
        lock (AppDomain.CurrentDomain)
        {
            // The first caller wins. Later callers return without patching, and since their
            // _isOwner stays false, their Sync does nothing.
            if (AppDomain.CurrentDomain.GetData(OwnerKey) != null)
            {
                return;
            }

            AppDomain.CurrentDomain.SetData(OwnerKey, owner);
            _isOwner = true;
        }

        // The costs are synced before the menu opens, refreshes its cost
        // items or makes a purchase.
        var sync = new HarmonyMethod(typeof(CraftCosts), nameof(SyncPrefix));
        foreach (var name in new[] { nameof(CraftMenu.Open), nameof(CraftMenu.RefreshCostItems), nameof(CraftMenu.TryPurchase) })
        {
            var target = AccessTools.Method(typeof(CraftMenu), name);
            // A method the game lacks is skipped, so the other patches still go in.
            if (target != null)
            {
                harmony.Patch(target, prefix: sync);
            }
        }
    }

    private static void SyncPrefix() => Safe.Run("Coûts de craft", Sync);

    public static void Sync()
    {
        if (!_isOwner)
        {
            return;
        }

        var costs = CraftMenu._craftingCosts;
        if (costs == null)
        {
            return;
        }

        var factor = Factor;
        // Lists are rewritten only when the factor moved or a list was captured fresh below.
        var changed = !UnityEngine.Mathf.Approximately(factor, _appliedFactor);

        for (var i = 0; i < MaxBuildId; i++)
        {
            var type = (BuildType)i;
            if (!costs.ContainsKey(type))
            {
                continue;
            }

            var list = costs[type];
            // A list with no stored originals, or with a different length, has its current
            // quantities taken as vanilla.
            if (!Originals.TryGetValue(i, out var original) || original.Length != list.Count)
            {
                original = new int[list.Count];
                for (var j = 0; j < list.Count; j++)
                {
                    original[j] = list[j].quantity;
                }

                Originals[i] = original;
                changed = true;
            }

            if (!changed)
            {
                continue;
            }

            for (var j = 0; j < list.Count; j++)
            {
                // The list holds structs: read, change and write back.
                var entry = list[j];
                // The cost is rounded up and never below 1. For example, 7 at 0.5 gives 3.5, which
                // becomes 4. A factor of 1 or more restores the original.
                entry.quantity = factor >= 1f ? original[j] : UnityEngine.Mathf.Max(1, UnityEngine.Mathf.CeilToInt(original[j] * factor));
                list[j] = entry;
            }
        }

        // Lets the next call skip the rewrite when nothing has changed.
        _appliedFactor = factor;
    }

    // Sets the ingredient list of a recipe.
    public static void AddRecipe(BuildType type, params (ResourceType Resource, int Amount)[] ingredients)
    {
        var costs = CraftMenu._craftingCosts;
        var list = new Il2CppSystem.Collections.Generic.List<Build.ResourceTypeQuantity>();
        foreach (var (resource, amount) in ingredients)
        {
            list.Add(new Build.ResourceTypeQuantity { resourceType = resource, quantity = amount });
        }

        // Replaces any list already held for this type.
        costs[type] = list;
    }
}
