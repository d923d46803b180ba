/*
 * Backs the settings dialog: start-with-OS and start-minimized flags, the online update period and
 * a manual check, the firmware version text, and hotkeys for profiles 1 to 9. Values are loaded at
 * construction and reloaded each time the dialog opens. OK publishes the two start flags, stores
 * the update period and then commits the hotkeys; duplicate hotkeys keep the dialog open with an
 * error message. Cancel puts the saved hotkeys back into the editors. The hotkey editor controls
 * are handed in through HotkeyEditors, which OK and Cancel need.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

using ELeetX.Core;
using ELeetX.Core.Events;
using ELeetX.Core.Interfaces;
using ELeetX.Core.Models;
using ELeetX.Core.ViewModels;
using MyNetLibrary;

using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Services.Dialogs;

using Z790Lib.Interfaces;
using Z790Lib.Models;
using Z790Lib.Views.Mains;


namespace Z790Lib.ViewModels.Mains
{
    public class SetupViewModel : BindableBase, IDialogAware
    {
        #region -  Private Member  -
        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// Start values come from AppProperties; OnDialogOpened reloads them.
        /// </summary>
        private bool _isStartWithOS = AppProperties.IsStartWithOS;
        private bool _isStartMinimized = AppProperties.IsStartMinimized;

        private readonly IUpdateOnLine _updateOnLine;
        private UpdatePeriod _updatePeriod;
        private string _lastUpdate = "";
        private bool _isCheckNowEnable = true;

        private readonly IHotkeysCtrl _hotkeysCtrl;
        /// <summary>
        /// Saved hotkey per profile, index i for profile i + 1; an entry is null when that profile
        /// has no hotkey.
        /// </summary>
        List<HotKey> _hotKeys = new List<HotKey>();
        private ObservableCollection<HotkeyEditorUC> _hotkeyEditors;
        #endregion

        #region -  Public Properties  -
        // Setup Page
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

        // OK/Cancel Command
        public DelegateCommand OKCommand { get; set; }

        /// <summary>
        /// The start flags and update period are applied even if the hotkeys are rejected; only a
        /// successful hotkey commit closes the dialog.
        /// </summary>
        private void OK()
        {
            _eventAggregator?.GetEvent<StartMinimized_Changed>()?.Publish(_isStartMinimized);
            _eventAggregator?.GetEvent<StartWithOS_Changed>()?.Publish(_isStartWithOS);

            applyUpdatePeriod();
            if(!applyProfilesHotkey())
                return;

            RequestClose?.Invoke(new DialogResult(ButtonResult.OK));
        }

        public DelegateCommand CancelCommand { get; set; }

        /// <summary>
        /// Hotkey editors are rolled back before the dialog closes.
        /// </summary>
        private void Cancel()
        {
            cancelProfilesHotkey();

            RequestClose?.Invoke(new DialogResult(ButtonResult.Cancel));
        }
        #endregion

        #region -  Constructor  -

        public SetupViewModel(IEventAggregator ea, IUpdateOnLine updateOnLine, IHotkeysCtrl hotkeysCtrl)
        {
            _eventAggregator = ea;
            _updateOnLine = updateOnLine;

            // Closing the main window closes this dialog too, with a Cancel result.
            _eventAggregator?.GetEvent<WindowsClosing>()?.Subscribe(onWindowsClosing);

            _hotkeysCtrl = hotkeysCtrl;

            Languages = new ObservableCollection<string>() { "English" };

            UpdatePeriods = new ObservableCollection<ComboBoxItem<UpdatePeriod>>()
            {
                new ComboBoxItem<UpdatePeriod>("Never",UpdatePeriod.Never,true),
                new ComboBoxItem<UpdatePeriod>("On startup",UpdatePeriod.OnStartup,true),
                new ComboBoxItem<UpdatePeriod>("On startup daily",UpdatePeriod.OnStartupDaily,true),
                new ComboBoxItem<UpdatePeriod>("On startup weekly",UpdatePeriod.OnStartupWeekly,true),
                new ComboBoxItem<UpdatePeriod>("On startup monthly",UpdatePeriod.OnStartupMonthly,true)
            };

            OKCommand = new DelegateCommand(OK);
            CancelCommand = new DelegateCommand(Cancel);

            initialUpdate();
            initialFirmwareVersion();
            initialProfilesHotkey();
        }
        #endregion

        #region -  Online Update  -

        void initialUpdate()
        {
            // The update service's IsCheckNow event drives IsCheckNowEnable, disabling Check Now
            // while it reports true.
            _updateOnLine.IsCheckNow += checkNowHandler;

            UpdatePeriod = _updateOnLine.UpdatePeriod;
            LastUpdate = _updateOnLine.LastUpdate;

            CmdCheckNow = new DelegateCommand(ClickCheckNow);
        }

        public ObservableCollection<ComboBoxItem<UpdatePeriod>> UpdatePeriods { get; set; }

        public UpdatePeriod UpdatePeriod
        {
            get { return _updatePeriod; }
            set
            {
                SetProperty(ref _updatePeriod, value);
            }
        }

        /// <summary>
        /// Called only from OK, so period changes are dropped on Cancel.
        /// </summary>
        void applyUpdatePeriod()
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
        /// LastUpdate is read again after the check completes so the new time is shown.
        /// </summary>
        public async void ClickCheckNow()
        {
            await _updateOnLine.CheckNowAsync(false);
            LastUpdate = _updateOnLine.LastUpdate;
        }

        public bool IsCheckNowEnable
        {
            get { return _isCheckNowEnable; }
            set
            {
                SetProperty(ref _isCheckNowEnable, value);
            }
        }

        private void checkNowHandler(object sender, bool e)
        {
            IsCheckNowEnable = !e;
        }

        private void onWindowsClosing()
        {
            RequestClose?.Invoke(new DialogResult(ButtonResult.Cancel));
        }

        #endregion

        #region -  Firmware Handler  -
        public string FirmwareVersion { get; private set; }

        /// <summary>
        /// Shows the MCU version of the LED controller, or None when there is no LED controller.
        /// </summary>
        void initialFirmwareVersion()
        {
            ILEDCtrl ledCtrl = ELeetXCtrl.Instance.LEDCtrl;
            if (ledCtrl != null)
            {
                FirmwareVersion = "Firmware Version :   v" + ledCtrl.McuVersion;
            }
            else
            {
                FirmwareVersion = "Firmware Version :   None";
            }
        }
        #endregion

        #region -  Profiles Hotkeys Handler  -

        public ObservableCollection<HotkeyEditorUC> HotkeyEditors
        {
            get { return _hotkeyEditors; }
            // Setting the collection loads each editor with the saved hotkey at the same index, so
            // it must hold no more editors than _hotKeys has entries, which is nine.
            set
            {
                _hotkeyEditors = value;

                for(int i = 0; i<_hotkeyEditors.Count; i++)
                {
                    _hotkeyEditors[i].Hotkey = _hotKeys[i];
                }
            }
        }

        /// <summary>
        /// Fills _hotKeys with profiles 1 to 9 in order.
        /// </summary>
        void initialProfilesHotkey()
        {
            // initial Hotkey
            for (int i = 0; i < 9; i++)
            {
                HotKey hotkey = _hotkeysCtrl.GetProfileHotKey(i + 1);
                _hotKeys.Add(hotkey);
            }
        }

        /// <summary>
        /// Puts the saved hotkey back into any editor that was changed, then sets IsRegister on
        /// every hotkey in ProfileHotKeys.
        /// </summary>
        void cancelProfilesHotkey()
        {
            for (int i = 0; i < _hotKeys.Count; i++)
            {
                // 將原本熱鍵換掉
                if (_hotkeyEditors[i].Hotkey != _hotKeys[i])
                {
                    _hotkeyEditors[i].Hotkey = _hotKeys[i];
                }
            }

            // 重新註冊熱鍵
            foreach (HotKey hk in _hotkeysCtrl.ProfileHotKeys.Keys)
            {
                hk.IsRegister = true;
            }
        }

        /// <summary>
        /// Returns false when any edited hotkey clashes with another profile's; edits that did not
        /// clash are still stored and saved. Example: profile 3 unchanged with a hotkey of Id 7 and
        /// profile 5 edited to a hotkey with Id 7: profile 5 is rejected, the message names
        /// "Profile 5", and profile 5 keeps its old hotkey.
        /// </summary>
        bool applyProfilesHotkey()
        {
            // Profile index to newly chosen hotkey, checked for clashes after the first pass.
            Dictionary<int, HotKey> newSettings = new Dictionary<int, HotKey>();
            // Key:id 只是為了避免重複使用而已，以減少程式 loop 的次數
            Dictionary<int, int> registers = new Dictionary<int, int>(); // Key: Hotkey id

            bool isChanged = false;

            // 清除相同設定
            for (int i = 0; i < _hotkeyEditors.Count; i++)
            {
                HotKey hotkey = _hotkeyEditors[i].Hotkey;

                // A cleared editor removes the profile's hotkey at once; clearing cannot clash.
                if (hotkey == null)
                {
                    if (_hotKeys[i] != null)
                    {
                        this._hotKeys[i] = null;
                        _hotkeysCtrl.SetProfileHotKey(i + 1, null);

                        isChanged = true;
                    }
                }
                else if (hotkey != this._hotKeys[i])
                {
                    // 有設定才記錄
                    // 在foreach 時，順便記錄檢查有效性
                    newSettings.Add(i, hotkey);
                }
                else
                {
                    // Unchanged hotkeys are reserved during the first pass, so no edited profile
                    // can take their Id.
                    registers.Add(hotkey.Id, i);
                }
            }

            // 檢查有效性
            string errKeys = "";
            foreach (int i in newSettings.Keys)
            {
                HotKey hotkey = newSettings[i];
                if (!registers.ContainsKey(hotkey.Id))
                {
                    // An accepted hotkey is stored at once and its Id reserved, so any later
                    // edited profile with the same Id is rejected.
                    _hotkeysCtrl.SetProfileHotKey(i + 1, hotkey);
                    _hotKeys[i] = hotkey;
                    registers.Add(hotkey.Id, i);

                    isChanged = true;
                }
                else
                {
                    // Builds a list of rejected profiles such as "Profile 2, Profile 5".
                    if (errKeys.Length > 0)
                        errKeys += ", ";
                    errKeys += "Profile " + (i + 1);
                    // It keeps its old hotkey, unless a profile accepted before it took that one.
                    if (_hotKeys[i] != null)
                    {
                        if (registers.ContainsKey(_hotKeys[i].Id))
                        {
                            _hotKeys[i] = null;
                            _hotkeysCtrl.SetProfileHotKey(i + 1, null);
                            isChanged = true;
                        }
                        else
                            registers[_hotKeys[i].Id] = i;
                    }
                }
            }

            // 回存Profiles hotkey設定
            if (isChanged)
            {
                // Saved only when something changed, and before the error check, so accepted
                // changes persist even when OK fails.
                _hotkeysCtrl.SaveSetting();
            }

            // 熱鍵重複
            if (errKeys.Length > 0)
            {
                // Hotkeys are not re-registered on this path, and the dialog stays open.
                showErrMessage(errKeys);
                return false;
            }

            // Register hotkey
            foreach (HotKey hk in _hotkeysCtrl.ProfileHotKeys.Keys)
            {
                // On success every hotkey in ProfileHotKeys is marked registered.
                hk.IsRegister = true;
            }

            return true;
        }

        /// <summary>
        /// Modal message with only an OK button; ShowDialog blocks until it is dismissed, e.g.
        /// "Profile 5 Hotkey cannot used."
        /// </summary>
        void showErrMessage(string info)
        {
            MyMessageBox MessageBox = new MyMessageBox()
            {
                Title = "JALNOVEX ELEET X1",
                BtnOK = { Content = "OK" },
                BtnCancel = { Visibility = System.Windows.Visibility.Collapsed },
                Message = { Text = (info + " Hotkey cannot used.") },
            };

            MessageBox.ShowDialog();
        }
        #endregion

        #region -  Dialog Implements  -

        /// <summary>
        /// 是否可關閉視窗
        /// </summary>
        /// <returns></returns>
        public bool CanCloseDialog()
        {
            // The dialog can always be closed.
            return true;
        }

        public event Action<IDialogResult> RequestClose;

        /// <summary>
        /// 當視窗關閉時
        /// </summary>
        public void OnDialogClosed()
        {
            
        }

        /// <summary>
        /// 當視窗開啟時
        /// </summary>
        /// <param name="parameters"></param>
        public void OnDialogOpened(IDialogParameters parameters)
        {
            // Reloads saved values each time the dialog opens, dropping unsaved edits from an
            // earlier opening of this instance; hotkeys are not reloaded here.
            this.IsStartMinimized = AppProperties.IsStartMinimized;
            this.IsStartWithOS = AppProperties.IsStartWithOS;

            this.UpdatePeriod = _updateOnLine.UpdatePeriod;
            this.LastUpdate = _updateOnLine.LastUpdate;

            Title = "";
        }

        public string Title { get; set; }

        #endregion
    }
}
