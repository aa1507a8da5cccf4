/*
 * Runs a countdown over a blocking ad and, when it reaches zero, swaps the timer display for a
 * close button. Both click handlers post blocker statistics (email, the parent window's impression
 * id and a click type) to the server; subscribing also opens the account plans page in a web tab,
 * while closing asks the parent window to dismiss the ad.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using BrilaLix.Common;
using BrilaLix.BrilaLixUI;

namespace BrilaLix.renviNo.BrilaLixUI.Controls
{
    public partial class BlockerAdUserControl : UserControl
    {
        private DispatcherTimer timer;
        /// <summary>
        /// Remaining countdown; it is shown first and then reduced by one second on each tick.
        /// </summary>
        private TimeSpan time;

      private MainWindow mMainWindow = null;
      /// <summary>
      /// Resolved lazily and cached; if the control is not hosted in a MainWindow the lookup yields
      /// null and is retried on the next access.
      /// </summary>
      public MainWindow ParentWindow
      {
         get
         {
            if (mMainWindow == null)
            {
               mMainWindow = Window.GetWindow(this) as MainWindow;
            }
            return mMainWindow;
         }
      }

      public BlockerAdUserControl()
      {
         InitializeComponent();
         time = TimeSpan.FromSeconds(PromotionObject.Instance.ThresholdAdTimer);
         // The first tick fires one second after Start, so the starting value appears only after
         // that delay.
         timer = new DispatcherTimer(new TimeSpan(0, 0, 1), DispatcherPriority.Normal, delegate
         {
            mAdTimerValueText.Text = time.TotalSeconds.ToString();
            // With a threshold of 3, ticks show 3, 2, 1, 0; on the tick showing 0 the timer stops
            // and the close button replaces the countdown.
            if (time == TimeSpan.Zero)
            {
               timer.Stop();
               mCloseButtonGrid.Visibility = System.Windows.Visibility.Visible;
               mAdTimerGrid.Visibility = System.Windows.Visibility.Collapsed;
            }
            time = time.Add(TimeSpan.FromSeconds(-1));
         }, Application.Current.Dispatcher);
         timer.Start();
      }
      private void mSubscribeButton_Click(object sender, RoutedEventArgs e)
      {
         string email = RegistryManager.Instance.RegisteredEmail;
         string extraspath = "/brilalix_account?extra=section:plans";
         string overlayUrl = WebHelper.GetServerHost() + extraspath;
         string sendStatsUrl = WebHelper.GetUrlWithParams($"{WebHelper.GetServerHost()}/send_blocker_stats");
         Dictionary<string, string> serverParameters = new Dictionary<string, string>();
         serverParameters.Add("email", email);
         serverParameters.Add("impression_id", ParentWindow.ImpressionId);
         serverParameters.Add("click_type", "remove_ad_click");
         ClientStats.SendStatsAsync(sendStatsUrl, serverParameters, null, string.Empty);
         ParentWindow.mTopBar.mAppTabButtons.AddWebTab(overlayUrl, LocaleStrings.GetLocalizedString("AccountText", false), "account_tab", true, "account_tab", false);
      }
      private void mCloseAdButton_Click(object sender, RoutedEventArgs e)
      {
         // Invoke runs the delegate on the control's dispatcher and waits for it to finish.
         Dispatcher.Invoke(delegate
         {
            ParentWindow.CloseBlockerAd();
            mBlockerAdTopBarGrid.Visibility = System.Windows.Visibility.Collapsed;
            string sendStatsUrl = WebHelper.GetUrlWithParams($"{WebHelper.GetServerHost()}/send_blocker_stats");
            Dictionary<string, string> serverParameters = new Dictionary<string, string>();
            serverParameters.Add("email", RegistryManager.Instance.RegisteredEmail);
            serverParameters.Add("impression_id", ParentWindow.ImpressionId);
            serverParameters.Add("click_type", "cross_click");
            ClientStats.SendStatsAsync(sendStatsUrl, serverParameters, null, string.Empty);
         });
      }
   }
}
