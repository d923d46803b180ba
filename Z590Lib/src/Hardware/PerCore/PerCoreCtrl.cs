/*
 * Reads and writes per-core CPU ratios and voltages through the overclocking mailbox and
 * model-specific registers, and converts them to and from profile strings. The constructor caches
 * ranges from the supplied CPU object, then calls checkPerCore, which compares the values read
 * back to decide whether per-core mode is in use. Reads hold the mailbox mutex and query one
 * thread per core by affinity mask. Writes retry getting the mutex and the whole per-thread pass
 * up to three times. SetProfile stores parsed lists, which the getters return for
 * ValueType.Profile.
 */
using MyNetLibrary;
using System;
using System.Collections.Generic;
using Z590Lib.Hardware.CPU;
using ValueType = Z590Lib.Hardware.CPU.ValueType;

namespace Z590Lib.Hardware.PerCore {

  public class PerCoreCtrl : IPerCoreCtrl {

    ISupportCPU _cpu;
    SMBIOS _smbios;

    public PerCoreCtrl(ISupportCPU supportCPU) {
      _cpu = supportCPU;
      _smbios = SMBIOS.Instance;
      // Must be set before checkPerCore runs, because that method reads it.
      this.IsSupportVcore = _smbios.SystemInfos.ContainsKey(SMBIOS.SystemInfoMode.VcoreMode);
      initialRatioRange();
      initialVoltageRange();
      this.IsPerCore = checkPerCore();
    }

    public bool IsSupportVcore { get; private set; }

    public bool IsPerCore { get; set; }

    #region IsPerCore

    public const string PERCORE = "PerCore";
    const string VCORES = "Vcores";
    const string RING = "Ring";
    /// <summary>
    /// Both profile lists stay null until SetProfile fills them, so the Profile branches of the
    /// getters need SetProfile to have run first; the List copy constructor throws on null.
    /// </summary>
    private List<int> _profilePerCores;
    private List<CoreVoltage> _profileVcores;

    private bool checkPerCore() {
      // With no SMBIOS Vcore entry and the first voltage control in override mode, per-core mode
      // is reported as off.
      if (!IsSupportVcore && _cpu.VoltageControls[0].IsOverride) {
        return false;
      }
      List<int> ratios;
      List<CoreVoltage> cvs;
      // Any mismatch among the ratios reported by the CPU object also means not per-core.
      if (_cpu.GetCoreRatios(out ratios)) {
        int firstRatio = ratios[0];
        for (int i = 1; i < ratios.Count; i++) {
          if (firstRatio != ratios[i]) {
            return false;
          }
        }
      }
      // Per-core is in use when the mailbox ratios differ, or any core has override set or a
      // target or offset different from the first core. If either read fails, the method returns
      // false.
      if (GetPerCoreRatios(out ratios) && GetPerCoreVoltages(out cvs)) {
        int firstRatio = ratios[0];
        for (int i = 1; i < ratios.Count; i++) {
          if (firstRatio != ratios[i]) {
            return true;
          }
        }
        CoreVoltage firstVol = cvs[0];
        if (firstVol.IsOverride) {
          return true;
        }
        for (int i = 0; i < cvs.Count; i++) {
          if (cvs[i].IsOverride) {
            return true;
          }
          if (firstVol.TargetVol != cvs[i].TargetVol) {
            return true;
          }
          if (firstVol.OffsetVol != cvs[i].OffsetVol) {
            return true;
          }
        }
      }
      return false;
    }

    #endregion

    #region Core & Ring Ratio Control

    public int[] CoreRange { get; private set; }
    public int[] RingRange { get; private set; }
    private void initialRatioRange() {
      this.CoreRange = _cpu.CoreRatioRange;
      this.RingRange = _cpu.MeshRatioRange;
    }

    /// <summary>
    /// Succeeds only when the list has exactly CoreCount entries. The Current path ignores
    /// updatePerCoreRatios' own result, so a partial read fails on this count check instead.
    /// </summary>
    public bool GetPerCoreRatios(out List<int> ratios, ValueType valueType = ValueType.Current) {
      ratios = new List<int>();
      switch (valueType) {
        case ValueType.Profile:
          ratios = new List<int>(_profilePerCores);
          break;
        case ValueType.Current:
          updatePerCoreRatios(out ratios);
          break;
        case ValueType.Default:
        default:
          // Default, and any value not listed above, is passed to the CPU object unchanged.
          _cpu.GetCoreRatios(out ratios, valueType);
          break;
      }
      if (ratios.Count != _cpu.CoreCount) {
        return false;
      }
      return true;
    }

