using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using ELeetX.Core;
using ELeetX.Core.Events;
using ELeetX.Tests.Z590Module;
using MyNetLibrary;
using Prism.Events;
using Prism.Regions;
using Stubs;
using Xunit;
using ZensaLix.Hardwares;
using X570Lib;
using X570Lib.Models;
using X570Lib.Models.LEDs;
using X570Lib.ViewModels;
using X570Lib.ViewModels.LEDs;
using X570Lib.ViewModels.Mains;
using Z590Lib.Hardware.CPU;
using Z590Lib.Models.LEDs.LightingEffects;
using LEDMode = ZensaLix.Hardwares.Z590.LEDMode;
using LEDZone = ZensaLix.Hardwares.Z590.LEDZone;
using ValueType = Z590Lib.Hardware.CPU.ValueType;

namespace ELeetX.Tests.X570Module
{
    /// <summary>
    /// The board's jobs on the X570 DARK of X570Board, started once through the module; each test
    /// checks what it sets itself.
    /// </summary>
    [Collection("Ring0")]
    public class X570Tests
    {
        private static ELeetXCtrl eLeetX => ELeetXCtrl.Instance;

        [Fact]
        public void StartsTheBoardMainboardFirst()
        {
            X570Board.Start();
            Assert.True(X570Board.Supported);
            Assert.Equal(("X570Main", "A579"), (X570Board.Initialized.ViewName, X570Board.Initialized.HardwareId));
            Assert.Equal(MicroArchitecture.Matisse, eLeetX.CPU.SupportMicroArchitecture);
            Assert.Equal((4, 8), (eLeetX.CPU.CoreCount, eLeetX.CPU.ThreadCount));
            Assert.Equal(new[] { "Vcore", "CPU_SOC" }, eLeetX.CPU.VoltageControls.Select(v => v.Name));
            Assert.Equal(new[] { "DIMM Voltage" }, eLeetX.Mainboard.SuperIOmain.VoltageControls.Select(v => v.Name));

            // Another board is recorded as not supported and starts nothing.
            SMBIOS.Use(Z590Board.SmbiosTable("Z590 DARK"));
            AppProperties.SupportLibs = new Dictionary<string, bool>();
            new X570LibModule(new EventAggregator(), null).OnInitialized(null);
            Assert.False(AppProperties.SupportLibs["X570"]);
        }

        [Fact]
        public void SummarisesCpuClocksAndMemory()
        {
            X570Board.Start();
            X570Lib.Properties.Settings.Default.X570_Firmware_Version = "0100";
            var main = new MainViewModel(null, null, null, null, null);
            Assert.Equal("X570 DARK", main.Model);
            var cpu = main.CpuItems.ToDictionary(i => i.Name, i => i.Info);
            Assert.Equal(("4 (8 Threads)", "105 W", "95 °C"), (cpu["Cores"], cpu["Max TDP"], cpu["TjMax"]));
            Assert.Equal("x36.00", main.ClockItems[0].Info);
            var memory = main.MemoryItems.ToDictionary(i => i.Name, i => i.Info);
            Assert.Equal(("1600.00 MHz", "32 GB", "1: 16"), (memory["DRAM Frequency"], memory["Size"], memory["FSB:DRAM"]));
            Assert.Equal(("16 clocks", "18 clocks", "1T"), (memory["tCL"], memory["tRCD_RD"], memory["tCMD"]));
        }

        [Fact]
        public void SetsPerCcxAndAllCoreRatiosThroughTheSmu()
        {
            var board = X570Board.Start();
            var cpu = eLeetX.CPU;
            board.SmuRequests.Clear();
            Assert.True(cpu.SetPerRatios(new List<List<int>> { new List<int> { 4200, 4000 } }));
            // Overclocking on, then one ratio for each of eight cores of each CCX.
            Assert.Equal(32, board.SmuRequests.Count);
            Assert.Equal((0x24u, 0u), board.SmuRequests[30]);
            Assert.Equal((0x27u, 1u << 24 | 7 << 20 | 4000), board.SmuRequests[31]);
            Assert.True(cpu.IsPerMode);
            Assert.True(cpu.GetPerRatios(out var ratios));
            Assert.Equal(new[] { 4200, 4000 }, ratios.Single());

            Assert.True(cpu.SetAllCoreRatio(3800));
            Assert.Equal((0x26u, 3800u), board.SmuRequests.Last());
            Assert.True(cpu.GetAllCoreRatio(out int ratio) && ratio == 3800 && !cpu.IsPerMode);

            // An SMU that never answers holds each message for a second, not for ever.
            board.SmuSilent = true;
            try
            {
                Assert.True(Task.Run(() => cpu.SetAllCoreRatio(3800)).Wait(10000));
            }
            finally
            {
                board.SmuSilent = false;
            }
        }

