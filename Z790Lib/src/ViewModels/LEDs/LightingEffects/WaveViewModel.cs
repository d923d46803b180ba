/*
 * Settings panel for the Wave lighting effect that edits color, brightness and speed on the Wave
 * model passed in through Prism navigation. OnNavigatedTo takes the device ID, model and
 * RegionView from the navigation parameters, reloads the fields when a different model instance
 * arrives, and registers with the region view. OnNavigatedFrom either clears IsNotify or removes
 * this view model.
 */
using ELeetX.Core.Models.LightingEffects;
using Prism.Mvvm;
using Prism.Regions;
using System.Collections.Generic;

namespace Z790Lib.ViewModels.LEDs.LightingEffects
{
    internal class WaveViewModel : BindableBase, INavigationAware
    {
        private string? _deviceID;
        private RegionView? _ledRegionViews;

        private Wave? _model;

        private string _color = "Red";
        public string Color
        {
            get => _color;
            // Writes the model on every set, even for an unchanged color; a model must already be
            // set.
            set
            {
                SetProperty(ref _color, value);
                _model!.Color = _color;
            }
        }

        private int _brightness;
        public int BrightnessMin => 0;
        public int BrightnessMax => 100;
        /// <summary>
        /// Clamped to 0..100 and written only on a real change. The model holds
        /// LightingEffect.GetBrightness(value, true) as a byte, and onInitialize maps it back with
        /// false.
        /// </summary>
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
                if (v != _brightness && SetProperty(ref _brightness, v))
                    _model!.Brightness = (byte)LightingEffect.GetBrightness(_brightness, true);
            }
        }

        private int _speed;
        public int SpeedMin => 0;
        public int SpeedMax => 100;
        /// <summary>
        /// Clamped to 0..100 (for example, -10 becomes 0) and copied to the model as-is.
        /// </summary>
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
        /// <summary>
        /// Sets backing fields directly so loading a model does not push the same values back into
        /// it through the setters.
        /// </summary>
        private void onInitialize()
        {
            if (_model is not null)
            {
                _color = _model.Color;
                _brightness = LightingEffect.GetBrightness(_model.Brightness, false);
                _speed = _model.Speed;

                RaisePropertyChanged(nameof(Color));
                RaisePropertyChanged(nameof(Brightness));
                RaisePropertyChanged(nameof(Speed));
            }
        }
        #endregion

        #region INavigationAware
        /// <summary>
        /// Prism reuses this instance only for navigation that carries the same DeviceID.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
            => navigationContext.Parameters["DeviceID"] as string == _deviceID;
        /// <summary>
        /// With IsNotify set, navigating away only resets the flag and keeps the registration;
        /// otherwise this view model is removed from the region view.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            if (_ledRegionViews is not null)
            {
                if (_ledRegionViews.IsNotify)
                    _ledRegionViews.IsNotify = false;
                else
                    _ledRegionViews?.Remove(this);
            }
        }
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // ??= keeps the first DeviceID and RegionView seen; later parameters cannot replace
            // them.
            _deviceID ??= navigationContext.Parameters["DeviceID"] as string;

            var model = navigationContext.Parameters["Model"] as Wave;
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
