/*
 * Lets the user edit CPU core ratios, the base clock (BCLK) and voltages, staging the edits in
 * item view models and writing them to hardware only on Apply. Initialization reads current values
 * from the CPU, the BCLK controller and the voltage controls. Every edit sets
 * ApplyCommand.IsActive, which also acts as the unapplied-changes flag that OnNavigatedFrom checks
 * before rereading hardware. Apply validates and confirms the BCLK, then writes BCLK, voltages and
 * ratios in that order. Loading a profile or choosing Default reloads values into the items and
 * then applies them, and a one-second timer shows the live bus clock beside the BCLK item.
 */
using ELeetX.Core;
using ELeetX.Core.Events;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Threading;
using X570Lib.Hardware;
using X570Lib.Hardware.BCLK;
using X570Lib.Hardware.CPU;
using X570Lib.Hardware.Mainboard;
using X570Lib.Models;
using X570Lib.Views.Mains;
using MyNetLibrary;
using Z590Lib.Hardware;
using Z590Lib.Hardware.Mainboard;
using RegionView = Z590Lib.Models.RegionView;
using ValueType = Z590Lib.Hardware.CPU.ValueType;

namespace X570Lib.ViewModels.Mains
{
    class OverClockingViewModel : BindableBase, INavigationAware
    {
        private string _hardwareId;
        private RegionView _mainRegionViews;
        private IApplicationCommands _applicationCommands;
        private readonly IEventAggregator _eventAggregator;
        private ELeetXCtrl _eLeetX;
        private IMainboard _mainboard;
        private ISupportCPU _cpu;
        private int _allRatio;
        private List<List<int>> _perRatios;
        private int _overclockIndex;
        private bool _isSupportBclk;
        private ClockItemVM _bclkVM;
        private IBclkCtrl _bclkCtrl;
        private int _currentBclk;
        private int _targetBclk;
        private List<IVoltageCtrl> _voltageCtrls;
        private DispatcherTimer _timer;
        private Voltage2ItemVM _voltageVM;
        private bool _isShowLimitMsg;

        public ObservableCollection<RatioItemVM> AllRatioItems { get; set; }
        public ObservableCollection<RatioItemVM> PerRatioItems { get; set; }
        public ObservableCollection<ClockItemVM> ClockItems { get; set; }
        public bool IsSupportOC { get; private set; }
        public bool IsSupportOV { get; private set; }
        public ObservableCollection<Voltage2ItemVM> VoltageItems { get; set; }

        public OverClockingViewModel(IEventAggregator ea, IApplicationCommands applicationCommands)
        {
            // onInitialize runs before the commands exist, so initialization must not touch
            // ApplyCommand. For that reason it assigns _overclockIndex directly instead of going
            // through OverclockIndex, and it subscribes change handlers only after each item is
            // constructed.
            onInitialize();

            _eventAggregator = ea;

            _eventAggregator?.GetEvent<ProfileNLoaded>()?.Subscribe(OnProfileLoaded);
            _eventAggregator?.GetEvent<WindowsClosing>()?.Subscribe(onWindowsClosing);

            _applicationCommands = applicationCommands;
            DefaultCommand = new DelegateCommand(OnDefault);
            ApplyCommand = new DelegateCommand(OnApply);
        }

        #region initialize
        private void onInitialize()
        {
            _eLeetX = ELeetXCtrl.Instance;

            // If the controller is not initialized, or the mainboard or CPU is missing, the item
            // collections stay null and no timer is created.
            if (!_eLeetX.IsInitialized)
                return;

            _mainboard = _eLeetX.Mainboard;
            _cpu = _eLeetX.CPU;


            if (_mainboard == null || _cpu == null)
                return;

            initialRatioControl();
            initialClock();
            initialVoltage();

            // The timer starts right away; OnNavigatedFrom stops it and OnNavigatedTo starts it
            // again.
            _timer = new System.Windows.Threading.DispatcherTimer();
            _timer.Interval = TimeSpan.FromMilliseconds(1000);
            _timer.Tick += new EventHandler(timerTick);
            _timer.Start();
        }

        #region ratio
        public int OverclockIndex
        {
            get { return _overclockIndex; }
            set
            {
                // A value of -1 is ignored and the current mode is kept.
                if (value == -1)
                    return;

                if (_overclockIndex != value)
                {
                    SetProperty(ref _overclockIndex, value);
                    // Index 1 selects per-CCD/CCX ratios and index 0 selects the single all-core
                    // ratio; changing the mode counts as an unapplied edit.
                    IsPerMode = (_overclockIndex == 1) ? true : false;
                    RaisePropertyChanged("IsPerMode");
                    ApplyCommand.IsActive = true;
                }
            }
        }

