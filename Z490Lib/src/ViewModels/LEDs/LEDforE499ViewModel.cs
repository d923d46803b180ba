/*
 * Drives the LED page for a board with two external zones (RGB and ARGB) and one sync zone, using
 * the same flow as the three-zone page. At start it opens the current external RGB effect or
 * restores from the controller's saved zone; the link toggle applies either the sync zone or the
 * ARGB model on its own; Navigate highlights the chosen zone, stores it as active and requests the
 * matching effect view in the region.
 */
using ELeetX.Core;
using Prism.Events;
using Prism.Regions;
using System;
using Z490Lib.Hardware.MCU;
using Z590Lib.Models.LEDs.LightingEffects;

namespace Z490Lib.ViewModels.LEDs
{
    class LEDforE499ViewModel : LEDforZ490VM, INavigationAware
    {
        /// <summary>
        /// Last navigation target, used to skip a repeated identical request.
        /// </summary>
        private LedZone _deviceID;
        private LightEffect _navigatePath;
        private ILightEffect _model;
        public LEDforE499ViewModel(IRegionManager regionManager, IEventAggregator ea, IApplicationCommands applicationCommands)
            : base(regionManager, ea, applicationCommands)
        {
            _syncZone = LedZone.E499_SYNC;
            _ledZones = new LedZone[] { LedZone.EXT_RGB, LedZone.EXT_ARGB };
        }
        protected override void onInitialize()
        {
            initializeRGB1();
            initializeRGB2();
            // With no active zone recorded, the current external RGB effect is shown; otherwise
            // the saved profile is restored.
            if (_ledCtrl.ActiveLEDZone == LedZone.NUL) { Navigate(_rgb1Effects[_rgb1Index], getCurrentModel(LedZone.EXT_RGB)); }
            else { updateByProfile(); }
        }
        public bool IsLEDLinked
        {
            get => _isLEDLinked;
            set
            {
                SetProperty(ref _isLEDLinked, value);
                IsRGB2Enable = !_isLEDLinked;
                if (_isLEDLinked)
                {
                    IsRGB1Selected = true; IsRGB2Selected = true;
                    _ledCtrl.ActiveLEDZone = LedZone.E499_SYNC;
                    // Linking applies the external RGB model to the sync zone and refreshes both
                    // stored zone models in the controller.
                    _ledCtrl.OnApply(LedZone.E499_SYNC, _rgb1Models[_rgb1Index]);
                    _ledCtrl.ExtRGBModel = getCurrentModel(LedZone.EXT_RGB);
                    _ledCtrl.ExtARGBModel = getCurrentModel(LedZone.EXT_ARGB);
                }
                else
                {
                    // Unlinking keeps RGB1 as selected, makes external RGB active and reapplies
                    // the ARGB zone's own model.
                    IsRGB2Selected = false;
                    _ledCtrl.ActiveLEDZone = LedZone.EXT_RGB;
                    _ledCtrl.OnApply(LedZone.EXT_ARGB, getCurrentModel(LedZone.EXT_ARGB));
                }
            }
        }        
        protected override void onProfile()
        {
            LedZone zone = _ledCtrl.ActiveLEDZone;
            // A zone name containing SYNC marks the linked state.
            _isLEDLinked = zone.ToString().Contains("SYNC");
            IsRGB2Enable = !_isLEDLinked;
            // Fields are set without their setters so the link toggle's controller writes are not
            // triggered by the restore.
            if (_isLEDLinked) { _isRGB1Selected = true; _isRGB2Selected = true; }
            else
            {
                _isRGB1Selected = zone == LedZone.EXT_RGB;
                _isRGB2Selected = zone == LedZone.EXT_ARGB;
            }
            RaisePropertyChanged("IsLEDLinked"); RaisePropertyChanged("IsRGB1Selected");
            RaisePropertyChanged("IsRGB2Selected");
            //rgb1
            ILightEffect model = _ledCtrl.ExtRGBModel;
            // The saved effect must exist in the effect list; a -1 index from IndexOf is used
            // without a check.
            _rgb1Index = _rgb1Effects.IndexOf(model.LightEffect);
            _rgb1Models[_rgb1Index] = model;
            // The sync zone opens the external RGB view; ARGB opens its own view only when it is
            // the active zone.
            if (zone == LedZone.EXT_RGB || zone == LedZone.E499_SYNC) { Navigate(_rgb1Effects[_rgb1Index], model); }
            RaisePropertyChanged("RGB1Index");
            //rgb2
            model = _ledCtrl.ExtARGBModel;
            _rgb2Index = _rgb2Effects.IndexOf(model.LightEffect);
            _rgb2Models[_rgb2Index] = model;
            if (zone == LedZone.EXT_ARGB) { Navigate(_rgb2Effects[_rgb2Index], model); }
            RaisePropertyChanged("RGB2Index");
        }
        protected override void Navigate(LightEffect navigatePath, ILightEffect model)
        {
            // There is no onboard zone here, so any state without RGB1 selected targets EXT_ARGB.
            LedZone deviceID = IsRGB1Selected ? LedZone.EXT_RGB : LedZone.EXT_ARGB;
            // Same effect, zone and model reference as last time means nothing to do.
            if (navigatePath == _navigatePath && _deviceID == deviceID && _model == model) { return; }
            RGB1BorderBrush = deviceID == LedZone.EXT_RGB ? _selectedColor : "";
            RGB2BorderBrush = deviceID == LedZone.EXT_ARGB ? _selectedColor : "";
            RaisePropertyChanged("RGB1BorderBrush"); RaisePropertyChanged("RGB2BorderBrush");
            _navigatePath = navigatePath; _deviceID = deviceID; _model = model;
            _ledCtrl.ActiveLEDZone = IsLEDLinked ? LedZone.E499_SYNC : deviceID;
            NavigationParameters param = new NavigationParameters();
            param.Add("LEDRegion", _ledRegionViews); param.Add("DeviceID", deviceID.ToString()); param.Add("Model", model);
            // Unknown is shown through the StaticOn view, for example giving Z490LEDStaticOn,
            // while the cache keeps Unknown.
            if (navigatePath == LightEffect.Unknown) { navigatePath = LightEffect.StaticOn; }
            _regionManager.RequestNavigate("LEDRegion", "Z490LED" + navigatePath.ToString(), param);
            return;
        }
    }
}
