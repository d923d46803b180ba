/*
 * Prism view model for one board's main window, keyed by a hardware ID supplied on navigation. It
 * moves between pages in a per-hardware region, manages profile slots through load, save, delete
 * and hotkey actions, and shows CPU, clock and memory details that a one-second DispatcherTimer
 * refreshes. The constructor runs in a fixed order: a firmware check that may end the process,
 * event subscriptions, commands, profile availability, hotkeys, information panels and finally LED
 * controller setup. Navigating in registers the Load and Save commands with the application-wide
 * composite commands and returns to the last page. Navigating away stops the timer, unregisters
 * the commands and stores their active states for the next visit.
 */
using ELeetX.Core;
using ELeetX.Core.Events;
using ELeetX.Core.Interfaces;
using ELeetX.Core.Models;
using Microsoft.Win32;
using MyNetLibrary;
using MyNetLibrary.WinRing0;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Z590Lib.Events;
using Z490Lib.Hardware;
using Z490Lib.Hardware.CPU;
using Z490Lib.Hardware.Mainboard;
using Z490Lib.Hardware.Memory;
using Z490Lib.Hardware.MCU;
using Z490Lib.Models;
using Z490Lib.Models.LEDs;
using Z490Lib.Properties;
using Z490Lib.ViewModels.Mains;
using InfoItemVM = Z590Lib.ViewModels.Mains.InfoItemVM;

namespace Z490Lib.ViewModels
{
	/// <summary>
	/// One instance serves one hardware ID. IsNavigationTarget reuses it only when the incoming
	/// "Hardware ID" parameter matches the ID it already holds.
	/// </summary>
	internal class MainViewModel : BindableBase, INavigationAware
	{
		private readonly Dispatcher dispatcher;

		private readonly IEventAggregator _eventAggregator;
		private readonly IRegionManager _regionManager;
		private readonly IDialogService _dialogService;
		private readonly IHotkeysCtrl _hotkeysCtrl;
		private readonly IApplicationCommands _applicationCommands;

		/// <summary>
		/// Empty until the first OnNavigatedTo that carries a "Hardware ID" parameter. RegionName
		/// and profile event filtering both derive from it.
		/// </summary>
		private string _hardwareId;
		private string _regionName;
		private string _model;

		private bool isOverClockingChecked;
		private bool _isMemoryPageEnable;
		private bool _isLEDPageEnable;
		private bool _isLEDChecked;
		private bool isMemoryChecked;
		private bool isMonitoringChecked;
		private bool isSystemChecked;
		private bool isLcmSettingChecked;

		private bool _isProfile1Available;
		private bool _isProfile2Available;
		private bool _isProfile3Available;
		private bool _isProfile4Available;
		private bool _isProfile5Available;
		private bool _isProfile6Available;
		private bool _isProfile7Available;
		private bool _isProfile8Available;
		private bool _isProfile9Available;

		private bool isProfile1Checked;
		private bool isProfile2Checked;
		private bool isProfile3Checked;
		private bool isProfile4Checked;
		private bool isProfile5Checked;
		private bool isProfile6Checked;
		private bool isProfile7Checked;
		private bool isProfile8Checked;
		private bool isProfile9Checked;

		private bool _isKeyVisible;
		private bool _isLedVisible;
		private ObservableCollection<Color> _ledColors;
		private bool _isInitialized;
		private bool _isMultiSelect;
		private bool _isCpuExpanded;
		private bool _isClockExpanded;
		private bool _isMemoryExpanded;

		private ELeetXCtrl _eLeetX;
		private ISupportCPU _cpu;
		private IMainboard _mainboard;
		private IMemory _memory;
		private SMBIOS _smbios;

		/// <summary>
		/// Cached readings for the clock panel. Text is rewritten only when a cached value differs
		/// from the CPU's current reading, and every cache starts at zero.
		/// </summary>
		private int _coreRatioMin;
		private int _coreRatioMax;
		private int _multiplier;
		private float _bclk;
		/// <summary>
		/// Channel used for every memory timing read. It is set once in initialMemoryInfo.
		/// </summary>
		private uint _firstChannelNumber;

		private DispatcherTimer _timer;
		/// <summary>
		/// Page reopened by OnNavigatedTo. It starts at "OverClocking" and updateMenu overwrites it
		/// on each navigation.
		/// </summary>
		private string _lastNavigation;

		private ELeetXProfile _profile;
		private int _profileIndex;
		/// <summary>
		/// Passed to every page as the "MainRegion" navigation parameter and notified when this
		/// view is navigated away from.
		/// </summary>
		private readonly RegionView _mainRegionViews;
		private readonly Dictionary<int, string> _coreInfos;
		private readonly List<InfoItemVM> _memMonitors;
		/// <summary>
		/// Maps each registered hotkey to a profile slot number. It stays null when no hotkey
		/// controller was injected.
		/// </summary>
		private Dictionary<HotKey, int> _profileHotKeys;
		/// <summary>
		/// Active states of LoadCommand and SaveCommand, saved in OnNavigatedFrom and restored in
		/// OnNavigatedTo, because both commands are switched off while this view is inactive.
		/// </summary>
		private bool _isLoadActive;
		private bool _isSaveActive;

