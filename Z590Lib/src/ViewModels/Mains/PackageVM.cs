/*
 * Builds the package-level overclocking page from the singleton controller's CPU and mainboard:
 * per-core and mesh ratio rows, an optional BCLK row and voltage rows. Row events mark the shared
 * apply command active, and ratio edits pull neighbouring rows along to keep ordering rules.
 * Nothing is written to hardware until OnApply: it confirms BCLK, copies the rows into targets,
 * then writes BCLK, ratios and voltages in an order that depends on whether the first core ratio
 * rises. A one-second DispatcherTimer refreshes the bus-clock readout and clears the current-limit
 * flag. EnterUI and ExitUI toggle monitoring and the timer.
 */
using MyNetLibrary;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Threading;
using Prism.Commands;
using Prism.Mvvm;
using Z590Lib.Models;
using Z590Lib.Hardware.BCLK;
using Z590Lib.Hardware.CPU;
using Z590Lib.Hardware.Mainboard;
using Z590Lib.Hardware;
using ELeetX.Core;
using Z590Lib.Views.Mains;
using MyNetLibrary.WinRing0;
using ValueType = Z590Lib.Hardware.CPU.ValueType;

namespace Z590Lib.ViewModels.Mains
{
    internal class PackageVM : BindableBase, IOverclockVM
    {
        readonly DelegateCommand _applyCommand;        
        ELeetXCtrl _eLeetX;
        IMainboard _mainboard;
        ISupportCPU _cpu;
        bool _isSupportBclk;
        ClockItemVM _bclkVM;
        IBclkCtrl _bclkCtrl;
        int _currentBclk;
        int _targetBclk;

        /// <summary>
        /// One entry per core in index order, then the mesh entry at index CoreCount when the CPU
        /// reports a mesh ratio. It holds the same objects as RatioItems, and propagation and
        /// checkMeshRatio index into it.
        /// </summary>
        List<RatioItemVM> _ratios = new List<RatioItemVM>();
        /// <summary>
        /// Ratios last accepted by hardware; apply compares targets against them to pick the write
        /// order.
        /// </summary>
        List<int> _coreRatios;
        List<int> _targetCoreRatios = new List<int>();
        int _meshRatio;
        int _targetMeshRatio;
        bool _isCurrentLimit;
        List<IVoltageCtrl> _voltageCtrls;
        DispatcherTimer _timer;

        /// <summary>
        /// Row that last reported an over-limit voltage, kept with _isShowLimitMsg until
        /// ShowLimitMessage consumes it.
        /// </summary>
        VoltageItemVM _voltageVM;
        bool _isShowLimitMsg = false;


        /// <summary>
        /// Stays false when the controller is not initialized or lacks a CPU or mainboard; the row
        /// collections and timer then stay null.
        /// </summary>
        public bool IsInitialized { get; private set; } = false;

        public PackageVM(DelegateCommand applyCommand)
        {
            _applyCommand = applyCommand;
            onInitialize();
        }

        public ObservableCollection<RatioItemVM> RatioItems { get; set; }
        public ObservableCollection<ClockItemVM> ClockItems { get; set; }

        public bool IsSupportOC { get; private set; }
        public bool IsSupportOV { get; private set; }

        public ObservableCollection<VoltageItemVM> VoltageItems { get; set; }


        private void onInitialize()
        {
            _eLeetX = ELeetXCtrl.Instance;

            if (!_eLeetX.IsInitialized) return;

            _mainboard = _eLeetX.Mainboard;
            _cpu = _eLeetX.CPU;

            if (_mainboard == null || _cpu == null) return;

            initialClock();
            initialVoltage();

            // _timer
            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromMilliseconds(1000);
            _timer.Tick += timerTick;
            _timer.Start();

            IsInitialized = true;
        }

