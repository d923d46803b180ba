/*
 * Presents one voltage setting of an IVoltageCtrl as a name, an optional live reading, a list of
 * choices and, for Target and Offset rows, a radio button. The constructor builds the row for its
 * VoltageType and pushes the selected string into the controller's VoltageUI or OffsetUI. Later
 * selections go through SelectedIndex, which writes the same fields and raises VoltageChanged with
 * the index or -1. Radio changes go through IsChecked and updateCombo, which for Target swap
 * between adaptive and override lists. UpdateUI reloads from the controller, UiToCtrl pushes the
 * current state back, and IsPerCoreVcore locks the radio.
 */
using System.Collections.ObjectModel;
using Prism.Mvvm;
using System;
using Z590Lib.Hardware;

namespace Z590Lib.ViewModels.Mains
{
	public class VoltageItemVM : BindableBase
	{
		public IVoltageCtrl VolCtrl { get; private set; }
		public VoltageType VolType { get; private set; }
		public event EventHandler<int> VoltageChanged;

		private ObservableCollection<string> _targetAdaptiveItems;
		private ObservableCollection<string> _targetOverrideItems;

		private bool _isNameVisible;
		private string _monitor;
		private bool _isMonitorVisible;
		private int _oriIndex;
		private int _selectedIndex;
		private bool _isItemsVisible;
		private bool _isChecked;
		private bool _isPerCoreVcore;
		private bool _isPerCoreBoxVisible;
		private bool _isPerCoreBoxCheck = true;
		private bool _isRadioEnable = true;
		private bool _isComboBoxEnable = true;

		public VoltageItemVM(IVoltageCtrl control, VoltageType type, bool supportMonitor)
		{
			VolCtrl = control;
			VolType = type;
			IsMonitorVisible = supportMonitor;
			if (supportMonitor)
			{
				// Monitoring is turned on and the current reading copied before subscribing, so
				// Monitor has a value before the first change arrives.
				control.IsMonitoring = true;
				Monitor = control.Monitor;
				control.MonitorChanged += monitorChangedHandler;
			}
			initialUI();
		}

		private void initialUI()
		{
			// VolType picks the layout; any value other than Target or Offset is laid out as
			// Normal.
			switch (VolType)
			{
				case VoltageType.Normal:
				default:
					initialNormal();
					break;
				case VoltageType.Target:
					initialTarget();
					break;
				case VoltageType.Offset:
					initialOffset();
					break;
			}
		}

		private void initialNormal()
		{
			Name = VolCtrl.Name;
			IsNameVisible = true;
			VoltageItems = new ObservableCollection<string>(VolCtrl.GetItems(ControlMode.Default));
			IsItemsVisible = true;
			// The field is written directly so construction raises no VoltageChanged. The
			// controller's index must lie inside VoltageItems for the next line.
			_selectedIndex = VolCtrl.GetItemsIndex(ControlMode.Default);

			VolCtrl.VoltageUI = VoltageItems[_selectedIndex];
		}

		public void UpdateUI(bool isDefault = false)
		{
			switch (VolType)
			{
				case VoltageType.Normal:
					// isDefault is handed to GetItemsIndex for every type; for Target it also
					// forces the Adaptive radio.
					SelectedIndex = VolCtrl.GetItemsIndex(ControlMode.Default, isDefault);
					break;
				case VoltageType.Target:
					// Setting IsChecked runs updateCombo and raises VoltageChanged before
					// SelectedIndex is set.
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
				case VoltageType.Target:
				case VoltageType.Normal:
					VolCtrl.VoltageUI = VoltageItems[_selectedIndex];
					break;
				case VoltageType.Offset:
					VolCtrl.OffsetUI = VoltageItems[_selectedIndex];
					break;
				default:
					break;
			}
		}

