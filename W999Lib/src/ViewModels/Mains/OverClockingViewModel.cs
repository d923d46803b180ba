/*
 * Backs the CPU overclocking page. It loads core and mesh ratios and voltage controls from the
 * hardware singleton into bindable item lists, keeps edited ratios consistent as the user changes
 * them, and writes targets back through the CPU and voltage-control objects when Apply, Default or
 * a loaded profile fires. The Apply command's IsActive flag marks unapplied edits: any ratio or
 * voltage change sets it, and each apply or profile load clears it. Arriving on the page registers
 * the commands with the application-wide composite commands and turns monitoring on; leaving
 * reverts unapplied edits and undoes both. After a clock change, a one-second timer polls a CPU
 * status bit until it clears.
 */
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Threading;
using Prism.Mvvm;
using Prism.Commands;
using Prism.Regions;
using Prism.Events;
using ELeetX.Core.Events;
using ELeetX.Core;
using W999Lib.Models;
using W999Lib.Hardware;
using W999Lib.Hardware.Mainboard;
using W999Lib.Hardware.CPU;
using Z590Lib.Events;
using Z590Lib.Hardware;
using RegionView = Z590Lib.Models.RegionView;
using ValueType = Z590Lib.Hardware.CPU.ValueType;

namespace W999Lib.ViewModels.Mains {
    class OverClockingViewModel : BindableBase, INavigationAware {

        #region INavigationAware members

        /// <summary>
        /// Set by the first navigation that carries a Hardware ID and not changed afterwards, so
        /// IsNavigationTarget lets Prism reuse this instance only for that same ID.
        /// </summary>
        private string _hardwareId;
        private RegionView _mainRegionViews;

        public bool IsNavigationTarget(NavigationContext navigationContext) {
            string hardwareId = navigationContext.Parameters["Hardware ID"] as string;
            bool isNavigationTarget = hardwareId == _hardwareId;
            return isNavigationTarget;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext) {
            // An active Apply command means the edits were never applied, so the items are
            // reloaded from current hardware and voltage values before leaving.
            if (ApplyCommand.IsActive) {
                revertByHardware();
            }
            DefaultCommand.IsActive = false;
            ApplyCommand.IsActive = false;
            // Pairs with the registration in OnNavigatedTo, so the shared Default and Apply
            // commands reach this view only while it is shown.
            _applicationCommands.DefaultCommand.UnregisterCommand(DefaultCommand);
            _applicationCommands.ApplyCommand.UnregisterCommand(ApplyCommand);
            Monitoring(false);
            if (_mainRegionViews != null) {
                // When IsNotify is set, the flag is cleared and this view stays registered; only a
                // navigation without it removes the view from the region list.
                if (_mainRegionViews.IsNotify) {
                    _mainRegionViews.IsNotify = false;
                }
                else {
                    _mainRegionViews?.Remove(this);
                }
            }
        }

        public void OnNavigatedTo(NavigationContext navigationContext) {
            if (_hardwareId == null && navigationContext.Parameters.ContainsKey("Hardware ID")) {
                _hardwareId = navigationContext.Parameters["Hardware ID"] as string;
            }
            // Monitoring starts before the commands are registered; DefaultCommand becomes active
            // at once, while ApplyCommand stays inactive until an edit occurs.
            Monitoring(true);
            _applicationCommands.DefaultCommand.RegisterCommand(DefaultCommand);
            _applicationCommands.ApplyCommand.RegisterCommand(ApplyCommand);
            DefaultCommand.IsActive = true;
            if (_mainRegionViews == null) {
                // The region list is taken from the first navigation only; Register runs on every
                // arrival and is skipped while the list is null.
                _mainRegionViews = navigationContext.Parameters["MainRegion"] as RegionView;
            }
            _mainRegionViews?.Register(this);
        }

        #endregion
        
        /// <summary>
        /// These hardware references stay null when the ELeetXCtrl singleton is not initialized,
        /// and then no items, controls or timer are created.
        /// </summary>
        ELeetXCtrl _eLeetX;
        IMainboard _mainboard;
        ISupportCPU _cpu;

