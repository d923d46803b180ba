/*
 * Builds read-only lists of mainboard, CPU and memory details for a system information page, all
 * gathered once in the constructor. The data comes from the shared hardware controller, SMBIOS
 * tables, direct PCI configuration reads and CPUID. When the controller is not initialized,
 * nothing is built and the three collections stay null. Each collection property is replaced as a
 * whole, filled, and then announced with RaisePropertyChanged. Navigation reuses an instance only
 * for the same Hardware ID and registers it with the RegionView passed in the navigation
 * parameters.
 */
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using X570Lib.Hardware;
using X570Lib.Hardware.CPU;
using X570Lib.Hardware.Memory;
using ELeetX.Core.Events;
using System.Collections.ObjectModel;
using MyNetLibrary.WinRing0;
using System.Collections.Generic;
using X570Lib.Models;
using static X570Lib.Hardware.Opcode;
using MyNetLibrary;
using Z590Lib.Hardware;
using MicroArchitecture = Z590Lib.Hardware.CPU.MicroArchitecture;
using RegionView = Z590Lib.Models.RegionView;

namespace X570Lib.ViewModels.Mains
{
    class SystemInfoViewModel : BindableBase, INavigationAware
    {
        public ObservableCollection<InfoItemVM> MainboardItems { get; set; }
        public ObservableCollection<InfoItemVM> CpuItems { get; set; }
        public ObservableCollection<InfoItemVM> MemoryItems { get; set; }

        public SystemInfoViewModel(IEventAggregator ea)
        {
            // The WindowsClosing handler in this class is empty, so the subscription has no
            // effect.
            ea?.GetEvent<WindowsClosing>()?.Subscribe(onWindowsClosing);
            initialInformation();
        }

        private string _hardwareId;

        private RegionView _mainRegionViews;
        #region initial CPU Info
        /// <summary>
        /// Per-row masks for featureFlags: a bit set in a CPUID word is reported only if the same
        /// bit is also set here.
        /// </summary>
        uint[] featureFlagsMask = { 0x12181201, 0x6800000, 0x10044, 0x20400000, 0x20000020, };
        /// <summary>
        /// Five rows of 32 names: row r, column c names bit c of the r-th word built in
        /// getFeatureFlags.
        /// </summary>
        string[,] featureFlags =
            {
                {
            "SSE3", "", "", "", "", "", "", "", "", "SSSE3",
            "", "", "FMA3", "", "", "", "", "PCID", "", "SSE4.1",
            "SSE4.2", "x2APIC", "MOVBE", "POPCNT", "","AES", "XSAVE", "OSXSAVE", "AVX", "F16C",
            "RDRAND", ""
                },
                {
            "FPU", "VME", "DE", "PSE", "TSC", "MSR", "PAE", "MCE", "CX8", "APIC",
            "", "SEP", "MTRR", "PGE", "MCA", "CMOV", "PAT", "PSE-36", "", "CLFSH",
            "", "", "", "MMX", "FXSR", "SSE", "SSE2", "", "HTT", "",
            "", ""
                },
                {
            "", "", "AMD-V", "", "", "", "SSE4A", "", "", "",
            "", "", "", "", "", "", "FMA4", "", "", "",
            "", "", "", "", "","", "", "", "", "",
            "", ""
                },
                {
            "", "", "", "", "", "", "", "", "", "",
            "", "", "", "", "", "", "", "", "", "",
            "", "", "MmxExt.", "", "","", "", "", "", "x86-64",
            "", ""
                },
                {
            "FSGSBASE", "", "", "BMI1", "", "AVX2", "", "SMEP", "BMI2", "ERMS", 
            "INVPCID","", "", "", "", "", "", "", "RDSEED", "ADX",
            "", "", "", "", "","", "", "", "", "SHA",
            "", ""
                }
            };

