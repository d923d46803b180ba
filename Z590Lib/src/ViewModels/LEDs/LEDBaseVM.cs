/*
 * Drives the LED page for one board. At construction it takes the shared LED controller, reads the
 * boot dark-mode flag and builds one ZoneVM per controller zone, keyed by zone. Zone view models
 * call back through ILedVM to create and clear effect models, write LED counts and call
 * NavigateApply. NavigateApply stores the chosen model in the controller, sets its active zone,
 * navigates the effect view into "LEDRegion" and optionally applies it. Linked mode routes one
 * zone's model to all zones at once. Profile loads, the default command and navigation re-sync the
 * zone view models from the controller's ZoneModels through onProfileLoaded and updateView.
 */
using ZensaLix.Hardwares.Z590;
using ELeetX.Core;
using ELeetX.Core.Events;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Collections.Generic;
using Z590Lib.Events;
using Z590Lib.Models;
using Z590Lib.Models.LEDs;
using Z590Lib.Models.LEDs.LightingEffects;

namespace Z590Lib.ViewModels.LEDs
{
    /// <summary>
    /// Both board-specific LED view models derive from this class without adding anything, so all
    /// of their behavior lives here.
    /// </summary>
    internal class LEDBaseVM : BindableBase, INavigationAware, ILedVM
    {
        private IRegionManager _regionManager;
        private IEventAggregator _eventAggregator;
        private IApplicationCommands _applicationCommands;

        /// <summary>
        /// Holds one entry per zone reported by the controller. It stays empty when the controller
        /// is not a Z590LEDCtrl, and getZoneVM then returns null.
        /// </summary>
        public Dictionary<LEDZone, ZoneVM> ZoneVMs { get; set; } = new Dictionary<LEDZone, ZoneVM>();

        protected string _hardwareId;

        /// <summary>
        /// Handed to each effect view model through the "LEDRegion" navigation parameter, and
        /// notified when this page is navigated away from.
        /// </summary>
        protected RegionView _ledRegionViews = new RegionView();
        /// <summary>
        /// Taken once from the "MainRegion" navigation parameter. This view model registers itself
        /// there on each visit.
        /// </summary>
        private RegionView _mainRegionViews;

        private Z590LEDCtrl _ledCtrl;

        //----------------
        public LEDBaseVM(IRegionManager regionManager, IEventAggregator ea, IApplicationCommands applicationCommands)
        {
            _regionManager = regionManager;
            _eventAggregator = ea;
            _eventAggregator?.GetEvent<ProfileLoaded>()?.Subscribe(onProfileLoaded);
            _eventAggregator?.GetEvent<WindowsClosing>()?.Subscribe(onWindowsClosing);

            _applicationCommands = applicationCommands;

            DefaultCommand = new DelegateCommand(onDefault);

            var ctrl = ELeetXCtrl.Instance;
            // The as-cast yields null for any other controller type. The constructor then returns
            // before reading the MCU or building zones, and the handlers that check _ledCtrl do
            // nothing.
            _ledCtrl = ctrl.LEDCtrl as Z590LEDCtrl;
            if (_ledCtrl == null)
            {
                return;
            }

            // Assigns the backing field rather than IsRGBOn, so the value read from the MCU is not
            // written back as dark mode. If the read fails, _isRGBOn keeps its default of false.
            if (_ledCtrl.Mcu.GetDarkMode(out var isRGBOffOnBoot))
            {
                _isRGBOn = !isRGBOffOnBoot;
            }

            initialZoneVMs();
        }

        /// <summary>
        /// Runs once, on the first navigation that carries a "Hardware ID".
        /// </summary>
        private void onInitialize()
        {
            updateView();
        }

