using System.Collections.Generic;
using System.Linq;
using ELeetX.Core;
using MyNetLibrary;
using Prism.Events;
using W999Lib;
using W999Lib.Hardware.CPU;
using W999Lib.Models;
using W999Lib.ViewModels.Mains;
using Xunit;
using Z590Lib.Hardware;
using Z590Lib.Hardware.CPU;
using ISupportCPU = W999Lib.Hardware.CPU.ISupportCPU;
using ValueType = Z590Lib.Hardware.CPU.ValueType;

namespace ELeetX.Tests.W999Module
{
    /// <summary>
    /// The board's jobs on the W999 of W999Board, started once through the module, then the rules
    /// they rest on; each test checks what it sets itself.
    /// </summary>
    [Collection("Ring0")]
    public class W999Tests
    {
        private static ISupportCPU cpu => ELeetXCtrl.Instance.CPU;

        [Fact]
        public void StartsTheBoard()
        {
            W999Board.Start();
            Assert.True(W999Board.Supported);
            Assert.Equal(("W999Main", "W999"), (W999Board.Initialized.ViewName, W999Board.Initialized.HardwareId));
            Assert.Equal(MicroArchitecture.Skylake_SP, cpu.GenericCPU.SupportMicroArchitecture);
            Assert.True(cpu.IsSupportOC);
            Assert.Equal(new[] { "Vcore", "Vmesh", "Uncore" }, cpu.VoltageControls.Select(v => v.Name));

            // Another board is recorded as not supported and starts nothing.
            SMBIOS.Use(Z590Module.Z590Board.SmbiosTable("Z590 DARK"));
            AppProperties.SupportLibs = new Dictionary<string, bool>();
            new W999LibModule(new EventAggregator(), null).OnInitialized(null);
            Assert.False(AppProperties.SupportLibs["W999"]);
        }

        [Fact]
        public void SetsCoreAndMeshRatios()
        {
            var board = W999Board.Start();
            var ratios = Enumerable.Repeat(45, 4).Concat(Enumerable.Repeat(42, 24)).ToList();
            Assert.True(cpu.SetCoreRatios(ratios));
            // Two groups: 45 up to core 4, 42 up to core 28; the top ratio also goes to the mailbox.
            Assert.Equal((0x2A2Dul, 0x1C04ul), (board.GetMsr(0x1AD), board.GetMsr(0x1AE)));
            Assert.Equal(45u, board.GetMailbox(0x10, 0, 0) & 0xFF);
            Assert.Equal(0xFFul << 8, board.GetMsr(0x199));
            Assert.True(cpu.GetCoreRatios(out var read));
            Assert.Equal(ratios, read);

            Assert.True(cpu.SetMeshRatio(30));
            Assert.True(cpu.GetMeshRatio(out int mesh) && mesh == 30);
            Assert.Equal((0x0C1Eul, 30u), (board.GetMsr(0x620), board.GetMailbox(0x10, 2, 0) & 0xFF));
        }

        [Fact]
        public void SetsAMailboxVoltage()
        {
            var board = W999Board.Start();
            var vmesh = cpu.VoltageControls.Single(v => v.Name == "Vmesh");
            vmesh.IsOverrideUI = true;
            vmesh.VoltageUI = "1.100";
            Assert.True(vmesh.Apply());
            uint domain = board.GetMailbox(0x10, 2, 0);
            Assert.Equal((1126u, 1u << 20, 0u), ((domain >> 8) & 0xFFF, domain & 1u << 20, domain >> 21));

            vmesh.VoltageUI = "1.500"; // above the range: nothing is written
            Assert.False(vmesh.Apply());
            Assert.Equal(domain, board.GetMailbox(0x10, 2, 0));
        }

        [Fact]
        public void SavesAndLoadsAProfile()
        {
            W999Board.Start();
            var profiles = W999Lib.Models.ELeetXProfile.Instance;
            cpu.GetCoreRatios(out var saved);
            cpu.GetMeshRatio(out int mesh);
            profiles.SaveProfile(3);
            Assert.True(profiles.IsProfileData(3));

            Assert.True(cpu.SetMeshRatio(mesh - 1));
            profiles.LoadProfile(3);
            Assert.True(cpu.GetCoreRatios(out var loaded, ValueType.Profile));
            Assert.Equal(saved, loaded);
            Assert.True(cpu.GetMeshRatio(out int loadedMesh, ValueType.Profile) && loadedMesh == mesh);
            profiles.DeleteProfile(3);
        }

