/*
 * Builds the per-core overclocking view model: one ratio-and-voltage row per core plus a ring row,
 * a BCLK clock item, and voltage rows for CPU and mainboard controls, all read through the
 * ELeetXCtrl singleton. Item events mark the shared apply command active or, for negative values,
 * record a limit violation that ShowLimitMessage reports later. OnApply writes BCLK after a
 * confirmation, then non-Vcore voltages, Vcore, per-core voltages, per-core ratios and the ring
 * ratio. OnDefault and OnProfileLoaded load Default or Profile values into the rows before
 * applying. A one-second DispatcherTimer refreshes the bus-clock reading and clears the
 * current-limit flag.
 */
using MyNetLibrary;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ELeetX.Core;
using ELeetX.Core.Events;
using Z590Lib.Events;
using Z590Lib.Models;
using Z590Lib.Views.Mains;
using Z590Lib.Hardware;
using Z590Lib.Hardware.BCLK;
using Z590Lib.Hardware.CPU;
using Z590Lib.Hardware.Memory;
using Z590Lib.Hardware.Mainboard;
using Z590Lib.Hardware.PerCore;
using MyNetLibrary.WinRing0;
using ValueType = Z590Lib.Hardware.CPU.ValueType;

namespace Z590Lib.ViewModels.Mains
{
    class PerCoreVM : BindableBase, IOverclockVM
    {
        private ELeetXCtrl _eLeetX = null;
        private IMainboard _mainboard = null;
        private ISupportCPU _cpu = null;
        private IPerCoreCtrl _perCore = null;
        /// <summary>
        /// Vcore mode, override state and mailbox voltage reads in setVcoreEnable, applyVcore and
        /// OnApply go through this control.
        /// </summary>
        private ComboVoltage2 _vcore = null;
        public ObservableCollection<PerCoreItemVM> PerCoreItems { get; set; } = new ObservableCollection<PerCoreItemVM>();
        public ObservableCollection<ClockItemVM> ClockItems { get; set; } = new ObservableCollection<ClockItemVM>();
        public ObservableCollection<VoltageItemVM> VoltageCtrlItems { get; set; } = new ObservableCollection<VoltageItemVM>();
        private List<IVoltageCtrl> _voltageCtrls = new List<IVoltageCtrl>();
        private readonly DelegateCommand _applyCommand = null;
        private DispatcherTimer _timer = null;
        /// <summary>
        /// Backs IsCurrentLimit. It is set when a ratio write finds the limit bit on and cleared by
        /// timerTick once the bit reads off.
        /// </summary>
        private bool _isCurrentLimit = false;
        private ClockItemVM _bclkVM = null;
        private IBclkCtrl _bclkCtrl = null;
        private int _currentBclk;
        /// <summary>
        /// _currentBclk is the last value read from hardware and _targetBclk the pending slider
        /// value; they differ while a BCLK edit is pending.
        /// </summary>
        private int _targetBclk;
        private VoltageItemVM _vcoreTarget = null;
        private VoltageItemVM _vcoreOffset = null;
        /// <summary>
        /// True selects per-core voltage mode, where the core voltage rows are editable and the
        /// Vcore combo box is disabled; false selects Vcore mode.
        /// </summary>
        private bool _isPerCoreBoxCheck = true;
        /// <summary>
        /// _voltageVM with _isShowLimitMsg, and _perCoreVM with _isShowCoreVolLimitMsg and
        /// _typeIndex, hold a limit violation from a general voltage row or a core row until
        /// ShowLimitMessage reports it.
        /// </summary>
        private VoltageItemVM _voltageVM = null;
        private bool _isShowLimitMsg = false;
        private PerCoreItemVM _perCoreVM = null;
        private bool _isShowCoreVolLimitMsg = false;
        private int _typeIndex;

        /// <summary> Constructor </summary>
        public PerCoreVM(DelegateCommand applyCommand)
        {
            _applyCommand = applyCommand;
            // IsInitialized stays false when the singleton or any required controller is missing;
            // no rows or timer are created then.
            IsInitialized = onInitialize();
        }

