// Stand-in for Prism.Regions: named content hosts (the RegionManager.RegionName attached property)
// and navigation between the views registered by key, calling INavigationAware on the view or its
// view model.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Prism.Ioc;
using Prism.Mvvm;

namespace Prism.Regions
{
    public class NavigationParameters : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly List<KeyValuePair<string, object>> _entries = new List<KeyValuePair<string, object>>();

        public int Count => _entries.Count;

        public IEnumerable<string> Keys => _entries.Select(e => e.Key);

        public object this[string key] => _entries.FirstOrDefault(e => e.Key == key).Value;

        public void Add(string key, object value) => _entries.Add(new KeyValuePair<string, object>(key, value));

        public bool ContainsKey(string key) => _entries.Any(e => e.Key == key);

        public T GetValue<T>(string key) => ContainsKey(key) ? (T)this[key] : default(T);

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _entries.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class NavigationContext
    {
        public NavigationContext(string source, NavigationParameters parameters)
        {
            Source = source;
            Parameters = parameters ?? new NavigationParameters();
        }

        /// <summary>The navigation key asked for.</summary>
        public string Source { get; }

        public NavigationParameters Parameters { get; }
    }

    public interface INavigationAware
    {
        bool IsNavigationTarget(NavigationContext navigationContext);

        void OnNavigatedTo(NavigationContext navigationContext);

        void OnNavigatedFrom(NavigationContext navigationContext);
    }

    public interface IRegionManager
    {
        void RequestNavigate(string regionName, string source, NavigationParameters navigationParameters);
    }

    /// <summary>A named ContentControl and the views navigation has put in it; one is shown at a time.</summary>
    public class Region
    {
        internal Region(string name, ContentControl host)
        {
            Name = name;
            Host = host;
        }

        public string Name { get; }

        public ContentControl Host { get; internal set; }

        public List<object> Views { get; } = new List<object>();

        public object ActiveView => Host.Content;
    }

    public class RegionManager : IRegionManager
    {
        private static readonly Dictionary<string, Region> _regions = new Dictionary<string, Region>();

        public static readonly DependencyProperty RegionNameProperty =
            DependencyProperty.RegisterAttached("RegionName", typeof(string), typeof(RegionManager),
                new PropertyMetadata(null, onRegionNameChanged));

        public static string GetRegionName(DependencyObject obj) => (string)obj.GetValue(RegionNameProperty);

        public static void SetRegionName(DependencyObject obj, string value) => obj.SetValue(RegionNameProperty, value);

        private static void onRegionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is ContentControl host))
                throw new InvalidOperationException("A region host must be a ContentControl.");
            lock (_regions)
            {
                if (e.OldValue is string oldName && _regions.TryGetValue(oldName, out Region old) && old.Host == host)
                    _regions.Remove(oldName);
                if (e.NewValue is string name && name.Length > 0)
                {
                    if (_regions.TryGetValue(name, out Region region)) region.Host = host;
                    else _regions[name] = new Region(name, host);
                }
            }
        }

        public static Region GetRegion(string regionName)
        {
            lock (_regions) return _regions.TryGetValue(regionName, out Region region) ? region : null;
        }

        public void RequestNavigate(string regionName, string source, NavigationParameters navigationParameters)
        {
            Region region = GetRegion(regionName);
            if (region == null) return; // as Prism: navigating to a region that is not there does nothing
            var context = new NavigationContext(source, navigationParameters);

            if (region.ActiveView != null)
                callNavigationAware(region.ActiveView, n => n.OnNavigatedFrom(context));

            Type viewType = ViewRegistry.GetViewType(source);
            object view = region.Views.FirstOrDefault(v => v.GetType() == viewType && isNavigationTarget(v, context));
            if (view == null)
            {
                view = ContainerLocator.Container.Resolve(viewType);
                if (view is FrameworkElement element && element.DataContext == null
                    && ViewModelLocator.GetAutoWireViewModel(element) == null)
                    ViewModelLocationProvider.AutoWireViewModelChanged(element);
                region.Views.Add(view);
            }
            region.Host.Content = view;
            callNavigationAware(view, n => n.OnNavigatedTo(context));
        }

        private static bool isNavigationTarget(object view, NavigationContext context)
        {
            bool isTarget = true;
            callNavigationAware(view, n => isTarget &= n.IsNavigationTarget(context));
            return isTarget;
        }

        private static void callNavigationAware(object view, Action<INavigationAware> action)
        {
            if (view is INavigationAware viewAware) action(viewAware);
            if (view is FrameworkElement element && element.DataContext is INavigationAware vmAware && !ReferenceEquals(vmAware, view))
                action(vmAware);
        }
    }
}
