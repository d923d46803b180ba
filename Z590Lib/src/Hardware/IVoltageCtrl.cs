using System;
using System.Collections.Generic;

namespace Z590Lib.Hardware
{
    /// <summary>
    /// One voltage control: the regulators on SMBus and the CPU's mailbox voltages. The UI
    /// strings are applied by Apply.
    /// </summary>
    public interface IVoltageCtrl
    {
        string Name { get; }
        bool IsInitialized { get; }
        ControlMode ControlMode { get; }

        bool IsOverride { get; }
        bool IsOverrideUI { get; set; }
        string VoltageUI { get; set; }
        string OffsetUI { get; set; }
        int VoltageLimit { get; set; }
        bool IsVoltageIncorrect(ControlMode mode, string vol);

        bool IsSupportMonitor { get; }
        bool IsMonitoring { get; set; }
        string Monitor { get; }
        event EventHandler<string> MonitorChanged;

        List<string> GetItems(ControlMode controlMode);
        int GetItemsIndex(ControlMode mode, bool isDefault = false);
        Range GetControlRange(ControlMode controlMode);
        bool Apply();
    }

    /// <summary>
    /// The steps of one control mode: items are the UI strings ("1.250"), values map each step's
    /// millivolts to its register value.
    /// </summary>
    public struct Range
    {
        public ControlMode mode;
        public int min;
        public int max;
        public int step;
        public int defaultVol;
        public int defaultIndex;
        public List<string> items;
        public Dictionary<int, ushort> values;
    }
}
