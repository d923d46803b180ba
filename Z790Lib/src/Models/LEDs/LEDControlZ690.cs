/*
 * Drives an LED controller found over HID by mapping the pages' zone enum onto the MCU's zone
 * enum. It builds one light-effect model per zone from what the MCU reports, and writes model
 * edits back as effect parameters, then a mode and, for All zones, a sync. The constructor must
 * find and initialize the device first. OnInitialize then creates ZoneModels and, when LED control
 * is on, fills it from the stored profile or from the MCU. ZoneModels, ActiveZone and SelectedZone
 * are shared state: each model's ValueChanged goes to OnApply on ActiveZone, and Save and Load
 * turn them into key=value profile lines keyed by MCU zone name. Temperature effects are handed to
 * a lazily created LEDTempCtrl, and turning LED control off saves both profiles and hides the LED
 * page through LEDPageEnable.
 */
using ELeetX.Core.Enums;
using ELeetX.Core.Interfaces;
using ZensaLix.Hardwares;
using ZensaLix.Hardwares.Z690;
using Prism.Events;
using static Z790Lib.Models.ProfileSetting;
using System;
using System.Collections.Generic;
using System.Linq;
using EZLib = Z790Lib.Enums;

namespace Z790Lib.Models.LEDs
{
    /// <summary>
    /// Implements both interfaces over one MCU handle. Most members assume the constructor got past
    /// both early returns: _mcu stays null when no device matches, and LEDZones stays null when the
    /// MCU reports itself uninitialized.
    /// </summary>
    class LEDControlZ690 : Interfaces.ILEDCtrl, Interfaces.IProfile
    {
        /// <summary>
        /// Model string passed to the constructor; it decides which zones are removed (E699), the
        /// default ActiveZone (E698) and the profile condition.
        /// </summary>
        public string Product { get; private set; }

        /// <summary>
        /// Copied from the MCU handle, and also false when no HID device matched; it gates the
        /// app-profile saves in Close and onLEDCtrlOn.
        /// </summary>
        public bool IsInitialized { get; private set; }

        /// <summary>
        /// Page zones this board exposes, in the MCU's zone order. It drives every per-zone loop in
        /// updateData, OnDefault, Load and Save.
        /// </summary>
        public List<EZLib.LedZoneEnum> LEDZones { get; private set; }

        private readonly IEventAggregator _ea;
        private Led _mcu;      // LED mcu controller

        /// <summary>
        /// Profile-line keys: LED_ZONE holds SelectedZone's name, and LED_LINK holds True or False
        /// for whether ActiveZone's name contains All.
        /// </summary>
        private const string LED_ZONE = "LEDZone";
        private const string LED_LINK = "IsLEDLinked";

        /// <summary>
        /// Returns early, leaving IsInitialized false, when no device matches the IDs and usage
        /// page or the MCU fails to initialize. In either case the event subscription, Product,
        /// McuVersion and LEDZones are never set.
        /// </summary>
        public LEDControlZ690(IEventAggregator ea, string model)
        {
            // Both are set before the device search so they hold even when the constructor returns
            // early.
            _productType = "Z690LED";
            _isDarkMode = true;
            var list = HidDevice.FindAll((ushort)0x3842, (ushort)0x300C, UsagePage.GAMING_DEVICE_CT, false);
            if (list.Count == 0)
                return;

            // Only the first matching device is driven; any others are ignored.
            _mcu = new Led(list[0]);
            IsInitialized = _mcu.IsInitialized;
            if (!IsInitialized)
                return;

            _ea = ea;
            // The subscription is made only after the MCU initializes, so an uninitialized
            // instance never reacts to the LED-control toggle.
            _ea?.GetEvent<ELeetX.Core.Events.LEDControlOn>()?.Subscribe(onLEDCtrlOn);
            Product = model;
            McuVersion = _mcu.McuVersion;
            // If the read fails, the default of true set above stays.
            if (_mcu.GetDarkMode(out bool isDarkMode))
                _isDarkMode = isDarkMode;

            // ARGB_AUDIO is dropped for every model, and E699 also drops the cover and PCH zones.
            // Those zones then get no model, profile lines or applies even though the MCU reports
            // them.
            LEDZones = getLedZones();
            LEDZones.Remove(EZLib.LedZoneEnum.ARGB_AUDIO);
            if (model == "E699")
            {
                LEDZones.Remove(EZLib.LedZoneEnum.ARGB_COVER);
                LEDZones.Remove(EZLib.LedZoneEnum.ARGB_PCH);
            }
        }

