using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using BrilaLix.Common;

namespace BrilaLix.BrilaLixUI
{
    /// <summary>
    /// The instance's frontend: the player program HD-Player.exe of the install folder, and the
    /// requests sent to its HTTP server on FrontendServerPort.
    /// </summary>
    internal class FrontendHandler
    {
        private readonly MainWindow ParentWindow;
        private Process mFrontendProcess;
        internal IntPtr mFrontendHandle = IntPtr.Zero;
        internal string mWindowTitle;
        internal bool mIsSufficientRAMAvailable = true;

        internal FrontendHandler(MainWindow window)
        {
            ParentWindow = window;
            mWindowTitle = Strings.ProductDisplayName + " " + window.mVmName;
        }

        /// <summary>
        /// Starts the frontend when there is memory enough for it.
        /// </summary>
        internal void StartFrontendAfterRAMCheck()
        {
            mIsSufficientRAMAvailable = ParentWindow.Utils.IsSufficientRAMAvailable();
            if (!mIsSufficientRAMAvailable)
                return;
            try
            {
                mFrontendProcess = Process.Start(Path.Combine(RegistryManager.Instance.InstallDir, "HD-Player.exe"),
                    string.Format("{0} \"{1}\"", ParentWindow.mVmName, mWindowTitle));
                Process process = mFrontendProcess;
                new Thread(() =>
                {
                    try
                    {
                        process.WaitForInputIdle();
                        mFrontendHandle = process.MainWindowHandle;
                    }
                    catch (InvalidOperationException e)
                    {
                        Logger.Error("The frontend has no window: " + e.Message);
                    }
                }) { IsBackground = true }.Start();
            }
            catch (Exception e)
            {
                Logger.Error("Could not start the frontend: " + e.Message);
            }
        }

        internal void FrontendHandler_ShowLowRAMMessage()
        {
            CustomMessageWindow window = new CustomMessageWindow();
            window.TitleTextBlock.Bind("STRING_PERF_WARNING");
            window.BodyTextBlock.Bind("STRING_NOT_ENOUGH_RAM");
            window.AddButton(ButtonColors.Blue, "STRING_OK", null);
            window.Owner = ParentWindow;
            window.ShowDialog();
        }

        internal void CloseFrontend()
        {
            try
            {
                if (mFrontendProcess != null && !mFrontendProcess.HasExited)
                    mFrontendProcess.Kill();
            }
            catch (Exception e)
            {
                Logger.Warning("Could not close the frontend: " + e.Message);
            }
            mFrontendHandle = IntPtr.Zero;
        }

        /// <summary>
        /// Posts the request to the frontend off the UI thread. The answer to stopRecordingCombo
        /// is the recorded combo's events, kept for the save window.
        /// </summary>
        internal void SendFrontendRequestAsync(string path, Dictionary<string, string> data)
        {
            string url = string.Format("http://127.0.0.1:{0}/{1}", RegistryManager.Instance.FrontendServerPort, path);
            string vmName = ParentWindow.mVmName;
            ThreadPool.QueueUserWorkItem(delegate
            {
                try
                {
                    string response = BstHttpClient.Post(url, data ?? new Dictionary<string, string>(), null, false, vmName);
                    if (path == "stopRecordingCombo")
                        KMManager.mComboEvents = response;
                }
                catch (Exception e)
                {
                    Logger.Error("Frontend request {0} failed: {1}", path, e.Message);
                }
            });
        }

        internal void EnableKeyMapping(bool enable)
        {
            SendFrontendRequestAsync("enableKeyMapping", new Dictionary<string, string> { { "enable", enable.ToString() } });
        }

        internal void ShowGLWindow()
        {
            ParentWindow.mFrontendGrid.Visibility = Visibility.Visible;
            FocusFrontend();
        }

        internal void FocusFrontend()
        {
            if (mFrontendHandle != IntPtr.Zero)
                InteropWindow.ShowWindow(mFrontendHandle, InteropWindow.SW_SHOW);
        }
    }
}
