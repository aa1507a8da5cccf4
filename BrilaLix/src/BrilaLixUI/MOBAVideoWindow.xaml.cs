/*
 * Shows a modal tutorial-video dialog over the parent window's content area for one package, and
 * offers MOBA or WASD key mapping for that package. The constructor does all the work: it binds
 * the localized texts, picks the MOBA or PUBG grid, dims the parent, loads the video URL, places
 * the window, and then blocks in ShowDialog. Each button handler records its choice, then calls
 * Close, which raises Closing. The Closing handler clears the static Instance, releases the
 * browser and reopens the parent's translucent controls. After ShowDialog returns, the constructor
 * removes the dim overlay.
 */
using System;
using System.Windows.Input;
using System.Windows;
using BrilaLix.Common;
using BrilaLix.BrilaLixUI;
using System.Windows.Media;

namespace BrilaLix.BrilaLixUI
{
    /// <summary>
    /// Interaction logic for MOBAVideoWindow.xaml
    /// </summary>
    public partial class MOBAVideoWindow : CustomWindow
    {
        private MainWindow ParentWindow;

        /// <summary>
        /// Set in the constructor and cleared in Closing, so it is non-null only while a dialog is
        /// open. CustomWindow_Deactivated closes the window only while Instance still refers to it.
        /// </summary>
        internal static MOBAVideoWindow Instance;
        string mPackageName = string.Empty;

        public MOBAVideoWindow(MainWindow window, string packageName, string isMoba)
        {
            Instance = this;
            InitializeComponent();
            BrilaLixUIBinding.Bind(UseMOBAGrid, "STRING_USE_MOBA_CONTROLS", string.Empty);
            BrilaLixUIBinding.Bind(UseWASDGrid, "STRING_USE_WASD_CONTROLS", string.Empty);
            BrilaLixUIBinding.Bind(mButton, "STRING_START_PLAYING", string.Empty);
            BrilaLixUIBinding.Bind(mDontShowPopUp, "STRING_DONT_SHOW_AGAIN", string.Empty);
            mPackageName = packageName;
            ParentWindow = window;

            // Only the exact, case-sensitive value "moba" shows the MOBA grid. Any other value,
            // such as "MOBA" or "pubg", shows the PUBG grid, and a null isMoba throws here.
            if (isMoba.Equals("moba"))
            {
                mMobaGrid.Visibility = Visibility.Visible;
                mPubGGrid.Visibility = Visibility.Collapsed;
            }
            else
            {
                mMobaGrid.Visibility = Visibility.Collapsed;
                mPubGGrid.Visibility = Visibility.Visible;
            }

            // A minimized parent is restored first, because the dialog's size and screen position
            // below are read from the parent's content grid.
            if (window.WindowState == WindowState.Minimized)
            {
                window.RestoreWindows();
            }
            window.ShowDimOverlay(null);
            mMOBAVideoControl.InitMOBAVideoUrl(ParentWindow.Utils.GetVideoTutorialUrl(packageName));
            mMOBAVideoControl.Visibility = Visibility.Visible;
            
            Width = window.mContentGrid.ActualWidth;
            Height = window.mContentGrid.ActualHeight;
            Owner = window;
            // PointToScreen gives device pixels, and TransformFromDevice converts them to the
            // device-independent units that Left and Top use. For example, at 150% scaling the
            // screen point (300, 150) becomes (200, 100).
            Point loc = window.mContentGrid.PointToScreen(new Point(0, 0));
            PresentationSource source = PresentationSource.FromVisual(window);
            Point dpiaware = source.CompositionTarget.TransformFromDevice.Transform(loc);
            Left = dpiaware.X;
            Top = dpiaware.Y;
            // The handler is attached before ShowDialog because ShowDialog does not return until
            // the window has closed.
            this.Closing += MOBAVideoWindow_Closing;
            // This call blocks the constructor until the dialog closes, so HideDimOverlay runs
            // only after Closing has finished.
            ShowDialog();
            window.HideDimOverlay();
        }

        void MOBAVideoWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Instance = null;
            mMOBAVideoControl.DisposeBrowser();
            ParentWindow.mFrontendGrid.Visibility = Visibility.Visible;
            // Passing true skips the MOBA-video condition in OpenTranslucentControls. The overlay
            // then opens whenever the tab has key-mapping files, the registry flag is enabled and
            // a frontend handle exists.
            ParentWindow.TranslucentControlHandler.OpenTranslucentControls(true);
        }

        void CloseBtnClicked(object sender, MouseButtonEventArgs e)
        {
            Logger.Info("Clicked moba window close button");
            ClientStats.SendMiscellaneousStatsAsync(
                                "MOBAKeymappingStats",
                                RegistryManager.Instance.UserGuid,
                                RegistryManager.Instance.ClientVersion,
                                mPackageName,
                                "Closed_Video_Window");
            Close();
        }

        private void UseMOBAGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // "moba" selects the MOBA mapping for this package. The statistic is sent
            // asynchronously, so Close does not wait for it.
            ParentWindow.Utils.SetKeyMapping(mPackageName, "moba");
            ClientStats.SendMiscellaneousStatsAsync(
                                "MOBAKeymappingStats",
                                RegistryManager.Instance.UserGuid,
                                RegistryManager.Instance.ClientVersion,
                                mPackageName,
                                "MOBA_Keymapping_Button_Clicked");
            Close();
        }

        private void UseWASDGrid_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // "normal" selects the WASD mapping; otherwise this works like the MOBA handler.
            ParentWindow.Utils.SetKeyMapping(mPackageName, "normal");
            ClientStats.SendMiscellaneousStatsAsync(
                                "MOBAKeymappingStats",
                                RegistryManager.Instance.UserGuid,
                                RegistryManager.Instance.ClientVersion,
                                mPackageName,
                                "WASD_Keymapping_Button_Clicked");
            Close();
        }

        private void mButton_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Closes the dialog without changing the key mapping or sending a statistic.
            Logger.Info("Clicked start playing button");
            Close();
        }

        /// <summary>
        /// Checking writes the change that stops the video for this package; unchecking writes it
        /// back.
        /// </summary>
        private void DoNotPromptManageGP_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The checkbox state lives only in the image name. "bgpcheckbox" means unchecked, and
            // any other name is treated as checked, so the else branch resets it. Checking passes
            // false to ChangeAppJsonForVideo, and unchecking passes true.
            if (mDoNotPromptChkBx.ImageName.Equals("bgpcheckbox"))
            {
                mDoNotPromptChkBx.ImageName = "bgpcheckbox_checked";
                ParentWindow.mWelcomeTab.mHomeApp.ChangeAppJsonForVideo(mPackageName, false);
            }
            else
            {
                mDoNotPromptChkBx.ImageName = "bgpcheckbox";
                ParentWindow.mWelcomeTab.mHomeApp.ChangeAppJsonForVideo(mPackageName, true);
            }
            // Marking the event handled stops the click from reaching parent elements.
            e.Handled = true;
        }

        private void CustomWindow_Deactivated(object sender, EventArgs e)
        {
            try
            {
                // The dialog closes as soon as it loses activation. Any exception thrown by Close
                // here is discarded.
                if (Instance == this)
                    Close();
            }
            catch (Exception) { }
        }
    }
}
