/*
 * Backs the main page for one X570 board with Prism. It switches its menu pages, shows CPU, clock
 * and memory readouts, and drives the profile slot buttons with their Load and Save commands. The
 * constructor reads the hardware singletons and starts a one-second DispatcherTimer. That timer
 * refreshes the clock and memory items only while one of those sections is expanded, and pauses
 * during window drags and while the view is navigated away. Profile slots 1 to 9 map to
 * three-state button flags, and slot 0 is saved on suspend and reloaded on resume.
 */
using Microsoft.Win32;
using MyNetLibrary.WinRing0;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using X570Lib.Events;
using X570Lib.Hardware;
using X570Lib.Hardware.CPU;
using X570Lib.Hardware.Memory;
using X570Lib.Hardware.Mainboard;
using X570Lib.Models;
using X570Lib.Models.LEDs;
using X570Lib.ViewModels.Mains;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using ELeetX.Core.Interfaces;
using MyNetLibrary;
using ELeetX.Core.Models;
using ELeetX.Core;
using Z590Lib.Hardware.Mainboard;
using RegionView = Z590Lib.Models.RegionView;
using Utility = Z590Lib.Models.Utility;

namespace X570Lib.ViewModels
{
    /// <summary>
    /// One instance serves one hardware ID, which OnNavigatedTo assigns and IsNavigationTarget
    /// compares, so each board keeps its own view model and region name.
    /// </summary>
    class MainViewModel : BindableBase, INavigationAware
    {
        #region private members

        private readonly IEventAggregator _eventAggregator;
        private readonly IRegionManager _regionManager;
        private readonly IDialogService _dialogService;
        private readonly IHotkeysCtrl _hotkeysCtrl;
        private readonly IApplicationCommands _applicationCommands;

        private string _hardwareId;
        private string _regionName;
        private string _model;

        /// <summary>
        /// Page restored by OnNavigatedTo; the default makes the first visit open the overclocking
        /// page.
        /// </summary>
        private string _lastNavigation = "OverClocking";
        private bool isOverClockingChecked = false;
        private bool _isMemoryPageEnable;
        private bool _isLEDChecked = false;
        private bool isMemoryChecked=false;
        private bool isMonitoringChecked = false;
        private bool isSystemChecked = false;
        /// <summary>
        /// Each profile flag is three-state: true marks the selected slot, false a slot that holds
        /// data, and null an empty slot.
        /// </summary>
        private bool? isProfile1Checked = false;
        private bool? isProfile2Checked = false;
        private bool? isProfile3Checked = false;
        private bool? isProfile4Checked = false;
        private bool? isProfile5Checked = false;
        private bool? isProfile6Checked = false;
        private bool? isProfile7Checked = false;
        private bool? isProfile8Checked = false;
        private bool? isProfile9Checked = false;

        private bool _isKeyVisible;
        private bool _isInitialized;
        private bool _isCpuExpanded;
        private bool _isClockExpanded;
        private bool _isMemoryExpanded;
        private RegionView _mainRegionViews = new RegionView();

        private ELeetXCtrl _eLeetX;
        private ISupportCPU _cpu;
        private IMainboard _mainboard;
        private IMemory _memory;
        private SMBIOS _smbios;
        /// <summary>
        /// Cached readings compared against fresh ones; they start at zero, so the first update
        /// writes text unless the hardware also reports zero.
        /// </summary>
        private Dictionary<int, string> _coreInfos = new Dictionary<int, string>();
        /// <summary>
        /// Items whose text updateMemory rewrites on each refresh; other memory items keep the text
        /// they were created with.
        /// </summary>
        private List<InfoItemVM> _memMonitors = new List<InfoItemVM>();

        private int _coreRatioMin;
        private int _multiplier;
        private float _bclk;
        /// <summary>
        /// Channel number read once in initialMemoryInfo and used by getMemInfo for every later
        /// timing read.
        /// </summary>
        private uint _firstChannelNumber;

