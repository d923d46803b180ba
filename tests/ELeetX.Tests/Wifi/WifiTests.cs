using System.Linq;
using System.Threading;
using ELeetX.Core;
using ELeetX.Core.Events;
using NativeWifi;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using WifiLib;
using WifiLib.Models;
using WifiLib.ViewModels;
using Xunit;

namespace ELeetX.Tests.Wifi
{
    // The stand-in's adapter list and AppProperties are static: these tests run one at a time.
    public class WifiTests
    {
        /// <summary>Region "MainRegionWifi" of the Wifi page, holding the network list.</summary>
        private class ListRegion : IRegionManager
        {
            public InfoViewModel Info;

            public void RequestNavigate(string regionName, string source, NavigationParameters navigationParameters)
            {
                Assert.Equal(("MainRegionWifi", "WifiConnected"), (regionName, source));
                Info.OnNavigatedTo(new NavigationContext(source, navigationParameters));
            }
        }

        /// <summary>Starts the module with the given adapters, as the program does, and builds the Wifi page.</summary>
        private static (IWifiCtrl, MainViewModel, InfoViewModel) start(IEventAggregator ea, params WlanClient.WlanInterface[] adapters)
        {
            WlanClient.Adapters = adapters.ToList();
            var container = new UnityContainerExtension();
            container.RegisterSingleton<IWifiCtrl, WifiCtrl>();
            new WifiLibModule().OnInitialized(container);

            var wifiCtrl = container.Resolve<IWifiCtrl>();
            var region = new ListRegion { Info = new InfoViewModel(wifiCtrl) };
            return (wifiCtrl, new MainViewModel(ea, region, wifiCtrl), region.Info);
        }

        private static void show(MainViewModel main)
        {
            var parameters = new NavigationParameters();
            parameters.Add("Hardware ID", "Wifi");
            main.OnNavigatedTo(new NavigationContext("WifiMain", parameters));
        }

        private static void waitForList(IWifiCtrl wifiCtrl)
        {
            var updated = new ManualResetEventSlim();
            wifiCtrl.InterfaceInfoUpdated += (s, guid) => updated.Set();
            Assert.True(updated.Wait(5000));
        }

        [Fact]
        public void WifiPageListsTheNetworksOfTheAdapter()
        {
            var adapter = new WlanClient.WlanInterface("Wi-Fi");
            adapter.AddNetwork("Home", "0a:1b:2c:3d:4e:5f", -40, 5180000, Wlan.Dot11PhyType.VHT, true);
            adapter.AddNetwork("Cafe", "00:11:22:33:44:55", -70, 2437000, Wlan.Dot11PhyType.HT, false);
            var (wifiCtrl, main, info) = start(new EventAggregator(), adapter);
            Assert.True(AppProperties.IsWifiLibSupport);
            waitForList(wifiCtrl);

            show(main);

            var rows = info.NetworkItems.Select(n => (n.Name, n.MacAddress, n.Rssi, n.Channel, n.Band, n.PhyType, n.IsConnected));
            Assert.Equal(new[]
            {
                ("Home", "0A:1B:2C:3D:4E:5F", "-40dBm", 36, "5 GHz", "ac", true),
                ("Cafe", "00:11:22:33:44:55", "-70dBm", 6, "2.4 GHz", "n", false)
            }, rows);
        }

        [Fact]
        public void ANetworkHeardAgainShowsItsNewSignal()
        {
            var adapter = new WlanClient.WlanInterface("Wi-Fi");
            adapter.AddNetwork("Cafe", "00:11:22:33:44:55", -70, 2437000, Wlan.Dot11PhyType.HT, false);
            var ea = new EventAggregator();
            var gone = new ManualResetEventSlim();
            ea.GetEvent<WifiScanChanged>().Subscribe(isScan => gone.Set());
            var (wifiCtrl, _, info) = start(ea, adapter);
            waitForList(wifiCtrl);
            var list = new NavigationContext("WifiConnected", new NavigationParameters { { "Hardware ID", "Wi-Fi" } });
            info.OnNavigatedTo(list);
            Assert.Equal("60%", info.NetworkItems.Single().SignalQuality);

            // The adapter goes away and comes back, hearing the cafe nearer.
            var back = new WlanClient.WlanInterface("Wi-Fi");
            back.AddNetwork("Cafe", "00:11:22:33:44:55", -60, 2437000, Wlan.Dot11PhyType.HT, false);
            var updated = new ManualResetEventSlim();
            wifiCtrl.InterfaceInfoUpdated += (s, guid) => { if (guid == back.InterfaceGuid) updated.Set(); };
            WlanClient.Adapters.Clear();
            Assert.True(gone.Wait(5000));
            WlanClient.Adapters.Add(back);
            Assert.True(updated.Wait(5000));
            info.OnNavigatedTo(list);
            Assert.Equal("80%", info.NetworkItems.Single().SignalQuality);
        }

        [Fact]
        public void ShownPageTurnsScanningOn()
        {
            var adapter = new WlanClient.WlanInterface("Wi-Fi");
            adapter.AddNetwork("Home", "0a:1b:2c:3d:4e:5f", -40, 5180000, Wlan.Dot11PhyType.VHT, true);
            var scanned = new ManualResetEventSlim();
            // Heard before WifiCtrl's own handler, which under Mono cannot load (it names WPF's MessageBox).
            adapter.WlanNotification += n => scanned.Set();
            var (wifiCtrl, main, _) = start(new EventAggregator(), adapter);
            waitForList(wifiCtrl);
            Assert.False(scanned.IsSet);

            show(main);
            Assert.True(scanned.Wait(5000));
        }

        [Fact]
        public void ScanningGoesOnAfterAScanFailsToStart()
        {
            var adapter = new WlanClient.WlanInterface("Wi-Fi");
            adapter.AddNetwork("Home", "0a:1b:2c:3d:4e:5f", -40, 5180000, Wlan.Dot11PhyType.VHT, true);
            int scans = 0;
            // Each scan fails to start: the stand-in raises its notification within Scan(), so a
            // handler that throws makes Scan() throw, as wlanapi's refusal does.
            adapter.WlanNotification += n => { Interlocked.Increment(ref scans); throw new System.InvalidOperationException(); };
            var (wifiCtrl, main, _) = start(new EventAggregator(), adapter);
            waitForList(wifiCtrl);

            show(main);
            Assert.True(SpinWait.SpinUntil(() => scans >= 2, 5000));
        }

        [Fact]
        public void EndOfScanningIsPublished()
        {
            var ea = new EventAggregator();
            bool? published = null;
            ea.GetEvent<WifiScanChanged>().Subscribe(isScan => published = isScan);
            var adapter = new WlanClient.WlanInterface("Wi-Fi");
            adapter.AddNetwork("Home", "0a:1b:2c:3d:4e:5f", -40, 5180000, Wlan.Dot11PhyType.VHT, true);
            var (wifiCtrl, _, _) = start(ea, adapter);
            waitForList(wifiCtrl);
            Assert.True(wifiCtrl.IsScanState);

            // The adapter goes away.
            WlanClient.Adapters.Clear();
            Assert.True(SpinWait.SpinUntil(() => published != null, 5000));
            Assert.False(published);
        }

        [Fact]
        public void WithoutAnAdapterTheWifiProductIsNotListed()
        {
            AppProperties.IsWifiLibSupport = true;
            start(new EventAggregator());
            Assert.False(AppProperties.IsWifiLibSupport);
        }
    }
}
