using System;
using System.Collections.Generic;
using BrilaLix.Common;
using Microsoft.VisualBasic.Devices;

namespace BrilaLix.BrilaLixUI
{
    /// <summary>
    /// Helpers of one MainWindow (MainWindow.Utils).
    /// </summary>
    internal class MainWindowUtils
    {
        private const ulong RequiredRAM = 2UL * 1024 * 1024 * 1024;
        private readonly MainWindow ParentWindow;

        internal MainWindowUtils(MainWindow window)
        {
            ParentWindow = window;
        }

        /// <summary>
        /// An instance needs 2 GB of free memory.
        /// </summary>
        internal bool IsSufficientRAMAvailable()
        {
            return new ComputerInfo().AvailablePhysicalMemory >= RequiredRAM;
        }

        internal string GetVideoTutorialUrl(string packageName)
        {
            return RegistryManager.Instance.Host + "/video_tutorial?app_pkg=" + Uri.EscapeDataString(packageName);
        }

        internal void SetDPIFromBootParameters(string bootParameters, string dpi)
        {
            ParentWindow.EngineInstanceRegistry.BootParameters = BrilaLix.Common.Utils.SetDpiInBootParameters(bootParameters, dpi);
        }

        /// <summary>
        /// Tells the frontend which key-map scheme ("moba", "normal") the package plays with.
        /// </summary>
        internal void SetKeyMapping(string packageName, string scheme)
        {
            ParentWindow.mFrontendHandler.SendFrontendRequestAsync("setKeyMappingScheme",
                new Dictionary<string, string> { { "package", packageName }, { "scheme", scheme } });
        }
    }
}