        public bool IsPerMode { get; set; }

        private void initialRatioControl()
        {
            IsSupportOC = _cpu.IsSupportOC;
            RaisePropertyChanged("IsSupportOC");
            // Element 0 of CoreRatioRange is the minimum and element 1 the maximum; they serve
            // both as each item's display range and as its clamping limits.
            int min = _cpu.CoreRatioRange[0];
            int max = _cpu.CoreRatioRange[1];

            AllRatioItems = new ObservableCollection<RatioItemVM>();

            int allRatio;
            if (_cpu.GetAllCoreRatio(out allRatio, ValueType.Current))
            {
                _allRatio = allRatio;
                // Ratios are held in hundredths and move in steps of 25, which is 0.25 of the
                // displayed multiplier. Index 0 marks the all-core item.
                var vm = new RatioItemVM("All core", 0, min, max, allRatio, min, max, 25);
                vm.RatioChanged += ratioChangedHandler;
                AllRatioItems.Add(vm);
                RaisePropertyChanged("AllRatioItems");
            }

            PerRatioItems = new ObservableCollection<RatioItemVM>();

            List<List<int>> perRatios;
            if (_cpu.GetPerRatios(out perRatios, ValueType.Current))
            {
                _perRatios = perRatios;

                for (int i = 0; i < perRatios.Count; i++)
                {
                    string sCcd = "CCD" + i.ToString();

                    for (int j = 0; j < perRatios[i].Count; j++)
                    {
                        string name = sCcd + " / CCX" + j.ToString();
                        // Encodes the position as i*10+j, so CCD1 / CCX2 gives 12.
                        // ratiosToPerItems and applyClock decode it with /10 and %10, which works
                        // only while j stays below 10.
                        int index = i * 10 + j;
                        var vm = new RatioItemVM(name, index, min, max, perRatios[i][j], min, max, 25);
                        vm.RatioChanged += ratioChangedHandler;
                        PerRatioItems.Add(vm);
                    }
                }
                RaisePropertyChanged("PerRatioItems");
            }

            _overclockIndex = (_cpu.IsPerMode) ? 1 : 0;
            IsPerMode = _cpu.IsPerMode;
            RaisePropertyChanged("IsPerMode");
        }

        /// <summary>
        /// A ratio edit only marks unapplied changes; applyClock reads the values back from the
        /// items.
        /// </summary>
        private void ratioChangedHandler(object sender, int e)
        {
            ApplyCommand.IsActive = true;
        }
        #endregion

        #region clock

        private void initialClock()
        {
            // Without a BCLK controller, _isSupportBclk stays false and ClockItems stays null, so
            // the BCLK steps in apply, default and profile loading are skipped.
            var bclkctrl = _eLeetX.BclkCtrl;

            if (bclkctrl != null)
            {
                _isSupportBclk = true;
                _bclkCtrl = _eLeetX.BclkCtrl;
                int bclkMin = _bclkCtrl.BclkMin;
                int bclkMax = _bclkCtrl.BclkMax;
                float bclkStep = _bclkCtrl.BclkStep;
                // The current hardware BCLK is used as both the shown value and the target, so
                // nothing counts as changed until the user edits it.
                _currentBclk = _bclkCtrl.GetBclk();
                _targetBclk = _currentBclk;

                ClockItems = new ObservableCollection<ClockItemVM>();
                var vm = new ClockItemVM("BCLK", bclkMin, bclkMax, _currentBclk, bclkStep);
                vm.ClockChanged += onClockChanged;
                _bclkVM = vm;
                ClockItems.Add(vm);
                RaisePropertyChanged("ClockItems");
            }
        }

        private void onClockChanged(object sender, int e)
        {
            // Records the requested BCLK without a range check; CheckBclk validates it before it
            // is applied.
            _targetBclk = e;
            ApplyCommand.IsActive = true;
        }

