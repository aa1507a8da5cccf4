using System;
using System.Windows;
using BrilaLix.Common;

namespace BrilaLix.BrilaLixUI
{
    /// <summary>
    /// The client's start: "-vmname &lt;name&gt;" picks the instance (Android by default; desktop
    /// shortcuts pass it). Each instance's MainWindow runs on its own UI thread; the application
    /// ends when the last one closes.
    /// </summary>
    public class App : Application
    {
        [STAThread]
        public static void Main(string[] args)
        {
            Logger.InitLog(null, "BrilaLix");
            string vmName = "Android";
            int index = Array.IndexOf(args, "-vmname");
            if (index >= 0 && index + 1 < args.Length)
                vmName = args[index + 1];
            Logger.Info("Starting client for {0}", vmName);

            App app = new App();
            app.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            string bossKey = RegistryManager.Instance.BossKey;
            if (bossKey != "null")
                GlobalKeyBoardMouseHooks.SetKey(bossKey);
            BrilaLixUIUtils.RunInstance(vmName, false);
            BrilaLixUpdater.CheckForUpdateAsync();
            app.Run();
        }
    }
}
