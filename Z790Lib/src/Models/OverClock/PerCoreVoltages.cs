/*
 * Holds editable per-core voltage settings for a hybrid CPU: one ComboVoltage per core and, when
 * AtomCount is above zero, one per atom core, each seeded with the ranges and adaptive limit of
 * the Vcore combo from its own CpuVoltages. Apply merges these settings into freshly read hardware
 * values and writes back only when something changed. It does nothing while the Vcore override
 * control is in override. Profiles combine the CpuVoltages lines with "CoreVoltage=" and
 * "AtomVoltage=" lines of '|'-separated entries, atom entries being stored once per group of
 * AtomGroupIds and expanded back per atom.
 */
using System;
using System.Collections.Generic;
using ELeetX.Core.Enums;
using Z790Lib.Hardware.CPU;
using Z790Lib.Interfaces;

namespace Z790Lib.Models.OverClock
{
    class PerCoreVoltages : IPerCoreVoltages
    {
        private readonly CpuVoltages _cpuVoltages;
        private ComboVoltage[] _coreVoltages;
        /// <summary>
        /// Stays null when the CPU has no atom cores; RestoreDefault and SetProfile test for null,
        /// the other members test AtomCount.
        /// </summary>
        private ComboVoltage[] _atomVoltages;
        private readonly ICpuHybridControl _cpu;
        private readonly ComboVoltage2 _vcore;
        private readonly IVoltageControl _overrideControl;
        private const string CoreVoltage = "CoreVoltage";
        private const string AtomVoltage = "AtomVoltage";

        public IHaveItems<IComboVoltage> CpuVoltages
        {
            get { return _cpuVoltages; }
        }

        public IComboVoltage[] CoreVoltages
        {
            get
            {
                return _coreVoltages;
            }
        }

        public IComboVoltage[] AtomVoltages
        {
            get
            {
                return _atomVoltages;
            }
        }

        public PerCoreVoltages(ICpuHybridControl cpu)
        {
            _cpu = cpu;
            _cpuVoltages = new CpuVoltages();
            _vcore = _cpuVoltages.Vcore;
            _overrideControl = _cpuVoltages.Vcore.OverrideControl;

            var coreVoltages = createCoreVoltages(PropertyNameEnum.CoreVoltage, _cpu.PerCore.GetPerCoreVoltages());
            _coreVoltages = coreVoltages.ToArray();

            if (_cpu.AtomCount > 0)
            {
                var atomVoltages = createCoreVoltages(PropertyNameEnum.AtomVoltage, _cpu.PerCore.GetPerAtomVoltages());
                _atomVoltages = atomVoltages.ToArray();
            }
        }

        /// <summary>
        /// The ranges and adaptive limit are read from Vcore once, and the same values go to every
        /// combo. The ranges are set before RestoreData loads the hardware value. Index i is each
        /// combo's position in the hardware array.
        /// </summary>
        private List<ComboVoltage> createCoreVoltages(PropertyNameEnum propertyName, CoreVoltage[] voltages)
        {
            var cpuCoreRange = _vcore.GetRange(PropertyNameEnum.MaxOffsetVoltage);
            var perCoreRange = _vcore.GetRange(PropertyNameEnum.MaxOffsetVoltage2);
            var voltageRange = _vcore.GetRange(PropertyNameEnum.MaxVoltage);
            var adaptiveLimit = _vcore.AdaptiveLimit;

            List<ComboVoltage> list = new List<ComboVoltage>();
            for (int i = 0; i < voltages.Length; i++)
            {
                var comboVoltage = new ComboVoltage(voltages[i], propertyName, i);
                comboVoltage.AdaptiveLimit = adaptiveLimit;
                comboVoltage.SetRange(PropertyNameEnum.MaxOffsetVoltage, cpuCoreRange);
                comboVoltage.SetRange(PropertyNameEnum.MaxOffsetVoltage2, perCoreRange);
                comboVoltage.SetRange(PropertyNameEnum.MaxVoltage, voltageRange);
                comboVoltage.RestoreData(voltages[i]);
                list.Add(comboVoltage);
            }

            return list;
        }

