/*
 * Drives temperature-reactive lighting by keeping one TemperatureFW per zone and routing applied
 * effects to it. OnApply sends an effect either to a single zone or, for zones whose name contains
 * "SYNC", to the EXT_RGB entry flagged as synced, and deactivates the other entries. A one-second
 * timer, enabled only while some entry is active, looks up the mainboard from ELeetXCtrl on first
 * need and updates its first sub-hardware. That same lookup hands the mainboard's temperature
 * monitors to every entry. GetTemperature turns the stored settings back into a Temperature model
 * through the Monitors name list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Z490Lib.Hardware.Mainboard;
using Z490Lib.Hardware.MCU;
using Z590Lib.Models.LEDs.LightingEffects;
using Z490Lib.Properties;

namespace Z490Lib.Models.LEDs.Z490
{
    class TemperatureCtrl
    {
        #region Members
        private Z490LEDCtrl _ledCtrl;
        private Z490Mcu _mcu;
        private IMainboard _mainboard;
        /// <summary>
        /// EXT_RGB and EXT_ARGB are always present and OB_ARGB only for model E497, so indexing
        /// with any other zone throws KeyNotFoundException.
        /// </summary>
        private Dictionary<LedZone, TemperatureFW> _tempFWs;
        private System.Timers.Timer _timer;
        public Dictionary<LedZone, TemperatureFW> TempFWs { get { return _tempFWs; }  }
        #endregion

        #region Constructor
        public TemperatureCtrl(Z490LEDCtrl ledCtrl)
        {
            _ledCtrl = ledCtrl;
            _mcu = Z490Mcu.Instance;
            _tempFWs = new Dictionary<LedZone, TemperatureFW>();
            TemperatureFW ta = new TemperatureFW(LedZone.EXT_RGB);
            // Only EXT_RGB gets a sync target, because TemperatureFW.IsSync ignores every other
            // zone.
            ta.SyncLedZone = _ledCtrl.Model == "E497" ? LedZone.E497_SYNC : LedZone.E499_SYNC;
            _tempFWs.Add(LedZone.EXT_RGB, ta);
            ta = new TemperatureFW(LedZone.EXT_ARGB);
            _tempFWs.Add(LedZone.EXT_ARGB, ta);
            if (_ledCtrl.Model == "E497")
            {
                ta = new TemperatureFW(LedZone.OB_ARGB);
                _tempFWs.Add(LedZone.OB_ARGB, ta);
            }

            _timer = new System.Timers.Timer(1000);
            _timer.Elapsed += timerTick;

            // Entries can load isActive=true from saved settings, so polling starts at once if a
            // zone was left active.
            checkTimerCount();
        }

        public void DoDisable()
        {
            _timer.Stop();
            foreach(LedZone zone in _tempFWs.Keys)
            {
                _tempFWs[zone].IsActive = false;
            }
        }
        private void timerTick(object sender, EventArgs e)
        {
            if(null == _mainboard)
            {
                initialMainboardMonitors();
            }

            _mainboard.Mainboard.SubHardware[0].Update();
        }

        private void checkTimerCount()
        {
            int count = 0;

            foreach (LedZone zone in _tempFWs.Keys)
            {
                if (_tempFWs[zone].IsActive)
                {
                    ++count;
                }
            }

            _timer.Enabled = (count > 0);
        }

        #endregion

        #region Monitors

        private List<string> _monitors = new List<string> { };

        /// <summary>
        /// Built once in the order CPU, Power, System; Temperature.MonitorIndex is a position in
        /// this list, and applyTemp parses the chosen name with Enum.Parse, so each name must equal
        /// a TempMonitor member name.
        /// </summary>
        public List<string> Monitors
        {
            get
            {
                if (_monitors.Count == 0)
                {
                    _monitors.Add(TempMonitor.CPU.ToString());
                    _monitors.Add(TempMonitor.Power.ToString());
                    _monitors.Add(TempMonitor.System.ToString());
                }

                return _monitors;
            }
        }

        /// <summary>
        /// Returns early while ELeetXCtrl is not initialized, leaving _mainboard null so later
        /// callers try again; assigning Monitors makes every active entry pick its monitor and
        /// repaint.
        /// </summary>
        private void initialMainboardMonitors()
        {
            ELeetXCtrl eLeetXCtrl = ELeetXCtrl.Instance;

            if (!eLeetXCtrl.IsInitialized)
            {
                return;
            }

            _mainboard = eLeetXCtrl.Mainboard;

            foreach(TemperatureFW fw in _tempFWs.Values)
            {
                fw.Monitors = _mainboard.TemperatureMonitors;
            }
        }
        #endregion

        #region Interface
        public bool OnApply(LedZone zone, ILightEffect model)
        {
            // Sync zones have no entry of their own; their temperature settings live under
            // EXT_RGB.
            bool isSynced = zone.ToString().Contains("SYNC");
            LedZone saveZone = isSynced ? LedZone.EXT_RGB : zone;


             if (isSynced)
            {
                if (model.LightEffect == LightEffect.Temperature)
                {
                    foreach (LedZone key in _tempFWs.Keys)
                    {
                        if (key == LedZone.EXT_RGB)
                        {
                            applyTemp(key, model as Temperature);
                            // applyTemp first stores and paints the settings; setting IsSync
                            // afterwards repaints to SyncLedZone when the flag changes, so the
                            // synced output ends up showing the color.
                            _tempFWs[key].IsSync = true;
                        }
                        else
                        {
                            _tempFWs[key].IsActive = false;
                        }
                    }

                    return true;
                }

                // A non-temperature effect on a sync zone switches temperature mode off for every
                // entry and ends the sync.
                foreach (LedZone key in _tempFWs.Keys)
                {
                    _tempFWs[key].IsActive = false;
                    _tempFWs[key].IsSync = false;
                }

                return false;
            }

            // Applying to an individual zone ends any earlier sync, so EXT_RGB paints its own zone
            // again.
            _tempFWs[LedZone.EXT_RGB].IsSync = false;
            if (model.LightEffect == LightEffect.Temperature)
            {
                applyTemp(saveZone, model as Temperature);
                return true;
            }

            _tempFWs[saveZone].IsActive = false;
            // Stops polling when this was the last active entry.
            checkTimerCount();
            return false;
        }


        /// <summary>
        /// The settings are stored only if the mainboard can be found; otherwise the call returns
        /// quietly and the saved settings stay as they were.
        /// </summary>
        private void applyTemp(LedZone zone, Temperature temp)
        {
            TempInfo tempInfo = new TempInfo()
            {
                isActive = true,
                monitor = (TempMonitor)Enum.Parse(typeof(TempMonitor), temp.Monitors[temp.MonitorIndex]),
                high = temp.TempH,
                middle = temp.TempM,
                low = temp.TempL,
                colorH = temp.ColorH,
                colorM = temp.ColorM,
                colorL = temp.ColorL
            };

            if (null == _mainboard)
            {
                initialMainboardMonitors();
            }

            if (null == _mainboard)
            {
                return;
            }

            _tempFWs[zone].SetTemp(tempInfo);
            _timer.Enabled = true;
        }

        public void OnDefault()
        {
            foreach (var fw in _tempFWs.Values)
            {
                fw.LoadDefault();
            }
        }
        /// <summary>
        /// Always returns true; e.g. a stored Power monitor gives MonitorIndex 1, its position in
        /// Monitors.
        /// </summary>
        public bool GetTemperature(LedZone zone, out Temperature temp)
        {
            TempInfo tempInfo = _tempFWs[zone].TempInfo;
            temp = new Temperature();
            temp.Monitors = Monitors;
            temp.MonitorIndex =  Monitors.IndexOf(tempInfo.monitor.ToString());
            temp.TempH = tempInfo.high;
            temp.TempM = tempInfo.middle;
            temp.TempL = tempInfo.low;
            temp.ColorH = tempInfo.colorH;
            temp.ColorM = tempInfo.colorM;
            temp.ColorL = tempInfo.colorL;

            return true;
        }
        #endregion
    }
}
