/*
 * Presents the board's LED zones as a set of ZoneVM objects and keeps the LED controller singleton
 * in step with the user's choices. The constructor subscribes to profile-loaded and window-closing
 * events and builds one ZoneVM per zone the controller reports. NavigateApply is the central path:
 * it records the chosen zone's model in the controller, shows that effect's view in "LEDRegion",
 * and optionally sends the model to the hardware. In linked mode one zone's effect is applied to
 * all zones through ActiveZone All. updateView, reached on first navigation and after each profile
 * reload, rebuilds selection and link state from the controller, with _isProfileLoaded keeping
 * ActiveZone unchanged while it runs.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using ELeetX.Core;
using ELeetX.Core.Enums;
using ELeetX.Core.Interfaces;
using ELeetX.Core.Structs;
using Z790Lib.Enums;
using Z790Lib.Interfaces;
using Z790Lib.Models;

namespace Z790Lib.ViewModels.LEDs
{
    class LEDBaseVM : BindableBase, INavigationAware, ILedVM
    {
        #region · Members ·
        readonly IRegionManager _regionManager;
        readonly IEventAggregator _eventAggregator;
        IApplicationCommands _applicationCommands;
        /// <summary>
        /// Set once, on the first navigation that carries "Hardware ID"; IsNavigationTarget
        /// compares against it so Prism reuses this instance for the same hardware.
        /// </summary>
        protected string _hardwareId;
        /// <summary>
        /// Taken from the "MainRegion" navigation parameter on first arrival; this view registers
        /// with it on each navigate-to and is removed on navigate-from.
        /// </summary>
        RegionView _mainRegionViews;
        /// <summary>
        /// Handed to every effect view through the "LEDRegion" navigation parameter and notified
        /// when this view is navigated away from.
        /// </summary>
        protected RegionView _ledRegionViews = new RegionView();
        /// <summary>
        /// Prefix for effect view names, for example Static gives "Z790LEDStatic".
        /// </summary>
        protected readonly string _product = "Z790LED";
        /// <summary>
        /// When null, the constructor stops before building zones and updateView returns at once.
        /// </summary>
        protected ILEDCtrl _ledCtrl;
        #endregion

        private bool _isLEDLinked;

        private bool _isRGBOn;

        /// <summary>
        /// True only inside updateView, so NavigateApply leaves ActiveZone as loaded instead of
        /// overwriting it.
        /// </summary>
        private bool _isProfileLoaded;
        /// <summary>
        /// These three fields remember the last navigation; NavigateApply returns early when zone,
        /// effect and model all match them.
        /// </summary>
        private string _deviceID;
        private LightEffectEnum _navigatePath;
        private ILightEffect _model;


        public Dictionary<LedZoneEnum, ZoneVM> ZoneVMs { get; set; } = new Dictionary<LedZoneEnum, ZoneVM>();

        public LEDBaseVM(IRegionManager regionManager, IEventAggregator ea, IApplicationCommands applicationCommands)
        {
            _regionManager = regionManager;
            _eventAggregator = ea;
            _eventAggregator?.GetEvent<ELeetX.Core.Events.ProfileNLoaded>()?.Subscribe(onProfileLoaded);
            _eventAggregator?.GetEvent<ELeetX.Core.Events.WindowsClosing>()?.Subscribe(onWindowsClosing);

            _applicationCommands = applicationCommands;
            DefaultCommand = new DelegateCommand(onDefault);

            ELeetXCtrl eLeetX = ELeetXCtrl.Instance;
            _ledCtrl = eLeetX.LEDCtrl;

            // Without a controller ZoneVMs stays empty and IsRGBOn stays false.
            if (_ledCtrl == null) { return; }
            _isRGBOn = !_ledCtrl.IsDarkMode;

            initialZoneVMs();
        }

        private void onInitialize()
        {
            updateView();
        }

        // !You must use the instance value (ZoneVMs) of the base class!
        protected ZoneVM getZoneVM(LedZoneEnum zone)
        {
            ZoneVM vm = null;
            // Returns null for a zone the controller did not report, so derived zone properties
            // can be null.
            if (ZoneVMs.ContainsKey(zone)) { vm = ZoneVMs[zone]; }

            return vm;
        }

        private void initialZoneVMs()
        {
            List<LedZoneEnum> zones = _ledCtrl.LEDZones;

            Dictionary<LedZoneEnum, ILightEffect> models = _ledCtrl.ZoneModels;
            foreach (var zone in zones)
            {
                // Every zone in LEDZones needs an entry in ZoneModels, or the dictionary indexer
                // throws KeyNotFoundException.
                ZoneVM vm = new ZoneVM(zone.ToString(), models[zone], this);
                vm.IsVisible = true;

                int number;
                // When a getter reports failure, the ZoneVM keeps its own value for that count.
                if (_ledCtrl.GetDefaultLEDNumber(zone, out number)) { vm.LEDMaxNumber = number; }
                if (_ledCtrl.GetLEDNumber(zone, out number)) { vm.LEDNumber = number; }

                ZoneVMs.Add(zone, vm);
            }
        }

        public void SetZoneSelected(LedZoneEnum zone)
        {
            // While linked, every zone stays selected, so single-zone selection is ignored.
            if (_isLEDLinked) { return; }

            _ledCtrl.SelectedZone = zone;
            // Exactly the matching key ends up selected, and only it is enabled and navigated; the
            // other zones keep their current IsEnable.
            foreach (LedZoneEnum key in ZoneVMs.Keys)
            {
                ZoneVM vm = ZoneVMs[key];
                vm.IsSelected = (key == zone);
                if (vm.IsSelected)
                {
                    vm.IsEnable = true;
                    // false: only the effect view is shown, nothing is sent to the hardware.
                    NavigateApply(vm, false);
                }
            }
        }

        public bool IsLEDLinked
        {
            get { return _isLEDLinked; }
            set
            {
                // Stores the new flag first, so the branch below reads the new value.
                setLEDLinkedView(value);
                if (_isLEDLinked)
                {
                    applyLinked(_ledCtrl.SelectedZone);
                }
                else
                {
                    // Unlinking points ActiveZone back at the selected zone and resends each
                    // zone's own model, so the hardware shows per-zone effects again.
                    _ledCtrl.ActiveZone = _ledCtrl.SelectedZone;

                    foreach (LedZoneEnum key in ZoneVMs.Keys)
                    {
                        ZoneVM vm = ZoneVMs[key];
                        ILightEffect model = vm.GetModel(vm.LightEffect);
                        _ledCtrl.OnApply(key, model);
                    }
                }
            }
        }

        private void setLEDLinkedView(bool isLEDLinked)
        {
            _isLEDLinked = isLEDLinked;
            RaisePropertyChanged("IsLEDLinked");
            LedZoneEnum selected = _ledCtrl.SelectedZone;
            // The selected zone stays enabled in both modes; the other zones are enabled only when
            // unlinked.
            ZoneVMs[selected].IsEnable = true; //always enable
            NavigateApply(ZoneVMs[selected], false);

            foreach (LedZoneEnum key in ZoneVMs.Keys)
            {
                if (key != selected)
                {
                    ZoneVMs[key].IsEnable = !_isLEDLinked;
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
                // Runs with _isLEDLinked already false, so its early return does not fire and only
                // the selected zone ends selected.
                SetZoneSelected(_ledCtrl.SelectedZone);
            }
        }

        protected void applyLinked(LedZoneEnum zone)
        {
            ZoneVM zoneVM = ZoneVMs[zone];
            ILightEffect model = zoneVM.GetModel(zoneVM.LightEffect);
            ILightEffect modelArgb = null;
            // For an ARGB-only effect, a Static model from the same zone is passed to OnApply as a
            // second model.
            if (ELeetX.Core.Models.LightingEffects.LightingEffect.IsArgbOnly(model.LightEffect))
            {
                modelArgb = zoneVM.GetModel(LightEffectEnum.Static);
            }
            // updateView later detects linked mode by finding "All" in this value's name.
            _ledCtrl.ActiveZone = LedZoneEnum.All; //Linked
            _ledCtrl.OnApply(LedZoneEnum.All, model, modelArgb);
        }

        public bool IsRGBOn
        {
            get { return _isRGBOn; }
            set
            {
                SetProperty(ref _isRGBOn, value);
                _ledCtrl.IsDarkMode = !_isRGBOn;
            }
        }

        protected void onProfileLoaded(int index = 0)
        {
            Dictionary<LedZoneEnum, ILightEffect> models = _ledCtrl.ZoneModels;
            foreach (LedZoneEnum key in models.Keys)
            {
                int number = 0;
                // LED counts are read only for zone 0 and the listed ARGB zones; every other zone
                // gets 0.
                if (key == 0 || key == LedZoneEnum.ARGB_2 || key == LedZoneEnum.ARGB_3 || key == LedZoneEnum.ARGB_4 || key == LedZoneEnum.ARGB_1201 || key == LedZoneEnum.ARGB_1202)
                {
                    int value;
                    if (_ledCtrl.GetLEDNumber(key, out value)) { number = value; }
                }
                // Each key in ZoneModels must also be in ZoneVMs, or the indexer throws.
                ZoneVMs[key].UpdateModel(models[key], number);
            }

            updateView();
        }

        private void updateView()
        {
            if (_ledCtrl == null) { return; }
            // Without this flag, NavigateApply inside SetZoneSelected would set ActiveZone to the
            // single zone, and the next line would then miss a loaded "All" and drop linked mode.
            _isProfileLoaded = true;
            SetZoneSelected(_ledCtrl.SelectedZone);
            setLEDLinkedView(_ledCtrl.ActiveZone.ToString().Contains("All"));
            _isProfileLoaded = false;
        }

        protected void onWindowsClosing()
        {
            _ledCtrl?.Close();
        }

        #region DefaultCommand
        public DelegateCommand DefaultCommand { get; private set; }

        private void onDefault()
        {
            // Zones are reset and reloaded only when the controller reports success.
            if (_ledCtrl.OnDefault())
            {
                foreach (ZoneVM vm in ZoneVMs.Values)
                {
                    vm.OnDefault();
                }
                onProfileLoaded();
            }
        }
        #endregion

        public bool SetLEDNumber(string zone, int number)
        {
            // zone must be the exact name of a LedZoneEnum member; otherwise Enum.Parse throws
            // ArgumentException.
            LedZoneEnum val = (LedZoneEnum)Enum.Parse(typeof(LedZoneEnum), zone);
            if (_ledCtrl.SetLEDNumber(val, number))
            {
                return true;
            }
            return false;
        }

        public void NavigateApply(ZoneVM vm, bool isApply = true)
        {
            LightEffectEnum effect = vm.LightEffect;
            ILightEffect model = vm.GetModel(effect);

            if (vm.Zone == _deviceID && _navigatePath == effect && _model == model) { return; }
            _deviceID = vm.Zone;
            _navigatePath = effect;
            _model = model;
            
            foreach (ZoneVM newVM in ZoneVMs.Values)
            {
                // Only the navigated zone shows its selection colour; the others get an empty
                // border colour.
                newVM.BorderColor = (newVM == vm) ? newVM.SelectedColor : "";
            }

            LedZoneEnum val = (LedZoneEnum)Enum.Parse(typeof(LedZoneEnum), _deviceID);
            // Replaces the zone's stored model with the one for the chosen effect.
            _ledCtrl.ZoneModels[val] = model; //current effect
            if (!_isProfileLoaded) { _ledCtrl.ActiveZone = _isLEDLinked ? LedZoneEnum.All : val; }

            NavigationParameters navParam = new NavigationParameters();
            navParam.Add("LEDRegion", _ledRegionViews);
            navParam.Add("DeviceID", _deviceID);
            navParam.Add("Model", model);

            // Rainbow has no view of its own: it opens "Z790LEDColorful".
            if (effect == LightEffectEnum.Rainbow) { effect = LightEffectEnum.Colorful; }
            string vmStr = _product + effect.ToString();
            _regionManager.RequestNavigate("LEDRegion", vmStr, navParam);

            if (isApply)
            {
                if (_isLEDLinked)
                {
                    applyLinked(val);
                }
                else
                {
                    // ActiveZone is the zone set above, unless a profile load kept the loaded
                    // value.
                    _ledCtrl.OnApply(_ledCtrl.ActiveZone, model);
                }
            }
        }

        public ILightEffect CreateModel(string zone, LightEffectEnum effect)
        {
            LedZoneEnum val = (LedZoneEnum)Enum.Parse(typeof(LedZoneEnum), zone);
            return _ledCtrl.CreateModel(val, effect);
        }

        public void ClearModel(ILightEffect model)
        {
            _ledCtrl.ClearModel(model);
        }

        #region INavigationAware
        public bool IsNavigationTarget(NavigationContext navigationContext) =>
            (navigationContext.Parameters["Hardware ID"] as string) == _hardwareId;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            _ledRegionViews?.Notify(navigationContext);
            DefaultCommand.IsActive = false;
            // Unregistering from the shared default command means only the visible view responds
            // to it.
            _applicationCommands.DefaultCommand.UnregisterCommand(DefaultCommand);

            if (_mainRegionViews != null)
            {
                // IsNotify acts once: when set, it is cleared and this view stays registered.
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
            // Initialization runs once, on the first navigation that supplies a hardware ID.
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

            // The controller's update flag is cleared before reloading, so each request triggers
            // one reload.
            if (_ledCtrl != null && _ledCtrl.IsUpdateData)
            {
                _ledCtrl.IsUpdateData = false;
                onProfileLoaded();
            }
        }
        #endregion
    }
}
