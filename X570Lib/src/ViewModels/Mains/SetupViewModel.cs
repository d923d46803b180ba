/*
 * Backs the settings dialog shown through Prism's dialog service, covering startup options, the
 * update-check schedule, the firmware version and the hotkeys of nine profiles. The constructor
 * loads current values from AppProperties, the online updater and the hotkey controller.
 * OnDialogOpened reloads the startup options and update values each time the dialog opens, which
 * drops edits from an earlier showing. OK publishes the startup options as events, writes the
 * update period and then commits the hotkeys; it raises RequestClose only when every changed
 * hotkey is accepted. Cancel and the WindowsClosing event both close with Cancel, but only Cancel
 * puts the editors back to the saved hotkeys.
 */
using System;
using System.Collections.Generic;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using ELeetX.Core;
using ELeetX.Core.Events;
using ELeetX.Core.Interfaces;
using ELeetX.Core.Models;
using System.Collections.ObjectModel;
using ELeetX.Core.ViewModels;
using X570Lib.Models.LEDs;
using X570Lib.Models;
using X570Lib.Views.Mains;
using MyNetLibrary;
using System.Windows;

namespace X570Lib.ViewModels.Mains
{
    public class SetupViewModel : BindableBase, IDialogAware
    {
        public bool IsStartWithOS { get => _isStartWithOS; set => SetProperty(ref _isStartWithOS, value); }
        public bool IsStartMinimized { get => _isStartMinimized; set => SetProperty(ref _isStartMinimized, value); }
        public ObservableCollection<string> Languages { get; private set; }
        public DelegateCommand OKCommand { get; set; }
        public DelegateCommand CancelCommand { get; set; }

        private readonly IEventAggregator _eventAggregator;
        private readonly IUpdateOnLine _updateOnLine;
        private readonly IHotkeysCtrl _hotkeysCtrl;
        /// <summary>
        /// Seeded from AppProperties at construction and reloaded in OnDialogOpened; edits reach
        /// the rest of the application only as the events published by OK.
        /// </summary>
        private bool _isStartWithOS = AppProperties.IsStartWithOS;
        private bool _isStartMinimized = AppProperties.IsStartMinimized;

        public SetupViewModel(IEventAggregator ea, IUpdateOnLine updateOnLine, IHotkeysCtrl hotkeysCtrl)
        {
            _eventAggregator = ea;
            _updateOnLine = updateOnLine;
            // Subscribing here ties the dialog to application shutdown: a WindowsClosing event
            // closes it with a Cancel result.
            _eventAggregator?.GetEvent<WindowsClosing>()?.Subscribe(onWindowsClosing);
            _hotkeysCtrl = hotkeysCtrl;

            Languages = new ObservableCollection<string>() { "English" };
            UpdatePeriods = new ObservableCollection<ComboBoxItem<UpdatePeriod>>() {
                new ComboBoxItem<UpdatePeriod>("Never", UpdatePeriod.Never),
                new ComboBoxItem<UpdatePeriod>("On startup", UpdatePeriod.OnStartup),
                new ComboBoxItem<UpdatePeriod>("On startup daily", UpdatePeriod.OnStartupDaily),
                new ComboBoxItem<UpdatePeriod>("On startup weekly", UpdatePeriod.OnStartupWeekly),
                new ComboBoxItem<UpdatePeriod>("On startup monthly", UpdatePeriod.OnStartupMonthly)
            };
            OKCommand = new DelegateCommand(OK);
            CancelCommand = new DelegateCommand(Cancel);
            // initialProfilesHotkey must fill _hotKeys before HotkeyEditors is set, because that
            // setter indexes into it.
            initialUpdate();
            initialFirmwareVersion();
            initialProfilesHotkey();
        }

        private void OK()
        {
            _eventAggregator?.GetEvent<StartMinimized_Changed>()?.Publish(_isStartMinimized);
            _eventAggregator?.GetEvent<StartWithOS_Changed>()?.Publish(_isStartWithOS);
            // The startup options and update period are committed before the hotkeys, so they stay
            // applied even when a hotkey conflict keeps the dialog open.
            applyUpdatePeriod();
            if (!applyProfilesHotkey())
                return;
            RequestClose?.Invoke(new DialogResult(Prism.Services.Dialogs.ButtonResult.OK));
        }

        private void Cancel()
        {
            // Restores each editor to its saved hotkey and turns registration back on for every
            // profile key before closing.
            cancelProfilesHotkey();
            RequestClose?.Invoke(new DialogResult(Prism.Services.Dialogs.ButtonResult.Cancel));
        }

