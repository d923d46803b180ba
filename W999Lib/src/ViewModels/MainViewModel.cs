/*
 * Drives the main page for one piece of hardware. It has a side menu that navigates a per-hardware
 * region, nine profile slots with load and save commands and Alt+digit hotkeys, and CPU, clock and
 * memory readouts refreshed once a second. The constructor sets up event subscriptions, commands
 * and the power-mode handler, then the profiles, the hotkeys and the hardware readouts, in that
 * order. OnNavigatedTo sets the hardware id and the region name that Navigate uses, then reopens
 * the last menu page. OnNavigatedFrom and OnNavigatedTo work as a pair: they unregister and
 * re-register Load and Save with the application-wide commands, and they stop and resume the
 * refresh timer. Profile data comes from the ELeetXProfile singleton and hardware data from the
 * ELeetXCtrl singleton.
 */
using ELeetX.Core;
using Z590Lib.Events;
using W999Lib.Hardware;
using W999Lib.Hardware.CPU;
using W999Lib.Hardware.Memory;
using W999Lib.Hardware.Mainboard;
using W999Lib.Models;
using W999Lib.Properties;
using W999Lib.ViewModels.Mains;
using W999Lib.Views.Mains;
using Microsoft.Win32;
using MyNetLibrary;
using Prism.Commands;
using Prism.Events;
using Prism.Interactivity.InteractionRequest;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using RegionView = Z590Lib.Models.RegionView;
using Utility = Z590Lib.Models.Utility;

namespace W999Lib.ViewModels
{
    /// <summary>
    /// Each instance is tied to one hardware id through navigation, and IsNavigationTarget lets the
    /// region reuse it only for that id.
    /// </summary>
    class MainViewModel : BindableBase, INavigationAware
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IRegionManager _regionManager;
        private readonly IDialogService _dialogService;
        private readonly ELeetX.Core.IApplicationCommands _applicationCommands;

        /// <summary>
        /// Menu path that OnNavigatedTo reopens. It starts as "OverClocking" and then follows each
        /// updateMenu call.
        /// </summary>
        private string _lastNavigation;
        /// <summary>
        /// Set only in OnNavigatedTo. It is used to filter ProfileIndexChanged events and is passed
        /// to every child page on navigation.
        /// </summary>
        private string _hardwareId;

        /// <summary>
        /// One RegionView, created in the constructor, that goes along with every navigation to a
        /// child page.
        /// </summary>
        private RegionView _mainRegionViews;

        #region Declare Properties

        /// <summary>
        /// Built in OnNavigatedTo as "MainRegion" plus the hardware id, so id "A" gives
        /// "MainRegionA" and each hardware's page navigates its own region.
        /// </summary>
        private string _regionName;

        public string RegionName
        {
            get => _regionName;
            set => SetProperty(ref _regionName, value);
        }

        /// <summary>
        /// The five menu flags are rewritten together by updateMenu: one is true for a known path,
        /// and all are false for any other path.
        /// </summary>
        private bool isOverClockingChecked;

        public bool IsOverClockingChecked
        {
            get { return isOverClockingChecked; }
            set { isOverClockingChecked = value; RaisePropertyChanged(nameof(IsOverClockingChecked)); }
        }

        private bool isMemoryChecked;

        public bool IsMemoryChecked
        {
            get { return isMemoryChecked; }
            set { isMemoryChecked = value; RaisePropertyChanged(nameof(IsMemoryChecked)); }
        }

        private bool isMonitoringChecked;

        public bool IsMonitoringChecked
        {
            get { return isMonitoringChecked; }
            set { isMonitoringChecked = value; RaisePropertyChanged(nameof(IsMonitoringChecked)); }
        }

        private bool isSystemChecked;

        public bool IsSystemChecked
        {
            get { return isSystemChecked; }
            set { isSystemChecked = value; RaisePropertyChanged(nameof(IsSystemChecked)); }
        }

        private bool isLcmSettingChecked;

