using MyNetLibrary;
using System.Collections.Generic;

namespace Z590Lib.Hardware.CPU
{
    public enum MicroArchitecture
    {
        None,
        CometLake,
        RocketLake,
        Skylake_SP,
        Skylake_W,
        Matisse,
        Renoir,
        Vermeer,
        Cezanne,
    }

    /// <summary>
    /// Which value of a setting: the hardware's now, the firmware's default, the loaded profile's,
    /// or the override.
    /// </summary>
    public enum ValueType
    {
        Current,
        Default,
        Profile,
        Override,
    }

    /// <summary>
    /// A supported CPU: its description, monitors, ratios and voltage controls.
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
        void CreateVoltageCtrl();
        int ReadVcoreVoltage();

        int[] Multipliers { get; }
        float[] CoreClocks { get; }
        float[] CoreVoltages { get; }
        float[] CoreTemperatures { get; }
        float BusClock { get; }
        float MeshClock { get; }
        void UpdateMonitor();
    }
}
