/*
 * Presents one voltage setting of an IVoltageCtrl as a selectable list in one of three forms: a
 * plain list, a target voltage with an Adaptive/Override radio choice, or an offset voltage with
 * an Override radio that hides the list when checked. Construction fills the list and index from
 * the control and writes the chosen text into the control's UI fields. Later selections and radio
 * changes update those fields, reapply visibility and raise VoltageChanged with the index, or -1
 * when the control rejects the value. UiToCtrl writes the current UI state into the control again,
 * and RestoreIndex returns to the previous selection.
 */
using Prism.Mvvm;
using System;
using System.Collections.ObjectModel;
using Z490Lib.Hardware;
using Z590Lib.Hardware;

namespace Z490Lib.ViewModels.Mains
{
    public class VoltageItemVM : BindableBase
    {
        /// <summary>
        /// Selects which list, radio and control field an item uses.
        /// </summary>
        public enum VoltageType
        {
            Normal,
            Target,
            Offset
        }
        /// <summary>
        /// Target keeps both lists so the radio can swap between them without rebuilding.
        /// </summary>
        private ObservableCollection<string> _targetAdaptiveItems, _targetOverrideItems;
        private bool _isNameVisible; private string _monitor; private bool _isMonitorVisible;
        private int _oriIndex, _selectedIndex; private bool _isItemsVisible;
        private bool _isChecked;
        /// <summary>
        /// Carries the selected index, or -1 when the control reports the chosen value as
        /// incorrect.
        /// </summary>
        public event EventHandler<int> VoltageChanged;
        public IVoltageCtrl VolCtrl { get; private set; }
        public VoltageType VolType { get; private set; }

        public VoltageItemVM(IVoltageCtrl control, VoltageType type, bool supportMonitor)
        {
            VolCtrl = control; VolType = type;
            IsMonitorVisible = supportMonitor;
            // Monitoring is switched on and its updates are mirrored into Monitor only when
            // requested.
            if (supportMonitor) 
            { 
                control.IsMonitoring = true; Monitor = control.Monitor;
                control.MonitorChanged += monitorChangedHandler;
            }
            initialUI();
        }

        private void initialUI()
        {
            switch (VolType)
            {
                case VoltageType.Target: initialTarget(); break;
                case VoltageType.Offset: initialOffset(); break;
                default: initialNormal(); break;
            }
        }

        private void initialNormal()
        {
            Name = VolCtrl.Name; IsNameVisible = true;
            VoltageItems = new ObservableCollection<string>(VolCtrl.GetItems(ControlMode.Default));
            IsItemsVisible = true;
            _selectedIndex = VolCtrl.GetItemsIndex(ControlMode.Default, false);
            // GetItemsIndex must return a valid index for the list, since it is used directly.
            VolCtrl.VoltageUI = VoltageItems[_selectedIndex];
        }

        /// <summary>
        /// With isDefault the control's default index is selected; a target item is also reset to
        /// Adaptive.
        /// </summary>
        public void UpdateUI(bool isDefault = false)
        {
            switch (VolType)
            {
                case VoltageType.Normal: SelectedIndex = VolCtrl.GetItemsIndex(ControlMode.Default, isDefault); break;
                case VoltageType.Target:
                    IsChecked = isDefault || !VolCtrl.IsOverride;
                    SelectedIndex = VolCtrl.GetItemsIndex(IsChecked ? ControlMode.AdaptiveTarget : ControlMode.OverrideTarget, isDefault);
                    break;
                case VoltageType.Offset:
                    IsChecked = VolCtrl.IsOverride;
                    SelectedIndex = VolCtrl.GetItemsIndex(ControlMode.AdaptiveOffset, isDefault);
                    break;
            }
        }

        private void updateVoltageUI()
        {
            switch (VolType)
            {
                case VoltageType.Normal: VolCtrl.VoltageUI = VoltageItems[_selectedIndex]; break;
                case VoltageType.Target: VolCtrl.VoltageUI = VoltageItems[_selectedIndex]; break;
                case VoltageType.Offset: VolCtrl.OffsetUI = VoltageItems[_selectedIndex]; break;
            }
        }
        /// <summary>
        /// For a target item, an unchecked Adaptive radio means override.
        /// </summary>
        public void UiToCtrl()
        {
            if (VolType == VoltageType.Target) { VolCtrl.IsOverrideUI = !_isChecked; }
            updateVoltageUI();
        }
        private void monitorChangedHandler(object sender, string e)
        { Monitor = e; }

        public bool IsMonitor
        {
            get => VolCtrl.IsMonitoring;
            set => VolCtrl.IsMonitoring = value;
        }

        /// <summary>
        /// The list shown follows the control's current override state; the Adaptive radio starts
        /// checked when the control is not overriding.
        /// </summary>
        private void initialTarget()
        {
            Name = VolCtrl.Name + " Target Voltage"; IsNameVisible = true;
            _targetAdaptiveItems = new ObservableCollection<string>(VolCtrl.GetItems(ControlMode.AdaptiveTarget));
            _targetOverrideItems = new ObservableCollection<string>(VolCtrl.GetItems(ControlMode.OverrideTarget));
            VoltageItems = VolCtrl.IsOverride ? _targetOverrideItems : _targetAdaptiveItems;
            IsItemsVisible = true;
            ControlMode mode = VolCtrl.IsOverride ? ControlMode.OverrideTarget : ControlMode.AdaptiveTarget;
            _selectedIndex = VolCtrl.GetItemsIndex(mode, false);
            GroupName = VolCtrl.Name; RadioName = "Adaptive"; IsRadioVisible = true;
            // Set through the field so no VoltageChanged is raised during construction.
            _isChecked = !VolCtrl.IsOverride;
            VolCtrl.IsOverrideUI = VolCtrl.IsOverride;
            VolCtrl.VoltageUI = VoltageItems[_selectedIndex];
        }

