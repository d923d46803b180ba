/*
 * Builds a read-only snapshot of DDR4 memory state when it is constructed. The overclocking
 * mailbox supplies the multiplier, the reference clock choice and the channel count. Each
 * channel's timing registers are read from physical memory at the MCHBAR base plus a per-channel
 * block offset, then cut into fields through the shift and mask table in _timings, giving one
 * dictionary per channel in _channels. Nothing is re-read later except the memory frequency, which
 * GetProperty recomputes from the stored multiplier and the CPU's current BusClock.
 * GetTimingProperty turns a stored channel value into display text using the name held in
 * _propertyNames.
 */
using MyNetLibrary;
using MyNetLibrary.WinRing0;
using System;
using System.Collections.Generic;
using Z490Lib.Hardware.CPU;
using Z490Lib.Models;

namespace Z490Lib.Hardware.Memory
{
    class CometMemory : IMemory
    {
        SMBIOS _smbios;
        ISupportCPU _cpu;
        /// <summary>
        /// Width of each channel's slot in the SMBIOS channel mask; the probe mask moves left by
        /// this much per channel.
        /// </summary>
        const int _maskWidth = 2;

        Dictionary<PropertyName, string> _propertyNames = new Dictionary<PropertyName, string>();
        Dictionary<PropertyName, uint> _properties = new Dictionary<PropertyName, uint>();
        List<Dictionary<PropertyName, uint>> _channels = new List<Dictionary<PropertyName, uint>>();

        /// <summary>
        /// Chosen in the constructor by bit 8 of the mailbox reply: 10000 when set, 13333 when
        /// clear. It stays 0 if the mailbox call failed, but getMemoryFrequency is then never
        /// reached.
        /// </summary>
        uint _mcRefClk;
        /// <summary>
        /// Describes one timing field: the register word at Offset within a channel's block,
        /// shifted right by ShiftRight and masked with AndMask. For example the tCL row (offset
        /// 0x70, shift 0x10, mask 0x1f) turns a raw word 0x00130000 into 0x13 = 19.
        /// </summary>
        struct Timing
        {
            PropertyName _propertyName;
            string _name;
            ushort _offset;
            byte _shiftRight;
            uint _andMask;

            public Timing(PropertyName propertyName, string name, ushort offset, byte shiftRight, uint andMask)
            {
                _propertyName = propertyName;
                _name = name;

                _offset = offset;
                _shiftRight = shiftRight;
                _andMask = andMask;
            }

            public PropertyName PropertyName { get { return _propertyName; } }
            public string Name { get { return _name; } }
            public ushort Offset { get { return _offset; } }
            public byte ShiftRight { get { return _shiftRight; } }
            public uint AndMask { get { return _andMask; } }
        }

        /// <summary>
        /// Row order sets the order returned by GetTimingPropertyNames. Each PropertyName must
        /// appear only once, because the constructor adds it to _propertyNames and to each channel
        /// dictionary with Add, which throws on a duplicate.
        /// </summary>
        Timing[] _timings = new Timing[]
        {
            new Timing(PropertyName.CasLatency, "tCL", 0x70, 0x10, 0x1f),
            new Timing(PropertyName.RasToCasDelay, "tRCD/tRP", 0x00, 0x00, 0x3f), //tRCD, tRP
            new Timing(PropertyName.CycleTime, "tRAS", 0x00, 0x08, 0x3f),
            new Timing(PropertyName.RowToRowDelayS, "Row to Row Delay (tRRD_S)", 0x04, 0x0c, 0xf),
            new Timing(PropertyName.RowToRowDelayL, "Row to Row Delay (tRRD_L)", 0x04, 0x08, 0xf),
            new Timing(PropertyName.FourActivateWindow, "Four Activate Window (tFAW)", 0x04, 0x00, 0x3f),
            new Timing(PropertyName.CasWriteLatency, "CAS# Write Latency (tCWL)", 0x70, 0x15, 0x1f),
            new Timing(PropertyName.CommandRate, "Command Rate", 0x1c, 0x02, 0x03),
            new Timing(PropertyName.RefreshCmdDelay, "Refresh Cmd Delay (tRFC)", 0x23c, 0x10, 0x3ff)
        };

