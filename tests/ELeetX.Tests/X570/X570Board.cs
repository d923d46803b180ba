using System;
using System.Collections.Generic;
using System.Reflection;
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
using X570Lib;
using Z590Lib.Hardware.SMBUS;
using static MyNetLibrary.SMBIOS;

namespace ELeetX.Tests.X570Module
{
    /// <summary>
    /// An X570 DARK (A579) with a 4-core, 8-thread Matisse CPU (one CCD of two CCXs), as data for
    /// the machine stand-in: the SMBIOS table, CPUID of each thread, the P-state MSRs, the SMU's
    /// message registers and the memory controller in SMN space, the FCH's BCLK registers, the EC
    /// sensors and the SMBus voltage regulators. Its LED MCU is not found, as on Z590Board.
    /// </summary>
    internal class X570Board : Machine
    {
        public const uint SmbusBase = 0xB00;                 // the FCH's SMBus, where the program looks on AMD
        public const uint SmuMessage = 0x3B10530, SmuResponse = 0x3B1057C, SmuArgument = 0x3B109C4;
        public const ulong FchBclk = 0xFED80E10, FchBclkMode = 0xFED80E08, FchBclkSend = 0xFED80E40;
        public const int Threads = 8;

        public readonly SmbusDevice Vr;      // RAA229004: page 0 Vcore, page 1 SoC
        public readonly SmbusDevice Dimm;    // UP1816P, output register 1
        /// <summary>The SMU messages received, with their first argument.</summary>
        public readonly List<(uint message, uint argument)> SmuRequests = new List<(uint, uint)>();
        /// <summary>The SMU takes messages but never answers them.</summary>
        public bool SmuSilent;
        public byte[] Smbios = Z590Board.SmbiosTable("X570 DARK",
            (SystemInfoMode.CCDCount, 1, 1, 1), (SystemInfoMode.CCXCount, 2, 2, 2), (SystemInfoMode.FuseCoreCount, 4, 4, 4),
            (SystemInfoMode.AllCoreRatio, 2000, 5000, 3600),
            (SystemInfoMode.CCD0_CCX0_Raito, 2000, 5000, 4200), (SystemInfoMode.CCD0_CCX1_Raito, 2000, 5000, 4100),
            (SystemInfoMode.BCLK, 9600, 11800, 10000));

