using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ELeetX.Core;
using ELeetX.Core.Enums;
using MyNetLibrary;
using Prism.Events;
using Stubs;
using Xunit;
using ZensaLix.Hardwares;
using Z790Lib;
using Z790Lib.Enums;
using Z790Lib.Interfaces;
using Z790Lib.Models;
using Z790Lib.Models.Fans;
using Z790Lib.Models.LEDs;
using Z790LEDZone = ZensaLix.Hardwares.Z790.LEDZone;
using Z690LEDZone = ZensaLix.Hardwares.Z690.LEDZone;

namespace ELeetX.Tests.Z790Module
{
    /// <summary>
    /// The board's jobs on the Z790 DARK of Z790Board, started once through the module; each test
    /// checks what it sets itself.
    /// </summary>
    [Collection("Ring0")]
    public class Z790Tests
    {
        private static ELeetXCtrl eLeetX => ELeetXCtrl.Instance;

        [Fact]
        public void StartsTheBoardUnderItsModelCode()
        {
            Z790Board.Start();
            Assert.True(Z790Board.Supported);
            Assert.Equal(("Z790Main", "E799"), (Z790Board.Initialized.ViewName, Z790Board.Initialized.HardwareId));
            var cpu = eLeetX.CpuControl;
            Assert.Equal((CpuEnum.RaptorLake, 6, 8, 20), (cpu.CodeName, cpu.CoreCount, cpu.AtomCount, cpu.ThreadCount));
            Assert.Equal(new uint[] { 0, 10, 16, 30 }, new[] { 0, 5, 6, 13 }.Select(i => cpu.CPUIDs[i][0].Data[1, 1] >> 24));
            Assert.Equal(("13th Gen Intel(R) Core(TM) i5-13600K", 125, "B0"), (cpu.CpuSpec, cpu.MaxTDP, cpu.Revision));

            // Another board is recorded as not supported and starts nothing.
            SMBIOS.Use(Z790Board.SmbiosTable("Z590 DARK"));
            AppProperties.SupportLibs = new Dictionary<string, bool>();
            new Z790LibModule(new EventAggregator(), null).OnInitialized(null);
            Assert.False(AppProperties.SupportLibs["Z790"]);
        }

        [Fact]
        public void SummarisesPAndECoresAndMemory()
        {
            Z790Board.Start();
            var monitors = eLeetX.CpuControl.CoreMonitors;
            Assert.Equal((100f, 3900f), (monitors.GetBCLK(), monitors.GetRingClock()));
            Assert.Equal((51, 39), (monitors.GetCoreMultipliers()[5], monitors.GetAtomMultipliers()[7]));
            Assert.Equal((5100f, 1.25f, 65f), (monitors.GetCoreMonitors(PropertyNameEnum.Clock)[0],
                monitors.GetCoreMonitors(PropertyNameEnum.Voltage)[0], monitors.GetCoreMonitors(PropertyNameEnum.Temperature)[0]));
            Assert.Equal((3900f, 1f), (monitors.GetAtomMonitors(PropertyNameEnum.Clock)[0], monitors.GetAtomMonitors(PropertyNameEnum.Voltage)[0]));

            var memory = eLeetX.MemoryControl;
            Assert.Equal((6000f, 30, "2 x 32-bit"), (memory.DramFrequency, memory.DramMultiplier, memory.MemoryChannels));
            Assert.Equal((40, 77, 2), (memory.GetMonitorTiming(PropertyNameEnum.P1), memory.GetMonitorTiming(PropertyNameEnum.P4),
                memory.GetMonitorTiming(PropertyNameEnum.Command_Rate)));
        }

