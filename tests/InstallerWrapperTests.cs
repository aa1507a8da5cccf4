/*
 * Tests the installer wrapper both as its own Mono process and by calling its option parser
 * directly. Each process test copies the wrapper and its library into a fresh folder. It places a
 * copy of the test installer program beside them, under the file name the wrapper should pick up,
 * and sets BRILALIX_INSTALLER_EXIT_CODE to the code that program is expected to return. The
 * "installer args:" line in the captured output shows what the wrapper passed on. The direct tests
 * feed GetArg and Parse with space-split arrays and check the rewritten strings, the index and the
 * fields.
 */
using System.Collections.Generic;
using System.IO;
using BrilaLix.Common;
using BrilaLix.InstallerWrapper;
using Xunit;

namespace BrilaLix.Tests
{
    public class InstallerWrapperTests
    {
        static readonly string[] WrapperFiles = { "BrilaLixInstallerWrapper.exe", "HD-Common.dll" };

        /// <summary>
        /// The installer's file name is a parameter because the wrapper's behaviour depends on
        /// which file sits beside it; the updater test uses a different name.
        /// </summary>
        static string WrapperBesideInstaller(string installerName)
        {
            string dir = TestProcess.NewFolder(WrapperFiles);
            File.Copy(Path.Combine(TestProcess.BinDir, "BrilaLixInstaller.exe"), Path.Combine(dir, installerName));
            return dir;
        }

        static int RunWrapper(string dir, string args, int installerExitCode, out string output)
        {
            var env = new Dictionary<string, string> { { "BRILALIX_INSTALLER_EXIT_CODE", installerExitCode.ToString() } };
            return TestProcess.Run("mono", "BrilaLixInstallerWrapper.exe " + args, dir, out output, env);
        }

        [Fact]
        public void ForwardsKnownOptionsToTheInstallerAndExitsWithItsCode()
        {
            string output;
            // "-bogus 7" is unknown, so both it and its value are expected to be dropped, while
            // -pf and -c are joined to their values with '='.
            int exitCode = RunWrapper(WrapperBesideInstaller("BrilaLixInstaller.exe"), "-pf /opt/bl -s -bogus 7 -c chan", 5, out output);

            Assert.Contains("installer args: -pf=/opt/bl -s -c=chan", output);
            Assert.Equal(5, exitCode);
        }

        [Fact]
        public void InstallerExitCodeTwoStartsTheInstalledClient()
        {
            // This second folder acts as the install location. The copied installer program, named
            // BrilaLix.exe, plays the installed client, so exit code 2 from the first run should
            // make the wrapper start it, and that second run prints -force.
            string installDir = TestProcess.NewFolder();
            File.Copy(Path.Combine(TestProcess.BinDir, "BrilaLixInstaller.exe"), Path.Combine(installDir, "BrilaLix.exe"));
            File.Copy(Path.Combine(TestProcess.BinDir, "HD-Common.dll"), Path.Combine(installDir, "HD-Common.dll"));

            string output;
            int exitCode = RunWrapper(WrapperBesideInstaller("BrilaLixInstaller.exe"), "-pf " + installDir, 2, out output);

            Assert.Equal(0, exitCode);
            Assert.Contains("installer args: -force", output);
            // The wrapper is expected to record the -pf folder as the install directory;
            // TrimEnd('/') lets the check pass whether or not a trailing slash was stored.
            Assert.Equal(installDir, RegistryManager.Instance.InstallDir.TrimEnd('/'));
        }

        [Fact]
        public void ParentFileNameGivesHashAndAppName()
        {
            string dir = WrapperBesideInstaller("BrilaLixInstaller.exe");
            // The parent process is a copy of bash named to the setup_native_<hash>_<app>.exe
            // pattern, so the wrapper should take ab12 as -md5 and Game as -app64, and also pass
            // the parent path.
            string parent = Path.Combine(dir, "setup_native_ab12_Game.exe");
            File.Copy("/bin/bash", parent);
            string output;
            // The trailing "; true" keeps bash from exec'ing mono in its own place for a single
            // command, so bash stays the wrapper's parent.
            TestProcess.Run(parent, "-c \"mono BrilaLixInstallerWrapper.exe -s; true\"", dir, out output);

            Assert.Contains("installer args: -s -md5=ab12 -parentpath=" + parent + " -app64=Game", output);
        }

        [Fact]
        public void UpdaterGetsNoArgumentsAndNothingBesideExitsMinusOne()
        {
            string output;
            RunWrapper(WrapperBesideInstaller("BrilaLixUpdater.exe"), "-pf /opt/bl -s", 0, out output);
            // With only the updater beside it, the wrapper passes no arguments, so the label is
            // followed directly by the line end; carriage returns are stripped so either line
            // ending matches.
            Assert.Contains("installer args: \n", output.Replace("\r", ""));

            // With no installer file present the exit code reads 255, which is -1 as seen in the
            // one-byte exit status on Unix.
            Assert.Equal(255, RunWrapper(TestProcess.NewFolder(WrapperFiles), "-s", 0, out output));
        }

        [Theory]
        [InlineData("-pf /opt/bl", "-pf=\"/opt/bl\"", 1)]
        [InlineData("-pf=/opt/bl\"", "-pf=\"/opt/bl\"", 0)]
        [InlineData("/s", "/s", 0)]
        [InlineData("-bogus 7", null, 0)]
        [InlineData("-pf", null, 1)]
        public void GetArgRewritesKnownOptionsAndDropsOthers(string args, string expected, int expectedIndex)
        {
            int index = 0;
            Assert.Equal(expected, new InstallerOpt().GetArg(args.Split(' '), ref index));
            Assert.Equal(expectedIndex, index);
        }

        [Fact]
        public void ParseSetsFieldsFromEveryForm()
        {
            InstallerOpt options = new InstallerOpt();
            // "--c=chan" and "/s" are accepted forms, "-unknown" is ignored, and "-md5=" sets md5
            // to an empty string; skipSysPrep, never given, stays false.
            options.Parse(new[] { "-pf", "/opt/bl", "--c=chan", "/s", "-unknown", "-md5=" });

            Assert.Equal("/opt/bl", options.pf);
            Assert.Equal("chan", options.c);
            Assert.True(options.s);
            Assert.False(options.skipSysPrep);
            Assert.Equal("", options.md5);
        }
    }
}
