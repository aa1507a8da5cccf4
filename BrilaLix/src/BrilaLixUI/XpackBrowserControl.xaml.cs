/*
 * Shows a titled browser panel inside the main window's dim overlay. Init loads the URL into the
 * embedded browser element and links it to the window. Closing, whether from the button or the
 * overlay, hides the overlay, disposes the browser if one exists and hides the control.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using Xilium.CefGlue.WPF;

namespace BrilaLix.BrilaLixUI
{
    /// <summary>
    /// Interaction logic for XpackBrowserControl.xaml
    /// </summary>
    public partial class XpackBrowserControl : UserControl, IDimOverlayControl
    {
        MainWindow ParentWindow;
        bool mShowControlInSeparateWindow;
        public XpackBrowserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Call before showing: the URL and a new Grid as content are set before CreateNewBrowser,
        /// then the message handler is hooked and the window is passed on.
        /// </summary>
        public void Init(String url, String appName, MainWindow window)
        {
            mXpackAppName.Text = appName;
            mXPackBrowser.mUrl = url;
            mXPackBrowser.mGrid = new Grid();
            mXPackBrowser.Content = mXPackBrowser.mGrid;
            mXPackBrowser.CreateNewBrowser();
            mXPackBrowser.ProcessMessageRecieved += mXPackBrowser_ProcessMessageRecieved;
            ParentWindow = window;
            mXPackBrowser.ParentWindow = window;
        }

        void mXPackBrowser_ProcessMessageRecieved(object sender, ProcessMessageEventArgs e)
        {

        }

        /// <summary>
        /// ParentWindow is null before Init, so the overlay step is skipped. Disposal runs only
        /// when a browser exists.
        /// </summary>
        public void CloseXPackBrowser()
        {
            if (ParentWindow != null)
            {
                ParentWindow.HideDimOverlay();
            }
            if (mXPackBrowser.mBrowser != null)
            {
                mXPackBrowser.DisposeBrowser();
            }
            this.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Hides the control, then runs the shared close path. Always returns true.
        /// </summary>
        bool IDimOverlayControl.Close()
        {
            this.Visibility = System.Windows.Visibility.Hidden;
            CloseXPackBrowser();
            return true;
        }

        /// <summary>
        /// Always true; the setter ignores its value.
        /// </summary>
        bool IDimOverlayControl.IsCloseOnOverLayClick
        {
            get
            {
                return true;
            }
            set
            {

            }
        }

        /// <summary>
        /// Only stored here; nothing in this class reads it.
        /// </summary>
        public bool ShowControlInSeparateWindow
        {
            get
            {
                return mShowControlInSeparateWindow;
            }
            set
            {
                mShowControlInSeparateWindow = value;
            }
        }

        bool IDimOverlayControl.Show()
        {
            this.Visibility = System.Windows.Visibility.Visible;
            return true;
        }

        private void CloseBtn_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            CloseXPackBrowser();
        }
    }
}
