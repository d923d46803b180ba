/*
 * Presents one voltage control as a bindable item: a name, an optional live monitor reading, and
 * voltage choices. The Override type switches between an offset list and an override-target list
 * by mode; every other type shows one list. A chosen index pushes its string to the control's
 * VoltageUI and raises VoltageChanged. UpdateUI reloads the selection from the control, UiToCtrl
 * pushes the current UI state, and RestoreIndex returns to the index held before the last change.
 */
using Prism.Mvvm;
using System;
using System.Collections.ObjectModel;
using Z590Lib.Hardware;

namespace X570Lib.ViewModels.Mains
{
    public class Voltage2ItemVM : BindableBase
    {
        public enum VoltageType
        {
            Normal,
            Target,
            Offset,
            Override
        }

        /// <summary>
        /// Raised only from the SelectedIndex setter, and only for non-negative indexes; the
        /// argument is the new index.
        /// </summary>
        public event EventHandler<int> VoltageChanged;

        public IVoltageCtrl VolCtrl { get; private set; }
        public VoltageType VolType { get; private set; }
        public Voltage2ItemVM(IVoltageCtrl control, VoltageType type, bool supportMonitor)
        {
            this.VolCtrl = control;
            this.VolType = type;
            IsMonitorVisible = supportMonitor;
            // Monitoring is switched on only when supported. The current reading is copied once,
            // and MonitorChanged keeps it up to date.
            if (supportMonitor)
            {
                control.IsMonitoring = true;
                this.Monitor = control.Monitor;
                control.MonitorChanged += monitorChangedHandler;
            }
            initialUI();
        }

        private void initialUI()
        {
            // Normal, Target and Offset all get the single-list layout.
            if (VolType == VoltageType.Override)
            {
                initialOverride();
                return;
            }
            initialNormal();
        }

        private void initialNormal()
        {
            this.Name = VolCtrl.Name;
            this.IsNameVisible = true;
            this.VoltageItems = new ObservableCollection<string>(VolCtrl.GetItems(ControlMode.Default));
            this.IsItemsVisible = true;
            // Writing the field directly raises no VoltageChanged during construction. A negative
            // index is kept but, as in the setter, is not pushed to the control.
            _selectedIndex = VolCtrl.GetItemsIndex(ControlMode.Default, false);

            if (_selectedIndex >= 0)
                VolCtrl.VoltageUI = VoltageItems[_selectedIndex];
        }

