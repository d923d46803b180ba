using ELeetX.Core;
using ELeetX.Core.Events;
using MyNetLibrary;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using System.Configuration;
using X570Lib.Models;
using X570Lib.Properties;
using X570Lib.Views.LEDs;
using X570Lib.Views.LEDs.LightingEffects;
using X570Lib.Views.Mains;
using Effects = Z590Lib.Views.LEDs.LightingEffects;

namespace X570Lib
{
    /// <summary>
    /// Prism module for this board family. Beyond registering views, it does nothing unless the
    /// board's product name is one of the four listed in OnInitialized.
    /// </summary>
    public class X570LibModule : IModule
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IRegionManager _regionManager;

        public X570LibModule(IEventAggregator ea, IRegionManager regionManager)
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
            // An "X570" entry is recorded whether or not the board matches. Only matching boards go
            // on to open hardware access.
            if (productName == "X570 FTW" || productName == "X570 DARK" || productName == "X570 FTW WIFI" || productName == "X570 DARK WIFI")
                AppProperties.SupportLibs.Add("X570", true);
            else
            {
                AppProperties.SupportLibs.Add("X570", false);
                return;
            }

            await ELeetXCtrl.Instance.InitializeAsync(_eventAggregator);
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // These strings are navigation keys. "X570Main" must stay equal to the ViewName that
            // ELeetXCtrl publishes after detection.
            containerRegistry.RegisterDialog<Setup>("X570Setup");
            containerRegistry.RegisterForNavigation<OverClocking>("X570OverClocking");
            containerRegistry.RegisterForNavigation<Memory>("X570Memory");
            containerRegistry.RegisterForNavigation<Monitoring>("X570Monitoring");
            containerRegistry.RegisterForNavigation<SystemInfo>("X570SystemInfo");
            containerRegistry.RegisterForNavigation<Views.Main>("X570Main");
            containerRegistry.RegisterForNavigation<LEDforA577>("X570LEDforA577");
            containerRegistry.RegisterForNavigation<LEDforA579>("X570LEDforA579");
            // The effects share Z590's models, so their pages are Z590's, but for Breathing, whose
            // view model this board has.
            containerRegistry.RegisterForNavigation<Effects.StaticOn>("X570LEDStaticOn");
            // The StaticOn page also shows a zone switched off.
            containerRegistry.RegisterForNavigation<Effects.StaticOn>("X570LEDStaticOff");
            containerRegistry.RegisterForNavigation<Breathing>("X570LEDBreathing");
            containerRegistry.RegisterForNavigation<Effects.Rainbow>("X570LEDRainbow");
            containerRegistry.RegisterForNavigation<Effects.Pulse>("X570LEDPulse");
            containerRegistry.RegisterForNavigation<Effects.RainbowWave>("X570LEDRainbowWave");
            containerRegistry.RegisterForNavigation<Effects.Wave>("X570LEDWave");
            containerRegistry.RegisterForNavigation<Effects.ColorStack>("X570LEDColorStack");
            containerRegistry.RegisterForNavigation<Effects.Star>("X570LEDStar");
            containerRegistry.RegisterForNavigation<Effects.Temperature>("X570LEDTemperature");
        }
    }
}
