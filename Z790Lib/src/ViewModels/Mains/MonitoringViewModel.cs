/*
 * Shows live voltage, temperature and fan readings from the SuperIO chip in a navigable region
 * view. When smart fan control is supported, it also exposes Default and Apply commands for the
 * fans. The constructor subscribes to window closing and, only if the ELeetX controller is
 * initialized, builds the three item collections and a stopped one-second DispatcherTimer.
 * OnNavigatedTo registers the commands with the shared application commands, registers the view
 * with the main region, refreshes the readings once and starts the timer. OnNavigatedFrom stops
 * the timer and undoes those registrations, and each tick writes every sensor reading as text into
 * the matching item's Info.
 */
using ELeetX.Core;
using ELeetX.Core.Enums;
using ELeetX.Core.Events;
using Z790Lib.Interfaces;
using Z790Lib.Models;
using Z790Lib.Models.Fans;
using Z790Lib.ViewModels.Fans;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Threading;

namespace Z790Lib.ViewModels.Mains
{
    class MonitoringViewModel : BindableBase, INavigationAware
    {
        /// <summary>
        /// Captured on the first navigation that carries a "Hardware ID" parameter and kept
        /// afterwards; IsNavigationTarget compares against it to decide whether this instance is
        /// reused.
        /// </summary>
        private string _hardwareId;
        private RegionView _mainRegionViews;

        private IApplicationCommands _applicationCommands;

        public ObservableCollection<InfoItemVM> VoltageItems { get; set; }
        public ObservableCollection<InfoItemVM> TempItems { get; set; }
        public ObservableCollection<FanItemVM> FanItems { get; set; }

        /// <summary>
        /// Acts as a filter: a chip voltage gets a row only if its name is also in this list, so
        /// row order follows the chip's VoltageNames order, not the order here.
        /// </summary>
        private readonly List<PropertyNameEnum> _voltages = new List<PropertyNameEnum>
        {
                PropertyNameEnum.CpuCore     ,
                PropertyNameEnum.CpuVddq     ,
                PropertyNameEnum.Vdd_pch_aux 
        };

        private bool _isSmartFan;
        private ISuperIO _superIO;
        private PropertyNameEnum[] _temperatures;
        private PropertyNameEnum[] _fans;
        private FanControl _fanControl = FanControl.Instance;
        private ELeetXCtrl _eLeetX      = ELeetXCtrl.Instance;

        public MonitoringViewModel(IEventAggregator ea, IApplicationCommands applicationCommands)
        {
            ea?.GetEvent<WindowsClosing>()?.Subscribe(onWindowsClosing);

            // Assigning through the property raises change notification. The commands are created
            // only when fans are supported, so they stay null otherwise, and every later use of
            // them is guarded by _isSmartFan.
            IsSmartFan = _fanControl.IsSupported;

            if (_isSmartFan)
            {
                _applicationCommands = applicationCommands;

                DefaultCommand = new DelegateCommand(onDefault);
                ApplyCommand = new DelegateCommand(onApply);
            }

            onInitialize();
        }


        public bool IsSmartFan
        {
            get
            {
                return _isSmartFan;
            }

            set
            {
                SetProperty(ref _isSmartFan, value, "IsSmartFan");

            }
        }

        private void onInitialize()
        {
            // If the controller isn't initialized, the collections and _timer stay null, and the
            // _timer null checks in navigation then skip refreshing and polling.
            if (!_eLeetX.IsInitialized)
                return;

            _superIO = _eLeetX.SuperIO;

            _temperatures = _superIO.TemperatureNames;
            _fans = _superIO.FanNames;
            PropertyNameEnum[] voltages = _superIO.VoltageNames;

            VoltageItems = new ObservableCollection<InfoItemVM>();

            for(int i = 0; i < voltages.Length; i++)
            {
                if (_voltages.Contains(voltages[i]))
                    VoltageItems.Add(new InfoItemVM(voltages[i],"",false));
            }
            // Each collection is replaced rather than filled in place, so a change notification is
            // raised for each property to rebind the view.
            RaisePropertyChanged("VoltageItems");

            TempItems = new ObservableCollection<InfoItemVM>();

            // TempItems and FanItems are built one-to-one in the same order as _temperatures and
            // _fans, which lets timerTick index both with the same i.
            for (int i =0; i<_temperatures.Length; i++)
                TempItems.Add(new InfoItemVM(_temperatures[i], "", false));

            RaisePropertyChanged("TempItems");

            FanItems = new ObservableCollection<FanItemVM>();

            for (int i = 0; i < _fans.Length; i++)
                FanItems.Add(new FanItemVM(_fans[i]));

            RaisePropertyChanged("FanItems");

            // The timer is only configured here; OnNavigatedTo starts it, so polling runs while
            // the page is shown.
            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromMilliseconds(1000);
            _timer.Tick += new EventHandler(timerTick);
        }

