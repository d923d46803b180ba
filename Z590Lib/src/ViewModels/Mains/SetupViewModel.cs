/*
 * Backs the settings dialog: start-up options, the online update period and check, the LED
 * firmware version text, and the hotkeys of nine profiles. The constructor copies the current
 * profile hotkeys into _hotKeys, and the view then assigns HotkeyEditors, which are filled from
 * that list. OK publishes the start-up options, writes the update period and applies the edited
 * hotkeys. It closes the dialog only when no edited hotkey clashes with another profile. Cancel
 * puts the editors back to _hotKeys and re-registers the profile hotkeys before closing.
 */
using MyNetLibrary;
using ELeetX.Core;
using ELeetX.Core.Events;
using ELeetX.Core.Interfaces;
using ELeetX.Core.Models;
using ELeetX.Core.ViewModels;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using Z590Lib.Models;
using Z590Lib.Models.LEDs;
using Z590Lib.Views.Mains;

namespace Z590Lib.ViewModels.Mains
{
	public class SetupViewModel : BindableBase, IDialogAware
	{
		private readonly IEventAggregator _eventAggregator;
		private readonly IUpdateOnLine _updateOnLine;
		private readonly IHotkeysCtrl _hotkeysCtrl;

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

		private bool _isStartWithOS = AppProperties.IsStartWithOS;
		private bool _isStartMinimized = AppProperties.IsStartMinimized;
		private string _lastUpdate = "";
		private UpdatePeriod _updatePeriod;

		public DelegateCommand OKCommand { get; set; }

		private ObservableCollection<HotkeyEditorUC> _hotkeyEditors;
		public ObservableCollection<HotkeyEditorUC> HotkeyEditors
		{
			get { return _hotkeyEditors; }
			set 
			{ 
				_hotkeyEditors = value;
				// Editor i shows profile i+1. This needs _hotKeys filled by the constructor first,
				// and at most nine editors, since _hotKeys holds nine entries.
				for (int i = 0; i < _hotkeyEditors.Count; i++)
				{
					_hotkeyEditors[i].Hotkey = _hotKeys[i];					
				}
			}
		}

		private void OK()
		{
			_eventAggregator?.GetEvent<StartMinimized_Changed>()?.Publish(_isStartMinimized);
			_eventAggregator?.GetEvent<StartWithOS_Changed>()?.Publish(_isStartWithOS);
			applyUpdatePeriod();
			// On a clash the error box has already been shown, and the dialog stays open for
			// another try.
			if (!applyProfilesHotkey())
			{
				return;
			}

			RequestClose?.Invoke(new DialogResult(ButtonResult.OK));
		}

		public DelegateCommand CancelCommand { get; set; }
		private void Cancel()
		{
			cancelProfilesHotkey();
			RequestClose?.Invoke(new DialogResult(ButtonResult.Cancel));
		}

		private List<HotKey> _hotKeys = new List<HotKey>();
		public SetupViewModel(IEventAggregator ea, IUpdateOnLine updateOnLine, IHotkeysCtrl hotkeysCtrl)
		{
			_eventAggregator = ea;
			_updateOnLine = updateOnLine;
			_eventAggregator?.GetEvent<WindowsClosing>()?.Subscribe(onWindowsClosing);
			_hotkeysCtrl = hotkeysCtrl;

			Languages = new ObservableCollection<string> { "English" };
			UpdatePeriods = new ObservableCollection<ComboBoxItem<UpdatePeriod>>
			{
				new ComboBoxItem<UpdatePeriod>("Never", UpdatePeriod.Never),
				new ComboBoxItem<UpdatePeriod>("On startup", UpdatePeriod.OnStartUp),
				new ComboBoxItem<UpdatePeriod>("On startup daily", UpdatePeriod.Daily),
				new ComboBoxItem<UpdatePeriod>("On startup weekly", UpdatePeriod.Weekly),
				new ComboBoxItem<UpdatePeriod>("On startup monthly", UpdatePeriod.Monthly)
			};

			OKCommand = new DelegateCommand(OK);
			CancelCommand = new DelegateCommand(Cancel);

			initialUpdate();
			initialFirmwareVersion();
			initialProfilesHotkey();
		}

		#region Driver Update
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
		public async void ClickCheckNow()
		{
			// Passes false to the updater, then shows its LastUpdate, which the awaited check may
			// have changed.
			await _updateOnLine.CheckNowAsync(false);
			LastUpdate = _updateOnLine.LastUpdate;
		}

		private bool _isCheckNowEnable = true;
		public bool IsCheckNowEnable
		{
			get { return _isCheckNowEnable; }
			set { SetProperty(ref _isCheckNowEnable, value); }
		}
		private void checkNowHandler(object sender, bool e)
		{
			// Check Now stays disabled while the updater's last IsCheckNow argument was true.
			IsCheckNowEnable = !e;
		}
		#endregion

		/// <summary>
		/// Subscribed in the constructor: the dialog closes as cancelled whenever WindowsClosing is
		/// published.
		/// </summary>
		private void onWindowsClosing()
		{
			RequestClose?.Invoke(new DialogResult(ButtonResult.Cancel));
		}

