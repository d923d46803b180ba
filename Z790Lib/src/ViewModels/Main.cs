/*
 * Runs the main hardware page. The constructor subscribes to window and power events, builds the
 * commands, the nine profile slots and the hotkeys, and reads the static CPU and memory facts. If
 * the controller singleton is initialized, it also starts a one-second DispatcherTimer that
 * refreshes clock and memory readings only while those sections are expanded. Arriving at the view
 * keys everything on a "Hardware ID" parameter, registers Load and Save with the shared
 * application commands and returns to the last submenu. Leaving the view stops the timer and
 * stores, clears and unregisters those commands. RegionView passes OnNavigatedFrom on to
 * registered child views.
 */
using ELeetX.Core;
using ELeetX.Core.Enums;
using ELeetX.Core.Events;
using ELeetX.Core.Interfaces;
using ELeetX.Core.Models;
using Microsoft.Win32;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using MyNetLibrary;
using Z590Lib.Hardware.CPU;
using Z790Lib.Hardware.CPU;
using Z790Lib.Interfaces;
using Z790Lib.Models;
using Z790Lib.ViewModels.Mains;

namespace Z790Lib.ViewModels
{
    /// <summary>
    /// Keeps per-instance state keyed by hardware ID, so Prism reuses one instance for each
    /// distinct ID.
    /// </summary>
    internal class MainViewModel : BindableBase, INavigationAware
    {
        private readonly string _product = "Z790";
        private readonly IEventAggregator _eventAggregator;
        private readonly IRegionManager _regionManager;
        private readonly IDialogService _dialogService;
        private readonly IHotkeysCtrl _hotkeysCtrl;
        private readonly IApplicationCommands _applicationCommands;
        /// <summary>
        /// Submenu that the next OnNavigatedTo shows; updateMenu rewrites it on every navigation.
        /// </summary>
        private string _lastNavigation = "OverClocking";
        /// <summary>
        /// Stays null until OnNavigatedTo receives the parameter; it is used in the region name and
        /// in IsNavigationTarget.
        /// </summary>
        private string _hardwareId;
        private string _regionName;
        public string RegionName
        {
            get { return _regionName; }
            set { SetProperty(ref _regionName, value); }
        }
        /// <summary>
        /// Handed to child views as the "MainRegion" navigation parameter; OnNavigatedFrom calls
        /// its Notify so that registered children see the navigation too.
        /// </summary>
        private RegionView _mainRegionViews = new RegionView();
        private ELeetXCtrl _eLeetX = ELeetXCtrl.Instance;
        private SMBIOS _smbios = SMBIOS.Instance;
        /// <summary>
        /// The starting value 4 is replaced in initialClockInfo and only appears in the multiplier
        /// text.
        /// </summary>
        private int _coreRatioMin = 4;
        private Dictionary<int, string> _coreInfos = new Dictionary<int, string>();
        private string _model;

        public string Model
        {
            get { return _model; }
            set { SetProperty(ref _model, value); }
        }
        public ObservableCollection<InfoItemVM> CpuItems { get; set; } = new ObservableCollection<InfoItemVM>();
        public ObservableCollection<InfoItemVM> ClockItems { get; set; } = new ObservableCollection<InfoItemVM>();
        public ObservableCollection<InfoItemVM> MemoryItems { get; set; } = new ObservableCollection<InfoItemVM>();
        public bool IsOverClockingChecked { get => isOverClockingChecked; set { isOverClockingChecked = value; RaisePropertyChanged(); } }
        public bool IsMemoryPageEnable
        {
            get { return _isMemoryPageEnable; }
            set { SetProperty(ref _isMemoryPageEnable, value); }
        }

        public bool IsLEDChecked
        {
            get { return _isLEDChecked; }
            set { SetProperty(ref _isLEDChecked, value); }
        }