        /// <summary>
        /// Validates and snaps _targetBclk, and when isApply is set it also asks for confirmation
        /// if the target differs from hardware. An out-of-range target or a declined confirmation
        /// resets target and display to _currentBclk and returns false. The method returns true
        /// when nothing changed. For example, with step 25 an in-range target of 10013 snaps to
        /// 10025 and then prompts.
        /// </summary>
        public bool CheckBclk(bool isApply = false)
        {
            bool result = true;

            if (_targetBclk < _bclkCtrl.BclkMin || _targetBclk > _bclkCtrl.BclkMax)
            {
                showBclkMessage(true);
                _bclkVM.Value = _currentBclk;
                _targetBclk = _currentBclk;
                result = false;
            }
            else
            {
                _targetBclk = _bclkVM.CorrectValue(_targetBclk);
                _bclkVM.Value = _targetBclk;
            }

            if (isApply && result && _targetBclk != _currentBclk)
            {
                // The display is set before prompting because the confirmation text reads
                // ValueStr.
                _bclkVM.Value = _targetBclk;
                result = showBclkMessage();

                if (!result)
                {
                    _bclkVM.Value = _currentBclk;
                    _targetBclk = _currentBclk;
                }
            }

            return result;
        }

        /// <summary>
        /// In error mode only OK is shown and the result is always false; otherwise the result is
        /// true only when the dialog returns OK.
        /// </summary>
        private bool showBclkMessage(bool isError = false)
        {
            bool result = false;
            var mb = new MyMessageBox()
            {
                Title = "JALNOVEX ELEET X1"
            };

            if (isError)
            {
                mb.BtnOK.Content = "OK";
                mb.BtnCancel.Visibility = Visibility.Hidden;
                mb.Message.Text = "BCLK is invalid value.";
                mb.ShowDialog();
            }
            else
            {
                mb.BtnOK.Content = "OK";
                mb.BtnCancel.Content = "Cancel";
                mb.Message.Text = "Are you sure BCLK apply to " + _bclkVM.ValueStr + " MHz?";
                mb.ShowDialog();

                if (mb.Result == MessageBoxResult.OK)
                {
                    result = true;
                }
            }

            return result;
        }

        private void applyBclk()
        {
            if (!_cpu.IsSupportOC)
                return;

            if (_bclkVM == null)
                return;

            // Assigning an out-of-range target to Value clamps it to the item's bounds, and
            // reading Value back adopts the clamped number.
            if (_targetBclk < _bclkCtrl.BclkMin || _targetBclk > _bclkCtrl.BclkMax)
            {
                _bclkVM.Value = _targetBclk;
                _targetBclk = _bclkVM.Value;
            }

            // Hardware is written only when the target differs from the current value. Either way,
            // updateBclk rereads the controller so the display matches what the controller
            // reports.
            if (_currentBclk != _targetBclk)
            {
                _bclkCtrl.SetBclk(_targetBclk);
            }
            updateBclk();
        }

        private void updateBclk()
        {
            if (_bclkVM != null)
            {
                // Current and target are both reset from hardware, which discards any staged BCLK
                // edit.
                _currentBclk = _bclkCtrl.GetBclk();
                _targetBclk = _currentBclk;
                _bclkVM.Value = _targetBclk;
            }
        }
        #endregion

        #region voltage

        /// <summary>
        /// CPU controls become Override items and super I/O controls become Normal items. Both
        /// kinds are also kept in _voltageCtrls, in display order, for applyVoltage and Monitoring.
        /// </summary>
        private void initialVoltage()
        {
            IsSupportOV = true;
            RaisePropertyChanged("IsSupportOV");
            VoltageItems = new ObservableCollection<Voltage2ItemVM>();
            _voltageCtrls = new List<IVoltageCtrl>();
            Voltage2ItemVM vi;

            for (int i = 0; i < _cpu.VoltageControls.Count; i++)
            {
                var vh = _cpu.VoltageControls[i];
                vi = new Voltage2ItemVM(vh, Voltage2ItemVM.VoltageType.Override, vh.IsSupportMonitor);
                vi.VoltageChanged += onVoltageChanged;
                VoltageItems.Add(vi);
                _voltageCtrls.Add(vh);
            }

            for (int i = 0; i < _mainboard.SuperIOmain.VoltageControls.Count; i++)
            {
                var vh = _mainboard.SuperIOmain.VoltageControls[i];
                vi = new Voltage2ItemVM(vh, Voltage2ItemVM.VoltageType.Normal, vh.IsSupportMonitor);
                vi.VoltageChanged += onVoltageChanged;
                VoltageItems.Add(vi);
                _voltageCtrls.Add(vh);
            }

            RaisePropertyChanged("VoltageItems");
        }

