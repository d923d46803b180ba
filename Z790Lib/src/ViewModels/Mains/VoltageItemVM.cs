/*
 * Presents the selectable voltages of one IVoltageControl as a list of strings in volts. The
 * values in millivolts come either from stepping through the control's range or from its explicit
 * list. _valueItems and VoltageItems share indexes. SelectedIndex tracks the UI choice and raises
 * ValueChanged on a change. Apply writes the chosen value to the control. RestoreUI re-reads the
 * control's voltage, and RestoreDefault writes the default.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using Prism.Mvvm;
using Z790Lib.Interfaces;
using ELeetX.Core.Enums;

namespace Z790Lib.ViewModels.Mains
{
    public class VoltageItemVM : BindableBase
    {
        public event EventHandler<int> ValueChanged;

        private IVoltageControl _voltageControl;

        public PropertyNameEnum PropertyName { get; }
        public ObservableCollection<string> VoltageItems { get; private set; } = new ObservableCollection<string>();
        private List<int> _valueItems = new List<int>();

        public VoltageItemVM(IVoltageControl voltageControl)
        {
            _voltageControl = voltageControl;
            PropertyName = voltageControl.Name;

            ELeetX.Core.Structs.Range range = _voltageControl.VoltageRange;
            _defaultValue = range.DefaultValue;

            if (_voltageControl.VoltageItems == null)
            {
                // Inclusive stepping, for example Min 800, Max 1000 and Step 100 give 800, 900 and
                // 1000; Step must be positive for the loop to end.
                for (int value = range.Min; value <= range.Max; value += range.Step)
                {
                    _valueItems.Add(value);
                }
            }
            else
            {
                _valueItems.AddRange(_voltageControl.VoltageItems);
            }

            for (int i = 0; i < _valueItems.Count; i++)
            {
                // Millivolts to volts with three decimals, for example 1250 gives "1.250".
                float voltage = _valueItems[i] / 1000f;
                string item = voltage.ToString("0.000");
                VoltageItems.Add(item);
            }

            int cValue = _voltageControl.GetVoltage();
            // IndexOf gives -1 when the current voltage is not in the list; Apply then does
            // nothing until a valid index is chosen.
            _selectedIndex = _valueItems.IndexOf(cValue);
        }

        public string Name
        {
            get
            {
                // Built from the enum name: underscores become spaces and every 'd' becomes '.',
                // so "A_1d2" becomes "A 1.2".
                string str = _voltageControl.Name.ToString();
                if (str.Contains("_")) { str = str.Replace('_', ' '); }
                if (str.Contains("d")) { str = str.Replace('d', '.'); }
                return str;
            }
        }

        private string _monitor;
        public string Monitor
        {
            get { return _monitor; }
            set { SetProperty(ref _monitor, value); }
        }

        private bool _isMonitorVisible;
        public bool IsMonitorVisible
        {
            get { return _isMonitorVisible; }
            set { SetProperty(ref _isMonitorVisible, value); }
        }

        public void RestoreUI()
        {
            int cValue = _voltageControl.GetVoltage();
            // Writes the field directly, so no ValueChanged is raised.
            _selectedIndex = _valueItems.IndexOf(cValue);
            RaisePropertyChanged("SelectedIndex");
        }

        private int _defaultValue;
        public void RestoreDefault()
        {
            int index = _valueItems.IndexOf(_defaultValue);
            // Updates the index without raising ValueChanged, and writes to the control only if
            // its voltage differs from the default.
            if (index != _selectedIndex)
            {
                _selectedIndex = index;
                RaisePropertyChanged("SelectedIndex");
            }
            if (_voltageControl.GetVoltage() != _defaultValue)
            {
                _voltageControl.SetVoltage(_defaultValue);
            }
        }

        public void Apply()
        {
            if (_selectedIndex < 0 || _selectedIndex >= _valueItems.Count) { return; }
            int cValue = _voltageControl.GetVoltage();
            int selValue = _valueItems[_selectedIndex];
            if (cValue != selValue)
            {
                _voltageControl.SetVoltage(selValue);
            }
        }

        private int _selectedIndex;

        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                // Negative indexes are ignored; ValueChanged fires only when SetProperty reports a
                // real change.
                if (value < 0) { return; }
                if (SetProperty(ref _selectedIndex, value))
                {
                    ValueChanged?.Invoke(this, _selectedIndex);
                }
            }
        }
    }
}