        /// <summary>
        /// Goes through the setters, so it pushes VoltageUI and raises VoltageChanged. For
        /// Override, a mode change in VolMode first loads an index with isDefault false, and the
        /// isDefault lookup then overwrites it. Target and Offset are ignored.
        /// </summary>
        public void UpdateUI(bool isDefault = false)
        {
            switch (VolType)
            {
                case VoltageType.Normal:
                    SelectedIndex = VolCtrl.GetItemsIndex(ControlMode.Default, isDefault);
                    break;
                case VoltageType.Override:
                    VolMode = VolCtrl.IsOverride ? 1 : 0;
                    SelectedIndex = VolCtrl.GetItemsIndex(VolCtrl.IsOverride ? ControlMode.OverrideTarget : ControlMode.AdaptiveOffset, isDefault);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// _selectedIndex must be valid for the list in use. Override mode 0 reads VoltageItems and
        /// mode 1 reads Voltage1Items; Target and Offset push nothing.
        /// </summary>
        private void updateVoltageUI()
        {
            switch(VolType)
            {
                case VoltageType.Normal:
                    VolCtrl.VoltageUI = VoltageItems[_selectedIndex];
                    break;
                case VoltageType.Override:
                    VolCtrl.VoltageUI = _volMode == 0 ? VoltageItems[_selectedIndex] : Voltage1Items[_selectedIndex];
                    break;
                default:
                    break;
            }
        }

        public void UiToCtrl()
        {
            if (VolType == VoltageType.Override)
            {
                // The override flag is written before the value so that VoltageUI matches the
                // mode.
                VolCtrl.IsOverrideUI = _volMode == 1;
            }

            updateVoltageUI();
        }

        private void monitorChangedHandler(object sender, string e)
        {
            Monitor = e;            
        }

        public bool IsMonitor
        {
            get { return VolCtrl.IsMonitoring; }
            set { VolCtrl.IsMonitoring = value; }
        }


        private bool _isNameVisible;
        public string Name { get; private set;}
        public bool IsNameVisible
        {
            get { return _isNameVisible; }
            set { SetProperty(ref _isNameVisible, value); }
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

        public ObservableCollection<string> VoltageItems { get; private set; }
        public ObservableCollection<string> Voltage1Items { get; private set; }
        /// <summary>
        /// The previous index is saved on every set, even an unchanged one. RestoreIndex saves the
        /// current index too, so going from 2 to 5 and restoring gives 2, and restoring again gives
        /// 5.
        /// </summary>
        private int _oriIndex;
        private int _selectedIndex;
        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                _oriIndex = _selectedIndex;
                SetProperty(ref _selectedIndex, value);
                // A negative index is stored and notified, but not pushed to the control and not
                // reported through VoltageChanged.
                if (value < 0)
                {
                    return;
                }

                updateVoltageUI();

                VoltageChanged?.Invoke(this, _selectedIndex);
            }
        }

        public void RestoreIndex()
        {
            SelectedIndex = _oriIndex;
        }

        private bool _isItemsVisible;
        public bool IsItemsVisible
        {
            get { return _isItemsVisible; }
            set { SetProperty(ref _isItemsVisible, value); }
        }

        /// <summary>
        /// Radio labels are set only by initialOverride, once during construction, and raise no
        /// change notification.
        /// </summary>
        public string GroupName { get; private set; }
        public string RadioName { get; private set; }
        public bool IsRadioVisible { get; private set; }
        public string Radio1Name { get; private set; }
        public bool IsRadio2Visible { get; private set; }        

        private int _volMode;
        public int VolMode
        {
            get { return _volMode; }
            set
            {
                // -1 is ignored. A real change in mode shows the offset list for 0 and hides it
                // for 1, updates IsOverrideUI, and then reloads the index for the matching mode.
                // That reload pushes VoltageUI and raises VoltageChanged.
                if (value == -1)
                {
                    return;
                }
                if (_volMode != value)
                {
                    SetProperty(ref _volMode, value);

                    IsItemsVisible = _volMode == 0;
                    VolCtrl.IsOverrideUI = _volMode == 1;
                    ControlMode controlMode = _isItemsVisible ? ControlMode.AdaptiveOffset : ControlMode.OverrideTarget;
                    SelectedIndex = VolCtrl.GetItemsIndex(controlMode, false);
                }
            }
        }

        private void initialOverride()
        {
            this.Name = VolCtrl.Name;
            this.IsNameVisible = true;

            VoltageItems = new ObservableCollection<string>(VolCtrl.GetItems(ControlMode.AdaptiveOffset));
            Voltage1Items = new ObservableCollection<string>(VolCtrl.GetItems(ControlMode.OverrideTarget));
            IsItemsVisible = !VolCtrl.IsOverride;
            ControlMode controlMode = VolCtrl.IsOverride ? ControlMode.OverrideTarget : ControlMode.AdaptiveOffset;
            // Fields are written directly so that construction does not trigger the setters'
            // pushes and events. The UI override flag mirrors the control's stored IsOverride.
            _selectedIndex = VolCtrl.GetItemsIndex(controlMode, false);

            GroupName = VolCtrl.Name;
            RadioName = "Override";
            Radio1Name = "Offset";
            IsRadio2Visible = true;
            _volMode = VolCtrl.IsOverride ? 1 : 0;
            VolCtrl.IsOverrideUI = VolCtrl.IsOverride;
            if (_selectedIndex >= 0)
                VolCtrl.VoltageUI = _volMode == 0 ? VoltageItems[_selectedIndex] : Voltage1Items[_selectedIndex];
        }
    }
}
