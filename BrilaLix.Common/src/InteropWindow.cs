/*
 * Holds only declarations: P/Invoke signatures for user32 window, message and keyboard calls, and
 * the window-message and show-command constants passed with them. Two helpers build a WM_COPYDATA
 * payload and give the culture name of a keyboard layout.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;

namespace BrilaLix.Common
{
    /// <summary>
    /// The user32 calls, structures and constants the client uses.
    /// </summary>
    public static class InteropWindow
    {
        public const int WM_CLOSE = 0x0010;
        public const int WM_COPYDATA = 0x004A;
        public const int SW_HIDE = 0;
        public const int SW_SHOW = 5;

        [StructLayout(LayoutKind.Sequential)]
        public struct COPYDATASTRUCT
        {
            /// <summary>
            /// The struct is sent as the lParam of WM_COPYDATA. dwData is a code the receiver tells
            /// messages apart by, and cbData is the byte count at lpData.
            /// </summary>
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;

            /// <summary>
            /// A message of the given code carrying the string, in memory of its own (UTF-16 when
            /// unicode, else ANSI) with its terminating zero.
            /// </summary>
            public static COPYDATASTRUCT CreateForString(int dwData, string value, bool unicode)
            {
                COPYDATASTRUCT data = new COPYDATASTRUCT();
                data.dwData = new IntPtr(dwData);
                // The string lives in COM task memory that the caller now owns. The caller must
                // release it with Marshal.FreeCoTaskMem once SendMessage has returned.
                data.lpData = unicode ? Marshal.StringToCoTaskMemUni(value) : Marshal.StringToCoTaskMemAnsi(value);
                // The count includes the terminating zero: "abc" takes (3 + 1) * 2 = 8 bytes as
                // UTF-16 and 4 as ANSI.
                data.cbData = (value.Length + 1) * (unicode ? 2 : 1);
                return data;
            }
        }

        /// <summary>
        /// The culture name of a keyboard layout id such as "00000409"; null means the current layout.
        /// </summary>
        public static string MapLayoutName(string layoutId)
        {
            if (layoutId == null)
            {
                // Nine characters: the eight hex digits of the layout id and the terminating zero.
                StringBuilder name = new StringBuilder(9);
                GetKeyboardLayoutName(name);
                layoutId = name.ToString();
            }
            // Only the last four hex digits become the culture id: "00000409" gives "0409", which
            // is 1033, passed to CultureInfo. Text that is not hex makes Convert throw, and an id
            // with no culture makes CultureInfo throw.
            return new CultureInfo(Convert.ToInt32(layoutId.Substring(layoutId.Length - 4), 16)).Name;
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindow(string className, string windowName);

        [DllImport("user32.dll")]
        public static extern bool IsWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        public static extern bool IsWindowVisible(IntPtr hWnd);

        /// <summary>
        /// Returns the window's thread id; the id of the owning process comes back through
        /// processId.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern uint GetWindowThreadProcessId(IntPtr hWnd, ref uint processId);

        [DllImport("user32.dll")]
        public static extern uint MapVirtualKey(uint code, uint mapType);

        [DllImport("user32.dll")]
        public static extern IntPtr GetKeyboardLayout(uint threadId);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int ToUnicodeEx(uint virtualKey, uint scanCode, byte[] keyState,
            [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder buffer, int bufferSize, uint flags, IntPtr keyboardLayout);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern bool GetKeyboardLayoutName(StringBuilder name);
    }
}