        private void initialClock()
        {
            IsSupportOC = _cpu.IsSupportOC;
            RaisePropertyChanged("IsSupportOC");

            // Each range is a [min, max] pair.
            int minCore = _cpu.CoreRatioRange[0];
            int maxCore = _cpu.CoreRatioRange[1];
            int minMesh = _cpu.MeshRatioRange[0];
            int maxMesh = _cpu.MeshRatioRange[1];

            RatioItems = new ObservableCollection<RatioItemVM>();

            // The union of core and mesh ranges (core 8..50 and mesh 12..45 give 8..50) goes to
            // every row along with that row's own range.
            int min = Math.Min(minCore, minMesh);
            int max = Math.Max(maxCore, maxMesh);

            if (_cpu.GetCoreRatios(out List<int> coreRatios, ValueType.Current))
            {
                _coreRatios = coreRatios;
            }

            // With more than 10 cores the names are zero-padded ("Core #00" to "Core #11");
            // otherwise they read "Core #0".
            string format = _cpu.CoreCount > 10 ? "00" : "";    // Core #10

            for (int i = 0; i < _cpu.CoreCount; i++)
            {
                // False only for cores other than 0 when CoreRatioStage is 1; true in every other
                // case.
                bool isFixedRange = _cpu.CoreRatioStage == 1 && i != 0 ? false : true;
                RatioItemVM ratio = new RatioItemVM("Core #" + i.ToString(format), i, min, max, _coreRatios[i], minCore, maxCore, isFixedRange);
                ratio.RatioChanged += ratioChangedHandler;
                RatioItems.Add(ratio);
                _ratios.Add(ratio);
            }
            // Mesh
            if (_cpu.GetMeshRatio(out int meshRatioValue, ValueType.Current))
            {
                _meshRatio = meshRatioValue;
                // Its index equals _ratios.Count, which is CoreCount here, matching what
                // checkMeshRatio and valuesToRatioItems expect.
                RatioItemVM meshRatio = new RatioItemVM(_cpu.MeshName, _ratios.Count, min, max, _meshRatio, minMesh, maxMesh, true);

                meshRatio.RatioChanged += ratioChangedHandler;
                RatioItems.Add(meshRatio);
                RaisePropertyChanged("RatioItems");

                _ratios.Add(meshRatio);
            }

            // The BCLK row exists only when the controller exposes a BCLK control; otherwise
            // ClockItems stays null and _isSupportBclk stays false.
            if (_eLeetX.BclkCtrl != null)
            {
                _isSupportBclk = true;
                _bclkCtrl = _eLeetX.BclkCtrl;

                min = _bclkCtrl.BclkMin;
                max = _bclkCtrl.BclkMax;                

                // In hundredths of a MHz, the unit ClockItemVM shows as "x.xx" and the confirm
                // dialog labels MHz.
                _currentBclk = _bclkCtrl.GetBclk();
                _targetBclk = _currentBclk;

                ClockItems = new ObservableCollection<ClockItemVM>();
                ClockItemVM bclk = new ClockItemVM("BCLK", min, max, _currentBclk);

                bclk.ClockChanged += bclkChangedHandler;
                _bclkVM = bclk;
                ClockItems.Add(bclk);

                RaisePropertyChanged("ClockItems");
            }
            
        }

        private void bclkChangedHandler(object sender, int e)
        {
            // Records the edit without checking range; CheckBclk validates it later.
            _targetBclk = e;
            _applyCommand.IsActive = true;
        }

        /// <summary>
        /// Returns false after an error dialog if the target is out of range, resetting the row and
        /// target to current. With isApply set and a changed target, it asks for confirmation, and
        /// Cancel resets likewise. Example: current 10000, target 10300 prompts "Are you sure BCLK
        /// apply to 103.00 MHz?". An unchanged target returns true.
        /// </summary>
        public bool CheckBclk(bool isApply = false)
        {
            bool isApplyBclk = true;

            if (_targetBclk < _bclkCtrl.BclkMin || _targetBclk > _bclkCtrl.BclkMax)
            {
                showBclkMessage(true);
                // Setting Value rewrites ValueStr, which replaces the invalid text in the row.
                _bclkVM.Value = _currentBclk;
                _targetBclk = _currentBclk;
                isApplyBclk = false;
            }
            else
            {
                _bclkVM.Value = _targetBclk;
            }

            if (isApply && isApplyBclk)
            {
                if(_targetBclk != _currentBclk)
                {
                    _bclkVM.Value = _targetBclk;
                    isApplyBclk = showBclkMessage();
                    if (!isApplyBclk)
                    {
                        _bclkVM.Value = _currentBclk;
                        _targetBclk = _currentBclk;
                    }
                }
            }
            return isApplyBclk;
        }

