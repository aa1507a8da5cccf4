/*
 * Holds a boolean IsVisible flag and the delegate signature for handlers that learn whether the
 * frontend grid is shown.
 */
using System;

namespace BrilaLix.BrilaLixUI
{
	public class FrontendGridVisibilityChangedEventArgs : EventArgs
	{
		public bool IsVisible { get; set; }
	}

	public delegate void FrontendGridVisibilityChangedEventHandler(object sender, FrontendGridVisibilityChangedEventArgs args);
}
