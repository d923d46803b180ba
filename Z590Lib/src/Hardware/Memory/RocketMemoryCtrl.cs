/*
 * Reads, limits and writes the adjustable DRAM timings through the overclocking mailbox, and
 * stores them in profiles. The constructor first checks an overclocking capability bit in PCI
 * configuration space. Only if it is set does it fill the timing table with each timing's allowed
 * range and bit field; initialDefValue then caches current values read with mailbox command 0x1E
 * and builds defaults from them and SMBIOS. SetTiming checks the range, rewrites the field with
 * command 0x1F and updates the cache. Load turns key=value lines into SetTiming calls, and Save
 * writes the cache back in that form.
 */
using MyNetLibrary;
using MyNetLibrary.WinRing0;

using System.Collections.Generic;
using System;

using ValueType = Z590Lib.Hardware.CPU.ValueType;
using Z590Lib.Hardware.CPU;

namespace Z590Lib.Hardware.Memory
{
    internal class RocketMemoryCtrl : IMemoryCtrl, Models.IProfile
    {
        #region 구조체

        /// <summary>
        /// Min and Max bound the values SetTiming accepts. Register is the mailbox parameter for
        /// both read and write, and ShiftRight with AndMask locate the field within the 32-bit
        /// mailbox data, so several timings can share one register.
        /// </summary>
        private struct Timing
        {
            public UInt32 Min;
            public UInt32 Max;
            public byte Register;
            public UInt16 Offset;
            public byte ShiftRight;
            public UInt32 AndMask;

            public Timing(UInt32 min, UInt32 max, byte register, UInt16 offset, byte shiftRight, UInt32 andMask)
            {
                Min = min;
                Max = max;
                Register = register;
                Offset = offset;
                ShiftRight = shiftRight;
                AndMask = andMask;
            }
        }

        #endregion

        #region 멤버변수

        private Dictionary<TimingType, Timing> _timings;

        /// <summary>
        /// _timingsValue caches the last value read or written per timing; _timingsDefault starts
        /// as a copy and takes SMBIOS defaults where present. Both stay null when OC is
        /// unsupported.
        /// </summary>
        private Dictionary<TimingType, UInt32> _timingsDefault;
        private Dictionary<TimingType, UInt32> _timingsValue;

        private Models.ProfileSetting.ProfileType _profileType;

        private readonly bool _isSupportOC;

        #endregion

        #region 생성자

        public RocketMemoryCtrl()
        {
            _timings = new Dictionary<TimingType, Timing>();

            _isSupportOC = isSupportOC();

            // Without OC support the table stays empty and both caches stay null, so GetTimings
            // returns an empty list and every other lookup returns false.
            if (!_isSupportOC) return;

            // tREFI and tRFC share register 0x01: tREFI takes bits 0-15 and tRFC takes bits 16-25.
            Timing timing = new Timing(0x820, 0xFDE8, 0x01, 0x423C, 0, 0xFFFF);
            _timings.Add(TimingType.tREFI, timing);

            timing = new Timing(0x5A, 0x3FC, 0x01, 0x423C, 16, 0x3FF);
            _timings.Add(TimingType.tRFC, timing);

            timing = new Timing(0x08, 0x3B, 0x05, 0x4000, 0, 0x3F);
            _timings.Add(TimingType.tRP, timing);

            timing = new Timing(0x1C, 0x5A, 0x05, 0x4000, 9, 0x7F);
            _timings.Add(TimingType.tRAS, timing);

            timing = new Timing(0x10, 0x58, 0x06, 0x4004, 0, 0x7F);
            _timings.Add(TimingType.tFAW, timing);

            timing = new Timing(0x04, 0x16, 0x06, 0x4004, 8, 0x1F);
            _timings.Add(TimingType.tRRD_sg, timing);

            timing = new Timing(0x04, 0x16, 0x06, 0x4004, 13, 0x1F);
            _timings.Add(TimingType.tRRD_dg, timing);

            timing = new Timing(0x04, 0x36, 0x07, 0x400C, 0, 0x3F);
            // The four tRDRD timings each take a 6-bit field of register 0x07 at shifts 0, 8, 16
            // and 24. Registers 0x08 to 0x0A follow the same layout, except for the wider tWRRD_sg
            // and tWRRD_dg fields.
            _timings.Add(TimingType.tRDRD_sg, timing);

            timing = new Timing(0x04, 0x36, 0x07, 0x400C, 8, 0x3F);
            _timings.Add(TimingType.tRDRD_dg, timing);

            timing = new Timing(0x04, 0x36, 0x07, 0x400C, 16, 0x3F);
            _timings.Add(TimingType.tRDRD_dr, timing);

            timing = new Timing(0x04, 0x36, 0x07, 0x400C, 24, 0x3F);
            _timings.Add(TimingType.tRDRD_dd, timing);

            timing = new Timing(0x04, 0x36, 0x08, 0x4010, 0, 0x3F);
            _timings.Add(TimingType.tRDWR_sg, timing);

            timing = new Timing(0x04, 0x36, 0x08, 0x4010, 8, 0x3F);
            _timings.Add(TimingType.tRDWR_dg, timing);

            timing = new Timing(0x04, 0x36, 0x08, 0x4010, 16, 0x3F);
            _timings.Add(TimingType.tRDWR_dr, timing);

            timing = new Timing(0x04, 0x36, 0x08, 0x4010, 24, 0x3F);
            _timings.Add(TimingType.tRDWR_dd, timing);

            timing = new Timing(0x04, 0x91, 0x09, 0x4014, 0, 0xFF);
            _timings.Add(TimingType.tWRRD_sg, timing);

            timing = new Timing(0x04, 0x41, 0x09, 0x4014, 8, 0x7F);
            _timings.Add(TimingType.tWRRD_dg, timing);

            timing = new Timing(0x04, 0x36, 0x09, 0x4014, 16, 0x3F);
            _timings.Add(TimingType.tWRRD_dr, timing);

            timing = new Timing(0x04, 0x36, 0x09, 0x4014, 24, 0x3F);
            _timings.Add(TimingType.tWRRD_dd, timing);

            timing = new Timing(0x04, 0x36, 0x0A, 0x4018, 0, 0x3F);
            _timings.Add(TimingType.tWRWR_sg, timing);

            timing = new Timing(0x04, 0x36, 0x0A, 0x4018, 8, 0x3F);
            _timings.Add(TimingType.tWRWR_dg, timing);

            timing = new Timing(0x04, 0x36, 0x0A, 0x4018, 16, 0x3F);
            _timings.Add(TimingType.tWRWR_dr, timing);

            timing = new Timing(0x04, 0x36, 0x0A, 0x4018, 24, 0x3F);
            _timings.Add(TimingType.tWRWR_dd, timing);

            timing = new Timing(0x04, 0x10, 0x0D, 0x4050, 0, 0x1F);
            _timings.Add(TimingType.tCKE, timing);

            // Runs last, after every timing is in _timings, because it iterates that table.
            initialDefValue();
        }
        
