/*
 * Backs the settings dialog: startup options, the update-check period with a manual check, the LED
 * firmware version text, and hotkeys for profiles 1 to 9. Edits stay in this view model until OK.
 * OK then publishes the startup flags as events, writes the update period to the update service
 * and applies the hotkeys. It closes the dialog only if every hotkey was accepted. Cancel restores
 * the hotkey editors and closes. HotkeyEditors must be assigned before OK or Cancel, since both
 * index it. Opening the dialog reloads the startup and update values, but not the hotkeys.
 */
using ELeetX.Core;
using ELeetX.Core.Events;
using ELeetX.Core.Interfaces;
using ELeetX.Core.Models;
using ELeetX.Core.ViewModels;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using Z490Lib.Models.LEDs;
using Z590Lib.Views.Mains;
using MyNetLibrary;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Z490Lib.ViewModels.Mains
{
    public class SetupViewModel : BindableBase, IDialogAware
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IUpdateOnLine _updateOnLine;
        private readonly IHotkeysCtrl _hotkeysCtrl;

        /// <summary>
        /// Edited copy of the period; it reaches the update service only on OK.
        /// </summary>
        private UpdatePeriod _updatePeriod;
        /// <summary>
        /// Run start with OS.
        /// </summary>
        private bool _isStartWithOS = AppProperties.IsStartWithOS;
        public bool IsStartWithOS
        {
            get { return _isStartWithOS; }
            set { SetProperty(ref _isStartWithOS, value); }
        }

        private bool _isStartMinimized = AppProperties.IsStartMinimized;
        public bool IsStartMinimized
        {
            get { return _isStartMinimized; }
            set { SetProperty(ref _isStartMinimized, value); }
        }

        public ObservableCollection<string> Languages { get; private set; }
        public DelegateCommand OKCommand { get; set; }
        /// <summary>
        /// The startup flags and update period are committed even when the hotkey step fails and
        /// the dialog stays open.
        /// </summary>
        private void onOK()
        {
            _eventAggregator?.GetEvent<StartMinimized_Changed>()?.Publish(_isStartMinimized);
            _eventAggregator?.GetEvent<StartWithOS_Changed>()?.Publish(_isStartWithOS);
            applyUpdatePeriod();
            if (!applyProfilesHotkey())
            {
                return;
            }
            RequestClose?.Invoke(new DialogResult(ButtonResult.OK));
        }
        public DelegateCommand CancelCommand { get; set; }
        /// <summary>
        /// Cancel also re-registers every profile hotkey held by the controller.
        /// </summary>
        private void onCancel()
        {
            cancelProfilesHotkey();
            RequestClose?.Invoke(new DialogResult(ButtonResult.Cancel));
        }

        private string _lastUpdate = "";
        /// <summary>
        /// Enable check now button when CheckNow is false;
        /// </summary>
        private bool _isCheckNowEnable = true;

        /// <summary>
        /// Stored hotkey of profile i+1 at index i, or null when none; this is the baseline the
        /// editors are compared against.
        /// </summary>
        private List<HotKey> _hotKeys = new List<HotKey>();

        public SetupViewModel(IEventAggregator ea, IUpdateOnLine updateOnLine, IHotkeysCtrl hotkeysCtrl)
        {
            _eventAggregator = ea;
            _updateOnLine = updateOnLine;
            _eventAggregator?.GetEvent<ELeetX.Core.Events.WindowsClosing>()?.Subscribe(onWindowsClosing);
            _hotkeysCtrl = hotkeysCtrl;
            Languages = new ObservableCollection<string> { "English" };

            UpdatePeriods = new ObservableCollection<ComboBoxItem<UpdatePeriod>>
            {
                new ComboBoxItem<UpdatePeriod>("Never", UpdatePeriod.Never, true),
                new ComboBoxItem<UpdatePeriod>("On startup", UpdatePeriod.OnStartup, true),
                new ComboBoxItem<UpdatePeriod>("On startup daily", UpdatePeriod.OnStartupDaily, true),
                new ComboBoxItem<UpdatePeriod>("On startup weekly", UpdatePeriod.OnStartupWeekly, true),
                new ComboBoxItem<UpdatePeriod>("On startup monthly", UpdatePeriod.OnStartupMonthly, true)
            };

            OKCommand = new DelegateCommand(onOK);
            CancelCommand = new DelegateCommand(onCancel);

            initialUpdate();
            initialFirmwareVersion();
            initialProfilesHotkey();
        }

        #region Section1
        /// <summary>
        /// The service's IsCheckNow event enables or disables the check button; the period and
        /// last-update text start from the service.
        /// </summary>
        private void initialUpdate()
        {
            _updateOnLine.IsCheckNow += checkNowHandler;
            UpdatePeriod = _updateOnLine.UpdatePeriod;
            LastUpdate = _updateOnLine.LastUpdate;
            CmdCheckNow = new DelegateCommand(ClickCheckNow);
        }

        public ObservableCollection<ComboBoxItem<UpdatePeriod>> UpdatePeriods { get; set; }
        public UpdatePeriod UpdatePeriod
        {
            get { return _updatePeriod; }
            set { SetProperty(ref _updatePeriod, value); }
        }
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
        /// LastUpdate is refreshed only after the asynchronous check completes.
        /// </summary>
        public async void ClickCheckNow()
        {
            await _updateOnLine.CheckNowAsync(false);
            LastUpdate = _updateOnLine.LastUpdate;
        }

        public bool IsCheckNowEnable
        {
            get { return _isCheckNowEnable; }
            set { SetProperty(ref _isCheckNowEnable, value); }
        }

        /// <summary>
        /// The button is disabled while the event reports true.
        /// </summary>
        private void checkNowHandler(object sender, bool e)
        {
            IsCheckNowEnable = !e;
        }

        /// <summary>
        /// Closes with Cancel when the main window closes, without going through onCancel's hotkey
        /// restore.
        /// </summary>
        private void onWindowsClosing()
        {
            RequestClose?.Invoke(new DialogResult(ButtonResult.Cancel));
        }
        #endregion

        #region Section4
        public string FirmwareVersion { get; private set; }
        /// <summary>
        /// Shows "None" when there is no LED controller; otherwise shows its MCU version.
        /// </summary>
        private void initialFirmwareVersion()
        {
            ILEDCtrl ledCtrl = Models.ELeetXCtrl.Instance.LEDCtrl;
            if (ledCtrl != null)
            {
                FirmwareVersion = $"Firmware Version :   v{ledCtrl.McuVersion}";
            }
            else
            {
                FirmwareVersion = $"Firmware Version :   None";
            }
        }
        #endregion

        #region Section5
        private ObservableCollection<HotkeyEditorUC> _hotkeyEditors;
        /// <summary>
        /// Assigning the collection also hands editor i the stored hotkey of profile i+1.
        /// </summary>
        public ObservableCollection<HotkeyEditorUC> HotkeyEditors
        {
            get { return _hotkeyEditors; }
            set
            {
                _hotkeyEditors = value;
                for (int i = 0; i < _hotkeyEditors.Count; i++)
                {
                    _hotkeyEditors[i].Hotkey = _hotKeys[i];
                }
            }
        }

        /// <summary>
        /// Profiles are numbered 1 to 9, so nine entries are stored, null ones included.
        /// </summary>
        private void initialProfilesHotkey()
        {
            for(int i = 0; i < 9; i++)
            {
                HotKey hotKey = _hotkeysCtrl.GetProfileHotKey(i + 1);
                _hotKeys.Add(hotKey);
            }
        }

        /// <summary>
        /// Editors whose key differs from the stored one get the stored key back.
        /// </summary>
        private void cancelProfilesHotkey()
        {
            for(int i = 0; i < _hotKeys.Count; i++)
            {
                if(_hotkeyEditors[i].Hotkey != _hotKeys[i])
                {
                    _hotkeyEditors[i].Hotkey = _hotKeys[i];
                }
            }
            foreach(var key in _hotkeysCtrl.ProfileHotKeys.Keys)
            {
                key.IsRegister = true;
            }
        }

        /// <summary>
        /// A cleared editor removes its profile's key at once. An unchanged key claims its Id in
        /// map, and changed keys are collected. Each changed key is then accepted if its Id is
        /// unclaimed; otherwise its profile is listed as rejected. A rejected profile keeps its old
        /// key unless another profile has already claimed it, in which case the key is cleared.
        /// Settings are saved once if anything changed. Example: profile 1 keeps key Id a and
        /// profile 2 picks the same key → "Profile 2" is rejected and keeps its old key.
        /// </summary>
        private bool applyProfilesHotkey()
        {
            Dictionary<int, HotKey> newHotKeys = new Dictionary<int, HotKey>();
            Dictionary<int, int> map = new Dictionary<int, int>();
            bool isSave = false;
            for (int i = 0; i < _hotkeyEditors.Count; i++)
            {
                HotKey hotKey = _hotkeyEditors[i].Hotkey;
                if (hotKey == null)
                {
                    if(_hotKeys[i] != null)
                    {
                        _hotKeys[i] = null;
                        _hotkeysCtrl.SetProfileHotKey(i + 1, null);
                        isSave = true;
                    }
                }
                else
                {
                    if(hotKey != _hotKeys[i])
                    {
                        newHotKeys.Add(i, hotKey);
                    }
                    else
                    {
                        map.Add(hotKey.Id, i);
                    }
                }
            }

            // Collects rejected profile names, comma-separated, e.g. "Profile 2, Profile 5".
            string ng = "";
            foreach(int key in newHotKeys.Keys)
            {
                HotKey hotKey = newHotKeys[key];
                if (!map.ContainsKey(hotKey.Id))
                {
                    _hotkeysCtrl.SetProfileHotKey(key + 1, hotKey);
                    _hotKeys[key] = hotKey;
                    map.Add(hotKey.Id, key);
                    isSave = true;
                }
                else
                {
                    if(ng.Length > 0)
                    {
                        ng += ", ";
                    }
                    int index = key + 1;
                    ng += "Profile " + index;
                    // It keeps its old hotkey, unless a profile accepted before it took that one.
                    if (_hotKeys[key] != null)
                    {
                        if (map.ContainsKey(_hotKeys[key].Id))
                        {
                            _hotKeys[key] = null;
                            _hotkeysCtrl.SetProfileHotKey(index, null);
                            isSave = true;
                        }
                        else
                            map[_hotKeys[key].Id] = key;
                    }
                }
            }

            if (isSave)
            {
                _hotkeysCtrl.SaveSetting();
            }

            // Any rejection shows the list and returns false, so onOK leaves the dialog open;
            // otherwise every profile hotkey is registered again.
            if (ng.Length > 0)
            {
                showErrMessage(ng);
                return false;
            }
            else
            {
                foreach (var key in _hotkeysCtrl.ProfileHotKeys.Keys)
                {
                    key.IsRegister = true;
                }

            }
            return true;
        }

        private void showErrMessage(string info)
        {
            MyMessageBox msgWindow = new MyMessageBox
            {
                Title = "JALNOVEX ELEET X1",
                BtnOK = { Content = "OK" },
                BtnCancel = { Visibility = System.Windows.Visibility.Collapsed },
                Message = { Text = $"{info} Hotkey cannot used." },
            };
            msgWindow.ShowDialog();
        }
        #endregion
        public event Action<IDialogResult> RequestClose;

        #region IDialogAware functions
        public string Title { get; set; }
        /// <summary>
        /// The dialog can always be closed.
        /// </summary>
        public bool CanCloseDialog()
        {
            return true;
        }

        public void OnDialogClosed()
        {
        }

        /// <summary>
        /// Reloads the stored values, so edits from a cancelled session do not reappear; the title
        /// is reset to empty.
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