		public string RegionName
		{
			get => _regionName;
			set => SetProperty(ref _regionName, value);
		}

		public string Model
		{
			get => _model;
			set => SetProperty(ref _model, value);
		}

		#region[Menu]
		/// <summary>
		/// Unlike the SetProperty-based properties, this setter raises PropertyChanged even when
		/// the value does not change.
		/// </summary>
		public bool IsOverClockingChecked
		{
			get => isOverClockingChecked;
			set
			{
				isOverClockingChecked = value;
				RaisePropertyChanged(nameof(IsOverClockingChecked));
			}
		}

		public bool IsMemoryPageEnable
		{
			get => _isMemoryPageEnable;
			set => SetProperty(ref _isMemoryPageEnable, value);
		}

		public bool IsLEDPageEnable
		{
			get => _isLEDPageEnable;
			set => SetProperty(ref _isLEDPageEnable, value);
		}

		/// <summary>
		/// Handler for the LED controller's LEDPageEnable event. If the LED page is open when it
		/// becomes disabled, the view falls back to the SystemInfo page.
		/// </summary>
		private void onLEDPageEnable(object sender, bool isEnable)
		{
			IsLEDPageEnable = isEnable;
			if (IsLEDChecked && !isEnable)
			{
				// The navigation is invoked on the application's dispatcher, so region navigation
				// and menu updates run on its thread whatever thread raised the event.
				Application.Current.Dispatcher.Invoke(() => Navigate("SystemInfo"));
			}
		}

		public bool IsLEDChecked
		{
			get => _isLEDChecked;
			set => SetProperty(ref _isLEDChecked, value);
		}

		public bool IsMemoryChecked
		{
			get => isMemoryChecked;
			set
			{
				isMemoryChecked = value;
				RaisePropertyChanged(nameof(IsMemoryChecked));
			}
		}
		public bool IsMonitoringChecked
		{
			get => isMonitoringChecked;
			set
			{
				isMonitoringChecked = value;
				RaisePropertyChanged(nameof(IsMonitoringChecked));
			}
		}
		public bool IsSystemChecked
		{
			get => isSystemChecked;
			set
			{
				isSystemChecked = value;
				RaisePropertyChanged(nameof(IsSystemChecked));
			}
		}
		public bool IsLcmSettingChecked
		{
			get => isLcmSettingChecked;
			set
			{
				isLcmSettingChecked = value;
				RaisePropertyChanged(nameof(IsLcmSettingChecked));
			}
		}
		#endregion

		#region[Profiles]
		public bool IsProfile1Available
		{
			get => _isProfile1Available;
			set => SetProperty(ref _isProfile1Available, value);
		}

		public bool IsProfile2Available
		{
			get => _isProfile2Available;
			set => SetProperty(ref _isProfile2Available, value);
		}

		public bool IsProfile3Available
		{
			get => _isProfile3Available;
			set => SetProperty(ref _isProfile3Available, value);
		}

		public bool IsProfile4Available
		{
			get => _isProfile4Available;
			set => SetProperty(ref _isProfile4Available, value);
		}

		public bool IsProfile5Available
		{
			get => _isProfile5Available;
			set => SetProperty(ref _isProfile5Available, value);
		}

		public bool IsProfile6Available
		{
			get => _isProfile6Available;
			set => SetProperty(ref _isProfile6Available, value);
		}

		public bool IsProfile7Available
		{
			get => _isProfile7Available;
			set => SetProperty(ref _isProfile7Available, value);
		}

		public bool IsProfile8Available
		{
			get => _isProfile8Available;
			set => SetProperty(ref _isProfile8Available, value);
		}

		public bool IsProfile9Available
		{
			get => _isProfile9Available;
			set => SetProperty(ref _isProfile9Available, value);
		}

		public bool IsProfile1Checked
		{
			get => isProfile1Checked;
			set => SetProperty(ref isProfile1Checked, value);
		}
		public bool IsProfile2Checked
		{
			get => isProfile2Checked;
			set => SetProperty(ref isProfile2Checked, value);
		}
		public bool IsProfile3Checked
		{
			get => isProfile3Checked;
			set => SetProperty(ref isProfile3Checked, value);
		}
		public bool IsProfile4Checked
		{
			get => isProfile4Checked;
			set => SetProperty(ref isProfile4Checked, value);
		}
		public bool IsProfile5Checked
		{
			get => isProfile5Checked;
			set => SetProperty(ref isProfile5Checked, value);
		}
		public bool IsProfile6Checked
		{
			get => isProfile6Checked;
			set => SetProperty(ref isProfile6Checked, value);
		}
		public bool IsProfile7Checked
		{
			get => isProfile7Checked;
			set => SetProperty(ref isProfile7Checked, value);
		}
		public bool IsProfile8Checked
		{
			get => isProfile8Checked;
			set => SetProperty(ref isProfile8Checked, value);
		}
		public bool IsProfile9Checked
		{
			get => isProfile9Checked;
			set => SetProperty(ref isProfile9Checked, value);
		}
		#endregion