        /// <summary>
        /// Keys of _cacheInfos and labels of the cache rows, in display order.
        /// </summary>
        private string[] _cacheKeys = new string[] { "L1 Data", "L1 Inst.", "Level 2", "Level 3" };
        #endregion

        #region MemoryMonitor
        private uint _firstChannelNumber;
        /// <summary>
        /// Memory timing rows keyed by property; these are the same InfoItemVM objects shown in
        /// MemoryItems.
        /// </summary>
        private Dictionary<PropertyName, InfoItemVM> _memMonitors = new Dictionary<PropertyName, InfoItemVM>();
        #endregion

        private void initialInformation()
        {
            _eLeetX = ELeetXCtrl.Instance;
            if (!_eLeetX.IsInitialized)
                return;
            _cpu = _eLeetX.CPU;
            _memory = _eLeetX.Memory;
            _smbios = SMBIOS.Instance;
            initialMainboard();
            initialCPU();
            initialMemory();
        }

        private void initialMainboard()
        {
            MainboardItems = new ObservableCollection<InfoItemVM>();
            MainboardItems.Add(new InfoItemVM("Manufacturer", _smbios.Board.ManufacturerName));
            MainboardItems.Add(new InfoItemVM("Model", _smbios.Board.ProductName + " (" + _smbios.Board.Version + ")"));
            // Bus 0, device 0, function 0 is read as the chipset, and bus 0, device 20, function 3
            // as the southbridge.
            MainboardItems.Add(new InfoItemVM("Chipset", getPciInfo(Ring0.GetPciAddress(0, 0, 0))));
            MainboardItems.Add(new InfoItemVM("Southbridge", getPciInfo(Ring0.GetPciAddress(0, 20, 3))));
            MainboardItems.Add(new InfoItemVM("Brand", _smbios.BIOS.Vendor));
            MainboardItems.Add(new InfoItemVM("BIOS Version", _smbios.BIOS.Version));
            MainboardItems.Add(new InfoItemVM("Date", _smbios.BIOS.Date));
            // These rows appear only when a display controller was found; a width of 0 means it
            // was not read, so that row is skipped.
            if (getGraphicLinkWidth(out byte value1, out byte value2))
            {
                MainboardItems.Add(new InfoItemVM("Graphic Interface Version", "PCI-Express"));
                if (value1 != 0)
                    MainboardItems.Add(new InfoItemVM("Transfer Rate", "x" + value1.ToString()));
                if (value2 != 0)
                    MainboardItems.Add(new InfoItemVM("Max. Supported", "x" + value2.ToString()));
            }
            RaisePropertyChanged(nameof(MainboardItems));
        }

        private string getPciInfo(uint address)
        {
            string vendorName = "";
            string moduleName = "";
            string revisionStr = "";
            // Offsets follow the PCI configuration header: vendor ID at 0, device ID at 2 and
            // revision at 8. A failed read leaves its part empty. For example, vendor 0x1022,
            // device 0x790E and revision 0x51 give AMD X570 (Rev. 51).
            if (Ring0.ReadPciConfigWord(address, 0x00, out ushort vendorID))
                vendorName = getVendorName(vendorID);
            if (Ring0.ReadPciConfigWord(address, 0x02, out ushort deviceID))
                moduleName = getDeviceName(vendorID, deviceID);
            if (Ring0.ReadPciConfigByte(address, 8, out byte revision))
               revisionStr = revision.ToString("X02");
            return vendorName + " " + moduleName + " (Rev. " + revisionStr + ")";
        }

        private string getVendorName(ushort vendorID)
        {
            // Only these two vendor IDs are named; any other gives an empty string.
            switch (vendorID)
            {
                case 0x1022: return "AMD";
                case 0x8086: return "Intel";
            }
            return "";
        }

