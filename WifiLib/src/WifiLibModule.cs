using ELeetX.Core;
using Prism.Ioc;
using Prism.Modularity;
using WifiLib.Models;
using WifiLib.Views;

namespace WifiLib
{
    /// <summary>
    /// Prism module for the wifi page. The main window lists the Wifi product only when this module
    /// finds a wireless adapter.
    /// </summary>
    public class WifiLibModule : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
            IWifiCtrl wifiCtrl = containerProvider.Resolve<IWifiCtrl>();
            AppProperties.IsWifiLibSupport = wifiCtrl.WifiClient != null && wifiCtrl.WifiClient.Interfaces.Length > 0;
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // "WifiMain" is the ViewName of the Wifi product; the main page asks for "Wifi" + "Connected".
            containerRegistry.RegisterSingleton<IWifiCtrl, WifiCtrl>();
            containerRegistry.RegisterForNavigation<Main>("WifiMain");
            containerRegistry.RegisterForNavigation<Info>("WifiConnected");
        }
    }
}