        public bool IsMemoryChecked { get => isMemoryChecked; set { isMemoryChecked = value; RaisePropertyChanged(); } }
        public bool IsMonitoringChecked { get => isMonitoringChecked; set { isMonitoringChecked = value; RaisePropertyChanged(); } }
        public bool IsSystemChecked { get => isSystemChecked; set { isSystemChecked = value; RaisePropertyChanged(); } }

        private bool isOverClockingChecked;
        private bool _isMemoryPageEnable;
        private bool _isLEDChecked;
        private bool isMemoryChecked;
        private bool isMonitoringChecked;
        private bool isSystemChecked;
        private bool _isInitialized;
        private bool _isCpuExpanded;
        private bool _isClockExpanded;
        private bool _isMemoryExpanded;
        private ICpuHybridControl _cpu;
        private IMemory _memory;
        /// <summary>
        /// Last multiplier and BCLK shown; the text is rewritten only when a new reading differs
        /// from these.
        /// </summary>
        private int _coreRatioMax;
        private int _multiplier;
        private float _bclk;
        private ILEDCtrl _ledCtrl;
        private bool _isLEDPageEnable;
        private DispatcherTimer _timer;
        private ELeetXProfile _profile;
        /// <summary>
        /// Starts at 0, which lies outside slots 1 to 9, so no slot is checked at first. Slot 0 is
        /// the one the power-mode handler saves and loads.
        /// </summary>
        private int _profileIndex;
        private Dictionary<HotKey, int> _profileHotKeys;
        /// <summary>
        /// Hold the Load and Save states while the view is away. Both start false, so the commands
        /// begin inactive on the first OnNavigatedTo.
        /// </summary>
        private bool _isLoadActive;
        private bool _isSaveActive;

        public bool IsLEDPageEnable
        {
            get { return _isLEDPageEnable; }
            set { SetProperty(ref _isLEDPageEnable, value); }
        }

        public bool IsInitialized
        {
            get { return _isInitialized; }
            set { SetProperty(ref _isInitialized, value); }
        }

        public bool IsCpuExpanded
        {
            get { return _isCpuExpanded; }
            set { SetProperty(ref _isCpuExpanded, value); }
        }

        public bool IsClockExpanded
        {
            get { return _isClockExpanded; }
            set
            {
                if (SetProperty(ref _isClockExpanded, value))
                {
                    // Opening the section refreshes at once instead of waiting for a tick, and
                    // updateInformations restarts the timer if it was stopped.
                    if (_isClockExpanded) updateInformations();
                }
            }
        }

        public bool IsMemoryExpanded
        {
            get { return _isMemoryExpanded; }
            set
            {
                if (SetProperty(ref _isMemoryExpanded, value))
                {
                    if (_isMemoryExpanded) updateInformations();
                }
            }
        }

        public DelegateCommand SetupCommand { get; private set; }

        private void Setup()
        {
            // Every profile hotkey is marked unregistered before the setup dialog opens.
            foreach (HotKey hotKey in _profileHotKeys.Keys)
                hotKey.IsRegister = false;

            var dialogParameters = new DialogParameters();
            // The dialog name is the product prefix plus "Setup"; the callback ignores the result.
            _dialogService?.ShowDialog(_product + "Setup", dialogParameters, r => { return; });
        }

        public DelegateCommand<string> NavigateCommand { get; private set; }
        private void Navigate(string navigatePath)
        {
            if (navigatePath != null)
            {
                // The menu flags and _lastNavigation are updated before the request, so the
                // checked item follows even a path that has no matching view.
                updateMenu(navigatePath);

                NavigationParameters navigationParameters = new NavigationParameters();
                navigationParameters.Add("MainRegion", _mainRegionViews);
                navigationParameters.Add("Hardware ID", _hardwareId);

                // LED views are named per model, for example prefix + "LEDfor" + ModelName. Any
                // other path maps straight across, so "Memory" becomes "Z790Memory".
                if (navigatePath == "LED")
                    _regionManager.RequestNavigate(RegionName, _product + "LEDfor" + _eLeetX.ModelName, navigationParameters);
                else
                    _regionManager.RequestNavigate(RegionName, _product + navigatePath, navigationParameters);
            }
        }

