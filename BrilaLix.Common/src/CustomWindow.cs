using System.Windows;

namespace BrilaLix.Common
{
    /// <summary>
    /// Base of the product's windows: borderless, placed over their owner.
    /// </summary>
    public class CustomWindow : Window
    {
        public CustomWindow()
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }
    }
}
