using System.Collections.Generic;

namespace W999Lib.Hardware.Memory
{
    /// <summary>
    /// What the memory controllers run now: frequency, channels and the timings of each channel.
    /// </summary>
    public interface IMemory
    {
        bool GetProperty(PropertyName name, out uint value);
        List<PropertyName> GetTimingPropertyNames();
        bool GetTimingProperty(uint channel, PropertyName propertyName, out string name, out string info);
    }

    /// <summary>
    /// The system information lists the timings from RC to RAS and RefreshCmdDelay, so their
    /// order matters.
    /// </summary>
    public enum PropertyName
    {
        MemoryType,
        MemoryChannels,
        FirstChannelNumber,
        MemoryFrequency,
        MemoryMultiplier,
        RC,
        CasLatency,
        RAStoCAS,
        RowPrecharge,
        RAStoPrecharge,
        CommandRate,
        RAS,
        RefreshCmdDelay,
    }
}
