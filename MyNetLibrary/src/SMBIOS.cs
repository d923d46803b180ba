using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using SmartFan.UI.Models;
using SmartFan.UI.Structures;

namespace MyNetLibrary {
    /// <summary>
    /// The firmware's SMBIOS table, read once: BIOS (type 0), baseboard (type 2), processor (type 4),
    /// memory devices (type 17), the board's overclocking limits (OEM type 0xE0) and fan defaults
    /// (OEM type 0xE1). On Windows the raw table comes from GetSystemFirmwareTable('RSMB'); Use gives
    /// another raw table in its place.
    /// </summary>
    public class SMBIOS {
        private static SMBIOS instance;
        private static readonly object _lock = new object();

        public static SMBIOS Instance {
            get {
                lock (_lock) {
                    if (instance == null)
                        instance = new SMBIOS(readFirmwareTable());
                    return instance;
                }
            }
        }

        /// <summary>
        /// Parses rawSMBiosData (RawSMBIOSData as 'RSMB' returns it: 8-byte header, then the
        /// structures) and makes it the Instance from now on.
        /// </summary>
        public static void Use(byte[] rawSMBiosData) {
            lock (_lock)
                instance = new SMBIOS(rawSMBiosData);
        }

        /// <summary>
        /// The values an OEM type 0xE0 entry holds for one setting: limits and default, each an
        /// unsigned 16-bit field.
        /// </summary>
        public struct InfoStruct {
            public int Min;
            public int Max;
            public int Default;
        }

        /// <summary>
        /// The settings of the OEM table, numbered as the table's entries name them.
        /// </summary>
        public enum SystemInfoMode : byte {
            Core0Ratio = 1, AllCoreRatio, RingMesh, BCLK, FuseCoreCount, CCDCount, CCXCount,
            CCD0_CCX0_Raito, CCD0_CCX1_Raito, CCD1_CCX0_Raito, CCD1_CCX1_Raito,
            VcoreMode, VcoreOverride, VcoreOffset, VcoreOverrideTarget, VcoreAdaptiveTarget, VcoreAdaptiveOffset,
            VGTOverrideTarget, VGTAdaptiveTarget, VGTAdaptiveOffset, CpuSocOverride, CpuSocOffset,
            VSA, VCCIO, VCCIO_AUX, VCCST, VCCSTG, VCCPLL, VCCPLL_OC, PCHVoltage, PLL1d8V, VDDP, VDDP_ALW,
            DIMMVoltage, DIMMVoltage0, DIMM_VREF_A, DIMM_VREF_B, DIMM_VTT, MEM_VPP,
            CPU_1d8V_ALW, CPU_3d3V_ALW, SB_1d8V_ALW, SB_CLDO, SB_SOC, SB_SOC_ALW,
            // Memory timings, named as the boards' TimingType names them.
            tCKE, tFAW, tRAS, tREFI, tRFC, tRP, tRRD_sg, tRRD_dg,
            tRDRD_sg, tRDRD_dg, tRDRD_dr, tRDRD_dd, tRDWR_sg, tRDWR_dg, tRDWR_dr, tRDWR_dd,
            tWRRD_sg, tWRRD_dg, tWRRD_dr, tWRRD_dd, tWRWR_sg, tWRWR_dg, tWRWR_dr, tWRWR_dd,
            // The Z690/Z790 boards' entries, named as their voltage rails and memory timings.
            AtomL2CacheOverrideTarget = 0x80, AtomL2CacheAdaptiveTarget, AtomL2CacheAdaptiveOffset,
            SA, CPUAVCCIN, PVDDQ_AB, CPUVTT, VCCANA, PVDDQ_CD, CPUVCCIO,
            DramRefreshInterval, RefreshCycle, ReturnDataControl, DramCasLatency, DramRasToCasDelay,
            DramRasPrecharge, DramRasActiveTime, TrfcTime, TrcdTime, TrcTime, GearDownMode,
            TrdrdscTime, TrdrdscTimeD, TrdrdscTimeL, TrdrddTime, TwrwrscTime, TwrwrscTimeD, TwrwrscTimeL,
            TwrwrddTime, Twrrd_sg_Time, Twrrd_dg_Time, Twrrd_dr_Time, Twrrd_dd_Time,
            TrdwrSgTime, TrdwrDgTime, TrdwrDrTime, TrdwrDdTime,
        }

        public class BIOSInformation {
            public string Vendor { get; internal set; }
            public string Version { get; internal set; }
            public string Date { get; internal set; }
        }

        public class BaseBoardInformation {
            public string ManufacturerName { get; internal set; }
            public string ProductName { get; internal set; }
            public string Version { get; internal set; }
        }

        public class ProcessorInformation {
            /// <summary>The socket designation, e.g. "LGA1200".</summary>
            public string Package { get; internal set; }
        }

        public BIOSInformation BIOS { get; } = new BIOSInformation();
        public BaseBoardInformation Board { get; } = new BaseBoardInformation();
        public ProcessorInformation Processor { get; } = new ProcessorInformation();

        /// <summary>Installed memory in KB.</summary>
        public ulong MemorySize { get; private set; }

