using System.Diagnostics;
using System.IO;

namespace BrilaLix.Common
{
    public static class MiscUtils
    {
        /// <summary>
        /// Extracts the archive into the folder with the 7-Zip program of the install folder;
        /// returns its exit code.
        /// </summary>
        public static int Extract7Zip(string archivePath, string destinationDir)
        {
            ProcessStartInfo info = new ProcessStartInfo(Path.Combine(RegistryManager.Instance.InstallDir, "7z.exe"),
                string.Format("x \"{0}\" -o\"{1}\" -aoa -y", archivePath, destinationDir));
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            using (Process process = Process.Start(info))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }
}
