/*
 * Runs as a hidden Windows Forms process that waits for three custom window messages, each naming
 * an issue tag, and checks that issue against rules deserialized from Troubleshooter.json. WndProc
 * hands the tag to AddToQueue, which deduplicates some tags and starts a background worker. The
 * worker polls the local partner server until CheckIfGameManagerVisible succeeds, then enqueues a
 * MakeWork delegate on tsQueue. That delegate picks a version entry through
 * ValidateTroubleshooterJsonObj and runs TroubleshootIssueBasedOnTagAndVersion, which tests each
 * combination's programming, file, registry and log detections, then rate-limits and applies its
 * solutions. Main must call Init before building the form, because Init loads the static JSON
 * object and tsVersion and may exit the process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace BrilaLix.renviNo.Troubleshooter
{
    /// <summary>
    /// The form exists to own a window handle that other processes can post messages to. Only
    /// message handling and message boxes use the UI thread; detection and solutions run on
    /// background threads.
    /// </summary>
    class Troubleshooter : Form
    {
        #region Constants

        /// <summary>
        /// Status strings passed to SendMiscTSStatsAsync. "detected" and "solution_applied" belong
        /// to a first run of a tag. "solved" and "not_solved" belong to a recheck after a solution
        /// was recorded in the registry.
        /// </summary>
        const string ISSUE_DETECTED = "detected";
        const string SOLUTION_APPLIED = "solution_applied";
        const string SOLVED = "solved";
        const string NOT_SOLVED = "not_solved";

        /// <summary>
        /// Written only by ShouldUpgradeTroubleshooterBeforeLaunch. It is 1 when the check date was
        /// just initialised, otherwise 1 minus the whole days since the stored date. It is left
        /// untouched when that method returns true for an elapsed day.
        /// </summary>
        public static int sDaysLeftAfterLastUpgradeCheck = 0;

        /// <summary>
        /// Assigned once in Init. It stays null when the JSON file is missing or deserialization
        /// throws, and then ValidateTroubleshooterJsonObj returns false for every tag, so no work
        /// item does anything.
        /// </summary>
        private static TroubleshooterJson troubleshooterjsonObj;
        /// <summary>
        /// Receives the delegates built by MakeWork. The constructor starts it before
        /// Application.Run begins pumping messages, so the queue is running before any tag can
        /// arrive.
        /// </summary>
        private static Common.SerialWorkQueue tsQueue = new Common.SerialWorkQueue();

        /// <summary>
        /// Tag strings sent by the three window messages. They are matched against issue values in
        /// the JSON and stored in the registry lists of executed issues and log positions.
        /// </summary>
        private static string STUCK_AT_LOADING_TAG = "StuckAtLoading";
        private static string BLACK_SCREEN_TAG = "BlackScreen";
        private static string RPC_ERROR_TAG = "GoogleRPC";

        /// <summary>
        /// Symbolic directory names used in the JSON. File, copy and run paths map them to the
        /// registry's DataDir, InstallDir or GMInstallDir; any other value makes the relative path
        /// be used as given.
        /// </summary>
        private static string DATA_DIR = "DataDir";
        private static string INSTALL_DIR = "InstallDir";
        private static string GMINSTALL_DIR = "GMInstallDir";

        /// <summary>
        /// FileVersion of the running assembly, sent with every stats call. It stays null if Init
        /// throws before reaching the version lookup.
        /// </summary>
        private static string tsVersion;

        /// <summary>
        /// Tags already handed to a worker in this process. It is only read and written from
        /// AddToQueue, which WndProc calls on the UI thread.
        /// </summary>
        private static List<string> IssueTags = new List<string>();
        /// <summary>
        /// Passed by reference to Common.Utils.IsAlreadyRunning. The static field keeps whatever
        /// that call stores alive for the life of the process.
        /// </summary>
        private static System.Threading.Mutex sTroubleshooterRunning;

        /// <summary>
        /// Computed once when the type is initialised and sent with every stats call.
        /// </summary>
        private static string userGUID = Common.Utils.GetUserGUID();

        #endregion Constants

        #region UserControls

        /// <summary>
        /// Keeps the form hidden while still creating its window. On the first call the handle does
        /// not exist yet, so the handle is created and the requested visibility is forced to false.
        /// Application.Run therefore shows nothing, but the window can still receive posted
        /// messages, and Invoke in BackgroundThreadMessageBox has a handle to marshal to. Once the
        /// handle exists, later calls pass their value through unchanged.
        /// </summary>
        protected override void SetVisibleCore(bool value)
        {
            if (!this.IsHandleCreated)
            {
                this.CreateHandle();
                value = false;
            }
            base.SetVisibleCore(value);
        }

        /// <summary>
        /// Sets the size, name and caption of the form. Name and Text both come from
        /// Common.Strings.TroubleshooterTitle.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 261);
            this.Name = Common.Strings.TroubleshooterTitle;
            this.Text = Common.Strings.TroubleshooterTitle;
            this.ResumeLayout(false);
        }

        #endregion UserControls

        #region WndProc

        /// <summary>
        /// Base of the private window-message range. Offsets 64, 65 and 66 select the
        /// stuck-at-loading, black-screen and RPC tags.
        /// </summary>
        const int WM_USER = 0x0400;

        /// <summary>
        /// Recognised messages only queue work and return at once, so the message pump never blocks
        /// on troubleshooting. Every message, recognised or not, still goes on to base.WndProc.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                case (WM_USER + 64):
                    Common.Logger.Info("Received message WM_USER_TROUBLESHOOT_STUCK_AT_LOADING");
                    AddToQueue(STUCK_AT_LOADING_TAG);

                    break;
                case (WM_USER + 65):
                    Common.Logger.Info("Received message WM_USER_TROUBLESHOOT_BLACK_SCREEN");
                    AddToQueue(BLACK_SCREEN_TAG);
                    break;

                case (WM_USER + 66):
                    Common.Logger.Info("Received message WM_USER_TROUBLESHOOT_RPC");
                    AddToQueue(RPC_ERROR_TAG);
                    break;
            }
            base.WndProc(ref m);
        }

        #endregion WndProc

        #region Ctor
        /// <summary>
        /// Runs after Init and before Application.Run.
        /// </summary>
        public Troubleshooter()
        {
            InitializeComponent();
            Common.RegistryManager.Instance.TroubleshooterLogsReadingJson = "";
            // Started here so that work enqueued from the first message has a running queue.
            tsQueue.Start();
        }
        #endregion Ctor

        #region Main
        /// <summary>
        /// Entry point. Init runs first because it can end the process before any window exists.
        /// Application.Run then pumps messages for the hidden form.
        /// </summary>
        static void Main(string[] args)
        {
            Init();
            Troubleshooter tsForm = new Troubleshooter();
            Application.Run(tsForm);
        }
        #endregion Main

        #region Initialize
        /// <summary>
        /// Sets up logging and the exception handler, then enforces two preconditions by calling
        /// Environment.Exit(0): no other troubleshooter instance may be running, and the main
        /// process must be running. Only after that does it load the rule JSON and the assembly
        /// version. Any exception inside the try block, including one from the instance checks, is
        /// logged under the same "converting json" message, and startup continues with whatever
        /// state was set.
        /// </summary>
        private static void Init()
        {
            // Registered before anything else so that a failure in logger setup or later steps
            // still ends the process with exit code 1.
            InitExceptionHandlers();
            Common.Logger.InitLog(null, "Troubleshooter");
            Common.Logger.Info("Starting Troubleshooter with PID {0}", System.Diagnostics.Process.GetCurrentProcess().Id);

            try
            {
                // A second troubleshooter instance exits at once and leaves the running one to
                // handle messages.
                if (Common.Utils.IsAlreadyRunning(Common.Strings.TroubleshooterLockName, ref sTroubleshooterRunning))
                {
                    Common.Logger.Info("Troubleshooter already running.");
                    Environment.Exit(0);
                }

                // Without the main process there is nothing to troubleshoot, so the troubleshooter
                // exits with code 0.
                if (CheckBrilaLixRunning() == false)
                {
                    Common.Logger.Error("BrilaLix wasn't running, exiting Troubleshooter");
                    Environment.Exit(0);
                }

                // Deserialize troubleshooter.json into TroubleshooterJson object
                string jsonFile = System.IO.Path.Combine(Common.RegistryManager.Instance.GMInstallDir, @"Troubleshooter\Troubleshooter.json");
                string json;
                // The file path is GMInstallDir\Troubleshooter\Troubleshooter.json. When the file
                // is absent, troubleshooterjsonObj stays null and every later validation fails
                // quietly.
                if (System.IO.File.Exists(jsonFile))
                {
                    json = System.IO.File.ReadAllText(jsonFile);
                    Common.Logger.Info("Json Path: " + jsonFile);
                    troubleshooterjsonObj = Newtonsoft.Json.JsonConvert.DeserializeObject<TroubleshooterJson>(json);
                }
                else
                    Common.Logger.Info("Troubleshooter json not found on Path: " + jsonFile);

                // The version is read from the file-version resource of the executing assembly,
                // not from the registry version used to pick JSON rules.
                var executingAssembly = System.Reflection.Assembly.GetExecutingAssembly();
                var fileInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(executingAssembly.Location);
                tsVersion = fileInfo.FileVersion;

            }
            catch (Exception e)
            {
                Common.Logger.Error("Error in converting troubleshooter json to object");
                Common.Logger.Error(e.ToString());
            }
            
        }
        #endregion Initialize

        #region CheckBrilaLixRunning
        /// <summary>
        /// Returns true only when Common.Utils.FindProcessByName reports a process with the main
        /// program's name. It is used at startup and again per issue when the issue sets
        /// CheckIfBrilaLixRunning.
        /// </summary>
        static bool CheckBrilaLixRunning()
        {
            Common.Logger.Info("Checking if BrilaLix is running");
            if (Common.Utils.FindProcessByName("BrilaLix"))
            {
                Common.Logger.Info("BrilaLix running");
                return true;
            }
            return false;
        }
        #endregion CheckBrilaLixRunning

        #region InitExceptionHandlers
        /// <summary>
        /// Any exception that reaches the AppDomain is logged and ends the process with exit code
        /// 1. Exceptions thrown inside BackgroundWorker.DoWork are caught by BackgroundWorker
        /// itself and do not reach this handler.
        /// </summary>
        private static void InitExceptionHandlers()
        {
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler((obj, evt) =>
            {
                Common.Logger.Error("Unhandled Exception");
                Common.Logger.Error(evt.ExceptionObject.ToString());
                // The process ends here, so the runtime's own termination handling never runs.
                Environment.Exit(1);
            });
        }
        #endregion InitExceptionHandlers

        #region AddToQueue
        /// <summary>
        /// Runs on the UI thread. StuckAtLoading and BlackScreen are processed at most once per
        /// process: the tag is recorded before the visibility wait, so even a wait that gives up
        /// blocks later messages for that tag. The RPC tag is handed to a worker on every message.
        /// The visibility polling runs in a BackgroundWorker so its sleeps never stall the message
        /// pump.
        /// </summary>
        private void AddToQueue(string tag)
        {
            try
            {
                Common.Logger.Info("In method AddToQueue with tag: " + tag);

                if (tag == STUCK_AT_LOADING_TAG || tag == BLACK_SCREEN_TAG)
                {
                    // A repeated message for a deduplicated tag is ignored for the rest of this
                    // process, whatever happened to the first attempt.
                    if (IssueTags.Contains(tag))
                    {
                        Common.Logger.Info("Troubleshooting already processed for: " + tag);
                        return;
                    }
                    else
                    {
                        Common.Logger.Info("Troubleshooting first time for: " + tag);
                        IssueTags.Add(tag);
                    }
                }

                // Each call gets its own worker, so several tags can wait for visibility at the
                // same time. The queue still receives them one by one.
                System.ComponentModel.BackgroundWorker bwCheckIfGameManagerVisible = new System.ComponentModel.BackgroundWorker();
                bwCheckIfGameManagerVisible.DoWork +=
                    new System.ComponentModel.DoWorkEventHandler(
                    delegate(object sender, System.ComponentModel.DoWorkEventArgs e)
                    {
                        bwCheckIfGameManagerVisibleDoWork(tag);
                    });
                // Returns at once. An exception in the worker is kept by BackgroundWorker, and no
                // RunWorkerCompleted handler is attached to read it.
                bwCheckIfGameManagerVisible.RunWorkerAsync();
            }
            catch (Exception e)
            {
                Common.Logger.Error("Error in AddToQueue");
                Common.Logger.Error(e.ToString());
            }
        }
        #endregion AddToQueue

        #region bwCheckIfGameManagerVisibleDoWork
        /// <summary>
        /// Polls visibility up to six times, sleeping one second after each failed check, and
        /// enqueues work only if a check succeeds. If it is visible at the first check, i stays 0
        /// and work is queued at once. If it is never visible, checks run at i = 0..5, each is
        /// followed by a sleep, and i ends at 6, about six seconds later, so the method returns
        /// without queuing anything.
        /// </summary>
        void bwCheckIfGameManagerVisibleDoWork(string tag)
        {
            var i = 0;
            while (i <= 5 && !CheckIfGameManagerVisible())
            {
                System.Threading.Thread.Sleep(1000);
                i++;
            }
            Common.Logger.Info("Count: " + i);
            // An i above 5 means all six checks failed.
            if (i > 5)
                return;

            // MakeWork as shown always returns a delegate, so the null test only matters if that
            // changes. The log line after it runs in both cases.
            Common.SerialWorkQueue.Work w = MakeWork(tag);
            if (w != null)
                tsQueue.Enqueue(w);

            Common.Logger.Info("Enqued work: " + tag);

        }
        #endregion bwCheckIfGameManagerVisibleDoWork

        #region CheckIfGameManagerVisible
        /// <summary>
        /// Sends a GET with no parameters to the local partner server on the port stored in the
        /// registry. It returns the boolean "success" field of the JSON reply. A false field, an
        /// unreachable server, an unparsable body or a missing field all return false, because
        /// exceptions are caught and logged. It is also called again after detection, before
        /// solutions are run or NOT_SOLVED is reported.
        /// </summary>
        bool CheckIfGameManagerVisible()
        {
            try
            {
                int partnerServerPort = Common.RegistryManager.Instance.PartnerServerPort;
                string url = String.Format("http://127.0.0.1:{0}/{1}", partnerServerPort,
                                           Common.Strings.IsGMVisible);

                Dictionary<string, string> reqParams = new Dictionary<string, string>();
                string response = Common.HTTP.Client.Get(url, reqParams, false);
                Common.Logger.Info("the response we get is {0}", response);
                var jr = new CodeTitans.JSon.JSonReader();
                CodeTitans.JSon.IJSonObject jsonResObj = jr.ReadAsJSonObject(response);
                // Reading a missing "success" key or a non-boolean value throws into the catch and
                // gives false.
                bool success = jsonResObj["success"].BooleanValue;
                if (success == true)
                {
                    Common.Logger.Info("GM is not in Hidden Mode");
                    return true;
                }
                else
                    Common.Logger.Info("GM in Hidden Mode, Not adding in Queue");
            }
            catch (Exception e)
            {
                Common.Logger.Error("Error in CheckIfGameManagerVisible");
                Common.Logger.Error(e.ToString());
            }

            return false;
        }
        #endregion CheckIfGameManagerVisible

        #region MakeWork
        /// <summary>
        /// Builds the delegate that the queue runs later. The delegate captures tag, and it catches
        /// and logs every exception so that a failing issue does not escape the work item.
        /// </summary>
        Common.SerialWorkQueue.Work MakeWork(string tag)
        {
            Common.Logger.Info("In MakeWork");

            return delegate()
            {
                try
                {
                    Common.Logger.Info("Running work: " + tag);

                    // Only a placeholder. ValidateTroubleshooterJsonObj replaces it through ref
                    // with the chosen JSON version entry, or with null.
                    Version version = new Version();

                    // When validation returns true the version is non-null, since both success
                    // paths check it. The null test only guards the false paths.
                    if (ValidateTroubleshooterJsonObj(ref version, tag) == false || version == null)
                    {
                        Common.Logger.Info("ValidateTroubleshooterJsonObj returns false or version is null");
                        return;
                    }

                    TroubleshootIssueBasedOnTagAndVersion(version, tag);
                }
                catch (Exception e)
                {
                    Common.Logger.Error(e.ToString());
                }
            };
        }
        #endregion MakeWork

        #region AddExecutedIssueToRegistry
        /// <summary>
        /// Keeps a comma-separated set of tags in the TroubleshooterExecutedIssues registry value,
        /// marking issues whose solutions were applied and are awaiting a recheck. Example: stored
        /// "BlackScreen" and tag "StuckAtLoading" give "BlackScreen,StuckAtLoading". A tag already
        /// present leaves the value untouched. Tags must not contain commas, or they split into
        /// separate entries.
        /// </summary>
        static void AddExecutedIssueToRegistry(string issueTag)
        {
            Common.Logger.Info("Adding {0} to TroubleshooterExecutedIssues Regsitry");
            string str = Common.RegistryManager.Instance.TroubleshooterExecutedIssues;
            var regList = new List<string>();
            if (!string.IsNullOrEmpty(str))
            {
                // Splitting an empty or null string is avoided, so a fresh registry value gives an
                // empty list instead of one empty entry.
                regList = str.Split(',').ToList();
            }

            if (regList.Any(c => c == issueTag))
            {
                // Dont save each issue
            }
            else
            {
                regList.Add(issueTag);
                str = string.Join(",", regList.ToArray());
                Common.RegistryManager.Instance.TroubleshooterExecutedIssues = str;

                Common.Logger.Info("Added {0} to TroubleshooterExecutedIssues Regsitry");
            }
        }
        #endregion AddExecutedIssueToRegistry

        #region CheckExecutedIssueExistsInRegistry
        /// <summary>
        /// Returns true when the tag appears, case-sensitively and exactly, among the
        /// comma-separated entries. Example: "BlackScreen,StuckAtLoading" contains "StuckAtLoading"
        /// but not "stuckatloading". An empty value returns false.
        /// </summary>
        bool CheckExecutedIssueExistsInRegistry(string issueTag)
        {
            string str = Common.RegistryManager.Instance.TroubleshooterExecutedIssues;
            var regList = new List<string>();
            if (!string.IsNullOrEmpty(str))
            {
                regList = str.Split(',').ToList();
            }

            if (regList.Any(c => c == issueTag))
                return true;

            return false;
        }
        #endregion CheckExecutedIssueExistsInRegistry

        #region RemoveExecutedIssueFromRegistry
        /// <summary>
        /// Deletes one occurrence of the tag from the comma-separated registry list. Example:
        /// "BlackScreen,StuckAtLoading" minus "BlackScreen" leaves "StuckAtLoading"; removing the
        /// last entry writes "". An empty value returns without writing anything.
        /// </summary>
        static void RemoveExecutedIssueFromRegistry(string issueTag)
        {
            Common.Logger.Info("Removing {0} from TroubleshooterExecutedIssues Regsitry", issueTag);
            string str = Common.RegistryManager.Instance.TroubleshooterExecutedIssues;
            var regList = new List<string>();
            if (!string.IsNullOrEmpty(str))
                regList = str.Split(',').ToList();
            else
                return;

            // List.Remove deletes only the first match and does nothing when the tag is absent,
            // but the value is still written back.
            regList.Remove(issueTag);

            if (regList.Count == 0)
                Common.RegistryManager.Instance.TroubleshooterExecutedIssues = "";
            else
            {
                str = string.Join(",", regList.ToArray());
                Common.RegistryManager.Instance.TroubleshooterExecutedIssues = str;
            }

            Common.Logger.Info("Removed {0} from TroubleshooterExecutedIssues Regsitry");
        }
        #endregion RemoveExecutedIssueFromRegistry

        #region DoProgrammingDetection
        /// <summary>
        /// Looks up a non-public instance method of this class named by the JSON, calls it with no
        /// arguments, and compares its result's ToString with ReturnValue, ignoring case. Example:
        /// GoogleRPCProgrammingMethod returns true, whose text "True" matches a JSON ReturnValue of
        /// "true". With no Programming entry or no method name, the check passes. An unknown
        /// method, a null return, a mismatch or any exception (such as a method that needs
        /// parameters) fails it.
        /// </summary>
        bool DoProgrammingDetection(Programming programming)
        {
            Common.Logger.Info("Inside DoProgrammingDetection method");

            bool result = false;

            try
            {
                // Json does not have Programming Tag
                if (programming != null && !string.IsNullOrEmpty(programming.Method))
                {
                    // Only non-public instance methods are found. A public or static method with
                    // the JSON name is reported as missing.
                    System.Reflection.BindingFlags bindingFlags = System.Reflection.BindingFlags.Instance |
                                         System.Reflection.BindingFlags.NonPublic;

                    System.Reflection.MethodInfo methodInfo =
                        this.GetType().GetMethod(programming.Method, bindingFlags);

                    if (null == methodInfo)
                    {
                        Common.Logger.Info("Method: " + programming.Method + " does not exist");
                        return result;
                    }

                    Common.Logger.Info("Invoking method: " + programming.Method);
                    // The arguments are the target, the flags, a null binder, null parameters and
                    // a null culture. Methods such as StuckAtLoadingProgrammingMethod can block
                    // this queue thread for minutes.
                    object returnValue = methodInfo.Invoke(this, bindingFlags, null, null, null);

                    // A void method such as TroubleshootStuckAtInitialization yields null, which
                    // leaves result false.
                    if (returnValue != null)
                    {
                        // A null ReturnValue in the JSON throws here, and the catch turns that
                        // into false.
                        if (returnValue.ToString().Equals(programming.ReturnValue.ToString(), StringComparison.InvariantCultureIgnoreCase))
                        {
                            Common.Logger.Info("Programming return matched");
                            result = true;
                        }
                        else
                        {
                            Common.Logger.Info("Programming return did not match");
                            Common.Logger.Info("Expected (Json) /Actual Value: {0}/{1}", programming.ReturnValue.ToString(), returnValue.ToString());
                            Common.Logger.Info(programming.ReturnValue.ToString());
                            result = false;
                        }
                    }
                }
                else
                {
                    Common.Logger.Info("No Programming Tag detection");
                    result = true;
                }
            }
            catch (Exception e)
            {
                Common.Logger.Error(e.ToString());
                result = false;
            }

            return result;
        }
        #endregion DoProgrammingDetection

        #region DoFileExistsDetection
        /// <summary>
        /// Treats ShouldExist as the expected state and reports the issue when the file's actual
        /// state differs. ShouldExist true with the file missing, or false with the file present,
        /// counts as detected. Every non-null entry must differ from its expected state: the first
        /// entry that matches it, or that lacks Dir or RelativePath, stops the loop with false.
        /// Null entries are skipped, so a list holding only nulls returns false. An empty or null
        /// list returns true.
        /// </summary>
        bool DoFileExistsDetection(List<FileExist> fileExists)
        {
            Common.Logger.Info("Inside DoFileExistsDetection method");

            bool result = false;
            try
            {
                // No FileExists detection
                if (fileExists != null && fileExists.Count > 0)
                {
                    foreach (FileExist f in fileExists)
                    {
                        if (f != null)
                        {
                            if (!string.IsNullOrEmpty(f.Dir) && !string.IsNullOrEmpty(f.RelativePath))
                            {
                                string fullFilePath = "";
                                // Dir picks the base folder from the registry. An unrecognised
                                // Dir, which is still non-empty, makes RelativePath be used on its
                                // own as the path.
                                if (f.Dir == DATA_DIR)
                                    fullFilePath = System.IO.Path.Combine(Common.RegistryManager.Instance.DataDir, f.RelativePath);
                                else if (f.Dir == GMINSTALL_DIR)
                                    fullFilePath = System.IO.Path.Combine(Common.RegistryManager.Instance.GMInstallDir, f.RelativePath);
                                else if (f.Dir == INSTALL_DIR)
                                    fullFilePath = System.IO.Path.Combine(Common.RegistryManager.Instance.InstallDir, f.RelativePath);
                                else
                                    fullFilePath = f.RelativePath;

                                Common.Logger.Debug("Full File Path: " + fullFilePath);
                                // Only File.Exists is tested, so a directory at the path counts as
                                // missing.
                                if (f.ShouldExist == false && System.IO.File.Exists(fullFilePath))
                                    result = true;
                                else if (f.ShouldExist == true && !System.IO.File.Exists(fullFilePath))
                                    result = true;
                                else
                                {
                                    Common.Logger.Info("{0} got a false validation", fullFilePath);
                                    Common.Logger.Info("File Existence should be: " + f.ShouldExist.ToString());
                                    result = false;
                                    break;
                                }
                            }
                            else
                            {
                                Common.Logger.Info("No path defined in FileExists");
                                result = false;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    Common.Logger.Info("No FileExists Detection");
                    result = true;
                }
            }
            catch (Exception e)
            {
                Common.Logger.Error(e.ToString());
                result = false;
            }

            return result;
        }
        #endregion DoFileExistsDetection

        #region DoRegValueDetection
        /// <summary>
        /// Every registry entry must pass GoThroughRegistryValue, and the first failure stops with
        /// false. An entry whose Name and Value are both empty ends the loop with true and skips
        /// the remaining entries. A null entry throws and is turned into false by the catch. An
        /// empty or null list returns true.
        /// </summary>
        bool DoRegValueDetection(List<RegValue> regValue)
        {
            Common.Logger.Info("Inside DoRegValueDetection method");

            bool result = false;
            try
            {
                // No RegValue detection
                if (regValue != null && regValue.Count > 0)
                {
                    foreach (RegValue r in regValue)
                    {
                        if (string.IsNullOrEmpty(r.Name) && string.IsNullOrEmpty(r.Value))
                        {
                            Common.Logger.Info("No RegValue Detection");
                            result = true;
                            break;
                        }

                        // Exceptions from the registry read, such as a non-string value failing
                        // the cast, propagate to the catch below.
                        result = GoThroughRegistryValue(r);
                        if (result == false)
                            break;
                    }
                }
                else
                {
                    Common.Logger.Info("No RegValue Detection");
                    result = true;
                }
            }

            catch (Exception e)
            {
                Common.Logger.Error(e.ToString());
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Opens HKLM\BaseKeyPath, or HKLM\BaseKeyPath\Key, and reads value Name as a string. A
        /// missing key or value yields the sentinel "regKeyNotExist". ShouldExist false passes only
        /// on that sentinel. Otherwise ShouldMatch true passes when the text equals Value, and
        /// ShouldMatch false passes when it differs. Example: Value "1", ShouldMatch true: fetched
        /// "1" passes, fetched "0" fails. A missing value with ShouldMatch false passes, because
        /// the sentinel differs from Value.
        /// </summary>
        bool GoThroughRegistryValue(RegValue reg)
        {
            bool result = false;

            string baseKey = Common.RegistryManager.Instance.BaseKeyPath;

            string fullKeyPath = baseKey;
            if (!string.IsNullOrEmpty(reg.Key))
            {
                fullKeyPath = fullKeyPath + "\\" + reg.Key;
            }

            Common.Logger.Debug("fullKeyPath: " + fullKeyPath);

            // The key is opened read-only and disposed by using. A null key means the path does
            // not exist.
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(fullKeyPath))
            {

                string defaultValue = "regKeyNotExist";
                // The string cast throws for non-string registry data such as DWORDs. An empty
                // Name reads the key's default value.
                string regFetchedValue = key == null ? defaultValue : (string)key.GetValue(reg.Name, defaultValue);
                Common.Logger.Info("Expected Json Value/Actual Value: {0}/{1}", reg.Value, regFetchedValue);

                //ShouldExist = true
                if (reg.ShouldExist == true)
                {
                    //not json 
                    if (reg.IsJson == false)
                    {
                        //Value matches
                        if (regFetchedValue == reg.Value && reg.ShouldMatch == true)
                        {
                            Common.Logger.Info("Boolean true for regFetchedValue check");
                            result = true;
                        }
                        // Value does not match
                        else if (regFetchedValue != reg.Value && reg.ShouldMatch == false)
                        {
                            Common.Logger.Info("Boolean true for regFetchedValue check");
                            result = true;
                        }
                        // Something does not match
                        else
                        {
                            Common.Logger.Info("Boolean false for regFetchedValue check");
                            result = false;
                        }
                    }
                    //json
                    else
                    {
                        try
                        {
                            // IsJson means the registry string holds a JSON object. The property
                            // named JsonName is compared by ToString, ignoring case. If the
                            // property is absent, or the text cannot be parsed, result stays
                            // false.
                            var jr = new CodeTitans.JSon.JSonReader();
                            var jsonDictionary = jr.ReadAsJSonObject(regFetchedValue).ObjectItems;

                            foreach (KeyValuePair<string, CodeTitans.JSon.IJSonObject> pair in jsonDictionary)
                            {
                                if (pair.Key == reg.JsonName)
                                {
                                    if (pair.Value.ToString().Equals(reg.Value, StringComparison.InvariantCultureIgnoreCase) && reg.ShouldMatch == true)
                                    {
                                        result = true;
                                        break;
                                    }
                                    else if (!pair.Value.ToString().Equals(reg.Value, StringComparison.InvariantCultureIgnoreCase) && reg.ShouldMatch == false)
                                    {
                                        result = true;
                                        break;
                                    }
                                    else
                                        result = false;
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Common.Logger.Error("Some error while parsing json value fetched from registry");
                            Common.Logger.Error(e.ToString());
                        }
                    }
                }
                //ShouldExist = false
                else
                {
                    // Here ShouldExist is already false, so the check reduces to "the key or value
                    // is missing".
                    if (regFetchedValue == defaultValue && reg.ShouldExist == false)
                    {
                        Common.Logger.Info("Boolean true for regFetchedValue check");
                        result = true;
                    }
                    else
                    {
                        Common.Logger.Info("Boolean false for regFetchedValue check");
                        result = false;
                    }
                }
            }

            return result;
        }
        #endregion DoRegValueDetection

        #region DoLogCatDetection
        /// <summary>
        /// Every log entry must find its pattern, and the first failure stops with false. An entry
        /// whose LogFile is exactly "Logcat" searches the emulator's logcat through adb. Any other
        /// LogFile searches a file under DataDir\RelativePath. An entry missing Value or LogFile
        /// counts as a pass. An empty or null list returns true, and any exception returns false.
        /// </summary>
        bool DoLogCatDetection(List<Log> logcats, string issueTag)
        {
            bool result = false;
            try
            {
                // No LogCat Detection
                if (logcats != null && logcats.Count > 0)
                {
                    Common.Logger.Info("logcat not null and count > 0");
                    Common.Logger.Info("count: " + logcats.Count.ToString());
                    foreach (var log in logcats)
                    {
                        Common.Logger.Info("Inside foreach");
                        string valueToBeSearched = log.Value;
                        string logFile = log.LogFile;
                        // Count is the minimum number of matches. A Count of 0 or less always
                        // passes a file search once the file exists.
                        int minOccurence = log.Count;

                        if (!string.IsNullOrEmpty(valueToBeSearched) && !string.IsNullOrEmpty(logFile))
                        {
                            //Logcat only
                            if (logFile == "Logcat")
                            {
                                Common.Logger.Info("Searching in logcat");
                                if (SearchKeywordInLogCat(valueToBeSearched, minOccurence))
                                {
                                    result = true;
                                }
                                else
                                    result = false;

                            }
                            else
                            {
                                // File searches are incremental and also update the stored read
                                // position for issueTag as a side effect.
                                result = SearchKeywordInLogFile(log, logFile, minOccurence, issueTag);
                            }
                        }
                        else
                        {
                            Common.Logger.Info("Logcat value is null or an empty string");
                            result = true;
                        }

                        if (result == false)
                            break;
                    }
                }
                else
                {
                    Common.Logger.Info("No LogCat Detection");
                    result = true;
                }
            }

            catch (Exception e)
            {
                Common.Logger.Error(e.ToString());
                result = false;
            }

            Common.Logger.Info("isdetected: " + result.ToString());

            return result;
        }

        /// <summary>
        /// Reads only the lines added since the last search for this tag. It skips the stored line
        /// count, counts regex matches in the rest, saves the new position and then compares the
        /// count with minOccurence. Example: stored 100, and the file now has 130 newline-ended
        /// lines. The remaining text has 30 lines, the position becomes 130, and 2 matches pass a
        /// minimum of 2. The position is keyed by issue tag alone, so log entries of the same tag
        /// share one position. A missing file returns false and keeps the position.
        /// </summary>
        bool SearchKeywordInLogFile(Log log, string logFile, int minOccurence, string issueTag)
        {
            Common.Logger.Info("Searching in Logs directory");
            // RelativePath is combined under DataDir, whatever the entry's Dir would say
            // elsewhere.
            string dir = System.IO.Path.Combine(Common.RegistryManager.Instance.DataDir, log.RelativePath);
            string fullLogFilePath = System.IO.Path.Combine(dir, logFile);

            if (System.IO.File.Exists(fullLogFilePath))
            {
                Common.Logger.Info("{0} File found, searching text",
                                              fullLogFilePath);
                // FileShare.ReadWrite lets the file be opened while another process still holds it
                // open for writing.
                using (var fs = System.IO.File.Open(fullLogFilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
                {
                    using (var file = new System.IO.StreamReader(fs))
                    {
                        int lastReadLine = 0;

                        //If Last read line entry is present in Registry, get last read line from registry from issueTag
                        var jsonString = Common.RegistryManager.Instance.TroubleshooterLogsReadingJson;
                        Common.Logger.Info("jsonString" + jsonString);

                        TroubleshooterLogsReadingJson logsReadingObject = null;
                        LogsIssue logsIssueObj = null;
                        if (!string.IsNullOrEmpty(jsonString))
                        {
                            logsReadingObject = Newtonsoft.Json.JsonConvert.DeserializeObject<TroubleshooterLogsReadingJson>(jsonString);

                            //set logsIssueObj
                            if (logsReadingObject != null)
                            {
                                if (logsReadingObject.LogsIssues != null)
                                {
                                    // The position entry for this tag is found by exact Value
                                    // match. Only the first such entry is used.
                                    logsIssueObj = logsReadingObject.LogsIssues.FirstOrDefault((x) => x.Value == issueTag);
                                }
                            }

                            if (logsIssueObj != null)
                            {
                                lastReadLine = logsIssueObj.LastReadLine;

                                Common.Logger.Info("Total lines: " + lastReadLine);
                            }
                        }

                        // If the file has been truncated below the saved position, ReadLine
                        // returns null for the missing lines and the remaining text is empty.
                        int totalLineCount = lastReadLine;

                        Common.Logger.Info("lastReadLine: " + totalLineCount);

                        //Skip lines taht have already been read
                        for (int i = 0; i < totalLineCount; i++)
                            file.ReadLine();

                        // Read rest of the text
                        string text = file.ReadToEnd();

                        // Counts lines in the unread text. Example: "a\nb\n" splits into three
                        // parts, minus 1 for the trailing newline, giving 2. "a\nb" gives 2 parts
                        // and no subtraction, also 2. Empty text gives 0.
                        int count = string.IsNullOrEmpty(text) ? 0 : text.Split('\n').Count() - (text.EndsWith("\n") ? 1 : 0);

                        Common.Logger.Info("Remaing lines: " + count);
                        // log.Value is a regular expression matched without regard to case. Regex
                        // characters in it must be escaped in the JSON. An invalid pattern throws
                        // before the position is saved.
                        int occurrences =
                            System.Text.RegularExpressions.Regex.Matches(text, log.Value, System.Text.RegularExpressions.RegexOptions.IgnoreCase).Count;

                        // The new position is stored whether or not the search succeeds, so lines
                        // already read are not searched again in this process.
                        lastReadLine = totalLineCount + count;

                        if (logsReadingObject == null)
                        {
                            logsReadingObject = new TroubleshooterLogsReadingJson();
                        }

                        if (logsIssueObj == null)
                        {
                            logsIssueObj = new LogsIssue();
                        }
                        logsIssueObj.Value = issueTag;
                        logsIssueObj.LastReadLine = lastReadLine;

                        if (logsReadingObject.LogsIssues == null)
                        {
                            logsReadingObject.LogsIssues = new List<LogsIssue>();
                        }

                        // An entry found earlier was updated in place. Only a newly created entry
                        // is added, so each tag keeps a single entry.
                        if (logsReadingObject.LogsIssues.FirstOrDefault((x) => x.Value == issueTag) == null)
                        {
                            logsReadingObject.LogsIssues.Add(logsIssueObj);
                        }

                        // Saved before the result is returned, so the next search for this tag
                        // starts after the lines just read.
                        Common.RegistryManager.Instance.TroubleshooterLogsReadingJson = Newtonsoft.Json.JsonConvert.SerializeObject(logsReadingObject);

                        if (occurrences >= minOccurence)
                        {
                            Common.Logger.Info("Log contains '{0}' phrase {1} times, min count {2}",
                                                          log.Value, occurrences, minOccurence);
                            return true;
                        }
                        else
                        {
                            Common.Logger.Info("'{0}' Keyword not found in file",
                                                          log.Value);
                            return false;
                        }
                    }
                }
            }
            else
            {
                Common.Logger.Info("Log File not found, detection false");
                return false;
            }
        }

        #endregion DoLogCatDetection

        #region TroubleshootIssueBasedOnTagAndVersion
        /// <summary>
        /// Decides between a first run and a recheck: the tag is already in the executed-issues
        /// registry list only if solutions were applied earlier. Combinations are tried in order,
        /// and the first one whose four detections all pass is acted on before the loop ends. A
        /// combination without Detection ends the loop at once. When a recheck finds that detection
        /// fails for the last combination, the issue counts as fixed, so SOLVED is reported and the
        /// tag is removed from the registry.
        /// </summary>
        void TroubleshootIssueBasedOnTagAndVersion(Version version, string issueTag)
        {
            Common.Logger.Info("In method TroubleshootIssueBasedOnTagAndVersion with version: {0} and tag: {1}", version.Value, issueTag);

            bool runTroubleshooter = true;

            //check if issueTag is present in registry or not, if present, dont troubleshoot

            if (CheckExecutedIssueExistsInRegistry(issueTag))
            {
                runTroubleshooter = false;
            }

            Common.Logger.Info("Apply Solution?: {0}", runTroubleshooter.ToString());
            // The issue is found with Contains, so the first issue whose Value contains the tag is
            // used. ValidateTroubleshooterJsonObj checks with exact equality.
            Issue issue = version.Issues.Issue.Find((x) => x.Value.Contains(issueTag));


            // When the issue requires the main process and it is gone, the whole troubleshooter
            // exits, dropping any other queued work.
            if (issue.CheckIfBrilaLixRunning == true && CheckBrilaLixRunning() == false)
            {
                Common.Logger.Info("BrilaLix not running, exiting Troubleshooter");
                Environment.Exit(0);
            }

            if (issue != null && issue.Combinations != null && issue.Combinations.Count > 0)
            {
                var combinations = issue.Combinations;

                // Its Detection object is compared by reference inside the loop to tell when the
                // last combination has failed.
                Combination lastCombination = combinations.Last();
                Detection detectionOfLastComb = lastCombination.Detection;

                foreach (Combination c in combinations)
                {
                    Detection interDetection = c.Detection;

                    // Detections run in a fixed order: programming, file existence, registry and
                    // logs. The first one that fails skips the later ones and moves to the next
                    // combination.
                    if (interDetection != null)
                    {
                        Common.Logger.Info("Checking detection for combination value: " + c.Value);
                        //Do Programming Detection
                        if (DoProgrammingDetection(interDetection.Programming) == false)
                        {
                            Common.Logger.Info("DoProgrammingDetection method returned a false value, moving to next combination if any");

                            // A failed detection on a recheck of the final combination means the
                            // issue no longer shows, so SOLVED is sent and the tag is cleared to
                            // allow a fresh run later. On a first run, a failure simply tries the
                            // next combination.
                            if (runTroubleshooter == false && interDetection == detectionOfLastComb)
                            {
                                SendMiscTSStatsAsync(SOLVED, issueTag);
                                RemoveExecutedIssueFromRegistry(issueTag);
                                break;
                            }
                            else
                                continue;
                        }

                        //Do FileExists Detection
                        if (DoFileExistsDetection(interDetection.FileExists) == false)
                        {
                            Common.Logger.Info("DoFileExistsDetection method returned a false value, moving to next combination if any");

                            if (runTroubleshooter == false && interDetection == detectionOfLastComb)
                            {
                                SendMiscTSStatsAsync(SOLVED, issueTag);
                                RemoveExecutedIssueFromRegistry(issueTag);
                                break;
                            }
                            else
                                continue;
                        }

                        //Do RegValue Detection
                        if (DoRegValueDetection(interDetection.RegValue) == false)
                        {
                            Common.Logger.Info("DoRegValueDetection method returned a false value, moving to next combination if any");
                            if (runTroubleshooter == false && interDetection == detectionOfLastComb)
                            {
                                SendMiscTSStatsAsync(SOLVED, issueTag);
                                RemoveExecutedIssueFromRegistry(issueTag);
                                break;
                            }
                            else
                                continue;
                        }

                        //Do LogCat Detection
                        if (DoLogCatDetection(interDetection.Logs, issueTag) == false)
                        {
                            Common.Logger.Info("DoLogCatDetection method returned a false value, moving to next combination if any");

                            if (runTroubleshooter == false && interDetection == detectionOfLastComb)
                            {
                                SendMiscTSStatsAsync(SOLVED, issueTag);
                                RemoveExecutedIssueFromRegistry(issueTag);
                                break;
                            }
                            else
                                continue;
                        }


                        if (runTroubleshooter == true)
                        {
                            //INFO For cross product, we have joined detection of all combinations using &, to detect a cross promotion,
                            //all tags must return true value for detection to be true, from here it's knwon that detection has been true
                            //Send stats here
                            Common.Logger.Info("Sending detected stats");
                            // Sent once per first-run detection, before the visibility check
                            // decides whether solutions run.
                            SendMiscTSStatsAsync(ISSUE_DETECTED, issueTag);
                        }

                        // Visibility is queried again over HTTP; a hidden window means no solution
                        // runs and nothing is recorded. A successful run adds the tag to the
                        // registry, so the next message for this tag is treated as a recheck.
                        if (CheckIfGameManagerVisible() == true && runTroubleshooter == true)
                        {
                            bool result = DoTroubleshooting(c.Solutions, issueTag);
                            if (result == true)
                            {
                                //INFO For cross product, we have joined solutions of all combinations using &, to do troubleshooting,
                                //all tags must return true value for troubleshooting to be successful, from here it's knwon that troubleshooting
                                //has been true
                                // Set a registry key if issue got solved
                                AddExecutedIssueToRegistry(issueTag);
                                SendMiscTSStatsAsync(SOLUTION_APPLIED, issueTag);
                            }
                        }
                        else if (CheckIfGameManagerVisible() == true && runTroubleshooter == false)
                        {
                            //registry has not been set which means combination has been detected okay, but still gamemanager is not hidden
                            // means popup of troubleshoot may still apear, send stats for not solved
                            SendMiscTSStatsAsync(NOT_SOLVED, issueTag);
                            RemoveExecutedIssueFromRegistry(issueTag);
                        }
                        else
                        {
                            Common.Logger.Info("GameManager is hidden");
                        }

                        // Only the first fully detected combination is handled. Later combinations
                        // are never evaluated in this call.
                        break;
                    }
                    else
                    {
                        // A combination without Detection stops the search, and no stats are sent.
                        break;
                    }
                }
            }
            else
                Common.Logger.Info("No issue or combinations found for: " + issueTag);
        }
        #endregion TroubleshootIssueBasedOnTagAndVersion

        #region SendMiscTSStats
        static void SendMiscTSStatsAsync(string status, string issueTag)
        {
            System.ComponentModel.BackgroundWorker bwSendStatsWorker = new System.ComponentModel.BackgroundWorker();
            bwSendStatsWorker.DoWork +=
                new System.ComponentModel.DoWorkEventHandler(
                delegate(object sender,
                         System.ComponentModel.DoWorkEventArgs e)
                {
                    SendMiscTSStats(status, issueTag);
                });
            bwSendStatsWorker.RunWorkerAsync();
        }


        static void SendMiscTSStats(string status, string tag)
        {
            Common.Stats.SendMiscellaneousStatsSync("troubleshooter", userGUID, status, tag, Common.RegistryManager.Instance.Version, tsVersion);
        }
        #endregion SendMiscTSStats

        #region ValidateTroubleshooterJsonObj
        /// <summary>
        /// Picks the JSON version entry that holds an issue whose Value equals issueTag exactly.
        /// First it takes the first entry whose Value contains the registry version string, a
        /// substring and not an equality test. If that entry is missing or lacks the issue, it
        /// falls back to the first entry containing "AllVersion". Example: the version's entry
        /// lists only BlackScreen and the tag is StuckAtLoading, so the AllVersion entry is used if
        /// it has StuckAtLoading. Returns false when no JSON is loaded, no versions exist, the
        /// registry version is empty, or neither entry has the issue.
        /// </summary>
        static bool ValidateTroubleshooterJsonObj(ref Version version, string issueTag)
        {
            List<Version> versions = new List<Version>();

            //Intialize versions using troubleshooterJsonObj from Begining
            if (troubleshooterjsonObj != null && troubleshooterjsonObj.Versions != null)
            {
                versions = troubleshooterjsonObj.Versions.Version;

                //Check if any versions exist in Json
                if (versions == null || versions.Count == 0)
                {
                    Common.Logger.Info("No versions found in troubleshooter json");
                    return false;
                }
            }
            else
            {
                Common.Logger.Info("troubleshooterjsonObj null");
                return false;
            }

            //Get BluesStack version from Registry and compare version in json, if version does not match, take default json version, i.e, AllVersions
            string brilaLixVersion = Common.RegistryManager.Instance.Version;

            // Without a registry version no entry can be chosen, not even the fallback, so the
            // method returns before searching.
            if (string.IsNullOrEmpty(brilaLixVersion))
            {
                Common.Logger.Info("BrilaLix Version registry is null");
                return false;
            }

            // A null entry Value throws inside the lambda, and that exception propagates to the
            // work item's catch.
            version = versions.Find((x) => x.Value.Contains(brilaLixVersion));

            if (version == null)
            {
                Common.Logger.Info(brilaLixVersion + " BrilaLix version not found in json");
            }

            // The conditions are evaluated left to right, so each later test only runs when the
            // earlier ones show the lists exist.
            if (version == null ||
            version.Issues == null ||
            version.Issues.Issue == null ||
            version.Issues.Issue.Count == 0 ||
            version.Issues.Issue.Exists((x) => { return (x.Value == issueTag); }) == false)
            {
                //Json does not seem to contain any issues in current verion, trying for AllVersions
                version = versions.Find((x) => { return x.Value.Contains("AllVersion"); });

                //Check if issue is for ALLVersion also, if not, return
                if (version == null)
                {
                    Common.Logger.Info("AllVersions version not found in json");
                    return false;
                }

                if (version.Issues == null || version.Issues.Issue == null ||
                version.Issues.Issue.Count == 0 || version.Issues.Issue.Exists((x) =>
                { return (x.Value == issueTag); }) == false)
                {
                    Common.Logger.Info("No issues matches with this category in AllVersions version, returning");
                    return false;
                }
            }

            return true;
        }
        #endregion ValidateTroubleshooterJsonObj

        #region DoTroubleshooting
        /// <summary>
        /// Applies rate limiting, then runs the solutions in JSON order. Every solution must return
        /// true, and the first false stops the rest and returns false. An empty list returns false
        /// because result starts false. The frequency JSON in the registry stores Time as a window
        /// in minutes and Frequency as the allowed attempts, with LastExecTime and NumAttempts for
        /// each tag. The attempt bookkeeping is saved before any solution runs, so failed attempts
        /// are counted too.
        /// </summary>
        bool DoTroubleshooting(List<Solution> listOfSolutions, string issueTag)
        {
            Common.Logger.Info("Inside DoTroubleshooting");

            bool result = false;
            try
            {
                // Check <RegistryManager.BaseKeyPath>\<main>\TroubleshooterFrequencyJson
                // Parse json, create TroubleshooterExecutedJson
                // if does no exist, create and set it's value to current date and numAttempts = 1, else

                // Create a TroubleshooterExecutedJson type object to store State.
                string json = Common.RegistryManager.Instance.TroubleshooterFrequencyJson;
                if (!string.IsNullOrEmpty(json))
                {
                    TroubleshooterExecutedJson troubleshooterExecJsonObj = Newtonsoft.Json.JsonConvert.DeserializeObject<TroubleshooterExecutedJson>(json);

                    // A stored object without a tag list gets one created, with this tag at
                    // attempt 1.
                    if (troubleshooterExecJsonObj.RegIssues == null)
                    {
                        troubleshooterExecJsonObj.RegIssues = new List<RegIssue>();
                        CreateIssueTagForJson(issueTag, troubleshooterExecJsonObj);
                    }
                    else
                    {
                        RegIssue regIssue = troubleshooterExecJsonObj.RegIssues.FirstOrDefault((x) => x.Value == issueTag);

                        if (regIssue != null)
                        {
                            // LastExecTime was written with DateTime.ToString(), and
                            // Convert.ToDateTime parses it using the current culture. The stored
                            // text must therefore be readable under the same culture, or the parse
                            // throws and DoTroubleshooting returns false.
                            DateTime lastExecTimeDateTime = Convert.ToDateTime(regIssue.LastExecTime);
                            TimeSpan minutes = DateTime.UtcNow - lastExecTimeDateTime;
                            // Truncated to whole minutes: 59.9 minutes becomes 59.
                            int minute = (int)minutes.TotalMinutes;

                            // time means duration between execution
                            if (!(minute > troubleshooterExecJsonObj.Time))
                            {
                                // Within the window the attempt count grows without moving
                                // LastExecTime. Example with Time 60 and Frequency 2: runs at
                                // counts 1, 2 and 3 go ahead, and the next one within 60 minutes
                                // of the first (count 3 > 2) is refused. So at most Frequency + 1
                                // runs fit in one window. Exactly Time minutes still counts as
                                // inside the window.
                                if (regIssue.NumAttempts > troubleshooterExecJsonObj.Frequency)
                                {
                                    Common.Logger.Info("Problem detected again in {0} minutes before previous troubleshooting", minute);
                                    Common.Logger.Info("Not troubleshooting");
                                    // Returned before the JSON is saved, so a refused attempt
                                    // changes nothing in the registry.
                                    return false;
                                }
                                else
                                {
                                    regIssue.NumAttempts += 1;
                                }
                            }
                            else
                            {
                                // this means that troubleshooting is done after more time period than troubleshooterExecJsonObj.Time so hence reset DateTime and NumAttempts
                                regIssue.LastExecTime = DateTime.UtcNow.ToString();
                                // Outside the window the timer starts again from now, with this
                                // attempt as number 1.
                                regIssue.NumAttempts = 1;
                            }
                        }
                        else
                        {
                            CreateIssueTagForJson(issueTag, troubleshooterExecJsonObj);
                        }
                    }
                    // Written back before the solutions run, so the count reflects this attempt
                    // even if a solution fails or throws.
                    string modifiedJson = Newtonsoft.Json.JsonConvert.SerializeObject(troubleshooterExecJsonObj);
                    Common.RegistryManager.Instance.TroubleshooterFrequencyJson = modifiedJson;
                }
                else
                {
                    // With no JSON stored yet, a new one is seeded with this tag at attempt 1. A
                    // false return is only logged, and the solutions still run.
                    if (!CreateTroubleshooterFrequencyRegistry(issueTag))
                    {
                        Common.Logger.Info("CreateTroubleshooterFrequencyRegistry returns false");
                    }
                }

                // Type is matched case-sensitively, and an unknown type fails the whole run. A
                // null list throws here, after the frequency JSON has already been saved.
                foreach (Solution solution in listOfSolutions)
                {
                    switch (solution.Type)
                    {
                        case "CopyFile":
                            result = DoCopyFileTroubleshooting(solution);
                            break;
                        case "RunExe":
                            result = DoRunExeTroubleshooting(solution);
                            break;
                        case "ShowDialogBox":
                            result = DoShowDialogTroubleshooting(solution);
                            break;
                        case "Programming":
                            result = DoProgrammingTroubleshooting(solution);
                            break;
                        case "ContactSupportDialog":
                            result = DoContactSupportDialogTroubleshooting(solution);
                            break;
                        default:
                            Common.Logger.Info("Some unknown type '{0}' found in Json for solution", solution.Type);
                            result = false;
                            break;
                    }
                    if (result == false)
                    {
                        Common.Logger.Error("Some solution returned a false");
                        return false;
                    }
                }

                // Reaching this point means every solution returned true.
                return result;
            }
            catch (Exception e)
            {
                Common.Logger.Error("Couldn't troubleshoot");
                Common.Logger.Error(e.ToString());
                return false;
            }
        }
        #endregion DoTroubleshooting

        #region CreateIssueTagForJson
        /// <summary>
        /// Adds a RegIssue for the tag with attempt count 1 and the current UTC time. The caller
        /// must have created RegIssues and must serialize the object afterwards for the change to
        /// persist.
        /// </summary>
        void CreateIssueTagForJson(string issueTag, TroubleshooterExecutedJson troubleshooterExecJsonObj)
        {
            RegIssue regIssue = new RegIssue();
            regIssue.LastExecTime = DateTime.UtcNow.ToString();
            regIssue.NumAttempts = 1;
            regIssue.Value = issueTag;
            troubleshooterExecJsonObj.RegIssues.Add(regIssue);
        }
        #endregion CreateIssueTagForJson

        #region CreateTroubleshooterFrequencyRegistry
        /// <summary>
        /// Creates the frequency JSON only when the registry holds none. Time and Frequency are
        /// taken from the TroubleshooterDuration and TroubleshooterFrequency registry values, and
        /// this tag starts at attempt 1. It writes back the two values it just read along with the
        /// JSON. It returns true on success, including when JSON already exists, and false after a
        /// logged exception.
        /// </summary>
        bool CreateTroubleshooterFrequencyRegistry(string issueTag)
        {
            try
            {
                Common.Logger.Info("In method CreateTroubleshooterFrequencyRegistry");
                var troubleshooterExecJsonObj = new TroubleshooterExecutedJson();
                string json = Common.RegistryManager.Instance.TroubleshooterFrequencyJson;

                if (string.IsNullOrEmpty(json))
                {
                    Common.Logger.Info("TroubleshooterFrequnecyJson does not exist");
                    int time = Common.RegistryManager.Instance.TroubleshooterDuration;
                    int frequency = Common.RegistryManager.Instance.TroubleshooterFrequency;
                    troubleshooterExecJsonObj.Time = time;
                    troubleshooterExecJsonObj.Frequency = frequency;

                    troubleshooterExecJsonObj.RegIssues = new List<RegIssue>();
                    CreateIssueTagForJson(issueTag, troubleshooterExecJsonObj);

                    string jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(troubleshooterExecJsonObj);
                    Common.RegistryManager.Instance.TroubleshooterDuration = time;
                    Common.RegistryManager.Instance.TroubleshooterFrequency = frequency;
                    Common.RegistryManager.Instance.TroubleshooterFrequencyJson = jsonString;
                }
                else
                {
                    Common.Logger.Info("TroubleshooterFrequnecyJson already exists");
                }

                return true;
            }
            catch (Exception e)
            {
                Common.Logger.Error("Exception occured in CreateTroubleshooterFrequencyRegistry");
                Common.Logger.Error(e.ToString());
            }

            return false;
        }

        #endregion CreateTroubleshooterFrequencyRegistry

        #region DoContactSupportDialogTroubleshooting
        /// <summary>
        /// Shows the localized MessageTag text in an OK-only box on the UI thread and returns true
        /// whichever way the box is closed, so the remaining solutions go on.
        /// </summary>
        bool DoContactSupportDialogTroubleshooting(Solution solution)
        {
            Common.Logger.Info("Inside DoContactSupportDialogTroubleshooting");
            string message = Locale.Strings.GetLocalizedString(solution.MessageTag);
            BackgroundThreadMessageBox(message, "BrilaLix");
            return true;
        }
        #endregion DoContactSupportDialogTroubleshooting

        #region DoTroubleshootTSProgramming
        /// <summary>
        /// Runs a non-public, parameterless method named in the solution through reflection and
        /// passes when its result's ToString equals ReturnValue, ignoring case. Example: FooMethod
        /// returns false, whose text "False" matches a ReturnValue of "false". solution.Value must
        /// be non-empty, but its content is not otherwise used. A missing method, a null result, a
        /// mismatch or any exception returns false.
        /// </summary>
        bool DoProgrammingTroubleshooting(Solution solution)
        {

            try
            {
                string returnValue = solution.Value;

                if (string.IsNullOrEmpty(returnValue))
                    return false;

                System.Reflection.BindingFlags bindingFlags = System.Reflection.BindingFlags.Instance |
                                System.Reflection.BindingFlags.NonPublic;

                // A null Method name makes GetMethod throw, and that is reported as false by the
                // catch.
                System.Reflection.MethodInfo methodInfo = this.GetType().GetMethod(solution.Method, bindingFlags);

                if (null == methodInfo)
                {
                    Common.Logger.Info("Method: " + solution.Method + " does not exist");
                    return false;
                }

                Common.Logger.Info("Invoking method: " + solution.Method);
                object result = methodInfo.Invoke(this, bindingFlags, null, null, null);

                if (result != null)
                {
                    if (result.ToString().Equals(solution.ReturnValue.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        Common.Logger.Info("Programming return matched");
                        return true;
                    }
                    else
                    {
                        Common.Logger.Info("Programming return did not match");
                        Common.Logger.Info("Expected (Json) /Actual Value: {0}/{1}", solution.ReturnValue.ToString(), result.ToString());
                        Common.Logger.Info(solution.ReturnValue.ToString());
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                Common.Logger.Error("Exception occured in DoProgrammingTroubleshooting");
                Common.Logger.Error(e.ToString());
            }

            return false;
        }
        #endregion DoTroubleshootTSProgramming

        #region DoCopyFileTroubleshooting
        /// <summary>
        /// Resolves the destination, backs up an existing file to the same path with ".bak"
        /// appended, overwriting any older backup, and then copies from a local path or downloads
        /// from a URL. Any exception, including one from the backup, returns false.
        /// </summary>
        bool DoCopyFileTroubleshooting(Solution solution)
        {
            Common.Logger.Info("Inside DoCopyFileTroubleshooting method");
            try
            {
                string sourcePath;

                string dest;
                // The destination folder is chosen the same way as in the other path resolvers. An
                // unrecognised DestinationDir uses DestinationRelativePath as the full path.
                if (solution.DestinationDir == DATA_DIR)
                    dest = System.IO.Path.Combine(Common.RegistryManager.Instance.DataDir, solution.DestinationRelativePath);
                else if (solution.DestinationDir == GMINSTALL_DIR)
                    dest = System.IO.Path.Combine(Common.RegistryManager.Instance.GMInstallDir, solution.DestinationRelativePath);
                else if (solution.DestinationDir == INSTALL_DIR)
                    dest = System.IO.Path.Combine(Common.RegistryManager.Instance.InstallDir, solution.DestinationRelativePath);
                else
                    dest = solution.DestinationRelativePath;

                if (!System.IO.File.Exists(dest))
                {
                    Common.Logger.Info("File does not exist in destination, copying");
                }
                else
                {
                    Common.Logger.Info("File exists, taking a backup (appending .bak)");
                    bool overWrite = true;

                    System.IO.File.Copy(dest, dest + ".bak", overWrite);
                }

                // The sourcePath out value is filled by both helpers but not used here.
                if (solution.IsSourceCloud == false)
                {
                    Common.Logger.Info("Source is not cloud");
                    return CopyFile(solution, out sourcePath, dest);
                }
                else
                {
                    return DownloadFile(solution, out sourcePath, dest);
                }
            }
            catch (Exception e)
            {
                Common.Logger.Error("Couldn't copy file");
                Common.Logger.Error(e.ToString());
                return false;
            }
        }

        /// <summary>
        /// SourceRelativePath is used directly as the download URL. WebClient.DownloadFile
        /// overwrites destPath, and any network or IO error propagates to
        /// DoCopyFileTroubleshooting's catch. The method returns true whenever the download
        /// completes.
        /// </summary>
        bool DownloadFile(Solution solution, out string sourcePath, string destPath)
        {
            Common.Logger.Info("Downloading file from cloud");
            sourcePath = solution.SourceRelativePath;
            using (System.Net.WebClient wc = new System.Net.WebClient())
            {
                Common.Logger.Info("Downloading from: {0} to {1}", sourcePath, destPath);
                wc.DownloadFile(sourcePath, destPath);
                Common.Logger.Info("File downloaded");
            }

            return true;
        }

        /// <summary>
        /// Resolves the source folder like the destination and overwrites destPath. Errors
        /// propagate to the caller's catch, so a normal return always means the copy finished.
        /// </summary>
        bool CopyFile(Solution solution, out string sourcePath, string destPath)
        {
            if (solution.SourceDir == DATA_DIR)
                sourcePath = System.IO.Path.Combine(Common.RegistryManager.Instance.DataDir, solution.SourceRelativePath);
            else if (solution.SourceDir == GMINSTALL_DIR)
                sourcePath = System.IO.Path.Combine(Common.RegistryManager.Instance.GMInstallDir, solution.SourceRelativePath);
            else if (solution.SourceDir == INSTALL_DIR)
                sourcePath = System.IO.Path.Combine(Common.RegistryManager.Instance.InstallDir, solution.SourceRelativePath);
            else
                sourcePath = solution.SourceRelativePath;

            Common.Logger.Info("Copying file from {0} to {1}", sourcePath, destPath);

            System.IO.File.Copy(sourcePath, destPath, true);

            return true;
        }
        #endregion DoCopyFileTroubleshooting

        #region DoShowDialogTroubleshooting
        /// <summary>
        /// Shows the localized message with OK and Cancel on the UI thread. OK returns true and
        /// lets the next solution run. Cancel, closing the box or an empty MessageTag returns
        /// false, which stops the run and keeps the issue from being recorded as executed.
        /// </summary>
        bool DoShowDialogTroubleshooting(Solution solution)
        {
            Common.Logger.Info("Inside DoShowDialogTroubleshooting method");
            try
            {
                // Json contains  a message, else return
                if (!string.IsNullOrEmpty(solution.MessageTag))
                {
                    string message = Locale.Strings.GetLocalizedString(solution.MessageTag);
                    DialogResult result = BackgroundThreadMessageBox(message, "BrilaLix", MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation);
                    if (result == DialogResult.OK)
                    {
                        Common.Logger.Info("User clicked Ok");
                        return true;
                    }
                    else
                    {
                        Common.Logger.Info("User clicked Cancel");
                        return false;
                    }
                }

                Common.Logger.Info("Empty string in Message, returning false");
                return false;
            }
            catch (Exception e)
            {
                Common.Logger.Error(e.ToString());
                return false;
            }
        }
        /// <summary>
        /// Solutions run on a queue thread, so Invoke moves MessageBox.Show onto the form's thread
        /// and blocks the caller until the user answers. The queue waits for that answer. The
        /// handle created in SetVisibleCore is what gives Invoke a window to marshal to.
        /// </summary>
        private DialogResult BackgroundThreadMessageBox(string text, string caption, MessageBoxButtons messageBoxButtons, MessageBoxIcon messageBoxIcon)
        {
            if (this.InvokeRequired)
            {
                return (DialogResult)this.Invoke(new Func<DialogResult>(delegate()
                {
                    return MessageBox.Show(text, caption, messageBoxButtons, messageBoxIcon);
                }));
            }
            else
            {
                return MessageBox.Show(text, caption, messageBoxButtons, messageBoxIcon);
            }
        }

        /// <summary>
        /// Same as the overload above, but with the default OK button and no icon.
        /// </summary>
        private DialogResult BackgroundThreadMessageBox(string text, string caption)
        {
            if (this.InvokeRequired)
            {
                return (DialogResult)this.Invoke(new Func<DialogResult>(delegate()
                {
                    return MessageBox.Show(text, caption);
                }));
            }
            else
            {
                return MessageBox.Show(text, caption);
            }
        }

        #endregion DoShowDialogTroubleshooting

        #region DoRunExeTroubleshooting
        /// <summary>
        /// Chooses between running a downloaded executable and a local one, based on IsSourceCloud.
        /// Exceptions from either path are caught and reported as false.
        /// </summary>
        bool DoRunExeTroubleshooting(Solution solution)
        {
            Common.Logger.Info("Inside DoRunExeTroubleshooting method");
            try
            {
                // Contains source, opne from local dir or cloud
                if (solution.IsSourceCloud)
                {
                    return DownloadFromCloudAndRunExe(solution);
                }
                else
                {
                    return RunExeFromLocalDir(solution);
                }
            }
            catch (Exception e)
            {
                Common.Logger.Error("Couldn't do DoRunExeTroubleshooting");
                Common.Logger.Error(e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Requires both RelativePath and ExecuteDir. ExecuteDir picks the base folder, and any
        /// other non-empty value makes RelativePath a literal path. A missing file returns false
        /// without starting anything. Otherwise the result is the exit-code check in StartProcess.
        /// </summary>
        bool RunExeFromLocalDir(Solution solution)
        {
            if (!string.IsNullOrEmpty(solution.RelativePath) && !string.IsNullOrEmpty(solution.ExecuteDir))
            {
                Common.Logger.Info("Exe exists locally");

                string filePath;
                if (solution.ExecuteDir == DATA_DIR)
                    filePath = System.IO.Path.Combine(Common.RegistryManager.Instance.DataDir, solution.RelativePath);
                else if (solution.ExecuteDir == GMINSTALL_DIR)
                    filePath = System.IO.Path.Combine(Common.RegistryManager.Instance.GMInstallDir, solution.RelativePath);
                else if (solution.ExecuteDir == INSTALL_DIR)
                    filePath = System.IO.Path.Combine(Common.RegistryManager.Instance.InstallDir, solution.RelativePath);
                else
                    filePath = solution.RelativePath;

                // If file does not exit
                if (!System.IO.File.Exists(filePath))
                {
                    Common.Logger.Info("File: " + filePath + "does not exist");
                    return false;
                }

                // Run exe
                return StartProcess(solution, filePath);
            }

            // If no source, return
            Common.Logger.Info("Source Dir not found in json");
            return false;
        }

        bool DownloadFromCloudAndRunExe(Solution solution)
        {
            // If source is cloud

            Common.Logger.Info("Exe to be run from cloud");

            // A download needs CloudUrl. The file is saved under the user's temp folder joined
            // with RelativePath, and a null RelativePath throws outside the inner try, so
            // DoRunExeTroubleshooting's catch returns false.
            if (!string.IsNullOrEmpty(solution.CloudUrl))
            {
                //Save at Temp dir
                string filePathToBeSave = System.IO.Path.Combine(System.IO.Path.GetTempPath(), solution.RelativePath);

                try
                {
                    string sourceUrl = solution.CloudUrl;
                    using (System.Net.WebClient wc = new System.Net.WebClient())
                    {
                        Common.Logger.Info("Downloading from: {0} to {1}", sourceUrl, filePathToBeSave);
                        wc.DownloadFile(sourceUrl, filePathToBeSave);
                        Common.Logger.Info("File downloaded");
                    }
                }
                catch (Exception e)
                {
                    Common.Logger.Error("File downloading failed");
                    Common.Logger.Error(e.ToString());
                    return false;
                }

                // Existence is checked again after the download before the file is run.
                if (!System.IO.File.Exists(filePathToBeSave))
                {
                    Common.Logger.Info("File: " + filePathToBeSave + "does not exist");
                    return false;
                }
                //Run Exe
                return StartProcess(solution, filePathToBeSave);
            }

            Common.Logger.Info("Cloud url not found in Json");
            return false;
        }
        #endregion DoRunExeTroubleshooting

        #region StartProcess
        /// <summary>
        /// Starts the executable with the optional Argument string and waits with no timeout, so a
        /// process that never exits stalls the work queue. Exit code 0 returns true; any other
        /// code, or a start failure, returns false. UseShellExecute keeps its default value.
        /// </summary>
        bool StartProcess(Solution solution, string exePath)
        {
            try
            {
                using (var proc = new System.Diagnostics.Process())
                {

                    proc.StartInfo.FileName = exePath;
                    //Pass arguments, if present
                    if (!string.IsNullOrEmpty(solution.Argument))
                        proc.StartInfo.Arguments = solution.Argument;

                    proc.Start();

                    proc.WaitForExit();

                    int exitCode = proc.ExitCode;

                    if (exitCode != 0)
                    {
                        Common.Logger.Error("Process returned a non-zero exit code");
                        return false;
                    }
                    else
                    {
                        Common.Logger.Info("Process returned exit code: " + exitCode);
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                Common.Logger.Error("Error in method StartProcess");
                Common.Logger.Error(e.ToString());
                return false;
            }
        }
        #endregion StartProcess

        #region RunCmd
        /// <summary>
        /// Result of RunCmdInternal. ExitCode defaults to 0, so the empty instance that RunCmd
        /// returns after an exception carries a zero code and empty output.
        /// </summary>
        class CmdRes
        {
            public int ExitCode;
            public string StdOut = "";
            public string StdErr = "";
        }

        /// <summary>
        /// Wraps RunCmdInternal with logging turned on. Any exception is logged, and an empty
        /// result is returned in place of the throw.
        /// </summary>
        Troubleshooter.CmdRes RunCmd(String prog, String args, String outPath)
        {
            try
            {
                return RunCmdInternal(prog, args, outPath, true);
            }
            catch (Exception e)
            {
                Common.Logger.Error(e.ToString());
            }
            return new Troubleshooter.CmdRes();
        }

        /// <summary>
        /// Runs a program with all standard streams redirected and collects output through the
        /// asynchronous line events. Standard output lines are trimmed, blank ones are dropped, and
        /// each kept line gets "\n". Standard error lines are appended untrimmed. When outPath is
        /// given, every raw line from both streams is also written to that file. It waits with no
        /// timeout and returns the exit code and the collected text.
        /// </summary>
        static Troubleshooter.CmdRes RunCmdInternal(String prog, String args, String outPath, bool enableLog)
        {
            System.IO.StreamWriter writer = null;
            Troubleshooter.CmdRes res = new Troubleshooter.CmdRes();

            // Runs on a thread-pool thread. writer is assigned before proc.Start, so it is already
            // set whenever outPath is non-null.
            System.Diagnostics.DataReceivedEventHandler outputHandler = (obj, line) =>
            {
                if (outPath != null)
                {
                    writer.WriteLine(line.Data);
                }

                string output = line.Data;
                if (output != null && (output = output.Trim()) != string.Empty)
                {
                    res.StdOut += output + "\n";
                }
            };
            System.Diagnostics.Process proc = new System.Diagnostics.Process();
            System.Diagnostics.DataReceivedEventHandler errHandler = null;
            // Declared after proc exists so the handler can log proc.Id. The final event of a
            // stream carries null Data, which adds an empty line here.
            errHandler = (obj, line) =>
            {
                if (outPath != null)
                {
                    writer.WriteLine(line.Data);
                }

                if (enableLog) Common.Logger.Error(proc.Id + " ERR: " + line.Data);
                res.StdErr += line.Data + "\n";
            };
            using (proc)
            {
                Common.Logger.Info("Running Command");
                Common.Logger.Info("    prog: " + prog);
                Common.Logger.Info("    args: " + args);
                proc.StartInfo.FileName = prog;
                proc.StartInfo.Arguments = args;
                proc.StartInfo.UseShellExecute = false;
                proc.StartInfo.CreateNoWindow = true;

                if (outPath != null)
                {
                    // The file at outPath is created or overwritten before the process starts.
                    writer = new System.IO.StreamWriter(outPath);
                }

                proc.StartInfo.RedirectStandardInput = true;
                proc.StartInfo.RedirectStandardOutput = true;
                proc.StartInfo.RedirectStandardError = true;

                proc.OutputDataReceived += outputHandler;
                proc.ErrorDataReceived += errHandler;

                proc.Start();
                // Both asynchronous reads must begin before the wait. Otherwise a full stream
                // buffer can block the child process.
                proc.BeginOutputReadLine();
                proc.BeginErrorReadLine();
                // The parameterless WaitForExit also waits for the redirected streams to reach end
                // of file, so res is complete when it returns.
                proc.WaitForExit();

                res.ExitCode = proc.ExitCode;
                if (enableLog) Common.Logger.Info(proc.Id + " ExitCode: " + proc.ExitCode);
            }

            if (outPath != null)
            {
                writer.Close();
            }

            // Standard error is logged even when enableLog is false.
            Common.Logger.Info("Troubleshooter Error: " + res.StdErr);

            return res;
        }
        #endregion RunCmd

        #region SearchKeywordInLogCat
        /// <summary>
        /// Searches the emulator's logcat for a regex, case-insensitively, in up to five rounds. It
        /// starts the adb server, connects to localhost on the port from Common.Utils.GetAdbPort,
        /// and in each round dumps the log with -d. On a miss it clears the log with -c so the next
        /// round sees only new lines, then sleeps 5 s, including after the last round. A non-empty
        /// TroubleshooterTestRPC registry value forces true once any output arrives. Any exception
        /// returns false, and the temp file is deleted in every case.
        /// </summary>
        bool SearchKeywordInLogCat(string valueToBeSearched, int minOccurence)
        {
            Common.Logger.Info("In Method SearchKeywordInLogcat");
            //Get Temprory path to store logcat
            string tempDir = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "Troubleshooter");

            if (!System.IO.Directory.Exists(tempDir))
            {
                System.IO.Directory.CreateDirectory(tempDir);
            }

            // The temp file is named by local time to the second inside
            // LocalApplicationData\Troubleshooter.
            string outPath = System.IO.Path.Combine(tempDir, System.DateTime.Now.ToString("dd-MM-yyyy-HH-mm-ss"));

            try
            {
                //Get adb path 
                string adbExePath = System.IO.Path.Combine(Common.RegistryManager.Instance.InstallDir, "HD-Adb.exe");

                //Get adb port, to pass commands from this adb
                int adbActivePort = Common.Utils.GetAdbPort();

                string guestAddr = string.Format("localhost:{0}", adbActivePort);

                //start-server
                Common.Logger.Info("Starting HD-ADB");
                Common.Utils.RunCmdAsync(adbExePath, "start-server");
                // A fixed 3 s pause follows start-server, and 250 ms follows connect, before
                // logcat is queried.
                System.Threading.Thread.Sleep(3000);
                Common.Logger.Info("Started HD-ADB");

                //adb connect <guestAddr>
                Common.Utils.RunCmdAsync(adbExePath, string.Format("connect {0}", guestAddr));
                System.Threading.Thread.Sleep(250);

                //Get logcat
                for (int i = 0; i < 5; i++)
                {
                    // -s picks the device by its host:port address, -d dumps and returns instead
                    // of following, and threadtime adds time and thread columns.
                    string arguments = "-s " + guestAddr + " shell logcat -d -v threadtime";
                    Troubleshooter.CmdRes res = RunCmd(adbExePath, arguments, null);

                    string resultLogcat = res.StdOut;

                    // Empty output, including the empty result of a failed RunCmd, skips this
                    // round's search and goes straight to the sleep.
                    if (!string.IsNullOrEmpty(resultLogcat))
                    {
                        //Save the result in a temp dir
                        System.IO.File.WriteAllText(outPath, resultLogcat);

                        // The output is written to disk and read back, and the pattern is matched
                        // against the text read back.
                        string resultString = System.IO.File.ReadAllText(outPath);


                        int count =
                        System.Text.RegularExpressions.Regex.Matches(resultString, valueToBeSearched, System.Text.RegularExpressions.RegexOptions.IgnoreCase).Count;

                        // Checked only after output has been received, so the forced true still
                        // needs a working adb connection.
                        if (!string.IsNullOrEmpty(Common.RegistryManager.Instance.TroubleshooterTestRPC))
                        {
                            Common.Logger.Info("TroubleshooterTestRPC is not null");
                            return true;
                        }
                        else if (count >= minOccurence)
                        {
                            Common.Logger.Info("logcat contains '{0}' phrase {1} times, min count {2}",
                                                          valueToBeSearched, count, minOccurence);
                            return true;
                        }
                        else
                        {
                            // Clearing the log on a miss keeps the next round from counting the
                            // same lines again.
                            string cmd = "-s " + guestAddr + " shell logcat -c";
                            Common.Utils.RunCmdAsync(adbExePath, cmd);
                        }
                    }
                    //Sleep for 5 seconds, and then again try to find logcat
                    System.Threading.Thread.Sleep(1000 * 5);
                }
                Common.Logger.Info("Does not contain value, returning false");
                return false;
            }
            catch (Exception e)
            {
                Common.Logger.Error("Error occured, Err: {0}", e.ToString());
                return false;
            }
            finally
            {
                // Runs on every exit path, including the early returns.
                if (System.IO.File.Exists(outPath))
                {
                    System.IO.File.Delete(outPath);
                }
            }

        }

        #endregion SearchKeywordInLogCat

        #region ShouldUpdateTroubleshooterBeforeLaunch
        /// <summary>
        /// Limits update checks to one per day by using a UTC timestamp in the registry, stored as
        /// "yyyy-MM-dd HH:mm". An empty value stores now, sets the days-left field to 1 and returns
        /// true. Otherwise, when at least one whole day has passed, it stores now and returns true.
        /// Example: 30 hours gives Days 1, so true. 20 hours gives Days 0, so false with the field
        /// set to 1. An unparsable date is logged and returns false.
        /// </summary>
        public static bool ShouldUpgradeTroubleshooterBeforeLaunch()
        {
            string lastTroubleshooterUpdateCheckDateUTC = "";

            try
            {
                Common.Logger.Info("In method ShouldUpgradeTroubleshooterBeforeLaunch");
                lastTroubleshooterUpdateCheckDateUTC =
                                      Common.RegistryManager.Instance.TroubleshooterUpdateDateUTC;

                if (string.IsNullOrEmpty(lastTroubleshooterUpdateCheckDateUTC))
                {
                    Common.Logger.Info("{0} was null", lastTroubleshooterUpdateCheckDateUTC);
                    DateTime currentDateTimeUTC = DateTime.UtcNow;
                    Common.Logger.Info("Setting new date in key");
                    Common.RegistryManager.Instance.TroubleshooterUpdateDateUTC =
                                   currentDateTimeUTC.ToString(@"yyyy-MM-dd HH:mm");
                    sDaysLeftAfterLastUpgradeCheck = 1;
                    return true;
                }
                else
                {
                    Common.Logger.Info("Date not null");
                    Common.Logger.Info("Date: " + lastTroubleshooterUpdateCheckDateUTC);
                    // Convert.ToDateTime reads the stored text using the current culture. The
                    // result is treated as UTC only because it is subtracted from DateTime.UtcNow.
                    DateTime upgradeCheckDateTimeUTC = Convert.ToDateTime(lastTroubleshooterUpdateCheckDateUTC);

                    TimeSpan tsSpan = DateTime.UtcNow - upgradeCheckDateTimeUTC;

                    // TimeSpan.Days truncates, so 47 hours count as 1 day. A stored date in the
                    // future gives a negative value.
                    int daysLeftForUpgradeCheck = tsSpan.Days;
                    if (daysLeftForUpgradeCheck >= 1)
                    {
                        Common.Logger.Info("Updating new date in registry key");
                        DateTime currentDateTimeUTC = DateTime.UtcNow;
                        Common.RegistryManager.Instance.TroubleshooterUpdateDateUTC =
                                      currentDateTimeUTC.ToString(@"yyyy-MM-dd HH:mm");
                        return true;
                    }
                    else
                    {
                        // With Days 0 this sets 1. A negative Days from a future date gives a
                        // value above 1.
                        sDaysLeftAfterLastUpgradeCheck = 1 - daysLeftForUpgradeCheck;
                    }
                }
            }
            catch (Exception e)
            {
                Common.Logger.Error("Exception: {0}", e.ToString());
            }
            Common.Logger.Info("Not checking cloud for update");
            return false;
        }
        #endregion

        #region SendFrontendReadyStats
        /// <summary>
        /// Posts an empty form to the local frontend server on the port from the registry and only
        /// logs the reply. Any failure, including an unreachable server, is logged and swallowed.
        /// </summary>
        void SendFrontendReadyStats()
        {
            Common.Logger.Info("In method SendFrontendReadyStats");
            try
            {
                int frontendServerPort = Common.RegistryManager.Instance.FrontendServerPort;
                string url = String.Format("http://127.0.0.1:{0}/{1}", frontendServerPort,
                                             Common.Strings.SendFrontendReadyStats);

                Dictionary<string, string> reqParams = new Dictionary<string, string>();
                string response = Common.HTTP.Client.Post(url, reqParams, null, false);
                Common.Logger.Info("the response we get is {0}", response);
            }
            catch (Exception e)
            {
                Common.Logger.Error("Exception in SendFrontendReadyStats: " + e.ToString());
            }
        }
        #endregion

        #region GoogleRPCProgrammingMethod
        /// <summary>
        /// A reflection target named in the JSON. It always returns true, so a ReturnValue of
        /// "true" always matches.
        /// </summary>
        bool GoogleRPCProgrammingMethod()
        {
            return true;
        }

        /// <summary>
        /// A reflection target that always returns false, so it matches only a ReturnValue of
        /// "false".
        /// </summary>
        bool FooMethod()
        {
            return false;
        }
        #endregion

        #region DetectStuckAtLoading
        /// <summary>
        /// Reflection target for stuck-at-loading detection. True means the app was never reported
        /// as displayed. A non-empty TroubleshooterTestStuckAtLoading registry value returns true
        /// at once. Otherwise it asks the partner server up to 36 times, 5 s apart, which adds up
        /// to 180 s. The first "success" reply returns false, and 36 misses return true. Any
        /// exception, such as an unreachable server or a reply without "success", returns false.
        /// The queue thread is blocked for the whole poll.
        /// </summary>
        bool StuckAtLoadingProgrammingMethod()
        {
            try
            {
                Common.Logger.Info("CheckForStuckAtInitialization");
                int appIsRunningCounter = 0;

                if (!string.IsNullOrEmpty(Common.RegistryManager.Instance.TroubleshooterTestStuckAtLoading))
                {
                    Common.Logger.Info("TroubleshooterTestStuckAtLoading registry is not null");
                    return true;
                }

                // For 3 minutes 
                while (appIsRunningCounter < 36)
                {
                    // Detect from Partner , if app is running
                    int partnerServerPort = Common.RegistryManager.Instance.PartnerServerPort;
                    string url = string.Format("http://127.0.0.1:{0}/{1}", partnerServerPort,
                                                 Common.Strings.IsAppDisplayed);

                    Dictionary<string, string> reqParams = new Dictionary<string, string>();
                    // The port is read from the registry on every pass, so a change made during
                    // the poll is picked up on the next request.
                    string response = Common.HTTP.Client.Post(url, reqParams, null, false);
                    Common.Logger.Info("the response we get is {0}", response);

                    var jr = new CodeTitans.JSon.JSonReader();
                    CodeTitans.JSon.IJSonObject jsonResObj = jr.ReadAsJSonObject(response);

                    if (jsonResObj["success"].BooleanValue == true)
                    {
                        Common.Logger.Info("Got App Displayed");
                        return false;
                    }
                    else
                    {
                        appIsRunningCounter++;
                        System.Threading.Thread.Sleep(5000);
                    }
                }
                // Reached only after 36 negative replies, roughly three minutes.
                return true;
            }
            catch (Exception e)
            {
                Common.Logger.Error("Exception in DetectStuckAtInitializing: " + e.ToString());
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Shows an OK/Cancel box with TROUBLESHOOTER_TEXT as the text and
        /// STUCK_AT_INITIALIZING_FORM_TEXT as the caption. OK then shows that caption text in a
        /// second box. MessageBox.Show runs on the calling thread without marshaling. As a void
        /// method, any reflection call to it returns null, which the programming checks treat as a
        /// failure.
        /// </summary>
        void TroubleshootStuckAtInitialization()
        {
            Common.Logger.Info("Stuck at Initialization Error detected");

            DialogResult result = MessageBox.Show(Locale.Strings.TROUBLESHOOTER_TEXT, Locale.Strings.STUCK_AT_INITIALIZING_FORM_TEXT, MessageBoxButtons.OKCancel);
            if (result == DialogResult.OK)
            {
                Common.Logger.Info("User clicked yes");
                System.Windows.Forms.MessageBox.Show(Locale.Strings.STUCK_AT_INITIALIZING_FORM_TEXT);
            }
            else
            {
                Common.Logger.Info("User clicked No");
            }
        }
    }
}
