/*
 * A view model for the LED page that manages three lighting zones: external RGB, external
 * addressable RGB and onboard addressable LEDs. Each zone keeps a fixed effect list, a parallel
 * list of effect models created on demand, and a selected index. Changing an index builds or
 * reuses the model for that effect, passes it to the overridable Navigate hook and applies it
 * through the LED controller. A DispatcherTimer, started and stopped by region navigation, polls
 * the light color controller and paints preview swatches, either one shared color when the zones
 * are linked or per-zone colors. _ledZones must be assigned before the first tick or a default
 * reset, since both iterate it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows.Threading;

using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using ELeetX.Core;
using ELeetX.Core.Events;

using Z590Lib.Events;
using Z490Lib.Models;
using Z490Lib.Models.LEDs;
using Z590Lib.Models.LEDs.LightingEffects;
using Z590Lib.Models.LEDs.LightColors;
using Z490Lib.Hardware.MCU;

namespace Z490Lib.ViewModels.LEDs
{
    // ViewModel(ViewModelのデータとコマンドをかかえるやつ) for LED for Z490

    internal class LEDforZ490VM : BindableBase, INavigationAware
    {
        /// <summary>
        /// Subscribes to profile-loaded and window-closing events and takes the LED controller from
        /// the singleton. The controller must be a Z490LEDCtrl, because the as-cast gives null
        /// otherwise and reading Mcu then throws.
        /// </summary>
        public LEDforZ490VM(IRegionManager regionManager, IEventAggregator ea, IApplicationCommands applicationCommands)
        {
            _regionManager = regionManager;

            _eventAggregator = ea;

            _eventAggregator?.GetEvent<ProfileLoaded>()?.Subscribe(onProfileLoaded);
            _eventAggregator?.GetEvent<WindowsClosing>()?.Subscribe(onWindowsClosing);

            _applicationCommands = applicationCommands;
            DefaultCommand = new DelegateCommand(onDefault);

            _ledCtrl = ELeetXCtrl.Instance.LEDCtrl as Z490LEDCtrl;
            _ledMcu = _ledCtrl.Mcu;

            // Without dark support the LED is treated as on, whatever the controller reports.
            // IsSupportDark reads _ledCtrl, so this line must follow its assignment.
            _isLEDOn = IsSupportDark ? _ledCtrl.IsLEDOn : true;

            _lightColorCtrl = new LightColorCtrl();

            _timer = new DispatcherTimer();
            // The interval comes from the color controller's TimeSpan, read as milliseconds. The
            // timer is only created here; OnNavigatedTo starts it.
            _timer.Interval = TimeSpan.FromMilliseconds(_lightColorCtrl.TimeSpan);
            _timer.Tick += timerTick;
        }

        public DelegateCommand DefaultCommand { get; private set; }
        /// <summary>
        /// Asks the controller to reset. On success, for each zone in _ledZones, it drops the
        /// cached models, reads the mode the MCU now reports and stores a fresh model as the
        /// controller's model for that zone, then calls onProfile. If the reported mode is not in
        /// the zone's list (index -1), that zone's controller model is left as it was.
        /// </summary>
        private void onDefault()
        {
            bool isSuccess = _ledCtrl.OnDefault();
            if (isSuccess)
            {
                for (int i = 0; i < _ledZones.Length; i++)
                {
                    // Clearing first makes later getCurrentModel calls build new models instead of
                    // returning objects that still hold settings from before the reset.
                    clearModels(_ledZones[i]);
                    int index;
                    switch (_ledZones[i])
                    {
                        case LedZone.EXT_RGB:
                            index = getLedZoneIndex(LedZone.EXT_RGB);
                            if (index >= 0)
                                _ledCtrl.ExtRGBModel = _ledCtrl.CreateModel(LedZone.EXT_RGB, _rgb1Effects[index]);
                            break;
                        case LedZone.EXT_ARGB:
                            index = getLedZoneIndex(LedZone.EXT_ARGB);
                            if (index >= 0)
                                _ledCtrl.ExtARGBModel = _ledCtrl.CreateModel(LedZone.EXT_ARGB, _rgb2Effects[index]);
                            break;
                        case LedZone.OB_ARGB:
                            index = getLedZoneIndex(LedZone.OB_ARGB);
                            if (index >= 0)
                                _ledCtrl.OnboardARGBModel = _ledCtrl.CreateModel(LedZone.OB_ARGB, _ledsEffects[index]);
                            break;
                    }
                }
                onProfile();
            }
        }
        /// <summary>
        /// Nulls each slot but keeps the list length, so model positions stay aligned with the
        /// effect list and getCurrentModel rebuilds each slot lazily.
        /// </summary>
        private void clearModels(LedZone zone)
        {
            switch (zone)
            {
                case LedZone.EXT_RGB:
                    for (int i = 0; i < _rgb1Models.Count; i++) _rgb1Models[i] = null;
                    break;

                case LedZone.EXT_ARGB:
                    for (int i = 0; i < _rgb2Models.Count; i++) _rgb2Models[i] = null;
                    break;

                case LedZone.OB_ARGB:
                    for (int i = 0; i < _ledsModels.Count; i++) _ledsModels[i] = null;
                    break;
            }
        }

        // control stuff
        protected readonly IRegionManager _regionManager;
        protected readonly IEventAggregator _eventAggregator;
        private IApplicationCommands _applicationCommands = null;
        protected string _hardwareId = null;
        private RegionView _mainRegionViews = null;

        //-- LEDCtrl --
        protected Z490LEDCtrl _ledCtrl = null;
        protected Z490Mcu _ledMcu = null;
        protected Z590Lib.Models.RegionView _ledRegionViews = new Z590Lib.Models.RegionView();
        /// <summary>
        /// Upper bound both for the LEDCount setter and for the length read back from the MCU in
        /// initializeRGB2.
        /// </summary>
        protected const int EXT_ARGB_MAX_LEDS = 125;
        /// <summary>
        /// Target zone for RGB1Index while the zones are linked.
        /// </summary>
        protected LedZone _syncZone;

        /// <summary>
        /// Empty hook, called with the effect and its model whenever a zone's selection is shown or
        /// changed.
        /// </summary>
        protected virtual void Navigate(LightEffect navigatePath, ILightEffect model)
        {
        }

        /// <summary>
        /// Returns the cached model at the zone's current index, or creates one for that index's
        /// effect and caches it. Example: _rgb1Index 2 selects Breathing; if slot 2 is null,
        /// CreateModel(EXT_RGB, Breathing) is stored there and later calls return that same object.
        /// The index must lie within the zone's lists, so the init methods must have run first. A
        /// zone outside the three cases gets an uncached StaticOff model.
        /// </summary>
        protected ILightEffect getCurrentModel(LedZone zone)
        {
            ILightEffect ret = null;

            LightEffect effect = LightEffect.StaticOff;
            switch (zone)
            {
                case LedZone.EXT_RGB:
                    ret = _rgb1Models[_rgb1Index];
                    effect = _rgb1Effects[_rgb1Index];
                    break;

                case LedZone.EXT_ARGB:
                    ret = _rgb2Models[_rgb2Index];
                    effect = _rgb2Effects[_rgb2Index];
                    break;

                case LedZone.OB_ARGB:
                    ret = _ledsModels[_ledsIndex];
                    effect = _ledsEffects[_ledsIndex];
                    break;
            }

            if (ret != null)
                return ret;

            ret = _ledCtrl.CreateModel(zone, effect);

            switch (zone)
            {
                case LedZone.EXT_RGB:
                    _rgb1Models[_rgb1Index] = ret;
                    break;

                case LedZone.EXT_ARGB:
                    _rgb2Models[_rgb2Index] = ret;
                    break;

                case LedZone.OB_ARGB:
                    _ledsModels[_ledsIndex] = ret;
                    break;
            }
            return ret;
        }
        
        /// <summary>
        /// Reads the zone's mode from the MCU, maps it to an effect, and overrides it with
        /// Temperature when the controller reports temperature mode. It returns the effect's
        /// position in that zone's list. Example: a mode that maps to Rainbow on EXT_ARGB gives 3.
        /// The result is -1 if the read fails or the zone does not offer the effect.
        /// </summary>
        protected int getLedZoneIndex(LedZone zone)
        {
            if (_ledMcu.GetLedMode(zone, out var mode))
            {
                var effect = _ledCtrl.McuLEDModeToLightEffect(mode);
                if (_ledCtrl.IsTempMode(zone))
                    effect = LightEffect.Temperature;

                switch (zone)
                {
                    case LedZone.EXT_RGB:
                        if (_rgb1Effects.Contains(effect))
                            return _rgb1Effects.IndexOf(effect);
                        break;

                    case LedZone.EXT_ARGB:
                        if (_rgb2Effects.Contains(effect))
                            return _rgb2Effects.IndexOf(effect);
                        break;

                    case LedZone.OB_ARGB:
                        if (_ledsEffects.Contains(effect))
                            return _ledsEffects.IndexOf(effect);
                        break;
                }
            }
            return -1;
        }

        //-- RGB1 --
        public ObservableCollection<string> RGB1Effects { get; protected set; }
        protected bool _isRGB1Selected = true;
        public bool IsRGB1Selected
        {
            get { return _isRGB1Selected; }
            set
            {
                // Navigation runs on every assignment of true, even when the value did not change,
                // because it is not gated on SetProperty's result.
                SetProperty(ref _isRGB1Selected, value);
                if (_isRGB1Selected)
                    Navigate(_rgb1Effects[_rgb1Index], getCurrentModel(LedZone.EXT_RGB));
            }
        }

        private bool _isRGB1Enable = true;
        public bool IsRGB1Enable
        {
            get { return _isRGB1Enable; }
            set { SetProperty(ref _isRGB1Enable, value); }
        }

        protected int _rgb1Index = 0;
        /// <summary>
        /// There is no range check, so the value must index _rgb1Effects. Navigate is called first
        /// so that getCurrentModel fills the slot before OnApply reads _rgb1Models directly. When
        /// linked, the model is applied to _syncZone and also stored as the controller's
        /// ExtRGBModel.
        /// </summary>
        public int RGB1Index
        {
            get { return _rgb1Index; }
            set
            {
                SetProperty(ref _rgb1Index, value);
                Navigate(_rgb1Effects[_rgb1Index], getCurrentModel(LedZone.EXT_RGB));

                var zone = _isLEDLinked ? _syncZone : LedZone.EXT_RGB;

                _ledCtrl.OnApply(zone, _rgb1Models[_rgb1Index]);
                if (_isLEDLinked)
                    _ledCtrl.ExtRGBModel = _rgb1Models[_rgb1Index];
            }
        }

        /// <summary>
        /// The order of the Add calls fixes each effect's index, and RGB1Effects holds the display
        /// strings at the same positions for binding. If the MCU mode is known, the field is set
        /// directly and only a change notice is raised, so nothing is re-applied to hardware. If
        /// the mode is unknown, the property setter applies index 0 (StaticOff).
        /// </summary>
        protected void initializeRGB1()
        {
            _rgb1Effects.Add(LightEffect.StaticOff);
            _rgb1Effects.Add(LightEffect.StaticOn);
            _rgb1Effects.Add(LightEffect.Breathing);
            _rgb1Effects.Add(LightEffect.Rainbow);
            _rgb1Effects.Add(LightEffect.Pulse);
            _rgb1Effects.Add(LightEffect.Temperature);

            _rgb1Models = new List<ILightEffect>();
            for (int i = 0; i < _rgb1Effects.Count; i++)
                _rgb1Models.Add(null);

            RGB1Effects = new ObservableCollection<string>();

            for (int i = 0; i < _rgb1Effects.Count; i++)
            {
                RGB1Effects.Add(LightingEffect.LightEffectToString(_rgb1Effects[i]));
            }
            RaisePropertyChanged(nameof(RGB1Effects));

            int tmpIndex = getLedZoneIndex(LedZone.EXT_RGB);

            if (tmpIndex < 0)
            {
                RGB1Index = 0;
            }
            else
            {
                _rgb1Index = tmpIndex;
                RaisePropertyChanged(nameof(RGB1Index));
            }
        }


        //-- RGB2 --
        public ObservableCollection<string> RGB2Effects { get; protected set; }
        /// <summary>
        /// Clamps the value to 1..125 and writes to the MCU only when the clamped value differs.
        /// Example: 200 becomes 125; 0 or -5 becomes 1. The clamp keeps the byte cast in range.
        /// </summary>
        public int LEDCount
        {
            get { return _ledCount; }
            set
            {
                var tmpCount = value;
                if (value <= 0) tmpCount = 1;
                else if (value > EXT_ARGB_MAX_LEDS) tmpCount = EXT_ARGB_MAX_LEDS;

                if (_ledCount != tmpCount)
                {
                    SetProperty(ref _ledCount, tmpCount);
                    _ledMcu.SetLedLength(LedZone.EXT_ARGB, (byte)tmpCount);
                }
            }
        }


        protected bool _isRGB2Selected = true;
        public bool IsRGB2Selected
        {
            get { return _isRGB2Selected; }
            set
            {
                SetProperty(ref _isRGB2Selected, value);
                // While linked, this zone's selection does not navigate.
                if (_isRGB2Selected && (_isLEDLinked == false))
                    Navigate(_rgb2Effects[_rgb2Index], getCurrentModel(LedZone.EXT_ARGB));
            }
        }

        private bool _isRGB2Enable = true;
        public bool IsRGB2Enable
        {
            get { return _isRGB2Enable; }
            set { SetProperty(ref _isRGB2Enable, value); }
        }

        protected int _rgb2Index = 0;
        /// <summary>
        /// Same flow as RGB1Index, but the model is always applied to EXT_ARGB with no link
        /// handling.
        /// </summary>
        public int RGB2Index
        {
            get { return _rgb2Index; }
            set
            {
                SetProperty(ref _rgb2Index, value);
                Navigate(_rgb2Effects[_rgb2Index], getCurrentModel(LedZone.EXT_ARGB));
                _ledCtrl.OnApply(LedZone.EXT_ARGB, _rgb2Models[_rgb2Index]);
            }
        }

        /// <summary>
        /// Offers ten effects and sets the starting index the same way as initializeRGB1. For the
        /// length, a value read above 125 goes through the setter, which writes 125 back to the
        /// MCU. Smaller values only update the field. If the read fails, _ledCount keeps its value.
        /// </summary>
        protected void initializeRGB2()
        {
            _rgb2Effects.Add(LightEffect.StaticOff);
            _rgb2Effects.Add(LightEffect.StaticOn);
            _rgb2Effects.Add(LightEffect.Breathing);
            _rgb2Effects.Add(LightEffect.Rainbow);
            _rgb2Effects.Add(LightEffect.Pulse);
            _rgb2Effects.Add(LightEffect.RainbowWave);
            _rgb2Effects.Add(LightEffect.Wave);
            _rgb2Effects.Add(LightEffect.Star);
            _rgb2Effects.Add(LightEffect.ColorStack);
            _rgb2Effects.Add(LightEffect.Temperature);

            _rgb2Models = new List<ILightEffect>();
            for (int i = 0; i < _rgb2Effects.Count; i++)
                _rgb2Models.Add(null);

            RGB2Effects = new ObservableCollection<string>();

            for (int i = 0; i < _rgb2Effects.Count; i++)
            {
                RGB2Effects.Add(LightingEffect.LightEffectToString(_rgb2Effects[i]));
            }
            RaisePropertyChanged(nameof(RGB2Effects));

            IsRGB2Selected = false;
            IsRGB2Enable = true;

            int tmpIndex = getLedZoneIndex(LedZone.EXT_ARGB);

            if (tmpIndex < 0)
            {
                RGB2Index = 0;
            }
            else
            {
                _rgb2Index = tmpIndex;
                RaisePropertyChanged(nameof(RGB2Index));
            }

            if (_ledMcu.GetLedLength(LedZone.EXT_ARGB, out byte tmpCount))
            {
                if (tmpCount > EXT_ARGB_MAX_LEDS)
                {
                    LEDCount = EXT_ARGB_MAX_LEDS;
                }
                else
                {
                    _ledCount = tmpCount;
                    RaisePropertyChanged(nameof(LEDCount));
                }
            }
        }

        //-- LEDs --
        public ObservableCollection<string> LEDsEffects { get; protected set; }
        
        protected bool _isLEDsSelected = true;
        public bool IsLEDsSelected
        {
            get { return _isLEDsSelected; }
            set
            {
                SetProperty(ref _isLEDsSelected, value);
                // While linked, this zone's selection does not navigate.
                if (_isLEDsSelected && (_isLEDLinked == false))
                    Navigate(_ledsEffects[_ledsIndex], getCurrentModel(LedZone.OB_ARGB));
            }
        }

        private bool _isledsEnable = true;
        public bool IsLEDsEnable
        {
            get { return _isledsEnable; }
            set { SetProperty(ref _isledsEnable, value); }
        }

        protected int _ledsIndex = 0;
        /// <summary>
        /// Navigates first so the model slot exists, then applies it to the onboard zone.
        /// </summary>
        public int LEDsIndex
        {
            get { return _ledsIndex; }
            set
            {
                SetProperty(ref _ledsIndex, value);
                Navigate(_ledsEffects[_ledsIndex], getCurrentModel(LedZone.OB_ARGB));
                _ledCtrl.OnApply(LedZone.OB_ARGB, _ledsModels[_ledsIndex]);
            }
        }

        /// <summary>
        /// Uses the same ten effects and the same start-index logic as initializeRGB2, without a
        /// length setting.
        /// </summary>
        protected void initializeLEDs()
        {
            _ledsEffects.Add(LightEffect.StaticOff);
            _ledsEffects.Add(LightEffect.StaticOn);
            _ledsEffects.Add(LightEffect.Breathing);
            _ledsEffects.Add(LightEffect.Rainbow);
            _ledsEffects.Add(LightEffect.Pulse);
            _ledsEffects.Add(LightEffect.RainbowWave);
            _ledsEffects.Add(LightEffect.Wave);
            _ledsEffects.Add(LightEffect.Star);
            _ledsEffects.Add(LightEffect.ColorStack);
            _ledsEffects.Add(LightEffect.Temperature);

            _ledsModels = new List<ILightEffect>();
            for (int i = 0; i < _ledsEffects.Count; i++)
                _ledsModels.Add(null);

            LEDsEffects = new ObservableCollection<string>();

            for (int i = 0; i < _ledsEffects.Count; i++)
            {
                LEDsEffects.Add(LightingEffect.LightEffectToString(_ledsEffects[i]));
            }
            RaisePropertyChanged(nameof(LEDsEffects));

            IsLEDsSelected = false;
            IsLEDsEnable = true;

            int tmpIndex = getLedZoneIndex(LedZone.OB_ARGB);

            if (tmpIndex < 0)
            {
                LEDsIndex = 0;
            }
            else
            {
                _ledsIndex = tmpIndex;
                RaisePropertyChanged(nameof(LEDsIndex));
            }
        }

        // ------------

        protected List<LightEffect> _rgb1Effects = new List<LightEffect>();
        protected List<ILightEffect> _rgb1Models = new List<ILightEffect>();

        protected List<LightEffect> _rgb2Effects = new List<LightEffect>();
        protected List<ILightEffect> _rgb2Models = new List<ILightEffect>();

        protected List<LightEffect> _ledsEffects = new List<LightEffect>();
        protected List<ILightEffect> _ledsModels = new List<ILightEffect>();

        /// <summary>
        /// Stays 0 until initializeRGB2 reads a length from the MCU.
        /// </summary>
        protected int _ledCount = 0;

        /// <summary>
        /// Both this method and onProfileLoaded simply forward to the virtual onProfile.
        /// </summary>
        protected void updateByProfile()
        {
            onProfile();
        }

        protected void onProfileLoaded()
        {
            onProfile();
        }

        protected virtual void onProfile()
        {
        }

        /// <summary>
        /// When true, the timer paints every zone in one color taken from the first zone's model.
        /// </summary>
        protected bool _isLEDLinked;

        // control stuff
        protected LightColorCtrl _lightColorCtrl;
        protected DispatcherTimer _timer = null;

        //-- LightColors --
        private const int LIGHTS = 68;
        protected const int LED_COUNT = 5;

        public ObservableCollection<ColorVM> LightsRGB { get; set; }
        public ObservableCollection<ColorVM> LightsARGB { get; set; }
        public List<string> LEDsColors { get; protected set; }


        // common stuff
        protected LedZone[] _ledZones;
        /// <summary>
        /// The models last used for previews. They are compared by reference to detect a changed
        /// selection; null means the previews are not built yet.
        /// </summary>
        protected List<ILightEffect> _oriModels;
        /// <summary>
        /// The linked state at the last full repaint. When it differs, the next tick repaints
        /// everything.
        /// </summary>
        protected bool _oriIsLinked;

        /// <summary>
        /// Runs lazily on the first tick. It snapshots each zone's current model and fills both
        /// swatch collections with a default dark grey.
        /// </summary>
        protected void initializeModels()
        {
            _oriModels = new List<ILightEffect>();

            for (int i = 0; i < _ledZones.Length; i++)
            {
                _oriModels.Add(getCurrentModel(_ledZones[i]));
            }

            LightsRGB = new ObservableCollection<ColorVM>();
            LightsARGB = new ObservableCollection<ColorVM>();

            for (int i = 0; i < LIGHTS; i++)
            {
                var color = new ColorVM();
                color.FillColor = "#FF292929"; // default color

                var argbColor = new ColorVM();
                argbColor.FillColor = "#FF292929";

                LightsRGB.Add(color);
                LightsARGB.Add(argbColor);
            }
        }

        /// <summary>
        /// Full repaint that always passes true as the last argument of GetLightColors. Linked mode
        /// requests one color from the first zone and spreads it over all zones; otherwise each
        /// zone requests as many colors as its swatch count.
        /// </summary>
        private void updateAllLights()
        {
            if (_isLEDLinked)
            {
                var model = getCurrentModel(_ledZones[0]);
                if (model != _oriModels[0])
                    _oriModels[0] = model;

                _lightColorCtrl.GetLightColors(model, out var colors, 1, true);
                string color = colors[0];

                for (int i = 0; i < _oriModels.Count; i++)
                    showLightColors(_ledZones[i], color);
            }
            else
            {
                for (int i = 0; i < _oriModels.Count; i++)
                {
                    var model = getCurrentModel(_ledZones[i]);
                    if (model != _oriModels[i])
                        _oriModels[i] = model;

                    _lightColorCtrl.GetLightColors(model, out var colors, getLEDLength(_ledZones[i]), true);
                    showLightColors(_ledZones[i], colors);
                }
            }
        }
        /// <summary>
        /// Swatch count per zone: 68 for both external zones, 5 for onboard, 0 for any other zone.
        /// </summary>
        private int getLEDLength(LedZone zone)
        {
            switch (zone)
            {
                case LedZone.EXT_RGB:
                    return LIGHTS;
                case LedZone.EXT_ARGB:
                    return LIGHTS;
                case LedZone.OB_ARGB:
                    return LED_COUNT;
            }
            return 0;
        }

        /// <summary>
        /// External RGB fills every swatch with the first color. External ARGB updates only when
        /// exactly 68 colors arrive, and onboard only when exactly 5 arrive, in which case
        /// LEDsColors is replaced by that list.
        /// </summary>
        private void showLightColors(LedZone zone, List<string> colors)
        {
            switch (zone)
            {
                case LedZone.EXT_RGB:
                    if (colors.Count > 0)
                    {
                        for (int i = 0; i < LIGHTS; i++)
                            LightsRGB[i].FillColor = colors[0];
                    }
                    break;

                case LedZone.EXT_ARGB:
                    if (colors.Count == LIGHTS)
                    {
                        for (int i = 0; i < LIGHTS; i++)
                            LightsARGB[i].FillColor = colors[i];
                    }
                    break;

                case LedZone.OB_ARGB:
                    if (colors.Count == LED_COUNT)
                    {
                        LEDsColors = colors;
                        RaisePropertyChanged(nameof(LEDsColors));
                    }
                    break;
            }
        }

        /// <summary>
        /// Single-color overload used in linked mode. The onboard case writes into the existing
        /// LEDsColors entries instead of replacing the list.
        /// </summary>
        private void showLightColors(LedZone zone, string color)
        {
            switch (zone)
            {
                case LedZone.EXT_RGB:
                    for (int i = 0; i < LIGHTS; i++)
                        LightsRGB[i].FillColor = color;
                    break;

                case LedZone.EXT_ARGB:
                    for (int i = 0; i < LIGHTS; i++)
                        LightsARGB[i].FillColor = color;
                    break;

                case LedZone.OB_ARGB:
                    for (int i = 0; i < LED_COUNT; i++)
                        LEDsColors[i] = color;
                    RaisePropertyChanged(nameof(LEDsColors));
                    break;
            }
        } 
        
        /// <summary>
        /// The first tick builds the previews and forces a full repaint. A change in linked state
        /// also forces a repaint, after which the tick returns. Otherwise isAssign is true only
        /// when a zone's model object changed, and swatches are repainted only when GetLightColors
        /// returns true.
        /// </summary>
        protected void timerTick(object sender, EventArgs e)
        {
            bool isForce = false;
            if (_oriModels == null)
            {
                initializeModels();
                isForce = true;
            }

            if (isForce || (_oriIsLinked != _isLEDLinked))
            {
                _oriIsLinked = _isLEDLinked;
                updateAllLights();
                return;
            }


            if (_isLEDLinked)
            {
                bool isAssign = false;
                var model = getCurrentModel(_ledZones[0]);
                if (model != _oriModels[0])
                {
                    _oriModels[0] = model;
                    isAssign = true;
                }

                if (_lightColorCtrl.GetLightColors(model, out var colors, 1, isAssign))
                { 
                    string color = colors[0];
                    for (int i = 0; i < _oriModels.Count; i++)
                        showLightColors(_ledZones[i], color);
                }
            }
            else
            {
                for (int i = 0; i < _oriModels.Count; i++)
                {
                    bool isAssign = false;
                    var model = getCurrentModel(_ledZones[i]);
                    if (model != _oriModels[i])
                    {
                        _oriModels[i] = model;
                        isAssign = true;
                    }

                    if (_lightColorCtrl.GetLightColors(model, out var colors, getLEDLength(_ledZones[i]), isAssign))
                        showLightColors(_ledZones[i], colors);
                }
            }
        }


        protected virtual void onInitialize()
        {
        }

        /// <summary>
        /// Stops the preview polling and asks the MCU to save the current profile before the window
        /// closes.
        /// </summary>
        protected void onWindowsClosing()
        {
            _timer?.Stop();
            _ledMcu?.SaveNowProfile();
        }

        //-- LED Box --
        public bool IsSupportDark
        {
            get { return _ledCtrl.IsSupportDark; }
        }

        protected string _selectedColor = "White";

        private bool _isLEDOn = true;
        /// <summary>
        /// Every assignment is pushed to the controller, even when the value is unchanged.
        /// </summary>
        public bool IsLEDOn
        {
            get { return _isLEDOn; }
            set
            {
                SetProperty(ref _isLEDOn, value);
                _ledCtrl.IsLEDOn = value;
            }
        }

        public string RGB1BorderBrush { get; set; }
        public string RGB2BorderBrush { get; set; }
        public string LEDsBorderBrush { get; set; }

        //-- Navigate --
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // This instance is reused only for the same "Hardware ID". Before the first
            // OnNavigatedTo, _hardwareId is null, so a missing parameter also matches.
            return (navigationContext.Parameters["Hardware ID"] as string) == _hardwareId;
        }
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Unregisters the default command and stops the timer so previews are not polled while
            // hidden. If the main region view's IsNotify flag is set, it is cleared and this
            // instance stays registered; otherwise this instance is removed.
            _ledRegionViews?.Notify(navigationContext);

            DefaultCommand.IsActive = false;
            _applicationCommands.DefaultCommand.UnregisterCommand(DefaultCommand);

            _timer?.Stop();

            if (_mainRegionViews != null)
            {
                if (_mainRegionViews.IsNotify)
                    _mainRegionViews.IsNotify = false;
                else
                    _mainRegionViews?.Remove(this);
            }
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The first navigation that carries a "Hardware ID" stores it and runs onInitialize
            // once; later navigations skip this.
            if ((_hardwareId == null) && navigationContext.Parameters.ContainsKey("Hardware ID"))
            {
                _hardwareId = navigationContext.Parameters["Hardware ID"] as string;

                onInitialize();
            }

            // Registers this page's default command with the application-wide command and starts
            // the preview timer. The main region view is taken from the "MainRegion" parameter
            // only the first time.
            _applicationCommands.DefaultCommand.RegisterCommand(DefaultCommand);
            DefaultCommand.IsActive = true;

            _timer?.Start();

            if (_mainRegionViews == null)
                _mainRegionViews = navigationContext.Parameters["MainRegion"] as RegionView;

            _mainRegionViews?.Register(this);
        }
    }
}