        private string getDeviceName(ushort vendorID, ushort deviceID)
        {
            // Device IDs are matched within their vendor; any pair not listed returns an empty
            // string.
            switch (vendorID)
            {
                case 0x1022:
                    switch (deviceID)
                    {
                        case 0x1480:
                        case 0x1630:
                            return "Ryzen SOC";
                        case 0x790E:
                            return "X570";
                    }
                    break;
                case 0x8086:
                    switch (deviceID)
                    {
                        case 0x191F:
                            return "Skylake";
                        case 0X2020:
                            return "Skylake-X";
                        case 0X9B33:
                        case 0X9B53:
                            return "Comet Lake";
                        case 0X4C43:
                        case 0X4C53:
                            return "Rocket Lake";
                        case 0X4385:
                            return "Z590";
                        case 0X0685:
                            return "Z490";
                        case 0XA1C2:
                            return "C622";    
                    }
                    break;
            }
            return "";
        }

        /// <summary>
        /// Scans bus numbers 0 to 255 in order and stops at the first bus where findDisplay
        /// succeeds. talk receives the negotiated link width and max the maximum width; both stay 0
        /// when unknown.
        /// </summary>
        private bool getGraphicLinkWidth(out byte talk, out byte max)
        {
            talk = max = 0;
            for(int i = 0; i <= 0xFF; i++)
            {
                if (findDisplay((byte)i, out talk, out max))
                    return true;
            }
            return false;
        }

        private bool findDisplay(byte bus, out byte talk, out byte max)
        {
            max = talk = 0;
            // Walks all 32 devices and 8 functions of the bus, skipping any function whose class
            // register cannot be read.
            for (byte i = 0; i < 32; i++)
            {
                for(byte j = 0; j < 8; j++)
                {
                    var address = Ring0.GetPciAddress(bus, i, j);
                    if (Ring0.ReadPciConfigDword(address, 0x08, out uint value))
                    {
                        // Offset 0x08 holds the revision in its low byte with the class code above
                        // it, so the shift drops the revision and leaves base class, subclass and
                        // interface. A base class of 0x03 is a display controller.
                        value = value >> 8;
                        if ((value & 0xFF0000) == 0x30000)
                        {
                            // Offset 0x34 is the capabilities pointer. Each capability's first
                            // word holds its ID in the low byte and the next pointer in the high
                            // byte. The walk stops at ID 0x10, the PCI Express capability, or at a
                            // null pointer, leaving pciPCIE on the last capability read.
                            if (Ring0.ReadPciConfigByte(address, 0x34, out byte pciPCIE))
                            {
                                ushort data = 0;
                                byte flag = 0;
                                byte ptr = pciPCIE;
                                do
                                {
                                    if (!Ring0.ReadPciConfigWord(address, ptr, out data))
                                        break;
                                    flag = (byte)data;
                                    pciPCIE = ptr;
                                    ptr = (byte)(data >> 8);
                                } while (flag != 0x10 && ptr != 0);
                                // All four reads must succeed. Within the PCI Express capability,
                                // offset 0x12 is Link Status and 0x0C is Link Capabilities, and
                                // bits 4 to 9 of each give the negotiated and the maximum link
                                // width. For example, linkCmd 0x1041 gives 0x104 & 0x3F = 4, shown
                                // as x4.
                                if (flag == 0x10 &&
                                    Ring0.ReadPciConfigDword(address, pciPCIE + 0x0Cu, out uint devCap) &&
                                    Ring0.ReadPciConfigDword(address, pciPCIE + 0x2Cu, out uint linkCap) &&
                                    Ring0.ReadPciConfigWord(address, pciPCIE + 0x12u, out ushort linkCmd) &&
                                    Ring0.ReadPciConfigWord(address, pciPCIE + 0x32u, out ushort linkSlot))
                                {
                                    talk = (byte)((linkCmd >> 4) & 0x3F);
                                    max = (byte)((devCap >> 4) & 0x3F);
                                    return true;
                                }
                            }
                            // The first display controller ends the search even without a PCI
                            // Express capability; talk and max then stay 0.
                            return true;
                        }
                        else if (value == 0x60400 || value == 0x60401)
                        {
                            // Class 0x0604 with interface 00 or 01 is a PCI-to-PCI bridge. The bus
                            // behind it, read from offset 0x19, is searched recursively when it
                            // lies beyond this bus; 0 or a lower number is a bridge not set up.
                            if (Ring0.ReadPciConfigByte(address, 0x19, out byte pciTo) && pciTo > bus && findDisplay(pciTo, out talk, out max))
                                return true;
                        }
                    }
                }
            }
            return false;
        }

