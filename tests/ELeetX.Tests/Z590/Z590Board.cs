using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using ELeetX.Core;
using ELeetX.Core.Events;
using MachineStandIn;
using MyNetLibrary;
using MyNetLibrary.WinRing0;
using Prism.Events;
using ZensaLix.Hardwares;
using Z590Lib;
using static MyNetLibrary.SMBIOS;

namespace ELeetX.Tests.Z590Module
{
    /// <summary>
    /// A Z590 DARK (E599) with an 8-core, 16-thread Rocket Lake CPU, as data for the machine
    /// stand-in: the SMBIOS table, CPUID of each thread, MSRs, the overclocking mailbox, the EC
    /// sensors, the SMBus voltage regulators and clock generator and MCHBAR timings. Its LED MCU is
    /// not found (the LED controller's colour methods need WPF), so the profiles hold no LED part.
    /// </summary>
    internal class Z590Board : Machine
    {
        public const uint SmbusBase = 0xEFA0;
        public const uint Mchbar = 0xFED10000;
        public const int Threads = 16;

        public readonly SmbusDevice Vr;        // ISL69269: page 0 VSA, page 2 Vcore
        public readonly SmbusDevice Dimm;      // ISL69138
        public readonly SmbusDevice Vccio;     // UP1816P, output register 2
        public readonly SmbusDevice ClockGen;
        public byte[] Smbios = SmbiosTable("Z590 DARK", (SystemInfoMode.RingMesh, 8, 48, 0), (SystemInfoMode.BCLK, 9000, 12000, 10000));

