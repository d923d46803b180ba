using MyNetLibrary;
using System.Collections.Generic;
using Z590Lib.Hardware;
using Z590Lib.Hardware.CPU;

namespace X570Lib.Hardware.CPU
{
    /// <summary>
    /// A supported Ryzen CPU: its description, monitors, all-core and per-CCX ratios (in hundredths)
    /// and voltage controls.
    /// </summary>
    public interface ISupportCPU
    {
        MicroArchitecture SupportMicroArchitecture { get; }
        int MaxTDP { get; }
        CPUID[][] CPUIDs { get; }
        int CoreCount { get; }
        int ThreadCount { get; }
        int Technology { get; }
        int TjMax { get; }
        string Revision { get; }

        int[] CoreRatioRange { get; }
        bool IsSupportOC { get; }
        bool IsPerMode { get; set; }
        bool GetAllCoreRatio(out int ratio, ValueType valueType = ValueType.Current);
        bool SetAllCoreRatio(int ratio);
        bool GetPerRatios(out List<List<int>> ratios, ValueType valueType = ValueType.Current);
        bool SetPerRatios(List<List<int>> ratios);

        List<IVoltageCtrl> VoltageControls { get; }
        void CreateVoltageCtrl();
        int ReadVcoreVoltage();
        int ReadVcoreTemperature();

        int[] Multipliers { get; }
        float[] CoreClocks { get; }
        float BusClock { get; }
        void UpdateMonitor();
    }
}
