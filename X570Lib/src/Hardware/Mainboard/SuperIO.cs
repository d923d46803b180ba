/*
 * Assembles the mainboard's monitor lists and voltage controls on top of one ISuperIO source. The
 * constructor sets the SMBIOS instance and the mainboard model string first, because the later
 * build steps read them. It then fills fixed voltage, temperature and fan lists whose Index values
 * are the channel numbers passed to the ISuperIO getters, and finally builds the UP1816P voltage
 * controls. UpdateMonitor and Update overwrite each Monitor's Value in place, and the list
 * properties return those same list objects, so holders of the lists see fresh readings. A voltage
 * control is kept only when it reports IsInitialized, with its range taken from SMBIOS system info
 * when present and from fixed fallback numbers otherwise.
 */
using ELeetX.Core.Enums;
using MyNetLibrary;
using System.Collections.Generic;
using X570Lib.Hardware.LPC;
using X570Lib.Models;
using Z590Lib.Hardware;

namespace X570Lib.Hardware.Mainboard
{
    internal class SuperIO : IHardware, ISuperIOmain
    {
        private readonly ISuperIO _superIO = null;
        private readonly SMBIOS _smbios = null;
        /// <summary>
        /// Read once in the constructor and only compared with "A577" to choose the fan labels.
        /// </summary>
        private string _model = null;

        /// <summary>
        /// Filled once in the constructor and never cleared; the Monitor objects are updated in
        /// place by UpdateMonitor.
        /// </summary>
        private readonly List<Monitor> _voltages = new List<Monitor>();
        private readonly List<Monitor> _temperatures = new List<Monitor>();
        private readonly List<Monitor> _fans = new List<Monitor>();

        public SuperIO(ISuperIO superIO)
        {
            _superIO = superIO;
            _smbios = SMBIOS.Instance;
            // _model must be set before createFanMonitors runs, and _smbios before
            // createVoltageCtrl, which reads its SystemInfos and IsExtremeOCMode.
            var mb = ELeetXCtrl.Instance.Mainboard;
            _model = mb.MainboardModel;

            createVoltageMonitors();
            createTempMonitors();
            createFanMonitors();
            createVoltageCtrl();
        }

        /// <summary>
        /// Uses channels 6, 4 and 7 of the source. UpdateMonitor divides each reading by 1000, so a
        /// raw 12000 shows as 12.
        /// </summary>
        private void createVoltageMonitors()
        {
            _voltages.Add(new Monitor("+12V", 6, MonitorType.Voltage));


            _voltages.Add(new Monitor("VCC (+5V)", 4, MonitorType.Voltage));
            _voltages.Add(new Monitor("VCC3", 7, MonitorType.Voltage));
        }

        /// <summary>
        /// Channels 3 and 6 are not exposed. Temperature values are stored exactly as the source
        /// returns them.
        /// </summary>
        private void createTempMonitors()
        {
            _temperatures.Add(new Monitor(PropertyNameEnum.TemperatureMotherboard,0, MonitorType.Temperature));
            _temperatures.Add(new Monitor(PropertyNameEnum.TemperatureChipset, 1, MonitorType.Temperature));
            _temperatures.Add(new Monitor(PropertyNameEnum.TemperatureVRM, 2, MonitorType.Temperature));
            _temperatures.Add(new Monitor(PropertyNameEnum.TemperatureStorage1, 4, MonitorType.Temperature));
            _temperatures.Add(new Monitor(PropertyNameEnum.TemperatureStorage2, 5, MonitorType.Temperature));
            _temperatures.Add(new Monitor(PropertyNameEnum.TemperatureSystem, 7, MonitorType.Temperature));
        }

