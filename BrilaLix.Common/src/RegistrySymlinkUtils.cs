/*
 * Creates and removes a registry symbolic link under HKLM, so that the WOW6432Node copy of the
 * product key resolves to the 64-bit key. SymlinkCreator creates the link key with the create-link
 * option, then writes the target's native path into its SymbolicLinkValue. RemoveRegistrySymlink
 * opens the link itself, not its target, and deletes it through ntdll. Both pass each status
 * through Check, which throws on any nonzero code, and close the key handle in finally even when a
 * step throws.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;

namespace BrilaLix.Common
{
    /// <summary>
    /// Makes HKLM\SOFTWARE\WOW6432Node\&lt;product key&gt; a registry link to HKLM\SOFTWARE\&lt;product key&gt;,
    /// so 32-bit parts see the same values. Needs advapi32/ntdll: where they are missing the call throws.
    /// </summary>
    public static class RegistrySymlinkUtils
    {
        /// <summary>
        /// The predefined root handle for HKEY_LOCAL_MACHINE, which both methods open their paths
        /// under.
        /// </summary>
        private static readonly UIntPtr HKEY_LOCAL_MACHINE = new UIntPtr(0x80000002u);
        private const int REG_OPTION_CREATE_LINK = 0x2;
        private const int REG_OPTION_OPEN_LINK = 0x8;
        private const int KEY_ALL_ACCESS = 0xF003F;
        private const int KEY_CREATE_LINK = 0x20;
        /// <summary>
        /// Requests the 64-bit registry view, so a 32-bit process addresses the literal WOW6432Node
        /// path instead of being redirected.
        /// </summary>
        private const int KEY_WOW64_64KEY = 0x100;
        private const int DELETE = 0x10000;
        /// <summary>
        /// The value type the registry requires for SymbolicLinkValue.
        /// </summary>
        private const int REG_LINK = 6;

        /// <summary>
        /// Relative to HKLM; it is the link's own path, not its target's.
        /// </summary>
        private static string LinkPath
        {
            get { return @"SOFTWARE\WOW6432Node\" + RegistryManager.ProductKeyName; }
        }

        public static void SymlinkCreator()
        {
            IntPtr key;
            int disposition;
            Check(RegCreateKeyEx(HKEY_LOCAL_MACHINE, LinkPath, 0, null, REG_OPTION_CREATE_LINK,
                KEY_ALL_ACCESS | KEY_CREATE_LINK | KEY_WOW64_64KEY, IntPtr.Zero, out key, out disposition));
            try
            {
                // The target is the kernel-form path of the 64-bit key, as UTF-16 with no
                // terminating null, and its length is passed in bytes.
                byte[] target = Encoding.Unicode.GetBytes(@"\Registry\Machine\SOFTWARE\" + RegistryManager.ProductKeyName);
                Check(RegSetValueEx(key, "SymbolicLinkValue", 0, REG_LINK, target, target.Length));
            }
            finally
            {
                RegCloseKey(key);
            }
        }

        /// <summary>
        /// Deletes the link itself, not the key it points to.
        /// </summary>
        public static void RemoveRegistrySymlink()
        {
            IntPtr key;
            // REG_OPTION_OPEN_LINK opens the link key itself; without it the open would follow the
            // link, and the delete below would remove the product key.
            Check(RegOpenKeyEx(HKEY_LOCAL_MACHINE, LinkPath, REG_OPTION_OPEN_LINK, DELETE | KEY_WOW64_64KEY, out key));
            try
            {
                // Deletes whatever key the handle refers to, which is the link because of the open
                // option above.
                Check(NtDeleteKey(key));
            }
            finally
            {
                RegCloseKey(key);
            }
        }

        /// <summary>
        /// Registry calls return 0 on success, so any other value becomes a Win32Exception built
        /// from that code.
        /// </summary>
        private static void Check(int result)
        {
            if (result != 0)
                throw new Win32Exception(result);
        }

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int RegCreateKeyEx(UIntPtr hKey, string subKey, int reserved, string lpClass, int options,
            int samDesired, IntPtr securityAttributes, out IntPtr result, out int disposition);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int RegOpenKeyEx(UIntPtr hKey, string subKey, int options, int samDesired, out IntPtr result);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int RegSetValueEx(IntPtr hKey, string valueName, int reserved, int type, byte[] data, int dataSize);

        [DllImport("advapi32.dll")]
        private static extern int RegCloseKey(IntPtr hKey);

        [DllImport("ntdll.dll")]
        private static extern int NtDeleteKey(IntPtr hKey);
    }
}
