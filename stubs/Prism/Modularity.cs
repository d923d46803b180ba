// Stand-in for Prism.Modularity: modules and the catalog the application initializes them from.
using System;
using System.Collections.Generic;
using Prism.Ioc;

namespace Prism.Modularity
{
    public interface IModule
    {
        void RegisterTypes(IContainerRegistry containerRegistry);

        void OnInitialized(IContainerProvider containerProvider);
    }

    public interface IModuleCatalog
    {
        IEnumerable<Type> Modules { get; }

        IModuleCatalog AddModule(Type moduleType);
    }

    public class ModuleCatalog : IModuleCatalog
    {
        private readonly List<Type> _modules = new List<Type>();

        public IEnumerable<Type> Modules => _modules;

        public IModuleCatalog AddModule(Type moduleType)
        {
            if (!typeof(IModule).IsAssignableFrom(moduleType))
                throw new ArgumentException($"{moduleType} is not an IModule.");
            _modules.Add(moduleType);
            return this;
        }
    }

    public static class ModuleCatalogExtensions
    {
        public static IModuleCatalog AddModule<T>(this IModuleCatalog catalog) where T : IModule => catalog.AddModule(typeof(T));
    }

    public interface IModuleManager
    {
        void Run();
    }

    /// <summary>Builds every module of the catalog, then calls RegisterTypes and OnInitialized on each, in order.</summary>
    public class ModuleManager : IModuleManager
    {
        private readonly IModuleCatalog _catalog;
        private readonly IContainerExtension _container;

        public ModuleManager(IModuleCatalog catalog, IContainerExtension container)
        {
            _catalog = catalog;
            _container = container;
        }

        public void Run()
        {
            foreach (Type type in _catalog.Modules)
            {
                var module = (IModule)_container.Resolve(type);
                module.RegisterTypes(_container);
                module.OnInitialized(_container);
            }
        }
    }
}
