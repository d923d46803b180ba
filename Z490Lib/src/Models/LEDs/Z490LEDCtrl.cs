/*
 * Drives a board's RGB lighting through a shared MCU instance, and an LED dark setting through an
 * EC register, for one model string such as "E497" or "E499". After the constructor enables MCU
 * writes, OnInitialize subscribes to the app's LED-control switch. When lighting control is on, it
 * syncs the dark state, creates the temperature controller and restores the stored per-model
 * setting. Effect models are built from what the MCU currently reports (CreateModel) and sent back
 * through OnApply, which also records each zone's effect, via updateSetting, in a comma-joined
 * string kept in application settings. Load and Save convert the same state to and from
 * "key=value" profile lines, and both do nothing once a NOP mode has marked the MCU as failed.
 */
using ELeetX.Core;
using ELeetX.Core.Events;

using Prism.Events;

using System;

using System.Collections.Generic;


using System.Windows.Media;
using Z590Lib.Hardware.LPC;
using Z490Lib.Hardware.MCU;

using LightingEffects = Z590Lib.Models.LEDs.LightingEffects;

using Z590Lib.Models.LEDs.LightingEffects;
using Z490Lib.Models.LEDs.Z490;
using Z490Lib.Properties;
using MyNetLibrary;

namespace Z490Lib.Models.LEDs
{
    class Z490LEDCtrl : ILEDCtrl,IProfile
    {
        IEventAggregator _eventAggregator;
        Z490Mcu _mcu;
        /// <summary>
        /// Mirrors the app-wide LED-control switch; onLEDCtrlOn only acts when the incoming value
        /// differs from it.
        /// </summary>
        bool _isLEDCtrlOn = false;

        ELeetXSetting.ProfileType _profileType;
        /// <summary>
        /// Profile key whose value names the active zone, e.g. "LEDZone=EXT_RGB".
        /// </summary>
        const string LED_ZONE = "LEDZone";

        EC _ec;
        /// <summary>
        /// Page and register of the EC byte whose bit 0 holds the LED-on state; used by initialDark
        /// and setDark.
        /// </summary>
        const byte DARK_PAGE = 0xc4;
        const byte DARK_REG = 0x4f;
        /// <summary>
        /// True when the LEDs are lit, i.e. dark mode is off; taken as true when the EC lacks dark
        /// support.
        /// </summary>
        bool _isLEDOn = false;
        /// <summary>
        /// Set by McuLEDModeToLightEffect on a NOP mode and never cleared in this class; it blocks
        /// Load, Save and InitializeMcu.
        /// </summary>
        bool _isMcuFailed = false;

        /// <summary>
        /// Model selects the settings key and whether the onboard ARGB zone exists ("E497" only).
        /// </summary>
        public Z490LEDCtrl(string model)
        {
            Model = model;
            _mcu = Z490Mcu.Instance;
            // The InitializeMcu setter calls EnableWrite on the shared MCU, so _initializeMcu
            // becomes true only if enabling writes succeeded.
            InitializeMcu = true;
            
        }

        public void OnInitialize(IEventAggregator ea)
        {            
            // Everything below needs the MCU writes enabled by the constructor; if EnableWrite
            // failed, the object never subscribes to the switch and stays idle.
            if (_initializeMcu)
            {
                initialInfo();
                _eventAggregator = ea;
                _eventAggregator?.GetEvent<LEDControlOn>()?.Subscribe(onLEDCtrlOn);
                // The subscription only reports later changes, so the current switch state is read
                // once here.
                _isLEDCtrlOn = AppProperties.IsLEDControlOn;
                
                if(_isLEDCtrlOn)
                {
                    initialLED();
                }
            }
        }

        /// <summary>
        /// Order matters: the dark state is synced first, then TemperatureCtrl is created, because
        /// LoadSetting goes through CreateModel and OnApply, which consult _tempCtrl. When no valid
        /// stored setting exists, SaveSetting writes one built from the MCU's current modes.
        /// </summary>
        private void initialLED()
        {
            initialDark();

            _tempCtrl = new TemperatureCtrl(this);
            if (!LoadSetting())
            {
                SaveSetting();
            }
        }

