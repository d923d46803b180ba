/*
 * Builds the mainboard's voltage controls from regulator chips, keeping a chip only when it
 * reports itself initialized and the SMBIOS system info has an entry named like its property. Each
 * kept control takes its min, max and default from that entry. The min/max pair is also stored
 * apart so Load can reject values outside it. Load and Save exchange the controls' voltages as
 * "Name=value" text lines, and ProfileType names the profile after the model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELeetX.Core.Enums;
using Z790Lib.Enums;
using MyNetLibrary;
using SystemInfoEnum = MyNetLibrary.SMBIOS.SystemInfoMode;
using Z790Lib.Hardware.LPC;
using Z790Lib.Interfaces;
using Z790Lib.Structs;

namespace Z790Lib.Models.OverClock
{
    public class MainboardControl : IMainboard, IHaveItems<IVoltageControl>, IProfile
    {
        string _modelName;
        CpuEnum _cpuCodeName;
        ProfileSetting.ProfileType _profileType;

        public IVoltageControl[] GetItems()
        {
            return _nameVoltagePairs.Values.ToArray();
        }

        private SMBIOS _smbios = SMBIOS.Instance;
        /// <summary>
        /// Holds only controls that passed both checks in addChipMP or addChipUP, so GetItems, Load
        /// and Save see just those; adding a second control under the same name would throw
        /// ArgumentException.
        /// </summary>
        private Dictionary<PropertyNameEnum, IVoltageControl> _nameVoltagePairs = new Dictionary<PropertyNameEnum, IVoltageControl>();
        private Dictionary<PropertyNameEnum, KeyValuePair<int, int>> _voltageRanges = new Dictionary<PropertyNameEnum, KeyValuePair<int, int>>();

        public MainboardControl(string modelName, CpuEnum cpuCodeName)
        {
            _modelName = modelName;
            _cpuCodeName = cpuCodeName;
            createVoltages();
        }

        /// <summary>
        /// Any of these calls may add nothing: a chip that fails to initialize, or has no matching
        /// SMBIOS entry, is left out without an error.
        /// </summary>
        private void createVoltages()
        {
            addChipMP(PropertyNameEnum.SA, 64);

            addChipUP(PropertyNameEnum.CPUAVCCIN, 34, 1, 2490, true);
            addChipUP(PropertyNameEnum.PVDDQ_AB, 34, 3, 2490, true);
            addChipUP(PropertyNameEnum.CPUVTT, 34, 2, 2490, true);

            addChipUP(PropertyNameEnum.VCCANA, 42, 1, 2490, true);
            addChipUP(PropertyNameEnum.PVDDQ_CD, 42, 2, 2490, true);
            addChipUP(PropertyNameEnum.CPUVCCIO, 42, 3, 2490, true);
        }

        private void addChipMP(PropertyNameEnum propertyName, byte address)
        {
            var infos = _smbios.SystemInfos;
            var chip = new MP2940A(propertyName, address);
            if (chip.IsInitialized)
            {
                // Enum.Parse throws ArgumentException if SystemInfoEnum has no member named like
                // the property, so each property passed here needs a matching member.
                var infoEnum = (SystemInfoEnum)Enum.Parse(typeof(SystemInfoEnum), propertyName.ToString());
                if (infos.ContainsKey(infoEnum))
                {
                    var info = infos[infoEnum];
                    // The step is fixed at 10 here, while addChipUP passes its step argument, 25
                    // by default.
                    chip.SetControlRange(info.Min, info.Max, 10, info.Default);
                    _nameVoltagePairs.Add(propertyName, chip);
                    _voltageRanges.Add(propertyName, new KeyValuePair<int, int>(info.Min, info.Max));
                }
            }
        }

        private void addChipUP(PropertyNameEnum propertyName, byte address, byte regOut, int rOhm, bool isSink, int step = 25)
        {
            var infos = _smbios.SystemInfos;
            var chip = new UP1816P(propertyName, address, regOut, rOhm, true);
            if (chip.IsInitialized)
            {
                var infoEnum = (SystemInfoEnum)Enum.Parse(typeof(SystemInfoEnum), propertyName.ToString());
                if (infos.ContainsKey(infoEnum))
                {
                    var info = infos[infoEnum];
                    chip.SetControlRange(info.Min, info.Max, step, info.Default);
                    _nameVoltagePairs.Add(propertyName, chip);
                    _voltageRanges.Add(propertyName, new KeyValuePair<int, int>(info.Min, info.Max));
                }
            }
        }


        /// <summary>
        /// Filled on first read while Type is still null: Type takes the model name and Conditions
        /// an empty list.
        /// </summary>
        public ProfileSetting.ProfileType ProfileType
        {
            get
            {
                if (_profileType.Type == null)
                {
                    _profileType.Type = _modelName;
                    _profileType.Conditions = new List<string>();
                }

                return _profileType;
            }
        }

        /// <summary>
        /// Lines are split at '='. A line without one throws IndexOutOfRangeException, and a
        /// repeated name throws ArgumentException before any voltage is set. Names with no control
        /// are ignored, and a value that does not parse as an integer throws.
        /// </summary>
        public void Load(List<string> profile)
        {
            var dict = new Dictionary<string, string>();
            foreach (var text in profile)
            {
                string[] array = text.Split('=');
                dict.Add(array[0], array[1]);
            }

            foreach (var name in _nameVoltagePairs.Keys)
            {
                var propertyName = name.ToString();
                if (dict.ContainsKey(propertyName))
                {
                    int voltage = Int32.Parse(dict[propertyName]);
                    KeyValuePair<int, int> range;
                    // Bounds are inclusive: with a range of 500..1500, 1500 is applied but 1501 is
                    // skipped and that control keeps its voltage.
                    if (_voltageRanges.TryGetValue(name, out range) && (voltage < range.Key || voltage > range.Value))
                    {
                        continue;
                    }
                    _nameVoltagePairs[name].SetVoltage(voltage);
                }
            }
        }

        /// <summary>
        /// Writes one "Name=value" line per registered control, the format Load reads back.
        /// </summary>
        public void Save(out List<string> profile)
        {
            profile = new List<string>();

            string profileItem;
            foreach (PropertyNameEnum name in _nameVoltagePairs.Keys)
            {
                profileItem = name.ToString() + "=";
                profileItem += _nameVoltagePairs[name].GetVoltage().ToString();
                profile.Add(profileItem);
            }
        }
    }
}
