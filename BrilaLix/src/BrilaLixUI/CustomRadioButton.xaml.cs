using System.Windows;
using System.Windows.Controls;
using BrilaLix.Common;

namespace BrilaLix.BrilaLixUI
{
    /// <summary>
    /// Interaction logic for CustomRadioButton.xaml
    /// </summary>
    public partial class CustomRadioButton : UserControl
    {
        #region Properties

        #region Public

        
        /// <summary>
        /// Label shown next to the radio picture; the XAML binds RadioText to it through the
        /// control's name.
        /// </summary>
        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }

        #endregion

        #endregion

        #region Public

        /// <summary>
        /// Registered under "Text" to match the property name used in the XAML binding. The
        /// default "960 x 720" is shown when no text is set.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(CustomRadioButton), new PropertyMetadata("960 x 720"));

        #endregion

        #region Method

        public CustomRadioButton()
        {
                InitializeComponent();   
        }
        #endregion
    }
}
