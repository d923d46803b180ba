/*
 * Represents one LED zone: it caches a lighting-effect model per effect type, tracks the current
 * effect and LED count, and holds display state such as visibility, selection, border color and
 * enablement. Models are created and released through the ILedVM passed in. That ILedVM also
 * receives LED count changes and is asked to apply the zone when its effect is changed from the
 * UI. UpdateModel and OnDefault manage the cache from outside, while GetModel fills it on demand.
 */
using ELeetX.Core.Enums;
using ELeetX.Core.Interfaces;
using ELeetX.Core.Models.LightingEffects;
using ELeetX.Core.ViewModels;
using Prism.Mvvm;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Z790Lib.Interfaces;

namespace Z790Lib.ViewModels.LEDs
{
    public class ZoneVM : BindableBase
    {
        /// <summary>
        /// One model per effect; a replaced entry, or every entry on OnDefault, is handed to
        /// _ledVM.ClearModel first.
        /// </summary>
        private Dictionary<LightEffectEnum, ILightEffect> _effectModels = new Dictionary<LightEffectEnum, ILightEffect>();

        private ILedVM _ledVM;

        public string Zone { get; private set; }

        private int _ledNumber;
        private bool _isVisible;
        protected bool _isSelected;
        public string SelectedColor { get; private set; } = "White";
        private string _boarderColor = "";
        private LightEffectEnum _lightEffect;
        private bool _isEnable = true;

        public ZoneVM(string zone, ILightEffect model, ILedVM ledVM)
        {
            Zone = zone;

            _ledVM = ledVM;

            _lightEffect = model.LightEffect;
            _effectModels.Add(_lightEffect, model);

            // The offered effect choices depend on whether the zone name contains "ARGB".
            var effectsList = LightingEffect.GetLightEffects(zone.ToString().Contains("ARGB"));
            LightEffects = new ObservableCollection<ComboBoxItem<LightEffectEnum>>();
            foreach (var effect in effectsList)
            {
                LightEffects.Add(new ComboBoxItem<LightEffectEnum>(LightingEffect.LightEffectToString(effect), effect, true));
            }
        }

        /// <summary>
        /// Returns the cached model or asks _ledVM to create one, caching it so later calls get the
        /// same instance.
        /// </summary>
        public ILightEffect GetModel(LightEffectEnum effect)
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

        public void UpdateModel(ILightEffect model, int ledNumber = 0)
        {
            // Replaces the cached model for the effect and makes it current without calling
            // NavigateApply, because the backing field is set directly.
            LightEffectEnum effect = model.LightEffect;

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
            RaisePropertyChanged("LightEffect");

            // A ledNumber of 0 (the default) leaves the count alone, and so does any value above
            // LEDMaxNumber: with a maximum of 30, 40 is ignored.
            if (ledNumber > 0 && ledNumber <= LEDMaxNumber)
            {
                _ledNumber = ledNumber;
                RaisePropertyChanged("LEDNumber");
            }
        }

        /// <summary>
        /// Releases every cached model and empties the cache; the current LightEffect is kept, and
        /// GetModel recreates models afterwards.
        /// </summary>
        public void OnDefault()
        {
            foreach (var model in _effectModels.Values)
            {
                _ledVM.ClearModel(model);
            }
            _effectModels.Clear();
        }

        public int LEDMaxNumber { get; set; }

        public int LEDNumber
        {
            get { return _ledNumber; }
            set
            {
                // Values at or below 0 become 1 and values over LEDMaxNumber become LEDMaxNumber;
                // _ledVM is told only on change.
                var number = value;
                if (value <= 0)
                {
                    number = 1;
                }
                else if(value > LEDMaxNumber)
                {
                    number = LEDMaxNumber;
                }

                if (_ledNumber != number)
                {
                    SetProperty(ref _ledNumber, number);
                    _ledVM.SetLEDNumber(Zone, number);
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
            set { SetProperty(ref _isEnable, value); }
        }

        public ObservableCollection<ComboBoxItem<LightEffectEnum>> LightEffects { get; set; }

        public LightEffectEnum LightEffect
        {
            get { return _lightEffect; }
            set
            {
                // NavigateApply runs on every set, even when the effect did not change.
                SetProperty(ref _lightEffect, value);
                _ledVM.NavigateApply(this, true);
            }
        }
    }
}