        public Z490Mcu Mcu => _mcu;
        string _product;
        string _mcuVersion;
        private void initialInfo()
        {
            // Retries enabling MCU writes, so the lazy Product and McuVersion getters can succeed
            // after a failed attempt in the constructor.
            if (!_initializeMcu)
                InitializeMcu = true;
            byte modeCount;
            ProductID productid;
            byte majoVer, minorVer;
            if (_initializeMcu && _mcu.ReadInformation(out modeCount, out productid, out majoVer, out minorVer))
            {
                _product = productid.ToString();
                // The minor version is zero-padded to two digits: major 1 and minor 5 give "1.05".
                // If the read fails, both fields stay null and the getters try again on the next
                // access.
                _mcuVersion = majoVer.ToString() + '.' + minorVer.ToString("00");
            }
        }

        /// <summary>
        /// Switching on reuses an existing temperature controller and only reloads the stored
        /// setting; the first time, it runs the full initialLED. Switching off persists the current
        /// modes before disabling temperature control and telling the page to disable.
        /// </summary>
        private void onLEDCtrlOn(bool isOn)
        {
            if (_isLEDCtrlOn != isOn)
            {
                _isLEDCtrlOn = isOn;
                if (isOn)
                {
                    if (_tempCtrl == null)
                        initialLED();
                    else
                        LoadSetting();
                    IsUpdateData = true;
                    LEDPageEnable?.Invoke(this, true);
                }
                else
                {
                    SaveSetting();
                    _tempCtrl?.DoDisable();
                    LEDPageEnable?.Invoke(this, false);
                }
            }
        }        

        /// <summary>
        /// The LED zone that has LED power
        /// </summary>
        public LedZone ActiveLEDZone { get; set; }

        public event EventHandler<bool> McuFailed;
        public event EventHandler<bool> LEDPageEnable;

        /// <summary>
        /// Relies on each non-NOP LEDLightEffectMode having a LightEffect member of the same name,
        /// since Enum.Parse throws otherwise. NOP is read as a failed MCU: the flag blocks later
        /// Load and Save, McuFailed is raised and StaticOff is returned.
        /// </summary>
        public LightEffect McuLEDModeToLightEffect(LEDLightEffectMode mode)
        {
            if (mode == LEDLightEffectMode.NOP)
            {
                _isMcuFailed = true;
                McuFailed?.Invoke(this, true);
                return LightEffect.StaticOff;
            }
            return (LightEffect)Enum.Parse(typeof(LightEffect), mode.ToString());
        }

