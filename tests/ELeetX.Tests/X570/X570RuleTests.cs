using System.Collections.Generic;
using System.Linq;
using ELeetX.Tests.Z590Module;
using MyNetLibrary;
using Xunit;
using X570Lib.Hardware.CPU;
using X570Lib.Models;
using IProfile = Z590Lib.Models.IProfile;
using ValueType = Z590Lib.Hardware.CPU.ValueType;

namespace ELeetX.Tests.X570Module
{
    /// <summary>
    /// The rules the board's jobs rest on.
    /// </summary>
    [Collection("Ring0")]
    public class X570RuleTests
    {
        private static ELeetXCtrl eLeetX => ELeetXCtrl.Instance;

        [Fact]
        public void PerCcxRatiosMustMatchTheTopology()
        {
            var board = X570Board.Start();
            board.SmuRequests.Clear();
            Assert.False(eLeetX.CPU.SetPerRatios(new List<List<int>> { new List<int> { 4200 } }));
            Assert.False(eLeetX.CPU.SetPerRatios(new List<List<int>> { new List<int> { 4200, 4000 }, new List<int> { 4200, 4000 } }));
            Assert.Empty(board.SmuRequests);
        }

        [Fact]
        public void WithoutACcxCountTheCpuRunsInAllCoreMode()
        {
            var board = X570Board.Start();
            SMBIOS.Use(Z590Board.SmbiosTable("X570 DARK",
                (SMBIOS.SystemInfoMode.CCDCount, 1, 1, 1), (SMBIOS.SystemInfoMode.AllCoreRatio, 2000, 5000, 3600)));
            try
            {
                var cpu = new RyzenCPU(0, eLeetX.CPU.CPUIDs, eLeetX.CPU.SupportMicroArchitecture);
                Assert.False(cpu.IsPerMode);
                Assert.True(cpu.GetAllCoreRatio(out int ratio) && ratio == 3600);
            }
            finally
            {
                SMBIOS.Use(board.Smbios);
            }
        }

        [Fact]
        public void ProfilesHoldTheModeAndRatiosOfTheCpu()
        {
            X570Board.Start();
            var cpu = eLeetX.CPU;
            var profile = (IProfile)cpu;
            Assert.True(cpu.SetPerRatios(new List<List<int>> { new List<int> { 4300, 4100 } }));
            profile.Save(out var lines);
            Assert.Equal("CoreRatios=True,4300,4100", lines.Last());
            Assert.Contains(lines, l => l.StartsWith("Vcore="));

            profile.Load(new List<string> { "CoreRatios=True,4400,4200" });
            Assert.True(cpu.GetPerRatios(out var ratios, ValueType.Profile));
            Assert.Equal(new[] { 4400, 4200 }, ratios.Single());
            Assert.False(cpu.GetAllCoreRatio(out _, ValueType.Profile));
            profile.Load(new List<string> { "CoreRatios=False,3700" });
            Assert.True(cpu.GetAllCoreRatio(out int ratio, ValueType.Profile) && ratio == 3700);
        }

        [Fact]
        public void BclkMovesInStepsOfSixPointTwentyFive()
        {
            X570Board.Start();
            eLeetX.BclkCtrl.SetBclk(10010);
            Assert.Equal(10012, eLeetX.BclkCtrl.GetBclk());
        }

        [Fact]
        public void RegulatorsTakeOnlyTheirSteps()
        {
            var board = X570Board.Start();
            var soc = eLeetX.CPU.VoltageControls.Single(v => v.Name == "CPU_SOC");
            soc.IsOverrideUI = false;
            soc.VoltageUI = "0.100";
            Assert.True(soc.Apply());
            board.Vr.Set(0x00, 1);
            Assert.Equal((100, 0x10), (board.Vr.Get(0x23)[0], board.Vr.Get(0xF0)[0] & 0x30));
            soc.VoltageUI = "0.400";
            Assert.False(soc.Apply()); // past the offset range

            // The UP1816P counts steps of 24.9 mV from its reference (1.200 V) up.
            var dimm = eLeetX.Mainboard.SuperIOmain.VoltageControls.Single(v => v.Name == "DIMM Voltage");
            dimm.VoltageUI = "1.350";
            Assert.True(dimm.Apply());
            Assert.Equal(6, board.Dimm.Get(0x01)[0]);
        }
    }
}
