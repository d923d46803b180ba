// Stand-in for PrismApplication (Prism.Unity): builds the Unity container and the services, lets
// the program register its types and modules, creates the shell, then initializes the modules.
using System.Windows;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;

namespace Prism.Unity
{
    public abstract class PrismApplication : Application
    {
        public IContainerProvider Container => ContainerLocator.Container;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            var container = new UnityContainerExtension();
            ContainerLocator.SetContainerExtension(container);
            var catalog = new ModuleCatalog();
            container.RegisterInstance<IModuleCatalog>(catalog);
            container.RegisterSingleton<IEventAggregator, EventAggregator>();
            container.RegisterSingleton<IRegionManager, RegionManager>();
            container.RegisterSingleton<IDialogService, DialogService>();
            container.RegisterSingleton<IModuleManager, ModuleManager>();
            RegisterTypes(container);
            ConfigureModuleCatalog(catalog);

            Window shell = CreateShell();
            if (shell != null)
            {
                if (shell.DataContext == null && ViewModelLocator.GetAutoWireViewModel(shell) == null)
                    ViewModelLocationProvider.AutoWireViewModelChanged(shell);
                MainWindow = shell;
                InitializeShell(shell);
            }
            InitializeModules();
            OnInitialized();
        }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected virtual void ConfigureModuleCatalog(IModuleCatalog moduleCatalog)
        {
        }

        protected abstract Window CreateShell();

        protected virtual void InitializeShell(Window shell)
        {
        }

        protected virtual void InitializeModules() => Container.Resolve<IModuleManager>().Run();

        protected virtual void OnInitialized() => MainWindow?.Show();
    }
}
