using System;
using System.Collections.Generic;

namespace LanteFen;

// What you recover when you sell a building. Several plugins can each raise
// it by addition, so their shares stack instead of compounding. Each plugin
// registers its bonus and an active check in the shared app domain data, and
// the plugin that owns the sell patch reads the total.

internal static class RefundBonus
{
    private const string ProvidersKey = "evrivik.refund.providers";
    private const string ActiveKey = "evrivik.refund.active";

    public static void Register(string id, Func<float> bonus, Func<bool> active)
    {
        // Both dictionaries are updated under the shared lock. Registering an id again replaces
        // both its bonus and its check.
        lock (AppDomain.CurrentDomain)
        {
            var providers = (AppDomain.CurrentDomain.GetData(ProvidersKey) as Dictionary<string, Func<float>>)
                            ?? new Dictionary<string, Func<float>>();
            providers[id] = bonus;
            AppDomain.CurrentDomain.SetData(ProvidersKey, providers);
            var checks = (AppDomain.CurrentDomain.GetData(ActiveKey) as Dictionary<string, Func<bool>>)
                         ?? new Dictionary<string, Func<bool>>();
            checks[id] = active;
            AppDomain.CurrentDomain.SetData(ActiveKey, checks);
        }
    }

    public static bool SalvageActive
    {
        get
        {
            // True as soon as any plugin reports active. A check that throws counts as inactive.
            if (AppDomain.CurrentDomain.GetData(ActiveKey) is Dictionary<string, Func<bool>> checks)
            {
                foreach (var active in checks.Values)
                {
                    try
                    {
                        if (active())
                        {
                            return true;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return false;
        }
    }

    public static float Total
    {
        get
        {
            var total = 0f;
            if (AppDomain.CurrentDomain.GetData(ProvidersKey) is Dictionary<string, Func<float>> providers)
            {
                foreach (var bonus in providers.Values)
                {
                    try
                    {
                        // Negative bonuses count as zero, and there is no upper bound. For
                        // example, 0.1 and 0.15 give 0.25.
                        total += UnityEngine.Mathf.Max(0f, bonus());
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return total;
        }
    }
}