		#region[LED]
		public bool IsKeyVisible
		{
			get => _isKeyVisible;
			set => SetProperty(ref _isKeyVisible, value);
		}

		public bool IsLedVisible
		{
			get => _isLedVisible;
			set => SetProperty(ref _isLedVisible, value);
		}
		public ObservableCollection<Color> LedColors
		{
			get => _ledColors;
			set => SetProperty(ref _ledColors, value);
		}
		#endregion

		public bool IsInitialized
		{
			get => _isInitialized;
			set => SetProperty(ref _isInitialized, value);
		}

		public bool IsMultiSelect
		{
			get => _isMultiSelect;
			set => SetProperty(ref _isMultiSelect, value);
		}

		public DelegateCommand SetupCommand { get; private set; }
		/// <summary>
		/// Sets IsRegister to false on every profile hotkey, then shows the "Z490Setup" dialog and
		/// ignores its result.
		/// </summary>
		private void Setup()
		{
			foreach (var key in _profileHotKeys.Keys)
				key.IsRegister = false;

			IDialogParameters param = new DialogParameters();
			_dialogService?.ShowDialog("Z490Setup", param, r => { });
		}

		public DelegateCommand<string> NavigateCommand { get; private set; }
		/// <summary>
		/// A null path does nothing. Otherwise the matching menu flag is set and the view named
		/// "Z490" + path is requested in this hardware's region. For example, "Memory" targets
		/// "Z490Memory" in "MainRegion" + _hardwareId.
		/// </summary>
		private void Navigate(string navigatePath)
		{
			if (navigatePath != null)
			{
				updateMenu(navigatePath);
				NavigationParameters param = new NavigationParameters();
				param.Add("MainRegion", _mainRegionViews);
				param.Add("Hardware ID", _hardwareId);

				// The LED view name depends on the board, for example "Z490LEDfor" followed by the
				// Mainboard.MainboardModel value.
				if (navigatePath == "LED")
				{
					_regionManager.RequestNavigate(RegionName, "Z490LEDfor" + _eLeetX.Mainboard.MainboardModel, param);
				}
				else
				{
					_regionManager.RequestNavigate(RegionName, "Z490" + navigatePath, param);
				}
			}
		}

		/// <summary>
		/// Sets at most one menu flag to true. A path that matches none of the six clears all of
		/// them, but it is still recorded as _lastNavigation.
		/// </summary>
		private void updateMenu(string navigatePath)
		{
			IsOverClockingChecked = (navigatePath == "OverClocking");
			IsMemoryChecked = (navigatePath == "Memory");
			IsMonitoringChecked = (navigatePath == "Monitoring");
			IsSystemChecked = (navigatePath == "SystemInfo");
			IsLEDChecked = (navigatePath == "LED");
			IsLcmSettingChecked = (navigatePath == "LcmSetting");

			_lastNavigation = navigatePath;
		}

		#region[Information]
		public bool IsCpuExpanded
		{
			get => _isCpuExpanded;
			set => SetProperty(ref _isCpuExpanded, value);
		}
		/// <summary>
		/// Expanding this section triggers an immediate refresh, which also restarts the timer.
		/// Collapsing it leaves the timer running until the next tick, which stops it if the memory
		/// section is also collapsed.
		/// </summary>
		public bool IsClockExpanded
		{
			get => _isClockExpanded;
			set
			{
				SetProperty(ref _isClockExpanded, value);
				if (_isClockExpanded)
				{
					updateInformations();
				}
			}
		}
		public bool IsMemoryExpanded
		{
			get => _isMemoryExpanded;
			set
			{
				SetProperty(ref _isMemoryExpanded, value);
				if (_isMemoryExpanded)
				{
					updateInformations();
				}
			}
		}

		public ObservableCollection<InfoItemVM> CpuItems { get; set; }
		public ObservableCollection<InfoItemVM> ClockItems { get; set; }
		public ObservableCollection<InfoItemVM> MemoryItems { get; set; }
		#endregion

