using MyNetLibrary;
using System.Collections.Generic;
using X570Lib.Hardware.LPC;

namespace X570Lib.Hardware.Memory
{
    /// <summary>
    /// The DDR4 clock and timings of the Ryzen memory controllers (UMC), read live through SMN. A
    /// channel is populated when SMBIOS reports a module in one of its two slots.
    /// </summary>
    internal class RyzenMemory : IMemory
    {
        /// <summary>
        /// One timing field in a register of a channel's UMC: (register &gt;&gt; Shift) &amp; Mask.
        /// </summary>
        private struct Timing
        {
            public Timing(string name, uint offset, int shift, uint mask)
            {
                Name = name;
                Offset = offset;
                Shift = shift;
                Mask = mask;
            }

            public string Name { get; }
            public uint Offset { get; }
            public int Shift { get; }
            public uint Mask { get; }
        }

        // UMC channel ch answers at 0x50000 + ch * 0x100000; 0x200 holds the MEMCLK ratio (bits
        // 0-6, MEMCLK = ratio * 100 / 3 MHz) and the 2T command rate (bit 10).
        private const uint UmcBase = 0x50000;
        private const uint UmcStep = 0x100000;
        private const uint DramConfiguration = 0x200;

        private readonly Dictionary<PropertyName, Timing> _timings = new Dictionary<PropertyName, Timing>
        {
            { PropertyName.CL, new Timing("CAS# Latency (CL)", 0x204, 0, 0x3F) },
            { PropertyName.RCDT, new Timing("RAS# to CAS# Delay (tRCD)", 0x204, 16, 0x3F) },
            { PropertyName.RP, new Timing("RAS# Precharge (tRP)", 0x208, 16, 0x3F) },
            { PropertyName.tRFC, new Timing("Refresh Cycle Time (tRFC)", 0x260, 0, 0x7FF) },
            { PropertyName.tCL, new Timing("tCL", 0x204, 0, 0x3F) },
            { PropertyName.tRCD_RD, new Timing("tRCD_RD", 0x204, 16, 0x3F) },
            { PropertyName.tRCD_WR, new Timing("tRCD_WR", 0x204, 24, 0x3F) },
            { PropertyName.tRP, new Timing("tRP", 0x208, 16, 0x3F) },
            { PropertyName.tRAS, new Timing("tRAS", 0x204, 8, 0x7F) },
        };

        private uint read(uint channel, uint offset)
        {
            return EC.SMN_Read(UmcBase + channel * UmcStep + offset);
        }

        private bool getFirstChannel(out uint channel)
        {
            ushort slots = SMBIOS.Instance.MemoryChannelsMask;
            for (channel = 0; channel < 2; channel++)
            {
                if ((slots >> (int)(2 * channel) & 3) != 0)
                    return true;
            }
            return false;
        }

        public bool GetProperty(PropertyName name, out uint value)
        {
            value = 0;
            if (name == PropertyName.MemoryType)
                return true;
            if (!getFirstChannel(out uint channel))
                return false;
            uint ratio = read(channel, DramConfiguration) & 0x7F;
            switch (name)
            {
                case PropertyName.FirstChannelNumber:
                    value = channel;
                    return true;
                case PropertyName.MemoryFrequency:
                    // The data rate in MT/s, twice MEMCLK: ratio 48 gives 3200.
                    value = ratio * 200 / 3;
                    return true;
                case PropertyName.MemoryMultiplier:
                    // MEMCLK to the 100 MHz reference: ratio 48 gives 16.
                    value = ratio / 3;
                    return true;
            }
            return false;
        }

        public List<PropertyName> GetTimingPropertyNames()
        {
            var names = new List<PropertyName> { PropertyName.DRAMFrequency, PropertyName.tCMD };
            names.AddRange(_timings.Keys);
            return names;
        }

        public bool GetTimingProperty(uint channel, PropertyName propertyName, out string name, out string info)
        {
            switch (propertyName)
            {
                case PropertyName.DRAMFrequency:
                    name = "DRAM Frequency";
                    info = ((read(channel, DramConfiguration) & 0x7F) * 100 / 3f).ToString("0.0") + " MHz";
                    return true;
                case PropertyName.tCMD:
                    name = "tCMD";
                    info = (read(channel, DramConfiguration) & 0x400) != 0 ? "2T" : "1T";
                    return true;
            }
            if (_timings.TryGetValue(propertyName, out Timing timing))
            {
                name = timing.Name;
                info = ((read(channel, timing.Offset) >> timing.Shift) & timing.Mask).ToString() + " clocks";
                return true;
            }
            name = info = "";
            return false;
        }
    }
}
