/*
 * One-way converter that turns a bool into a foreground brush, yellow for true and white for
 * false.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace W999Lib.ViewModels.Converters
{
    class CurrentLimitThrottlingForegroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool)
            {
                // A new brush is created on every call rather than shared between bindings.
                bool b = (bool)value;
                //Yellow if on throttling.
                return (b) ? new SolidColorBrush(Colors.Yellow) : new SolidColorBrush(Colors.White);
            }
            // Non-bool values, null included, throw NotImplementedException.
            throw new NotImplementedException();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Always throws, so the binding can only flow from source to target.
            throw new NotImplementedException();
        }
    }
}
