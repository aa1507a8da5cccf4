using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BrilaLix.Common
{
    /// <summary>
    /// Puts locale texts and theme colours on controls.
    /// </summary>
    public static class BrilaLixUIBinding
    {
        /// <summary>
        /// Shows the locale text of the key: as the text of a text block or box, the content of a
        /// content control, else as the tooltip. A key name behind Constants.ImapLocaleStringsConstant
        /// that the locale lacks shows as that name; for another key, defaultValue stands in.
        /// </summary>
        public static void Bind(this DependencyObject element, string key, string defaultValue = null)
        {
            string text;
            if (!LocaleStrings.DictLocalizedString.TryGetValue(key, out text))
                text = key.StartsWith(Constants.ImapLocaleStringsConstant) ? key.Substring(Constants.ImapLocaleStringsConstant.Length) : defaultValue ?? key;
            if (element is TextBlock)
                ((TextBlock)element).Text = text;
            else if (element is TextBox)
                ((TextBox)element).Text = text;
            else if (element is ContentControl)
                ((ContentControl)element).Content = text;
            else if (element is FrameworkElement)
                ((FrameworkElement)element).ToolTip = text;
        }

        /// <summary>
        /// Sets the property to the theme brush of that name in the element's or the application's
        /// resources; left as it is when the theme has none.
        /// </summary>
        public static void BindColor(this FrameworkElement element, DependencyProperty property, string colorKey)
        {
            Brush brush = element.TryFindResource(colorKey) as Brush;
            if (brush != null)
                element.SetValue(property, brush);
        }
    }
}
