using System;
using System.Diagnostics;

namespace BrilaLix.Common
{
    public static class ProcessUtils
    {
        /// <summary>
        /// Starts the file without the caller's administrator rights: on Windows through runas at
        /// the basic-user trust level; where the OS has no elevation, a plain start in that folder.
        /// </summary>
        public static void ExecuteProcessUnElevated(string path, string args, string dir)
        {
            ProcessStartInfo info = new ProcessStartInfo(path, args);
            info.WorkingDirectory = dir;
            info.UseShellExecute = false;
            if (Type.GetType("Mono.Runtime") == null && Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                info.FileName = "runas.exe";
                info.Arguments = string.Format("/trustlevel:0x20000 \"\\\"{0}\\\" {1}\"", path, args);
            }
            Process.Start(info);
        }
    }
}
