/*
 * Shows the update tab of the settings window and keeps it in step with the updater's shared
 * static state. On load, and on each StateChanged event run on the UI thread,
 * BrilaLixUpdater.SUpdateState picks either a latest-version view or an update view. The update
 * view fills the version labels and a bulleted changelog from the static update data, then
 * relabels the single action button. The click handler reads that localized label back to choose
 * what to do, so the state handler must have set it first. Download percentages arrive through the
 * top bar's ChangePercent event.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Navigation;
using BrilaLix.Common;
using System.Diagnostics;

namespace BrilaLix.BrilaLixUI
{
    /// <summary>
    /// Interaction logic for UpdateSettingsControl.xaml
    /// </summary>
    public partial class UpdateSettingsControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Placeholder values that replace the updater's data only when showDummyUpdate is true.
        /// </summary>
        private List<string> dummyChangeLog = new List<string>{ "First change", "Second change", "Third change", "Fourth change", "Fifth change" };
        private string dummyClientVersion = "9.99.999.9999";
        private string dummyEngineVersion = "9.99.999.9999";

        private MainWindow ParentWindow;
        private SettingsWindow ParentSettingsWindow;
        private bool showDummyUpdate;
        /// <summary>
        /// These fields are captured from the elements' Initialized events and stay null until the
        /// XAML elements are built.
        /// </summary>
        private StackPanel mChangelogStackPanel = null;
        private TextBlock mEngineVersionLabel = null;
        private TextBlock mClientVersionLabel = null;

        public UpdateSettingsControl(MainWindow window, SettingsWindow settingswindow)
        {
            ParentWindow = window;
            ParentSettingsWindow = settingswindow;
            this.InitializeComponent();
            this.Visibility = System.Windows.Visibility.Hidden;
            this.Loaded += new RoutedEventHandler(UpdateSettingsControl_Loaded);
            // Removing before adding keeps the handler from being attached twice to the top bar.
            // With the removal on close, each control holds at most one subscription.
            ParentWindow.mTopBar.ChangePercent -= ChangeDownloadingPercentContent;
            ParentWindow.mTopBar.ChangePercent += ChangeDownloadingPercentContent;
            // Each opening of the settings builds a new control, so both handlers are removed when
            // its window closes.
            ParentSettingsWindow.Closed += delegate
            {
                ParentWindow.mTopBar.ChangePercent -= ChangeDownloadingPercentContent;
                BrilaLixUpdater.StateChanged -= new Action(BrilaLixUpdater_StateChanged);
            };
        }

        void ChangeDownloadingPercentContent(int percent)
        {
            // The write goes through the main window's dispatcher, so it runs on the UI thread
            // whichever thread raises ChangePercent. For percent 42 the label reads "42%".
            ParentWindow.Dispatcher.Invoke(new Action(() => { mUpdateDownloadProgressPercentage.Content = percent + "%"; }));
        }

        #region Control Events

        void UpdateSettingsControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The current state is applied once on load, so the view is correct even if no further
            // state change arrives.
            HandleUpdateStateGridVisibility(BrilaLixUpdater.SUpdateState);
            // A new Action over the same method and target compares equal to the one added
            // earlier. The removal therefore succeeds, and repeated loads leave one subscription.
            BrilaLixUpdater.StateChanged -= new Action(BrilaLixUpdater_StateChanged);
            BrilaLixUpdater.StateChanged += new Action(BrilaLixUpdater_StateChanged);
        }
        private void TextBlock_Initialized(object sender, EventArgs e)
        {
            // Until update data overwrites it, the label shows the installed client version from
            // the registry as "<localized label> - <version>".
            mClientVersionLabel = sender as TextBlock;
            mClientVersionLabel.Text = string.Format("{0} - {1}", LocaleStrings.GetLocalizedString("STRING_CLIENT_VERSION", false),
                RegistryManager.Instance.ClientVersion);
        }

        private void EngineVersionLabel_Initialized(object sender, EventArgs e)
        {
            // Until update data overwrites it, the label shows the installed engine version from
            // the registry in the same "<label> - <version>" form.
            mEngineVersionLabel = sender as TextBlock;
            mEngineVersionLabel.Text = string.Format("{0} - {1}", LocaleStrings.GetLocalizedString("STRING_ENGINE_VERSION", false),
                RegistryManager.Instance.Version);
        }

        void BrilaLixUpdater_StateChanged()
        {
            // Invoke runs the view change synchronously on this control's UI thread, whatever
            // thread raised StateChanged.
            this.Dispatcher.Invoke(new Action(() =>
            {
                HandleUpdateStateGridVisibility(BrilaLixUpdater.SUpdateState);
            }));
        }

        void HandleUpdateStateGridVisibility(BrilaLixUpdater.UpdateState state)
        {
            // States not listed leave the view unchanged. Each update state rebuilds the details,
            // then binds the button label that mUpdateBtn_Click later matches to pick its action.
            switch (state)
            {
                case BrilaLixUpdater.UpdateState.NO_UPDATE:
                        ShowLatestGrid();
                    break;
                case BrilaLixUpdater.UpdateState.UPDATE_AVAILABLE:
                        UpdateBuildDetailsAndShowUpdateGrid();
                        BrilaLixUIBinding.Bind(mCheckUpdateBtn, "STRING_DOWNLOAD_UPDATE");
                    break;
                case BrilaLixUpdater.UpdateState.DOWNLOADING:
                        UpdateBuildDetailsAndShowUpdateGrid();
                        UpdatingGridOnDownloading();
                        BrilaLixUIBinding.Bind(mCheckUpdateBtn, "STRING_DOWNLOADING_UPDATE");
                    break;
                case BrilaLixUpdater.UpdateState.DOWNLOADED:
                        UpdateBuildDetailsAndShowUpdateGrid();
                        // Hides the progress grid that a DOWNLOADING pass may have shown.
                        // ShowUpdateGrid has already made the button visible again.
                        mDownloadingUpdateGrid.Visibility = System.Windows.Visibility.Collapsed;
                        BrilaLixUIBinding.Bind(mCheckUpdateBtn, "STRING_INSTALL_UPDATE");
                    break;
            }
        }

        private void UpdatingGridOnDownloading()
        {
            // Hides the button that ShowUpdateGrid has just made visible, so this must run after
            // it.
            mCheckUpdateBtn.Visibility = System.Windows.Visibility.Collapsed;
            mDownloadingUpdateGrid.Visibility = System.Windows.Visibility.Visible;
            // Copies the percentage already shown in the top bar's preference drop-down. A control
            // opened mid-download then starts from the current value instead of waiting for the
            // next ChangePercent. When nothing has been shown yet, it starts at 0%.
            if (ParentWindow.mTopBar.mPreferenceDropDownControl.mUpdateDownloadProgressPercentage.Content != null)
            {
                mUpdateDownloadProgressPercentage.Content = ParentWindow.mTopBar.mPreferenceDropDownControl.mUpdateDownloadProgressPercentage.Content;
            }
            else
            {
                mUpdateDownloadProgressPercentage.Content = "0%";
            }
        }

        void UpdateBuildDetailsAndShowUpdateGrid()
        {
            // Content is filled before the grid is shown, so the update view never appears with
            // stale labels.
            UpdateUpgradeAvailableGridContent();
            ShowUpdateGrid();
        }

        void UpdateUpgradeAvailableGridContent()
        {
            // Real update data is written first; when showDummyUpdate is set, the placeholders
            // then overwrite it. With no update data and the flag off, the labels keep the
            // installed versions.
            if (BrilaLixUpdater.sBrilaLixUpdateData != null)
            {
                mEngineVersionLabel.Text = string.Format("{0} - {1}", LocaleStrings.GetLocalizedString("STRING_ENGINE_VERSION", false),
                    BrilaLixUpdater.sBrilaLixUpdateData.EngineVersion);
                mClientVersionLabel.Text = string.Format("{0} - {1}", LocaleStrings.GetLocalizedString("STRING_CLIENT_VERSION", false),
                BrilaLixUpdater.sBrilaLixUpdateData.ClientVersion);
                BuildChangelog(BrilaLixUpdater.sBrilaLixUpdateData.UpdateDescription);
            }
            if (showDummyUpdate)
            {
                mEngineVersionLabel.Text = string.Format("{0} - {1}", LocaleStrings.GetLocalizedString("STRING_ENGINE_VERSION", false), dummyEngineVersion);
                mClientVersionLabel.Text = string.Format("{0} - {1}", LocaleStrings.GetLocalizedString("STRING_CLIENT_VERSION", false), dummyClientVersion);
                BuildChangelog(dummyChangeLog);
            }
        }

        private void ShowUpdateGrid()
        {
            mMainSubHeadingTextBlock.Visibility = Visibility.Collapsed;
            mLatestPictureBox.ImageName = "update_icon_big";
            BrilaLixUIBinding.Bind(mUpdateHeading, "STRING_UPDATE_AVAILABLE");
            mUpdateScrollViewer.Visibility = System.Windows.Visibility.Visible;
            mCheckUpdateBtn.Visibility = System.Windows.Visibility.Visible;
            // The settings window's update button may be null. When it exists, its notification
            // marker follows whether an update is shown.
            if (ParentSettingsWindow.updateButton != null)
            {
                ParentSettingsWindow.updateButton.ShowButtonNotification = true;
            }
        }

        private void ShowLatestGrid()
        {
            mMainSubHeadingTextBlock.Visibility = Visibility.Visible;
            mLatestPictureBox.ImageName = "latest_version_icon";
            BrilaLixUIBinding.Bind(mUpdateHeading, "STRING_LATEST_VERSION");
            mUpdateScrollViewer.Visibility = System.Windows.Visibility.Collapsed;
            mCheckUpdateBtn.Visibility = System.Windows.Visibility.Collapsed;
            if (ParentSettingsWindow.updateButton != null)
            {
                ParentSettingsWindow.updateButton.ShowButtonNotification = false;
            }
        }

        void BuildChangelog(List<string> changelogText)
        {
            // No entries are built before the panel's Initialized event has run. The captured
            // panel's children are cleared before the loop.
            if (mChangelogStackPanel != null)
            {
                mChangelogStackPanel.Children.Clear();
                foreach (string message in changelogText)
                {
                    // Each entry is a BulletDecorator holding a bold bullet beside a wrapping text
                    // block. Both are colored from the SettingsWindowTabMenuItemForeground
                    // resource.
                    TextBlock messageTextBlock = new TextBlock();
                    messageTextBlock.Margin = new Thickness(10, 0, 0, 5);
                    messageTextBlock.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    BrilaLixUIBinding.BindColor(messageTextBlock, ForegroundProperty, "SettingsWindowTabMenuItemForeground");
                    messageTextBlock.FontSize = 15;
                    messageTextBlock.TextWrapping = System.Windows.TextWrapping.Wrap;
                    messageTextBlock.TextAlignment = System.Windows.TextAlignment.Left;
                    messageTextBlock.FontWeight = System.Windows.FontWeights.Normal;
                    messageTextBlock.Text = message;

                    TextBlock bulletTextBlock = new TextBlock();
                    bulletTextBlock.Text = "•";
                    BrilaLixUIBinding.BindColor(bulletTextBlock, ForegroundProperty, "SettingsWindowTabMenuItemForeground");
                    bulletTextBlock.FontSize = 14;
                    bulletTextBlock.FontWeight = System.Windows.FontWeights.Bold;

                    BulletDecorator bulletDecorator = new BulletDecorator();
                    bulletDecorator.Bullet = bulletTextBlock;
                    bulletDecorator.Child = messageTextBlock;

                    mlogsStack.Children.Add(bulletDecorator);
                    // Spacing is reapplied after each entry is added. Empty event args are passed
                    // because no property actually changed.
                    MarginSetter.CreateThicknessForChildren(mlogsStack, new DependencyPropertyChangedEventArgs());
                }
            }
            // This runs whether or not the panel was captured. It points the link at the update
            // data's URL and resets its text to the localized caption.
            mDetailedChangeLogs.NavigateUri =
                new Uri(BrilaLixUpdater.sBrilaLixUpdateData.DetailedChangeLogsUrl);
            mDetailedChangeLogs.Inlines.Clear();
            mDetailedChangeLogs.Inlines.Add(LocaleStrings.GetLocalizedString("STRING_DETAILED_CHANGELOG", false));
        }

        private void StackPanel_Initialized(object sender, EventArgs e)
        {
            mChangelogStackPanel = sender as StackPanel;
        }

        private void mUpdateBtn_Click(object sender, RoutedEventArgs e)
        {
            // In placeholder mode the button only redraws the update view and starts nothing.
            if (showDummyUpdate)
            {
                UpdateBuildDetailsAndShowUpdateGrid();
                return;
            }
            // The action is chosen by comparing the button's text with the localized strings bound
            // in HandleUpdateStateGridVisibility. Text matching none of them does nothing.
            if (mCheckUpdateBtn.Content.ToString().Equals(LocaleStrings.GetLocalizedString("STRING_DOWNLOAD_UPDATE", false)))
            {
                BrilaLixUpdater.DownloadNow(BrilaLixUpdater.sBrilaLixUpdateData, true);
            }
            else if (mCheckUpdateBtn.Content.ToString().Equals(LocaleStrings.GetLocalizedString("STRING_DOWNLOADING_UPDATE", false)))
            {
                BrilaLixUpdater.ShowDownloadProgress();
            }
            else if (mCheckUpdateBtn.Content.ToString().Equals(LocaleStrings.GetLocalizedString("STRING_INSTALL_UPDATE", false)))
            {
                ParentWindow.ShowInstallPopup();
            }
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Hands the link's original URI string to Process.Start and marks the event handled,
            // so it is not routed further.
            Process.Start(new ProcessStartInfo(e.Uri.OriginalString));
            e.Handled = true;
        }

        #endregion //Control Events
    }
}