        private ILEDCtrl _ledCtrl;
        private bool _isLEDPageEnable;
        private DispatcherTimer _timer;
        /// <summary>
        /// Slot the Load and Save commands act on; it stays 0 until a slot is selected, so no
        /// button is marked selected at startup.
        /// </summary>
        private ELeetXProfile _profile;
        private int _profileIndex;

        private Dictionary<HotKey, int> _profileHotKeys;
        /// <summary>
        /// LoadCommand and SaveCommand IsActive states kept by OnNavigatedFrom and restored by
        /// OnNavigatedTo.
        /// </summary>
        private bool _isLoadActive;
        private bool _isSaveActive;

        #endregion
        #region public properties
        public string RegionName { get => _regionName; set => SetProperty(ref _regionName, value); }
        public string Model { get => _model; set => SetProperty(ref _model, value); }

        public bool IsOverClockingChecked { get => isOverClockingChecked; set { isOverClockingChecked = value; RaisePropertyChanged(); } }
        public bool IsMemoryPageEnable { get => _isMemoryPageEnable; set => SetProperty(ref _isMemoryPageEnable, value); }
        public bool IsLEDChecked { get => _isLEDChecked; set => SetProperty(ref _isLEDChecked, value); }
        public bool IsMemoryChecked { get => isMemoryChecked; set { isMemoryChecked = value; RaisePropertyChanged(); } }
        public bool IsMonitoringChecked { get => isMonitoringChecked; set { isMonitoringChecked = value; RaisePropertyChanged(); } }
        public bool IsSystemChecked { get => isSystemChecked; set { isSystemChecked = value; RaisePropertyChanged(); } }
        public bool? IsProfile1Checked { get => isProfile1Checked; set => SetProperty(ref isProfile1Checked, value); }
        public bool? IsProfile2Checked { get => isProfile2Checked; set => SetProperty(ref isProfile2Checked, value); }
        public bool? IsProfile3Checked { get => isProfile3Checked; set => SetProperty(ref isProfile3Checked, value); }
        public bool? IsProfile4Checked { get => isProfile4Checked; set => SetProperty(ref isProfile4Checked, value); }
        public bool? IsProfile5Checked { get => isProfile5Checked; set => SetProperty(ref isProfile5Checked, value); }
        public bool? IsProfile6Checked { get => isProfile6Checked; set => SetProperty(ref isProfile6Checked, value); }
        public bool? IsProfile7Checked { get => isProfile7Checked; set => SetProperty(ref isProfile7Checked, value); }
        public bool? IsProfile8Checked { get => isProfile8Checked; set => SetProperty(ref isProfile8Checked, value); }
        public bool? IsProfile9Checked { get => isProfile9Checked; set => SetProperty(ref isProfile9Checked, value); }

        public bool IsKeyVisible { get => _isKeyVisible; set => SetProperty(ref _isKeyVisible, value); }
        public bool IsInitialized { get => _isInitialized; set => SetProperty(ref _isInitialized, value); }

        public bool IsCpuExpanded { get => _isCpuExpanded; set => SetProperty(ref _isCpuExpanded, value); }
        /// <summary>
        /// Expanding either section calls updateInformations at once, which also restarts the
        /// timer; collapsing both stops the timer on the next refresh.
        /// </summary>
        public bool IsClockExpanded { get => _isClockExpanded; set { SetProperty(ref _isClockExpanded, value); if (_isClockExpanded) updateInformations(); } }
        public bool IsMemoryExpanded { get => _isMemoryExpanded; set { SetProperty(ref _isMemoryExpanded, value); if (_isMemoryExpanded) updateInformations(); } }
        #endregion

