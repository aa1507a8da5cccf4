/*
 * Browser-based user control that loads a video URL through the base browser initialisation and
 * logs each process message the browser sends to the client.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Automation;
using BrilaLix.Common;
using Xilium.CefGlue.WPF;
using System.Windows.Threading;

namespace BrilaLix.BrilaLixUI
{
    public partial class MOBAVideoUserControl : BrowserControl
    {
        public MOBAVideoUserControl()
        {
            InitializeComponent();
            // Subscribing in the constructor ensures messages from the first page load are logged.
            ProcessMessageRecieved += Browser_ProcessMessageRecieved;
        }

        internal void InitMOBAVideoUrl(string url)
        {
            InitBaseControl(url, 0f);
        }

        private void Browser_ProcessMessageRecieved(object sender, ProcessMessageEventArgs e)
        {
            // The message is only logged; nothing is replied or acted upon.
            Logger.Info("Browser to client web call in MOBA video control :" + e.Message);
        }
    }
}
