/*
 * Backs the monitoring page. On construction it wraps the mainboard's voltage, temperature and fan
 * monitors in three collections and prepares a one-second timer that updates the mainboard's first
 * sub-hardware. The timer runs only while the page is shown: OnNavigatedTo starts it, and
 * OnNavigatedFrom or the window closing stops it. Navigation also supplies the hardware id and the
 * shared RegionView, with which the page registers itself.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using Prism.Mvvm;
using W999Lib.Models;
using System.Windows.Threading;
using Prism.Regions;
using Prism.Events;
using ELeetX.Core.Events;
using RegionView = Z590Lib.Models.RegionView;

namespace W999Lib.ViewModels.Mains
{
    class MonitoringViewModel : BindableBase, INavigationAware
    {
        public ObservableCollection<MonitorItemVM> VoltageItems { get; set; }
        public ObservableCollection<MonitorItemVM> TempItems { get; set; }
        public ObservableCollection<MonitorItemVM> FanItems { get; set; }

        private string _hardwareId;
        private RegionView _mainRegionViews;

        #region Key, Led, Multi select

        public MonitoringViewModel(IEventAggregator ea)
        {
            ea?.GetEvent<WindowsClosing>()?.Subscribe(onWindowsClosing);

            onInitialize();
        }

        private W999Lib.Models.ELeetXCtrl _eLeetX;
        private W999Lib.Hardware.Mainboard.IMainboard _mainboard;
        DispatcherTimer _timer;

        /// <summary>
        /// If the hardware layer is not initialized, the collections and timer stay null, and
        /// navigation then skips all refreshing.
        /// </summary>
        private void onInitialize()
        {
            _eLeetX = W999Lib.Models.ELeetXCtrl.Instance;
            if (!_eLeetX.IsInitialized)
            {
                return;
            }
            _mainboard = _eLeetX.Mainboard;
            // Updated once before the monitors are wrapped, so they start with readings.
            _mainboard.Mainboard.SubHardware[0].Update();

            VoltageItems = new ObservableCollection<MonitorItemVM>();
            for (int i = 0; i < _mainboard.VoltageMonitors.Count; i++)
            {
                VoltageItems.Add(new MonitorItemVM(_mainboard.VoltageMonitors[i]));
                
            }
            RaisePropertyChanged(nameof(VoltageItems));

            TempItems = new ObservableCollection<MonitorItemVM>();
            for (int i = 0; i < _mainboard.TemperatureMonitors.Count; i++)
            {
                TempItems.Add(new MonitorItemVM(_mainboard.TemperatureMonitors[i]));
                
            }
            RaisePropertyChanged(nameof(TempItems));

            FanItems = new ObservableCollection<MonitorItemVM>();
            for (int i = 0; i < _mainboard.FanMonitors.Count; i++)
            {
                FanItems.Add(new MonitorItemVM(_mainboard.FanMonitors[i]));
                
            }
            RaisePropertyChanged(nameof(FanItems));

            // Created but not started; OnNavigatedTo starts it.
            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromMilliseconds(1000);
            _timer.Tick += timerTick;
        }

        private void timerTick(object sender, EventArgs e)
        {
            _mainboard.Mainboard.SubHardware[0].Update();
        }

        private void onWindowsClosing()
        {
            _timer?.Stop();
        }

        #endregion

        #region INavigationAware

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return (navigationContext.Parameters[Parameter.HardwareId] as string == _hardwareId);
        }

        /// <summary>
        /// If the RegionView has IsNotify set, the flag is cleared and this page stays registered;
        /// otherwise the page removes itself from the RegionView.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            _timer?.Stop();

            if (_mainRegionViews != null)
            {
                if (_mainRegionViews.IsNotify)
                {
                    _mainRegionViews.IsNotify = false;
                }
                else
                {
                    _mainRegionViews?.Remove(this);
                }
            }
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The hardware id and the RegionView are taken from the first navigation that supplies
            // them and kept afterwards, but registration with the RegionView repeats on each
            // arrival.
            if (_hardwareId == null && navigationContext.Parameters.ContainsKey(Parameter.HardwareId))
            {
                _hardwareId = navigationContext.Parameters[Parameter.HardwareId] as string;
            }
            if(_mainRegionViews == null)
                _mainRegionViews = navigationContext.Parameters[Parameter.MainRegion] as RegionView;
            _mainRegionViews?.Register(this);

            if (_timer != null)
            {
                // An immediate update means the first readings appear without waiting a full
                // second after the page is shown.
                timerTick(null, null);

                _timer.Start();
            }
        }

        #endregion
    }
}
