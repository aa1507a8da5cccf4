/*
 * Turns WPF Key values, or key names given as strings, into short labels for display and for saved
 * files. Both paths use the mDictKeys table and fall back to Key.ToString() for keys that are not
 * in it. The UI path also replaces Oem labels with the character the current keyboard layout
 * produces, using the Win32 calls in KeyCodeToUnicode. The file path keeps the fixed Oem names.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Input;
using System.Windows;
using BrilaLix.Common;
namespace BrilaLix.BrilaLixUI
{
	public class IMAPKeys
	{
		/// <summary>
		/// Left and right Shift, Ctrl and Alt map to the same label, so a label cannot be turned
		/// back into a single Key.
		/// </summary>
		public static Dictionary<Key, string> mDictKeys = new Dictionary<Key, string>
		{
			{ Key.Tab, "Tab" },
			{ Key.Return, "Enter" },
			{ Key.Capital, "CapsLock" },
			{ Key.Space, "Space" },
			{ Key.Prior, "PgUp" },
			{ Key.Next, "PgDn" },
			{ Key.End, "End" },
			{ Key.Home, "Home" },
			{ Key.Left, "Left" },
			{ Key.Up, "Up" },
			{ Key.Right, "Right" },
			{ Key.Down, "Down" },
			{ Key.Insert, "Insert" },
			{ Key.Delete, "Delete" },
			{ Key.D0, "0" },
			{ Key.D1, "1" },
			{ Key.D2, "2" },
			{ Key.D3, "3" },
			{ Key.D4, "4" },
			{ Key.D5, "5" },
			{ Key.D6, "6" },
			{ Key.D7, "7" },
			{ Key.D8, "8" },
			{ Key.D9, "9" },
			{ Key.Q, "Q" },
			{ Key.W, "W" },
			{ Key.E, "E" },
			{ Key.R, "R" },
			{ Key.T, "T" },
			{ Key.Y, "Y" },
			{ Key.U, "U" },
			{ Key.I, "I" },
			{ Key.O, "O" },
			{ Key.P, "P" },
			{ Key.A, "A" },
			{ Key.S, "S" },
			{ Key.D, "D" },
			{ Key.F, "F" },
			{ Key.G, "G" },
			{ Key.H, "H" },
			{ Key.J, "J" },
			{ Key.K, "K" },
			{ Key.L, "L" },
			{ Key.Z, "Z" },
			{ Key.X, "X" },
			{ Key.C, "C" },
			{ Key.V, "V" },
			{ Key.B, "B" },
			{ Key.N, "N" },
			{ Key.M, "M" },
			{ Key.NumPad0, "Num0" },
			{ Key.NumPad1, "Num1" },
			{ Key.NumPad2, "Num2" },
			{ Key.NumPad3, "Num3" },
			{ Key.NumPad4, "Num4" },
			{ Key.NumPad5, "Num5" },
			{ Key.NumPad6, "Num6" },
			{ Key.NumPad7, "Num7" },
			{ Key.NumPad8, "Num8" },
			{ Key.NumPad9, "Num9" },
			{ Key.Add, "Add" },
			{ Key.Subtract, "Sub" },
			{ Key.Multiply, "Mul" },
			{ Key.Divide, "Div" },
			{ Key.F1, "F1" },
			{ Key.F2, "F2" },
			{ Key.F3, "F3" },
			{ Key.F4, "F4" },
			{ Key.F5, "F5" },
			{ Key.F6, "F6" },
			{ Key.F7, "F7" },
			{ Key.F8, "F8" },
			{ Key.F9, "F9" },
			{ Key.F13, "F13" },
			{ Key.F14, "F14" },
			{ Key.F15, "F15" },
			{ Key.F16, "F16" },
			{ Key.F17, "F17" },
			{ Key.F18, "F18" },
			{ Key.F19, "F19" },
			{ Key.F20, "F20" },
			{ Key.F21, "F21" },
			{ Key.F22, "F22" },
			{ Key.F23, "F23" },
			{ Key.F24, "F24" },
			{ Key.NumLock, "NumLock" },
			{ Key.Scroll, "ScrlLock" },
			{ Key.LeftShift, "Shift" },
			{ Key.RightShift, "Shift" },
			{ Key.LeftCtrl, "Ctrl" },
			{ Key.RightCtrl, "Ctrl" },
			{ Key.LeftAlt, "Alt" },
			{ Key.RightAlt, "Alt" },
			{ Key.Oem1, "Oem1" },
			{ Key.OemPlus, "OemPlus" },
			{ Key.OemComma, "OemComma" },
			{ Key.OemMinus, "OemMinus" },
			{ Key.OemPeriod, "OemPeriod" },
			{ Key.Oem2, "Oem2" },
			{ Key.Oem3, "Oem3" },
			{ Key.Oem4, "Oem4" },
			{ Key.Oem5, "Oem5" },
			{ Key.Oem6, "Oem6" },
			{ Key.Oem7, "Oem7" },
			{ Key.Oem8, "Oem8" },
			{ Key.Oem102, "Oem102" }
		};

		public static string GetStringForUI(string key)
		{
			if (!string.IsNullOrEmpty(key))
			{
				// If parsing yields Key.NoName, the input string is returned as given, and null or
				// empty input is returned unchanged too; if the text parses to Key.Subtract, the
				// result is "Sub".
				Key parsedKey = EnumHelper.Parse(key, Key.NoName);
				if (parsedKey != Key.NoName)
				{
					key = IMAPKeys.GetStringForUI(parsedKey);
				}
			}
			return key;
		}

		public static string GetStringForUI(Key key)
		{
			string text = key.ToString();
			if (IMAPKeys.mDictKeys.ContainsKey(key))
			{
				text = IMAPKeys.mDictKeys[key];
				// For Oem keys the table entry acts only as a marker; Key.OemComma, for example,
				// shows whatever character that key types in the current layout.
				if (text.StartsWith("Oem"))
				{
					text = IMAPKeys.KeyCodeToUnicode(key);
				}
			}
			return text;
		}

		public static string GetStringForFile(Key key)
		{
			// Unlike GetStringForUI, Oem keys keep names such as "OemComma" here, so saved values
			// do not depend on the keyboard layout.
			string text = key.ToString();
			if (IMAPKeys.mDictKeys.ContainsKey(key))
			{
				text = IMAPKeys.mDictKeys[key];
			}
			return text;
		}

		public static string KeyCodeToUnicode(Key key)
		{
			int virtualKey = KeyInterop.VirtualKeyFromKey(key);
			// Map type 0 converts the virtual-key code to a scan code, and layout 0 requests the
			// calling thread's keyboard layout.
			uint scanCode = InteropWindow.MapVirtualKey((uint)virtualKey, 0u);
			IntPtr keyboardLayout = InteropWindow.GetKeyboardLayout(0u);
			StringBuilder stringBuilder = new StringBuilder();
			// The zeroed 256-byte key-state array means no modifier counts as pressed, so the
			// unshifted character is produced; the call's return value is ignored.
			InteropWindow.ToUnicodeEx((uint)virtualKey, scanCode, new byte[256], stringBuilder, 5, 0u, keyboardLayout);
			return stringBuilder.ToString();
		}
	}
}
