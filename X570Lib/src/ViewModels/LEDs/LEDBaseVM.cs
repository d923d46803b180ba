/*
 * Coordinates the LED lighting zones of the controller that ELeetXCtrl.Instance.LEDCtrl provides
 * when it is an X570LEDCtrl. It builds one ZoneVM per controller zone, tracks the selected zone
 * and whether zones are linked, and navigates "LEDRegion" to an effect view named "X570LED" plus
 * the effect name. The region view, zone id and model travel to that view as navigation
 * parameters. An effect change in a ZoneVM calls NavigateApply, which writes the model back to the
 * controller and applies it to the active zone, or to all zones when linked. Profile-loaded
 * events, navigation and the default command reload the zone models from the controller and
 * rebuild the view state.
 */
using ELeetX.Core;
using ELeetX.Core.Events;
using ZensaLix.Hardwares.Z590;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Linq;
using X570Lib.Models;
using X570Lib.Models.LEDs;
using Z590Lib.Models.LEDs.LightingEffects;
using RegionView = Z590Lib.Models.RegionView;

namespace X570Lib.ViewModels.LEDs
{
    class LEDBaseVM : BindableBase, INavigationAware, ILedVM
    {
        private readonly IRegionManager _regionManager;
        private readonly IEventAggregator _eventAggregator;
        private IApplicationCommands _applicationCommands;
        protected string _hardwareId;
        private RegionView _mainRegionViews;
        private X570LEDCtrl _ledCtrl;
        private bool _isLEDLinked;
        private bool _isRGBOn;
        private bool _isProfileLoaded = false;
        private string _deviceID;
        private LightEffect _navigatePath;
        private ILightEffect _model;

        public LEDBaseVM(IRegionManager regionManager, IEventAggregator ea, IApplicationCommands applicationCommands)
        {
            _regionManager = regionManager;
            _eventAggregator = ea;
            // These subscriptions are made before the controller check, so onProfileLoaded and
            // onWindowsClosing test for a null controller themselves.
            _eventAggregator?.GetEvent<ProfileNLoaded>()?.Subscribe(onProfileLoaded);
            _eventAggregator?.GetEvent<WindowsClosing>()?.Subscribe(onWindowsClosing);
            _applicationCommands = applicationCommands;
            DefaultCommand = new DelegateCommand(onDefault);

            // Without an X570LEDCtrl the constructor stops here: ZoneVMs stays empty and _isRGBOn
            // stays false. Members other than onProfileLoaded, updateView and onWindowsClosing
            // assume a controller exists.
            _ledCtrl = ELeetXCtrl.Instance.LEDCtrl as X570LEDCtrl;
            if (_ledCtrl == null)
            {
                return;
            }
            bool isDarkmode;
            // RGB on is the inverse of dark mode. If the read fails, _isRGBOn keeps false.
            if (_ledCtrl.Mcu.GetDarkMode(out isDarkmode))
            {
                _isRGBOn = !isDarkmode;
            }

            initialZoneVMs();
        }

        /// <summary>
        /// Runs from OnNavigatedTo only the first time a hardware id arrives.
        /// </summary>
        private void onInitialize()
        {
            updateView();
        }

        /// <summary>
        /// Passed to every effect view as the "LEDRegion" parameter, so those views can register
        /// themselves and be notified when this view is navigated away from.
        /// </summary>
        protected RegionView _ledRegionViews = new RegionView();

        public Dictionary<LEDZone, ZoneVM> ZoneVMs { get; set; } = new Dictionary<LEDZone, ZoneVM>();

        /// <summary>
        /// Binding shortcuts that return null when the controller has no such zone. ZoneOnboard
        /// maps to ARGB1.
        /// </summary>
        public ZoneVM ZoneOnboard { get { return getZoneVM(LEDZone.ARGB1); } }
        public ZoneVM ZoneRGB1 { get { return getZoneVM(LEDZone.RGB1); } }
        public ZoneVM ZoneRGB2 { get { return getZoneVM(LEDZone.RGB2); } }
        public ZoneVM ZoneARGB3 { get { return getZoneVM(LEDZone.ARGB3); } }
        public ZoneVM ZoneARGB4 { get { return getZoneVM(LEDZone.ARGB4); } }