        /// <summary>
        /// The onboard zone is ARGB1. Each of these getters returns null when its zone was not
        /// built.
        /// </summary>
        public ZoneVM ZoneOnboard { get { return getZoneVM(LEDZone.ARGB1); } }
        public ZoneVM ZoneRGB1 { get { return getZoneVM(LEDZone.RGB1); } }
        public ZoneVM ZoneRGB2 { get { return getZoneVM(LEDZone.RGB2); } }
        public ZoneVM ZoneARGB3 { get { return getZoneVM(LEDZone.ARGB3); } }
        public ZoneVM ZoneARGB4 { get { return getZoneVM(LEDZone.ARGB4); } }
        private ZoneVM getZoneVM(LEDZone zone)
        {
            ZoneVM vm = null;
            if (ZoneVMs.ContainsKey(zone))
            {
                vm = ZoneVMs[zone];
            }

            return vm;
        }
        private void initialZoneVMs()
        {
            var zones = _ledCtrl.LEDZones;
            var zoneModels = _ledCtrl.ZoneModels;

            foreach (var zone in zones)
            {
                // ZoneVM.Zone holds the enum name, which NavigateApply and the ILedVM methods
                // parse back with Enum.Parse.
                var vm = new ZoneVM(zone.ToString(), zoneModels[zone], this)
                {
                    IsVisible = true,
                };

                // LEDMaxNumber is set before LEDNumber because the LEDNumber setter clamps to it.
                // That setter also calls SetLEDNumber on this object when the value changes, so a
                // count read here is written back to the MCU.
                if (_ledCtrl.Mcu.GetDefaultLEDNumber(zone, out byte defaultMax))
                {
                    vm.LEDMaxNumber = defaultMax;
                }

                if (_ledCtrl.Mcu.GetLEDNumber(zone, out byte number))
                {
                    vm.LEDNumber = number;
                }

                ZoneVMs.Add(zone, vm);
            }
        }

        /// <summary>
        /// Ignored while zones are linked, because all zones then show as selected. Otherwise it
        /// marks only the given zone selected, enables it and navigates its effect view without
        /// applying it.
        /// </summary>
        public void SetZoneSelected(LEDZone zone)
        {
            if (_isLEDLinked)
            {
                return;
            }

            _ledCtrl.SelectedZone = zone;
            foreach (var onezone in ZoneVMs.Keys)
            {
                var vm = ZoneVMs[onezone];
                vm.IsSelected = (onezone == zone);

                if (vm.IsSelected)
                {
                    vm.IsEnable = true;
                    NavigateApply(vm, false);
                }
            }
        }

        // LED settings
        private bool _isLEDLinked;
        public bool IsLEDLinked
        {
            get { return _isLEDLinked; }
            set
            {
                // setLEDLinkedView stores the flag first, so the branch below sees the new value.
                setLEDLinkedView(value);

                if (_isLEDLinked)
                {
                    // Linked: the selected zone's model is applied to every zone.
                    applyLinked(_ledCtrl.SelectedZone);
                }
                else
                {
                    // Unlinked: each zone's own current model is reapplied to that zone, so the
                    // hardware leaves the shared effect.
                    _ledCtrl.ActiveZone = _ledCtrl.SelectedZone;
                    foreach (var zone in ZoneVMs.Keys)
                    {
                        var vm = ZoneVMs[zone];
                        _ledCtrl.OnApply(zone, vm.GetModel(vm.LightEffect));
                    }
                }
            }
        }

        /// <summary>
        /// Applies nothing to the hardware itself, because NavigateApply is called with isApply
        /// false.
        /// </summary>
        private void setLEDLinkedView(bool isLEDLinked)
        {
            // Stored before SetZoneSelected below runs, because that method's guard must already
            // see the new linked value.
            _isLEDLinked = isLEDLinked;
            RaisePropertyChanged(nameof(IsLEDLinked));

            // Selected Zone
            var zone = _ledCtrl.SelectedZone;
            var vm = ZoneVMs[zone];
            vm.IsEnable = true;
            NavigateApply(vm, false);

            // Not In Selection Zone
            foreach (var vmZone in ZoneVMs.Keys)
            {
                if (vmZone != zone)
                {
                    var vmOne = ZoneVMs[vmZone];
                    // While linked, the other zones are disabled so only the selected zone's
                    // controls edit the shared effect.
                    vmOne.IsEnable = !_isLEDLinked;
                }
            }

            // When linked, every zone shows as selected. When unlinked, selection collapses back
            // to the controller's SelectedZone.
            if (_isLEDLinked)
            {
                foreach (var vmOne in ZoneVMs.Values)
                {
                    vmOne.IsSelected = true;
                }
            }
            else
            {
                SetZoneSelected(_ledCtrl.SelectedZone);
            }
        }

