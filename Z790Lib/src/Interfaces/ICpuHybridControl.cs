using ELeetX.Core.Enums;
using ELeetX.Core.Structs;
using MyNetLibrary;
using Z790Lib.Hardware.CPU;

namespace Z790Lib.Interfaces
{
    /// <summary>
    /// A hybrid processor: its P cores (Core) and E cores (Atom), their ratios and voltages, the
    /// ring ratio and what the pages show of it. Ratios are per core, P cores first.
    /// </summary>
    public interface ICpuHybridControl : IProfile
    {
        bool IsInitialized { get; }
        CpuEnum CodeName { get; }
        CPUID[][] CPUIDs { get; }
        string CpuSpec { get; }
        int CoreCount { get; }
        int AtomCount { get; }
        int ThreadCount { get; }
        int MaxTDP { get; }
        int TjMax { get; }
        int Technology { get; }
        string Revision { get; }
        string Package { get; }
        string Instructions { get; }
        string L1Data { get; }
        string L1Inst { get; }
        string Level2 { get; }
        string Level3 { get; }
        bool IsNonKCpu { get; }

        /// <summary>
        /// The page that applied last: 0 none yet, 1 package, 2 per core.
        /// </summary>
        int ApplyMode { get; set; }

        /// <summary>
        /// True while any core runs on its own ratio limit (per-core mode).
        /// </summary>
        bool CheckPerCore();

        Range CoreRatioRange { get; }
        Range AtomRatioRange { get; }
        Range RingRatioRange { get; }
        int[] DefaultCoreRatios { get; }
        int[] DefaultAtomRatios { get; }
        int[] GetCoreRatios();
        bool SetCoreRatios(int[] ratios);
        int[] GetAtomRatios();
        bool SetAtomRatios(int[] ratios);
        int GetRingRatio();
        bool SetRingRatio(int ratio);

        ICoreHybridMonitors CoreMonitors { get; }
        IHaveItems<IComboVoltage> CpuVoltages { get; }
        IPerCoreVoltages PerCoreVoltages { get; }
        IPerCoreControl PerCore { get; }
    }

    /// <summary>
    /// Each core's own ratio limit and voltage. E cores in one group (AtomGroupIds) share them.
    /// </summary>
    public interface IPerCoreControl
    {
        int[] DefaultPerCoreRatios { get; }
        int[] DefaultPerAtomRatios { get; }
        int[] AtomGroupIds { get; }
        int[] GetPerCoreRatios();
        bool SetPerCoreRatios(int[] ratios);
        int[] GetPerAtomRatios();
        bool SetPerAtomRatios(int[] ratios);
        CoreVoltage[] GetPerCoreVoltages();
        bool SetPerCoreVoltages(CoreVoltage[] voltages);
        CoreVoltage[] GetPerAtomVoltages();
        bool SetPerAtomVoltages(CoreVoltage[] voltages);
    }

    public interface ICoreHybridMonitors
    {
        float GetBCLK();
        float GetRingClock();
        int[] GetCoreMultipliers();
        int[] GetAtomMultipliers();
        int[] TryGetCoreMultipliers(bool isAtom = false);
        float[] GetCoreMonitors(PropertyNameEnum type);
        float[] GetAtomMonitors(PropertyNameEnum type);
    }

    public interface IHaveItems<T>
    {
        T[] GetItems();
    }

    /// <summary>
    /// The processor's own voltages (Vcore, VGT, Atom L2) and their profile lines.
    /// </summary>
    public interface ICpuVoltages
    {
        bool GetProfile(out string[] profile);
        bool SetProfile(string[] profile);
    }

    public interface IPerCoreVoltages
    {
        IHaveItems<IComboVoltage> CpuVoltages { get; }
        IComboVoltage[] CoreVoltages { get; }
        IComboVoltage[] AtomVoltages { get; }
        void RestoreData();
        void RestoreDefault();
        bool Apply();
        bool GetProfile(out string[] profile);
        bool SetProfile(string[] profile);
    }
}