        public CometMemory()
        {
            _smbios = SMBIOS.Instance;

            var eLeet = ELeetXCtrl.Instance;
            _cpu = eLeet.CPU;


            for (int i = 0; i < _timings.Length; i++)
            {
                _propertyNames.Add(_timings[i].PropertyName, _timings[i].Name);
            }

            _properties.Add(PropertyName.MemoryType, (uint)0);   //DDR4 = 0
            uint eax;
            // The reply packs the multiplier in bits 0-7, the reference clock choice in bit 8 and
            // the channel count in bits 10-11. When the call fails, none of these keys are added
            // and neither is MemoryFrequency.
            var b = Ring0.getOverclockingMailbox(0x03, 0, 0, out eax);
            if (b)
            {
                _properties.Add(PropertyName.MemoryMultiplier, eax & 0xff);
                _mcRefClk = (uint)((eax & 0x100) > 0 ? 10000 : 13333);
                _properties.Add(PropertyName.MemoryChannels, ((eax & 0xc00) >> 10));
            }
            
            // MemoryFrequency is stored only when the multiplier exists, which keeps the
            // dictionary lookup in getMemoryFrequency from failing. The stored number matters only
            // as a presence marker, since GetProperty recomputes it.
            if (b)
                _properties.Add(PropertyName.MemoryFrequency, getMemoryFrequency());

            int firstChannelNum = -1;
            ushort channelMask = _smbios.MemoryChannelsMask;

            ushort mask = 3;        //2bits mask
            uint[] offset = { 0x4000, 0x4400 };

            uint mchbar;
            Ring0.getMchbar(out mchbar);

            for (int i = 0; i < offset.Length; i++)
            {
                // Finds the lowest channel whose two-bit slot in the SMBIOS mask is non-zero. With
                // channelMask 0b1100 the first pass tests 0b0011 and finds no match, the second
                // tests 0b1100, and firstChannelNum becomes 1.
                if ((firstChannelNum == -1) && (channelMask & mask) > 0)
                    firstChannelNum = i;          //first Channel Num
                mask <<= _maskWidth;

                uint value = 0;
                var dic = new Dictionary<PropertyName, uint>();
                for(int j=0; j<_timings.Length; j++)
                {
                    // A timing is added only when the read returns a positive count, so a channel
                    // dictionary may lack entries, and GetTimingProperty then reports false for
                    // them.
                    if (Ring0.ReadPhysicalMemory(mchbar + offset[i] + _timings[j].Offset, ref value, 1, 4) > 0)
                    {
                        value = (value >> _timings[j].ShiftRight) & _timings[j].AndMask;
                        dic.Add(_timings[j].PropertyName, value);
                    }
                }

                // Raw command rate codes are rewritten to the number shown before "T": 0 or 3
                // become 1, 1 becomes 2, and 2 becomes 3.
                if (dic.ContainsKey(PropertyName.CommandRate))
                switch(dic[PropertyName.CommandRate])
                {
                    case 0: case 3:
                        dic[PropertyName.CommandRate] = 1;
                        break;
                    case 1:
                        dic[PropertyName.CommandRate] = 2;
                        break;
                    case 2:
                        dic[PropertyName.CommandRate] = 3;
                        break;
                   }

                // A dictionary is added for every offset even when all its reads failed, so
                // _channels always has two entries and channel indices match positions in offset.
                _channels.Add(dic);
            }

            if (firstChannelNum >= 0)
            {
                _properties.Add(PropertyName.FirstChannelNumber, (uint)firstChannelNum);
            }
        }

        /// <summary>
        /// Example: multiplier 24, reference clock 10000 and BusClock 0.1 give 24 × 100 × 100 / 100
        /// / 2 = 1200. The result is truncated to uint.
        /// </summary>
        private uint getMemoryFrequency()
        {
            return (uint)(_properties[PropertyName.MemoryMultiplier] * (_mcRefClk / 100f) * (_cpu.BusClock * 1000f) / 100f / 2f);
        }

        /// <summary>
        /// MemoryFrequency is recomputed on every call so it follows later BusClock changes. A
        /// missing key returns false with value 0.
        /// </summary>
        public bool GetProperty(PropertyName name, out uint value)
        {
            value = 0;
            if(_properties.ContainsKey(name))
            {
                if(name== PropertyName.MemoryFrequency)
                {
                    value = getMemoryFrequency();
                    return true;
                }
                else
                {
                    value = _properties[name];
                    return true;
                }
            }

            return false;
        }

        public List<PropertyName> GetTimingPropertyNames()
        {
            List<PropertyName> properties = new List<PropertyName>();
            for (int i = 0; i < _timings.Length; i++)
                properties.Add(_timings[i].PropertyName);

            return properties;
        }

        /// <summary>
        /// Returns false for a channel past the two that were read, for a property outside the
        /// table, or for a field whose read failed. Otherwise info is the value followed by "T" for
        /// command rate, as in "2T", and by " clocks" for the rest.
        /// </summary>
        public bool GetTimingProperty(uint channel, PropertyName propertyName, out string name, out string info)
        {
            name = info = "";

            if (channel >= _channels.Count)
                return false;
            if (!_propertyNames.ContainsKey(propertyName))
                return false;

            int c = (int)channel;
            if (!_channels[c].ContainsKey(propertyName))
                return false;
            name = _propertyNames[propertyName];
            if(propertyName== PropertyName.CommandRate)
            {
                info = _channels[c][propertyName].ToString() + "T";
            }
            else
            {
                info = _channels[c][propertyName].ToString() + " clocks";
            }

            return true;
        }
    }
}
