using System.Windows.Controls;
using System.Windows.Media;

namespace BrilaLix.Common
{
    public class CustomButton : Button
    {
        private bool mShowButtonNotification;

        public CustomButton()
        {
        }

        public CustomButton(ButtonColors color)
        {
            Background = color == ButtonColors.Red ? Brushes.IndianRed : color == ButtonColors.Blue ? Brushes.SteelBlue : Brushes.White;
            Foreground = color == ButtonColors.White ? Brushes.Black : Brushes.White;
        }

        /// <summary>
        /// Marks the button, by a coloured border, as having news behind it (an update, say).
        /// </summary>
        public bool ShowButtonNotification
        {
            get { return mShowButtonNotification; }
            set
            {
                mShowButtonNotification = value;
                BorderBrush = value ? Brushes.OrangeRed : null;
            }
        }
    }
}