        /// <summary>
        /// Turns live monitoring on or off for the voltage controls that support it; it is called
        /// on navigation to and from this view.
        /// </summary>
        private void Monitoring(bool isEnable = true)
        {
            if (_voltageCtrls != null)
            {
                foreach (var vc in _voltageCtrls)
                {
                    if (vc.IsSupportMonitor)
                    {
                        vc.IsMonitoring = isEnable;
                    }
                }
            }
        }
        #endregion
        #endregion

        private void timerTick(object sender, EventArgs e)
        {
            // Runs only when a BCLK item exists: it refreshes CPU readings and shows the bus clock
            // with two decimals as that item's Monitor text.
            if (_bclkVM != null)
            {
                _cpu.UpdateMonitor();
                _bclkVM.Monitor = _cpu.BusClock.ToString("0.00");
            }
        }

        private void onWindowsClosing()
        {
            _timer?.Stop();
        }

        /// <summary>
        /// The order of steps matters. The BCLK display is first reset to hardware, then the
        /// profile ratios are loaded into the items, then OnApply writes everything (including the
        /// BCLK confirmation). Finally the voltage items are refreshed from their controls and the
        /// unapplied flag is cleared.
        /// </summary>
        public void OnProfileLoaded(int index = 0)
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
            valuesToVoltageItems(false);
            ApplyCommand.IsActive = false;
        }

        #region command - apply / default (interface)
        public DelegateCommand DefaultCommand { get; private set; }
        public DelegateCommand ApplyCommand { get; private set; }

        /// <summary>
        /// Writes BCLK first, then voltages, then core ratios; applyClock writes the ratios, not
        /// the BCLK.
        /// </summary>
        private void apply()
        {
            if (_isSupportBclk)
            {
                applyBclk();
            }
            applyVoltage();
            applyClock();
        }

        public void OnApply()
        {
            if (_isSupportBclk)
            {
                // An invalid or declined BCLK aborts the whole apply and leaves ApplyCommand
                // active, so voltage and ratio edits stay pending.
                if (!CheckBclk(true))  // check bclk before apply
                    return;
            }

            apply();
            ApplyCommand.IsActive = false;
        }

        /// <summary>
        /// BCLK is reset to the current hardware value rather than to a default, while ratios and
        /// voltage items receive their defaults; OnApply then writes everything.
        /// </summary>
        public void OnDefault()
        {
            if (_isSupportBclk)
            {
                updateBclk();
            }

            if (IsSupportOC)
            {
                valuesToRatioItems();
            }

            valuesToVoltageItems(true);
            OnApply();
        }

