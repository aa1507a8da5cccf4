/*
 * Serializable combo action that holds a key, a description and an untyped events payload, each
 * exposed through a plain get/set property.
 */
using Newtonsoft.Json;
using System;
using System.Windows.Input;
namespace BrilaLix.BrilaLixUI
{
	[Serializable]
	public class Combo : IMAction
	{
		private string mKey;

		internal string mDescription = string.Empty;

		/// <summary>
		/// Typed as object, so a payload of any shape can be stored here.
		/// </summary>
		internal object mEvents;

		public string Key
		{
			get
			{
				return this.mKey;
			}
			set
			{
				this.mKey = value;
			}
		}

		public string Description
		{
			get
			{
				return this.mDescription;
			}
			set
			{
				this.mDescription = value;
			}
		}

		public object Events
		{
			get
			{
				return this.mEvents;
			}
			set
			{
				this.mEvents = value;
			}
		}
	}
}