        /// <summary>
        /// Reloads each combo from current hardware values; the hardware arrays must be at least as
        /// long as the combo arrays.
        /// </summary>
        public void RestoreData()
        {
            var voltages = _cpu.PerCore.GetPerCoreVoltages();
            for (int i = 0; i < _coreVoltages.Length; i++)
            {
                _coreVoltages[i].RestoreData(voltages[i]);
            }

            if (_cpu.AtomCount > 0)
            {
                voltages = _cpu.PerCore.GetPerAtomVoltages();
                for (int i = 0; i < _atomVoltages.Length; i++)
                {
                    _atomVoltages[i].RestoreData(voltages[i]);
                }
            }

        }

        /// <summary>
        /// Resets every combo, then calls Apply to push the defaults to hardware; Apply's result is
        /// dropped.
        /// </summary>
        public void RestoreDefault()
        {
            for (int i = 0; i < _coreVoltages.Length; i++)
            {
                _coreVoltages[i].RestoreDefault();
            }

            if (_atomVoltages != null)
            {
                for (int i = 0; i < _atomVoltages.Length; i++)
                {
                    _atomVoltages[i].RestoreDefault();
                }
            }

            Apply();
        }

        /// <summary>
        /// Returns false without touching hardware while the override control is on, and true when
        /// nothing needed writing. Atom voltages are written only when the core step succeeded, so
        /// a failed core write returns false with the atoms untouched.
        /// </summary>
        public bool Apply()
        {
            if (_overrideControl.IsOverride) { return false; }

            var result = true;
            var voltages = _cpu.PerCore.GetPerCoreVoltages();

            if (checkPerVoltages(ref voltages, _coreVoltages))
            {
                result = _cpu.PerCore.SetPerCoreVoltages(voltages);
            }

            if (_cpu.AtomCount > 0 & result)
            {
                voltages = _cpu.PerCore.GetPerAtomVoltages();

                if (checkPerVoltages(ref voltages, _atomVoltages))
                {
                    result = _cpu.PerCore.SetPerAtomVoltages(voltages);
                }
            }
            
            return result;
        }

        /// <summary>
        /// Copies each combo's settings into the matching hardware entry and returns true if any
        /// field changed, so Apply can skip a write that would change nothing. In override mode the
        /// target comes from MaxVoltage and the offset is forced to 0. Otherwise the target comes
        /// from MaxOffsetVoltage and the offset from MaxOffsetVoltage2. comboVoltages must be at
        /// least as long as voltages.
        /// </summary>
        private bool checkPerVoltages(ref CoreVoltage[] voltages, ComboVoltage[] comboVoltages)
        {
            bool flag = false;
            for (int i = 0; i < voltages.Length; i++)
            {
                if (voltages[i].IsOverride != comboVoltages[i].IsOverride)
                {
                    flag = true;
                    voltages[i].IsOverride = comboVoltages[i].IsOverride;
                }

                if (voltages[i].IsOverride)
                {
                    var value = comboVoltages[i].GetValue(PropertyNameEnum.MaxVoltage);
                    if (voltages[i].TargetVol != value || voltages[i].OffsetVol != 0)
                    {
                        flag = true;
                        voltages[i].TargetVol = value;
                        voltages[i].OffsetVol = 0;
                    }
                }
                else
                {
                    var value = comboVoltages[i].GetValue(PropertyNameEnum.MaxOffsetVoltage);
                    if (voltages[i].TargetVol != value)
                    {
                        flag = true;
                        voltages[i].TargetVol = value;
                    }
                    value = comboVoltages[i].GetValue(PropertyNameEnum.MaxOffsetVoltage2);
                    if (voltages[i].OffsetVol != value)
                    {
                        flag = true;
                        voltages[i].OffsetVol = value;
                    }
                }
            }
            return flag;

        }

        /// <summary>
        /// Per-core lines are built from values read back from hardware, not from the combos, so
        /// edits that were never applied are not saved. These lines are left out while Vcore is in
        /// override. Always returns true.
        /// </summary>
        public bool GetProfile(out string[] profile)
        {
            List<string> list = new List<string>();
            string[] stringList;

            _cpuVoltages.GetProfile(out stringList);
            list.AddRange(stringList);

            if (!_vcore.IsOverride)
            {
                string text = CoreVoltage + "=";
                text += getCoreVoltagesStr(_cpu.PerCore.GetPerCoreVoltages());
                list.Add(text);

                if (_cpu.AtomCount > 0)
                {
                    text = AtomVoltage + "=";
                    text += getAtomVoltagesStr(_cpu.PerCore.GetPerAtomVoltages());
                    list.Add(text);
                }
            }

            profile = list.ToArray();
            return true;
        }

