/*
 * Holds one integer setting with a name and fixed bounds for a slider with step buttons. The step
 * commands move it by one and stop at SliderMin and SliderMax, while a direct set of Value is not
 * clamped.
 */
using Prism.Commands;
using Prism.Mvvm;
using System;

namespace Z590Lib.ViewModels.Mains
{
    class SliderItemVM : BindableBase
    {
        private int _value;

        public SliderItemVM(string name, int min, int max, int value)
        {
            Name = name;
            SliderMin = min;
            SliderMax = max;
            Value = value;

            DecreaseCommand = new DelegateCommand(onDecrease);
            IncreaseCommand = new DelegateCommand(onIncrease);
        }

        public string Name { get; private set; }
        public int SliderMin { get; private set; }
        public int SliderMax { get; private set; }

        public string ValueStr 
        { 
            get => _value.ToString(); 
        }

        public int Value
        {
            get => _value;

            set
            {
                SetProperty(ref _value, value);
                RaisePropertyChanged("ValueStr");
                // Raised on every set, even when SetProperty found the value unchanged. The
                // constructor's set runs before any handler can be attached.
                SliderChanged?.Invoke(this, _value);
            }
        }

        public event EventHandler<int> SliderChanged;

        public DelegateCommand DecreaseCommand { get; private set; }
        public DelegateCommand IncreaseCommand { get; private set; }

        private void onDecrease()
        {
            if (_value > SliderMin) Value = _value - 1;
        }

        private void onIncrease()
        {
            if (_value < SliderMax) Value = _value + 1;
        }
    }
}
