/*
 * Drives temperature-reactive LED lighting per zone. It reads temperature sensors through the
 * SuperIO of the ELeetXCtrl singleton and keeps one ZoneTempCtrl, holding a Temperature model, for
 * each zone. It also stores those zone models in application settings, keyed by product. The
 * constructor fills the sensor tables, then loads the saved zone models, then creates a one-second
 * timer that checkTimer enables only while some zone controller is active. OnApply creates or
 * reuses a zone's controller and applies it. Each tick re-reads registered sensors and raises
 * MonitorChanged when a value changes.
 */
using ELeetX.Core;
using ELeetX.Core.Enums;
using ELeetX.Core.Interfaces;
using ELeetX.Core.Models.LightingEffects;
using SmartFan.UI.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Z790Lib.Interfaces;
using Z790Lib.Properties;

namespace Z790Lib.Models.LEDs
{
    class LEDTempCtrl: IMonitoring<int>
    {
        #region Private Fields

        private ILEDCtrl _ledCtrl;
        private ISuperIO _superIO;
        private Timer _timer;

        /// <summary>
        /// Default thresholds and colour names given to every new Temperature model by
        /// GetTempDefault.
        /// </summary>
        private const int TEMP_H = 80;
        private const int TEMP_M = 50;
        private const int TEMP_L = 20;
        private const string COLOR_H = "Red";
        private const string COLOR_M = "Green";
        private const string COLOR_L = "Blue";

        private bool _isZoneAll;

        /// <summary>
        /// Reference count per sensor; the timer only polls sensors whose count is above zero.
        /// </summary>
        private Dictionary<PropertyNameEnum, int> _registerMonitors = new Dictionary<PropertyNameEnum, int>();
        /// <summary>
        /// Last value seen per sensor, compared against on each tick to detect changes.
        /// </summary>
        private Dictionary<PropertyNameEnum, int> _monitorValues = new Dictionary<PropertyNameEnum, int>();
        /// <summary>
        /// Temperature Target Names
        /// </summary>
        private List<string> _monitorNames = new List<string>();

        /// <summary>
        /// At most one controller per zone, keyed by zone; OnApply, CreateTempModel and
        /// loadTempZoneModels all fill it.
        /// </summary>
        private Dictionary<Z790Lib.Enums.LedZoneEnum, ZoneTempCtrl> _zoneTemps = new Dictionary<Z790Lib.Enums.LedZoneEnum, ZoneTempCtrl>();
        #endregion

        #region constructors

        public LEDTempCtrl(ILEDCtrl ctrl)
        {
            _ledCtrl = ctrl;
            // initialMonitors must run before LoadProfile, because the models LoadProfile builds
            // get their sensor name list from GetTempDefault.
            initialMonitors();
            LoadProfile();

            // The timer is created disabled; checkTimer turns it on. Elapsed is raised on a
            // thread-pool thread, not the caller's thread.
            _timer = new Timer(1000);
            _timer.Elapsed += timerTick;
        }
        public void DoDisable()
        {
            _timer.Stop();
            // Setting IsZoneAll to true deactivates every zone controller.
            IsZoneAll = true;
        }
        /// <summary>
        /// Initialize Monitors
        /// </summary>
        private void initialMonitors()
        {
            var e = ELeetXCtrl.Instance;
            // Without an initialized ELeetXCtrl, _superIO and Monitors stay null and the
            // dictionaries stay empty, so GetValue returns 0 and ticks poll nothing.
            if(!e.IsInitialized)
            {
                return;
            }
            _superIO = e.SuperIO;
            Monitors = _superIO.TemperatureNames;
            for (int i = 0; i < Monitors.Length; i++)
            {
                // Display names are added in the same order as Monitors.
                _monitorNames.Add(Common.GetTempMonitorName(Monitors[i]));
                // Dictionary.Add throws if SuperIO reports the same sensor twice.
                _registerMonitors.Add(Monitors[i], 0);
                _monitorValues.Add(Monitors[i], 0);
            }
        }

        #endregion

        #region IMonitoring
        public event EventHandler<int> MonitorChanged;
        /// <summary>
        /// Temperature Found names
        /// </summary>
        public PropertyNameEnum[] Monitors { get; private set; }

        public int GetValue(PropertyNameEnum propertyName)
        {
            int value = 0;
            // Unknown sensors return 0 without touching SuperIO.
            if (_monitorValues.ContainsKey(propertyName))
            {
                value = _superIO.TemperatureMonitor(propertyName);
                // Caching the live value here means the next tick sees no change for it and raises
                // no event.
                _monitorValues[propertyName] = value;
            }
            return value;
        }