        public bool IsLcmSettingChecked
        {
            get { return isLcmSettingChecked; }
            set { isLcmSettingChecked = value; RaisePropertyChanged(nameof(IsLcmSettingChecked)); }
        }

        /// <summary>
        /// Availability flags for slots 1 to 9 are only ever set to true, by setProfileAvailable;
        /// slot 0 has no flag.
        /// </summary>
        private bool _isProfile1Available;

        public bool IsProfile1Available
        {
            get => _isProfile1Available;
            set => SetProperty(ref _isProfile1Available, value);
        }

        private bool _isProfile2Available;

        public bool IsProfile2Available
        {
            get => _isProfile2Available;
            set => SetProperty(ref _isProfile2Available, value);
        }

        private bool _isProfile3Available;

        public bool IsProfile3Available
        {
            get => _isProfile3Available;
            set => SetProperty(ref _isProfile3Available, value);
        }

        private bool _isProfile4Available;

        public bool IsProfile4Available
        {
            get => _isProfile4Available;
            set => SetProperty(ref _isProfile4Available, value);
        }

        private bool _isProfile5Available;

        public bool IsProfile5Available
        {
            get => _isProfile5Available;
            set => SetProperty(ref _isProfile5Available, value);
        }

        private bool _isProfile6Available;

        public bool IsProfile6Available
        {
            get => _isProfile6Available;
            set => SetProperty(ref _isProfile6Available, value);
        }

        private bool _isProfile7Available;

        public bool IsProfile7Available
        {
            get => _isProfile7Available;
            set => SetProperty(ref _isProfile7Available, value);
        }

        private bool _isProfile8Available;

        public bool IsProfile8Available
        {
            get => _isProfile8Available;
            set => SetProperty(ref _isProfile8Available, value);
        }

        private bool _isProfile9Available;

        public bool IsProfile9Available
        {
            get => _isProfile9Available;
            set => SetProperty(ref _isProfile9Available, value);
        }

        #region Profile Checked

        /// <summary>
        /// Checked flags for slots 1 to 9 are rewritten together by updateProfile, so at most one
        /// is true.
        /// </summary>
        private bool isProfile1Checked;

        public bool IsProfile1Checked
        {
            get => isProfile1Checked;
            set => SetProperty(ref isProfile1Checked, value);
        }

        private bool isProfile2Checked;

        public bool IsProfile2Checked
        {
            get => isProfile2Checked;
            set => SetProperty(ref isProfile2Checked, value);
        }

        private bool isProfile3Checked;

        public bool IsProfile3Checked
        {
            get => isProfile3Checked;
            set => SetProperty(ref isProfile3Checked, value);
        }

        private bool isProfile4Checked;

        public bool IsProfile4Checked
        {
            get => isProfile4Checked;
            set => SetProperty(ref isProfile4Checked, value);
        }

        private bool isProfile5Checked;

        public bool IsProfile5Checked
        {
            get => isProfile5Checked;
            set => SetProperty(ref isProfile5Checked, value);
        }

        private bool isProfile6Checked;

        public bool IsProfile6Checked
        {
            get => isProfile6Checked;
            set => SetProperty(ref isProfile6Checked, value);
        }

        private bool isProfile7Checked;

        public bool IsProfile7Checked
        {
            get => isProfile7Checked;
            set => SetProperty(ref isProfile7Checked, value);
        }

        private bool isProfile8Checked;

        public bool IsProfile8Checked
        {
            get => isProfile8Checked;
            set => SetProperty(ref isProfile8Checked, value);
        }

        private bool isProfile9Checked;

        public bool IsProfile9Checked
        {
            get => isProfile9Checked;
            set => SetProperty(ref isProfile9Checked, value);
        }


        #endregion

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
        /// Turns true the first time OnNavigatedTo receives a new hardware id, and nothing here
        /// resets it.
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

        private bool _isClockExpanded;

