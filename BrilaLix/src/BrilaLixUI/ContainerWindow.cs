using System.Windows.Controls;
using BrilaLix.Common;

namespace BrilaLix.BrilaLixUI
{
    /// <summary>
    /// A window hosting a control of the client; it may dim the main window while open and close
    /// when it loses focus.
    /// </summary>
    public class ContainerWindow : CustomWindow
    {
        public ContainerWindow(MainWindow window, UserControl content, double width, double height, bool isDimOverlay, bool isCloseOnDeactivate)
        {
            Content = content;
            Width = width;
            Height = height;
            if (isDimOverlay)
            {
                Loaded += delegate { window.ShowDimOverlay(null); };
                Closed += delegate { window.HideDimOverlay(); };
            }
            if (isCloseOnDeactivate)
                Deactivated += delegate { Close(); };
        }
    }

    public class CustomScrollViewer : ScrollViewer
    {
    }

    public class CustomPopUp : System.Windows.Controls.Primitives.Popup
    {
    }
}
