/*
 * Binds one coordinate of one point in a List<Point> through a ConverterParameter of the form
 * "index,axis", so "2,y" yields the Y of the third point.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace SmartFan.UI.Converters
{
    class PointsToXY : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int index;
            List<Point> points = value as List<Point>;

            // A missing list or parameter, an index outside the list, or an axis other than
            // lowercase x or y yields the int 0 rather than a double.
            if ((points == null) || (parameter == null))
            {
                return 0;
            }

            string[] vals = parameter.ToString().Split(new char[] { ',' });
            index = int.Parse(vals[0].ToString());
            if ((index < 0) || (index >= points.Count))
            {
                return 0;
            }

            if (vals[1] == "x")
            {
                return points[index].X;
            }
            else if (vals[1] == "y")
            {
                return points[index].Y;
            }

            return 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