        ELeetXCtrl _eLeetX;
        ISupportCPU _cpu;
        IMemory _memory;
        SMBIOS _smbios;

        private void initialCPU()
        {
            // Without a supported CPU, CpuItems stays null.
            if (_cpu == null)
                return;
            CpuItems = new ObservableCollection<InfoItemVM>();
            IHardware cpu= _cpu as IHardware;
            CpuItems.Add(new InfoItemVM("Name", cpu.Name));
            CpuItems.Add(new InfoItemVM("Code Name", _cpu.SupportMicroArchitecture.ToString()));
            CpuItems.Add(new InfoItemVM("Package", _smbios.Processor.Package));
            CpuItems.Add(new InfoItemVM("Technology", _cpu.Technology.ToString() + " nm"));
            // The identification rows come from the first entry of CPUIDs and are shown as hex
            // without a prefix.
            var cpuid = _cpu.CPUIDs[0][0];
            CpuItems.Add(new InfoItemVM("Family", cpuid.Family.ToString("X")));
            CpuItems.Add(new InfoItemVM("Model", cpuid.Model.ToString("X")));
            CpuItems.Add(new InfoItemVM("Stepping", cpuid.Stepping.ToString("X")));
            CpuItems.Add(new InfoItemVM("Ext. Family", cpuid.ExtFamily.ToString("X")));
            CpuItems.Add(new InfoItemVM("Ext. Model", cpuid.ExtModel.ToString("X")));
            if(_cpu.Revision != null)
                CpuItems.Add(new InfoItemVM("Revision", _cpu.Revision));
            CpuItems.Add(new InfoItemVM("Instructions", getFeatureFlags(cpuid)));
            initialCache();
            // Cache rows are added only when initialCache produced all four entries.
            if(_cacheInfos.Count == 4)
            {
                CpuItems.Add(new InfoItemVM(_cacheKeys[0], _cacheInfos[_cacheKeys[0]]));
                CpuItems.Add(new InfoItemVM(_cacheKeys[1], _cacheInfos[_cacheKeys[1]]));
                CpuItems.Add(new InfoItemVM(_cacheKeys[2], _cacheInfos[_cacheKeys[2]]));
                CpuItems.Add(new InfoItemVM(_cacheKeys[3], _cacheInfos[_cacheKeys[3]]));
            }
            RaisePropertyChanged(nameof(CpuItems));
        }

        private string getFeatureFlags(CPUID cpuid)
        {
            string flags = "";
            uint[] data = new uint[5];
            // The five words line up, in this order, with the rows of featureFlags and
            // featureFlagsMask.
            data[0] = cpuid.Data[1, 2];
            data[1] = cpuid.Data[1, 3];
            data[2] = cpuid.ExtData[1, 2];
            data[3] = cpuid.ExtData[1, 3];
            data[4] = cpuid.Data[7, 1];
            for (int row = 0; row < 5; row++)
            {
                for (int col =0; col < 32; col++)
                {
                    // Bits are tested from 0 upward, so within each row the names appear in bit
                    // order, rows follow in array order, and all are joined by a comma and a
                    // space.
                    if ((data[row] & featureFlagsMask[row] & (1 << col)) != 0)
                    {
                        if (flags.Length > 0)
                            flags += ", ";
                        flags += featureFlags[row, col];
                    }
                }
            }
            return flags;
        }