        /// <summary>
        /// Counts registrations so several users can share a sensor. For example, registering twice
        /// and then unregistering three times leaves 0, not -1. Names not in Monitors are ignored.
        /// </summary>
        public void RegisterMonitor(PropertyNameEnum propertyName, bool isRegister = true)
        {
            if (_registerMonitors.ContainsKey(propertyName))
            {
                int count = _registerMonitors[propertyName];
                count = isRegister ? count + 1 : count - 1;
                if (count < 0)
                {
                    count = 0;
                }
                _registerMonitors[propertyName] = count;
            }
        }
        private void timerTick(object sender, EventArgs e)
        {
            var rm = _registerMonitors;

            foreach (var key in rm.Keys)
            {
                // Only registered sensors are read. The event passes the sensor name as sender and
                // the new reading as the argument.
                if (rm[key] > 0)
                {
                    int v = _superIO.TemperatureMonitor(key);
                    if (v != _monitorValues[key])
                    {
                        _monitorValues[key] = v;
                        MonitorChanged.Invoke(key, v);
                    }
                }
            }
        }
        #endregion

        #region Timer
        /// <summary>
        /// Check LEDTempCtrl actived and start/stop timer
        /// </summary>
        private void checkTimer()
        {
            // The timer runs while at least one controller is active and stops otherwise.
            bool f = false;
            foreach (var ctrl in _zoneTemps.Values)
            {
                if (ctrl.IsActived)
                {
                    f = true;
                    _timer.Enabled = true;
                    break;
                }
            }
            if (!f)
            {
                _timer.Enabled = false;
            }
        }
        #endregion

        #region EffectModel
        /// <summary>
        /// Create and get a default Temperature model
        /// </summary>
        public Temperature GetTempDefault()
        {
            // Every model receives the same _monitorNames list instance.
            return new Temperature
            {
                Monitors = _monitorNames,
                MonitorIndex = 0,
                TempH = TEMP_H,
                TempM = TEMP_M,
                TempL = TEMP_L,
                ColorH = COLOR_H,
                ColorM = COLOR_M,
                ColorL = COLOR_L,
            };
        }
        /// <summary>
        /// Get Temp Controller
        /// </summary>
        public Dictionary<Z790Lib.Enums.LedZoneEnum, ZoneTempCtrl> ZoneTemps
        { get
            {
                return _zoneTemps;
            }
        }
        /// <summary>
        /// Get ZoneTempCtrl. Create while it isn't exist
        /// </summary>
        /// <param name="zone">Zone</param>
        /// <param name="temp">Temperature</param>
        /// <returns>Result</returns>
        public bool CreateTempModel(Enums.LedZoneEnum zone, out Temperature temp)
        {
            // For an existing zone, the old model is serialized and applied onto a fresh default,
            // and the result replaces the controller's model. Otherwise a new controller is
            // created with the default. The method returns true on both paths.
            if(_zoneTemps.ContainsKey(zone))
            {
                string st = _zoneTemps[zone].Model.GetProfile();
                temp = GetTempDefault();
                temp.SetProfile(st);
                _zoneTemps[zone].Model = temp;
            }
            else
            {
                temp = GetTempDefault();

                ZoneTempCtrl ctrl = new ZoneTempCtrl(_ledCtrl, zone, this);
                ctrl.Model = temp;
                _zoneTemps.Add(zone, ctrl);
            }

            return true;
        }
        #endregion
        
        public void OnDefault()
        {

            foreach (var ctrl in _zoneTemps.Values)
            {
                // Controllers are deactivated before being dropped, and the timer is then turned
                // off directly.
                ctrl.IsActived = false;
            }
            _zoneTemps.Clear();
            _timer.Enabled = false;
        }

        /// <summary>
        /// Get IsZoneAll. Stop others temp if it's true
        /// </summary>
        public bool IsZoneAll
        {
            get
            {
                return _isZoneAll;
            }
            set
            {
                // Setting false only stores the flag; it does not reactivate anything.
                _isZoneAll = value;
                if(_isZoneAll)
                {
                    foreach (var item in _zoneTemps.Values)
                    {
                        item.IsActived = false;
                    }
                }
            }
        }