        public bool IsClockExpanded
        {
            get => _isClockExpanded;
            set
            {
                // Only a true value refreshes.
                SetProperty(ref _isClockExpanded, value);
                // Collapsing does not stop the timer here; the next tick stops it once both
                // sections are collapsed.
                if(_isClockExpanded)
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
                // Works like the clock section: expanding refreshes at once and restarts the timer
                // through updateInformations.
                if (_isMemoryExpanded)
                {
                    updateInformations();
                }
            }
        }

        #endregion

        public InteractionRequest<IConfirmation> SetupRequest { get; set; }
        public DelegateCommand SetupCommand { get; private set; }
        /// <summary>
        /// Opens the "W999Setup" dialog with empty parameters; this is skipped when no dialog
        /// service was injected.
        /// </summary>
        private void Setup()
        {
            DialogParameters parameters = new DialogParameters();
            _dialogService?.ShowDialog("W999Setup", parameters, r =>
            {
            });
        }

        public DelegateCommand<string> NavigateCommand { get; private set; }
        /// <summary>
        /// A null path is ignored. For "Memory", the menu flags are updated first, then the region
        /// is asked to show view "W999Memory", with the shared RegionView under "MainRegion" and
        /// the hardware id as parameters.
        /// </summary>
        private void Navigate(string navigatePath)
        {
            if (navigatePath != null)
            {
                updateMenu(navigatePath);
                NavigationParameters parameters = new NavigationParameters();
                parameters.Add("MainRegion", _mainRegionViews);
                parameters.Add(Parameter.HardwareId, _hardwareId);
                _regionManager.RequestNavigate(RegionName, "W999" + navigatePath, parameters);
            }
        }

        private void updateMenu(string navigatePath)
        {
            IsOverClockingChecked = (navigatePath == "OverClocking");

            IsMemoryChecked = (navigatePath == "Memory");

            IsMonitoringChecked = (navigatePath == "Monitoring");

            IsSystemChecked = (navigatePath == "SystemInfo");

            IsLcmSettingChecked = (navigatePath == "LcmSetting");

            // The path is recorded even when it matches no menu entry, so OnNavigatedTo later
            // retries that same path.
            _lastNavigation = navigatePath;
        }

        public DelegateCommand<string> SelectProfileCommand { get; private set; }
        /// <summary>
        /// Only text that parses as a byte counts: "3" selects slot 3, while "x" or "300" (beyond
        /// byte range) leaves everything unchanged. Load becomes active only when the slot already
        /// holds data, and Save always does. The checked flags are not touched here.
        /// </summary>
        private void SelectProfile(string s)
        {
            if (byte.TryParse(s, out byte index))
            {
                _profileIndex = index;

                LoadCommand.IsActive = _profile.IsProfileData(index);

                SaveCommand.IsActive = true;
            }
        }

        /// <summary>
        /// Index 0, or any index above 9, clears all nine checked flags.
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
        /// Uses _profileIndex as set by SelectProfile. A slot without data does nothing; otherwise
        /// the slot is loaded and ProfileLoaded is published.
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
        /// Marks the slot available, writes it, then activates Load, because IsProfileData is what
        /// SelectProfile checks for that slot. Slot 0 gets no availability flag.
        /// </summary>
        private void Save()
        {
            setProfileAvailable(_profileIndex);

            _profile.SaveProfile(_profileIndex);

            LoadCommand.IsActive = true;
        }

