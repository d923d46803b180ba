/*
 * Reads and writes memory timings through the overclocking mailbox, but only when a PCI
 * configuration bit on bus 0, device 0, function 0 reports overclocking support; otherwise the
 * timing table stays empty and every lookup fails. The constructor fills _timings with each
 * timing's allowed range, mailbox register and bit field. initialDefValue then reads the current
 * values and builds defaults, preferring defaults from SMBIOS where they exist. Three value sets
 * are kept: current (read from hardware and updated by SetTiming), default, and profile (filled
 * only by Load). Save writes the current set as name=value strings in the format Load parses back.
 */
using MyNetLibrary;
using MyNetLibrary.WinRing0;
using System;
using System.Collections.Generic;
using Z490Lib.Hardware.CPU;
using Z490Lib.Models;
using ValueType = Z490Lib.Hardware.CPU.ValueType;

namespace Z490Lib.Hardware.Memory
{
    class CometMemoryCtrl : IMemoryCtrl, IProfile
    {
        //********************  for implementation of IMemoryCtrl.cs  ******************** //

        private Dictionary<TimingType, Timing> _timings;
        /// <summary>
        /// Starts as a copy of the current values and is then overwritten from SMBIOS. It stays
        /// null when overclocking is unsupported.
        /// </summary>
        private Dictionary<TimingType, uint> _timingsDefault;
        /// <summary>
        /// Current values as last read or successfully written. It stays null when overclocking is
        /// unsupported, which GetTimingValue checks for.
        /// </summary>
        private Dictionary<TimingType, uint> _timingsValue;
        /// <summary>
        /// Set only by Load, so it stays null until a profile is loaded.
        /// </summary>
        private Dictionary<TimingType, uint> _timingsProfile;
        private ELeetXSetting.ProfileType _profileType;

        private readonly bool _isSupportOC;

        public CometMemoryCtrl()
        {
            _timings = new Dictionary<TimingType, Timing>();

            _isSupportOC = isSupportOC();
            // Returning here leaves _timingsValue and _timingsDefault null and _timings empty.
            // GetTimings then returns an empty list, and SetTiming and GetTimingRange return
            // false.
            if (!_isSupportOC) return;

            // Arguments are min, max, mailbox register, offset, shift and mask. Several timings
            // share one register at different shifts; register 9, for example, holds four 6-bit
            // fields at bits 0, 8, 16 and 24. Each Max fits inside its mask, so a value accepted
            // by SetTiming cannot spill into a neighbouring field.
            var timing = new Timing(2000, 65535, 1, 0x423c, 0, 0xffff);
            _timings.Add(TimingType.tREFI, timing);

            timing = new Timing(90, 1020, 1, 0x423c, 16, 0x3ff);
            _timings.Add(TimingType.tRFC, timing);

            timing = new Timing(8, 63, 7, 0x4000, 0, 0x3f);
            _timings.Add(TimingType.tRP, timing);

            timing = new Timing(28, 64, 7, 0x4000, 8, 0x7f);
            _timings.Add(TimingType.tRAS, timing);


            timing = new Timing(16, 63, 8, 0x4004, 0, 0x3f);
            _timings.Add(TimingType.tFAW, timing);

            timing = new Timing(4, 15, 8, 0x4004, 8, 0xf);
            _timings.Add(TimingType.tRRD_sg, timing);

            timing = new Timing(4, 15, 8, 0x4004, 12, 0xf);
            _timings.Add(TimingType.tRRD_dg, timing);


            timing = new Timing(4, 54, 9, 0x400c, 0, 0x3f);
            _timings.Add(TimingType.tRDRD_sg, timing);

            timing = new Timing(4, 54, 9, 0x400c, 8, 0x3f);
            _timings.Add(TimingType.tRDRD_dg, timing);

            timing = new Timing(4, 54, 9, 0x400c, 16, 0x3f);
            _timings.Add(TimingType.tRDRD_dr, timing);

            timing = new Timing(4, 54, 9, 0x400c, 24, 0x3f);
            _timings.Add(TimingType.tRDRD_dd, timing);


            timing = new Timing(4, 54, 10, 0x4010, 0, 0x3f);
            _timings.Add(TimingType.tRDWR_sg, timing);

            timing = new Timing(4, 54, 10, 0x4010, 8, 0x3f);
            _timings.Add(TimingType.tRDWR_dg, timing);

            timing = new Timing(4, 54, 10, 0x4010, 16, 0x3f);
            _timings.Add(TimingType.tRDWR_dr, timing);

            timing = new Timing(4, 54, 10, 0x4010, 24, 0x3f);
            _timings.Add(TimingType.tRDWR_dd, timing);


            timing = new Timing(4, 86, 11, 0x4014, 0, 0x7f);
            _timings.Add(TimingType.tWRRD_sg, timing);

            timing = new Timing(4, 54, 11, 0x4014, 8, 0x3f);
            _timings.Add(TimingType.tWRRD_dg, timing);

            timing = new Timing(4, 54, 11, 0x4014, 16, 0x3f);
            _timings.Add(TimingType.tWRRD_dr, timing);

            timing = new Timing(4, 54, 11, 0x4014, 24, 0x3f);
            _timings.Add(TimingType.tWRRD_dd, timing);


            timing = new Timing(4, 54, 12, 0x4018, 0, 0x3f);
            _timings.Add(TimingType.tWRWR_sg, timing);

            timing = new Timing(4, 54, 12, 0x4018, 8, 0x3f);
            _timings.Add(TimingType.tWRWR_dg, timing);

            timing = new Timing(4, 54, 12, 0x4018, 16, 0x3f);
            _timings.Add(TimingType.tWRWR_dr, timing);

            timing = new Timing(4, 54, 12, 0x4018, 24, 0x3f);
            _timings.Add(TimingType.tWRWR_dd, timing);


            timing = new Timing(4, 15, 17, 0x4008, 0, 0xf);
            _timings.Add(TimingType.tCKE, timing);

            initialDefValue();
        }