        private bool onInitialize()
        {
            _eLeetX = ELeetXCtrl.Instance;

            if (!_eLeetX.IsInitialized) return false;
            _mainboard  = _eLeetX.Mainboard;
            _cpu        = _eLeetX.CPU;
            _perCore    = _eLeetX.PerCoreCtrl;
            if (_mainboard == null || _cpu == null || _perCore == null) return false;
            // The first CPU voltage control is cast to ComboVoltage2; if it is another type,
            // _vcore is null.
            _vcore = _cpu.VoltageControls[0] as ComboVoltage2;

            // Per-core rows are built first, so the ring row lands right after the core rows; BCLK
            // and voltage items follow.
            initialPerCore();
            initialBclk();
            initialVoltage();

            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromMilliseconds(1000);
            _timer.Tick += timerTick;
            // Started at construction; EnterUI and ExitUI later start and stop it along with the
            // view.
            _timer.Start();

            return true;
        }

        private void timerTick(object sender, EventArgs e)
        {
            // The flag clears itself once the limit bit reads off; the timer keeps ticking either
            // way.
            if (IsCurrentLimit)
            {
                if (!isCurrentLimit())
                {
                    IsCurrentLimit = false;
                }
            }
            if (_bclkVM != null)
            {
                _cpu.UpdateMonitor();
                // The bus clock is shown with two decimals, so 100.0312 becomes "100.03".
                _bclkVM.Monitor = _cpu.BusClock.ToString("0.00");
            }
        }

        public bool IsCurrentLimit
        {
            get { return _isCurrentLimit; }
            set { SetProperty(ref _isCurrentLimit, value); }
        }

        private bool isCurrentLimit()
        {
            bool isResult = false;
            uint result;
            uint reserved;

            // Reads model-specific register 0x64F through Ring0.Rdmsr and tests bit 8 (mask 256);
            // a failed read reports no limit.
            if (Ring0.Rdmsr(0x64F, out result, out reserved))
            {
                isResult = (result & (1 << 8)) != 0;
            }
            return isResult;
        }

        private void initialPerCore()
        {
            List<int>             ratios;
            List<CoreVoltage>   voltages;

            // Rows are created only if both the ratio and voltage reads succeed; otherwise
            // PerCoreItems stays empty and no ring row is added.
            if (_perCore.GetPerCoreRatios(out ratios, ValueType.Current) &&
                _perCore.GetPerCoreVoltages(out voltages, ValueType.Current))
            {
                int[]   coreRange       = _perCore.CoreRange;
                Range   targetRange    = _perCore.TargetRange;
                Range   offsetRange     = _perCore.OffsetRange;
                Range   overrideRange  = _perCore.OverrideRange;

                for (int i = 0; i < ratios.Count; i++)
                {
                    // Index i ties the row to core i; the ring row uses -1 so onRatioChanged can
                    // tell them apart.
                    PerCoreItemVM perCoreVM = new PerCoreItemVM($"Core #{i}", i, ratios[i], coreRange);
                    perCoreVM.CreateVoltage(voltages[i], targetRange, offsetRange, overrideRange);

                    //Core voltage limit
                    perCoreVM.VoltageLimit = _perCore.VoltageLimit;

                    perCoreVM.RatioChanged += onRatioChanged;
                    perCoreVM.VoltageChanged += onCoreVoltageChanged;

                    PerCoreItems.Add(perCoreVM);
                }

                int   meshRatio;
                if (_cpu.GetMeshRatio(out meshRatio, ValueType.Current))
                {
                    // The ring row is appended after the core rows, so it sits at index CoreCount
                    // when ratios.Count equals CoreCount; applyRingRatio and the revert methods
                    // look it up there.
                    createRingRatio(meshRatio);
                }

                RaisePropertyChanged("PerCoreItems");
            }
        }

        private void createRingRatio(int ratio)
        {
            int[]   ringRange = _perCore.RingRange;
            PerCoreItemVM ringVM = new PerCoreItemVM($"Ring", -1, ratio, ringRange);
            ringVM.RatioChanged += onRatioChanged;
            PerCoreItems.Add(ringVM);
        }

