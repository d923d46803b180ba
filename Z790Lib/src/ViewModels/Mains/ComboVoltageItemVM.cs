/*
 * Holds the editable state of one voltage that runs either in override mode, with a single value,
 * or in adaptive mode, with a target plus an offset, on top of an IComboVoltage object. At
 * construction each of the three settings gets a list of display strings and a parallel list of
 * integer values built from the object's ranges, and the object's current values are turned into
 * selected indexes. The UI moves those indexes through the properties and step commands, which
 * check the adaptive limit and raise ValueChanged. Apply writes the selected values back and
 * RestoreUI reads them again. In per-Vcore mode the adaptive, offset and mode setters are locked,
 * and Apply and RestoreUI take the per-Vcore paths instead.
 */
using ELeetX.Core.Enums;
using ELeetX.Core.Structs;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Z790Lib.Interfaces;

namespace Z790Lib.ViewModels.Mains
{
    public class ComboVoltageItemVM : BindableBase
    {
        /// <summary>
        /// Ranges and current values are read from this object, and Apply and ApplyPerVcore write
        /// to it.
        /// </summary>
        private IComboVoltage _comboVoltage;
        /// <summary>
        /// Fetched once in initialItems; each DefaultValue is reused whenever the selected mode
        /// differs from the mode the object holds.
        /// </summary>
        private Range _adaptiveRange;
        private Range _offsetRange;
        private Range _overrideRange;

        /// <summary>
        /// Carries a selected index, or -1 when an adaptive or offset change pushes their sum over
        /// AdaptiveLimit, or 1 or 0 after the override mode flips.
        /// </summary>
        public event EventHandler<int> ValueChanged;

        public string Name { get; private set; }
        public string SubName { get; private set; }
        public string GroupName { get; private set; }
        public IComboVoltage ComboVoltage { get { return _comboVoltage; } }
        /// <summary>
        /// Each display collection pairs with the value list below it: entry n of the strings shows
        /// entry n of the ints, and the selected indexes point into both.
        /// </summary>
        public ObservableCollection<string> AdaptiveItems { get; } = new ObservableCollection<string>();
        private List<int> _adaptiveValues = new List<int>();
        public ObservableCollection<string> OffsetItems { get; } = new ObservableCollection<string>();
        private List<int> _offsetValues = new List<int>();
        public ObservableCollection<string> OverrideItems { get; } = new ObservableCollection<string>();
        private List<int> _overrideValues = new List<int>();

        /// <summary>
        /// No handler can be attached while the constructor runs, so the events raised from here
        /// reach nobody; only the selections and the mode flag matter.
        /// </summary>
        public ComboVoltageItemVM(IComboVoltage comboVoltage, bool isPerVcoreMode = false)
        {
            _comboVoltage = comboVoltage;
            _isPerVcoreMode = isPerVcoreMode;   // Per Vcore mode
            // Per Vcore items
            if (_isPerVcoreMode)
            {
                // Set through the field because the IsOverride setter ignores writes in per-Vcore
                // mode; the same guard turns the assignment after initialItems into a no-op there.
                _isOverride = true;
                RaisePropertyChanged(nameof(IsOverride));
                // Per-Vcore starts on whenever the object is not in override mode.
                IsPerVcore = !(_comboVoltage.IsOverride);
            }
            // Normal items
            Name = getName() + " Target";
            SubName = getName() + " Offset";
            GroupName = _comboVoltage.PropertyName.ToString();

            initialItems();
            // In normal mode _isOverride starts false, so the setter only does work when the
            // object is in override mode; the value lists must exist first because the setter
            // indexes into them.
            IsOverride = _comboVoltage.IsOverride;
            AdaptiveDownCommand = new DelegateCommand(adaptiveDecrease);
            AdaptiveUpCommand = new DelegateCommand(adaptiveIncrease);

            OffsetDownCommand = new DelegateCommand(offsetDecrease);
            OffsetUpCommand = new DelegateCommand(offsetIncrease);

            OverrideDownCommand = new DelegateCommand(overrideDecrease);
            OverrideUpCommand = new DelegateCommand(overrideIncrease);
        }

        /// <summary>
        /// One property name gets a fixed label; every other uses the enum name as it stands.
        /// </summary>
        private string getName()
        {
            string name;
            PropertyNameEnum propertyName = _comboVoltage.PropertyName;
            if (propertyName == PropertyNameEnum.AtomVcore_L2CacheVoltage)
            {
                name = "Atom L2 Cache";
            }
            else
            {
                name = propertyName.ToString();
            }
            return name;
        }