        /// <summary>
        /// Builds an effect model for the zone, seeded from what the MCU currently reports; if a
        /// read fails, the model keeps its own defaults. Every model except StaticOff is subscribed
        /// to onValueChanged, so user edits go straight to the hardware. Unhandled effects return
        /// null.
        /// </summary>
        public ILightEffect CreateModel(LedZone zone, LightEffect effect)
        {            
            switch (effect)
            {
                case LightEffect.StaticOff:
                    {
                        // StaticOff is represented by a StaticOn model built with true, and it
                        // gets no change handler.
                        return new StaticOn(true);
                    }
                case LightEffect.StaticOn:
                    {
                        StaticOn model = new StaticOn(false);
                        if (_mcu.GetStaticOn(zone, out byte brightness, out Color c))
                        {
                            model.Brightness = brightness;
                            model.StaticOnColor = c.ToString();
                        }
                        model.ValueChanged += onValueChanged;
                        return model;
                    }

                case LightEffect.Breathing:
                    {
                        Breathing model = new Breathing();
                        if (_mcu.GetBreathing(zone, out byte brightness, out Color color1, out Color color2, out int speed))
                        {
                            model.Brightness = brightness;
                            model.Color1 = color1.ToString();
                            model.Color2 = color2.ToString();
                            model.Speed = speed;
                        }
                        model.ValueChanged += onValueChanged;
                        return model;
                    }
                case LightEffect.Rainbow:
                    {
                        Rainbow model = new Rainbow();
                        if (_mcu.GetRainbow(zone, out byte brightness, out int speed))
                        {
                            model.Brightness = brightness;
                            model.Speed = speed;
                        }
                        model.ValueChanged += onValueChanged;
                        return model;
                    }

                case LightEffect.Pulse:
                    {
                        Pulse model = new Pulse();
                        if (_mcu.GetPulse(zone, out byte brightness, out List<Color> colors, out int speed))
                        {
                            model.Colors = LightingEffect.GetColorStrs(255, colors);
                            model.Brightness = brightness;
                            model.Speed = speed;
                        }
                        model.ValueChanged += onValueChanged;
                        return model;
                    }
                case LightEffect.RainbowWave:
                    {
                        RainbowWave model = new RainbowWave();
                        if (_mcu.GetRainbowWave(zone, out byte brightness, out int speed))
                        {
                            model.Brightness = brightness;
                            model.Speed = speed;
                        }

                        model.ValueChanged += onValueChanged;
                        return model;
                    }

                case LightEffect.Wave:
                    {
                        Wave model = new Wave();
                        if (_mcu.GetWave(zone, out byte brightness, out Color c, out int speed))
                        {
                            model.Color = c.ToString();
                            model.Brightness = brightness;
                            model.Speed = speed;
                        }
                        model.ValueChanged += onValueChanged;
                        return model;
                    }

                case LightEffect.ColorStack:
                    {
                        ColorStack model = new ColorStack();
                        if (_mcu.GetColorStack(zone, out byte brightness, out List<Color> colors, out int speed))
                        {
                            model.Colors = LightingEffect.GetColorStrs(255, colors);
                            model.Brightness = brightness;
                            model.Speed = speed;
                        }
                        model.ValueChanged += onValueChanged;
                        return model;
                    }

                case LightEffect.Star:
                    {
                        Star model = new Star();
                        if (_mcu.GetStar(zone, out byte brightness, out int speed))
                        {
                            model.Brightness = brightness;
                            model.Speed = speed;
                        }
                        model.ValueChanged += onValueChanged;
                        return model;
                    }
                case LightEffect.Temperature:
                    {
                            
                        // Temperature models come from the temperature controller, so this case
                        // needs _tempCtrl, which only initialLED creates.
                        _tempCtrl.GetTemperature(zone, out Temperature model);
                        model.ValueChanged += onValueChanged;
                        return model;
                    }
                default:
                    return null;

            }
        }

        /// <summary>
        /// Edits are applied to ActiveLEDZone, not to the zone the model was created for, so a
        /// model edited while another zone is active changes that zone.
        /// </summary>
        private void onValueChanged(object sender, LightEffect e)
        {

            OnApply(ActiveLEDZone, sender as ILightEffect);
        }

