/*
 * Turns a temperature-source enum value into a display label: three sources get fixed labels, and
 * any other shows its enum name with underscores turned into spaces.
 */
using System;
using System.Windows;
using ELeetX.Core.Enums;

namespace SmartFan.UI.Models
{
    public class Common
    {
        public static string GetTempMonitorName(PropertyNameEnum propertyName)
        {
            switch (propertyName)
            {
                case PropertyNameEnum.Ext_Thermal: return "Ext. Thermal";
                case PropertyNameEnum.M2_SSD: return "M.2 KEY-M(1)";
                case PropertyNameEnum.M2_WIFI: return "M.2 KEY-M(2)";

                default: return (propertyName.ToString().Replace('_', ' '));
            }
        }
    }
}
