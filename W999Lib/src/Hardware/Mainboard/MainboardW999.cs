using MyNetLibrary;
using System.Collections.Generic;
using Z590Lib.Hardware;
using Z590Lib.Hardware.LPC;

namespace W999Lib.Hardware.Mainboard
{
    /// <summary>
    /// The mainboard found: named by its SMBIOS product name, with the EC (the sensor chip the
    /// other boards read through LPCIO_EC) as its one sub-hardware.
    /// </summary>
    internal class GenericMainboard : IHardware
    {
        private readonly IHardware[] _superIO;

        public GenericMainboard()
        {
            Name = SMBIOS.Instance.Board.ProductName;
            _superIO = new IHardware[] { new SuperIO(new LPCIO_EC().SuperIO) };
        }

        public string Name { get; private set; }

        public HardwareType HardwareType => HardwareType.Mainboard;

        public IHardware[] SubHardware => _superIO;

        public void Update()
        {
        }

        public void Close()
        {
        }
    }

    internal class MainboardGroup : IGroup
    {
        private readonly IHardware[] _mainboards = { new GenericMainboard() };

        public IHardware[] Hardware => _mainboards;

        public void Close()
        {
        }
    }

    /// <summary>
    /// The sensor chip's monitors; Update reads them all. Without a chip (no EC answered) the
    /// monitors keep 0.
    /// </summary>
    internal class SuperIO : IHardware
    {
        private readonly ISuperIO _superIO;

        public SuperIO(ISuperIO superIO)
        {
            _superIO = superIO;
        }

        public List<Monitor> VoltageMonitors { get; } = new List<Monitor>
        {
            new Monitor("VCC", 4, MonitorType.Voltage),
            new Monitor("+12V", 6, MonitorType.Voltage),
            new Monitor("VCC3", 7, MonitorType.Voltage),
        };

        public List<Monitor> TemperatureMonitors { get; } = new List<Monitor>
        {
            new Monitor("CPU Temperature", 0, MonitorType.Temperature),
            new Monitor("PWM Temperature", 1, MonitorType.Temperature),
            new Monitor("SYS Temperature", 2, MonitorType.Temperature),
        };

        public List<Monitor> FanMonitors { get; } = new List<Monitor>
        {
            new Monitor("CPU_FAN1", 0, MonitorType.Fan),
            new Monitor("CPU_FAN2", 1, MonitorType.Fan),
            new Monitor("SYS_FAN1", 2, MonitorType.Fan),
            new Monitor("SYS_FAN2", 3, MonitorType.Fan),
        };

        public string Name => "SuperIO";

        public HardwareType HardwareType => HardwareType.SuperIO;

        public IHardware[] SubHardware => new IHardware[0];

        /// <summary>
        /// Voltages come in millivolts, as the EC gives them.
        /// </summary>
        public void Update()
        {
            if (_superIO == null) return;

            foreach (var monitor in VoltageMonitors)
                monitor.Value = _superIO.GetVoltage(monitor.Index) / 1000f;
            foreach (var monitor in TemperatureMonitors)
                monitor.Value = _superIO.GetTemperature(monitor.Index);
            foreach (var monitor in FanMonitors)
                monitor.Value = _superIO.GetFan(monitor.Index);
        }

        public void Close()
        {
        }
    }

    /// <summary>
    /// The W999: the sensor chip's monitors. It has no voltage regulator of its own to set; its
    /// voltages are the CPU's mailbox voltages.
    /// </summary>
    internal class MainboardW999 : IMainboard
    {
        private readonly SuperIO _superIO;

        public MainboardW999(IHardware mainboard)
        {
            Mainboard = mainboard;
            _superIO = (SuperIO)mainboard.SubHardware[0];
        }

        public string MainboardModel => "W999";

        public IHardware Mainboard { get; private set; }

        public List<Monitor> VoltageMonitors => _superIO.VoltageMonitors;

        public List<Monitor> TemperatureMonitors => _superIO.TemperatureMonitors;

        public List<Monitor> FanMonitors => _superIO.FanMonitors;

        public List<IVoltageCtrl> VoltageControls { get; } = new List<IVoltageCtrl>();
    }
}
