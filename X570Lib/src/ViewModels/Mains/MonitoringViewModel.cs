/*
 * Shows voltage, temperature and fan readings from the mainboard's main super I/O chip, with one
 * item per monitor. A DispatcherTimer is created during initialization but started only in
 * OnNavigatedTo; once running, it asks the chip every second to refresh all three monitor types.
 * Each MonitorItemVM then receives new text through its monitor's MonitorChanged event. When the
 * fan controller reports support, the Default and Apply commands are registered with the
 * application-wide composite commands while the view is shown and unregistered on leaving. Closing
 * the window or navigating away stops the timer.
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
using X570Lib.Hardware;
using X570Lib.Hardware.Mainboard;
using X570Lib.Models;
using X570Lib.Models.Fans;
using X570Lib.ViewModels.Fans;
using Z590Lib.Hardware;
using Z590Lib.Hardware.Mainboard;
using RegionView = Z590Lib.Models.RegionView;

namespace X570Lib.ViewModels.Mains
{
    class MonitoringViewModel : BindableBase, INavigationAware
    {
        private string _hardwareId;
        private RegionView _mainRegionViews;
        private IApplicationCommands _applicationCommands;
        private bool _isSmartFan;
        private ELeetXCtrl _eLeetX;
        private IMainboard _mainboard;
        private System.Windows.Threading.DispatcherTimer _timer;

        public ObservableCollection<MonitorItemVM> VoltageItems { get; set; }
        public ObservableCollection<MonitorItemVM> TempItems { get; set; }
        public ObservableCollection<FanItemVM> FanItems { get; set; }

        private FanControl _fanControl = FanControl.Instance;

        public MonitoringViewModel(IEventAggregator ea, IApplicationCommands applicationCommands)
        {
            if (ea != null)
            {
                var wclosing = ea.GetEvent<WindowsClosing>();
                wclosing?.Subscribe(onWindowsClosing);
            }

            IsSmartFan = _fanControl.IsSupported;

            // DefaultCommand and ApplyCommand stay null when smart fan is unsupported, so the
            // navigation methods guard every use of them with _isSmartFan.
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
            get { return _isSmartFan; }
            set { SetProperty(ref _isSmartFan, value); }
        }

        private void onInitialize()
        {
            _eLeetX = ELeetXCtrl.Instance;

            // Without an initialized controller or a mainboard, the item collections and the timer
            // are left null.
            if (!_eLeetX.IsInitialized)
                return;

            _mainboard = _eLeetX.Mainboard;

            if (_mainboard == null)
                return;

            // Refreshes the readings before the items are built, so each MonitorItemVM takes a
            // current value from its monitor in its constructor.
            timerTick(null, null);

            VoltageItems = new ObservableCollection<MonitorItemVM>();
            for (int i = 0; i < _mainboard.SuperIOmain.VoltageMonitors.Count; i++)
            {
                VoltageItems.Add(new MonitorItemVM(_mainboard.SuperIOmain.VoltageMonitors[i]));
            }
            RaisePropertyChanged("VoltageItems");

            TempItems = new ObservableCollection<MonitorItemVM>();
            for (int i = 0; i < _mainboard.SuperIOmain.TemperatureMonitors.Count; i++)
            {
                TempItems.Add(new MonitorItemVM(_mainboard.SuperIOmain.TemperatureMonitors[i]));
            }
            RaisePropertyChanged("TempItems");

            FanItems = new ObservableCollection<FanItemVM>();
            var fanMonitors = _mainboard.SuperIOmain.FanMonitors.ToArray();
            for (int i = 0; i < fanMonitors.Length; i++)
            {
                FanItems.Add(new FanItemVM(fanMonitors[i]));
            }
            RaisePropertyChanged("FanItems");

            // The timer is not started here; OnNavigatedTo starts it, so polling runs only while
            // the view is shown.
            _timer = new System.Windows.Threading.DispatcherTimer();
            _timer.Interval = TimeSpan.FromMilliseconds(1000);
            _timer.Tick += new EventHandler(timerTick);
        }
        private void timerTick(object sender, EventArgs e)
        {
            _mainboard.SuperIOmain.UpdateMonitor(MonitorType.Voltage);
            _mainboard.SuperIOmain.UpdateMonitor(MonitorType.Temperature);
            _mainboard.SuperIOmain.UpdateMonitor(MonitorType.Fan);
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

        /// <summary>
        /// Asks the fan controller to reload defaults for every fan item, keyed by each item's
        /// PropertyName.
        /// </summary>
        private void onDefault()
        {
            for (int i = 0; i < FanItems.Count; i++)
            {
                _fanControl.LoadDefault(FanItems[i].PropertyName);
            }
        }

        #region  INavigationAware
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Navigation reuses this instance only for the same hardware ID. Before the first
            // OnNavigatedTo the stored ID is null, which matches a request that carries no ID.
            var hardwareID = navigationContext.Parameters["Hardware ID"] as String;
            return hardwareID == _hardwareId;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            _timer?.Stop();

            if (_isSmartFan)
            {
                DefaultCommand.IsActive = false;
                ApplyCommand.IsActive = false;
                _applicationCommands.DefaultCommand.UnregisterCommand(DefaultCommand);
                _applicationCommands.ApplyCommand.UnregisterCommand(ApplyCommand);
            }

            // While the region view has IsNotify set, the flag is cleared once and this model
            // stays registered; otherwise the model is removed from the region view.
            if (_mainRegionViews != null)
            {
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
            // The hardware ID is captured once, on the first navigation that carries it.
            if (_hardwareId == null && navigationContext.Parameters.ContainsKey("Hardware ID"))
            {
                _hardwareId = navigationContext.Parameters["Hardware ID"] as String;
            }

            if (_isSmartFan)
            {
                _applicationCommands.DefaultCommand.RegisterCommand(DefaultCommand);
                _applicationCommands.ApplyCommand.RegisterCommand(ApplyCommand);

                DefaultCommand.IsActive = true;
                ApplyCommand.IsActive = true;
            }

            if (_mainRegionViews == null)
            {
                _mainRegionViews = navigationContext.Parameters["MainRegion"] as RegionView;
            }
            _mainRegionViews?.Register(this);

            // Refreshes immediately so readings are current on arrival, then resumes one-second
            // polling. The timer is null when initialization found no hardware.
            if (_timer != null)
            {
                timerTick(null, null);
                _timer.Start();
            }
        }
        #endregion
    }

    public class MonitorItemVM : BindableBase
    {
        private Monitor _monitor;
        private string _value;

        /// <summary>
        /// Takes the name and the initial formatted value from the monitor, then follows its
        /// MonitorChanged event, copying each new display string into Value.
        /// </summary>
        public MonitorItemVM(Monitor monitor)
        {
            _monitor = monitor;
            _monitor.MonitorChanged += monitorChangedHandler;
            Name = _monitor.Name;
            Value = _monitor.GetValueStr(_monitor.Value);
        }

        private void monitorChangedHandler(object sender, string e)
        {
            Value = e;
        }

        public string Name { get; private set; }

        public string Value
        {
            get { return _value; }
            set { SetProperty(ref _value, value); }
        }
    }
}
