/*
 * Formats a size given in KB, stepping up by 1024. For example, 2048 gives "2 MB", 1536 gives
 * "1.50 MB" and 0 gives "0 KB".
 */
using System;

namespace Z490Lib.Models
{
    class Utility
    {
        public static string ShowSize(UInt64 size)
        {
            string[] unit = { " KB", " MB", " GB" };

            string ret = "";
            UInt64 unitKey = 1;
            for (int i = 0; i < unit.Length; i++)
            {
                UInt64 integer = size / unitKey;
                UInt64 modulo = size % unitKey;
                // If the value is still 1024 or more after the GB step, no branch sets ret and an
                // empty string is returned.
                if (integer < 1024)
                {
                    if (modulo == 0)
                    {
                        ret = integer.ToString() + unit[i];
                    }
                    else
                        ret = ((float)size / unitKey).ToString("0.00") + unit[i];

                    break;
                }
                else
                    unitKey *= 1024;
            }

            return ret;
        }
    }
}
