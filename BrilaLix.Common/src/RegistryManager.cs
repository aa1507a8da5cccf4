/*
 * Every property reads or writes the registry on each access and caches no values. Root values
 * live under HKLM\BaseKeyPath, and instance values under BaseKeyPath\Guest\<vm> through
 * GuestRegistry and InstanceRegistry. All of them go through the static GetValue and SetValue,
 * which open the key under one shared lock. Missing keys or values read as empty text, 0 or false,
 * and writes create the key as needed.
 */
using System;
using System.Globalization;
using Microsoft.Win32;

namespace BrilaLix.Common
{
    /// <summary>
    /// Settings of the whole product, read and written through under HKLM\BaseKeyPath. The suffix is
    /// the one InstallerWrapper.RunBrilaLix computes, so every program reads the same key.
    /// </summary>
    public class RegistryManager
    {
        internal const string ProductKeyName = "BrilaLix_china_gmgr64";

        private static RegistryManager sInstance;

        public static RegistryManager Instance
        {
            // Created on first use. The object holds no values, so every instance reads the same
            // registry.
            get { return sInstance ?? (sInstance = new RegistryManager()); }
        }

        /// <summary>
        /// Drops the cached instance, so the next use reads the key anew.
        /// </summary>
        public static void ClearRegistryMangerInstance()
        {
            sInstance = null;
        }

        public string BaseKeyPath { get; } = @"Software\" + ProductKeyName;

        public GuestRegistry Guest
        {
            // Returns a new wrapper on each call. It holds only the path, so nothing is cached.
            get { return new GuestRegistry(BaseKeyPath + @"\Guest"); }
        }

        public string InstallDir { get { return GetString("InstallDir"); } set { SetValue("InstallDir", value); } }
        public string DataDir { get { return GetString("DataDir"); } set { SetValue("DataDir", value); } }
        public string ClientInstallDir { get { return GetString("ClientInstallDir"); } set { SetValue("ClientInstallDir", value); } }
        /// <summary>
        /// Another name for ClientInstallDir: both read and write the same value.
        /// </summary>
        public string GMInstallDir { get { return ClientInstallDir; } set { ClientInstallDir = value; } }
        public string Version { get { return GetString("Version"); } set { SetValue("Version", value); } }
        public string ClientVersion { get { return GetString("ClientVersion"); } set { SetValue("ClientVersion", value); } }
        public string UserGuid { get { return GetString("UserGuid"); } set { SetValue("UserGuid", value); } }
        public string UserSelectedLocale { get { return GetString("UserSelectedLocale"); } set { SetValue("UserSelectedLocale", value); } }
        public string BossKey { get { return GetString("BossKey"); } set { SetValue("BossKey", value); } }
        public string RegisteredEmail { get { return GetString("RegisteredEmail"); } set { SetValue("RegisteredEmail", value); } }

        /// <summary>
        /// The cloud host that stats and web calls go to.
        /// </summary>
        public string Host { get { return GetString("Host"); } set { SetValue("Host", value); } }

        public string[] VmList
        {
            // A multi-string value comes back as string[]. A missing value, or one of another
            // type, gives an empty array. Writing null stores an empty string, which then also
            // reads as an empty array.
            get { return GetValue(BaseKeyPath, "VmList", null) as string[] ?? new string[0]; }
            set { SetValue(BaseKeyPath, "VmList", value); }
        }

        /// <summary>
        /// Ports read as 0 when unset. A text value is converted, so "2881" gives 2881, and
        /// non-numeric text throws FormatException.
        /// </summary>
        public int AgentServerPort { get { return GetInt("AgentServerPort"); } set { SetValue("AgentServerPort", value); } }
        public int PartnerServerPort { get { return GetInt("PartnerServerPort"); } set { SetValue("PartnerServerPort", value); } }
        public int FrontendServerPort { get { return GetInt("FrontendServerPort"); } set { SetValue("FrontendServerPort", value); } }

        public bool TranslucentControlsEnabled
        {
            get { return GetInt("TranslucentControlsEnabled") != 0; }
            set { SetValue("TranslucentControlsEnabled", value ? 1 : 0); }
        }

        public double TranslucentControlsTransparency
        {
            // Kept as invariant text, so "0.75" reads as 0.75 whatever the user's culture. An
            // unset value gives 0.5.
            get { return double.Parse(GetString("TranslucentControlsTransparency", "0.5"), CultureInfo.InvariantCulture); }
            set { SetValue("TranslucentControlsTransparency", value.ToString(CultureInfo.InvariantCulture)); }
        }

