using ELeetX.Core;
using ELeetX.Core.Events;
using MyNetLibrary;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using System.Configuration;
using Z590Lib.Models;
using Z590Lib.Properties;
using Z590Lib.Views.LEDs;
using Z590Lib.Views.LEDs.LightingEffects;
using Z590Lib.Views.Mains;

namespace Z590Lib
{
    /// <summary>
    /// Prism module for this board family. Beyond registering views, it does nothing unless the
    /// board's product name is one of the four listed in OnInitialized.
    /// </summary>
    public class Z590LibModule : IModule
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IRegionManager _regionManager;

        public Z590LibModule(IEventAggregator ea, IRegionManager regionManager)
        {
            _eventAggregator = ea;
            _regionManager = regionManager;

            try
            {
                // Upgrade copies user settings from an earlier application version. The flag is
                // cleared and saved so the copy runs only once.
                if (Settings.Default.IsUpgradeRequired)
                {
                    Settings.Default.Upgrade();
                    Settings.Default.IsUpgradeRequired = false;
                    Settings.Default.Save();
                }
            }
            catch (ConfigurationErrorsException ex)
            {
                // A corrupt user config file throws here. The error is passed on through
                // DeleteSettingsFile so that constructing the module does not fail.
                ea.GetEvent<DeleteSettingsFile>()?.Publish(ex);
            }
        }

        public async void OnInitialized(IContainerProvider containerProvider)
        {
            if (AppProperties.IsAppRunAlready) return;

            string productName = SMBIOS.Instance.Board.ProductName;
            // A "Z590" entry is recorded whether or not the board matches. Only matching boards go
            // on to open hardware access.
            if (productName == "Z590 FTW" || productName == "Z590 DARK" || productName == "Z590 FTW WIFI" || productName == "Z590 DARK WIFI")
                AppProperties.SupportLibs.Add("Z590", true);
            else
            {
                AppProperties.SupportLibs.Add("Z590", false);
                return;
            }

            await ELeetXCtrl.Instance.InitializeAsync(_eventAggregator);
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // These strings are navigation keys. "Z590Main" must stay equal to the ViewName that
            // ELeetXCtrl publishes after detection.
            containerRegistry.RegisterDialog<Setup>("Z590Setup");
            containerRegistry.RegisterForNavigation<OverClocking>("Z590OverClocking");
            containerRegistry.RegisterForNavigation<Memory>("Z590Memory");
            containerRegistry.RegisterForNavigation<Monitoring>("Z590Monitoring");
            containerRegistry.RegisterForNavigation<SystemInfo>("Z590SystemInfo");
            containerRegistry.RegisterForNavigation<Views.Main>("Z590Main");
            containerRegistry.RegisterForNavigation<LEDforE597>("Z590LEDforE597");
            containerRegistry.RegisterForNavigation<LEDforE599>("Z590LEDforE599");
            containerRegistry.RegisterForNavigation<StaticOn>("Z590LEDStaticOn");
            // The StaticOn page also shows a zone switched off.
            containerRegistry.RegisterForNavigation<StaticOn>("Z590LEDStaticOff");
            containerRegistry.RegisterForNavigation<Breathing>("Z590LEDBreathing");
            containerRegistry.RegisterForNavigation<Rainbow>("Z590LEDRainbow");
            containerRegistry.RegisterForNavigation<Pulse>("Z590LEDPulse");
            containerRegistry.RegisterForNavigation<RainbowWave>("Z590LEDRainbowWave");
            containerRegistry.RegisterForNavigation<Wave>("Z590LEDWave");
            containerRegistry.RegisterForNavigation<ColorStack>("Z590LEDColorStack");
            containerRegistry.RegisterForNavigation<Star>("Z590LEDStar");
            containerRegistry.RegisterForNavigation<Temperature>("Z590LEDTemperature");
        }
    }
}