        public MainViewModel(IEventAggregator ea, IRegionManager regionManager, ELeetX.Core.IApplicationCommands applicationCommands,  
            IDialogService dialogService)
        {
            _lastNavigation = "OverClocking";

            _mainRegionViews = new RegionView();

            _eventAggregator = ea;
            // Profile-index events are filtered by hardware id in OnProfileIndexChanged;
            // SelectProfile events carry the slot number as a string.
            _eventAggregator?.GetEvent<ProfileIndexChanged>()?.Subscribe(OnProfileIndexChanged);

            _eventAggregator?.GetEvent<ELeetX.Core.Events.SelectProfile>()?.Subscribe(SelectProfile);

            _eventAggregator?.GetEvent<ELeetX.Core.Events.WindowDragMove>()?.Subscribe(onWindowDragMove);

            _eventAggregator?.GetEvent<ELeetX.Core.Events.WindowsClosing>()?.Subscribe(onWindowClose);

            _regionManager = regionManager;

            _dialogService = dialogService;

            _applicationCommands = applicationCommands;

            IsOverClockingChecked = true;
            SetupRequest = new InteractionRequest<IConfirmation>();
            SetupCommand = new DelegateCommand(Setup);
            NavigateCommand = new DelegateCommand<string>(Navigate);
            SelectProfileCommand = new DelegateCommand<string>(SelectProfile);
            LoadCommand = new DelegateCommand(Load);
            SaveCommand = new DelegateCommand(Save);

            IsClockExpanded = false;
            IsMemoryChecked = false;

            SystemEvents.PowerModeChanged += onPowerModeChanged;

            // initialInformations builds the readout collections and starts the timer. It relies
            // on _memMonitors, which its field initializer has already created before this body
            // runs.
            initialProfiles();
            initialHotKeys();
            initialInformations();
        }

        private Dictionary<int, string> _coreInfos = new Dictionary<int, string>();

        private void CheckFirmware()
        {
        }

        #region DataProvider by Profile

        /// <summary>
        /// Events for another hardware id are ignored, so only the matching page updates its
        /// checked slot.
        /// </summary>
        private void OnProfileIndexChanged(ProfileIndexChangedArgs args)
        {
            if(args.HardwareId == _hardwareId)
            {
                updateProfile(args.ProfileIndex);
            }
        }

        private bool UpdateData(bool bSaveAndValidate = true)
        {
            bool bCheck = false;

            if (bSaveAndValidate)
            {

                bCheck = true;
            }
            else
            {

                bCheck = true;
            }

            return bCheck;
        }

        #endregion

        private ELeetXCtrl _eLeetX;
        private ISupportCPU _cpu;
        private IMainboard _mainboard;
        private IMemory _memory;
        private SMBIOS _smbios;
        private DispatcherTimer _timer;

        public ObservableCollection<InfoItemVM> CpuItems { get; set; }
        public ObservableCollection<InfoItemVM> ClockItems { get; set; }
        public ObservableCollection<InfoItemVM> MemoryItems { get; set; }

        /// <summary>
        /// If the hardware layer is not initialized, this returns early and leaves the collections
        /// and _timer null. updateInformations and OnNavigatedTo then skip every refresh.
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

            // Monitor values are read once before the rows are built, so the first rows show
            // current readings.
            _cpu.UpdateMonitor();

            initialCpuInfo();
            initialClockInfo();
            initialMemoryInfo();