        /// <summary>
        /// Joins entries with '|', so three cores a, b, c give "a|b|c"; needs at least one entry,
        /// since voltages[0] is read before the loop.
        /// </summary>
        private string getCoreVoltagesStr(CoreVoltage[] voltages)
        {
            string voltagesString = voltages[0].ToString();

            for (int i = 1; i < voltages.Length; i++)
            {
                voltagesString += "|";
                voltagesString += voltages[i].ToString();
            }

            return voltagesString;
        }

        /// <summary>
        /// Writes the first atom, then one entry each time the group id differs from the previous
        /// one, so one voltage per group is kept: ids 0,0,0,0,1,1,1,1 give "v0|v4". AtomGroupIds
        /// needs an entry for each voltage.
        /// </summary>
        private string getAtomVoltagesStr(CoreVoltage[] voltages)
        {
            string voltagesString = "";
            var atomGroupIds = _cpu.PerCore.AtomGroupIds;

            var prevGroupId = atomGroupIds[0];
            for (int i = 0; i < voltages.Length; i++)
            {
                if (i == 0)
                {
                    voltagesString += voltages[i].ToString();
                    continue;
                }

                if (prevGroupId != atomGroupIds[i])
                {
                    prevGroupId = atomGroupIds[i];
                    voltagesString += "|";
                    voltagesString += voltages[i].ToString();
                }
            }

            return voltagesString;
        }

        /// <summary>
        /// A repeated key or a line without '=' throws while dict is built, before anything is
        /// applied. The full profile also goes to _cpuVoltages.SetProfile, and its combos are
        /// applied before the per-core values.
        /// </summary>
        public bool SetProfile(string[] profile)
        {
            var dict = new Dictionary<string, string>();
            foreach (var text in profile)
            {
                string[] array = text.Split('=');
                dict.Add(array[0], array[1]);
            }

            _cpuVoltages.SetProfile(profile);
            foreach (IComboVoltage combo in _cpuVoltages.GetItems())
            {
                combo.Apply();
            }

            if (!_vcore.IsOverride)
            {
                if (dict.ContainsKey(CoreVoltage))
                {
                    var voltages = getProfileCoreVoltages(dict[CoreVoltage]);
                    // Math.Min lets a profile with a different core count load partly without
                    // indexing past either array.
                    var count = Math.Min(_coreVoltages.Length, voltages.Length);
                    for (int i = 0; i < count; i++)
                    {
                        _coreVoltages[i].RestoreData(voltages[i]);
                    }
                }

                if (_atomVoltages != null && dict.ContainsKey(AtomVoltage))
                {
                    var voltages = getProfileAtomVoltages(dict[AtomVoltage]);
                    var count = Math.Min(_atomVoltages.Length, voltages.Length);
                    for (int i = 0; i < count; i++)
                    {
                        _atomVoltages[i].RestoreData(voltages[i]);
                    }
                }
                // Apply reads the hardware again and writes only changed fields; its result is
                // dropped, and SetProfile returns true regardless.
                Apply();
            }
            return true;
        }

        private CoreVoltage[] getProfileCoreVoltages(string profile)
        {
            var voltageList = new List<CoreVoltage>();
            var voltages = profile.Split('|');

            for (int i = 0; i < voltages.Length; i++)
            {
                voltageList.Add(new CoreVoltage(voltages[i]));
            }

            return voltageList.ToArray();
        }

        /// <summary>
        /// Reverses getAtomVoltagesStr by repeating each '|' entry for every atom of its group, so
        /// "a|b" with ids 0,0,0,0,1,1,1,1 gives a,a,a,a,b,b,b,b. With fewer entries than groups the
        /// loop stops early, and the result is shorter than AtomGroupIds.
        /// </summary>
        private CoreVoltage[] getProfileAtomVoltages(string profile)
        {
            var voltageList = new List<CoreVoltage>();
            var voltages = profile.Split('|');
            var atomGroupIds = _cpu.PerCore.AtomGroupIds;

            var groupCounter = 0;
            var prevGroupId = atomGroupIds[0];
            for (int i = 0; i < atomGroupIds.Length; i++)
            {
                if (prevGroupId != atomGroupIds[i])
                {
                    prevGroupId = atomGroupIds[i];
                    groupCounter++;
                }
                if (groupCounter >= voltages.Length)
                {
                    break;
                }
                voltageList.Add(new CoreVoltage(voltages[groupCounter]));
            }

            return voltageList.ToArray();
        }
    }
}