        private DispatcherTimer _timer;

        private void timerTick(object sender, EventArgs e)
        {
            // Voltage rows are a filtered subset, so each reading is fetched by the item's own
            // PropertyName rather than by position in the chip's list. Values are shown with three
            // decimals, for example 1.2 becomes "1.200".
            for ( int i = 0;i< VoltageItems.Count;i++)
            {
                float value = _superIO.VoltageMonitor( VoltageItems[i].PropertyName);

                VoltageItems[i].Info = value.ToString("0.000");
            }


            for (int i = 0; i < _temperatures.Length; i++)
            {
                int value = _superIO.TemperatureMonitor(_temperatures[i]);

                TempItems[i].Info = value.ToString();
            }

            for (int i = 0; i < _fans.Length; i++)
            {
                int value = _superIO.FanMonitor(_fans[i]);
                FanItems[i].Info = value.ToString();
            }
        }

        private void onWindowsClosing()
        {
            _timer?.Stop();
        }

        public DelegateCommand DefaultCommand { get; private set; }
        public DelegateCommand ApplyCommand { get; private set; }

        private void onApply()
        {
            _fanControl?.ApplyToFlash();

        }

        private void onDefault()
        {
            // Loads the default setting for each fan name the chip reports, one fan at a time.
            for (int i = 0; i < _fans.Length; i++)
                _fanControl.LoadDefault(_fans[i]);

        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            string hardwareId = navigationContext.Parameters["Hardware ID"] as string;

            return (hardwareId == _hardwareId);
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            _timer?.Stop();

            // The commands are deactivated and removed from the shared application commands so the
            // Default and Apply commands no longer reach this page.
            if (_isSmartFan)
            {
                DefaultCommand.IsActive = false;
                ApplyCommand.IsActive = false;

                _applicationCommands.DefaultCommand.UnregisterCommand(DefaultCommand);
                _applicationCommands.ApplyCommand.UnregisterCommand(ApplyCommand);
            }

            if (_mainRegionViews != null)
            {
                // A set IsNotify flag is consumed instead of removing the view, so only a
                // navigation away with the flag clear removes this view from the RegionView.
                if (_mainRegionViews.IsNotify)
                    _mainRegionViews.IsNotify = false;
                else
                    _mainRegionViews?.Remove(this);
            }

        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Only the first ID seen is kept; later navigations with another ID don't change it.
            if (_hardwareId == null && navigationContext.Parameters.ContainsKey("Hardware ID"))
                _hardwareId = navigationContext.Parameters["Hardware ID"] as string;

            if (_isSmartFan)
            {
                _applicationCommands.DefaultCommand.RegisterCommand(DefaultCommand);
                _applicationCommands.ApplyCommand.RegisterCommand(ApplyCommand);

                DefaultCommand.IsActive = true;
                ApplyCommand.IsActive = true;
            }

            // The region is looked up only until one is found; the as-cast yields null if the
            // parameter isn't a RegionView, and the null-conditional calls then do nothing.
            if (_mainRegionViews == null)
                _mainRegionViews = navigationContext.Parameters["MainRegion"] as RegionView;

            _mainRegionViews?.Register(this);

            if (_timer != null)
            {
                // One immediate refresh fills in readings right away, since the first tick only
                // arrives after the one-second interval.
                timerTick(null, null);
                _timer.Start();
            }
        }

    }
}