        /// <summary>
        /// Apply Effect from Zone
        /// </summary>
        /// <param name="zone">Zone</param>
        /// <param name="model">Effect Model</param>
        /// <returns>Result</returns>
        public bool OnApply(Enums.LedZoneEnum zone, ILightEffect model)
        {
            bool r = true;

            // Any zone whose name contains "All" deactivates all zone controllers before the new
            // effect is applied.
            IsZoneAll = zone.ToString().Contains("All");

            // A non-temperature effect switches off this zone's temperature controller, and the
            // method returns false.
            if (model.LightEffect != LightEffectEnum.Temperature)
            {
                if(_zoneTemps.ContainsKey(zone))
                {
                    _zoneTemps[zone].IsActived = false;
                }
                r = false;
            }
            if (r)
            {
                ZoneTempCtrl ctrl = null;

                if(_zoneTemps.ContainsKey(zone))
                {
                    ctrl = _zoneTemps[zone];

                    // share same Model
                    if(ctrl.Model != model)
                    {
                        // The model is assumed to be a Temperature because its LightEffect was
                        // checked above.
                        ctrl.Model = model as Temperature;
                    }
                }
                else if(zone == Enums.LedZoneEnum.All)
                {
                    // An All zone reuses whichever controller already holds this exact model
                    // instance, and otherwise the selected zone's, whose model linked zones take.
                    foreach (var item in _zoneTemps.Values)
                    {
                        if(item.Model == model)
                        {
                            ctrl = item;
                            break;
                        }
                    }
                    if (ctrl == null)
                    {
                        var selected = _ledCtrl.SelectedZone;
                        if (!_zoneTemps.TryGetValue(selected, out ctrl))
                        {
                            ctrl = new ZoneTempCtrl(_ledCtrl, selected, this);
                            _zoneTemps.Add(selected, ctrl);
                        }
                        ctrl.Model = model as Temperature;
                    }
                }
                else
                {
                    // First temperature effect for a specific zone: a new controller is created
                    // and registered.
                    ctrl = new ZoneTempCtrl(_ledCtrl, zone, this);
                    ctrl.Model = model as Temperature;
                    _zoneTemps.Add(zone, ctrl);
                }

                // ctrl is non-null here on every branch.
                ctrl.OnApply();
            }

            // Runs on both the success and the rejection path, so deactivating a zone can stop the
            // timer.
            checkTimer();
            return r;
        }
        #region Profile
        /// <summary>
        /// Load Profile
        /// </summary>
        public void LoadProfile()
        {
            var p = Settings.Default.LEDTempProfile;
            if(p == null)
            {
                return;
            }
            var profiles = p.Profiles;
            for (int i = 0; i < profiles.Count; i++)
            {
                // Uses the first profile with Index 0 whose first data entry's DetectType matches
                // this product's name. SaveProfile writes entries in the same shape.
                if(profiles[i].Index == 0 && profiles[i].Datas[0].DetectType.Type == _ledCtrl.Product.ToString())
                {
                    loadTempZoneModels(profiles[i].Datas[0].Settings);
                    break;
                }
            }
        }
        /// <summary>
        /// Load Temp ZoneModels
        /// </summary>
        /// <param name="settings">zone & setting list</param>
        private void loadTempZoneModels(List<string> settings)
        {
            // Each setting is "Zone=profile". Only zones that exist in _ledCtrl.LEDZones and
            // appear in the settings get a controller; a repeated zone name makes Add throw.
            _zoneTemps.Clear();
            Dictionary<string, string> dic = new Dictionary<string, string>();
            foreach (string item in settings)
            {
                string[] ss = item.Split(new char[] { '=' });
                dic.Add(ss[0], ss[1]);
            }

            var zones = _ledCtrl.LEDZones;
            for (int i = 0; i < zones.Count; i++)
            {
                var zone = zones[i];
                if(dic.ContainsKey(zone.ToString()))
                {
                    var m = GetTempDefault();
                    m.SetProfile(dic[zone.ToString()]);
                    ZoneTempCtrl ctrl = new ZoneTempCtrl(_ledCtrl, zone, this);
                    ctrl.Model = m;
                    _zoneTemps.Add(zone, ctrl);
                }
            }
        }

        /// <summary>
        /// Save Effects to Profile
        /// </summary>
        public void SaveProfile()
        {
            // The fresh entry for this product goes first, followed by the previous entries with
            // the old matching one removed. The whole ProfileSetting is then replaced and saved.
            List<ProfileSetting.ProfileInfo> pis = new List<ProfileSetting.ProfileInfo>();

            var p = getProfileInfo();
            pis.Add(p);

            var old = Settings.Default.LEDTempProfile;

            if (old != null)
            {
                var ps = old.Profiles;
                for (int i = 0; i < ps.Count; i++)
                {
                    if (ps[i].Index == 0 && ps[i].Datas[0].DetectType.Type == _ledCtrl.Product.ToString())
                    {
                        ps.RemoveAt(i);
                        break;
                    }
                }
                pis.AddRange(ps);
            }

            old = new ProfileSetting();
            old.Profiles = pis;
            Settings.Default.LEDTempProfile = old;
            Settings.Default.Save();

        }

        /// <summary>
        /// Get a ProfileInfo 
        /// </summary>
        /// <returns>ProfileInfo</returns>
        private ProfileSetting.ProfileInfo getProfileInfo()
        {
            List<string> settings = new List<string>();
            foreach (var zone in _zoneTemps.Keys)
            {
                // Uses the same "Zone=profile" form that loadTempZoneModels splits on '='.
                var s = zone.ToString() + "=" + _zoneTemps[zone].Model.GetProfile();
                settings.Add(s);
            }


            ProfileSetting.ProfileType pt = new ProfileSetting.ProfileType { Type = _ledCtrl.Product.ToString() };
            ProfileSetting.ProfileData pd = new ProfileSetting.ProfileData { DetectType = pt, Settings = settings };
            List<ProfileSetting.ProfileData> ds = new List<ProfileSetting.ProfileData>();

            ds.Add(pd);
            // Index 0 and the product type are what LoadProfile and SaveProfile match on.
            return new ProfileSetting.ProfileInfo { Index = 0, Datas = ds };
        }

        #endregion
    }
}
