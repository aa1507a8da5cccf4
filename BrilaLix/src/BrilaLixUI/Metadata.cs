/*
 * Read-only metadata: the KMManager parser version and the current keyboard layout name.
 */
namespace BrilaLix.BrilaLixUI
{
	public class Metadata
	{
		public string ParserVersion
		{
			get
			{
				return KMManager.ParserVersion;
			}
		}

		public string KeyboardLayout
		{
			get
			{
				return BrilaLix.Common.InteropWindow.MapLayoutName(null);
			}
		}
	}
}
