/*
 * Lights LED zones by temperature. LEDTempCtrl keeps at most one ZoneTempCtrl per zone, builds
 * Temperature models from default thresholds and colors, and stores each zone's model in the
 * application settings as a "zone=profile" string under the product's name. OnApply routes a
 * temperature effect to a zone controller, which subscribes to the MonitorChanged event of its
 * chosen monitor and recolors the zone through ILEDCtrl.SetTempLight. A one-second timer, enabled
 * only while some controller is active, asks the mainboard's SuperIO to refresh its temperature
 * readings.
 */
namespace Z590Lib.Models.LEDs
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Timers;
    using System.Windows.Media;
    using Z590Lib.Hardware;
    using Z590Lib.Hardware.Mainboard;
    using Z590Lib.Models.LEDs.LightingEffects;
    using Z590Lib.Properties;
    using ED = ZensaLix.Hardwares.Z590;
    internal class LEDTempCtrl
    {
        #region Fields & Properties
        ILEDCtrl _ledCtrl;
        /// <summary>
        /// The same list instance is handed to every ZoneTempCtrl, so all zones index into one
        /// shared set of monitors.
        /// </summary>
        List<Monitor> _monitors = new List<Monitor>();
        /// <summary>
        /// Display names for the monitors, taken by position from the TempMonitor enum and exposed
        /// through Temperature.Monitors.
        /// </summary>
        List<string> _monitorStrs = new List<string>();
        Dictionary<ED.LEDZone, ZoneTempCtrl> _zoneTemps = new Dictionary<ED.LEDZone, ZoneTempCtrl>();
        Timer _timer;
        IMainboard _mainboard = null;
        //Temperature
        private const int TEMP_H = 80;
        private const int TEMP_M = 50;
        private const int TEMP_L = 20;
        private const string COLOR_H = "Red";
        private const string COLOR_M = "Green";
        private const string COLOR_L = "Blue";
        bool _isZoneAll = false;
        public Dictionary<ED.LEDZone, ZoneTempCtrl> ZoneTemps => _zoneTemps;
        /// <summary>
        /// Setting true deactivates every zone controller, which also unsubscribes it from its
        /// monitor; setting false leaves the controllers untouched.
        /// </summary>
        public bool IsZoneAll
        {
            get => _isZoneAll;
            set
            {
                _isZoneAll = value;
                if (_isZoneAll)
                {
                    foreach (var item in _zoneTemps.Values)
                        item.IsActived = false;
                }
            }
        }
        #endregion
        /// <summary>
        /// initialMonitors must run before LoadProfile, because loaded controllers receive
        /// _monitors. The timer is created stopped, and loaded controllers start inactive, so
        /// nothing refreshes until OnApply calls checkTimer.
        /// </summary>
        public LEDTempCtrl(ILEDCtrl ctrl)
        {
            _ledCtrl = ctrl;
            initialMonitors();
            LoadProfile();
            _timer = new Timer(1000);
            _timer.Elapsed += timerTick;
        }
        /// <summary>
        /// Stops refreshing and, through IsZoneAll, deactivates every zone.
        /// </summary>
        public void DoDisable()
        {
            _timer.Stop();
            IsZoneAll = true;
        }
        private void initialMonitors()
        {
            ELeetXCtrl ctrl = ELeetXCtrl.Instance;
            _monitors = ctrl.Mainboard.SuperIOmain.TemperatureMonitors;
            for (int i = 0; i < _monitors.Count; i++)
            {
                string monitorname = Enum.GetName(typeof(TempMonitor), i);
                _monitorStrs.Add(monitorname);
            }
        }
        /// <summary>
        /// Runs on a timer thread. Ticks before the controller is initialized do nothing; after
        /// that the mainboard is cached and only the refresh call repeats.
        /// </summary>
        private void timerTick(object sender, EventArgs e)
        {
            if (_mainboard== null)
            {
                ELeetXCtrl ctrl = ELeetXCtrl.Instance;
                if (!ctrl.IsInitialized)
                {
                    return;
                }
                _mainboard = ctrl.Mainboard;
            }
            _mainboard.SuperIOmain.UpdateMonitor(MonitorType.Temperature);
        }
        /// <summary>
        /// Enables the timer if at least one zone controller is active, and disables it otherwise.
        /// </summary>
        private void checkTimer()
        {
            bool actived = false;
            foreach (var item in _zoneTemps.Values)
            {
                if (item.IsActived)
                {
                    actived = true;
                    _timer.Enabled = true;
                    break;
                }
            }
            if (!actived)
                _timer.Enabled = false;
        }
        #region Methods
        /// <summary>
        /// Each call returns a new model, but every model shares the same _monitorStrs list.
        /// </summary>
        public Temperature GetTempDefault()
        {
            return new Temperature()
            {
                Monitors = _monitorStrs,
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
        /// For a known zone, the stored settings are kept by round-tripping the old model's profile
        /// string into a fresh default. Assigning it through Model re-applies the light if that
        /// zone is active. Always returns true.
        /// </summary>
        public bool CreateTempModel(ED.LEDZone zone,out Temperature temp)
        {
            if (_zoneTemps.ContainsKey(zone))
            {
                string profile = _zoneTemps[zone].Model.GetProfile();
                temp = GetTempDefault();
                temp.SetProfile(profile);
                _zoneTemps[zone].Model = temp;
            }
            else
            {
                temp = GetTempDefault();
                ZoneTempCtrl zoneConfig = new ZoneTempCtrl(_ledCtrl, zone,_monitors);
                zoneConfig.Model = temp;
                _zoneTemps.Add(zone, zoneConfig);
            }
            return true;
        }
        /// <summary>
        /// Deactivating before Clear unsubscribes each controller from its monitor; clearing alone
        /// would leave the handlers attached.
        /// </summary>
        public void OnDefault()
        {
            foreach (var item in _zoneTemps.Values)
            {
                item.IsActived = false;
            }
            _zoneTemps.Clear();
            _timer.Enabled = false;
        }
        /// <summary>
        /// Returns false for any effect other than Temperature and deactivates that zone's
        /// controller. A zone whose name contains "All" first deactivates every controller through
        /// IsZoneAll, so only the controller chosen below ends up active.
        /// </summary>
        public bool OnApply(ED.LEDZone zone, ILightEffect model)
        {
            bool isApply = true;
            IsZoneAll = zone.ToString().Contains("All");
            if (model.LightEffect!= LightEffect.Temperature)
            {
                if (_zoneTemps.ContainsKey(zone))
                {
                    _zoneTemps[zone].IsActived = false;
                }
                isApply = false;
            }

            if (isApply)
            {
                ZoneTempCtrl zoneConfig = null;
                // An existing controller only swaps its model when the reference differs.
                if (_zoneTemps.ContainsKey(zone))
                {
                    zoneConfig = _zoneTemps[zone];
                    if (zoneConfig.Model != model)
                        zoneConfig.Model = model as Temperature;
                }
                else if (zone == ED.LEDZone.AllZone)
                {
                    // The all-zone case first looks for a controller already holding this exact
                    // model instance.
                    foreach (var item in _zoneTemps.Values)
                    {
                        if(item.Model == model)
                        {
                            zoneConfig = item;break;
                        }
                    }
                    // Else the selected zone's controller takes it: linked zones show its effect.
                    if (zoneConfig == null)
                    {
                        var selected = ((Z590LEDCtrl)_ledCtrl).SelectedZone;
                        if (!_zoneTemps.TryGetValue(selected, out zoneConfig))
                        {
                            zoneConfig = new ZoneTempCtrl(_ledCtrl, selected, _monitors);
                            _zoneTemps.Add(selected, zoneConfig);
                        }
                        zoneConfig.Model = model as Temperature;
                    }
                }
                else
                {
                    zoneConfig = new ZoneTempCtrl(_ledCtrl, zone,_monitors);
                    zoneConfig.Model = model as Temperature;
                    _zoneTemps.Add(zone, zoneConfig);
                }
                // Activates the controller: it subscribes to its monitor and paints the zone
                // immediately.
                zoneConfig.OnApply();
            }

            // Runs in both branches, so turning a zone off can also stop the timer.
            checkTimer();
            return isApply;
        }
        #endregion

        #region Profile
        /// <summary>
        /// Uses the first stored entry with Index 0 whose first data block names this product. Only
        /// that block's Settings are read.
        /// </summary>
        public void LoadProfile()
        {
            ProfileSetting setting = Settings.Default.LEDTempProfile;
            if (setting == null)
                return;
            List<ProfileSetting.ProfileInfo> profiles = setting.Profiles;
            for (int i = 0; i < profiles.Count; i++)
            {
                if (profiles[i].Index == 0 &&
                    profiles[i].Datas[0].DetectType.Type== _ledCtrl.Product.ToString())
                {
                    loadTempZoneModels(profiles[i].Datas[0].Settings);
                    break;
                }
            }
        }
        /// <summary>
        /// Each setting is split at '=' and only the first two parts are used. A string without '='
        /// throws, and a repeated zone name makes Dictionary.Add throw. Zones missing from
        /// _ledCtrl.LEDZones are ignored, and the new controllers start inactive.
        /// </summary>
        private void loadTempZoneModels(List<string> settings)
        {
            _zoneTemps.Clear();
            Dictionary<string, string> dicZoneProfileStr = new Dictionary<string, string>();
            foreach (string setting in settings)
            {
                string[] zoneProfile = setting.Split('=');
                dicZoneProfileStr.Add(zoneProfile[0],zoneProfile[1]);
            }

            List<ED.LEDZone> ledZones = _ledCtrl.LEDZones;
            for (int i = 0; i < ledZones.Count; i++)
            {
                ED.LEDZone zone = ledZones[i];
                if (dicZoneProfileStr.ContainsKey(zone.ToString()))
                {
                    Temperature temp = GetTempDefault();
                    temp.SetProfile(dicZoneProfileStr[zone.ToString()]);
                    
                    ZoneTempCtrl zoneControl = new ZoneTempCtrl(_ledCtrl, zone,_monitors);
                    zoneControl.Model = temp;
                    _zoneTemps.Add(zone, zoneControl);
                }
            }
        }
        /// <summary>
        /// Builds a list with this product's new entry first, then appends the other stored entries
        /// after removing this product's old one. RemoveAt changes the stored list in place before
        /// the whole setting is replaced and saved.
        /// </summary>
        public void SaveProfile()
        {
            List<ProfileSetting.ProfileInfo> profiles = new List<ProfileSetting.ProfileInfo>();
            ProfileSetting.ProfileInfo profile = getProfileInfo();
            profiles.Add(profile);
            //其他
            ProfileSetting setting = Settings.Default.LEDTempProfile;
            if (setting != null)
            {
                List<ProfileSetting.ProfileInfo> profileInfos = setting.Profiles;
                for (int i = 0; i < profileInfos.Count; i++)
                {
                    if (profileInfos[i].Index == 0 &&
                        profileInfos[i].Datas[0].DetectType.Type == _ledCtrl.Product.ToString())
                    {
                        profileInfos.RemoveAt(i);
                        break;
                    }
                }
                profiles.AddRange(profileInfos);
            }

            setting = new ProfileSetting();
            setting.Profiles = profiles;
            Settings.Default.LEDTempProfile = setting;
            Settings.Default.Save();
        }
        /// <summary>
        /// Writes one "zone=profile" string for each controller, active or not.
        /// </summary>
        private ProfileSetting.ProfileInfo getProfileInfo()
        {
            List<string> zonesModels = new List<string>();
            foreach (ED.LEDZone zone in _zoneTemps.Keys)
            {
                string zonemodelStr = zone.ToString() + "=" +
                    _zoneTemps[zone].Model.GetProfile();
                zonesModels.Add(zonemodelStr);
            }
            ProfileSetting.ProfileType type = new ProfileSetting.ProfileType() { Type = _ledCtrl.Product.ToString() };
            ProfileSetting.ProfileData d = new ProfileSetting.ProfileData() { DetectType = type, Settings = zonesModels };
            List<ProfileSetting.ProfileData> profileData = new List<ProfileSetting.ProfileData>();
            profileData.Add(d);

            return new ProfileSetting.ProfileInfo()
            {
                Index = 0,
                Datas = profileData,
            };
        }
        #endregion
    }
    /// <summary>
    /// Colors one LED zone from one temperature monitor. It keeps at most one MonitorChanged
    /// subscription, on the monitor at _monitorIndex, and only while the controller is active.
    /// </summary>
    public class ZoneTempCtrl
    {
        #region Fields & Properties
        ILEDCtrl _ledCtrl;
        public ED.LEDZone Zone { get; private set; }
        Temperature _model;

        List<Monitor> _monitors = new List<Monitor>();
        bool _isActived = false;
        /// <summary>
        /// Starts at 0 and marks the monitor that holds this controller's subscription, which can
        /// differ from _model.MonitorIndex until OnApply syncs them.
        /// </summary>
        int _monitorIndex;

        /// <summary>
        /// The handler is removed while the old index still applies. If the controller is active,
        /// OnApply then subscribes to the new model's monitor and repaints.
        /// </summary>
        public Temperature Model
        {
            get => _model;
            set
            {
                if (_model != value)
                {
                    if (_model!=null && IsActived)
                        registerMonitor(false);
                    _model = value;
                    if (IsActived)
                        OnApply();
                }
            }
        }
        /// <summary>
        /// Activating goes through OnApply; deactivating only unsubscribes, and the last color
        /// stays on the LEDs.
        /// </summary>
        public bool IsActived
        {
            get => _isActived;
            set
            {
                if (_isActived != value)
                {
                    _isActived = value;
                    if (_isActived)
                        OnApply();
                    else
                        registerMonitor(false);
                }
            }
        }
        /// <summary>
        /// The MonitorIndex setter unsubscribes from the old monitor before the index moves.
        /// Removing and then adding the handler leaves exactly one subscription, because removing a
        /// handler that is not attached does nothing. _isActived is set directly so the IsActived
        /// setter does not call OnApply again.
        /// </summary>
        public void OnApply()
        {
            MonitorIndex = _model.MonitorIndex;
            _isActived = true;
            registerMonitor(false);
            registerMonitor(true);
            UpdateLight();
        }
        /// <summary>
        /// Unsubscribes from the monitor at the old index but does not subscribe to the new one;
        /// the caller must do that.
        /// </summary>
        public int MonitorIndex
        {
            get => _monitorIndex;
            set
            {
                if (_monitorIndex != value)
                {
                    _monitors[_monitorIndex].MonitorChanged -= onMonitorChanged;
                    _monitorIndex = value;
                }
            }
        }
        #endregion
        public ZoneTempCtrl(ILEDCtrl ctrl, ED.LEDZone zone,List<Monitor> monitors)
        {
            _ledCtrl = ctrl;
            Zone = zone;
            _monitors = monitors;
        }

        #region Methods
        private void registerMonitor(bool isRegister = true)
        {
            if (isRegister)
                _monitors[_monitorIndex].MonitorChanged += onMonitorChanged;
            else
                _monitors[_monitorIndex].MonitorChanged -= onMonitorChanged;
        }
        /// <summary>
        /// Ignores events while inactive and events from any monitor other than the subscribed one.
        /// </summary>
        private void onMonitorChanged(object sender, string e)
        {
            if (!IsActived)
                return;
            if (sender as Monitor == _monitors[_monitorIndex])
            {
                UpdateLight();
            }
        }
        public void UpdateLight()
        {
            // Nothing is sent when _ledCtrl is null.
            _ledCtrl?.SetTempLight(Zone, GetTempColor());
        }
        /// <summary>
        /// Reads the monitor selected by the model. Below tempM it blends low to middle, above
        /// tempM it blends middle to high, and past the ends it clamps. Alpha is always 255. With
        /// the defaults (Blue 0,0,255; Green 0,128,0; Red 255,0,0) a reading of 35 is 15 of 30
        /// steps toward green and gives (0,64,127). A reading of 65 gives (127,64,0), because the
        /// byte casts drop fractions such as 127.5.
        /// </summary>
        public Color GetTempColor()
        {
            Color colorL = (Color)ColorConverter.ConvertFromString(_model.ColorL);
            Color colorM = (Color)ColorConverter.ConvertFromString(_model.ColorM);
            Color colorH = (Color)ColorConverter.ConvertFromString(_model.ColorH);
            float temp = _monitors[_model.MonitorIndex].Value;
            int tempL = _model.TempL;
            int tempM = _model.TempM;
            int tempH = _model.TempH;
            if (temp <= tempL)
            {
                return colorL;
            }
            else if (temp == tempM)
            {
                return colorM;
            }
            else if (temp >= tempH)
            {
                return colorH;
            }
            else
            {
                float alpha = 0xff, red, green, blue;
                if (temp < tempM)
                {
                    red = ((temp - tempL) * (colorM.R - colorL.R)) / (tempM - tempL) + colorL.R;
                    green = ((temp - tempL) * (colorM.G - colorL.G)) / (tempM - tempL) + colorL.G;
                    blue = ((temp - tempL) * (colorM.B - colorL.B)) / (tempM - tempL) + colorL.B;
                    return Color.FromArgb((byte)alpha, (byte)red, (byte)green, (byte)blue);
                }
                else
                {
                    red = ((temp - tempM) * (colorH.R - colorM.R)) / (tempH - tempM) + colorM.R;
                    green = ((temp - tempM) * (colorH.G - colorM.G)) / (tempH - tempM) + colorM.G;
                    blue = ((temp - tempM) * (colorH.B - colorM.B)) / (tempH - tempM) + colorM.B;
                    return Color.FromArgb((byte)alpha, (byte)red, (byte)green, (byte)blue);
                }
            }
        }
        #endregion
    }
}