        private void updateMenu(string navigatePath)
        {
            // At most one flag is true; a path that matches none of these five names clears all of
            // them.
            IsOverClockingChecked = (navigatePath == "OverClocking");
            IsMemoryChecked = (navigatePath == "Memory");
            IsMonitoringChecked = (navigatePath == "Monitoring");
            IsSystemChecked = (navigatePath == "SystemInfo");
            IsLEDChecked = (navigatePath == "LED");

            _lastNavigation = navigatePath;
        }

        public DelegateCommand LoadCommand { get; private set; }
        private void Load()
        {
            // An empty slot makes Load a no-op. Otherwise the slot is applied and its index is
            // published so subscribers can refresh.
            if (_profile.IsProfileData(_profileIndex))
            {
                _profile.LoadProfile(_profileIndex);
                _eventAggregator.GetEvent<ProfileNLoaded>()?.Publish(_profileIndex);
            }
        }

        public DelegateCommand SaveCommand { get; private set; }
        private void Save()
        {
            _profile.SaveProfile(_profileIndex);
            // The slot now holds data, so Load becomes available.
            LoadCommand.IsActive = true;
        }

        public MainViewModel(IEventAggregator ea, IRegionManager regionManager, IApplicationCommands applicationCommands, IDialogService dialogService, IHotkeysCtrl hotkeysCtrl)
        {
            new FirmwareUpdate();

            _eventAggregator = ea;
            _eventAggregator?.GetEvent<WindowDragMove>()?.Subscribe(onWindowDragMove);
            _eventAggregator?.GetEvent<WindowsClosing>()?.Subscribe(onWindowClose);
            _regionManager = regionManager;
            _dialogService = dialogService;
            _hotkeysCtrl = hotkeysCtrl;
            _applicationCommands = applicationCommands;

            // Setting IsClockExpanded to false below equals the default, so SetProperty reports no
            // change and no refresh runs before the timer exists.
            IsOverClockingChecked = true;

            SetupCommand = new DelegateCommand(Setup);
            NavigateCommand = new DelegateCommand<string>(Navigate);
            ProfileImport = new DelegateCommand(profileImport);
            ProfileExport = new DelegateCommand(profileExport);
            LoadCommand = new DelegateCommand(Load);
            SaveCommand = new DelegateCommand(Save);

            IsClockExpanded = false;
            IsMemoryChecked = false;

            // Subscribes to the static SystemEvents notification so that suspend and resume save
            // and restore profile slot 0.
            SystemEvents.PowerModeChanged += onPowerModeChanged;

            initialProfiles();
            initialHotKeys();
            initialInformations();
            initialLEDAsync().Await();
        }

        private readonly int ProfileMin = 1;
        private readonly int ProfileMax = 9;

        private void initialInformations()
        {
            // If this returns early, _cpu, _memory and _timer stay null. updateInformations and
            // the timer users check for that.
            if (!_eLeetX.IsInitialized)
                return;

            _cpu = _eLeetX.CpuControl;
            _memory = _eLeetX.MemoryControl;

            // The memory page is enabled only when the memory control returns a non-null name
            // list.
            if (_memory.ControlPropertyNames() != null)
                IsMemoryPageEnable = true;

            Model = _smbios.Board.ProductName;

            initialCpuInfo();
            initialClockInfo();
            initialMemoryInfo();

            // A DispatcherTimer ticks on the dispatcher thread that created it, so tick handlers
            // can change the bound collections directly.
            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromMilliseconds(1000);
            _timer.Tick += timerTick;
            _timer.Start();
        }