        /// <summary>Installed memory devices (type 17 with a size).</summary>
        public int MemoryCount { get; private set; }

        /// <summary>Bit n set when the n-th memory device (table order) is installed; two slots a channel.</summary>
        public ushort MemoryChannelsMask { get; private set; }

        /// <summary>Bit 0 of the OEM table's flags byte.</summary>
        public bool IsExtremeOCMode { get; private set; }

        public Dictionary<SystemInfoMode, InfoStruct> SystemInfos { get; } = new Dictionary<SystemInfoMode, InfoStruct>();

        /// <summary>The fans' firmware defaults (OEM type 0xE1); empty when the table has none.</summary>
        public FanStruct[] FanInfos { get; private set; } = new FanStruct[0];

        private const byte OemLimits = 0xE0;
        private const byte OemFans = 0xE1;

        private SMBIOS(byte[] raw) {
            if (raw == null || raw.Length < 8)
                return;
            int end = Math.Min(raw.Length, 8 + (int)BitConverter.ToUInt32(raw, 4));
            int device = 0;
            for (int offset = 8; offset + 4 <= end;) {
                byte type = raw[offset], length = raw[offset + 1];
                if (length < 4 || offset + length > end)
                    break;
                var strings = new List<string>();
                int next = readStrings(raw, offset + length, end, strings);
                Func<int, string> str = i => i < length && raw[offset + i] > 0 && raw[offset + i] <= strings.Count ? strings[raw[offset + i] - 1] : null;
                Func<int, int> word = i => i + 1 < length ? BitConverter.ToUInt16(raw, offset + i) : 0;
                switch (type) {
                    case 0:
                        BIOS.Vendor = str(0x04);
                        BIOS.Version = str(0x05);
                        BIOS.Date = str(0x08);
                        break;
                    case 2:
                        Board.ManufacturerName = str(0x04);
                        Board.ProductName = str(0x05);
                        Board.Version = str(0x06);
                        break;
                    case 4:
                        Processor.Package = str(0x04);
                        break;
                    case 17:
                        ulong size = memoryDeviceSize(word(0x0C), length > 0x1F ? BitConverter.ToUInt32(raw, offset + 0x1C) : 0);
                        if (size > 0) {
                            MemorySize += size;
                            MemoryCount++;
                            if (device < 16)
                                MemoryChannelsMask |= (ushort)(1 << device);
                        }
                        device++;
                        break;
                    case OemLimits:
                        if (length > 4)
                            IsExtremeOCMode = (raw[offset + 4] & 1) != 0;
                        for (int i = 5; i + 7 <= length; i += 7)
                            SystemInfos[(SystemInfoMode)raw[offset + i]] = new InfoStruct {
                                Min = word(i + 1), Max = word(i + 3), Default = word(i + 5)
                            };
                        break;
                    case OemFans:
                        var formatted = new byte[length];
                        Array.Copy(raw, offset, formatted, 0, length);
                        FanInfos = new FanBiosInfo(type, (ushort)word(2), formatted, strings.ToArray()).FanInfos.ToArray();
                        break;
                    case 127: // end of table
                        return;
                }
                offset = next;
            }
        }

        // The strings after a structure's formatted area, each ending with 0, the set with another
        // 0; returns where the next structure starts.
        private static int readStrings(byte[] raw, int offset, int end, List<string> strings) {
            if (offset + 1 < end && raw[offset] == 0 && raw[offset + 1] == 0)
                return offset + 2;
            int start = offset;
            for (; offset < end; offset++) {
                if (raw[offset] != 0)
                    continue;
                strings.Add(Encoding.ASCII.GetString(raw, start, offset - start).Trim());
                start = offset + 1;
                if (offset + 1 < end && raw[offset + 1] == 0)
                    return offset + 2;
            }
            return end;
        }

        // Type 17 Size: 0 none, 0xFFFF unknown, bit 15 set for KB units, 0x7FFF for the extended
        // size (MB) at 0x1C. In KB.
        private static ulong memoryDeviceSize(int size, uint extendedSize) {
            if (size == 0 || size == 0xFFFF)
                return 0;
            if (size == 0x7FFF)
                return (ulong)(extendedSize & 0x7FFFFFFF) * 1024;
            return (size & 0x8000) != 0 ? (ulong)(size & 0x7FFF) : (ulong)size * 1024;
        }

        private static byte[] readFirmwareTable() {
            const uint RSMB = 0x52534D42;
            try {
                uint size = NativeMethods.GetSystemFirmwareTable(RSMB, 0, null, 0);
                if (size == 0)
                    return null;
                var buffer = new byte[size];
                return NativeMethods.GetSystemFirmwareTable(RSMB, 0, buffer, size) == size ? buffer : null;
            } catch (DllNotFoundException) {
                return null;
            } catch (EntryPointNotFoundException) {
                return null;
            }
        }

        private static class NativeMethods {
            [DllImport("kernel32.dll", SetLastError = true)]
            public static extern uint GetSystemFirmwareTable(uint firmwareTableProviderSignature, uint firmwareTableID, byte[] firmwareTableBuffer, uint bufferSize);
        }
    }
}
