// Stand-in for Prism.Commands: DelegateCommand, DelegateCommand<T>, CompositeCommand, IActiveAware.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Prism
{
    public interface IActiveAware
    {
        bool IsActive { get; set; }

        event EventHandler IsActiveChanged;
    }
}

namespace Prism.Commands
{
    public abstract class DelegateCommandBase : ICommand, IActiveAware
    {
        private bool _isActive;

        public event EventHandler CanExecuteChanged;

        public event EventHandler IsActiveChanged;

        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                if (_isActive == value) return;
                _isActive = value;
                IsActiveChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

        protected abstract void Execute(object parameter);

        protected abstract bool CanExecute(object parameter);

        void ICommand.Execute(object parameter) => Execute(parameter);

        bool ICommand.CanExecute(object parameter) => CanExecute(parameter);
    }

    public class DelegateCommand : DelegateCommandBase
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public DelegateCommand(Action executeMethod) : this(executeMethod, () => true)
        {
        }

        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod)
        {
            _execute = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            _canExecute = canExecuteMethod ?? throw new ArgumentNullException(nameof(canExecuteMethod));
        }

        public void Execute() => _execute();

        public bool CanExecute() => _canExecute();

        protected override void Execute(object parameter) => Execute();

        protected override bool CanExecute(object parameter) => CanExecute();
    }

    public class DelegateCommand<T> : DelegateCommandBase
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public DelegateCommand(Action<T> executeMethod) : this(executeMethod, _ => true)
        {
        }

        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
        {
            _execute = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            _canExecute = canExecuteMethod ?? throw new ArgumentNullException(nameof(canExecuteMethod));
        }

        public void Execute(T parameter) => _execute(parameter);

        public bool CanExecute(T parameter) => _canExecute(parameter);

        protected override void Execute(object parameter) => Execute(parameter == null ? default(T) : (T)parameter);

        protected override bool CanExecute(object parameter) => CanExecute(parameter == null ? default(T) : (T)parameter);
    }

    /// <summary>
    /// Runs every registered command. With monitorCommandActivity, only the commands that are
    /// IActiveAware and active take part.
    /// </summary>
    public class CompositeCommand : ICommand
    {
        private readonly List<ICommand> _commands = new List<ICommand>();
        private readonly bool _monitorCommandActivity;

        public CompositeCommand() : this(false)
        {
        }

        public CompositeCommand(bool monitorCommandActivity)
        {
            _monitorCommandActivity = monitorCommandActivity;
        }

        public event EventHandler CanExecuteChanged;

        public IList<ICommand> RegisteredCommands
        {
            get { lock (_commands) return _commands.ToList(); }
        }

        public void RegisterCommand(ICommand command)
        {
            if (command == null) throw new ArgumentNullException(nameof(command));
            if (command == this) throw new ArgumentException("A composite command cannot register itself.");
            lock (_commands)
            {
                if (_commands.Contains(command)) throw new InvalidOperationException("The command is registered already.");
                _commands.Add(command);
            }
            command.CanExecuteChanged += onCommandChanged;
            if (_monitorCommandActivity && command is IActiveAware activeAware)
                activeAware.IsActiveChanged += onCommandChanged;
            onCommandChanged(this, EventArgs.Empty);
        }

        public void UnregisterCommand(ICommand command)
        {
            bool removed;
            lock (_commands) removed = _commands.Remove(command);
            if (!removed) return;
            command.CanExecuteChanged -= onCommandChanged;
            if (_monitorCommandActivity && command is IActiveAware activeAware)
                activeAware.IsActiveChanged -= onCommandChanged;
            onCommandChanged(this, EventArgs.Empty);
        }

        public bool CanExecute(object parameter)
        {
            bool hasEnabled = false;
            foreach (ICommand command in RegisteredCommands)
            {
                if (!takesPart(command)) continue;
                if (!command.CanExecute(parameter)) return false;
                hasEnabled = true;
            }
            return hasEnabled;
        }

        public void Execute(object parameter)
        {
            foreach (ICommand command in RegisteredCommands)
                if (takesPart(command)) command.Execute(parameter);
        }

        private bool takesPart(ICommand command)
            => !_monitorCommandActivity || !(command is IActiveAware activeAware) || activeAware.IsActive;

        private void onCommandChanged(object sender, EventArgs e) => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}
