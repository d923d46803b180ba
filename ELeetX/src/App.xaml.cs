using ELeetX.Core;
using ELeetX.Core.Events;
using ELeetX.Core.Interfaces;
using ELeetX.Models;
using ELeetX.Properties;
using ELeetX.ViewModels;
using ELeetX.Views;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Mvvm;
using Prism.Unity;
using System.Collections.Generic;
using System.Configuration;
using System.Threading;
using System.Windows;

namespace ELeetX
{
    /// <summary>
    /// The program's start. The main window comes first, so that it hears DeleteSettingsFile; then
    /// the board modules record in SupportLibs whether their board is here and start its hardware;
    /// the main window's view model is made last: it shuts the program down unless a board is
    /// supported, and it is subscribed to Initialized before a board's start, which awaits first,
    /// publishes it.
    /// </summary>
    public partial class App : PrismApplication
    {
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterSingleton<IApplicationCommands, ApplicationCommands>();
            containerRegistry.RegisterSingleton<IUpdateOnLine, UpdateOnLine>();
            containerRegistry.RegisterSingleton<IHotkeysCtrl, HotkeysCtrl>();
        }

        protected override void ConfigureModuleCatalog(IModuleCatalog moduleCatalog)
        {
            moduleCatalog.AddModule<Z590Lib.Z590LibModule>();
            moduleCatalog.AddModule<Z490Lib.Z490LibModule>();
            moduleCatalog.AddModule<Z790Lib.Z790LibModule>();
            moduleCatalog.AddModule<X570Lib.X570LibModule>();
            moduleCatalog.AddModule<W999Lib.W999LibModule>();
            moduleCatalog.AddModule<WifiLib.WifiLibModule>();
        }

        protected override Window CreateShell()
        {
            AppProperties.SupportLibs = new Dictionary<string, bool>();
            // A second start: the modules give way; the main window's view model takes the mutex.
            AppProperties.IsAppRunAlready = Mutex.TryOpenExisting("ELeetX1", out var running);
            running?.Dispose();
            var shell = Container.Resolve<MainWindow>();
            ViewModelLocator.SetAutoWireViewModel(shell, false);
            try
            {
                // A corrupt user config file throws on the first read of a setting.
                _ = Settings.Default.IsStartMinimized;
            }
            catch (ConfigurationErrorsException ex)
            {
                Container.Resolve<IEventAggregator>().GetEvent<DeleteSettingsFile>().Publish(ex);
            }
            return shell;
        }

        protected override void OnInitialized()
        {
            MainWindow.DataContext = Container.Resolve<MainWindowViewModel>();
            base.OnInitialized();
        }
    }
}