        public X570Board()
        {
            var brand = Encoding.ASCII.GetBytes("AMD Ryzen 3 3300X 4-Core Processor".PadRight(48, '\0'));
            for (int t = 0; t < Threads; t++)
            {
                ulong mask = 1UL << t;
                SetCpuid(0, 0, 0x10, word("Auth"), word("cAMD"), word("enti"), mask);
                SetCpuid(1, 0, 0x00870F10, (uint)t << 24 | 8 << 16, 0, 0x10, mask);  // Matisse, TSC
                SetCpuid(0x0B, 0, 1, 2, 0x100, (uint)t, mask);
                SetCpuid(0x0B, 1, 3, 8, 0x201, (uint)t, mask);
                SetCpuid(0x80000000, 0, 0x8000001D, 0, 0, 0, mask);
                for (uint leaf = 0; leaf < 3; leaf++)
                    SetCpuid(0x80000002 + leaf, 0, word(brand, 16 * leaf), word(brand, 16 * leaf + 4), word(brand, 16 * leaf + 8), word(brand, 16 * leaf + 12), mask);
                SetCpuid(0x80000005, 0, 0, 0, 0x20080140, 0x20080140, mask);       // L1 32 KB 8-way
                SetCpuid(0x80000006, 0, 0, 0, 0x02006140, 32 << 18, mask);         // L2 512 KB 8-way, L3 16 MB
                SetCpuid(0x8000001D, 3, 0, 15 << 22, 0, 0, mask);                  // L3 16-way
            }

            SetMsr(0xC0010293, 8 << 8 | 144);   // current P-state: 200 * 144 / 8 = x36.00
            SetMsr(0xC0010064, 8 << 8 | 144);   // P0: 2 * 144 / 8 = 36

            SetPciConfigDword(0, 0, 0, 0x00, 0x14801022);  // host bridge, SMN window
            SetSmn(0x59800, 45 * 8 << 21);                 // CPU 45 °C
            SetSmn(0x50200, 48);                           // UMC0: MEMCLK 1600 MHz, 1T
            SetSmn(0x50204, 18 << 24 | 18 << 16 | 36 << 8 | 16); // tRCD_WR, tRCD_RD 18, tRAS 36, tCL 16
            SetSmn(0x50208, 18 << 16);                     // tRP 18
            SetSmn(0x50260, 560);                          // tRFC

            SetMemoryDword(FchBclk, 0);                    // 100.00 MHz
            SetMemoryDword(FchBclkMode, 1);
            SetMemoryDword(FchBclkSend, 0);

            SetEcMemory(0xC400, (byte)'B', (byte)'8');
            SetEcMemory(0xC45C, 0x40, 0x2F);               // +12V 12.096 V
            SetEcMemory(0xC47E, 50, 60);                   // chipset, VRM
            SetEcMemory(0xC4A0, 0xB0, 0x04);               // pump 1200 RPM

            SetSmbusHost(SmbusBase);
            Vr = AddSmbusDevice(0xC0, true);
            foreach (byte page in new byte[] { 1, 0 })
            {
                Vr.Set(0x00, page);
                Vr.Set(0xF0, 0, 0);                        // adaptive, offset 0
                Vr.Set(0x23, 0, 0);
            }
            Dimm = AddSmbusDevice(0x20);
            Dimm.Set(0x01, 0);
        }

        private static uint word(string s) => word(Encoding.ASCII.GetBytes(s), 0);
        private static uint word(byte[] b, uint i) => BitConverter.ToUInt32(b, (int)i);

        /// <summary>
        /// The SMU: a message written to its message register is done at once (response 1); the
        /// TjMax/TDP message 0x23 answers 95 °C and 105 W in its first argument.
        /// </summary>
        protected override void WriteSmn(uint address, uint value)
        {
            base.WriteSmn(address, value);
            if (address != SmuMessage)
                return;
            SmuRequests.Add((value, GetSmn(SmuArgument)));
            if (value == 0x23)
                SetSmn(SmuArgument, 105 << 16 | 95);
            if (!SmuSilent)
                SetSmn(SmuResponse, 1);
        }

        private static readonly Lazy<X570Board> _started = new Lazy<X570Board>(start);

        public static ProductInfo Initialized { get; private set; }
        public static bool? Supported { get; private set; }

        /// <summary>
        /// The board as the program starts it: plugged in, and the first time its module started.
        /// </summary>
        public static X570Board Start()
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

        private static X570Board start()
        {
            var board = new X570Board();
            board.plug();
            // The SMBus layer is one per process, as a machine has one board: this board's
            // hardware gets an SMBus of its own and the one other boards' tests use is kept.
            var smbus = typeof(SMBUS).GetField("_lazyInstance", BindingFlags.NonPublic | BindingFlags.Static);
            object other = smbus.GetValue(null);
            smbus.SetValue(null, Activator.CreateInstance(other.GetType(), (Func<SMBUS>)(() => (SMBUS)Activator.CreateInstance(typeof(SMBUS), true))));
            var ea = new EventAggregator();
            var done = new ManualResetEventSlim();
            ea.GetEvent<Initialized>().Subscribe(info => { Initialized = info; done.Set(); });
            AppProperties.SupportLibs = new Dictionary<string, bool>();
            new X570LibModule(ea, null).OnInitialized(null);
            done.Wait(20000);
            smbus.SetValue(null, other);
            Supported = AppProperties.SupportLibs.TryGetValue("X570", out bool supported) ? supported : (bool?)null;
            return board;
        }
    }
}