        /// <summary>
        /// updateSetting runs first, so the chosen effect is recorded even when the temperature
        /// controller takes over; if TemperatureCtrl.OnApply returns true, the MCU is not written
        /// here. Colors are combined with the model's brightness through LightingEffect.GetColor or
        /// GetColors before being sent.
        /// </summary>
        public void OnApply(LedZone zone, ILightEffect model)
        {
            updateSetting(zone, model);
            if (_tempCtrl != null && _tempCtrl.OnApply(zone, model))
                return;

            // A Temperature effect that the temperature controller does not claim matches no case,
            // and nothing is written.
            switch(model.LightEffect )
            {
                case LightEffect.StaticOff:
                    _mcu.SetStaticOff(zone);
                    break;
                case LightEffect.StaticOn:
                    StaticOn staticOn =  model as StaticOn;
                    Color c = LightingEffect.GetColor(staticOn.Brightness, staticOn.StaticOnColor);
                    _mcu.SetStaticOn(zone, c);
                    break;
                case LightEffect.Breathing:
                    Breathing breathing = model as Breathing;
                    byte brightness = breathing.Brightness;
                    Color color1 = LightingEffect.GetColor(brightness, breathing.Color1);
                    Color color2 = LightingEffect.GetColor(brightness, breathing.Color2);
                    _mcu.SetBreathing(zone, brightness, color1, color2, breathing.Speed);
                    break;
                case LightEffect.Rainbow:
                    Rainbow rainbow=model as Rainbow;
                    _mcu.SetRainbow(zone, rainbow.Brightness, rainbow.Speed);
                    break;
                case LightEffect.Pulse:
                    Pulse pulse = model as Pulse;
                    brightness = pulse.Brightness;
                    _mcu.SetPulse(zone, brightness,LightingEffect.GetColors(brightness, pulse.Colors), pulse.Speed);
                    break;
                case LightEffect.RainbowWave:
                    RainbowWave rainbowwave = model as RainbowWave;
                    _mcu.SetRainbowWave(zone, rainbowwave.Brightness, rainbowwave.Speed);
                    break;

                case LightEffect.Wave:
                    Wave wave = model as Wave;
                    brightness = wave.Brightness;
                    if (_mcu.SetWave(zone, brightness, LightingEffect.GetColor(brightness, wave.Color), wave.Speed))
                    {
                        if (_mcu.GetWave(zone, out byte b, out Color c1, out int s))
                        {
                        }
                    }
                    break;

                case LightEffect.ColorStack:
                    ColorStack stack = model as ColorStack;
                    brightness = stack.Brightness;
                    _mcu.SetColorStack(zone, brightness, LightingEffect.GetColors(brightness, stack.Colors), stack.Speed);
                    break;
                case LightEffect.Star:
                    Star star = model as Star;
                    _mcu.SetStar(zone, star.Brightness, star.Speed);
                    break;

            }

        }

        public string Model { get; private set; }
        public ILightEffect ExtRGBModel { get; set; }
        public ILightEffect ExtARGBModel { get; set; }
        public ILightEffect OnboardARGBModel { get; set; }



        public bool IsUpdateData { get; set; }

        /// <summary>
        /// On first read, fills in the type "Z490LED" with one condition, "Model=&lt;Model&gt;"
        /// (e.g. "Model=E497"); later reads return the same values.
        /// </summary>
        public ELeetXSetting.ProfileType ProfileType
        {
            get
            {
                if (_profileType.Type == null)
                {
                    _profileType.Type = "Z490LED";
                    _profileType.Conditions = new List<string>(); ;
                    _profileType.Conditions.Add("Model=" + Model);
                }
                return _profileType;
            }
        }
        /// <summary>
        /// Looks up two keys per zone, e.g. "EXT_ARGB" holding the effect name and "EXT_ARGBModel"
        /// holding the model's profile string. With both present, the model is created from the MCU
        /// state and then overwritten by SetProfile; otherwise a StaticOff model is produced.
        /// Always returns true.
        /// </summary>
        private bool loadZone(LedZone zone, out ILightEffect model, Dictionary<string,string> pairs)
        {
            model = null;
            string key = zone.ToString();
            string key2 = key + "Model";
            if (pairs.ContainsKey(key) && pairs.ContainsKey(key2))
            {
                LightEffect effect = (LightEffect)Enum.Parse(typeof(LightEffect), pairs[key]);
                model = CreateModel(zone, effect);
                
                model.SetProfile(pairs[key2]);
            }
            else
            {
                model= CreateModel(zone, LightEffect.StaticOff);

            }
            return true;
        }

