/*
 * Reads memory configuration and DRAM timings for this memory controller. The constructor takes
 * the multiplier, reference-clock choice and channel count from the overclocking mailbox. For each
 * channel block it then reads every timing from physical memory at the MCHBAR base plus the block
 * offset plus the timing offset, and keeps the shifted and masked field in one dictionary per
 * channel. GetProperty answers from the stored properties but recomputes frequency on every call.
 * GetTimingProperty re-reads the requested timing from the first populated channel and formats it
 * as text.
 */
using MyNetLibrary;
using System;
using MyNetLibrary.WinRing0;

namespace Z590Lib.Hardware.Memory
{
    internal class CometMemory : IMemory
    {
        private SMBIOS _smbios;
        private CPU.ISupportCPU _cpu;

        /// <summary>
        /// Index into _channels and _channelAdrs of the first channel whose SMBIOS mask bits are
        /// set. It stays 0 when no bit matches, so updateMemory then reads channel 0.
        /// </summary>
        private int _firstChannel = 0;

        private const int _maskWidth = 2;

        /// <summary>
        /// Set only when the mailbox read succeeds: 10000 when bit 8 of the reply is set, otherwise
        /// 0.25 * 53333 = 13333.25, truncated to 13333. getMemoryFrequency divides it by 100.
        /// </summary>
        private uint _mcRefClk;

        /// <summary>
        /// Locates one timing field. Offset is added to the MCHBAR base and the channel block
        /// offset, and the 32-bit value read there is shifted right by ShiftRight and masked with
        /// AndMask. For tCL a raw 0x00110000 gives (0x00110000 &gt;&gt; 16) &amp; 0x1F = 17.
        /// </summary>
        private struct Timing
        {
            private PropertyName _propertyName;
            private string _name;
            private UInt16 _offset;
            private byte _shiftRight;
            private UInt32 _andMask;

            public Timing(PropertyName propertyName, string name, UInt16 offset, byte shiftRight, UInt32 andMask)
            {
                _propertyName = propertyName;
                _name = name;
                _offset = offset;
                _shiftRight = shiftRight;
                _andMask = andMask;
            }

            public PropertyName PropertyName
            {
                get
                {
                    return _propertyName;
                }
            }
            public string Name
            {
                get
                {
                    return _name;
                }
            }
            public UInt16 Offset
            {
                get
                {
                    return _offset;
                }
            }
            public byte ShiftRight
            {
                get
                {
                    return _shiftRight;
                }
            }
            public UInt32 AndMask
            {
                get
                {
                    return _andMask;
                }
            }
        }

        private System.Collections.Generic.Dictionary<PropertyName, string> _propertyNames;
        private System.Collections.Generic.Dictionary<PropertyName, UInt32> _properties;
        private System.Collections.Generic.List<System.Collections.Generic.Dictionary<PropertyName, uint>> _channels;
        /// <summary>
        /// Holds the timings that updateMemory may re-read; a timing missing here is never
        /// refreshed and keeps its constructor value.
        /// </summary>
        private System.Collections.Generic.Dictionary<PropertyName, Timing> _memMonitors;

        private UInt32[] _channelAdrs;

        private Timing[] _timings;

