using MyNetLibrary;
using System;
using MyNetLibrary.WinRing0;

namespace Z490Lib.Hardware.Memory
{
    /// <summary>
    /// Same snapshot approach as the other memory reader, with wider timing fields and a gear
    /// factor in the memory frequency.
    /// </summary>
    internal class RocketMemory : IMemory
    {
        private SMBIOS _smbios;
        private CPU.ISupportCPU _cpu;

        private int _firstChannel = 0;

        private const int _maskWidth = 2;

        private uint _mcRefClk;

        private int _gearType;

        /// <summary>
        /// One timing field: (register at MCHBAR + channel block + Offset) &gt;&gt; ShiftRight,
        /// then &amp; AndMask.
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
        private System.Collections.Generic.Dictionary<PropertyName, Timing> _memMonitors;

        private UInt32[] _channelAdrs;

        private Timing[] _timings;

        #region 생성자

        public RocketMemory()
        {
            _propertyNames = new System.Collections.Generic.Dictionary<PropertyName, string>();
            _properties = new System.Collections.Generic.Dictionary<PropertyName, UInt32>();
            _channels = new System.Collections.Generic.List<System.Collections.Generic.Dictionary<PropertyName, UInt32>>();
            _memMonitors = new System.Collections.Generic.Dictionary<PropertyName, Timing>();

            // Index is the channel number. The length sets how many channels are scanned and how
            // many dictionaries _channels holds.
            _channelAdrs = new UInt32[] { 0x4000, 0x4400 };

            // GetTimingPropertyNames follows this order. PropertyName values must be unique
            // because they are added to dictionaries with Add.
            _timings = new Timing[] {
                new Timing(PropertyName.CasLatency, "tCL", 0x0070, 16, 0x0000001F),
                new Timing(PropertyName.RasToCasDelay, "tRCD/tRP", 0x0000, 0, 0x0000003F),
                new Timing(PropertyName.CycleTime, "tRAS", 0x0000, 9, 0x0000007F),
                new Timing(PropertyName.RowToRowDelayS, "Row to Row Delay (tRRD_S)", 0x0004, 13, 0x0000001F),
                new Timing(PropertyName.RowToRowDelayL, "Row to Row Delay (tRRD_L)", 0x0004, 8, 0x0000001F),
                new Timing(PropertyName.FourActivateWindow, "Four Activate Window (tFAW)", 0x0004, 0, 0x0000007F),
                new Timing(PropertyName.CasWriteLatency, "CAS# Write Latency (tCWL)", 0x0070, 22, 0x0000003F),
                new Timing(PropertyName.CommandRate, "Command Rate", 0x00000088, 3, 0x00000003),
                new Timing(PropertyName.RefreshCmdDelay, "Refresh Cmd Delay (tRFC)", 0x023c, 16, 0x000003ff),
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
            // getMemoryFrequency needs MemoryMultiplier, which exists only if this read succeeds.
            if (Ring0.getOverclockingMailbox(0x03, 0x00, 0x00, out mailboxValue))
            {
                _properties.Add(PropertyName.MemoryMultiplier, mailboxValue & 0x000000ff);

                // Reference clock in hundredths: 10000 when bit 8 is set, otherwise 53333 × 0.25
                // truncated to 13333.
                _mcRefClk = ((mailboxValue & 0x00000100) > 0) ? (UInt32)(0.25 * 40000) : (UInt32)(0.25 * 53333);
                _properties.Add(PropertyName.MemoryChannels, (mailboxValue & 0x00000c00) >> 10);
            }

            // Must run before getMemoryFrequency, which multiplies by (_gearType + 1).
            _gearType = getGearType();

            if (_properties.ContainsKey(PropertyName.MemoryMultiplier))
            {
                _properties.Add(PropertyName.MemoryFrequency, getMemoryFrequency());
            }

            int firstChannelNumber = -1;
            ushort memoryChannelsMask = _smbios.MemoryChannelsMask;
            // Two mask bits per channel: channel 0 tests 0x3, channel 1 tests 0xC.
            byte maskBit = (1 << _maskWidth) - 1;

            UInt32 baseAddress;
            Ring0.getMchbar(out baseAddress);
            for (int channelNumber = 0; channelNumber < _channelAdrs.Length; channelNumber++)
            {
                // The lowest populated channel becomes _firstChannel. If the mask is empty it
                // stays 0 and FirstChannelNumber is not added.
                if (firstChannelNumber == -1 && ((memoryChannelsMask & maskBit) > 0))
                {
                    firstChannelNumber = channelNumber;
                    _firstChannel = channelNumber;
                }

                maskBit <<= _maskWidth;

                value = 0;

                System.Collections.Generic.Dictionary<PropertyName, UInt32> channel = new System.Collections.Generic.Dictionary<PropertyName, uint>();

                // Cleared per channel, so it ends up holding only timings read successfully on the
                // last channel.
                _memMonitors.Clear();

                for (int j = 0; j < _timings.Length; j++)
                {
                    if (Ring0.ReadPhysicalMemory<UInt32>(baseAddress + _channelAdrs[channelNumber] + _timings[j].Offset, ref value, 1, 4) > 0)
                    {
                        value = (value >> _timings[j].ShiftRight) & _timings[j].AndMask;
                        channel.Add(_timings[j].PropertyName, value);
                        _memMonitors.Add(_timings[j].PropertyName, _timings[j]);
                    }
                }

                // Needs a successful CommandRate read. Raw 0 or 3 maps to 1T, 1 to 2T and 2 to 3T.
                if (channel.ContainsKey(PropertyName.CommandRate))
                {
                    switch (channel[PropertyName.CommandRate])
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
                }

                _channels.Add(channel);
            }

            if (firstChannelNumber >= 0)
            {
                _properties.Add(PropertyName.FirstChannelNumber, (uint)firstChannelNumber);
            }
        }

        #endregion

        #region 함수

        /// <summary>
        /// Example: multiplier 32, _mcRefClk 13333 and bus clock 100 give about 2,133,280 in gear
        /// 0. Gear 1 doubles this to about 4,266,560.
        /// </summary>
        private UInt32 getMemoryFrequency()
        {
            float busClock = (_cpu == null) ? 100 : _cpu.BusClock;

            UInt32 memoryFrequency = (UInt32)((float)_properties[PropertyName.MemoryMultiplier] * ((float)_mcRefClk / 100) * (busClock * 1000) / 100 / 2 * (_gearType + 1));
            return memoryFrequency;

        }

        /// <summary>
        /// Returns 0 when the read fails, so the frequency is then computed without doubling.
        /// </summary>
        private int getGearType()
        {
            UInt32 value = 0;
            int gearType = 0;

            // 1: Gear-2

            UInt32 baseAddress;
            Ring0.getMchbar(out baseAddress);
            if (Ring0.ReadPhysicalMemory<UInt32>(baseAddress + 0x5E00, ref value, 1, 4) > 0)
            {
                // Only bit 16 is kept, so the gear factor in the frequency is 1 or 2.
                gearType = (int)(value >> 16) & 0x01;
            }

            return gearType;
        }

        /// <summary>
        /// Re-reads one timing of _firstChannel. CommandRate is excluded because a re-read would
        /// replace the mapped 1T/2T/3T count with the raw field.
        /// </summary>
        private void updateMemory(PropertyName name)
        {
            if (name == PropertyName.CommandRate) return;

            UInt32 value = 0;
            if (_memMonitors.ContainsKey(name))
            {
                Timing item = _memMonitors[name];

                UInt32 baseAddress;
                Ring0.getMchbar(out baseAddress);
                if (Ring0.ReadPhysicalMemory<UInt32>(baseAddress + _channelAdrs[_firstChannel] + item.Offset, ref value, 1, 4) > 0)
                {
                    value = (value >> item.ShiftRight) & item.AndMask;
                    _channels[_firstChannel][name] = value;
                }
            }
        }

        #endregion


        #region IMemory Member

        public bool GetProperty(PropertyName name, out uint value)
        {
            value = 0;

            if (_properties.ContainsKey(name))
            {
                // Recomputed so a changed bus clock or gear shows. Other properties are fixed at
                // construction.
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

        public bool GetTimingProperty(uint channel, PropertyName propertyName, out string name, out string info)
        {
            name = info = "";

            if (channel >= _channels.Count) return false;

            if (!_propertyNames.ContainsKey(propertyName)) return false;

            int ch = (int)channel;

            name = _propertyNames[propertyName];

            // Only _firstChannel is refreshed; other channels keep their construction-time values.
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
