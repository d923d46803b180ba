/*
 * Prism dialog view model for settings: start with the OS, start minimized, update check period,
 * last update time and a manual update check. Values are loaded from AppProperties and
 * IUpdateOnLine when the dialog opens, and edits stay local until OK. OK publishes the two start
 * flags as events, writes the period back and closes. Cancel or a WindowsClosing event closes with
 * Cancel and discards edits. Check Now refreshes LastUpdate, and IUpdateOnLine's IsCheckNow event
 * enables or disables that button.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using ELeetX.Core.Events;
using ELeetX.Core.Interfaces;
using ELeetX.Core.ViewModels;
using Prism.Services.Dialogs;
using System;
using System.Collections.ObjectModel;


namespace W999Lib.ViewModels.Mains
{
    public class SetupViewModel : BindableBase, IDialogAware
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IUpdateOnLine _updateOnLine;

        #region Dialog
        /// <summary>
        /// These initializers read AppProperties once at construction; OnDialogOpened reads them
        /// again each time the dialog opens.
        /// </summary>
        private bool _isStartWithOS = ELeetX.Core.AppProperties.IsStartWithOS;
        private bool _isStartMinimized = ELeetX.Core.AppProperties.IsStartMinimized;
        private string _lastUpdate = "";
        private bool _isCheckNowEnable = true;
        public SetupViewModel(IEventAggregator ea, IUpdateOnLine updateOnLine)
        {
            _eventAggregator = ea;
            _updateOnLine = updateOnLine;
            // Closing the main window closes this dialog with a Cancel result through
            // onWindowsClosing.
            _eventAggregator?.GetEvent<WindowsClosing>()?.Subscribe(onWindowsClosing);

            Languages = new ObservableCollection<string> { "English" };

            UpdatePeriods = new ObservableCollection<ComboBoxItem<UpdatePeriod>>
            {
                new ComboBoxItem<UpdatePeriod> ("Never", UpdatePeriod.Never, true),
                new ComboBoxItem<UpdatePeriod> ("On startup", UpdatePeriod.Startup, true),
                new ComboBoxItem<UpdatePeriod> ("On startup daily", UpdatePeriod.Daily, true),
                new ComboBoxItem<UpdatePeriod> ("On startup weekly", UpdatePeriod.Weekly, true),
                new ComboBoxItem<UpdatePeriod> ("On startup monthly", UpdatePeriod.Monthly, true),
            };

            OKCommand = new DelegateCommand(OK);
            CancelCommand = new DelegateCommand(Cancel);
            // initialUpdate uses _updateOnLine without a null check, so a null updateOnLine throws
            // NullReferenceException here.
            initialUpdate();
        }

        private void initialUpdate()
        {
            // While the event carries true the Check Now button is disabled; false enables it
            // again.
            _updateOnLine.IsCheckNow += checkNowHandler;
            UpdatePeriod = _updateOnLine.UpdatePeriod;
            LastUpdate = _updateOnLine.LastUpdate;
            CmdCheckNow = new DelegateCommand(ClickCheckNow);
        }

        public ObservableCollection<ComboBoxItem<UpdatePeriod>> UpdatePeriods { get; set; }

        private UpdatePeriod _updatePeriod;
        public UpdatePeriod UpdatePeriod
        {
            get { return _updatePeriod; }
            set { SetProperty(ref _updatePeriod, value); }
        }

        /// <summary>
        /// Called only from OK, so a period chosen in the combo box has no effect when the dialog
        /// is cancelled.
        /// </summary>
        private void applyUpdatePeriod()
        {
            _updateOnLine.UpdatePeriod = _updatePeriod;
        }

        public string LastUpdate
        {
            get { return _lastUpdate; }
            set { SetProperty(ref _lastUpdate, value); }
        }

        public DelegateCommand CmdCheckNow { get; set; }
        /// <summary>
        /// async void because it is a command target; LastUpdate is read only after the check
        /// finishes, and an exception from CheckNowAsync is not caught here.
        /// </summary>
        public async void ClickCheckNow()
        {
            await _updateOnLine.CheckNowAsync(false);
            LastUpdate = _updateOnLine.LastUpdate;

        }

        /// <summary>
        /// Check Now button is enable (Manual).
        /// </summary>
        public bool IsCheckNowEnable
        {
            get { return _isCheckNowEnable; }
            set { SetProperty(ref _isCheckNowEnable, value); }
        }

        /// <summary>
        /// <see cref="IUpdateOnLine.IsCheckNow"/>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void checkNowHandler(object sender, bool e)
        {
            // Disables the button while the bool from the event is true and re-enables it on
            // false.
            IsCheckNowEnable = !e;
        }

        private void onWindowsClosing()
        {
            // Closing the window is treated like Cancel, so pending edits are dropped.
            RequestClose?.Invoke(new DialogResult(ButtonResult.Cancel));
        }
        public event Action<IDialogResult> RequestClose;
        public string Title { get; set; }

        public bool CanCloseDialog() => true;

        public void OnDialogClosed() { }

        /// <summary>
        /// Resets every field from the stored values on each open, so edits left from an earlier
        /// cancelled session do not reappear.
        /// </summary>
        public void OnDialogOpened(IDialogParameters parameters)
        {
            IsStartMinimized = ELeetX.Core.AppProperties.IsStartMinimized;
            IsStartWithOS = ELeetX.Core.AppProperties.IsStartWithOS;

            UpdatePeriod = _updateOnLine.UpdatePeriod;
            LastUpdate = _updateOnLine.LastUpdate;

            Title = "";
        }

        public bool IsStartWithOS
        {
            get { return _isStartWithOS; }
            set { SetProperty(ref _isStartWithOS, value); }
        }

        public bool IsStartMinimized
        {
            get { return _isStartMinimized; }
            set { SetProperty(ref _isStartMinimized, value); }
        }
        public ObservableCollection<string> Languages { get; private set; }

        public DelegateCommand OKCommand { get; set; }
        /// <summary>
        /// Publishes the two flags, then applies the period, then closes; the flags are published
        /// even when unchanged.
        /// </summary>
        private void OK()
        {
            _eventAggregator?.GetEvent<StartMinimized_Changed>()?.Publish(_isStartMinimized);
            _eventAggregator?.GetEvent<StartWithOS_Changed>()?.Publish(_isStartWithOS);
            applyUpdatePeriod();
            RequestClose?.Invoke(new DialogResult(ButtonResult.OK));
        }

        public DelegateCommand CancelCommand { get; set; }
        /// <summary>
        /// Sends Cancel without writing anything back.
        /// </summary>
        private void Cancel()
        {
            RequestClose?.Invoke(new DialogResult(ButtonResult.Cancel));
        }
        #endregion
    }
}