        private bool isSupportOC()
        {
            uint eax;
            // Support depends on bit 3 (value 8) of the dword at offset 0xe4, and a failed read
            // counts as unsupported.
            var b = Ring0.ReadPciConfigDword(Ring0.GetPciAddress(0, 0, 0), 0xe4, out eax);
            if (b && (eax & 8) > 0) return true;

            return false;
        }

        private void initialDefValue()
        {
            _timingsValue = new Dictionary<TimingType, uint>();
            foreach (var key in _timings.Keys)
            {
                var timing = _timings[key];

                uint eax;
                // The register is read once per timing, even when several timings share it. A
                // failed read leaves that timing out of _timingsValue, though it may still get a
                // default below.
                var b = Ring0.getOverclockingMailbox(0x1e, timing.Register, 0, out eax);
                if (b)
                {
                    eax = (eax >> timing.ShiftRight) & timing.AndMask;
                    _timingsValue.Add(key, eax);
                }
            }

            var sysInfos = SMBIOS.Instance.SystemInfos;
            // Copying first means a timing with no SMBIOS entry defaults to the value read at
            // startup.
            _timingsDefault = new Dictionary<TimingType, uint>(_timingsValue);
            foreach (var key in _timings.Keys)
            {
                var  sysInfoMode = timingTypeToSysInfoMode(key);
                if (sysInfos.ContainsKey(sysInfoMode))
                {
                    // The indexer adds or replaces, so a timing whose hardware read failed can
                    // still have a default.
                    _timingsDefault[key] = (uint)sysInfos[sysInfoMode].Default;
                }
            }
        }

        /// <summary>
        /// Maps by enum member name, so every TimingType placed in _timings needs a SystemInfoMode
        /// member of the same name. Otherwise Enum.Parse throws ArgumentException, which aborts the
        /// constructor.
        /// </summary>
        private SMBIOS.SystemInfoMode timingTypeToSysInfoMode(TimingType timingType)
        {
            return (SMBIOS.SystemInfoMode)Enum.Parse(typeof(SMBIOS.SystemInfoMode), timingType.ToString());
        }

        /// <summary>
        /// Min and Max bound what SetTiming accepts. Register selects the mailbox register, and
        /// ShiftRight and AndMask locate the field within its value.
        /// </summary>
        private struct Timing
        {
            public uint Min;
            public uint Max;
            public byte Register;

            public ushort Offset;
            public byte ShiftRight;
            public uint AndMask;

            public Timing(uint min, uint max, byte register, ushort offset, byte shiftRight, uint andMask)
            {
                Min = min;
                Max = max;
                Register = register;

                Offset = offset;
                ShiftRight = shiftRight;
                AndMask = andMask;
            }
        }

        //********************  for implementation of IProfile.cs  ******************** //

