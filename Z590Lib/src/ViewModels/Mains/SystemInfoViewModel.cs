/*
 * Builds the system information page from three sources: mainboard rows from SMBIOS and PCI
 * configuration reads, CPU rows from CPUID data and the cache leaf, and memory rows from the
 * memory controller's properties. Everything except the memory timings is read once in the
 * constructor, and only when the ELeetX controller reports itself initialized; otherwise the
 * collections stay null. The timings kept in _memMonitors are rewritten every second by a
 * DispatcherTimer, which stops on navigating away or on window closing and restarts after an
 * immediate refresh on navigating back.
 */
using MyNetLibrary;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using MyNetLibrary.WinRing0;
using ELeetX.Core.Events;

using Z590Lib.Hardware;
using Z590Lib.Hardware.CPU;
using Z590Lib.Hardware.Memory;
using Z590Lib.Events;
using Z590Lib.Models;

namespace Z590Lib.ViewModels.Mains
{
    class SystemInfoViewModel : BindableBase, INavigationAware
    {
        private string _hardwareId;
        private RegionView _mainRegionViews;

        private ELeetXCtrl _eLeetX;
        private ISupportCPU _cpu;
        private IMemory _memory;
        private SMBIOS _smbios;

        public ObservableCollection<InfoItemVM> MainboardItems { get; set; }
        public ObservableCollection<InfoItemVM> CpuItems { get; set; }
        public ObservableCollection<InfoItemVM> MemoryItems { get; set; }

        private Dictionary<string, string> _cacheInfos;
        /// <summary>
        /// Row labels and _cacheInfos keys at once: entries 0 and 1 are the level 1 data and
        /// instruction caches, 2 is level 2 and 3 is level 3. initialCPU adds the rows in this
        /// order.
        /// </summary>
        private string[] _cacheKeys = new string[] { "L1 Data", "L1 Inst.", "Level 2", "Level 3" };

        /// <summary>
        /// Maps each kept timing property to its row; the timer refreshes exactly these keys.
        /// </summary>
        private Dictionary<PropertyName, InfoItemVM> _memMonitors = new Dictionary<PropertyName, InfoItemVM>();
        /// <summary>
        /// Channel whose timings are shown, stored by initialMemory and reused on every refresh.
        /// </summary>
        private uint _firstChannelNumber;

        /// <summary>
        /// One mask word per featureFlags row, in the order getFeatureFlags collects the CPU words;
        /// only bits set here can be reported.
        /// </summary>
        readonly uint[] featureFlagsMask = new uint[] { 0x12181621, 0x06840000, 0x00000000, 0x20010000, 0x2C010820, 0x00000001 };

        /// <summary>
        /// Six rows of 32 names indexed [word, bit]; an empty string marks a bit with no name to
        /// show.
        /// </summary>
        readonly string[,] featureFlags = new string[,]
        {
            { "SSE3", "PCLMULDQ", "DTES64", "MONITOR", "DS-CPL", "VT-x", "SMX", "EIST", "TM2", "SSSE3", "CNXT-ID", "", "FMA3", "CX16", "xTPR", "PDCM", "", "PCID", "DCA", "SSE4.1", "SSE4.2", "x2APIC", "MOVBE", "POPCNT", "TSC-DEADLINE", "AES", "XSAVE", "OSXSAVE", "AVX", "F16C", "RDRAND", "" },
            { "FPU", "VME", "DE", "PSE", "TSC", "MSR", "PAE", "MCE", "CX8", "APIC", "", "SEP", "MTRR", "PGE", "MCA", "CMOV", "PAT", "PSE-36", "PSN", "CLFSH", "", "DS", "ACPI", "MMX", "FXSR", "SSE", "SSE2", "SS", "HTT", "TM", "", "PBE" },
            { "LAHF", "", "", "", "", "LZCNT", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "" },
            { "", "", "", "", "", "", "", "", "", "", "", "SYSCALL", "", "", "", "", "", "", "", "", "XD", "", "", "", "", "", "1 GB Pages", "RDTSCP", "", "Intel 64", "", "" },
            { "FSGSBASE", "", "", "BMI1", "HLE", "AVX2", "", "", "BMI2", "ERMS", "INVPCID", "TSX", "", "", "", "", "AVX512F", "", "RDSEED", "ADX", "", "", "", "", "", "", "AVX512PF", "AVX512ER", "AVX512CD", "SHA", "", "" },
            { "PREFETCHWT1", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "" },
        };

