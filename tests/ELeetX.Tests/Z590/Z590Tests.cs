using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ELeetX.Core;
using MyNetLibrary;
using MyNetLibrary.WinRing0;
using Prism.Events;
using Stubs;
using Xunit;
using ZensaLix.Hardwares;
using Z590Lib;
using Z590Lib.Hardware;
using Z590Lib.Hardware.CPU;
using Z590Lib.Hardware.Memory;
using Z590Lib.Hardware.PerCore;
using Z590Lib.Models;
using Z590Lib.Models.LEDs;
using Z590Lib.Models.LEDs.LightingEffects;
using Z590Lib.ViewModels.Mains;
using LEDMode = ZensaLix.Hardwares.Z590.LEDMode;
using LEDZone = ZensaLix.Hardwares.Z590.LEDZone;
using ValueType = Z590Lib.Hardware.CPU.ValueType;

namespace ELeetX.Tests.Z590Module
{
    /// <summary>
    /// The board's jobs on the Z590 DARK of Z590Board, started once through the module; each test
    /// checks what it sets itself.
    /// </summary>
    [Collection("Ring0")]
    public class Z590Tests
    {
        private static ELeetXCtrl eLeetX => ELeetXCtrl.Instance;

        [Fact]
        public void StartsTheBoardMainboardFirst()
        {
            Z590Board.Start();
            Assert.True(Z590Board.Supported);
            Assert.Equal("Z590Main", Z590Board.Initialized.ViewName);
            Assert.Equal("E599", Z590Board.Initialized.HardwareId);
            Assert.Equal(MicroArchitecture.RocketLake, eLeetX.CPU.SupportMicroArchitecture);
            Assert.Equal((8, 16), (eLeetX.CPU.CoreCount, eLeetX.CPU.ThreadCount));
            Assert.NotNull(eLeetX.MemoryCtrl);
            Assert.NotNull(eLeetX.PerCoreCtrl);

            // Another board is recorded as not supported and starts nothing.
            SMBIOS.Use(Z590Board.SmbiosTable("Z490 DARK"));
            AppProperties.SupportLibs = new Dictionary<string, bool>();
            new Z590LibModule(new EventAggregator(), null).OnInitialized(null);
            Assert.False(AppProperties.SupportLibs["Z590"]);
        }

        [Fact]
        public void SummarisesCpuClocksAndMemory()
        {
            Z590Board.Start();
            var cpu = eLeetX.CPU;
            cpu.UpdateMonitor();
            Assert.Equal("11th Gen Intel Core i9-11900K", ((IHardware)cpu).Name);
            Assert.Equal((125, 100, "B0"), (cpu.MaxTDP, cpu.TjMax, cpu.Revision));
            Assert.Equal((50, 5000f, 1.25f, 65f), (cpu.Multipliers[7], cpu.CoreClocks[7], cpu.CoreVoltages[7], cpu.CoreTemperatures[7]));
            Assert.Equal((100f, 4300f), (cpu.BusClock, cpu.MeshClock));

            var memory = eLeetX.Memory;
            Assert.True(memory.GetProperty(PropertyName.MemoryFrequency, out uint frequency));
            Assert.Equal(1600000u, frequency);
            Assert.True(memory.GetTimingProperty(0, PropertyName.CasLatency, out string name, out string info));
            Assert.Equal(("tCL", "16 clocks"), (name, info));
            Assert.True(memory.GetTimingProperty(0, PropertyName.CommandRate, out _, out info));
            Assert.Equal("1T", info);
        }

        /// <summary>
        /// The board with a processor whose overclocking mailbox does not answer.
        /// </summary>
        private class BoardWithoutMailbox : Z590Board
        {
            public override bool Rdmsr(uint index, out uint eax, out uint edx)
            {
                eax = edx = 0;
                return index != 0x150 && base.Rdmsr(index, out eax, out edx);
            }
        }

        [Fact]
        public async Task ReadsTheCpuAndMemoryWithoutTheMailbox()
        {
            Z590Board.Start();
            var cpuids = eLeetX.CPU.CPUIDs;
            Ring0.Use(new BoardWithoutMailbox());
            Ring0.Open();
            try
            {
                var cpu = Task.Run(() => new RocketLakeCPU(0, cpuids));
                Assert.Same(cpu, await Task.WhenAny(cpu, Task.Delay(10000)));
                Assert.False((await cpu).IsSupportOC);

                var memory = new RocketMemory();
                Assert.False(memory.GetProperty(PropertyName.MemoryFrequency, out _));
                Assert.True(memory.GetTimingProperty(0, PropertyName.CasLatency, out _, out string info));
                Assert.Equal("16 clocks", info);
            }
            finally
            {
                Z590Board.Start();
            }
        }

