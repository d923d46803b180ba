/*
 * WPF converter that shows an element only when the bound integer is strictly greater than the
 * integer given as ConverterParameter.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Z790Lib.ViewModels.Converters
{
    internal class IntLargeToVisibility : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Both sides are parsed from their ToString text, so the string "5" works but
            // non-numeric text makes int.Parse throw. For example, value 3 with parameter 3 gives
            // Collapsed, 4 gives Visible, and null on either side gives Collapsed.
            if (value is not null && parameter is not null)
            {
                var v = int.Parse(value.ToString()!);
                var p = int.Parse(parameter.ToString()!);
                return v > p ? Visibility.Visible : Visibility.Collapsed;
            }
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
