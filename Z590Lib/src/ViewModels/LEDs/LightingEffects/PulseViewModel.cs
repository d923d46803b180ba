using ELeetX.Core.Enums;
using Z590Lib.Models.LEDs.LightingEffects;
using ELeetX.Core.ViewModels;
using Prism.Mvvm;
using Prism.Regions;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Z590Lib.Models;

namespace Z590Lib.ViewModels.LEDs.LightingEffects
{
    /// <summary>
    /// Edits a Pulse model: seven color slots, a count of 2..7 colors in use, brightness and speed.
    /// It has no direction. Setters write straight to the model, so OnNavigatedTo must supply one
    /// first.
    /// </summary>
    internal class PulseViewModel : BindableBase, INavigationAware
    {
        private string _deviceID;
        private RegionView _ledRegionViews;

        private Pulse _model;

        /// <summary>
        /// ColorCounts holds "2".."7", so a list index equals the count minus ColorCountsMin.
        /// </summary>
        private const int ColorCountsMin = 2;
        private const int ColorCountsMax = 7;

        private string _groupColor0 = "Red";
        private string _groupColor1 = "Green";
        private string _groupColor2 = "Blue";
        private string _groupColor3 = "Green";
        private string _groupColor4 = "Red";
        private string _groupColor5 = "Green";
        private string _groupColor6 = "Blue";
        private int _colorsCount;
        /// <summary>
        /// Index 5 selects a count of 7 before any model loads.
        /// </summary>
        private int _colorCountsIndex = ColorCountsMax - ColorCountsMin;
        private int _brightness;
        private int _speed;

        public PulseViewModel()
        {
            ColorCounts = new ObservableCollection<string>();
            // These bounds repeat ColorCountsMin and ColorCountsMax; the index arithmetic relies
            // on them matching.
            for (int i = 2; i <= 7; i++)
            {
                ColorCounts.Add(i.ToString());
            }
        }

        /// <summary>
        /// Fields are set directly and change events raised so the setters do not write back while
        /// loading. Requires at least seven entries in the model's Colors.
        /// </summary>
        private void onInitialize()
        {
            if (_model != null)
            {
                _groupColor0 = _model.Colors[0];
                _groupColor1 = _model.Colors[1];
                _groupColor2 = _model.Colors[2];
                _groupColor3 = _model.Colors[3];
                _groupColor4 = _model.Colors[4];
                _groupColor5 = _model.Colors[5];
                _groupColor6 = _model.Colors[6];
                _brightness = LightingEffect.GetBrightness(_model.Brightness, false);
                _speed = _model.Speed;

                RaisePropertyChanged("GroupColor0");
                RaisePropertyChanged("GroupColor1");
                RaisePropertyChanged("GroupColor2");
                RaisePropertyChanged("GroupColor3");
                RaisePropertyChanged("GroupColor4");
                RaisePropertyChanged("GroupColor5");
                RaisePropertyChanged("GroupColor6");

                RaisePropertyChanged("Brightness");
                RaisePropertyChanged("Speed");

                _colorsCount = _model.ColorsCount;
                RaisePropertyChanged("ColorsCount");

                // Derived from the count just read. For example, 3 colors gives index 1.
                _colorCountsIndex = _colorsCount - ColorCountsMin;
                RaisePropertyChanged("ColorCountsIndex");
            }
        }

        /// <summary>
        /// A copy is modified and reassigned, so the model receives a new Colors list instead of an
        /// in-place edit.
        /// </summary>
        private void setGroupColor(int index, string color)
        {
            var colors = new List<string>(_model.Colors);
            colors[index] = color;
            _model.Colors = colors;
        }

        public string GroupColor0
        {
            get { return _groupColor0; }
            set
            {
                SetProperty(ref _groupColor0, value);
                setGroupColor(0, _groupColor0);
            }
        }

        public string GroupColor1
        {
            get { return _groupColor1; }
            set
            {
                SetProperty(ref _groupColor1, value);
                setGroupColor(1, _groupColor1);
            }
        }

        public string GroupColor2
        {
            get { return _groupColor2; }
            set
            {
                SetProperty(ref _groupColor2, value);
                setGroupColor(2, _groupColor2);
            }
        }

        public string GroupColor3
        {
            get { return _groupColor3; }
            set
            {
                SetProperty(ref _groupColor3, value);
                setGroupColor(3, _groupColor3);
            }
        }

        public string GroupColor4
        {
            get { return _groupColor4; }
            set
            {
                SetProperty(ref _groupColor4, value);
                setGroupColor(4, _groupColor4);
            }
        }

        public string GroupColor5
        {
            get { return _groupColor5; }
            set
            {
                SetProperty(ref _groupColor5, value);
                setGroupColor(5, _groupColor5);
            }
        }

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

        public int ColorCountsIndex
        {
            get { return _colorCountsIndex; }
            // Only the derived count is clamped. For example, index 2 gives a count of 4.
            set
            {
                SetProperty(ref _colorCountsIndex, value);
                ColorsCount = _colorCountsIndex + ColorCountsMin;
            }
        }

        public int ColorsCount
        {
            get { return _colorsCount; }
            // Clamped to 2..7 and written only when changed. ColorCountsIndex is not updated here.
            set
            {
                var colorsCount = value;
                if (value < ColorCountsMin)
                {
                    colorsCount = ColorCountsMin;
                }
                else if (value > ColorCountsMax)
                {
                    colorsCount = ColorCountsMax;
                }

                if (colorsCount != _colorsCount)
                {
                    SetProperty(ref _colorsCount, colorsCount);
                    _model.ColorsCount = _colorsCount;
                }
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
            // Clamped to 0..100. Only a change is converted back with true and written to the
            // model.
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
        /// Only navigation for the DeviceID captured on first arrival reuses this instance.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return navigationContext.Parameters["DeviceID"] as string == _deviceID;
        }

        /// <summary>
        /// A set IsNotify flag is cleared once while this view stays registered; otherwise the view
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

            var model = navigationContext.Parameters["Model"] as Pulse;
            // With the same model instance, the current values are kept; with a different
            // instance, they are reloaded.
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
