/*
 * Drives the overclocking page, which holds one entry per control mode. The Package entry is
 * always first, and the PerCore entry is added only when its view model reports itself
 * initialized. OverclockIndex picks the entry shown. Default and Apply first write the per-core
 * controller's mode flag from the shown index, then forward to that entry and switch Apply off.
 * Apply is enabled whenever the shown mode differs from the controller's flag, and the entries get
 * the same ApplyCommand. The commands join the shared application commands on navigation in and
 * leave them on navigation out, and profile loads and window closing arrive through the event
 * aggregator.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using ELeetX.Core;
using ELeetX.Core.Events;
using System.Collections.ObjectModel;

using Z590Lib.Hardware.PerCore;
using Z590Lib.Events;
using Z590Lib.Models;


namespace Z590Lib.ViewModels.Mains
{
    class OverClockingViewModel : BindableBase, INavigationAware
    {
        private string _hardwareId;
        private RegionView _mainRegionViews;

        private IApplicationCommands _applicationCommands;
        private readonly IEventAggregator _eventAggregator;

        private IPerCoreCtrl _perCore;
        public ObservableCollection<IOverclockVM> OverclockVMs { get; set; } = new ObservableCollection<IOverclockVM>();

        public OverClockingViewModel(IEventAggregator ea, IApplicationCommands applicationCommands)
        {
            _eventAggregator = ea;
            _eventAggregator?.GetEvent<ProfileLoaded>()?.Subscribe(onProfileLoaded);
            _eventAggregator?.GetEvent<WindowsClosing>()?.Subscribe(onWindowsClosing);

            _applicationCommands = applicationCommands;

            DefaultCommand = new DelegateCommand(onDefault);
            ApplyCommand = new DelegateCommand(onApply);

            // Runs after both commands exist, because each entry is built with ApplyCommand.
            initialOverclock();
        }

        /// <summary>
        /// List positions are compared with OverclockType values everywhere, so the add order must
        /// match that enum. Without per-core support, _perCore stays null and _overclockIndex keeps
        /// its default.
        /// </summary>
        private void initialOverclock()
        {
            PackageVM packageVM = new PackageVM(ApplyCommand);
            OverclockVMs.Add(packageVM);

            PerCoreVM perCorVM = new PerCoreVM(ApplyCommand);
            if (perCorVM.IsInitialized)
            {
                OverclockVMs.Add(perCorVM);

                ELeetXCtrl ctrl = ELeetXCtrl.Instance;
                _perCore = ctrl.PerCoreCtrl;

                OverclockIndex = _perCore.IsPerCore ? (int)OverclockType.PerCore : (int)OverclockType.Package;
            }
        }

        private int _overclockIndex;
        public int OverclockIndex
        {
            get => _overclockIndex;

            set
            {
                // Values outside the list are ignored; with only the Package entry present, any
                // index but 0 is dropped.
                if (value >= OverclockVMs.Count || value < 0) return;

                if (_overclockIndex != value)
                {
                    // The old entry is exited before the index moves, so exactly one entry is
                    // entered at a time.
                    OverclockVMs[_overclockIndex].ExitUI();

                    _overclockIndex = value;
                    OverclockVMs[_overclockIndex].EnterUI();

                    // 탭이 뒤늦게 변경되어 적용버튼 비활성화
                    if(isMatchOverclockIndex())
                    {
                        // The tab now shows the mode the hardware already uses, so there is
                        // nothing to apply.
                        ApplyCommand.IsActive = false;
                    }
                    else
                    {
                        ApplyCommand.IsActive = true;
                    }

                    RaisePropertyChanged("OverclockIndex");
                }
            }
        }

        public DelegateCommand DefaultCommand { get; private set; }

        private void onDefault()
        {
            // The mode flag is written before the entry's values, so hardware uses the mode of the
            // shown entry. Afterwards UI and hardware agree, so Apply is turned off. A CPU without
            // per-core control has only the Package entry.
            if (_perCore != null) _perCore.IsPerCore = (_overclockIndex == (int)OverclockType.PerCore);

            OverclockVMs[_overclockIndex].OnDefault();

            ApplyCommand.IsActive = false; // 수동으로끔
        }

        public DelegateCommand ApplyCommand { get; private set; }

        private void onApply()
        {
            // Same order as onDefault: the mode flag is set before the entry writes its values.
            if (_perCore != null) _perCore.IsPerCore = (_overclockIndex == (int)OverclockType.PerCore);

            OverclockVMs[_overclockIndex].OnApply();

            ApplyCommand.IsActive = false; // 수동으로끔
        }

        private void onWindowsClosing()
        {
            foreach (IOverclockVM vm in OverclockVMs)
            {
                vm.OnWindowsClosing();
            }
        }

        private void onProfileLoaded()
        {
            // Writes the field rather than the property, so no ExitUI/EnterUI and no range check
            // run. A null controller counts as Package mode.
            _overclockIndex = _perCore?.IsPerCore == true ? (int)OverclockType.PerCore : (int)OverclockType.Package;
            RaisePropertyChanged("OverclockIndex");

            OverclockVMs[_overclockIndex].OnProfileLoaded();

            ApplyCommand.IsActive = false; 
        }

        // 네비게이션이 벗어난 경우 하드웨어로부터 Revert
        private void revertByHardware()
        {
            if (isMatchOverclockIndex())
            {
                // Modes agree, so only the shown entry's values are reloaded from hardware.
                OverclockVMs[_overclockIndex].RevertUIbyHardware();
            }
            else // apply 직후라면 PerCore -> Package
            {
                // Goes through the setter, so entries are exited and entered, and Apply is
                // disabled because the index then matches the flag.
                OverclockIndex = _perCore.IsPerCore ? (int)OverclockType.PerCore : (int)OverclockType.Package;
            }
        }

        private bool isMatchOverclockIndex()
        {
            bool result = false;

            // A null controller is treated as not per-core, so only the Package index can match
            // then.
            if (_perCore?.IsPerCore == true && _overclockIndex == (int)OverclockType.PerCore) result = true;
            else if (_perCore?.IsPerCore != true && _overclockIndex == (int)OverclockType.Package) result = true;

            return result;
        }

        #region INavigation

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Until OnNavigatedTo stores an ID, _hardwareId is null and matches any context whose
            // "Hardware ID" is missing or not a string.
            return (navigationContext.Parameters["Hardware ID"] as string == _hardwareId);
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // 적용 버튼이 활성화 된 경우
            if (ApplyCommand.IsActive) revertByHardware();

            // Both commands are deactivated before they leave the composite commands.
            DefaultCommand.IsActive = false;
            ApplyCommand.IsActive = false;

            _applicationCommands.DefaultCommand.UnregisterCommand(DefaultCommand);
            _applicationCommands.ApplyCommand.UnregisterCommand(ApplyCommand);

            if (_mainRegionViews != null)
            {
                // With IsNotify set, leaving only clears that flag and the view model stays
                // registered; otherwise it is removed from the RegionView it registered with.
                if (_mainRegionViews.IsNotify) _mainRegionViews.IsNotify = false;
                else _mainRegionViews?.Remove(this);
            }
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (_hardwareId == null && navigationContext.Parameters.ContainsKey("Hardware ID"))
            {
                // The ID is captured once; later navigations keep the first value.
                _hardwareId = navigationContext.Parameters["Hardware ID"] as string;
            }

            _applicationCommands.DefaultCommand.RegisterCommand(DefaultCommand);
            _applicationCommands.ApplyCommand.RegisterCommand(ApplyCommand);

            // Apply is left as it was; only Default is forced on.
            DefaultCommand.IsActive = true; // 항상 활성화

            if (_mainRegionViews == null)
            {
                // MainRegion is read on first arrival only, but Register runs on every arrival.
                _mainRegionViews = navigationContext.Parameters["MainRegion"] as RegionView;
            }

            _mainRegionViews?.Register(this);
        }
        #endregion
    }
}
