using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BrilaLix.Common
{
    /// <summary>
    /// A modal message: title, body, an optional image, buttons added by AddButton and a close
    /// button. Every button closes the window before its handler runs.
    /// </summary>
    public partial class CustomMessageWindow : CustomWindow
    {
        public CustomMessageWindow()
        {
            InitializeComponent();
        }

        public TextBlock TitleTextBlock
        {
            get { return mTitleText; }
        }

        public TextBlock BodyTextBlock
        {
            get { return mBodyTextBlock; }
        }

        public string ImageName
        {
            get { return mTitleImage.ImageName; }
            set { mTitleImage.ImageName = value; }
        }

        /// <summary>
        /// Adds a button whose text is the locale text of the key (or the text itself). The
        /// handler gets the tag as sender when one is given, else the button.
        /// </summary>
        public void AddButton(ButtonColors color, string key, EventHandler handler, string image = null, bool isBold = false, object tag = null)
        {
            CustomButton button = new CustomButton(color);
            button.Content = LocaleStrings.GetLocalizedString(key, false);
            button.Margin = new Thickness(8, 0, 0, 0);
            button.MinWidth = 80;
            if (isBold)
                button.FontWeight = FontWeights.Bold;
            if (image != null)
                button.Content = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Children = { new CustomPictureBox { ImageName = image, Width = 16 }, new TextBlock { Text = (string)button.Content } }
                };
            button.Click += delegate
            {
                Close();
                if (handler != null)
                    handler(tag ?? button, EventArgs.Empty);
            };
            mButtonsPanel.Children.Add(button);
        }

        private void CloseButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Close();
        }
    }
}
