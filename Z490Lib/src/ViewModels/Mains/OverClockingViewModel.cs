/*
 * Runs the overclocking page: it builds ratio rows, an optional BCLK row and voltage rows from the
 * CPU and mainboard exposed by the ELeetXCtrl singleton. If that controller is not initialized,
 * none of this is built. Edits only change the rows and turn on the Apply command. Apply then
 * checks BCLK through dialogs, copies the row ratios into target lists, and writes BCLK, ratios
 * and voltages to hardware. The write order depends on whether the first core ratio rises.
 * Navigation registers the commands with the application-wide composites, starts and stops
 * monitoring and the one-second timer, and reloads unapplied edits from hardware on leaving.
 */
using Microsoft.Win32;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using ELeetX.Core;
using Z590Lib.Events;
using Z490Lib.Hardware;
using Z590Lib.Hardware;
using Z590Lib.Hardware.BCLK;
using MyNetLibrary;
using Z490Lib.Hardware.BCLK;
using Z490Lib.Hardware.Mainboard;
using Z490Lib.Hardware.CPU;
using Z490Lib.Models;
using Z490Lib.Views.Mains;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows.Threading;
using ValueType = Z490Lib.Hardware.CPU.ValueType;
using ClockItemVM = Z590Lib.ViewModels.Mains.ClockItemVM;

namespace Z490Lib.ViewModels.Mains
{
    class OverClockingViewModel : BindableBase, INavigationAware
    {
        /// <summary>
        /// Captured from the "Hardware ID" navigation parameter on the first visit;
        /// IsNavigationTarget compares against it.
        /// </summary>
        private string _hardwareId;
        /// <summary>
        /// Holds the same rows as RatioItems, in the same order. Indices 0 to CoreCount-1 are
        /// cores, and index CoreCount is the mesh row when one was added. All ratio rules index
        /// this list.
        /// </summary>
        private List<RatioItemVM> _ratios = new List<RatioItemVM>();
        private RegionView _mainRegionViews;
        private IApplicationCommands _applicationCommands;
        private readonly IEventAggregator _eventAggregator;
        private ELeetXCtrl _eLeetX;
        private IMainboard _mainboard;
        private ISupportCPU _cpu;
        private bool _isSupportBclk;
        private ClockItemVM _bclkVM;
        private IBclkCtrl _bclkCtrl;
        /// <summary>
        /// _currentBclk is the value last read from hardware, and _targetBclk is the pending user
        /// value. The two are equal when no BCLK change is pending.
        /// </summary>
        private int _currentBclk;
        private int _targetBclk;
        private bool _isCurrentLimit;
        private List<IVoltageCtrl> _voltageCtrls;
        private DispatcherTimer _timer;

        public ObservableCollection<RatioItemVM> RatioItems { get; set; }
        public ObservableCollection<ClockItemVM> ClockItems { get; set; }
        public bool IsSupportOC { get; private set; }
        public bool IsSupportOV { get; private set; }

        /// <summary>
        /// Filled from the rows by ratioItemsToTarget on apply; apply writes no clocks or voltages
        /// unless it holds one entry per core.
        /// </summary>
        private List<int> _targetCoreRatios = new List<int>();
        private int _targetMeshRatio;
        /// <summary>
        /// Last known hardware core ratios; applyClock re-reads it before comparing.
        /// </summary>
        private List<int> _coreRatios;
        private int _meshRatio;
        public ObservableCollection<VoltageItemVM> VoltageItems { get; set; }
        public DelegateCommand DefaultCommand { get; private set; }
        public DelegateCommand ApplyCommand { get; private set; }

        public OverClockingViewModel(IEventAggregator ea, IApplicationCommands applicationCommands)
        {
            // Runs before the event aggregator and commands are assigned; when the controller is
            // not initialized, every collection and the timer stay null.
            onInitialize();

            _eventAggregator = ea;
            _eventAggregator?.GetEvent<ProfileLoaded>()?.Subscribe(onProfileLoaded);
            _eventAggregator?.GetEvent<ELeetX.Core.Events.WindowsClosing>()?.Subscribe(onWindowsClosing);

            _applicationCommands = applicationCommands;
            DefaultCommand = new DelegateCommand(onDefault);
            ApplyCommand = new DelegateCommand(onApply);
        }