        private void updateInformations()
        {
            if (_cpu == null || _memory == null)
                return;

            // With both sections collapsed the timer stops; expanding either one calls back here
            // and restarts it.
            if (!IsClockExpanded && !IsMemoryExpanded)
            {
                _timer.Stop();
                return;
            }

            if (!_timer.IsEnabled)
                _timer.Start();

            if (IsClockExpanded)
                updateClock();

            if (IsMemoryExpanded)
                updateMemory();
        }

        private void initialCpuInfo()
        {
            CpuItems.Add(new InfoItemVM(PropertyNameEnum.CPUSpec, _cpu.CpuSpec, false));

            // For example, 8 P-cores, 16 E-cores and 32 threads gives "8P + 16E (32 Threads)",
            // while 8 cores and no E-cores gives "8 (16 Threads)".
            var CpuCount = _cpu.AtomCount > 0 ? $"{_cpu.CoreCount}P + {_cpu.AtomCount}E ({_cpu.ThreadCount} Threads)" : $"{_cpu.CoreCount} ({_cpu.ThreadCount} Threads)";
            CpuItems.Add(new InfoItemVM(PropertyNameEnum.CPUCount, CpuCount, false));

            CpuItems.Add(new InfoItemVM(PropertyNameEnum.MaxTDP, _cpu.MaxTDP.ToString() + " W", false));
            CpuItems.Add(new InfoItemVM(PropertyNameEnum.TjMax, _cpu.TjMax.ToString() + " °C", false));

            RaisePropertyChanged(nameof(CpuItems));
        }

        private void initialClockInfo()
        {
            // The minimum ratio is 8 for the one code name checked and 4 for every other.
            _coreRatioMin = (_cpu.CodeName == CpuEnum.ArrowLake) ? 8 : 4;

            // The index layout is fixed: 0 is the multiplier, 1 is BCLK, P-cores start at 2 and
            // E-cores start at 2 + CoreCount. updateClock depends on this order.
            ClockItems.Add(new InfoItemVM(PropertyNameEnum.RingMultiplier, string.Empty, false));
            ClockItems.Add(new InfoItemVM(PropertyNameEnum.BCLK, string.Empty, false));
            
            string coreN;
            // With more than 10 P- or E-cores, labels are padded to two digits, so 16 E-cores
            // gives "E Core #01" through "E Core #16". With exactly 10 cores the labels stay
            // unpadded.
            string G = (_cpu.CoreCount > 10 || _cpu.AtomCount > 10) ? "00" : string.Empty;

            for (int i = 0; i < _cpu.CoreCount; i++)
            {
                coreN = "P Core #" + (i + 1).ToString(G);
                ClockItems.Add(new InfoItemVM(coreN, string.Empty));
            }

            if (_cpu.AtomCount > 0)
                for (int i = 0; i < _cpu.AtomCount; i++)
                {
                    coreN = "E Core #" + (i + 1).ToString(G);
                    ClockItems.Add(new InfoItemVM(coreN, string.Empty));
                }

            // The upper ratio shown is the first entry of the default per-core ratios.
            _coreRatioMax = _cpu.PerCore.DefaultPerCoreRatios[0];
        }

        /// <summary>
        /// Static, so every instance shares one lock around clock updates.
        /// </summary>
        private static object _lockClock = new object();

        private void updateClock()
        {
            lock (_lockClock)
            {
                updateMultiplierInfo(0);
                updateBclkInfo(1);
                updateCoreInfo(2);
                if (_cpu.AtomCount > 0)
                    updateAtomInfo(2 + _cpu.CoreCount);
            }
        }

        private bool updateMultiplierInfo(int index)
        {
            bool isRefresh = false;
            // Only the first core's multiplier is shown.
            int coreMultiplier = _cpu.CoreMonitors.GetCoreMultipliers()[0];
            if (_multiplier != coreMultiplier)
            {
                _multiplier = coreMultiplier;
                isRefresh = true;
            }

            if (isRefresh)
                ClockItems[index].Info = $"x{_multiplier} ({_coreRatioMin} - {_coreRatioMax})";

            return isRefresh;
        }

