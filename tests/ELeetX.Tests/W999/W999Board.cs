using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using ELeetX.Core;
using ELeetX.Core.Events;
using ELeetX.Tests.Z590Module;
using MachineStandIn;
using MyNetLibrary;
using MyNetLibrary.WinRing0;
using Prism.Events;
using W999Lib;

namespace ELeetX.Tests.W999Module
{
    /// <summary>
    /// A W999 with a 28-core Xeon W-3175X (one thread a core), as data for the machine stand-in:
    /// the SMBIOS table, CPUID of each thread, MSRs, the overclocking mailbox, the EC sensors and
    /// the first memory channel's timing registers.
    /// </summary>
    internal class W999Board : Machine
    {
        public const int Cores = 28;
        public const byte MemoryBus = 0x3A;
        public byte[] Smbios = Z590Board.SmbiosTable("W999");

        public W999Board()
        {
            var brand = Encoding.ASCII.GetBytes("Intel(R) Xeon(R) W-3175X CPU @ 3.10GHz".PadRight(48, '\0'));
            for (int t = 0; t < Cores; t++)
                SetCpuid(0, 0, 7, word("Genu"), word("ntel"), word("ineI"), 1UL << t);
            SetCpuid(1, 0, 0x50654, 0, 0, 0x10);                     // stepping H0, TSC
            for (int t = 0; t < Cores; t++)
                SetCpuid(1, 0, 0x50654, (uint)t << 24 | Cores << 16, 0, 0x10, 1UL << t);
            SetCpuid(4, 0, 0x21, 7 << 22 | 63, 63, 0);                 // L1 data 32 KB
            SetCpuid(4, 1, 0x22, 7 << 22 | 63, 63, 0);                 // L1 instruction 32 KB
            SetCpuid(4, 2, 0x43, 15 << 22 | 63, 1023, 0);              // L2 1 MB
            SetCpuid(4, 3, 0x63, 10 << 22 | 63, 36863, 0);             // L3 24.75 MB
            SetCpuid(6, 0, 0x41, 0, 0, 0);                             // core and package sensors
            SetCpuid(0x80000000, 0, 0x80000004, 0, 0, 0);
            for (uint leaf = 0; leaf < 3; leaf++)
                SetCpuid(0x80000002 + leaf, 0, word(brand, 16 * leaf), word(brand, 16 * leaf + 4), word(brand, 16 * leaf + 8), word(brand, 16 * leaf + 12));

            SetMsr(0xCE, 1 << 28 | 31 << 8);                 // ratio limits programmable, ratio 31
            SetMsr(0x1AD, 0x26282A2B);                       // ratios 43, 42, 40, 38 ...
            SetMsr(0x1AE, 0x1C180402);                       // ... up to cores 2, 4, 24, 28
            SetMsr(0x199, 0xFF << 8);
            SetMsr(0x198, (ulong)0x2000 << 32 | 40 << 8);    // 1.000 V, ratio 40
            SetMsr(0x19C, 0x80000000 | 40 << 16);            // 40 below TjMax
            SetMsr(0x1B1, 0x80000000 | 35 << 16);
            SetMsr(0x1A2, 100 << 16);                        // TjMax 100
            SetMsr(0x1FC, 2);                                // eight ratio groups
            SetMsr(0x606, 3);                                // 1/8 W
            SetMsr(0x614, 2040);                             // 255 W
            SetMsr(0x620, 0x0C18);                           // mesh 24
            SetMsr(0x621, 24);
            SetMsr(0x64F, 0);
            SetMsr(0x300, 1UL << 63 | (ulong)MemoryBus << 16);

            SetMailbox(0x03, 0, 0, 0x100 | 32);              // 100 MHz reference, multiplier 32
            SetMailbox(0x10, 0, 0, 43);                      // core domain: ratio 43, adaptive, no offset
            SetMailbox(0x10, 2, 0, 24);                      // mesh domain
            SetMailbox(0x10, 3, 0, 0);                       // uncore (I/O) domain

            SetPciConfigDword(0, 0, 0, 0x00, 0x20208086);
            SetPciConfigDword(0, 0, 0, 0x08, 0x06000004);
            SetPciConfigDword(MemoryBus, 10, 2, 0x200, 1 << 26 | 36 << 20 | 16 << 10 | 16 << 5 | 16); // 2T, tRAS 36, tCL/tRP/tRCD 16
            SetPciConfigDword(MemoryBus, 10, 2, 0x204, 6);   // tRRD 6
            SetPciConfigDword(MemoryBus, 10, 2, 0x20C, 52);  // tRC 52
            SetPciConfigDword(MemoryBus, 10, 2, 0x214, 420u << 15 | 8000); // tRFC 420

            SetEcMemory(0xC400, (byte)'B', (byte)'8');
            SetEcMemory(0xC458, 0xB0, 0x04);                 // VCC 1.200 V
            SetEcMemory(0xC45C, 0x76, 0x2F);                 // +12V 12.150 V
            SetEcMemory(0xC47D, 45, 50, 35);                 // CPU, PWM, SYS temperatures
            SetEcMemory(0xC4A4, 0xB0, 0x04);                 // SYS_FAN1 1200 RPM
        }

        private static uint word(string s) => word(Encoding.ASCII.GetBytes(s), 0);
        private static uint word(byte[] b, uint i) => BitConverter.ToUInt32(b, (int)i);

        private static readonly Lazy<W999Board> _started = new Lazy<W999Board>(start);

        /// <summary>
        /// What the module recorded and published when it started.
        /// </summary>
        public static ProductInfo Initialized { get; private set; }
        public static bool? Supported { get; private set; }

        /// <summary>
        /// The board as the program starts it: plugged in, and the first time its module started.
        /// </summary>
        public static W999Board Start()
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
        }

        private static W999Board start()
        {
            var board = new W999Board();
            board.plug();
            var ea = new EventAggregator();
            var done = new ManualResetEventSlim();
            ea.GetEvent<Initialized>().Subscribe(info => { Initialized = info; done.Set(); });
            AppProperties.SupportLibs = new Dictionary<string, bool>();
            new W999LibModule(ea, null).OnInitialized(null);
            done.Wait(20000);
            Supported = AppProperties.SupportLibs.TryGetValue("W999", out bool supported) ? supported : (bool?)null;
            return board;
        }
    }
}
