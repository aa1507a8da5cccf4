using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BrilaLix.Common;

namespace BrilaLix.BrilaLixUI
{
    /// <summary>
    /// The advanced key-map settings: a see-through canvas over the window's app, and its sidebar
    /// with the combos. Closing it saves what was changed.
    /// </summary>
    public class KeymapCanvasWindow : CustomWindow
    {
        internal static bool sIsDirty;
        internal KeymapSidebarWindow SidebarWindow;

        public KeymapCanvasWindow(MainWindow window)
        {
            Owner = window;
            AllowsTransparency = true;
            Background = new SolidColorBrush(Color.FromArgb(0x40, 0, 0, 0));
            Left = window.Left;
            Top = window.Top;
            Width = window.ActualWidth;
            Height = window.ActualHeight;
            Loaded += delegate
            {
                SidebarWindow = new KeymapSidebarWindow(this);
                SidebarWindow.Show();
            };
            Closed += delegate
            {
                if (sIsDirty)
                    KMManager.SaveIMActions(true, false);
                if (SidebarWindow != null)
                    SidebarWindow.Close();
                KMManager.CanvasWindow = null;
            };
        }
    }

    public class KeymapSidebarWindow : CustomWindow
    {
        public Grid mButtonsGrid = new Grid();
        public StackPanel mPrimitivesPanel = new StackPanel();
        public CustomPictureBox mCloseSideBarWindow = new CustomPictureBox { ImageName = "close", Width = 16, Height = 16, HorizontalAlignment = HorizontalAlignment.Right };
        public ComboSequenceControl mComboControl = new ComboSequenceControl();

        public KeymapSidebarWindow(KeymapCanvasWindow canvas)
        {
            Owner = canvas;
            Width = 320;
            Height = canvas.Height;
            Left = canvas.Left + canvas.Width - Width;
            Top = canvas.Top;
            mCloseSideBarWindow.MouseLeftButtonUp += delegate { canvas.Close(); };
            CustomButton saveButton = new CustomButton(ButtonColors.Blue);
            saveButton.Bind("STRING_SAVE");
            saveButton.Click += delegate { KMManager.SaveIMActions(true, false); };
            mButtonsGrid.Children.Add(saveButton);
            TextBlock combosHeader = new TextBlock { FontWeight = FontWeights.Bold };
            combosHeader.Bind("STRING_COMBO");
            mPrimitivesPanel.Children.Add(combosHeader);

            DockPanel layout = new DockPanel();
            DockPanel.SetDock(mCloseSideBarWindow, Dock.Top);
            DockPanel.SetDock(mPrimitivesPanel, Dock.Top);
            DockPanel.SetDock(mButtonsGrid, Dock.Bottom);
            layout.Children.Add(mCloseSideBarWindow);
            layout.Children.Add(mPrimitivesPanel);
            layout.Children.Add(mButtonsGrid);
            layout.Children.Add(mComboControl);
            Content = layout;
        }
    }
}