        /// <summary>
        /// Loads ratios of the given kind into the items. Default selects all-core mode; Profile
        /// prefers the all-core ratio and falls back to per-CCD/CCX ratios only when the profile
        /// has none; Current follows the CPU's mode; any other kind does nothing. Setting
        /// OverclockIndex through its setter also marks unapplied changes when the mode changes.
        /// Every branch expects the all-core item at AllRatioItems[0].
        /// </summary>
        private void valuesToRatioItems(ValueType valueType = ValueType.Default)
        {
            int allRatio;
            switch (valueType)
            {
                default:
                    return;
                case ValueType.Default:
                    OverclockIndex = 0;

                    if (_cpu.GetAllCoreRatio(out allRatio, valueType))
                    {
                        AllRatioItems[0].Ratio = allRatio;
                        _allRatio = allRatio;
                        break;
                    }
                    break;
                case ValueType.Profile:
                    if (_cpu.GetAllCoreRatio(out allRatio, valueType))
                    {
                        AllRatioItems[0].Ratio = allRatio;
                        OverclockIndex = 0;  // all
                        _allRatio = allRatio;
                        break;
                    }

                    List<List<int>> perRatios;
                    if (_cpu.GetPerRatios(out perRatios, valueType))
                    {
                        ratiosToPerItems(perRatios);
                        OverclockIndex = 1;  // per
                        _perRatios = perRatios;
                        break;
                    }
                    break;
                case ValueType.Current:
                    OverclockIndex = (_cpu.IsPerMode) ? 1 : 0;
                    if (IsPerMode)
                    {
                        List<List<int>> ratios;
                        if (_cpu.GetPerRatios(out ratios, valueType))
                        {
                            ratiosToPerItems(ratios);
                            _perRatios = ratios;
                            break;
                        }
                    }
                    else
                    {
                        if (_cpu.GetAllCoreRatio(out allRatio, valueType))
                        {
                            AllRatioItems[0].Ratio = allRatio;
                            _allRatio = allRatio;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Copies each item's ratio from the nested list using the item's encoded index, so the
        /// list must have the same shape as the one read at initialization.
        /// </summary>
        private void ratiosToPerItems(List<List<int>> ratios)
        {
            foreach (var ri in PerRatioItems)
            {
                int index = ri.Index;
                int i = index / 10;
                int j = index % 10;
                ri.Ratio = ratios[i][j];
            }
        }

        private void applyClock()
        {
            if (!_cpu.IsSupportOC)
                return;

            // In per mode the staged items overwrite _perRatios in place and the whole table is
            // sent; otherwise only the all-core item's ratio is written.
            if (IsPerMode)
            {
                foreach (var ri in PerRatioItems)
                {
                    int index = ri.Index;
                    int i = index / 10;
                    int j = index % 10;
                    _perRatios[i][j] = ri.Ratio;
                }
                _cpu.SetPerRatios(_perRatios);
            }
            else
            {
                _allRatio = AllRatioItems[0].Ratio;
                _cpu.SetAllCoreRatio(_allRatio);
            }
        }

        private void voltageItemsToValues()
        {
            for (int i = 0; i < VoltageItems.Count; i++)
            {
                VoltageItems[i].UiToCtrl();
            }
        }

        private void valuesToVoltageItems(bool isDefault = false)
        {
            for (int i = 0; i < VoltageItems.Count; i++)
            {
                VoltageItems[i].UpdateUI(isDefault);
            }
        }

        /// <summary>
        /// Calls Apply on every voltage control, CPU controls first, in the order initialVoltage
        /// built them.
        /// </summary>
        private void applyVoltage()
        {
            for (int i = 0; i < _voltageCtrls.Count; i++)
            {
                _voltageCtrls[i].Apply();
            }
        }

        private void onVoltageChanged(object sender, int e)
        {
            // A negative value signals a limit breach: the sender is remembered for
            // ShowLimitMessage and the apply state is left unchanged.
            if (e < 0)
            {
                _isShowLimitMsg = true;
                _voltageVM = (sender as Voltage2ItemVM);

                return;
            }

            ApplyCommand.IsActive = true; // enable apply
        }

        /// <summary>
        /// Shows the pending limit message once and then asks the offending item to restore its
        /// index; it does nothing when no breach is pending.
        /// </summary>
        public void ShowLimitMessage()
        {
            if (_isShowLimitMsg)
            {
                _isShowLimitMsg = false;
                var ctrl = _voltageVM.VolCtrl;
                showLimitMessage(ctrl.VoltageLimit);
                _voltageVM.RestoreIndex();
            }
        }

        private void showLimitMessage(int limit)
        {
            var mb = new MyMessageBox()
            {
                Title = "JALNOVEX ELEET X1"
            };
            mb.BtnOK.Content = "OK";
            mb.BtnCancel.Visibility = Visibility.Hidden;
            // The limit is divided by 1000 for display, so 1550 shows as 1.55 in the current
            // culture's format.
            float vol = limit / 1000f;
            mb.Message.Text = "The voltage cannot over " + vol.ToString() + "V!";
            mb.ShowDialog();
        }
        #endregion

        /// <summary>
        /// Rereads BCLK, current ratios (in the CPU's mode) and voltage items from hardware,
        /// discarding all staged edits.
        /// </summary>
        public void RevertUIbyHardware()
        {
            updateBclk();

            if (IsSupportOC)
            {
                valuesToRatioItems(ValueType.Current);
            }

            valuesToVoltageItems(false);
        }

        #region  INavigationAware
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            var hardwareID = navigationContext.Parameters["Hardware ID"] as String;
            return hardwareID == _hardwareId;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Unapplied edits are discarded on leaving, so the view shows hardware values when the
            // user returns.
            if (ApplyCommand.IsActive)
            {
                RevertUIbyHardware();
            }

            DefaultCommand.IsActive = false;
            ApplyCommand.IsActive = false;
            _applicationCommands.DefaultCommand.UnregisterCommand(DefaultCommand);
            _applicationCommands.ApplyCommand.UnregisterCommand(ApplyCommand);

            // Monitoring and the timer run only while this view is shown.
            Monitoring(false);
            _timer?.Stop();

            if (_mainRegionViews != null)
            {
                // A set IsNotify flag is consumed once and keeps this model registered; otherwise
                // the model is removed from the region view.
                if (_mainRegionViews.IsNotify)
                {
                    _mainRegionViews.IsNotify = false;
                    return;
                }

                _mainRegionViews?.Remove(this);
            }
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (_hardwareId == null && navigationContext.Parameters.ContainsKey("Hardware ID"))
            {
                _hardwareId = navigationContext.Parameters["Hardware ID"] as String;
            }

            Monitoring(true);
            _timer?.Start();

            // Connect DefaultCommand and ApplyCommand
            _applicationCommands.DefaultCommand.RegisterCommand(DefaultCommand);
            _applicationCommands.ApplyCommand.RegisterCommand(ApplyCommand);

            // Enable DefaultCommand commands, ApplyCommand will be enabled later
            DefaultCommand.IsActive = true;

            if (_mainRegionViews == null)
            {
                _mainRegionViews = navigationContext.Parameters["MainRegion"] as RegionView;
            }
            _mainRegionViews?.Register(this);
        }
        #endregion
    }

    class RatioItemVM : BindableBase
    {
        private int _ratio;

        public event EventHandler<int> RatioChanged;

        /// <summary>
        /// Both min/max pairs are kept: RatioMin/RatioMax for binding and MinLimit/MaxLimit for
        /// clamping. Ratio is assigned after the limits it clamps against, and before any owner can
        /// subscribe, so construction raises no RatioChanged to owners.
        /// </summary>
        public RatioItemVM(string name, int index, int min, int max, int value, int minLimit, int maxLimit, int step = 1, bool isEnabled = true)
        {
            Name = name;
            Index = index;
            RatioMin = min;
            RatioMax = max;
            IsEnabled = isEnabled;
            MinLimit = minLimit;
            MaxLimit = maxLimit;
            ChangeStep = step;
            Ratio = value;

            DecreaseCommand = new DelegateCommand(onDecrease);
            IncreaseCommand = new DelegateCommand(onIncrease);
        }

        public string Name { get; private set; }
        public int Index { get; private set; }
        public bool IsBclk { get; set; }
        public bool IsEnabled { get; private set; }
        public int RatioMin { get; private set; }
        public int RatioMax { get; private set; }
        public int MinLimit { get; private set; }
        public int MaxLimit { get; private set; }
        public int ChangeStep { get; private set; }

        public string RatioStr
        {
            get
            {
                // With IsBclk set the value shows as plain hundredths; otherwise 4025 shows as
                // "x40.25". Both forms use the current culture.
                if (IsBclk)
                {
                    return (_ratio / 100f).ToString("0.00");
                }

                var ratio = _ratio / 100f;
                return "x" + ratio.ToString("0.00");
            }
        }

        public int Ratio
        {
            get { return _ratio; }
            set
            {
                // Clamps to MinLimit/MaxLimit, so with MaxLimit 5000 a set of 5100 stores 5000.
                // RatioChanged fires only on an actual change and only when IsEnabled is set, but
                // both notifications are always raised so a bound control snaps back to the
                // clamped value.
                int temp = Math.Max(value, MinLimit);
                temp = Math.Min(temp, MaxLimit);

                if (_ratio != temp)
                {
                    _ratio = temp;
                    if (IsEnabled)
                    {
                        RatioChanged?.Invoke(this, _ratio);
                    }
                }
                RaisePropertyChanged("Ratio");
                RaisePropertyChanged("RatioStr");
            }
        }

        /// <summary>
        /// Stores the value without clamping and without raising RatioChanged.
        /// </summary>
        public void SetRatio(int ratio)
        {
            _ratio = ratio;
            RaisePropertyChanged("Ratio");
            RaisePropertyChanged("RatioStr");
        }

        #region commands
        public DelegateCommand DecreaseCommand { get; private set; }
        public DelegateCommand IncreaseCommand { get; private set; }

        private void onDecrease()
        {
            // The guard stops presses at the limit, and a step that overshoots is clamped: with
            // MinLimit 800, ratio 810 and step 25 the result 785 is stored as 800.
            if (_ratio > MinLimit)
            {
                Ratio = _ratio - ChangeStep;
            }
        }

        private void onIncrease()
        {
            if (_ratio < MaxLimit)
            {
                Ratio = _ratio + ChangeStep;
            }
        }
        #endregion
    }
}