        /// <summary>
        /// For each setting the range is read, the lists are filled, and the object's current value
        /// is looked up in the value list to get the starting index.
        /// </summary>
        private void initialItems()
        {
            // adaptive
            _adaptiveRange = _comboVoltage.GetRange(PropertyNameEnum.AdaptiveVoltage);
            createItems(PropertyNameEnum.AdaptiveVoltage, _adaptiveRange, ref _adaptiveValues);
            int property = _comboVoltage.GetValue(PropertyNameEnum.AdaptiveVoltage);
            _adaptiveIndex = _adaptiveValues.IndexOf(property);

            // offset
            _offsetRange = _comboVoltage.GetRange(PropertyNameEnum.OffsetVoltage);
            createItems(PropertyNameEnum.OffsetVoltage, _offsetRange, ref _offsetValues);
            property = _comboVoltage.GetValue(PropertyNameEnum.OffsetVoltage);
            _offsetIndex = _offsetValues.IndexOf(property);

            // override
            _overrideRange = _comboVoltage.GetRange(PropertyNameEnum.OverrideVoltage);
            createItems(PropertyNameEnum.OverrideVoltage, _overrideRange, ref _overrideValues);
            property = _comboVoltage.GetValue(PropertyNameEnum.OverrideVoltage);
            _overrideIndex = _overrideValues.IndexOf(property);

            RaisePropertyChanged(nameof(AdaptiveItems));
            RaisePropertyChanged(nameof(OffsetItems));
            RaisePropertyChanged(nameof(OverrideItems));

        }

        /// <summary>
        /// Fills the display list that matches propertyName together with the given value list; any
        /// other name returns with both untouched.
        /// </summary>
        private void createItems(PropertyNameEnum propertyName, Range range,
            ref List<int> values)
        {
            ObservableCollection<string> items;
            switch (propertyName)
            {
                case PropertyNameEnum.AdaptiveVoltage:
                    items = AdaptiveItems;
                    break;
                case PropertyNameEnum.OffsetVoltage:
                    items = OffsetItems;
                    break;
                case PropertyNameEnum.OverrideVoltage:
                    items = OverrideItems;
                    break;
                default:
                    return;
            }
            // A DefaultValue below Min gets a leading "Default" entry. Example: Min 500, Max 510,
            // Step 5, DefaultValue 0 gives values 0, 500, 505, 510, shown as Default, 0.500,
            // 0.505, 0.510.
            if (range.DefaultValue < range.Min)
            {
                items.Add("Default");
                values.Add(range.DefaultValue);
            }
            // Max is included only when Max minus Min is a multiple of Step; otherwise the last
            // entry is the largest Min plus a whole number of Steps not above Max.
            for (int i = range.Min; i <= range.Max; i += range.Step)
            {
                // Divides by 1000 and keeps three decimals in the current culture's format, so
                // 1250 shows as 1.250.
                string value = (i / 1000.0f).ToString("0.000");
                items.Add(value);
                values.Add(i);
            }
        }

        /// <summary>
        /// Reads the view model's selection, not the object: the value behind the current index of
        /// the named setting, or 0 for any other name.
        /// </summary>
        public int GetVoltage(PropertyNameEnum propertyName)
        {
            int value = 0;
            switch (propertyName)
            {
                case PropertyNameEnum.AdaptiveVoltage:
                    value = _adaptiveValues[_adaptiveIndex];
                    break;
                case PropertyNameEnum.OffsetVoltage:
                    value = _offsetValues[_offsetIndex];
                    break;
                case PropertyNameEnum.OverrideVoltage:
                    value = _overrideValues[_overrideIndex];
                    break;
            }
            return value;
        }

        /// <summary>
        /// Moves a selection to the position of voltage in its value list and raises
        /// PropertyChanged for the index, without the per-Vcore guard, the limit check or
        /// ValueChanged; a voltage not in the list stores -1.
        /// </summary>
        public void SetVoltage(PropertyNameEnum propertyName, int voltage)
        {
            switch (propertyName)
            {
                case PropertyNameEnum.AdaptiveVoltage:
                    _adaptiveIndex = _adaptiveValues.IndexOf(voltage);
                    RaisePropertyChanged(nameof(AdaptiveIndex));
                    break;
                case PropertyNameEnum.OffsetVoltage:
                    _offsetIndex = _offsetValues.IndexOf(voltage);
                    RaisePropertyChanged(nameof(OffsetIndex));
                    break;
                case PropertyNameEnum.OverrideVoltage:
                    _overrideIndex = _overrideValues.IndexOf(voltage);
                    RaisePropertyChanged(nameof(OverrideIndex));
                    break;
                default:
                    break;
            }

        }