        #region Initialize
        /// <summary>
        /// The timer ticks every 1000 ms to clear the current-limit flag and refresh the BCLK
        /// monitor text.
        /// </summary>
        private void onInitialize()
        {
            _eLeetX = ELeetXCtrl.Instance;
            if (!_eLeetX.IsInitialized) return;
            _mainboard = _eLeetX.Mainboard;
            _cpu = _eLeetX.CPU;
            initialClock();
            initialVoltage();

            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromMilliseconds(1000);
            _timer.Tick += timerTick;
            _timer.Start();
        }

        /// <summary>
        /// Every row's slider shares one range spanning both core and mesh limits, while each row
        /// keeps its own allowed range. For example, cores 8..53 and mesh 8..47 give all sliders
        /// 8..53.
        /// </summary>
        private void initialClock()
        {
            IsSupportOC = _cpu.IsSupportOC;
            RaisePropertyChanged(nameof(IsSupportOC));
            int coreMin = _cpu.CoreRatioRange[0];
            int coreMax = _cpu.CoreRatioRange[1];
            int meshMin = _cpu.MeshRatioRange[0];
            int meshMax = _cpu.MeshRatioRange[1];

            RatioItems = new ObservableCollection<RatioItemVM>();
            int min = Math.Min(coreMin, meshMin);
            int max = Math.Max(coreMax, meshMax);
            // When the current ratios cannot be read, every core starts at the minimum core ratio.
            if(_cpu.GetCoreRatios(out List<int> coreRatios, ValueType.Current))
            {
                _coreRatios = coreRatios;
            }
            else
            {
                _coreRatios = new List<int>();
                for (int i = 0; i < _cpu.CoreCount; i++) _coreRatios.Add(coreMin);
            }
            // With more than 10 cores the "00" format pads indices to two digits, e.g. "Core #03";
            // otherwise it is "Core #3".
            string prefix = _cpu.CoreCount > 10 ? "00" : "";
            for (int i = 0; i < _cpu.CoreCount; i++)
            {
                // When CoreRatioStage is 1, only core 0 is editable and the other core rows follow
                // it (see ratioChangedHandler).
                bool isEnable = _cpu.CoreRatioStage == 1 && i != 0 ? false : true;
                RatioItemVM item = new RatioItemVM($"Core #{i.ToString(prefix)}", i, min, max, _coreRatios[i], 
                    coreMin, coreMax, isEnable);
                item.RatioChanged += ratioChangedHandler;
                RatioItems.Add(item);

                _ratios.Add(item);
            }
            // A mesh row exists only when the mesh ratio could be read; its index equals the core
            // count because _ratios holds exactly one entry per core here.
            if(_cpu.GetMeshRatio(out int value, ValueType.Current))
            {
                _meshRatio = value;
                RatioItemVM meshItem = new RatioItemVM(_cpu.MeshName, _ratios.Count, 
                    min, max, _meshRatio, meshMin, meshMax, true);
                meshItem.RatioChanged += ratioChangedHandler;
                RatioItems.Add(meshItem);
                RaisePropertyChanged(nameof(RatioItems));

                _ratios.Add(meshItem);
            }

            // Without a BCLK controller, _bclkVM and ClockItems stay null and every BCLK step
            // below is skipped.
            if (_eLeetX.BclkCtrl != null)
            {
                _isSupportBclk = true;
                _bclkCtrl = _eLeetX.BclkCtrl;
                min = _bclkCtrl.BclkMin;
                max = _bclkCtrl.BclkMax;
                _currentBclk = _bclkCtrl.GetBclk();
                _targetBclk = _currentBclk;

                ClockItems = new ObservableCollection<ClockItemVM>();
                var bclk = new ClockItemVM("BCLK", min, max, _currentBclk);
                bclk.ClockChanged += bclkChangedHandler;

                _bclkVM = bclk;

                ClockItems.Add(bclk);
                RaisePropertyChanged(nameof(ClockItems));
            }
        }

