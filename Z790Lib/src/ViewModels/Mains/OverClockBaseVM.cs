/*
 * Serves as the shared base for the overclocking pages. It builds clock items for BCLK and the
 * PEG/DMI clock, plus voltage items from the mainboard controls, refreshes their readings from a
 * one-second timer, and writes them to hardware on apply. Editing any item sets the apply command
 * passed in by the owner to active. Clock writes go through CheckClock, which rejects out-of-range
 * values and asks the user to confirm before a changed value is written. The timer starts in the
 * constructor and is later stopped and restarted by ExitUI and EnterUI; if the controller isn't
 * initialized, no items are added and no timer is created.
 */
using ELeetX.Core;
using ELeetX.Core.Enums;
using ELeetX.Core.Structs;
using Z790Lib.Interfaces;
using Z790Lib.Models;
using MyNetLibrary;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Z790Lib.ViewModels.Mains
{
    public class OverClockBaseVM : BindableBase, IOverclockVM
    {
        public ObservableCollection<ClockItemVM> ClockItems { get; set; } = new ObservableCollection<ClockItemVM>();
        public ObservableCollection<VoltageItemVM> VoltageItems { get; set; } = new ObservableCollection<VoltageItemVM>();

        protected readonly DelegateCommand _applyCommand;
        protected readonly DelegateCommand _defaultCommand;
        protected readonly ICpuHybridControl _cpu;
        protected readonly ICoreHybridMonitors _coreHybridMonitors;
        protected readonly ISuperIO _superIO;
        protected readonly ELeetXCtrl _eLeetX = ELeetXCtrl.Instance;
        /// <summary>
        /// Maps each clock's property name to its item so CheckClock and applyClocks can look it
        /// up; initialClock adds the only two entries.
        /// </summary>
        protected Dictionary<PropertyNameEnum, ClockItemVM> _nameClockItemPairs = new Dictionary<PropertyNameEnum, ClockItemVM>();

        protected ComboVoltageItemVM _comboVoltageItemVM;

        public OverClockBaseVM(DelegateCommand applyCommand, DelegateCommand defaultCommand)
        {
            _applyCommand = applyCommand;
            _defaultCommand = defaultCommand;

            if (!_eLeetX.IsInitialized)
                return;

            _cpu = _eLeetX.CpuControl;
            _coreHybridMonitors = _eLeetX.CpuControl.CoreMonitors;

            _superIO = _eLeetX.SuperIO;

            initialClock();
            initialVoltage();

            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromMilliseconds(1000);
            _timer.Tick += new EventHandler(timerTick);
            _timer.Start();
        }

        protected void initialClock()
        {
            // BCLK must stay first because updateClockMonitors writes into ClockItems[0]; it is
            // also the only clock with a visible monitor.
            ClockItemVM clockItemVM = new ClockItemVM(_eLeetX.BCLK);
            clockItemVM.IsMonitorVisible = true;
            clockItemVM.ValueChanged += ClockItem_ValueChanged;
            ClockItems.Add(clockItemVM);
            _nameClockItemPairs.Add(PropertyNameEnum.BCLK, clockItemVM);

            clockItemVM = new ClockItemVM(_eLeetX.PegDmiCLK);
            clockItemVM.ValueChanged += ClockItem_ValueChanged;
            ClockItems.Add(clockItemVM);
            _nameClockItemPairs.Add(PropertyNameEnum.PEG_DMI_BCLK, clockItemVM);
        }

        protected void ClockItem_ValueChanged(object sender, int e)
        {
            _applyCommand.IsActive = true;
        }

        protected void updateClockMonitors()
        {
            float value = _coreHybridMonitors.GetBCLK();
            ClockItems[0].Monitor = value.ToString("0.00");
        }

        /// <summary>
        /// Returns true only when isApply is set, the value is within range and differs from the
        /// hardware value, and the user confirms. An out-of-range value shows an error, calls
        /// RestoreUI on the item and returns false, and a declined confirmation also calls
        /// RestoreUI. An unchanged value or an unknown name returns false with no dialog, so
        /// applyClocks never rewrites a clock the user left alone.
        /// </summary>
        public bool CheckClock(PropertyNameEnum propertyName,bool isApply = false)
        {
            bool check = false;

            if (_nameClockItemPairs.ContainsKey(propertyName))
            {
                ClockItemVM clockItemVM = _nameClockItemPairs[propertyName];

                Range range = clockItemVM.ControlProperty.Range;

                if (clockItemVM.Value < range.Min || clockItemVM.Value > range.Max)
                {
                    showClockMessage(clockItemVM, true);
                    clockItemVM.RestoreUI();
                    return false;
                }
                else if (isApply && clockItemVM.Value != clockItemVM.ControlProperty.GetValue())
                {
                    check = showClockMessage(clockItemVM);

                    if (!check)
                        clockItemVM.RestoreUI();
                }
            }
            return check;
        }

        /// <summary>
        /// With invalid set, shows an OK-only error and returns false. Otherwise it asks for
        /// confirmation using the item's ValueStr in MHz and returns true only if the dialog result
        /// is OK.
        /// </summary>
        protected bool showClockMessage(ClockItemVM clockItemVM,bool invalid = false)
        {
            bool check = false;

            MyMessageBox messageBox = new MyMessageBox();

            messageBox.Title = "JALNOVEX ELEET X1";
            messageBox.BtnOK.Content = "OK";

            if (invalid)
            {
                messageBox.BtnCancel.Visibility = Visibility.Collapsed;

                string msg = string.Format("{0} is invalid value.", clockItemVM.Name);

                messageBox.Message.Text = msg;

                messageBox.ShowDialog();
            }
            else
            {
                messageBox.BtnCancel.Content = "Cancel";

                string msg = string.Format("Are you sure {0} apply to {1} MHz?", clockItemVM.Name, clockItemVM.ValueStr);

                messageBox.Message.Text = msg;

                messageBox.ShowDialog();

                if (messageBox.Result == MessageBoxResult.OK)
                    check = true;
            }

            return check;
        }

        /// <summary>
        /// Each clock is checked and confirmed separately, so declining one doesn't stop the other
        /// from being written.
        /// </summary>
        protected void applyClocks()
        {
            foreach(var name in _nameClockItemPairs.Keys)
            {
                if (CheckClock(name,true))
                {
                    var clockItemVM = _nameClockItemPairs[name];
                    clockItemVM.ControlProperty.SetValue(clockItemVM.Value);
                }
            }
        }

        /// <summary>
        /// Every mainboard voltage control gets a row. Only those whose name also appears in the
        /// SuperIO voltage list get a visible monitor, and updateVoltageMonitors reads only those.
        /// </summary>
        protected void initialVoltage()
        {
            List<PropertyNameEnum> propertyNameEnums = new List<PropertyNameEnum>(_superIO.VoltageNames);

            IVoltageControl[] voltageControls = _eLeetX.MainboardControl.GetItems();

            for (int i = 0; i < voltageControls.Length; i++)
            {
                VoltageItemVM voltageItemVM = new VoltageItemVM(voltageControls[i]);
                voltageItemVM.ValueChanged += VoltageItem_ValueChanged;

                VoltageItems.Add(voltageItemVM);

                if (propertyNameEnums.Contains(voltageControls[i].Name))
                    voltageItemVM.IsMonitorVisible = true; 
            }
        }

        private void VoltageItem_ValueChanged(object sender, int e)
        {
            _applyCommand.IsActive = true;
        }

        protected void updateVoltageMonitors()
        {
            for (int i = 0; i < VoltageItems.Count; i++)
            {
                if (VoltageItems[i].IsMonitorVisible)
                {
                    float value = _superIO.VoltageMonitor(VoltageItems[i].PropertyName);
                    VoltageItems[i].Monitor = value.ToString("0.000");
                }
            }
        }
        protected void restoreDefaultVoltages()
        {
            foreach(VoltageItemVM voltageItemVM in VoltageItems)
            {
                voltageItemVM.RestoreDefault();
            }
        }

        protected void applyVoltages()
        {
            foreach (VoltageItemVM voltageItemVM in VoltageItems)
            {
                voltageItemVM.Apply();
            }
        }

        /// <summary>
        /// Takes and clears the item stored when a combo voltage reported a negative change (set in
        /// PackageVM), so each such event shows the warning at most once. It then shows that item's
        /// adaptive limit and restores its index.
        /// </summary>
        public void ShowComboVoltageMessage()
        {
            var temp = _comboVoltageItemVM;
            _comboVoltageItemVM = null;

            if (temp !=null)
            {
                showComboVolLimitMessage(temp.ComboVoltage.AdaptiveLimit);
                temp.RestoreIndex();
            }
        }

        protected void showComboVolLimitMessage(int limit)
        {
            MyMessageBox messageBox = new MyMessageBox();

            messageBox.Title = "JALNOVEX ELEET X1";
            messageBox.BtnOK.Content = "OK";
            messageBox.BtnCancel.Visibility = Visibility.Collapsed;

            // The limit is divided by 1000 and shown with a V suffix, for example 1520 becomes
            // "1.52V".
            float val = limit / 1000.0f;

            string str = "The voltage cannot over " + val.ToString()+"V!";
            messageBox.Message.Text = str;

            messageBox.ShowDialog();
        }

        protected DispatcherTimer _timer;

        /// <summary>
        /// IsCurrentLimit is only ever cleared here, once the register bit reads clear. Overrides
        /// call this base first and then add their own monitors.
        /// </summary>
        protected virtual void timerTick(object sender, EventArgs e)
        {
            if (IsCurrentLimit && !isCurrentLimit())
                IsCurrentLimit = false;
            
            updateClockMonitors();
            updateVoltageMonitors();
        }

        private bool _isCurrentLimit = false;

        public bool IsCurrentLimit
        {
            get
            {
                return _isCurrentLimit;
            }
            set
            {
                SetProperty(ref _isCurrentLimit, value, "IsCurrentLimit");
            }
        }

        /// <summary>
        /// Reads the named MSR through WinRing0. Returns true only when the read succeeds and the
        /// bit masked by 0x100 in EAX is set; a failed read returns false.
        /// </summary>
        private bool isCurrentLimit()
        {
            bool check = false;

            const uint MSR_CORE_PERF_LIMIT_REASONS = 0x64F;

            if(MyNetLibrary.WinRing0.Ring0.Rdmsr(MSR_CORE_PERF_LIMIT_REASONS,out uint eax,out uint edx))
            {
                check = ((eax & 0x100)>0);
            }

            return check;
        }

        /// <summary>
        /// Does nothing if no timer was created; otherwise refreshes once immediately and then
        /// resumes polling.
        /// </summary>
        public virtual void EnterUI()
        {
            if (_timer == null)
                return;

            timerTick(null, null);

            _timer.Start();
        }

        public virtual void ExitUI()
        {
            _timer?.Stop();
        }

        /// <summary>
        /// Writes clocks first, each through its own check and confirmation, then voltages.
        /// </summary>
        public virtual void OnApply()
        {
            applyClocks();
            applyVoltages();
        }

        /// <summary>
        /// Only the voltages are reset here; clocks keep their current values.
        /// </summary>
        public virtual void OnDefault()
        {
            restoreDefaultVoltages();
        }

        public virtual void OnProfileLoaded()
        {
            
        }

        public void OnWindowsClosing()
        {
            _timer?.Stop();
        }

        /// <summary>
        /// Reloads every clock and voltage row through its RestoreUI, dropping edits that haven't
        /// been applied.
        /// </summary>
        public virtual void RestoreUI()
        {
            foreach (ClockItemVM clockItemVM in ClockItems)
            {
                clockItemVM.RestoreUI();
            }

            foreach (VoltageItemVM itemVM in VoltageItems)
            {
                itemVM.RestoreUI();
            }
        }
    }
}
