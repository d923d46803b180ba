/*
 * Drives the LED page for a board with three lighting zones (external RGB, external ARGB, onboard
 * ARGB) and one sync zone, on top of the shared LEDforZ490VM base. At start it either opens the
 * current external RGB effect view or rebuilds its state from the zone and models saved in the
 * controller. The link toggle pushes either the sync zone or each zone's own model to the
 * controller. Navigate picks the zone from the selection flags, highlights it, records it as
 * active and asks the Prism region manager for the matching effect view.
 */
using ELeetX.Core;
using Prism.Events;
using Prism.Regions;
using System;
using Z490Lib.Hardware.MCU;
using Z590Lib.Models.LEDs.LightingEffects;

namespace Z490Lib.ViewModels.LEDs
{
    class LEDforE497ViewModel : LEDforZ490VM
    {
        /// <summary>
        /// Zone, effect and model of the last navigation, compared in Navigate to skip a request
        /// that would show the same view again.
        /// </summary>
        private LedZone _deviceID;
        private LightEffect _navigatePath;
        private ILightEffect _model;
        public LEDforE497ViewModel(IRegionManager regionManager, IEventAggregator ea, IApplicationCommands applicationCommands)
            : base(regionManager, ea, applicationCommands)
        {
            _syncZone = LedZone.E497_SYNC;
            _ledZones = new LedZone[] { LedZone.EXT_RGB, LedZone.EXT_ARGB, LedZone.OB_ARGB };
        }
        protected override void onInitialize()
        {
            initializeRGB1();
            initializeRGB2();
            initializeLEDs();
            // NUL means the controller has no active zone yet, so the current external RGB effect
            // is shown; otherwise state is restored from the profile.
            if (_ledCtrl.ActiveLEDZone == LedZone.NUL) { Navigate(_rgb1Effects[_rgb1Index], getCurrentModel(LedZone.EXT_RGB)); }
            else { updateByProfile(); }
        }
        public bool IsLEDLinked
        {
            get => _isLEDLinked;
            set
            {
                SetProperty(ref _isLEDLinked, value);
                IsRGB2Enable = !_isLEDLinked; IsLEDsEnable = !_isLEDLinked;
                if (_isLEDLinked)
                {
                    IsRGB1Selected = true; IsRGB2Selected = true; IsLEDsSelected = true;
                    _ledCtrl.ActiveLEDZone = LedZone.E497_SYNC;
                    // The sync zone takes the model chosen for external RGB, and each zone's
                    // stored model in the controller is then refreshed.
                    _ledCtrl.OnApply(LedZone.E497_SYNC, _rgb1Models[_rgb1Index]);
                    _ledCtrl.ExtRGBModel = getCurrentModel(LedZone.EXT_RGB);
                    _ledCtrl.ExtARGBModel = getCurrentModel(LedZone.EXT_ARGB);
                    _ledCtrl.OnboardARGBModel = getCurrentModel(LedZone.OB_ARGB);
                }
                else
                {
                    // RGB1 selection is left unchanged, external RGB becomes the active zone, and
                    // the other two zones get their own models applied again.
                    IsRGB2Selected = false; IsLEDsSelected = false;
                    _ledCtrl.ActiveLEDZone = LedZone.EXT_RGB;
                    _ledCtrl.OnApply(LedZone.OB_ARGB, getCurrentModel(LedZone.OB_ARGB));
                    _ledCtrl.OnApply(LedZone.EXT_ARGB, getCurrentModel(LedZone.EXT_ARGB));
                }
            }
        }
        protected override void onProfile()
        {
            LedZone zone = _ledCtrl.ActiveLEDZone;
            // Any zone whose enum name contains SYNC counts as linked.
            _isLEDLinked = zone.ToString().Contains("SYNC");
            IsRGB2Enable = !_isLEDLinked; IsLEDsEnable = !_isLEDLinked;
            // Backing fields are written directly and notifications raised afterwards, so the link
            // setter's controller writes do not run during a restore.
            if (_isLEDLinked) { _isRGB1Selected = true; _isRGB2Selected = true; _isLEDsSelected = true; }
            else
            {
                _isRGB1Selected = zone == LedZone.EXT_RGB;
                _isRGB2Selected = zone == LedZone.EXT_ARGB;
                _isLEDsSelected = zone == LedZone.OB_ARGB;
            }
            RaisePropertyChanged("IsLEDLinked"); RaisePropertyChanged("IsRGB1Selected");
            RaisePropertyChanged("IsRGB2Selected"); RaisePropertyChanged("IsLEDsSelected");
            //rgb1
            ILightEffect model = _ledCtrl.ExtRGBModel;
            // The controller's effect must be in _rgb1Effects, because IndexOf gives -1 for a
            // missing one and that index is used directly.
            _rgb1Index = _rgb1Effects.IndexOf(model.LightEffect);
            _rgb1Models[_rgb1Index] = model;
            // Only the active zone's view is opened; the sync zone shows the external RGB effect.
            if (zone == LedZone.EXT_RGB || zone == LedZone.E497_SYNC) { Navigate(_rgb1Effects[_rgb1Index], model); }
            RaisePropertyChanged("RGB1Index");
            //rgb2
            model = _ledCtrl.ExtARGBModel;
            _rgb2Index = _rgb2Effects.IndexOf(model.LightEffect);
            _rgb2Models[_rgb2Index] = model;
            if (zone == LedZone.EXT_ARGB) { Navigate(_rgb2Effects[_rgb2Index], model); }
            RaisePropertyChanged("RGB2Index");
            //leds
            model = _ledCtrl.OnboardARGBModel;
            _ledsIndex = _ledsEffects.IndexOf(model.LightEffect);
            _ledsModels[_ledsIndex] = model;
            if (zone == LedZone.OB_ARGB) { Navigate(_ledsEffects[_ledsIndex], model); }
            RaisePropertyChanged("LEDsIndex");
        }
        /// <summary>
        /// RGB1 selected gives EXT_RGB, otherwise EXT_ARGB, and with neither RGB1 nor RGB2 selected
        /// OB_ARGB. The link setup selects every group, so linked navigation targets EXT_RGB.
        /// </summary>
        protected override void Navigate(LightEffect navigatePath, ILightEffect model)
        {
            LedZone deviceID = IsRGB1Selected ? LedZone.EXT_RGB : LedZone.EXT_ARGB;
            if (!IsRGB1Selected && !IsRGB2Selected) { deviceID = LedZone.OB_ARGB; }
            // Models are compared by reference, so a new instance with equal settings still
            // navigates.
            if (navigatePath == _navigatePath && _deviceID == deviceID && _model == model) { return; }
            RGB1BorderBrush = deviceID == LedZone.EXT_RGB ? _selectedColor : "";
            RGB2BorderBrush = deviceID == LedZone.EXT_ARGB ? _selectedColor : "";
            LEDsBorderBrush = deviceID == LedZone.OB_ARGB ? _selectedColor : "";
            RaisePropertyChanged("RGB1BorderBrush"); RaisePropertyChanged("RGB2BorderBrush");
            RaisePropertyChanged("LEDsBorderBrush");
            _navigatePath = navigatePath; _deviceID = deviceID; _model = model;
            // While linked the controller records the sync zone, not the individual zone.
            _ledCtrl.ActiveLEDZone = IsLEDLinked ? LedZone.E497_SYNC : deviceID;
            NavigationParameters param = new NavigationParameters();
            param.Add("LEDRegion", _ledRegionViews); param.Add("DeviceID", deviceID.ToString()); param.Add("Model", model);
            // Unknown is shown with the StaticOn view, while the cached _navigatePath keeps
            // Unknown, so a repeated Unknown call is still skipped.
            if (navigatePath == LightEffect.Unknown) { navigatePath = LightEffect.StaticOn; }
            // The view name is the prefix plus the effect name, for example StaticOn gives
            // Z490LEDStaticOn.
            _regionManager.RequestNavigate("LEDRegion", "Z490LED" + navigatePath.ToString(), param);
            return;
        }
    }
}