        private bool updateBclkInfo(int index)
        {
            float bclk = _cpu.CoreMonitors.GetBCLK();
            if (_bclk != bclk)
            {
                _bclk = bclk;
                // A reading of 100 shows as "100.00 MHz".
                ClockItems[index].Info = _bclk.ToString("0.00") + " MHz";
                return true;
            }
            return false;
        }

        private bool updateCoreInfo(int index)
        {
            var corefs = _cpu.CoreMonitors.GetCoreMonitors(PropertyNameEnum.Clock);
            var corevs = _cpu.CoreMonitors.GetCoreMonitors(PropertyNameEnum.Voltage);
            var coretemps = _cpu.CoreMonitors.GetCoreMonitors(PropertyNameEnum.Temperature);

            for (int i = 0; i < _cpu.CoreCount; i++)
            {
                // The widths right-align the columns, so a core at 5500 MHz, 1.25 V and 65 °C
                // gives "5500.00 MHz , 1.250 V , 65 °C".
                var info = $"{corefs[i].ToString("0.00"),7} MHz , {corevs[i].ToString("0.000"),5} V , {coretemps[i],2} °C";
                ClockItems[i + index].Info = info;
            }
            return true;
        }

        private bool updateAtomInfo(int index)
        {
            if (_cpu.AtomCount > 0)
            {
                var atomfs = _cpu.CoreMonitors.GetAtomMonitors(PropertyNameEnum.Clock);
                var atomvs = _cpu.CoreMonitors.GetAtomMonitors(PropertyNameEnum.Voltage);
                var atomtemps = _cpu.CoreMonitors.GetAtomMonitors(PropertyNameEnum.Temperature);

                for (int i = 0; i < _cpu.AtomCount; i++)
                {
                    var info = $"{atomfs[i].ToString("0.00"),7} MHz , {atomvs[i].ToString("0.000"),5} V , {atomtemps[i],2} °C";
                    ClockItems[i + index].Info = info;
                }
            }
            return true;
        }

        /// <summary>
        /// The rows must keep this order; Size and FSB:DRAM are fixed text, and updateMemory
        /// refreshes the rest by PropertyName.
        /// </summary>
        private void initialMemoryInfo()
        {
            MemoryItems.Add(new InfoItemVM(PropertyNameEnum.RingClock, string.Empty, false));
            MemoryItems.Add(new InfoItemVM(PropertyNameEnum.DramFreq, string.Empty, false));

            MemoryItems.Add(new InfoItemVM("Size", CpuUtility.ShowSize(_smbios.MemorySize)));
            MemoryItems.Add(new InfoItemVM("FSB:DRAM", "1: " + _memory.DramMultiplier.ToString()));

            MemoryItems.Add(new InfoItemVM(PropertyNameEnum.P1, string.Empty, false));
            MemoryItems.Add(new InfoItemVM(PropertyNameEnum.P2, string.Empty, false));
            MemoryItems.Add(new InfoItemVM(PropertyNameEnum.P3, string.Empty, false));
            MemoryItems.Add(new InfoItemVM(PropertyNameEnum.P4, string.Empty, false));

            MemoryItems.Add(new InfoItemVM(PropertyNameEnum.Command_Rate, string.Empty, false));

            // Fills the live rows at once so they are not blank before the first tick.
            updateMemory();
        }

        private void updateMemory()
        {
            foreach (var item in MemoryItems)
            {
                // A row whose PropertyName matches no case keeps its existing text.
                switch (item.PropertyName)
                {
                    case PropertyNameEnum.RingClock:
                        item.Info = _cpu.CoreMonitors.GetRingClock().ToString("0.00") + " MHz";
                        break;
                    case PropertyNameEnum.DramFreq:
                        item.Info = _memory.DramFrequency.ToString("0.00") + " MHz";
                        break;
                    case PropertyNameEnum.P1:
                    case PropertyNameEnum.P2:
                    case PropertyNameEnum.P3:
                    case PropertyNameEnum.P4:
                        item.Info = _memory.GetMonitorTiming(item.PropertyName).ToString() + " clocks";
                        break;
                    case PropertyNameEnum.Command_Rate:
                        // A command rate of 2 shows as "2T".
                        item.Info = _memory.GetMonitorTiming(item.PropertyName).ToString() + "T";
                        break;
                    default:
                        break;
                }
            }

            // The items are updated in place; this also raises a change for the collection
            // property itself.
            RaisePropertyChanged(nameof(MemoryItems));
        }