        #region Comamnds
        /// <summary>
        /// setup command
        /// </summary>
        public DelegateCommand SetupCommand { get; private set; }
        /// <summary>
        /// Every profile hot key is marked unregistered before the setup dialog opens, and nothing
        /// in this method turns them back on when the dialog closes.
        /// </summary>
        private void Setup()
        {
            foreach(var hotKey in _profileHotKeys.Keys)
            {
                hotKey.IsRegister = false;
            }
            IDialogParameters parameters = new DialogParameters();
            _dialogService?.ShowDialog("X570Setup", parameters, (r) => { });
        }
        /// <summary>
        /// navigate menu command
        /// </summary>
        public DelegateCommand<string> NavigateCommand { get; private set; }
        /// <summary>
        /// A null path is ignored. Any other path updates the menu flags and then requests
        /// navigation with the shared region views and this board's hardware ID as parameters.
        /// </summary>
        private void Navigate(string navigatePath)
        {
            if (navigatePath == null) return;

            updateMenu(navigatePath);

            NavigationParameters parmeters = new NavigationParameters();
            parmeters.Add("MainRegion", _mainRegionViews);
            parmeters.Add("Hardware ID", _hardwareId);
            // The LED page is chosen per mainboard model, so it resolves to "X570LEDfor" plus the
            // model name; every other path becomes "X570" plus the path, for example "Memory"
            // giving "X570Memory".
            if (navigatePath == "LED")
            {
                _regionManager.RequestNavigate(RegionName, "X570LEDfor" + _eLeetX.Mainboard.MainboardModel, parmeters);
            }
            else
            {
                _regionManager.RequestNavigate(RegionName, "X570" + navigatePath, parmeters);
            }
        }
        /// <summary>
        /// At most one flag ends up true. A path with no matching flag clears them all but is still
        /// stored as the last navigation.
        /// </summary>
        private void updateMenu(string navigatePath)
        {
            IsOverClockingChecked = (navigatePath == "OverClocking");
            IsMemoryChecked = (navigatePath == "Memory");
            IsMonitoringChecked = (navigatePath == "Monitoring");
            IsSystemChecked = (navigatePath == "SystemInfo");
            IsLEDChecked = (navigatePath == "LED");

            _lastNavigation = navigatePath;
        }
        /// <summary>
        /// delete profile command
        /// </summary>
        public DelegateCommand<string> DeleteProfileCommand { get; private set; }
        /// <summary>
        /// Text that does not parse as a byte is ignored. A parsed index outside 1 to 9 is still
        /// passed to DeleteProfile but changes no button.
        /// </summary>
        private void deleteProfile(string s)
        {
            if (byte.TryParse(s, out byte index))
            {
                _profile.DeleteProfile(index);
                ClearProfileButton(index);

                // Deleting the selected slot leaves nothing to load, so Load is disabled; Save
                // stays enabled so the slot can be written again.
                if (_profileIndex == index) LoadCommand.IsActive = false;
            }
        }

