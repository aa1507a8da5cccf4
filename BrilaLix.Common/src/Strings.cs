/*
 * Holds fixed product and file names, plus folder paths recomputed on every read from
 * RegistryManager's install and data folders. Changed settings are therefore picked up without
 * caching.
 */
using System.IO;

namespace BrilaLix.Common
{
    /// <summary>
    /// Names shared by the product's programs; folders derive from RegistryManager.
    /// </summary>
    public static class Strings
    {
        public static string ProductDisplayName { get { return "BrilaLix"; } }
        public static string ProductIconCompletePath { get { return Path.Combine(RegistryManager.Instance.ClientInstallDir, "BrilaLix.ico"); } }
        public static string CloudDirectory { get { return Path.Combine(RegistryManager.Instance.DataDir, "Cloud"); } }
        /// <summary>
        /// A bare file name, not a path; callers combine it with a folder themselves.
        /// </summary>
        public static string XpacksFileName { get { return "xpacks.json"; } }
        public static string XpacksDirectory { get { return Path.Combine(RegistryManager.Instance.DataDir, "Xpacks"); } }
        public static string TroubleshooterTitle { get { return "BrilaLix Troubleshooter"; } }
        public static string TroubleshooterLockName { get { return "BrilaLix-Troubleshooter-Lock"; } }

        // Routes of the partner and frontend servers.
        public static string IsGMVisible { get { return "isGMVisible"; } }
        public static string IsAppDisplayed { get { return "isAppDisplayed"; } }
        public static string SendFrontendReadyStats { get { return "sendFrontendReadyStats"; } }
    }
}