        private ZoneVM getZoneVM(LEDZone zone)
        {
            ZoneVM result = null;
            if (ZoneVMs.ContainsKey(zone))
            {
                result = ZoneVMs[zone];
            }
            return result;
        }

        /// <summary>
        /// Every listed zone must have an entry in ZoneModels, or the indexer throws. LEDMaxNumber
        /// is set before LEDNumber because the LEDNumber setter clamps to the maximum and writes
        /// any changed value back through SetLEDNumber. For example, a maximum of 30 with a read
        /// count of 40 stores 30 and sends 30 to the MCU.
        /// </summary>
        private void initialZoneVMs()
        {
            List<LEDZone> zones = _ledCtrl.LEDZones;
            Dictionary<LEDZone, ILightEffect> models = _ledCtrl.ZoneModels;
            foreach (LEDZone zone in zones)
            {
                ZoneVM vm = new ZoneVM(zone.ToString(), models[zone], this);
                vm.IsVisible = true;
                byte number;
                if (_ledCtrl.Mcu.GetDefaultLEDNumber(zone, out number))
                {                    
                    vm.LEDMaxNumber = number;
                }

                if (_ledCtrl.Mcu.GetLEDNumber(zone, out number))
                {
                    vm.LEDNumber = number;
                }

                ZoneVMs.Add(zone, vm);
            }
        }

        /// <summary>
        /// Does nothing while linked, because every zone then stays selected. Otherwise it records
        /// the zone on the controller, marks only that ZoneVM selected and enabled, and navigates
        /// to its effect view without applying.
        /// </summary>
        public void SetZoneSelected(LEDZone zone)
        {
            if (_isLEDLinked)
            {
                return;
            }
            _ledCtrl.SelectedZone = zone;
            
            foreach (LEDZone key in ZoneVMs.Keys)
            {
                ZoneVM vm = ZoneVMs[key];
                vm.IsSelected = key == zone;
                if (vm.IsSelected)
                {
                    vm.IsEnable = true;
                    NavigateApply(vm, false);
                }
            }
        }        

        /// <summary>
        /// The setter does not compare with the old value, so setting the same value applies again.
        /// Linked applies the selected zone's current model through applyLinked. Unlinked makes the
        /// selected zone active and re-applies each zone's own model, so the zones return to
        /// per-zone settings.
        /// </summary>
        public bool IsLEDLinked
        {
            get { return _isLEDLinked; }
            set
            {
                setLEDLinkedView(value);

                if (_isLEDLinked)
                {
                    applyLinked(_ledCtrl.SelectedZone);
                }
                else
                {
                    _ledCtrl.ActiveZone = _ledCtrl.SelectedZone;
                    foreach (LEDZone zone in ZoneVMs.Keys)
                    {
                        ZoneVM vm = ZoneVMs[zone];
                        _ledCtrl.OnApply(zone, vm.GetModel(vm.LightEffect));
                    }
                }
            }
        }

        /// <summary>
        /// The selected zone is always enabled, while the others are disabled when linked.
        /// _isLEDLinked must be stored first, because SetZoneSelected returns early while it is
        /// true. SelectedZone must be a key of ZoneVMs, or the indexer throws.
        /// </summary>
        private void setLEDLinkedView(bool isLEDLinked)
        {
            _isLEDLinked = isLEDLinked;
            RaisePropertyChanged("IsLEDLinked");

            LEDZone selectedZone = _ledCtrl.SelectedZone;
            ZoneVMs[selectedZone].IsEnable = true;
            NavigateApply(ZoneVMs[selectedZone], false);
            foreach (LEDZone zone in ZoneVMs.Keys)
            {
                if (zone != selectedZone)
                {
                    ZoneVMs[zone].IsEnable = !_isLEDLinked;
                }
            }

            if (_isLEDLinked)
            {
                foreach (ZoneVM vm in ZoneVMs.Values)
                {
                    vm.IsSelected = true;
                }
            }
            else
            {
                SetZoneSelected(_ledCtrl.SelectedZone);
            }
        }

