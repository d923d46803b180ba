using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ELeetX.Core;
using MyNetLibrary;
using MyNetLibrary.WinRing0;
using Prism.Events;
using Xunit;
using Z490Lib;
using Z490Lib.Hardware.CPU;
using Z490Lib.Hardware.MCU;
using Z490Lib.Hardware.Memory;
using Z490Lib.Models;
using Z490Lib.Models.LEDs;
using Z490Lib.ViewModels.Mains;
using Z590Lib.Hardware;
using Z590Lib.Hardware.BCLK;
using Z590Lib.Models.LEDs.LightingEffects;
using ELeetX.Tests.Z590Module;
using ValueType = Z490Lib.Hardware.CPU.ValueType;

namespace ELeetX.Tests.Z490Module
{
    /// <summary>
    /// The board's jobs on the Z490 DARK of Z490Board, started once through the module; each test
    /// checks what it sets itself. The main page, navigation, hotkeys, setup dialog, firmware check,
    /// temperature lighting and LED on/off hold WPF types (Color, the views) and are not run here.
    /// </summary>
    [Collection("Ring0")]
    public class Z490Tests
    {
        private static ELeetXCtrl eLeetX => ELeetXCtrl.Instance;

        [Fact]
        public void StartsTheBoardAndItsHardware()
        {
            Z490Board.Start();
            Assert.True(Z490Board.Supported);
            Assert.Equal(("Z490Main", "E499"), (Z490Board.Initialized.ViewName, Z490Board.Initialized.HardwareId));
            Assert.Equal(GenericCPU.MicroArchitecture.CometLake, eLeetX.CPU.GenericCPU.SupportMicroArchitecture);
            Assert.Equal((8, 16), (eLeetX.CPU.CoreCount, eLeetX.CPU.ThreadCount));
            Assert.IsType<CometMemoryCtrl>(eLeetX.MemoryCtrl);
            Assert.IsType<Z490Bclk>(eLeetX.BclkCtrl);
            Assert.True(Z490Board.LedWriteEnabled);
            Assert.Equal(("Z490", "1.33"), Z490Board.LedInformation);

            // Another board is recorded as not supported and starts nothing.
            SMBIOS.Use(Z590Board.SmbiosTable("Z590 DARK"));
            AppProperties.SupportLibs = new Dictionary<string, bool>();
            new Z490LibModule(new EventAggregator(), null).OnInitialized(null);
            Assert.False(AppProperties.SupportLibs["Z490"]);
        }

        [Fact]
        public void StartsTheCpuWhenTheMailboxRefusesItsDefaultRatios()
        {
            Z490Board.Start();
            var cpuids = eLeetX.CPU.CPUIDs;
            try
            {
                plug(new RefusingMailbox(0x02));
                var start = new Thread(() => new IntelCPU_CometLake(0, cpuids, null)) { IsBackground = true };
                start.Start();
                Assert.True(start.Join(10000));
            }
            finally
            {
                Z490Board.Start();
            }
        }

        [Fact]
        public void ReadsTheMemoryWhenTheMailboxRefusesItsMultiplier()
        {
            Z490Board.Start();
            try
            {
                plug(new RefusingMailbox(0x03));
                var memory = new CometMemory();
                Assert.False(memory.GetProperty(PropertyName.MemoryFrequency, out _));
                Assert.True(memory.GetTimingProperty(0, PropertyName.CycleTime, out _, out string info) && info == "46 clocks");
            }
            finally
            {
                Z490Board.Start();
            }
        }

        [Fact]
        public void SummarisesCpuClocksAndMemory()
        {
            Z490Board.Start();
            var cpu = eLeetX.CPU;
            cpu.UpdateMonitor();
            Assert.Equal(("Intel Core i7-10700K", 125, 100, "Q0"), (cpu.GenericCPU.Name, cpu.GenericCPU.MaxTDP, cpu.TjMax, cpu.Revision));
            Assert.Equal((50, 5000f, 1.25f, 65f), (cpu.Multipliers[7], cpu.CoreClocks[7], cpu.CoreVoltages[7], cpu.CoreTemperatures[7]));
            Assert.Equal((100f, 4300f), (cpu.BusClock, cpu.MeshClock));

            var memory = eLeetX.Memory;
            Assert.True(memory.GetProperty(PropertyName.MemoryFrequency, out uint frequency) && frequency == 1600000);
            Assert.True(memory.GetProperty(PropertyName.FirstChannelNumber, out uint channel));
            Assert.True(memory.GetTimingProperty(channel, PropertyName.CycleTime, out string name, out string info));
            Assert.Equal(("tRAS", "46 clocks"), (name, info));
        }