        public int TroubleshooterDuration { get { return GetInt("TroubleshooterDuration"); } set { SetValue("TroubleshooterDuration", value); } }
        public int TroubleshooterFrequency { get { return GetInt("TroubleshooterFrequency"); } set { SetValue("TroubleshooterFrequency", value); } }
        public string TroubleshooterFrequencyJson { get { return GetString("TroubleshooterFrequencyJson"); } set { SetValue("TroubleshooterFrequencyJson", value); } }
        public string TroubleshooterExecutedIssues { get { return GetString("TroubleshooterExecutedIssues"); } set { SetValue("TroubleshooterExecutedIssues", value); } }
        public string TroubleshooterLogsReadingJson { get { return GetString("TroubleshooterLogsReadingJson"); } set { SetValue("TroubleshooterLogsReadingJson", value); } }
        public string TroubleshooterTestRPC { get { return GetString("TroubleshooterTestRPC"); } set { SetValue("TroubleshooterTestRPC", value); } }
        public string TroubleshooterTestStuckAtLoading { get { return GetString("TroubleshooterTestStuckAtLoading"); } set { SetValue("TroubleshooterTestStuckAtLoading", value); } }
        public string TroubleshooterUpdateDateUTC { get { return GetString("TroubleshooterUpdateDateUTC"); } set { SetValue("TroubleshooterUpdateDateUTC", value); } }

        private string GetString(string name, string defaultValue = "")
        {
            // Any stored type comes back as text: a DWORD of 5 reads as "5".
            return Convert.ToString(GetValue(BaseKeyPath, name, defaultValue), CultureInfo.InvariantCulture);
        }

        private int GetInt(string name)
        {
            return Convert.ToInt32(GetValue(BaseKeyPath, name, 0), CultureInfo.InvariantCulture);
        }

        private void SetValue(string name, object value)
        {
            SetValue(BaseKeyPath, name, value);
        }

        /// <summary>
        /// One key open at a time: Mono's managed registry can hand a reader an old value while
        /// another thread opens or closes the same key.
        /// </summary>
        private static readonly object sLock = new object();

        internal static object GetValue(string keyPath, string name, object defaultValue)
        {
            lock (sLock)
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyPath))
            {
                // A missing key gives the default, just as a missing value does.
                return key == null ? defaultValue : key.GetValue(name, defaultValue);
            }
        }

        internal static void SetValue(string keyPath, string name, object value)
        {
            // CreateSubKey opens the key for writing and creates it when absent. Under HKLM this
            // needs write rights on that key; without them it throws.
            lock (sLock)
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(keyPath))
            {
                // RegistryKey.SetValue picks the type from the value: an int becomes a DWORD, a
                // string a REG_SZ and a string[] a multi-string. Null is stored as an empty
                // string, so no setter deletes a value.
                key.SetValue(name, value ?? string.Empty);
            }
        }
    }

    /// <summary>
    /// Guest[vmName]: the values of one instance, under Guest\vmName.
    /// </summary>
    public class GuestRegistry
    {
        private readonly string mKeyPath;

        internal GuestRegistry(string keyPath)
        {
            mKeyPath = keyPath;
        }

        public InstanceRegistry this[string vmName]
        {
            // Guest["vm1"] gives Software\BrilaLix_china_gmgr64\Guest\vm1. The name is appended as
            // given, so a name holding "\" reaches a deeper key.
            get { return new InstanceRegistry(mKeyPath + @"\" + vmName); }
        }
    }

    public class InstanceRegistry
    {
        private readonly string mKeyPath;

        internal InstanceRegistry(string keyPath)
        {
            mKeyPath = keyPath;
        }

        public string DisplayName { get { return GetString("DisplayName"); } set { Set("DisplayName", value); } }
        public string LastBootDate { get { return GetString("LastBootDate"); } set { Set("LastBootDate", value); } }
        public string BootParameters { get { return GetString("BootParameters"); } set { Set("BootParameters", value); } }
        /// <summary>
        /// Stored as 1 or 0; any non-zero DWORD reads as true.
        /// </summary>
        public bool IsOneTimeSetupDone { get { return GetInt("IsOneTimeSetupDone") != 0; } set { Set("IsOneTimeSetupDone", value ? 1 : 0); } }
        public int VCPUs { get { return GetInt("VCPUs"); } set { Set("VCPUs", value); } }
        public int Memory { get { return GetInt("Memory"); } set { Set("Memory", value); } }
        /// <summary>
        /// Read as a plain int. Unset, it is 0, which matches no GLRenderMode member.
        /// </summary>
        public int GlRenderMode { get { return GetInt("GlRenderMode"); } set { Set("GlRenderMode", value); } }
        public int GuestWidth { get { return GetInt("GuestWidth"); } set { Set("GuestWidth", value); } }
        public int GuestHeight { get { return GetInt("GuestHeight"); } set { Set("GuestHeight", value); } }

        private string GetString(string name)
        {
            // Follows the same rules as the root values: a missing key or value reads as "" here
            // and as 0 in GetInt.
            return Convert.ToString(RegistryManager.GetValue(mKeyPath, name, string.Empty), CultureInfo.InvariantCulture);
        }

        private int GetInt(string name)
        {
            return Convert.ToInt32(RegistryManager.GetValue(mKeyPath, name, 0), CultureInfo.InvariantCulture);
        }

        private void Set(string name, object value)
        {
            RegistryManager.SetValue(mKeyPath, name, value);
        }
    }
}