		private void initialFirmwareVersion()
		{
			ILEDCtrl _ledCtrl = ELeetXCtrl.Instance.LEDCtrl;
			// With no LED controller the text reads None instead of a version.
			if(_ledCtrl is not null)
			{
				FirmwareVersion = "Firmware Version :   v" + _ledCtrl.McuVersion;
			}
			else
			{
				FirmwareVersion = "Firmware Version :   None";
			}
		}
		public string FirmwareVersion { get; private set; }

		private void initialProfilesHotkey()
		{
			for (int i = 0; i < 9; i++)
			{
				// The controller numbers profiles 1 to 9, while list slot i holds profile i+1.
				HotKey hotKey = _hotkeysCtrl.GetProfileHotKey(i + 1);
				_hotKeys.Add(hotKey);
			}
		}

		private void cancelProfilesHotkey()
		{
			for (int i = 0; i < _hotKeys.Count; i++)
			{
				if (_hotkeyEditors[i].Hotkey != _hotKeys[i])
				{
					_hotkeyEditors[i].Hotkey = _hotKeys[i];
				}
			}

			foreach(var keypair in _hotkeysCtrl.ProfileHotKeys)
			{
				keypair.Key.IsRegister = true; //profile hotkeys 如果按下 cancel 要確認恢復
			}
		}

		private bool applyProfilesHotkey()
		{
			// indexHotkeys collects edited profiles by slot. hotkeyidIndexs maps each hotkey Id
			// already taken to its slot, so clashes are found by Id.
			Dictionary<int, HotKey> indexHotkeys = new Dictionary<int, HotKey>();
			Dictionary<int, int> hotkeyidIndexs = new Dictionary<int, int>();

			bool isChanged = false;
			// First pass: a cleared editor unsets its profile at once, an unchanged one claims its
			// Id, and a changed one waits for the second pass.
			for (int i = 0; i < _hotkeyEditors.Count; i++)
			{
				HotKey hotkey = _hotkeyEditors[i].Hotkey;
				if (hotkey is null)
				{
					if(_hotKeys[i] is not null)
					{
						_hotKeys[i] = null;
						_hotkeysCtrl.SetProfileHotKey(i + 1, null);
						isChanged = true;
					}
					continue;
				}

				if(hotkey != _hotKeys[i])
				{
					indexHotkeys.Add(i, hotkey);
					continue;
				}

				hotkeyidIndexs.Add(hotkey.Id, i);
			}

			string keyUsed = "";
			// Trace: profile 1 keeps A and profile 2 is edited to A. The first pass gives {A: 0}
			// and {1: A}. A is taken, so "Profile 2" is reported, and profile 2's old key B claims
			// its Id in the map.
			foreach(int index in indexHotkeys.Keys)
			{
				HotKey hotKey = indexHotkeys[index];
				if(!hotkeyidIndexs.ContainsKey(hotKey.Id))
				{
					_hotkeysCtrl.SetProfileHotKey(index + 1, hotKey);
					_hotKeys[index] = hotKey;
					hotkeyidIndexs.Add(hotKey.Id, index);
					isChanged = true;
					continue;
				}//No2 profile the same, and front some no hotkey
				else
				{
					if(keyUsed.Length > 0)
					{
						keyUsed += ", ";
					}					
					keyUsed += $"Profile {index + 1}";
					// It keeps its old hotkey, unless a profile accepted before it took that one.
					if (_hotKeys[index] is not null)
					{
						if (hotkeyidIndexs.ContainsKey(_hotKeys[index].Id))
						{
							_hotKeys[index] = null;
							_hotkeysCtrl.SetProfileHotKey(index + 1, null);
							isChanged = true;
						}
						else
							hotkeyidIndexs[_hotKeys[index].Id] = index;
					}
				}
			}

			// Saving runs before the clash check, so accepted and cleared hotkeys are stored even
			// when OK then fails.
			if (isChanged)
			{
				_hotkeysCtrl.SaveSetting();
			}

			if(keyUsed.Length > 0)
			{
				showErrMessage(keyUsed);
				return false;
			}

			// Reached only with no clash; every key listed in ProfileHotKeys is marked registered
			// again.
			foreach(var keypair in _hotkeysCtrl.ProfileHotKeys)
			{
				keypair.Key.IsRegister = true;
			}

			return true;
		}


		/// <summary>
		/// The text lists the clashing profiles, for example "Profile 2, Profile 5 Hotkey cannot
		/// used."
		/// </summary>
		private void showErrMessage(string info)
		{
			var message = new MyMessageBox()
			{
				Title = "JALNOVEX ELEET X1",
				BtnOK = {Content = "OK"},
				BtnCancel = {Visibility = Visibility.Collapsed},
				Message = { Text = info + " Hotkey cannot used."},
			};

			message.ShowDialog();
		}


		#region Interface implement
		public event Action<IDialogResult> RequestClose;
		public string Title { get; set; }

		public bool CanCloseDialog()
		{
			return true;
		}

		public void OnDialogClosed()
		{
		}

		/// <summary>
		/// Reloads the start-up options and update fields on each opening, so values edited and
		/// then cancelled earlier are not shown.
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
