using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ELeetX.Core;
using ELeetX.Core.Enums;
using ELeetX.Core.Models.LightingEffects;
using ELeetX.Tests.W999Module;
using ELeetX.Tests.X570Module;
using ELeetX.Tests.Z490Module;
using ELeetX.Tests.Z590Module;
using ELeetX.Tests.Z790Module;
using Prism.Events;
using Prism.Regions;
using Xunit;
using Z490Lib.Hardware.MCU;
using Z490Lib.Models.LEDs;
using Z590Lib.Events;
using ValueType = Z590Lib.Hardware.CPU.ValueType;

namespace ELeetX.Tests
{
    /// <summary>
    /// Board pages driven through their view models on the boards the module started.
    /// </summary>
    [Collection("Ring0")]
    public class BoardPageTests
    {
        [Fact]
        public void Z790SystemInformationShowsTheMemoryTimings()
        {
            Z790Board.Start();
            var info = new Z790Lib.ViewModels.Mains.SystemInfoViewModel(null);
            // CAS, RAS, RP, RCDRD; tRC is not in the memory's monitor table.
            Assert.Equal(new[] { "40 clocks", "77 clocks", "40 clocks", "40 clocks", "0 clocks" },
                info.MemoryItems.Skip(2).Select(i => i.Info));
        }

        [Fact]
        public void Z790VoltageDefaultIsWrittenAfterAnUnappliedSelection()
        {
            Z790Board.Start();
            var sa = Z790Lib.Models.ELeetXCtrl.Instance.MainboardControl.GetItems().Single(v => v.Name == PropertyNameEnum.SA);
            Assert.True(sa.SetVoltage(1100));
            var vm = new Z790Lib.ViewModels.Mains.VoltageItemVM(sa);
            vm.SelectedIndex = vm.VoltageItems.IndexOf(1.05f.ToString("0.000"));
            vm.RestoreDefault();
            Assert.Equal(1050, sa.GetVoltage());
        }

        [Fact]
        public void Z790TemperaturePageComesBackAfterTheLedPageWasLeft()
        {
            var commands = new ApplicationCommands();
            var vm = new Z790Lib.ViewModels.LEDs.LightingEffects.TemperatureViewModel(commands);
            var ledRegion = new Z790Lib.ViewModels.RegionView();
            var parameters = new NavigationParameters();
            parameters.Add("DeviceID", "ARGB_1");
            parameters.Add("Model", new Temperature { Monitors = new List<string> { "CPU" }, TempL = 20, TempM = 50, TempH = 80 });
            parameters.Add("LEDRegion", ledRegion);
            var context = new NavigationContext("Z790Temperature", parameters);
            vm.OnNavigatedTo(context);
            ledRegion.Notify(context);
            vm.OnNavigatedTo(context);
            Assert.Single(commands.ApplyCommand.RegisteredCommands);
        }

        [Fact]
        public void Z490MemoryPageAppliesALoadedProfile()
        {
            var board = Z490Board.Start();
            var eLeetX = Z490Lib.Models.ELeetXCtrl.Instance;
            ((Z490LEDCtrl)eLeetX.LEDCtrl).McuLEDModeToLightEffect(LEDLightEffectMode.NOP);
            var profiles = Z490Lib.Models.ELeetXProfile.Instance;
            var ea = new EventAggregator();
            var vm = new Z490Lib.ViewModels.Mains.MemoryViewModel(ea, null);
            var tRAS = vm.SliderItems.Single(i => i.Name == "tRAS");
            tRAS.Value = 50;
            vm.ApplyCommand.Execute();
            profiles.SaveProfile(5);
            tRAS.Value = 52;
            vm.ApplyCommand.Execute();

            profiles.LoadProfile(5);
            ea.GetEvent<ProfileLoaded>().Publish();
            Assert.Equal((50, 50u), (tRAS.Value, board.GetMailbox(0x1E, 0x07, 0) >> 8 & 0x7F));
            profiles.DeleteProfile(5);
        }

        [Fact]
        public void W999MeshChangeLeavesTheCores()
        {
            var board = W999Board.Start();
            var cpu = W999Lib.Models.ELeetXCtrl.Instance.CPU;
            Assert.True(cpu.SetCoreRatios(Enumerable.Repeat(45, 4).Concat(Enumerable.Repeat(42, 24)).ToList()));
            var vm = new W999Lib.ViewModels.Mains.OverClockingViewModel(null, null);
            vm.RatioItems[W999Board.Cores].Ratio = 44;   // the mesh, kept at the last core's 42
            vm.ApplyCommand.Execute();
            Assert.Equal((0x2A2Dul, 0x1C04ul, 42ul), (board.GetMsr(0x1AD), board.GetMsr(0x1AE), board.GetMsr(0x620) & 0xFF));
        }

        [Fact]
        public void X570DefaultAfterAPerCcxApplyKeepsTheDefaultRatios()
        {
            X570Board.Start();
            var cpu = X570Lib.Models.ELeetXCtrl.Instance.CPU;
            var vm = new X570Lib.ViewModels.Mains.OverClockingViewModel(null, null);
            vm.OverclockIndex = 1;
            vm.PerRatioItems[1].Ratio = 4300;
            vm.ApplyCommand.Execute();
            vm.DefaultCommand.Execute();
            Assert.True(cpu.GetPerRatios(out var ratios, ValueType.Default));
            Assert.Equal(new[] { 4200, 4100 }, ratios[0]);
        }

        [Fact]
        public void Z590PageWithoutPerCoreControlStaysInPackageMode()
        {
            var board = Z590Board.Start();
            var eLeetX = Z590Lib.Models.ELeetXCtrl.Instance;
            // No per-core control, as ELeetXCtrl leaves it for a locked CPU, and none kept by the CPU.
            var ctrlField = eLeetX.GetType().GetField("_perCoreCtrl", BindingFlags.NonPublic | BindingFlags.Instance);
            var cpuField = eLeetX.CPU.GetType().GetField("_perCore", BindingFlags.NonPublic | BindingFlags.Instance);
            object heldCtrl = ctrlField.GetValue(eLeetX), heldCpu = cpuField.GetValue(eLeetX.CPU);
            ctrlField.SetValue(eLeetX, null);
            cpuField.SetValue(eLeetX.CPU, null);
            try
            {
                var ea = new EventAggregator();
                var vm = new Z590Lib.ViewModels.Mains.OverClockingViewModel(ea, null);
                var package = (Z590Lib.ViewModels.Mains.PackageVM)vm.OverclockVMs.Single();
                vm.DefaultCommand.Execute();
                Assert.True(eLeetX.CPU.GetCoreRatios(out var defaults, ValueType.Default));
                package.RatioItems[0].Ratio = defaults[0] - 1;
                vm.ApplyCommand.Execute();
                Assert.Equal((ulong)defaults[0] - 1, board.GetMsr(0x1AD) & 0xFF);
                var profiles = Z590Lib.Models.ELeetXProfile.Instance;
                profiles.SaveProfile(6);
                profiles.LoadProfile(6);
                ea.GetEvent<ProfileLoaded>().Publish();
                profiles.DeleteProfile(6);
            }
            finally
            {
                ctrlField.SetValue(eLeetX, heldCtrl);
                cpuField.SetValue(eLeetX.CPU, heldCpu);
            }
        }
    }
}
