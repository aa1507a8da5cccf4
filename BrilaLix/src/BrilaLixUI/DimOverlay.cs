using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace BrilaLix.BrilaLixUI
{
    /// <summary>
    /// A dark see-through window over the main window, owning its dialogs; it may host a control,
    /// which a click on the dark part closes when the control asks for that.
    /// </summary>
    public class DimOverlay : Window
    {
        private readonly ContentControl mControlHost = new ContentControl { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
        private IDimOverlayControl mControl;

        public DimOverlay()
        {
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            ShowInTaskbar = false;
            Background = new SolidColorBrush(Color.FromArgb(0x99, 0, 0, 0));
            Content = mControlHost;
            MouseLeftButtonUp += DimOverlay_MouseLeftButtonUp;
        }

        internal void ShowOver(MainWindow window, IDimOverlayControl control)
        {
            Owner = window;
            Left = window.Left;
            Top = window.Top;
            Width = window.ActualWidth;
            Height = window.ActualHeight;
            mControl = control;
            mControlHost.Content = (control != null && !control.ShowControlInSeparateWindow) ? control : null;
            if (control != null)
                control.Show();
            Show();
        }

        private void DimOverlay_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (e.Source == this && mControl != null && mControl.IsCloseOnOverLayClick)
            {
                mControl.Close();
                Hide();
            }
        }
    }
}
