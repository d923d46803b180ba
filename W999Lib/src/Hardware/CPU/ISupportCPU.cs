using MyNetLibrary;
using System.Collections.Generic;
using Z590Lib.Hardware;
using ValueType = Z590Lib.Hardware.CPU.ValueType;

namespace W999Lib.Hardware.CPU
{
    /// <summary>
    /// A supported CPU of this board: its description, monitors, core and mesh ratios and mailbox
    /// voltages.
    /// </summary>
    public interface ISupportCPU
    {
        GenericCPU GenericCPU { get; }
        CPUID[][] CPUIDs { get; }
        int CoreCount { get; }
        int ThreadCount { get; }
        int Technology { get; }
        int TjMax { get; }
        string Revision { get; }

        bool IsSupportOC { get; }
        int CoreRatioStage { get; }
        int[] CoreRatioRange { get; }
        int[] MeshRatioRange { get; }
        bool GetCoreRatios(out List<int> ratios, ValueType valueType = ValueType.Current);
        bool SetCoreRatios(List<int> ratios);
        bool GetMeshRatio(out int ratio, ValueType valueType = ValueType.Current);
        bool SetMeshRatio(int ratio);

        List<ComboVoltage> VoltageControls { get; }
        int ReadVcoreVoltage();

        int[] Multipliers { get; }
        float[] CoreClocks { get; }
        float[] CoreVoltages { get; }
        float[] CoreTemperatures { get; }
        float BusClock { get; }
        float MeshClock { get; }
        void UpdateMonitor();
    }

    /// <summary>
    /// The board's CPU object for a CPU the computer found: the CPU group builds the supported ones
    /// as such; any other gives null.
    /// </summary>
    internal static class CPUCreate
    {
        public static ISupportCPU CreateCPU(IHardware hardware)
        {
            return hardware as ISupportCPU;
        }
    }
}
