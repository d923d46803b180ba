using MyNetLibrary;
using System.Collections.Generic;
using Z590Lib.Hardware;

namespace Z490Lib.Hardware.CPU
{
    /// <summary>
    /// Which value of a setting: the hardware's now, the firmware's default or the loaded
    /// profile's.
    /// </summary>
    public enum ValueType
    {
        Current,
        Default,
        Profile,
    }

    /// <summary>
    /// A supported CPU built on GenericCPU: its description, monitors, ratios and voltage controls.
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

        int CoreRatioStage { get; }
        int[] CoreRatioRange { get; }
        int[] MeshRatioRange { get; }
        string MeshName { get; }
        bool IsSupportOC { get; }
        bool GetCoreRatios(out List<int> ratios, ValueType valueType = ValueType.Current);
        bool SetCoreRatios(List<int> ratios);
        bool GetMeshRatio(out int ratio, ValueType valueType = ValueType.Current);
        bool SetMeshRatio(int ratio);

        List<IVoltageCtrl> VoltageControls { get; }

        int[] Multipliers { get; }
        float[] CoreClocks { get; }
        float[] CoreVoltages { get; }
        float[] CoreTemperatures { get; }
        float BusClock { get; }
        float MeshClock { get; }
        void UpdateMonitor();
    }
}
