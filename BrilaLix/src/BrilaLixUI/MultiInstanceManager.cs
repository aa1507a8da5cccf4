/*
 * Creates and deletes emulator instances by posting requests to the local agent server on
 * background workers, then acting on the outcome in the UI. CreateNewInstance hands the create
 * worker a list holding the fresh flag and the display name, and the worker returns a dictionary
 * holding "vmname", "reason" and possibly "isclone". The completion handler reads that dictionary
 * to restart the frontend, launch the new instance or show an error. A delete starts with a
 * confirmation dialog whose Yes button is given DeleteInstanceConfirmationClicked and the instance
 * name. Its handler records the name in sDeletingVmInstance, closes any open window for that
 * instance, then runs the delete worker. The name is removed from that list when the delete fails
 * or completes, and the app may shut down once no window is left.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;

using BrilaLix.Common;

namespace BrilaLix.BrilaLixUI
{
    internal class MultiInstanceManager
    {
        #region Properties
        public const char vmNameSeparator = ',';
        /// <summary>
        /// The constructor subscribes DeleteInstanceConfirmationClickedEventHandler, which reads
        /// the instance name from sender rather than from the event args.
        /// </summary>
        internal event EventHandler DeleteInstanceConfirmationClicked;
        /// <summary>
        /// Static, so it is shared by every manager and also touched from the delete worker's
        /// thread; each access locks the list itself. A name is added when deletion is confirmed
        /// and removed when the delete fails or finishes.
        /// </summary>
        internal static List<string> sDeletingVmInstance = new List<string>();

        /// <summary>
        /// Supplies the dialog owner and dim overlay, closes the frontend for clones, and its
        /// mVmName is passed with the create request.
        /// </summary>
        MainWindow ParentWindow = null;
        BackgroundWorker mBGCreateNewInstance = null;
        /// <summary>
        /// Built lazily with both handlers attached once, then reused for every create;
        /// CreateNewInstance refuses to start a second create while this one is busy.
        /// </summary>
        private BackgroundWorker BGCreateNewInstance
        {
            get
            {
                if (mBGCreateNewInstance == null)
                {
                    mBGCreateNewInstance = new BackgroundWorker();
                    mBGCreateNewInstance.DoWork += new System.ComponentModel.DoWorkEventHandler(BGCreateNewInstance_DoWork);
                    mBGCreateNewInstance.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(BGCreateNewInstance_RunWorkerCompleted);
                }

                return mBGCreateNewInstance;
            }
        }

        BackgroundWorker mBGDeleteInstance = null;
        /// <summary>
        /// Same lazy pattern, but RunDeleteWorker may reset the field to null so that the next
        /// access builds a new worker.
        /// </summary>
        internal BackgroundWorker BGDeleteInstance
        {
            get
            {
                if (mBGDeleteInstance == null)
                {
                    mBGDeleteInstance = new BackgroundWorker();
                    mBGDeleteInstance.DoWork += new System.ComponentModel.DoWorkEventHandler(BGDeleteInstance_DoWork);
                    mBGDeleteInstance.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(BGDeleteInstance_RunWorkerCompleted);
                }
                return mBGDeleteInstance;
            }
        }

        #endregion

        #region Methods

        internal MultiInstanceManager(MainWindow window)
        {
            ParentWindow = window;
            DeleteInstanceConfirmationClicked += new EventHandler(DeleteInstanceConfirmationClickedEventHandler);
        }

        /// <summary>
        /// Runs on a worker thread. Argument[0] is the bool fresh flag and Argument[1] is the
        /// display name. The result is assigned in finally, so the completion handler gets a
        /// dictionary even after an exception.
        /// </summary>
        private void BGCreateNewInstance_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            try
            {
                string uri = "createinstance";

                Logger.Info(string.Format("Will send {0} request", uri));

                string url = String.Format("http://127.0.0.1:{0}/{1}", RegistryManager.Instance.AgentServerPort, uri);
                Logger.Info("Sending request to: " + url);
                Dictionary<string, string> postData = new Dictionary<string, string>();

                // A clone request closes the frontend first and marks the result with "isclone",
                // so the completion handler restarts the frontend even when creation fails.
                if (((e.Argument as List<object>)[0] as bool?).Value)
                {
                    postData["vmtype"] = "fresh";                   
                }
                else
                {
                    ParentWindow.CloseFrontend();
                    result["isclone"] = true.ToString();
                    postData["vmtype"] = "clone";                   
                }
                // 240 * 1000 = 240000 ms, a four-minute wait for the agent to build the instance.
                int timeout = 240 * 1000;
                string response = BstHttpClient.Post(url, postData, null, false, timeout, ParentWindow.mVmName);

                CodeTitans.JSon.JSonReader reader = new CodeTitans.JSon.JSonReader();
                CodeTitans.JSon.IJSonObject fields = reader.ReadAsJSonObject(response);

                bool success = fields["success"].BooleanValue;

                if (success)
                {
                    RegistryManager.ClearRegistryMangerInstance();
                    // The "vmconfig" field holds JSON as a string, so it is parsed a second time
                    // to reach "vmname".
                    CodeTitans.JSon.IJSonObject vmConfig = reader.ReadAsJSonObject(fields["vmconfig"].StringValue.Trim());
                    string vmName = vmConfig["vmname"].StringValue.Trim();

                    // A clone is marked as having finished one-time setup, while a fresh instance
                    // is marked as not finished.
                    if (!((e.Argument as List<object>)[0] as bool?).Value)
                    {
                        RegistryManager.Instance.Guest[vmName].IsOneTimeSetupDone = true;
                    }
                    else
                    {
                        RegistryManager.Instance.Guest[vmName].IsOneTimeSetupDone = false;
                    }

                    result["vmname"] = vmName;
                    RegistryManager.Instance.Guest[vmName].DisplayName = (e.Argument as List<object>)[1].ToString();
                }
                else
                {
                    // The agent's reason text is what the completion handler matches against and
                    // parses into an error code.
                    result["reason"] = fields["reason"].StringValue.Trim();
                }
            }
            catch (Exception expn)
            {
                Logger.Error("error in creating new instance" + expn.ToString());
                // Any exception, whether from the post, the parse or a missing field, ends up as
                // reason "Unknown". If "vmname" was already stored, the result holds both keys.
                result["reason"] = "Unknown";
            }
            finally
            {
                e.Result = result;
            }
        }

        /// <summary>
        /// BackgroundWorker raises this on the context the worker was started from, so the dialogs
        /// here are shown where CreateNewInstance was called.
        /// </summary>
        private void BGCreateNewInstance_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            Dictionary<string, string> result = e.Result as Dictionary<string, string>;
            if (result != null)
            {
                if (result.ContainsKey("isclone"))
                {
                    ParentWindow.mFrontendHandler.StartFrontendAfterRAMCheck();
                    if (!ParentWindow.mFrontendHandler.mIsSufficientRAMAvailable)
                    {
                        ParentWindow.mFrontendHandler.FrontendHandler_ShowLowRAMMessage();
                    }
                }
                // With no "vmname", a "reason" is always present, because both the failure branch
                // and the catch set it.
                if (result.ContainsKey("vmname"))
                {
                    BrilaLixUIUtils.RunInstance(result["vmname"], false);
                }
                else
                {
                    // Two reasons end the handler quietly: "multi_instance_not_supported" returns
                    // here, and "user_cancel" skips the dialog below.
                    if (result["reason"].Equals("multi_instance_not_supported", StringComparison.InvariantCultureIgnoreCase))
                    {
                        return;
                    }
                    if (!result["reason"].Equals("user_cancel", StringComparison.InvariantCultureIgnoreCase))
                    {
                        Logger.Info("Error in creating instance : " + result["reason"]);
                        CustomMessageWindow customMessageWindow = new CustomMessageWindow();
                        customMessageWindow.AddButton(ButtonColors.Blue, "STRING_OK", null, null, false, null);
                        MultiInstanceErrorCodesEnum errorCode = MultiInstanceErrorCodesEnum.STRING_MULTI_INSTANCE_ERR_CLIENT_FAILED;
                        try
                        {
                            // The reason must match an enum member name exactly. If it does not
                            // (for example "Unknown"), the parse throws, errorCode stays
                            // CLIENT_FAILED, and that member's integer is appended to the message.
                            errorCode = (MultiInstanceErrorCodesEnum)Enum.Parse(typeof(MultiInstanceErrorCodesEnum), result["reason"]);
                        }
                        catch (Exception err)
                        {
                            Logger.Error("error in coverting string to enum.." + err.ToString());
                        }

                        BrilaLixUIBinding.Bind(customMessageWindow.TitleTextBlock, "STRING_ERROR", "");
                        customMessageWindow.BodyTextBlock.Text = LocaleStrings.GetLocalizedString("STRING_MULTI_INSTANCE_CREATE_ERROR", false) + (int)errorCode;

                        // The dim overlay owns the modal dialog; ShowDialog blocks until the
                        // dialog closes, and only then is the overlay hidden. The same sequence is
                        // repeated for every dialog in this class.
                        ParentWindow.ShowDimOverlay(null);
                        customMessageWindow.Owner = ParentWindow.mDimOverlay;
                        customMessageWindow.ShowDialog();
                        ParentWindow.HideDimOverlay();
                    }
                }
            }
        }

        /// <summary>
        /// Gives the same name format that BGDeleteInstance_DoWork builds inline: product display
        /// name, a hyphen, the instance's display name and ".lnk".
        /// </summary>
        internal string GetShortcutName(string vmName)
        {
            return String.Format("{0}-{1}.lnk", Strings.ProductDisplayName, Utils.GetDisplayName(vmName));
        }

        /// <summary>
        /// The name is recorded as deleting before anything else. When the instance has an open
        /// window, that window is closed first with MultiInstanceManager_DeleteInstance as its
        /// follow-up; otherwise the delete starts at once.
        /// </summary>
        private void DeleteInstanceConfirmationClickedEventHandler(object sender, EventArgs e)
        {
            try
            {
                lock (sDeletingVmInstance)
                    sDeletingVmInstance.Add(sender.ToString());
                if (BrilaLixUIUtils.DictWindows.ContainsKey(sender.ToString()))
                {
                    BrilaLixUIUtils.DictWindows[sender.ToString()].CloseWindowAndPerform(new EventHandler(MultiInstanceManager_DeleteInstance));
                }
                else
                {
                    RunDeleteWorker(sender.ToString());
                }
            }
            catch (Exception expn)
            {
                Logger.Error("Error while deleting instance : " + expn.ToString());
            }
        }

        /// <summary>
        /// Handed to CloseWindowAndPerform as the follow-up step, with sender taken as the instance
        /// name. It does nothing if the name is no longer a key in DictWindows.
        /// </summary>
        internal void MultiInstanceManager_DeleteInstance(object sender, EventArgs e)
        {
            if (BrilaLixUIUtils.DictWindows.ContainsKey(sender.ToString()))
            {
                // The window belongs to its own dispatcher, so closing it is marshalled there.
                BrilaLixUIUtils.DictWindows[sender.ToString()].Dispatcher.Invoke(() =>
                    {
                        BrilaLixUIUtils.DictWindows[sender.ToString()].CloseMainWindow();
                    });
                RunDeleteWorker(sender.ToString());
            }
        }

        /// <summary>
        /// Starts the delete on the application's dispatcher, which outlives every window, so that
        /// its completion runs; the client stays up while the name is being deleted. A delete still
        /// running keeps its worker, and this one gets a new worker.
        /// </summary>
        private void RunDeleteWorker(string vmName)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (this.BGDeleteInstance.IsBusy)
                    mBGDeleteInstance = null;
                this.BGDeleteInstance.RunWorkerAsync(vmName);
            }));
        }

        /// <summary>
        /// The desktop shortcut is removed before the agent is asked, so it is gone whatever the
        /// agent answers. On failure the name is removed from sDeletingVmInstance here, because the
        /// completion handler removes it only when Result is set.
        /// </summary>
        private void BGDeleteInstance_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            string vmName = e.Argument as string;
            try
            {
                string shortcutName = String.Format("{0}-{1}.lnk", Strings.ProductDisplayName, Utils.GetDisplayName(vmName));
                ShortcutHelper.DeleteDesktopShortcut(shortcutName);

                string response = DeleteInstanceAgent(vmName);

                CodeTitans.JSon.JSonReader reader = new CodeTitans.JSon.JSonReader();
                CodeTitans.JSon.IJSonObject fields = reader.ReadAsJSonObject(response);

                bool success = fields["success"].BooleanValue;

                if (success)
                {
                    e.Result = vmName;
                }
                else
                {
                    lock (sDeletingVmInstance)
                        sDeletingVmInstance.Remove(vmName);
                }
            }
            catch (System.Exception expn)
            {
                Logger.Error("Exception in deleting instance... Err : " + expn.ToString());
                lock (sDeletingVmInstance)
                    sDeletingVmInstance.Remove(vmName);
            }
        }

        /// <summary>
        /// Unlike the create request, this Post call passes no timeout.
        /// </summary>
        private string DeleteInstanceAgent(string vmName)
        {
            string uri = "deleteinstance";

            Logger.Info(string.Format("Will send {0} request", uri));

            string url = String.Format("http://127.0.0.1:{0}/{1}", RegistryManager.Instance.AgentServerPort, uri);
            Logger.Info("Sending request to: " + url);
            Dictionary<string, string> postData = new Dictionary<string, string>();

            postData["vmname"] = vmName;
            return BstHttpClient.Post(url, postData, null, false, vmName);
        }

        /// <summary>
        /// The shutdown check runs after every delete, whether or not it succeeded.
        /// </summary>
        private void BGDeleteInstance_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            if (e.Result != null)
            {
                string vmName = e.Result as string;
                lock (sDeletingVmInstance)
                    sDeletingVmInstance.Remove(vmName);
            }
            BrilaLixUIUtils.ShutdownIfNoWindowLeft();
        }

        /// <summary>
        /// Only one create may run at a time; a second request is told the manager is busy instead
        /// of being queued.
        /// </summary>
        internal void CreateNewInstance(bool isFresh, string displayName)
        {
            if (BGCreateNewInstance.IsBusy)
            {
                CustomMessageWindow customMessageWindow = new CustomMessageWindow();
                customMessageWindow.AddButton(ButtonColors.Blue, "STRING_OK", null, null, false, null);
                BrilaLixUIBinding.Bind(customMessageWindow.BodyTextBlock, "STRING_MULTI_INSTANCE_CREATE_BUSY", "");

                ParentWindow.ShowDimOverlay(null);
                customMessageWindow.Owner = ParentWindow.mDimOverlay;
                customMessageWindow.ShowDialog();
                ParentWindow.HideDimOverlay();
            }
            else
            {
                BGCreateNewInstance.RunWorkerAsync(new List<object>() { isFresh, displayName });
            }
        }

        /// <summary>
        /// A new delete is refused while the delete worker is busy. Otherwise the confirmation text
        /// differs depending on whether the instance has an open window.
        /// </summary>
        internal void DeleteInstance(string vmName)
        {
            if (BGDeleteInstance.IsBusy)
            {
                CustomMessageWindow customMessageWindow = new CustomMessageWindow();
                customMessageWindow.AddButton(ButtonColors.Blue, "STRING_OK", null, null, false, null);
                BrilaLixUIBinding.Bind(customMessageWindow.BodyTextBlock, "STRING_MULTI_INSTANCE_DELETE_BUSY", "");

                ParentWindow.ShowDimOverlay(null);
                customMessageWindow.Owner = ParentWindow.mDimOverlay;
                customMessageWindow.ShowDialog();
                ParentWindow.HideDimOverlay();
            }
            else
            {
                if (BrilaLixUIUtils.DictWindows.ContainsKey(vmName))
                {
                    CustomMessageWindow customMessageWindow = new CustomMessageWindow();
                    // Yes is handed DeleteInstanceConfirmationClicked together with vmName, and No
                    // carries no handler.
                    customMessageWindow.AddButton(ButtonColors.Red, "STRING_YES", DeleteInstanceConfirmationClicked, null, false, vmName);
                    customMessageWindow.AddButton(ButtonColors.White, "STRING_NO", null, null, false, null);
                    BrilaLixUIBinding.Bind(customMessageWindow.BodyTextBlock, "STRING_INSTANCE_ALREADY_RUNNING", "");

                    ParentWindow.ShowDimOverlay(null);
                    customMessageWindow.Owner = ParentWindow.mDimOverlay;
                    customMessageWindow.ShowDialog();
                    ParentWindow.HideDimOverlay();
                }
                else
                {
                    CustomMessageWindow customMessageWindow = new CustomMessageWindow();
                    customMessageWindow.AddButton(ButtonColors.Red, "STRING_YES", DeleteInstanceConfirmationClicked, null, false, vmName);
                    customMessageWindow.AddButton(ButtonColors.White, "STRING_NO", null, null, false, null);
                    BrilaLixUIBinding.Bind(customMessageWindow.BodyTextBlock, "STRING_MULTIINSTANCE_DELETE", "");

                    ParentWindow.ShowDimOverlay(null);
                    customMessageWindow.Owner = ParentWindow.mDimOverlay;
                    customMessageWindow.ShowDialog();
                    ParentWindow.HideDimOverlay();
                }
            }
        }

        #endregion

    }
}
