/*
 * Wraps a bound Color in a new SolidColorBrush for one-way bindings, with an optional opacity
 * taken from the converter parameter.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace W999Lib.ViewModels.Converters
{
    public class ColorToSolidColorBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is Color)
            {
                var brush = new SolidColorBrush((Color)value);
                // Only a boxed double is used; a XAML ConverterParameter such as "0.5" arrives as
                // a string, is ignored, and the opacity stays at 1.
                if (parameter is double)
                {
                    brush.Opacity = (double)parameter;
                }
                return brush;
            }
            // Non-Color values, null included, throw NotImplementedException.
            throw new NotImplementedException();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
