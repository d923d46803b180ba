/*
 * Represents one LED zone: its name, a per-effect cache of lighting models, an LED count with a
 * maximum, selection and display flags, and the effects offered in a combo box. Models come from
 * the owning ILedVM when needed and go back through ClearModel when replaced or reset. Setting
 * LightEffect calls NavigateApply, and a changed LEDNumber calls SetLEDNumber; UpdateModel writes
 * fields directly so a reload triggers neither.
 */
using ELeetX.Core;
using ELeetX.Core.ViewModels;
using ZensaLix.Hardwares.Z590;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Z590Lib.Models.LEDs.LightingEffects;

namespace X570Lib.ViewModels.LEDs
{
    class ZoneVM : BindableBase
    {
        private ILedVM _ledVM;
        public string Zone { get; private set; }
        public string SelectedColor { get; private set; } = "White";
        /// <summary>
        /// Holds one model per effect, starting with the one given to the constructor.
        /// </summary>
        private Dictionary<LightEffect, ILightEffect> _effectModels = new Dictionary<LightEffect, ILightEffect>();
        private string _boarderColor = "";
        private bool _isEnable = true;

        public ZoneVM(string zone, ILightEffect model, ILedVM ledVM)
        {
            Zone = zone;
            _ledVM = ledVM;
            _lightEffect = model.LightEffect;
            _effectModels.Add(_lightEffect, model);

            // Zone names containing "ARGB", such as ARGB3, ask GetLightEffects for its true list;
            // others, such as RGB1, ask for its false list.
            List<LightEffect> effects = LightingEffect.GetLightEffects(zone.ToString().Contains("ARGB"));
            LightEffects = new ObservableCollection<ComboBoxItem<LightEffect>>();
            foreach (LightEffect effect in effects)
            {
                LightEffects.Add(new ComboBoxItem<LightEffect>(LightingEffect.LightEffectToString(effect), effect));
            }
        }

        /// <summary>
        /// Creates a model once per effect and caches it, so repeated calls return the same
        /// instance. NavigateApply's same-model check relies on this.
        /// </summary>
        public ILightEffect GetModel(LightEffect effect)
        {
            ILightEffect result = null;
            if (_effectModels.ContainsKey(effect))
            {
                result = _effectModels[effect];
            }
            else
            {
                result = _ledVM.CreateModel(Zone, effect);
                _effectModels.Add(effect, result);
            }
            return result;
        }

        /// <summary>
        /// Releases the cached model for the incoming effect through ClearModel and stores the new
        /// one. Effect and count are written to fields, so no navigation or hardware write follows.
        /// A ledNumber of 0, or one above LEDMaxNumber, keeps the current count.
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
            RaisePropertyChanged("LightEffect");
            if (ledNumber > 0 && ledNumber <= LEDMaxNumber)
            {
                _ledNumber = ledNumber;
                RaisePropertyChanged("LEDNumber");
            }
        }       
        
        /// <summary>
        /// After clearing, the next GetModel creates fresh models. The current effect is left
        /// unchanged.
        /// </summary>
        public void OnDefault()
        {
            foreach(ILightEffect model in _effectModels.Values)
            {
                _ledVM.ClearModel(model);
            }
            _effectModels.Clear();
        }

        public int LEDMaxNumber { get; set; }

        private int _ledNumber;
        public int LEDNumber
        {
            get { return _ledNumber; }
            set
            {
                // Values of 0 or below become 1, and values above the maximum become the maximum.
                // For example, with a maximum of 60, 75 becomes 60. SetLEDNumber runs only when
                // the stored count changes, and its result is ignored.
                int temp = value;
                if (value <= 0)
                {
                    temp = 1;
                }
                else if (value > LEDMaxNumber)
                {
                    temp = LEDMaxNumber;
                }

                if (_ledNumber != temp)
                {
                    SetProperty(ref _ledNumber, temp);
                    _ledVM.SetLEDNumber(Zone, temp);
                }
            }
        }

        private bool _isVisible;
        public bool IsVisible
        {
            get { return _isVisible; }
            set { SetProperty(ref _isVisible, value); }
        }

        protected bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value); }
        }

        /// <summary>
        /// An empty string means not highlighted. NavigateApply gives the navigated zone its
        /// SelectedColor.
        /// </summary>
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

        public ObservableCollection<ComboBoxItem<LightEffect>> LightEffects { get; set; }

        private LightEffect _lightEffect;
        public LightEffect LightEffect
        {
            get { return _lightEffect; }
            set
            {
                // NavigateApply is called on every set, even with an unchanged value. Its own
                // same-state check may then skip the work.
                SetProperty(ref _lightEffect, value);
                _ledVM.NavigateApply(this);
            }
        }
    }
}
