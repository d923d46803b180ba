/*
 * Shows voltage, temperature and fan readings from the mainboard's SuperIOmain monitors and
 * refreshes them once a second while the view is active. Each monitor object is wrapped in a
 * MonitorItemVM inside the collection for its kind, and timerTick asks SuperIOmain to update all
 * three monitor types. The DispatcherTimer is created but not started during construction.
 * OnNavigatedTo starts it after an immediate refresh, and OnNavigatedFrom and the WindowsClosing
 * event stop it.
 */
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using Z590Lib.Hardware;
using Z590Lib.Models;
using ELeetX.Core.Events;

namespace Z590Lib.ViewModels.Mains
{
    class MonitoringViewModel : BindableBase, INavigationAware
    {
        /// <summary>
        /// Taken from the "Hardware ID" navigation parameter on the first navigation that carries
        /// it, then kept for IsNavigationTarget.
        /// </summary>
        string _hardwareId;

        private RegionView _mainRegionViews;
        private ELeetXCtrl _eLeetX = null;
        private Hardware.Mainboard.IMainboard _mainboard = null;
        /// <summary> 監視ループ用のタイマー </summary>
        private DispatcherTimer _timer = null;
        /// <summary> Voltage data collection </summary>
        public ObservableCollection<MonitorItemVM> VoltageItems { get; set; }
        /// <summary> Temperature data collection </summary>
        public ObservableCollection<MonitorItemVM> TempItems { get; set; }
        /// <summary> Fan Speed data collection </summary>
        public ObservableCollection<MonitorItemVM>  FanItems { get; set; } 

        /// <summary>
        /// Constructor
        /// </summary>
        public MonitoringViewModel(IEventAggregator ea)
        {
            // The WindowsClosing subscription stops the timer when the window closes, even without
            // a navigation away.
            if (ea != null)
            {
                ea.GetEvent<WindowsClosing>()?.Subscribe(onWindowsClosing);
            }

            onInitialize();
        }

        private void onInitialize()
        {
            _eLeetX = ELeetXCtrl.Instance;

            // Without an initialized singleton or a mainboard, the collections and _timer stay
            // null, so OnNavigatedTo never starts a timer.
            if (!_eLeetX.IsInitialized) return;
            _mainboard  = _eLeetX.Mainboard;
            if (_mainboard == null) return;

            // One update runs before the item view models are built, so the monitors have been
            // read once before they are wrapped.
            timerTick(null, null);

            //[ExtremeXTREME]ELEET X1 Voltage showing
            VoltageItems = new ObservableCollection<MonitorItemVM>();
            // One MonitorItemVM is created per voltage monitor, in SuperIOmain's order; the
            // temperature and fan collections below follow the same pattern.
            for (int i = 0; i < _mainboard.SuperIOmain.VoltageMonitors.Count; i++)
            {
                VoltageItems.Add(new MonitorItemVM(_mainboard.SuperIOmain.VoltageMonitors[i]));
            }
            RaisePropertyChanged("VoltageItems");

            //[ExtremeXTREME]ELEET X1 Temperature showing
            TempItems = new ObservableCollection<MonitorItemVM>();
            for (int i = 0; i < _mainboard.SuperIOmain.TemperatureMonitors.Count; i++)
            {
                TempItems.Add(new MonitorItemVM(_mainboard.SuperIOmain.TemperatureMonitors[i]));
            }
            RaisePropertyChanged("TempItems");

            //[ExtremeXTREME]ELEET X1 Fan Speed showing
            FanItems = new ObservableCollection<MonitorItemVM>();
            for (int i = 0; i < _mainboard.SuperIOmain.FanMonitors.Count; i++)
            {
                FanItems.Add(new MonitorItemVM(_mainboard.SuperIOmain.FanMonitors[i]));
            }
            RaisePropertyChanged("FanItems");

            // Timer
            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromMilliseconds(1000);
            _timer.Tick += timerTick;
        }

        /// <summary>監視ループ </summary>
        private void timerTick(object sender, EventArgs e)
        {
            // This is reached only after onInitialize has set _mainboard: the direct call follows
            // its null check, and the timer exists only afterwards.
            _mainboard.SuperIOmain.UpdateMonitor(MonitorType.Voltage);
            _mainboard.SuperIOmain.UpdateMonitor(MonitorType.Temperature);
            _mainboard.SuperIOmain.UpdateMonitor(MonitorType.Fan);
        }
        #region "INavigationAware"
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return (navigationContext.Parameters["Hardware ID"] as string) == _hardwareId;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // 監視ループタイマーを停止
            if (_timer != null)
            {
                _timer.Stop();
            }

            if (_mainRegionViews != null)
            {
                // When the RegionView has IsNotify set, the flag is cleared and this view model
                // stays registered; otherwise it is removed.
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
                _hardwareId = navigationContext.Parameters["Hardware ID"] as string;
            }

            if (_mainRegionViews == null)
            {
                _mainRegionViews = navigationContext.Parameters["MainRegion"] as RegionView;
            }
            _mainRegionViews?.Register(this);

            // 監視ループタイマーを開始
            if (_timer != null)
            {
                // Refreshing first spares the view a full second before its first update.
                timerTick(null, null);
                _timer.Start();
            }
        }
        #endregion

        #region "Event"
        private void onWindowsClosing()
        {
            _timer?.Stop();
        }
        #endregion
    }
}
