using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;
using BrilaLix.Common;

namespace BrilaLix.BrilaLixUI
{
    public static class BrilaLixUIUtils
    {
        /// <summary>
        /// The open MainWindow of each running instance, by vm name.
        /// </summary>
        public static Dictionary<string, MainWindow> DictWindows = new Dictionary<string, MainWindow>();

        private static readonly Dictionary<string, EventHandler> sBootEventHandlers = new Dictionary<string, EventHandler>();

        private static readonly List<string> sRestartingVms = new List<string>();

        /// <summary>
        /// The MainWindow the user activated last.
        /// </summary>
        public static MainWindow LastActivatedWindow { get; internal set; }

        /// <summary>
        /// Opens the instance's MainWindow on a UI thread of its own, or brings the open one back;
        /// a hidden start opens it minimized.
        /// </summary>
        public static void RunInstance(string vmName, bool hidden)
        {
            MainWindow window;
            if (DictWindows.TryGetValue(vmName, out window))
            {
                window.Dispatcher.Invoke(new Action(() => window.RestoreWindows()));
                return;
            }
            Thread thread = new Thread(() =>
            {
                window = new MainWindow(vmName);
                lock (DictWindows)
                {
                    DictWindows[vmName] = window;
                    sRestartingVms.Remove(vmName);
                }
                EventHandler bootHandler;
                if (sBootEventHandlers.TryGetValue(vmName, out bootHandler))
                {
                    window.GuestBootCompleted += (sender, args) => bootHandler(sender, args);
                    sBootEventHandlers.Remove(vmName);
                }
                window.Closed += delegate
                {
                    lock (DictWindows)
                        DictWindows.Remove(vmName);
                    window.Dispatcher.InvokeShutdown();
                    ShutdownIfNoWindowLeft();
                };
                if (hidden)
                    window.WindowState = WindowState.Minimized;
                window.Show();
                Dispatcher.Run();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// The handler is called when the instance's guest has booted.
        /// </summary>
        public static void AddBootEventHandler(string vmName, EventHandler handler)
        {
            MainWindow window;
            if (DictWindows.TryGetValue(vmName, out window))
                window.GuestBootCompleted += (sender, args) => handler(sender, args);
            else
                sBootEventHandlers[vmName] = handler;
        }

        /// <summary>
        /// Ends the client once its last window has closed for good: no instance is restarting
        /// or being deleted.
        /// </summary>
        internal static void ShutdownIfNoWindowLeft()
        {
            lock (DictWindows)
                if (DictWindows.Count > 0 || sRestartingVms.Count > 0 || MultiInstanceManager.sDeletingVmInstance.Count > 0)
                    return;
            if (Application.Current != null)
                Application.Current.Dispatcher.BeginInvoke(new Action(() => Application.Current.Shutdown()));
        }

        /// <summary>
        /// Closes the instance's window and opens it again; the client stays up meanwhile.
        /// </summary>
        public static void RestartInstance(string vmName)
        {
            MainWindow window;
            lock (DictWindows)
                sRestartingVms.Add(vmName);
            if (DictWindows.TryGetValue(vmName, out window))
            {
                window.ForceCloseWindow();
                while (DictWindows.ContainsKey(vmName))
                    Thread.Sleep(100);
            }
            RunInstance(vmName, false);
        }

        /// <summary>
        /// Closes what hosts the control: its popup, else its window.
        /// </summary>
        public static void CloseContainerWindow(FrameworkElement control)
        {
            DependencyObject parent = control;
            while (parent != null && !(parent is Window) && !(parent is Popup))
                parent = LogicalTreeHelper.GetParent(parent) ?? VisualTreeHelper.GetParent(parent);
            if (parent is Popup)
                ((Popup)parent).IsOpen = false;
            else if (parent is Window)
                ((Window)parent).Close();
        }

        public static string GetDpiFromBootParameters(string bootParameters)
        {
            return BrilaLix.Common.Utils.GetDpiFromBootParameters(bootParameters);
        }

        public static bool IsAlphabet(char c)
        {
            return (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z');
        }
    }
}