        /// <summary>
        /// Records the pending BCLK without touching hardware.
        /// </summary>
        private void bclkChangedHandler(object sender, int e)
        {
            _targetBclk = e;
            ApplyCommand.IsActive = true;
        }

        /// <summary>
        /// Returns false when the target is out of range (after an error dialog and a revert to the
        /// current value) or when the user cancels the confirmation; otherwise returns true.
        /// Confirmation is asked only when isApply is set and the target differs from the current
        /// value. Example: current 100, target 103 in range, Cancel pressed → the row goes back to
        /// 100 and false stops onApply.
        /// </summary>
        public bool CheckBclk(bool isApply = false)
        {
            bool isApplyErr = true;
            if (_targetBclk < _bclkCtrl.BclkMin || _targetBclk > _bclkCtrl.BclkMax)
            {
                showBclkMessage(true);
                _bclkVM.Value = _currentBclk;
                _targetBclk = _currentBclk;
                isApplyErr = false;
            }
            else
            {
                _bclkVM.Value = _targetBclk;
            }

            if (isApply && isApplyErr && _targetBclk != _currentBclk)
            {
                _bclkVM.Value = _targetBclk;
                isApplyErr = showBclkMessage(false);
                if (!isApplyErr)
                {
                    _bclkVM.Value = _currentBclk;
                    _targetBclk = _currentBclk;
                }
            }
            return isApplyErr;
        }

