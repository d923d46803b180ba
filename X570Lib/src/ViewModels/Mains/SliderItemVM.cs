/*
 * Holds one named integer setting with a range, and its Decrease and Increase commands step it by
 * one, stopping at SliderMin and SliderMax. Every assignment to Value refreshes ValueStr and
 * raises SliderChanged with the new value.
 */
using Prism.Commands;
using Prism.Ioc;
using Prism.Mvvm;
using X570Lib.Models;
using X570Lib.Properties;
using System;

namespace X570Lib.ViewModels.Mains
{
    class SliderItemVM : BindableBase
    {
        public event EventHandler<int> SliderChanged;

        public string Name { get; private set; }
        public int SliderMin { get; private set; }
        public int SliderMax { get; private set; }
        public string ValueStr { get => _value.ToString(); }
        public int Value
        {
            get => _value;
            // The setter does not clamp, and it fires SliderChanged even when the value is
            // unchanged, so a value assigned directly outside the range passes through.
            set
            {
                SetProperty(ref _value, value);
                RaisePropertyChanged(nameof(ValueStr));
                if(SliderChanged != null)
                    SliderChanged(this, _value);
            }
        }
        public DelegateCommand DecreaseCommand { get; private set; }
        public DelegateCommand IncreaseCommand { get; private set; }

        private int _value;
        public SliderItemVM(string name, int min, int max, int value)
        {
            Name = name;
            SliderMin = min;
            SliderMax = max;
            // Set before any handler can subscribe, so the constructor's value raises no
            // SliderChanged.
            Value = value;
            DecreaseCommand = new DelegateCommand(onDecrease);
            IncreaseCommand = new DelegateCommand(onIncrease);
        }

        private void onDecrease()
        {
            if(_value > SliderMin)
            {
                Value = _value - 1;
            }
        }

        private void onIncrease()
        {
            if(_value < SliderMax)
            {
                Value = _value + 1;
            }
        }

    }
}
