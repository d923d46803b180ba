/*
 * One row of voltage UI bound to an IVoltageCtrl, laid out as Normal (a single combo box), Target
 * (combo plus an Adaptive radio choosing between adaptive and override lists) or Offset (combo
 * hidden while overriding, with an Override radio). Construction reads the control's state, picks
 * the list and index, and writes the chosen string to VoltageUI or OffsetUI. Afterwards
 * SelectedIndex and IsChecked write back to the control's UI fields and raise VoltageChanged.
 * UpdateUI pulls indexes from the control, optionally its defaults, and UiToCtrl pushes the
 * override flag and the selection. Optional monitoring mirrors the control's MonitorChanged.
 */
using Prism.Mvvm;
using System;
using System.Collections.ObjectModel;
using W999Lib.Hardware;
using Z590Lib.Hardware;

namespace W999Lib.ViewModels.Mains
{
    internal class VoltageItemVM : BindableBase
    {
        public enum VoltageType { Normal, Target, Offset }

        #region Event
        /// <summary>
        /// Raised with the current selected index after a selection change or any radio assignment.
        /// </summary>
        public event EventHandler<int> VoltageChanged;
        public IVoltageCtrl VolCtrl { get; private set; }
        public VoltageType VolType { get; private set; }
        #endregion

        #region Construct
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="control">Voltage control source.</param>
        /// <param name="type">Voltage type.</param>
        /// <param name="supportMonitor">Support monitor voltage.</param>
        public VoltageItemVM(IVoltageCtrl control, VoltageType type, bool supportMonitor)
        {
            VolCtrl = control;
            VolType = type;
            IsMonitorVisible = supportMonitor;
            // Monitoring starts at construction and Monitor is seeded with the current reading
            // before subscribing; IsMonitor can stop it later.
            if (supportMonitor)
            {
                control.IsMonitoring = true;
                Monitor = control.Monitor;
                control.MonitorChanged += monitorChangedHandler;
            }
            // The init methods assign _selectedIndex and _isChecked directly, so no VoltageChanged
            // is raised and no setter logic runs while building.
            initialUI();
        }

        private void initialUI()
        {
            switch (VolType)
            {
                case VoltageType.Target:
                    initialTarget();
                    break;
                case VoltageType.Offset:
                    initialOffset();
                    break;
                default:
                    initialNormal();
                    break;
            }
        }

        #endregion

        #region Normal
        private void initialNormal()
        {
            // Name, GroupName and RadioName have no change notification, so bindings only see the
            // values set during construction.
            Name = VolCtrl.Name;
            IsNameVisible = true;
            VoltageItems = new ObservableCollection<string>(VolCtrl.GetItems(ControlMode.Default));
            IsItemsVisible = true;
            // Used directly as an index below, so it must lie within VoltageItems; a negative or
            // too-large value throws ArgumentOutOfRangeException.
            _selectedIndex = VolCtrl.GetItemsIndex(ControlMode.Default);
            VolCtrl.VoltageUI = VoltageItems[_selectedIndex];
        }
        #endregion

        #region Properties
        public string Name { get; private set; }
        private bool _isNameVisible;
        public bool IsNameVisible
        {
            get { return _isNameVisible; }
            set { SetProperty(ref _isNameVisible, value); }
        }

        /// <summary>
        /// Update value (binding to UI).
        /// </summary>
        public void UpdateUI(bool isDefault = false)
        {
            // With isDefault true the control returns the index of its default item instead of the
            // current one.
            switch (VolType)
            {
                case VoltageType.Normal:
                    SelectedIndex = VolCtrl.GetItemsIndex(ControlMode.Default, isDefault);//true:"default item"
                    break;
                case VoltageType.Target:
                    // IsChecked is assigned before the index so its setter first swaps the list
                    // and mode; isDefault true forces the Adaptive radio on. For example,
                    // UpdateUI(true) checks Adaptive, updateCombo loads the adaptive list, then
                    // SelectedIndex takes the adaptive default and raises VoltageChanged again
                    // only if that index differs.
                    IsChecked = (isDefault) ? true : !VolCtrl.IsOverrideUI;
                    SelectedIndex = VolCtrl.GetItemsIndex(
                        (IsChecked) ? ControlMode.AdaptiveTarget : ControlMode.OverrideTarget, isDefault);
                    break;
                case VoltageType.Offset:
                    // The Offset radio is labelled Override, so it is checked while the control's
                    // override UI flag is set.
                    IsChecked = VolCtrl.IsOverrideUI;
                    SelectedIndex = VolCtrl.GetItemsIndex(ControlMode.AdaptiveOffset, isDefault);
                    break;
            }
        }