        private void applyRingRatio()
        {
            PerCoreItemVM   ringVM  = PerCoreItems[_cpu.CoreCount];
            _cpu.SetMeshRatio(ringVM.Ratio);
        }

        private void onRatioChanged(object sender, int e)
        {
            _applyCommand.IsActive = true;

            // Keeps the ring ratio at or below every core ratio: lowering a core pulls the ring
            // down, and raising the ring pushes cores up. Example: with cores at 50 and the ring
            // at 45, setting core 2 to 40 sets the ring to 40. Setting the ring to 48 then raises
            // core 2 to 48 while the cores at 50 stay.
            if ((sender as PerCoreItemVM).Index >= 0)
            {
                //Core Ratio
                PerCoreItemVM   ringVM  = PerCoreItems[_cpu.CoreCount];
                if (e < ringVM.Ratio)
                {
                    ringVM.SetRatio(e);
                }
            }
            else
            {
                //Ring Ratio
                for (int i = 0; i < _cpu.CoreCount; i++)
                {
                    PerCoreItemVM coreVM = PerCoreItems[i];
                    if (e > coreVM.Ratio)
                    {
                        coreVM.SetRatio(e);
                    }
                }
            }
        }

        private void onCoreVoltageChanged(object sender, int e)
        {
            //<0: Limit
            if (e < 0)
            {
                // A negative value flags a limit violation. The row and value are kept for
                // ShowLimitMessage, and Apply is not activated.
                _isShowCoreVolLimitMsg = true;
                _perCoreVM = sender as PerCoreItemVM;
                _typeIndex = e;
                return;
            }

            _applyCommand.IsActive = true;
        }

        private void revertPerCore()
        {
            List<int>             ratios;
            List<CoreVoltage>   voltages;

            //Core voltage
            if (_perCore.GetPerCoreRatios(out ratios, ValueType.Current) &&
                _perCore.GetPerCoreVoltages(out voltages, ValueType.Current))
            {
                for (int i = 0; i < ratios.Count; i++)
                {
                    // Hardware values are pushed back into each row; the ring row gets the mesh
                    // ratio with no voltage.
                    PerCoreItems[i].RevertUIbyHardware(ratios[i], voltages[i]);
                }
            }

            //Mesh Ratio
            int   meshRatio;
            if (_cpu.GetMeshRatio(out meshRatio, ValueType.Current))
            {
                PerCoreItems[_cpu.CoreCount].RevertUIbyHardware(meshRatio, null);
            }
        }

        private void revertCoreVoltages()
        {
            List<CoreVoltage> voltages;

            if (_perCore.GetPerCoreVoltages(out voltages, ValueType.Current))
            {
                for (int i = 0; i < voltages.Count; i++)
                {
                    PerCoreItems[i].Voltage = voltages[i];
                }
            }
        }

        private bool applyPerCore()
        {
            List<int>           coreRatios   = new List<int>();
            List<CoreVoltage>   coreVoltages = new List<CoreVoltage>();
            int                 minRatio, maxRatio;

            // Only the first CoreCount rows are collected, which leaves the ring row out.
            for (int i = 0; i < _cpu.CoreCount; i++)
            {
                PerCoreItemVM perCoreVM = PerCoreItems[i];
                coreRatios.Add(perCoreVM.Ratio);
                coreVoltages.Add(perCoreVM.Voltage);
            }

            // Finds the lowest and highest requested ratio; only the maximum is passed on, to
            // SetPerCoreVoltages.
            _perCore.GetMinMaxPerCore(out minRatio, out maxRatio, coreRatios);

            // Voltages are written before ratios. A failed voltage write skips the ratio write,
            // and OnApply then skips the ring ratio too.
            if (!applyPerCoreVoltages(coreVoltages, maxRatio))
            {
                return false;
            }
            if (!applyPerCoreRatios(coreRatios))
            {
                return false;
            }

            return true;
        }

