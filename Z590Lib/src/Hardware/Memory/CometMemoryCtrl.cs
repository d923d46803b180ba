/*
 * Exposes a fixed table of memory timings that are read and changed through overclocking mailbox
 * registers, and converts their values to and from profile strings. The constructor first checks a
 * PCI config bit. Only when that bit is set does it fill the timing table and call
 * initialDefValue, which reads each timing's current field and builds its defaults. After that,
 * everything works through the table: GetTimingRange reports bounds, SetTiming does a
 * read-modify-write of one bit field and updates the cached current value, and Load and Save turn
 * that cache into and out of name=value strings.
 */
using MyNetLibrary;
using System.Collections.Generic;
using Z590Lib.Hardware.CPU;
using Z590Lib.Models;

namespace Z590Lib.Hardware.Memory {
  class CometMemoryCtrl : IMemoryCtrl, IProfile {

    /// <summary>
    /// Holds each timing's bounds plus the register, shift and mask that locate its field. It stays
    /// empty when overclocking is unsupported, so every loop over its keys does nothing.
    /// </summary>
    private Dictionary<TimingType, Timing> _timings;
    /// <summary>
    /// Defaults start as a copy of the values read, and an SMBIOS default replaces any timing that
    /// has a same-named SMBIOS entry. The field is null when unsupported.
    /// </summary>
    private Dictionary<TimingType, uint> _timingsDefault;
    /// <summary>
    /// The last value read or successfully written, per timing. A timing whose read failed has no
    /// entry, and the field is null when unsupported.
    /// </summary>
    private Dictionary<TimingType, uint> _timingsValue;
    private Models.ProfileSetting.ProfileType _profileType;
    private readonly bool _isSupportOC;
    public CometMemoryCtrl() {
      _timings = new Dictionary<TimingType, Timing>();
      _isSupportOC = isSupportOC();
      if (!_isSupportOC) {
        return;
      }
      Timing timing;
      // Arguments are min, max, register, offset, shift and mask. Every Max here fits within its
      // mask, so a range-checked value cannot spill into a neighbouring field of the same
      // register, such as the four fields of register 0x09 at shifts 0, 8, 16 and 24.
      timing = new Timing(2000, 65535, 0x01, 0x423c, 0, 0xffff);
      _timings.Add(TimingType.tREFI, timing);
      timing = new Timing(90, 1020, 0x01, 0x423c, 16, 0x3ff);
      _timings.Add(TimingType.tRFC, timing);
      timing = new Timing(8, 63, 0x07, 0x4000, 0, 0x3f);
      _timings.Add(TimingType.tRP, timing);
      timing = new Timing(28, 64, 0x07, 0x4000, 8, 0x7f);
      _timings.Add(TimingType.tRAS, timing);
      timing = new Timing(16, 63, 0x08, 0x4004, 0, 0x3f);
      _timings.Add(TimingType.tFAW, timing);
      timing = new Timing(4, 15, 0x08, 0x4004, 8, 0xf);
      _timings.Add(TimingType.tRRD_sg, timing);
      timing = new Timing(4, 15, 0x08, 0x4004, 12, 0xf);
      _timings.Add(TimingType.tRRD_dg, timing);
      timing = new Timing(4, 54, 0x09, 0x400c, 0, 0x3f);
      _timings.Add(TimingType.tRDRD_sg, timing);
      timing = new Timing(4, 54, 0x09, 0x400c, 8, 0x3f);
      _timings.Add(TimingType.tRDRD_dg, timing);
      timing = new Timing(4, 54, 0x09, 0x400c, 16, 0x3f);
      _timings.Add(TimingType.tRDRD_dr, timing);
      timing = new Timing(4, 54, 0x09, 0x400c, 24, 0x3f);
      _timings.Add(TimingType.tRDRD_dd, timing);
      timing = new Timing(4, 54, 0x0a, 0x4010, 0, 0x3f);
      _timings.Add(TimingType.tRDWR_sg, timing);
      timing = new Timing(4, 54, 0x0a, 0x4010, 8, 0x3f);
      _timings.Add(TimingType.tRDWR_dg, timing);
      timing = new Timing(4, 54, 0x0a, 0x4010, 16, 0x3f);
      _timings.Add(TimingType.tRDWR_dr, timing);
      timing = new Timing(4, 54, 0x0a, 0x4010, 24, 0x3f);
      _timings.Add(TimingType.tRDWR_dd, timing);
      timing = new Timing(4, 86, 0x0b, 0x4014, 0, 0x7f);
      _timings.Add(TimingType.tWRRD_sg, timing);
      timing = new Timing(4, 54, 0x0b, 0x4014, 8, 0x3f);
      _timings.Add(TimingType.tWRRD_dg, timing);
      timing = new Timing(4, 54, 0x0b, 0x4014, 16, 0x3f);
      _timings.Add(TimingType.tWRRD_dr, timing);
      timing = new Timing(4, 54, 0x0b, 0x4014, 24, 0x3f);
      _timings.Add(TimingType.tWRRD_dd, timing);
      timing = new Timing(4, 54, 0x0c, 0x4018, 0, 0x3f);
      _timings.Add(TimingType.tWRWR_sg, timing);
      timing = new Timing(4, 54, 0x0c, 0x4018, 8, 0x3f);
      _timings.Add(TimingType.tWRWR_dg, timing);
      timing = new Timing(4, 54, 0x0c, 0x4018, 16, 0x3f);
      _timings.Add(TimingType.tWRWR_dr, timing);
      timing = new Timing(4, 54, 0x0c, 0x4018, 24, 0x3f);
      _timings.Add(TimingType.tWRWR_dd, timing);
      timing = new Timing(4, 15, 0x11, 0x4008, 0, 0xf);
      _timings.Add(TimingType.tCKE, timing);
      initialDefValue();
    }


