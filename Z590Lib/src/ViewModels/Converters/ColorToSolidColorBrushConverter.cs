/*
 * One-way WPF converter that turns a Color into a SolidColorBrush with optional opacity; any other
 * value, and every ConvertBack, throws.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace Z590Lib.ViewModels.Converters
{
    public class ColorToSolidColorBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is Color)
            {
                SolidColorBrush actual = new SolidColorBrush((Color)value);

                // Only a boxed double sets opacity; a string parameter, as plain XAML attribute
                // text supplies, is ignored and the brush stays fully opaque.
                if (parameter is double)
                {
                    actual.Opacity = (double)parameter;
                }

                return actual;
            }

            throw new NotSupportedException();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