    private bool updatePerCoreRatios(out List<int> ratios) {
      ratios = new List<int>();
      bool ret = false;
      // If the mutex is not obtained, the list comes back empty. After this point the mutex is
      // released on every path.
      if (!MyNetLibrary.WinRing0.Ring0.WaitOcMailboxMutex(1000)) {
        return ret;
      }
      ulong threadAffinity;
      var cpuids = _cpu.CPUIDs;
      ret = true;
      for (int i = 0; i < cpuids.Length; i++) {
        // Only the first thread of each core is queried, giving one ratio per core from the low
        // byte of the reply.
        threadAffinity = 1ul << cpuids[i][0].Thread;
        uint eax;
        if (MyNetLibrary.WinRing0.Ring0.getOverclockingMailboxTx(0x1c, 0x0, 0x00, out eax, threadAffinity)) {
          int raito = (int)eax & 0xff;
          ratios.Add(raito);
        }
        else {
          ret = false;
          break;
        }
      }
      MyNetLibrary.WinRing0.Ring0.ReleaseOcMailboxMutex();
      return ret;
    }

    public bool SetPerCoreRatios(List<int> ratios) {
      uint eax;
      uint edx;
      // Nothing is written unless bit 28 of MSR 0xce is set.
      if (!MyNetLibrary.WinRing0.Ring0.Rdmsr(0xce, out eax, out edx)) {
        return false;
      }
      if ((eax & (1 << 28)) == 0) {
        return false;
      }
      if (ratios.Count != _cpu.CoreCount) {
        return false;
      }
      // Steps run in order and stop at the first failure, leaving earlier writes in place: the
      // maximum goes to MSR 0x1ad, then SetRaceToHalt and SetRatioMailbox, then each core's own
      // ratio through the mailbox.
      GetMinMaxPerCore(out int min, out int max, ratios);
      if (!setMaxPerCore(max)) {
        return false;
      }
      if (!CpuUtility.SetRaceToHalt(max, _cpu.CPUIDs)) {
        return false;
      }
      if (!CpuUtility.SetRatioMailbox(0, max)) {
        return false;
      }
      if (!setPerCoreMailbox(ratios)) {
        return false;
      }
      // The cached range arrays are changed only after every write succeeded.
      this.CoreRange[2] = max;
      this.RingRange[2] = min;
      return true;
    }

    private bool setMaxPerCore(int max) {
      ulong value = 0;
      ulong core;
      for (int i = 0; i < _cpu.CoreCount; i++) {
        // Places max in each of the low CoreCount bytes. With 8 cores and max 50 (0x32) the value
        // is 0x3232323232323232, and eax and edx take its low and high halves.
        core = (ulong)max << i * 8;
        value |= core;
      }
      uint eax = (uint)value;
      uint edx = (uint)(value >> 32);
      if (!MyNetLibrary.WinRing0.Ring0.Wrmsr(0x1ad, eax, edx)) {
        return false;
      }
      return true;
    }

    /// <summary>
    /// One pass from the first element, so [45, 50, 48] gives min 45 and max 50. The else-if is
    /// enough because a value below min cannot also exceed max. An empty list throws at ratios[0].
    /// </summary>
    public void GetMinMaxPerCore(out int min, out int max, List<int> ratios) {
      min = ratios[0];
      max = min;
      int ratio;
      for (int i = 1; i < ratios.Count; i++) {
        ratio = ratios[i];
        if (ratio < min) {
          min = ratio;
        }
        else if (ratio > max) {
          max = ratio;
        }
      }
    }

