/*
 * Wraps one integer control property for editing as a two-decimal number. Values are kept in
 * hundredths, so 125 shows as "1.25". Valid typed text is parsed, scaled by 100, stored and
 * reported through ValueChanged; the constructor and RestoreUI only read from the property.
 */
using ELeetX.Core.Enums;
using ELeetX.Core.Interfaces;
using Prism.Mvvm;
using System;
using System.Globalization;

namespace Z790Lib.ViewModels.Mains
{
    public class ClockItemVM : BindableBase
    {
        public IControlProperty<int> ControlProperty;

        public ClockItemVM(IControlProperty<int> property)
        {
            ControlProperty = property;
            Value = property.GetValue();
        }

		public void RestoreUI()
		{
            var value = ControlProperty.GetValue();
            Value = value;
		}

        public string Name
        {
            get
            {
                // PEGvsDMI is shown as "PEG/DMI"; every other property shows its enum name.
                if (ControlProperty.PropertyName == PropertyNameEnum.PEGvsDMI)
                    return "PEG/DMI";
                else
                    return ControlProperty.PropertyName.ToString();
            }
        }

        private int _value;
        public int Value
        {
            get { return _value; }
            set
            {
                _value = value;
                // Setting Value updates the text but does not raise ValueChanged.
                var V = _value / 100.0f;
                _valueStr = V.ToString("0.00", CultureInfo.InvariantCulture);
                RaisePropertyChanged(nameof(ValueStr));
            }
        }

        private string _valueStr;
        public string ValueStr
        {
            get { return _valueStr; }
            set
            {
                // Text that does not parse is ignored, and both fields keep their previous values.
                if (isNumeric(value, out var V))
                {
                    SetProperty(ref _valueStr, value);
                    // Rounding to nine decimals before the cast removes float error: "0.29" gives
                    // 28.999999999999996, which rounds to 29 instead of truncating to 28.
                    _value = (int)Math.Round(V * 100, 9);
                    ValueChanged?.Invoke(this, _value);
                }
            }
        }

        private bool isNumeric(string value, out double num)
        {
            // NumberStyles.Any with invariant formatting accepts "." as the decimal point plus
            // signs, exponents and thousands separators.
            return Double.TryParse(value, System.Globalization.NumberStyles.Any, NumberFormatInfo.InvariantInfo, out num);
        }

        private bool _isMonitorVisible;
        public bool IsMonitorVisible
        {
            get { return _isMonitorVisible; }
            set { SetProperty(ref _isMonitorVisible, value); }
        }

        private string _monitor;
        public string Monitor
        {
            get { return _monitor; }
            set { SetProperty(ref _monitor, value); }
        }

        public event EventHandler<int> ValueChanged;
    }
}
