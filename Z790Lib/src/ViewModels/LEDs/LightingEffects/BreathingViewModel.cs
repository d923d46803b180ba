/*
 * Backs the editor for a two-color breathing effect. On navigation it receives a Breathing model
 * and copies its colors, brightness and speed into bindable fields, then writes each user edit
 * straight back to that model. The DeviceID parameter fixes which device this instance serves, and
 * the shared LED RegionView tracks the instance through Register and Remove. Setters assume
 * OnNavigatedTo has already supplied a model, since each writes to it without a null check.
 */
using ELeetX.Core.Enums;
using ELeetX.Core.Models.LightingEffects;
using Prism.Mvvm;
using Prism.Regions;
using System;

namespace Z790Lib.ViewModels.LEDs.LightingEffects
{
    internal class BreathingViewModel : BindableBase, INavigationAware
    {
        private string _deviceID;
        private RegionView _ledRegionViews;

        private Breathing _model;

        private string _color1 = "Red";
        private string _color2 = "Green";
        private int _brightness;
        private int _speed;

        /// <summary>
        /// Loads fields directly instead of through the setters, so no clamping or write back to
        /// the model happens, and raises change notifications by hand. Brightness is converted from
        /// the model's scale with GetBrightness(..., false), the inverse of the call in the
        /// Brightness setter.
        /// </summary>
        private void onInitialize()
        {
            if (_model != null)
            {
                _color1 = _model.Color1;
                _color2 = _model.Color2;
                _brightness = LightingEffect.GetBrightness(_model.Brightness, false);
                _speed = Convert.ToInt32(_model.Speed);

                RaisePropertyChanged("Color1");
                RaisePropertyChanged("Color2");
                RaisePropertyChanged("Brightness");
                RaisePropertyChanged("Speed");
            }
        }

        public string Color1
        {
            get { return _color1; }
            set
            {
                // The model is updated even when SetProperty reports no change.
                SetProperty(ref _color1, value);
                _model.Color1 = _color1;
            }
        }

        public string Color2
        {
            get { return _color2; }
            set
            {
                SetProperty(ref _color2, value);
                _model.Color2 = _color2;
            }
        }

        public int BrightnessMin
        {
            get { return 0; }
        }
        public int BrightnessMax
        {
            get { return 100; }
        }
        public int Brightness
        {
            get { return _brightness; }
            set
            {
                // Clamps to 0..100 (e.g. 130 becomes 100), then skips the model write when the
                // clamped value equals the current one.
                var brightness = value;
                if (value < BrightnessMin)
                {
                    brightness = BrightnessMin;
                }
                else if (value > BrightnessMax)
                {
                    brightness = BrightnessMax;
                }

                if (brightness != _brightness)
                {
                    SetProperty(ref _brightness, brightness);
                    _model.Brightness = (byte)LightingEffect.GetBrightness(_brightness, true);
                }
            }
        }

        public int SpeedMin
        {
            get { return 0; }
        }

        public int SpeedMax
        {
            get { return 100; }
        }

        public int Speed
        {
            get { return _speed; }
            set
            {
                var speed = value;
                if (value < SpeedMin)
                {
                    speed = SpeedMin;
                }
                else if (value > SpeedMax)
                {
                    speed = SpeedMax;
                }

                if (speed != _speed)
                {
                    SetProperty(ref _speed, speed);
                    _model.Speed = _speed;
                }
            }
        }

        #region INavigationAware
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Prism reuses this instance only when the requested device matches; two null ids also
            // count as a match.
            return navigationContext.Parameters["DeviceID"] as string == _deviceID;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // A set IsNotify flag is cleared and this instance stays registered; otherwise it is
            // removed from the shared list.
            if (_ledRegionViews != null)
            {
                if (_ledRegionViews.IsNotify)
                {
                    _ledRegionViews.IsNotify = false;
                }
                else
                {
                    _ledRegionViews?.Remove(this);
                }
            }
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (_deviceID == null)
            {
                _deviceID = navigationContext.Parameters["DeviceID"] as string;
            }

            var model = navigationContext.Parameters["Model"] as Breathing;
            // The model is swapped whenever the reference differs, even to null when the parameter
            // is missing or of another type, in which case onInitialize leaves the fields
            // unchanged.
            if (model != _model)
            {
                _model = model;
                onInitialize();
            }

            if (_ledRegionViews == null)
            {
                _ledRegionViews = navigationContext.Parameters["LEDRegion"] as RegionView;
            }
            // Register runs on every arrival, not only the first.
            _ledRegionViews?.Register(this);
        }

        #endregion
    }
}