    private bool isSupportOC() {
      uint edx;
      // Reads the dword at offset 0xe4 of bus 0, device 0, function 0. A failed read counts as
      // unsupported.
      if (MyNetLibrary.WinRing0.Ring0.ReadPciConfigDword(MyNetLibrary.WinRing0.Ring0.GetPciAddress(0, 0, 0), 0xe4, out edx)) {
        if ((edx & (1 << 3)) > 0) {
          return true;
        }
      }
      return false;
    }

    private void initialDefValue() {
      _timingsValue = new Dictionary<TimingType, uint>();
      foreach (var type in _timings.Keys) {
        var timing = _timings[type];
        uint eax;
        // The field is isolated as (eax >> ShiftRight) & AndMask. If the read fails, the timing
        // gets no current value.
        if (MyNetLibrary.WinRing0.Ring0.getOverclockingMailbox(0x1e, timing.Register, 0, out eax)) {
          eax = (eax >> timing.ShiftRight) & timing.AndMask;
          _timingsValue.Add(type, eax);
        }
      }
      var defs = SMBIOS.Instance.SystemInfos;
      // Because of this copy, a timing with no matching SMBIOS entry reports its current value as
      // its default.
      _timingsDefault = new Dictionary<TimingType, uint>(_timingsValue);
      TimingType timingType;
      foreach (var key in _timings.Keys) {
        timingType = key;
        SMBIOS.SystemInfoMode sysInfoMode = timingTypeToSysInfoMode(timingType);
        if (defs.ContainsKey(sysInfoMode)) {
          _timingsDefault[timingType] = (uint)defs[sysInfoMode].Default;
        }
      }
    }

    private SMBIOS.SystemInfoMode timingTypeToSysInfoMode(TimingType timingType) {
      // Maps by member name, so every TimingType in the table needs a SystemInfoMode member with
      // the same name, or Enum.Parse throws ArgumentException.
      return (SMBIOS.SystemInfoMode)System.Enum.Parse(typeof(SMBIOS.SystemInfoMode), timingType.ToString());
    }

    public ProfileSetting.ProfileType ProfileType {
      get {
        if (_profileType.Type == null) {
          _profileType.Type = "CometMemory";
          _profileType.Conditions = new List<string>();
        }
        return _profileType;
      }
    }