        [Fact]
        public void SetsAndReadsBackPackageRatiosOnPAndECores()
        {
            var board = Z790Board.Start();
            var cpu = eLeetX.CpuControl;
            Assert.True(cpu.SetCoreRatios(new[] { 53, 53, 52, 52, 50, 50 }));
            Assert.Equal((0x323435ul, 0x060402ul), (board.GetMsr(0x1AD), board.GetMsr(0x1AE)));
            Assert.Equal(53u, board.GetMailbox(0x10, 0, 0) & 0xFF);
            Assert.Equal(new[] { 53, 53, 52, 52, 50, 50 }, cpu.GetCoreRatios());

            Assert.True(cpu.SetAtomRatios(new[] { 42, 42, 42, 42, 40, 40, 40, 40 }));
            Assert.Equal((0x282Aul, 0x0804ul), (board.GetMsr(0x650), board.GetMsr(0x651)));
            Assert.Equal(new[] { 42, 42, 42, 42, 40, 40, 40, 40 }, cpu.GetAtomRatios());

            Assert.True(cpu.SetRingRatio(45));
            Assert.Equal((0x082Dul, 45u), (board.GetMsr(0x620), board.GetMailbox(0x10, 2, 0)));
            Assert.False(cpu.CheckPerCore());
        }

        [Fact]
        public void SetsAndReadsBackPerCoreRatiosOnPAndECores()
        {
            var board = Z790Board.Start();
            var perCore = eLeetX.CpuControl.PerCore;
            Assert.True(perCore.SetPerCoreRatios(new[] { 54, 52, 53, 51, 50, 50 }));
            Assert.Equal(52u, board.GetMailbox(0x1C, 0, 0, 1UL << 2));
            Assert.Equal(52u, board.GetMailbox(0x1C, 0, 0, 1UL << 3));
            Assert.Equal(0x36ul, board.GetMsr(0x1AD));                    // all cores may reach 54
            Assert.True(perCore.SetPerAtomRatios(new[] { 43, 43, 43, 43, 41, 41, 41, 41 }));
            Assert.Equal(41u, board.GetMailbox(0x1C, 0, 0, 1UL << 19));
            Assert.Equal(new[] { 54, 52, 53, 51, 50, 50 }, perCore.GetPerCoreRatios());
            Assert.Equal(new[] { 43, 43, 43, 43, 41, 41, 41, 41 }, perCore.GetPerAtomRatios());
            Assert.True(eLeetX.CpuControl.CheckPerCore());

            // Package ratios take the cores off their own limits.
            Assert.True(eLeetX.CpuControl.SetCoreRatios(new[] { 51, 51, 49, 49, 49, 49 }));
            Assert.True(eLeetX.CpuControl.SetAtomRatios(new[] { 39, 39, 39, 39, 39, 39, 39, 39 }));
            Assert.False(eLeetX.CpuControl.CheckPerCore());
        }

        [Fact]
        public void SetsVoltagesThroughTheRegulatorsOnSMBus()
        {
            var board = Z790Board.Start();
            var sa = eLeetX.MainboardControl.GetItems().Single(v => v.Name == PropertyNameEnum.SA);
            Assert.Equal(1050, sa.GetVoltage());
            Assert.True(sa.SetVoltage(1100));
            Assert.Equal(new byte[] { 91, 0 }, board.Sa.Get(0x21));     // (91 + 19) x 10
            sa.SetVoltage(1050);

            var vcore = eLeetX.CpuControl.CpuVoltages.GetItems().Single(v => v.PropertyName == PropertyNameEnum.Vcore);
            vcore.IsOverride = true;
            Assert.True(vcore.SetValue(PropertyNameEnum.OverrideVoltage, 1300));
            vcore.Apply();
            board.Vcore.Set(0x00, 0);
            Assert.Equal(new byte[] { 0x14, 0x05 }, board.Vcore.Get(0x21));   // 1300
            Assert.Equal(0x30, board.Vcore.Get(0xF0)[0] & 0x30);              // override on
        }