        private bool applyPerCoreRatios(List<int> coreRatios)
        {
            bool isResult = true;

            if (_perCore.SetPerCoreRatios(coreRatios))
            {
                //Current Limit Check
                if (isCurrentLimit())
                {
                    // Setting the flag and restarting the timer lets timerTick clear it once the
                    // limit bit drops.
                    IsCurrentLimit = true;
                    _timer.Start();
                }
                // Blocks the calling thread for 500 ms after every successful ratio write.
                Thread.Sleep(500);
            }
            else
            {
                isResult = false;
            }

            return isResult;
        }

        private bool applyPerCoreVoltages(List<CoreVoltage> coreVoltages, int maxRatio)
        {
            bool    isResult    = true;

            if (!_perCore.SetPerCoreVoltages(coreVoltages, maxRatio))
            {
                isResult = false;
            }

            return isResult;
        }

        private void valuesToPerCoreItems(ValueType valueType)
        {
            List<int>           ratios;
            List<CoreVoltage>   voltages;

            //Cores
            if (_perCore.GetPerCoreRatios(out ratios, valueType) &&
                _perCore.GetPerCoreVoltages(out voltages, valueType))
            {
                // Core rows are filled from the requested value set (Default or Profile); nothing
                // reaches the hardware until OnApply.
                for (int i = 0; i < ratios.Count; i++)
                {
                    PerCoreItemVM   perCoreVM = PerCoreItems[i];
                    perCoreVM.SetRatio(ratios[i]);
                    perCoreVM.Voltage = voltages[i];
                }
            }

            //Ring
            int   meshRatio;
            if (_cpu.GetMeshRatio(out meshRatio, valueType))
            {
                PerCoreItems[_cpu.CoreCount].SetRatio(meshRatio);
            }
        }

        private void initialBclk()
        {
            _bclkCtrl = _eLeetX.BclkCtrl;
            _currentBclk = _bclkCtrl.GetBclk();
            // The target starts equal to the current value, so no BCLK change is pending after
            // construction.
            _targetBclk = _currentBclk;

            ClockItemVM itemVM  = new ClockItemVM($"BCLK", _bclkCtrl.BclkMin, _bclkCtrl.BclkMax, _currentBclk);
            itemVM.ClockChanged += onBclkChanged;
            _bclkVM = itemVM;

            ClockItems.Add(itemVM);
            RaisePropertyChanged("ClockItems");
        }

        private void onBclkChanged(object sender, int e)
        {
            // Only records the request; the hardware BCLK changes in OnApply, after CheckBclk.
            _targetBclk = e;

            _applyCommand.IsActive = true;
        }

        /// <summary>
        /// An out-of-range target shows an error, snaps back to the current BCLK and returns false.
        /// With isApply and an in-range target that differs from the current value, a confirmation
        /// is asked; Cancel also snaps back and returns false, which stops OnApply. An unchanged
        /// target returns true without a dialog.
        /// </summary>
        public bool CheckBclk(bool isApply = false)
        {
            bool    isResult    = true;

            //BCLK range Check
            if (_targetBclk < _bclkCtrl.BclkMin || _targetBclk > _bclkCtrl.BclkMax)
            {
               showBclkMessage(true);
                _bclkVM.Value = _currentBclk;
                _targetBclk = _currentBclk;
                isResult = false;
            }
            else
            {
                _bclkVM.Value = _targetBclk;
            }

            if (isApply & isResult &&
                _targetBclk != _currentBclk)
            {
                _bclkVM.Value = _targetBclk;

                isResult = showBclkMessage();
                if (!isResult)
                {
                    _bclkVM.Value = _currentBclk;
                    _targetBclk = _currentBclk;
                }
            }
            return isResult;
        }