    /// <summary>
    /// Each entry must have the form name=value. A repeated name makes Dictionary.Add throw, and an
    /// entry without '=' fails at strs[1]. Names that are not in the table are ignored.
    /// </summary>
    public void Load(List<string> profile) {
      var dict = new Dictionary<string, string>();
      foreach (string val in profile) {
        var strs = val.Split('=');
        dict.Add(strs[0], strs[1]);
      }
      foreach (var timingType in _timings.Keys) {
        if (dict.ContainsKey(timingType.ToString())) {
          // Routing through SetTiming drops out-of-range values without error. uint.Parse throws
          // on non-numeric text.
          SetTiming(timingType, uint.Parse(dict[timingType.ToString()]));
        }

      }
    }

    public void Save(out List<string> profile) {
      profile = new List<string>();
      string value;
      foreach (var timingType in _timings.Keys) {
        // Timings without a current value are left out.
        if (!_timingsValue.ContainsKey(timingType)) continue;
        value = timingType.ToString() + "=" + _timingsValue[timingType].ToString();
        profile.Add(value);
      }
    }

    public bool IsSupportOC => _isSupportOC;


    public List<TimingType> GetTimings() {
      return new List<TimingType>(_timings.Keys);
    }

    /// <summary>
    /// Only Current and Default are answered. Any other ValueType, or a timing with no entry, gives
    /// false with value 0.
    /// </summary>
    public bool GetTimingValue(TimingType type, ValueType valueType, out uint value) {
      switch (valueType) {
        case ValueType.Current:
          if (_timingsValue != null && _timingsValue.ContainsKey(type)) {
            value = _timingsValue[type];
            return true;
          }
          break;
        case ValueType.Default:
          if (_timingsDefault != null && _timingsDefault.ContainsKey(type)) {
            value = _timingsDefault[type];
            return true;
          }
          break;
      }
      value = 0;
      return false;
    }

    public bool GetTimingRange(TimingType type, out uint min, out uint max) {
      if (_timings.ContainsKey(type)) {
        min = _timings[type].Min;
        max = _timings[type].Max;
        return true;
      }
      min = 0;
      max = 0;
      return false;
    }

    public bool SetTiming(TimingType type, uint value) {
      if (_timings.ContainsKey(type)) {
        var timing = _timings[type];
        // The range is checked before the mailbox is touched.
        if (value < timing.Min || value > timing.Max) {
          return false;
        }
        uint eax;
        if (MyNetLibrary.WinRing0.Ring0.getOverclockingMailbox(0x1e, timing.Register, 0, out eax)) {
          uint old = (eax >> timing.ShiftRight) & timing.AndMask;
          // An unchanged field skips the write but still reports success.
          if (value == old) {
            return true;
          }
          // Clears only this field and ORs in the new value, keeping the other timings in the
          // register. Example for tRAS (shift 8, mask 0x7f) with eax 0x1C08 and value 32: 0x1C08 &
          // ~0x7F00 = 0x0008, then | 0x2000 gives 0x2008.
          old = (eax & ~(timing.AndMask << timing.ShiftRight)) | (value << timing.ShiftRight);
          if (MyNetLibrary.WinRing0.Ring0.setOverclockingMailbox(0x1f, timing.Register, 0, old)) {
            // The cache changes only after a successful write.
            _timingsValue[type] = value;
            return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Says where one timing lives: its allowed range, and the register, shift and mask used to
    /// extract and replace its bit field.
    /// </summary>
    struct Timing {
      public uint Min;
      public uint Max;
      // Mailbox
      public byte Register;
      public ushort Offset;
      public byte ShiftRight;
      public uint AndMask;
      public Timing(uint min, uint max, byte register, ushort offset, byte shiftRight, uint andMask) {
        Min = min;
        Max = max;
        Register = register;
        Offset = offset;
        ShiftRight = shiftRight;
        AndMask = andMask;
      }
    }
  }
}
