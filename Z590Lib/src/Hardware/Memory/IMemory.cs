using System.Collections.Generic;
using ValueType = Z590Lib.Hardware.CPU.ValueType;

namespace Z590Lib.Hardware.Memory
{
    /// <summary>
    /// What the memory controller runs now: frequency, channels and the timings of each channel.
    /// </summary>
    public interface IMemory
    {
        bool GetProperty(PropertyName name, out uint value);
        List<PropertyName> GetTimingPropertyNames();
        bool GetTimingProperty(uint channel, PropertyName propertyName, out string name, out string info);
    }

    /// <summary>
    /// The memory timings that can be set, with their ranges and defaults.
    /// </summary>
    public interface IMemoryCtrl
    {
        bool IsSupportOC { get; }
        List<TimingType> GetTimings();
        bool GetTimingValue(TimingType type, ValueType valueType, out uint value);
        bool GetTimingRange(TimingType type, out uint min, out uint max);
        bool SetTiming(TimingType type, uint value);
    }

    public enum PropertyName
    {
        MemoryType,
        MemoryChannels,
        FirstChannelNumber,
        MemoryFrequency,
        MemoryMultiplier,
        CL,
        RAS,
        CasLatency,
        RasToCasDelay,
        RasPrecharge,
        CycleTime,
        CommandRate,
        CasWriteLatency,
        RowToRowDelayS,
        RowToRowDelayL,
        FourActivateWindow,
        RefreshCmdDelay,
    }

    /// <summary>
    /// The value of PropertyName.MemoryType; these controllers run DDR4 only.
    /// </summary>
    public enum MemoryType
    {
        DDR4 = 0,
    }

    public enum TimingType
    {
        tREFI, tRFC, tRP, tRAS, tFAW, tRRD_sg, tRRD_dg,
        tRDRD_sg, tRDRD_dg, tRDRD_dr, tRDRD_dd,
        tRDWR_sg, tRDWR_dg, tRDWR_dr, tRDWR_dd,
        tWRRD_sg, tWRRD_dg, tWRRD_dr, tWRRD_dd,
        tWRWR_sg, tWRWR_dg, tWRWR_dr, tWRWR_dd,
        tCKE,
    }
}