        /// <summary>
        /// Error mode shows only an OK button and returns false; confirm mode returns true only
        /// when the dialog result is OK.
        /// </summary>
        private bool showBclkMessage(bool isError = false)
        {
            bool result = false;
            MyMessageBox msgWindow = new MyMessageBox();
            msgWindow.Title = "JALNOVEX ELEET X1";
            if (isError)
            {
                msgWindow.BtnOK.Content = "OK";
                msgWindow.BtnCancel.Visibility = System.Windows.Visibility.Collapsed;
                msgWindow.Message.Text = $"BCLK is invalid value.";
                msgWindow.ShowDialog();
            }
            else
            {
                msgWindow.BtnOK.Content = "OK";
                msgWindow.BtnCancel.Content = "Cancel";
                msgWindow.Message.Text = $"Are you sure BCLK apply to {_bclkVM.ValueStr} MHz?";
                msgWindow.ShowDialog();
                if (msgWindow.Result == System.Windows.MessageBoxResult.OK)
                {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Hardware is written only when the target differs. The value is then read back so the row
        /// shows what the hardware reports.
        /// </summary>
        private void applyBclk()
        {
            if (_bclkVM == null) return;

            if(_targetBclk < _bclkCtrl.BclkMin || _targetBclk > _bclkCtrl.BclkMax)
            {
                _bclkVM.Value = _targetBclk;
                _targetBclk = _bclkVM.Value;
            }

            if (_currentBclk != _targetBclk)
            {
                _bclkCtrl.SetBclk(_targetBclk);
            }
            updateBclk();
        }

        /// <summary>
        /// Drops any pending BCLK by reloading the hardware value; does nothing when there is no
        /// BCLK row, and _bclkVM is set only together with _bclkCtrl.
        /// </summary>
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
        /// Keeps the ratios non-increasing from core 0 through the mesh row. Earlier rows below the
        /// new value are raised to it, later rows above it are lowered to it, and each walk stops
        /// at the first row already in order. Example: [50,48,46] with row 1 set to 52 gives
        /// [52,52,46]; with row 1 set to 44 it gives [50,44,44].
        /// </summary>
        private void ratioChangedHandler(object sender, int e)
        {
            ApplyCommand.IsActive = true;
            RatioItemVM item = sender as RatioItemVM;
            int index = item.Index;
            if (_cpu.CoreRatioStage == 1)
            {
                if(index == 0)
                {
                    // In stage 1, editing core 0 copies its value to every other core; the loop
                    // stops at the core count, so the mesh is left to checkMeshRatio.
                    for (int i = 1; i < _coreRatios.Count; i++)
                    {
                        _ratios[i].SetRatio(item.Ratio);
                    }
                }
                else
                {
                    for (int i = index - 1; i >= 0; i--)
                    {
                        if (_ratios[i].Ratio >= item.Ratio) break;
                        _ratios[i].SetRatio(item.Ratio);
                    }
                }
                checkMeshRatio();
                return;
            }
            if (index > 0)
            {
                for (int i = index - 1; i >= 0; i--)
                {
                    if (_ratios[i].Ratio >= item.Ratio) break;
                    _ratios[i].SetRatio(item.Ratio);
                }
            }
            for (int i = index + 1; i < _ratios.Count; i++)
            {
                if (_ratios[i].Ratio <= item.Ratio) break;
                _ratios[i].SetRatio(item.Ratio);
            }

            // Walks rows 1 through the second-to-last, counting runs of equal values. Once eight
            // runs have been counted, any later row that differs is set to the eighth run's value,
            // so that range shows at most eight distinct ratios.
            int baseRatio = 1;
            int maxRatio = _ratios[0].Ratio;
            for(int i = 1; i < _ratios.Count - 1; i++)
            {
                if(maxRatio != _ratios[i].Ratio)
                {
                    if(baseRatio == 8)
                    {
                        _ratios[i].Ratio = maxRatio;
                    }
                    else
                    {
                        baseRatio++;
                        maxRatio = _ratios[i].Ratio;
                    }
                    
                }
            }
            checkMeshRatio();
        }

        /// <summary>
        /// The mesh row (index CoreCount) may not exceed the last core's ratio; for example, last
        /// core 45 with mesh 47 sets the mesh to 45.
        /// </summary>
        private void checkMeshRatio()
        {
            int index = _cpu.CoreCount;
            if (_ratios.Count > index && _ratios[index].Ratio > _ratios[index - 1].Ratio)
            {
                _ratios[index].Ratio = _ratios[index - 1].Ratio;
            }
        }

        public bool IsCurrentLimit
        {
            get { return _isCurrentLimit; }
            set { SetProperty(ref _isCurrentLimit, value); }
        }

        /// <summary>
        /// Reads model-specific register 0x64F through WinRing0 and tests bit 8 (mask 0x100) of the
        /// low word; a failed read counts as no limit.
        /// </summary>
        private bool isCurrentLimit()
        {
            bool isLimit = false;
            if (MyNetLibrary.WinRing0.Ring0.Rdmsr(0x64F, out uint lo, out uint hi))
            {
                isLimit = (lo & 0x100) != 0;
            }
            return isLimit;
        }

        /// <summary>
        /// Each CPU control in AdaptiveOffset mode gets one offset row. Every other CPU control
        /// gets a target row plus an offset row without monitoring, and each mainboard control gets
        /// one normal row. _voltageCtrls lists each control once, CPU controls first, which is the
        /// order applyVoltage uses.
        /// </summary>
        private void initialVoltage()
        {
            IsSupportOV = true;
            RaisePropertyChanged(nameof(IsSupportOV));

            VoltageItems = new ObservableCollection<VoltageItemVM>();
            _voltageCtrls = new List<IVoltageCtrl>();
            VoltageItemVM item;
            for(int i = 0; i < _cpu.VoltageControls.Count; i++)
            {
                var volCtrl = _cpu.VoltageControls[i];
                if(volCtrl.ControlMode == ControlMode.AdaptiveOffset)
                {
                    var item1 = new VoltageItemVM(volCtrl, VoltageItemVM.VoltageType.Offset, volCtrl.IsSupportMonitor);
                    item1.VoltageChanged += onVoltageChanged;
                    VoltageItems.Add(item1);
                }
                else
                {
                    item = new VoltageItemVM(volCtrl, VoltageItemVM.VoltageType.Target, volCtrl.IsSupportMonitor);
                    var item1 = new VoltageItemVM(volCtrl, VoltageItemVM.VoltageType.Offset, false);
                    item.VoltageChanged += onVoltageChanged;
                    item1.VoltageChanged += onVoltageChanged;
                    VoltageItems.Add(item);
                    VoltageItems.Add(item1);
                }
                _voltageCtrls.Add(volCtrl);
            }

            for(int i = 0; i < _mainboard.VoltageControls.Count; i++)
            {
                var volCtrl = _mainboard.VoltageControls[i];
                item = new VoltageItemVM(volCtrl, VoltageItemVM.VoltageType.Normal, volCtrl.IsSupportMonitor);
                item.VoltageChanged += onVoltageChanged;
                VoltageItems.Add(item);
                _voltageCtrls.Add(volCtrl);
            }

            RaisePropertyChanged(nameof(VoltageItems));
        }

        /// <summary>
        /// Only controls that support monitoring are switched; the null check covers an
        /// uninitialized controller.
        /// </summary>
        private void Monitoring(bool isEnable = true)
        {
            if(_voltageCtrls != null)
            {
                foreach(var volCtrl in _voltageCtrls)
                {
                    if (volCtrl.IsSupportMonitor) volCtrl.IsMonitoring = isEnable;
                }
            }
        }

        /// <summary>
        /// The current-limit flag is only ever cleared here, once the register bit drops. The BCLK
        /// monitor text, with two decimals, is refreshed only when a BCLK row exists.
        /// </summary>
        private void timerTick(object sender, EventArgs e)
        {
            if (IsCurrentLimit && !isCurrentLimit())
            {
                IsCurrentLimit = false;
            }
            if (_bclkVM != null)
            {
                _cpu.UpdateMonitor();
                _bclkVM.Monitor = _cpu.BusClock.ToString("0.00");
            }
        }
        #endregion

        private void onWindowsClosing()
        {
            _timer?.Stop();
        }

        #region Functions
        /// <summary>
        /// Apply is switched off after the profile has been applied, so the page shows no pending
        /// change.
        /// </summary>
        private void onProfileLoaded()
        {
            onProfile();
            ApplyCommand.IsActive = false;
        }

        /// <summary>
        /// When the first core ratio does not rise, clocks are applied before voltages; otherwise voltages go first.
        /// </summary>
        private void apply()
        {
            // BCLK is written first. Without OC support only voltages are applied. If the target
            // list does not hold one entry per core, nothing further is written, voltages
            // included. Example: first core current 50, target 52 → voltages first, then clocks.
            if (_isSupportBclk)
            {
                applyBclk();
            }
            if (!IsSupportOC)
            {
                applyVoltage();
                return;
            }
            if (_targetCoreRatios.Count != _cpu.CoreCount) return;
            if (_targetCoreRatios[0] <= _coreRatios[0])
            {
                applyClock();
                applyVoltage();
                return;
            }
            else
            {
                applyVoltage();
                applyClock();
            }
        }

        /// <summary>
        /// A failed or cancelled BCLK check stops the whole apply; row ratios become targets only
        /// when OC is supported.
        /// </summary>
        private void onApply()
        {
            if (_isSupportBclk && !CheckBclk(true))
            {
                return;
            }
            if (IsSupportOC) ratioItemsToTarget();
            apply();
            ApplyCommand.IsActive = false;
        }

        /// <summary>
        /// BCLK goes back to the hardware value, not to a default, so the later check asks no
        /// confirmation. Ratios and voltage rows load their default values, and everything is
        /// written through onApply.
        /// </summary>
        private void onDefault()
        {
            if (_isSupportBclk)
            {
                updateBclk();
            }
            if(IsSupportOC)
            {
                valuesToRatioItems(ValueType.Default);
            }
            valuesToVoltageItems(true);
            onApply();
        }

        /// <summary>
        /// Unlike onDefault, the voltage rows are refreshed from their controls only after onApply
        /// has run.
        /// </summary>
        private void onProfile()
        {
            if (_isSupportBclk)
            {
                updateBclk();
            }
            if (IsSupportOC)
            {
                valuesToRatioItems(ValueType.Profile);
            }
            onApply();
            valuesToVoltageItems(false);
        }

        /// <summary>
        /// Each source is written only when its read succeeds; the mesh value goes to the row at
        /// index CoreCount.
        /// </summary>
        private void valuesToRatioItems(ValueType valueType)
        {
            if(_cpu.GetCoreRatios(out List<int> coreRatios, valueType))
            {
                for(int i = 0; i < _cpu.CoreCount; i++)
                {
                    _ratios[i].Ratio = coreRatios[i];
                }
            }
            if(_cpu.GetMeshRatio(out int meshRatio, valueType))
            {
                _ratios[_cpu.CoreCount].Ratio = meshRatio;
            }


        }

        /// <summary>
        /// _targetMeshRatio keeps its previous value when there is no mesh row.
        /// </summary>
        private void ratioItemsToTarget()
        {
            int count = _cpu.CoreCount;
            _targetCoreRatios.Clear();
            for(int i = 0; i < count; i++)
            {
                _targetCoreRatios.Add(RatioItems[i].Ratio);
            }
            if(RatioItems.Count > count)
            {
                _targetMeshRatio = RatioItems[count].Ratio;
            }
        }

        /// <summary>
        /// Core ratios are written together, and only when any core differs from a fresh hardware
        /// read. Any successful core or mesh write then checks the current-limit bit, and if it is
        /// set, raises the flag and restarts the timer that later clears it.
        /// </summary>
        private void applyClock()
        {
            // Check CPU core.
            bool isCoreApply = false;
            _cpu.GetCoreRatios(out _coreRatios, ValueType.Current);
            for(int i = 0; i < _cpu.CoreCount; i++)
            {
                if(_targetCoreRatios[i] != _coreRatios[i])
                {
                    isCoreApply = true;
                    break;
                }
            }

            bool isUpClock = false;
            if (isCoreApply && _cpu.SetCoreRatios(_targetCoreRatios))
            {
                _coreRatios = new List<int>(_targetCoreRatios);
                isUpClock = true;
            }

            // Check Mesh.
            // Wait CPU responds to hardware's success.
            Thread.Sleep(500);
            bool isMeshApply = false;
            _cpu.GetMeshRatio(out _meshRatio, ValueType.Current);
            // The mesh is compared and written separately from the cores, after the wait.
            if (_targetMeshRatio != _meshRatio)
            {
                isMeshApply = true;
            }

            if(isMeshApply && _cpu.SetMeshRatio(_targetMeshRatio))
            {
                _meshRatio = _targetMeshRatio;
                isUpClock = true;
            }

            if (isUpClock && isCurrentLimit())
            {
                IsCurrentLimit = true;
                _timer.Start();
            }
        }

        /// <summary>
        /// Pushes each row's edited value into its control.
        /// </summary>
        private void voltageItemsToValues()
        {
            for(int i = 0; i < VoltageItems.Count; i++)
            {
                VoltageItems[i].UiToCtrl();
            }
        }

        /// <summary>
        /// Reloads every voltage row from its control; isDefault is passed through to each row.
        /// </summary>
        private void valuesToVoltageItems(bool isDefault = false)
        {
            for (int i = 0; i < VoltageItems.Count; i++)
            {
                VoltageItems[i].UpdateUI(isDefault);
            }
        }

        /// <summary>
        /// Applies per control, not per row, so a control with target and offset rows is applied
        /// once.
        /// </summary>
        private void applyVoltage()
        {
            for(int i = 0; i < _voltageCtrls.Count; i++)
            {
                _voltageCtrls[i].Apply();
            }
        }

        /// <summary>
        /// Set by a negative VoltageChanged value and consumed by ShowLimitMessage together with
        /// the row in _voltageVM.
        /// </summary>
        private bool _isShowLimitMsg;
        private VoltageItemVM _voltageVM;
        /// <summary>
        /// A negative value signals an over-limit entry and does not enable Apply; the sender is
        /// remembered for the later message.
        /// </summary>
        private void onVoltageChanged(object sender, int e)
        {
            if (e < 0)
            {
                _isShowLimitMsg = true;
               _voltageVM = sender as VoltageItemVM;
                return;
            }
            
            ApplyCommand.IsActive = true;
        }

        /// <summary>
        /// Shows the message at most once per over-limit event, then calls RestoreIndex on the
        /// offending row.
        /// </summary>
        public void ShowLimitMessage()
        {
            if (_isShowLimitMsg)
            {
                _isShowLimitMsg = false;
                IVoltageCtrl volCtrl = _voltageVM.VolCtrl;
                showLimitMessage(volCtrl.VoltageLimit);
                _voltageVM.RestoreIndex();
            }
        }

        private void showLimitMessage(int limit)
        {
            MyMessageBox msgWindow = new MyMessageBox
            {
                Title = "JALNOVEX ELEET X1",
                BtnOK = { Content = "OK" },
                BtnCancel = { Visibility = System.Windows.Visibility.Collapsed },
            };
            // The limit is in thousandths of a volt; for example, 1520 is shown as "1.52V".
            float upper = limit / 1000.0f;
            msgWindow.Message.Text = "The voltage cannot over " + upper + "V!";
            msgWindow.ShowDialog();
        }

        /// <summary>
        /// Reloads BCLK, ratios and voltage rows from the current hardware state, discarding
        /// unapplied edits.
        /// </summary>
        private void revertByHardware()
        {
            updateBclk();
            if (IsSupportOC)
            {
                valuesToRatioItems(ValueType.Current);
            }
            valuesToVoltageItems();
        }
        #endregion

        #region INavigation functions
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return (navigationContext.Parameters["Hardware ID"] as string) == _hardwareId;
        }

        /// <summary>
        /// Unapplied edits are reverted before the commands are unregistered and monitoring and the
        /// timer stop. When the region's IsNotify flag is set, it is cleared and this view stays
        /// registered; otherwise the view is removed.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            if (ApplyCommand.IsActive)
            {
                revertByHardware();
            }
            DefaultCommand.IsActive = false;
            ApplyCommand.IsActive = false;
            _applicationCommands.DefaultCommand.UnregisterCommand(DefaultCommand);
            _applicationCommands.ApplyCommand.UnregisterCommand(ApplyCommand);
            Monitoring(false);
            if(_timer != null)
            {
                _timer.Stop();
            }
            if(_mainRegionViews != null)
            {
                if (_mainRegionViews.IsNotify)
                {
                    _mainRegionViews.IsNotify = false;
                    return;
                }
                _mainRegionViews?.Remove(this);
            }
        }

        /// <summary>
        /// The hardware ID is taken only on the first visit. Default is enabled here, while Apply
        /// stays inactive until an edit is made.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (_hardwareId == null && navigationContext.Parameters.ContainsKey("Hardware ID"))
            {
                _hardwareId = navigationContext.Parameters["Hardware ID"] as string;
            }
            Monitoring(true);
            if (_timer != null)
            {
                _timer.Start();
            }
            _applicationCommands.DefaultCommand.RegisterCommand(DefaultCommand);
            _applicationCommands.ApplyCommand.RegisterCommand(ApplyCommand);
            DefaultCommand.IsActive = true;
            if (_mainRegionViews == null)
            {
                _mainRegionViews = navigationContext.Parameters["MainRegion"] as RegionView;
            }
            _mainRegionViews?.Register(this);
        }
        #endregion
    }
}