        private bool showBclkMessage(bool isError = false)
        {
            bool                isResult = false;
            MyMessageBox        message  = new MyMessageBox();
            message.Title        = "JALNOVEX ELEET X1";

            // Error mode shows OK only and returns false; confirm mode returns true only when OK
            // is chosen.
            if (isError)
            {
                message.BtnOK.Content = "OK";
                message.BtnCancel.Visibility = Visibility.Collapsed;
                message.Message.Text = $"BCLK is invalid value.";
                message.ShowDialog();
            }
            else
            {
                message.BtnOK.Content = "OK";
                message.BtnCancel.Content = "Cancel";
                message.Message.Text = $"Are you sure BCLK apply to {_bclkVM.ValueStr} MHz?";
                message.ShowDialog();
                if (message.Result == MessageBoxResult.OK)
                {
                    isResult = true;
                }
            }
            return isResult;
        }

        private void applyBclk()
        {
            if (_bclkVM == null) return;

            if (_targetBclk < _bclkCtrl.BclkMin || _targetBclk > _bclkCtrl.BclkMax)
            {
                _bclkVM.Value = _targetBclk;
                _targetBclk = _bclkVM.Value;
            }
            // Writes only when the value changed, then re-reads the hardware so the slider and
            // both fields show the value actually in effect.
            if (_currentBclk != _targetBclk )
            {
                _bclkCtrl.SetBclk(_targetBclk);
            }
            revertBclk();
        }

        private void revertBclk()
        {
            if (_bclkVM != null)
            {
                _currentBclk = _bclkCtrl.GetBclk();
                _targetBclk = _currentBclk;

                _bclkVM.Value = _targetBclk;
            }
        }

        private void initialVoltage()
        {
            for (int i = 0; i < _cpu.VoltageControls.Count; i++)
            {
                IVoltageCtrl    volCtrl     = _cpu.VoltageControls[i];

                // When the per-core controller does not support Vcore, Vcore gets no rows and is
                // also left out of _voltageCtrls.
                if (volCtrl.Name == "Vcore" && !_perCore.IsSupportVcore) continue;
                
                // Each CPU control gets two rows, Target and Offset; only Target can show
                // monitoring, and only if the control supports it.
                VoltageItemVM   targetVM    = new VoltageItemVM(volCtrl, VoltageItemVM.VoltageType.Target, volCtrl.IsSupportMonitor);
                VoltageItemVM   offsetVM    = new VoltageItemVM(volCtrl, VoltageItemVM.VoltageType.Offset, false);

                targetVM.VoltageChanged += onVoltageChanged;
                offsetVM.VoltageChanged += onVoltageChanged;

                VoltageCtrlItems.Add(targetVM);
                VoltageCtrlItems.Add(offsetVM);

                // For Vcore, both handlers are removed and only the Target handler is added back,
                // so Offset changes do not activate Apply. The Offset row is hidden, and the
                // Target row also reports the per-core check box.
                if (volCtrl.Name == "Vcore")
                {
                    //Event off
                    targetVM.VoltageChanged -= onVoltageChanged;
                    offsetVM.VoltageChanged -= onVoltageChanged;

                    _vcoreTarget   = targetVM;
                    _vcoreOffset   = offsetVM;
                    _vcoreTarget.IsPerCoreVcore = true;
                    _vcoreOffset.IsPerCoreVcore = true;

                    _vcoreOffset.IsNameVisible = false;
                    _vcoreOffset.IsItemsVisible = false;

                    _vcoreTarget.PerCoreBoxChanged += onPerCoreBoxChanged;
                    _vcoreTarget.VoltageChanged += onVoltageChanged;
                }

                // _voltageCtrls holds each control once, in insertion order, for applyVoltage and
                // Monitoring.
                _voltageCtrls.Add(volCtrl);
            }

            //Mainboard Voltage
            for (int i = 0; i < _mainboard.SuperIOmain.VoltageControls.Count; i++)
            {
                IVoltageCtrl    volCtrl     = _mainboard.SuperIOmain.VoltageControls[i];
                // Each mainboard control gets a single Normal row.
                VoltageItemVM   targetVM    = new VoltageItemVM(volCtrl, VoltageItemVM.VoltageType.Normal, volCtrl.IsSupportMonitor);
                targetVM.VoltageChanged += onVoltageChanged;

                VoltageCtrlItems.Add(targetVM);
                _voltageCtrls.Add(volCtrl);
            }

            RaisePropertyChanged("VoltageCtrlItems");
        }

