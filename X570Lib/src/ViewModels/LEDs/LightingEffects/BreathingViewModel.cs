/*
 * Edits a Breathing lighting model: two color names, brightness and speed, each of which a setter
 * writes straight into the model from the "Model" navigation parameter. Navigation reuses an
 * instance for one "DeviceID". When a different model instance arrives, it swaps the model in and
 * reloads the bound values from it. The instance registers with the "LEDRegion" RegionView and
 * removes itself when navigated away from, unless that view's IsNotify flag is set.
 */
using ZensaLix.Hardwares.Z590;
using ELeetX.Core;
using ELeetX.Core.Events;
using ELeetX.Core.ViewModels;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System.Collections.Generic;
using Z590Lib.Models.LEDs.LightingEffects;
using RegionView = Z590Lib.Models.RegionView;

namespace X570Lib.ViewModels.LEDs.LightingEffects
{
    class BreathingViewModel : BindableBase, INavigationAware
    {
        private string _deviceID;
        private RegionView _ledRegionViews;
        /// <summary>
        /// Null until OnNavigatedTo brings a Breathing model, since the as-cast gives null for any
        /// other type. Every setter dereferences it.
        /// </summary>
        private Breathing _model;
        /// <summary>
        /// Shown only until a model is loaded.
        /// </summary>
        private string _color1 = "Red";
        private string _color2 = "Green";

        public BreathingViewModel()
        {
            
        }

        /// <summary>
        /// Fields are written directly so that loading does not write back into the model, and
        /// change notifications are raised by hand. Brightness is converted from the model's scale
        /// by GetBrightness; the setter converts back by passing true.
        /// </summary>
        private void onInitialize()
        {
            if (_model != null)
            {
                _color1 = _model.Color1;
                _color2 = _model.Color2;
                _brightness = LightingEffect.GetBrightness(_model.Brightness);
                _speed = _model.Speed;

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
                // The model is written on every set, even when the color is unchanged.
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

        public int BrightnessMin { get { return 0; } }
        public int BrightnessMax { get { return 100; } }

        private int _brightness;
        public int Brightness
        {
            get { return _brightness; }
            set
            {
                // Clamps to 0..100, so 130 becomes 100 and -5 becomes 0. The model is written only
                // when the clamped value differs, and it stores the converted value as a byte.
                int temp = value;
                if (value < BrightnessMin)
                {
                    temp = BrightnessMin;
                }
                else if (value > BrightnessMax)
                {
                    temp = BrightnessMax;
                }

                if (temp != _brightness)
                {
                    SetProperty(ref _brightness, temp);
                    _model.Brightness = (byte)LightingEffect.GetBrightness(_brightness, true);
                }
            }
        }

        public int SpeedMin { get { return 0; } }
        public int SpeedMax { get { return 100; } }

        private int _speed;
        public int Speed
        {
            get { return _speed; }
            set
            {
                // Clamps to 0..100 like Brightness, but the model stores the speed unconverted.
                int temp = value;
                if (value < SpeedMin)
                {
                    temp = SpeedMin;
                }
                else if (value > SpeedMax)
                {
                    temp = SpeedMax;
                }

                if (temp != _speed)
                {
                    SetProperty(ref _speed, temp);
                    _model.Speed = _speed;
                }
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            string deviceID = navigationContext.Parameters["DeviceID"] as string;
            // The same instance serves only the device id it first received.
            return deviceID == _deviceID;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            if (_ledRegionViews != null)
            {
                // When IsNotify is set, it is cleared and this view stays registered.
                if (_ledRegionViews.IsNotify)
                {
                    _ledRegionViews.IsNotify = false;
                    return;
                }
                _ledRegionViews?.Remove(this);
            }
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (_deviceID == null)
            {
                _deviceID = navigationContext.Parameters["DeviceID"] as string;
            }

            // Models are compared by reference. A null model is still stored but skips loading.
            Breathing newModel = navigationContext.Parameters["Model"] as Breathing;
            if (newModel != _model)
            {
                _model = newModel;
                onInitialize();
            }

            if (_ledRegionViews == null)
            {
                _ledRegionViews = navigationContext.Parameters["LEDRegion"] as RegionView;
            }
            _ledRegionViews?.Register(this);
        }
    }
}