        /// <summary>
        /// Each line is split on '=' and only the first two parts are kept, so a value containing
        /// '=' is cut short; a line without '=' or a repeated key throws.
        /// </summary>
        public void Load(List<string> profile)
        {
            if (_isMcuFailed)
                return;
            Dictionary<string, string> pairs = new Dictionary<string, string>();
            foreach (var t in profile)
            {
                string[] str = t.Split('=');
                pairs.Add(str[0], str[1]);
            }
            bool isSync = false;
            // A zone name containing "SYNC" means one effect drives all zones; "NONE" leaves
            // ActiveLEDZone unchanged.
            if(pairs.ContainsKey(LED_ZONE))
            {
                var strZone = pairs[LED_ZONE];
                if (strZone.Contains("SYNC"))
                    isSync = true;

                if(strZone!= LedZone.NONE.ToString())
                    ActiveLEDZone=(LedZone)Enum.Parse(typeof(LedZone), strZone);
            }

            // Cleared first, so a zone that is not loaded, such as OB_ARGB on a non-E497 model,
            // keeps no stale model.
            ExtRGBModel = null;
            ExtARGBModel = null;
            OnboardARGBModel = null;



            if (loadZone(LedZone.EXT_RGB, out ILightEffect model, pairs))
            {
                // In sync mode the external RGB effect is applied to the sync zone; the other
                // zones' models are stored but not sent to the MCU.
                var changeZone = isSync? ActiveLEDZone:  LedZone.EXT_RGB;
                ExtRGBModel = model;
                _modeExtRGB = model.LightEffect;
                OnApply(changeZone, model);
            }
            if(loadZone(LedZone.EXT_ARGB,out model, pairs))
            {
                ExtARGBModel = model;
                _modeExtARGB = model.LightEffect;
                if (!isSync)
                    OnApply(LedZone.EXT_ARGB, model);
            }

            if(Model== "E497" && loadZone(LedZone.OB_ARGB,out model, pairs))
            {
                OnboardARGBModel = model;
                _modeOnboardARGB = model.LightEffect;
                if (!isSync)
                    OnApply(LedZone.OB_ARGB, model);
            }
            // Persists the modes that OnApply recorded through updateSetting.
            SaveSetting();
        }

        
        /// <summary>
        /// In sync mode the stored models are written; otherwise each zone is read live, and an
        /// active temperature mode wins over the MCU's reported mode. It emits two lines, e.g.
        /// "EXT_RGB=Rainbow" and "EXT_RGBModel=&lt;model profile&gt;". It returns false for a null
        /// or StaticOff model, so StaticOff zones are left out and come back as StaticOff in
        /// loadZone.
        /// </summary>
        private bool saveZone(LedZone zone, out List<string> strs)
        {
            strs = new List<string>();
            LightEffect effect = LightEffect.StaticOff;
            ILightEffect model=null;
            if (ActiveLEDZone.ToString().Contains("SYNC"))
            {
                switch(zone)
                {
                    case LedZone.EXT_RGB:
                        model = ExtRGBModel;
                        break;
                    case LedZone.EXT_ARGB:
                        model = ExtARGBModel;
                        break;
                    case LedZone.OB_ARGB:
                        model = OnboardARGBModel;
                        break;
                }
            }
            else
            {
                // Before initialLED there is no temperature controller, so no zone in temperature mode.
                if (_tempCtrl != null && _tempCtrl.TempFWs[zone].IsActive)
                {
                    model = CreateModel(zone, LightEffect.Temperature);
                }
                else
                {
                    // If the MCU read fails, model stays null and the zone is left out.
                    if (_mcu.GetLedMode(zone, out LEDLightEffectMode mode))
                    {
                        effect = McuLEDModeToLightEffect(mode);
                        model = CreateModel(zone, effect);
                    }
                }
            }
            if(model != null && model.LightEffect!=LightEffect.StaticOff)
            {
                string str = zone.ToString() + "=" + model.LightEffect.ToString();
                strs.Add(str);
                str = zone.ToString() + "Model=" + model.GetProfile();
                strs.Add(str);
                return true;
            }

            return false;
        }


        /// <summary>
        /// A failed MCU yields an empty profile. Otherwise the LEDZone line always comes first,
        /// followed by each zone that saveZone accepts.
        /// </summary>
        public void Save(out List<string> profile)
        {
            profile = new List<string>();
            if (_isMcuFailed)
                return;
            

            // An unset zone (value 0) is replaced by EXT_RGB before saving, and this also changes
            // ActiveLEDZone itself.
            ActiveLEDZone = (byte)ActiveLEDZone  == 0 ? LedZone.EXT_RGB : ActiveLEDZone;
            string str = LED_ZONE + "=" + ActiveLEDZone.ToString();
            profile.Add(str);

            
            if(saveZone(LedZone.EXT_RGB, out List<string> strs))
                profile.AddRange(strs);
            if (saveZone(LedZone.EXT_ARGB, out strs))
                profile.AddRange(strs);
            if (Model == "E497" && saveZone(LedZone.OB_ARGB, out strs))
                profile.AddRange(strs);
        }

