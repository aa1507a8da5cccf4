/*
 * Builds one Home entry: a 64-pixel icon that opens or switches to the app's tab, and the app's
 * name. When XpacksManager lists an xpack for the package, it also adds a 24-pixel xpack button.
 * The button's image reflects the download state at construction. The state is checked again on
 * click, so a download that finished in the meantime plays the animation over the content grid,
 * sized at the moment of the click.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BrilaLix.Common;

namespace BrilaLix.BrilaLixUI
{
    /// <summary>
    /// An app on Home: clicking starts it in its tab. Apps with an xpack show its button: it
    /// downloads the xpack, or plays the xpack animation once downloaded.
    /// </summary>
    public class AppIcon : StackPanel
    {
        public CustomPictureBox mXPackImage = new CustomPictureBox { ImageName = "xpack_download", Width = 24, Height = 24 };

        public AppIcon(MainWindow window, AppInfo app)
        {
            Margin = new Thickness(12);
            CustomPictureBox icon = new CustomPictureBox { ImageName = app.Image ?? string.Empty, Width = 64, Height = 64 };
            icon.MouseLeftButtonUp += delegate
            {
                // AddAppTab switches to an existing tab for the package instead of adding a second
                // one.
                window.mTopBar.mAppTabButtons.AddAppTab(app.Name, app.Package, app.GameType ?? string.Empty, app.Video);
            };
            Children.Add(icon);
            Children.Add(new TextBlock { Text = app.Name, HorizontalAlignment = HorizontalAlignment.Center });

            XpacksManager xpacks = XpacksManager.Instance;
            // XpacksList may be null; then, like an app with no matching xpack, no xpack button is
            // added.
            XpacksContext xpack = xpacks.XpacksList == null ? null : xpacks.XpacksList.FirstOrDefault(x => x.AppPackage == app.Package);
            if (xpack == null)
                return;
            if (xpacks.IsXpackDownloaded(app.Package))
                mXPackImage.ImageName = "xpack_downloaded";
            mXPackImage.MouseLeftButtonUp += delegate
            {
                if (xpacks.IsXpackDownloaded(app.Package))
                    window.mContentGrid.Children.Add(new XPackAnimation(app.Package, window.mContentGrid.ActualWidth, window.mContentGrid.ActualHeight));
                else
                    xpacks.DownloadContentAsync(window, app.Package, xpack.XpackUrl);
            };
            Children.Add(mXPackImage);
        }
    }
}
