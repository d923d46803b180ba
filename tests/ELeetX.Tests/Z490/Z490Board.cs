using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using ELeetX.Core;
using ELeetX.Core.Events;
using MyNetLibrary;
using MyNetLibrary.WinRing0;
using Prism.Events;
using Stubs;
using Z490Lib;
using Z490Lib.Hardware.MCU;
using Z490Lib.Models.LEDs;
using ELeetX.Tests.Z590Module;
using static MyNetLibrary.SMBIOS;

namespace ELeetX.Tests.Z490Module
{
    /// <summary>
    /// A Z490 DARK (E499) as data for the machine stand-in: the machine of Z590Board with an 8-core,
    /// 16-thread Comet Lake i7-10700K, its memory timings where Comet Lake keeps them, the Vcore
    /// regulator's page 1, the board's limits in SMBIOS and the LED MCU on the SMBus at 0x58.
    /// </summary>
    internal class Z490Board : Z590Board
    {
        public readonly SmbusMcu Mcu;

        public Z490Board()
        {
            Smbios = SmbiosTable("Z490 DARK", (SystemInfoMode.RingMesh, 8, 48, 0), (SystemInfoMode.BCLK, 9000, 12000, 10000),
                (SystemInfoMode.VcoreAdaptiveTarget, 800, 1400, 0), (SystemInfoMode.VcoreAdaptiveOffset, 0x81F4, 300, 0));
            var brand = Encoding.ASCII.GetBytes("Intel(R) Core(TM) i7-10700K CPU @ 3.80GHz".PadRight(48, '\0'));
            for (int t = 0; t < Threads; t++)
            {
                ulong mask = 1UL << t;
                SetCpuid(1, 0, 0xA0655, (uint)t << 24 | 16 << 16, 0, 0x30, mask);
                for (uint leaf = 0; leaf < 3; leaf++)
                    SetCpuid(0x80000002 + leaf, 0, word(brand, 16 * leaf), word(brand, 16 * leaf + 4), word(brand, 16 * leaf + 8), word(brand, 16 * leaf + 12), mask);
            }
            SetMailbox(0x1E, 0x07, 0, 46 << 8 | 16);        // tRAS 46, tRP 16
            SetMailbox(0x1E, 0x0B, 0, 0x08080808);           // turnarounds 8
            SetMailbox(0x1E, 0x0C, 0, 0x08080808);
            SetMailbox(0x1E, 0x11, 0, 8);                    // tCKE 8
            SetMemoryDword(Mchbar + 0x4000, 46 << 8 | 16);
            SetMemoryDword(Mchbar + 0x4400, 46 << 8 | 16);
            Vr.Set(0x00, 1);
            Vr.Set(0x21, 0xB0, 0x04);                        // Vcore 1.200 V
            Vr.Set(0xF0, 0, 0);
            Mcu = AddSmbusDevice(0x58, new SmbusMcu((byte)ProductID.Z490, (byte)ProductID.IAP, 1, 33));
        }

        private static uint word(byte[] b, uint i) => BitConverter.ToUInt32(b, (int)i);

        private static readonly Lazy<Z490Board> _started = new Lazy<Z490Board>(start);

        /// <summary>
        /// What the program's start recorded and published, whether the LED controller opened the
        /// MCU for writing and the product and version it read, when the board module started.
        /// </summary>
        public static new ProductInfo Initialized { get; private set; }
        public static new bool? Supported { get; private set; }
        public static bool LedWriteEnabled { get; private set; }
        public static (string, string) LedInformation { get; private set; }

        /// <summary>
        /// The board as the program starts it: plugged in, and the first time its module started.
        /// </summary>
        public static new Z490Board Start()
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

        private static Z490Board start()
        {
            var board = new Z490Board();
            board.plug();
            var ea = new EventAggregator();
            var done = new ManualResetEventSlim();
            ea.GetEvent<Initialized>().Subscribe(info => { Initialized = info; done.Set(); });
            AppProperties.SupportLibs = new Dictionary<string, bool>();
            new Z490LibModule(ea, null).OnInitialized(null);
            done.Wait(20000);
            Supported = AppProperties.SupportLibs.TryGetValue("Z490", out bool supported) ? supported : (bool?)null;
            LedWriteEnabled = board.Mcu.IsWriteEnabled;
            var led = (Z490LEDCtrl)Z490Lib.Models.ELeetXCtrl.Instance.LEDCtrl;
            LedInformation = (led.Product, led.McuVersion);
            return board;
        }
    }
}
