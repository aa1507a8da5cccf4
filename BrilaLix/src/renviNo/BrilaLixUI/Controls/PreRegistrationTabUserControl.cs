/*
 * Shows the server's pre-registration web page in a browser control and logs the name of each
 * message the page sends back; the page address is handed to the base control before the XAML
 * components are initialized.
 */
using BrilaLix.renviNo.BrilaLixUI;
using BrilaLix.Common;
using System.Resources;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Controls;
using Xilium.CefGlue.WPF;

namespace BrilaLix.renviNo.BrilaLixUI.Controls
{
    /// <summary>
    /// Interaction logic for PreRegistrationTabUserControl.xaml
    /// </summary>
    public partial class PreRegistrationTabUserControl: BrowserControl
    {
        #region Public methods

        public PreRegistrationTabUserControl()
        {
            // The path is appended to the server host before GetUrlWithParams adds its parameters.
            InitBaseControl(WebHelper.GetUrlWithParams(WebHelper.GetServerHost() + "/preregistration"));
            InitializeComponent();

            ProcessMessageRecieved += Browser_ProcessMessageRecieved;
        }

        void Browser_ProcessMessageRecieved(object sender, ProcessMessageEventArgs e)
        {
            // Messages are only logged here; nothing is answered or acted on.
            Logger.Info("Browser to client web call in Preregistration tab :" + e.Message.Name);
        }

        #endregion
    }
}
