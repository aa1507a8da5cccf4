/*
 * Pairs a boolean IsFullscreen flag with the delegate signature of the handlers that receive it.
 */
using System;

namespace BrilaLix.BrilaLixUI
{
	public class FullScreenChangedEventArgs : EventArgs
	{
		public bool IsFullscreen { get; set; }
	}

	public delegate void FullScreenChangedEventHandler(object sender, FullScreenChangedEventArgs args);
}