        /// <summary>
        /// The EC instance is created here, so setDark does nothing before initialLED. When
        /// supported, bit 0 of the EC register gives the LED state; otherwise the LEDs are taken as
        /// on. The MCU dark flag is then forced to the opposite of the LED state: LEDs on with MCU
        /// dark mode on turns dark mode off. If GetDarkMode fails, nothing is written.
        /// </summary>
        private void initialDark()
        {
            _ec = new EC(80);
            IsSupportDark = isSupportDark();
            bool isOn;
            if (IsSupportDark)
            {
                byte v = _ec.Read(DARK_PAGE, DARK_REG);
                _isLEDOn = (v & 0x01) > 0;
            }
            else
                _isLEDOn = true;

            if(_mcu.GetDarkMode(out isOn)&& isOn==_isLEDOn)
            {
                _mcu.SetDarkMode(!_isLEDOn);
            }
        }

        public bool IsSupportDark { get;private set; }

        /// <summary>
        /// Combines the EC version into one number, major*256+minor, and needs at least 8: version
        /// 0.8 gives 8 and qualifies, 0.7 gives 7 and does not, and any major of 1 or more
        /// qualifies.
        /// </summary>
        private bool isSupportDark()
        {
            if (_ec.MajorVersion * 256 + _ec.MinorVersion >= 8)
                return true;
            return false;
        }
        /// <summary>
        /// Read-modify-write of the EC byte: bit 0 is set or cleared for the LED state, the other
        /// bits are kept, and bit 7 is always set before writing.
        /// </summary>
        private void setDark(bool isLEDOn)
        {
            if (_ec == null)
                return;
            if (!IsSupportDark)
                return;
            byte v = _ec.Read(DARK_PAGE, DARK_REG);
            v = isLEDOn ? (byte)(v | 0x01) : (byte)(v & 0xfe);
            v = (byte)(v | 0x80);
            _ec.Write(DARK_PAGE, DARK_REG, v);
        }
        /// <summary>
        /// The setter updates the cached state even when setDark returns early, and it writes only
        /// the EC, not the MCU dark flag.
        /// </summary>
        public bool IsLEDOn
        {
            get => _isLEDOn;
            set
            {
                _isLEDOn = value;
				setDark(_isLEDOn);
			}
        }


        bool _initializeMcu = false;
        /// <summary>
        /// Changes only when the value differs and the MCU accepts EnableWrite for it; once the MCU
        /// has failed, the flag is forced to false whatever is requested.
        /// </summary>
        public bool InitializeMcu
        {
            get => _initializeMcu;
            set
            {
                if (_initializeMcu != value && _mcu.EnableWrite(value))
                    _initializeMcu = value;
                if (_isMcuFailed)
                    _initializeMcu = false;
            }
        }

        TemperatureCtrl _tempCtrl;
        public TemperatureCtrl TempCtrl=> _tempCtrl;
        /// <summary>
        /// Needs _tempCtrl, which exists only after initialLED.
        /// </summary>
        public bool IsTempMode(LedZone zone)
        {
            return _tempCtrl.TempFWs[zone].IsActive;
        }

        /// <summary>
        /// True only while LoadSetting applies stored modes, so updateSetting does not rewrite the
        /// setting in the middle of a load.
        /// </summary>
        private bool _isLoadSetting = false;

