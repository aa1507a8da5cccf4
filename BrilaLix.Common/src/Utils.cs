using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace BrilaLix.Common
{
    public static class Utils
    {
        private const int DefaultAdbPort = 5555;
        private static readonly Regex sDpiRegex = new Regex(@"(^|\s)DPI=(\d+)");
        private static FileStream sRunningLock;

        /// <summary>
        /// The name the user gave the instance, else its vm name.
        /// </summary>
        public static string GetDisplayName(string vmName)
        {
            string displayName = RegistryManager.Instance.Guest[vmName].DisplayName;
            return string.IsNullOrEmpty(displayName) ? vmName : displayName;
        }

        /// <summary>
        /// Clears read-only and other attributes of every file and folder below the folder.
        /// </summary>
        public static void SetAttributesNormal(DirectoryInfo dir)
        {
            foreach (FileSystemInfo info in dir.GetFileSystemInfos("*", SearchOption.AllDirectories))
                info.Attributes = info is DirectoryInfo ? FileAttributes.Directory : FileAttributes.Normal;
            dir.Attributes = FileAttributes.Directory;
        }

        /// <summary>
        /// The value of "DPI=" in an instance's boot parameters; null when they name none.
        /// </summary>
        public static string GetDpiFromBootParameters(string bootParameters)
        {
            Match match = sDpiRegex.Match(bootParameters ?? string.Empty);
            return match.Success ? match.Groups[2].Value : null;
        }

        /// <summary>
        /// The boot parameters with "DPI=" set to the dpi, added when they named none.
        /// </summary>
        public static string SetDpiInBootParameters(string bootParameters, string dpi)
        {
            bootParameters = bootParameters ?? string.Empty;
            return sDpiRegex.IsMatch(bootParameters) ? sDpiRegex.Replace(bootParameters, "${1}DPI=" + dpi) : (bootParameters + " DPI=" + dpi).Trim();
        }

        public static string GetUserGUID()
        {
            return RegistryManager.Instance.UserGuid;
        }

        /// <summary>
        /// Takes the named mutex; true when another process holds it already. Mono's named mutexes
        /// do not reach other processes, so there a file lock of the same name stands beside it.
        /// </summary>
        public static bool IsAlreadyRunning(string name, ref Mutex mutex)
        {
            bool createdNew;
            mutex = new Mutex(true, name, out createdNew);
            if (!createdNew)
                return true;
            if (Type.GetType("Mono.Runtime") == null)
                return false;
            try
            {
                sRunningLock = new FileStream(Path.Combine(Path.GetTempPath(), name + ".lock"),
                    FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
                sRunningLock.Lock(0, 1);
                return false;
            }
            catch (IOException)
            {
                return true;
            }
        }

        public static bool FindProcessByName(string name)
        {
            if (Process.GetProcessesByName(name).Length > 0)
                return true;
            // Under Mono another managed program's process is named after mono itself: look for
            // the program's file on the command lines of the mono processes.
            foreach (string dir in Directory.Exists("/proc") ? Directory.GetDirectories("/proc") : new string[0])
            {
                try
                {
                    string[] argv = File.ReadAllText(Path.Combine(dir, "cmdline")).Split('\0');
                    string program = argv.Skip(1).FirstOrDefault(arg => !arg.StartsWith("-"));
                    if (Path.GetFileName(argv[0]).StartsWith("mono") && program != null
                        && string.Equals(Path.GetFileName(program), name + ".exe", StringComparison.OrdinalIgnoreCase))
                        return true;
                }
                catch (IOException)
                {
                    // The process ended meanwhile.
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
            return false;
        }

        /// <summary>
        /// The guest's adb port.
        /// </summary>
        public static int GetAdbPort()
        {
            return DefaultAdbPort;
        }

        /// <summary>
        /// Starts the command without waiting for it.
        /// </summary>
        public static void RunCmdAsync(string prog, string args)
        {
            ProcessStartInfo info = new ProcessStartInfo(prog, args);
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            Process.Start(info);
        }
    }
}