    /// <summary>
    /// Tries up to three times to get the mutex, then makes up to three full passes over every
    /// thread of every core. After any failed read or write the next pass starts again from the
    /// first core, and the mutex is released however the passes end.
    /// </summary>
    private bool setPerCoreMailbox(List<int> ratios) {
      bool ret = false;
      const int TIMES = 3;
      for (int i = 0; i < TIMES; i++) {
        if (MyNetLibrary.WinRing0.Ring0.WaitOcMailboxMutex(1000)) {
          ret = true;
          break;
        }
      }
      if (!ret) {
        return ret;
      }
      var cpuids = _cpu.CPUIDs;
      for (int i = 0; i < TIMES; i++) {
        ret = true;
        for (int j = 0; j < cpuids.Length; j++) {
          // The first core's thread count is used for every core, and every thread of core j
          // receives ratios[j].
          for (int k = 0; k < cpuids[0].Length; k++) {
            ulong threadAffinity = 1ul << cpuids[j][k].Thread;
            uint eax;
            if (MyNetLibrary.WinRing0.Ring0.getOverclockingMailboxTx(0x1c, 0x0, 0x00, out eax, threadAffinity)) {
              uint oldEax = eax;
              eax &= 0xffffff00;
              eax += (byte)ratios[j];
              // Threads that already hold the ratio are skipped, so a retried pass writes only
              // what still differs.
              if (eax == oldEax) {
                continue;
              }
              // Only the ratio byte is written back; the upper bits that were read are dropped.
              eax &= 0xff;
              if (MyNetLibrary.WinRing0.Ring0.setOverclockingMailboxTx(0x1d, 0x0, 0x00, eax, threadAffinity)) {
                continue;
              }
              else {
                ret = false;
                break;
              }
            }
            else {
              ret = false;
              break;
            }
          }
          if (!ret) {
            break;
          }
        }
        if (ret) {
          break;
        }
      }
      MyNetLibrary.WinRing0.Ring0.ReleaseOcMailboxMutex();
      return ret;
    }

    #endregion

    #region Vcore Control

    public Range TargetRange { get; private set; }
    public Range OffsetRange { get; private set; }
    public Range OverrideRange { get; private set; }
    public int VoltageLimit { get; private set; }

    private void initialVoltageRange() {
      // The ranges and the limit come only from the first voltage control.
      IVoltageCtrl voltageCtrl = _cpu.VoltageControls[0];
      this.TargetRange = voltageCtrl.GetControlRange(ControlMode.AdaptiveTarget);
      this.OffsetRange = voltageCtrl.GetControlRange(ControlMode.AdaptiveOffset);
      this.OverrideRange = voltageCtrl.GetControlRange(ControlMode.OverrideTarget);
      this.VoltageLimit = voltageCtrl.VoltageLimit;
    }

    public bool GetPerCoreVoltages(out List<CoreVoltage> voltages, ValueType valueType = ValueType.Current) {
      voltages = new List<CoreVoltage>();
      switch (valueType) {
        case ValueType.Default:
          // Defaults are CoreCount zeroed entries: no override, target 0 and offset 0.
          // MailboxToVcore gives the same result for an empty reply.
          for (int i = 0; i < _cpu.CoreCount; i++) {
            voltages.Add(new CoreVoltage());
          }
          break;
        case ValueType.Profile:
          voltages = new List<CoreVoltage>(_profileVcores);
          break;
        case ValueType.Current:
        default:
          updatePerCoreVoltages(out voltages);
          break;
      }
      if (voltages.Count != _cpu.CoreCount) {
        return false;
      }
      return true;

    }

    private bool updatePerCoreVoltages(out List<CoreVoltage> voltages) {
      voltages = new List<CoreVoltage>();
      bool ret = false;
      if (!MyNetLibrary.WinRing0.Ring0.WaitOcMailboxMutex(1000)) {
        return ret;
      }
      ulong threadAffinity;
      var cpuids = _cpu.CPUIDs;
      ret = true;
      for (int i = 0; i < cpuids.Length; i++) {
        threadAffinity = 1ul << cpuids[i][0].Thread;
        uint eax;
        if (MyNetLibrary.WinRing0.Ring0.getOverclockingMailboxTx(0x10, 0x0, 0x00, out eax, threadAffinity)) {
          CoreVoltage voltage = MailboxToVcore(eax);
          voltages.Add(voltage);
        }
        else {
          ret = false;
          break;
        }
      }
      MyNetLibrary.WinRing0.Ring0.ReleaseOcMailboxMutex();
      return ret;
    }