        public ObservableCollection<RatioItemVM> RatioItems {get; set;}
        public bool IsSupportOC { get; private set; }
        public bool IsSupportOV { get; private set; }
        public ObservableCollection<VoltageItemVM> VoltageItems { get; set; }
        public DelegateCommand DefaultCommand { get; private set; }
        public DelegateCommand ApplyCommand { get; private set; }

        IApplicationCommands _applicationCommands;

        readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// Holds one entry per core in index order, then the mesh item at index CoreCount when the
        /// mesh ratio could be read; RatioItems holds the same objects.
        /// </summary>
        List<RatioItemVM> _ratios = new List<RatioItemVM>();
        /// <summary>
        /// Ratios last read from hardware, which applyClock compares against _targetCoreRatios to
        /// decide whether anything must be written.
        /// </summary>
        List<int> _coreRatios;
        int _meshRatio;
        /// <summary>
        /// Filled from RatioItems by ratioItemsToTarget just before each apply.
        /// </summary>
        List<int> _targetCoreRatios = new List<int>();
        int _targetMeshRatio;
        bool _isCurrentLimit;
        /// <summary>
        /// Holds each CPU and mainboard voltage control once, CPU first. VoltageItems can hold two
        /// items for one control, so the two lists do not line up by index.
        /// </summary>
        List<IVoltageCtrl> _voltageCtrls;
        DispatcherTimer _timer;

        public OverClockingViewModel(IEventAggregator ea, IApplicationCommands applicationCommands) {
            // onInitialize runs before the event subscriptions and commands are set up, so the
            // hardware items are built first.
            onInitialize();
            _eventAggregator = ea;
            _eventAggregator?.GetEvent<ProfileLoaded>()?.Subscribe(onProfileLoaded);
            _eventAggregator?.GetEvent<WindowsClosing>()?.Subscribe(onWindowsClosing);
            _applicationCommands = applicationCommands;
            DefaultCommand = new DelegateCommand(onDefault);
            // Apply copies every voltage item's UI value into its control before onApply runs;
            // Default and profile loads reach onApply without this step.
            ApplyCommand = new DelegateCommand(() => {
                voltageItemsToValues();
                onApply();
            });
        }

        void onInitialize() {
            _eLeetX = ELeetXCtrl.Instance;
            if (!_eLeetX.IsInitialized) {
                return;
            }
            _mainboard = _eLeetX.Mainboard;
            _cpu = _eLeetX.CPU;
            initialClock();
            initialVoltage();
            _timer = new DispatcherTimer();
            // Ticks once per second, but runs only after applyClock starts it following a clock
            // change that finds the limit bit set.
            _timer.Interval = System.TimeSpan.FromMilliseconds(1000.0);
            _timer.Tick += timerTick;
        }

        void initialClock() {
            IsSupportOC = _cpu.IsSupportOC;
            RaisePropertyChanged("IsSupportOC");
            RatioItems = new ObservableCollection<RatioItemVM>();
            // All items share one range that spans both the core and mesh ranges; for example,
            // core 8–50 and mesh 8–40 give 8–50 for every item.
            int min = System.Math.Min(_cpu.CoreRatioRange[0], _cpu.MeshRatioRange[0]);
            int max = System.Math.Max(_cpu.CoreRatioRange[1], _cpu.MeshRatioRange[1]);

            List<int> ratios;
            if (_cpu.GetCoreRatios(out ratios, ValueType.Current)) {
                _coreRatios = ratios;
            }
            RatioItemVM riv;
            int res;
            for (int i = 0; i < _cpu.CoreCount; i++) {
                // With CoreRatioStage 1 only core 0 is editable; the other cores follow it through
                // ratioChangedHandler.
                bool isEditable = !(_cpu.CoreRatioStage == 1 && i != 0);
                riv = new RatioItemVM("Core #" + i.ToString("00"), i, min, max, _coreRatios[i], _cpu.CoreRatioRange[0], isEditable);
                riv.RatioChanged += ratioChangedHandler;
                RatioItems.Add(riv);
                _ratios.Add(riv);
            }
            // The mesh item is added only when the current mesh ratio reads successfully. Its
            // Index equals CoreCount, which is how ratioChangedHandler recognizes it.
            if (_cpu.GetMeshRatio(out res, ValueType.Current)) {
                _meshRatio = res;
                riv = new RatioItemVM("Mesh", _ratios.Count, min, max, _meshRatio, _cpu.MeshRatioRange[0], true);
                riv.RatioChanged += ratioChangedHandler;
                RatioItems.Add(riv);
                RaisePropertyChanged("RatioItems");
                _ratios.Add(riv);
            }
        }

