/*
 * Builds the Home tab as a Grid holding HomeApp. HomeApp is a DockPanel with the instance-manager
 * button on top and a wrap of icons, one per entry in apps.json. The parsed list (mApps) and the
 * icons by package (mAppIcons) are filled once at construction. GetAppIcon, ChangeAppJsonForVideo
 * and ShowXpackPopup then work on that in-memory state, and ChangeAppJsonForVideo writes the whole
 * list back to the file.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using BrilaLix.Common;
using Newtonsoft.Json;

namespace BrilaLix.BrilaLixUI
{
    /// <summary>
    /// The Home tab.
    /// </summary>
    public class WelcomeTab : Grid
    {
        public HomeApp mHomeApp;

        public WelcomeTab(MainWindow window)
        {
            mHomeApp = new HomeApp(window);
            Children.Add(mHomeApp);
        }
    }

    /// <summary>
    /// The installed apps, read from apps.json of the data folder (written when an app is
    /// installed), and the multi-instance manager.
    /// </summary>
    public class HomeApp : DockPanel
    {
        private readonly MainWindow ParentWindow;
        /// <summary>
        /// Keyed by package. If apps.json lists a package twice, both icons are shown but only the
        /// later one is kept here.
        /// </summary>
        private readonly Dictionary<string, AppIcon> mAppIcons = new Dictionary<string, AppIcon>();
        private readonly List<AppInfo> mApps;
        public Popup mMultiInstanceManagerPopup;

        public HomeApp(MainWindow window)
        {
            ParentWindow = window;
            MultiInstanceManagerControl multiInstanceManager = new MultiInstanceManagerControl();
            mMultiInstanceManagerPopup = new Popup { Child = multiInstanceManager, StaysOpen = false, Width = 420, Height = 480 };
            Button instancesButton = new Button { HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(8) };
            instancesButton.Bind("STRING_INSTANCE_MANAGER");
            instancesButton.Click += delegate
            {
                mMultiInstanceManagerPopup.PlacementTarget = instancesButton;
                // VmList is read on every click, so instances added to the registry after startup
                // are included.
                foreach (string vmName in RegistryManager.Instance.VmList)
                    multiInstanceManager.AddNewInstanceControl(ParentWindow, vmName);
                mMultiInstanceManagerPopup.IsOpen = true;
            };
            SetDock(instancesButton, Dock.Top);
            Children.Add(instancesButton);
            Children.Add(mMultiInstanceManagerPopup);

            WrapPanel icons = new WrapPanel();
            // The file is read only here. A missing file gives an empty list, and later changes to
            // the file are not seen by this instance.
            mApps = File.Exists(AppsJsonPath) ? JsonConvert.DeserializeObject<List<AppInfo>>(File.ReadAllText(AppsJsonPath)) : new List<AppInfo>();
            foreach (AppInfo app in mApps)
            {
                AppIcon icon = new AppIcon(window, app);
                mAppIcons[app.Package] = icon;
                icons.Children.Add(icon);
            }
            Children.Add(icons);
        }

        private static string AppsJsonPath
        {
            // Rebuilt from the registry's DataDir on each use, so reading and writing follow
            // whatever DataDir is current.
            get { return Path.Combine(RegistryManager.Instance.DataDir, "UserData", "apps.json"); }
        }

        internal AppIcon GetAppIcon(string packageName)
        {
            AppIcon icon;
            // A package with no icon leaves icon at its default, so the caller gets null.
            mAppIcons.TryGetValue(packageName, out icon);
            return icon;
        }

        /// <summary>
        /// Records whether the app's video tutorial is still to be shown.
        /// </summary>
        internal void ChangeAppJsonForVideo(string packageName, bool showVideo)
        {
            // Every entry with that package is changed. An unknown package changes nothing, but
            // the file is still rewritten below.
            foreach (AppInfo app in mApps.Where(a => a.Package == packageName))
                app.Video = showVideo;
            // Writes the list as read at startup plus these edits over apps.json, indented.
            File.WriteAllText(AppsJsonPath, JsonConvert.SerializeObject(mApps, Formatting.Indented));
        }

        /// <summary>
        /// Shows the app's downloaded xpack in the xpack browser over the dimmed window.
        /// </summary>
        internal void ShowXpackPopup(string packageName)
        {
            XpackBrowserControl browser = new XpackBrowserControl();
            AppInfo app = mApps.FirstOrDefault(a => a.Package == packageName);
            // The xpack page is expected at XpacksDirectory/<package>/xpack/index.html. A package
            // missing from apps.json is titled by its package name instead of its app name.
            browser.Init(Path.Combine(Strings.XpacksDirectory, packageName, "xpack", "index.html"), app == null ? packageName : app.Name, ParentWindow);
            ParentWindow.ShowDimOverlay(browser);
        }
    }

    /// <summary>
    /// The JsonProperty names are the keys in apps.json. Keys absent from an entry leave the
    /// defaults: null for strings, false for Video.
    /// </summary>
    public class AppInfo
    {
        [JsonProperty("package")]
        public string Package { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("img")]
        public string Image { get; set; }

        /// <summary>
        /// "moba" or another game type that has a video tutorial; empty for other apps.
        /// </summary>
        [JsonProperty("game_type")]
        public string GameType { get; set; }

        [JsonProperty("video")]
        public bool Video { get; set; }
    }
}