        /// <summary>
        /// select profile command
        /// </summary>
        public DelegateCommand<string> SelectProfileCommand { get; private set; }
        /// <summary>
        /// Load is enabled only when the chosen slot holds data, while Save is enabled for any
        /// slot. For example, selecting empty slot 4 gives Load off and Save on.
        /// </summary>
        private void SelectProfile(string s)
        {
            if(byte.TryParse(s,out byte index))
            {
                _profileIndex = index;
                updateProfile(index);
                LoadCommand.IsActive = _profile.IsProfileData(index);
                SaveCommand.IsActive = true;
            }
        }
        /// <summary>
        /// Recomputes all nine flags from the chosen index and the stored data. For example, with
        /// index 3 and data only in slot 1, slot 1 becomes false, slot 3 true and the rest null.
        /// Index 0 marks no slot true.
        /// </summary>
        private void updateProfile(byte index)
        {
            if (index == 1)
            {
                IsProfile1Checked = true;
            }
            else
            {
                if (_profile.IsProfileData(1))
                {
                    IsProfile1Checked = false;
                }
                else
                {
                    IsProfile1Checked = null;
                }
            }

            if (index == 2)
            {
                IsProfile2Checked = true;
            }
            else
            {
                if (_profile.IsProfileData(2))
                {
                    IsProfile2Checked = false;
                }
                else
                {
                    IsProfile2Checked = null;
                }
            }

            if (index == 3)
            {
                IsProfile3Checked = true;
            }
            else
            {
                if (_profile.IsProfileData(3))
                {
                    IsProfile3Checked = false;
                }
                else
                {
                    IsProfile3Checked = null;
                }
            }

            if (index == 4)
            {
                IsProfile4Checked = true;
            }
            else
            {
                if (_profile.IsProfileData(4))
                {
                    IsProfile4Checked = false;
                }
                else
                {
                    IsProfile4Checked = null;
                }
            }

            if (index == 5)
            {
                IsProfile5Checked = true;
            }
            else
            {
                if (_profile.IsProfileData(5))
                {
                    IsProfile5Checked = false;
                }
                else
                {
                    IsProfile5Checked = null;
                }
            }

            if (index == 6)
            {
                IsProfile6Checked = true;
            }
            else
            {
                if (_profile.IsProfileData(6))
                {
                    IsProfile6Checked = false;
                }
                else
                {
                    IsProfile6Checked = null;
                }
            }

            if (index == 7)
            {
                IsProfile7Checked = true;
            }
            else
            {
                if (_profile.IsProfileData(7))
                {
                    IsProfile7Checked = false;
                }
                else
                {
                    IsProfile7Checked = null;
                }
            }

            if (index == 8)
            {
                IsProfile8Checked = true;
            }
            else
            {
                if (_profile.IsProfileData(8))
                {
                    IsProfile8Checked = false;
                }
                else
                {
                    IsProfile8Checked = null;
                }
            }

            if (index == 9)
            {
                IsProfile9Checked = true;
            }
            else
            {
                if (_profile.IsProfileData(9))
                {
                    IsProfile9Checked = false;
                }
                else
                {
                    IsProfile9Checked = null;
                }
            }
        }
        /// <summary>
        /// Marks one slot empty without touching the others; indexes outside 1 to 9 fall through
        /// the switch with no effect.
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
        /// <summary>
        /// load command
        /// </summary>
        public DelegateCommand LoadCommand { get; private set; }
        private void Load()
        {
            // Re-checks for data because the hot-key path calls this method directly without
            // looking at the command's active state.
            if (_profile.IsProfileData(_profileIndex)) 
            {
                _profile.LoadProfile(_profileIndex);
                // Other modules learn which slot was applied through ProfileNLoaded, which carries
                // the slot index.
                _eventAggregator.GetEvent<ELeetX.Core.Events.ProfileNLoaded>()?.Publish(_profileIndex);
            }
        }
        /// <summary>
        /// save command
        /// </summary>
        public DelegateCommand SaveCommand { get; private set; }
        private void Save()
        {
            _profile.SaveProfile(_profileIndex);
            // The slot now holds data, so loading it becomes possible straight away.
            LoadCommand.IsActive = true;

        }
        /// <summary>
        /// on profile index changed event
        /// </summary>
        /// <param name="args"></param>
        private void OnProfileIndexChanged(ProfileIndexChangedArgs args)
        {
            // Events for other boards' hardware IDs are ignored, so only this page's buttons
            // change.
            if (args.HardwareId == _hardwareId)
            {
                updateProfile(args.ProfileIndex);
            }
        }
        #endregion

        #region Setup informations
        public ObservableCollection<InfoItemVM> CpuItems { get; set; }
        public ObservableCollection<InfoItemVM> ClockItems { get; set; }
        public ObservableCollection<InfoItemVM> MemoryItems { get; set; }

        /// <summary>
        /// 初始化各項訊息
        /// </summary>
        private void initialInformations()
        {
            // If the control singleton is not initialized, this returns before any hardware field
            // is set. With _cpu left null, every later refresh returns early and no timer is
            // created.
            _eLeetX = ELeetXCtrl.Instance;
            if (!_eLeetX.IsInitialized) 
                return;

            _mainboard = _eLeetX.Mainboard;
            _cpu = _eLeetX.CPU;
            _memory = _eLeetX.Memory;
            _smbios = SMBIOS.Instance;
            // The board model comes from SMBIOS and is set before the CPU check, so it shows even
            // when no CPU interface is available.
            Model = _smbios.Board.ProductName;

            if (_cpu == null) return;

            // Monitor values are refreshed before the item lists are built, so their first texts
            // come from current readings.
            _cpu?.UpdateMonitor();
            initialCpuInfo();
            initialClockInfo();
            initialMemoryInfo();

            // The timer exists only when a CPU interface is present; the methods that touch it
            // later rely on that.
            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromMilliseconds(1000);
            _timer.Tick += timerTick;
            _timer.Start();
        }
        /// <summary>
        /// 更新訊息
        /// </summary>
        private void updateInformations()
        {
            if (_cpu == null || _memory == null) return;

            // Nothing visible needs refreshing, so the timer is stopped until a section is
            // expanded again.
            if(!IsClockExpanded && !IsMemoryExpanded)
            {
                _timer.Stop();
                return;
            }
            if(!_timer.IsEnabled) _timer.Start();

            _cpu?.UpdateMonitor();

            if (IsClockExpanded) updateClock();
            if (IsMemoryExpanded) updateMemory();
        }
        /// <summary>
        /// 初始化系統資訊
        /// </summary>