        #region UpdateOption
        public ObservableCollection<ComboBoxItem<UpdatePeriod>> UpdatePeriods { get; set; }
        public UpdatePeriod UpdatePeriod { get => _updatePeriod; set => SetProperty(ref _updatePeriod, value); }
        private UpdatePeriod _updatePeriod;
        private string _lastUpdate = "";
        private bool _isCheckNowEnable = true;

        private void initialUpdate()
        {
            // checkNowHandler turns a true report from IsCheckNow into a disabled Check Now button
            // and a false report back into an enabled one.
            _updateOnLine.IsCheckNow += checkNowHandler;
            UpdatePeriod = _updateOnLine.UpdatePeriod;
            LastUpdate = _updateOnLine.LastUpdate;
            CmdCheckNow = new DelegateCommand(ClickCheckNow);
        }

        /// <summary>
        /// Called only from OK, so choosing a period has no effect until the dialog is confirmed.
        /// </summary>
        private void applyUpdatePeriod()
        {
            _updateOnLine.UpdatePeriod = _updatePeriod;
        }

        public string LastUpdate { get => _lastUpdate; set => SetProperty(ref _lastUpdate, value); }
        public DelegateCommand CmdCheckNow { get; set; }

        public async void ClickCheckNow()
        {
            // This is async void: the check is awaited, then LastUpdate is read again so the
            // displayed time reflects the finished check; nothing here catches an exception from
            // the check.
            await _updateOnLine.CheckNowAsync(false);
            LastUpdate = _updateOnLine.LastUpdate;
        }
        public bool IsCheckNowEnable { get => _isCheckNowEnable; set => SetProperty(ref _isCheckNowEnable, value); }

        private void checkNowHandler(object sender, bool e)
        {
            IsCheckNowEnable = !e;
        }

        /// <summary>
        /// Unlike Cancel, this closes without restoring the hotkey editors or re-enabling
        /// registration of profile keys.
        /// </summary>
        private void onWindowsClosing()
        {
            RequestClose?.Invoke(new DialogResult(Prism.Services.Dialogs.ButtonResult.Cancel));
        }
        #endregion

        #region FirmwareVersion

        public string FirmwareVersion { get; private set; }

        private void initialFirmwareVersion()
        {
            // Read once at construction; when there is no LED controller, the text falls back to
            // None.
            ILEDCtrl ledCtrl = ELeetXCtrl.Instance.LEDCtrl;
            if (ledCtrl != null)
                FirmwareVersion = "Firmware Version :   v" + ledCtrl.McuVersion;
            else
                FirmwareVersion = "Firmware Version :   None";
        }
        #endregion

        #region Profiles Hotkey
        /// <summary>
        /// Saved hotkey of each profile, with index 0 for profile 1; null means the profile has
        /// none. applyProfilesHotkey compares the editors against this list and updates it as
        /// changes are accepted.
        /// </summary>
        private List<HotKey> _hotKeys = new List<HotKey>();
        private ObservableCollection<HotkeyEditorUC> _hotkeyEditors;

        public ObservableCollection<HotkeyEditorUC> HotkeyEditors
        {
            get => _hotkeyEditors;
            // The editor at position i is loaded with the saved hotkey of profile i+1, so the list
            // must hold no more entries than the nine in _hotKeys.
            set
            {
                _hotkeyEditors = value;
                for (int i = 0; i < _hotkeyEditors.Count; i++)
                {
                    _hotkeyEditors[i].Hotkey = _hotKeys[i];
                }
            }
        }

        private void initialProfilesHotkey()
        {
            // The hotkey controller numbers profiles 1 to 9.
            for (int i = 0; i < 9; i++)
            {
                var hotkey = _hotkeysCtrl.GetProfileHotKey(i + 1);
                _hotKeys.Add(hotkey);
            }
        }

        private void cancelProfilesHotkey()
        {
            // Assumes HotkeyEditors has been set with at least as many editors as _hotKeys has
            // entries.
            for (int i = 0; i < _hotKeys.Count; i++)
            {
                if (_hotkeyEditors[i].Hotkey != _hotKeys[i])
                {
                    _hotkeyEditors[i].Hotkey = _hotKeys[i];
                }
            }
            foreach (var prop in _hotkeysCtrl.ProfileHotKeys.Keys)
            {
                prop.IsRegister = true;
            }
        }

