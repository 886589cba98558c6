/*
 * Maps locale codes to native language names, maps a .NET culture to one of the supported locales,
 * and picks per-locale text from a dictionary. All and NativeNames are parallel arrays.
 * Strings.Get also indexes its rows by position in All, so the order of All is shared state.
 */
using System;

namespace GarveVel.Palette
{
    public static class Locales
    {
        public static readonly string[] All = { "en", "zh-Hans", "zh-Hant", "ja", "ko",
                                                "de", "fr", "it", "es" };
        public static readonly string[] NativeNames = { "English", "简体中文", "繁體中文", "日本語", "한국어",
                                                        "Deutsch", "Français", "Italiano", "Español" };

        public static string NativeName(string locale)
        {
            int i = Array.IndexOf(All, locale);
            // An unknown or null locale gives index -1, which falls back to entry 0, English.
            return NativeNames[i < 0 ? 0 : i];
        }

        public static string FromCulture(System.Globalization.CultureInfo culture)
        {
            string name = culture.Name;
            // Chinese is split by region or script: "zh-TW" gives zh-Hant, while "zh-CN" and plain
            // "zh" give zh-Hans.
            if (name.StartsWith("zh", StringComparison.OrdinalIgnoreCase))
            {
                return name.IndexOf("TW", StringComparison.OrdinalIgnoreCase) >= 0
                    || name.IndexOf("HK", StringComparison.OrdinalIgnoreCase) >= 0
                    || name.IndexOf("MO", StringComparison.OrdinalIgnoreCase) >= 0
                    || name.IndexOf("Hant", StringComparison.OrdinalIgnoreCase) >= 0
                        ? "zh-Hant" : "zh-Hans";
            }
            string two = culture.TwoLetterISOLanguageName;
            foreach (string l in All)
            {
                if (string.Equals(l, two, StringComparison.OrdinalIgnoreCase)) return l;
            }
            // Unsupported languages such as "pt-BR" end here, as does the invariant culture, whose
            // language is "iv".
            return "en";
        }

        public static string Pick(System.Collections.Generic.Dictionary<string, string> values,
                                  string locale, string fallback)
        {
            if (values == null) return fallback;
            string v;
            if (values.TryGetValue(locale, out v) && v.Length > 0) return v;
            if (values.TryGetValue("en", out v) && v.Length > 0) return v;
            return fallback;
        }
    }
}
