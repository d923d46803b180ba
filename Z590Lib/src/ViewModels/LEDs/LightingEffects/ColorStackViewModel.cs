/*
 * Backs the color-stack effect's settings view: seven group colors, how many of them are used,
 * direction, brightness and speed. All of these are stored in the ColorStack model passed as the
 * "Model" navigation parameter. The combo-box lists are built in the constructor. OnNavigatedTo
 * loads the model's values into backing fields when a new model instance arrives, and each setter
 * writes the user's edit back into that model. The color count is shown as a combo-box index
 * offset by ColorCountsMin. Registration with the shared LED RegionView follows the same pattern
 * as BreathingViewModel.
 */
using ELeetX.Core.ViewModels;
using Prism.Mvvm;
using Prism.Regions;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Z590Lib.Models;
using Z590Lib.Models.LEDs.LightingEffects;

namespace Z590Lib.ViewModels.LEDs.LightingEffects
{
    internal class ColorStackViewModel : BindableBase, INavigationAware
    {
        // Common for all lighting effects
        string _deviceID;
        RegionView _ledRegionViews;

        ColorStack _model;
        /// <summary>
        /// A stack uses between two and seven colors, and GroupColor0 to GroupColor6 cover the
        /// maximum.
        /// </summary>
        const int ColorCountsMin = 2;
        const int ColorCountsMax = 7;

        public ColorStackViewModel()
        {
            ColorCounts = new ObservableCollection<string>();
            // Adds the entries "2" to "7", so a list index equals the color count minus 2.
            for(int num=ColorCountsMin; num<= ColorCountsMax;num++)
            {
                ColorCounts.Add( num.ToString());
            }

            Directions = new ObservableCollection<ComboBoxItem<Direction>>()
            {
                new ComboBoxItem<Direction>("Two Way", Direction.TwoWay, isRealtimeChanged: true),
                new ComboBoxItem<Direction>("Left to Right", Direction.LeftToRight, isRealtimeChanged: true),
                new ComboBoxItem<Direction>("Right to Left", Direction.RightToLeft, isRealtimeChanged: true)
            };
        }

        /// <summary>
        /// Writes the backing fields and raises PropertyChanged by hand, so loading does not write
        /// the same values back into the model.
        /// </summary>
        private void onInitialize()
        {
            if (_model != null)
            {
                // Expects Colors to hold at least seven entries, one for each GroupColor property.
                _groupColor0 = _model.Colors[0];
                _groupColor1 = _model.Colors[1];
                _groupColor2 = _model.Colors[2];
                _groupColor3 = _model.Colors[3];
                _groupColor4 = _model.Colors[4];
                _groupColor5 = _model.Colors[5];
                _groupColor6 = _model.Colors[6];
                // GetBrightness is called with false when reading from the model and with true
                // when writing to it.
                _brightness = Models.LEDs.LightingEffects.LightingEffect.GetBrightness(_model.Brightness, false);
                _speed = _model.Speed;

                RaisePropertyChanged(nameof(GroupColor0));
                RaisePropertyChanged(nameof(GroupColor1));
                RaisePropertyChanged(nameof(GroupColor2));
                RaisePropertyChanged(nameof(GroupColor3));
                RaisePropertyChanged(nameof(GroupColor4));
                RaisePropertyChanged(nameof(GroupColor5));
                RaisePropertyChanged(nameof(GroupColor6));
                RaisePropertyChanged(nameof(Brightness));
                RaisePropertyChanged(nameof(Speed));

                // The count is loaded first and the combo index is derived from it, so 5 colors
                // gives index 3.
                _colorsCount = _model.ColorsCount;
                RaisePropertyChanged(nameof(ColorsCount));

                _colorCountsIndex = _colorsCount - ColorCountsMin;
                RaisePropertyChanged(nameof(ColorCountsIndex));

                _direction = _model.Direction;
                RaisePropertyChanged(nameof(Direction));
            }
        }

        /// <summary>
        /// Copies Colors into a new list, replaces one entry and assigns the list back through the
        /// model's Colors setter, rather than editing the existing list.
        /// </summary>
        private void setGroupColor(int index, string color)
        {
            List<string> colorArray = new List<string>(_model.Colors);
            colorArray[index] = color;
            _model.Colors = colorArray;
        }

        /// <summary>
        /// These defaults are shown only until a model is loaded.
        /// </summary>
        private string _groupColor0 = "Red";
        public string GroupColor0
        {
            get { return _groupColor0; }
            set
            {
                SetProperty(ref _groupColor0, value);
                setGroupColor(0, _groupColor0);
            }
        }