        /// <summary>
        /// Last known effect per zone; these values make up the stored setting string.
        /// </summary>
        private LightingEffects.LightEffect _modeExtRGB = LightingEffects.LightEffect.StaticOff;
        private LightingEffects.LightEffect _modeExtARGB = LightingEffects.LightEffect.StaticOff;
        private LightingEffects.LightEffect _modeOnboardARGB = LightingEffects.LightEffect.StaticOff;
        bool _isSync = false;
        /// <summary>
        /// Reads the per-model setting "sync,extRGB,extARGB[,onboardARGB]", e.g.
        /// "True,Rainbow,Wave,Star" for E497. It returns false with no effect applied if there are
        /// fewer than three parts, an effect name is unknown, or an E497 string has only three
        /// parts (args[3] is out of range). Each zone's model is built from the MCU's current state
        /// and reapplied; in sync mode only the sync zone is written.
        /// </summary>
        public bool LoadSetting()
        {
            string setting= getSetting();
            string[] args = setting.Split(',');
            //mode, ext_rgb,ext_argb,onboard_argb
            if (args.Length < 3)
                return false;
            // Cached before parsing, so a later SaveSetting with the same content skips the write.
            _setting = setting;
            bool isSync = false;
            LightEffect modeExtRGB, modeExtARGB, modeOnboardARGB = LightEffect.StaticOff;
            try
            {
                int i = 0;
                isSync = (args[i++] == "True") ? true : false;
                modeExtRGB = (LightEffect)Enum.Parse(typeof(LightEffect),args[i++]);
                modeExtARGB = (LightEffect)Enum.Parse(typeof(LightEffect), args[i++]);
                if (Model == "E497")
                    modeOnboardARGB = (LightEffect)Enum.Parse(typeof(LightEffect), args[i++]);


            }catch(Exception)
            {
                return false;
            }
            _isLoadSetting = true;
            _isSync = isSync;
            if (isSync)
                ActiveLEDZone = Model== "E497"? LedZone.E497_SYNC : LedZone.E499_SYNC;
            _modeExtRGB = modeExtRGB;
            ExtRGBModel = CreateModel(LedZone.EXT_RGB, modeExtRGB);
            LedZone changeZone = isSync ? ActiveLEDZone : LedZone.EXT_RGB;
            OnApply(changeZone, ExtRGBModel);

            _modeExtARGB = modeExtARGB;
            ExtARGBModel = CreateModel(LedZone.EXT_ARGB, modeExtARGB);
            if (!isSync)
                OnApply(LedZone.EXT_ARGB, ExtARGBModel);

            if (Model == "E497")
            {
                _modeOnboardARGB = modeOnboardARGB;
                OnboardARGBModel = CreateModel(LedZone.OB_ARGB, modeOnboardARGB);
                if(!isSync)
                    OnApply(LedZone.OB_ARGB, OnboardARGBModel);
            }
            _isLoadSetting = false;
            return true;


        }

        private string _setting = "";
        /// <summary>
        /// When no zone is set yet, the modes are first read from the hardware. It builds e.g.
        /// "False,StaticOn,Wave" for E499 and writes it only if it differs from the cached string,
        /// so unchanged calls cause no settings save.
        /// </summary>
        public void SaveSetting()
        {
            if (ActiveLEDZone == 0)
                initialSetting();
            // The sync state comes from the active zone's name, not from _isSync.
            bool isSync = ActiveLEDZone.ToString().Contains("SYNC");
            string setting = isSync.ToString();
            setting += ',';
           
            setting += _modeExtRGB.ToString();
            setting += ',';
            setting += _modeExtARGB.ToString();
            if (Model == "E497")
            {
                setting += ',';
                setting += _modeOnboardARGB.ToString();
            }
            if (setting != _setting)
            {

                _setting = setting;
                setSetting(setting);
            }
        }

        private void initialSetting()
        {
            _modeExtRGB = getLightEffect(LedZone.EXT_RGB);
            _modeExtARGB = getLightEffect(LedZone.EXT_ARGB);
            if (Model == "E497")
                _modeOnboardARGB = getLightEffect(LedZone.OB_ARGB);
        }

        /// <summary>
        /// An active temperature mode wins; a failed MCU read gives StaticOff, and a NOP mode also
        /// flags the MCU as failed.
        /// </summary>
        private LightEffect getLightEffect(LedZone zone)
        {
            if (_tempCtrl != null && _tempCtrl.TempFWs[zone].IsActive)
            {
                return LightEffect.Temperature;
            }
            else
            {
                if (_mcu.GetLedMode(zone, out LEDLightEffectMode mode))
                {
                    return McuLEDModeToLightEffect(mode);
                }
            }
            return LightEffect.StaticOff;
        }