        /// <summary>
        /// When IsArgbOnly reports the zone's effect, the controller gets that ZoneVM's Rainbow
        /// model through SetRgbModel, and the effect is applied with LEDZone.RGB active. Any other
        /// effect is applied to LEDZone.All. GetModel(Rainbow) may create and cache a new model in
        /// the ZoneVM.
        /// </summary>
        private void applyLinked(LEDZone zone)
        {
            ZoneVM vm = ZoneVMs[zone];
            ILightEffect model = vm.GetModel(vm.LightEffect);
            if (LightingEffect.IsArgbOnly(model.LightEffect))
            {
                _ledCtrl.SetRgbModel(vm.GetModel(LightEffect.Rainbow));
                _ledCtrl.ActiveZone = LEDZone.RGB;
                _ledCtrl.OnApply(LEDZone.RGB, model);
            }
            else
            {
                _ledCtrl.ActiveZone = LEDZone.All;
                _ledCtrl.OnApply(LEDZone.All, model);
            }
        }

        public bool IsRGBOn
        {
            get { return _isRGBOn; }
            set
            {
                // Dark mode is written as the inverse on every set, even when the value is
                // unchanged.
                SetProperty(ref _isRGBOn, value);
                _ledCtrl.IsDarkMode = !_isRGBOn;
            }
        }


        private void onProfileLoaded(int index = 0)
        {
            if (_ledCtrl == null)
            {
                return;
            }
            Dictionary<LEDZone, ILightEffect> models = _ledCtrl.ZoneModels;
            // Only ARGB3 and ARGB4 reread their LED count. The other zones pass 0, which
            // UpdateModel treats as "keep the current count". Each model key must also be a
            // ZoneVMs key.
            foreach (LEDZone zone in models.Keys)
            {
                int number = 0;
                if (zone == LEDZone.ARGB3 || zone == LEDZone.ARGB4)
                {
                    byte value;
                    if (_ledCtrl.Mcu.GetLEDNumber(zone, out value))
                    {
                        number = value;
                    }
                }

                ZoneVMs[zone].UpdateModel(models[zone], number);
            }

            updateView();
        }

        private void updateView()
        {
            if (_ledCtrl == null)
            {
                return;
            }
            // While this flag is set, NavigateApply leaves ActiveZone alone, so the stored
            // ActiveZone can still be read on the next line to restore the linked state.
            _isProfileLoaded = true;
            SetZoneSelected(_ledCtrl.SelectedZone);
            // Linked is inferred from the active zone's name. For example, LEDZone.All gives
            // "All", so the view is rebuilt as linked.
            setLEDLinkedView(_ledCtrl.ActiveZone.ToString().Contains("All"));
            _isProfileLoaded = false;
        }

        protected void onWindowsClosing()
        {
            _ledCtrl?.Close();
        }

        public DelegateCommand DefaultCommand { get; private set; }
        /// <summary>
        /// Acts only when the controller reports the defaults restored. Each ZoneVM drops its
        /// cached models first, so onProfileLoaded stores the controller's fresh models instead of
        /// mixing them with old ones.
        /// </summary>
        private void onDefault()
        {
            if (_ledCtrl.OnDefault())
            {
                foreach (ZoneVM vm in ZoneVMs.Values)
                {
                    vm.OnDefault();
                }
                onProfileLoaded();
            }
        }

        /// <summary>
        /// The zone must be an LEDZone name, or Enum.Parse throws. The cast keeps the low 8 bits,
        /// so 300 becomes 44.
        /// </summary>
        public bool SetLEDNumber(string zone, int number)
        {
            LEDZone ledZone = (LEDZone)Enum.Parse(typeof(LEDZone), zone);
            if (_ledCtrl.Mcu.SetLEDNumber(ledZone, (byte)number))
            {
                return true;
            }
            return false;
        }

