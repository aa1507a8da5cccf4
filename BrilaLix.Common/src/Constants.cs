namespace BrilaLix.Common
{
    public static class Constants
    {
        /// <summary>
        /// Prefix of the locale keys that name keyboard and mouse keys.
        /// </summary>
        public const string ImapLocaleStringsConstant = "IMAP_";
    }
}
