/*
 * Hosts the overclocking page as a navigable region view. It switches between a whole-package
 * child view model and, on CPUs that aren't non-K, a per-core one, selected by OverclockIndex. It
 * owns the Default and Apply commands, hands them to the children so their edits can activate
 * Apply, and forwards both commands to the selected child. The initial selection and the selection
 * after a profile load come from CheckPerCore on the CPU control. Leaving the page while Apply is
 * active reloads the selected child from hardware.
 */
using ELeetX.Core;
using ELeetX.Core.Enums;
using ELeetX.Core.Events;
using ELeetX.Core.Structs;
using Z790Lib.Interfaces;
using Z790Lib.Models;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace Z790Lib.ViewModels.Mains
{

    class OverClockingViewModel : BindableBase, INavigationAware
    {
        private string _hardwareId;
        private RegionView _mainRegionViews;

        private IApplicationCommands _applicationCommands;
        private readonly IEventAggregator _eventAggregator;

        public ObservableCollection<IOverclockVM> OverclockVMs { get; set; } = new ObservableCollection<IOverclockVM>();

        public OverClockingViewModel(IEventAggregator ea,IApplicationCommands applicationCommands)
        {
            _eventAggregator = ea;

            _eventAggregator?.GetEvent<ProfileNLoaded>()?.Subscribe(onProfileLoaded);
            _eventAggregator?.GetEvent<WindowsClosing>()?.Subscribe(onWindowsClosing);

            _applicationCommands = applicationCommands;

            DefaultCommand = new DelegateCommand(onDefault);
            ApplyCommand = new DelegateCommand(onApply);

            initialOverclock();
        }


        ELeetXCtrl _eLeet = ELeetXCtrl.Instance;

        private void initialOverclock()
        {
            PackageVM packageVM = new PackageVM(ApplyCommand, DefaultCommand);
            OverclockVMs.Add(packageVM);
            if (!_eLeet.CpuControl.IsNonKCpu)
            {
                PerCoreVM perCoreVM = new PerCoreVM(ApplyCommand, DefaultCommand);
                OverclockVMs.Add(perCoreVM);
            }
           // The field is set directly, so construction triggers no ExitUI/EnterUI and doesn't
           // activate Apply; index 1 means per-core.
           _overclockIndex = _eLeet.CpuControl.CheckPerCore()?1:0;
        }

        private int _overclockIndex = 0;
        public int OverclockIndex
        {
            get
            {
                return _overclockIndex;
            }

            set
            {
                // Out-of-range values are ignored. A switch calls ExitUI on the outgoing child
                // before EnterUI on the new one, so the old child stops polling before the new one
                // refreshes, and it marks Apply active because the mode change itself is pending.
                if (value >= OverclockVMs.Count || value < 0)
                    return;

                if (_overclockIndex != value)
                {
                    OverclockVMs[_overclockIndex].ExitUI();

                    _overclockIndex = value;
                    OverclockVMs[_overclockIndex].EnterUI();

                    RaisePropertyChanged("OverclockIndex");

                    ApplyCommand.IsActive = true;
                }

            }
        }

        public bool IsPerCoreEnabled
        {
            get
            {
                return !_eLeet.CpuControl.IsNonKCpu;
            }
        }

        public DelegateCommand DefaultCommand { get; private set; }

        private void onDefault()
        {
            // PackageVM's OnDefault writes its defaults to hardware, so afterwards there is
            // nothing left to apply.
            OverclockVMs[_overclockIndex].OnDefault();
            ApplyCommand.IsActive = false;
        }

        public DelegateCommand ApplyCommand { get; private set; }

        private void onApply()
        {
            // After applying, RestoreUI reloads the child's rows from hardware so the view shows
            // what actually took effect.
            OverclockVMs[_overclockIndex].OnApply();
            OverclockVMs[_overclockIndex].RestoreUI();

            ApplyCommand.IsActive = false;
        }

        private void onWindowsClosing()
        {
            foreach (var vm in OverclockVMs)
                vm.OnWindowsClosing();
        }

        /// <summary>
        /// If the loaded profile keeps the same mode, the current child reloads. Otherwise the
        /// setter switches child, which also activates Apply, and that is cleared again below.
        /// </summary>
        private void onProfileLoaded(int num=0)
        {
            int num2 =_eLeet.CpuControl.CheckPerCore()?1:0;

            if (num2 == _overclockIndex)
                OverclockVMs[_overclockIndex].OnProfileLoaded();
            else
                OverclockIndex = num2;

            ApplyCommand.IsActive = false;
        }

        /// <summary>
        /// Sets the field directly, skipping ExitUI/EnterUI and the Apply activation, then reloads
        /// the selected child from hardware to discard unapplied edits.
        /// </summary>
        private void revertByHardware()
        {
            _overclockIndex = _eLeet.CpuControl.CheckPerCore() ? 1 : 0;
            RaisePropertyChanged("OverclockIndex");
            OverclockVMs[_overclockIndex].RestoreUI();
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            string hardwareId = navigationContext.Parameters["Hardware ID"] as string;

            return (hardwareId == _hardwareId);
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {

            // An active Apply means edits or a mode switch were never applied; they are discarded
            // rather than carried to the next visit.
            if ( ApplyCommand.IsActive)
                revertByHardware();
            
            DefaultCommand.IsActive = false;
            ApplyCommand.IsActive = false;

            _applicationCommands.DefaultCommand.UnregisterCommand(DefaultCommand);
            _applicationCommands.ApplyCommand.UnregisterCommand(ApplyCommand);

            if(_mainRegionViews != null)
            {
                if (_mainRegionViews.IsNotify)
                    _mainRegionViews.IsNotify = false;
                else
                    _mainRegionViews?.Remove(this);
            }

        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (_hardwareId == null && navigationContext.Parameters.ContainsKey("Hardware ID"))
                _hardwareId = navigationContext.Parameters["Hardware ID"] as string;

            _applicationCommands.DefaultCommand.RegisterCommand(DefaultCommand);
            _applicationCommands.ApplyCommand.RegisterCommand(ApplyCommand);

            DefaultCommand.IsActive = true;
            // Apply starts active only when the CPU control's ApplyMode is 0; PackageVM sets
            // ApplyMode to 1 whenever it applies or restores defaults.
            ApplyCommand.IsActive = _eLeet.CpuControl.ApplyMode == 0;

            if (_mainRegionViews == null)
                _mainRegionViews = navigationContext.Parameters["MainRegion"] as RegionView;

            _mainRegionViews?.Register(this);

        }
    }
}