        /// <summary>
        /// Returns true only when the confirmation dialog is answered OK; the error dialog always
        /// yields false.
        /// </summary>
        private bool showBclkMessage(bool isError = false)
        {
            bool isApplyBclk = false;

            MyMessageBox msg = new MyMessageBox();
            msg.Title = "JALNOVEX ELEET X1";

            if (isError)
            {
                msg.BtnOK.Content = "OK";
                msg.BtnCancel.Visibility = Visibility.Hidden;
                msg.Message.Text = "BCLK is invalid value.";
                msg.ShowDialog();
            }
            else
            {
                msg.BtnOK.Content = "OK";
                msg.BtnCancel.Content = "Cancel";
                msg.Message.Text = "Are you sure BCLK apply to " + _bclkVM.ValueStr + " MHz?";
                msg.ShowDialog();

                if (msg.Result == MessageBoxResult.OK)
                {
                    isApplyBclk = true;
                }
            }

            return isApplyBclk;
        }
        private void applyBclk()
        {
            if (_bclkVM == null) return;

            // An out-of-range target goes through the row's clamp and is read back: target 13000
            // with max 12000 becomes 12000.
            if (_targetBclk < _bclkCtrl.BclkMin || _targetBclk > _bclkCtrl.BclkMax)
            {
                _bclkVM.Value = _targetBclk;
                _targetBclk = _bclkVM.Value;  // range
            }

            // Writes only on a change; updateBclk then reads back what the hardware actually took.
            if (_currentBclk != _targetBclk)
                _bclkCtrl.SetBclk(_targetBclk);

            updateBclk();
        }
        private void updateBclk()
        {
            if (_bclkVM != null)
            {
                _currentBclk = _bclkCtrl.GetBclk();
                _targetBclk = _currentBclk;

                _bclkVM.Value = _targetBclk;
            }
        }

        /// <summary>
        /// Every ratio edit activates apply, then adjusts other rows according to the CPU's ratio
        /// stage.
        /// </summary>
        private void ratioChangedHandler(object sender, int e)
        {
            _applyCommand.IsActive = true;

            RatioItemVM item = sender as RatioItemVM;
            int i = item.Index;

            if (_cpu.CoreRatioStage == 1)
            {
                #region Ice Lake-SP
                // Core 0 is copied to indices 1 through _coreRatios.Count - 1.
                if (i == 0)
                {
                    for (int k = 1; k < _coreRatios.Count; k++)
                    {
                        _ratios[k].SetRatio(item.Ratio);
                    }
                }
                else
                {
                    // Earlier cores below the new ratio are raised to it, stopping at the first
                    // that is already at least as high. Example: 45,40,38 with core 2 set to 41
                    // gives 45,41,41.
                    for (int k = i - 1; k >= 0; k--)
                    {
                        if (_ratios[k].Ratio >= item.Ratio) break;
                        _ratios[k].SetRatio(item.Ratio);
                    }
                }
                checkMeshRatio();
                #endregion
                return;
            }

            #region Alder Lake
            // Keeps the list non-increasing in both directions, including the trailing mesh entry.
            // Example: 50,48,46,44 with core 1 set to 45 gives 50,45,45,44.
            if (i > 0)
            {
                for (int k = i - 1; k >= 0; k--)
                {
                    if (_ratios[k].Ratio >= item.Ratio) break;
                    _ratios[k].SetRatio(item.Ratio);
                }
            }
            for (int k = i + 1; k < _ratios.Count; k++)
            {
                if (_ratios[k].Ratio <= item.Ratio) break;
                _ratios[k].SetRatio(item.Ratio);
            }

            // E-Core
            int equal = 1;
            int ratio = _ratios[0].Ratio;
            // Walks indices 1 through Count-2, counting distinct values as they change. Once eight
            // distinct values have appeared, each later differing entry is set to the eighth.
            // Example: 50..43 followed by 42 and then a last entry turns the 42 into 43.
            for (int k = 1; k < _ratios.Count - 1; k++)
            {
                if (ratio != _ratios[k].Ratio)
                {
                    if (equal == 8)
                        _ratios[k].Ratio = ratio;
                    else
                    {
                        equal++;
                        ratio = _ratios[k].Ratio;
                    }
                }
            }

            checkMeshRatio();
            #endregion

        }

        private void checkMeshRatio()
        {
            // The mesh is capped at the last core's ratio; nothing happens when there is no mesh
            // entry.
            int index = _cpu.CoreCount;
            if (_ratios.Count > index && _ratios[index].Ratio > _ratios[index - 1].Ratio)
            {
                _ratios[index].Ratio = _ratios[index - 1].Ratio;
            }
        }
        public bool IsCurrentLimit
        {
            get { return _isCurrentLimit; }
            set
            {
                SetProperty(ref _isCurrentLimit, value);
            }
        }
        /// <summary>
        /// Reports bit 8 (0x100) of the register read through WinRing0; a failed read reports
        /// false.
        /// </summary>
        private bool isCurrentLimit()
        {
            bool limit = false;

            if (Ring0.Rdmsr(0x64F, out uint eax, out uint edx))
            {
                limit = ((eax & 0x100) != 0) ? true : false;
            }             

            return limit;
        }

