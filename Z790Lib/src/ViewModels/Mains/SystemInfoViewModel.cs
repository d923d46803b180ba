/*
 * Builds three lists of label and value rows describing the mainboard, CPU and memory, for display
 * in a navigable view. Sources are the SMBIOS singleton, the CPU and memory controls of the
 * hardware controller singleton, and raw PCI configuration reads. Mainboard and CPU rows are fixed
 * at construction. Memory timing rows are refreshed every second by a DispatcherTimer. The timer
 * stops on navigate-from and on window closing, and restarts on navigate-to. If the controller is
 * not initialized, all three collections stay null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using ELeetX.Core.Enums;
using MyNetLibrary.WinRing0;
using MyNetLibrary;
using Z790Lib.Hardware.CPU;
using Z790Lib.Interfaces;
using Z790Lib.Models;

namespace Z790Lib.ViewModels.Mains
{
    class SystemInfoViewModel : BindableBase, INavigationAware
    {
        #region Members
        private string _hardwareId;
        RegionView _mainRegionViews;
        ICpuHybridControl _cpu;
        IMemory _memory;
        private ELeetXCtrl _eLeetX = ELeetXCtrl.Instance;
        SMBIOS _smbios = SMBIOS.Instance;
        #endregion

        public ObservableCollection<InfoItemVM> MainboardItems { get; set; }
        public ObservableCollection<InfoItemVM> CpuItems { get; set; }
        public ObservableCollection<InfoItemVM> MemoryItems { get; set; }

        public SystemInfoViewModel(IEventAggregator ea)
        {
            if (ea != null)
            {
                ea.GetEvent<ELeetX.Core.Events.WindowsClosing>()?.Subscribe(onWindowsClosing);
            }

            // Runs before the timer is created; if it returned early, MemoryItems is null and each
            // tick's monitorsUpdate returns at once.
            initialInformation();

            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromMilliseconds(1000);
            _timer.Tick += timerTick;
            _timer.Start();
        }

        private void initialInformation()
        {
            if (!_eLeetX.IsInitialized) { return; }

            _cpu = _eLeetX.CpuControl;
            _memory = _eLeetX.MemoryControl;

            initialMainboard();
            initialCPU();
            initialMemory();
        }

        private void initialMainboard()
        {
            MainboardItems = new ObservableCollection<InfoItemVM>();
            MainboardItems.Add(new InfoItemVM(PropertyNameEnum.Manufacturer, _smbios.Board.ManufacturerName));
            MainboardItems.Add(new InfoItemVM(PropertyNameEnum.Model, _smbios.Board.ProductName + " (" + _smbios.Board.Version + ")"));

            // The Chipset row reads bus 0, device 0, function 0 and swaps its device name for the
            // CPU code name; the Southbridge row reads bus 0, device 31, function 0.
            MainboardItems.Add(new InfoItemVM(PropertyNameEnum.Chipset, getPciInfo(Ring0.GetPciAddress(0, 0, 0), true)));
            MainboardItems.Add(new InfoItemVM(PropertyNameEnum.Southbridge, getPciInfo(Ring0.GetPciAddress(0, 31, 0))));

            MainboardItems.Add(new InfoItemVM(PropertyNameEnum.BIOSVendor, _smbios.BIOS.Vendor));
            MainboardItems.Add(new InfoItemVM(PropertyNameEnum.BIOSVersion, _smbios.BIOS.Version));
            MainboardItems.Add(new InfoItemVM(PropertyNameEnum.BIOSDate, _smbios.BIOS.Date));

            byte talk, max, linkSpeed;
            if (getGraphicLinkWidth(out talk, out max, out linkSpeed))
            {
                // A speed value above 1 is appended, for example 4 gives "PCI-Express 4.0"; 0 or 1
                // leaves just "PCI-Express ".
                string graphic = "PCI-Express " + ((linkSpeed > 1) ? linkSpeed.ToString("0.0") : "");
                MainboardItems.Add(new InfoItemVM(PropertyNameEnum.Graphic, graphic));
                // A width of zero, as when no PCIe capability was read, leaves out that row.
                if (talk != 0) { MainboardItems.Add(new InfoItemVM(PropertyNameEnum.LinkTalk, "x" + talk.ToString())); }
                if (max != 0) { MainboardItems.Add(new InfoItemVM(PropertyNameEnum.LinkMax, "x" + max.ToString())); }
            }
            RaisePropertyChanged("MainboardItems");
        }

        /// <summary>
        /// Reads vendor ID at offset 0x00, device ID at 0x02 and revision at 0x08 of the standard
        /// configuration header. A failed read leaves its part empty. Revision 1 gives "(Rev. 01)".
        /// </summary>
        private string getPciInfo(uint address, bool isChipset = false)
        {
            string nameStr = "";
            string vendorStr = "";
            string deviceStr = "";
            string revStr = "";

            ushort vendorID;
            if (Ring0.ReadPciConfigWord(address, 0x00, out vendorID)) { vendorStr = getVendorName(vendorID); }

            ushort deviceID;
            if (Ring0.ReadPciConfigWord(address, 0x02, out deviceID)) { deviceStr = getDeviceName(vendorID, deviceID); }

            byte revision;
            if (Ring0.ReadPciConfigByte(address, 0x08, out revision)) { revStr = revision.ToString("X02"); }

            nameStr = vendorStr + " " + deviceStr + " (Rev. " + revStr + ")";
            if (isChipset)
            {
                nameStr = vendorStr + " " + getCodeName(_cpu.CodeName) + " (Rev. " + revStr + ")";
            }

            return nameStr;
        }

        private string getVendorName(ushort vendorID)
        {
            // One vendor ID is recognized; any other gives an empty name.
            switch (vendorID)
            {
                case 0x8086: return "Intel";
            }

            return "";
        }

        private string getDeviceName(ushort vendorID, ushort deviceID)
        {
            // Device names are known only for the recognized vendor; unknown IDs give an empty
            // string. The bracketed numbers are the IDs in decimal.
            switch (vendorID)
            {
                case 0x8086:
                    switch (deviceID)
                    {
                        case 0xA700: //Raptor Lake [42752]
                        case 0xA703: //Raptor Lake [42755]
                            return "Raptor Lake";

                        case 0x4648: //Alder Lake [17992]  
                        case 0x4660: //Alder Lake [18016]
                        case 0x4668: //Alder Lake [18024]
                            return "Alder Lake";


                        case 0x7A04: //Z790 [31236]
                            return "Z790";


                        case 0x7A84: //Z690 [31364]
                            return "Z690";


                        case 0x191F: //Skylake [6431]
                            return "Skylake";


                        case 0x2020: return "Skylake-X";


                        case 0x9B33: //Comet Lake [39731]
                        case 0x9B53: //Comet Lake [39763]
                            return "Comet Lake";


                        case 0x4C43: //Rocket Lake [19523]
                        case 0x4C53: //Rocket Lake [19539]
                            return "Rocket Lake";


                        case 0x4385: return "Z590"; //[17285]
                        case 0x0685: return "Z490"; //[1669]


                        case 0xA1C2: return "C622"; //[41410]
                    }
                    break;
            }

            return "";
        }

        /// <summary>
        /// Scans buses 0 to 255 in order and stops at the first display controller found.
        /// </summary>
        private bool getGraphicLinkWidth(out byte talk, out byte max, out byte linkSpeed)
        {
            talk = max = linkSpeed = 0;

            for (int bus = 0x00; bus <= 0xff; bus++)
            {
                if (findDisplay((byte)bus, out talk, out max, out linkSpeed)) { return true; }
            }

            return false;
        }

        /// <summary>
        /// Walks all 32 devices and 8 functions on the bus and descends into bridges, returning on
        /// the first display controller.
        /// </summary>
        private bool findDisplay(byte bus, out byte talk, out byte max, out byte linkSpeed)
        {
            talk = max = linkSpeed = 0;

            uint address;

            for (byte device = 0; device < 32; device++)
            {
                for (byte func = 0; func < 8; func++)
                {
                    address = Ring0.GetPciAddress(bus, device, func);
                    uint deviceClass;

                    //Get PCI Device's Class Code and Sub Class Code or Only Class Code.
                    if (Ring0.ReadPciConfigDword(address, 0x08, out deviceClass))
                    {
                        // The dword at 0x08 holds the revision in its low byte, so shifting by 8
                        // leaves base class, subclass and programming interface; base class 0x03
                        // is a display controller.
                        deviceClass >>= 8;

                        //Display Controller
                        if ((deviceClass & 0x00FF0000) == 0x00030000)
                        {
                            byte PCIeCap;
                            ushort capData;
                            uint linkCap;
                            ushort linkStat;

                            //Get First Capability Pointer.
                            if (Ring0.ReadPciConfigByte(address, 0x34, out PCIeCap))
                            {
                                byte capID = 0;
                                // Each capability entry is a word with the ID in its low byte and
                                // the next offset in its high byte. The walk stops at ID 0x10 or a
                                // zero next pointer. PCIeCap keeps the offset of the last entry
                                // visited.
                                byte nextPtr = PCIeCap;

                                //Find PCI Express Capability.
                                do
                                {
                                    // A failed read ends the walk, and capID keeps the last value
                                    // read.
                                    if (!Ring0.ReadPciConfigWord(address, nextPtr, out capData)) { break; }
                                    capID = (byte)capData;
                                    PCIeCap = nextPtr;
                                    nextPtr = (byte)(capData >> 8);
                                } while (capID != 0x10 && nextPtr != 0x00);

                                //If Capability ID is correct.
                                if (capID == 0x10 && 
                                    Ring0.ReadPciConfigDword(address, PCIeCap + 0x0Cu, out linkCap) && 
                                    Ring0.ReadPciConfigDword(address, PCIeCap + 0x2Cu, out uint linkCap2) && 
                                    Ring0.ReadPciConfigWord(address, PCIeCap + 0x12u, out linkStat)&&
                                    Ring0.ReadPciConfigWord(address, PCIeCap + 0x32u, out ushort linkStat2)) 
                                {
                                    // Link Status at capability offset 0x12; for example 0x1043
                                    // shifted by 4 and masked with 0x3F gives width 4. All four
                                    // reads above must succeed to get here.
                                    talk = (byte)((linkStat >> 4) & 0x3F);      //[9:4] negotiated link width
                                    max = (byte)((linkCap >> 4) & 0x3F);        //[9:4] maximum link width
                                    // The low nibble of Link Capabilities at offset 0x0C, for
                                    // example 4, is shown as "4.0".
                                    linkSpeed = (byte)((linkCap) & 0x0F);       //[3:0] maximum link speed
                                    return true;
                                }
                            }

                            // A display controller ends the search even without a PCIe capability;
                            // widths and speed then stay zero.
                            return true;
                        }

                        //PCI-to-PCI bridge Device Class
                        if (deviceClass == (uint)0x00060400 || deviceClass == (uint)0x00060401)
                        {
                            // Class 0x0604 is a PCI-to-PCI bridge; its secondary bus number is at
                            // offset 0x19.
                            byte secondaryBus;

                            //Get PCI-PCI bridge Second's Bus number.
                            if (Ring0.ReadPciConfigByte(address, 0x19, out secondaryBus))
                            {
                                //If Find Display, on a bus beyond this one (0 is a bridge not set up).
                                if (secondaryBus > bus && findDisplay(secondaryBus, out talk, out max, out linkSpeed))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        private void initialCPU()
        {
            CpuItems = new ObservableCollection<InfoItemVM>();
            // The first entry of CPUIDs supplies the processor name and the ID fields below.
            CpuItems.Add(new InfoItemVM(PropertyNameEnum.ProcessorName, _cpu.CPUIDs[0][0].Name));

            string codeName = getCodeName(_cpu.CodeName);
            // An unknown code name gives an empty string, and the row is left out.
            if (codeName != "") { CpuItems.Add(new InfoItemVM(PropertyNameEnum.CodeName, codeName)); }

            CpuItems.Add(new InfoItemVM(PropertyNameEnum.Package, _cpu.Package));
            CpuItems.Add(new InfoItemVM(PropertyNameEnum.Technology, _cpu.Technology.ToString() + " nm"));

            CPUID cpuid = _cpu.CPUIDs[0][0];
            // Fields are shown in hex without padding, for example a model of 0xB7 gives "B7".
            CpuItems.Add(new InfoItemVM(PropertyNameEnum.CPUFamily, cpuid.Family.ToString("X")));
            CpuItems.Add(new InfoItemVM(PropertyNameEnum.Model, cpuid.Model.ToString("X")));
            CpuItems.Add(new InfoItemVM(PropertyNameEnum.Stepping, cpuid.Stepping.ToString("X")));
            CpuItems.Add(new InfoItemVM(PropertyNameEnum.ExtFamily, cpuid.ExtFamily.ToString("X")));
            CpuItems.Add(new InfoItemVM(PropertyNameEnum.ExtModel, cpuid.ExtModel.ToString("X")));
            CpuItems.Add(new InfoItemVM(PropertyNameEnum.Revision, _cpu.Revision));

            CpuItems.Add(new InfoItemVM(PropertyNameEnum.Instructions, _cpu.Instructions));
            CpuItems.Add(new InfoItemVM(PropertyNameEnum.L1Data, _cpu.L1Data));
            CpuItems.Add(new InfoItemVM(PropertyNameEnum.L1Inst, _cpu.L1Inst));
            CpuItems.Add(new InfoItemVM(PropertyNameEnum.Level2, _cpu.Level2));
            CpuItems.Add(new InfoItemVM(PropertyNameEnum.Level3, _cpu.Level3));

            RaisePropertyChanged("CpuItems");
        }

        /// <summary>
        /// Only three code names are named; any other value gives an empty string.
        /// </summary>
        private string getCodeName(CpuEnum codeName)
        {
            switch (codeName)
            {
                case CpuEnum.RocketLake: return "Rocket Lake";
                case CpuEnum.AlderLake: return "Alder Lake";
                case CpuEnum.RaptorLake: return "Raptor Lake";
            }

            return "";
        }

        private void initialMemory()
        {
            MemoryItems = new ObservableCollection<InfoItemVM>();
            // The first two rows are fixed text; the rest start empty and are filled by
            // monitorsUpdate.
            MemoryItems.Add(new InfoItemVM(PropertyNameEnum.MemoryType, _memory.MemoryType));
            MemoryItems.Add(new InfoItemVM(PropertyNameEnum.ChannelType, _memory.MemoryChannels));
            MemoryItems.Add(new InfoItemVM(PropertyNameEnum.CAS, ""));
            MemoryItems.Add(new InfoItemVM(PropertyNameEnum.RAS, "")); 
            MemoryItems.Add(new InfoItemVM(PropertyNameEnum.RP, ""));
            MemoryItems.Add(new InfoItemVM(PropertyNameEnum.RCDRD, "")); 
            MemoryItems.Add(new InfoItemVM(PropertyNameEnum.RC, ""));

            RaisePropertyChanged("MemoryItems");

            //monitors update.
            monitorsUpdate();
        }

        private void monitorsUpdate()
        {
            if (MemoryItems == null || _memory == null) { return; }

            // Starting at index 2 skips the two fixed rows, so those must stay first. Each later
            // row passes its PropertyName to GetMonitorTiming; 16 is shown as "16 clocks".
            for (int i = 2; i < MemoryItems.Count; i++)
            {
                PropertyNameEnum name = MemoryItems[i].PropertyName;
                int clocks = _memory.GetMonitorTiming(name);
                MemoryItems[i].Info = clocks.ToString() + " clocks";
            }
        }

        #region Timer
        private DispatcherTimer _timer;

        private void timerTick(object sender, EventArgs e)
        {
            monitorsUpdate();
        }
        #endregion

        private void onWindowsClosing()
        {
            _timer?.Stop();
        }

        #region INavigationAware
        public bool IsNavigationTarget(NavigationContext navigationContext) =>
            (navigationContext.Parameters["Hardware ID"] as string) == _hardwareId;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // The timer only runs while the view is shown; OnNavigatedTo restarts it.
            _timer?.Stop();

            if (_mainRegionViews != null)
            {
                // IsNotify acts once: when set, it is cleared and this view stays registered.
                if (_mainRegionViews.IsNotify)
                {
                    _mainRegionViews.IsNotify = false;
                    return;
                }
                _mainRegionViews?.Remove(this);
            }
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (_hardwareId == null && navigationContext.Parameters.ContainsKey("Hardware ID"))
            {
                _hardwareId = navigationContext.Parameters["Hardware ID"] as string;
            }
            if (_mainRegionViews == null)
            {
                _mainRegionViews = navigationContext.Parameters["MainRegion"] as RegionView;
            }
            _mainRegionViews?.Register(this);

            //restart timer.
            if (_timer != null)
            {
                // Refreshes once at once, so values do not wait for the first one-second tick
                // after returning.
                monitorsUpdate();
                _timer.Start();
            }
        }
        #endregion
    }
}