        /// <summary>
        /// Receives the four registers of one CPUID call through out parameters in
        /// getCacheParameters.
        /// </summary>
        public struct CacheParameter
        {
            public uint eax;
            public uint ebx;
            public uint ecx;
            public uint edx;
        }

        private System.Windows.Threading.DispatcherTimer _timer;

        public SystemInfoViewModel(IEventAggregator ea)
        {
            ea?.GetEvent<WindowsClosing>()?.Subscribe(onWindowsClosing);

            initialInformation();

            // Started even when initialization bailed out; ticks then iterate an empty
            // _memMonitors.
            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromMilliseconds(1000);
            _timer.Tick += timerTick;
            _timer.Start();
        }

        private void initialInformation()
        {
            _eLeetX = ELeetXCtrl.Instance;
            // Without an initialized controller, no item collection is created.
            if (!_eLeetX.IsInitialized) return;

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

            MainboardItems.Add(new InfoItemVM("Chipset", getPciInfo(Ring0.GetPciAddress(0, 0, 0))));
            MainboardItems.Add(new InfoItemVM("Southbridge", getPciInfo(Ring0.GetPciAddress(0, 31, 0))));

            MainboardItems.Add(new InfoItemVM("Brand", _smbios.BIOS.Vendor));
            MainboardItems.Add(new InfoItemVM("BIOS Version", _smbios.BIOS.Version));
            MainboardItems.Add(new InfoItemVM("Date", _smbios.BIOS.Date));

            byte talk, max;
            // Rows with a width of 0 are left out, so a display found without a readable width
            // shows only the interface row.
            if (getGraphicLinkWidth(out talk, out max))
            {
                MainboardItems.Add(new InfoItemVM("Graphic Interface Version", "PCI-Express"));
                if (talk != 0) MainboardItems.Add(new InfoItemVM("Transfer Rate", "x" + talk.ToString()));
                if (max != 0) MainboardItems.Add(new InfoItemVM("Max. Supported", "x" + max.ToString()));
            }

            RaisePropertyChanged("MainboardItems");
        }

        /// <summary>
        /// Reads the standard header fields: vendor ID at 0x00, device ID at 0x02 and revision ID
        /// at 0x08. For example, vendor 0x8086, device 0x4385 and revision 0x11 give "Intel Z590
        /// (Rev. 11)". A failed read leaves its part empty, but the separators stay.
        /// </summary>
        private string getPciInfo(uint address)
        {
            string vendor = "";
            string device = "";
            string rev = "";

            ushort offset00hWord;
            if (Ring0.ReadPciConfigWord(address, 0x00, out offset00hWord))
            {
                vendor = getVendorName(offset00hWord);
            }

            ushort offset02hWord;
            if (Ring0.ReadPciConfigWord(address, 0x02, out offset02hWord))
            {
                // Only the Intel vendor ID is known to getVendorName and getDeviceName, so any
                // other vendor gives empty names.
                device = getDeviceName(offset00hWord, offset02hWord);
            }

            byte offset08hByte;
            if (Ring0.ReadPciConfigByte(address, 0x08, out offset08hByte))
            {
                rev = offset08hByte.ToString("X02");
            }

            return vendor + " " + device + " (Rev. " + rev + ")";
        }

        private string getVendorName(ushort vendorID)
        {
            switch (vendorID)
            {
                case 0x8086: return "Intel";
            }

            return "";
        }