        private void initialCpuInfo()
        {
            // The brand string is read from the first entry of CPUIDs.
            if (_cpu == null) return;

            CpuItems = new ObservableCollection<InfoItemVM>();

            string spec;
            spec = _cpu.CPUIDs[0][0].BrandString;
            // When the read of model-specific register 0xCE succeeds and the masked bit is set, "
            // (ES)" is appended to the spec text; if the read fails, the brand string is shown as
            // it is.
            if (MyNetLibrary.WinRing0.Ring0.Rdmsr(0xCE, out uint eax, out _))
            {
                eax &= 0x8000000;
                if (eax > 0) spec += " (ES)";
            }
            CpuItems.Add(new InfoItemVM("Spec.", spec));

            string cores = $"{_cpu.CoreCount} ({_cpu.ThreadCount} Threads)";
            CpuItems.Add(new InfoItemVM("Cores", cores));

            // Max TDP and TjMax rows are added only for positive values, so the CPU list can hold
            // two, three or four rows.
            if(_cpu.MaxTDP >0) CpuItems.Add(new InfoItemVM("Max TDP", _cpu.MaxTDP.ToString()+" W"));
            
            if (_cpu.TjMax > 0) CpuItems.Add(new InfoItemVM("TjMax", _cpu.TjMax.ToString() + " °C"));

            RaisePropertyChanged("CpuItems");
        }
        /// <summary>
        /// 初始化頻率訊息，根據CPU核心數決定是否加入量測項目
        /// </summary>
        private void initialClockInfo()
        {
            if (_cpu == null) return;

            // Layout fixed here and relied on by updateClock: index 0 is the multiplier, index 1
            // is BCLK, and core rows start at index 2.
            ClockItems = new ObservableCollection<InfoItemVM>();

            ClockItems.Add(new InfoItemVM("Multiplier", ""));
            ClockItems.Add(new InfoItemVM("BCLK", ""));
            string name;
            // Core numbers are zero-padded to two digits only above ten cores. With 12 cores, core
            // 3 reads "Core #03"; with exactly 10 cores, no padding is used.
            string str = _cpu.CoreCount > 10 ? "00" : "";
            for (int i = 0; i < _cpu.CoreCount; i++)
            {
                name = "Core #" + i.ToString(str);
                ClockItems.Add(new InfoItemVM(name, ""));
            }

            _coreRatioMin = _cpu.CoreRatioRange[0];

            // Fills the empty texts right away so the rows are not blank until the first timer
            // tick.
            updateClock();
        }

        private void updateClock()
        {
            updateMultiplierInfo(0);
            updateBclkInfo(1);
            updateCoreInfo(2);
            RaisePropertyChanged("ClockItems");
        }

