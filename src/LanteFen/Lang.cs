using System;
using UnityEngine.Localization.Settings;

namespace LanteFen;

// Every text the mod shows the player comes in two languages : French, then
// English for all the others.
internal static class Lang
{
    public static bool IsFrench
    {
        get
        {
            try
            {
                // Any code starting with "fr", such as fr-CA, counts as French. A missing locale
                // or a failing lookup falls back to English.
                var code = LocalizationSettings.SelectedLocale?.Identifier.Code;
                return code != null && code.StartsWith("fr", StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public static string Pick(string fr, string en) => IsFrench ? fr : en;
}
