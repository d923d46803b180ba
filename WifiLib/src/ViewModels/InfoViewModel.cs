/*
 * Keeps the list of Wi-Fi networks seen by one adapter, chosen by the "Hardware ID" navigation
 * parameter. The list is refreshed whenever the controller reports new info for that adapter's
 * GUID. Each network gets one NetworkItemVM, kept by MAC address for the life of this view model,
 * so a network that drops out of a scan and returns reuses its item. On navigation the view model
 * registers with the shared RegionView, through which the parent passes on its own navigation
 * away.
 */
using NativeWifi;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Collections.ObjectModel;
using WifiLib.Models;
using System.Collections.Generic;

namespace WifiLib.ViewModels
{
    class InfoViewModel :BindableBase , INavigationAware
    {
        private string _hardwareId;
        public ObservableCollection<NetworkItemVM> NetworkItems { get; set; } = new ObservableCollection<NetworkItemVM>();
        /// <summary>
        /// Holds every item ever created, keyed by MAC address, including items absent from the
        /// latest scan.
        /// </summary>
        private Dictionary<string, NetworkItemVM> _networkVMs = new Dictionary<string, NetworkItemVM>();

        private RegionView _mainRegionViews;

        private readonly IWifiCtrl _wifiCtrl;
        private InterfaceInfo _interfaceInfo;

        public InfoViewModel(IWifiCtrl wifiCtrl)
        {
            _wifiCtrl = wifiCtrl;
            _wifiCtrl.InterfaceInfoUpdated += onInterfaceInfoUpdated;
        }

        private void onInterfaceInfoUpdated(object sender, Guid guid)
        {
            // Updates for other adapters are ignored.
            if(_interfaceInfo.InterfaceGuid == guid)
            {
                updateInfos();
            }
        }

        private void updateInfos()
        {
            // The adapter is matched by interface name against _hardwareId; with no match, the
            // list stays as it was.
            foreach (var i in _wifiCtrl.WifiClient.Interfaces)
            {
                if (i.InterfaceName == _hardwareId)
                {
                    _interfaceInfo = _wifiCtrl.GetInterfaceInfo(i.InterfaceGuid);
                    updateNetworks();
                    break;
                }
            }
        }
        private void updateNetworks()
        {
            ObservableCollection<NetworkItemVM> items = new ObservableCollection<NetworkItemVM>();

            // Every remembered item that is not connected is first marked as without signal, which
            // drops its RSSI to -100. Items found again below overwrite this with live values,
            // while connected items keep their state.
            foreach (var item in _networkVMs.Values)
            {
                if (!item.IsConnected)
                {
                    item.IsNoSignal = true;
                }
            }

            foreach (var item in _interfaceInfo.Networks)
            {
                NetworkItemVM networkItemVM;
                if (_networkVMs.ContainsKey(item.MacAddress))
                {
                    networkItemVM = _networkVMs[item.MacAddress];
                    networkItemVM.IsNoSignal = false;
                    networkItemVM.Quality = item.SignalQuality;
                    networkItemVM.RssiValue = item.Rssi;
                    networkItemVM.IsConnected = item.IsConnected;
                }
                else
                {
                    networkItemVM = new NetworkItemVM(item);
                    _networkVMs.Add(item.MacAddress, networkItemVM);
                }
                items.Add(networkItemVM);
            }
            // The collection is replaced rather than edited, and the auto property raises nothing
            // itself, hence the explicit notification.
            NetworkItems = items;

            RaisePropertyChanged("NetworkItems");
        }


        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return (navigationContext.Parameters["Hardware ID"] as string) == _hardwareId;
        }
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {

            // A set IsNotify flag means the parent's RegionView is calling in, so the flag is
            // cleared and this view stays registered; any other navigation away unregisters it.
            if (_mainRegionViews != null && _mainRegionViews.IsNotify)
            {
                _mainRegionViews.IsNotify = false;
            }
            else
            {
                _mainRegionViews?.Remove(this);
            }
        }
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The hardware ID is taken only from the first navigation; later parameters never
            // change it.
            if(_hardwareId == null)
            {
                if (navigationContext.Parameters.ContainsKey("Hardware ID"))
                {
                    _hardwareId = navigationContext.Parameters["Hardware ID"] as string;
                }
            }

            updateInfos();

            if (_mainRegionViews == null)
            {
                // The RegionView is captured once, and Register ignores repeat calls, so coming
                // back does not add a duplicate.
                _mainRegionViews = navigationContext.Parameters["MainRegion"] as RegionView;
            }
            _mainRegionViews?.Register(this);
        }
    }

}
