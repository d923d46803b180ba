/*
 * Holds an integer slider with a name, bounds and step buttons. Every Value assignment refreshes
 * ValueStr and raises SliderChanged with the new number. The buttons move the value by one and
 * stop at SliderMin and SliderMax.
 */
using System;
using System.Windows.Controls;
using Prism.Commands;
using Prism.Mvvm;

namespace Z790Lib.ViewModels.Mains
{
    class SliderItemVM : BindableBase
    {
        public event EventHandler<int> SliderChanged;

        public string Name { get; private set; }
        public int SliderMin { get; private set; }
        public int SliderMax { get; private set; }

        public string ValueStr
        {
            get { return _value.ToString(); }
        }

        private int _value;

        public int Value
        {
            get { return _value; }
            set
            {
                // SliderChanged fires even when the value is unchanged, because SetProperty's
                // result is not checked.
                SetProperty(ref _value, value);
                RaisePropertyChanged("ValueStr");
                SliderChanged?.Invoke(this, _value);
            }
        }

        public DelegateCommand DecreaseCommand { get; private set; }
        public DelegateCommand IncreaseCommand { get; private set; }

        public SliderItemVM(string name, int min, int max, int value)
        {
            Name = name;
            SliderMin = min;
            SliderMax = max;
            // Value is set before the commands exist and before any handler can subscribe, so this
            // first SliderChanged reaches nobody.
            Value = value;
            DecreaseCommand = new DelegateCommand(onDecrease);
            IncreaseCommand = new DelegateCommand(onIncrease);
        }

        private void onDecrease()
        {
            // Only the buttons respect the bounds; the Value setter itself does not clamp.
            if (_value > SliderMin) { Value = _value - 1; }
        }

        private void onIncrease()
        {
            if (_value < SliderMax) { Value = _value + 1; }
        }
    }
}
