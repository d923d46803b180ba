using Z590Lib.Hardware;

namespace Z490Lib.Hardware.Mainboard
{
    internal static class MainboardCreate
    {
        /// <summary>
        /// The E497 (Z490 FTW) and E499 (Z490 DARK, DARK KINGPIN) boards; null for any other
        /// hardware, which marks the product unsupported.
        /// </summary>
        public static IMainboard CreateMainboard(IHardware hardware)
        {
            var mainboard = hardware as IMainboard;
            switch (mainboard?.MainboardModel)
            {
                case "E497":
                case "E499":
                    return mainboard;
            }
            return null;
        }
    }
}
