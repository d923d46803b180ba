/*
 * Hosts the views for one Wi-Fi adapter. On arrival it derives a region name from the "Hardware
 * ID" parameter, navigates that region to the connected view and turns scanning on. On leaving it
 * notifies child views through a shared RegionView and then turns scanning off. Children receive
 * the adapter name and that RegionView as navigation parameters. It also relays the end of a scan
 * to other components through the event aggregator.
 */
using MyNetLibrary;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Windows;
using WifiLib.Models;
using WifiLib.Views;

namespace WifiLib.ViewModels
{
    class MainViewModel : BindableBase, INavigationAware
    {
        public MainViewModel(IEventAggregator ea,
            IRegionManager regionManager,
            IWifiCtrl wifiCtrl)
        {
            // One RegionView is made per instance and passed to every child, so all children
            // register in the same list.
            _mainRegionViews = new RegionView();
            // Children compare this fixed name against interface names to find their adapter.
            _wifiName = "Wi-Fi";
            _eventAggregator = ea;
            // The null-conditional calls mean a missing aggregator or event simply skips the
            // subscription.
            _eventAggregator?.GetEvent<ELeetX.Core.Events.WindowDragMove>()?.Subscribe(onWindowDragMove);
            _eventAggregator?.GetEvent<ELeetX.Core.Events.WindowsClosing>()?.Subscribe(onWindowClose);
            _regionManager = regionManager;
            _wifiCtrl = wifiCtrl;
            _wifiCtrl.ScanStateChanged += onScanStateChanged;
        }

        private readonly IEventAggregator _eventAggregator;
        private readonly IRegionManager _regionManager;
        private readonly IWifiCtrl _wifiCtrl;

        private RegionView _mainRegionViews;

        private string _wifiName;
        public string WifiName
        {
            get { return _wifiName; }
        }

        /// <summary>
        /// The child view name is "Wifi" plus the path. The child receives the adapter's name as its
        /// "Hardware ID", along with the shared RegionView it registers with.
        /// </summary>
        private void navigate(string navigatePath)
        {
            // A null path skips navigation entirely.
            if (navigatePath != null)
            {
                NavigationParameters param = new NavigationParameters();
                param.Add("MainRegion", _mainRegionViews);
                param.Add("Hardware ID", _wifiName);
                _regionManager.RequestNavigate(RegionName, "Wifi" + navigatePath, param);
            }
        }

        private void onScanStateChanged(object sender, bool isScan)
        {
            // Only the change to not scanning is published; the start of a scan raises no event.
            if (isScan == false)
            {
                _eventAggregator?.GetEvent<ELeetX.Core.Events.WifiScanChanged>()?.Publish(isScan);
            }
        }

        private void showMessageBox(string msg)
        {
            // Builds a modal box with only the OK button visible.
            MyMessageBox msgBox = new MyMessageBox()
            {
                Title = "Wifi",
                BtnOK = { Content = "OK" },
                BtnCancel = { Visibility = Visibility.Collapsed },
                Message = { Text = msg }
            };
            msgBox.ShowDialog();
        }

        #region NavigationAware
        private string _hardwareId;
        private string _regionName;

        public string RegionName
        {
            get { return _regionName; }
            set { SetProperty<string>(ref _regionName, value); }
        }


        private void onWindowDragMove(bool isDragMove) { }
        private void onWindowClose() { }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return (navigationContext.Parameters["Hardware ID"] as string) == _hardwareId;
        }
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Children are notified before scanning is turned off.
            _mainRegionViews?.Notify(navigationContext);

            _wifiCtrl.IsScanOn = false;
        }
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (navigationContext.Parameters.ContainsKey("Hardware ID"))
            {
                // The region name changes only when the hardware ID differs; for example, an ID
                // "X" gives "MainRegionX". SetProperty raises change notification for RegionName.
                if (_hardwareId != navigationContext.Parameters["Hardware ID"] as string)
                {
                    _hardwareId = navigationContext.Parameters["Hardware ID"] as string;
                    RegionName = "MainRegion" + _hardwareId;
                }
            }
            // Navigates to the view named "WifiConnected" on every arrival, even when the ID did
            // not change.
            navigate("Connected");

            _wifiCtrl.IsScanOn = true;
        }
        #endregion NavigationAware
    }


}
