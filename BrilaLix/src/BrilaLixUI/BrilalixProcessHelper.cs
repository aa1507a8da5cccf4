using System.Diagnostics;
using System.IO;
using BrilaLix.Common;

namespace BrilaLix.BrilaLixUI
{
    internal static class BrilalixProcessHelper
    {
        /// <summary>
        /// Starts the key-map UI program (the editor, or with -tips the on-screen controls).
        /// </summary>
        internal static Process RunCKeyMapUI(string args)
        {
            return Process.Start(Path.Combine(RegistryManager.Instance.InstallDir, "HD-KeyMapUI.exe"), args);
        }
    }
}
