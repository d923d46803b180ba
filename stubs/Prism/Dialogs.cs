// Stand-in for Prism.Services.Dialogs: a registered view shown modally in a window, its view
// model told through IDialogAware.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Prism.Ioc;
using Prism.Mvvm;

namespace Prism.Services.Dialogs
{
    public enum ButtonResult
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Abort = 3,
        Retry = 4,
        Ignore = 5,
        Yes = 6,
        No = 7
    }

    public interface IDialogParameters
    {
        void Add(string key, object value);

        bool ContainsKey(string key);

        T GetValue<T>(string key);
    }

    public class DialogParameters : IDialogParameters
    {
        private readonly Dictionary<string, object> _entries = new Dictionary<string, object>();

        public void Add(string key, object value) => _entries.Add(key, value);

        public bool ContainsKey(string key) => _entries.ContainsKey(key);

        public T GetValue<T>(string key) => _entries.TryGetValue(key, out object value) ? (T)value : default(T);
    }

    public interface IDialogResult
    {
        ButtonResult Result { get; }

        IDialogParameters Parameters { get; }
    }

    public class DialogResult : IDialogResult
    {
        public DialogResult() : this(ButtonResult.None)
        {
        }

        public DialogResult(ButtonResult result) : this(result, new DialogParameters())
        {
        }

        public DialogResult(ButtonResult result, IDialogParameters parameters)
        {
            Result = result;
            Parameters = parameters;
        }

        public ButtonResult Result { get; }

        public IDialogParameters Parameters { get; }
    }

    public interface IDialogAware
    {
        string Title { get; }

        event Action<IDialogResult> RequestClose;

        bool CanCloseDialog();

        void OnDialogClosed();

        void OnDialogOpened(IDialogParameters parameters);
    }

    public interface IDialogService
    {
        void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback);
    }

    public class DialogService : IDialogService
    {
        private readonly IContainerProvider _container;

        public DialogService(IContainerProvider container)
        {
            _container = container;
        }

        public void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback)
        {
            var view = (FrameworkElement)_container.Resolve(ViewRegistry.GetViewType(name));
            if (view.DataContext == null) ViewModelLocationProvider.AutoWireViewModelChanged(view);
            if (!(view.DataContext is IDialogAware aware))
                throw new InvalidOperationException($"The view model of dialog '{name}' is not an IDialogAware.");

            IDialogResult result = null;
            var window = new Window
            {
                Content = view,
                DataContext = aware,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                WindowStyle = WindowStyle.None,
                ShowInTaskbar = false,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            window.SetBinding(Window.TitleProperty, new Binding(nameof(IDialogAware.Title)));
            Window owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? Application.Current?.MainWindow;
            if (owner != null && owner != window && owner.IsVisible) window.Owner = owner;

            Action<IDialogResult> requestClose = r =>
            {
                result = r;
                window.Close();
            };
            aware.RequestClose += requestClose;
            window.Closing += (s, e) => e.Cancel = !aware.CanCloseDialog();
            window.Closed += (s, e) =>
            {
                aware.RequestClose -= requestClose;
                aware.OnDialogClosed();
                callback?.Invoke(result ?? new DialogResult());
            };

            aware.OnDialogOpened(parameters ?? new DialogParameters());
            window.ShowDialog();
        }
    }
}

namespace Prism.Interactivity.InteractionRequest
{
    public interface INotification
    {
        string Title { get; set; }

        object Content { get; set; }
    }

    public interface IConfirmation : INotification
    {
        bool Confirmed { get; set; }
    }

    /// <summary>The older Prism way to ask the view for a dialog; the program only creates one.</summary>
    public class InteractionRequest<T> where T : INotification
    {
    }
}