        [Fact]
        public void AppliesAndDefaultsRatiosAndVoltages()
        {
            var board = Z490Board.Start();
            board.SetMsr(0x1AD, 0x323335);
            board.SetMsr(0x1AE, 0x080402);
            var vm = new OverClockingViewModel(null, null);
            vm.RatioItems[0].Ratio = 52; // core 1 follows down from 53
            var vsa = vm.VoltageItems.Single(i => i.Name == "VSA");
            vsa.SelectedIndex = vsa.VoltageItems.IndexOf("1.100");
            vm.ApplyCommand.Execute();
            Assert.Equal((0x323334ul, 0x080402ul), (board.GetMsr(0x1AD), board.GetMsr(0x1AE)));
            Assert.Equal(52u, board.GetMailbox(0x10, 0, 0) & 0xFF);
            board.Vr.Set(0x00, 0);
            Assert.Equal(new byte[] { 0x79, 0x04 }, board.Vr.Get(0x21)); // 1100 + offset 45

            // Default: the firmware's ratios, the ring at the slowest core's within the board's 48,
            // VSA at 1.050 V.
            vm.DefaultCommand.Execute();
            Assert.Equal((0x323335ul, 48ul), (board.GetMsr(0x1AD), board.GetMsr(0x620) & 0xFF));
            board.Vr.Set(0x00, 0);
            Assert.Equal(new byte[] { 0x47, 0x04 }, board.Vr.Get(0x21));
            foreach (var item in vm.VoltageItems.Where(i => i.VolCtrl.IsSupportMonitor))
                item.IsMonitor = false;
        }

        [Fact]
        public void SetsMemoryTimings()
        {
            var board = Z490Board.Start();
            var vm = new MemoryViewModel(null, null);
            vm.SliderItems.Single(i => i.Name == "tRAS").Value = 48;
            vm.ApplyCommand.Execute();
            Assert.Equal((uint)(48 << 8 | 16), board.GetMailbox(0x1E, 0x07, 0)); // tRP kept
        }

        [Fact]
        public void MonitorsVoltagesTemperaturesAndFans()
        {
            Z490Board.Start();
            var vm = new MonitoringViewModel(null);
            Assert.Equal(new[] { "1.200 V", "12.150 V" }, vm.VoltageItems.Take(2).Select(i => i.Value));
            Assert.Equal(new[] { "45 °C", "50 °C", "35 °C" }, vm.TempItems.Select(i => i.Value));
            Assert.Equal("1200 RPM", vm.FanItems[0].Value);
        }

        [Fact]
        public void ShowsSystemInformation()
        {
            Z490Board.Start();
            var info = new SystemInfoViewModel(null);
            Assert.Contains(info.MainboardItems, i => i.Name == "Model" && i.Info == "Z490 DARK (1.0.1)");
            Assert.Contains(info.CpuItems, i => i.Name == "Code Name" && i.Info == "Comet Lake");
        }

        [Fact]
        public void LightsAZoneOverTheMcu()
        {
            var board = Z490Board.Start();
            var led = (Z490LEDCtrl)eLeetX.LEDCtrl;
            // Speed 75 is a 3000 ms cycle within the MCU's Rainbow range 1000-20000 (default 5000).
            Assert.True(led.Mcu.SetRainbow(LedZone.EXT_ARGB, 200, 75));
            Assert.Equal(new byte[] { 200, 0xB8, 0x0B, 0 }, board.Mcu.Get(200));
            Assert.True(led.Mcu.GetRainbow(LedZone.EXT_ARGB, out byte brightness, out int speed));
            Assert.Equal((200, 75), (brightness, speed));
            Assert.True(led.Mcu.GetLedMode(LedZone.EXT_ARGB, out var mode));
            Assert.Equal(LightEffect.Rainbow, led.McuLEDModeToLightEffect(mode));
            Assert.True(led.Mcu.GetLedMode(LedZone.EXT_RGB, out mode) && mode == LEDLightEffectMode.StaticOff);
        }

        [Fact]
        public void SavesLoadsAndDeletesProfiles()
        {
            Z490Board.Start();
            // The LED part of a profile builds its effect models with WPF's Color, missing here: the
            // controller is marked failed, as on a NOP mode read back, and profiles leave it out.
            ((Z490LEDCtrl)eLeetX.LEDCtrl).McuLEDModeToLightEffect(LEDLightEffectMode.NOP);
            var profiles = ELeetXProfile.Instance;
            eLeetX.CPU.GetCoreRatios(out var ratios);
            eLeetX.MemoryCtrl.GetTimingValue(TimingType.tRFC, ValueType.Current, out uint tRFC);
            profiles.SaveProfile(3);
            Assert.True(profiles.IsProfileData(3));

            Assert.True(eLeetX.MemoryCtrl.SetTiming(TimingType.tRFC, tRFC + 10));
            profiles.LoadProfile(3);
            Assert.True(eLeetX.MemoryCtrl.GetTimingValue(TimingType.tRFC, ValueType.Profile, out uint loaded) && loaded == tRFC);
            Assert.True(eLeetX.CPU.GetCoreRatios(out var loadedRatios, ValueType.Profile));
            Assert.Equal(ratios, loadedRatios);

            profiles.DeleteProfile(3);
            Assert.False(profiles.IsProfileData(3));
        }

        private static void plug(Z490Board board)
        {
            Ring0.Use(board);
            Ring0.Open();
        }

        /// <summary>
        /// The Z490 DARK whose overclocking mailbox refuses one command.
        /// </summary>
        private class RefusingMailbox : Z490Board
        {
            private readonly byte _command;

            public RefusingMailbox(byte command) { _command = command; }

            public override bool Wrmsr(uint index, uint eax, uint edx) => (index != 0x150 || (byte)edx != _command) && base.Wrmsr(index, eax, edx);
        }
    }
}
