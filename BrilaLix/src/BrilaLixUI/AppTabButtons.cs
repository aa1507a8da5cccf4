/*
 * Keeps the window's tab strip: tabs are keyed by TabKey in mTabs and shown as buttons in this
 * panel, with Home added first and selected. App tabs are keyed by package name, so starting an
 * app twice only switches to its tab. Web tabs use a key from the caller and can be replaced on
 * reload. GoToTab is where a selection takes effect: it bolds the chosen tab, shows only its
 * browser, and toggles the Home and frontend grids. It then closes the on-screen controls, opens
 * the MOBA video once, or opens the controls.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using BrilaLix.Common;
using Xilium.CefGlue.WPF;

namespace BrilaLix.BrilaLixUI
{
    /// <summary>
    /// The tabs: Home, an app tab per app started from Home, web tabs. Selecting a MOBA app tab
    /// whose video was not shown yet opens the MOBA video window; selecting an app tab shows the
    /// on-screen controls.
    /// </summary>
    public class AppTabButtons : StackPanel
    {
        private readonly MainWindow ParentWindow;
        private readonly Dictionary<string, AppTabButton> mTabs = new Dictionary<string, AppTabButton>();

        public AppTabButtons(MainWindow window)
        {
            ParentWindow = window;
            Orientation = Orientation.Horizontal;
            // Home has an empty package name, so GoToTab treats it as a non-app tab.
            AppTabButton home = new AppTabButton("Home", string.Empty, null);
            AddTab(home, "STRING_HOME", false);
            // Set without GoToTab, so building the strip changes no visibility in ParentWindow.
            SelectedTab = home;
        }

        public AppTabButton SelectedTab { get; private set; }

        internal void AddAppTab(string appName, string packageName, string gameType, bool showVideo)
        {
            AppTabButton tab;
            if (mTabs.TryGetValue(packageName, out tab))
            {
                GoToTab(tab);
                return;
            }
            // Key and package are the same string, which is what lets the lookup above find this
            // tab again.
            tab = new AppTabButton(packageName, packageName, null);
            tab.GameType = gameType;
            // When no video is wanted, the tab starts marked as shown, so GoToTab never opens it.
            tab.IsMOBAVideoShown = !showVideo;
            AddTab(tab, appName, true);
        }

        public void AddWebTab(string url, string title, string imageName, bool isSwitchToTab, string tabKey, bool reload)
        {
            AppTabButton tab;
            // With reload, a fresh browser and tab replace whatever tab has this key, even if one
            // exists.
            if (!mTabs.TryGetValue(tabKey, out tab) || reload)
            {
                // Starts hidden; GoToTab shows it only while its tab is selected.
                BrowserControl browser = new BrowserControl { Visibility = Visibility.Hidden };
                browser.InitBaseControl(url);
                ParentWindow.mContentGrid.Children.Add(browser);
                tab = new AppTabButton(tabKey, string.Empty, browser);
                AddTab(tab, title, false);
            }
            if (isSwitchToTab)
                GoToTab(tab);
        }

        private void AddTab(AppTabButton tab, string title, bool select)
        {
            AppTabButton old;
            // Replacing a tab under an existing key removes the old button, so the strip never
            // shows two for one key.
            if (mTabs.TryGetValue(tab.TabKey, out old))
                Children.Remove(old);
            mTabs[tab.TabKey] = tab;
            tab.Bind(title);
            tab.Click += delegate { GoToTab(tab); };
            Children.Add(tab);
            if (select)
                GoToTab(tab);
        }

        internal void GoToTab(AppTabButton tab)
        {
            SelectedTab = tab;
            foreach (AppTabButton other in mTabs.Values)
            {
                other.FontWeight = other == tab ? FontWeights.Bold : FontWeights.Normal;
                if (other.mWebContent != null)
                    other.mWebContent.Visibility = other == tab ? Visibility.Visible : Visibility.Hidden;
            }
            // App tabs are told apart by a non-empty package name; Home and web tabs have none.
            bool isApp = tab.PackageName.Length > 0;
            ParentWindow.mWelcomeTab.Visibility = tab.TabKey == "Home" ? Visibility.Visible : Visibility.Hidden;
            ParentWindow.mFrontendGrid.Visibility = isApp ? Visibility.Visible : Visibility.Hidden;
            if (!isApp)
            {
                ParentWindow.TranslucentControlHandler.CloseTranslucentControls();
                return;
            }
            // Asks the frontend to run the app each time the tab is selected, not only when it is
            // created.
            ParentWindow.mFrontendHandler.SendFrontendRequestAsync("runApp", new Dictionary<string, string> { { "package", tab.PackageName } });
            // The flag is set before the window opens, so the video shows once per tab; the
            // controls stay closed on that selection.
            if (tab.IsMOBATab && !tab.IsMOBAVideoShown)
            {
                tab.IsMOBAVideoShown = true;
                new MOBAVideoWindow(ParentWindow, tab.PackageName, tab.GameType);
                return;
            }
            ParentWindow.TranslucentControlHandler.OpenTranslucentControls();
        }
    }

    public class AppTabButton : Button
    {
        internal readonly FrameworkElement mWebContent;

        public AppTabButton(string tabKey, string packageName, FrameworkElement webContent)
        {
            TabKey = tabKey;
            PackageName = packageName;
            mWebContent = webContent;
            Margin = new Thickness(2, 0, 2, 0);
        }

        public string TabKey { get; private set; }

        public string PackageName { get; private set; }

        /// <summary>
        /// "moba" or another game type with a video tutorial; empty for other apps.
        /// </summary>
        internal string GameType { get; set; } = string.Empty;

        /// <summary>
        /// Any non-empty game type counts, not only "moba".
        /// </summary>
        public bool IsMOBATab
        {
            get { return GameType.Length > 0; }
        }

        public bool IsMOBAVideoShown { get; set; }

        /// <summary>
        /// True when the user or the install has a key map for the app.
        /// </summary>
        public bool KeyMappingFilesAvailable()
        {
            // Tabs without a package have no key map; otherwise either the user's file or the
            // install's InputMapper .cfg is enough.
            return PackageName.Length > 0 && (File.Exists(KMManager.GetInputmapperUserFilePath(PackageName))
                || File.Exists(Path.Combine(RegistryManager.Instance.InstallDir, "InputMapper", PackageName + ".cfg")));
        }
    }
}
