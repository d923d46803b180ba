using System.Collections.Generic;
using Z590Lib.Hardware;

namespace Z490Lib.Hardware.Mainboard
{
    /// <summary>
    /// The board: its model code ("E497", "E499"), its hardware (whose first sub-hardware reads the
    /// sensors), its sensor chip, monitors and voltage controls.
    /// </summary>
    public interface IMainboard
    {
        string MainboardModel { get; }
        IHardware Mainboard { get; }
        ISuperIO SuperIO { get; }
        ISuperIOmain SuperIOmain { get; }
        List<IVoltageCtrl> VoltageControls { get; }
        List<Monitor> TemperatureMonitors { get; }
    }
}
