/*
 * One-way binding converter that returns Visible when the bound value and the converter parameter
 * have the same ToString text, and Hidden otherwise, so the element keeps its layout space.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ELeetX.ViewModels.Converters
{
    class StructToVisibility : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // For example, an enum value Wifi with parameter "Wifi" gives Visible. A null value or
            // parameter throws.
            if ((value != null) && (parameter != null))
            {
                string val = value.ToString();
                string? cmp = parameter?.ToString();
                if (val == cmp)
                    return Visibility.Visible;
                else
                    return Visibility.Hidden;
            }
            throw new NotImplementedException();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
