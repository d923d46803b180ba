/*
 * Backs the main window of a hardware-tuning view. It exposes navigation-menu flags, nine
 * three-state profile buttons, and live CPU, clock and memory readouts bound to the UI. The
 * constructor wires commands, subscribes to aggregator and OS power events, then loads profile,
 * hotkey, hardware and LED state from process-wide singletons. A one-second DispatcherTimer drives
 * updateInformations, which refreshes the clock and memory collections only while their sections
 * are expanded and stops the timer otherwise. Navigation callbacks tie each instance to one
 * hardware ID, register its Load and Save commands with the shared application commands while it
 * is shown, and restore the last page.
 */
using MyNetLibrary;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Z590Lib.Events;
using Z590Lib.Hardware;
using Z590Lib.Hardware.CPU;
using Z590Lib.Hardware.Memory;
using Z590Lib.Hardware.Mainboard;
using Z590Lib.Models;
using Z590Lib.Models.LEDs;
using Z590Lib.ViewModels.Mains;
using Microsoft.Win32;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using ELeetX.Core;
using System.Windows.Threading;
using ELeetX.Core.Interfaces;
using ELeetX.Core.Events;
using ELeetX.Core.Models;

namespace Z590Lib.ViewModels
{
    /// <summary>
    /// Implements INavigationAware so Prism can reuse one instance per hardware ID and call
    /// OnNavigatedTo and OnNavigatedFrom as the view is shown or left.
    /// </summary>
    class MainViewModel : BindableBase, INavigationAware
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IRegionManager _regionManager;
        private readonly IDialogService _dialogService;
        private readonly IHotkeysCtrl _hotkeysCtrl;
        private readonly IApplicationCommands _applicationCommands;


        /// <summary>
        /// Set only in OnNavigatedTo from the "Hardware ID" parameter; it builds the region name,
        /// decides IsNavigationTarget and filters ProfileIndexChanged events.
        /// </summary>
        private string _hardwareId;
        #region NavigationMenu
        /// <summary>
        /// Region filled by Navigate; built as "MainRegion" plus the hardware ID so each hardware
        /// instance navigates its own region.
        /// </summary>
        private string _regionName;
        public string RegionName
        {
            get => _regionName;
            set => SetProperty(ref _regionName, value);
        }

        private string _model;
        public string Model
        {
            get => _model;
            set => SetProperty(ref _model, value);
        }