        public ELeetXSetting.ProfileType ProfileType
        { 
            // The first read fills in the type name and an empty condition list, so callers always
            // see a named profile type.
            get
            {
                if (_profileType.Type == null)
                {
                    _profileType.Type = "E499Memory";
                    _profileType.Conditions = new System.Collections.Generic.List<string>();
                }

                return _profileType;
            }
        }

        /// <summary>
        /// Each entry must have the form name=value. An entry without '=' throws
        /// IndexOutOfRangeException, a repeated name throws from Dictionary.Add, and a non-numeric
        /// value throws from uint.Parse. Names not in _timings are ignored. Loading only stores
        /// values for ValueType.Profile and writes nothing to hardware.
        /// </summary>
        public void Load(System.Collections.Generic.List<string> profile)
        {
            var dic = new Dictionary<string, string>();
            foreach (var item in profile)
            {
                var strings = item.Split(new char[] { '=' });
                dic.Add(strings[0], strings[1]);
            }

            // Replaced on every Load, so a timing missing from the new profile loses any earlier
            // profile value.
            _timingsProfile = new Dictionary<TimingType, uint>();
            foreach(var key in _timings.Keys)
            {
                if (dic.ContainsKey(key.ToString()))
                {
                    _timingsProfile.Add(key, uint.Parse(dic[key.ToString()]));
                }
            }
        }

        /// <summary>
        /// Emits entries like "tRFC=560" in _timings order, skipping timings that have no current
        /// value.
        /// </summary>
        public void Save(out System.Collections.Generic.List<string> profile)
        {
            profile = new System.Collections.Generic.List<string>();
            
            string item;
            foreach(var key in _timings.Keys)
            {
                if (!_timingsValue.ContainsKey(key)) continue;
                item = key.ToString() + "=" + _timingsValue[key].ToString();
                profile.Add(item);
            }
        }


        //********************  for implementation of IMemoryCtrl.cs  ******************** //

        public bool IsSupportOC { get { return _isSupportOC; } }

        public List<TimingType> GetTimings()
        {
            return new List<TimingType>(_timings.Keys);
        }

        /// <summary>
        /// Returns false with value 0 when the chosen set is null or lacks the timing, as with
        /// ValueType.Profile before any Load.
        /// </summary>
        public bool GetTimingValue(TimingType type, ValueType valueType, out uint value)
        {
            switch(valueType)
            {
                case ValueType.Default:
                    if(_timingsDefault != null && _timingsDefault.ContainsKey(type))
                    {
                        value = _timingsDefault[type];
                        return true;
                    }
                    break;
                case ValueType.Profile:
                    if(_timingsProfile != null && _timingsProfile.ContainsKey(type))
                    {
                        value = _timingsProfile[type];
                        return true;
                    }
                    break;
                case ValueType.Current:
                    if(_timingsValue != null && _timingsValue.ContainsKey(type))
                    {
                        value = _timingsValue[type];
                        return true;
                    }
                    break;
            }

            value = 0;
            return false;
        }

        public bool GetTimingRange(TimingType type, out uint min, out uint max)
        {
            if(_timings.ContainsKey(type))
            {
                min = _timings[type].Min;
                max = _timings[type].Max;
                return true;
            }

            min = max = 0;
            return false;
        }

        /// <summary>
        /// Does a read-modify-write of the shared register. Example for tRAS (shift 8, mask 0x7f):
        /// reading 0x2A10 gives a current value of 42. Setting 40 clears bits 8-14, leaving 0x0010,
        /// then ORs in 0x2800, so 0x2810 is written and the low field is untouched.
        /// </summary>
        public bool SetTiming(TimingType type, uint value)
        {
            if (_timings.ContainsKey(type))
            {
                var timing = _timings[type];
                if (value < timing.Min || value > timing.Max)
                    return false;

                uint eax;
                var b = Ring0.getOverclockingMailbox(0x1e, timing.Register, 0, out eax);
                if (b)
                {
                    uint v = (eax >> timing.ShiftRight) & timing.AndMask;
                    // An equal value skips the write and still reports success.
                    if (value == v)
                        return true;

                    v = (eax & ~(timing.AndMask << timing.ShiftRight)) | (value << timing.ShiftRight);

                    b = Ring0.setOverclockingMailbox(0x1f, timing.Register, 0, v);
                    if (b)
                    {
                        // The cached value changes only after the write succeeds, so a failed
                        // write leaves it as it was. Out-of-range values have already returned
                        // false before any hardware access.
                        _timingsValue[type] = value;
                        return true;
                    }
                }
            }

            return false;
        }

    }
}