        /// <summary>
        /// An effect that LightingEffect.IsArgbOnly reports cannot go to the plain RGB zones. Those
        /// zones get this zone's Rainbow model through SetRgbModel, and the chosen model goes to
        /// AllARGB. Any other effect goes to All.
        /// </summary>
        private void applyLinked(LEDZone zone)
        {
            var vm = ZoneVMs[zone];
            var model = vm.GetModel(vm.LightEffect);

            if (LightingEffect.IsArgbOnly(model.LightEffect))
            {
                _ledCtrl.SetRgbModel(vm.GetModel(LightEffect.Rainbow));
                _ledCtrl.ActiveZone = LEDZone.AllARGB;
                _ledCtrl.OnApply(LEDZone.AllARGB, model);
            }
            else
            {
                _ledCtrl.ActiveZone = LEDZone.All;
                _ledCtrl.OnApply(LEDZone.All, model);
            }
        }

        // Global Lighting Effect - RGB is on or off
        private bool _isRGBOn;
        public bool IsRGBOn
        {
            get { return _isRGBOn; }
            set
            {
                // The engine's dark mode is the inverse of this flag: setting IsRGBOn to false
                // sets IsDarkMode to true.
                SetProperty(ref _isRGBOn, value);

                // to engine
                _ledCtrl.IsDarkMode = !_isRGBOn;
            }
        }
        //---------------------------

        //Load Profile
        private void onProfileLoaded()
        {
            // Also runs as the ProfileLoaded handler, so it guards against a missing controller.
            if (_ledCtrl == null)
            {
                return;
            }
            var zoneModels = _ledCtrl.ZoneModels;
            foreach (var zone in zoneModels.Keys)
            {
                // Only ARGB3 and ARGB4 reread their LED count from the MCU. Other zones pass 0,
                // which UpdateModel treats as leaving the count unchanged.
                int number = 0;
                if (zone == LEDZone.ARGB3 || zone == LEDZone.ARGB4)
                {
                    if (_ledCtrl.Mcu.GetLEDNumber(zone, out byte num))
                    {
                        number = num;
                    }
                }
                // The indexer expects every key in ZoneModels to have a ZoneVM built by
                // initialZoneVMs.
                ZoneVMs[zone].UpdateModel(zoneModels[zone], number);
            }

            updateView();
        }

        /// <summary>
        /// True only while updateView runs, so NavigateApply keeps the ActiveZone restored from the
        /// controller instead of overwriting it.
        /// </summary>
        private bool _isProfileLoaded;
        
        private void updateView()
        {
            if (_ledCtrl == null)
            {
                return;
            }
            _isProfileLoaded = true;

            SetZoneSelected(_ledCtrl.SelectedZone);
            // Linked state is recovered from the active zone's name: both All and AllARGB contain
            // "All", so either one means linked.
            setLEDLinkedView(_ledCtrl.ActiveZone.ToString().Contains("All"));

            _isProfileLoaded = false;
        }

        protected void onWindowsClosing()
        {
            _ledCtrl?.Close();
        }

        // Default Command
        public DelegateCommand DefaultCommand { get; private set; }
        /// <summary>
        /// The cached per-effect models are dropped only when the controller reports a successful
        /// reset. onProfileLoaded then refills the zones from the controller's ZoneModels.
        /// </summary>
        private void onDefault()
        {
            // to engine
            if (_ledCtrl.OnDefault())
            {
                foreach (var vm in ZoneVMs.Values)
                {
                    vm.OnDefault();
                }

                onProfileLoaded();
            }
        }