        public ObservableCollection<ProfileVM> ProfileItems { get; } = new ObservableCollection<ProfileVM>();

        private void initialProfiles()
        {
            _profile = ELeetXProfile.Instance;

            // Creates slots 1 to 9 and listens to each slot's select and delete events.
            for (int i = ProfileMin; i <= ProfileMax; i++)
            {
                var profile = new ProfileVM(i);
                profile.SelectProfile += onSelectProfile;
                profile.DeleteProfile += onDeleteProfile;
                
                ProfileItems.Add(profile);
            }

            updateProfileState(_profileIndex);
        }
        private void onDeleteProfile(object sender, int e)
        {
            // Deleting the selected slot disables Load; deleting any other slot leaves it as it
            // is.
            _profile.DeleteProfile(e);

            if (_profileIndex == e)
                LoadCommand.IsActive = false;
        }

        private void onSelectProfile(object sender, int e)
        {
            _profileIndex = e;
            updateProfileState(e);
            // Load is enabled only if the slot holds data, while Save is always enabled once a
            // slot is chosen.
            LoadCommand.IsActive = _profile.IsProfileData(e);
            SaveCommand.IsActive = true;
        }

        private void updateProfileState(int index)
        {
            foreach (var profile in ProfileItems)
            {
                // Tri-state: true marks the selected slot, false a slot with data, and null an
                // empty slot.
                if (profile.Index == index)
                    profile.IsProfileChecked = true;
                else if (_profile.IsProfileData(profile.Index))
                    profile.IsProfileChecked = false;
                else
                    profile.IsProfileChecked = null;
            }
        }

        public DelegateCommand ProfileImport { get; private set; }
        public DelegateCommand ProfileExport { get; private set; }

        private void profileImport()
        {
            _profile.ProfileImport();
        }

        private void profileExport()
        {
            _profile.ProfileExport();
        }

        private void onPowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            var profile = ELeetXProfile.Instance;

            // Suspend saves the current state to slot 0. Resume loads slot 0 and publishes index
            // 0. Other power modes are ignored.
            switch (e.Mode)
            {
                case PowerModes.Resume:
                    profile.LoadProfile(0);
                    _eventAggregator.GetEvent<ProfileNLoaded>()?.Publish(0);

                    break;
                case PowerModes.Suspend:
                    profile.SaveProfile(0);

                    break;
            }
        }

        private void initialHotKeys()
        {
            if (_hotkeysCtrl != null)
            {
                // If there is no hotkey controller, _profileHotKeys stays null.
                _hotkeysCtrl.ActionProfile = onProfileHotKey;
                _profileHotKeys = _hotkeysCtrl.ProfileHotKeys;
            }
        }

        private void onProfileHotKey(HotKey hotKey)
        {
            // Hotkeys not in the map are ignored. A known hotkey selects its slot and loads it,
            // and Load skips empty slots.
            if (_profileHotKeys.ContainsKey(hotKey))
            {
                int index = _profileHotKeys[hotKey];
                onSelectProfile(this, index);
                Load();
            }
        }

        private void timerTick(object sender, EventArgs e)
        {
            updateInformations();
        }

        private void onWindowDragMove(bool isDragMove)
        {
            // Dragging pauses polling. When the drag ends, updateInformations restarts the timer
            // only if a section is expanded.
            if (isDragMove)
                _timer?.Stop();
            else
                updateInformations();
        }