        public CometMemory()
        {
            _propertyNames = new System.Collections.Generic.Dictionary<PropertyName, string>();
            _properties = new System.Collections.Generic.Dictionary<PropertyName, UInt32>();
            _channels = new System.Collections.Generic.List<System.Collections.Generic.Dictionary<PropertyName, UInt32>>();
            _memMonitors = new System.Collections.Generic.Dictionary<PropertyName, Timing>();

            // Block offsets of the two channels relative to MCHBAR; the length of this array sets
            // how many channel dictionaries the constructor creates.
            _channelAdrs = new UInt32[] { 0x4000, 0x4400 };

            _timings = new Timing[] {
                new Timing(PropertyName.CasLatency, "tCL", 0x0070, 0x10, 0x0000001F),
                new Timing(PropertyName.RasToCasDelay, "tRCD/tRP", 0x0000, 0x0, 0x0000003F),
                new Timing(PropertyName.CycleTime, "tRAS", 0x0000, 0x08, 0x0000003F),
                new Timing(PropertyName.RowToRowDelayS, "Row to Row Delay (tRRD_S)", 0x0004, 0x0C, 0x0000000F),
                new Timing(PropertyName.RowToRowDelayL, "Row to Row Delay (tRRD_L)", 0x0004, 0x08, 0x0000000F),
                new Timing(PropertyName.FourActivateWindow, "Four Activate Window (tFAW)", 0x0004, 0x0, 0x0000003F),
                new Timing(PropertyName.CasWriteLatency, "CAS# Write Latency (tCWL)", 0x0070, 0x15, 0x0000001F),
                new Timing(PropertyName.CommandRate, "Command Rate", 0x0000001C, 0x02, 0x00000003),
                new Timing(PropertyName.RefreshCmdDelay, "Refresh Cmd Delay (tRFC)", 0x023c, 0x10, 0x000003ff)
            };

            _smbios = SMBIOS.Instance;

            Models.ELeetXCtrl eLeetXCtrl = Models.ELeetXCtrl.Instance;
            _cpu = eLeetXCtrl.CPU;

            foreach (var item in _timings)
            {
                _propertyNames.Add(item.PropertyName, item.Name);
            }

            _properties.Add(PropertyName.MemoryType, 0);

            UInt32 mailboxValue;
            UInt32 value;
            // When the mailbox read fails, multiplier, channel count and frequency are all left
            // out, so GetProperty returns false for them, and _mcRefClk stays 0.
            if (Ring0.getOverclockingMailbox(0x03, 0x00, 0x00, out mailboxValue))
            {
                _properties.Add(PropertyName.MemoryMultiplier, mailboxValue & 0x000000ff);

                _mcRefClk = ((mailboxValue & 0x00000100) > 0) ? (UInt32)(0.25 * 40000) : (UInt32)(0.25 * 53333);
                _properties.Add(PropertyName.MemoryChannels, (mailboxValue & 0x00000c00) >> 10);
            }
            
            // This guard is needed because getMemoryFrequency indexes MemoryMultiplier directly
            // and would throw KeyNotFoundException without it.
            if (_properties.ContainsKey(PropertyName.MemoryMultiplier))
                _properties.Add(PropertyName.MemoryFrequency, getMemoryFrequency());

            int firstChannelNumber = -1;
            ushort memoryChannelsMask = _smbios.MemoryChannelsMask;
            // Each channel owns two bits of the SMBIOS mask. maskBit starts at 0b11 for channel 0
            // and is shifted by two to 0b1100 for channel 1, so a mask of 0b1100 makes channel 1
            // the first channel.
            byte maskBit = (1 << _maskWidth) - 1;

            UInt32 baseAddress;
            Ring0.getMchbar(out baseAddress);
            for (int channelNumber = 0; channelNumber < _channelAdrs.Length; channelNumber++)
            {
                if (firstChannelNumber == -1 && ((memoryChannelsMask & maskBit) > 0))
                {
                    firstChannelNumber = channelNumber;
                    _firstChannel = channelNumber;
                }

                maskBit <<= _maskWidth;

                value = 0;

                System.Collections.Generic.Dictionary<PropertyName, UInt32> channel = new System.Collections.Generic.Dictionary<PropertyName, uint>();

                // Cleared for each channel so the Add below does not throw on keys added for the
                // previous channel; after the loop it holds the timings read successfully on the
                // final channel.
                _memMonitors.Clear();

                for (int j = 0; j < _timings.Length; j++)
                {
                    // A failed read leaves the timing out of both the channel dictionary and
                    // _memMonitors, so GetTimingProperty later returns false for it on that
                    // channel.
                    if (Ring0.ReadPhysicalMemory<UInt32>(baseAddress + _channelAdrs[channelNumber] + _timings[j].Offset, ref value, 1, 4) > 0)
                    {
                        value = (value >> _timings[j].ShiftRight) & _timings[j].AndMask;
                        channel.Add(_timings[j].PropertyName, value);

                        _memMonitors.Add(_timings[j].PropertyName, _timings[j]);
                    }
                }

                // Applies only when the CommandRate read succeeded. Raw field 0 or 3 becomes 1T, 1
                // becomes 2T and 2 becomes 3T.
                uint commandRate;
                if (channel.TryGetValue(PropertyName.CommandRate, out commandRate))
                switch (commandRate)
                {
                    case 0:
                    case 3:
                        channel[PropertyName.CommandRate] = 1;
                        break;
                    case 1:
                        channel[PropertyName.CommandRate] = 2;
                        break;
                    case 2:
                        channel[PropertyName.CommandRate] = 3;
                        break;
                }

                _channels.Add(channel);
            }

            if (firstChannelNumber >= 0)
            {
                _properties.Add(PropertyName.FirstChannelNumber, (uint)firstChannelNumber);
            }
        }

