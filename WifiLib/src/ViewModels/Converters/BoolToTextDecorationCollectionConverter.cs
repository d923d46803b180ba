/*
 * Turns a bool binding value into text decorations for WPF. True gives a collection holding one
 * underline. False or any non-bool value gives an empty collection rather than null, which clears
 * decorations on the bound text.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace WifiLib.ViewModels.Converters
{
    [ValueConversion(typeof(bool), typeof(TextDecorationCollection))]
    class BoolToTextDecorationCollectionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            TextDecorationCollection decorationCol = new TextDecorationCollection();
            if (value is bool)
            {
                bool isUnderline = (bool)value;
                if (isUnderline)
                {
                    decorationCol.Add(new TextDecoration() { Location = TextDecorationLocation.Underline });
                }
            }
            return decorationCol;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Conversion runs one way only, so a binding that writes back fails here.
            throw new NotSupportedException();
        }
    }
}