        private void onWindowClose()
        {
            // Stops polling, disposes every profile hotkey and then disposes the controller
            // singleton.
            _timer?.Stop();

            if (_profileHotKeys != null)
                foreach (var hotkey in _profileHotKeys.Keys)
                    hotkey.Dispose();

            ELeetXCtrl.Instance.Dispose();
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Prism reuses this instance only for the same hardware ID; two null IDs also match.
            return (navigationContext.Parameters["Hardware ID"] as string == _hardwareId);
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Child views are told about the navigation before this view's own teardown.
            _mainRegionViews?.Notify(navigationContext);

            if (_timer != null) _timer.Stop();

            // The states are stored before being cleared so that OnNavigatedTo can restore them.
            _isLoadActive = LoadCommand.IsActive;
            _isSaveActive = SaveCommand.IsActive;
            LoadCommand.IsActive = false;
            SaveCommand.IsActive = false;
            _applicationCommands.LoadCommand.UnregisterCommand(LoadCommand);
            _applicationCommands.SaveCommand.UnregisterCommand(SaveCommand);
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // On the first arrival or a new ID, for example "A", the region becomes "MainRegionA"
            // and all sections are expanded. The expansion setters trigger a refresh.
            if (navigationContext.Parameters.ContainsKey("Hardware ID") && (_hardwareId != navigationContext.Parameters["Hardware ID"] as string))
            {
                _hardwareId = navigationContext.Parameters["Hardware ID"] as string;
                RegionName = "MainRegion" + _hardwareId;
                IsCpuExpanded = true;
                IsClockExpanded = true;
                IsMemoryExpanded = true;
                IsInitialized = true;
            }
            _applicationCommands.LoadCommand.RegisterCommand(LoadCommand);
            _applicationCommands.SaveCommand.RegisterCommand(SaveCommand);
            LoadCommand.IsActive = _isLoadActive;
            SaveCommand.IsActive = _isSaveActive;
            // Shows the last submenu again with the current region name and hardware ID.
            Navigate(_lastNavigation);

            if (_timer != null) updateInformations();
        }

        private async Task initialLEDAsync()
        {
            _ledCtrl = _eLeetX.LEDCtrl;

            // OnInitialize runs on the thread pool; when there is no LED control the lambda does
            // nothing.
            await Task.Run(() => _ledCtrl?.OnInitialize());

            if (_ledCtrl != null)
            {
                // The page state starts from the application setting and then follows the
                // control's LEDPageEnable event.
                IsLEDPageEnable = AppProperties.IsLEDControlOn;
                _ledCtrl.LEDPageEnable += onLEDPageEnable;
            }
        }

        private void onLEDPageEnable(object sender, bool isEnable)
        {
            IsLEDPageEnable = isEnable;

            // If the LED page is disabled while it is showing, the view falls back to SystemInfo.
            // Navigation is marshalled to the UI dispatcher because the event may arrive on
            // another thread.
            if (IsLEDChecked && !isEnable)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() => {
                    Navigate("SystemInfo");
                });
            }
        }
    }

    /// <summary>
    /// Holds distinct child views and passes OnNavigatedFrom on to them.
    /// </summary>
    public class RegionView
    {
        private List<INavigationAware> _viewList = new List<INavigationAware>();

        public void Register(INavigationAware view)
        {
            // Duplicate registrations are ignored.
            if (!_viewList.Contains(view))
                _viewList.Add(view);
        }

        public void Remove(INavigationAware view)
        {
            if (_viewList.Contains(view))
                _viewList.Remove(view);
        }

        public bool IsNotify { get; set; }

        public void Notify(NavigationContext navigationContext)
        {
            IsNotify = true;

            // Iterating over a copy lets a view remove itself from the list during the callback
            // without breaking the loop.
            foreach (var view in _viewList.ToArray())
            {
                view.OnNavigatedFrom(navigationContext);
            }
        }
    }
}
