using MyNetLibrary;
using MyNetLibrary.WinRing0;
using System.Collections.Generic;
using MemoryType = Z590Lib.Hardware.Memory.MemoryType;

namespace W999Lib.Hardware.Memory
{
    /// <summary>
    /// The six DDR4 channels of the Skylake-W memory controllers. Timings are read from each
    /// channel's PCI configuration registers when asked for; the frequency from the overclocking
    /// mailbox; the populated channels from SMBIOS (two slots a channel).
    /// </summary>
    internal class W999Memory : IMemory
    {
        /// <summary>
        /// Device and function of channels 0-5 (controller 0: 10.2, 10.6, 11.2; controller 1: 12.2,
        /// 12.6, 13.2) on the bus in byte 2 of MSR_CPU_BUS_NUMBER (0x300, valid when bit 63 is set).
        /// </summary>
        private static readonly byte[,] _channels = { { 10, 2 }, { 10, 6 }, { 11, 2 }, { 12, 2 }, { 12, 6 }, { 13, 2 } };

        /// <summary>
        /// Each timing is (register >> shift) &amp; mask; the command rate field counts clocks
        /// beyond the first.
        /// </summary>
        private static readonly (PropertyName property, string name, uint register, int shift, uint mask)[] _timings =
        {
            (PropertyName.RC, "Bank Cycle Time (tRC)", 0x20C, 0, 0x1FF),
            (PropertyName.CasLatency, "tCL", 0x200, 10, 0x1F),
            (PropertyName.RAStoCAS, "tRCD", 0x200, 0, 0x1F),
            (PropertyName.RowPrecharge, "tRP", 0x200, 5, 0x1F),
            (PropertyName.RAStoPrecharge, "tRAS", 0x200, 20, 0x3F),
            (PropertyName.CommandRate, "Command Rate", 0x200, 26, 0x3),
            (PropertyName.RAS, "RAS to RAS Delay (tRRD)", 0x204, 0, 0x7),
            (PropertyName.RefreshCmdDelay, "Refresh Cmd Delay (tRFC)", 0x214, 15, 0x3FF),
        };

        private readonly Dictionary<PropertyName, uint> _properties = new Dictionary<PropertyName, uint>();
        private readonly byte _bus;

        public W999Memory()
        {
            _properties.Add(PropertyName.MemoryType, (uint)MemoryType.DDR4);

            if (Ring0.Rdmsr(0x300, out uint eax, out uint edx) && (edx & 0x80000000) != 0)
                _bus = (byte)(eax >> 16);

            // Bits 7:0 the multiplier, bit 8 the 100 MHz reference (else 133.33 MHz); the
            // frequency is the clock in kHz, half the transfer rate: 32 x 100 MHz gives 1600000.
            if (Ring0.getOverclockingMailbox(0x03, 0x00, 0x00, out uint mailbox))
            {
                uint multiplier = mailbox & 0xFF;
                _properties.Add(PropertyName.MemoryMultiplier, multiplier);
                _properties.Add(PropertyName.MemoryFrequency, multiplier * ((mailbox & 0x100) != 0 ? 100000u : 133333u) / 2);
            }

            ushort mask = SMBIOS.Instance.MemoryChannelsMask;
            uint count = 0;
            for (int channel = 0; channel < _channels.GetLength(0); channel++)
            {
                if ((mask >> (channel * 2) & 0x3) == 0) continue;
                if (count++ == 0)
                    _properties.Add(PropertyName.FirstChannelNumber, (uint)channel);
            }
            _properties.Add(PropertyName.MemoryChannels, count);
        }

        public bool GetProperty(PropertyName name, out uint value)
        {
            return _properties.TryGetValue(name, out value);
        }

        public List<PropertyName> GetTimingPropertyNames()
        {
            var names = new List<PropertyName>();
            foreach (var timing in _timings)
                names.Add(timing.property);
            return names;
        }

        /// <summary>
        /// "16 clocks", or "2T" for the command rate. False for a channel or timing not listed or
        /// a register that cannot be read.
        /// </summary>
        public bool GetTimingProperty(uint channel, PropertyName propertyName, out string name, out string info)
        {
            name = info = "";
            if (channel >= _channels.GetLength(0)) return false;

            foreach (var timing in _timings)
            {
                if (timing.property != propertyName) continue;

                uint address = Ring0.GetPciAddress(_bus, _channels[channel, 0], _channels[channel, 1]);
                if (!Ring0.ReadPciConfigDword(address, timing.register, out uint value))
                    return false;

                value = (value >> timing.shift) & timing.mask;
                name = timing.name;
                info = propertyName == PropertyName.CommandRate ? (value + 1) + "T" : value + " clocks";
                return true;
            }
            return false;
        }
    }
}
