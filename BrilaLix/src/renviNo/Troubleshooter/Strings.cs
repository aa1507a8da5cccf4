/*
 * Each Troubleshooter text is a property that looks up its key through LocaleStrings on every
 * read; nothing is cached here.
 */
using BrilaLix.Common;

namespace BrilaLix.renviNo.Troubleshooter.Locale
{
    /// <summary>
    /// The Troubleshooter's texts, over LocaleStrings.
    /// </summary>
    public static class Strings
    {
        public static string TROUBLESHOOTER_TEXT { get { return GetLocalizedString("TROUBLESHOOTER_TEXT"); } }

        public static string STUCK_AT_INITIALIZING_FORM_TEXT { get { return GetLocalizedString("STUCK_AT_INITIALIZING_FORM_TEXT"); } }

        public static string GetLocalizedString(string key)
        {
            return LocaleStrings.GetLocalizedString(key);
        }
    }
}