        public Z590Board()
        {
            for (int t = 0; t < Threads; t++)
            {
                ulong mask = 1UL << t;
                SetCpuid(0, 0, 0x0B, word("Genu"), word("ntel"), word("ineI"), mask);
                SetCpuid(1, 0, 0xA0671, (uint)t << 24 | 16 << 16, 0, 0x30, mask);
                SetCpuid(6, 0, 1, 0, 0, 0, mask);
                SetCpuid(4, 0, 0x21, 11 << 22 | 63, 63, 0, mask);     // L1 data 48 KB
                SetCpuid(4, 1, 0x22, 7 << 22 | 63, 63, 0, mask);      // L1 instruction 32 KB
                SetCpuid(4, 2, 0x43, 7 << 22 | 63, 1023, 0, mask);    // L2 512 KB
                SetCpuid(4, 3, 0x63, 15 << 22 | 63, 16383, 0, mask);  // L3 16 MB
                SetCpuid(0x0B, 0, 1, 2, 0x100, (uint)t, mask);
                SetCpuid(0x0B, 1, 4, 16, 0x201, (uint)t, mask);
                SetCpuid(0x80000000, 0, 0x80000004, 0, 0, 0, mask);
                var brand = Encoding.ASCII.GetBytes("11th Gen Intel(R) Core(TM) i9-11900K @ 3.50GHz".PadRight(48, '\0'));
                for (uint leaf = 0; leaf < 3; leaf++)
                    SetCpuid(0x80000002 + leaf, 0, word(brand, 16 * leaf), word(brand, 16 * leaf + 4), word(brand, 16 * leaf + 8), word(brand, 16 * leaf + 12), mask);
            }

            SetMsr(0xCE, 1 << 28 | 35 << 8);                 // ratio limits programmable, ratio 35
            SetMsr(0x1AD, 0x323335);                         // ratios 53, 51, 50 ...
            SetMsr(0x1AE, 0x080402);                         // ... for cores 1-2, 3-4, 5-8
            SetMsr(0x198, (ulong)0x2800 << 32 | 50 << 8);    // 1.250 V, ratio 50
            SetMsr(0x199, 50 << 8);
            SetMsr(0x19C, 0x80000000 | 35 << 16);            // 35 below TjMax
            SetMsr(0x1A2, 100 << 16);                        // TjMax 100
            SetMsr(0x606, 3);                                // 1/8 W
            SetMsr(0x614, 1000);                             // 125 W
            SetMsr(0x620, 0x0830);
            SetMsr(0x621, 43);
            SetMsr(0x64F, 0);

            SetMailbox(0x01, 0, 0, 0x100);                   // overclocking supported
            SetMailbox(0x02, 0, 0, 0x33333535);              // default ratios 53, 53, 51, 51,
            SetMailbox(0x02, 1, 0, 0x32323232);              // 50, 50, 50, 50
            SetMailbox(0x03, 0, 0, 0x100 | 0x800 | 32);      // 100 MHz reference, 2 channels, multiplier 32
            SetMailbox(0x05, 0, 0, 100000);                  // bus clock 100.000 MHz
            SetMailbox(0x10, 0, 0, 53);                      // core domain: ratio 53, adaptive, no offset
            SetMailbox(0x10, 2, 0, 43);                      // ring domain
            SetMailbox(0x14, 0, 0, 0);
            SetMailbox(0x18, 0, 0, 0);
            SetMailbox(0x1E, 0x01, 0, 420 << 16 | 8000);     // tRFC 420, tREFI 8000
            SetMailbox(0x1E, 0x05, 0, 46 << 9 | 16);         // tRAS 46, tRP 16
            SetMailbox(0x1E, 0x06, 0, 4 << 13 | 6 << 8 | 32); // tRRD_dg 4, tRRD_sg 6, tFAW 32
            for (byte register = 0x07; register <= 0x0A; register++)
                SetMailbox(0x1E, register, 0, 0x08080808);   // turnarounds 8
            SetMailbox(0x1E, 0x0D, 0, 8);                    // tCKE 8
            SetMailbox(0x1C, 0, 0, 53);                      // per-core ratio, per thread as well
            for (int t = 0; t < Threads; t++)
            {
                SetMailbox(0x1C, 0, 0, 53, 1UL << t);
                SetMailbox(0x10, 0, 0, 53, 1UL << t);
            }

            SetPciConfigDword(0, 0, 0, 0x48, Mchbar | 1);
            SetPciConfigDword(0, 0, 0, 0xE4, 1 << 3);       // memory overclocking
            SetMemoryDword(Mchbar + 0x4000, 46 << 9 | 16);  // tRAS 46, tRCD/tRP 16
            SetMemoryDword(Mchbar + 0x4070, 16 << 16);      // tCL 16
            SetMemoryDword(Mchbar + 0x4400, 46 << 9 | 16);
            SetMemoryDword(Mchbar + 0x4470, 16 << 16);
            SetMemoryDword(Mchbar + 0x5E00, 0);             // gear 1

            SetEcMemory(0xC400, (byte)'B', (byte)'8');
            SetEcMemory(0xC458, 0xB0, 0x04);                 // VCC 1.200 V
            SetEcMemory(0xC45C, 0x76, 0x2F);                 // +12V 12.150 V
            SetEcMemory(0xC47D, 45, 50, 35);                 // CPU, PWM, SYS temperatures
            SetEcMemory(0xC4A0, 0xB0, 0x04);                 // CPU_FAN1 1200 RPM

            SetPciConfigDword(0, 31, 4, 0x08, 0x0C050010);
            SetPciConfigDword(0, 31, 4, 0x20, SmbusBase | 1);
            SetSmbusHost(SmbusBase);
            Vr = AddSmbusDevice(0xCA, true);
            Vr.Set(0x00, 0);
            Vr.Set(0x21, 0x47, 0x04);                        // VSA 1.050 V + offset 45
            Vr.Set(0xF0, 0, 0);
            Vr.Set(0x00, 2);
            Vr.Set(0x21, 0xE2, 0x04);                        // Vcore 1.250 V
            Vr.Set(0xF0, 0, 0);
            Dimm = AddSmbusDevice(0xC6, true);
            Dimm.Set(0x00, 0);
            Dimm.Set(0x21, 0xC9, 0x04);                      // 1.200 V + offset 25
            Dimm.Set(0xF0, 0, 0);
            Vccio = AddSmbusDevice(0x24);
            Vccio.Set(0x02, 0);
            ClockGen = AddSmbusDevice(0xD2);
            ClockGen.Set(0x00, 0x10, 0x27);                  // 100.00 MHz
        }