        /// <summary>
        /// Reads VoltageItems[_selectedIndex], so the index must be valid in whichever list is
        /// currently active; Offset rows write OffsetUI, the others VoltageUI.
        /// </summary>
        private void updateVoltageUI()
        {
            switch (VolType)
            {
                case VoltageType.Normal:
                    VolCtrl.VoltageUI = VoltageItems[_selectedIndex];
                    break;
                case VoltageType.Target:
                    VolCtrl.VoltageUI = VoltageItems[_selectedIndex];
                    break;
                case VoltageType.Offset:
                    VolCtrl.OffsetUI = VoltageItems[_selectedIndex];
                    break;
            }
        }

        /// <summary>
        /// Update value (binding to control).
        /// </summary>
        public void UiToCtrl()
        {
            // Target's radio means Adaptive, so the override flag is its inverse; the Offset radio
            // state is not written here.
            if (VolType == VoltageType.Target)
            {
                VolCtrl.IsOverrideUI = !_isChecked;
            }
            updateVoltageUI();
        }

        #region Monitor
        private string _monitor = null;
        public string Monitor
        {
            get { return _monitor; }
            set { SetProperty(ref _monitor, value); }
        }

        private void monitorChangedHandler(object sender, string e)
        {
            Monitor = e;
        }

        private bool _isMonitorVisible;
        public bool IsMonitorVisible
        {
            get { return _isMonitorVisible; }
            set { SetProperty(ref _isMonitorVisible, value); }
        }

        /// <summary>
        /// Start/Stop monitor.
        /// </summary>
        public bool IsMonitor
        {
            // Passes straight through to the control with no change notification of its own.
            get { return VolCtrl.IsMonitoring; }
            set { VolCtrl.IsMonitoring = value; }
        }
        #endregion

