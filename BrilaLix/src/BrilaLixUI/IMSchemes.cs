/*
 * Schemes register themselves by tag in a static dictionary, and setting Selected to true
 * deselects the scheme held in mLastSelected before recording this one there.
 */
using System.Collections.Generic;
namespace BrilaLix.BrilaLixUI
{
	public class IMSchemes
	{
		internal static Dictionary<string, IMSchemes> DictSchemes = new Dictionary<string, IMSchemes>();

		private string mTag;

		internal static IMSchemes mLastSelected = new IMSchemes();

		private bool mSelected;

		public string Tag
		{
			get
			{
				return this.mTag;
			}
			set
			{
				this.mTag = value;
				// A later scheme with the same tag replaces the earlier entry, and changing a tag
				// leaves the old key in the dictionary.
				IMSchemes.DictSchemes[this.mTag] = this;
			}
		}

		public bool Selected
		{
			get
			{
				return this.mSelected;
			}
			set
			{
				this.mSelected = value;
				if (this.mSelected)
				{
					if (IMSchemes.mLastSelected != null && IMSchemes.mLastSelected != this)
					{
						IMSchemes.mLastSelected.Selected = false;
					}
					IMSchemes.mLastSelected = this;
				}
			}
		}

		private string mTagDomain = string.Empty;

		public string TagDomain
		{
			get
			{
				return this.mTagDomain;
			}
			set
			{
				this.mTagDomain = value;
			}
		}
	}
}