        Dictionary<string, string> _cacheInfos;
        private void initialCache()
        {
            _cacheInfos = new Dictionary<string, string>();
            // Leaves 0x80000005 and 0x80000006 describe the L1 and the L2/L3 caches. In each L1
            // register, bits 24 to 31 give the size in KB and bits 16 to 23 the ways; for example,
            // ecx 0x20080140 gives 32 KB, 8-way.
            Cpuid.Invoke(0x80000005, 0, out uint eax, out uint ebx, out uint ecx, out uint edx);
            uint l1d = ecx;
            uint l1i = edx;
            Cpuid.Invoke(0x80000006, 0, out eax, out ebx, out ecx, out edx);
            uint l2 = ecx;
            uint l3 = edx;
            // Subleaf 3 of 0x8000001D describes the L3 cache; bits 22 to 31 of ebx hold the number
            // of ways minus one, which is why the later step adds 1.
            Cpuid.Invoke(0x8000001D, 3, out eax, out ebx, out ecx, out edx);
            uint cores = ebx;
            uint temp = l1d >> 24;
            uint way = ((l1d >> 16) & 0xFF);
            // The per-core multiplier is the CPU's core count, not a value from CPUID.
            string cacheInfo = _cpu.CoreCount.ToString() + " x " + temp.ToString() + " KB (" + way.ToString() + "-way)";
            _cacheInfos.Add(_cacheKeys[0], cacheInfo);
            temp = l1i >> 24;
            way = ((l1i >> 16) & 0xFF);
            cacheInfo = _cpu.CoreCount.ToString() + " x " + temp.ToString() + " KB (" + way.ToString() + "-way)";
            _cacheInfos.Add(_cacheKeys[1], cacheInfo);
            cacheInfo = getL2Info(l2);
            _cacheInfos.Add(_cacheKeys[2], cacheInfo);
            // Bits 18 to 31 of edx give the L3 size in 512 KB units, so halving yields MB; for
            // example, a field of 64 gives 32 MB.
            uint l3size = ((l3 >> 18) / 2);
            // temp becomes the size in MB of one L3 slice for the architectures listed, and 0 otherwise.
            switch (_cpu.SupportMicroArchitecture)
            {
                case MicroArchitecture.Vermeer:
                case MicroArchitecture.Cezanne:
                    temp = 32;
                    break;
                case MicroArchitecture.Matisse:
                case MicroArchitecture.Renoir:
                    temp = 16;
                    break;
                default:
                    temp = 0;
                    break;
            }
            way = (cores >> 22) + 1;
            // With a known slice size, the total is split into slices: 64 MB on Matisse with a
            // ways field of 15 gives 4 x 16 MB (16-way). A single slice, or an architecture not
            // listed, prints the total alone, such as 32 MB (16-way).
            uint cacheCount = temp == 0 ? 0 : l3size / temp;
            if (cacheCount > 1)
                cacheInfo = cacheCount.ToString() + " x " + temp.ToString() + " MB (" + way.ToString() + "-way)";
            else
                cacheInfo = l3size.ToString() + " MB (" + way.ToString() + "-way)";
            _cacheInfos.Add(_cacheKeys[3], cacheInfo);
        }