        [Fact]
        public void HasNoProfileRatiosBeforeAProfileIsLoaded()
        {
            W999Board.Start();
            var fresh = new IntelCPU_Skylake_W(0, cpu.CPUIDs, null);
            Assert.False(fresh.GetCoreRatios(out var ratios, ValueType.Profile));
            Assert.Empty(ratios);
        }

        [Fact]
        public void MonitorsTheBoardsSensors()
        {
            W999Board.Start();
            var monitoring = new MonitoringViewModel(null);
            Assert.Equal(new[] { "1.200 V", "12.150 V" }, monitoring.VoltageItems.Take(2).Select(i => i.Value));
            Assert.Equal(new[] { "45 °C", "50 °C", "35 °C" }, monitoring.TempItems.Select(i => i.Value));
            Assert.Equal("1200 RPM", monitoring.FanItems.Single(i => i.Name == "SYS_FAN1").Value);
        }

        [Fact]
        public void ShowsSystemInformation()
        {
            W999Board.Start();
            var info = new SystemInfoViewModel();
            var mainboard = info.MainboardItems.ToDictionary(i => i.Name, i => i.Info);
            Assert.Equal(("W999 | 1.0.1", "Intel | Skylake-X | Rev. 04"), (mainboard["Model"], mainboard["Chipset"]));
            var cpuInfo = info.CpuItems.ToDictionary(i => i.Name, i => i.Info);
            Assert.Equal(("Intel Xeon W-3175X", "Skylake-SP", "H0"), (cpuInfo["Name"], cpuInfo["Code Name"], cpuInfo["Revision"]));
            Assert.Equal(("28 x 1 MB | 16-way", "24.75 MB | 11-way"), (cpuInfo["Level 2"], cpuInfo["Level 3"]));
            var memory = info.MemoryItems.ToDictionary(i => i.Name, i => i.Info);
            Assert.Equal(("DDR4", "Dual"), (memory["Type"], memory["Channels #"]));
            Assert.Equal(("52 clocks", "16 clocks", "2T", "6 clocks", "420 clocks"),
                (memory["Bank Cycle Time (tRC)"], memory["tCL"], memory["Command Rate"], memory["RAS to RAS Delay (tRRD)"], memory["Refresh Cmd Delay (tRFC)"]));
            Assert.True(ELeetXCtrl.Instance.Memory.GetProperty(W999Lib.Hardware.Memory.PropertyName.MemoryFrequency, out uint frequency));
            Assert.Equal(1600000u, frequency);
        }

        [Fact]
        public void RatiosMustNotRiseNorSplitIntoMoreThanEightGroups()
        {
            W999Board.Start();
            var rising = Enumerable.Repeat(40, 28).ToList();
            rising[5] = 41;
            Assert.False(cpu.SetCoreRatios(rising));
            Assert.False(cpu.SetCoreRatios(Enumerable.Range(0, 28).Select(i => 50 - i).ToList()));
            Assert.False(cpu.SetCoreRatios(Enumerable.Repeat(9, 28).ToList())); // below 10
            Assert.True(cpu.SetCoreRatios(Enumerable.Repeat(40, 28).ToList()));
            // The mesh may not pass the all-core ratio.
            Assert.False(cpu.SetMeshRatio(41));
            Assert.True(cpu.SetMeshRatio(40));

            // Only a Xeon W-3175X is overclocked; any other CPU is not the board's.
            Assert.Null(CPUCreate.CreateCPU(new GenericCPU(0, cpu.CPUIDs, null)));
        }
    }
}

namespace ELeetX.Tests.W999Module
{
    [Collection("Settings")]
    public class W999SetupTests
    {
        [Fact]
        public void TheSetupDialogAppliesItsChoicesOnlyOnOK()
        {
            var ea = new EventAggregator();
            var minimized = new List<bool>();
            ea.GetEvent<ELeetX.Core.Events.StartMinimized_Changed>().Subscribe(minimized.Add);
            var update = new ELeetX.Models.UpdateOnLine { UpdatePeriod = ELeetX.Core.Interfaces.UpdatePeriod.Never };
            var setup = new SetupViewModel(ea, update) { IsStartMinimized = true, UpdatePeriod = ELeetX.Core.Interfaces.UpdatePeriod.Weekly };

            setup.CancelCommand.Execute();
            Assert.Empty(minimized);
            Assert.Equal(ELeetX.Core.Interfaces.UpdatePeriod.Never, update.UpdatePeriod);
            setup.OKCommand.Execute();
            Assert.Equal(new[] { true }, minimized);
            Assert.Equal(ELeetX.Core.Interfaces.UpdatePeriod.Weekly, update.UpdatePeriod);
        }
    }
}
