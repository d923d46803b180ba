/*
 * One-way converter that shows a true flag as a yellow brush and false as a white one; any
 * non-bool value throws NotSupportedException.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace Z590Lib.ViewModels.Converters
{
    class CurrentLimitThrottlingForegroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool)
            {
                bool isActivate = (bool)value;
                if (isActivate)
                {
                    // A new brush is created on every call rather than shared.
                    return new SolidColorBrush(Colors.Yellow);
                }
                return new SolidColorBrush(Colors.White);
            }

            throw new NotSupportedException();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