		public DelegateCommand<string> DeleteProfileCommand { get; private set; }
		/// <summary>
		/// Parses the slot from the command parameter. Text that is not a byte, such as "abc" or
		/// "300", is ignored. Clears the slot's Available flag and disables Load if the deleted
		/// slot is the selected one.
		/// </summary>
		private void deleteProfile(string s)
		{
			if (Byte.TryParse(s, out byte index))
			{
				_profile.DeleteProfile(index);
				setProfileAvailable(index, false);

				if (_profileIndex == index)
				{
					LoadCommand.IsActive = false;
				}
			}
		}

		public DelegateCommand<string> SelectProfileCommand { get; private set; }
		/// <summary>
		/// Records the selected slot. Load is enabled only if that slot holds data, while Save is
		/// always enabled, because saving is what creates a slot's data.
		/// </summary>
		private void SelectProfile(string s)
		{
			if (Byte.TryParse(s, out byte index))
			{
				_profileIndex = index;
				LoadCommand.IsActive = _profile.IsProfileData(index);
				SaveCommand.IsActive = true;
			}
		}

		/// <summary>
		/// Checks exactly one of the nine profile buttons. Index 0, or any value above 9, unchecks
		/// all of them.
		/// </summary>
		private void updateProfile(byte index)
		{
			IsProfile1Checked = (index == 1);
			IsProfile2Checked = (index == 2);
			IsProfile3Checked = (index == 3);
			IsProfile4Checked = (index == 4);
			IsProfile5Checked = (index == 5);
			IsProfile6Checked = (index == 6);
			IsProfile7Checked = (index == 7);
			IsProfile8Checked = (index == 8);
			IsProfile9Checked = (index == 9);
		}

		public DelegateCommand LoadCommand { get; private set; }
		/// <summary>
		/// Does nothing for an empty slot. After loading, it publishes ProfileLoaded so subscribers
		/// can react to the new settings.
		/// </summary>
		private void Load()
		{
			if (_profile.IsProfileData(_profileIndex))
			{
				_profile.LoadProfile(_profileIndex);
				_eventAggregator.GetEvent<ProfileLoaded>()?.Publish();
			}
		}
		public DelegateCommand SaveCommand { get; private set; }
		/// <summary>
		/// Marks the slot available before saving, then enables Load because the slot now holds
		/// data.
		/// </summary>
		private void Save()
		{
			setProfileAvailable(_profileIndex);
			_profile.SaveProfile(_profileIndex);
			LoadCommand.IsActive = true;
		}

