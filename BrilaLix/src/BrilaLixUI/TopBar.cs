/*
 * Builds the bar as a DockPanel. The preferences picture, docked right, opens a popup holding the
 * drop-down. Its settings item closes the popup and opens a modal SettingsWindow, and the tab
 * buttons fill the rest. Download progress reaches the drop-down's label on the UI thread and then
 * goes to any ChangePercent subscribers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using BrilaLix.Common;
using Microsoft.VisualBasic.Devices;

namespace BrilaLix.BrilaLixUI
{
    /// <summary>
    /// The window's top bar: the tabs, and the preferences drop-down (settings, update progress).
    /// </summary>
    public class TopBar : DockPanel
    {
        private readonly MainWindow ParentWindow;
        public AppTabButtons mAppTabButtons;
        /// <summary>
        /// Computed once at construction from the machine's cores and memory; nothing here updates
        /// it later.
        /// </summary>
        internal PerformanceState mSnailMode;
        public PreferenceDropDownControl mPreferenceDropDownControl = new PreferenceDropDownControl();
        private readonly Popup mPreferencePopup;

        /// <summary>
        /// Raised with the update download's percentage.
        /// </summary>
        public event Action<int> ChangePercent;

        public TopBar(MainWindow window)
        {
            ParentWindow = window;
            mAppTabButtons = new AppTabButtons(window);
            mSnailMode = GetPerformanceState();
            CustomPictureBox preferencesButton = new CustomPictureBox { ImageName = "preferences", Width = 24, Height = 24 };
            // The handler reads mPreferencePopup only when clicked, so assigning the popup on the
            // next line is in time.
            preferencesButton.MouseLeftButtonUp += delegate { mPreferencePopup.IsOpen = true; };
            // StaysOpen false closes the popup when the user clicks outside it.
            mPreferencePopup = new Popup { Child = mPreferenceDropDownControl, PlacementTarget = preferencesButton, StaysOpen = false };
            mPreferenceDropDownControl.mSettingsItem.MouseLeftButtonUp += delegate
            {
                mPreferencePopup.IsOpen = false;
                // ShowDialog blocks here until the settings window is closed.
                new SettingsWindow(ParentWindow).ShowDialog();
            };
            SetDock(preferencesButton, Dock.Right);
            Children.Add(preferencesButton);
            Children.Add(mPreferencePopup);
            // Added last so that, with LastChildFill, the tabs take the space left of the
            // preferences button.
            Children.Add(mAppTabButtons);
        }

        /// <summary>
        /// Shows the update download's percentage and passes it on.
        /// </summary>
        internal void UpdateDownloadPercent(int percent)
        {
            // Dispatcher.Invoke runs the label update synchronously on the UI thread, so a
            // download thread may call this method. ChangePercent is then raised on the caller's
            // own thread.
            Dispatcher.Invoke(new Action(() => mPreferenceDropDownControl.mUpdateDownloadProgressPercentage.Content = percent + "%"));
            // With no subscribers the event is null and nothing is raised.
            if (ChangePercent != null)
                ChangePercent(percent);
        }

        /// <summary>
        /// Minimal below two cores, Recommendation below 4 GB of memory.
        /// </summary>
        private static PerformanceState GetPerformanceState()
        {
            // One core gives Minimal whatever the memory. Four cores with 3 GB give
            // Recommendation. Exactly 4 GB (4294967296 bytes) or more gives Normal, since the test
            // is strictly less than.
            if (Environment.ProcessorCount < 2)
                return PerformanceState.Minimal;
            return new ComputerInfo().TotalPhysicalMemory < 4UL * 1024 * 1024 * 1024 ? PerformanceState.Recommendation : PerformanceState.Normal;
        }
    }

    public class PreferenceDropDownControl : StackPanel
    {
        public TextBlock mSettingsItem = new TextBlock { Margin = new Thickness(8) };
        /// <summary>
        /// Stays empty until UpdateDownloadPercent writes a value such as "42%".
        /// </summary>
        public Label mUpdateDownloadProgressPercentage = new Label();

        public PreferenceDropDownControl()
        {
            Background = System.Windows.Media.Brushes.White;
            mSettingsItem.Bind("STRING_SETTINGS");
            Children.Add(mSettingsItem);
            Children.Add(mUpdateDownloadProgressPercentage);
        }
    }
}