        /// <summary>
        /// Both branches cover channels 0–7. On model "A577", channels 3 and 7 are labelled as CPU
        /// fans and channel 7 sits before channel 4 in the list, so list position does not match
        /// channel number there.
        /// </summary>
        private void createFanMonitors()
        {
            if (_model == "A577")
            {
                _fans.Add(new Monitor(PropertyNameEnum.PumpSpeed, 0, MonitorType.Fan));
                _fans.Add(new Monitor(PropertyNameEnum.FanSpeed2, 1, MonitorType.Fan));
                _fans.Add(new Monitor(PropertyNameEnum.FanSpeed3, 2, MonitorType.Fan));
                _fans.Add(new Monitor(PropertyNameEnum.FanSpeedCpu1, 3, MonitorType.Fan));
                _fans.Add(new Monitor(PropertyNameEnum.FanSpeedCpu2, 7, MonitorType.Fan));
                _fans.Add(new Monitor(PropertyNameEnum.FanSpeed4, 4, MonitorType.Fan));
                _fans.Add(new Monitor(PropertyNameEnum.FanSpeed5, 5, MonitorType.Fan));
                _fans.Add(new Monitor(PropertyNameEnum.FanSpeedAux, 6, MonitorType.Fan));
            }
            else
            {
                _fans.Add(new Monitor(PropertyNameEnum.PumpSpeed, 0, MonitorType.Fan));
                _fans.Add(new Monitor(PropertyNameEnum.FanSpeed2, 1, MonitorType.Fan));
                _fans.Add(new Monitor(PropertyNameEnum.FanSpeed3, 2, MonitorType.Fan));
                _fans.Add(new Monitor(PropertyNameEnum.FanSpeed1, 3, MonitorType.Fan));
                _fans.Add(new Monitor(PropertyNameEnum.FanSpeed4, 4, MonitorType.Fan));
                _fans.Add(new Monitor(PropertyNameEnum.FanSpeed5, 5, MonitorType.Fan));
                _fans.Add(new Monitor(PropertyNameEnum.FanSpeed6, 6, MonitorType.Fan));
                _fans.Add(new Monitor(PropertyNameEnum.FanSpeedSystem, 7, MonitorType.Fan));
            }
        }