		/// <summary>
		/// Service fields are assigned after CheckFirmware, which only reads singletons and may
		/// exit the process before any subscription is made.
		/// </summary>
		public MainViewModel(IEventAggregator ea, IRegionManager regionManager, IApplicationCommands applicationCommands, IDialogService dialogService, IHotkeysCtrl hotkeysCtrl)
		{
			dispatcher = Dispatcher.CurrentDispatcher;

			_lastNavigation = "OverClocking";
			_mainRegionViews = new RegionView();

			_coreInfos = new Dictionary<int, string>();
			_memMonitors = new List<InfoItemVM>();

			CheckFirmware();

			// Retrieve services from DI container
			_eventAggregator = ea;
			_eventAggregator?.GetEvent<ProfileIndexChanged>()?.Subscribe(OnProfileIndexChanged);
			_eventAggregator?.GetEvent<SelectProfile>()?.Subscribe(SelectProfile);
			_eventAggregator?.GetEvent<WindowDragMove>()?.Subscribe(onWindowDragMove);
			_eventAggregator?.GetEvent<WindowsClosing>()?.Subscribe(onWindowClose);

			_regionManager = regionManager;
			_dialogService = dialogService;
			_hotkeysCtrl = hotkeysCtrl;

			_applicationCommands = applicationCommands;

			// The constructor's initial page is OverClocking, matching the initial value of
			// _lastNavigation.
			IsOverClockingChecked = true;

			// Create commands
			SetupCommand = new DelegateCommand(Setup);
			NavigateCommand = new DelegateCommand<string>(Navigate);
			SelectProfileCommand = new DelegateCommand<string>(SelectProfile);
			DeleteProfileCommand = new DelegateCommand<string>(deleteProfile);
			LoadCommand = new DelegateCommand(Load);
			SaveCommand = new DelegateCommand(Save);

			// Initialize views
			IsClockExpanded = false;
			IsMemoryChecked = false;

			// Suspend and resume save and restore profile slot 0. See onPowerModeChanged.
			SystemEvents.PowerModeChanged += onPowerModeChanged;

			initialProfiles();
			initialHotKeys();
			initialInformations();
			// LED initialization comes last. It reads _eventAggregator and the LED controller from
			// _eLeetX, which CheckFirmware already set.
			initialLEDAsync().Await();
		}
		#region[CheckFirmware]
		/// <summary>
		/// Skipped when the LED controller is absent. Otherwise it reads the controller firmware
		/// version and, if it is older than the configured version, starts the updater from the
		/// Firmware folder under the current directory and ends this process.
		/// </summary>
		private void CheckFirmware()
		{
			_eLeetX = ELeetXCtrl.Instance;
			if (_eLeetX.LEDCtrl == null)
			{
				return;
			}

			Z490Mcu mcu = Z490Mcu.Instance;
			if (mcu != null && mcu.IsInitialized)
			{
				if (mcu.ReadInformation(out byte commandSet, out ProductID pid, out byte major, out byte minor))
				{
					// The installed version is packed as major * 256 + minor. For example, major 1
					// and minor 5 give 261, so a configured value of 262 triggers an update.
					if (Settings.Default.Z490_Firmware_Version > ((major << 8) + minor))
					{
						string firmware = Settings.Default.Z490_Firmware;
						string current = Directory.GetCurrentDirectory();

						string parameter = $"--product \"Z490\" --fullname \"{current}\\Firmware\\{firmware}\"";
						Process.Start($@"{current}\Firmware\Update\FirmwareUpdate.exe", parameter);
						Environment.Exit(0);
					}
				}
			}
		}
		#endregion
		#region[Register Prism Events]
		/// <summary>
		/// Profile index changes are broadcast for every hardware instance. Only events carrying
		/// this view's hardware ID update its profile buttons.
		/// </summary>
		private void OnProfileIndexChanged(ProfileIndexChangedArgs args)
		{
			if (args.HardwareId == _hardwareId)
			{
				updateProfile(args.ProfileIndex);
			}
		}
		#endregion
		#region [DialogServices]
		private bool UpdateData(bool bSaveAndValidate = true)
		{
			bool rtn = false;
			if (bSaveAndValidate)
			{
				rtn = true;
			}
			else
			{
				rtn = true;
			}
			return rtn;
		}
		#endregion
		#region[Information]
		/// <summary>
		/// Returns early when the controller is not initialized. In that case _timer stays null,
		/// and every later refresh call turns into a no-op.
		/// </summary>
		private void initialInformations()
		{
			_eLeetX = ELeetXCtrl.Instance;
			if (_eLeetX.IsInitialized == false)
			{
				return;
			}

			_mainboard = _eLeetX.Mainboard;
			_cpu = _eLeetX.CPU;
			_memory = _eLeetX.Memory;
			_smbios = SMBIOS.Instance;

			// The Memory page is enabled only when a memory controller exists.
			if (_eLeetX.MemoryCtrl != null)
			{
				IsMemoryPageEnable = true;
			}

			Model = _smbios.Board.ProductName;

			_cpu.UpdateMonitor();

			initialCpuInfo();
			initialClockInfo();
			initialMemoryInfo();

			// Ticks once a second, calling updateInformations, which stops the timer again if
			// neither the clock nor the memory section is expanded.
			_timer = new DispatcherTimer();
			_timer.Interval = TimeSpan.FromMilliseconds(1000);
			_timer.Tick += timerTick;
			_timer.Start();
		}

		/// <summary>
		/// Central refresh routine, called by the timer, the expand setters, the end of a window
		/// drag and navigation. It stops the timer when nothing visible needs updating and starts
		/// it when something does.
		/// </summary>
		private void updateInformations()
		{
			if (_timer == null)
			{
				return;
			}

			if (IsClockExpanded == false && IsMemoryExpanded == false)
			{
				_timer.Stop();
				return;
			}
			else if (_timer.IsEnabled == false)
			{
				_timer.Start();
			}

			// Current CPU readings are taken once per refresh, before the clock and memory panels
			// read them.
			_cpu.UpdateMonitor();

			if (IsClockExpanded)
			{
				updateClock();
			}
			if (IsMemoryExpanded)
			{
				updateMemory();
			}
		}

		/// <summary>
		/// Builds the fixed CPU rows: name, core and thread count, Max TDP and TjMax. These rows
		/// are not refreshed afterwards.
		/// </summary>
		private void initialCpuInfo()
		{
			CpuItems = new ObservableCollection<InfoItemVM>();

			string cpuName = _cpu.CPUIDs[0][0].BrandString;

			// When the MSR read succeeds and the masked bit is set, " (ES)" is appended to the
			// brand string of the first CPUID entry.
			if (Ring0.Rdmsr(0xCE, out uint eax, out uint edx))
			{
				eax &= 0x8000000;
				if (eax > 0)
				{
					cpuName += " (ES)";
				}
			}

			CpuItems.Add(new InfoItemVM("Spec.", cpuName));

			string cores = $"{_cpu.CoreCount} ({_cpu.ThreadCount} Threads)";
			CpuItems.Add(new InfoItemVM("Cores", cores));

			GenericCPU generic = _cpu.GenericCPU;

			CpuItems.Add(new InfoItemVM("Max TDP", generic.MaxTDP.ToString() + " W"));
			CpuItems.Add(new InfoItemVM("TjMax", _cpu.TjMax.ToString() + " °C"));

			RaisePropertyChanged(nameof(CpuItems));
		}

