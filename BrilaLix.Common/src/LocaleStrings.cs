/*
 * The dictionary is cached together with the locale it was loaded for. Every access reads
 * UserSelectedLocale from the registry and reloads when it differs, so a locale change takes
 * effect on the next lookup. BrilaLixUIBinding.Bind reads the dictionary directly, while
 * GetLocalizedString adds the fallback to the key.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace BrilaLix.Common
{
    /// <summary>
    /// Texts of the user's locale, read from Locales\&lt;locale&gt;.txt beside the program: one
    /// key=value a line. A key the file lacks comes back as itself.
    /// </summary>
    public static class LocaleStrings
    {
        private static string sLoadedLocale;
        private static Dictionary<string, string> sDictLocalizedString;

        public static Dictionary<string, string> DictLocalizedString
        {
            get
            {
                string locale = RegistryManager.Instance.UserSelectedLocale;
                if (sDictLocalizedString == null || locale != sLoadedLocale)
                {
                    sDictLocalizedString = Load(locale);
                    sLoadedLocale = locale;
                }
                return sDictLocalizedString;
            }
        }

        public static string GetLocalizedString(string key)
        {
            return GetLocalizedString(key, true);
        }

        public static string GetLocalizedString(string key, bool logMissing)
        {
            string value;
            // A null key is never looked up and comes back as null.
            if (key != null && DictLocalizedString.TryGetValue(key, out value))
                return value;
            if (logMissing)
                Logger.Warning("No localized string for " + key);
            return key;
        }

        private static Dictionary<string, string> Load(string locale)
        {
            Dictionary<string, string> strings = new Dictionary<string, string>();
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Locales");
            string file = Path.Combine(dir, locale + ".txt");
            // With no locale, or no file for it, the load falls back to en-US.txt. Without that
            // file too, the dictionary is empty and every key returns as itself.
            if (string.IsNullOrEmpty(locale) || !File.Exists(file))
                file = Path.Combine(dir, "en-US.txt");
            if (!File.Exists(file))
                return strings;
            foreach (string line in File.ReadAllLines(file))
            {
                int pos = line.IndexOf('=');
                // Each line is split at its first "=", so a value may itself hold "=". Lines
                // without "=", or starting with it, are skipped, and a later duplicate key wins. "
                // TITLE = Line one\nLine two" gives the key "TITLE" and a two-line value.
                if (pos > 0)
                    strings[line.Substring(0, pos).Trim()] = line.Substring(pos + 1).Trim().Replace("\\n", "\n");
            }
            return strings;
        }
    }
}
