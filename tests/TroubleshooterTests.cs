/*
 * Drives the troubleshooter form inside the test process, loaded by reflection, against a client
 * process whose output lines record the stats the cloud receives. The fixture, created once per
 * test class, points the registry at a fresh install folder and writes a merged
 * Troubleshooter.json. It then starts the client, waits until it reports listening on the
 * configured host, runs the type's static Init and creates the form. Tests either deliver a window
 * message to WndProc or run the work built for one tag by MakeWork. They then check
 * TroubleshooterExecutedIssues, the frequency JSON and the collected lines.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BrilaLix.Common;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BrilaLix.Tests
{
    /// <summary>
    /// Installs the Troubleshooter as the product does, with the stand-in client (which also
    /// records the cloud's stats) running, then starts it in this process: Mono passes no window
    /// messages between processes, so the tests deliver the frontend's messages to the form.
    /// </summary>
    public class TroubleshooterFixture : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so this folder, holding HD-Adb.exe,
        /// already exists when the registry is pointed at it.
        /// </summary>
        public readonly string InstallDir = TestProcess.NewFolder("HD-Adb.exe");
        /// <summary>
        /// This list is filled on the client's output-reading thread and searched from the tests,
        /// so Cloud locks it while taking its copy.
        /// </summary>
        public readonly List<string> CloudLines = new List<string>();
        public readonly Type Type = Assembly.Load("Troubleshooter").GetType("BrilaLix.renviNo.Troubleshooter.Troubleshooter");
        public readonly Form Form;
        private readonly Process mClient;

        public TroubleshooterFixture()
        {
            RegistryManager registry = RegistryManager.Instance;
            registry.InstallDir = registry.ClientInstallDir = InstallDir;
            registry.DataDir = Path.Combine(InstallDir, "Engine");
            registry.Version = "4.1.0.1001";
            registry.UserGuid = "test-guid";
            registry.PartnerServerPort = 28711;
            registry.Host = "http://127.0.0.1:28911";
            registry.TroubleshooterTestRPC = "";

            string tsDir = Directory.CreateDirectory(Path.Combine(InstallDir, "Troubleshooter")).FullName;
            File.Copy(Path.Combine(TestProcess.BinDir, "Troubleshooter", "Player.conf"), Path.Combine(tsDir, "Player.conf"));
            // The shipped JSON gets the entry from Data/Troubleshooter.json appended to its
            // Versions.Version array. The merged result is written into the install's
            // Troubleshooter folder beside Player.conf.
            JObject json = JObject.Parse(File.ReadAllText(Path.Combine(TestProcess.BinDir, "Troubleshooter", "Troubleshooter.json")));
            ((JArray)json["Versions"]["Version"]).Add(JObject.Parse(File.ReadAllText(Path.Combine(TestProcess.BinDir, "Data", "Troubleshooter.json"))));
            File.WriteAllText(Path.Combine(tsDir, "Troubleshooter.json"), json.ToString());

            string clientDir = TestProcess.NewFolder("HD-Common.dll");
            File.Copy(Path.Combine(TestProcess.BinDir, "BrilaLixStandIn.exe"), Path.Combine(clientDir, "BrilaLix.exe"));
            ProcessStartInfo info = new ProcessStartInfo("mono", Path.Combine(clientDir, "BrilaLix.exe"));
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            mClient = Process.Start(info);
            // The handler is attached before BeginOutputReadLine starts the asynchronous reads, so
            // no line is missed; e.Data is null when the stream ends, which Cloud skips.
            mClient.OutputDataReceived += (sender, e) => { lock (CloudLines) CloudLines.Add(e.Data); };
            mClient.BeginOutputReadLine();
            // Waits until the client says it listens on registry.Host, so that stats sent by the
            // first test are received and recorded.
            WaitFor(() => Cloud("listening on " + registry.Host).Any());

            // Init is non-public and static; it is invoked with no arguments before the form is
            // created, in that order.
            Type.GetMethod("Init", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            Form = (Form)Activator.CreateInstance(Type);
        }

        /// <summary>
        /// Returns a list, copied under the lock, of lines at or after index from that contain
        /// text. Passing the Count taken before an action limits the search to lines that arrived
        /// afterwards; with 10 lines recorded, from = 10 skips all of them.
        /// </summary>
        public IEnumerable<string> Cloud(string text, int from = 0)
        {
            lock (CloudLines)
                return CloudLines.Skip(from).Where(line => line != null && line.Contains(text)).ToList();
        }

        /// <summary>
        /// Polls every 100 ms, up to seconds * 10 checks (300 for the default 30), stopping early
        /// once the condition holds. The final Assert evaluates it once more, so a condition that
        /// never became true fails the test.
        /// </summary>
        public static void WaitFor(Func<bool> condition, int seconds = 30)
        {
            for (int i = 0; i < seconds * 10 && !condition(); i++)
                Thread.Sleep(100);
            Assert.True(condition());
        }

        public void Dispose()
        {
            mClient.Kill();
        }
    }

    public class TroubleshooterTests : IClassFixture<TroubleshooterFixture>
    {
        /// <summary>
        /// WM_USER is the Windows base for application-defined message numbers; the tests add
        /// offsets to it.
        /// </summary>
        const int WM_USER = 0x0400;
        private readonly TroubleshooterFixture mFixture;
        private readonly RegistryManager mRegistry = RegistryManager.Instance;

        public TroubleshooterTests(TroubleshooterFixture fixture)
        {
            mFixture = fixture;
            // xUnit builds a new instance of this class for every test, so this resets the
            // executed issues and attempt counts before each one, while the fixture and its form
            // are shared.
            mRegistry.TroubleshooterExecutedIssues = "";
            mRegistry.TroubleshooterFrequencyJson = "";
        }

        void Deliver(int msg)
        {
            // WndProc is non-public, so the message, created for the form's handle, is passed to
            // it through reflection rather than sent.
            object[] args = { Message.Create(mFixture.Form.Handle, msg, IntPtr.Zero, IntPtr.Zero) };
            mFixture.Type.GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(mFixture.Form, args);
        }

        /// <summary>
        /// Runs the work the program queues for a tag, as its queue would; true when a solution
        /// was applied.
        /// </summary>
        bool Troubleshoot(string tag)
        {
            // Invoking the delegate returned by MakeWork directly makes the work finish before the
            // check below. The result is true only when the tag is one of the comma-separated
            // names in TroubleshooterExecutedIssues, with null treated as empty.
            MethodInfo makeWork = mFixture.Type.GetMethod("MakeWork", BindingFlags.NonPublic | BindingFlags.Instance);
            ((SerialWorkQueue.Work)makeWork.Invoke(mFixture.Form, new object[] { tag }))();
            return (mRegistry.TroubleshooterExecutedIssues ?? "").Split(',').Contains(tag);
        }

        string StatsLine(string status, string tag)
        {
            // For ("detected", "StuckAtLoading") this gives
            // "tag=troubleshooter&arg1=test-guid&arg2=detected&arg3=StuckAtLoading&". The "arg2="
            // prefix keeps "solved" from matching "not_solved", and the closing '&' keeps one tag
            // from matching a longer tag that starts with it.
            return "tag=troubleshooter&arg1=test-guid&arg2=" + status + "&arg3=" + tag + "&";
        }

        [Fact]
        public void StuckAtLoadingMessageCopiesTheFileOnce()
        {
            string logs = Directory.CreateDirectory(Path.Combine(mRegistry.DataDir, "Logs")).FullName;
            // The failure line appears twice in the log, yet only one detected report is expected
            // below.
            File.WriteAllText(Path.Combine(logs, "Player.log"), "Guest boot failed\nretrying\nGuest boot failed\n");
            string dest = Path.Combine(mRegistry.DataDir, "Player.conf");
            File.WriteAllText(dest, "old");

            // Delivery does not wait for the work, so the test waits for the solution_applied
            // report before checking its effects.
            Deliver(WM_USER + 64);
            TroubleshooterFixture.WaitFor(() => mFixture.Cloud(StatsLine("solution_applied", "StuckAtLoading")).Any());

            Assert.Single(mFixture.Cloud(StatsLine("detected", "StuckAtLoading")));
            Assert.Equal("StuckAtLoading", mRegistry.TroubleshooterExecutedIssues);
            // The previous Player.conf is kept as Player.conf.bak, and the new content starts with
            // GlRenderMode=1.
            Assert.Equal("old", File.ReadAllText(dest + ".bak"));
            Assert.StartsWith("GlRenderMode=1", File.ReadAllText(dest));

            File.WriteAllText(dest, "old again");
            // StuckAtLoading is now among the executed issues, so a second delivery must leave the
            // file alone. The fixed sleep gives any queued work time to run, since there is no
            // report to wait for.
            Deliver(WM_USER + 64);
            Thread.Sleep(2000);
            Assert.Equal("old again", File.ReadAllText(dest));
        }

        [Fact]
        public void LogcatDetectionRunsTheExeOfTheSolution()
        {
            File.WriteAllText(Path.Combine(mFixture.InstallDir, "logcat.txt"), "E RPC failed\nI boot\nE rpc FAILED\n");

            // The apply is known as soon as Troubleshoot returns, but the stats line reaches the
            // client later and is waited for.
            Assert.True(Troubleshoot("LogcatTag"));
            TroubleshooterFixture.WaitFor(() => mFixture.Cloud(StatsLine("solution_applied", "LogcatTag")).Any());
        }

        [Fact]
        public void NonZeroExitCodeOfTheExeIsNoSolution()
        {
            Assert.False(Troubleshoot("RunExeFails"));
        }

        [Theory]
        [InlineData("ProgrammingTrue", true)]
        [InlineData("ProgrammingFalse", false)]
        [InlineData("RegMatch", true)]
        [InlineData("RegJson", true)]
        [InlineData("RegAbsent", true)]
        [InlineData("RegKeyAbsent", true)]
        [InlineData("RegOneFails", false)]
        [InlineData("FilesOneFails", false)]
        [InlineData("LogsOneFails", false)]
        [InlineData("NoSuchIssue", false)]
        public void DetectionsDecideWhetherTheSolutionRuns(string tag, bool applied)
        {
            // Every case starts from the same probe state: TsProbe set to "plain", TsProbeJson
            // holding renderer and vcpus, and Logs/Probe.log containing "boot". The detections for
            // each tag in the merged JSON are judged against these values, and an unknown tag
            // applies nothing.
            RegistryManager.SetValue(mRegistry.BaseKeyPath, "TsProbe", "plain");
            RegistryManager.SetValue(mRegistry.BaseKeyPath, "TsProbeJson", "{\"renderer\": \"dx\", \"vcpus\": 2}");
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(mRegistry.DataDir, "Logs")).FullName, "Probe.log"), "boot\n");
            Assert.Equal(applied, Troubleshoot(tag));
        }

        [Fact]
        public void RegistryValueThatDiffersIsNoDetection()
        {
            RegistryManager.SetValue(mRegistry.BaseKeyPath, "TsProbe", "other");
            // The same tag applied in the theory above when TsProbe was "plain"; with any other
            // value it must not apply.
            Assert.False(Troubleshoot("RegMatch"));
        }

        [Theory]
        [InlineData(1, true)]
        [InlineData(2, false)]
        public void FrequencyLimitsAttemptsWithinTheTime(int attempts, bool applied)
        {
            // With Frequency 1 and Time 60, and the last attempt recorded as just now, 1 prior
            // attempt still lets the solution run and raises NumAttempts to 2. With 2 prior
            // attempts it is refused and NumAttempts stays at 2.
            mRegistry.TroubleshooterFrequencyJson = "{\"Time\": 60, \"Frequency\": 1, \"RegIssues\": [{\"Value\": \"ProgrammingTrue\", \"LastExecTime\": \""
                + DateTime.UtcNow + "\", \"NumAttempts\": " + attempts + "}]}";

            Assert.Equal(applied, Troubleshoot("ProgrammingTrue"));
            Assert.Equal(applied ? attempts + 1 : attempts, (int)JObject.Parse(mRegistry.TroubleshooterFrequencyJson)["RegIssues"][0]["NumAttempts"]);
        }

        [Theory]
        [InlineData("plain", "not_solved")]
        [InlineData("other", "solved")]
        public void IssueTroubleshotBeforeIsReportedSolvedOrNot(string probe, string status)
        {
            RegistryManager.SetValue(mRegistry.BaseKeyPath, "TsProbe", probe);
            mRegistry.TroubleshooterExecutedIssues = "RegMatch";
            // The Count is taken first so only new reports are searched. Because RegMatch is
            // already an executed issue, it is not applied again, but a follow-up report is sent:
            // not_solved while the probe still matches ("plain"), solved once it differs.
            int from = mFixture.CloudLines.Count;

            Assert.False(Troubleshoot("RegMatch"));
            TroubleshooterFixture.WaitFor(() => mFixture.Cloud(StatsLine(status, "RegMatch"), from).Any());
            // The pause gives a report of the opposite status time to arrive, so its absence is
            // meaningful.
            Thread.Sleep(500);
            Assert.Empty(mFixture.Cloud(StatsLine(status == "solved" ? "not_solved" : "solved", "RegMatch"), from));
        }
    }
}
