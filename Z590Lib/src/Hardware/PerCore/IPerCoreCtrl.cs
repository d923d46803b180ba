using System.Collections.Generic;
using ValueType = Z590Lib.Hardware.CPU.ValueType;

namespace Z590Lib.Hardware.PerCore
{
    /// <summary>
    /// Per-core ratios and Vcore, and their profile lines.
    /// </summary>
    public interface IPerCoreCtrl
    {
        bool IsSupportVcore { get; }
        bool IsPerCore { get; set; }

        int[] CoreRange { get; }
        int[] RingRange { get; }
        bool GetPerCoreRatios(out List<int> ratios, ValueType valueType = ValueType.Current);
        bool SetPerCoreRatios(List<int> ratios);
        void GetMinMaxPerCore(out int min, out int max, List<int> ratios);

        Range TargetRange { get; }
        Range OffsetRange { get; }
        Range OverrideRange { get; }
        int VoltageLimit { get; }
        bool GetPerCoreVoltages(out List<CoreVoltage> voltages, ValueType valueType = ValueType.Current);
        bool SetPerCoreVoltages(List<CoreVoltage> voltages, int maxRatio);

        bool GetProfile(out List<string> profile);
        bool SetProfile(List<string> profile, out string ring);
    }
}