		/// <summary>
		/// Row layout that updateClock relies on: index 0 is the multiplier, index 1 is BCLK, and
		/// per-core rows start at index 2.
		/// </summary>
		private void initialClockInfo()
		{
			ClockItems = new ObservableCollection<InfoItemVM>();

			ClockItems.Add(new InfoItemVM("Multiplier", ""));
			ClockItems.Add(new InfoItemVM("BCLK", ""));

			// Two-digit core numbers are used only above 10 cores. 12 cores give "Core #00" to
			// "Core #11", while exactly 10 cores give "Core #0" to "Core #9".
			string strFormat = _cpu.CoreCount > 10 ? "00" : "";

			for (int i = 0; i < _cpu.CoreCount; i++)
			{
				string name = "Core #" + i.ToString(strFormat);
				ClockItems.Add(new InfoItemVM(name, ""));
			}

			// Only the minimum ratio is read once. The maximum and the current multiplier are
			// re-read on every refresh.
			_coreRatioMin = _cpu.CoreRatioRange[0];

			updateClock();
		}

		private void updateClock()
		{
			updateMultiplierInfo(0);
			updateBclkInfo(1);
			updateCoreInfo(2);

			RaisePropertyChanged(nameof(ClockItems));
		}

		/// <summary>
		/// Rewrites row text only when the maximum ratio or the current multiplier changed. A
		/// multiplier of 50 with a range of 8 to 53 shows "x50 (8 - 53)". Because the caches start
		/// at zero, the row stays empty while both readings are still zero.
		/// </summary>
		private bool updateMultiplierInfo(int index)
		{
			bool isDirty = false;

			if (_coreRatioMax != _cpu.CoreRatioRange[2])
			{
				_coreRatioMax = _cpu.CoreRatioRange[2];
				isDirty = true;
			}
			if (_multiplier != _cpu.Multipliers[0])
			{
				_multiplier = _cpu.Multipliers[0];
				isDirty = true;
			}
			if (isDirty)
			{
				ClockItems[index].Info = $"x{_multiplier} ({_coreRatioMin} - {_coreRatioMax})";
			}
			return isDirty;
		}

		/// <summary>
		/// Because _bclk starts at 0, a bus clock reading of 0 leaves the row empty. For example,
		/// 100.0 is shown as "100.00 MHz".
		/// </summary>
		private bool updateBclkInfo(int index)
		{
			if (_bclk != _cpu.BusClock)
			{
				_bclk = _cpu.BusClock;
				ClockItems[index].Info = _bclk.ToString("0.00") + " MHz";
				return true;
			}
			return false;
		}

		/// <summary>
		/// Per-core rows are rewritten on every refresh, without change detection. Row i + index
		/// belongs to core i.
		/// </summary>
		private bool updateCoreInfo(int index)
		{
			for (int i = 0; i < _cpu.CoreCount; i++)
			{
				string coreProperty = getCoreInfo(i);
				ClockItems[i + index].Info = coreProperty;
			}
			return true;
		}

		/// <summary>
		/// Fields are padded to fixed widths so the columns line up. For example, "4700.00 MHz ,
		/// 1.250 V , 65 °C".
		/// </summary>
		private string getCoreInfo(int index)
		{
			string name = _cpu.CoreClocks[index].ToString("0.00");
			string vid = _cpu.CoreVoltages[index].ToString("0.000");
			int temp = (int)_cpu.CoreTemperatures[index];

			return $"{name,7} MHz , {vid,5} V , {temp,2} °C";
		}

		/// <summary>
		/// _memMonitors holds the same InfoItemVM objects that are in MemoryItems, so updateMemory
		/// changes the displayed rows in place. Size and FSB:DRAM rows are not added to it and keep
		/// their initial text.
		/// </summary>
		private void initialMemoryInfo()
		{
			MemoryItems = new ObservableCollection<InfoItemVM>();

			InfoItemVM item = new InfoItemVM("NB Frequency", "");
			MemoryItems.Add(item);
			_memMonitors.Add(item);

			// The DRAM Frequency row exists only if the memory frequency can be read at setup.
			if (_memory.GetProperty(PropertyName.MemoryFrequency, out uint value))
			{
				item = new InfoItemVM("DRAM Frequency", "");
				MemoryItems.Add(item);
				_memMonitors.Add(item);
			}

			MemoryItems.Add(new InfoItemVM("Size", Utility.ShowSize(_smbios.MemorySize)));

			if (_memory.GetProperty(PropertyName.MemoryMultiplier, out value))
			{
				MemoryItems.Add(new InfoItemVM("FSB:DRAM", "1: " + value.ToString()));
			}

			// Timing rows exist only when a first channel number is available. Of the timing names
			// the memory object reports, only the five listed cases are shown.
			if (_memory.GetProperty(PropertyName.FirstChannelNumber, out value))
			{
				_firstChannelNumber = value;
				List<PropertyName> propertyNames = _memory.GetTimingPropertyNames();

				for (int i = 0; i < propertyNames.Count; i++)
				{
					switch (propertyNames[i])
					{
						case PropertyName.CasLatency:
						case PropertyName.RasToCasDelay:
						case PropertyName.RasPrechargeTime:
						case PropertyName.CycleTime:
						case PropertyName.CommandRate:
							// The row label comes from the memory object, and updateMemory matches
							// rows by that label.
							if (_memory.GetTimingProperty(value, propertyNames[i], out string name, out string strValue))
							{
								item = new InfoItemVM(name, strValue);
								_memMonitors.Add(item);
								MemoryItems.Add(item);
							}
							break;
					}
				}
			}
			updateMemory();
		}

