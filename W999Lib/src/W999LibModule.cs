using ELeetX.Core;
using ELeetX.Core.Events;
using MyNetLibrary;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using System.Configuration;
using W999Lib.Models;
using W999Lib.Properties;
using W999Lib.Views.Mains;

namespace W999Lib
{
    /// <summary>
    /// Prism module for the W999 board. Beyond registering views, it does nothing unless the
    /// board's SMBIOS product name is "W999".
    /// </summary>
    public class W999LibModule : IModule
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IRegionManager _regionManager;

        public W999LibModule(IEventAggregator ea, IRegionManager regionManager)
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

            // A "W999" entry is recorded whether or not the board matches. Only the W999 goes on
            // to open hardware access.
            if (SMBIOS.Instance.Board.ProductName == "W999")
                AppProperties.SupportLibs.Add("W999", true);
            else
            {
                AppProperties.SupportLibs.Add("W999", false);
                return;
            }

            await ELeetXCtrl.Instance.InitializeAsync(_eventAggregator);
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // These strings are navigation keys. "W999Main" must stay equal to the ViewName that
            // ELeetXCtrl publishes after detection.
            containerRegistry.RegisterDialog<Setup>("W999Setup");
            containerRegistry.RegisterForNavigation<OverClocking>("W999OverClocking");
            containerRegistry.RegisterForNavigation<Memory>("W999Memory");
            containerRegistry.RegisterForNavigation<Monitoring>("W999Monitoring");
            containerRegistry.RegisterForNavigation<SystemInfo>("W999SystemInfo");
            containerRegistry.RegisterForNavigation<Views.Main>("W999Main");
        }
    }
}