        /// <summary>
        /// Keeps ratios non-increasing by index. Raising an item lifts the lower items before it,
        /// and lowering one pulls down the higher items after it. A mesh change only keeps the mesh
        /// at or below the last core.
        /// </summary>
        void ratioChangedHandler(object sender, int e) {
            ((DelegateCommandBase)ApplyCommand).IsActive = true;
            RatioItemVM item = sender as RatioItemVM;
            int index = item.Index;
            // A mesh edit changes no core; it is only clamped to the last core's ratio.
            if (index == _cpu.CoreCount) {
                checkMeshRatio();
                return;
            }
            if (_cpu.CoreRatioStage == 1) {
                if (index == 0) {
                    // Core 0 drives all other cores: its new ratio is copied to every one of them,
                    // whether it went up or down.
                    for (int i = 1; i < _coreRatios.Count; i++) {
                        _ratios[i].SetRatio(item.Ratio);
                    }
                }
                else {
                    // Editing a later core in stage 1 only raises earlier cores that are below it,
                    // stopping at the first one already at or above it; cores after it are left
                    // alone.
                    for (int i = index - 1; i >= 0; i--) {
                        if (_ratios[i].Ratio >= item.Ratio) {
                            break;
                        }
                        _ratios[i].SetRatio(item.Ratio);
                    }
                }
                checkMeshRatio();
                return;
            }
            if (index > 0) {
                // Example: ratios 45,45,44,43 with core 2 set to 46 lift cores 1 and 0 to 46. The
                // downward pass then stops at once because 43 is not above 46, giving 46,46,46,43.
                for (int i = index - 1; i >= 0; i--) {
                    if (_ratios[i].Ratio >= item.Ratio) {
                        break;
                    }
                    _ratios[i].SetRatio(item.Ratio);
                }
            }
            // This pass can also reach the mesh item, since it runs up to _ratios.Count.
            for (int i = index + 1; i < _ratios.Count; i++) {
                if (_ratios[i].Ratio <= item.Ratio) {
                    break;
                }
                _ratios[i].SetRatio(item.Ratio);
            }
            // Limits the scanned entries to eight distinct runs of ratios. Once eight runs are
            // counted, every later entry that differs from the eighth run's value is set to that
            // value. The last entry of _ratios is not scanned. Example: ten cores at 50 down to 41
            // plus a mesh item leave cores 8 and 9 at 43.
            int groupCount = 1;
            int lastRatio = _ratios[0].Ratio;
            for (int i = 1; i < _ratios.Count - 1; i++) {
                if (lastRatio != _ratios[i].Ratio) {
                    if (groupCount == 8) {
                        _ratios[i].Ratio = lastRatio;
                    }
                    else {
                        groupCount++;
                        lastRatio = _ratios[i].Ratio;
                    }
                }
            }
            checkMeshRatio();
        }

        void checkMeshRatio() {
            int coreCount = _cpu.CoreCount;
            // Applies only when the mesh item exists. A mesh above the last core is lowered to
            // that core's ratio; a mesh below it is left alone.
            if (_ratios.Count > coreCount && _ratios[coreCount].Ratio > _ratios[coreCount - 1].Ratio) {
                _ratios[coreCount].Ratio = _ratios[coreCount - 1].Ratio;
            }
        }

        bool isCurrentLimit() {
            bool result = false;
            uint low, high;
            // A failed MSR read counts as not limited; otherwise the result is one bit of the low
            // dword.
            if (MyNetLibrary.WinRing0.Ring0.Rdmsr(0x64f, out low, out high)) {
                result = (low & 0x100) != 0;
            }
            return result;
        }