        #endregion

        #region 함수

        /// <summary>
        /// OC 지원 여부를 반환하는 함수
        /// </summary>
        /// <returns> OC 지원 여부 </returns>
        private bool isSupportOC()
        {
            UInt32 overclocking;
            // Reads the dword at offset 0xE4 of bus 0, device 0, function 0; OC counts as
            // supported only when the read succeeds and bit 3 is set.
            if (Ring0.ReadPciConfigDword(Ring0.GetPciAddress(0, 0, 0), 0xE4, out overclocking))
            {
                if ((overclocking & 0x00000008) > 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 타이밍들의 기본값을 설정하는 함수
        /// </summary>
        private void initialDefValue()
        {
            _timingsValue = new Dictionary<TimingType, UInt32>();

            foreach (TimingType type in _timings.Keys)
            {
                Timing timing = _timings[type];

                UInt32 data;
                // A failed mailbox read leaves that timing out of the cache, so GetTimingValue
                // returns false for it and Save skips it.
                if (Ring0.getOverclockingMailbox(0x1E, timing.Register, 0x00, out data))
                {
                    data = (data >> timing.ShiftRight) & timing.AndMask;
                    _timingsValue.Add(type, data);
                }
            }


            // SMBIOS 타이밍 정보로 변경될 가능성에 대비해서 타이밍별 SMBIOS 모드 정보를 저장해 놓음.
            Dictionary<SMBIOS.SystemInfoMode, SMBIOS.InfoStruct> systemInfos = SMBIOS.Instance.SystemInfos;

            // The copy is taken after the cache is complete, so defaults begin equal to the values
            // read at startup.
            _timingsDefault = new Dictionary<TimingType, UInt32>(_timingsValue);

            foreach (TimingType type in _timings.Keys)
            {
                SMBIOS.SystemInfoMode mode = timingTypeToSysInfoMode(type);
                if (systemInfos.ContainsKey(mode))
                {
                    // The SMBIOS default replaces the startup value when a matching mode exists;
                    // the indexer can also add a key for a timing whose mailbox read failed.
                    _timingsDefault[type] = (UInt32)systemInfos[mode].Default;
                }
            }
        }

        /// <summary>
        /// 타이밍 타입을 SMBIOS 시스템 정보 모드로 변환해서 반환하는 함수
        /// </summary>
        /// <param name="timingType"> 시스템 정보 모드로 변환할 타이밍 타입 </param>
        /// <returns></returns>
        private SMBIOS.SystemInfoMode timingTypeToSysInfoMode(TimingType timingType)
        {
            // Maps by name, so each TimingType name must also be a SystemInfoMode member, or
            // Enum.Parse throws ArgumentException.
            return (SMBIOS.SystemInfoMode)Enum.Parse(typeof(SMBIOS.SystemInfoMode), timingType.ToString());
        }
        #endregion

        #region IProfile Member

        public Models.ProfileSetting.ProfileType ProfileType
        {
            get
            {
                // Filled in on first access, while Type is still null, with the type tag and an
                // empty condition list.
                if (_profileType.Type == null)
                {
                    _profileType.Type = "RocketMemory";

                    _profileType.Conditions = new List<string>();
                }
                return _profileType;
            }
        }

        public void Load(System.Collections.Generic.List<string> profile)
        {
            Dictionary<string, string> profiles = new Dictionary<string, string>();
            foreach (string item in profile)
            {
                // Each line must be key=value. A line without '=' throws IndexOutOfRangeException
                // on strs[1], and a repeated key throws in Dictionary.Add. Text after a second '='
                // is dropped.
                string[] strs = item.Split(new char[] { '=' });

                profiles.Add(strs[0], strs[1]);
            }

            foreach (TimingType item in _timings.Keys)
            {
                if (profiles.ContainsKey(item.ToString()))
                {
                    // UInt32.Parse throws on a non-numeric value. SetTiming rejects values outside
                    // the timing's range and that result is ignored here, as are keys that name no
                    // timing.
                    SetTiming(item, UInt32.Parse(profiles[item.ToString()]));
                }
            }
        }

        public void Save(out System.Collections.Generic.List<string> profile)
        {
            profile = new List<string>();

            string str;
            // One line per timing that has a current value, such as "tRFC=280", in the format
            // Load reads back.
            foreach (TimingType item in _timings.Keys)
            {
                if (!_timingsValue.ContainsKey(item)) continue;
                str = item.ToString() + "=" + _timingsValue[item].ToString();
                profile.Add(str);
            }
        }

        #endregion

        #region IMemoryCtrl Member

        public bool IsSupportOC
        {
            get
            {
                return _isSupportOC;
            }
        }

        public List<TimingType> GetTimings()
        {
            return new List<TimingType>(_timings.Keys);
        }

        public bool GetTimingValue(TimingType type, ValueType valueType, out uint value)
        {
            switch (valueType)
            {
                case ValueType.Current:
                    // The null checks cover the case where OC is unsupported and the caches were
                    // never built.
                    if (_timingsValue != null && _timingsValue.ContainsKey(type))
                    {
                        value = _timingsValue[type];
                        return true;
                    }
                    break;
                case ValueType.Default:
                    if (_timingsDefault != null && _timingsDefault.ContainsKey(type))
                    {
                        value = _timingsDefault[type];
                        return true;
                    }
                    break;
            }

            value = 0;
            return false;
        }

        /// <summary>
        /// 지정한 타이밍 값의 범위를 반환하는 함수
        /// </summary>
        /// <param name="type"> 타이밍 타입 </param>
        /// <param name="min"> 타이밍 최소값 </param>
        /// <param name="max"> 타이밍 최대값 </param>
        /// <returns> 지정한 타이밍 값의 범위를 반환했으면 true, 그렇지 못했으면 false </returns>
        public bool GetTimingRange(TimingType type, out UInt32 min, out UInt32 max)
        {
            // Ranges come from the constructor table and do not need a successful mailbox read.
            if (_timings.ContainsKey(type))
            {
                min = _timings[type].Min;
                max = _timings[type].Max;
                return true;
            }

            min = 0;
            max = 0;

            return false;
        }

        /// <summary>
        /// 지정한 타이밍을 지정한 값으로 설정하는 함수
        /// </summary>
        /// <param name="type"> 타이밍 타입 </param>
        /// <param name="value"> 설정할 값 </param>
        /// <returns> 타이밍 설정에 성공했으면 true, 그렇지 못했으면 false </returns>
        public bool SetTiming(TimingType type, UInt32 value)
        {
            if (_timings.ContainsKey(type))
            {
                Timing timing = _timings[type];

                // The value is not masked before it is shifted in, so this range check is what
                // keeps it inside its field; every Max in the table fits its AndMask.
                if (value < timing.Min || value > timing.Max)
                {
                    return false;
                }

                UInt32 data;
                if (Ring0.getOverclockingMailbox(0x1E, timing.Register, 0x00, out data))
                {
                    UInt32 old = (data >> timing.ShiftRight) & timing.AndMask;
                    if (value == old)
                    {
                        return true;
                    }

                    // Clears only this timing's bits and ORs the new value in, keeping the
                    // neighbouring fields of the register. For tRFC (shift 16, mask 0x3FF) with
                    // data 0x01180C30, setting 300 (0x12C) gives 0x00000C30 | 0x012C0000 =
                    // 0x012C0C30.
                    data = (data & ~(timing.AndMask << timing.ShiftRight)) | (value << timing.ShiftRight);

                    if (Ring0.setOverclockingMailbox(0x1F, timing.Register, 0x00, data))
                    {
                        // The cache is updated only after the write succeeds, so a failed write
                        // leaves Save and GetTimingValue reporting the previous value.
                        _timingsValue[type] = value;

                        return true;
                    }
                }
            }

            return false;
        }
        #endregion
    }
}