        #region ComboBox
        public ObservableCollection<string> VoltageItems { get; private set; }
        private int _selectedIndex;
        /// <summary>
        /// The combo box's own index; updates reach the control before VoltageChanged fires, so
        /// handlers see the control already updated.
        /// </summary>
        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                //change only when index is valid.
                if (value < 0) return;
                // Negative values such as -1, which a WPF combo box reports when nothing is
                // selected, return early so VoltageItems is never indexed with -1.
                if (_selectedIndex != value)
                {
                    SetProperty(ref _selectedIndex, value);
                    updateVoltageUI();
                    VoltageChanged?.Invoke(this, _selectedIndex);
                }
            }
        }
        private bool _isItemsVisible;
        public bool IsItemsVisible
        {
            get { return _isItemsVisible; }
            set { SetProperty(ref _isItemsVisible, value); }
        }
        #endregion

        #region Radio
        public string GroupName { get; private set; }
        public string RadioName { get; private set; }
        public bool IsRadioVisible { get; private set; } = false;
        /// <summary>
        /// Unlike SelectedIndex, the setter runs updateCombo and raises VoltageChanged on every
        /// assignment, even when the value is unchanged.
        /// </summary>
        bool _isChecked = false;
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                SetProperty(ref _isChecked, value);
                updateCombo();
                VoltageChanged?.Invoke(this, _selectedIndex);
            }
        }
        #endregion
        #endregion

        #region Target
        /// <summary>
        /// Built once in initialTarget and swapped into VoltageItems by updateCombo; both stay null
        /// for Normal and Offset rows.
        /// </summary>
        ObservableCollection<string> _targetAdaptiveItems;
        ObservableCollection<string> _targetOverrideItems;

        private void initialTarget()
        {
            Name = VolCtrl.Name + " Target Voltage";
            IsNameVisible = true;
            _targetAdaptiveItems = new ObservableCollection<string>(
                VolCtrl.GetItems(ControlMode.AdaptiveTarget));
            _targetOverrideItems = new ObservableCollection<string>(
                VolCtrl.GetItems(ControlMode.OverrideTarget));
            // The starting list follows the control's own IsOverride, and IsOverrideUI is then
            // aligned with it so UI and control start in agreement.
            VoltageItems = (VolCtrl.IsOverride) ? _targetOverrideItems : _targetAdaptiveItems;
            IsItemsVisible = true;
            ControlMode mode = (VolCtrl.IsOverride) ? ControlMode.OverrideTarget : ControlMode.AdaptiveTarget;
            _selectedIndex = VolCtrl.GetItemsIndex(mode);
            GroupName = VolCtrl.Name;
            RadioName = "Adaptive";
            IsRadioVisible = true;
            // Adaptive is checked exactly when the control is not overriding.
            _isChecked = !VolCtrl.IsOverride;
            VolCtrl.IsOverrideUI = VolCtrl.IsOverride;
            VolCtrl.VoltageUI = VoltageItems[_selectedIndex];
        }
        #endregion

        #region Offset
        private void initialOffset()
        {
            Name = VolCtrl.Name + " Offset Voltage";
            // While the control overrides, the offset name and combo are hidden and the index
            // comes from the default item.
            IsNameVisible = !VolCtrl.IsOverride;
            VoltageItems = new ObservableCollection<string>(VolCtrl.GetItems(ControlMode.AdaptiveOffset));
            IsItemsVisible = !VolCtrl.IsOverride;
            _selectedIndex = (VolCtrl.IsOverride) ?
                VolCtrl.GetItemsIndex(ControlMode.AdaptiveOffset, true) :
                VolCtrl.GetItemsIndex(ControlMode.AdaptiveOffset);
            // The Override radio is only offered when the control's mode is Default; otherwise
            // GroupName and RadioName stay null and IsRadioVisible stays false.
            if (VolCtrl.ControlMode == ControlMode.Default)
            {
                GroupName = VolCtrl.Name;
                RadioName = "Override";
                IsRadioVisible = true;
                _isChecked = VolCtrl.IsOverride;
            }
            // OffsetUI is written even when the combo is hidden, which then gives it the default
            // item.
            VolCtrl.OffsetUI = VoltageItems[_selectedIndex];
        }
        #endregion

        /// <summary>
        /// Enable/Disable combobox when radio was checked/unchecked.
        /// </summary>
        private void updateCombo()
        {
            switch (VolType)
            {
                case VoltageType.Target:
                    // Checking Adaptive clears the override UI flag and selects the adaptive list;
                    // unchecking does the reverse.
                    VolCtrl.IsOverrideUI = !IsChecked;
                    VoltageItems = (IsChecked) ? _targetAdaptiveItems : _targetOverrideItems;
                    RaisePropertyChanged("VoltageItems");
                    ControlMode mode = (IsChecked) ? ControlMode.AdaptiveTarget : ControlMode.OverrideTarget;
                    // True when the radio now points to the other mode than the control's
                    // IsOverride. For example, with the control overriding, checking Adaptive asks
                    // for the adaptive default, since the control has no current adaptive value.
                    bool isDefault = (IsChecked && VolCtrl.IsOverride) ||
                        (!IsChecked && !VolCtrl.IsOverride);
                    int index = VolCtrl.GetItemsIndex(mode, isDefault);
                    // A negative index leaves the previous _selectedIndex in place while the list
                    // has already been swapped.
                    if (index >= 0)
                    {
                        // Set through the field with a manual notification so the SelectedIndex
                        // setter's VoltageChanged is skipped; the IsChecked setter raises it once
                        // afterwards.
                        _selectedIndex = index;
                        RaisePropertyChanged("SelectedIndex");
                        updateVoltageUI();
                    }
                    break;
                case VoltageType.Offset:
                    IsNameVisible = !IsChecked;
                    IsItemsVisible = !IsChecked;
                    // Only a visible combo gets a new index; a checked Override radio leaves the
                    // selection and OffsetUI as they were.
                    if (IsItemsVisible)
                    {
                        bool isAdaptiveOffsetChecked = VolCtrl.IsOverride;
                        // Goes through the setter, so a changed index also updates OffsetUI and
                        // raises VoltageChanged before the IsChecked setter raises it again.
                        SelectedIndex = VolCtrl.GetItemsIndex(ControlMode.AdaptiveOffset, isAdaptiveOffsetChecked);
                    }
                    break;
            }
        }
    }
}
