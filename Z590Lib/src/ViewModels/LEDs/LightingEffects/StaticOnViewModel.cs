using ELeetX.Core.Enums;
using Z590Lib.Models;
using Z590Lib.Models.LEDs.LightingEffects;
using Prism.Mvvm;
using Prism.Regions;
using System.Collections.Generic;

namespace Z590Lib.ViewModels.LEDs.LightingEffects
{
    /// <summary>
    /// View model for the static colour effect, which also covers the StaticOff state.
    /// </summary>
    internal class StaticOnViewModel : BindableBase, INavigationAware
    {
        private string? _deviceID;
        private RegionView? _ledRegionViews;

        private StaticOn? _model;

        private bool _isStaticOff;
        public bool IsStaticOff
        {
            get => _isStaticOff;
            set => SetProperty(ref _isStaticOff, value);
        }

        private string _staticOnColor = "Red";
        public string StaticOnColor
        {
            get => _staticOnColor;
            set
            {
                // The colour is pushed to the model on every set, even when it is unchanged.
                // Setting it before a model has arrived throws a NullReferenceException.
                SetProperty(ref _staticOnColor, value);
                _model!.StaticOnColor = _staticOnColor;
            }
        }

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
                // The value is clamped to 0..100 before the comparison. Only a real change is
                // written to the model, converted by GetBrightness(..., true).
                if (v != _brightness && SetProperty(ref _brightness, v))
                    _model!.Brightness = (byte)LightingEffect.GetBrightness(_brightness, true);
            }
        }

        #region init
        private void onInitialize()
        {
            if (_model is not null)
            {
                // For StaticOff, only IsStaticOff is updated. The colour and brightness keep
                // whatever values they held before.
                if (_model.LightEffect == LightEffect.StaticOff)
                    IsStaticOff = true;
                else
                {
                    IsStaticOff = false;
                    // Backing fields are assigned directly so the setters do not echo the loaded
                    // values back into the model.
                    _staticOnColor = _model.StaticOnColor;
                    _brightness = LightingEffect.GetBrightness(_model.Brightness, false);

                    RaisePropertyChanged(nameof(StaticOnColor));
                    RaisePropertyChanged(nameof(Brightness));
                }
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
                // While IsNotify is set, leaving only clears the flag and the registration stays.
                // Otherwise this instance is removed from the region.
                if (_ledRegionViews.IsNotify)
                    _ledRegionViews.IsNotify = false;
                else
                    _ledRegionViews?.Remove(this);
            }
        }
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The first device ID is kept, and IsNavigationTarget compares against it.
            _deviceID ??= navigationContext.Parameters["DeviceID"] as string;

            var model = navigationContext.Parameters["Model"] as StaticOn;
            // The view reloads only when a different model instance is passed in.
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
