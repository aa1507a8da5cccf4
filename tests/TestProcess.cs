/*
 * Shared helpers for the process-based tests. One creates a fresh temp folder filled with chosen
 * build outputs. The other starts a program there, captures its standard output and returns its
 * exit code. The assembly attribute turns off xUnit's parallel test runs, because the tests share
 * RegistryManager.Instance and start processes that depend on the same settings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrilaLix.Tests
{
    /// <summary>
    /// Runs a built program of the product as its own process, the way a user starts it.
    /// </summary>
    static class TestProcess
    {
        public static string BinDir
        {
            // The test assembly's own folder, where the built programs and data files are expected
            // to sit alongside it.
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        public static string NewFolder(params string[] filesFromBin)
        {
            // A GUID in the name gives every call its own folder, so tests never see each other's
            // copies.
            string dir = Path.Combine(Path.GetTempPath(), "brilalix-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            foreach (string file in filesFromBin)
                File.Copy(Path.Combine(BinDir, file), Path.Combine(dir, file));
            return dir;
        }

        public static int Run(string fileName, string args, string dir, out string output, IDictionary<string, string> env = null)
        {
            ProcessStartInfo info = new ProcessStartInfo(fileName, args);
            info.WorkingDirectory = dir;
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            if (env != null)
                foreach (KeyValuePair<string, string> pair in env)
                    info.EnvironmentVariables[pair.Key] = pair.Value;
            using (Process process = Process.Start(info))
            {
                // Reading to the end before waiting keeps a child with much output from blocking
                // on a full pipe. ReadToEnd returns when the child closes its output, after which
                // the wait allows up to 60 seconds for it to exit.
                output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(60000), fileName + " did not exit");
                return process.ExitCode;
            }
        }
    }
}