        /// <summary>
        /// Under override, the name and list are hidden and the default offset index is selected.
        /// </summary>
        private void initialOffset()
        {
            Name = VolCtrl.Name + " Offset Voltage";
            IsNameVisible = !VolCtrl.IsOverride;
            VoltageItems = new ObservableCollection<string>(VolCtrl.GetItems(ControlMode.AdaptiveOffset));
            IsItemsVisible = !VolCtrl.IsOverride;
            _selectedIndex = VolCtrl.IsOverride ?
                VolCtrl.GetItemsIndex(ControlMode.AdaptiveOffset, true) :
                VolCtrl.GetItemsIndex(ControlMode.AdaptiveOffset, false);
            // The Override radio is offered only when the control is in Default mode.
            if (VolCtrl.ControlMode == ControlMode.Default)
            {
                GroupName = VolCtrl.Name; RadioName = "Override"; IsRadioVisible = true;
                _isChecked = VolCtrl.IsOverride;
            }
            VolCtrl.OffsetUI = VoltageItems[_selectedIndex];
        }

        private void updateCombo()
        {
            switch (VolType)
            {
                case VoltageType.Target:
                    VolCtrl.IsOverrideUI = !IsChecked;
                    VoltageItems = IsChecked ? _targetAdaptiveItems : _targetOverrideItems;
                    RaisePropertyChanged("VoltageItems");
                    ControlMode mode = IsChecked ? ControlMode.AdaptiveTarget : ControlMode.OverrideTarget;
                    // Switching to the mode the control is not currently in selects that mode's
                    // default. For example, an overriding control with Adaptive checked gives
                    // isDefault true.
                    bool isDefault = (IsChecked && VolCtrl.IsOverride) || (!IsChecked && !VolCtrl.IsOverride);
                    SelectedIndex = VolCtrl.GetItemsIndex(mode, isDefault);
                    break;
                case VoltageType.Offset:
                    // Checking Override hides the offset list, and the index is refreshed only
                    // while it is visible.
                    IsNameVisible = !IsChecked;
                    IsItemsVisible = !IsChecked;
                    if (IsItemsVisible)
                    {
                        isDefault = VolCtrl.IsOverride;
                        SelectedIndex = VolCtrl.GetItemsIndex(ControlMode.AdaptiveOffset, isDefault);
                    }
                    break;
            }
        }
        /// <summary>
        /// Normal items are never reported as incorrect.
        /// </summary>
        private bool isVoltageIncorrect(int index)
        {
            bool ret = false;
            switch (VolType)
            {
                case VoltageType.Target:
                    ret = VolCtrl.IsVoltageIncorrect(IsChecked ? ControlMode.AdaptiveTarget : ControlMode.OverrideTarget, VoltageItems[index]);
                    break;
                case VoltageType.Offset:
                    ret = VolCtrl.IsVoltageIncorrect(ControlMode.AdaptiveOffset, VoltageItems[index]);
                    break;
                case VoltageType.Normal:
                    break;
            }
            return ret;
        }
        public void RestoreIndex() { SelectedIndex = _oriIndex; }
        public string Name { get; private set; }
        public bool IsNameVisible
        {
            get => _isNameVisible;
            set => SetProperty(ref _isNameVisible, value);
        }
        public string Monitor
        {
            get => _monitor;
            set => SetProperty(ref _monitor, value);
        }
        public bool IsMonitorVisible
        {
            get => _isMonitorVisible;
            set => SetProperty(ref _isMonitorVisible, value);
        }
        public ObservableCollection<string> VoltageItems { get; private set; }
        /// <summary>
        /// The prior index is kept for RestoreIndex before the new one is stored and pushed to the
        /// control.
        /// </summary>
        public int SelectedIndex
        {
            get => _selectedIndex;
            set
            {
                // A negative index is neither stored, pushed to the control nor announced.
                if (value < 0) { return; }
                _oriIndex = _selectedIndex; SetProperty(ref _selectedIndex, value);
                updateVoltageUI();
                if (isVoltageIncorrect(value)) { VoltageChanged?.Invoke(this, -1); }
                else { VoltageChanged?.Invoke(this, _selectedIndex); }
            }
        }
        public bool IsItemsVisible
        {
            get => _isItemsVisible;
            set => SetProperty(ref _isItemsVisible, value);
        }
        public string GroupName { get; private set; }
        public string RadioName { get; private set; }
        public bool IsRadioVisible { get; private set; }
        /// <summary>
        /// Rebuilds the list and index for the new radio state, then reports the current index,
        /// even if the value did not change.
        /// </summary>
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                SetProperty(ref _isChecked, value); updateCombo();
                VoltageChanged?.Invoke(this, _selectedIndex);
            }
        }
    }
}
