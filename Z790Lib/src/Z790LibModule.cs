using System;
using System.Collections.Generic;
using System.Configuration;
using ELeetX.Core;
using ELeetX.Core.Enums;
using ELeetX.Core.Events;
using MyNetLibrary;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Z790Lib.Models;
using Z790Lib.Properties;
using Z790Lib.Views.LEDs;
using Z790Lib.Views.LEDs.LightingEffects;
using Z790Lib.Views.Mains;

namespace Z790Lib
{
    /// <summary>
    /// Prism module for the Z690 and Z790 boards. Beyond registering views, it does nothing unless
    /// the board's product name is one of ModelNames.
    /// </summary>
    public class Z790LibModule : IModule
    {
        /// <summary>
        /// The boards by SMBIOS product name, with the model code that the hardware classes and the
        /// LED pages compare (chosen values, see README).
        /// </summary>
        public static readonly Dictionary<string, string> ModelNames = new Dictionary<string, string>
        {
            { "Z690 FTW", "E698" },
            { "Z690 DARK", "E699" },
            { "Z790 FTW", "E798" },
            { "Z790 DARK", "E799" },
        };

        private readonly IEventAggregator _eventAggregator;
        private readonly IRegionManager _regionManager;

        public Z790LibModule(IEventAggregator ea, IRegionManager regionManager)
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
            // A "Z790" entry is recorded whether or not the board matches. Only matching boards go
            // on to open hardware access.
            if (productName != null && ModelNames.TryGetValue(productName, out string modelName))
                AppProperties.SupportLibs.Add("Z790", true);
            else
            {
                AppProperties.SupportLibs.Add("Z790", false);
                return;
            }

            await ELeetXCtrl.Instance.InitializeAsync(_eventAggregator, modelName);
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // These strings are navigation keys. "Z790Main" must stay equal to the ViewName that
            // ELeetXCtrl publishes after detection.
            containerRegistry.RegisterDialog<Setup>("Z790Setup");
            containerRegistry.RegisterForNavigation<OverClocking>("Z790OverClocking");
            containerRegistry.RegisterForNavigation<Memory>("Z790Memory");
            containerRegistry.RegisterForNavigation<Monitoring>("Z790Monitoring");
            containerRegistry.RegisterForNavigation<SystemInfo>("Z790SystemInfo");
            containerRegistry.RegisterForNavigation<Views.Main>("Z790Main");
            containerRegistry.RegisterForNavigation<LEDforE698>("Z790LEDforE698");
            containerRegistry.RegisterForNavigation<LEDforE699>("Z790LEDforE699");
            containerRegistry.RegisterForNavigation<LEDforE798>("Z790LEDforE798");
            containerRegistry.RegisterForNavigation<LEDforE799>("Z790LEDforE799");
            // The StaticOn page also shows a zone switched off.
            registerEffect<StaticOn>(containerRegistry, LightEffectEnum.NONE);
            registerEffect<StaticOn>(containerRegistry, LightEffectEnum.STATIC);
            registerEffect<Breathing>(containerRegistry, LightEffectEnum.BREATHING);
            registerEffect<Rainbow>(containerRegistry, LightEffectEnum.RAINBOW);
            registerEffect<Pulse>(containerRegistry, LightEffectEnum.PULSE);
            registerEffect<RainbowWave>(containerRegistry, LightEffectEnum.RAINBOW_WAVE);
            registerEffect<Wave>(containerRegistry, LightEffectEnum.WAVE);
            registerEffect<Star>(containerRegistry, LightEffectEnum.STAR);
            registerEffect<ColorStack>(containerRegistry, LightEffectEnum.COLOR_STACK);
            registerEffect<Temperature>(containerRegistry, LightEffectEnum.TEMPERATURE);
        }

        /// <summary>
        /// The effect page's key is "Z790LED" and the effect's name, and an effect has several
        /// names of one value (ToString gives any of them): each is registered.
        /// </summary>
        private static void registerEffect<TView>(IContainerRegistry containerRegistry, LightEffectEnum effect)
        {
            foreach (string name in Enum.GetNames(typeof(LightEffectEnum)))
                if ((LightEffectEnum)Enum.Parse(typeof(LightEffectEnum), name) == effect)
                    containerRegistry.RegisterForNavigation<TView>("Z790LED" + name);
        }
    }
}
