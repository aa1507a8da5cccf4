/*
 * Finds the parent process id, then opens that process and reads the path of its main module. The
 * file-name property cuts that path down to its last part. Any exception on the way, from a parse,
 * a missing process or denied access, makes the path empty, and the file name empty with it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace BrilaLix.Common
{
    /// <summary>
    /// The executable of the process that started this one; empty when it can't be found.
    /// </summary>
    public static class ProcessDetails
    {
        public static string CurrentProcessParentFullPath
        {
            get
            {
                try
                {
                    return Process.GetProcessById(GetParentProcessId()).MainModule.FileName;
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }

        public static string CurrentProcessParentFileName
        {
            get { return Path.GetFileName(CurrentProcessParentFullPath); }
        }

        private static int GetParentProcessId()
        {
            if (File.Exists("/proc/self/stat"))
            {
                // "pid (name) state ppid ...": the name may hold spaces, so count after its ')'.
                string stat = File.ReadAllText("/proc/self/stat");
                // For "1234 (my app) S 1 ...", the text after ") " is "S 1 ...", and its second
                // field, "1", is the parent id.
                return int.Parse(stat.Substring(stat.LastIndexOf(')') + 2).Split(' ')[1]);
            }
            PROCESS_BASIC_INFORMATION pbi = new PROCESS_BASIC_INFORMATION();
            int returnLength;
            // Class 0 asks for PROCESS_BASIC_INFORMATION, whose InheritedFromUniqueProcessId field
            // holds the parent id.
            NtQueryInformationProcess(Process.GetCurrentProcess().Handle, 0, ref pbi, Marshal.SizeOf(pbi), out returnLength);
            return pbi.InheritedFromUniqueProcessId.ToInt32();
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct PROCESS_BASIC_INFORMATION
        {
            /// <summary>
            /// The fields are pointer-sized to match the native record in both 32-bit and 64-bit
            /// processes.
            /// </summary>
            public IntPtr ExitStatus;
            public IntPtr PebBaseAddress;
            public IntPtr AffinityMask;
            public IntPtr BasePriority;
            public IntPtr UniqueProcessId;
            public IntPtr InheritedFromUniqueProcessId;
        }

        [DllImport("ntdll.dll")]
        private static extern int NtQueryInformationProcess(IntPtr processHandle, int processInformationClass,
            ref PROCESS_BASIC_INFORMATION processInformation, int processInformationLength, out int returnLength);
    }
}
