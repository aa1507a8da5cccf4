// Stand-in for the embedded Chromium browser control (Xilium.CefGlue.WPF), a renderer that is not
// rebuilt here: it holds the members the product calls and shows the page's URL as text.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Xilium.CefGlue.WPF
{
    public class BrowserControl : UserControl
    {
        public string mUrl;
        public Grid mGrid;
        public object mBrowser;
        public Window ParentWindow { get; set; }

        public event ProcessMessageEventHandler ProcessMessageRecieved;

        public void InitBaseControl(string url, float zoomLevel = 0)
        {
            mUrl = url;
            mGrid = new Grid();
            Content = mGrid;
            CreateNewBrowser();
        }

        public void CreateNewBrowser()
        {
            TextBlock page = new TextBlock { Text = mUrl, TextWrapping = TextWrapping.Wrap };
            mBrowser = page;
            mGrid.Children.Clear();
            mGrid.Children.Add(page);
        }

        public void DisposeBrowser()
        {
            if (mGrid != null)
                mGrid.Children.Clear();
            mBrowser = null;
        }
    }

    public class CefProcessMessage
    {
        public CefProcessMessage(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }

    public class ProcessMessageEventArgs : EventArgs
    {
        public ProcessMessageEventArgs(CefProcessMessage message)
        {
            Message = message;
        }

        public CefProcessMessage Message { get; private set; }
    }

    public delegate void ProcessMessageEventHandler(object sender, ProcessMessageEventArgs e);
}
