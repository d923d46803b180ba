/*
 * Maps any bound value to one of two caller-supplied objects, True or False, so a XAML binding can
 * turn truthiness into something like a brush or a visibility value. Conversion runs one way only.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace SmartFan.UI.Converters
{
    public class BoolConverter : IValueConverter
    {
        /// <summary>
        /// Returned for truthy input; if it is left unset, the converter yields null for that case.
        /// </summary>
        public object True { get; set; }
        public object False { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return False;

            if (value is bool)
            {
                var val = (bool)value;
                if (!val)
                    return False;

                return True;
            }

            if (value is bool?)
            {
                var val = (bool?)value;
                if (val == null || !val.Value)
                    return False;

                return True;
            }

            // Any non-empty string counts as true, including "false" or "0".
            if (value is string)
            {
                var val = value as string;
                if (!string.IsNullOrEmpty(val))
                    return True;

                return False;
            }

            // Equals compares type as well as value, so only a boxed int zero matches; a double
            // 0.0 or a long 0 falls through and maps to True.
            if (value.Equals(0))
                return False;

            return True;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