        void initialVoltage() {
            // Voltage support is always reported, unlike IsSupportOC, which comes from the CPU.
            IsSupportOV = true;
            RaisePropertyChanged("IsSupportOV");
            VoltageItems = new ObservableCollection<VoltageItemVM>();
            _voltageCtrls = new List<IVoltageCtrl>();
            for (int i = 0; i < _cpu.VoltageControls.Count; i++) {
                IVoltageCtrl v = _cpu.VoltageControls[i];
                VoltageItemVM item;
                // An AdaptiveOffset control gets only an Offset item. Any other mode gets a Target
                // item, which keeps the monitoring flag, plus an Offset item that never monitors.
                if (v.ControlMode == ControlMode.AdaptiveOffset) {
                    item = new VoltageItemVM(v, VoltageItemVM.VoltageType.Offset, v.IsSupportMonitor);
                    item.VoltageChanged += voltageChangedHandler;
                    VoltageItems.Add(item);
                }
                else {
                    VoltageItemVM item1 = new VoltageItemVM(v, VoltageItemVM.VoltageType.Target, v.IsSupportMonitor);
                    VoltageItemVM item2 = new VoltageItemVM(v, VoltageItemVM.VoltageType.Offset, false);
                    item1.VoltageChanged += voltageChangedHandler;
                    item2.VoltageChanged += voltageChangedHandler;
                    VoltageItems.Add(item1);
                    VoltageItems.Add(item2);
                }
                _voltageCtrls.Add(v);
            }
            // Each mainboard control gets a single Normal item.
            for(int i = 0; i < _mainboard.VoltageControls.Count; i++) {
                IVoltageCtrl v = _mainboard.VoltageControls[i];
                VoltageItemVM item = new VoltageItemVM(v, VoltageItemVM.VoltageType.Normal, v.IsSupportMonitor);
                item.VoltageChanged += voltageChangedHandler;
                VoltageItems.Add(item);
                _voltageCtrls.Add(v);
            }
            RaisePropertyChanged("VoltageItems");
        }
        
        void Monitoring(bool isEnable = true) {
            if (_voltageCtrls != null) {
                foreach (var vc in _voltageCtrls) {
                    // Controls without monitor support are skipped. Before initialization
                    // _voltageCtrls is null, so nothing happens.
                    if (vc.IsSupportMonitor) {
                        vc.IsMonitoring = isEnable;
                    }
                }
            }
        }

        void timerTick(object sender, System.EventArgs e) {
            // Polls on each tick; while the bit stays set, the timer keeps running and
            // IsCurrentLimit stays true.
            if (!isCurrentLimit()) {
                _timer.Stop();
                IsCurrentLimit = false;
            }
        }

        void onWindowsClosing() {
            // _timer is null when hardware initialization did not complete, so the call is
            // null-conditional.
            _timer?.Stop();
        }
        
        void onProfileLoaded() {
            // onProfile refreshes the voltage items as its last step, after its apply; Apply is
            // then forced inactive again.
            onProfile();
            ((DelegateCommandBase)ApplyCommand).IsActive = false;
        }

        void apply() {
            if (!IsSupportOC) {
                applyVoltage();
            }
            else {
                // If there is no target for every core, nothing is applied, voltages included;
                // onApply fills the targets first whenever OC is supported.
                if (_targetCoreRatios.Count != _cpu.CoreCount) {
                    return;
                }
                int lastIndex = _cpu.CoreCount - 1;
                // The order depends on the last core. When its target is not above its current
                // ratio, clocks are written before voltages; when it rises, voltages are written
                // first, so the higher clock is set only after them. Example: last core 45 to 47
                // applies voltage, then clock.
                if (_targetCoreRatios[lastIndex] <= _coreRatios[lastIndex]) {
                    applyClock();
                    applyVoltage();
                }
                else {
                    applyVoltage();
                    applyClock();
                }
            }
        }

        void onApply() {
            if (IsSupportOC) {
                // Targets are taken from the items and current ratios are re-read from hardware
                // before apply compares them.
                ratioItemsToTarget();
                updateCurrentRatios();
            }
            apply();
            ((DelegateCommandBase)ApplyCommand).IsActive = false;
        }

        void onDefault() {
            if (IsSupportOC) {
                // Default ratios go into the items and the voltage items are reset before the
                // shared apply path runs.
                valuesToRatioItems(ValueType.Default);
            }
            valuesToVoltageItems(true);
            onApply();
        }