        /// <summary>
        /// Builds the controls in a fixed order, and each one is appended only if IsInitialized is
        /// true. VoltageControls can therefore hold fewer entries than rails tried, or none.
        /// </summary>
        private void createVoltageCtrl()
        {
            VoltageControls = new List<IVoltageCtrl>();

            var sysInfos = _smbios.SystemInfos;

            UP1816P _dimmVoltage;
            UP1816P _voltage;


            // Kept in its own variable even when not added, because the later MEM_VTT and MEM_VREF
            // steps read its voltage and attach to its VoltageChanged event.
            _dimmVoltage = new UP1816P("DIMM Voltage", 0x20, 1, 1200, 2490, true, _superIO, 3); // VDDQ HSL ADDR 2
            if (_dimmVoltage.IsInitialized)
            {
                var infoMode = SMBIOS.SystemInfoMode.DIMMVoltage;
                // When SMBIOS has an entry for the rail, its Min, Max and Default fill the first,
                // second and fourth SetControlRange arguments. Without one, this rail falls back
                // to 1000 and 1600, or 1000 and 2300 in extreme OC mode, with 1200 fourth.
                if (sysInfos.ContainsKey(infoMode))
                {
                    var info = sysInfos[infoMode];
                    _dimmVoltage.SetControlRange(info.Min, info.Max, 25, info.Default);
                }
                else
                {
                    _dimmVoltage.SetControlRange(1000, _smbios.IsExtremeOCMode ? 2300 : 1600, 25, 1200);
                }

                VoltageControls.Add(_dimmVoltage);
            }


            // _voltage is reused for each later rail, so only VoltageControls keeps a reference to
            // the earlier instances.
            _voltage = new UP1816P("VDDP", 0x24, 1, 900, 2490, true, _superIO, 9);    // VDD_SOC HSL ADDR 5
            if (_voltage.IsInitialized)
            {
                var infoMode = SMBIOS.SystemInfoMode.VDDP;
                if (sysInfos.ContainsKey(infoMode))
                {
                    var info = sysInfos[infoMode];
                    _voltage.SetControlRange(info.Min, info.Max, 25, info.Default);
                }
                else
                {
                    _voltage.SetControlRange(900, _smbios.IsExtremeOCMode ? 1600 : 1300, 25, 900);
                }

                VoltageControls.Add(_voltage);
            }

            // Follows the same pattern as VDDP: the SMBIOS values win, and otherwise the fallback
            // upper bound rises from 1300 to 1600 in extreme OC mode.
            _voltage = new UP1816P("VDDP_ALW", 0x2A, 3, 900, 2490, true, _superIO, 11);  // VDD_SOC_ALW
            if (_voltage.IsInitialized)
            {
                var infoMode = SMBIOS.SystemInfoMode.VDDP_ALW;
                if (sysInfos.ContainsKey(infoMode))
                {
                    var info = sysInfos[infoMode];
                    _voltage.SetControlRange(info.Min, info.Max, 25, info.Default);
                }
                else
                {
                    _voltage.SetControlRange(900, _smbios.IsExtremeOCMode ? 1600 : 1300, 25, 900);
                }

                VoltageControls.Add(_voltage);
            }

            // The two 1.8 V rails and this PLL rail share the fallback 1800 to 2000, or 2500 in
            // extreme OC mode.
            _voltage = new UP1816P("1.8V_PLL", 0x24, 2, 1800, 2490, true, _superIO, 19); // VDD_18_SOCPLL
            if (_voltage.IsInitialized)
            {
                var infoMode = SMBIOS.SystemInfoMode.PLL1d8V;
                if (sysInfos.ContainsKey(infoMode))
                {
                    var info = sysInfos[infoMode];
                    _voltage.SetControlRange(info.Min, info.Max, 25, info.Default);
                }
                else
                {
                    _voltage.SetControlRange(1800, _smbios.IsExtremeOCMode ? 2500 : 2000, 25, 1800);
                }

                VoltageControls.Add(_voltage);
            }

            _voltage = new UP1816P("SB_SOC", 0x26, 1, 950, 2490, true, _superIO, 16);    // VDD_1p1_SOC
            if (_voltage.IsInitialized)
            {
                var infoMode = SMBIOS.SystemInfoMode.SB_SOC;
                if (sysInfos.ContainsKey(infoMode))
                {
                    var info = sysInfos[infoMode];
                    _voltage.SetControlRange(info.Min, info.Max, 25, info.Default);
                }
                else
                {
                    _voltage.SetControlRange(950, _smbios.IsExtremeOCMode ? 1600 : 1300, 25, 950);
                }

                VoltageControls.Add(_voltage);
            }

            _voltage = new UP1816P("SB_SOC_ALW", 0x26, 3, 950, 2490, true, _superIO, 12); // VDD_1p1_SOC_ALW
            if (_voltage.IsInitialized)
            {
                var infoMode = SMBIOS.SystemInfoMode.SB_SOC_ALW;
                if (sysInfos.ContainsKey(infoMode))
                {
                    var info = sysInfos[infoMode];
                    _voltage.SetControlRange(info.Min, info.Max, 25, info.Default);
                }
                else
                {
                    _voltage.SetControlRange(950, _smbios.IsExtremeOCMode ? 1600 : 1300, 25, 950);
                }

                VoltageControls.Add(_voltage);
            }

            // This rail's fallback starts at 1200, unlike the 950-based SB_SOC rails above.
            _voltage = new UP1816P("SB_CLDO", 0x26, 2, 1200, 2490, true, _superIO, 10);  // VDD_SOC
            if (_voltage.IsInitialized)
            {
                var infoMode = SMBIOS.SystemInfoMode.SB_CLDO;
                if (sysInfos.ContainsKey(infoMode))
                {
                    var info = sysInfos[infoMode];
                    _voltage.SetControlRange(info.Min, info.Max, 25, info.Default);
                }
                else
                {
                    _voltage.SetControlRange(1200, _smbios.IsExtremeOCMode ? 1600 : 1400, 25, 1200);
                }

                VoltageControls.Add(_voltage);
            }

            _voltage = new UP1816P("SB_1.8V_ALW", 0x24, 3, 1800, 2490, true, _superIO, 5);  // VDD_18_SOC_ALW
            if (_voltage.IsInitialized)
            {
                var infoMode = SMBIOS.SystemInfoMode.SB_1d8V_ALW;
                if (sysInfos.ContainsKey(infoMode))
                {
                    var info = sysInfos[infoMode];
                    _voltage.SetControlRange(info.Min, info.Max, 25, info.Default);
                }
                else
                {
                    _voltage.SetControlRange(1800, _smbios.IsExtremeOCMode ? 2500 : 2000, 25, 1800);
                }

                VoltageControls.Add(_voltage);
            }

            // Fallback range is 3300 to 3800, or to 4500 in extreme OC mode, with 3300 fourth.
            _voltage = new UP1816P("CPU_3.3V_ALW", 0x2A, 1, 3300, 2490, true, _superIO, 18); // VDD_33_ALW
            if (_voltage.IsInitialized)
            {
                var infoMode = SMBIOS.SystemInfoMode.CPU_3d3V_ALW;
                if (sysInfos.ContainsKey(infoMode))
                {
                    var info = sysInfos[infoMode];
                    _voltage.SetControlRange(info.Min, info.Max, 25, info.Default);
                }
                else
                {
                    _voltage.SetControlRange(3300, _smbios.IsExtremeOCMode ? 4500 : 3800, 25, 3300);
                }

                VoltageControls.Add(_voltage);
            }

            _voltage = new UP1816P("CPU_1.8V_ALW", 0x2A, 2, 1800, 2490, true, _superIO, 8);  // VDD_18_ALW
            if (_voltage.IsInitialized)
            {
                var infoMode = SMBIOS.SystemInfoMode.CPU_1d8V_ALW;
                if (sysInfos.ContainsKey(infoMode))
                {
                    var info = sysInfos[infoMode];
                    _voltage.SetControlRange(info.Min, info.Max, 25, info.Default);
                }
                else
                {
                    _voltage.SetControlRange(1800, _smbios.IsExtremeOCMode ? 2500 : 2000, 25, 1800);
                }

                VoltageControls.Add(_voltage);
            }

            // Fallback range is 2500 to 2800, or to 3100 in extreme OC mode.
            _voltage = new UP1816P("MEM_VPP", 0x20, 3, 2500, 2490, true, _superIO, 15);  // VDD_18_VPP
            if (_voltage.IsInitialized)
            {
                var infoMode = SMBIOS.SystemInfoMode.MEM_VPP;
                if (sysInfos.ContainsKey(infoMode))
                {
                    var info = sysInfos[infoMode];
                    _voltage.SetControlRange(info.Min, info.Max, 25, info.Default);
                }
                else
                {
                    _voltage.SetControlRange(2500, _smbios.IsExtremeOCMode ? 3100 : 2800, 25, 2500);
                }

                VoltageControls.Add(_voltage);
            }




            // VDD_06_MEM_VTT / VDD_11_A / VDD_11_B
            int Vtt = _dimmVoltage.IsInitialized ? (_dimmVoltage.GetVoltage() / 2) : 600;

            // Vtt is half the DIMM control's current reading (1200 gives 600), or 600 when that
            // control is not initialized. It seeds MEM_VTT and both MEM_VREF controls, and these
            // three pass 500 and false where the other rails pass 2490 and true.
            _voltage = new UP1816P("MEM_VTT", 0x20, 2, Vtt, 500, false, _superIO, 14);  // VDD_06_MEM_VTT
            if (_voltage.IsInitialized)
            {
                var infoMode = SMBIOS.SystemInfoMode.DIMM_VTT;
                if (sysInfos.ContainsKey(infoMode))
                {
                    var info = sysInfos[infoMode];
                    // The memory-termination rails use 5 as the third SetControlRange argument
                    // instead of 25, with a fallback of 600 to 800, or 1000 in extreme OC mode.
                    _voltage.SetControlRange(info.Min, info.Max, 5, info.Default);
                }
                else
                {
                    _voltage.SetControlRange(600, _smbios.IsExtremeOCMode ? 1000 : 800, 5, 600);
                }

                VoltageControls.Add(_voltage);
                // Each termination control subscribes its OnVoltageChanged handler to the DIMM
                // control's VoltageChanged event, and the handler is never detached. Without this
                // subscription, changes to the DIMM voltage would not reach the control.
                _dimmVoltage.VoltageChanged += _voltage.OnVoltageChanged;
            }

            _voltage = new UP1816P("MEM_VREF_A", 0x22, 1, Vtt, 500, false, _superIO, 20);  // VDD_11_A
            if (_voltage.IsInitialized)
            {
                var infoMode = SMBIOS.SystemInfoMode.DIMM_VREF_A;
                if (sysInfos.ContainsKey(infoMode))
                {
                    var info = sysInfos[infoMode];
                    _voltage.SetControlRange(info.Min, info.Max, 5, info.Default);
                }
                else
                {
                    _voltage.SetControlRange(600, _smbios.IsExtremeOCMode ? 1000 : 800, 5, 600);
                }

                VoltageControls.Add(_voltage);
                // Same subscription as MEM_VTT, so a DIMM voltage change notifies all three
                // termination controls.
                _dimmVoltage.VoltageChanged += _voltage.OnVoltageChanged;
            }

            _voltage = new UP1816P("MEM_VREF_B", 0x22, 2, Vtt, 500, false, _superIO, 21);  // VDD_11_B
            if (_voltage.IsInitialized)
            {
                var infoMode = SMBIOS.SystemInfoMode.DIMM_VREF_B;
                if (sysInfos.ContainsKey(infoMode))
                {
                    var info = sysInfos[infoMode];
                    _voltage.SetControlRange(info.Min, info.Max, 5, info.Default);
                }
                else
                {
                    _voltage.SetControlRange(600, _smbios.IsExtremeOCMode ? 1000 : 800, 5, 600);
                }

                VoltageControls.Add(_voltage);
                _dimmVoltage.VoltageChanged += _voltage.OnVoltageChanged;
            }
        }


