/*
 * Hosts a CefGlue browser control for the TV tab and hooks its process messages from the browser.
 * Each message is only logged and gets no reply or other handling.
 */
using BrilaLix.BrilaLixUI;
using BrilaLix.Common;
using Xilium.CefGlue.WPF;

namespace BrilaLix.renviNo.BrilaLixUI
{
    /// <summary>
    /// Interaction logic for TvTabUserControl.xaml
    /// </summary>
    public partial class TvTabUserControl : BrowserControl
    {
        public TvTabUserControl()
        {
            this.InitializeComponent();

            this.ProcessMessageRecieved += new ProcessMessageEventHandler(Browser_ProcessMessageRecieved);
        }

        void Browser_ProcessMessageRecieved(object sender, ProcessMessageEventArgs e)
        {
            Logger.Info("Browser to client web call in Tv tab :" + e.Message);
        }
    }
}
