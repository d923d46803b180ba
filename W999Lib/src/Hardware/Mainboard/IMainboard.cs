using System.Collections.Generic;
using Z590Lib.Hardware;

namespace W999Lib.Hardware.Mainboard
{
    /// <summary>
    /// The board: its model code ("W999"), the mainboard hardware whose first sub-hardware is the
    /// sensor chip, its monitors and its voltage controls.
    /// </summary>
    public interface IMainboard
    {
        string MainboardModel { get; }
        IHardware Mainboard { get; }
        List<Monitor> VoltageMonitors { get; }
        List<Monitor> TemperatureMonitors { get; }
        List<Monitor> FanMonitors { get; }
        List<IVoltageCtrl> VoltageControls { get; }
    }

    /// <summary>
    /// The board's object for the mainboard the computer found, by its SMBIOS product name; null
    /// for any board this module does not support.
    /// </summary>
    internal static class MainboardCreate
    {
        public static IMainboard CreateMainboard(IHardware hardware)
        {
            switch (hardware.Name)
            {
                case "W999":
                    return new MainboardW999(hardware);
                default:
                    return null;
            }
        }
    }
}
