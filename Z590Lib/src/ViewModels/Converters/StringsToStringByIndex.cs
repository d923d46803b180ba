/*
 * One-way converter that picks one string from a list, using an index passed as the converter
 * parameter.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;

namespace Z590Lib.ViewModels.Converters
{
    public class StringsToStringByIndex : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null && parameter != null)
            {
                // value must be a List<string> or the cast throws, and the parameter text must
                // parse as an int; an out-of-range index, or a null value or parameter, gives "".
                List<string> strings = (List<string>)value;
                int index = int.Parse(parameter.ToString());
                if (index < 0 || index >= strings.Count)
                {
                    return "";
                }
                return strings[index];
            }
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