        /// <summary>
        /// An adaptive-offset CPU control gets one Offset row. Any other CPU control gets a Target
        /// row plus an Offset row with monitoring off. Each Super I/O control gets one Normal row.
        /// _voltageCtrls lists each controller once, so applyVoltage writes each controller once
        /// even when it has two rows.
        /// </summary>
        private void initialVoltage()
        {
            IsSupportOV = true;
            RaisePropertyChanged("IsSupportOV");

            VoltageItems = new ObservableCollection<VoltageItemVM>();
            _voltageCtrls = new List<IVoltageCtrl>();

            VoltageItemVM voltage;
            for (int i = 0; i < _cpu.VoltageControls.Count; i++)
            {
                var volCtrl = _cpu.VoltageControls[i];
                if (volCtrl.ControlMode == ControlMode.AdaptiveOffset)
                {
                    var offset = new VoltageItemVM(volCtrl, VoltageItemVM.VoltageType.Offset, volCtrl.IsSupportMonitor);
                    offset.VoltageChanged += onVoltageChanged;
                    VoltageItems.Add(offset);
                }
                else
                {
                    voltage = new VoltageItemVM(volCtrl, VoltageItemVM.VoltageType.Target, volCtrl.IsSupportMonitor);
                    var offset = new VoltageItemVM(volCtrl, VoltageItemVM.VoltageType.Offset, false);

                    voltage.VoltageChanged += onVoltageChanged;
                    offset.VoltageChanged += onVoltageChanged;

                    VoltageItems.Add(voltage);
                    VoltageItems.Add(offset);
                }

                _voltageCtrls.Add(volCtrl);
            }
            for (int i = 0; i < _mainboard.SuperIOmain.VoltageControls.Count; i++)
            {
                var volCtrl = _mainboard.SuperIOmain.VoltageControls[i];
                voltage = new VoltageItemVM(volCtrl, VoltageItemVM.VoltageType.Normal, volCtrl.IsSupportMonitor);

                voltage.VoltageChanged += onVoltageChanged;

                VoltageItems.Add(voltage);                

                _voltageCtrls.Add(volCtrl);
            }
            RaisePropertyChanged("VoltageItems");
        }

        private void Monitoring(bool isEnable=true)
        {
            if (_voltageCtrls != null)
            {
                foreach (var ctrl in _voltageCtrls)
                {
                    // Only controls that can be monitored are toggled.
                    if(ctrl.IsSupportMonitor)
                        ctrl.IsMonitoring = isEnable;
                }
            }
        }

        private void timerTick(object sender, EventArgs e)
        {
            // The flag is set only in applyClock and is cleared here once the register bit drops.
            if (IsCurrentLimit && !isCurrentLimit())
            {
                IsCurrentLimit = false;
            }

            // The bus-clock readout is refreshed only when a BCLK row exists.
            if(_bclkVM!=null)
            {
                _cpu.UpdateMonitor();
                _bclkVM.Monitor = _cpu.BusClock.ToString("0.00");
            }
        }
        #region IOverclockVM
        public void OnWindowsClosing()
        {
            _timer?.Stop();
        }
        /// <summary>
        /// BCLK is reread from hardware rather than taken from the profile. Ratio rows load the
        /// profile values, OnApply writes them, and the voltage rows are refreshed afterwards.
        /// </summary>
        public void OnProfileLoaded()
        {
            if (_isSupportBclk)
            {
                updateBclk();
            }

            if (IsSupportOC)
            {
                valuesToRatioItems(ValueType.Profile);                
            }

            OnApply();
            valuesToVoltageItems();
        }

        private void apply()
        {
            // apply BCLK first
            if (_isSupportBclk)
            {
                applyBclk();
            }

            if (!IsSupportOC)
            {
                applyVoltage();
                return;
            }
            // Does nothing further unless ratioItemsToTarget has filled one target per core.
            if (_targetCoreRatios.Count != _cpu.CoreCount)
                return;

            // When the first core ratio rises (45 to 50), voltage is written before the clocks;
            // otherwise the clocks go first.
            if (_targetCoreRatios[0] > _coreRatios[0])
            {
                applyVoltage();
                applyClock();
            }
            else
            {
                applyClock();
                applyVoltage();
            }
        }

        public void OnApply()
        {
            // apply BCLK first
            if (_isSupportBclk)
            {
                // An invalid or declined BCLK aborts the whole apply, including ratios and
                // voltages.
                if (!CheckBclk(true)) return;
            }

            if (IsSupportOC)
            {
                ratioItemsToTarget();
            }
            apply();
        }