        /// <summary>
        /// The menu flags are assigned together by updateMenu, so at most one page is checked;
        /// these setters raise PropertyChanged on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        private bool isOverClockingChecked;
        public bool IsOverClockingChecked
        {
            get => isOverClockingChecked;
            set
            {
                isOverClockingChecked = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Turned on by initialInformations only when the hardware controller exposes a memory
        /// controller; nothing here turns it off again.
        /// </summary>
        private bool _isMemoryPageEnable;
        public bool IsMemoryPageEnable
        {
            get => _isMemoryPageEnable;
            set => SetProperty(ref _isMemoryPageEnable, value);
        }

        private bool _isLEDChecked;
        public bool IsLEDChecked
        {
            get => _isLEDChecked;
            set => SetProperty(ref _isLEDChecked, value);
        }

        private bool isMemoryChecked;
        public bool IsMemoryChecked
        {
            get => isMemoryChecked;
            set
            {
                isMemoryChecked = value;
                RaisePropertyChanged();
            }
        }

        private bool isMonitoringChecked;
        public bool IsMonitoringChecked
        {
            get => isMonitoringChecked;
            set
            {
                isMonitoringChecked = value;
                RaisePropertyChanged();
            }
        }

        private bool isSystemChecked;
        public bool IsSystemChecked
        {
            get => isSystemChecked;
            set
            {
                isSystemChecked = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Each profile flag is three-state: true for the selected slot, false for a slot holding
        /// saved data, null for an empty slot, as set by updateProfile and ClearProfileButton.
        /// </summary>
        private bool? isProfile1Checked;
        public bool? IsProfile1Checked
        {
            get => isProfile1Checked;
            set => SetProperty(ref isProfile1Checked, value);
        }

        private bool? isProfile2Checked;
        public bool? IsProfile2Checked
        {
            get => isProfile2Checked;
            set => SetProperty(ref isProfile2Checked, value);
        }

        private bool? isProfile3Checked;
        public bool? IsProfile3Checked
        {
            get => isProfile3Checked;
            set => SetProperty(ref isProfile3Checked, value);
        }
        private bool? isProfile4Checked;

        public bool? IsProfile4Checked
        {
            get => isProfile4Checked;
            set => SetProperty(ref isProfile4Checked, value);
        }

        private bool? isProfile5Checked;
        public bool? IsProfile5Checked
        {
            get => isProfile5Checked;
            set => SetProperty(ref isProfile5Checked, value);
        }

        private bool? isProfile6Checked;
        public bool? IsProfile6Checked
        {
            get => isProfile6Checked;
            set => SetProperty(ref isProfile6Checked, value);
        }

        private bool? isProfile7Checked;
        public bool? IsProfile7Checked
        {
            get => isProfile7Checked;
            set => SetProperty(ref isProfile7Checked, value);
        }
        private bool? isProfile8Checked;
        public bool? IsProfile8Checked
        {
            get => isProfile8Checked;
            set => SetProperty(ref isProfile8Checked, value);
        }

        private bool? isProfile9Checked;
        public bool? IsProfile9Checked
        {
            get => isProfile9Checked;
            set => SetProperty(ref isProfile9Checked, value);
        }

        private bool _isKeyVisible;
        public bool IsKeyVisible
        {
            get => _isKeyVisible;
            set => SetProperty(ref _isKeyVisible, value);
        }

        private bool _isLedVisible;
        public bool IsLedVisible
        {
            get => _isLedVisible;
            set => SetProperty(ref _isLedVisible, value);
        }

        private ObservableCollection<Color> _ledColors;
        public ObservableCollection<Color> LedColors
        {
            get => _ledColors;
            set => SetProperty(ref _ledColors, value);
        }


        /// <summary>
        /// Set true in OnNavigatedTo the first time a new hardware ID arrives.
        /// </summary>
        private bool _isInitialized;
        public bool IsInitialized
        {
            get => _isInitialized;
            set => SetProperty(ref _isInitialized, value);
        }

        private bool _isMultiSelect;
        public bool IsMultiSelect
        {
            get => _isMultiSelect;
            set => SetProperty(ref _isMultiSelect, value);
        }

        private bool _isCpuExpanded;
        public bool IsCpuExpanded
        {
            get => _isCpuExpanded;
            set => SetProperty(ref _isCpuExpanded, value);
        }

        private bool _isClockExpanded;
        public bool IsClockExpanded
        {
            get => _isClockExpanded;
            set
            {
                // The refresh runs after SetProperty so updateInformations sees the new flag;
                // collapsing does not refresh, and the next timer tick stops the timer once both
                // clock and memory are collapsed.
                SetProperty(ref _isClockExpanded, value);
                if (_isClockExpanded)
                {
                    updateInformations();
                }
            }
        }

        private bool _isMemoryExpanded;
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

        public DelegateCommand SetupCommand { get; private set; }

        /// <summary>
        /// Marks every profile hotkey unregistered before opening the setup dialog by name; it
        /// needs _profileHotKeys to have been filled by initialHotKeys.
        /// </summary>
        private void Setup()
        {
            foreach (var key in _profileHotKeys.Keys)
            {
                key.IsRegister = false;
            }

            var parameters = new DialogParameters();
            _dialogService?.ShowDialog("Z590Setup", parameters, r =>
            {
            });
        }

        public DelegateCommand<string> NavigateCommand { get; private set; }

        /// <summary>
        /// Null paths are ignored. Menu flags are updated first, then the shared RegionView and the
        /// hardware ID are passed to the target view. The LED view name also carries the mainboard
        /// model, so each board resolves its own LED view; every other page name is a fixed prefix
        /// plus the path.
        /// </summary>
        private void Navigate(string navigatePath)
        {
            if (navigatePath != null)
            {
                updateMenu(navigatePath);
                var parameters = new NavigationParameters();
                parameters.Add("MainRegion", _mainRegionViews);
                parameters.Add("Hardware ID", _hardwareId);

                if (navigatePath == "LED")
                {
                    // Relies on _eLeetX having been set by initialInformations.
                    _regionManager.RequestNavigate(RegionName, "Z590LEDfor" + _eLeetX.Mainboard.MainboardModel, parameters);
                }
                else
                {
                    _regionManager.RequestNavigate(RegionName, "Z590" + navigatePath, parameters);
                }
            }
        }

        /// <summary>
        /// Compares the path with each page name; an unknown path clears every flag but is still
        /// remembered as the last navigation.
        /// </summary>
        private void updateMenu(string navigatePath)
        {
            IsOverClockingChecked = navigatePath == "OverClocking";
            IsMemoryChecked = navigatePath == "Memory";
            IsMonitoringChecked = navigatePath == "Monitoring";
            IsSystemChecked = navigatePath == "SystemInfo";
            IsLEDChecked = navigatePath == "LED";

            _lastNavigation = navigatePath;
        }

        /// <summary>
        /// Page reopened by OnNavigatedTo; starts on the overclocking page, matching
        /// IsOverClockingChecked set in the constructor.
        /// </summary>
        private string _lastNavigation = "OverClocking";
        #endregion
        #region Profile
        public DelegateCommand<string> DeleteProfileCommand { get; private set; }

        /// <summary>
        /// The parameter must parse as a byte, otherwise nothing happens. After the stored profile
        /// is removed its button becomes empty, and if it was the selected slot loading is turned
        /// off because nothing remains to load.
        /// </summary>
        private void deleteProfile(string s)
        {
            if (byte.TryParse(s, out var index))
            {
                _profile.DeleteProfile(index);
                // プロファイルのボタンの状態をクリアする
                ClearProfileButton(index);

                if (_profileIndex == index)
                {
                    LoadCommand.IsActive = false; // プロファイルの読み込みは無効にする
                }
            }
        }

        public DelegateCommand<string> SelectProfileCommand { get; private set; }

        /// <summary>
        /// Also reached through the SelectProfile aggregator event and the profile hotkeys; a parse
        /// failure leaves the selection unchanged. Save is activated for any chosen slot, Load only
        /// when the slot holds data, e.g. choosing "3" for an empty slot activates Save but not
        /// Load.
        /// </summary>
        private void SelectProfile(string s)
        {
            if (byte.TryParse(s, out var index))
            {
                _profileIndex = index;
                updateProfile(index);
                LoadCommand.IsActive = _profile.IsProfileData(index); // プロファイルデータが存在しなければloadは無効となる。

                SaveCommand.IsActive = true;
            }
        }

        /// <summary>
        /// Recomputes all nine button states: the slot equal to index becomes true, every other
        /// slot false or null depending on IsProfileData. Index 0, used at startup, selects none,
        /// so buttons only show which slots have data. For index 5 with data in slots 2 and 5, slot
        /// 5 is true, slot 2 false and the rest null.
        /// </summary>
        private void updateProfile(byte index)
        {
            if (index == 1)
            {
                IsProfile1Checked = true;
            }
            else if (_profile.IsProfileData(1))
            {
                IsProfile1Checked = false;
            }
            else
            {
                IsProfile1Checked = null;
            }

            if (index == 2)
            {
                IsProfile2Checked = true;
            }
            else if (_profile.IsProfileData(2))
            {
                IsProfile2Checked = false;
            }
            else
            {
                IsProfile2Checked = null;
            }

            if (index == 3)
            {
                IsProfile3Checked = true;
            }
            else if (_profile.IsProfileData(3))
            {
                IsProfile3Checked = false;
            }
            else
            {
                IsProfile3Checked = null;
            }

            if (index == 4)
            {
                IsProfile4Checked = true;
            }
            else if (_profile.IsProfileData(4))
            {
                IsProfile4Checked = false;
            }
            else
            {
                IsProfile4Checked = null;
            }

            if (index == 5)
            {
                IsProfile5Checked = true;
            }
            else if (_profile.IsProfileData(5))
            {
                IsProfile5Checked = false;
            }
            else
            {
                IsProfile5Checked = null;
            }

            if (index == 6)
            {
                IsProfile6Checked = true;
            }
            else if (_profile.IsProfileData(6))
            {
                IsProfile6Checked = false;
            }
            else
            {
                IsProfile6Checked = null;
            }

            if (index == 7)
            {
                IsProfile7Checked = true;
            }
            else if (_profile.IsProfileData(7))
            {
                IsProfile7Checked = false;
            }
            else
            {
                IsProfile7Checked = null;
            }

            if (index == 8)
            {
                IsProfile8Checked = true;
            }
            else if (_profile.IsProfileData(8))
            {
                IsProfile8Checked = false;
            }
            else
            {
                IsProfile8Checked = null;
            }

            if (index == 9)
            {
                IsProfile9Checked = true;
            }
            else if (_profile.IsProfileData(9))
            {
                IsProfile9Checked = false;
            }
            else
            {
                IsProfile9Checked = null;
            }
        }

        /// <summary>
        /// Only empties the given button; indexes outside 1 to 9 do nothing and the other buttons
        /// keep their states.
        /// </summary>
        private void ClearProfileButton(byte index)
        {
            switch (index)
            {
                case 1:
                    IsProfile1Checked = null;
                    break;
                case 2:
                    IsProfile2Checked = null;
                    break;
                case 3:
                    IsProfile3Checked = null;
                    break;
                case 4:
                    IsProfile4Checked = null;
                    break;
                case 5:
                    IsProfile5Checked = null;
                    break;
                case 6:
                    IsProfile6Checked = null;
                    break;
                case 7:
                    IsProfile7Checked = null;
                    break;
                case 8:
                    IsProfile8Checked = null;
                    break;
                case 9:
                    IsProfile9Checked = null;
                    break;
            }
        }

        public DelegateCommand LoadCommand { get; private set; }

        /// <summary>
        /// Loads the selected slot only when it holds data, then publishes ProfileLoaded so other
        /// view models can pick up the applied settings.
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
        /// Writes the current settings to the selected slot without checking it, then activates
        /// Load because the slot now holds data.
        /// </summary>
        private void Save()
        {
            _profile.SaveProfile(_profileIndex);
            LoadCommand.IsActive = true;
        }
        #endregion
        /// <summary>
        /// initialProfiles must run before anything calls updateProfile or SelectProfile, since
        /// _profile is null until then.
        /// </summary>
        public MainViewModel(

            IEventAggregator ea, IRegionManager regionManager
            , IApplicationCommands applicationCommands
            , IDialogService dialogService
            , IHotkeysCtrl hotkeysCtrl
            )
        {
            // Kept by the view model so the same RegionView object is handed to every navigation.
            _mainRegionViews = new RegionView();

            _coreInfos = new Dictionary<int, string>();
            _memMonitors = new List<InfoItemVM>();

            var fwUpd = new FirmwareUpdate();

            // Cross-ViewModel Communication バインド
            _eventAggregator = ea;
            // ProfileIndexChanged is filtered by hardware ID in its handler; the other three
            // handlers act regardless of which hardware the instance serves.
            _eventAggregator?.GetEvent<ProfileIndexChanged>()?.Subscribe(OnProfileIndexChanged);
            _eventAggregator?.GetEvent<SelectProfile>()?.Subscribe(SelectProfile);
            _eventAggregator?.GetEvent<WindowDragMove>()?.Subscribe(onWindowDragMove);
            _eventAggregator?.GetEvent<WindowsClosing>()?.Subscribe(onWindowClose);

            // 各種変数を初期化
            _regionManager = regionManager;
            _dialogService = dialogService;
            _hotkeysCtrl = hotkeysCtrl;
            _applicationCommands = applicationCommands;

            // Matches the default _lastNavigation, so the menu shows the overclocking page before
            // any navigation happens.
            IsOverClockingChecked = true;

            SetupCommand = new DelegateCommand(Setup);
            NavigateCommand = new DelegateCommand<string>(Navigate);
            SelectProfileCommand = new DelegateCommand<string>(SelectProfile);
            DeleteProfileCommand = new DelegateCommand<string>(deleteProfile);
            LoadCommand = new DelegateCommand(Load);
            SaveCommand = new DelegateCommand(Save);


            // Assigning false skips the refresh in the setter; the sections are expanded later in
            // OnNavigatedTo.
            IsClockExpanded = false;
            IsMemoryChecked = false;


            // Windows イベントバインド

            // スリープ、スリープ解除バインド
            SystemEvents.PowerModeChanged += onPowerModeChanged;

            // initialInformations sets _eLeetX, which initialLEDAsync reads afterwards, so this
            // order must stay.
            initialProfiles();
            initialHotKeys();
            initialInformations();

            // initialLEDAsync runs the LED controller's OnInitialize through Task.Run, so that
            // work happens on a thread-pool thread.
            initialLEDAsync().Await(null, null);
        }

        /// <summary>
        /// Ignores changes raised for other hardware instances; only the button states are
        /// refreshed, not _profileIndex or the command states.
        /// </summary>
        private void OnProfileIndexChanged(ProfileIndexChangedArgs args)
        {
            if (args.HardwareId == _hardwareId)
            {
                updateProfile(args.ProfileIndex);
            }
        }
        // Functions
        private bool UpdateData(bool bSaveAndValidate = true)
        {
            bool val = false;

            if (bSaveAndValidate)
            {
                val = true;
            }
            else
            {
                val = true;
            }


            return val;
        }

        /// <summary>
        /// Monitoring ページ, Cpu タグ情報を表示するためのコレクション
        /// </summary>
        public ObservableCollection<InfoItemVM> CpuItems { get; set; }

        /// <summary>
        /// Monitoring ページ, クロック情報を表示するためのコレクション
        /// Multiplier、Bclk、各コアのクロック・電圧・温度
        /// </summary>
        public ObservableCollection<InfoItemVM> ClockItems { get; set; }

        /// <summary>
        /// Monitoring ページ, メモリ情報を表示するためのコレクション
        /// メモリ周波数、クロック情報、メモリタイミングを表示
        /// </summary>
        public ObservableCollection<InfoItemVM> MemoryItems { get; set;}

        /// <summary>
        /// Returns early, leaving every hardware field null and creating no timer, when the
        /// controller singleton isn't initialized; later code checks _cpu, _memory and _timer for
        /// null for this reason. Without a CPU the collections stay null and the timer is never
        /// created. Otherwise the one-second timer starts here, before OnNavigatedTo expands any
        /// section.
        /// </summary>
        private void initialInformations()
        {
            _eLeetX = ELeetXCtrl.Instance;
            if (!_eLeetX.IsInitialized)
            {
                return;
            }

            _mainboard = _eLeetX.Mainboard;
            _cpu = _eLeetX.CPU;
            _memory = _eLeetX.Memory;
            _smbios = SMBIOS.Instance;

            if (_eLeetX.MemoryCtrl != null)
            {
                IsMemoryPageEnable = true;
            }

            // The model text comes from the SMBIOS board product name, so it is shown even when no
            // supported CPU is found.
            Model = _smbios.Board.ProductName;

            if (_cpu == null)
            {
                return;
            }
            // Reads the CPU monitor once so the first rows are built from current values.
            _cpu?.UpdateMonitor();

            initialCpuInfo();
            initialClockInfo();
            initialMemoryInfo();

            _timer = new DispatcherTimer();
            _timer.Interval = System.TimeSpan.FromMilliseconds(1000);
            _timer.Tick += timerTick;
            _timer.Start();
        }

        /// <summary>
        /// Shared by the timer tick, the expander setters, the end of a window drag and
        /// OnNavigatedTo. With neither clock nor memory open the timer is stopped instead of
        /// refreshing, and any later call with a section open restarts it. The CPU monitor is read
        /// once per call before both sections are updated.
        /// </summary>
        private void updateInformations()
        {
            if (_cpu == null || _memory == null)
            {
                return;
            }

            if (!IsClockExpanded && !IsMemoryExpanded)
            {
                // _timer is non-null here because a non-null _cpu means initialInformations
                // reached the timer creation.
                _timer.Stop();
                return;
            }

            if (!_timer.IsEnabled)
            {
                _timer.Start();
            }

            _cpu?.UpdateMonitor();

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
        /// Builds the CPU rows once: brand string of the first CPUID entry, core and thread counts,
        /// maximum TDP and TjMax. The timer never refreshes them.
        /// </summary>
        private void initialCpuInfo()
        {
            if (_cpu == null)
            {
                return;
            }

            CpuItems = new ObservableCollection<InfoItemVM>();

            var info = _cpu.CPUIDs[0][0].BrandString;

            // If the model-specific register read fails the brand string is shown unchanged; when
            // bit 27 (mask 0x08000000) is set, " (ES)" is appended.
            if (MyNetLibrary.WinRing0.Ring0.Rdmsr(0xCE, out var eax, out var _))
            {
                eax &= 0x08000000;
                if (eax > 0)
                {
                    info += " (ES)";
                }
            }
            CpuItems.Add(new InfoItemVM("Spec.", info));

            // e.g. 8 cores and 16 threads gives "8 (16 Threads)".
            var threadsText = string.Format("{0} ({1} Threads)", _cpu.CoreCount, _cpu.ThreadCount);
            CpuItems.Add(new InfoItemVM("Cores", threadsText));

            CpuItems.Add(new InfoItemVM("Max TDP", _cpu.MaxTDP.ToString() + " W"));

            CpuItems.Add(new InfoItemVM("TjMax", _cpu.TjMax.ToString() + " °C"));

            // CpuItems is a plain auto-property, so the new collection is announced by name here.
            RaisePropertyChanged("CpuItems");
        }

        /// <summary>
        /// Lays out fixed row positions that updateClock writes by index: row 0 multiplier, row 1
        /// BCLK, then one row per core from row 2. Rows start empty and are filled by the
        /// updateClock call at the end.
        /// </summary>
        private void initialClockInfo()
        {
            if (_cpu == null)
            {
                return;
            }

            ClockItems = new ObservableCollection<InfoItemVM>();

            InfoItemVM info;
            info = new InfoItemVM("Multiplier", "");
            ClockItems.Add(info);

            info = new InfoItemVM("BCLK", "");
            ClockItems.Add(info);

            string label;
            // With more than 10 cores labels use two digits, e.g. core 3 of 12 becomes "Core #03";
            // otherwise the empty format gives "Core #3".
            var zeroString = _cpu.CoreCount > 10 ? "00" : "";
            for (int i = 0; i < _cpu.CoreCount; i++)
            {
                label = "Core #" + i.ToString(zeroString);
                info = new InfoItemVM(label, "");
                ClockItems.Add(info);
            }

            // The minimum ratio is read once; only the maximum ratio and current multiplier are
            // tracked for changes.
            _coreRatioMin = _cpu.CoreRatioRange[0];

            updateClock();
        }

        /// <summary>
        /// The indexes passed here must match the row layout built by initialClockInfo.
        /// </summary>
        private void updateClock()
        {
            updateMultiplierInfo(0);
            updateBclkInfo(1);
            updateCoreInfo(2);

            RaisePropertyChanged("ClockItems");
        }

        /// <summary>
        /// Caches the maximum ratio and current multiplier and rewrites the row only when one of
        /// them changed, returning whether it did. Both caches start at 0, so the first call
        /// writes, e.g. "x45 (8 - 50)" for multiplier 45 and a range of 8 to 50, unless both values
        /// read 0.
        /// </summary>
        private bool updateMultiplierInfo(int index)
        {
            bool val = false;

            if (_coreRatioMax != _cpu.CoreRatioRange[2])
            {
                _coreRatioMax = _cpu.CoreRatioRange[2];
                val = true;
            }

            if (_multiplier != _cpu.Multipliers[0])
            {
                _multiplier = _cpu.Multipliers[0];
                val = true;
            }

            if (val)
            {
                ClockItems[index].Info = string.Format("x{0} ({1} - {2})", _multiplier, _coreRatioMin, _coreRatioMax);
            }

            return val;
        }

        /// <summary>
        /// Same change-only pattern for the bus clock with two decimals, e.g. 100 becomes "100.00
        /// MHz".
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
        /// Unlike the other rows, every core row is rewritten on each call, and the result is
        /// always true.
        /// </summary>
        private bool updateCoreInfo(int index)
        {
            for (int i = 0; i < _cpu.CoreCount; i++)
            {
                ClockItems[i + index].Info = getCoreInfo(i);
            }

            return true;
        }

        /// <summary>
        /// Right-aligns clock to 7, voltage to 5 and temperature to 2 characters so rows line up,
        /// e.g. "4800.00 MHz , 1.250 V , 45 °C"; each reading array needs CoreCount entries.
        /// </summary>
        private string getCoreInfo(int index)
        {
            return string.Format("{0,7} MHz , {1,5} V , {2,2} °C", _cpu.CoreClocks[index].ToString("0.00"), _cpu.CoreVoltages[index].ToString("0.000"), _cpu.CoreTemperatures[index]);
        }

        /// <summary>
        /// Builds the memory rows plus, in _memMonitors, the subset that updateMemory refreshes.
        /// Size and the FSB:DRAM ratio are written once. NB frequency, DRAM frequency (only when
        /// that property is available) and the chosen timings are refreshed. Timings come from the
        /// channel reported by FirstChannelNumber, which is stored for getMemInfo; without it no
        /// timing rows are added.
        /// </summary>
        private void initialMemoryInfo()
        {
            if (_memory == null || _cpu == null)
            {
                return;
            }

            MemoryItems = new ObservableCollection<InfoItemVM>();

            InfoItemVM info;
            info = new InfoItemVM("NB Frequency", "");
            MemoryItems.Add(info);
            _memMonitors.Add(info);

            if (_memory.GetProperty(Hardware.Memory.PropertyName.MemoryFrequency, out var data))
            {
                info = new InfoItemVM("DRAM Frequency", "");
                MemoryItems.Add(info);
                _memMonitors.Add(info);
            }

            info = new InfoItemVM("Size", Utility.ShowSize(_smbios.MemorySize));
            MemoryItems.Add(info);


            if (_memory.GetProperty(Hardware.Memory.PropertyName.MemoryMultiplier, out data))
            {
                // e.g. a multiplier value of 2 shows "1: 2".
                info = new InfoItemVM("FSB:DRAM", "1: " + data.ToString());
                MemoryItems.Add(info);
            }

            if (_memory.GetProperty(Hardware.Memory.PropertyName.FirstChannelNumber, out data))
            {
                _firstChannelNumber = data;

                var names = _memory.GetTimingPropertyNames();

                // Rows keep the order returned by GetTimingPropertyNames, filtered to the five
                // listed names; the label shown comes from GetTimingProperty.
                for (int i = 0; i < names.Count; i++)
                {
                    switch (names[i])
                    {
                        case Hardware.Memory.PropertyName.CasLatency:   // 下の 4 つは表示項目の並び順でグループ化しています。
                        case Hardware.Memory.PropertyName.RasToCasDelay:
                        case Hardware.Memory.PropertyName.RasPrecharge:
                        case Hardware.Memory.PropertyName.CycleTime:
                        case Hardware.Memory.PropertyName.CommandRate:
                            if (_memory.GetTimingProperty(data, names[i], out var label, out var info_str))
                            {
                                info = new InfoItemVM(label, info_str);
                                _memMonitors.Add(info);
                                MemoryItems.Add(info);
                            }
                            break;
                        default:
                            break;
                    }
                }
            }

            // Fills the refreshable rows at once instead of waiting for the first tick.
            updateMemory();
        }

        /// <summary>
        /// Matches rows by Name, so a row is refreshed only when its label equals one of these
        /// strings; a timing row with any other label keeps its initial text.
        /// </summary>
        private void updateMemory()
        {
            foreach (var info in _memMonitors)
            {
                switch (info.Name)
                {
                    case "NB Frequency":
                        info.Info = getClockInfo(_cpu.MeshClock);
                        break;
                    case "DRAM Frequency":
                        // The return value is not checked; the row exists only because this
                        // property was available during initialMemoryInfo.
                        _memory.GetProperty(Hardware.Memory.PropertyName.MemoryFrequency, out var data);
                        // Divides by 1000 before formatting, e.g. 3200000 gives "3200.00 MHz".
                        var clock = (float)data / 1000; // Convert MHz
                        info.Info = getClockInfo(clock);
                        break;
                    case "tCL":
                        info.Info = getMemInfo(Hardware.Memory.PropertyName.CasLatency);
                        break;
                    case "tRCD/tRP":
                        info.Info = getMemInfo(Hardware.Memory.PropertyName.RasToCasDelay);
                        break;
                    case "tRAS":
                        info.Info = getMemInfo(Hardware.Memory.PropertyName.CycleTime);
                        break;
                    default:
                        break;
                }
            }

            RaisePropertyChanged("MemoryItems");
        }

        /// <summary>
        /// Returns an empty string when the property can't be read, which blanks the row.
        /// </summary>
        private string getMemInfo(Hardware.Memory.PropertyName name)
        {
            if (_memory.GetTimingProperty(_firstChannelNumber, name, out var label, out var info))
            {
                return info;
            }

            return "";
        }

        private string getClockInfo(float value)
        {
            return value.ToString("0.00") + " MHz";
        }

        /// <summary>
        /// After OnInitialize finishes on the thread-pool task, the LED page flag starts from the
        /// application-wide setting and then follows the controller's LEDPageEnable event. Without
        /// an LED controller the flag stays false. Relies on _eLeetX having been set by
        /// initialInformations.
        /// </summary>
        private async Task initialLEDAsync()
        {
            _ledCtrl = _eLeetX.LEDCtrl;

            await Task.Run(() =>
            {
                _ledCtrl?.OnInitialize();
            });

            if (_ledCtrl != null)
            {
                IsLEDPageEnable = AppProperties.IsLEDControlOn;
                _ledCtrl.LEDPageEnable += onLEDPageEnable;
            }
        }

        public bool IsLEDPageEnable
        {
            get => _isLEDPageEnable;
            set => SetProperty(ref _isLEDPageEnable, value);
        }

        /// <summary>
        /// If the LED page is disabled while it is shown, navigation moves to the system-info page
        /// through Dispatcher.Invoke, so Navigate runs on the UI thread whichever thread raised the
        /// event.
        /// </summary>
        private void onLEDPageEnable(object sender, bool isEnable)
        {
            IsLEDPageEnable = isEnable;

            if (IsLEDChecked && !isEnable)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Navigate("SystemInfo");
                });
            }
        }

        /// <summary>
        /// Hardware handles cached by initialInformations; all stay null when the controller isn't
        /// initialized.
        /// </summary>
        private ELeetXCtrl _eLeetX;
        private ISupportCPU _cpu;
        private IMainboard _mainboard;
        private IMemory _memory;
        private SMBIOS _smbios;

        /// <summary>
        /// Monitoring ページ, クロック情報画面用, 最小コア倍率
        /// </summary>
        private int _coreRatioMin;
        /// <summary>
        /// Monitoring ページ, クロック情報画面用, 最大コア倍率
        /// </summary>
        private int _coreRatioMax;
        /// <summary>
        /// Monitoring ページ, クロック情報画面用, コア倍率
        /// </summary>
        private int _multiplier;
        /// <summary>
        /// Monitoring ページ, クロック情報画面用, 基準クロック
        /// </summary>
        private float _bclk;
        /// <summary>
        /// Monitoring ページ, メモリ情報画面用
        /// </summary>
        private uint _firstChannelNumber;
        /// <summary>
        /// Monitoring ページ, NB周波数、メモリ周波数とタイミング情報
        /// </summary>
        private List<InfoItemVM> _memMonitors;

        /// <summary>
        /// DispatcherTimer ticks on the dispatcher thread, so the bound collections can be updated
        /// directly.
        /// </summary>
        private void timerTick(object sender, System.EventArgs e)
        {
            updateInformations();
        }

        /// <summary>
        /// Pauses the one-second refresh while the window is dragged; when the drag ends,
        /// updateInformations restarts the timer if a section is expanded.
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


        private ILEDCtrl _ledCtrl;
        private bool _isLEDPageEnable;

        private DispatcherTimer _timer;

        public ObservableCollection<bool> IsProfileDatas { get; set; }

        private ELeetXProfile _profile;
        /// <summary>
        /// 0 means no button is selected; SelectProfile replaces it with the parsed command
        /// parameter.
        /// </summary>
        private int _profileIndex = 0;

        /// <summary>
        /// Fetches the shared profile store and shows which slots hold data, with none selected.
        /// </summary>
        private void initialProfiles()
        {
            _profile = ELeetXProfile.Instance;

            updateProfile((byte)_profileIndex);
        }

        /// <summary>
        /// Saves the current settings into slot 0 on suspend and reapplies slot 0 on resume,
        /// publishing ProfileLoaded so views refresh; slot 0 is not one of the nine buttons. Other
        /// power modes are ignored.
        /// </summary>
        private void onPowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            var profile = ELeetXProfile.Instance;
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

        /// <summary>
        /// Maps each profile hotkey to its slot number; stays null when no hotkey controller was
        /// supplied.
        /// </summary>
        private Dictionary<HotKey, int> _profileHotKeys;
        private void initialHotKeys()
        {
            if (_hotkeysCtrl != null)
            {
                _hotkeysCtrl.ActionProfile = onProfileHotKey;
                _profileHotKeys = _hotkeysCtrl.ProfileHotKeys;
            }
        }

        /// <summary>
        /// Unknown hotkeys are ignored. The slot is selected as if its button were clicked and then
        /// loaded at once; Load does nothing when the slot is empty.
        /// </summary>
        private void onProfileHotKey(HotKey hotKey)
        {
            if (_profileHotKeys.ContainsKey(hotKey))
            {
                var index = _profileHotKeys[hotKey];

                updateProfile((byte)index);
                SelectProfile(index.ToString());

                Load();
            }
        }

        /// <summary>
        /// Stops monitoring, closes the controller's Computer object and disposes every profile
        /// hotkey; it needs _eLeetX to have been set.
        /// </summary>
        private void onWindowClose()
        {
            _timer?.Stop();
            _eLeetX.Computer?.Close();

            if (_profileHotKeys != null)
            {
                foreach (var hotkey in _profileHotKeys.Keys)
                {
                    hotkey.Dispose();
                }
            }
        }

        /// <summary>
        /// Prism reuses this instance only when the request's "Hardware ID" matches; a missing
        /// parameter gives null, which matches only an instance that has no ID yet.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            var parameter = navigationContext.Parameters["Hardware ID"] as string;
            return parameter == _hardwareId;
        }

        RegionView _mainRegionViews; // ViewModel側が持っておかないと遷移時にぬるぽになるので
        private Dictionary<int, string> _coreInfos;
        /// <summary>
        /// Command activity saved by OnNavigatedFrom and restored by OnNavigatedTo; both start
        /// false.
        /// </summary>
        private bool _isLoadActive;
        private bool _isSaveActive;

        /// <summary>
        /// Forwards the navigation to the shared RegionView, stops monitoring, then deactivates
        /// Load and Save and detaches them from the application-wide commands so only the shown
        /// instance responds. The activity flags are saved first so OnNavigatedTo can restore them.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            _mainRegionViews?.Notify(navigationContext);

            _timer?.Stop();

            _isLoadActive = LoadCommand.IsActive;
            _isSaveActive = SaveCommand.IsActive;
            LoadCommand.IsActive = false;
            SaveCommand.IsActive = false;
            _applicationCommands.LoadCommand.UnregisterCommand(LoadCommand);
            _applicationCommands.SaveCommand.UnregisterCommand(SaveCommand);
        }

        /// <summary>
        /// The first navigation with a new hardware ID sets the region name and expands every
        /// section, which through the setters refreshes and starts monitoring; later visits with
        /// the same ID skip this. Commands are then re-registered, their saved activity restored,
        /// and the last page opened again.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (navigationContext.Parameters.ContainsKey("Hardware ID"))
            {
                if (_hardwareId != navigationContext.Parameters["Hardware ID"] as string)
                {
                    _hardwareId = navigationContext.Parameters["Hardware ID"] as string;

                    RegionName = "MainRegion" + _hardwareId;

                    IsCpuExpanded = true;
                    IsClockExpanded = true;
                    IsMemoryExpanded = true;

                    IsInitialized = true;
                }
            }

            _applicationCommands.LoadCommand.RegisterCommand(LoadCommand);
            _applicationCommands.SaveCommand.RegisterCommand(SaveCommand);

            LoadCommand.IsActive = _isLoadActive;
            SaveCommand.IsActive = _isSaveActive;
            Navigate(_lastNavigation);

            // Resumes only if initialInformations created the timer; updateInformations itself
            // decides whether it keeps running.
            if (_timer != null)
            {
                updateInformations();
            }
        }



    }
}
