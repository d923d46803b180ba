/*
 * Models CPU voltage settings that combine an adaptive target, an offset and an override target
 * behind one IComboVoltage. ComboVoltage caches the three values with per-value ranges, reads them
 * from a CoreVoltage with RestoreData and writes them back with Apply. ComboVoltage2 sends
 * override mode to a separate IVoltageControl instead. CpuVoltages builds the Vcore, VGT and
 * AtomL2 Cache combos that the hardware and SMBIOS system info support, and turns their cached
 * values into profile strings and back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Z790Lib.Hardware.CPU;
using Z790Lib.Interfaces;
using MyNetLibrary.WinRing0;
using ELeetX.Core.Structs;
using Z790Lib.Hardware.LPC;
using Z790Lib.Properties;
using ELeetX.Core.Enums;
using MyNetLibrary;
using SystemInfoEnum = MyNetLibrary.SMBIOS.SystemInfoMode;
using Z790Lib.Enums;
using Z790Lib.Structs;

namespace Z790Lib.Models.OverClock
{
    /// <summary>
    /// Holds the values the user edits; they reach hardware only through Apply, and RestoreData
    /// overwrites them from hardware. Ranges for Adaptive, Offset and TargetVol must all be set
    /// before RestoreData, RestoreDefault or the base Apply run, since those read them with the
    /// dictionary indexer, which throws KeyNotFoundException for a missing key.
    /// </summary>
    internal class ComboVoltage : IComboVoltage
    {
        protected CoreVoltage _coreVoltage;

        public PropertyNameEnum PropertyName { get; }
        public int Index { get; }

        /// <summary>
        /// Cached values: _adaptive and _offset apply outside override mode, and _override applies
        /// in it.
        /// </summary>
        protected int _adaptive = 0;
        protected int _offset = 0;
        protected int _override = 0;
        private bool _isOverride = false;

        /// <summary>
        /// Keyed by the canonical names Adaptive, Offset and TargetVol that valueName produces.
        /// </summary>
        protected Dictionary<PropertyNameEnum, Range> _ranges = new Dictionary<PropertyNameEnum, Range>();

        /// <summary>
        /// Set by CpuVoltages to the adaptive range maximum; nothing in this class reads it.
        /// </summary>
        public int AdaptiveLimit { get; set; }

        public ComboVoltage(CoreVoltage coreVoltage, PropertyNameEnum name, int index = 0)
        {
            _coreVoltage = coreVoltage;
            PropertyName = name;
            Index = index;
        }

        /// <summary>
        /// Only changes the flag; a mode switch reaches the hardware at the next Apply.
        /// </summary>
        public bool IsOverride
        {
            get { return _isOverride; }
            set
            {
                if (_isOverride != value)
                {
                    _isOverride = value;
                }
            }
        }

        /// <summary>
        /// The pages name the three values AdaptiveVoltage, OffsetVoltage and OverrideVoltage, the
        /// per-core voltages MaxOffsetVoltage, MaxOffsetVoltage2 and MaxVoltage.
        /// </summary>
        private static PropertyNameEnum valueName(PropertyNameEnum name)
        {
            switch (name)
            {
                case PropertyNameEnum.AdaptiveVoltage:
                case PropertyNameEnum.MaxOffsetVoltage:
                    return PropertyNameEnum.Adaptive;
                case PropertyNameEnum.OffsetVoltage:
                case PropertyNameEnum.MaxOffsetVoltage2:
                    return PropertyNameEnum.Offset;
                case PropertyNameEnum.OverrideVoltage:
                case PropertyNameEnum.MaxVoltage:
                    return PropertyNameEnum.TargetVol;
            }
            return name;
        }

        /// <summary>
        /// Aliases resolve through valueName first; any other name returns 0.
        /// </summary>
        public int GetValue(PropertyNameEnum name)
        {
            int retVal = 0;
            switch (valueName(name))
            {
                case PropertyNameEnum.Adaptive:
                    retVal = _adaptive;
                    break;
                case PropertyNameEnum.Offset:
                    retVal = _offset;
                    break;
                case PropertyNameEnum.TargetVol:
                    retVal = _override;
                    break;
            }
            return retVal;
        }

        /// <summary>
        /// Rejects names without a range. A value outside Min..Max is still accepted when it equals
        /// DefaultValue: with Min 500, Max 1500 and Default 0, both 0 and 1200 are stored, while
        /// 2000 returns false and keeps the old value.
        /// </summary>
        public bool SetValue(PropertyNameEnum name, int value)
        {
            name = valueName(name);
            if (_ranges.ContainsKey(name))
            {
                var range = _ranges[name];
                if (value < range.Min || value > range.Max)
                {
                    if (value != range.DefaultValue)
                        return false;
                }

                switch (name)
                {
                    case PropertyNameEnum.Adaptive:
                        _adaptive = value;
                        break;
                    case PropertyNameEnum.Offset:
                        _offset = value;
                        break;
                    case PropertyNameEnum.TargetVol:
                        _override = value;
                        break;
                }
                return true;
            }
            return false;
        }

        public Range GetRange(PropertyNameEnum name)
        {
            name = valueName(name);
            if (_ranges.ContainsKey(name))
            {
                return _ranges[name];
            }
            // A missing range yields a default-constructed Range instead of throwing.
            return new Range();
        }

        public void SetRange(PropertyNameEnum name, Range range)
        {
            name = valueName(name);
            if (_ranges.ContainsKey(name))
            {
                _ranges[name] = range;
            }
            else
            {
                _ranges.Add(name, range);
            }
        }

        /// <summary>
        /// Loads the cache from a voltage that has already been read. In override mode only
        /// _override comes from hardware and the other two fall back to defaults; otherwise target
        /// and offset fill _adaptive and _offset, and _override takes its default.
        /// </summary>
        public void RestoreData(CoreVoltage voltage)
        {
            _coreVoltage = voltage;
            IsOverride = voltage.IsOverride;
            if (IsOverride)
            {
                _override = voltage.TargetVol;
                _adaptive = _ranges[PropertyNameEnum.Adaptive].DefaultValue;
                _offset = _ranges[PropertyNameEnum.Offset].DefaultValue;
            }
            else
            {
                _adaptive = voltage.TargetVol;
                _offset = voltage.OffsetVol;
                _override = _ranges[PropertyNameEnum.TargetVol].DefaultValue;
            }
        }

        public virtual void RestoreData()
        {
            // The cache is left unchanged when the read fails.
            if (_coreVoltage.GetVoltage())
            {
                RestoreData(_coreVoltage);
            }

        }

        /// <summary>
        /// Returns to adaptive mode with all defaults and writes them through Apply straight away.
        /// </summary>
        public void RestoreDefault()
        {
            IsOverride = false;
            _adaptive = _ranges[PropertyNameEnum.Adaptive].DefaultValue;
            _offset = _ranges[PropertyNameEnum.Offset].DefaultValue;
            _override = _ranges[PropertyNameEnum.TargetVol].DefaultValue;
            Apply();
        }

        public virtual void Apply()
        {
            // Refreshes the hardware state first, so the comparison below is against current
            // values.
            _coreVoltage.GetVoltage();
            int targetVol = IsOverride ? _override : _adaptive;
            // Override mode always carries a zero offset.
            int offsetVol = IsOverride ? 0 : _offset;

            // Writes only when mode, target or offset differs, then re-reads so the cache holds
            // what the hardware reports.
            if (_isOverride != _coreVoltage.IsOverride ||
                targetVol != _coreVoltage.TargetVol ||
                offsetVol != _coreVoltage.OffsetVol)
            {
                _coreVoltage.SetVoltage(_isOverride, targetVol, offsetVol);
                RestoreData();
            }
        }   
    }


    /// <summary>
    /// Variant for a voltage whose override mode is set on a separate control; with OverrideControl
    /// null it behaves exactly like ComboVoltage.
    /// </summary>
    internal class ComboVoltage2 : ComboVoltage
    {
        public IVoltageControl OverrideControl { get; }
        public ComboVoltage2(CoreVoltage coreVoltage, IVoltageControl overrideControl, PropertyNameEnum name, int index = 0)
             : base(coreVoltage, name, index)
        {
            OverrideControl = overrideControl;
        }

        public override void RestoreData()
        {
            if(OverrideControl == null)
            {
                base.RestoreData();
                return;
            }
            // The override flag comes from the separate control, not from CoreVoltage.
            IsOverride = OverrideControl.IsOverride;
            if (IsOverride)
            {
                _override = OverrideControl.GetVoltage();
                _adaptive = _ranges[PropertyNameEnum.Adaptive].DefaultValue;
                _offset = _ranges[PropertyNameEnum.Offset].DefaultValue;
            }
            else if (_coreVoltage.GetVoltage())
            {
                // When the core reports its own override mode, its target is not taken as
                // adaptive, and defaults are cached instead.
                if (_coreVoltage.IsOverride)
                {
                    _adaptive = _ranges[PropertyNameEnum.Adaptive].DefaultValue;
                    _offset = _ranges[PropertyNameEnum.Offset].DefaultValue;
                }
                else
                {
                    _adaptive = _coreVoltage.TargetVol;
                    _offset = _coreVoltage.OffsetVol;
                }
                _override = _ranges[PropertyNameEnum.TargetVol].DefaultValue;
            }
        }

        public override void Apply()
        {
            if (OverrideControl == null)
            {
                base.Apply();
                return;
            }

            if (IsOverride)
            {
                // On entering override mode the core is first reset to adaptive with zero target
                // and offset, and the control is then written even if it already reads the wanted
                // value.
                bool isSetCoreOverride = false;
                if(!OverrideControl.IsOverride) // Switch to override mode
                {
                    isSetCoreOverride = true;
                    _coreVoltage.SetVoltage(false, 0, 0);
                }

                if ((OverrideControl.GetVoltage() != _override) || isSetCoreOverride)
                {
                    OverrideControl.SetVoltage(_override);
                }

                // After an override write the cache shows zero for adaptive and offset rather than
                // the range defaults; a later RestoreData replaces them with defaults.
                _adaptive = 0;
                _offset = 0;
            }
            else
            {
                // Leaving override switches the control off, then writes the core unconditionally.
                OverrideControl.IsOverride = false;
                _coreVoltage.SetVoltage(false, _adaptive, _offset);
            }
        }
    }

    /// <summary>
    /// Only combos whose hardware read succeeded and whose SMBIOS entries allow them are created;
    /// the Vcore, VGT and AtomL2 properties stay null otherwise.
    /// </summary>
    internal class CpuVoltages : ICpuVoltages, IHaveItems<IComboVoltage>
    {

        ComboVoltage2 vcore;
        public ComboVoltage2 Vcore { get { return vcore; } }


        ComboVoltage vgt;
        public ComboVoltage VGT { get { return vgt; } }

        ComboVoltage atomL2;
        public ComboVoltage AtomL2 { get { return atomL2; } }

        private List<IComboVoltage> _comboVoltages = new List<IComboVoltage>();
        private SMBIOS _smbios = SMBIOS.Instance;
        /// <summary>
        /// Creation order fixes the order of GetItems and of the profile strings.
        /// </summary>
        public CpuVoltages()
        {
            CreateVcore();
            CreateVGT();
            CreateAtomL2();
        }

        private void CreateVcore()
        {
            var sysInfos = _smbios.SystemInfos;
            PropertyNameEnum name = PropertyNameEnum.Vcore;
            // Vcore reads CoreVoltage 0, VGT reads 1 and AtomL2 Cache reads 5.
            CoreVoltage vCore = new CoreVoltage(0, false);
            if (vCore.GetVoltage())
            {
                RAA229131 raa = new RAA229131(name, 0xC0, 0);
                // Vcore exists only when SMBIOS gives an override target range; that range is set
                // on the RAA229131 control, and the control's VoltageRange becomes the combo's
                // TargetVol range.
                if (sysInfos.ContainsKey(SystemInfoEnum.VcoreOverrideTarget))
                {
                    var range = sysInfos[SystemInfoEnum.VcoreOverrideTarget];
                    raa.SetControlRange(range.Min, range.Max, 1, range.Default);
                    vcore = new ComboVoltage2(vCore, raa, name, 0);
                    vcore.SetRange(PropertyNameEnum.TargetVol, raa.VoltageRange);
                }

                if (vcore == null)
                    return;

                if (sysInfos.ContainsKey(SystemInfoEnum.VcoreAdaptiveTarget))
                {
                    var range = sysInfos[SystemInfoEnum.VcoreAdaptiveTarget];
                    Range tmp = new Range(range.Min, range.Max, 1, range.Default);
                    vcore.SetRange(PropertyNameEnum.Adaptive, tmp);
                    vcore.AdaptiveLimit = range.Max;
                }

                if (sysInfos.ContainsKey(SystemInfoEnum.VcoreAdaptiveOffset))
                {
                    var range = sysInfos[SystemInfoEnum.VcoreAdaptiveOffset];
                    // The stored minimum has its top bit cleared and is negated to give a negative
                    // lower bound, so Min 0x8064 gives -100; the maximum is used as is.
                    int min = -(range.Min & 0x7FFF);
                    Range tmp = new Range(min, range.Max, 1, range.Default);
                    vcore.SetRange(PropertyNameEnum.Offset, tmp);
                }
                // RestoreData runs after the ranges are set because it falls back to their
                // defaults.
                vcore.RestoreData();
                _comboVoltages.Add(vcore);
            }
        }

        private void CreateVGT()
        {
            ushort vendor;
            // VGT is built only when the PCI configuration read at address (0, 2, 0) succeeds and
            // its first word equals 0x8086.
            if (Ring0.ReadPciConfigWord(Ring0.GetPciAddress(0, 2, 0), 0, out vendor) && vendor == 0x8086)
            {
                var sysInfos = _smbios.SystemInfos;
                CoreVoltage vCore = new CoreVoltage(1, false);
                if (vCore.GetVoltage())
                {
                    vgt = new ComboVoltage(vCore, PropertyNameEnum.VGT, 0);
                    
                    if (sysInfos.ContainsKey(SystemInfoEnum.VGTOverrideTarget))
                    {
                        var range = sysInfos[SystemInfoEnum.VGTOverrideTarget];
                        Range tmp = new Range(range.Min, range.Max, 1, range.Default);
                        vgt.SetRange(PropertyNameEnum.TargetVol, tmp);

                    }

                    if (sysInfos.ContainsKey(SystemInfoEnum.VGTAdaptiveTarget))
                    {
                        var range = sysInfos[SystemInfoEnum.VGTAdaptiveTarget];
                        Range tmp = new Range(range.Min, range.Max, 1, range.Default);
                        vgt.SetRange(PropertyNameEnum.Adaptive, tmp);
                        vgt.AdaptiveLimit = range.Max;
                    }

                    if (sysInfos.ContainsKey(SystemInfoEnum.VGTAdaptiveOffset))
                    {
                        var range = sysInfos[SystemInfoEnum.VGTAdaptiveOffset];
                        int min = -(range.Min & 0x7FFF);
                        Range tmp = new Range(min, range.Max, 1, range.Default);
                        vgt.SetRange(PropertyNameEnum.Offset, tmp);
                    }
                    vgt.RestoreData();
                    _comboVoltages.Add(vgt);
                }
            }
        }
        private void CreateAtomL2()
        {
            var sysInfos = _smbios.SystemInfos;
            
            // Unlike Vcore and VGT, AtomL2 Cache needs its override range before the hardware is
            // even read.
            if (sysInfos.ContainsKey(SystemInfoEnum.AtomL2CacheOverrideTarget))
            {
                CoreVoltage vCore = new CoreVoltage(5, false);
                if (vCore.GetVoltage())
                {
                    atomL2 = new ComboVoltage(vCore, PropertyNameEnum.AtomL2Cache, 0);
                    
                    var range = sysInfos[SystemInfoEnum.AtomL2CacheOverrideTarget];
                    Range tmp = new Range(range.Min, range.Max, 1, range.Default);
                    atomL2.SetRange(PropertyNameEnum.TargetVol, tmp);

                    if (sysInfos.ContainsKey(SystemInfoEnum.AtomL2CacheAdaptiveTarget))
                    {
                        range = sysInfos[SystemInfoEnum.AtomL2CacheAdaptiveTarget];
                        tmp = new Range(range.Min, range.Max, 1, range.Default);
                        atomL2.SetRange(PropertyNameEnum.Adaptive, tmp);
                        atomL2.AdaptiveLimit = range.Max;
                    }

                    if (sysInfos.ContainsKey(SystemInfoEnum.AtomL2CacheAdaptiveOffset))
                    {
                        range = sysInfos[SystemInfoEnum.AtomL2CacheAdaptiveOffset];
                        int min = -(range.Min & 0x7FFF);
                        tmp = new Range(min, range.Max, 1, range.Default);
                        atomL2.SetRange(PropertyNameEnum.Offset, tmp);
                    }
                    atomL2.RestoreData();
                    _comboVoltages.Add(atomL2);
                }
            }
        }

        /// <summary>
        /// Refreshes each combo from hardware, then writes one string per combo:
        /// "Name=True,&lt;override&gt;" in override mode or
        /// "Name=False,&lt;adaptive&gt;,&lt;offset&gt;" otherwise, such as "Vcore=False,1250,-50".
        /// Always returns true.
        /// </summary>
        public bool GetProfile(out string[] profile)
        {
            List<string> strings = new List<string>();
            for (int i = 0; i < _comboVoltages.Count; i++)
            {
                var comboV = _comboVoltages[i];
                comboV.RestoreData();
                string str = comboV.PropertyName.ToString() + "=";
                str += comboV.IsOverride.ToString() + ",";
                if (comboV.IsOverride)
                {
                    str += comboV.GetValue(PropertyNameEnum.TargetVol).ToString();
                }
                else
                {
                    str += comboV.GetValue(PropertyNameEnum.Adaptive).ToString() + ",";
                    str += comboV.GetValue(PropertyNameEnum.Offset).ToString();
                }
                strings.Add(str);
            }

            profile = strings.ToArray();
            return true;
        }

        /// <summary>
        /// Parses strings in the GetProfile format and updates only the cached values; nothing
        /// reaches hardware until Apply. Combos missing from the input are untouched, and any value
        /// SetValue rejects keeps the previous one.
        /// </summary>
        public bool SetProfile(string[] profile)
        {
            Dictionary<string, string> keyValues = new Dictionary<string, string>();
            foreach (var str in profile)
            {
                string[] values = str.Split(new char[] { '=' });
                // Each entry is expected to contain '='; an entry without it throws
                // IndexOutOfRangeException, and a repeated name makes Dictionary.Add throw
                // ArgumentException.
                keyValues.Add(values[0], values[1]);
            }


            for (int i = 0; i < _comboVoltages.Count; i++)
            {
                var comboV = _comboVoltages[i];
                string name = comboV.PropertyName.ToString();
                if (keyValues.ContainsKey(name))
                {
                    string[] values = keyValues[name].Split(new char[] { ',' });
                    // Any text other than "True", the form bool.ToString writes, selects adaptive
                    // mode.
                    comboV.IsOverride = (values[0] == "True") ? true : false;
                    if (comboV.IsOverride)
                    {
                        // int.Parse throws FormatException on a non-numeric field.
                        comboV.SetValue(PropertyNameEnum.TargetVol, int.Parse(values[1]));
                    }
                    else
                    {
                        comboV.SetValue(PropertyNameEnum.Adaptive, int.Parse(values[1]));
                        comboV.SetValue(PropertyNameEnum.Offset, int.Parse(values[2]));
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns a new array, so callers cannot change the internal list, though the combo
        /// objects themselves are shared.
        /// </summary>
        public IComboVoltage[] GetItems()
        {
            return _comboVoltages.ToArray();
        }
    }
}
