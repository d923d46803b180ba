using System.Collections.Generic;

namespace X570Lib.Hardware.Memory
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
    /// The main page reads the t* names, the system information page the others.
    /// </summary>
    public enum PropertyName
    {
        MemoryType,
        FirstChannelNumber,
        MemoryFrequency,
        MemoryMultiplier,
        DRAMFrequency,
        CL,
        RCDT,
        RP,
        tRFC,
        tCL,
        tRCD_RD,
        tRCD_WR,
        tRP,
        tRAS,
        tCMD,
    }

    /// <summary>
    /// The value of PropertyName.MemoryType; these controllers run DDR4 only.
    /// </summary>
    public enum MemoryType
    {
        DDR4 = 0,
    }
}
