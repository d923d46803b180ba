using System.Linq;
using ELeetX.Tests.W999Module;
using ELeetX.Tests.Z490Module;
using ELeetX.Tests.Z790Module;
using Prism.Events;
using Xunit;
using Z490Lib.Hardware.MCU;
using Z490Lib.Models.LEDs;
using Z590Lib.Events;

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
    }
}