    /// <summary>
    /// The order is: take the mutex, set the per-core voltage enable bit, write each core's packed
    /// value to all of its threads, clear the bit, then release the mutex. Voltage writes get up to
    /// three passes. Clearing the bit is retried three times, but its outcome does not affect the
    /// return value.
    /// </summary>
    public bool SetPerCoreVoltages(List<CoreVoltage> voltages, int maxRatio) {
      bool ret = false;
      const int TIMES = 3;
      for (int i = 0; i < TIMES; i++) {
        if (MyNetLibrary.WinRing0.Ring0.WaitOcMailboxMutex(1000)) {
          ret = true;
          break;
        }
      }
      if (!ret) {
        return ret;
      }
      ret = false;
      for (int i = 0; i < TIMES; i++) {
        if (enablePerCoreVoltage(true)) {
          ret = true;
          break;
        }
      }
      // If the bit cannot be set, the mutex is released before returning false.
      if (!ret) {
        MyNetLibrary.WinRing0.Ring0.ReleaseOcMailboxMutex();
        return ret;
      }
      var cpuids = _cpu.CPUIDs;
      for (int i = 0; i < TIMES; i++) {
        ret = true;
        for (int j = 0; j < cpuids.Length; j++) {
          uint eax = VcoreToMailbox(voltages[j]);
          // maxRatio fills the low byte below the voltage fields, and is part of the comparison
          // that skips unchanged threads.
          eax |= (uint)maxRatio & 0xff;
          for (int k = 0; k < cpuids[0].Length; k++) {
            ulong threadAffinity = 1ul << cpuids[j][k].Thread;
            uint value;
            if (MyNetLibrary.WinRing0.Ring0.getOverclockingMailboxTx(0x10, 0x0, 0x00, out value, threadAffinity)) {
              if (eax == value) {
                continue;
              }
              value = eax;
              if (MyNetLibrary.WinRing0.Ring0.setOverclockingMailboxTx(0x11, 0x0, 0x00, value, threadAffinity)) {
                continue;
              }
              else {
                ret = false;
                break;
              }
            }
            else {
              ret = false;
              break;
            }
          }
          if (!ret) {
            break;
          }
        }
        if (ret) {
          break;
        }
      }
      for (int i = 0; i < TIMES; i++) {
        if (enablePerCoreVoltage(false)) {
          break;
        }
      }
      MyNetLibrary.WinRing0.Ring0.ReleaseOcMailboxMutex();
      return ret;
    }