        /// <summary>
        /// Commits the editor hotkeys in two passes and returns false when a changed hotkey clashes
        /// by Id with one that is kept or already accepted. Pass one clears each profile whose
        /// editor is empty, queues each changed editor, and records every unchanged hotkey's Id
        /// with its index. Pass two accepts a queued hotkey only if its Id is free. Example:
        /// profile 1 keeps Id A and profile 2 is changed to Id A, so profile 2 is rejected.
        /// </summary>
        private bool applyProfilesHotkey()
        {
            Dictionary<int, HotKey> changeEditors = new Dictionary<int, HotKey>();
            Dictionary<int, int> sameHotkeyIds = new Dictionary<int, int>();
            bool isNeedSave = false;
            for (int i = 0; i < _hotkeyEditors.Count; i++)
            {
                var hotkey = _hotkeyEditors[i].Hotkey;
                if (hotkey == null)
                {
                    if (_hotKeys[i] != null)
                    {
                        _hotKeys[i] = null;
                        _hotkeysCtrl.SetProfileHotKey(i + 1, null);
                        isNeedSave = true;
                    }
                    continue;
                }
                if (hotkey != _hotKeys[i])
                {
                    changeEditors.Add(i, hotkey);
                    continue;
                }
                sameHotkeyIds.Add(hotkey.Id, i);
            }
            string errorProfiles = "";
            foreach (int index in changeEditors.Keys)
            {
                var hotkey = changeEditors[index];
                if (sameHotkeyIds.ContainsKey(hotkey.Id))
                {
                    if (errorProfiles.Length > 0)
                        errorProfiles += ", ";
                    // A rejected profile keeps its old value in _hotKeys while its editor still
                    // shows the new one; when a profile accepted before it took that old
                    // hotkey, it is left with none. Example message: "Profile 2, Profile 5
                    // Hotkey cannot used."
                    errorProfiles += "Profile " + (index + 1);
                    // If another profile now owns the rejected profile's old Id, the old hotkey is
                    // dropped; otherwise the old Id is reserved for this profile so that later
                    // entries cannot take it.
                    if (_hotKeys[index] != null)
                    {
                        if (sameHotkeyIds.ContainsKey(_hotKeys[index].Id))
                        {
                            _hotKeys[index] = null;
                            _hotkeysCtrl.SetProfileHotKey(index + 1, null);
                            isNeedSave = true;
                        }
                        else
                            sameHotkeyIds[_hotKeys[index].Id] = index;
                    }
                    continue;
                }
                _hotkeysCtrl.SetProfileHotKey(index + 1, hotkey);
                _hotKeys[index] = hotkey;
                sameHotkeyIds.Add(hotkey.Id, index);
                isNeedSave = true;
            }
            // Settings are saved once, even when some profiles failed, so the clears and accepted
            // changes persist.
            if (isNeedSave)
                _hotkeysCtrl.SaveSetting();
            if (errorProfiles.Length > 0)
            {
                showErrMessage(errorProfiles);
                return false;
            }
            // Registration is re-enabled only on success; after a conflict the dialog stays open
            // and the keys are left as they are.
            foreach (var prop in _hotkeysCtrl.ProfileHotKeys.Keys)
            {
                prop.IsRegister = true;
            }
            return true;
        }
        private void showErrMessage(string info)
        {
            // Modal message box with only an OK button; info is the comma-separated list of
            // profiles.
            MyMessageBox msg = new MyMessageBox()
            {
                Title = "JALNOVEX ELEET X1",
                BtnOK = { Content ="OK"},
                BtnCancel = { Visibility = Visibility.Collapsed },
                Message = { Text = info + " Hotkey cannot used." }
            };
            msg.ShowDialog();
        }
        #endregion

        #region IDialogAware
        public string Title { get; set; }
        public event Action<IDialogResult> RequestClose;

        public bool CanCloseDialog()
        {
            return true;
        }

        public void OnDialogClosed()
        {
        }

        /// <summary>
        /// Only the startup options and update values are reloaded here; the hotkey editors keep
        /// whatever the last OK or Cancel left in them.
        /// </summary>
        public void OnDialogOpened(IDialogParameters parameters)
        {
            IsStartMinimized = AppProperties.IsStartMinimized;
            IsStartWithOS = AppProperties.IsStartWithOS;
            UpdatePeriod = _updateOnLine.UpdatePeriod;
            LastUpdate = _updateOnLine.LastUpdate;
            Title = "";
        }
        #endregion
    }
}