        void onProfile() {
            if (IsSupportOC) {
                // Unlike onDefault, the voltage items here are refreshed after the apply, not
                // before it.
                valuesToRatioItems(ValueType.Profile);
            }
            onApply();
            valuesToVoltageItems(false);
        }

        void valuesToRatioItems(ValueType valueType) {
            List<int> lst;
            int ratio;
            // Each list is used only when its read succeeds; a failed read leaves those items
            // unchanged.
            if (_cpu.GetCoreRatios(out lst, valueType)) {
                for (int i = 0; i < _cpu.CoreCount; i++) {
                    _ratios[i].Ratio = lst[i];
                }
            }
            if (_cpu.GetMeshRatio(out ratio, valueType)) {
                _ratios[_cpu.CoreCount].Ratio = ratio;
            }
        }

        void updateCurrentRatios() {
            // Refreshes the baseline that apply and applyClock compare the targets against.
            _cpu.GetCoreRatios(out _coreRatios, ValueType.Current);
            _cpu.GetMeshRatio(out _meshRatio, ValueType.Current);
        }

        void ratioItemsToTarget() {
            int coreCount = _cpu.CoreCount;
            _targetCoreRatios.Clear();
            for (int i = 0; i < coreCount; i++) {
                // Reads from RatioItems, which holds the same item objects as _ratios in the same
                // order.
                _targetCoreRatios.Add(RatioItems[i].Ratio);
            }
            // The mesh target changes only when a mesh item exists; otherwise _targetMeshRatio
            // keeps its earlier value.
            if (RatioItems.Count > coreCount) {
                _targetMeshRatio = RatioItems[coreCount].Ratio;
            }
        }

        void applyClock() {
            bool isCoreRatioChanged = false;
            bool isMeshRatioChanged = false;
            // All core ratios are written as one list if any single core differs; the mesh ratio
            // is written separately.
            for (int i = 0; i < _cpu.CoreCount; i++) {
                if (_targetCoreRatios[i] != _coreRatios[i]) {
                    isCoreRatioChanged = true;
                    break;
                }
            }
            if (_targetMeshRatio != _meshRatio) {
                isMeshRatioChanged = true;
            }
            bool isClockChanged = false;
            // The cached current values change only when the write succeeds. The target list is
            // copied, so later ratioItemsToTarget calls do not alter _coreRatios.
            if (isCoreRatioChanged && _cpu.SetCoreRatios(_targetCoreRatios)) {
                _coreRatios = new List<int>(_targetCoreRatios);
                isClockChanged = true;
            }
            if (isMeshRatioChanged && _cpu.SetMeshRatio(_targetMeshRatio)) {
                _meshRatio = _targetMeshRatio;
                isClockChanged = true;
            }
            // After a successful clock write, a set limit bit turns IsCurrentLimit on and starts
            // polling until timerTick sees the bit clear.
            if (isClockChanged && isCurrentLimit()) {
                IsCurrentLimit = true;
                _timer.Start();
            }
        }
        
        void voltageItemsToValues() {
            for (int i = 0; i < VoltageItems.Count; i++) {
                VoltageItems[i].UiToCtrl();
            }
        }
        
        void valuesToVoltageItems(bool isDefault = false) {
            for (int i = 0; i < VoltageItems.Count; i++) {
                // isDefault is passed straight through: onDefault passes true, while onProfile and
                // revertByHardware pass false.
                VoltageItems[i].UpdateUI(isDefault);
            }
        }

        void applyVoltage() {
            for (int i = 0; i < _voltageCtrls.Count; i++) {
                // Every control is applied, whether it changed or not.
                _voltageCtrls[i].Apply();
            }
        }

        void voltageChangedHandler(object sender, int e) {
            ((DelegateCommandBase)ApplyCommand).IsActive = true;
        }

        public bool IsCurrentLimit {
            get {
                return _isCurrentLimit;
            }
            set {
                SetProperty(ref _isCurrentLimit, value);
            }
        }

        void revertByHardware() {
            if (IsSupportOC) {
                // Resets the items from current hardware values, so unapplied edits are discarded;
                // nothing is written.
                valuesToRatioItems(ValueType.Current);
            }
            valuesToVoltageItems();
        }
    }
}