        /// <summary>
        /// Multipliers[0] is held in hundredths. For example, 3650 is shown as "x36.50". Returns
        /// whether the text changed, and the text is rewritten only on a change.
        /// </summary>
        private bool updateMultiplierInfo(int index)
        {
            bool needToUpdate = false;
            if (_multiplier != _cpu.Multipliers[0])
            {
                _multiplier = _cpu.Multipliers[0];
                needToUpdate = true;
            }
            if (needToUpdate)
            {
                float multiplier = _multiplier / 100f;
                ClockItems[index].Info = $"x{multiplier.ToString("0.00")}";
            }
            return needToUpdate;
        }
        private bool updateBclkInfo(int index)
        {
            // Same change-only rule as the multiplier. For example, a bus clock of 100 is shown as
            // "100.00 MHz".
            if (_bclk != _cpu.BusClock)
            {
                _bclk = _cpu.BusClock;
                ClockItems[index].Info = _bclk.ToString("0.00") + " MHz";
                return true;
            }
            return false;
        }
        /// <summary>
        /// Rewrites every core row on each call, starting at the given offset, and always reports
        /// an update.
        /// </summary>
        private bool updateCoreInfo(int index)
        {
            for(int i = 0; i < _cpu.CoreCount; i++)
            {
                ClockItems[i + index].Info = getCoreInfo(i);
            }
            return true;
        }

        /// <summary>
        /// The voltage and temperature come from ReadVcoreVoltage and ReadVcoreTemperature, called
        /// again for each core line; only the clock is indexed per core. The voltage reading is
        /// divided by 1000, so 1250 is shown as "1.250".
        /// </summary>
        private string getCoreInfo(int index)
        {
            float vcore = _cpu.ReadVcoreVoltage() / 1000f;
            // Fixed field widths right-align the clock to 7 characters, the voltage to 5 and the
            // temperature to 2, keeping the columns lined up.
            string info = string.Format("{0,7} MHz , {1,5} V , {2,2} °C",
                _cpu.CoreClocks[index].ToString("0.00"),
                vcore.ToString("0.000"),
                _cpu.ReadVcoreTemperature());

            return info;
        }

        private void initialMemoryInfo()
        {
            if (_memory == null || _cpu == null) return;

            MemoryItems = new ObservableCollection<InfoItemVM>();

            //Frequency
            if (_memory.GetProperty(PropertyName.MemoryFrequency, out uint value))
            {
                // Only the frequency row is created with empty text; updateMemory fills it in at
                // the end of this method.
                InfoItemVM item = new InfoItemVM("DRAM Frequency", "");
                MemoryItems.Add(item);
                _memMonitors.Add(item);
            }

            //Size
            MemoryItems.Add(new InfoItemVM("Size", Utility.ShowSize(_smbios.MemorySize)));

            //Multiplier
            if (_memory.GetProperty(PropertyName.MemoryMultiplier, out value))
            {
                // The ratio is shown as "1: " followed by the raw value read for the memory
                // multiplier.
                MemoryItems.Add(new InfoItemVM("FSB:DRAM", "1: " + value.ToString()));
            }
            //Timings
            if (_memory.GetProperty(PropertyName.FirstChannelNumber, out value))
            {
                // The first channel number doubles as the channel used for every timing read, both
                // here and in getMemInfo.
                _firstChannelNumber = value;
                List<PropertyName> names = _memory.GetTimingPropertyNames();
                for (int i = 0; i < names.Count; i++)
                {
                    switch (names[i])
                    {
                        // Only these timings are shown, in the order GetTimingPropertyNames
                        // returns them, and only when reading them succeeds.
                        case PropertyName.tCL:
                        case PropertyName.tRCD_RD:
                        case PropertyName.tRCD_WR:
                        case PropertyName.tRP:
                        case PropertyName.tRAS:
                        case PropertyName.tCMD:
                            // The row title comes from GetTimingProperty. updateMemory matches
                            // rows by that title, so only rows whose title equals one of its case
                            // labels are refreshed.
                            if (_memory.GetTimingProperty(value, names[i], out string name, out string info))
                            {
                                InfoItemVM item = new InfoItemVM(name, info);
                                _memMonitors.Add(item);
                                MemoryItems.Add(item);
                            }
                            break;
                    }
                }
            }

            updateMemory();
        }