        private string getDeviceName(ushort vendorID, ushort deviceID)
        {
            switch (vendorID)
            {
                case 0x8086: // Intel
                    switch (deviceID)
                    {
                        case 0x191F: return "Skylake";
                        case 0x2020: return "Skylake-X";
                        case 0x9B33: return "Comet Lake";
                        case 0x9B53: return "Comet Lake";
                        case 0x4C43: return "Rocket Lake";
                        case 0x4C53: return "Rocket Lake";
                        case 0x4385: return "Z590";
                        case 0x0685: return "Z490";
                        case 0xA1C2: return "C622";
                    }
                    break;
            }

            return "";
        }

        /// <summary>
        /// The counter is an int because a byte compared with &lt;= 255 would wrap and never end
        /// the loop. The first bus on which findDisplay succeeds decides the result; buses behind
        /// bridges can be visited both here and recursively.
        /// </summary>
        private bool getGraphicLinkWidth(out byte talk, out byte max)
        {
            talk = max = 0;

            for (int bus = 0; bus <= 255; bus++)
            {
                if (findDisplay((byte)bus, out talk, out max)) return true;
            }

            return false;
        }

        /// <summary>
        /// Scans all 32 devices and 8 functions of one bus. It returns true at the first
        /// display-class function, even when no width could be read, and otherwise follows
        /// PCI-to-PCI bridges to their secondary buses.
        /// </summary>
        private bool findDisplay(byte bus, out byte talk, out byte max)
        {
            talk = max = 0;

            for (byte device = 0; device < 32; device++)
            {
                for (byte function = 0; function < 8; function++)
                {
                    uint address = Ring0.GetPciAddress(bus, device, function);
                    uint offset08hDword;

                    if (Ring0.ReadPciConfigDword(address, 0x08, out offset08hDword))
                    {
                        // The dword at 0x08 holds the revision ID in its low byte, so shifting by
                        // 8 leaves base class, subclass and programming interface. Base class 0x03
                        // is a display controller.
                        uint classCode = offset08hDword >> 8;
                        uint baseClass = classCode & 0xff0000;

                        if (baseClass == 0x030000)
                        {
                            byte capPrtOffset;

                            // 0x34 holds the offset of the first entry in the capability list.
                            if (Ring0.ReadPciConfigByte(address, 0x34, out capPrtOffset))
                            {
                                ushort idAndNext = 0;
                                byte capId = 0;
                                
                                byte prtOffset = capPrtOffset;
                                // Each list entry starts with a word whose low byte is the
                                // capability ID and whose high byte is the next offset. The walk
                                // stops at ID 0x10 (PCI Express), at a next offset of 0, or on a
                                // failed read. capPrtOffset ends as the start of the last entry
                                // read.
                                while (true)
                                {
                                    if (!Ring0.ReadPciConfigWord(address, prtOffset, out idAndNext)) break;

                                    capId = (byte)idAndNext;
                                    capPrtOffset = prtOffset;

                                    prtOffset = (byte)(idAndNext >> 8);
                                    if (capId == 0x10 || prtOffset == 0) break;
                                }

                                if (capId == 0x10)
                                {
                                    uint devCap, linkCap;
                                    ushort devCtl, linkCtl;

                                    // The offsets are relative to the PCI Express capability:
                                    // +0x0C is Link Capabilities and +0x12 is Link Status, each
                                    // with a link width in bits 4-9. The widths are set only when
                                    // all four reads succeed.
                                    if (Ring0.ReadPciConfigDword(address, capPrtOffset + 0x0Cu, out devCap) &&
                                        Ring0.ReadPciConfigDword(address, capPrtOffset + 0x2Cu, out linkCap) &&

                                        Ring0.ReadPciConfigWord(address, capPrtOffset + 0x12u, out devCtl) &&
                                        Ring0.ReadPciConfigWord(address, capPrtOffset + 0x32u, out linkCtl))
                                    {
                                        // Negotiated width; for example, a Link Status of 0x1081
                                        // gives (0x1081 >> 4) & 0x3f = 8, shown as "x8".
                                        talk = (byte)((devCtl >> 4) & 0x3f);
                                        max = (byte)((devCap >> 4) & 0x3f);

                                        return true;
                                    }
                                }
                            }

                            // Any display device ends the search, leaving both widths at 0 when no
                            // PCI Express capability was found or its reads failed.
                            return true;
                        }
                        else if (classCode == 0x060400 || classCode == 0x060401)
                        {
                            // Class codes 0x060400 and 0x060401 are PCI-to-PCI bridges.
                            byte secondaryBusNumber;
                            // Register 0x19 of a bridge header holds its secondary bus number,
                            // searched when it lies beyond this bus (0 is a bridge not set up).
                            if (Ring0.ReadPciConfigByte(address, 0x19, out secondaryBusNumber))
                            {
                                if (secondaryBusNumber > bus && findDisplay(secondaryBusNumber, out talk, out max)) return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        private void initialCPU()
        {
            // _cpu must also implement IHardware, because hardware.Name is read without a null
            // check.
            if (_cpu == null) return;

            CpuItems = new ObservableCollection<InfoItemVM>();
            IHardware hardware = _cpu as IHardware;

            CpuItems.Add(new InfoItemVM("Name", hardware.Name));
            CpuItems.Add(new InfoItemVM("Code Name", getCodeName(_cpu.SupportMicroArchitecture)));
            CpuItems.Add(new InfoItemVM("Package", "Socket 1200 LGA"));
            CpuItems.Add(new InfoItemVM("Technology", _cpu.Technology.ToString() + " nm"));

            // The first entry of the first group serves as the reference for every CPUID-based
            // row; its fields are shown in hex.
            CPUID bspID = _cpu.CPUIDs[0][0];

            CpuItems.Add(new InfoItemVM("Family", bspID.Family.ToString("X")));
            CpuItems.Add(new InfoItemVM("Model", bspID.Model.ToString("X")));
            CpuItems.Add(new InfoItemVM("Stepping", bspID.Stepping.ToString("X")));
            CpuItems.Add(new InfoItemVM("Ext. Family", bspID.ExtFamily.ToString("X")));
            CpuItems.Add(new InfoItemVM("Ext. Model", bspID.ExtModel.ToString("X")));

            CpuItems.Add(new InfoItemVM("Revision", _cpu.Revision));

            CpuItems.Add(new InfoItemVM("Instructions", getFeatureFlags(bspID)));

            initialCache();

            // Each of the four keys must have been added by initialCache, or the lookup throws
            // KeyNotFoundException.
            CpuItems.Add(new InfoItemVM(_cacheKeys[0], _cacheInfos[_cacheKeys[0]]));
            CpuItems.Add(new InfoItemVM(_cacheKeys[1], _cacheInfos[_cacheKeys[1]]));
            CpuItems.Add(new InfoItemVM(_cacheKeys[2], _cacheInfos[_cacheKeys[2]]));
            CpuItems.Add(new InfoItemVM(_cacheKeys[3], _cacheInfos[_cacheKeys[3]]));

            RaisePropertyChanged("CpuItems");
        }

        private string getCodeName(MicroArchitecture microArchitecture)
        {
            switch (microArchitecture)
            {
                case MicroArchitecture.CometLake: return "Comet Lake";
                case MicroArchitecture.RocketLake: return "Rocket Lake";
                case MicroArchitecture.Skylake_SP: return "Skylake-SP";
                case MicroArchitecture.Skylake_W: return "Skylake-W";
                default: return "";
            }
        }

        /// <summary>
        /// Collects six register words that pair row by row with featureFlags. A bit set both in a
        /// CPU word and in the matching mask word adds the name at that row and bit, with names
        /// joined by ", " in row and then bit order.
        /// </summary>
        private string getFeatureFlags(CPUID cpuid)
        {
            string ff = "";

            uint[] flags = new uint[]
            {
                cpuid.Data[1, 2], cpuid.Data[1,3], cpuid.ExtData[1, 2], cpuid.ExtData[1, 3], cpuid.Data[7, 1], cpuid.Data[7, 2]
            };

            for(int fNum=0; fNum<6; fNum++)
            {
                for (int b=0; b<32; b++)
                {
                    if ((flags[fNum] & featureFlagsMask[fNum] & (1L << b)) != 0)
                    {
                        if (ff.Length > 0) ff += ", ";
                        ff += featureFlags[fNum, b];
                    }
                }
            }

            return ff;
        }

        private void initialCache()
        {
            // Each cache leaf adds one entry, so a second leaf that maps to the same key makes Add
            // throw.
            _cacheInfos = new Dictionary<string, string>();

            List<CacheParameter> cacheParameters = getCacheParameters();

            foreach(CacheParameter param in cacheParameters)
            {
                // Size is ways × partitions × line size × sets, with each field stored minus one.
                // For example, EBX fields 11, 0 and 63 with ECX 63 give 12 × 1 × 64 × 64 = 49152
                // bytes, passed as 48 KB.
                uint ways = ((param.ebx >> 22) & 0x3ff) + 1;
                uint cacheSize = ways
                    * (((param.ebx >> 12) & 0x3ff) + 1) 
                    * ((param.ebx & 0xfff) + 1)
                    * (param.ecx + 1);

                // Whatever the names say, level takes EAX bits 0-4, which leaf 4 defines as the
                // type (1 data, 2 instruction, 3 unified), and cacheType takes bits 5-7, the cache
                // level. The outer switch therefore picks the level and the inner one picks data
                // or instruction.
                uint level = param.eax & 0x1f;
                uint cacheType = (param.eax >> 5) & 0x7;

                string strInfo;

                switch (cacheType)
                {
                    case 1: // L1
                        // The L1 and L2 rows are shown as CoreCount × size, and the L3 row as one
                        // size; levels above 3 are ignored.
                        strInfo = _cpu.CoreCount.ToString() 
                            + " x " + Utility.ShowSize(cacheSize / 1024) 
                            + " (" + ways.ToString() + "-way)";

                        switch (level)
                        {
                            case 1: _cacheInfos.Add(_cacheKeys[0], strInfo); break;
                            case 2: _cacheInfos.Add(_cacheKeys[1], strInfo); break;
                        }

                        break;

                    case 2: // L2
                        strInfo = _cpu.CoreCount.ToString()
                            + " x " + Utility.ShowSize(cacheSize / 1024)
                            + " (" + ways.ToString() + "-way)";

                        _cacheInfos.Add(_cacheKeys[2], strInfo);

                        break;

                    case 3: // L3
                        strInfo = Utility.ShowSize(cacheSize / 1024)
                            + " (" + ways.ToString() + "-way)";

                        _cacheInfos.Add(_cacheKeys[3], strInfo);

                        break;
                }
            }
        }

        private List<CacheParameter> getCacheParameters()
        {
            List<CacheParameter> cacheParameters = new List<CacheParameter>();
            // Pins every leaf-4 query to the reference CPU's thread, so all subleaves come from
            // one logical CPU; thread 3, for example, gives mask 0x8.
            ulong threadAffinity = (ulong)1 << _cpu.CPUIDs[0][0].Thread;

            uint ecx = 0;
            while (true)
            {
                CacheParameter cp = new CacheParameter();
                if (Ring0.CpuidTx(0x04, ecx, out cp.eax, out cp.ebx, out cp.ecx, out cp.edx, threadAffinity))
                {
                    // A type field of 0 ends the list, as does a failed call, so the list holds
                    // only the subleaves read before that.
                    if ((cp.eax & 0x1f) == 0) break; // Invalid Cache Type

                    cacheParameters.Add(cp);
                }
                else break;

                ecx++;
            }

            return cacheParameters;
        }

        private void initialMemory()
        {
            // value is reused for each property. Timing rows are built only when
            // FirstChannelNumber can be read.
            MemoryItems = new ObservableCollection<InfoItemVM>();

            uint value;
            if (_memory.GetProperty(PropertyName.MemoryType, out value))
            {
                // Enum ToString gives the member name, or the number when the value matches no
                // member.
                MemoryType type = (MemoryType)value;
                MemoryItems.Add(new InfoItemVM("Type", type.ToString()));
            }

            if (_memory.GetProperty(PropertyName.MemoryChannels, out value))
            {
                MemoryItems.Add(new InfoItemVM("Channels #", getMemoryChannels(value)));
            }

            if (_memory.GetProperty(PropertyName.FirstChannelNumber, out value))
            {
                _firstChannelNumber = value;

                List<PropertyName> timingPropertyNames = _memory.GetTimingPropertyNames();
                for (int i = 0; i < timingPropertyNames.Count; i++)
                {
                    string name, strInfo;
                    // The range test depends on the numeric order of PropertyName from CL to RAS;
                    // RefreshCmdDelay is the one kept outside that range.
                    PropertyName pName = timingPropertyNames[i];

                    // 필요한 것만 남김 (CL, RCD, RP, RAS, RFC)
                    if ((((int)pName >= (int)PropertyName.CL) && (int)pName <= (int)PropertyName.RAS)
                        || pName == PropertyName.RefreshCmdDelay) // 색상 변경용
                    {
                        if (_memory.GetTimingProperty(value, timingPropertyNames[i], out name, out strInfo))
                        {
                            InfoItemVM iVM = new InfoItemVM(name, strInfo);

                            MemoryItems.Add(iVM);
                            // Add throws if GetTimingPropertyNames lists the same name twice.
                            _memMonitors.Add(timingPropertyNames[i], iVM);
                        }
                    }
                }
            }

            RaisePropertyChanged("MemoryItems");
        }

        void updateMemoryInfos()
        {
            foreach (PropertyName name in _memMonitors.Keys)
            {
                // Rows are updated in place, so the collection and the rows bound to it stay the
                // same.
                _memMonitors[name].Info = getMemInfo(name);
            }

            RaisePropertyChanged("MemoryItems");
        }

        private string getMemInfo(PropertyName name)
        {
            string strName, strInfo;

            // A failed read blanks the row rather than keeping the old value.
            if (_memory.GetTimingProperty(_firstChannelNumber, name, out strName, out strInfo)) return strInfo;

            return "";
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
                // Channel counts outside 1 to 6, including 0, read as "Unknown".
                default: return "Unknown";
            }
        }

        private void timerTick(object sender, EventArgs e)
        {
            // DispatcherTimer ticks on the dispatcher's thread, so the rows are changed there.
            updateMemoryInfos();
        }

        private void onWindowsClosing()
        {
            _timer?.Stop();
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
            => navigationContext.Parameters["Hardware ID"] as string == _hardwareId;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // The timings are not polled while another page is shown.
            _timer?.Stop();

            if(_mainRegionViews != null)
            {
                // With IsNotify set, leaving only clears that flag; otherwise the view model is
                // removed from the RegionView it registered with.
                if (_mainRegionViews.IsNotify) _mainRegionViews.IsNotify = false;
                else _mainRegionViews?.Remove(this);
            }
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            if(_hardwareId == null && navigationContext.Parameters.ContainsKey("Hardware ID"))
            {
                _hardwareId = navigationContext.Parameters["Hardware ID"] as string;
            }

            if(_mainRegionViews == null)
            {
                _mainRegionViews = navigationContext.Parameters["MainRegion"] as RegionView;
            }

            _mainRegionViews?.Register(this);

            if(_timer != null)
            {
                // Refreshes at once so returning to the page does not show stale timings for up to
                // a second.
                updateMemoryInfos();
                _timer.Start();
            }
        }
    }
}