		public void UiToCtrl()
		{
			if (VolType == VoltageType.Target)
			{
				// For Target the radio means Adaptive, so override is its inverse. Other types
				// leave IsOverrideUI untouched.
				VolCtrl.IsOverrideUI = !_isChecked;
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

		private void initialTarget()
		{
			Name = VolCtrl.Name + " Target Voltage";
			IsNameVisible = true;
			_targetAdaptiveItems = new ObservableCollection<string>(VolCtrl.GetItems(ControlMode.AdaptiveTarget));
			_targetOverrideItems = new ObservableCollection<string>(VolCtrl.GetItems(ControlMode.OverrideTarget));
			// Both target lists are built once, so toggling the radio swaps between them without
			// asking the controller again.
			VoltageItems = VolCtrl.IsOverride ? _targetOverrideItems : _targetAdaptiveItems;
			IsItemsVisible = true;
			ControlMode mode = VolCtrl.IsOverride ? ControlMode.OverrideTarget : ControlMode.AdaptiveTarget;
			_selectedIndex = VolCtrl.GetItemsIndex(mode);
			GroupName = VolCtrl.Name;
			RadioName = "Adaptive";
			IsRadioVisible = true;
			// Written through the field, not the property, so updateCombo and VoltageChanged do
			// not run during construction.
			_isChecked = !VolCtrl.IsOverride;
			VolCtrl.IsOverrideUI = VolCtrl.IsOverride;
			VolCtrl.VoltageUI = VoltageItems[_selectedIndex];
		}

		private void initialOffset()
		{
			Name = VolCtrl.Name + " Offset Voltage";
			// While override is active the offset name and list are hidden, and the index comes
			// from GetItemsIndex with true as its second argument.
			IsNameVisible = !VolCtrl.IsOverride;
			VoltageItems = new ObservableCollection<string>(VolCtrl.GetItems(ControlMode.AdaptiveOffset));
			IsItemsVisible = !VolCtrl.IsOverride;
			_selectedIndex = VolCtrl.IsOverride
				? VolCtrl.GetItemsIndex(ControlMode.AdaptiveOffset, true)
				: VolCtrl.GetItemsIndex(ControlMode.AdaptiveOffset);

			// The Override radio is shown only when the controller is in ControlMode.Default;
			// otherwise IsRadioVisible stays false.
			if (VolCtrl.ControlMode == ControlMode.Default)
			{
				GroupName = VolCtrl.Name;
				RadioName = "Override";
				IsRadioVisible = true;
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
					// True when the radio now disagrees with the controller's stored IsOverride.
					// For example, stored override with Adaptive checked gives true. The flag goes
					// in the slot where UpdateUI passes isDefault.
					bool target = IsChecked && VolCtrl.IsOverride || !IsChecked && !VolCtrl.IsOverride;
					SelectedIndex = VolCtrl.GetItemsIndex(mode, target);
					break;
				case VoltageType.Offset:
					IsNameVisible = !IsChecked;
					IsItemsVisible = !IsChecked;
					// Checking Override hides the offset list, so the index is refreshed only when
					// the list is shown again.
					if (IsItemsVisible)
					{
						bool isOver = VolCtrl.IsOverride;
						SelectedIndex = VolCtrl.GetItemsIndex(ControlMode.AdaptiveOffset, isOver);
					}
					break;
			}
		}

		private bool isVoltageIncorrect(int index)
		{
			bool isIncorrect = false;
			switch (VolType)
			{
				case VoltageType.Target:
					// Target checks the chosen string against the mode of the list now shown.
					// Normal values are never reported incorrect.
					isIncorrect = VolCtrl.IsVoltageIncorrect(IsChecked ? ControlMode.AdaptiveTarget : ControlMode.OverrideTarget, VoltageItems[index]);
					break;
				case VoltageType.Offset:
					isIncorrect = VolCtrl.IsVoltageIncorrect(ControlMode.AdaptiveOffset, VoltageItems[index]);
					break;
				case VoltageType.Normal:
				default:
					break;
			}
			return isIncorrect;
		}

		public void RestoreIndex()
		{
			// Trace: a move from 2 to 5 that is rejected leaves _oriIndex at 2. RestoreIndex then
			// sets 2 and stores 5 in _oriIndex, so a second call would go back to 5.
			SelectedIndex = _oriIndex;
		}

		public string Name { get; private set; }
		public bool IsNameVisible
		{
			get { return _isNameVisible; }
			set { SetProperty(ref _isNameVisible, value); }
		}

		public string Monitor
		{
			get { return _monitor; }
			set { SetProperty(ref _monitor, value); }
		}
		public bool IsMonitorVisible
		{
			get { return _isMonitorVisible; }
			set { SetProperty(ref _isMonitorVisible, value); }
		}
		#region Control UI
		public ObservableCollection<string> VoltageItems { get; private set; }
		/// <summary>
		/// _oriIndex keeps the previous index for RestoreIndex. A negative index is not stored,
		/// writes nothing and raises no event. A value that fails the check is reported as -1 so
		/// listeners can reject it.
		/// </summary>
		public int SelectedIndex
		{
			get { return _selectedIndex; }
			set
			{
				if (value < 0)
				{
					return;
				}
				_oriIndex = _selectedIndex;
				SetProperty(ref _selectedIndex, value);
				// The controller's UI string is written before the check, so a rejected value
				// still reaches it until RestoreIndex or another selection replaces it.
				updateVoltageUI();
				if (isVoltageIncorrect(value))
				{
					VoltageChanged?.Invoke(this, -1);
					return;
				}
				VoltageChanged?.Invoke(this, _selectedIndex);
			}
		}
		public bool IsItemsVisible
		{
			get { return _isItemsVisible; }
			set { SetProperty(ref _isItemsVisible, value); }
		}

		/// <summary>
		/// Set only by the init methods, with no change notification.
		/// </summary>
		public string GroupName { get; private set; }
		public string RadioName { get; private set; }
		public bool IsRadioVisible { get; private set; }

		public bool IsChecked
		{
			get { return _isChecked; }
			set
			{
				// In per-core mode, a Target row cannot be checked and an Offset row cannot be
				// unchecked, so both stay on override. These attempts change nothing and raise
				// nothing.
				if (IsPerCoreVcore)
				{
					if (VolType == VoltageType.Target && value) { return; }
					if (VolType == VoltageType.Offset && !value) { return; }
				}
				SetProperty(ref _isChecked, value);
				updateCombo();
				// Raised with the current index even when the checked state did not change.
				VoltageChanged?.Invoke(this, _selectedIndex);
			}
		}
		public bool IsPerCoreVcore
		{
			get { return _isPerCoreVcore; }
			set
			{
				SetProperty(ref _isPerCoreVcore, value);
				// Only turning per-core on changes the controls. Target keeps its box and combo,
				// Offset loses both, and the radio is locked. _isChecked is set through the field
				// to skip the IsChecked guard and updateCombo. Turning per-core off restores none
				// of these.
				if (_isPerCoreVcore)
				{
					IsPerCoreBoxVisible = VolType == VoltageType.Target ? true : false;
					IsComboBoxEnable = VolType == VoltageType.Target ? true : false;
					IsRadioEnable = false;
					_isChecked = VolType == VoltageType.Target ? false : true;
					RaisePropertyChanged("IsChecked");
				}
			}
		}
		public event EventHandler<bool> PerCoreBoxChanged;
		public bool IsPerCoreBoxVisible
		{
			get { return _isPerCoreBoxVisible; }
			set { SetProperty(ref _isPerCoreBoxVisible, value); }
		}

		public bool IsPerCoreBoxCheck
		{
			get { return _isPerCoreBoxCheck; }
			set
			{
				SetProperty(ref _isPerCoreBoxCheck, value);
				// Raised on every assignment, including one that leaves the value unchanged.
				PerCoreBoxChanged?.Invoke(this, _isPerCoreBoxCheck);
			}
		}

		public bool IsRadioEnable
		{
			get { return _isRadioEnable; }
			set { SetProperty(ref _isRadioEnable, value); }
		}

		public bool IsComboBoxEnable
		{
			get { return _isComboBoxEnable; }
			set { SetProperty(ref _isComboBoxEnable, value); }
		}

		#endregion

		#region Class Define

		/// <summary>
		/// Chooses which layout initialUI builds and which controller field updateVoltageUI writes.
		/// </summary>
		public enum VoltageType
		{
			Normal = 0, Target = 1, Offset = 2
		}

		#endregion
	}
}
