/*
 * Prism module for the Z490 boards. Its constructor upgrades stored user settings once and
 * publishes DeleteSettingsFile if the configuration can't be read. OnInitialized records in
 * AppProperties.SupportLibs whether the SMBIOS board name is one of three Z490 models, and starts
 * ELeetXCtrl initialization only for those. RegisterTypes maps the navigation names used
 * elsewhere, such as "Z490Main", to views.
 */
using ELeetX.Core;
using ELeetX.Core.Events;
using MyNetLibrary.WinRing0;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using System;
using System.Configuration;
using System.Windows;
using MyNetLibrary;
using Z490Lib.Hardware;
using Z490Lib.Hardware.Mainboard;
using Z490Lib.Models;
using Z490Lib.Properties;
using Z490Lib.Views;
using Z490Lib.Views.LEDs;
using Z490Lib.Views.LEDs.LightingEffects;
using Z490Lib.Views.Mains;
using Z590Lib.ViewModels.LEDs.LightingEffects;

namespace Z490Lib
{
    public class Z490LibModule : IModule
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IRegionManager _regionManager;

        public Z490LibModule(IEventAggregator ea, IRegionManager regionManager)
        {
            _eventAggregator = ea;
            _regionManager = regionManager;

            try
            {
                // Upgrade brings earlier stored user settings forward; clearing the flag and
                // saving makes this happen on one run only.
                if (Settings.Default.IsUpgradeRequired)
                {
                    Settings.Default.Upgrade();
                    Settings.Default.IsUpgradeRequired = false;
                    Settings.Default.Save();
                }
            }
            catch (ConfigurationErrorsException ex)
            {
                // A broken configuration surfaces as this exception, and the event hands the
                // settings file problem to whoever listens.
                ea.GetEvent<DeleteSettingsFile>()?.Publish(ex);
            }
        }

        /// <summary>
        /// The caller gets no task to await; the outcome reaches listeners through the Initialized
        /// event that InitializeAsync publishes.
        /// </summary>
        public async void OnInitialized(IContainerProvider containerProvider)
        {
            // Returns before touching any hardware when AppProperties.IsAppRunAlready is set.
            if (AppProperties.IsAppRunAlready) return;

            string productName = SMBIOS.Instance.Board.ProductName;
            if (productName == "Z490 FTW" || productName == "Z490 DARK" || productName == "Z490 DARK KINGPIN")
                AppProperties.SupportLibs.Add("Z490", true);
            else
            {
                // Other boards are recorded as unsupported and ELeetXCtrl is never initialized, so
                // its IsInitialized stays false.
                AppProperties.SupportLibs.Add("Z490", false);
                return;
            }

            await ELeetXCtrl.Instance.InitializeAsync(_eventAggregator);
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterDialog<Setup>("Z490Setup");
            containerRegistry.RegisterForNavigation<OverClocking>("Z490OverClocking");
            containerRegistry.RegisterForNavigation<Memory>("Z490Memory");
            containerRegistry.RegisterForNavigation<Monitoring>("Z490Monitoring");
            containerRegistry.RegisterForNavigation<SystemInfo>("Z490SystemInfo");
            containerRegistry.RegisterForNavigation<Views.Main>("Z490Main");
            // One LED page per board model, matching the two models for which LEDCreate builds a
            // controller.
            containerRegistry.RegisterForNavigation<LEDforE499>("Z490LEDforE499");
            containerRegistry.RegisterForNavigation<LEDforE497>("Z490LEDforE497");
            containerRegistry.RegisterForNavigation<StaticOn, StaticOnViewModel>("Z490LEDStaticOn");
            // The StaticOn page also shows a zone switched off.
            containerRegistry.RegisterForNavigation<StaticOn, StaticOnViewModel>("Z490LEDStaticOff");
            containerRegistry.RegisterForNavigation<Breathing, BreathingViewModel>("Z490LEDBreathing");
            containerRegistry.RegisterForNavigation<Rainbow, RainbowViewModel>("Z490LEDRainbow");
            containerRegistry.RegisterForNavigation<Pulse, PulseViewModel>("Z490LEDPulse");
            containerRegistry.RegisterForNavigation<RainbowWave, RainbowWaveViewModel>("Z490LEDRainbowWave");
            containerRegistry.RegisterForNavigation<Wave, WaveViewModel>("Z490LEDWave");
            containerRegistry.RegisterForNavigation<ColorStack, ColorStackViewModel>("Z490LEDColorStack");
            containerRegistry.RegisterForNavigation<Star, StarViewModel>("Z490LEDStar");
            containerRegistry.RegisterForNavigation<Temperature, TemperatureViewModel>("Z490LEDTemperature");
        }
    }
}