        public void OnDefault()
        {
            if (_isSupportBclk)
            {
                // BCLK is reloaded from hardware rather than reset. Ratios take the CPU's default
                // values, voltage rows reset to defaults, and then everything is applied.
                updateBclk();
            }
            if (IsSupportOC)
            {
                valuesToRatioItems(ValueType.Default); 
            }
            valuesToVoltageItems(true);

            OnApply();
        }

        private void valuesToRatioItems(ValueType valueType)
        {
            if (_cpu.GetCoreRatios(out List<int> coreRatios, valueType))
            {
                for (int i = 0; i < _cpu.CoreCount; i++)
                {
                    _ratios[i].Ratio = coreRatios[i];
                }
            }
            if (_cpu.GetMeshRatio(out int meshRatio, valueType))
            {
                // Assumes a mesh row exists whenever GetMeshRatio succeeds, matching how the rows
                // were built.
                _ratios[_cpu.CoreCount].Ratio = meshRatio;
            }
        }
        private void ratioItemsToTarget()
        {
            int coreCount = _cpu.CoreCount;
            _targetCoreRatios.Clear();
            for (int i = 0; i < coreCount; i++)
            {
                _targetCoreRatios.Add(RatioItems[i].Ratio);
            }
            // Without a mesh row, _targetMeshRatio keeps its previous value.
            if (RatioItems.Count > coreCount)
            {
                _targetMeshRatio = RatioItems[coreCount].Ratio;
            }
        }

        private void applyClock()
        {
            bool isClockChanged = false;
            if (_cpu.SetCoreRatios(_targetCoreRatios))
            {
                // Updated only when the write succeeds, so apply later compares against accepted
                // values.
                _coreRatios = new List<int>(_targetCoreRatios);
                isClockChanged = true;
            }

            // This pause between the core and mesh writes blocks the dispatcher thread for 500 ms.
            System.Threading.Thread.Sleep(500);

            if (_cpu.SetMeshRatio(_targetMeshRatio))
            {
                _meshRatio = _targetMeshRatio;
                isClockChanged = true;
            }

            // After any accepted clock change the current-limit bit is checked, and the timer is
            // restarted so the flag can clear later.
            if (isClockChanged && isCurrentLimit())
            {
                IsCurrentLimit = true;
                _timer.Start();
            }
        }

        private void valuesToVoltageItems(bool isDefault = false)
        {
            for (int i = 0; i < VoltageItems.Count; i++)
            {
                VoltageItems[i].UpdateUI(isDefault);
            }
        }

        private void applyVoltage()
        {
            for (int i = 0; i < _voltageCtrls.Count; i++)
            {
                // CPU controls are written before Super I/O controls, in the order collected by
                // initialVoltage.
                _voltageCtrls[i].Apply();
            }
        }

        private void onVoltageChanged(object sender, int e)
        {
            // A negative argument reports an over-limit choice. Only the last such row is
            // remembered, and apply is not activated for it.
            if (e < 0)
            {
                _isShowLimitMsg = true;
                _voltageVM = sender as VoltageItemVM;
            }
            else
            {
                _applyCommand.IsActive = true;
            }
        }
        public void ShowLimitMessage()
        {
            if (_isShowLimitMsg)
            {
                // Reset before the dialog, so each over-limit report produces one message; the row
                // then restores its previous index.
                _isShowLimitMsg = false;

                IVoltageCtrl ctrl = _voltageVM.VolCtrl;

                // show over limit
                showLimitMessage(ctrl.VoltageLimit);
                _voltageVM.RestoreIndex();
            }            
        }

        private void showLimitMessage(int limit)
        {
            MyMessageBox msg = new MyMessageBox()
            {
                Title = "JALNOVEX ELEET X1",
                BtnOK = { Content = "OK" },
                BtnCancel = { Visibility = Visibility.Hidden },
            };

            // The limit is in millivolts: 1350 shows as "1.35V".
            float fValue = (float)limit / 1000;
            msg.Message.Text = "The voltage cannot over " + fValue.ToString() + "V!";
            msg.ShowDialog();
        }
        #endregion
        public void RevertUIbyHardware()
        {
            // Does nothing when there is no BCLK row.
            updateBclk();            

            if (IsSupportOC)
            {
                valuesToRatioItems(ValueType.Current);                
            }
            valuesToVoltageItems();
        }

        public void EnterUI()
        {
            RevertUIbyHardware();
            Monitoring(true);

            _timer?.Start();
        }

        public void ExitUI()
        {
            Monitoring(false);

            _timer?.Stop();

            // Unapplied edits are discarded by reloading every row from hardware.
            if (_applyCommand.IsActive)
            {
                RevertUIbyHardware();
            }
        }
    }
}