        // ILedVM
        string _deviceID;
        /// <summary>
        /// The last zone name, effect and model passed to NavigateApply, used to skip a repeated
        /// call.
        /// </summary>
        LightEffect _navigatePath;
        ILightEffect _model;
        /// <summary>
        /// Returns the MCU call's result. Enum.Parse throws on a name that is not a LEDZone.
        /// </summary>
        public bool SetLEDNumber(string zone, int number)
        {
            LEDZone z = (LEDZone)Enum.Parse(typeof(LEDZone), zone);
            if (_ledCtrl.Mcu.SetLEDNumber(z, (byte)number))
            {
                return true;
            }

            return false;
        }
        public void NavigateApply(ZoneVM vm, bool isApply = true)
        {
            LightEffect effect = vm.LightEffect;
            var model = vm.GetModel(effect);

            // A call with the same zone, effect and model instance as the previous one returns at
            // once. This skips navigation and also skips the apply step, even when isApply is
            // true.
            if (vm.Zone == _deviceID && _navigatePath == effect && _model == model)
            {
                return;
            }
            _deviceID = vm.Zone;
            _navigatePath = effect;
            _model = model;

            // BorderColor Idicator
            foreach (var onezone in ZoneVMs.Values)
            {
                // Only the zone being navigated gets its SelectedColor border; the others get an
                // empty string.
                onezone.BorderColor = (onezone == vm) ? onezone.SelectedColor : "";
            }


            LEDZone zone = (LEDZone)Enum.Parse(typeof(LEDZone), _deviceID);
            //======= Model ========
            // Engine should keep model that is currently selecting.
            _ledCtrl.ZoneModels[zone] = model;
            // During updateView the active zone restored from the controller is kept. Otherwise it
            // becomes All when linked, or this zone when not.
            if (!_isProfileLoaded)
            {
                _ledCtrl.ActiveZone = _isLEDLinked ? LEDZone.All : zone;
            }
            //===================
            var prams = new NavigationParameters();
            // Effect view models read these three keys in OnNavigatedTo: "LEDRegion" to register,
            // "DeviceID" for IsNavigationTarget and "Model" to load their values.
            prams.Add("LEDRegion", _ledRegionViews);
            prams.Add("DeviceID", _deviceID);
            prams.Add("Model", model);

            // The view name is "Z590LED" plus the effect name, so Breathing gives
            // "Z590LEDBreathing". Undefined falls back to the StaticOn view, while the stored
            // model stays the Undefined one.
            if (effect == LightEffect.Undefined)
            {
                effect = LightEffect.StaticOn;
            }
            var vmPath = "Z590LED" + effect.ToString();

            _regionManager.RequestNavigate("LEDRegion", vmPath, prams);

            if (isApply)
            {
                // Linked zones go through applyLinked. Otherwise the model is applied to the
                // ActiveZone set above.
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

        /// <summary>
        /// Used by ZoneVM.GetModel the first time a zone needs a model for an effect.
        /// </summary>
        public ILightEffect CreateModel(string zone, LightEffect effect)
        {
            LEDZone z = (LEDZone)Enum.Parse(typeof(LEDZone), zone);
            return _ledCtrl.CreateModel(z, effect);
        }
        public void ClearModel(ILightEffect model)
        {
            _ledCtrl.ClearModel(model);
        }
        //---------------------
        //Interface...
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Prism reuses this instance only for the same "Hardware ID".
            return navigationContext.Parameters["Hardware ID"] as string == _hardwareId;
        }
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // 1. Notify by all related views.
            _ledRegionViews?.Notify(navigationContext);

            // 2. Unregister Command & Deactive command
            DefaultCommand.IsActive = false;
            _applicationCommands.DefaultCommand.UnregisterCommand(DefaultCommand);

            // 3. Remove from MainRegionViews
            if (_mainRegionViews != null)
            {
                // 3.a This View is my notify destination.
                if (_mainRegionViews.IsNotify == true)
                {
                    // When the main RegionView has IsNotify set, the flag is cleared and this view
                    // model stays registered. Otherwise it removes itself.
                    _mainRegionViews.IsNotify = false;
                    return;
                }
                // 3.b
                _mainRegionViews?.Remove(this);
            }
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Init all view models
            if (_hardwareId == null && navigationContext.Parameters.ContainsKey("Hardware ID"))
            {
                // A null _hardwareId means this is the first visit, so onInitialize syncs
                // selection and link state from the controller.
                _hardwareId = navigationContext.Parameters["Hardware ID"] as string;
                onInitialize();
            }

            // 1. Register & Active Command
            _applicationCommands.DefaultCommand.RegisterCommand(DefaultCommand);
            DefaultCommand.IsActive = true;

            // 2. Register myself.
            if (_mainRegionViews == null)
            {
                _mainRegionViews = navigationContext.Parameters["MainRegion"] as RegionView;
            }
            // Registered on every visit. OnNavigatedFrom removes it unless IsNotify was set.
            _mainRegionViews?.Register(this);

            // 3. ARGB auto load profile
            {
                // The controller's IsUpdateData flag is cleared before reloading, so the profile
                // is reread once per time the flag is set.
                if (_ledCtrl != null && _ledCtrl.IsUpdateData)
                {
                    _ledCtrl.IsUpdateData = false;
                    onProfileLoaded();
                }
            }
        }
    }
}
