/*
 * Converts a bool to Visible or Hidden for WPF bindings and back; Hidden keeps the element's
 * layout space, unlike Collapsed.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace W999Lib.ViewModels.Converters
{
    public class BooleanToVisibleHiddenConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool)
            {
                return ((bool)value) ? Visibility.Visible : Visibility.Hidden;
            }
            // Any non-bool value, null included, throws NotImplementedException.
            throw new NotImplementedException();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is Visibility)
            {
                // Both Hidden and Collapsed convert back to false; only Visible gives true.
                return (Visibility)value == Visibility.Visible;
            }
            throw new NotImplementedException();
        }
    }
}
