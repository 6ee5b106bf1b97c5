using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Alsavex.Core.Culture
{
    /// <summary>
    /// Maps the language names found in media files and file names (ISO 639-1, ISO 639-2/T and /B,
    /// English names, IETF tags) to one IETF language tag: the two-letter code where there is one.
    /// </summary>
    public static class IetfLanguageMapper
    {
        public const string UndefinedLanguage = "und";

        /// <summary>
        /// ISO 639-2/B codes that differ from the 639-2/T codes of the cultures.
        /// </summary>
        private static readonly Dictionary<string, string> BibliographicCodes = new Dictionary<string, string>
        {
            { "alb", "sq" }, { "arm", "hy" }, { "baq", "eu" }, { "bur", "my" }, { "chi", "zh" }, { "cze", "cs" },
            { "dut", "nl" }, { "fre", "fr" }, { "geo", "ka" }, { "ger", "de" }, { "gre", "el" }, { "ice", "is" },
            { "mac", "mk" }, { "mao", "mi" }, { "may", "ms" }, { "per", "fa" }, { "rum", "ro" }, { "slo", "sk" },
            { "tib", "bo" }, { "wel", "cy" }
        };

        private static readonly Lazy<Dictionary<string, string>> Languages = new Lazy<Dictionary<string, string>>(BuildLanguages);

        /// <summary>
        /// The tag of the language, or null when the language is empty, undefined or unknown.
        /// </summary>
        public static string MapLanguage(string language)
        {
            if (string.IsNullOrWhiteSpace(language))
                return null;

            var key = language.Trim().Replace('_', '-');
            if (Languages.Value.TryGetValue(key, out var tag))
                return tag;

            // A tag with a region or script ("en-US", "zh-Hant") maps by its language part.
            var dash = key.IndexOf('-');
            return dash > 0 && Languages.Value.TryGetValue(key.Substring(0, dash), out tag) ? tag : null;
        }

        private static Dictionary<string, string> BuildLanguages()
        {
            var languages = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var culture in CultureInfo.GetCultures(CultureTypes.NeutralCultures).Where(c => c.Name.Length > 0 && !c.Name.Contains("-")))
            {
                var tag = culture.TwoLetterISOLanguageName;
                foreach (var name in new[] { culture.Name, culture.TwoLetterISOLanguageName, culture.ThreeLetterISOLanguageName, culture.EnglishName })
                {
                    if (!string.IsNullOrEmpty(name) && !languages.ContainsKey(name))
                        languages.Add(name, tag);
                }
            }

            foreach (var code in BibliographicCodes)
                languages[code.Key] = code.Value;

            languages.Remove(UndefinedLanguage);
            return languages;
        }
    }
}