        private string getL2Info(uint l2)
        {
            // Bits 16 to 31 give the L2 size in KB; only the four sizes listed are named, and any
            // other leaves the size text empty.
            uint l2_size = (l2 >> 16);
            string cacheInfo = "";
            switch (l2_size)
            {
                case 0x100: cacheInfo = "256 KB"; break;
                case 0x200: cacheInfo = "512 KB"; break;
                case 0x400: cacheInfo = "1 MB"; break;
                case 0x800: cacheInfo = "2 MB"; break;
            }
            uint l2_assoc = 0;
            // Bits 12 to 15 are an encoded associativity: 6 means 8-way, 8 means 16, 10 to 12 give
            // 32, 48 and 64, and 13 or 14 give 96 or 128; codes not listed print 0.
            uint assoc = ((l2 >> 12) & 0x0F);
            switch (assoc)
            {
                case 1:
                case 2:
                case 4:
                    l2_assoc = assoc;
                    break;
                case 6:
                    l2_assoc = 8;
                    break;
                case 8:
                    l2_assoc = 16;
                    break;
                case 10:
                case 11:
                case 12:
                    l2_assoc = 16u * (assoc - 8); 
                    break;
                case 13:
                case 14:
                    l2_assoc = 32u * (assoc - 10);
                    break;
            }
            return _cpu.CoreCount.ToString() + " x " + cacheInfo + " (" + l2_assoc.ToString() + "-way)";
        }

        private void initialMemory()
        {
            MemoryItems = new ObservableCollection<InfoItemVM>();
            // Each row is added only when its property can be read, so MemoryItems may end up
            // empty.
            if (_memory.GetProperty(PropertyName.MemoryType, out uint value))
            {
                MemoryType memType = (MemoryType)value;
                MemoryItems.Add(new InfoItemVM("Type", memType.ToString()));
            }
            // The channel text is chosen from the SMBIOS memory count, from 1 as Single up to 6 as
            // Hexa; any other count gives Unknown.
            if (_smbios.MemoryCount > 0)
                MemoryItems.Add(new InfoItemVM("Channels #", getMemoryChannels((uint)_smbios.MemoryCount)));
            // The first channel number is passed to GetTimingProperty, so every timing shown is
            // read for that channel.
            if (_memory.GetProperty(PropertyName.FirstChannelNumber, out value))
            {
                _firstChannelNumber = value;
                var timingNames = _memory.GetTimingPropertyNames();
                for (int i = 0; i < timingNames.Count; i++)
                {
                    // Only these five timings are listed, and the property supplies both the label
                    // and the value text.
                    switch (timingNames[i])
                    {
                        case PropertyName.DRAMFrequency:
                        case PropertyName.CL:
                        case PropertyName.RCDT:
                        case PropertyName.RP:
                        case PropertyName.tRFC:
                            if (_memory.GetTimingProperty(value, timingNames[i], out string name, out string val))
                            {
                                var item = new InfoItemVM(name, val);
                                MemoryItems.Add(item);
                                _memMonitors.Add(timingNames[i], item);
                            }
                            break;
                    }
                }
            }
            RaisePropertyChanged(nameof(MemoryItems));
        }

        private string getMemoryChannels(uint value)
        {
            switch (value)
            {
                case 1: return "Single";
                case 2: return "Dual";
                case 3: return "Triple";
                case 4: return "Quad";
                case 5: return "Penta";
                case 6: return "Hexa";
            }
            return "Unknown";
        }

        private void onWindowsClosing()
        {
        }

        #region INavigationAware
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Prism reuses this instance only when the request carries the same Hardware ID; a
            // request without that parameter matches an instance whose ID is still null.
            return (navigationContext.Parameters["Hardware ID"] as string) == _hardwareId;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            if(_mainRegionViews != null)
            {
                // A set IsNotify flag is used up once: it is cleared and the view stays
                // registered. Otherwise the view is removed from the RegionView.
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
            // The Hardware ID and the RegionView are taken from the first navigation that supplies
            // them and kept afterwards, while registration repeats on every navigation.
            if (_hardwareId == null)
            {
                if (navigationContext.Parameters.ContainsKey("Hardware ID"))
                    _hardwareId = navigationContext.Parameters["Hardware ID"] as string;
            }
            if(_mainRegionViews == null)
            {
                _mainRegionViews = (navigationContext.Parameters["MainRegion"] as RegionView);
            }
            _mainRegionViews?.Register(this);
        }
        #endregion
    }
}