        /// <summary>
        /// Skipped during LoadSetting. Applying to EXT_RGB sets _isSync from the zone name, while
        /// applying to EXT_ARGB or OB_ARGB clears it; a sync zone matches no case and records
        /// nothing. The setting is saved only when a value changed.
        /// </summary>
        private void updateSetting(LedZone zone, ILightEffect model)
        {
			if (_isLoadSetting)
                return;
            bool isChanged = false;

            switch (zone)
            {
                case LedZone.EXT_RGB:
                    {
						if (_isSync != zone.ToString().Contains("SYNC"))
						{
							_isSync = zone.ToString().Contains("SYNC");
							isChanged = true;
						}
						if (_modeExtRGB != model.LightEffect)
						{
							_modeExtRGB = model.LightEffect;
							isChanged = true;
						}

					}
					break;

                case LedZone.EXT_ARGB:
                    {
						if (_isSync)
						{
							_isSync = false;
							isChanged = true;
						}
						if (_modeExtARGB != model.LightEffect)
						{
							_modeExtARGB = model.LightEffect;
							isChanged = true;
						}

					}
					
                    break;
                case LedZone.OB_ARGB:
                    {
						if (_isSync)
						{
							_isSync = false;
							isChanged = true;
						}
						if (_modeOnboardARGB != model.LightEffect)
						{
							_modeOnboardARGB = model.LightEffect;
							isChanged = true;
						}

					}
					
                    break;

            }
            if(isChanged)
                SaveSetting();

        }

        /// <summary>
        /// Models other than "E497" and "E499" get an empty string, which LoadSetting rejects
        /// because it has fewer than three parts.
        /// </summary>
        private string getSetting()
        {
            string strSetting = "";
            switch( Model)
            {
                case "E497":
                    strSetting = Settings.Default.E497SyncInfo;
                    break;
                case "E499":
                    strSetting = Settings.Default.E499SyncInfo;
                    break;
            }
            return strSetting;
        }
        /// <summary>
        /// Saves application settings right away; other models write nothing.
        /// </summary>
        private void setSetting(string info)
        {
            switch (Model)
            {
                case "E497":
                    Settings.Default.E497SyncInfo = info;
                    Settings.Default.Save();
                    break;
                case "E499":
                    Settings.Default.E499SyncInfo = info;
                    Settings.Default.Save();
                    break;
            }

        }

        /// <summary>
        /// Sends one color to the external ARGB, external RGB and internal ARGB outputs. Every call
        /// is made even after an earlier one fails, and the result is true only if all three
        /// succeed.
        /// </summary>
        public bool SetRGB(string color)
        {
            bool isOK = true;
            Color c=(Color)ColorConverter.ConvertFromString(color);
            if (!_mcu.SetExternalARGB(c, 125))
                isOK = false;

            if(! _mcu.SetExternalRGB(c))
                isOK = false;

            if(!_mcu.SetInternalARGB(c, 0))
                isOK = false;

            return isOK;
        }

        /// <summary>
        /// After the MCU loads its default profile, the temperature controller is reset too, so
        /// _tempCtrl must exist. The active zone then returns to EXT_RGB, and the modes are re-read
        /// and persisted. If the MCU load fails, nothing else changes and false is returned.
        /// </summary>
        public bool OnDefault()
        {
            if(_mcu.LoadDefaultProfile())
            {
                _tempCtrl.OnDefault();

                ActiveLEDZone = LedZone.EXT_RGB;
                _modeExtRGB = getLightEffect(LedZone.EXT_RGB);
                _modeExtARGB = getLightEffect(LedZone.EXT_ARGB);
                if (Model == "E497")
                    _modeOnboardARGB = getLightEffect(LedZone.OB_ARGB);
                SaveSetting();
                return true;
            }
            return false;

        }

        /// <summary>
        /// Read lazily; it stays null while the MCU information cannot be read, and each access
        /// then retries.
        /// </summary>
        public string Product
        {
            get
            {
                if (_product == null)
                    initialInfo();
                return _product;
            }
        }

        public string McuVersion
        {
            get
            {
                if (_mcuVersion == null)
                    initialInfo();
                return _mcuVersion;
            }
        }
    }
}
