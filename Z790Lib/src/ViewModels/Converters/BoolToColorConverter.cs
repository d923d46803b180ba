/*
 * One-way WPF converter that maps a bool to a color name string: White for true, Gray for false.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Z790Lib.ViewModels.Converters
{
    public class BoolToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string isTrue = "White", isFalse = "Gray";
            // Any non-bool value, null included, throws NotImplementedException.
            if (value is bool)
                return (bool)value ? isTrue : (object)isFalse;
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