		/// <summary>
		/// Rows are matched by label. A row whose label matches no case, for example the command
		/// rate, keeps the value it was given at creation.
		/// </summary>
		private void updateMemory()
		{
			foreach (InfoItemVM item in _memMonitors)
			{
				switch (item.Name)
				{
					case "NB Frequency":
						item.Info = getClockInfo(_cpu.MeshClock);
						break;
					case "DRAM Frequency":
						_memory.GetProperty(PropertyName.MemoryFrequency, out uint value);
						// The raw frequency is divided by 1000. For example, 3200000 is shown as
						// "3200.00 MHz".
						float freq = (float)value / 1000.0f;
						item.Info = getClockInfo(freq);
						break;
					case "tCL":
						item.Info = getMemInfo(PropertyName.CasLatency);
						break;
					case "tRCD/tRP":
						item.Info = getMemInfo(PropertyName.RasToCasDelay);
						break;
					case "tRAS":
						item.Info = getMemInfo(PropertyName.CycleTime);
						break;
				}
			}
			RaisePropertyChanged(nameof(MemoryItems));
		}

		private string getMemInfo(PropertyName name)
		{
			if (_memory.GetTimingProperty(_firstChannelNumber, name, out string info, out string value))
			{
				return value;
			}
			return "";
		}

		private string getClockInfo(float value)
		{
			return value.ToString("0.00") + " MHz";
		}
		#endregion
		#region[LED]
		public ObservableCollection<bool> IsProfileDatas { get; set; }
		/// <summary>
		/// Controller initialization runs on a worker task. The page flag and event subscriptions
		/// are set afterwards, once the await has finished.
		/// </summary>
		private async Task initialLEDAsync()
		{
			ILEDCtrl ledCtrl = _eLeetX.LEDCtrl;

			await Task.Run(() =>
			{
				if (ledCtrl != null)
				{
					ledCtrl.InitializeMcu = true;
				}
				ledCtrl?.OnInitialize(_eventAggregator);
			});

			if (ledCtrl != null)
			{
				IsLEDPageEnable = AppProperties.IsLEDControlOn;
				ledCtrl.LEDPageEnable += onLEDPageEnable;
			}

			// McuFailed is subscribed only when the LED page starts enabled.
			if (IsLEDPageEnable)
			{
				ledCtrl.McuFailed += onMcuFailed;
			}
		}

		/// <summary>
		/// A true argument means failure: the LED page is disabled and the view switches to
		/// SystemInfo.
		/// </summary>
		private void onMcuFailed(object sender, bool e)
		{
			if (e)
			{
				IsLEDPageEnable = false;
				Navigate("SystemInfo");
			}
		}
		#endregion
		#region[DispatcherTimer]
		private void timerTick(object sender, EventArgs e)
		{
			updateInformations();
		}

		/// <summary>
		/// Refreshing pauses while the window is dragged. On release, updateInformations restarts
		/// the timer if a section is expanded.
		/// </summary>
		private void onWindowDragMove(bool isDragMove)
		{
			if (isDragMove)
			{
				_timer?.Stop();
			}
			else
			{
				updateInformations();
			}
		}
		#endregion
		#region[Profiles]
		/// <summary>
		/// Checks slots 0 to 9. Slot 0 has no Available flag, so setProfileAvailable ignores it.
		/// Slot 0 is the slot used on suspend and resume.
		/// </summary>
		private void initialProfiles()
		{
			_profile = ELeetXProfile.Instance;
			for (int i = 0; i < 10; i++)
			{
				if (_profile.IsProfileData(i))
				{
					setProfileAvailable(i);
				}
			}
		}