        /// <summary>
        /// _productType is the profile type name. _isDarkMode caches the last dark-mode value read
        /// from or written to the MCU.
        /// </summary>
        readonly string _productType;
        bool _isDarkMode;

        /// <summary>
        /// The zones the LED pages name and the MCU zones they light (chosen, see README): the two
        /// ARGB headers on the zones that keep an LED count, the PCH, the cover and the audio LEDs
        /// on the other ARGB zones, the RGB headers last.
        /// </summary>
        static readonly Dictionary<EZLib.LedZoneEnum, LEDZone> _pageZones = new Dictionary<EZLib.LedZoneEnum, LEDZone>
        {
            { EZLib.LedZoneEnum.ARGB_1201, LEDZone.CPU_Fan },
            { EZLib.LedZoneEnum.ARGB_1202, LEDZone.D_LED1 },
            { EZLib.LedZoneEnum.ARGB_PCH, LEDZone.D_LED2 },
            { EZLib.LedZoneEnum.ARGB_COVER, LEDZone.Addr_1 },
            { EZLib.LedZoneEnum.ARGB_AUDIO, LEDZone.Addr_2 },
            { EZLib.LedZoneEnum.RGB_PWM1, LEDZone.Addr_3 },
            { EZLib.LedZoneEnum.RGB_PWM2, LEDZone.Addr_4 },
        };

        /// <summary>
        /// MCU zones are mapped to the pages' zones by _pageZones; First throws for an MCU zone
        /// that _pageZones lacks.
        /// </summary>
        List<EZLib.LedZoneEnum> getLedZones()
        {
            // Reverse lookup: an MCU zone of D_LED1 yields ARGB_1202. The result follows the MCU's
            // order, not the table's.
            var zones = new List<EZLib.LedZoneEnum>();
            foreach (var z in _mcu.LEDZones)
            {
                var zone = _pageZones.First(p => p.Value == z).Key;
                zones.Add(zone);
            }
            return zones;
        }

        /// <summary>
        /// A page's zone maps by _pageZones, a mask by name; a zone with no LEDZone counterpart
        /// throws.
        /// </summary>
        LEDZone toLEDZone(EZLib.LedZoneEnum zone)
        {
            // Example: ARGB_PCH maps to D_LED2 through the table, while All_ARGB is absent from it
            // and parses to LEDZone.All_ARGB by its name.
            if (_pageZones.TryGetValue(zone, out LEDZone ledZone))
                return ledZone;
            return (LEDZone)Enum.Parse(typeof(LEDZone), zone.ToString());
        }

        /// <summary>
        /// Order matters here. The MCU keeps its own profile, then the temperature controller saves
        /// only if it was ever created, and last this object is handed to the app-level profile
        /// store, which is skipped when the device never initialized.
        /// </summary>
        public void Close()
        {
            _mcu?.SaveProfile(); // save settings to MCU profile
            _tempCtrl?.SaveProfile();
            if (IsInitialized)
                ELeetXProfile.Instance.SaveProfile(-1 /*all*/, this);
        }

        /// <summary>
        /// Must run before the LED-control event is honoured, because onLEDCtrlOn ignores toggles
        /// while ZoneModels is null. The on/off flag is seeded from the app setting, so the first
        /// toggle event is compared against it.
        /// </summary>
        public void OnInitialize()
        {
            ZoneModels = new Dictionary<EZLib.LedZoneEnum, ILightEffect>();

            _isLEDCtrlOn = ELeetX.Core.AppProperties.IsLEDControlOn;
            if (_isLEDCtrlOn)
                updateData();
        }

        void updateData()
        {
            // A stored profile takes precedence over the MCU's current state. Otherwise each
            // zone's mode is read from the MCU and turned into a model, and a zone whose read
            // fails gets no entry. ZoneModels.Add throws if a zone already has one.
            var profile = ELeetXProfile.Instance;
            if (profile.IsProfileData(-1))
            {
                profile.LoadProfile(-1, this);
                return;
            }
            LEDMode ledMode = default(LEDMode);
            foreach (var zone in LEDZones)
            {
                if (_mcu.GetLEDMode(toLEDZone(zone), out ledMode))
                {
                    var model = CreateModel(zone, ToLightEffect(ledMode));
                    ZoneModels.Add(zone, model);
                }
            }
            // E698 defaults to the page's ARGB1 (ARGB_1202); all other models default to the
            // whole ARGB group, linked from that header.
            SelectedZone = EZLib.LedZoneEnum.ARGB_1202;  // default zone
            ActiveZone = Product == "E698" ? SelectedZone : EZLib.LedZoneEnum.All_ARGB;
        }

