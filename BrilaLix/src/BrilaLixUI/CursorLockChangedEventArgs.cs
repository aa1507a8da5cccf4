/*
 * Holds a boolean IsLocked flag and the delegate signature for handlers of a cursor-lock change
 * event.
 */
using System;

namespace BrilaLix.BrilaLixUI
{
	public class CursorLockChangedEventArgs : EventArgs
	{
		public bool IsLocked { get; set; }
	}
	public delegate void CursorLockChangedEventHandler(object sender, CursorLockChangedEventArgs args);
}