    private bool enablePerCoreVoltage(bool isEnable = true) {
      uint value;
      // Returns early when bit 3 already has the wanted state. Otherwise it writes the word back
      // with only bit 3 changed; 0xffffffff - 8 is 0xfffffff7, which clears that bit.
      if (MyNetLibrary.WinRing0.Ring0.getOverclockingMailbox(0x14, 0x0, 0x0, out value)) {
        if (isEnable) {
          if ((value & (1 << 3)) > 0) {
            return true;
          }
          value |= 1 << 3;
        }
        else {
          if ((value & (1 << 3)) == 0) {
            return true;
          }
          value &= 0xffffffff - (1 << 3);
        }
        if (MyNetLibrary.WinRing0.Ring0.setOverclockingMailbox(0x15, 0x0, 0x0, value)) {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Target goes in bits 8-19, the override flag in bit 20, and the offset in bits 21-31 as
    /// 11-bit two's complement. Example: an offset of -50 becomes -51.2, rounds to -51, is 0xFFCD
    /// as a ushort and 0x7CD after masking.
    /// </summary>
    public uint VcoreToMailbox(CoreVoltage vcore) {
      ushort targetVol = VolToMailbox(vcore.TargetVol);
      ushort offsetVol = VolToMailbox(vcore.OffsetVol);
      uint eax = (uint)(targetVol & 0x0fff) << 8;
      eax |= (uint)(offsetVol & 0x7ff) << 21;
      if (vcore.IsOverride) {
        eax |= 1 << 20;
      }
      return eax;
    }

    public CoreVoltage MailboxToVcore(uint eax) {
      CoreVoltage voltage = new CoreVoltage();
      // A reply with nothing above the low byte means no voltage is set, so a default CoreVoltage
      // is returned.
      if ((eax & 0xffffff00) == 0) {
        return voltage;
      }
      voltage.IsOverride = (eax & 1 << 20) > 0;
      ushort targetVid = (ushort)((eax >> 8) & 0x0fff);
      voltage.TargetVol = MailboxToVol(targetVid);
      int offsetVid = (int)(eax >> 21);
      // Restores the sign of the 11-bit offset. 0x7CD (1997) has bit 10 set, so it becomes 1997 -
      // 2048 = -51, and MailboxToVol turns that back into -50.
      if ((offsetVid & 1024) > 0) {
        offsetVid -= 0x800;
      }
      voltage.OffsetVol = MailboxToVol(offsetVid);
      return voltage;
    }

    /// <summary>
    /// Negative inputs round to a negative int, and the unchecked cast wraps them into the ushort,
    /// so -51 becomes 65485.
    /// </summary>
    public ushort VolToMailbox(int vol) {
      if (vol == 0) {
        return 0;
      }
      // vid (volt) = (1024/1000) x volt
      return unchecked((ushort)(int)Math.Round(vol * 1024 / 1000f));
    }

    public int MailboxToVol(int value) {
      if (value == 0) {
        return 0;
      }
      // volt (mV) = (1000/1024) x VID
      return (int)Math.Round(value * 1000 / 1024f);
    }

    #endregion

    #region Profile

    /// <summary>
    /// Output looks like PerCore=45,50,48 and Vcores=False,1300,-50|True,1250,0, with one
    /// override,target,offset triple per core. Ring=40 is added only when the mesh ratio can be
    /// read. If either per-core read fails, the method returns false with an empty list.
    /// </summary>
    public bool GetProfile(out List<string> profile) {
      profile = new List<string>();
      string value;
      List<int> ratios;
      List<CoreVoltage> cvs;
      if (!GetPerCoreRatios(out ratios) || !GetPerCoreVoltages(out cvs)) {
        return false;
      }
      value = PERCORE + "=";
      for (int i = 0; i < ratios.Count; i++) {
        value += ratios[i].ToString();
        if (i < ratios.Count - 1) {
          value += ",";
        }
      }
      profile.Add(value);
      value = VCORES + "=";
      for (int i = 0; i < cvs.Count; i++) {
        value += cvs[i].IsOverride.ToString() + ",";
        value += cvs[i].TargetVol.ToString() + ",";
        value += cvs[i].OffsetVol.ToString();
        if (i < cvs.Count - 1) {
          value += "|";
        }
      }
      profile.Add(value);
      int ring;
      if (_cpu.GetMeshRatio(out ring)) {
        value = RING + "=" + ring.ToString();
        profile.Add(value);
      }
      return true;
    }

    /// <summary>
    /// Parses the format GetProfile writes. A repeated key, an entry without '=' or a non-numeric
    /// number throws. A missing PerCore key turns per-core mode off and returns false. Vcores and
    /// Ring are optional, and when Vcores is missing the previously stored voltages are kept.
    /// </summary>
    public bool SetProfile(List<string> profile, out string ring) {
      ring = "";
      var dict = new Dictionary<string, string>();
      foreach (string val in profile) {
        var strs = val.Split('=');
        dict.Add(strs[0], strs[1]);
      }

      if (!dict.ContainsKey(PERCORE)) {
        this.IsPerCore = false;
        return false;
      }
      this.IsPerCore = true;
      var ratioStrs = dict[PERCORE].Split(',');
      var ratios = new List<int>();
      for (int i = 0; i < ratioStrs.Length; i++) {
        ratios.Add(int.Parse(ratioStrs[i]));
      }
      // The count is not checked here; GetPerCoreRatios with ValueType.Profile fails later if it
      // differs from CoreCount.
      this._profilePerCores = ratios;

      if (dict.ContainsKey(VCORES)) {
        var vsetStrs = dict[VCORES].Split('|');
        var cvs = new List<CoreVoltage>();
        for (int i = 0; i < vsetStrs.Length; i++) {
          var vcoreStrs = vsetStrs[i].Split(',');
          var cv = new CoreVoltage();
          // Any text other than exactly True, which is how bool.ToString writes it, reads as
          // false.
          cv.IsOverride = vcoreStrs[0] == "True" ? true : false;
          cv.TargetVol = int.Parse(vcoreStrs[1]);
          cv.OffsetVol = int.Parse(vcoreStrs[2]);
          cvs.Add(cv);
        }
        this._profileVcores = cvs;
      }
      if (dict.ContainsKey(RING)) {
        // Passed back as raw text; it stays empty when the key is absent.
        ring = dict[RING];
      }
      return true;
    }
    #endregion
  }

  /// <summary>
  /// One core's voltage setting, in the units MailboxToVol returns. A new instance means no
  /// override, with zero target and zero offset.
  /// </summary>
  public class CoreVoltage {

    public CoreVoltage() {
      this.IsOverride = false;
      this.TargetVol = 0;
      this.OffsetVol = 0;
    }

    public bool IsOverride { get; set; }
    public int TargetVol { get; set; }
    public int OffsetVol { get; set; }

  }

}