        [Fact]
        public void AppliesPackageAndRingRatios()
        {
            var board = Z590Board.Start();
            var cpu = eLeetX.CPU;
            Assert.True(cpu.SetCoreRatios(new List<int> { 52, 52, 52, 52, 50, 50, 50, 50 }));
            // Two segments: 52 up to core 4, 50 up to core 8; the ratio also goes to the mailbox.
            Assert.Equal((0x3234ul, 0x0804ul), (board.GetMsr(0x1AD), board.GetMsr(0x1AE)));
            Assert.Equal(52u, board.GetMailbox(0x10, 0, 0) & 0xFF);
            Assert.Equal(52u, board.GetMailbox(0x1C, 0, 0, 1UL << 5));
            Assert.True(cpu.GetCoreRatios(out var ratios));
            Assert.Equal(new[] { 52, 52, 52, 52, 50, 50, 50, 50 }, ratios);

            Assert.True(cpu.SetMeshRatio(40));
            Assert.Equal(0x0828ul, board.GetMsr(0x620));
            Assert.Equal(40u, board.GetMailbox(0x10, 2, 0));
        }

        [Fact]
        public void AppliesVoltagesAndBclk()
        {
            var board = Z590Board.Start();
            var vsa = eLeetX.Mainboard.SuperIOmain.VoltageControls.Single(v => v.Name == "VSA");
            vsa.VoltageUI = "1.100";
            Assert.True(vsa.Apply());
            board.Vr.Set(0x00, 0);
            Assert.Equal(new byte[] { 0x79, 0x04 }, board.Vr.Get(0x21)); // 1100 + offset 45

            // The page's row: its list box, cleared when its items change, gives -1.
            var row = new VoltageItemVM(vsa, VoltageItemVM.VoltageType.Normal, false) { SelectedIndex = 3 };
            row.SelectedIndex = -1;
            row.UiToCtrl();
            Assert.Equal((3, row.VoltageItems[3]), (row.SelectedIndex, vsa.VoltageUI));

            var vcore = eLeetX.CPU.VoltageControls.Single(v => v.Name == "Vcore");
            vcore.IsOverrideUI = false;
            vcore.VoltageUI = "1.300";
            vcore.OffsetUI = "-0.050";
            Assert.True(vcore.Apply());
            uint domain = board.GetMailbox(0x10, 0, 0);
            Assert.Equal((1331u, 0x7CDu, 0u), ((domain >> 8) & 0xFFF, domain >> 21, domain & 0x100000));

            Assert.True(eLeetX.BclkCtrl.SetBclk(10250));
            Assert.Equal(10250, eLeetX.BclkCtrl.GetBclk());
            Assert.False(eLeetX.BclkCtrl.SetBclk(12001));
        }

        [Fact]
        public void AppliesPerCoreRatiosAndWritesTheirProfile()
        {
            var board = Z590Board.Start();
            var perCore = eLeetX.PerCoreCtrl;
            var ratios = new List<int> { 53, 53, 52, 52, 51, 51, 50, 50 };
            Assert.True(perCore.SetPerCoreRatios(ratios));
            Assert.Equal(0x3535353535353535ul, board.GetMsr(0x1AD));
            Assert.Equal(51u, board.GetMailbox(0x1C, 0, 0, 1UL << 9));
            Assert.True(perCore.GetPerCoreRatios(out var read));
            Assert.Equal(ratios, read);

            Assert.True(perCore.GetProfile(out var profile));
            Assert.Equal("PerCore=53,53,52,52,51,51,50,50", profile[0]);
            Assert.StartsWith("Vcores=False,0,0|False,0,0|", profile[1]);
        }

        [Fact]
        public void SetsMemoryTimingsInTheirRanges()
        {
            var board = Z590Board.Start();
            var memory = eLeetX.MemoryCtrl;
            Assert.Equal(24, memory.GetTimings().Count);
            Assert.True(memory.GetTimingRange(TimingType.tRAS, out uint min, out uint max));
            Assert.Equal((28u, 90u), (min, max));
            Assert.True(memory.SetTiming(TimingType.tRAS, 48));
            Assert.Equal((uint)(48 << 9 | 16), board.GetMailbox(0x1E, 0x05, 0)); // tRP kept
            Assert.True(memory.GetTimingValue(TimingType.tRAS, ValueType.Current, out uint value) && value == 48);
            Assert.False(memory.SetTiming(TimingType.tRAS, 91));
        }

