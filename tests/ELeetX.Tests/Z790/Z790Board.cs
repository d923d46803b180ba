using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using ELeetX.Core;
using ELeetX.Core.Events;
using ELeetX.Tests.Z590Module;
using MachineStandIn;
using MyNetLibrary;
using MyNetLibrary.WinRing0;
using Prism.Events;
using ZensaLix.Hardwares;
using Z790Lib;
using static MyNetLibrary.SMBIOS;

namespace ELeetX.Tests.Z790Module
{
    /// <summary>
    /// A Z790 DARK (E799) with a 6 P-core, 8 E-core Raptor Lake CPU (threads 0-11 on the P
    /// cores, 12-19 one on each E core), as data for the machine stand-in: the SMBIOS table with
    /// its limits and fan defaults, CPUID of each thread, MSRs, the overclocking mailbox, the EC
    /// sensors and fan pages, the SMBus voltage regulators and clock generator, and MCHBAR. Its
    /// LED MCU is not found at the start, so the profiles hold no LED part.
    /// </summary>
    internal class Z790Board : Machine
    {
        public const uint Mchbar = 0xFED10000;
        public const int PThreads = 12, Threads = 20;

        public readonly SmbusDevice Vcore;     // RAA229131, page 0
        public readonly SmbusDevice Sa;        // MP2940A
        public readonly SmbusDevice ClockGen;
        public readonly byte[] Smbios = SmbiosTable("Z790 DARK");

        public Z790Board()
        {
            var brand = Encoding.ASCII.GetBytes("13th Gen Intel(R) Core(TM) i5-13600K".PadRight(48, '\0'));
            for (int t = 0; t < Threads; t++)
            {
                ulong mask = 1UL << t;
                bool atom = t >= PThreads;
                uint apic = atom ? (uint)(16 + 2 * (t - PThreads)) : (uint)t;
                SetCpuid(0, 0, 0x20, word("Genu"), word("ntel"), word("ineI"), mask);
                SetCpuid(1, 0, 0xB0671, apic << 24, 1 << 28 | 1 << 20 | 1, 1 << 26 | 1 << 25 | 1 << 23, mask);
                SetCpuid(0x0B, 0, 1, 2, 0x100, apic, mask);
                SetCpuid(0x0B, 1, 7, Threads, 0x201, apic, mask);
                SetCpuid(0x1A, 0, (atom ? 0x20u : 0x40u) << 24, 0, 0, 0, mask);
                SetCpuid(0x80000000, 0, 0x80000004, 0, 0, 0, mask);
                SetCpuid(0x80000001, 0, 0, 0, 0, 1 << 29, mask);
                for (uint leaf = 0; leaf < 3; leaf++)
                    SetCpuid(0x80000002 + leaf, 0, word(brand, 16 * leaf), word(brand, 16 * leaf + 4), word(brand, 16 * leaf + 8), word(brand, 16 * leaf + 12), mask);
                SetMailbox(0x10, 0, 0, 51, mask);            // own core voltage: adaptive, no offset
                SetMailbox(0x1C, 0, 0, 0, mask);             // no ratio limit of its own
                if (atom)
                    SetMsr(0x198, (ulong)0x2000 << 32 | 39 << 8, mask);   // 1.000 V, ratio 39
            }

            SetMsr(0xCE, 1 << 28 | 35 << 8);                 // ratio limits programmable
            SetMsr(0x1AD, 0x3133);                           // P cores: 51 up to core 2, 49 ...
            SetMsr(0x1AE, 0x0602);                           // ... up to core 6
            SetMsr(0x650, 0x27);                             // E cores: 39 ...
            SetMsr(0x651, 0x08);                             // ... up to core 8
            SetMsr(0x198, (ulong)0x2800 << 32 | 51 << 8);    // P cores: 1.250 V, ratio 51
            SetMsr(0x199, 51 << 8);
            SetMsr(0x19C, 0x80000000 | 35 << 16);            // 35 below TjMax
            SetMsr(0x1A2, 100 << 16);                        // TjMax 100
            SetMsr(0x606, 3);                                // 1/8 W
            SetMsr(0x614, 1000);                             // 125 W
            SetMsr(0x620, 0x0827);                           // ring 8 to 39
            SetMsr(0x621, 39);
            SetMsr(0x64F, 0);

            SetMailbox(0x01, 0, 0, 0x100);                   // overclocking supported
            SetMailbox(0x02, 0, 0, 0x31313333);              // P cores' default ratios 51, 51, 49, 49,
            SetMailbox(0x02, 1, 0, 0x3131);                  // 49, 49
            SetMailbox(0x02, 0, 1, 0x27272727);              // E cores' 39
            SetMailbox(0x02, 1, 1, 0x27272727);
            SetMailbox(0x03, 0, 0, 0x800);                   // 2 channels
            SetMailbox(0x05, 0, 0, 100000);                  // bus clock 100.000 MHz
            SetMailbox(0x10, 0, 0, 51);                      // core domain: ratio 51, adaptive, no offset
            SetMailbox(0x10, 2, 0, 39);                      // ring domain
            SetMailbox(0x1E, 7, 0, 40 << 10);                // tCL 40
            SetMailbox(0x1E, 8, 0, 40 << 15 | 40 << 9 | 77); // tRP 40, tRCD 40, tRAS 77

            SetPciConfigDword(0, 0, 0, 0x48, Mchbar | 1);
            SetPciConfigDword(0, 0, 0, 0xE4, 1 << 3);        // memory overclocking
            SetMemoryDword(Mchbar + 0xE000, 0x10);           // channel 0 present
            SetMemoryDword(Mchbar + 0xE004, 40 << 10);       // tCL 40
            SetMemoryDword(Mchbar + 0xE008, 40 << 15 | 40 << 9 | 77);
            SetMemoryDword(Mchbar + 0xE088, 1 << 3);         // 2T
            SetMemoryDword(Mchbar + 0x5E00, 1 << 12 | 1 << 8 | 30); // 2 x 30, divisor 1: 6000 MHz

            SetEcMemory(0xC400, (byte)'B', (byte)'8');
            SetEcMemory(0xC406, 3);                          // fan control version
            SetEcMemory(0xC460, 0xE2, 0x04);                 // CpuCore (index 8) 1.250 V
            SetEcMemory(0xC47D, 45, 50);                     // CpuTemp, TMPIN1
            SetEcMemory(0xC4A0, 0xB0, 0x04);                 // CpuFan 1200 RPM

            SetPciConfigDword(0, 31, 4, 0x08, 0x0C050010);
            SetPciConfigDword(0, 31, 4, 0x20, Z590Board.SmbusBase | 1);
            SetSmbusHost(Z590Board.SmbusBase);
            Vcore = AddSmbusDevice(0xC0, true);
            Vcore.Set(0x00, 0);
            Vcore.Set(0x21, 0xB0, 0x04);                     // 1.200 V
            Vcore.Set(0x23, 0, 0);
            Vcore.Set(0xF0, 0, 0);
            Sa = AddSmbusDevice(0x40);
            Sa.Set(0x21, 86, 0);                             // (86 + 19) x 10 = 1.050 V
            ClockGen = AddSmbusDevice(0xD2);
            ClockGen.Set(0x00, 0x10, 0x27);                  // BCLK 100.00 MHz
            ClockGen.Set(0x02, 0x10, 0x27);                  // PEG/DMI 100.00 MHz
        }