        private string _groupColor1 = "Green";
        public string GroupColor1
        {
            get { return _groupColor1; }
            set
            {
                SetProperty(ref _groupColor1, value);
                setGroupColor(1, _groupColor1);
            }
        }

        private string _groupColor2 = "Blue";
        public string GroupColor2
        {
            get { return _groupColor2; }
            set
            {
                SetProperty(ref _groupColor2, value);
                setGroupColor(2, _groupColor2);
            }
        }

        private string _groupColor3 = "Green";
        public string GroupColor3
        {
            get { return _groupColor3; }
            set
            {
                SetProperty(ref _groupColor3, value);
                setGroupColor(3, _groupColor3);
            }
        }
        private string _groupColor4 = "Red";
        public string GroupColor4
        {
            get { return _groupColor4; }
            set
            {
                SetProperty(ref _groupColor4, value);
                setGroupColor(4, _groupColor4);
            }
        }

        private string _groupColor5 = "Green";
        public string GroupColor5
        {
            get { return _groupColor5; }
            set
            {
                SetProperty(ref _groupColor5, value);
                setGroupColor(5, _groupColor5);
            }
        }

        private string _groupColor6 = "Blue";
        public string GroupColor6
        {
            get { return _groupColor6; }
            set
            {
                SetProperty(ref _groupColor6, value);
                setGroupColor(6, _groupColor6);
            }
        }

        public ObservableCollection<string> ColorCounts { get; set; }

        /// <summary>
        /// The default index of 5 corresponds to seven colors, the maximum.
        /// </summary>
        private int _colorCountsIndex = 5;
        public int ColorCountsIndex
        {
            get { return _colorCountsIndex; }
            set
            {
                SetProperty(ref _colorCountsIndex, value);
                // Converts the index to a count, so index 0 gives 2 colors. The ColorsCount setter
                // then clamps the value and writes it to the model.
                ColorsCount = _colorCountsIndex + ColorCountsMin;
            }
        }

        int _colorsCount;
        public int ColorsCount
        {
            get { return _colorsCount; }
            set
            {
                var cnt = value;
                // Clamped to the range 2–7, so 9 becomes 7. An unchanged count writes nothing to
                // the model.
                if (value < ColorCountsMin)
                {
                    cnt = ColorCountsMin;
                }
                else if (value > ColorCountsMax)
                {
                    cnt = ColorCountsMax;
                }

                if (cnt != _colorsCount)
                {
                    SetProperty(ref _colorsCount, cnt);

                    _model.ColorsCount = _colorsCount;
                }
            }
        }
        public ObservableCollection<ComboBoxItem<Direction>> Directions { get; set; }
        
        private Direction _direction;
        public Direction Direction
        {
            get { return _direction; }
            set
            {
                SetProperty(ref _direction, value);

                // Written to the model without any range check.
                _model.Direction = _direction;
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
                // Out-of-range input is clamped: 150 becomes 100 and -5 becomes 0.
                if (value < BrightnessMin)
                {
                    brightness = BrightnessMin;
                }
                else if (value > BrightnessMax)
                {
                    brightness = BrightnessMax;
                }

                // Only a changed value reaches the model, converted with GetBrightness(…, true).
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
                var speed = value;
                // Uses the same clamp as Brightness, but speed goes to the model without
                // conversion.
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
            // Instances are reused per DeviceID, which is the zone name sent by
            // LEDBaseVM.NavigateApply.
            return navigationContext.Parameters["DeviceID"] as string == _deviceID;
        }
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            if (_ledRegionViews != null)
            {
                // If the LED RegionView's IsNotify flag is set, the flag is cleared and this view
                // model stays registered. Otherwise it removes itself.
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
                _deviceID = navigationContext.Parameters["DeviceID"] as string;
            }

            // The cast gives null for any other effect type, and onInitialize then leaves the
            // fields unchanged. Values reload only when the model instance differs from the
            // current one.
            var model = navigationContext.Parameters["Model"] as Models.LEDs.LightingEffects.ColorStack;
            if (model != _model)
            {
                _model = model;
                onInitialize();
            }

            if (_ledRegionViews == null)
            {
                // The LED RegionView is captured once, but registration repeats on every visit.
                _ledRegionViews = navigationContext.Parameters["LEDRegion"] as RegionView;
            }
            _ledRegionViews?.Register(this);
        }       
    }
}
