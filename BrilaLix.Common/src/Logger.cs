/*
 * Every level method goes through Write. Write builds one line of local time, log name, managed
 * thread id, level and message, and appends it under a lock so lines from different threads don't
 * interleave. If InitLog was never called, the first write sets up the default file under the
 * process name.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace BrilaLix.Common
{
    /// <summary>
    /// Appends to Logs\&lt;name&gt;.log under the data folder. A format string is formatted only
    /// when arguments are given; passed alone it is logged as is.
    /// </summary>
    public static class Logger
    {
        private static readonly object sLock = new object();
        private static string sLogFile;
        private static string sName = Process.GetCurrentProcess().ProcessName;

        public static void InitLog(string logFile, string name)
        {
            sName = name;
            if (string.IsNullOrEmpty(logFile))
            {
                string dataDir = RegistryManager.Instance.DataDir;
                // The data folder comes from the registry. When it is empty, the Logs folder goes
                // under the temp folder, for example <temp>\Logs\name.log.
                string dir = Path.Combine(string.IsNullOrEmpty(dataDir) ? Path.GetTempPath() : dataDir, "Logs");
                logFile = Path.Combine(dir, name + ".log");
            }
            sLogFile = logFile;
        }

        public static void Info(string format, params object[] args) { Write("INFO", format, args); }
        public static void Debug(string format, params object[] args) { Write("DEBUG", format, args); }
        public static void Warning(string format, params object[] args) { Write("WARNING", format, args); }
        public static void Error(string format, params object[] args) { Write("ERROR", format, args); }

        private static void Write(string level, string format, object[] args)
        {
            string message = (args == null || args.Length == 0) ? format : string.Format(CultureInfo.InvariantCulture, format, args);
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2} {3}: {4}",
                DateTime.Now, sName, Environment.CurrentManagedThreadId, level, message);
            lock (sLock)
            {
                // The lazy set-up runs inside the lock, so two first writes cannot both choose the
                // file.
                if (sLogFile == null)
                    InitLog(null, sName);
                try
                {
                    // The folder is created again on each write, so logging goes on after the
                    // folder is deleted. Only IOException is swallowed here.
                    Directory.CreateDirectory(Path.GetDirectoryName(sLogFile));
                    File.AppendAllText(sLogFile, line + Environment.NewLine);
                }
                catch (IOException)
                {
                    // Logging never stops the program.
                }
            }
        }
    }
}
