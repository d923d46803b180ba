/*
 * One-way WPF converter that maps a bool to a foreground brush: yellow when true, white when
 * false.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace Z790Lib.ViewModels.Converters
{
    internal class CurrentLimitThrottlingForegroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool)
            {
                var v = (bool)value;
                // A new SolidColorBrush is created on every call, so separate bindings get
                // separate brush instances.
                if (v)
                    return new SolidColorBrush(Colors.Yellow);
                else
                    return new SolidColorBrush(Colors.White);
            }
            // Non-bool input, null included, throws instead of falling back to a default brush.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Back-conversion always throws, so binding must be one-way.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
