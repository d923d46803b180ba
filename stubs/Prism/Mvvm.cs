// Stand-in for Prism.Mvvm: BindableBase, and ViewModelLocator with the naming rule
// "<ns>.Views.<X>" -> "<ns>.ViewModels.<X>ViewModel" in the view's assembly.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using Prism.Ioc;

namespace Prism.Mvvm
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value)) return false;
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected virtual bool SetProperty<T>(ref T storage, T value, Action onChanged, [CallerMemberName] string propertyName = null)
        {
            if (!SetProperty(ref storage, value, propertyName)) return false;
            onChanged?.Invoke();
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            PropertyChanged?.Invoke(this, args);
        }
    }

    public static class ViewModelLocationProvider
    {
        private static readonly ConcurrentDictionary<string, Type> _registered = new ConcurrentDictionary<string, Type>();

        public static void Register(string viewTypeName, Type viewModelType) => _registered[viewTypeName] = viewModelType;

        public static Type GetViewModelType(Type viewType)
        {
            if (_registered.TryGetValue(viewType.ToString(), out Type vmType)) return vmType;
            string name = viewType.FullName.Replace(".Views.", ".ViewModels.");
            name += name.EndsWith("View") ? "Model" : "ViewModel";
            return viewType.Assembly.GetType(name);
        }

        /// <summary>Sets the view's DataContext to its view model, built by the container.</summary>
        public static void AutoWireViewModelChanged(object view)
        {
            Type vmType = GetViewModelType(view.GetType());
            if (vmType == null || !(view is FrameworkElement element)) return;
            element.DataContext = ContainerLocator.Container != null
                ? ContainerLocator.Container.Resolve(vmType)
                : Activator.CreateInstance(vmType);
        }
    }

    public static class ViewModelLocator
    {
        public static readonly DependencyProperty AutoWireViewModelProperty =
            DependencyProperty.RegisterAttached("AutoWireViewModel", typeof(bool?), typeof(ViewModelLocator),
                new PropertyMetadata(null, (d, e) =>
                {
                    if ((bool?)e.NewValue == true) ViewModelLocationProvider.AutoWireViewModelChanged(d);
                }));

        public static bool? GetAutoWireViewModel(DependencyObject obj) => (bool?)obj.GetValue(AutoWireViewModelProperty);

        public static void SetAutoWireViewModel(DependencyObject obj, bool? value) => obj.SetValue(AutoWireViewModelProperty, value);
    }
}
