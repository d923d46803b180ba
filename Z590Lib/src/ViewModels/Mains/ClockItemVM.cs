/*
 * Holds one clock setting as an integer in hundredths, clamped to a min/max range, and shows it as
 * a two-decimal invariant-culture string for editing. Writing Value clamps it and refreshes the
 * string. Writing a parseable string stores the text and raises ClockChanged with the text scaled
 * back to hundredths, leaving Value itself unchanged. Monitor is a separate display string that
 * the owner sets.
 */
using Prism.Mvvm;
using System;
using System.Globalization;

namespace Z590Lib.ViewModels.Mains
{
    internal class ClockItemVM : BindableBase
    {
        int _value;
        string _valueStr;
        string _monitor;

        public ClockItemVM(string name, int min, int max, int value)
        {
            Name = name;
            ValueMin = min;
            ValueMax = max;
            Value = value;
        }

        public string Name { get; private set; }
        public int ValueMin { get; private set; }
        public int ValueMax { get; private set; }

        public int Value
        {
            get
            {
                return _value;
            }
            set
            {
                // Clamps to ValueMin..ValueMax; with a range of 8000..12000, setting 13000 stores
                // 12000.
                int temp = Math.Max(value, ValueMin);
                temp = Math.Min(temp, ValueMax);
                _value = temp;

                // string
                float tempClock = _value / 100f;
                // 10025 becomes "100.25".
                _valueStr = tempClock.ToString("0.00", CultureInfo.InvariantCulture);
                // Only ValueStr is announced, so bound text picks up the clamped value.
                RaisePropertyChanged("ValueStr");
            }
        }

        public string ValueStr
        {
            get { return _valueStr; }
            set 
            {
                // Unparseable text is dropped: the field keeps its old text and no event fires.
                if (isNumeric(value, out double temp))
                {
                    SetProperty(ref _valueStr, value);
                    // "100.5" gives 10050, and "100.129" gives 10012.9, which the cast truncates
                    // to 10012. Rounding to 9 decimals first removes binary error such as
                    // 10049.999999999998 before truncation.
                    int val = (int)Math.Round(temp * 100.0, 9);
                    // Listeners get the value unclamped; _value is not touched, and the owner
                    // decides whether to accept it.
                    ClockChanged?.Invoke(this, val);
                }
            }
        }
        private bool isNumeric(string value, out double num)
        {
            return double.TryParse(value, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out num);
        }

        public event EventHandler<int> ClockChanged;

        public string Monitor
        {
            get { return _monitor; }
            set 
            { 
                SetProperty(ref _monitor, value);
            }
        }
    }
}
