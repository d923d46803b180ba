/*
 * Builds three read-only lists of name/value pairs for the system information page. Mainboard and
 * BIOS fields come from SMBIOS plus PCI configuration reads, CPU fields from CPUID data and cache
 * descriptors, and memory type, channel count and selected timings from the memory object. All
 * lists are filled once in the constructor. If the ELeetXCtrl singleton is not initialized,
 * initialInformation returns before creating them. A failed PCI read leaves a field blank and a
 * failed memory read drops its row, and navigation only tracks the hardware ID and the main region
 * list.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Prism.Mvvm;
using Prism.Regions;
using W999Lib.Models;
using W999Lib.Hardware.CPU;
using W999Lib.Hardware.Memory;
using MyNetLibrary;
using MemoryType = Z590Lib.Hardware.Memory.MemoryType;
using RegionView = Z590Lib.Models.RegionView;
using Utility = Z590Lib.Models.Utility;

namespace W999Lib.ViewModels.Mains {
    class SystemInfoViewModel : BindableBase, INavigationAware {

        #region INavigationAware members

        /// <summary>
        /// Set by the first navigation that carries a Hardware ID. IsNavigationTarget compares
        /// against it, so this view is reused only for that hardware.
        /// </summary>
        string _hardwareId;
        RegionView _mainRegionViews;

        public bool IsNavigationTarget(NavigationContext navigationContext) {
            string hardwareId = navigationContext.Parameters["Hardware ID"] as string;
            bool isNavigationTarget = hardwareId == _hardwareId;
            return isNavigationTarget;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext) {
            if (_mainRegionViews != null) {
                // A set IsNotify flag is consumed and the view stays registered; otherwise the
                // view is removed from the region list.
                if (_mainRegionViews.IsNotify) {
                    _mainRegionViews.IsNotify = false;
                }
                else {
                    _mainRegionViews?.Remove(this);
                }
            }
        }

        public void OnNavigatedTo(NavigationContext navigationContext) {
            if (_hardwareId == null && navigationContext.Parameters.ContainsKey("Hardware ID")) {
                _hardwareId = navigationContext.Parameters["Hardware ID"] as string;
            }
            if (_mainRegionViews == null) {
                // The region list comes from the first navigation only; later arrivals re-register
                // with that same list.
                _mainRegionViews = navigationContext.Parameters["MainRegion"] as RegionView;
            }
            _mainRegionViews?.Register(this);
        }

        #endregion

        ELeetXCtrl _eLeetX;
        ISupportCPU _cpu;
        Hardware.Memory.IMemory _memory;
        SMBIOS _smbios;
        public ObservableCollection<InfoItemVM> MainboardItems { get; set; }
        public ObservableCollection<InfoItemVM> CpuItems { get; set; }
        public ObservableCollection<InfoItemVM> MemoryItems { get; set; }

        public SystemInfoViewModel() {
            initialInformation();
        }

        void initialInformation() {
            _eLeetX = ELeetXCtrl.Instance;
            // Without an initialized controller no lists are created, so the three item properties
            // remain null.
            if (!_eLeetX.IsInitialized) {
                return;
            }
            _cpu = _eLeetX.CPU;
            _memory = _eLeetX.Memory;
            _smbios = SMBIOS.Instance;
            initialMainboard();
            initialCPU();
            initialMemory();
        }

        void initialMainboard() {
            MainboardItems = new ObservableCollection<InfoItemVM>();
            MainboardItems.Add(new InfoItemVM("Manufacturer", _smbios.Board.ManufacturerName));
            MainboardItems.Add(new InfoItemVM("Model", _smbios.Board.ProductName + " | " + _smbios.Board.Version));
            // Bus 0, device 0, function 0 is read as the chipset and bus 0, device 0x1f, function
            // 0 as the southbridge; each row reads "vendor | device | Rev. XX".
            MainboardItems.Add(new InfoItemVM("Chipset", getPciInfo(MyNetLibrary.WinRing0.Ring0.GetPciAddress(0x00, 0x00, 0))));
            MainboardItems.Add(new InfoItemVM("Southbridge", getPciInfo(MyNetLibrary.WinRing0.Ring0.GetPciAddress(0x00, 0x1f, 0))));
            MainboardItems.Add(new InfoItemVM("Brand", _smbios.BIOS.Vendor));
            MainboardItems.Add(new InfoItemVM("BIOS Version", _smbios.BIOS.Version));
            MainboardItems.Add(new InfoItemVM("Date", _smbios.BIOS.Date));
            byte talk;
            byte max;
            // The three PCI-Express rows appear only when a display device is found. talk is the
            // current link width and max the supported width, each shown as, for example, x16.
            if (getGraphicLinkWidth(out talk, out max)) {
                MainboardItems.Add(new InfoItemVM("Graphic Interface Version", "PCI-Express"));
                MainboardItems.Add(new InfoItemVM("Transfer Rate", "x" + talk.ToString()));
                MainboardItems.Add(new InfoItemVM("Max. Supported", "x" + max.ToString()));
            }
            RaisePropertyChanged("MainboardItems");
        }

        string getPciInfo(uint address) {
            // A field that fails to read or is not recognized stays empty, so an unknown device
            // still gives a row such as "Intel |  | Rev. 0A".
            string vendor = "";
            string device = "";
            string revision = "";
            ushort vendorID;
            // Offsets follow the standard PCI configuration header: vendor ID at 0x00, device ID
            // at 0x02 and revision ID at 0x08.
            if (MyNetLibrary.WinRing0.Ring0.ReadPciConfigWord(address, 0x00, out vendorID)) {
                vendor = getVendorName(vendorID);
            }
            ushort deviceID;
            if (MyNetLibrary.WinRing0.Ring0.ReadPciConfigWord(address, 0x02, out deviceID)) {
                device = getDeviceName(vendorID, deviceID);
            }
            byte rev;
            if (MyNetLibrary.WinRing0.Ring0.ReadPciConfigByte(address, 0x08, out rev)) {
                // X02 gives two uppercase hex digits; for example, revision 7 becomes 07.
                revision = rev.ToString("X02");
            }
            return vendor + " | " + device + " | " + "Rev. " + revision;
        }

        string getVendorName(ushort vendorID) {
            string name = "";
            // Only vendor 0x8086 is named; any other vendor ID gives an empty string.
            if (vendorID == 0x8086) {
                name = "Intel";
            }
            return name;
        }

        string getDeviceName(ushort vendorID, ushort deviceID) {
            string name = "";
            // Only three device IDs under vendor 0x8086 are recognized; any other ID gives an
            // empty string.
            if (vendorID == 0x8086) {
                switch (deviceID) {
                    case 0x191f:
                        name = "Skylake";
                        break;
                    case 0x2020:
                        name = "Skylake-X";
                        break;
                    case 0xa182:
                        name = "C622";
                        break;
                    default:break;
                }
            }
            return name;
        }

        bool getGraphicLinkWidth(out byte talk, out byte max) {
            talk = max = 0;
            // Buses are scanned from 0 to 255 and the search ends at the first display device, so
            // only one is ever reported. Both out values stay 0 when none is found.
            for (int bus = 0; bus <= 255; bus++) {
                if (findDisplay((byte)bus, out talk, out max)) {
                    return true;
                }
            }
            return false;
        }

        bool findDisplay(byte bus, out byte talk, out byte max) {
            max = talk = 0;
            // Probes every device 0–31 and function 0–7 on the bus; a function whose dword read
            // fails is skipped.
            for (byte device = 0; device < 32; device++) {
                for (byte func = 0; func < 8; func++) {
                    uint pciAddress = MyNetLibrary.WinRing0.Ring0.GetPciAddress(bus, device, func);
                    uint data;
                    if (MyNetLibrary.WinRing0.Ring0.ReadPciConfigDword(pciAddress, 0x08, out data)) {
                        // The dword at 0x08 holds the revision in its low byte and the 24-bit
                        // class code above it. After the shift, a top byte of 0x03 is the
                        // display-controller base class.
                        data >>= 8;
                        if ((data & 0xff0000) == 0x030000) {
                            byte b2Cap;
                            if (MyNetLibrary.WinRing0.Ring0.ReadPciConfigByte(pciAddress, 0x34, out b2Cap)) {
                                ushort capWord;
                                byte capID = 0;
                                // Walks the capability list from the pointer at 0x34. Each entry's
                                // low byte is its ID and its high byte the next offset. The walk
                                // stops at ID 0x10 (PCI Express), at a zero next pointer or at a
                                // failed read, leaving b2Cap at the last entry read.
                                byte capnum = b2Cap;
                                while (MyNetLibrary.WinRing0.Ring0.ReadPciConfigWord(pciAddress, capnum, out capWord)) {
                                    capID = (byte)(capWord);
                                    b2Cap = capnum;
                                    capnum = (byte)(capWord >> 8);
                                    if (capID == 0x10 || capnum == 0x00) {
                                        break;
                                    }
                                }
                                uint data2, data3;
                                ushort wData, wData2;
                                // All four reads must succeed. The widths come from bits 9–4 of
                                // Link Capabilities at +0x0C (max) and of Link Status at +0x12
                                // (talk); for example, a status word of 0x0041 gives x4.
                                if (capID == 0x10
                                    && MyNetLibrary.WinRing0.Ring0.ReadPciConfigDword(pciAddress, b2Cap + 0x0c, out data2)
                                    && MyNetLibrary.WinRing0.Ring0.ReadPciConfigDword(pciAddress, b2Cap + 0x2c, out data3)
                                    && MyNetLibrary.WinRing0.Ring0.ReadPciConfigWord(pciAddress, b2Cap + 0x12, out wData)
                                    && MyNetLibrary.WinRing0.Ring0.ReadPciConfigWord(pciAddress, b2Cap + 0x32, out wData2)) {
                                    talk = (byte)(((wData >> 4) & 0x3f));
                                    max = (byte)((data2 >> 4) & 0x3f);
                                    return true;
                                }
                            }
                            // A display device ends the search even when its capability pointer or
                            // link registers cannot be read; talk and max are then left at 0.
                            return true;
                        }
                        // 0x060400 and 0x060401 are PCI-to-PCI bridges. Offset 0x19 is the
                        // secondary bus number, which is searched next when it lies beyond this
                        // bus (0 is a bridge not set up).
                        if (data == 0x060400 || data == 0x060401) {
                            byte bus2;
                            if (MyNetLibrary.WinRing0.Ring0.ReadPciConfigByte(pciAddress, 0x19, out bus2)) {
                                // Only buses numbered above the current one are followed, so each
                                // recursion moves to a higher bus number and the search ends.
                                if (bus2 > bus && findDisplay(bus2, out talk, out max)) {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        void initialCPU() {
            CpuItems = new ObservableCollection<InfoItemVM>();
            GenericCPU gc = _cpu.GenericCPU;
            CpuItems.Add(new InfoItemVM("Name",gc.Name));
            // Underscores in the microarchitecture enum name become hyphens, so A_B shows as A-B.
            string archi = Regex.Replace(gc.SupportMicroArchitecture.ToString(), "_", "-");
            CpuItems.Add(new InfoItemVM("Code Name", archi));
            CpuItems.Add(new InfoItemVM("Package", _smbios.Processor.Package));
            CpuItems.Add(new InfoItemVM("Technology", _cpu.Technology.ToString() + " nm"));
            // Family, model and stepping come from the first CPUID entry only and are shown in hex
            // with no prefix; for example, model 55 shows as 37.
            CPUID cpuid = _cpu.CPUIDs[0][0];
            CpuItems.Add(new InfoItemVM("Family", cpuid.Family.ToString("X")));
            CpuItems.Add(new InfoItemVM("Model", cpuid.Model.ToString("X")));
            CpuItems.Add(new InfoItemVM("Stepping", cpuid.Stepping.ToString("X")));
            CpuItems.Add(new InfoItemVM("Ext. Family", cpuid.ExtFamily.ToString("X")));
            CpuItems.Add(new InfoItemVM("Ext. Model", cpuid.ExtModel.ToString("X")));
            CpuItems.Add(new InfoItemVM("Revision", _cpu.Revision));
            CpuItems.Add(new InfoItemVM("Instructions", getFeatureFlags(cpuid)));
            initialCache();
            // initialCache must have added each of the four keys; a level the CPU does not report
            // makes the indexer throw KeyNotFoundException.
            CpuItems.Add(new InfoItemVM(_cacheKeys[0], _cacheInfos[_cacheKeys[0]]));
            CpuItems.Add(new InfoItemVM(_cacheKeys[1], _cacheInfos[_cacheKeys[1]]));
            CpuItems.Add(new InfoItemVM(_cacheKeys[2], _cacheInfos[_cacheKeys[2]]));
            CpuItems.Add(new InfoItemVM(_cacheKeys[3], _cacheInfos[_cacheKeys[3]]));
            RaisePropertyChanged("CpuItems");
        }

        /// <summary>
        /// Holds one mask for each row of featureFlags and each entry of dd in getFeatureFlags;
        /// only bits set here can be reported.
        /// </summary>
        uint[] featureFlagsMask = {
                0x12186121, 0x06840000, 0x00000000, 0x20010000, 0x2c010820, 0x00000001
            };
        /// <summary>
        /// Names are indexed by row and bit, 32 to a row, and the rows follow the order of dd in
        /// getFeatureFlags.
        /// </summary>
        string[,] featureFlags = {
                {
                    "SSE3", "PCLMULDQ", "DTES64", "MONITOR",
                    "DS-CPL", "VT-x", "SMX", "EIST", "TM2",
                    "SSSE3", "CNXT-ID", "", "FMA3", "CX16", "xTPR", "PDCM",
                    "", "PCID", "DCA", "SSE4.1", "SSE4.2", "x2APIC",
                    "MOVBE", "POPCNT", "TSC-DEADLINE", "AES", "XSAVE", "OSXSAVE",
                    "AVX", "F16C", "RDRAND", ""
                },
                {
                    "FPU", "VME", "DE", "PSE",
                    "TSC", "MSR", "PAE", "MCE",
                    "CX8", "APIC", "", "SEP",
                    "MTRR", "PGE", "MCA", "CMOV",
                    "PAT", "PSE-36", "PSN", "CLFSH",
                    "", "DS", "ACPI", "MMX",
                    "FXSR", "SSE", "SSE2", "SS",
                    "HTT", "TM", "", "PBE"
                },
                {
                    "LAHF", "", "", "",
                    "", "LZCNT", "", "",
                    "", "", "", "",
                    "", "", "", "",
                    "", "", "", "",
                    "", "", "", "",
                    "", "", "", "",
                    "", "", "", ""
                },
                {
                    "", "", "", "",
                    "", "", "", "",
                    "", "", "", "SYSCALL",
                    "", "", "", "",
                    "", "", "", "",
                    "XD", "", "", "",
                    "", "", "1 GB Pages", "RDTSCP",
                    "", "Intel 64", "", ""
                },
                {
                    "FSGSBASE", "", "", "BMI1",
                    "HLE", "AVX2", "", "",
                    "BMI2", "ERMS", "INVPCID", "TSX",
                    "", "", "", "",
                    "AVX512F", "", "RDSEED", "ADX",
                    "", "", "", "",
                    "", "", "AVX512PF", "AVX512ER",
                    "AVX512CD", "SHA", "", ""
                },
                {
                    "PREFETCHWT1", "", "", "",
                    "", "", "", "",
                    "", "", "", "",
                    "", "", "", "",
                    "", "", "", "",
                    "", "", "", "",
                    "", "", "", "",
                    "", "", "", ""
                }
            };
        string getFeatureFlags(CPUID cpuid) {
            string str = "";
            uint[] dd = new uint[6];
            // The six words come from fixed positions of Data and ExtData and must stay in the
            // same row order as featureFlags and featureFlagsMask.
            dd[0] = cpuid.Data[1, 2];
            dd[1] = cpuid.Data[1, 3];
            dd[2] = cpuid.ExtData[1, 2];
            dd[3] = cpuid.ExtData[1, 3];
            dd[4] = cpuid.Data[7, 1];
            dd[5] = cpuid.Data[7, 2];
            for (int ary = 0; ary < 6; ary++) {
                for (int pos = 0; pos < 32; pos++) {
                    // A name is added when its bit is set in both the CPUID word and the mask.
                    // Rows go in order and bits run from 0 to 31; for example, if dd[1] and
                    // featureFlagsMask[1] both have bit 3 set, featureFlags[1,3] is appended after
                    // a comma separator.
                    if ((dd[ary] & featureFlagsMask[ary] & (1 << pos)) != 0) {
                        if (str.Length > 0) {
                            str += ", ";
                        }
                        str += featureFlags[ary, pos];
                    }
                }
            }
            return str;
        }

        string[] _cacheKeys = {
            "L1 Data", "L1 Inst.", "Level 2", "Level 3"
        };
        Dictionary<string, string> _cacheInfos;
        void initialCache() {
            // Rebuilt on every call from the leaf 4 descriptors returned by getCacheParameters.
            _cacheInfos = new Dictionary<string, string>();
            List<CacheParameter> param = getCacheParameters();
            foreach (CacheParameter cp in param) {
                // Each field is stored minus one, hence the +1 on each. Size is ways × partitions
                // × line size × sets; for example, 8 × 1 × 64 × 64 = 32768 bytes, which goes to
                // ShowSize as 32 after dividing by 1024.
                uint way = ((cp.ebx >> 22) & 0x3ff) + 1;
                uint partitions = ((cp.ebx >> 12) & 0x3ff) + 1;
                uint lineSize = (cp.ebx & 0xfff) + 1;
                uint sets = cp.ecx + 1;
                uint size = way * partitions * lineSize * sets;
                uint level = (cp.eax >> 5) & 0x7;
                uint type = (cp.eax & 0x1f);
                string _info;
                // The outer switch goes by EAX bits 7–5 (the level) and the inner one by bits 4–0
                // (the type: 1 data, 2 instruction, 3 unified). Entries
                // matching no case are dropped. A second entry for the same key makes
                // Dictionary.Add throw ArgumentException.
                switch (level) {
                    case 1:
                        // Level 1 and level 2 entries are shown per core, with the core count as a
                        // multiplier; level 3 has no multiplier.
                        _info = _cpu.CoreCount.ToString() + " x " + Utility.ShowSize(size / 1024) + " | " + way.ToString() + "-way";
                        switch (type) {
                            case 1:
                                _cacheInfos.Add(_cacheKeys[0], _info);
                                break;
                            case 2:
                                _cacheInfos.Add(_cacheKeys[1], _info);
                                break;
                        }
                        break;
                    case 2:
                        _info = _cpu.CoreCount.ToString() + " x " + Utility.ShowSize(size / 1024) + " | " + way.ToString() + "-way";
                        _cacheInfos.Add(_cacheKeys[2], _info);
                        break;
                    case 3:
                        _info =  Utility.ShowSize(size / 1024) + " | " + way.ToString() + "-way";
                        _cacheInfos.Add(_cacheKeys[3], _info);
                        break;
                }
            }
        }

        /// <summary>
        /// Holds the four registers returned for one CPUID subleaf.
        /// </summary>
        public struct CacheParameter {
            public uint eax;
            public uint ebx;
            public uint ecx;
            public uint edx;
        };

        List<CacheParameter> getCacheParameters() {
            List<CacheParameter> param = new List<CacheParameter>();
            // Pins the CPUID calls to the thread of the first CPUID entry through a one-bit
            // affinity mask; for example, thread 2 gives mask 0b100.
            ulong affinityMask = 1ul << _cpu.CPUIDs[0][0].Thread;
            uint subleaf = 0;
            while (true) {
                CacheParameter p;
                if (MyNetLibrary.WinRing0.Ring0.CpuidTx(0x00000004, subleaf, out p.eax, out p.ebx, out p.ecx, out p.edx, affinityMask)) {
                    // Reads subleaves from 0 upward until the cache-type field in EAX bits 4–0 is
                    // 0 or the call fails; the entry that ends the loop is not kept.
                    if ((p.eax & 0x1f) == 0) {
                        break;
                    }
                    param.Add(p);
                }
                else {
                    break;
                }
                subleaf++;
            }
            return param;
        }

        void initialMemory() {
            MemoryItems = new ObservableCollection<InfoItemVM>();
            uint value;
            // Each row is added only when its property reads successfully.
            if (_memory.GetProperty(PropertyName.MemoryType, out value)) {
                MemoryType m = (MemoryType)value;
                MemoryItems.Add(new InfoItemVM("Type",m.ToString()));
            }
            if (_memory.GetProperty(PropertyName.MemoryChannels, out value)) {
                MemoryItems.Add(new InfoItemVM("Channels #", getMemoryChannels(value)));
            }
            // The value read here is reused as the channel number passed to GetTimingProperty for
            // every timing.
            if (_memory.GetProperty(PropertyName.FirstChannelNumber, out value)) {
                List<PropertyName> groups = _memory.GetTimingPropertyNames();
                for (int i = 0; i < groups.Count; i++) {
                    string label;
                    string val;
                    PropertyName p = groups[i];
                    // Relies on the declaration order of PropertyName: every name from RC through
                    // RAS is included, plus RefreshCmdDelay, and other timings are skipped.
                    if((p >= PropertyName.RC && p <= PropertyName.RAS) || p == PropertyName.RefreshCmdDelay) {
                        if (_memory.GetTimingProperty(value, groups[i], out label, out val)) {
                            MemoryItems.Add(new InfoItemVM(label, val));
                        }
                    }
                }
            }
            RaisePropertyChanged("MemoryItems");
        }

        string getMemoryChannels(uint value) {
            string str;
            // Channel counts 1–6 map to names; 0 or anything above 6 shows as Unknown.
            switch(value) {
                case 0x01:
                    str = "Single";
                    break;
                case 0x02:
                    str = "Dual";
                    break;
                case 0x03:
                    str = "Triple";
                    break;
                case 0x04:
                    str = "Quad";
                    break;
                case 0x05:
                    str = "Penta";
                    break;
                case 0x06:
                    str = "Hexa";
                    break;
                default:
                    str = "Unknown";
                    break;
            }
            return str;
        }
    }
}
