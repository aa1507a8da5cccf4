/*
 * Changing the attached Margin on a panel runs CreateThicknessForChildren, which copies that one
 * value onto each child that is a FrameworkElement. This happens only at the moment of the change.
 * Children added to the panel afterwards keep their own margin until the panel's value changes
 * again.
 */
using System.Windows;
using System.Windows.Controls;

namespace BrilaLix.BrilaLixUI
{
    /// <summary>
    /// Gives every child of a panel the same margin: the panel's attached MarginSetter.Margin.
    /// </summary>
    public static class MarginSetter
    {
        /// <summary>
        /// The default is 5 units below and none elsewhere. Setting a value equal to the current
        /// one is no change, so the callback does not run and the children are left as they are.
        /// </summary>
        public static readonly DependencyProperty MarginProperty = DependencyProperty.RegisterAttached("Margin",
            typeof(Thickness), typeof(MarginSetter), new PropertyMetadata(new Thickness(0, 0, 0, 5), CreateThicknessForChildren));

        public static Thickness GetMargin(DependencyObject panel)
        {
            // A panel with no value set gives the registered default, Thickness(0, 0, 0, 5).
            return (Thickness)panel.GetValue(MarginProperty);
        }

        public static void CreateThicknessForChildren(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The property can be attached to any DependencyObject. On anything that is not a
            // Panel there are no children to reach, so the callback returns.
            Panel panel = sender as Panel;
            if (panel == null)
                return;
            foreach (UIElement child in panel.Children)
            {
                // Panel.Children holds UIElements, but only FrameworkElement has a Margin, so
                // other elements are skipped.
                FrameworkElement element = child as FrameworkElement;
                if (element != null)
                    element.Margin = GetMargin(panel);
            }
        }
    }
}