        private int _adaptiveIndex;
        /// <summary>
        /// Index saved before a change that broke the limit, or -1 when none is pending;
        /// RestoreIndex consumes it.
        /// </summary>
        private int _adaptiveOri = -1;
        private int _offsetOri = -1;


        /// <summary>
        /// Ignored in per-Vcore mode. When the new adaptive value plus the current offset value
        /// exceeds AdaptiveLimit, the old index is kept in _adaptiveOri, the new index is still
        /// stored, and ValueChanged carries -1 instead of the index.
        /// </summary>
        public int AdaptiveIndex
        {
            get { return _adaptiveIndex; }
            set
            {
                if (_isPerVcoreMode)
                {
                    return;
                }
                if (_adaptiveIndex != value)
                {
                    int i = value;
                    // Example: adaptive 1300 plus offset 100 against a limit of 1350 gives 1400,
                    // so the event sends -1 and RestoreIndex can return to the previous index.
                    int otherValue = _adaptiveValues[value] + _offsetValues[_offsetIndex];
                    if (otherValue > _comboVoltage.AdaptiveLimit)
                    {
                        _adaptiveOri = _adaptiveIndex;
                    }
                    if (SetProperty(ref _adaptiveIndex, i))
                    {
                        ValueChanged?.Invoke(this, otherValue > _comboVoltage.AdaptiveLimit ? -1 : _adaptiveIndex);
                    }
                }
            }
        }

        private int _offsetIndex;