        /// <summary>
        /// The getter re-reads the MCU on every call and falls back to the cache when the read
        /// fails. The setter writes only when the value differs from the cache and updates the
        /// cache only if the MCU accepts it, so a failed write leaves the old value in place.
        /// </summary>
        public bool IsDarkMode
        {
            get
            {
                if (_mcu.GetDarkMode(out bool isDarkMode))
                    _isDarkMode = isDarkMode;
                return _isDarkMode;
            }
            set
            {
                if (_isDarkMode != value)
                    if (_mcu.SetDarkMode(value))
                    {
                        _isDarkMode = value;
                    }
            }
        }

        /// <summary>
        /// Reports Off and false when the MCU read fails; on success the MCU mode is cast straight
        /// to an effect.
        /// </summary>
        public bool GetLightEffect(LEDZone zone, out LightEffectEnum lightEffect)
        {
            lightEffect = LightEffectEnum.Off;
            LEDMode previewMode = default(LEDMode);
            if (_mcu.GetLEDMode(zone, out previewMode))
            {
                lightEffect = ToLightEffect(previewMode);
                return true;
            }
            return false;
        }

        public bool SetLightEffect(LEDZone zone, LightEffectEnum effect)
        {
            // Writes only the mode, not its parameters, and bypasses setLEDMode, so it neither
            // syncs nor changes the remembered all-zone mode.
            if (_mcu.SetLEDMode(zone, ToLEDMode(effect), -1))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Both conversions are plain numeric casts, so the two enums must match value for value. A
        /// value with no name passes through unchecked.
        /// </summary>
        public LightEffectEnum ToLightEffect(LEDMode mode) // Led.Mode 
        {
            return (LightEffectEnum)mode;
        }

        public LEDMode ToLEDMode(LightEffectEnum effect) // Led.Mode 
        {
            return (LEDMode)effect;
        }

        public EZLib.LedZoneEnum ActiveZone { get; set; }
        public EZLib.LedZoneEnum SelectedZone { get; set; }

        /// <summary>
        /// Builds the model for one effect and seeds it from the MCU's stored parameters for that
        /// zone; when the read fails, the model keeps its own constructor defaults. Every non-Off
        /// model is subscribed to onValueChanged, which is the rule ClearModel mirrors. An effect
        /// outside the listed cases yields null.
        /// </summary>
        public ILightEffect CreateModel(EZLib.LedZoneEnum ledZone, LightEffectEnum effect)
        {
            LEDZone zone = toLEDZone(ledZone);
            switch (effect)
            {
                // Off is represented by a StaticOn model built with true, and it gets no
                // ValueChanged handler.
                case LightEffectEnum.Off:
                    return new ELeetX.Core.Models.LightingEffects.StaticOn(true);
                case LightEffectEnum.Static:
                    {
                        var model = new ELeetX.Core.Models.LightingEffects.StaticOn(false);
                        byte brightness = 0;
                        System.Windows.Media.Color color = default(System.Windows.Media.Color);
                        if (_mcu.GetStaticOn(zone, out brightness, out color))
                        {
                            model.Brightness = brightness;
                            // Colors are kept in models as Color.ToString text and turned back
                            // into Color values by LightingEffect.GetColor when applied.
                            model.StaticOnColor = color.ToString();
                        }
                        model.ValueChanged += onValueChanged;
                        return model;
                    }
                case LightEffectEnum.Breathing:
                    {
                        var model = new ELeetX.Core.Models.LightingEffects.Breathing();
                        byte brightness = 0;
                        System.Windows.Media.Color color1 = default(System.Windows.Media.Color);
                        System.Windows.Media.Color color2 = default(System.Windows.Media.Color);
                        int speed = 0;
                        if (_mcu.GetBreathing(zone, out brightness, out color1, out color2, out speed))
                        {
                            model.Brightness = brightness;
                            model.Color1 = color1.ToString();
                            model.Color2 = color2.ToString();
                            model.Speed = speed;
                        }
                        model.ValueChanged += onValueChanged;
                        return model;
                    }
                case LightEffectEnum.Rainbow:
                    {
                        var model = new ELeetX.Core.Models.LightingEffects.Rainbow();
                        if (_mcu.GetRainbow(zone, out byte brightness, out int speed))
                        {
                            model.Brightness = brightness;
                            model.Speed = speed;
                        }
                        model.ValueChanged += onValueChanged;
                        return model;
                    }
                case LightEffectEnum.Pulse:
                    {
                        var model = new ELeetX.Core.Models.LightingEffects.Pulse();
                        if (_mcu.GetPulse(zone, out byte colorCount, out byte brightness, out List<System.Windows.Media.Color> colors, out int speed))
                        {
                            model.ColorsCount = colorCount;
                            model.Colors = ELeetX.Core.Models.LightingEffects.LightingEffect.GetColorStrs(255, colors);
                            model.Brightness = brightness;
                            model.Speed = speed;
                        }
                        model.ValueChanged += onValueChanged;
                        return model;
                    }
                case LightEffectEnum.RainbowWave:
                    {
                        var model = new ELeetX.Core.Models.LightingEffects.RainbowWave();
                        if (_mcu.GetRainbowWave(zone, out byte brightness, out int speed))
                        {
                            model.Brightness = brightness;
                            model.Speed = speed;
                        }
                        model.ValueChanged += onValueChanged;
                        return model;
                    }
                case LightEffectEnum.Wave:
                    {
                        var model = new ELeetX.Core.Models.LightingEffects.Wave();
                        byte brightness = 0;
                        System.Windows.Media.Color color = default(System.Windows.Media.Color);
                        int speed = 0;
                        if (_mcu.GetWave(zone, out brightness, out color, out speed))
                        {
                            model.Color = color.ToString();
                            model.Brightness = brightness;
                            model.Speed = speed;
                        }
                        model.ValueChanged += onValueChanged;
                        return model;
                    }
                case LightEffectEnum.Star:
                    {
                        var model = new ELeetX.Core.Models.LightingEffects.Star();
                        if (_mcu.GetStar(zone, out byte brightness, out int speed))
                        {
                            model.Brightness = brightness;
                            model.Speed = speed;
                        }
                        model.ValueChanged += onValueChanged;
                        return model;
                    }
                case LightEffectEnum.ColorStack:
                    {
                        var model = new ELeetX.Core.Models.LightingEffects.ColorStack();
                        if (_mcu.GetColorStack(zone, out byte direction, out byte colorCount, out byte brightness, out List<System.Windows.Media.Color> colors, out int speed))
                        {
                            // Direction is a raw byte cast to DirectionEnum, matched by the byte
                            // cast back in applyPreset.
                            model.Direction = (DirectionEnum)direction;
                            model.ColorsCount = colorCount;
                            model.Colors = ELeetX.Core.Models.LightingEffects.LightingEffect.GetColorStrs(255, colors);
                            model.Brightness = brightness;
                            model.Speed = speed;
                        }
                        model.ValueChanged += onValueChanged;
                        return model;
                    }
                case LightEffectEnum.Temperature:
                    {
                        // Temperature models come from the temperature controller rather than the
                        // MCU. They still report edits through onValueChanged, where
                        // TempCtrl.OnApply gets the first claim on them.
                        TempCtrl.CreateTempModel(ledZone, out ELeetX.Core.Models.LightingEffects.Temperature model);
                        model.ValueChanged += onValueChanged;
                        return model;
                    }
                default:
                    break;
            }
            return null;
        }

        /// <summary>
        /// Unsubscribes only models CreateModel subscribed. Assigning null changes only this
        /// parameter; the caller's variable or ZoneModels entry still holds the model.
        /// </summary>
        public void ClearModel(ILightEffect model)
        {
            if (model.LightEffect != LightEffectEnum.Off)
                model.ValueChanged -= onValueChanged;
            model = null;
        }

        /// <summary>
        /// Edits are applied to ActiveZone, not to the zone the model was made for. While
        /// ActiveZone is All_ARGB, a change to any zone's model therefore goes to the whole ARGB
        /// group.
        /// </summary>
        void onValueChanged(object sender, LightEffectEnum e)
        {
            OnApply(ActiveZone, sender as ILightEffect);
        }

        /// <summary>
        /// The temperature controller is asked first, and if it returns true nothing is written
        /// here. With an rgbmodel, the RGB group gets only its parameters (isApply false, so no
        /// mode write or sync) before the ARGB group gets the full apply. ActiveZone is forced to
        /// All_ARGB so later edits stay linked.
        /// </summary>
        public void OnApply(EZLib.LedZoneEnum ledZone, ILightEffect model, ILightEffect rgbmodel = null)
        {
            if (TempCtrl.OnApply(ledZone, model))
                return;

            if (rgbmodel != null)
            {
                ActiveZone = EZLib.LedZoneEnum.All_ARGB;
                applyPreset(LEDZone.All_RGB, rgbmodel, false);
                applyPreset(LEDZone.All_ARGB, model);
                return;
            }

            var zone = toLEDZone(ledZone);
            applyPreset(zone, model);
        }

        /// <summary>
        /// Each effect writes its parameters first and sets the mode only when that write succeeds
        /// and isApply is true. Brightness is folded into each color by GetColor before sending.
        /// Off sets the mode directly whatever isApply is, and it bypasses setLEDMode, so it
        /// neither syncs nor resets the remembered all-zone mode. Temperature falls to default and
        /// writes nothing.
        /// </summary>
        void applyPreset(LEDZone zone, ILightEffect model, bool isApply = true)
        {
            switch (model.LightEffect)
            {
                case LightEffectEnum.Off:
                    _mcu.SetLEDMode(zone, LEDMode.Off, -1);
                    break;
                case LightEffectEnum.Static:
                    {
                        // Each as-cast relies on the model's LightEffect matching its class; a
                        // mismatch gives null, and the property read that follows throws.
                        var smodel = model as ELeetX.Core.Models.LightingEffects.StaticOn;
                        System.Windows.Media.Color color1 = ELeetX.Core.Models.LightingEffects.LightingEffect.GetColor(smodel.Brightness, smodel.StaticOnColor);
                        if (_mcu.SetStaticOn(zone, color1) && isApply)
                            setLEDMode(zone, LEDMode.Static);
                    }
                    break;
                case LightEffectEnum.Breathing:
                    {
                        var smodel = model as ELeetX.Core.Models.LightingEffects.Breathing;
                        var brightness = smodel.Brightness;
                        System.Windows.Media.Color color1 = ELeetX.Core.Models.LightingEffects.LightingEffect.GetColor(brightness, smodel.Color1);
                        System.Windows.Media.Color color2 = ELeetX.Core.Models.LightingEffects.LightingEffect.GetColor(brightness, smodel.Color2);
                        if (_mcu.SetBreathing(zone, brightness, color1, color2, smodel.Speed) && isApply)
                            setLEDMode(zone, LEDMode.Breathing);
                    }
                    break;
                case LightEffectEnum.Rainbow:
                    {
                        var smodel = model as ELeetX.Core.Models.LightingEffects.Rainbow;
                        if (_mcu.SetRainbow(zone, smodel.Brightness, smodel.Speed) && isApply)
                            setLEDMode(zone, LEDMode.Rainbow);
                    }
                    break;
                case LightEffectEnum.Pulse:
                    {
                        var smodel = model as ELeetX.Core.Models.LightingEffects.Pulse;
                        byte brightness = smodel.Brightness;
                        // ColorsCount is narrowed to a byte without a check, so 260 would arrive
                        // as 4.
                        if (_mcu.SetPulse(zone, (byte)smodel.ColorsCount, brightness, ELeetX.Core.Models.LightingEffects.LightingEffect.GetColors(brightness, smodel.Colors), smodel.Speed) && isApply)
                            setLEDMode(zone, LEDMode.Pulse);
                    }
                    break;
                case LightEffectEnum.RainbowWave:
                    {
                        var smodel = model as ELeetX.Core.Models.LightingEffects.RainbowWave;
                        if (_mcu.SetRainbowWave(zone, smodel.Brightness, smodel.Speed) && isApply)
                            setLEDMode(zone, LEDMode.RainbowWave);
                    }
                    break;
                case LightEffectEnum.Wave:
                    {
                        var smodel = model as ELeetX.Core.Models.LightingEffects.Wave;
                        byte brightness = smodel.Brightness;
                        if (_mcu.SetWave(zone, brightness, ELeetX.Core.Models.LightingEffects.LightingEffect.GetColor(brightness, smodel.Color), smodel.Speed) && isApply)
                            setLEDMode(zone, LEDMode.Wave);
                    }
                    break;
                case LightEffectEnum.Star:
                    {
                        var smodel = model as ELeetX.Core.Models.LightingEffects.Star;
                        if (_mcu.SetStar(zone, smodel.Brightness, smodel.Speed) && isApply)
                            setLEDMode(zone, LEDMode.Star);
                    }
                    break;
                case LightEffectEnum.ColorStack:
                    {
                        var smodel = model as ELeetX.Core.Models.LightingEffects.ColorStack;
                        byte brightness = smodel.Brightness;
                        if (_mcu.SetColorStack(zone, (byte)smodel.Direction, (byte)smodel.ColorsCount, brightness, ELeetX.Core.Models.LightingEffects.LightingEffect.GetColors(brightness, smodel.Colors), smodel.Speed) && isApply)
                            setLEDMode(zone, LEDMode.ColorStack);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Setting a mode on any zone whose name contains "All" requests a sync only when the
        /// all-zone mode changes. Any single-zone write resets the remembered mode to Off, so the
        /// next all-zone write syncs again. Example: Static on All syncs, Static on All again does
        /// not, Static on CPU_Fan resets, then Static on All syncs again.
        /// </summary>
        void setLEDMode(LEDZone zone, LEDMode mode)
        {
            // All_ARGB is sent to the MCU as LEDZone.All with 3 as the last argument. Every other
            // zone, All included, is sent with -1.
            if (zone == LEDZone.All_ARGB)
                _mcu.SetLEDMode(LEDZone.All, mode, 3);
            else
                _mcu.SetLEDMode(zone, mode, -1);
            if (zone.ToString().Contains("All"))
            {
                if (_zoneAllMode != mode)
                {
                    _zoneAllMode = mode;
                    _mcu.SetLEDSync(LEDZone.All);
                }
            }
            else
            {
                _zoneAllMode = LEDMode.Off;
            }
        }

        /// <summary>
        /// Last mode synced to an All zone. It starts at default(LEDMode) and is read and written
        /// only by setLEDMode.
        /// </summary>
        LEDMode _zoneAllMode;

        /// <summary>
        /// Resets the temperature controller, then asks the MCU to load its default profile. If
        /// that fails, it returns false with ZoneModels and the zone selection untouched. On
        /// success each zone's model is rebuilt from the MCU by indexer, so existing entries are
        /// replaced rather than rejected as Add would, and the zones are reset as in updateData.
        /// </summary>
        public bool OnDefault()
        {
            bool bRet = false;
            // The TempCtrl getter creates the controller here if it does not exist yet.
            TempCtrl?.OnDefault();
            LEDMode ledMode = default(LEDMode);
            if (_mcu.LoadDefaultProfile())
            {
                foreach (var zone in LEDZones)
                {
                    LEDZone ledZone = toLEDZone(zone);
                    if (_mcu.GetLEDMode(ledZone, out ledMode))
                    {
                        var model = CreateModel(zone, ToLightEffect(ledMode));
                        ZoneModels[zone] = model;
                    }
                }
                SelectedZone = EZLib.LedZoneEnum.ARGB_1202;  // default zone
                ActiveZone = Product == "E698" ? SelectedZone : EZLib.LedZoneEnum.All_ARGB;

                bRet = true;
            }
            return bRet;
        }

        LEDTempCtrl _tempCtrl;
        /// <summary>
        /// Created on first access with this instance as owner. Close and onLEDCtrlOn use the
        /// _tempCtrl field with ?. so they never create one just to save it.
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

        bool _isLEDCtrlOn;
        /// <summary>
        /// Ignored until OnInitialize has run, and ignored when the state does not change. Turning
        /// on sets IsUpdateData, rebuilds the models through updateData and shows the page. Turning
        /// off saves and disables the temperature controller, saves the app profile if initialized,
        /// and hides the page.
        /// </summary>
        void onLEDCtrlOn(bool isOn)
        {
            if (ZoneModels == null)
                return;
            if (_isLEDCtrlOn != isOn)
            {
                _isLEDCtrlOn = isOn;
                if (isOn)
                {
                    IsUpdateData = true;
                    updateData();
                    LEDPageEnable?.Invoke(this, true);
                }
                else
                {
                    _tempCtrl?.SaveProfile();
                    _tempCtrl?.DoDisable();                   
                    if (IsInitialized)
                        ELeetXProfile.Instance.SaveProfile(-1, this);
                    LEDPageEnable?.Invoke(this, false);
                }
            }
        }

        public string McuVersion { get; private set; }

        public event EventHandler<bool> LEDPageEnable;  // for hide/show LED Page

        public bool IsUpdateData { get; set; }

        /// <summary>
        /// Both LED-count getters report 1 and return false when the MCU read fails.
        /// </summary>
        public bool GetDefaultLEDNumber(EZLib.LedZoneEnum ledZone, out int number)
        {
            number = 1;
            if (_mcu.GetDefaultLEDNumber(toLEDZone(ledZone), out byte num))
            {
                number = num;
                return true;
            }
            return false;
        }

        public bool GetLEDNumber(EZLib.LedZoneEnum ledZone, out int number)
        {
            number = 1;
            if (_mcu.GetLEDNumber(toLEDZone(ledZone), out byte num))
            {
                number = num;
                return true;
            }
            return false;
        }

        public bool SetLEDNumber(EZLib.LedZoneEnum ledZone, int number)
        {
            // The count is narrowed to a byte without a check, so 300 becomes 44.
            return _mcu.SetLEDNumber(toLEDZone(ledZone), (byte)number);
        }

        public bool SetRGB(string color)
        {
            // The text goes through WPF's ColorConverter, so #RRGGBB or named colors are accepted.
            // Only the static color on All_ARGB is written; the mode is left unchanged.
            System.Windows.Media.Color c = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(color);
            if (_mcu.SetStaticOn(LEDZone.All_ARGB, c))
            {
                return true;
            }
            return false;
        }

        public void SetTempLight(EZLib.LedZoneEnum ledZone, System.Windows.Media.Color color)
        {
            // The given zone is replaced by LEDZone.All only when ActiveZone is exactly All, which
            // Load sets for linked profiles. All_ARGB does not trigger this, so the given zone is
            // used.
            var zone = (ActiveZone == EZLib.LedZoneEnum.All) ? LEDZone.All : toLEDZone(ledZone);
            if (_mcu.SetStaticOn(zone, color))
                _mcu.SetLEDMode(zone, LEDMode.Static, -1);
        }

        #region IProfile interface implementation

        ProfileType _profileType;
        /// <summary>
        /// Built once on first read: Type is _productType, and the one condition is Model= plus
        /// Product, e.g. Model=E698. Product is assigned only in the constructor.
        /// </summary>
        public ProfileType ProfileType
        {
            get
            {
                if (_profileType.Type == null)
                {
                    _profileType.Type = _productType;
                    _profileType.Conditions = new List<string>();
                    _profileType.Conditions.Add("Model=" + Product);
                }
                return _profileType;
            }
        }

        // led settings:[mode], [brightness], [color1], [color2], [speed]
        public void Load(List<string> profile)
        {
            // Each line is split at every '=', and only the first two pieces are kept. A value
            // containing '=' is cut there, a line with no '=' throws, and a repeated key throws on
            // Add.
            var pairs = new Dictionary<string, string>();
            foreach (string s in profile)
            {
                var key = s.Split('=');
                pairs.Add(key[0], key[1]);
            }

            // Linking needs the exact text True, which is what Save writes.
            bool isLinked = false;
            if (pairs.ContainsKey(LED_LINK))
                isLinked = pairs[LED_LINK] == "True";
            // Without a LEDZone line, SelectedZone and ActiveZone keep their current values. A
            // linked profile sets ActiveZone to All, not All_ARGB: one saved while ActiveZone was
            // All_ARGB reloads as All, and its applies then go to LEDZone.All by name.
            if (pairs.ContainsKey(LED_ZONE))
            {
                var zone = pairs[LED_ZONE];
                SelectedZone = (EZLib.LedZoneEnum)Enum.Parse(typeof(EZLib.LedZoneEnum), zone);
                ActiveZone = isLinked ? EZLib.LedZoneEnum.All : SelectedZone;
            }

            // loadZone returns true on every path, so each zone in LEDZones gets a model.
            ZoneModels.Clear();
            for (int i = 0; i < LEDZones.Count; i++)
            {
                if (loadZone(LEDZones[i], out ILightEffect model, pairs))
                {
                    ZoneModels.Add(LEDZones[i], model);
                }
            }

            // Linked: only SelectedZone's model is applied, to ActiveZone, and the indexer throws
            // if SelectedZone is not one of LEDZones. Unlinked: each zone's own model is applied
            // to that zone.
            if (isLinked)
            {
                var model = ZoneModels[SelectedZone];
                OnApply(ActiveZone, model);
            }
            else
            {
                for (int i = 0; i < LEDZones.Count; i++)
                {
                    var zone = LEDZones[i];
                    OnApply(zone, ZoneModels[zone]);
                }
            }
        }

        /// <summary>
        /// Keys use the MCU zone name. For ARGB_1201 the lines read are CPU_Fan (effect name),
        /// CPU_FanModel (parameters passed to SetProfile) and CPU_FanLEDs (LED count). An unknown
        /// effect name makes Enum.Parse throw.
        /// </summary>
        bool loadZone(EZLib.LedZoneEnum ledZone, out ILightEffect model, Dictionary<string, string> pairs)
        {
            model = null;
            string zone = toLEDZone(ledZone).ToString();
            string zoneModel = zone + "Model";

            var ledzone = toLEDZone(ledZone);
            if (pairs.ContainsKey(zone))               // led mode
            {
                LightEffectEnum effect = (LightEffectEnum)Enum.Parse(typeof(LightEffectEnum), pairs[zone]);
                model = CreateModel(ledZone, effect);
                if (pairs.ContainsKey(zoneModel))
                {
                    string profile = pairs[zoneModel];
                    model.SetProfile(profile);
                }

                // LED counts are restored only for the two zones saveZone writes them for. A
                // stored 0 is replaced by the MCU's default count, or by 10 when that read fails,
                // and byte.Parse throws on text outside 0 to 255.
                if (ledZone == EZLib.LedZoneEnum.ARGB_1201 || ledZone == EZLib.LedZoneEnum.ARGB_1202)
                {
                    string LED_NUMBERS = zone + "LEDs";
                    if (pairs.ContainsKey(LED_NUMBERS))
                    {
                        byte number = byte.Parse(pairs[LED_NUMBERS]);
                        if (number <= 0)
                        {
                            if(!_mcu.GetDefaultLEDNumber(ledzone, out number))
                                number = 10;
                        }
                        _mcu.SetLEDNumber(ledzone, number);
                    }
                }
            }
            else
            {
                // A zone the profile has no line for is off.
                model = CreateModel(ledZone, LightEffectEnum.Off);
            }
            return true;
        }

        /// <summary>
        /// Created empty by OnInitialize and null before that; keyed by page zone.
        /// </summary>
        public Dictionary<EZLib.LedZoneEnum, ILightEffect> ZoneModels { get; set; }

        /// <summary>
        /// Writes IsLEDLinked first (True when ActiveZone's name contains All, so both All and
        /// All_ARGB count), then LEDZone, then each zone's lines from saveZone, which returns true
        /// on every path.
        /// </summary>
        public void Save(out List<string> profile)
        {
            profile = new List<string>();
            string str;
            bool isLinked = ActiveZone.ToString().Contains("All");
            str = "IsLEDLinked=";
            str += isLinked ? "True" : "False";
            profile.Add(str);
            str = "LEDZone=";
            str += SelectedZone.ToString();
            profile.Add(str);

            for (int i = 0; i < LEDZones.Count; i++)
            {
                if (saveZone(LEDZones[i], out List<string> strs))
                    profile.AddRange(strs);
            }
        }

        /// <summary>
        /// Fallback order: the cached model, then a temperature model, then the mode currently on
        /// the MCU, then Off. Zone keys use the LEDZone name. Off writes no "Model" line, and LED
        /// counts are written only for CPU_Fan and D_LED1.
        /// </summary>
        bool saveZone(EZLib.LedZoneEnum ledZone, out List<string> strs)
        {
            var ledZone2 = toLEDZone(ledZone);
            strs = new List<string>();
            ILightEffect model = null;
            LEDMode ledMode = default(LEDMode);
            // Reading TempCtrl in the next branch creates the controller if needed, which is why
            // the line after it can use _tempCtrl directly.
            if (ZoneModels.ContainsKey(ledZone))
                model = ZoneModels[ledZone];
            else if (TempCtrl.ZoneTemps.ContainsKey(ledZone))
                model = _tempCtrl.ZoneTemps[ledZone].Model;  // temperature model
            else if (_mcu.GetLEDMode(ledZone2, out ledMode))      // current MCU setting/profile
            {
                var effect = ToLightEffect(ledMode);
                model = CreateModel(ledZone, effect);
            }
            else
                model = CreateModel(ledZone, LightEffectEnum.Off);
            // Example: ARGB_1202 in Breathing yields D_LED1=Breathing, then D_LED1Model= followed
            // by the model's GetProfile text, then D_LED1LEDs= with the count when the MCU read
            // succeeds.
            string str = ledZone2.ToString() + "=" + model.LightEffect.ToString();
            strs.Add(str);
            if (model.LightEffect != LightEffectEnum.Off)
            {
                str = ledZone2.ToString() + "Model=" + model.GetProfile();
                strs.Add(str);
            }

            if (ledZone2 == LEDZone.CPU_Fan || ledZone2 == LEDZone.D_LED1)
            {
                if (_mcu.GetLEDNumber(ledZone2, out byte number))
                {
                    str = ledZone2.ToString() + "LEDs=" + number;
                    strs.Add(str);
                }
            }
            return true;
        }
        #endregion
    }
}
