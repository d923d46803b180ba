using Z590Lib.Models;
using Z590Lib.Models.LEDs.LightingEffects;
using Prism.Mvvm;
using Prism.Regions;
using System.Collections.Generic;

namespace Z590Lib.ViewModels.LEDs.LightingEffects
{
    /// <summary>
    /// View model for the star lighting effect. Edits are written straight into the Star model, so
    /// there is no apply step.
    /// </summary>
    internal class StarViewModel : BindableBase, INavigationAware
    {
        private string? _deviceID;
        private RegionView? _ledRegionViews;

        private Star? _model;

        private int _brightness;
        public int BrightnessMin => 0;
        public int BrightnessMax => 100;
        public int Brightness
        {
            get => _brightness;
            set
            {
                int v = value;
                if (value < BrightnessMin)
                    v = BrightnessMin;
                else if (value > BrightnessMax)
                    v = BrightnessMax;
                // The value is clamped before the comparison, so 150 becomes 100 and is ignored
                // when the brightness is already 100. The model stores a byte from
                // GetBrightness(..., true), and onInitialize maps it back with false.
                if (v != _brightness && SetProperty(ref _brightness, v))
                    _model!.Brightness = (byte)LightingEffect.GetBrightness(_brightness, true);
            }
        }

        private int _speed;
        public int SpeedMin => 0;
        public int SpeedMax => 100;
        public int Speed
        {
            get => _speed;
            set
            {
                int v = value;
                if (value < SpeedMin)
                    v = SpeedMin;
                else if (value > SpeedMax)
                    v = SpeedMax;
                if (v != _speed && SetProperty(ref _speed, v))
                    _model!.Speed = _speed;
            }
        }

        #region init
        private void onInitialize()
        {
            if (_model is not null)
            {
                // Backing fields are set directly so the setters do not write the loaded values
                // back into the model. The raises that follow refresh the bindings.
                _brightness = LightingEffect.GetBrightness(_model.Brightness, false);
                _speed = _model.Speed;

                RaisePropertyChanged(nameof(Brightness));
                RaisePropertyChanged(nameof(Speed));
            }
        }
        #endregion

        #region INavigationAware
        public bool IsNavigationTarget(NavigationContext navigationContext)
            => navigationContext.Parameters["DeviceID"] as string == _deviceID;
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            if (_ledRegionViews is not null)
            {
                // While IsNotify is set, leaving only clears the flag and keeps this view model
                // registered with the region. Otherwise it is removed.
                if (_ledRegionViews.IsNotify)
                    _ledRegionViews.IsNotify = false;
                else
                    _ledRegionViews?.Remove(this);
            }
        }
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The first device ID is kept for good, and IsNavigationTarget matches on it, so an
            // instance is reused only for its own device.
            _deviceID ??= navigationContext.Parameters["DeviceID"] as string;

            var model = navigationContext.Parameters["Model"] as Star;
            // The view reloads only when a different model instance arrives. Passing the same
            // instance keeps the current UI values.
            if (model != _model)
            {
                _model = model;
                onInitialize();
            }

            _ledRegionViews ??= navigationContext.Parameters["LEDRegion"] as RegionView;
            _ledRegionViews?.Register(this);
        }
        #endregion
    }
}
