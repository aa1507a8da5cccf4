/*
 * Declares a boot-completed handler that takes plain EventArgs, so it carries no extra data.
 */
using System;

namespace BrilaLix.BrilaLixUI
{
	public delegate void GuestBootCompletedEventHandler(object sender, EventArgs args);
}
