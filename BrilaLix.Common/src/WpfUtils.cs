using System.Windows.Forms;

namespace BrilaLix.Common
{
    public static class WpfUtils
    {
        /// <summary>
        /// The primary monitor's size in pixels.
        /// </summary>
        public static void GetWindowWidthAndHeight(out int width, out int height)
        {
            width = Screen.PrimaryScreen.Bounds.Width;
            height = Screen.PrimaryScreen.Bounds.Height;
        }
    }
}