        private void onPerCoreBoxChanged(object sender, bool e)
        {
            // The mode switches only when the check box value actually changes, but Apply is
            // activated either way.
            if (_isPerCoreBoxCheck != e)
            {
                _isPerCoreBoxCheck = e;

                setVcoreEnable(!e);
            }

            _applyCommand.IsActive = true;
        }

        private void setVcoreEnable(bool isVcore)
        {
            // Core rows show override voltages while Vcore override is on, and current voltages
            // otherwise.
            ValueType   valueType = _vcore.IsOverride ? ValueType.Override : ValueType.Current;
            List<CoreVoltage> voltages;

            if (_perCore.GetPerCoreVoltages(out voltages, valueType))
            {
                for (int i = 0; i < voltages.Count; i++)
                {
                    PerCoreItemVM   perCoreVM = PerCoreItems[i];
                    perCoreVM.Voltage = voltages[i];
                    // With isVcore true the core voltage rows are disabled, and the Vcore Target
                    // row is unchecked with its combo box enabled to match.
                    perCoreVM.IsCoreVolEnable = !isVcore;
                }
            }

            _vcoreTarget.IsChecked = false;
            _vcoreTarget.IsComboBoxEnable = isVcore;
        }

        private void Monitoring(bool isEnable = true)
        {
            if (_voltageCtrls != null)
            {
                foreach (IVoltageCtrl volCtrl in _voltageCtrls)
                {
                    // Only controls that support monitoring are toggled.
                    if (volCtrl.IsSupportMonitor)
                    {
                        volCtrl.IsMonitoring = isEnable;
                    }
                }
            }
        }

        private void onVoltageChanged(object sender, int e)
        {
            //<0: Limit
            if (e < 0)
            {
                _isShowLimitMsg = true;
                _voltageVM = sender as VoltageItemVM;
                return;
            }

            _applyCommand.IsActive = true;
        }

        public void ShowLimitMessage()
        {
            // One message per call. A general voltage violation is reported first, and the method
            // returns after it; a core voltage violation is reported only when no general one is
            // pending. Each branch clears its flag and then calls the row's restore method.
            if (_isShowLimitMsg)
            {
                _isShowLimitMsg = false;

                IVoltageCtrl ctrl = _voltageVM.VolCtrl;
                showLimitMessage(ctrl.VoltageLimit);
                _voltageVM.RestoreIndex();
                return;
            }

            if (_isShowCoreVolLimitMsg)
            {
                _isShowCoreVolLimitMsg = false;

                showLimitMessage(_perCoreVM.VoltageLimit);
                _perCoreVM.RevertIndex(_typeIndex);

            }
        }

        private void showLimitMessage(int limit)
        {
            MyMessageBox   message  = new MyMessageBox
            {
                Title        = "JALNOVEX ELEET X1",
                BtnOK        = { Content = "OK" },
                BtnCancel    = { Visibility = Visibility.Collapsed }
            };
            // The limit is in thousandths of a volt, so 1500 becomes 1.5 and the message reads
            // "The voltage cannot over 1.5V!".
            float    voltage  = limit / 1000f;       //Voltage
            message.Message.Text = $"The voltage cannot over {voltage}V!";

            message.ShowDialog();
        }

        private void valuesToVoltageItems(bool isDefault = false)
        {
            for (int i = 0; i < VoltageCtrlItems.Count; i++)
            {
                // While a Vcore row exists, Vcore-group rows are skipped here and handled through
                // setVcoreEnable below.
                if (_vcoreTarget == null || VoltageCtrlItems[i].GroupName != "Vcore")
                {
                    VoltageCtrlItems[i].UpdateUI(isDefault);
                }
            }

            RaisePropertyChanged("VoltageCtrlItems");

            if (_vcoreTarget != null)
            {
                // Per-core mode is chosen for defaults and whenever Vcore is not in override; the
                // check box and row enabling follow it.
                _isPerCoreBoxCheck = isDefault || !_vcoreTarget.VolCtrl.IsOverride;
                _vcoreTarget.IsPerCoreBoxCheck = _isPerCoreBoxCheck;
                setVcoreEnable(!_isPerCoreBoxCheck);
            }
        }

