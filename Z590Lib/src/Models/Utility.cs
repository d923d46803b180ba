/*
 * Formats a size given in KB as KB, MB or GB text.
 */
using System;

namespace Z590Lib.Models
{
    public class Utility
    {
        /// <summary>
        /// With size in KB, 1536 becomes "1.50 MB" and 2048 becomes "2 MB", because exact multiples
        /// print as integers; at 1024 GB and above no unit fits and "" is returned.
        /// </summary>
        public static string ShowSize(UInt64 size)
        {
            string[] Unit = new string[] { " KB", " MB", " GB" };
            string info = "";
            UInt64 unit = 1;
            for (int i = 0; i < Unit.Length; i++)
            {
                UInt64 v1 = size / unit;
                UInt64 v2 = (size % unit);
                if (v1 < 1024)
                {
                    if (v2 == 0)
                    {
                        info = v1.ToString() + Unit[i];
                    }
                    else
                    {
                        info = ((float)size / (float)unit).ToString("0.00") + Unit[i];
                    }
                    break;
                }
                unit *= 1024;
            }

            return info;
        }
    }
}
