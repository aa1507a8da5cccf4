/*
 * Connects a native gamepad library to the UI windows. Setup loads a native module, looks up its
 * GamePadSetup export, and passes it four managed callbacks plus a window handle. The native side
 * then reports attach, detach and state updates through those callbacks, which call the Dispatch
 * methods. Attach and detach are sent to each non-null window in BrilaLixUIUtils.DictWindows and
 * recorded in AttachedDevices, while updates go to a single chosen window. Every event is packed
 * as 32-bit integers and sent with WM_COPYDATA through SendMessageOverload.
 */
using BrilaLix.renviNo.ClientCommon;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace BrilaLix.renviNo.BrilaLixUI
{
    internal class UiGamePadController
    {
        private IntPtr windowHandle;

        /// <summary>
        /// Keyed by device identity, and each value holds identity, vendor and product, so
        /// AttachReplayForWindow can resend attaches to a window that registers later.
        /// </summary>
        private Dictionary<int, ClientCommon.Tuple<int, int, int>> AttachedDevices = new Dictionary<int, ClientCommon.Tuple<int, int, int>>();
        
        /// <summary>
        /// The four callback delegates are held in fields of the singleton so they stay referenced
        /// while native code holds pointers to them; a delegate kept only in a local could be
        /// garbage collected and leave native code calling a dead pointer.
        /// </summary>
        private LoggerCallback mLoggerCallback;

        private AttachCallback mAttachCallback;

        private DetachCallback mDetachCallback;

        private UpdateCallback mUpdateCallback;

        private bool setupComplete;

        private static object syncRoot = new Object();

        [DllImport("kernel32.dll")]
        public static extern IntPtr LoadLibrary(string dllToLoad);

        [DllImport("kernel32.dll")]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);

        private static volatile UiGamePadController sInstance;

        private UiGamePadController()
        {
        }

        /// <summary>
        /// Double-checked locking: the unlocked check avoids taking syncRoot once the instance
        /// exists, and the second check under the lock ensures only one instance is created;
        /// sInstance is volatile for that first unlocked read.
        /// </summary>
        public static UiGamePadController Instance
        {
            get
            {
                if (sInstance == null)
                {
                    lock (syncRoot)
                    {
                        if (sInstance == null)
                            sInstance = new UiGamePadController();
                    }
                }

                return sInstance;
            }
        }

        private delegate void LoggerCallback(string msg);

        private delegate void AttachCallback(int identity, int vendor, int product);

        private delegate void DetachCallback(int identity);

        private delegate void UpdateCallback(int identity, ref GamePad gamepad);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void GamePadSetup(LoggerCallback logger, AttachCallback attach, DetachCallback detach,
        UpdateCallback update, IntPtr windowHandle);

        private static LoggerCallback gp;
        
        public void Setup(string vmName, IntPtr handle)
        {
            Logger.Info("UIGamePadController.Setup()");

            // Any call after the first skips native setup and only sends the recorded devices to
            // vmName's window. setupComplete is set before the library is loaded, so this path is
            // taken even when the load below failed.
            if(setupComplete)
            {
                this.AttachReplayForWindow(vmName);
                return;
            }

            setupComplete = true;
            this.windowHandle = handle;
            
            this.mLoggerCallback = msg => Logger.Info("NativeGamePad: " + msg);
            this.mAttachCallback = (identity, vendor, product) => this.DispatchGamePadAttach(identity, vendor, product);
            this.mDetachCallback = (identity) => this.DispatchGamePadDetach(identity);
            // The native update callback passes GamePad by ref, and the lambda forwards it by
            // value to DispatchGamePadUpdate.
            this.mUpdateCallback = (int identity, ref GamePad gamepad) => this.DispatchGamePadUpdate(identity, gamepad);
            
            string dllPath = "HD-Frontend-Native.dll";
            IntPtr lib = LoadLibrary(dllPath);
            if (lib == IntPtr.Zero)
            {
                Logger.Info("Failed to get {0} dll", dllPath);
                return;
            }

            IntPtr setupProc = GetProcAddress(lib, "GamePadSetup");
            if (setupProc == IntPtr.Zero)
            {
                Logger.Info("function pointer is null");
                return;
            }

            // GamePadSetup is declared Cdecl to match the calling convention of the native export.
            GamePadSetup setup = (GamePadSetup)Marshal.GetDelegateForFunctionPointer(
                setupProc, typeof(GamePadSetup));

            setup(this.mLoggerCallback, this.mAttachCallback, this.mDetachCallback, this.mUpdateCallback, this.windowHandle);
        }
        
        /// <summary>
        /// A zero handle means the target is the activated window, or failing that the first
        /// DictWindows entry. If neither has a nonzero frontend handle, the event is logged and
        /// dropped.
        /// </summary>
        private void SendMessageOverload(GamePadEventType eventType, int[] data, IntPtr handle)
        {
            Logger.Debug("Received SendMessageOverload request for GamePadEventType = {0}", eventType);
            if (handle == IntPtr.Zero)
            {
                MainWindow window;

                window = BrilaLixUIUtils.ActivatedWindow;
                if (window?.mFrontendHandler.mFrontendHandle == null || window.mFrontendHandler.mFrontendHandle == IntPtr.Zero)
                {
                    if (BrilaLixUIUtils.DictWindows.Count > 0)
                    {
                        window = BrilaLixUIUtils.DictWindows.Values.First();

                        if (window?.mFrontendHandler.mFrontendHandle == null || window.mFrontendHandler.mFrontendHandle == IntPtr.Zero)
                        {
                            Logger.Info("UIGamePadController: Received invalid handle with GamePadEventType: {0}", eventType);
                            return;
                        }
                    }
                    else
                    {
                        Logger.Info("UIGamePadController: Received invalid handle with GamePadEventType: {0} , no mainwindow instances available", eventType);
                        return;
                    }
                }

                handle = window.mFrontendHandler.mFrontendHandle;
            }

            // Each int takes 4 bytes in BitConverter's machine byte order. For example, an update
            // with 9 ints yields a 36-byte buffer, with element i at bytes 4i to 4i+3.
            const int SIZE = 4;
            byte[] arr = new byte[data.Length * SIZE];

            for (int i = 0; i < data.Length; i++)
            {
                Array.Copy(BitConverter.GetBytes(data[i]), 0, arr, i * SIZE, SIZE);
            }

            // SendMessage does not return until the receiver has handled WM_COPYDATA, so the
            // unmanaged buffer can be freed in finally right after the call.
            IntPtr ptr = Marshal.AllocHGlobal(arr.Length);
            try
            {
                InteropWindow.COPYGAMEPADDATASTRUCT cds;
                // The event type is carried both in dwData and as the message's wParam.
                cds.dwData = (IntPtr)(int)eventType;
                cds.lpData = ptr;
                Marshal.Copy(arr, 0, cds.lpData, arr.Length);
                cds.size = arr.Length;

                IntPtr retVal = InteropWindow.SendMessage(handle, (uint)InteropWindow.WM_COPYDATA, (IntPtr)Convert.ToUInt32(eventType), ref cds);
                // A nonzero last Win32 error is only logged at Debug level, and the event is not
                // resent.
                int lastError = Marshal.GetLastWin32Error();
                if(lastError != 0)
                {
                    Logger.Debug("InputMapperHelper: SendMessage Failed with error: {0}", lastError);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }

        private void AttachReplayForWindow(string vmname)
        {
            // Each recorded device is sent as a three-int attach to vmname's window; if vmname is
            // not a key in DictWindows, nothing is sent.
            foreach (var item in this.AttachedDevices)
            {
                int[] types = { item.Value.Item1, item.Value.Item2, item.Value.Item3 };

                if (BrilaLixUIUtils.DictWindows.ContainsKey(vmname))
                {
                    this.SendMessageOverload(GamePadEventType.TYPE_GAMEPAD_ATTACH, types, BrilaLixUIUtils.DictWindows[vmname].mFrontendHandler.mFrontendHandle);
                }
            }
        }

        public void DispatchGamePadAttach(int identity, int vendor, int product)
        {
            // A repeated attach for the same identity overwrites the stored vendor and product
            // instead of adding a second entry.
            if(AttachedDevices.ContainsKey(identity))
            {
                AttachedDevices[identity] = new ClientCommon.Tuple<int, int, int>(identity, vendor, product);
            }
            else
            {
                AttachedDevices.Add(identity, new ClientCommon.Tuple<int, int, int>(identity, vendor, product));
            }
            int[] types = { identity, vendor, product };
            

            // Every non-null window receives the same three-int attach payload.
            foreach (var item in BrilaLixUIUtils.DictWindows)
            {
                if (item.Value != null)
                {
                    this.SendMessageOverload(GamePadEventType.TYPE_GAMEPAD_ATTACH, types, item.Value.mFrontendHandler.mFrontendHandle);
                }
            }
        }

        public void DispatchGamePadDetach(int identity)
        {
            // A detach for an identity that was never recorded still sends the one-int payload to
            // every window.
            if (AttachedDevices.ContainsKey(identity))
            {
                AttachedDevices.Remove(identity);
            }

            int[] types = { identity };

            foreach (var item in BrilaLixUIUtils.DictWindows)
            {
                if (item.Value != null)
                {
                    this.SendMessageOverload(GamePadEventType.TYPE_GAMEPAD_DETACH, types, item.Value.mFrontendHandler.mFrontendHandle);
                }
            }
        }

        public void DispatchGamePadUpdate(int identity, GamePad gamepad)
        {
            // Nine ints in fixed order: identity, six axes, hat, then the mask cast to int, which
            // the receiver finds at bytes 32 to 35. Passing IntPtr.Zero makes SendMessageOverload
            // pick one window instead of sending to all.
            int[] axes = { identity, gamepad.X, gamepad.Y, gamepad.Z, gamepad.Rx, gamepad.Ry, gamepad.Rz, gamepad.Hat, (int)gamepad.Mask };
            this.SendMessageOverload(GamePadEventType.TYPE_GAMEPAD_UPDATE, axes, IntPtr.Zero);
        }
    }
}