        private void updateMemory()
        {
            foreach (InfoItemVM item in _memMonitors)
            {
                switch (item.Name)
                {
                    case "DRAM Frequency":
                        _memory.GetProperty(PropertyName.MemoryFrequency, out uint value);
                        // The reported frequency is halved before display. For example, 3200 is
                        // shown as "1600.00 MHz".
                        float clock = (float)value / 2f;
                        item.Info = getClockInfo(clock);
                        break;
                    case "tCL":
                        item.Info = getMemInfo(PropertyName.tCL);
                        break;
                    case "tRCD_RD":
                        item.Info = getMemInfo(PropertyName.tRCD_RD);
                        break;
                    case "tRCD_WR":
                        item.Info = getMemInfo(PropertyName.tRCD_WR);
                        break;
                    case "tRP":
                        item.Info = getMemInfo(PropertyName.tRP);
                        break;
                    case "tRAS":
                        item.Info = getMemInfo(PropertyName.tRAS);
                        break;
                }
            }
            RaisePropertyChanged("MemoryItems");
        }

        private string getMemInfo(PropertyName  name)
        {
            // An empty string is returned when the read fails, which clears the row's text.
            if(_memory.GetTimingProperty(_firstChannelNumber,name, out string title, out string info))
            {
                return info;
            }
            return "";
        }

        private string getClockInfo(float value)
        {
            return value.ToString("0.00") + " MHz";
        }
        #endregion
        #region LED相關
        /// <summary>
        /// 初始化LED訊息
        /// </summary>
        private async Task initialLEDAsync()
        {
            _ledCtrl = _eLeetX.LEDCtrl;
            // OnInitialize runs on a thread-pool task so the constructor's thread is not held
            // while the LED controller starts.
            await Task.Run(() =>
            {
                _ledCtrl?.OnInitialize();
            });
            // The LED page flag and its change handler are set only when a controller exists;
            // without one, the page flag stays false.
            if (_ledCtrl != null)
            {
                IsLEDPageEnable = AppProperties.IsLEDControlOn;
                _ledCtrl.LEDPageEnable += onLEDPageEnable;
            }
        }

        public bool IsLEDPageEnable { get => _isLEDPageEnable; set => SetProperty(ref _isLEDPageEnable, value); }

        /// <summary>
        /// LED是否啟用改變事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="isEnable"></param>
        private void onLEDPageEnable(object sender, bool isEnable)
        {
            // When the LED page is disabled while it is showing, the view falls back to the system
            // info page. The navigation goes through the application dispatcher so the region
            // change runs on the UI thread.
            IsLEDPageEnable = isEnable;
            if (IsLEDChecked && !isEnable)
            {
                Application.Current.Dispatcher.Invoke(() => { Navigate("SystemInfo"); });
            }
        }

        #endregion

        private void timerTick(object sender, EventArgs e)
        {
            updateInformations();
        }
        #region profiles相關
        public ObservableCollection<bool> IsProfileDatas { get; set; }
        private void initialProfiles()
        {
            _profile = ELeetXProfile.Instance;
            updateProfile((byte)_profileIndex);
        }
        #endregion

        /// <summary>
        /// Slot 0 is reserved for power transitions: it is saved on suspend, then reloaded and
        /// announced on resume. Other power modes are ignored.
        /// </summary>
        private void onPowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            ELeetXProfile profile = ELeetXProfile.Instance;

            switch (e.Mode)
            {
                case PowerModes.Resume:
                    profile.LoadProfile(0);
                    _eventAggregator.GetEvent<ELeetX.Core.Events.ProfileNLoaded>()?.Publish(0);
                    break;
                case PowerModes.Suspend:
                    profile.SaveProfile(0);
                    break;
            }
        }

        /// <summary>
        /// Readings pause while the window is dragged. Ending the drag refreshes at once and
        /// restarts the timer if a section is expanded.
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
        #region HotKeys
        /// <summary>
        /// Without a hot-key controller, both the profile action and _profileHotKeys stay unset.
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
        /// The hot key's mapped slot is selected and applied in one step. Keys missing from the map
        /// are ignored, and nothing is loaded when the slot is empty.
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
        /// Stops polling and closes the hardware Computer before disposing each profile hot key;
        /// the hot-key loop is skipped when no map was set.
        /// </summary>
        private void onWindowClose()
        {
            _timer?.Stop();
            _eLeetX.Computer?.Close();

            if(_profileHotKeys != null)
            {
                foreach (var key in _profileHotKeys.Keys)
                {
                    key.Dispose();
                }
            }
        }

