/*
 * Holds one clock setting as an integer in hundredths, along with its bounds, a display string and
 * a step size. The up and down commands snap the value to the step grid, move it by one step and
 * raise ClockChanged. Typed text also raises ClockChanged with the parsed value, but it leaves
 * Value itself unchanged. CorrectValue lets an owner snap any value to the same grid.
 */
using Prism.Commands;
using Prism.Mvvm;
using System;

namespace X570Lib.ViewModels.Mains
{
    class ClockItemVM : BindableBase
    {
        private int _value;
        private string _valueStr;
        private float _step = 6.25f;
        private string _monitor;
        public event EventHandler<int> ClockChanged;

        /// <summary>
        /// ValueMin and ValueMax are assigned before Value because the Value setter clamps against
        /// them; if they were still zero, every positive start value would clamp to 0.
        /// </summary>
        public ClockItemVM(string name, int min, int max, int value, float step)
        {
            Name = name;
            ValueMin = min;
            ValueMax = max;
            Value = value;
            _step = step;

            CmdBclkUp = new DelegateCommand(onBclkUp);
            CmdBclkDown = new DelegateCommand(onBclkDown);
        }

        public string Name { get; private set; }
        public int ValueMin { get; private set; }
        public int ValueMax { get; private set; }

        public int Value
        {
            get { return _value; }
            set
            {
                // Clamps into ValueMin..ValueMax and formats the result as hundredths, so 10050
                // gives "100.50". Only ValueStr is notified, not Value.
                int temp = Math.Max(value, ValueMin);
                temp = Math.Min(temp, ValueMax);
                _value = temp;
                float mod = _value / 100f;
                _valueStr = mod.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
                RaisePropertyChanged("ValueStr");
            }
        }

        public string ValueStr
        {
            get { return _valueStr; }
            set
            {
                double num;
                // Text that fails invariant-culture parsing is ignored. Accepted text is kept as
                // typed, unclamped, and "100.5" is reported to subscribers as 10050.
                if (isNumeric(value, out num))
                {
                    SetProperty(ref _valueStr, value, "ValueStr");
                    int temp = (int)Math.Round(num * 100, 9);
                    ClockChanged?.Invoke(this, temp);
                }
            }
        }

        private bool isNumeric(string value, out double num)
        {
            return double.TryParse(value, System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.InvariantInfo, out num);
        }

        public string Monitor
        {
            get { return _monitor; }
            set
            {
                SetProperty(ref _monitor, value);
            }
        }

        private int getValueIndex(int value)
        {
            // Rounds value/_step to the nearest grid index, with halves rounded away from zero.
            // With step 25, 10012 gives 400.48 and so index 400, while 10013 gives index 401.
            return (int)Math.Round(value / _step, 0, MidpointRounding.AwayFromZero);
        }

        private float getRealValue(int value)
        {
            int index = getValueIndex(value);
            return index * _step;
        }

        public int CorrectValue(int value)
        {
            return (int)getRealValue(value);
        }

        public DelegateCommand CmdBclkUp { get; private set; }
        private void onBclkUp()
        {
            // Snaps first, then adds one step and truncates. With step 6.25 and value 10000 the
            // result is 10006; the next press snaps 10006 to 10006.25 and yields 10012.
            double value = getRealValue(_value) + _step;
            Value = (int)value;
            ClockChanged?.Invoke(this, Value);
        }

        public DelegateCommand CmdBclkDown { get; private set; }
        private void onBclkDown()
        {
            double value = getRealValue(_value) - _step;
            Value = (int)value;
            ClockChanged?.Invoke(this, Value);
        }
    }
}
