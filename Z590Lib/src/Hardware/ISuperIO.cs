using ELeetX.Core.Enums;
using System;
using System.Collections.Generic;

namespace Z590Lib.Hardware
{
    /// <summary>
    /// The board's sensor chip: raw readings by channel.
    /// </summary>
    public interface ISuperIO
    {
        int GetVoltage(int index);
        int GetTemperature(int index);
        int GetFan(int index);
    }

    /// <summary>
    /// The board's named monitors and voltage controls over its sensor chip.
    /// </summary>
    public interface ISuperIOmain
    {
        List<IVoltageCtrl> VoltageControls { get; }
        List<Monitor> VoltageMonitors { get; }
        List<Monitor> TemperatureMonitors { get; }
        List<Monitor> FanMonitors { get; }
        void UpdateMonitor(MonitorType type);
    }

    public enum MonitorType
    {
        Voltage,
        Temperature,
        Fan,
    }

    /// <summary>
    /// One named sensor channel. Setting a new Value raises MonitorChanged with its text.
    /// </summary>
    public class Monitor
    {
        private float _value;

        public Monitor(string name, int index, MonitorType type)
        {
            Name = name;
            Index = index;
            Type = type;
        }

        /// <summary>
        /// A monitor named by its property (the X570 board's); Name is the property's name.
        /// </summary>
        public Monitor(PropertyNameEnum propertyName, int index, MonitorType type) : this(propertyName.ToString(), index, type)
        {
            PropertyName = propertyName;
        }

        public PropertyNameEnum PropertyName { get; private set; }
        public string Name { get; private set; }
        public int Index { get; private set; }
        public MonitorType Type { get; private set; }

        public float Value
        {
            get { return _value; }
            set
            {
                if (_value == value) return;
                _value = value;
                MonitorChanged?.Invoke(this, GetValueStr(value));
            }
        }

        public event EventHandler<string> MonitorChanged;

        /// <summary>
        /// 1.2 V gives "1.200 V", 45 °C "45 °C", 1200 RPM "1200 RPM".
        /// </summary>
        public string GetValueStr(float value)
        {
            switch (Type)
            {
                case MonitorType.Voltage:
                    return value.ToString("0.000") + " V";
                case MonitorType.Temperature:
                    return value.ToString("0") + " °C";
                default:
                    return value.ToString("0") + " RPM";
            }
        }
    }
}