        private static uint word(string s) => word(Encoding.ASCII.GetBytes(s), 0);
        private static uint word(byte[] b, uint i) => BitConverter.ToUInt32(b, (int)i);

        /// <summary>
        /// Z590Board's table with this board's limits, and before its end the fans' defaults (OEM
        /// type 0xE1: 22 bytes a fan): the CPU fan in mode 1 on sensor 0 at 60 %, tolerance 2,
        /// steps up 2 down 1, curve 20-90 °C to 20-100 %.
        /// </summary>
        public static byte[] SmbiosTable(string product)
        {
            var table = Z590Board.SmbiosTable(product,
                (SystemInfoMode.RingMesh, 8, 50, 0), (SystemInfoMode.BCLK, 9000, 12000, 10000),
                (SystemInfoMode.VcoreOverrideTarget, 800, 1500, 1200), (SystemInfoMode.VcoreAdaptiveTarget, 800, 1500, 0),
                (SystemInfoMode.VcoreAdaptiveOffset, 0x81F4, 500, 0), (SystemInfoMode.SA, 800, 1500, 1050),
                (SystemInfoMode.DramCasLatency, 20, 80, 40), (SystemInfoMode.DramRasToCasDelay, 10, 63, 40)).ToList();
            var fans = new byte[8 * 22];
            new byte[] { 1, 0, 60, 0, 2, 0x21, 20, 30, 40, 50, 60, 70, 80, 90, 20, 30, 40, 50, 60, 70, 80, 100 }.CopyTo(fans, 0);
            table.InsertRange(table.Count - 6, Z590Board.structure(0xE1, fans));
            var raw = table.ToArray();
            BitConverter.GetBytes(raw.Length - 8).CopyTo(raw, 4);
            return raw;
        }

        private static readonly Lazy<Z790Board> _started = new Lazy<Z790Board>(start);

        /// <summary>
        /// What the program's start recorded and published when the board module started.
        /// </summary>
        public static ProductInfo Initialized { get; private set; }
        public static bool? Supported { get; private set; }

        /// <summary>
        /// The board as the program starts it: plugged in, and the first time its module started
        /// (OnInitialized, which maps the board name and awaits ELeetXCtrl.InitializeAsync).
        /// </summary>
        public static Z790Board Start()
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

        private static Z790Board start()
        {
            var board = new Z790Board();
            board.plug();
            var ea = new EventAggregator();
            var done = new ManualResetEventSlim();
            ea.GetEvent<Initialized>().Subscribe(info => { Initialized = info; done.Set(); });
            AppProperties.SupportLibs = new Dictionary<string, bool>();
            new Z790LibModule(ea, null).OnInitialized(null);
            done.Wait(20000);
            Supported = AppProperties.SupportLibs.TryGetValue("Z790", out bool supported) ? supported : (bool?)null;
            return board;
        }
    }
}