        [Fact]
        public void SetsBclkAndPegDmiClocks()
        {
            var board = Z790Board.Start();
            Assert.True(eLeetX.BCLK.SetValue(10250));
            Assert.Equal(10250, eLeetX.BCLK.GetValue());
            Assert.True(eLeetX.PegDmiCLK.SetValue(10100));
            Assert.Equal(new byte[] { 0x74, 0x27 }, board.ClockGen.Get(0x02));
            Assert.False(eLeetX.PegDmiCLK.SetValue(11001));
            Assert.True(eLeetX.BCLK.SetValue(10000));
        }

        [Fact]
        public void ReadsAndSetsMemoryTimings()
        {
            var board = Z790Board.Start();
            var memory = eLeetX.MemoryControl;
            Assert.True(memory.IsSupportOC);
            Assert.Equal(new[] { PropertyNameEnum.DramCasLatency, PropertyNameEnum.DramRasToCasDelay }, memory.ControlPropertyNames());
            Assert.Equal(40, memory.GetProperty(PropertyNameEnum.DramRasToCasDelay));
            Assert.True(memory.SetProperty(PropertyNameEnum.DramRasToCasDelay, 36));
            Assert.Equal((uint)(40 << 15 | 36 << 9 | 77), board.GetMailbox(0x1E, 8, 0));   // tRP, tRAS kept
            Assert.False(memory.SetProperty(PropertyNameEnum.DramRasToCasDelay, 64));
            memory.SetProperty(PropertyNameEnum.DramRasToCasDelay, 40);
        }

        [Fact]
        public void AProfileWithAnUnreadTimingLeavesTheMemoryRegister()
        {
            var board = Z790Board.Start();
            // A saved profile holds -1 for a timing that did not read.
            eLeetX.MemoryControl.Load(new List<string> { "DramRasToCasDelay=-1" });
            Assert.Equal((uint)(40 << 15 | 40 << 9 | 77), board.GetMailbox(0x1E, 8, 0));
        }

        [Fact]
        public void SetsThePagesZonesOnTheZ790AndZ690Controllers()
        {
            Z790Board.Start();
            var z790 = new LedMcu(5, 5, productId: 0x300E);
            HidDevice.Finder = (vid, pid, page, exclusive) => new List<IHidDevice>(pid == z790.ProductId ? new[] { z790 } : new IHidDevice[0]);
            // The E799 page's headers; the cover (ARGB5) is the E798's only.
            var led = new LEDControl(null, "E799");
            Assert.Equal(new[] { LedZoneEnum.ARGB_1, LedZoneEnum.ARGB_2, LedZoneEnum.ARGB_3, LedZoneEnum.ARGB_4 }, led.LEDZones.ToArray());
            Assert.Equal(LedZoneEnum.ARGB_COVER, new LEDControl(null, "E798").LEDZones[4]);
            Assert.True(led.SetLightEffect(Z790LEDZone.ARGB2, LightEffectEnum.RAINBOW_WAVE));
            Assert.True(led.SetLEDNumber(LedZoneEnum.ARGB_2, 12));
            var again = new LEDControl(null, "E799");
            Assert.True(again.GetLightEffect(Z790LEDZone.ARGB2, out var effect) && effect == LightEffectEnum.RainbowWave);
            Assert.True(new global::ZensaLix.Hardwares.Z790.Led(z790).GetLEDNumber(Z790LEDZone.ARGB2, out byte number) && number == 12);

            var z690 = new LedMcu(7, 5, productId: 0x300C);
            HidDevice.Finder = (vid, pid, page, exclusive) => new List<IHidDevice>(pid == z690.ProductId ? new[] { z690 } : new IHidDevice[0]);
            // The E699 page has neither the PCH nor the cover; the audio LEDs are on no page.
            var led690 = new LEDControlZ690(null, "E699");
            Assert.Equal(new[] { LedZoneEnum.ARGB_1201, LedZoneEnum.ARGB_1202, LedZoneEnum.RGB_PWM1, LedZoneEnum.RGB_PWM2 }, led690.LEDZones.ToArray());
            Assert.True(led690.SetLightEffect(Z690LEDZone.Addr_1, LightEffectEnum.Star));
            Assert.True(led690.SetLEDNumber(LedZoneEnum.ARGB_1202, 20));
            Assert.True(led690.GetLightEffect(Z690LEDZone.Addr_1, out effect) && effect == LightEffectEnum.STAR);
            Assert.True(new global::ZensaLix.Hardwares.Z690.Led(z690).GetLEDNumber(Z690LEDZone.D_LED1, out number) && number == 20);
        }

