/*
 * Finds the lighting device by vendor and product id on HID usage page 8 and drives it through
 * Led. It translates between the zones the LED pages use (LedZoneEnum) and the device's own zones
 * (LEDZone). Each zone's effect is kept in ZoneModels as an ILightEffect. CreateModel fills a
 * model from the device's current settings and subscribes to its ValueChanged, so later edits flow
 * through OnApply, which writes the settings first and then the mode. Profile lines are written by
 * Save and read back by Load under LED_PROFILE. OnInitialize must run before ZoneModels is used,
 * and onLEDCtrlOn ignores events until it has.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZensaLix.Hardwares;
using Prism.Events;
using Prism.Ioc;
using Z790Lib.Enums;
using ELeetX.Core;
using ELeetX.Core.Events;
using ELeetX.Core.Enums;
using System.Windows.Media;
using Z790Lib.Interfaces;
using ELeetX.Core.Models.LightingEffects;
using ELeetX.Core.Interfaces;
using ZensaLix.Hardwares.Z790;

namespace Z790Lib.Models.LEDs
{
    /// <summary>
    /// ZoneTempCtrl calls back into this class through ILEDCtrl, and ELeetXProfile saves and loads
    /// it through IProfile with LED_PROFILE as the id.
    /// </summary>
    internal class LEDControl : ILEDCtrl, IProfile
    {
        private readonly IEventAggregator _ea;
        /// <summary>
        /// Stays null when no device matches. Most members use it without a null check, so they
        /// assume IsInitialized is true.
        /// </summary>
        private Led _mcu;

        /// <summary>
        /// Set to 0 by every single-zone mode write. See setLEDMode.
        /// </summary>
        private LEDMode _zoneAllMode;
        /// <summary>
        /// Created lazily by the TempCtrl getter. Close and onLEDCtrlOn read this field directly.
        /// </summary>
        private LEDTempCtrl _tempCtrl;
        /// <summary>
        /// Set from AppProperties.IsLEDControlOn in OnInitialize and updated by LEDControlOn
        /// events. onLEDCtrlOn compares against it, so a repeated value is ignored.
        /// </summary>
        private bool _isLEDCtrlOn;

        /// <summary>
        /// Filled on the first read of ProfileType and returned unchanged after that.
        /// </summary>
        private ProfileSetting.ProfileType _profileType;
        private readonly string _productType = "Z790LED";

        private const string LED_ZONE = "LEDZone";
        private const string LED_LINK = "IsLEDLinked";
        /// <summary>
        /// The id under which this control's lines are stored in ELeetXProfile and checked by
        /// IsProfileData.
        /// </summary>
        private const int LED_PROFILE = -1;

        /// <summary>
        /// The constructor searches with this id pair and uses only the first device found.
        /// </summary>
        private const ushort HID_VID = 0x3842;
        private const ushort HID_PID = 0x300E;

        public bool IsInitialized { get; private set; }
        public List<LedZoneEnum> LEDZones { get; private set; }

        public LEDControl(IEventAggregator ea, string model)
        {
            // This fallback is used whenever the device's dark-mode read fails.
            _isDarkMode = true;

            var led = HidDevice.FindAll(HID_VID, HID_PID, (UsagePage)8, false);
            // With no device, the constructor returns here. IsInitialized stays false, no event is
            // subscribed, and LEDZones and Product stay null.
            if (led.Count == 0)
                return;

            _mcu = new Led(led[0]);
            IsInitialized = _mcu.IsInitialized;
            // If the device fails to initialise, the constructor also returns early and none of
            // the fields below are set.
            if (!IsInitialized)
                return;

            _ea = ea;
            // The subscription is made only for a ready device. Until OnInitialize has created
            // ZoneModels, the handler does nothing.
            _ea?.GetEvent<LEDControlOn>()?.Subscribe(onLEDCtrlOn);
            Product = model;
            McuVersion = _mcu.McuVersion;
            bool isDarkMode;
            if (_mcu.GetDarkMode(out isDarkMode))
                _isDarkMode = isDarkMode;

            LEDZones = getLedZones();

            // On E799 the cover zone is dropped from the list, so Load, Save and updateData never
            // touch it on that model.
            if (model == "E799")
                LEDZones.Remove(LedZoneEnum.ARGB_COVER);
        }

        /// <summary>
        /// Holds the last known dark-mode state. The IsDarkMode getter refreshes it from the device
        /// on each read.
        /// </summary>
        private bool _isDarkMode;

        /// <summary>
        /// The zones the LED pages name and the device zones they light (chosen, see README): the
        /// four ARGB headers and the cover.
        /// </summary>
        private static readonly Dictionary<LedZoneEnum, LEDZone> _pageZones = new Dictionary<LedZoneEnum, LEDZone>
        {
            { LedZoneEnum.ARGB_1, LEDZone.ARGB1 },
            { LedZoneEnum.ARGB_2, LEDZone.ARGB2 },
            { LedZoneEnum.ARGB_3, LEDZone.ARGB3 },
            { LedZoneEnum.ARGB_4, LEDZone.ARGB4 },
            { LedZoneEnum.ARGB_COVER, LEDZone.ARGB5 },
        };

        /// <summary>
        /// Device zones are mapped to the pages' zones by _pageZones. First throws if the device
        /// reports a zone that _pageZones lacks.
        /// </summary>
        private List<LedZoneEnum> getLedZones()
        {
            var zones = new List<LedZoneEnum>();
            foreach (var z in _mcu.LEDZones)
            {
                // This is a reverse lookup, so device ARGB5 becomes ARGB_COVER. The result follows
                // the order in which the device reports its zones.
                LedZoneEnum zone = _pageZones.First(p => p.Value == z).Key;
                zones.Add(zone);
            }

            return zones;
        }

        /// <summary>
        /// A page's zone maps by _pageZones, a mask (All) by identical member name, so any other
        /// LedZoneEnum value needs a same-named LEDZone member or Enum.Parse throws. Save and Load
        /// both key a zone's lines by its LEDZone name.
        /// </summary>
        private LEDZone toLEDZone(LedZoneEnum zone)
        {
            LEDZone z;
            if (_pageZones.TryGetValue(zone, out z))
                return z;
            return (LEDZone)Enum.Parse(typeof(LEDZone), zone.ToString());
        }

        public void Close()
        {
            // The device profile is saved first, then the temperature settings, and then the app
            // profile through Save.
            _mcu?.SaveProfile();
            _tempCtrl?.SaveProfile();

            // Save reads ZoneModels, which exists only after OnInitialize.
            if (IsInitialized)
                ELeetXProfile.Instance.SaveProfile(LED_PROFILE, this);
        }

        /// <summary>
        /// Creates an empty ZoneModels on every call. While LED control is off it stays empty until
        /// onLEDCtrlOn turns control on.
        /// </summary>
        public void OnInitialize()
        {
            ZoneModels = new Dictionary<LedZoneEnum, ILightEffect>();

            _isLEDCtrlOn = AppProperties.IsLEDControlOn;
            if (_isLEDCtrlOn)
                updateData();
        }

        private void updateData()
        {
            var profile = ELeetXProfile.Instance;
            // If stored lines exist, Load rebuilds the models and writes them to the device.
            // Otherwise the models are built from the modes the device already has.
            if (profile.IsProfileData(LED_PROFILE))
            {
                profile.LoadProfile(LED_PROFILE, this);
            }
            else
            {
                LEDMode mode = 0;
                foreach (var lz in LEDZones)
                {
                    // A zone whose mode can't be read gets no entry. saveZone later falls back to
                    // the temperature controller or the device for that zone.
                    if (_mcu.GetLEDMode(toLEDZone(lz), out mode))
                    {
                        var effect = ToLightEffect(mode);
                        var model = CreateModel(lz, effect);
                        ZoneModels.Add(lz, model);
                    }
                }

                // Default selection is the cover on E798 and the first header on every other model.
                SelectedZone = Product == "E798" ? LedZoneEnum.ARGB_COVER : LedZoneEnum.ARGB_1;
                // After a device read, the selection is not linked.
                ActiveZone = SelectedZone;
            }
        }

        public bool IsDarkMode
        {
            get
            {
                bool isDarkMode;
                if (_mcu.GetDarkMode(out isDarkMode))
                    _isDarkMode = isDarkMode;
                return _isDarkMode;
            }
            set
            {
                // Writes only when the value differs from the cache, and updates the cache only if
                // the write succeeds, so a failed write keeps the old state.
                if (_isDarkMode != value)
                {
                    if (_mcu.SetDarkMode(value))
                        _isDarkMode = value;
                }
            }
        }

        public bool GetLightEffect(LEDZone zone, out LightEffectEnum lightEffect)
        {
            // On a failed read the result is NONE and the method returns false.
            lightEffect = LightEffectEnum.NONE;
            LEDMode mode = new LEDMode();
            if (_mcu.GetLEDMode(zone, out mode))
            {
                lightEffect = ToLightEffect(mode);
                return true;
            }

            return false;
        }

        public bool SetLightEffect(LEDZone zone, LightEffectEnum effect)
        {
            if (_mcu.SetLEDMode(zone, ToLEDMode(effect), -1))
                return true;

            return false;
        }

        public LightEffectEnum ToLightEffect(LEDMode mode)
        {
            // The cast keeps the numeric value, so a device mode maps to whichever LightEffectEnum
            // member has the same number.
            return (LightEffectEnum)mode;
        }

        public LEDMode ToLEDMode(LightEffectEnum effect)
        {
            // The effect is narrowed to byte first, so only its low 8 bits reach LEDMode.
            return (LEDMode)(byte)effect;
        }

        /// <summary>
        /// ActiveZone is where edits are applied, and it becomes All when the zones are linked.
        /// SelectedZone is the zone whose model is shown and saved under LEDZone.
        /// </summary>
        public LedZoneEnum ActiveZone { get; set; }
        public LedZoneEnum SelectedZone { get; set; }

        /// <summary>
        /// Each model type starts with its own defaults and is overwritten from the device only if
        /// the matching read succeeds. An effect value with no case returns null.
        /// </summary>
        public ILightEffect CreateModel(LedZoneEnum ledZone, LightEffectEnum effect)
        {
            // led zone to dispNet led zoneenum
            var zone = toLEDZone(ledZone);
            switch (effect)
            {
                case LightEffectEnum.NONE:
                    // The NONE model gets no ValueChanged subscription. ClearModel relies on this
                    // and skips the unsubscribe for NONE.
                    return new StaticOn(true);

                case LightEffectEnum.STATIC:
                    {
                        var model = new StaticOn(false);
                        byte b = 0;
                        System.Windows.Media.Color color = new System.Windows.Media.Color();
                        if (_mcu.GetStaticOn(zone, out b, out color))
                        {
                            model.Brightness = b;
                            // System.Windows.Media.Color.ToString gives the "#AARRGGBB" hex form
                            // that the models store.
                            model.StaticOnColor = color.ToString();
                        }
                        // From here on, any change to this model is pushed to the device through
                        // onValueChanged.
                        model.ValueChanged += onValueChanged;

                        return model;
                    }
                case LightEffectEnum.BREATHING:
                    {
                        var model = new Breathing();
                        byte b = 0;
                        System.Windows.Media.Color color1 = new System.Windows.Media.Color(), color2 = new System.Windows.Media.Color();
                        int speed = 0;
                        if (_mcu.GetBreathing(zone, out b, out color1, out color2, out speed))
                        {
                            model.Brightness = b;
                            model.Color1 = color1.ToString();
                            model.Color2 = color2.ToString();
                            model.Speed = speed;
                        }
                        model.ValueChanged += onValueChanged;

                        return model;
                    }
                case LightEffectEnum.RAINBOW:
                    {
                        var model = new Rainbow();
                        byte b;
                        int speed;
                        if (_mcu.GetRainbow(zone, out b, out speed))
                        {
                            model.Brightness = b;
                            model.Speed = speed;
                        }
                        model.ValueChanged += onValueChanged;

                        return model;
                    }
                case LightEffectEnum.PULSE:
                    {
                        var model = new Pulse();
                        byte b, c;
                        List<Color> colors;
                        int speed;
                        if (_mcu.GetPulse(zone, out c, out b, out colors, out speed))
                        {
                            model.ColorsCount = c;
                            model.Colors = LightingEffect.GetColorStrs(0xFF, colors);
                            model.Brightness = b;
                            model.Speed = speed;
                        }
                        model.ValueChanged += onValueChanged;

                        return model;
                    }
                case LightEffectEnum.RAINBOW_WAVE:
                    {
                        var model = new RainbowWave();
                        byte b;
                        int speed;
                        if (_mcu.GetRainbowWave(zone, out b, out speed))
                        {
                            model.Brightness = b;
                            model.Speed = speed;
                        }
                        model.ValueChanged += onValueChanged;

                        return model;
                    }
                case LightEffectEnum.WAVE:
                    {
                        var model = new Wave();
                        byte b = 0;
                        Color color = new Color();
                        int speed = 0;
                        if (_mcu.GetWave(zone, out b, out color, out speed))
                        {
                            model.Color = color.ToString();
                            model.Brightness = b;
                            model.Speed = speed;
                        }
                        model.ValueChanged += onValueChanged;

                        return model;
                    }
                case LightEffectEnum.STAR:
                    {
                        var model = new ELeetX.Core.Models.LightingEffects.Star();
                        byte b;
                        int speed;
                        if (_mcu.GetStar(zone, out b, out speed))
                        {
                            model.Brightness = b;
                            model.Speed = speed;
                        }
                        model.ValueChanged += onValueChanged;

                        return model;
                    }
                case LightEffectEnum.COLOR_STACK:
                    {
                        var model = new ColorStack();
                        byte d, b;
                        byte c;
                        List<Color> colors;
                        int speed;
                        if (_mcu.GetColorStack(zone, out d, out c, out b, out colors, out speed))
                        {
                            // The device's direction byte is cast straight to DirectionEnum.
                            model.Direction = (DirectionEnum)d;
                            model.ColorsCount = c;
                            model.Colors = ELeetX.Core.Models.LightingEffects.LightingEffect.GetColorStrs(0xFF, colors);
                            model.Brightness = b;
                            model.Speed = speed;
                        }
                        model.ValueChanged += onValueChanged;

                        return model;
                    }
                case LightEffectEnum.TEMPERATURE:
                    {
                        ELeetX.Core.Models.LightingEffects.Temperature model;

                        // The temperature model comes from the temperature controller, and
                        // TempCtrl creates that controller on first use.
                        TempCtrl.CreateTempModel(ledZone, out model);
                        model.ValueChanged += onValueChanged;
                        return model;
                    }
            }

            return null;
        }

        public void ClearModel(ILightEffect model)
        {
            if (model.LightEffect != LightEffectEnum.NONE)
            {
                model.ValueChanged -= onValueChanged;
            }
            // This clears only the method's own copy of the reference. The caller's variable and
            // any ZoneModels entry still hold the model.
            model = null;
        }

        private void onValueChanged(object sender, LightEffectEnum e)
        {
            // The edit goes to ActiveZone, not to the zone the model belongs to. So when zones are
            // linked (ActiveZone is All), editing one zone's model lights every zone.
            OnApply(ActiveZone, sender as ILightEffect);
        }

        public void OnApply(LedZoneEnum ledZone, ILightEffect model, ILightEffect rgbModel = null)
        {
            // If the temperature controller reports that it handled the zone, nothing more is
            // written here.
            if (TempCtrl.OnApply(ledZone, model))
                return;
            applyPreset(toLEDZone(ledZone), model);
        }

        private void applyPreset(LEDZone zone, ILightEffect model, bool isApply = true)
        {
            // For every effect except NONE, the settings are written first. The mode is switched
            // only if that write succeeds and isApply is true. A TEMPERATURE model has no case
            // here, so nothing is written for it.
            switch (model.LightEffect)
            {
                case LightEffectEnum.NONE:
                    // Writes OFF directly rather than through setLEDMode, so _zoneAllMode is
                    // unchanged and no sync is sent.
                    _mcu.SetLEDMode(zone, LEDMode.OFF);
                    break;
                case LightEffectEnum.STATIC:
                    {
                        var smodel = model as StaticOn;
                        // Brightness is folded into the colour passed down, because SetStaticOn
                        // takes no separate brightness.
                        var color = LightingEffect.GetColor(
                                    smodel.Brightness, smodel.StaticOnColor);
                        if (_mcu.SetStaticOn(zone, color) && isApply)
                            setLEDMode(zone, LEDMode.STATIC_ON);
                    }
                    break;
                case LightEffectEnum.BREATHING:
                    {
                        var bmodel = model as Breathing;
                        var brightness = bmodel.Brightness;
                        var color = LightingEffect.GetColor(brightness, bmodel.Color1);
                        var color2 = LightingEffect.GetColor(brightness, bmodel.Color2);
                        if (_mcu.SetBreathing(zone, brightness, color, color2, bmodel.Speed) && isApply)
                            setLEDMode(zone, LEDMode.BREATHING);
                    }
                    break;
                case LightEffectEnum.RAINBOW:
                    var rmodel = model as Rainbow;
                    if (_mcu.SetRainbow(zone,
                                rmodel.Brightness,
                                rmodel.Speed) && isApply)
                        setLEDMode(zone, LEDMode.RAINBOW);
                    break;
                case LightEffectEnum.PULSE:
                    {
                        var pmodel = model as Pulse;
                        var b = pmodel.Brightness;
                        // ColorsCount is narrowed to byte. The colour strings are converted with
                        // the model's brightness.
                        if (_mcu.SetPulse(zone, (byte)pmodel.ColorsCount,
                                b, LightingEffect.GetColors(b, pmodel.Colors),
                                pmodel.Speed) && isApply)
                            setLEDMode(zone, LEDMode.PULSE);
                    }
                    break;
                case LightEffectEnum.RAINBOW_WAVE:
                    var pemodel = model as RainbowWave;
                    if (_mcu.SetRainbowWave(zone,
                                pemodel.Brightness,
                                pemodel.Speed) && isApply)
                        setLEDMode(zone, LEDMode.RAINBOW_WAVE);
                    break;
                case LightEffectEnum.WAVE:
                    {
                        var pwmodel = model as Wave;
                        var b = pwmodel.Brightness;
                        if (_mcu.SetWave(zone, b,
                                LightingEffect.GetColor(b, pwmodel.Color),
                                pwmodel.Speed) && isApply)
                            setLEDMode(zone, LEDMode.WAVE);
                    }
                    break;
                case LightEffectEnum.STAR:
                    var psmodel = model as ELeetX.Core.Models.LightingEffects.Star;
                    if (_mcu.SetStar(zone, psmodel.Brightness, psmodel.Speed)
                            && isApply)
                        setLEDMode(zone, LEDMode.STAR);
                    break;
                case LightEffectEnum.COLOR_STACK:
                    {
                        var cmodel = model as ColorStack;
                        var b = cmodel.Brightness;
                        if (_mcu.SetColorStack(zone, (byte)cmodel.Direction,
                                (byte)cmodel.ColorsCount, b,
                                ELeetX.Core.Models.LightingEffects.LightingEffect.GetColors(b, cmodel.Colors),
                                cmodel.Speed) && isApply)
                            setLEDMode(zone, LEDMode.COLOR_STACK);
                    }
                    break;
            }
        }

        /// <summary>
        /// _zoneAllMode holds the last mode sent to an "All" zone, so the sync command goes out
        /// only when that mode changes. Any single-zone write resets it. Example: All STATIC syncs,
        /// then All STATIC again does not, then ARGB1 WAVE resets, then All STATIC syncs again.
        /// </summary>
        private void setLEDMode(LEDZone zone, LEDMode mode)
        {
            _mcu.SetLEDMode(zone, mode);
            if (zone.ToString().Contains("All"))
            {
                if (_zoneAllMode != mode)
                {
                    _zoneAllMode = mode;
                    // The sync always targets LEDZone.All, whichever All-named zone was written.
                    _mcu.SetLEDSync(LEDZone.All);
                }
            }
            else
            {
                _zoneAllMode = 0;
            }
        }

        public bool OnDefault()
        {
            var rev = false;
            // Resets the temperature settings, creating the controller if it does not exist yet.
            TempCtrl?.OnDefault();

            // If the device can't load its defaults, the models are left untouched and the method
            // returns false.
            if (_mcu.LoadDefaultProfile())
            {
                LEDMode mode = 0;
                foreach (var lz in LEDZones)
                {
                    var ledZone = toLEDZone(lz);
                    if (_mcu.GetLEDMode(ledZone, out mode))
                    {
                        var effect = ToLightEffect(mode);
                        var model = CreateModel(lz, effect);
                        // The indexer replaces or adds the entry. A zone whose mode read fails
                        // keeps its previous model.
                        ZoneModels[lz] = model;
                    }
                }

                // Uses the same default selection as updateData, and linking is cleared.
                SelectedZone = Product == "E798" ? LedZoneEnum.ARGB_COVER : LedZoneEnum.ARGB_1;
                ActiveZone = SelectedZone;

                rev = true;
            }

            return rev;
        }

        /// <summary>
        /// Created on first use of this property. Close and onLEDCtrlOn read _tempCtrl directly,
        /// so they see null until then.
        /// </summary>
        public LEDTempCtrl TempCtrl
        {
            get
            {
                if (_tempCtrl == null)
                    _tempCtrl = new LEDTempCtrl(this);
                return _tempCtrl;
            }
        }

        private void onLEDCtrlOn(bool isOn)
        {
            // A null ZoneModels means OnInitialize has not run, so the event is ignored.
            if (ZoneModels == null)
                return;

            if (_isLEDCtrlOn != isOn)
            {
                _isLEDCtrlOn = isOn;
                if (isOn)
                {
                    // Set here but not cleared anywhere in this class.
                    IsUpdateData = true;
                    updateData();
                    LEDPageEnable?.Invoke(this, true);
                }
                else
                {
                    // Turning off saves the temperature settings, disables temperature effects and
                    // saves the profile before the page is told to disable.
                    _tempCtrl?.SaveProfile();
                    _tempCtrl?.DoDisable();
                    if (IsInitialized)
                        ELeetXProfile.Instance.SaveProfile(LED_PROFILE, this);
                    LEDPageEnable?.Invoke(this, false);
                }
            }
        }

        public string Product { get; private set; }
        public string McuVersion { get; private set; }

        public event EventHandler<bool> LEDPageEnable;

        /// <summary>
        /// Becomes true when LED control is switched back on.
        /// </summary>
        public bool IsUpdateData { get; set; }

        public bool GetDefaultLEDNumber(LedZoneEnum ledZone, out int number)
        {
            // Reports 1 LED when the device read fails.
            number = 1;

            byte b;
            if (_mcu.GetDefaultLEDNumber(toLEDZone(ledZone), out b))
            {
                number = b;
                return true;
            }

            return false;
        }

        public bool GetLEDNumber(LedZoneEnum ledZone, out int number)
        {
            number = 1;

            byte b;
            if (_mcu.GetLEDNumber(toLEDZone(ledZone), out b))
            {
                number = b;
                return true;
            }

            return false;
        }

        public bool SetLEDNumber(LedZoneEnum ledZone, int number)
        {
            // The unchecked cast keeps only the low 8 bits, so for example 300 becomes 44.
            return _mcu.SetLEDNumber(toLEDZone(ledZone), (byte)number);
        }

        public bool SetRGB(string color)
        {
            // ConvertFromString throws if the string is not a recognised colour.
            Color rgb = (Color)ColorConverter.ConvertFromString(color);
            // Writes the static colour to the All zone without changing its mode.
            if (_mcu.SetStaticOn(LEDZone.All, rgb))
                return true;

            return false;
        }

        // LEDs Control
        public void SetTempLight(LedZoneEnum ledZone, Color color)
        {
            // When ActiveZone is All, the colour goes to every zone, whatever ledZone is passed
            // in.
            LEDZone zone = ActiveZone == LedZoneEnum.All ? LEDZone.All : toLEDZone(ledZone);
            if (_mcu.SetStaticOn(zone, color))
                _mcu.SetLEDMode(zone, LEDMode.STATIC_ON);
        }

        public ProfileSetting.ProfileType ProfileType
        {
            get
            {
                if (_profileType.Type == null)
                {
                    _profileType.Type = _productType;
                    _profileType.Conditions = new List<string>();

                    // For example, this gives "Model=E798".
                    _profileType.Conditions.Add("Model=" + Product);
                }
                return _profileType;
            }
        }

        public void Load(List<string> profile)
        {
            var pairs = new Dictionary<string, string>();
            foreach (var p in profile)
            {
                // Splits on every '=', so only the text between the first and second '=' becomes
                // the value. A line with no '=' throws on pair[1], and a repeated key makes Add
                // throw.
                var pair = p.Split(new char[] { '=' });
                pairs.Add(pair[0], pair[1]);
            }

            var isAll = false;
            if (pairs.ContainsKey(LED_LINK))
                isAll = pairs[LED_LINK] == "True" ? true : false;

            if (pairs.ContainsKey(LED_ZONE))
            {
                var zone = pairs[LED_ZONE];
                // This key holds a LedZoneEnum name such as "ARGB_1", unlike the zone lines, which
                // use LEDZone names. An unknown name makes Enum.Parse throw.
                SelectedZone = (LedZoneEnum)Enum.Parse(typeof(LedZoneEnum), zone);
                ActiveZone = isAll ? LedZoneEnum.All : SelectedZone;
            }

            // The models are rebuilt for every zone in LEDZones.
            ZoneModels.Clear();
            for (int i = 0; i < LEDZones.Count; i++)
            {
                ILightEffect model;
                // loadZone always returns true, so every zone gets an entry. A zone the profile
                // has no line for gets a NONE model.
                if (loadZone(LEDZones[i], out model, pairs))
                    ZoneModels.Add(LEDZones[i], model);
            }

            if (isAll)
            {
                // When linked, only the selected zone's model is written, and it goes to All.
                // SelectedZone must be in LEDZones or this indexer throws.
                var model = ZoneModels[SelectedZone];
                OnApply(ActiveZone, model);
            }
            else
            {
                for (int i = 0; i < LEDZones.Count; i++)
                {
                    var key = LEDZones[i];
                    // When unlinked, each zone's own model is written, in LEDZones order.
                    OnApply(key, ZoneModels[key]);
                }
            }
        }

        /// <summary>
        /// Reads up to three keys per zone: the effect, its settings and its LED count. For
        /// example: ARGB1, ARGB1Model, ARGB1LEDs.
        /// </summary>
        private bool loadZone(LedZoneEnum ledZone, out ILightEffect model,
                                Dictionary<string, string> pairs)
        {
            model = null;
            var sZone = toLEDZone(ledZone).ToString();
            var sModel = sZone + "Model";
            var sNum = sZone + "LEDs";

            // dispNet zone
            var zone = toLEDZone(ledZone);

            if (pairs.ContainsKey(sZone))
            {
                // An effect name that LightEffectEnum lacks makes Enum.Parse throw.
                var effect = (LightEffectEnum)Enum.Parse(typeof(LightEffectEnum), pairs[sZone]);
                model = CreateModel(ledZone, effect);
                if (pairs.ContainsKey(sModel))
                    model.SetProfile(pairs[sModel]);

                // set led number for zone: argb1...4 ---hardware doesn't store them.
                if (ledZone == LedZoneEnum.ARGB_1
                    || ledZone == LedZoneEnum.ARGB_2
                    || ledZone == LedZoneEnum.ARGB_3
                    || ledZone == LedZoneEnum.ARGB_4)
                {
                    if (pairs.ContainsKey(sNum))
                    {
                        // byte.Parse throws on text that is not a number from 0 to 255.
                        byte n = byte.Parse(pairs[sNum]);
                        // For a byte, n <= 0 means n == 0. Example: "ARGB1LEDs=0" uses the device
                        // default if it can be read, and 10 otherwise.
                        if (n <= 0 && !_mcu.GetDefaultLEDNumber(zone, out n))
                            n = 10; // fail safe
                        _mcu.SetLEDNumber(zone, n);
                    }
                }
            }
            else
            {
                // A missing zone line yields the NONE model, which has no ValueChanged
                // subscription.
                model = CreateModel(ledZone, LightEffectEnum.NONE);
            }

            return true;
        }

        public Dictionary<LedZoneEnum, ILightEffect> ZoneModels { get; set; } // package as profile

        /// <summary>
        /// The link flag and selected zone come first, then each zone's lines. Example:
        /// "IsLEDLinked=False", "LEDZone=ARGB_1", "ARGB1=STATIC", "ARGB1Model=&lt;settings&gt;",
        /// "ARGB1LEDs=12".
        /// </summary>
        public void Save(out List<string> profile)
        {
            profile = new List<string>();

            string str;
            var isAll = ActiveZone.ToString().Contains("All");
            str = LED_LINK + "=";
            str += isAll ? "True" : "False";
            profile.Add(str);
            str = LED_ZONE + "=";
            str += SelectedZone.ToString();
            profile.Add(str);

            // ActiveZone and SelectedZone(ZoneModels) may not be same!
            for (int i = 0; i < LEDZones.Count; i++)
            {
                List<string> strs;
                // saveZone always returns true, so every zone in LEDZones adds its lines.
                if (saveZone(LEDZones[i], out strs))
                    profile.AddRange(strs);
            }
        }

        /// <summary>
        /// The model comes from ZoneModels first, then the temperature controller, then the
        /// hardware's current mode, and last a NONE model.
        /// </summary>
        private bool saveZone(LedZoneEnum ledZone, out List<string> strs)
        {
            var z = toLEDZone(ledZone);
            strs = new List<string>();
            ILightEffect model = null;
            var isAll = ActiveZone.ToString().Contains("All");
            if (ZoneModels.ContainsKey(ledZone))
            {
                model = ZoneModels[ledZone];
            }
            else if (TempCtrl.ZoneTemps.ContainsKey(ledZone))
            {
                model = _tempCtrl.ZoneTemps[ledZone].Model;
            }
            else
            {
                LEDMode mode = 0;
                if (_mcu.GetLEDMode(z, out mode))
                {
                    var effect = ToLightEffect(mode);
                    model = CreateModel(ledZone, effect);
                }
                else
                {
                    model = CreateModel(ledZone, LightEffectEnum.NONE);
                }
            }

            // The key is the device zone name, so the cover is saved as, for example,
            // "ARGB5=STATIC".
            var str = z.ToString() + "="
                + model.LightEffect.ToString();
            strs.Add(str);
            // A NONE zone writes no settings line. loadZone then rebuilds NONE without calling
            // SetProfile.
            if (model.LightEffect != LightEffectEnum.NONE)
            {
                str = z.ToString() + "Model="
                    + model.GetProfile();
                strs.Add(str);
            }

            // LED counts are written only for the four headers and only if the device read
            // succeeds, matching the zones loadZone restores.
            if (z == LEDZone.ARGB1
                || z == LEDZone.ARGB2
                || z == LEDZone.ARGB3
                || z == LEDZone.ARGB4)
            {
                byte n;
                if (_mcu.GetLEDNumber(z, out n))
                {
                    str = z.ToString() + "LEDs=" + n.ToString();
                    strs.Add(str);
                }
            }

            return true;
        }
    }

}
