using System.Collections.Generic;
using UnityEngine;

namespace Localization
{
    /// <summary>
    /// The current language: its string table, loaded from Resources/Languages/&lt;Language&gt;.txt
    /// (one "key=value" a line; blank lines and lines starting with '#' are skipped), and its fonts.
    /// </summary>
    public static class Locale
    {
        private const string DefaultLanguage = "English";

        private static string currentLanguage;
        private static FontPackage fontPackage;

        public static Dictionary<string, string> CurrentLanguageStrings { get; private set; } = new Dictionary<string, string>();

        public static bool currentLanguageHasBeenSet { get; set; }

        /// <summary>
        /// Starts as the platform's language; LocalizeBase applies it on the first label's Start.
        /// </summary>
        public static SystemLanguage PlayerLanguage { get; set; } = Application.systemLanguage;

        /// <summary>
        /// Setting a language name loads its table and font package; a language without a table
        /// falls back to English.
        /// </summary>
        public static string CurrentLanguage
        {
            get => currentLanguage;
            set
            {
                TextAsset table = Resources.Load("Languages/" + value) as TextAsset;
                if (table == null && value != DefaultLanguage)
                {
                    Debug.LogWarning("No strings for language " + value + "; using " + DefaultLanguage + ".");
                    value = DefaultLanguage;
                    table = Resources.Load("Languages/" + value) as TextAsset;
                }
                currentLanguage = value;
                CurrentLanguageStrings = table != null ? Parse(table.text) : new Dictionary<string, string>();
                fontPackage = LoadFontPackage(value);
            }
        }

        /// <summary>
        /// The fonts of the current language, or of English before any language is set.
        /// </summary>
        public static FontPackage currentFontPackage
        {
            get
            {
                if (fontPackage == null)
                {
                    fontPackage = LoadFontPackage(currentLanguage ?? DefaultLanguage);
                }
                return fontPackage;
            }
        }

        private static FontPackage LoadFontPackage(string language)
        {
            FontPackage package = Resources.Load<FontPackage>("Fonts/" + language);
            if (package == null)
            {
                package = Resources.Load<FontPackage>("Fonts/" + DefaultLanguage);
            }
            return package != null ? package : ScriptableObject.CreateInstance<FontPackage>();
        }

        private static Dictionary<string, string> Parse(string text)
        {
            var strings = new Dictionary<string, string>();
            foreach (string rawLine in text.Split('\n'))
            {
                string line = rawLine.TrimEnd('\r');
                int separator = line.IndexOf('=');
                if (line.Length == 0 || line[0] == '#' || separator <= 0)
                {
                    continue;
                }
                strings[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim();
            }
            return strings;
        }
    }
}