        [Fact]
        public void MonitorsVoltagesTemperaturesAndFans()
        {
            Z590Board.Start();
            var superIO = eLeetX.Mainboard.SuperIOmain;
            var changes = new List<string>();
            superIO.VoltageMonitors[1].MonitorChanged += (s, text) => changes.Add(text);
            superIO.UpdateMonitor(MonitorType.Voltage);
            superIO.UpdateMonitor(MonitorType.Temperature);
            superIO.UpdateMonitor(MonitorType.Fan);
            Assert.Equal(new[] { 1.2f, 12.15f }, superIO.VoltageMonitors.Take(2).Select(m => m.Value));
            Assert.Equal(new[] { 45f, 50f, 35f }, superIO.TemperatureMonitors.Select(m => m.Value));
            Assert.Equal(1200f, superIO.FanMonitors[0].Value);
            Assert.Equal(new[] { "12.150 V" }, changes);
        }

        [Fact]
        public void ShowsSystemInformation()
        {
            Z590Board.Start();
            var info = new SystemInfoViewModel(null);
            var mainboard = info.MainboardItems.ToDictionary(i => i.Name, i => i.Info);
            Assert.Equal("Z590 DARK (1.0.1)", mainboard["Model"]);
            Assert.Equal(("Vendor", "1.05", "03/01/2021"), (mainboard["Brand"], mainboard["BIOS Version"], mainboard["Date"]));
            Assert.Contains(info.CpuItems, i => i.Info == "11th Gen Intel Core i9-11900K");
            Assert.Equal((33554432ul, 2, (ushort)0b1010), (SMBIOS.Instance.MemorySize, SMBIOS.Instance.MemoryCount, SMBIOS.Instance.MemoryChannelsMask));
        }

        [Fact]
        public void SavesLoadsAndDeletesProfiles()
        {
            var board = Z590Board.Start();
            var profiles = ELeetXProfile.Instance;
            eLeetX.CPU.GetCoreRatios(out var saved);
            eLeetX.MemoryCtrl.GetTimingValue(TimingType.tRFC, ValueType.Current, out uint tRFC);
            profiles.SaveProfile(3);
            Assert.True(profiles.IsProfileData(3));

            Assert.True(eLeetX.MemoryCtrl.SetTiming(TimingType.tRFC, tRFC + 10));
            profiles.LoadProfile(3);
            Assert.Equal(tRFC, board.GetMailbox(0x1E, 0x01, 0) >> 16);
            Assert.True(eLeetX.CPU.GetCoreRatios(out var loaded, ValueType.Profile));
            Assert.Equal(saved, loaded);

            profiles.DeleteProfile(3);
            Assert.False(profiles.IsProfileData(3));
        }

        [Fact]
        public void DrivesTheLedControllerAndChecksItsFirmware()
        {
            var mcu = new LedMcu(6, 4);
            HidDevice.Finder = (vid, pid, page, exclusive) => new List<IHidDevice>(pid == mcu.ProductId ? new[] { mcu } : new IHidDevice[0]);
            // Set here: under Mono the settings read back empty strings once saved by the module.
            Z590Lib.Properties.Settings.Default.Z590_Firmware_Version = "0100";
            new FirmwareUpdate(); // version 0xA123 is not older: no update, the program goes on

            var led = new Z590LEDCtrl(null, "E599");
            Assert.True(led.InitializeMcu);
            Assert.Equal(6, led.LEDZones.Count);
            led.IsDarkMode = false;
            Assert.True(led.Mcu.GetDarkMode(out bool dark) && !dark);
            Assert.True(led.SetLightEffect(LEDZone.ARGB2, LightEffect.RainbowWave));
            Assert.True(led.Mcu.GetLEDMode(LEDZone.ARGB2, out LEDMode mode) && mode == LEDMode.WaveRainbow);
            Assert.True(led.GetLightEffect(LEDZone.ARGB2, out LightEffect effect) && effect == LightEffect.RainbowWave);

            AppProperties.IsLEDControlOn = false; // its LED data holds WPF colours, which Mono lacks
            led.OnInitialize();
            led.ActiveZone = led.SelectedZone = LEDZone.ARGB2;
            foreach (var zone in led.LEDZones)
                led.ZoneModels[zone] = new Rainbow();
            led.Save(out var profile);
            Assert.Equal(new[] { "IsLEDLinked=False", "LEDZone=ARGB2", "ARGB3=Rainbow", "ARGB3Model=255,50" }, profile.Take(4));
        }
    }
}
