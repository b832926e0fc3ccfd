/*
 * Holds a perk's upgrade type, name, icon source, base value, per-rarity steps and formatters.
 */
using System;

namespace ObvoVia;

internal class PerkDefinition
{
    public UpgradeType Type;
    public Text Name;
    public UpgradeType IconSource;
    public float BaseValue;
    public TemporaryUpgradeRarity MinRarity;
    public float CommonDelta;
    public float RareDelta;
    public float EpicDelta;
    public float LegendaryDelta;
    public float DefaultMaxValue;
    public Func<TemporaryUpgradeChoice, string> FormatChoice;
    public Func<float, string> FormatHud;

    /// <summary>
    /// The current value comes from the upgrade manager, or the base value while no manager exists.
    /// </summary>
    public float GetValue() => UpgradeManager.Instance != null
        ? UpgradeManager.Instance.GetValue(Type)
        : BaseValue;
}