		/// <summary>
		/// Indexes outside 1 to 9 match no case and change nothing.
		/// </summary>
		private void setProfileAvailable(int index, bool isAvailable = true)
		{
			switch (index)
			{
				case 1:
					IsProfile1Available = isAvailable;
					break;
				case 2:
					IsProfile2Available = isAvailable;
					break;
				case 3:
					IsProfile3Available = isAvailable;
					break;
				case 4:
					IsProfile4Available = isAvailable;
					break;
				case 5:
					IsProfile5Available = isAvailable;
					break;
				case 6:
					IsProfile6Available = isAvailable;
					break;
				case 7:
					IsProfile7Available = isAvailable;
					break;
				case 8:
					IsProfile8Available = isAvailable;
					break;
				case 9:
					IsProfile9Available = isAvailable;
					break;
			}
		}
		#endregion
		#region[Power Mode Changed]
		/// <summary>
		/// Suspend saves the current settings to slot 0. Resume loads them back and publishes
		/// ProfileLoaded, as a manual Load does.
		/// </summary>
		private void onPowerModeChanged(object sender, PowerModeChangedEventArgs e)
		{
			ELeetXProfile profile = ELeetXProfile.Instance;

			switch (e.Mode)
			{
				case PowerModes.Resume:
					profile.LoadProfile(0);
					_eventAggregator.GetEvent<ProfileLoaded>()?.Publish();
					break;
				case PowerModes.Suspend:
					profile.SaveProfile(0);
					break;
			}
		}
		#endregion
		#region[HotKeys]
		/// <summary>
		/// Without a hotkey controller, no hotkey action is installed and _profileHotKeys stays
		/// null.
		/// </summary>
		private void initialHotKeys()
		{
			if (_hotkeysCtrl != null)
			{
				_hotkeysCtrl.ActionProfile = onProfileHotKey;
				_profileHotKeys = _hotkeysCtrl.ProfileHotKeys;
			}
		}
		/// <summary>
		/// Unknown hotkeys are ignored. The order matters: SelectProfile sets _profileIndex before
		/// Load reads it.
		/// </summary>
		private void onProfileHotKey(HotKey hotKey)
		{
			if (_profileHotKeys.ContainsKey(hotKey))
			{
				int index = _profileHotKeys[hotKey];
				updateProfile((byte)index);
				SelectProfile(index.ToString());
				Load();
			}
		}
		#endregion
		/// <summary>
		/// Stops the refresh timer, closes the hardware computer object and disposes every profile
		/// hotkey.
		/// </summary>
		private void onWindowClose()
		{
			_timer?.Stop();

			_eLeetX.Computer?.Close();

			if (_profileHotKeys != null)
			{
				foreach (var key in _profileHotKeys.Keys)
				{
					key.Dispose();
				}
			}
		}

		#region[Implement INavigationAware]
		/// <summary>
		/// Prism reuses this instance only for navigation requests whose "Hardware ID" equals the
		/// stored one.
		/// </summary>
		public bool IsNavigationTarget(NavigationContext navigationContext)
		{
			return navigationContext.Parameters["Hardware ID"] as string == _hardwareId;
		}

		/// <summary>
		/// The command states are stored before Load and Save are deactivated and unregistered, so
		/// OnNavigatedTo can restore them.
		/// </summary>
		public void OnNavigatedFrom(NavigationContext navigationContext)
		{
			_mainRegionViews?.Notify(navigationContext);

			if (_timer != null)
			{
				_timer.Stop();
			}

			_isLoadActive = LoadCommand.IsActive;
			_isSaveActive = SaveCommand.IsActive;

			LoadCommand.IsActive = false;
			SaveCommand.IsActive = false;

			_applicationCommands.LoadCommand.UnregisterCommand(LoadCommand);
			_applicationCommands.SaveCommand.UnregisterCommand(SaveCommand);
		}

		/// <summary>
		/// Registration with the composite commands happens on every visit, because OnNavigatedFrom
		/// unregisters them each time.
		/// </summary>
		public void OnNavigatedTo(NavigationContext navigationContext)
		{
			// The first visit with a new hardware ID sets up the region name, expands every
			// section and marks the view initialized.
			if (navigationContext.Parameters.ContainsKey("Hardware ID") && _hardwareId != navigationContext.Parameters["Hardware ID"] as string)
			{
				_hardwareId = navigationContext.Parameters["Hardware ID"] as string;
				RegionName = "MainRegion" + _hardwareId;

				// Setting the clock and memory flags to true runs updateInformations through their
				// setters, which restarts the timer if it exists.
				IsCpuExpanded = true;
				IsClockExpanded = true;
				IsMemoryExpanded = true;

				IsInitialized = true;
			}

			_applicationCommands.LoadCommand.RegisterCommand(LoadCommand);
			_applicationCommands.SaveCommand.RegisterCommand(SaveCommand);

			LoadCommand.IsActive = _isLoadActive;
			SaveCommand.IsActive = _isSaveActive;

			// Reopens the page last shown, which is OverClocking on the first visit.
			Navigate(_lastNavigation);

			if (_timer != null)
			{
				updateInformations();
			}
		}
		#endregion
	}
}