        public MainViewModel(IEventAggregator ea,IRegionManager regionManager, IApplicationCommands applicationCommands, IDialogService dialogService, IHotkeysCtrl hotkeysCtrl)
        {
            new FirmwareUpdate();
            _eventAggregator = ea;
            // These subscriptions let other views change the profile selection, pause polling
            // during drags and release resources when the window closes.
            _eventAggregator?.GetEvent<ProfileIndexChanged>()?.Subscribe(OnProfileIndexChanged);
            _eventAggregator?.GetEvent<ELeetX.Core.Events.SelectProfile>()?.Subscribe(SelectProfile);
            _eventAggregator?.GetEvent<ELeetX.Core.Events.WindowDragMove>()?.Subscribe(onWindowDragMove);
            _eventAggregator?.GetEvent<ELeetX.Core.Events.WindowsClosing>()?.Subscribe(onWindowClose);

            _regionManager = regionManager;
            _dialogService = dialogService;
            _hotkeysCtrl = hotkeysCtrl;
            _applicationCommands = applicationCommands;

            IsOverClockingChecked = true;
            SetupCommand = new DelegateCommand(Setup);
            NavigateCommand = new DelegateCommand<string>(Navigate);
            SelectProfileCommand = new DelegateCommand<string>(SelectProfile);
            DeleteProfileCommand = new DelegateCommand<string>(deleteProfile);
            LoadCommand = new DelegateCommand(Load);
            SaveCommand = new DelegateCommand(Save);

            IsClockExpanded = false;
            IsMemoryChecked = false;

            // SystemEvents is a static event source, so this handler stays attached for as long as
            // the instance is alive.
            SystemEvents.PowerModeChanged += onPowerModeChanged;

            // Order matters: profiles must exist before the buttons are drawn, and
            // initialInformations must set _eLeetX before initialLEDAsync reads its LED
            // controller.
            initialProfiles();
            initialHotKeys();
            initialInformations();
            initialLEDAsync().Await(null, null);
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // The same instance is reused only for navigation that carries this instance's
            // hardware ID.
            return (navigationContext.Parameters["Hardware ID"] as string) == _hardwareId;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            _mainRegionViews?.Notify(navigationContext);

            _timer?.Stop();
            // Command states are saved and then cleared before unregistering, so the shared Load
            // and Save commands do not act on this page while it is hidden.
            _isLoadActive = LoadCommand.IsActive;
            _isSaveActive = SaveCommand.IsActive;

            LoadCommand.IsActive = false;
            SaveCommand.IsActive = false;

            _applicationCommands.LoadCommand.UnregisterCommand(LoadCommand);
            _applicationCommands.SaveCommand.UnregisterCommand(SaveCommand);
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The setup in this block runs only when the hardware ID changes. Setting the expanded
            // flags starts the first refresh through their setters.
            if (navigationContext.Parameters.ContainsKey("Hardware ID")
                && (_hardwareId != navigationContext.Parameters["Hardware ID"] as string))
            {
                _hardwareId = navigationContext.Parameters["Hardware ID"] as string;
                RegionName = "MainRegion" + _hardwareId;

                IsCpuExpanded = true;
                IsClockExpanded = true;
                IsMemoryExpanded = true;

                IsInitialized = true;
            }

            // Re-registers with the shared commands and restores the saved active states,
            // reversing OnNavigatedFrom.
            _applicationCommands.LoadCommand.RegisterCommand(LoadCommand);
            _applicationCommands.SaveCommand.RegisterCommand(SaveCommand);

            LoadCommand.IsActive = _isLoadActive;
            SaveCommand.IsActive = _isSaveActive;

            Navigate(_lastNavigation);
            // The refresh is skipped when no timer was created, which happens when initialization
            // found no CPU interface.
            if (_timer != null)
            {
                updateInformations();
            }
        }
    }
}
