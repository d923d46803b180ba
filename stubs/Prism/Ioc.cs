// Stand-in for Prism.Ioc over the Unity container (the served Unity 5.11.10 package).
using System;
using System.Collections.Generic;
using Unity;
using Unity.Lifetime;

namespace Prism.Ioc
{
    public interface IContainerProvider
    {
        object Resolve(Type type);
    }

    public interface IContainerRegistry
    {
        IContainerRegistry RegisterInstance(Type type, object instance);

        IContainerRegistry RegisterSingleton(Type from, Type to);

        IContainerRegistry Register(Type from, Type to);

        bool IsRegistered(Type type);
    }

    public interface IContainerExtension : IContainerProvider, IContainerRegistry
    {
    }

    public static class ContainerLocator
    {
        public static IContainerExtension Container { get; private set; }

        public static void SetContainerExtension(IContainerExtension container) => Container = container;
    }

    public class UnityContainerExtension : IContainerExtension
    {
        public UnityContainerExtension() : this(new UnityContainer())
        {
        }

        public UnityContainerExtension(IUnityContainer container)
        {
            Instance = container;
            RegisterInstance(typeof(IContainerExtension), this);
            RegisterInstance(typeof(IContainerProvider), this);
            RegisterInstance(typeof(IContainerRegistry), this);
        }

        public IUnityContainer Instance { get; }

        public IContainerRegistry RegisterInstance(Type type, object instance)
        {
            Instance.RegisterInstance(type, instance);
            return this;
        }

        public IContainerRegistry RegisterSingleton(Type from, Type to)
        {
            Instance.RegisterType(from, to, new ContainerControlledLifetimeManager());
            return this;
        }

        public IContainerRegistry Register(Type from, Type to)
        {
            Instance.RegisterType(from, to);
            return this;
        }

        public bool IsRegistered(Type type) => Instance.IsRegistered(type);

        public object Resolve(Type type) => Instance.Resolve(type);

    }

    public static class ContainerExtensions
    {
        public static T Resolve<T>(this IContainerProvider provider) => (T)provider.Resolve(typeof(T));

        public static IContainerRegistry RegisterInstance<T>(this IContainerRegistry registry, T instance)
            => registry.RegisterInstance(typeof(T), instance);

        public static IContainerRegistry RegisterSingleton<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom
            => registry.RegisterSingleton(typeof(TFrom), typeof(TTo));

        public static IContainerRegistry RegisterSingleton<T>(this IContainerRegistry registry)
            => registry.RegisterSingleton(typeof(T), typeof(T));

        public static IContainerRegistry Register<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom
            => registry.Register(typeof(TFrom), typeof(TTo));

        /// <summary>Registers a view under a navigation key; RequestNavigate builds it by that key.</summary>
        public static IContainerRegistry RegisterForNavigation<TView>(this IContainerRegistry registry, string name = null)
        {
            ViewRegistry.Register(name ?? typeof(TView).Name, typeof(TView));
            return registry;
        }

        public static IContainerRegistry RegisterForNavigation<TView, TViewModel>(this IContainerRegistry registry, string name = null)
        {
            Mvvm.ViewModelLocationProvider.Register(typeof(TView).ToString(), typeof(TViewModel));
            return registry.RegisterForNavigation<TView>(name);
        }

        /// <summary>Registers a dialog's view under its key; IDialogService.ShowDialog builds it by that key.</summary>
        public static IContainerRegistry RegisterDialog<TView>(this IContainerRegistry registry, string name = null)
            => registry.RegisterForNavigation<TView>(name);
    }

    /// <summary>The view types registered by key, for navigation and dialogs.</summary>
    public static class ViewRegistry
    {
        private static readonly Dictionary<string, Type> _views = new Dictionary<string, Type>();

        public static void Register(string name, Type viewType)
        {
            lock (_views) _views[name] = viewType;
        }

        public static Type GetViewType(string name)
        {
            lock (_views)
                return _views.TryGetValue(name, out Type type) ? type
                    : throw new KeyNotFoundException($"No view is registered as '{name}'.");
        }
    }
}
