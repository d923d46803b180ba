/*
 * Holds one LED zone's view state: the selection, enable and border flags, the LED count, and the
 * chosen lighting effect with one cached model per effect. Models come from the owning ILedVM.
 * GetModel creates one through CreateModel the first time an effect is requested, and UpdateModel
 * and OnDefault release replaced or cached models through ClearModel. Setting LightEffect or
 * LEDNumber calls back into the owner, which navigates and applies the effect or writes the LED
 * count. UpdateModel changes the same values without making those calls.
 */
using ZensaLix.Hardwares.Z590;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Z590Lib.Models;
using Z590Lib.Models.LEDs;
using Z590Lib.Models.LEDs.LightingEffects;

namespace Z590Lib.ViewModels.LEDs
{
    internal class ZoneVM : BindableBase
    {
        public string Zone { get; private set; }
        /// <summary>
        /// Copied into BorderColor by LEDBaseVM.NavigateApply when this zone is the one being
        /// navigated.
        /// </summary>
        public string SelectedColor { get; private set; } = "White";
        private string _boarderColor = "";
        private bool _isEnable = true;

        private ILedVM _ledVM;
        private int _ledNumber;
        private bool _isVisible;
        protected bool _isSelected;

        private LightEffect _lightEffect;
        /// <summary>
        /// Keeps one model per effect, so switching away from an effect and back returns the same
        /// model with its settings.
        /// </summary>
        private Dictionary<LightEffect, ILightEffect> _effectModels = new Dictionary<LightEffect, ILightEffect>();

        public ZoneVM(string zone, ILightEffect model, ILedVM ledVM)
        {
            Zone = zone;
            _ledVM = ledVM;

            _lightEffect = model.LightEffect;
            _effectModels.Add(_lightEffect, model);

            // Zone names containing "ARGB" get the effect list for addressable zones: "ARGB3"
            // passes true and "RGB1" passes false.
            var modelList = LightingEffect.GetLightEffects(zone.ToString().Contains("ARGB"));
            LightEffects = new ObservableCollection<ELeetX.Core.ViewModels.ComboBoxItem<LightEffect>>();
            foreach (var effect in modelList)
            {
                LightEffects.Add(new ELeetX.Core.ViewModels.ComboBoxItem<LightEffect>(LightingEffect.LightEffectToString(effect), effect, isRealtimeChanged: true));
            }
        }

        /// <summary>
        /// Lazily creates a model and caches it, so later calls for the same effect return the same
        /// instance.
        /// </summary>
        public ILightEffect GetModel(LightEffect effect)
        {
            ILightEffect model = null;
            if (_effectModels.ContainsKey(effect))
            {
                model = _effectModels[effect];
            }
            else
            {
                model = _ledVM.CreateModel(Zone, effect);
                _effectModels.Add(effect, model);
            }

            return model;
        }
        /// <summary>
        /// Replaces the cached model for the incoming model's effect, releasing the old one first.
        /// It then makes that effect current without calling NavigateApply.
        /// </summary>
        public void UpdateModel(ILightEffect model, int ledNumber = 0)
        {
            LightEffect effect = model.LightEffect;

            if (_effectModels.ContainsKey(effect))
            {
                _ledVM.ClearModel(_effectModels[effect]);
                _effectModels[effect] = model;
            }
            else
            {
                _effectModels.Add(effect, model);
            }
            _lightEffect = effect;
            RaisePropertyChanged(nameof(LightEffect));

            // A count is accepted only in the range 1 to LEDMaxNumber, and it is not sent to the
            // MCU. The default of 0 leaves the current count unchanged.
            if (ledNumber > 0 && ledNumber<= LEDMaxNumber)
            {
                _ledNumber = ledNumber;
                RaisePropertyChanged(nameof(LEDNumber));
            }
        }

        /// <summary>
        /// Releases and forgets every cached model, so the next GetModel call creates fresh ones.
        /// </summary>
        public void OnDefault()
        {
            foreach (var model in _effectModels.Values)
            {
                _ledVM.ClearModel(model);
            }
            _effectModels.Clear();
        }

        public int LEDMaxNumber { get;set; }
        public int LEDNumber
        {
            get { return _ledNumber; }
            set
            {
                var num = value;
                // Values at or below zero become 1, and values above LEDMaxNumber become
                // LEDMaxNumber. Only a changed count is sent to the MCU.
                if (value <= 0)
                {
                    num = 1;
                }
                else if (value > LEDMaxNumber)
                {
                    num = LEDMaxNumber;
                }

                if (_ledNumber != num)
                {
                    SetProperty(ref _ledNumber, num);

                    _ledVM.SetLEDNumber(Zone, num); //to engine
                }
            }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set { SetProperty(ref _isVisible, value); }
        }
        
        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value); }
        }
        public string BorderColor
        {
            get { return _boarderColor; }
            set { SetProperty(ref _boarderColor, value); }
        }
        public bool IsEnable
        {
            get { return _isEnable; }
            set { SetProperty(ref _isEnable, value);  }
        }

        public ObservableCollection<ELeetX.Core.ViewModels.ComboBoxItem<LightEffect>> LightEffects { get; set; }
        public LightEffect LightEffect
        {
            get { return _lightEffect; }
            set
            {
                // Every assignment, even to the same effect, calls NavigateApply with isApply
                // defaulting to true, so the effect's view is navigated to and the effect is
                // applied.
                SetProperty(ref _lightEffect, value);

                // Create each navigation view model
                _ledVM.NavigateApply(this);
            }
        }
    }
}