            // The timer starts even with both sections collapsed. Its first tick, one second
            // later, finds them collapsed and stops it.
            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromMilliseconds(1000);
            _timer.Tick += timerTick;
            _timer.Start();
        }

        /// <summary>
        /// Does nothing until initialInformations has completed. The timer runs only while the clock or
        /// memory section is expanded; collapsing both stops it. Expanding either restarts it
        /// through the property setter.
        /// </summary>
        private void updateInformations()
        {
            if (_timer == null)
            {
                return;
            }

            if(!IsClockExpanded && !IsMemoryExpanded)
            {
                _timer.Stop();
                return;
            }

            if (!_timer.IsEnabled)
            {
                _timer.Start();
            }

            // One UpdateMonitor call serves both the clock rows and the memory rows.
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

        private void initialCpuInfo()
        {
            CpuItems = new ObservableCollection<InfoItemVM>();

            // The brand string comes from the first CPUID entry of the first group.
            CPUID cpuid = _cpu.CPUIDs[0][0];
            CpuItems.Add(new InfoItemVM("Spec.", cpuid.BrandString));

            // For example, 8 cores and 16 threads give "8 (16 Threads)".
            string value = string.Format("{0} ({1} Threads)", _cpu.CoreCount, _cpu.ThreadCount);
            CpuItems.Add(new InfoItemVM("Cores", value));

            GenericCPU cpu = _cpu.GenericCPU;
            CpuItems.Add(new InfoItemVM("Max TDP", cpu.MaxTDP.ToString() + " W"));
            CpuItems.Add(new InfoItemVM("TjMax", _cpu.TjMax.ToString() + " °C"));

            // CpuItems is a plain property that has just been replaced by a new collection, so
            // bindings need this notification.
            RaisePropertyChanged(nameof(CpuItems));
        }

        private void initialClockInfo()
        {
            // updateClock depends on this row layout: 0 is Multiplier, 1 is BCLK, and one row per
            // core follows from index 2, named "Core #00", "Core #01" and so on.
            ClockItems = new ObservableCollection<InfoItemVM>();

            ClockItems.Add(new InfoItemVM("Multiplier", ""));
            ClockItems.Add(new InfoItemVM("BCLK", ""));

            for (int i = 0; i < _cpu.CoreCount; i++)
            {
                string coreName = "Core #" + i.ToString("00");
                ClockItems.Add(new InfoItemVM(coreName, ""));
            }

            // The minimum ratio is read only here; updateMultiplierInfo re-reads the maximum on
            // each update.
            _coreRatioMin = _cpu.CoreRatioRange[0];

            updateClock();
        }

        /// <summary>
        /// The cached values start at 0, so the first update writes its rows unless the CPU also
        /// reports 0.
        /// </summary>
        private int _coreRatioMin;
        private int _coreRatioMax;
        private int _multiplier;
        private float _bclk;

        private void updateClock()
        {
            updateMultiplierInfo(0);
            updateBclkInfo(1);

            updateCoreInfo(2);

            RaisePropertyChanged(nameof(ClockItems));
        }

        /// <summary>
        /// Rewrites the text only when the maximum ratio or the current multiplier has changed.
        /// Multiplier 47 with range 8 to 53 gives "x47 (8 - 53)". Returns whether the text was
        /// rewritten.
        /// </summary>
        private bool updateMultiplierInfo(int index)
        {
            bool isChanged = false;

            if (_coreRatioMax != _cpu.CoreRatioRange[2])
            {
                _coreRatioMax = _cpu.CoreRatioRange[2];
                isChanged = true;
            }

            if(_multiplier != _cpu.Multipliers[0])
            {
                _multiplier = _cpu.Multipliers[0];
                isChanged = true;
            }
            if (isChanged)
            {
                ClockItems[index].Info = string.Format("x{0} ({1} - {2})", _multiplier, _coreRatioMin, _coreRatioMax);
            }

            return isChanged;
        }

        /// <summary>
        /// Uses exact float comparison, so any change in BusClock rewrites the row; 100 is shown as
        /// "100.00 MHz".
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
        /// Unlike the rows above, every core row is rewritten on each call, and InfoItemVM only
        /// notifies when the text actually differs.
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
        /// Fixed-width fields keep the columns aligned: 800 MHz, 1.2 V and 45 °C give " 800 MHz |
        /// 1.200 V | 45 °C".
        /// </summary>
        private string getCoreInfo(int index)
        {
            return string.Format("{0,4} MHz | {1,5} V | {2,2} °C",
                        _cpu.CoreClocks[index].ToString("0"), _cpu.CoreVoltages[index].ToString("0.000"), _cpu.CoreTemperatures[index]);
        }

        /// <summary>
        /// Only the frequency rows go into _memMonitors and are refreshed later; size, the FSB:DRAM
        /// ratio and the timings are written once here.
        /// </summary>
        private void initialMemoryInfo()
        {
            MemoryItems = new ObservableCollection<InfoItemVM>();

            InfoItemVM info = new InfoItemVM("NB Frequency", "");
            MemoryItems.Add(info);
            _memMonitors.Add(info);

            // The DRAM frequency row exists only when the memory reports this property;
            // updateMemory reads the property again on each refresh.
            if (_memory.GetProperty(PropertyName.MemoryFrequency, out uint value))
            {
                info = new InfoItemVM("DRAM Frequency", "");
                MemoryItems.Add(info);
                _memMonitors.Add(info);
            }

            MemoryItems.Add(new InfoItemVM("Size", Utility.ShowSize(_smbios.MemorySize)));

            // For example, a multiplier of 16 shows "1: 16".
            if (_memory.GetProperty(PropertyName.MemoryMultiplier, out uint value2))
            {
                MemoryItems.Add(new InfoItemVM("FSB:DRAM", "1: " + value2));
            }

            // Timings are read for the channel number returned here. Only these five timings are
            // listed, in the order GetTimingPropertyNames gives, and any timing that cannot be
            // read is left out.
            if (_memory.GetProperty(PropertyName.FirstChannelNumber, out uint value3))
            {
                List<PropertyName> nameList = _memory.GetTimingPropertyNames();
                for (int i = 0; i < nameList.Count; i++)
                {
                    switch (nameList[i])
                    {
                        case PropertyName.CasLatency:
                        case PropertyName.RAStoCAS:
                        case PropertyName.RowPrecharge:
                        case PropertyName.RAStoPrecharge:
                        case PropertyName.CommandRate:
                            {
                                if (_memory.GetTimingProperty(value3, nameList[i], out string propertyName, out string value4))
                                {
                                    MemoryItems.Add(new InfoItemVM(propertyName, value4));
                                }
                            }
                            break;
                    }
                }
            }

            updateMemory();
        }

        /// <summary>
        /// The field initializer runs before the constructor body, so this list already exists when
        /// initialMemoryInfo runs from the constructor.
        /// </summary>
        private List<InfoItemVM> _memMonitors = new List<InfoItemVM>();

        /// <summary>
        /// Rows are matched by name, so these labels must stay identical to the ones created in
        /// initialMemoryInfo.
        /// </summary>
        private void updateMemory()
        {
            foreach (InfoItemVM info in _memMonitors)
            {
                switch (info.Name)
                {
                    case "NB Frequency":
                        info.Info = getClockInfo(_cpu.MeshClock);
                        break;
                    case "DRAM Frequency":
                        _memory.GetProperty(PropertyName.MemoryFrequency, out uint value);
                        // For example, a raw value of 1600000 is shown as "1600.00 MHz".
                        float frequency = (float)value  / 1000f;
                        info.Info = getClockInfo(frequency);
                        break;
                }
            }

            RaisePropertyChanged(nameof(MemoryItems));
        }

        private string getClockInfo(float value)
        {
            return value.ToString("0.00") + " MHz";
        }

        private void timerTick(object sender, EventArgs e)
        {
            updateInformations();
        }

        /// <summary>
        /// Readouts pause while the window is dragged. When the drag ends, updateInformations
        /// restarts the timer only if a section is expanded.
        /// </summary>
        private void onWindowDragMove(bool isDragMove)
        {
            if(isDragMove)
            {
                _timer?.Stop();
            }
            else
            {
                updateInformations();
            }
        }

        #region Initial Profiles

        public ObservableCollection<bool> IsProfileDatas { get; set; }

        private W999Lib.Models.ELeetXProfile _profile;

        private int _profileIndex = 0;

        /// <summary>
        /// Checks slots 0 to 9, although setProfileAvailable has no flag for slot 0.
        /// </summary>
        private void initialProfiles()
        {
            _profile = W999Lib.Models.ELeetXProfile.Instance;

            for (int i = 0; i < 10; i++)
            {
                if (_profile.IsProfileData(i))
                {
                    setProfileAvailable(i);
                }
            }
        }

        /// <summary>
        /// Indices outside 1 to 9 are ignored, and no flag is ever cleared here.
        /// </summary>
        private void setProfileAvailable(int index)
        {
            switch (index)
            {
                case 1:
                    IsProfile1Available = true;
                    break;
                case 2:
                    IsProfile2Available = true;
                    break;
                case 3:
                    IsProfile3Available = true;
                    break;
                case 4:
                    IsProfile4Available = true;
                    break;
                case 5:
                    IsProfile5Available = true;
                    break;
                case 6:
                    IsProfile6Available = true;
                    break;
                case 7:
                    IsProfile7Available = true;
                    break;
                case 8:
                    IsProfile8Available = true;
                    break;
                case 9:
                    IsProfile9Available = true;
                    break;
            }
        }

        #endregion

        /// <summary>
        /// Slot 0 serves suspend and resume: it is saved on suspend, and on resume it is loaded and
        /// ProfileLoaded is published. Other power modes do nothing.
        /// </summary>
        private void onPowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            W999Lib.Models.ELeetXProfile profile =  W999Lib.Models.ELeetXProfile.Instance;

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

        #region HotKeys

        private Dictionary<HotKey, int> _profileHotKeys;

        /// <summary>
        /// Registers 18 hotkeys: Alt with NumPad1 to NumPad9 and Alt with 1 to 9, each pair mapping
        /// to slots 1 to 9. Adding 1 to a key steps to the next digit because the WPF Key enum
        /// lists each digit range in order, so the first pass gives NumPad1 and D1 for slot 1.
        /// </summary>
        private void initialHotKeys()
        {
            _profileHotKeys = new Dictionary<HotKey, int>();

            var key = Key.NumPad0;
            var key2 = Key.D0;

            for (int i = 1; i < 10; i++)
            {
                key = key + 1;
                var h = new HotKey(key, HotKey.KeyModifier.Alt, onProfileHotKey, true);
                _profileHotKeys.Add(h, i);

                key2 = key2 + 1;
                h = new HotKey(key2, HotKey.KeyModifier.Alt, onProfileHotKey, true);
                _profileHotKeys.Add(h, i);
            }

        }

        /// <summary>
        /// A hotkey not in the dictionary is ignored. Otherwise the slot is marked checked, then
        /// selected, which sets _profileIndex and the command flags, then loaded if it holds data.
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
        /// Stops refreshing and disposes every registered hotkey.
        /// </summary>
        private void onWindowClose()
        {
            _timer?.Stop();

            foreach (W999Lib.Models.HotKey hotKey in _profileHotKeys.Keys)
            {
                hotKey.Dispose();
            }
        }

        #region INavigationAware

        /// <summary>
        /// True only when the incoming hardware id equals this page's id, so the region reuses this
        /// instance for that id and a different id gets another page.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return (navigationContext.Parameters[Parameter.HardwareId] as string == _hardwareId);
        }

        /// <summary>
        /// Remembers whether Load and Save were active while the page is away. Both start false, so
        /// on first arrival the commands stay inactive until a slot is selected.
        /// </summary>
        private bool _isLoadActive;
        private bool _isSaveActive;

        /// <summary>
        /// The shared RegionView is notified first. Then refreshing stops, and Load and Save are
        /// saved, deactivated and unregistered, so the application-wide commands no longer reach
        /// this page.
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
        /// The hardware id and region name are taken only when the id is present and new, and this
        /// happens before Navigate, which uses both. The commands are then re-registered with their
        /// saved activity, the last menu page is shown, and, when readouts exist, they are
        /// refreshed at once.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (navigationContext.Parameters.ContainsKey(Parameter.HardwareId) && _hardwareId != navigationContext.Parameters[Parameter.HardwareId] as string)
            {
                _hardwareId = navigationContext.Parameters[Parameter.HardwareId] as string;
                RegionName = "MainRegion" + _hardwareId;
                IsInitialized = true;
            }

            _applicationCommands.LoadCommand.RegisterCommand(LoadCommand);
            _applicationCommands.SaveCommand.RegisterCommand(SaveCommand);

            LoadCommand.IsActive = _isLoadActive;
            SaveCommand.IsActive = _isSaveActive;

            Navigate(_lastNavigation);

            if (_timer != null)
            {
                updateInformations();
            }
        }

        #endregion
    }
}
