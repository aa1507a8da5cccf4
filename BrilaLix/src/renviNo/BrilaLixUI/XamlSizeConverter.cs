/*
 * Multiplies a bound value by the converter parameter, both read as doubles, and serves as its own
 * markup extension so XAML can use it inline without declaring a resource.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;

namespace BrilaLix.renviNo.BrilaLixUI
{
    public class XamlSizeConverter : MarkupExtension, IValueConverter
    {
        public Object Convert(
               Object value, Type targetType, Object parameter,
               System.Globalization.CultureInfo culture)
        {
            // The culture decides the decimal separator when parsing string input, so a value of
            // 20 with parameter "1.5" gives 30.0.
            return System.Convert.ToDouble(value, culture) * System.Convert.ToDouble(parameter, culture);
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter,
           System.Globalization.CultureInfo culture)
        {
            // Only one-way bindings are supported.
            throw new NotSupportedException();
        }

        public override Object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