        [Fact]
        public void SetsVcoreOnTheRegulator()
        {
            var board = X570Board.Start();
            var vcore = eLeetX.CPU.VoltageControls.Single(v => v.Name == "Vcore");
            vcore.IsOverrideUI = true;
            vcore.VoltageUI = "1.350";
            Assert.True(vcore.Apply());
            board.Vr.Set(0x00, 0);
            Assert.Equal(new byte[] { 0x46, 0x05 }, board.Vr.Get(0x21));
            Assert.Equal(0x30, board.Vr.Get(0xF0)[0] & 0x30);
        }

        [Fact]
        public void SetsBclkInTheFch()
        {
            var board = X570Board.Start();
            var bclk = eLeetX.BclkCtrl;
            Assert.Equal((9600, 11800), (bclk.BclkMin, bclk.BclkMax));
            bclk.SetBclk(10250);
            Assert.Equal(10250, bclk.GetBclk());
            Assert.Equal(0x42000000u, board.GetMemoryDword(X570Board.FchBclkSend));
            Assert.Equal(0u, board.GetMemoryDword(X570Board.FchBclkMode) & 1);
        }

        [Fact]
        public void SetsBclkBackToItsFormerValue()
        {
            X570Board.Start();
            var bclk = eLeetX.BclkCtrl;
            int former = bclk.GetBclk();
            bclk.SetBclk(former + 250);
            bclk.SetBclk(former);
            Assert.Equal(former, bclk.GetBclk());
        }

        [Fact]
        public void MonitorsVoltagesTemperaturesAndFans()
        {
            X570Board.Start();
            var monitoring = new MonitoringViewModel(null, null);
            Assert.False(monitoring.IsSmartFan);
            Assert.Equal("12.096 V", monitoring.VoltageItems.Single(i => i.Name == "+12V").Value);
            Assert.Equal("60 °C", monitoring.TempItems.Single(i => i.Name == "TemperatureVRM").Value);
            Assert.Equal(("PumpSpeed", "1200 RPM"), (monitoring.FanItems[0].Name, monitoring.FanItems[0].Value));
        }

        [Fact]
        public void ShowsSystemInformation()
        {
            var board = X570Board.Start();
            // A bridge not set up names bus 0 behind it; the search for the graphics card goes on.
            board.SetPciConfigDword(0, 1, 0, 0x08, 0x06040000);
            var info = new SystemInfoViewModel(null);
            Assert.Equal("AMD Ryzen SOC (Rev. 00)", info.MainboardItems.Single(i => i.Name == "Chipset").Info);
            var cpu = info.CpuItems.ToDictionary(i => i.Name, i => i.Info);
            Assert.Equal(("AMD Ryzen 3 3300X", "Matisse", "4 x 512 KB (8-way)", "16 MB (16-way)"), (cpu["Name"], cpu["Code Name"], cpu["Level 2"], cpu["Level 3"]));
            var memory = info.MemoryItems.ToDictionary(i => i.Name, i => i.Info);
            Assert.Equal(("DDR4", "Dual", "18 clocks"), (memory["Type"], memory["Channels #"], memory["RAS# Precharge (tRP)"]));
        }