        /// <summary>
        /// Created fresh in createVoltageCtrl, so it is never null after construction.
        /// </summary>
        public List<IVoltageCtrl> VoltageControls { get; private set; }

        public List<Monitor> VoltageMonitors { get { return _voltages; } }

        public List<Monitor> TemperatureMonitors { get { return _temperatures; } }

        public List<Monitor> FanMonitors { get { return _fans; } }

        /// <summary>
        /// Divides voltage readings by 1000f and stores temperature and fan readings unchanged. Any
        /// other MonitorType leaves every value as it was.
        /// </summary>
        public void UpdateMonitor(MonitorType type)
        {
            switch (type)
            {
                case MonitorType.Voltage:
                    foreach (var v in _voltages)
                    {
                        // For example, a raw 5000 from channel 4 becomes 5.0.
                        v.Value = _superIO.GetVoltage(v.Index) / 1000f;
                    }
                    break;
                case MonitorType.Temperature:
                    foreach (var t in _temperatures)
                    {
                        t.Value = _superIO.GetTemperature(t.Index);
                    }
                    break;
                case MonitorType.Fan:
                    foreach (var f in _fans)
                    {
                        f.Value = _superIO.GetFan(f.Index);
                    }
                    break;
            }
        }


        #region IHardware implements
        public string Name
        {
            get
            {
                return "SuperIO_X570";
            }
        }

        public HardwareType HardwareType
        {
            get
            {
                return HardwareType.SuperIO;
            }
        }

        /// <summary>
        /// Returns a new empty array on each call.
        /// </summary>
        public IHardware[] SubHardware
        {
            get
            {
                return new IHardware[0];
            }
        }

        /// <summary>
        /// Does nothing, so Update keeps working after Close.
        /// </summary>
        public void Close()
        {
        }

        /// <summary>
        /// Refreshes voltages, then temperatures, then fans, each through one pass of
        /// UpdateMonitor.
        /// </summary>
        public void Update()
        {
            UpdateMonitor(MonitorType.Voltage);
            UpdateMonitor(MonitorType.Temperature);
            UpdateMonitor(MonitorType.Fan);
        }
        #endregion

    }
}