        public void NavigateApply(ZoneVM vm, bool isApply = true)
        {
            LightEffect effect = vm.LightEffect;
            ILightEffect model = vm.GetModel(effect);
            // Returns when the zone, effect and model instance all match the previous call. A call
            // that asks to apply right after a non-applying call with the same state therefore
            // applies nothing.
            if (vm.Zone == _deviceID && _navigatePath == effect && _model == model)
            {
                return;
            }

            _deviceID = vm.Zone;
            _navigatePath = effect;
            _model = model;
            foreach (ZoneVM z in ZoneVMs.Values)
            {
                // Only the navigated zone gets its SelectedColor border; every other zone gets an
                // empty string.
                z.BorderColor = z == vm ? z.SelectedColor : "";
            }

            LEDZone zone = (LEDZone)Enum.Parse(typeof(LEDZone), _deviceID);
            // The edited model becomes the controller's model for this zone, so later applies and
            // profile reads see it.
            _ledCtrl.ZoneModels[zone] = model;
            if (!_isProfileLoaded)
            {
                _ledCtrl.ActiveZone = _isLEDLinked ? ZensaLix.Hardwares.Z590.LEDZone.All : zone;
            }
            
            NavigationParameters navPars = new NavigationParameters();
            navPars.Add("LEDRegion", _ledRegionViews);
            navPars.Add("DeviceID", _deviceID);
            navPars.Add("Model", model);
            // The None effect shows the StaticOn view but keeps None's model. For example,
            // Breathing navigates to "X570LEDBreathing".
            if (effect == LightEffect.None)
            {
                effect = LightEffect.StaticOn;
            }
            string path = "X570LED" + effect.ToString();
            _regionManager.RequestNavigate("LEDRegion", path, navPars);

            if (isApply)
            {
                if (_isLEDLinked)
                {
                    applyLinked(zone);
                }
                else
                {
                    _ledCtrl.OnApply(_ledCtrl.ActiveZone, model);
                }
            }            
        }

        public ILightEffect CreateModel(string zone, LightEffect effect)
        {
            LEDZone ledZone = (LEDZone)Enum.Parse(typeof(LEDZone), zone);
            return _ledCtrl.CreateModel(ledZone, effect);
        }

        public void ClearModel(ILightEffect model)
        {
            _ledCtrl.ClearModel(model);
        }

        /// <summary>
        /// Reuses this instance only when the "Hardware ID" parameter equals the stored id.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return navigationContext.Parameters["Hardware ID"] as string == _hardwareId;
        }

        /// <summary>
        /// Effect views are notified first, then the default command is deactivated and
        /// unregistered. If the main RegionView's IsNotify is set, it is cleared and this view
        /// stays registered; otherwise this view removes itself.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            _ledRegionViews?.Notify(navigationContext);

            DefaultCommand.IsActive = false;
            _applicationCommands.DefaultCommand.UnregisterCommand(DefaultCommand);
            if (_mainRegionViews != null)
            {
                if (_mainRegionViews.IsNotify)
                {
                    _mainRegionViews.IsNotify = false;
                    return;
                }
                _mainRegionViews?.Remove(this);
            }
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The hardware id is taken once, and the first time triggers updateView through
            // onInitialize.
            if (_hardwareId == null && navigationContext.Parameters.ContainsKey("Hardware ID"))
            {
                _hardwareId = navigationContext.Parameters["Hardware ID"] as string;
                onInitialize();
            }
            _applicationCommands.DefaultCommand.RegisterCommand(DefaultCommand);
            DefaultCommand.IsActive = true;
            if (_mainRegionViews == null)
            {
                _mainRegionViews = navigationContext.Parameters["MainRegion"] as RegionView;
            }
            _mainRegionViews?.Register(this);

            // IsUpdateData is cleared before the reload, so the reload runs once for each time the
            // flag is set.
            if (_ledCtrl != null && _ledCtrl.IsUpdateData)
            {
                _ledCtrl.IsUpdateData = false;
                onProfileLoaded();
            }
        }
    }
}
