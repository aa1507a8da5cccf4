using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using BrilaLix.Common;
using BrilaLix.renviNo.BrilaLixUI.Controls;

namespace BrilaLix.BrilaLixUI
{
    /// <summary>
    /// The window of one instance: top bar with the tabs, the home screen or the frontend's area,
    /// bottom bar. Other programs reach it by WM_COPYDATA (the structure the client sends the
    /// overlay): code 257 from the key-map editor asks for the advanced settings, code 258 from the
    /// frontend reports that the guest booted.
    /// </summary>
    public class MainWindow : Window
    {
        private const int KEYMAP_ADVANCED_SETTINGS = 257;
        private const int GUEST_BOOT_COMPLETED = 258;

        public string mVmName;
        public Grid mContentGrid = new Grid();
        public Grid mFrontendGrid = new Grid { Visibility = Visibility.Hidden };
        public TopBar mTopBar;
        public BottomBar mBottomBar;
        public FullScreenTopBar mFullScreenTopBar;
        public WelcomeTab mWelcomeTab;
        public DimOverlay mDimOverlay = new DimOverlay();
        internal FrontendHandler mFrontendHandler;
        internal MainWindowUtils mUtils;

        public event GuestBootCompletedEventHandler GuestBootCompleted;

        public MainWindow(string vmName)
        {
            mVmName = vmName;
            Title = BrilaLix.Common.Utils.GetDisplayName(vmName);
            Width = 1280;
            Height = 800;
            mUtils = new MainWindowUtils(this);
            mFrontendHandler = new FrontendHandler(this);
            TranslucentControlHandler = new TranslucentControlsHandler(this);
            mTopBar = new TopBar(this);
            mBottomBar = new BottomBar(this);
            mFullScreenTopBar = new FullScreenTopBar(this);
            mWelcomeTab = new WelcomeTab(this);

            mContentGrid.Children.Add(mWelcomeTab);
            mContentGrid.Children.Add(mFrontendGrid);
            DockPanel layout = new DockPanel();
            DockPanel.SetDock(mTopBar, Dock.Top);
            DockPanel.SetDock(mFullScreenTopBar, Dock.Top);
            DockPanel.SetDock(mBottomBar, Dock.Bottom);
            layout.Children.Add(mTopBar);
            layout.Children.Add(mFullScreenTopBar);
            layout.Children.Add(mBottomBar);
            layout.Children.Add(mContentGrid);
            Content = layout;

            Activated += delegate { BrilaLixUIUtils.LastActivatedWindow = this; };
            SourceInitialized += delegate { HwndSource.FromHwnd(new WindowInteropHelper(this).Handle).AddHook(WndProc); };
            Loaded += delegate
            {
                mFrontendHandler.StartFrontendAfterRAMCheck();
                if (!mFrontendHandler.mIsSufficientRAMAvailable)
                    mFrontendHandler.FrontendHandler_ShowLowRAMMessage();
            };
            Closed += delegate
            {
                TranslucentControlHandler.CloseTranslucentControls();
                CloseFrontend();
            };
            BrilaLixUIUtils.LastActivatedWindow = this;
        }

        internal MainWindowUtils Utils
        {
            get { return mUtils; }
        }

        internal TranslucentControlsHandler TranslucentControlHandler { get; private set; }

        /// <summary>
        /// Identifies the ads this window shows, in the stats about them.
        /// </summary>
        public string ImpressionId { get; } = Guid.NewGuid().ToString();

        public InstanceRegistry EngineInstanceRegistry
        {
            get { return RegistryManager.Instance.Guest[mVmName]; }
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == InteropWindow.WM_COPYDATA)
            {
                InteropWindow.COPYDATASTRUCT data = (InteropWindow.COPYDATASTRUCT)Marshal.PtrToStructure(lParam, typeof(InteropWindow.COPYDATASTRUCT));
                int code = data.dwData.ToInt32();
                Logger.Info("WM_COPYDATA {0} for {1}", code, mVmName);
                if (code == KEYMAP_ADVANCED_SETTINGS)
                {
                    KMManager.ShowAdvancedSettings(this);
                    TranslucentControlHandler.KeyMapAdvancedSettingOpened();
                    handled = true;
                }
                else if (code == GUEST_BOOT_COMPLETED)
                {
                    if (GuestBootCompleted != null)
                        GuestBootCompleted(this, EventArgs.Empty);
                    handled = true;
                }
            }
            return IntPtr.Zero;
        }

        public void RestoreWindows()
        {
            if (WindowState == WindowState.Minimized)
                WindowState = WindowState.Normal;
            Show();
            Activate();
        }

        internal void ShowDimOverlay(IDimOverlayControl control)
        {
            mDimOverlay.ShowOver(this, control);
        }

        internal void HideDimOverlay()
        {
            mDimOverlay.Hide();
        }

        internal void CloseBlockerAd()
        {
            foreach (BlockerAdUserControl ad in mContentGrid.Children.OfType<BlockerAdUserControl>().ToList())
                mContentGrid.Children.Remove(ad);
        }

        internal void CloseFrontend()
        {
            mFrontendHandler.CloseFrontend();
        }

        /// <summary>
        /// Closes the frontend, then calls the action with the vm name as sender.
        /// </summary>
        internal void CloseWindowAndPerform(EventHandler action)
        {
            CloseFrontend();
            action(mVmName, EventArgs.Empty);
        }

        internal void CloseMainWindow()
        {
            Close();
        }

        /// <summary>
        /// Closes the window from any thread.
        /// </summary>
        internal void ForceCloseWindow()
        {
            Dispatcher.Invoke(new Action(CloseMainWindow));
        }

        /// <summary>
        /// Asks to install the downloaded update now.
        /// </summary>
        internal void ShowInstallPopup()
        {
            CustomMessageWindow window = new CustomMessageWindow();
            window.TitleTextBlock.Bind("STRING_INSTALL_UPDATE");
            window.BodyTextBlock.Bind("STRING_INSTALL_UPDATE_BODY");
            window.AddButton(ButtonColors.Blue, "STRING_INSTALL_NOW", delegate { BrilaLixUpdater.InstallUpdate(); });
            window.AddButton(ButtonColors.White, "STRING_LATER", null);
            window.Owner = this;
            ShowDimOverlay(null);
            window.ShowDialog();
            HideDimOverlay();
        }
    }
}