        [Fact]
        public void SavesLoadsAndDeletesProfiles()
        {
            X570Board.Start();
            X570Lib.Properties.Settings.Default.X570_Firmware_Version = "0100";
            var ea = new EventAggregator();
            int loaded = -1;
            ea.GetEvent<ProfileNLoaded>().Subscribe(index => loaded = index);
            var main = new MainViewModel(ea, null, null, null, null);
            var cpu = eLeetX.CPU;
            Assert.True(cpu.SetAllCoreRatio(3900));
            main.SelectProfileCommand.Execute("3");
            main.SaveCommand.Execute();
            Assert.True(ELeetXProfile.Instance.IsProfileData(3) && main.LoadCommand.IsActive);

            Assert.True(cpu.SetAllCoreRatio(4000));
            main.LoadCommand.Execute();
            Assert.Equal(3, loaded);
            Assert.True(cpu.GetAllCoreRatio(out int ratio, ValueType.Profile));
            Assert.Equal(3900, ratio);

            main.DeleteProfileCommand.Execute("3");
            Assert.False(ELeetXProfile.Instance.IsProfileData(3));
            Assert.Null(main.IsProfile3Checked);
        }

        [Fact]
        public void DrivesTheLedZonesAndChecksTheFirmware()
        {
            X570Board.Start();
            var mcu = new LedMcu(6, 4);
            HidDevice.Finder = (vid, pid, page, exclusive) => new List<IHidDevice>(pid == mcu.ProductId ? new[] { mcu } : new IHidDevice[0]);
            X570Lib.Properties.Settings.Default.X570_Firmware_Version = "0100";
            new FirmwareUpdate(); // version 0xA123 is not older: no update, the program goes on

            var led = new X570LEDCtrl(null, "A579");
            Assert.True(led.InitializeMcu);
            Assert.True(led.SetLightEffect(LEDZone.ARGB3, LightEffect.RainbowWave));
            Assert.True(led.Mcu.GetLEDMode(LEDZone.ARGB3, out LEDMode mode) && mode == LEDMode.WaveRainbow);
            Assert.True(led.GetLightEffect(LEDZone.ARGB3, out LightEffect effect) && effect == LightEffect.RainbowWave);

            // Linked with an ARGB-only effect, the page names the zones LEDZone.RGB.
            led.ActiveZone = LEDZone.RGB;
            Assert.Equal(LEDZone.AllArgbLED, led.ActiveZone);
            AppProperties.IsLEDControlOn = false; // its LED data holds WPF colours, which Mono lacks
            led.OnInitialize();
            led.SelectedZone = LEDZone.ARGB3;
            foreach (var zone in led.LEDZones)
                led.ZoneModels[zone] = new Rainbow();
            led.Save(out var profile);
            Assert.Equal(new[] { "IsLEDLinked=True", "LEDZone=ARGB3" }, profile.Take(2));
            Assert.Equal(new[] { "ARGB3=Rainbow", "ARGB3Model=255,50", "ARGB3LEDs=30" }, profile.SkipWhile(p => !p.StartsWith("ARGB3")).Take(3));
        }

        [Fact]
        public void TheLedPagesOnboardZoneIsADeviceZone()
        {
            X570Board.Start();
            var mcu = new LedMcu(6, 4);
            HidDevice.Finder = (vid, pid, page, exclusive) => new List<IHidDevice>(pid == mcu.ProductId ? new[] { mcu } : new IHidDevice[0]);
            var led = new X570LEDCtrl(null, "A579");
            AppProperties.IsLEDControlOn = false;
            led.OnInitialize();
            foreach (var zone in led.LEDZones)
                led.ZoneModels[zone] = new Rainbow();
            var ledCtrl = typeof(ELeetXCtrl).GetField("_ledCtrl", BindingFlags.NonPublic | BindingFlags.Instance);
            ledCtrl.SetValue(eLeetX, led);
            try
            {
                var regions = new Navigations();
                var page = new LEDforA579ViewModel(regions, null, null);
                // What the page's Onboard box selects when it opens.
                page.SetZoneSelected(LEDZone.ARGB1);
                Assert.True(page.ZoneOnboard.IsSelected);
                Assert.Equal(("LEDRegion", "X570LEDRainbow", "ARGB1"), (regions.Region, regions.Source, regions.Parameters["DeviceID"] as string));
            }
            finally
            {
                ledCtrl.SetValue(eLeetX, null);
            }
        }

        private class Navigations : IRegionManager
        {
            public string Region, Source;
            public NavigationParameters Parameters;

            public void RequestNavigate(string regionName, string source, NavigationParameters navigationParameters)
                => (Region, Source, Parameters) = (regionName, source, navigationParameters);
        }
    }
}
