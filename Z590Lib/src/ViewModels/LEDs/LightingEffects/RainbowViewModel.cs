using Z590Lib.Models.LEDs.LightingEffects;
using Prism.Mvvm;
using Prism.Regions;
using Z590Lib.Models;

namespace Z590Lib.ViewModels.LEDs.LightingEffects
{
    /// <summary>
    /// Edits only a Rainbow model's brightness and speed. Setters write straight to the model, so
    /// OnNavigatedTo must supply one before any binding sets a value.
    /// </summary>
    internal class RainbowViewModel : BindableBase, INavigationAware
    {
        private string _deviceID;
        private RegionView _ledRegionViews;

        private Rainbow _model;

        private int _brightness;

        private int _speed;

        /// <summary>
        /// Fields are set directly with change events raised, so loading does not write back
        /// through the setters.
        /// </summary>
        private void onInitialize()
        {
            if (_model != null)
            {
                // false converts from the model's brightness; the setter converts back with true.
                _brightness = LightingEffect.GetBrightness(_model.Brightness, false);
                _speed = _model.Speed;

                RaisePropertyChanged("Brightness");
                RaisePropertyChanged("Speed");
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
            // Clamped to 0..100, so -5 becomes 0. Only a change is converted and written.
            set
            {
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
            // Clamped to 0..100 and written unconverted, only when changed.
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
        /// <summary>
        /// Reused only for the DeviceID captured on the first navigation.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return navigationContext.Parameters["DeviceID"] as string == _deviceID;
        }

        /// <summary>
        /// A set IsNotify flag is consumed once and keeps this view registered; otherwise the view
        /// is removed.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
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

            var model = navigationContext.Parameters["Model"] as Rainbow;
            // Reloads only for a different model instance.
            if (model != _model)
            {
                _model = model;
                onInitialize();
            }

            if (_ledRegionViews == null)
            {
                _ledRegionViews = navigationContext.Parameters["LEDRegion"] as RegionView;
            }
            _ledRegionViews?.Register(this);
        }

        #endregion
    }
}