        /// <summary>
        /// Computes multiplier * (_mcRefClk / 100) * (bus clock * 1000) / 100 / 2, using a bus
        /// clock of 100 when no CPU object exists. Multiplier 32, _mcRefClk 10000 and bus clock 100
        /// give 32 * 100 * 100000 / 100 / 2 = 1600000.
        /// </summary>
        private UInt32 getMemoryFrequency()
        {
            float busClock = (_cpu == null) ? 100 : _cpu.BusClock;

            UInt32 memoryFrequency = (UInt32)((float)_properties[PropertyName.MemoryMultiplier] * ((float)_mcRefClk / 100) * (busClock * 1000) / 100 / 2);
            return memoryFrequency;

        }

        private void updateMemory(PropertyName name)
        {
            // CommandRate is skipped because a fresh read would store the raw field over the rate
            // number the constructor converted it to.
            if (name == PropertyName.CommandRate) return;

            UInt32 value = 0;
            if (_memMonitors.ContainsKey(name))
            {
                Timing item = _memMonitors[name];

                UInt32 baseAddress;
                Ring0.getMchbar(out baseAddress);
                // Always reads the first channel and updates only its dictionary, whatever channel
                // the caller asked for.
                if (Ring0.ReadPhysicalMemory<UInt32>(baseAddress + _channelAdrs[_firstChannel] + item.Offset, ref value, 1, 4) > 0)
                {
                    value = (value >> item.ShiftRight) & item.AndMask;
                    _channels[_firstChannel][name] = value;
                }
            }
        }

        #region IMemory Member

        public bool GetProperty(PropertyName name, out uint value)
        {
            value = 0;

            if (_properties.ContainsKey(name))
            {
                // Recomputed on each call so a changed CPU bus clock is reflected; this key exists
                // only if the multiplier was read.
                if (name == PropertyName.MemoryFrequency)
                {
                    value = getMemoryFrequency();
                }
                else
                {
                    value = _properties[name];
                }
                return true;
            }

            return false;
        }

        public System.Collections.Generic.List<PropertyName> GetTimingPropertyNames()
        {
            System.Collections.Generic.List<PropertyName> names = new System.Collections.Generic.List<PropertyName>();

            for (int i = 0; i < _timings.Length; i++)
            {
                names.Add(_timings[i].PropertyName);
            }

            return names;
        }

        /// <summary>
        /// Returns false when the channel index is out of range, the property is not a timing, or
        /// that channel has no value for it; name may already be filled when the last check fails.
        /// CommandRate is shown as, for example, "2T", and other timings as "17 clocks".
        /// </summary>
        public bool GetTimingProperty(uint channel, PropertyName propertyName, out string name, out string info)
        {
            name = info = "";

            if (channel >= _channels.Count) return false;

            if (!_propertyNames.ContainsKey(propertyName)) return false;

            int ch = (int)channel;

            name = _propertyNames[propertyName];

            updateMemory(propertyName);

            if (!_channels[ch].ContainsKey(propertyName)) return false;

            if (propertyName == PropertyName.CommandRate)
            {
                info = _channels[ch][propertyName].ToString() + "T";
            }
            else
            {
                info = _channels[ch][propertyName].ToString() + " clocks";
            }

            return true;
        }

        #endregion
    }
}