        private static uint word(string s) => word(Encoding.ASCII.GetBytes(s), 0);
        private static uint word(byte[] b, uint i) => BitConverter.ToUInt32(b, (int)i);

        /// <summary>
        /// A raw SMBIOS table as 'RSMB' gives it: BIOS, baseboard, processor, two 16 GB DIMMs in
        /// slots 1 and 3, the OEM limits (mode, min, max, default) and the end.
        /// </summary>
        public static byte[] SmbiosTable(string product, params (SystemInfoMode mode, int min, int max, int def)[] infos)
        {
            var table = new List<byte>();
            table.AddRange(structure(0, new byte[14] { 1, 2, 0, 0, 3, 0, 0, 0, 0, 0, 0, 0, 0, 0 }, "Vendor", "1.05", "03/01/2021"));
            table.AddRange(structure(2, new byte[4] { 1, 2, 3, 0 }, "Board Maker", product, "1.0.1"));
            table.AddRange(structure(4, new byte[22] { 1, 3, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0 }, "LGA1200"));
            for (int slot = 0; slot < 4; slot++)
            {
                var device = new byte[30];
                if (slot % 2 == 1)
                    BitConverter.GetBytes((ushort)16384).CopyTo(device, 0x0C - 4);
                table.AddRange(structure(17, device));
            }
            var oem = new List<byte> { 0 };
            foreach (var (mode, min, max, def) in infos)
            {
                oem.Add((byte)mode);
                oem.AddRange(BitConverter.GetBytes((ushort)min));
                oem.AddRange(BitConverter.GetBytes((ushort)max));
                oem.AddRange(BitConverter.GetBytes((ushort)def));
            }
            table.AddRange(structure(0xE0, oem.ToArray()));
            table.AddRange(structure(127, new byte[0]));
            return new byte[] { 0, 3, 4, 0 }.Concat(BitConverter.GetBytes(table.Count)).Concat(table).ToArray();
        }

        internal static IEnumerable<byte> structure(byte type, byte[] formatted, params string[] strings)
        {
            var bytes = new List<byte> { type, (byte)(4 + formatted.Length), 0, 0 };
            bytes.AddRange(formatted);
            foreach (var s in strings)
                bytes.AddRange(Encoding.ASCII.GetBytes(s + "\0"));
            bytes.AddRange(strings.Length == 0 ? new byte[2] : new byte[1]);
            return bytes;
        }

        private static readonly Lazy<Z590Board> _started = new Lazy<Z590Board>(start);

        /// <summary>
        /// What the program's start recorded and published when the board module started.
        /// </summary>
        public static ProductInfo Initialized { get; private set; }
        public static bool? Supported { get; private set; }

        /// <summary>
        /// The board as the program starts it: plugged in, and the first time its module started
        /// (OnInitialized, which awaits ELeetXCtrl.InitializeAsync).
        /// </summary>
        public static Z590Board Start()
        {
            var board = _started.Value;
            board.plug();
            return board;
        }

        private void plug()
        {
            SMBIOS.Use(Smbios);
            Ring0.Use(this);
            Ring0.Open();
            HidDevice.Finder = (vid, pid, page, exclusive) => new List<IHidDevice>();
        }

        private static Z590Board start()
        {
            var board = new Z590Board();
            board.plug();
            var ea = new EventAggregator();
            var done = new ManualResetEventSlim();
            ea.GetEvent<Initialized>().Subscribe(info => { Initialized = info; done.Set(); });
            AppProperties.SupportLibs = new Dictionary<string, bool>();
            new Z590LibModule(ea, null).OnInitialized(null);
            done.Wait(20000);
            Supported = AppProperties.SupportLibs.TryGetValue("Z590", out bool supported) ? supported : (bool?)null;
            return board;
        }
    }
}