        /// <summary>
        /// Mirrors AdaptiveIndex with the roles swapped: the new offset value is added to the
        /// current adaptive value, and the index before the change goes to _offsetOri.
        /// </summary>
        public int OffsetIndex
        {
            get { return _offsetIndex; }
            set
            {
                if (_isPerVcoreMode)
                {
                    return;
                }
                if (_offsetIndex != value)
                {
                    int i = value;
                    int otherValue = _offsetValues[value] + _adaptiveValues[_adaptiveIndex];
                    if (otherValue > _comboVoltage.AdaptiveLimit)
                    {
                        _offsetOri = _offsetIndex;
                    }
                    if (SetProperty(ref _offsetIndex, i))
                    {
                        ValueChanged?.Invoke(this, otherValue > _comboVoltage.AdaptiveLimit ? -1 : _offsetIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Undoes one pending over-limit change, adaptive first; a pending offset change waits for
        /// a later call. The restore goes through the setter, so it runs the limit check and raises
        /// ValueChanged again.
        /// </summary>
        public void RestoreIndex()
        {
            if (_adaptiveOri >= 0)
            {
                AdaptiveIndex = _adaptiveOri;
                _adaptiveOri = -1;
            }
            else if (_offsetOri >= 0)
            {
                OffsetIndex = _offsetOri;
                _offsetOri = -1;
            }
        }

        private int _overrideIndex;


        /// <summary>
        /// Has no limit check and no per-Vcore guard, so per-Vcore items change their value through
        /// this property and its commands.
        /// </summary>
        public int OverrideIndex
        {
            get { return _overrideIndex; }
            set
            {
                if (SetProperty(ref _overrideIndex, value))
                {
                    ValueChanged?.Invoke(this, _overrideIndex);
                }
            }
        }

        private bool _isOverride;

        /// <summary>
        /// Ignored in per-Vcore mode. After a real change, a mode equal to the object's reloads the
        /// selections from its stored values; a different mode resets the newly active selections
        /// to their range defaults. The index setters may raise ValueChanged for each selection
        /// before the final event with 1 for override or 0 for adaptive.
        /// </summary>
        public bool IsOverride
        {
            get { return _isOverride; }
            set
            {
                if (_isPerVcoreMode)
                {
                    return;
                }
                if (SetProperty(ref _isOverride, value))
                {
                    if (_isOverride == _comboVoltage.IsOverride)
                    {
                        if (_isOverride)
                        {
                            int property = _comboVoltage.GetValue(PropertyNameEnum.OverrideVoltage);
                            OverrideIndex = _overrideValues.IndexOf(property);
                        }
                        else
                        {
                            // Adaptive is set before offset, so its limit check uses the offset
                            // selection that is still in place.
                            int property = _comboVoltage.GetValue(PropertyNameEnum.AdaptiveVoltage);
                            AdaptiveIndex = _adaptiveValues.IndexOf(property);
                            property = _comboVoltage.GetValue(PropertyNameEnum.OffsetVoltage);
                            OffsetIndex = _offsetValues.IndexOf(property);
                        }
                    }
                    else
                    {
                        if (_isOverride)
                        {
                            OverrideIndex = _overrideValues.IndexOf(_overrideRange.DefaultValue);
                        }
                        else
                        {
                            AdaptiveIndex = _adaptiveValues.IndexOf(_adaptiveRange.DefaultValue);
                            OffsetIndex = _offsetValues.IndexOf(_offsetRange.DefaultValue);
                        }
                    }
                    ValueChanged?.Invoke(this, _isOverride ? 1 : 0);
                }
            }
        }

        /// <summary>
        /// Performs the same mode switch as the IsOverride setter, but writes the field directly
        /// and moves selections through SetVoltage. It therefore also works in per-Vcore mode and
        /// raises only PropertyChanged, with no limit check or ValueChanged.
        /// </summary>
        public void SetOverrideMode(bool isOverride)
        {
            if (_isOverride != isOverride)
            {
                _isOverride = isOverride;
                RaisePropertyChanged(nameof(IsOverride));
                // sync UI
                if (_isOverride == _comboVoltage.IsOverride)
                {
                    if (_isOverride)
                    {
                        int property = _comboVoltage.GetValue(PropertyNameEnum.OverrideVoltage);
                        SetVoltage(PropertyNameEnum.OverrideVoltage, property);
                    }
                    else
                    {
                        int property = _comboVoltage.GetValue(PropertyNameEnum.AdaptiveVoltage);
                        SetVoltage(PropertyNameEnum.AdaptiveVoltage, property);
                        property = _comboVoltage.GetValue(PropertyNameEnum.OffsetVoltage);
                        SetVoltage(PropertyNameEnum.OffsetVoltage, property);
                    }
                }
                else
                {
                    if (_isOverride)
                    {
                        SetVoltage(PropertyNameEnum.OverrideVoltage, _overrideRange.DefaultValue);
                    }
                    else
                    {
                        SetVoltage(PropertyNameEnum.AdaptiveVoltage, _adaptiveRange.DefaultValue);
                        SetVoltage(PropertyNameEnum.OffsetVoltage, _offsetRange.DefaultValue);
                    }
                }
            }
        }

        /// <summary>
        /// The object reloads its data first, then its mode goes through the IsOverride setter,
        /// which may already reload selections and raise ValueChanged. The direct field writes that
        /// follow set the active indexes again and notify only PropertyChanged, so the result also
        /// holds when the mode did not change and the setter did nothing.
        /// </summary>
        public void RestoreUI()
        {
            if (_isPerVcoreMode)
            {
                RestorePerVcoreUI();
                return;
            }
            _comboVoltage.RestoreData();

            IsOverride = _comboVoltage.IsOverride;
            if (IsOverride)
            {
                int property = _comboVoltage.GetValue(PropertyNameEnum.OverrideVoltage);
                _overrideIndex = _overrideValues.IndexOf(property);
                RaisePropertyChanged(nameof(OverrideIndex));
            }
            else
            {
                int property = _comboVoltage.GetValue(PropertyNameEnum.AdaptiveVoltage);
                _adaptiveIndex = _adaptiveValues.IndexOf(property);
                property = _comboVoltage.GetValue(PropertyNameEnum.OffsetVoltage);
                _offsetIndex = _offsetValues.IndexOf(property);
                RaisePropertyChanged(nameof(AdaptiveIndex));
                RaisePropertyChanged(nameof(OffsetIndex));
            }

        }

        /// <summary>
        /// The mode is written before any value, and only the active mode's values are sent; the
        /// other mode's selections stay in the view model. The object's own Apply runs last.
        /// </summary>
        public void Apply()
        {
            if (_isPerVcoreMode)
            {
                ApplyPerVcore();
                return;
            }

            _comboVoltage.IsOverride = _isOverride;
            if (_isOverride)
            {
                _comboVoltage.SetValue(PropertyNameEnum.OverrideVoltage, _overrideValues[_overrideIndex]);
            }
            else
            {
                _comboVoltage.SetValue(PropertyNameEnum.AdaptiveVoltage, _adaptiveValues[_adaptiveIndex]);
                _comboVoltage.SetValue(PropertyNameEnum.OffsetVoltage, _offsetValues[_offsetIndex]);
            }
            _comboVoltage.Apply();
        }

        private bool _isMonitorVisible;

        public bool IsMonitorVisible
        {
            get { return _isMonitorVisible; }
            set { SetProperty(ref _isMonitorVisible, value); }
        }

        private string _monitor = "";

        public string Monitor
        {
            get { return _monitor; }
            set { SetProperty(ref _monitor, value); }
        }

        #region override / per vcore mode

        /// <summary>
        /// The guards in the setters, Apply and RestoreUI read this field; the public setter only
        /// raises PropertyChanged and does not repeat the constructor's per-Vcore setup.
        /// </summary>
        private bool _isPerVcoreMode;

        public bool IsPerVcoreMode
        {
            get { return _isPerVcoreMode; }
            set { SetProperty(ref _isPerVcoreMode, value); }
        }

        public event EventHandler<bool> IsPerVcoreChanged;

        private bool _isPerVcore;

        /// <summary>
        /// Raises IsPerVcoreChanged only on an actual change; ApplyPerVcore reads the field to
        /// choose what to write.
        /// </summary>
        public bool IsPerVcore
        {
            get { return _isPerVcore; }
            set
            {
                if (SetProperty(ref _isPerVcore, value))
                {
                    IsPerVcoreChanged?.Invoke(this, _isPerVcore);
                }
            }
        }

        /// <summary>
        /// After the reload, the stored override value is selected when the object is in override
        /// mode, otherwise the override default; IsPerVcore then follows the object's mode.
        /// </summary>
        public void RestorePerVcoreUI()
        {
            _comboVoltage.RestoreData();
            if (_comboVoltage.IsOverride)
            {
                int property = _comboVoltage.GetValue(PropertyNameEnum.OverrideVoltage);
                SetVoltage(PropertyNameEnum.OverrideVoltage, property);
            }
            else
            {
                SetVoltage(PropertyNameEnum.OverrideVoltage, _overrideRange.DefaultValue);
            }
            IsPerVcore = !(_comboVoltage.IsOverride);

        }
        /// <summary>
        /// With IsPerVcore on, the object is written only while it is still in override: it is
        /// switched to adaptive with adaptive and offset both 0. With IsPerVcore off, override mode
        /// and the selected override value are always written. The object's Apply runs only when
        /// something was written.
        /// </summary>
        public void ApplyPerVcore()
        {
            bool hasChanged = false;
            // force CUP Core ... avoid adaptive mode when CPU offlines
            if (_isPerVcore)
            {
                if (_comboVoltage.IsOverride)
                {
                    _comboVoltage.IsOverride = false;
                    _comboVoltage.SetValue(PropertyNameEnum.AdaptiveVoltage, 0);
                    _comboVoltage.SetValue(PropertyNameEnum.OffsetVoltage, 0);
                    hasChanged = true;
                }
            }
            else
            {
                _comboVoltage.IsOverride = true;
                _comboVoltage.SetValue(PropertyNameEnum.OverrideVoltage, _overrideValues[_overrideIndex]);
                hasChanged = true;
            }
            if (hasChanged)
            {
                _comboVoltage.Apply();
            }
        }

        #endregion



        # region commands

        public DelegateCommand AdaptiveUpCommand { get; private set; }
        public DelegateCommand AdaptiveDownCommand { get; private set; }
        /// <summary>
        /// The step commands stop at the ends of their list and go through the setters, so the
        /// limit check, ValueChanged and the per-Vcore guard all apply; in per-Vcore mode the
        /// adaptive and offset commands change nothing.
        /// </summary>
        private void adaptiveDecrease()
        {
            if (_adaptiveIndex > 0)
            {
                AdaptiveIndex = _adaptiveIndex - 1;
            }
        }
        private void adaptiveIncrease()
        {
            if (_adaptiveIndex < (_adaptiveValues.Count - 1))
            {
                AdaptiveIndex = _adaptiveIndex + 1;
            }
        }

        public DelegateCommand OffsetUpCommand { get; private set; }
        public DelegateCommand OffsetDownCommand { get; private set; }
        private void offsetDecrease()
        {
            if (_offsetIndex > 0)
            {
                OffsetIndex = _offsetIndex - 1;
            }
        }
        private void offsetIncrease()
        {
            if (_offsetIndex < (_offsetValues.Count - 1))
            {
                OffsetIndex = _offsetIndex + 1;
            }
        }

        public DelegateCommand OverrideUpCommand { get; private set; }
        public DelegateCommand OverrideDownCommand { get; private set; }
        private void overrideDecrease()
        {
            if (_overrideIndex > 0)
            {
                OverrideIndex = _overrideIndex - 1;
            }
        }
        private void overrideIncrease()
        {
            if (_overrideIndex < (_overrideValues.Count - 1))
            {
                OverrideIndex = _overrideIndex + 1;
            }
        }
        #endregion

    }
}
