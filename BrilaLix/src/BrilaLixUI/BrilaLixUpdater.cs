using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using BrilaLix.Common;
using Newtonsoft.Json;

namespace BrilaLix.BrilaLixUI
{
    /// <summary>
    /// The client's update: asks the update server (the cloud host) at start, downloads the new
    /// installer when the user asks, and runs it to install.
    /// </summary>
    internal static class BrilaLixUpdater
    {
        internal enum UpdateState
        {
            NO_UPDATE,
            UPDATE_AVAILABLE,
            DOWNLOADING,
            DOWNLOADED
        }

        internal static UpdateState SUpdateState { get; private set; }

        internal static event Action StateChanged;

        internal static BrilaLixUpdateData sBrilaLixUpdateData;

        private static string InstallerPath
        {
            get { return Path.Combine(RegistryManager.Instance.DataDir, "Downloads", "BrilaLixInstaller.exe"); }
        }

        internal static void CheckForUpdateAsync()
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                try
                {
                    string response = BrilaLix.Common.HTTP.Client.Get(RegistryManager.Instance.Host + "/check_update", new Dictionary<string, string>
                    {
                        { "version", RegistryManager.Instance.ClientVersion }, { "guid", RegistryManager.Instance.UserGuid }
                    }, false);
                    BrilaLixUpdateData data = JsonConvert.DeserializeObject<BrilaLixUpdateData>(response);
                    if (data != null && data.UpdateAvailable)
                    {
                        sBrilaLixUpdateData = data;
                        SetState(UpdateState.UPDATE_AVAILABLE);
                    }
                }
                catch (Exception e)
                {
                    Logger.Warning("Could not check for an update: " + e.Message);
                }
            });
        }

        internal static void DownloadNow(BrilaLixUpdateData data, bool showProgress)
        {
            SetState(UpdateState.DOWNLOADING);
            if (showProgress)
                ShowDownloadProgress();
            new Thread(() =>
            {
                Directory.CreateDirectory(Path.GetDirectoryName(InstallerPath));
                new Downloader(3, data.DownloadUrl, InstallerPath).Download(
                    delegate (int percent)
                    {
                        foreach (MainWindow window in BrilaLixUIUtils.DictWindows.Values.ToList())
                            window.mTopBar.UpdateDownloadPercent(percent);
                    },
                    delegate { SetState(UpdateState.DOWNLOADED); },
                    delegate (Exception e)
                    {
                        Logger.Error("Update download failed: " + e.Message);
                        SetState(UpdateState.UPDATE_AVAILABLE);
                    });
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Opens the download's progress window over the last active window.
        /// </summary>
        internal static void ShowDownloadProgress()
        {
            MainWindow window = BrilaLixUIUtils.LastActivatedWindow;
            window.Dispatcher.BeginInvoke(new Action(() => new UpdateDownloadProgress(window).Show()));
        }

        /// <summary>
        /// Runs the downloaded installer and closes every instance.
        /// </summary>
        internal static void InstallUpdate()
        {
            Process.Start(InstallerPath);
            foreach (MainWindow window in BrilaLixUIUtils.DictWindows.Values.ToList())
                window.ForceCloseWindow();
        }

        private static void SetState(UpdateState state)
        {
            SUpdateState = state;
            if (StateChanged != null)
                StateChanged();
        }
    }

    /// <summary>
    /// The update server's answer.
    /// </summary>
    internal class BrilaLixUpdateData
    {
        [JsonProperty("update_available")]
        public bool UpdateAvailable { get; set; }

        [JsonProperty("engine_version")]
        public string EngineVersion { get; set; }

        [JsonProperty("client_version")]
        public string ClientVersion { get; set; }

        [JsonProperty("update_description")]
        public List<string> UpdateDescription { get; set; }

        [JsonProperty("detailed_changelogs_url")]
        public string DetailedChangeLogsUrl { get; set; }

        [JsonProperty("download_url")]
        public string DownloadUrl { get; set; }
    }

    /// <summary>
    /// The update download's progress, following the top bar's percentage; it closes when the
    /// download ends, or at once when the download has ended before it opens.
    /// </summary>
    internal class UpdateDownloadProgress : CustomWindow
    {
        internal UpdateDownloadProgress(MainWindow window)
        {
            Owner = window;
            Width = 320;
            Height = 90;
            ProgressBar bar = new ProgressBar { Height = 16, Margin = new Thickness(16) };
            Action<int> onPercent = percent => Dispatcher.BeginInvoke(new Action(() => bar.Value = percent));
            Action onState = () => Dispatcher.BeginInvoke(new Action(() =>
            {
                if (BrilaLixUpdater.SUpdateState != BrilaLixUpdater.UpdateState.DOWNLOADING)
                    Close();
            }));
            window.mTopBar.ChangePercent += onPercent;
            BrilaLixUpdater.StateChanged += onState;
            Loaded += delegate { onState(); };
            Closed += delegate
            {
                window.mTopBar.ChangePercent -= onPercent;
                BrilaLixUpdater.StateChanged -= onState;
            };
            Content = bar;
        }
    }
}
