/*
 * Builds a modal-sized dialog with a 160-wide menu on the left and both settings pages stacked in
 * one Grid cell. The menu buttons switch pages only by visibility. Both pages are created once
 * with the window and keep their state while hidden.
 */
using System.Windows;
using System.Windows.Controls;
using BrilaLix.Common;

namespace BrilaLix.BrilaLixUI
{
    /// <summary>
    /// Settings, opened from the preferences drop-down: the update page and the boss key page.
    /// </summary>
    public class SettingsWindow : CustomWindow
    {
        public CustomButton updateButton = new CustomButton();
        private readonly CustomButton mBossKeyButton = new CustomButton();

        public SettingsWindow(MainWindow window)
        {
            // Owner ties the dialog to the main window, which TopBar opens it over with
            // ShowDialog.
            Owner = window;
            Width = 720;
            Height = 480;
            UpdateSettingsControl updateSettings = new UpdateSettingsControl(window, this);
            BossKeySettingsControl bossKeySettings = new BossKeySettingsControl();
            updateButton.Bind("STRING_UPDATES");
            mBossKeyButton.Bind("STRING_BOSS_KEY");
            updateButton.Click += delegate { ShowPage(updateSettings, bossKeySettings); };
            mBossKeyButton.Click += delegate { ShowPage(bossKeySettings, updateSettings); };
            CustomButton closeButton = new CustomButton();
            closeButton.Bind("STRING_CLOSE");
            closeButton.Click += delegate { Close(); };

            StackPanel menu = new StackPanel { Width = 160 };
            menu.Children.Add(updateButton);
            menu.Children.Add(mBossKeyButton);
            menu.Children.Add(closeButton);
            Grid pages = new Grid();
            // Both pages share the same Grid cell, and ShowPage keeps only one of them visible.
            pages.Children.Add(updateSettings);
            pages.Children.Add(bossKeySettings);
            DockPanel layout = new DockPanel();
            // The menu is docked left, and the pages, added last, fill the remaining space under
            // DockPanel's default LastChildFill.
            DockPanel.SetDock(menu, Dock.Left);
            layout.Children.Add(menu);
            layout.Children.Add(pages);
            Content = layout;
            // The dialog opens on the update page.
            ShowPage(updateSettings, bossKeySettings);
        }

        private static void ShowPage(UIElement page, UIElement other)
        {
            page.Visibility = Visibility.Visible;
            // Hidden rather than Collapsed keeps the hidden page in layout. The Grid is therefore
            // sized for both pages and does not jump when switching.
            other.Visibility = Visibility.Hidden;
        }
    }
}