        [Fact]
        public void SetsAFanCurveThroughFanControl()
        {
            var board = Z790Board.Start();
            var fans = FanControl.Instance;
            Assert.True(fans.IsSupported);
            Assert.Equal(PropertyNameEnum.CpuFan, fans.Fans[0]);
            var curve = new[] { new Point(25, 20), new Point(35, 30), new Point(45, 40), new Point(55, 55), new Point(65, 70) };
            Assert.True(fans.SetNodes(PropertyNameEnum.SysFan1, curve));
            // SysFan1 is EC fan 2: its eight temperatures from 0x21 + 2 x 16, padded with (127, 100).
            Assert.Equal(new byte[] { 25, 35, 45, 55, 65, 127, 127, 127 }, Enumerable.Range(0x21 + 32, 8).Select(a => board.GetEcMemory((ushort)(0xC700 + a))));
            Assert.Equal(new Point(55, 55), fans.GetNodes(PropertyNameEnum.SysFan1)[3]);
        }

        [Fact]
        public void MonitorsTheBoardsSensors()
        {
            Z790Board.Start();
            var superIO = eLeetX.SuperIO;
            Assert.Contains(PropertyNameEnum.CPU_VR, superIO.TemperatureNames);     // an E799 has it
            Assert.DoesNotContain(PropertyNameEnum.VRM1, superIO.TemperatureNames);
            Assert.Equal((1.25f, 45, 1200), (superIO.VoltageMonitor(PropertyNameEnum.CpuCore),
                superIO.TemperatureMonitor(PropertyNameEnum.CpuTemp), superIO.FanMonitor(PropertyNameEnum.CpuFan)));
        }

        [Fact]
        public void ShowsSystemInformation()
        {
            Z790Board.Start();
            var info = new Z790Lib.ViewModels.Mains.SystemInfoViewModel(null);
            Assert.Contains(info.MainboardItems, i => i.Info == "Z790 DARK (1.0.1)");
            Assert.Contains(info.CpuItems, i => i.Info == "13th Gen Intel Core i5-13600K");
            Assert.Contains(info.CpuItems, i => i.Info == "Raptor Lake");
            Assert.Equal(("DDR5", "2 x 32-bit"), (info.MemoryItems[0].Info, info.MemoryItems[1].Info));
        }

        [Fact]
        public void SavesLoadsAndDeletesAProfile()
        {
            var board = Z790Board.Start();
            var profiles = ELeetXProfile.Instance;
            var cpu = eLeetX.CpuControl;
            Assert.True(cpu.SetCoreRatios(new[] { 52, 52, 50, 50, 50, 50 }));
            profiles.SaveProfile(3);
            Assert.True(profiles.IsProfileData(3));

            Assert.True(cpu.SetCoreRatios(new[] { 51, 51, 49, 49, 49, 49 }));
            Assert.True(eLeetX.MemoryControl.SetProperty(PropertyNameEnum.DramCasLatency, 44));
            profiles.LoadProfile(3);
            Assert.Equal(new[] { 52, 52, 50, 50, 50, 50 }, cpu.GetCoreRatios());
            Assert.Equal(40, eLeetX.MemoryControl.GetProperty(PropertyNameEnum.DramCasLatency));

            profiles.DeleteProfile(3);
            Assert.False(profiles.IsProfileData(3));
        }
    }
}
