/*
 * Backs the breathing effect's settings view: two colors, brightness and speed, each written
 * straight into the Breathing model passed as the "Model" navigation parameter. OnNavigatedTo
 * loads the model's values into the backing fields when a different model instance arrives, and
 * the property setters push user edits back into that same model. Brightness and speed are clamped
 * to 0–100 and written only when they change. The view model registers with the shared LED
 * RegionView on each visit, and removes itself on leaving unless that RegionView's IsNotify flag
 * is set.
 */
using ELeetX.Core.ViewModels;
using Prism.Mvvm;
using Prism.Regions;
using Z590Lib.Models;

namespace Z590Lib.ViewModels.LEDs.LightingEffects
{
    internal class BreathingViewModel : BindableBase, INavigationAware
    {
        // Common for all lighting effects
        string _deviceID;
        RegionView _ledRegionViews;

        /// <summary>
        /// The same instance that LEDBaseVM stored in the controller's ZoneModels. The setters
        /// write into it directly.
        /// </summary>
        Models.LEDs.LightingEffects.Breathing _model;

        public BreathingViewModel()
        {
        }

        /// <summary>
        /// Fills the backing fields and raises PropertyChanged by hand, so values read from the
        /// model are not written back through the setters.
        /// </summary>
        private void onInitialize()
        {
            if (_model != null)
            {   
                _color1 = _model.Color1;
                _color2= _model.Color2;
                // GetBrightness is called with false when reading from the model and with true
                // when writing to it.
                _brightness = Models.LEDs.LightingEffects.LightingEffect.GetBrightness(_model.Brightness, false);
                _speed = _model.Speed;

                RaisePropertyChanged(nameof(Color1));
                RaisePropertyChanged(nameof(Color2));
                RaisePropertyChanged(nameof(Brightness));
                RaisePropertyChanged(nameof(Speed));
            }
        }
        private string _color1 = "Red";
        private string _color2 = "Green";
        public string Color1
        {
            get { return _color1; }
            set
            {
                SetProperty(ref _color1, value);
                _model.Color1 =_color1; // to engine
            }
        }
        public string Color2
        {
            get { return _color2; }
            set
            {
                SetProperty(ref _color2, value);
                _model.Color2 = _color2; // to engine
            }
        }

        public int BrightnessMin { get { return 0; } }
        public int BrightnessMax { get { return 100; } }
        int _brightness = 0;
        public int Brightness
        {
            get { return _brightness; }
            set
            {
                var brightness = value;
                // Out-of-range input is clamped: 150 becomes 100 and -5 becomes 0. An unchanged
                // value writes nothing to the model.
                if ( value< BrightnessMin)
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

                    // to engine
                    _model.Brightness = (byte)Models.LEDs.LightingEffects.LightingEffect.GetBrightness(_brightness, true);
                }
            }
        }
        public int SpeedMin { get { return 0; } }
        public int SpeedMax { get { return 100; } }
        int _speed = 0;
        public int Speed
        {
            get { return _speed; }
            set
            {
                // Uses the same clamp as Brightness, but speed is stored in the model without
                // conversion.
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
                    // to engine
                    _model.Speed = _speed;
                }
            }
        }

        //Interface...
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return navigationContext.Parameters["DeviceID"] as string == _deviceID;
        }
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // If the LED RegionView's IsNotify flag is set, the flag is cleared and this view
            // model stays registered. Otherwise it removes itself.
            if (_ledRegionViews != null)
            {
                if (_ledRegionViews.IsNotify == true)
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
                // DeviceID is taken only on the first visit, and from then on it drives
                // IsNavigationTarget.
                _deviceID = navigationContext.Parameters["DeviceID"] as string;
            }

            // The cast gives null if the model is another effect type, and onInitialize then
            // leaves the fields as they are. Values reload only when the model instance differs
            // from the current one.
            var model = navigationContext.Parameters["Model"] as Models.LEDs.LightingEffects.Breathing;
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
    }
}
