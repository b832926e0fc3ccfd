using LanteFen;

namespace ObvoVia;

// A user-facing string in both languages of the mod. French is the original;
// English is the fallback for every other locale.
internal readonly struct Text
{
    public readonly string Fr;
    public readonly string En;

    private Text(string fr, string en)
    {
        Fr = fr;
        En = en;
    }

    public static Text Of(string fr, string en) => new(fr, en);

    /// <summary>
    /// Picks directly, without building a Text.
    /// </summary>
    public static string Pick(string fr, string en) => Lang.Pick(fr, en);

    /// <summary>
    /// The language is chosen at each call, so a locale change shows on the next conversion.
    /// </summary>
    public override string ToString() => Lang.Pick(Fr, En);
}