        private void applyVoltage()
        {
            for (int i = 0; i < _voltageCtrls.Count; i++)
            {
                // Vcore is excluded here because applyVcore handles it.
                if (_voltageCtrls[i].Name != "Vcore")
                {
                    _voltageCtrls[i].Apply();
                }
            }
        }

        private void applyVcore()
        {
            // Four cases. Override with per-core mode clears the override flag in the UI. Override
            // without per-core mode, or no override without per-core mode, applies Vcore and
            // re-reads the core voltages. No override with per-core mode does nothing.
            if (_vcore.IsOverride)
            {
                if (_isPerCoreBoxCheck)
                {
                    //Cancel Vcore Override
                    _vcore.VoltageCtrl.IsOverrideUI = false;
                    _vcoreTarget.IsChecked = false;
                }
                else
                {
                    _vcore.Apply();
                    revertCoreVoltages();
                }
            }
            else
            {
                if (!_isPerCoreBoxCheck)
                {
                    _vcore.Apply();
                    revertCoreVoltages();
                }
            }
        }
        #region "IOverclockVM"
        public bool IsInitialized { get; private set; }

        public void OnApply()
        {
            // A rejected or cancelled BCLK aborts the whole apply, so no voltages or ratios are
            // written.
            if (!CheckBclk(true)) return;

            applyBclk();
            applyVoltage();
            if (_perCore.IsSupportVcore)
            {
                applyVcore();
            }
            else
            {
                // Without per-core Vcore support, a pending Vcore override is cleared in the UI
                // instead of applied.
                if (_vcore.IsOverride)
                {
                    _vcore.VoltageCtrl.IsOverrideUI = false;
                }
                bool    isOverride;
                ushort  current, target;
                _vcore.MailboxVolCtrl.GetVoltage(out isOverride, out current, out target);
            }
            // The ring ratio is written only after the per-core voltages and ratios both succeed.
            if (applyPerCore())
            {
                applyRingRatio();
            }
        }

        public void OnDefault()
        {
            // revertBclk sets the target to the current hardware BCLK, so the OnApply below leaves
            // BCLK unchanged and shows no confirmation.
            revertBclk();
            valuesToPerCoreItems(ValueType.Default);
            valuesToVoltageItems(isDefault: true);
            OnApply();
        }

        public void OnProfileLoaded()
        {
            revertBclk();
            // Profile values go into the rows, and the per-core check box follows Vcore's override
            // UI flag before OnApply writes everything.
            valuesToPerCoreItems(ValueType.Profile);
            if (_perCore.IsSupportVcore)
            {
                _isPerCoreBoxCheck = !_vcore.IsOverrideUI;
                _vcoreTarget.IsPerCoreBoxCheck = _isPerCoreBoxCheck;
            }

            OnApply();
            // The voltage rows are refreshed only after the apply.
            valuesToVoltageItems();
        }

        public void OnWindowsClosing()
        {
            _timer?.Stop();
        }

        public void RevertUIbyHardware()
        {
            revertBclk();
            revertPerCore();
            valuesToVoltageItems();
        }

        public void EnterUI()
        {
            // Rows are reloaded from hardware on entry, then monitoring and the timer resume.
            RevertUIbyHardware();

            Monitoring(true);
            if (_timer != null)
            {
                _timer.Start();
            }
        }

        public void ExitUI()
        {
            Monitoring(false);
            if (_timer != null)
            {
                _timer.Stop();
            }

            // An Apply that is still active means the edits were never written, so they are
            // dropped by reloading the hardware values.
            if (_applyCommand.IsActive)
            {
                RevertUIbyHardware();
            }
        }
        #endregion
    }
}
