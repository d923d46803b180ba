using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ELeetX.Core.Enums;
using ELeetX.Core.Structs;
using MyNetLibrary;
using Xunit;
using Z790Lib.Models;
using Z790Lib.Models.Fans;

namespace ELeetX.Tests.Z790Module
{
    /// <summary>
    /// The rules the board's jobs rest on.
    /// </summary>
    [Collection("Ring0")]
    public class Z790RuleTests
    {
        private static ELeetXCtrl eLeetX => ELeetXCtrl.Instance;

        [Fact]
        public void RatiosMustNotRiseAndStayInRange()
        {
            Z790Board.Start();
            var cpu = eLeetX.CpuControl;
            Assert.Equal((8, 83, 51), (cpu.CoreRatioRange.Min, cpu.CoreRatioRange.Max, cpu.CoreRatioRange.DefaultValue));
            Assert.Equal((8, 50, 49), (cpu.RingRatioRange.Min, cpu.RingRatioRange.Max, cpu.RingRatioRange.DefaultValue));
            Assert.Equal(new[] { 51, 51, 49, 49, 49, 49 }, cpu.DefaultCoreRatios);
            Assert.False(cpu.SetCoreRatios(new[] { 50, 52, 50, 50, 50, 50 }));
            Assert.False(cpu.SetCoreRatios(new[] { 84, 50, 50, 50, 50, 50 }));
            Assert.False(cpu.SetAtomRatios(new[] { 39, 39, 39, 39, 39, 39, 39, 40 }));
            Assert.False(cpu.SetRingRatio(51));
            Assert.False(cpu.PerCore.SetPerCoreRatios(new[] { 7, 50, 50, 50, 50, 50 }));
            Assert.True(cpu.SetAtomRatios(new[] { 39, 39, 39, 39, 39, 39, 39, 39 }));
        }

        [Fact]
        public void TheCpuProfileHoldsTheRatiosOfItsMode()
        {
            Z790Board.Start();
            var cpu = eLeetX.CpuControl;
            Assert.True(cpu.SetAtomRatios(new[] { 39, 39, 39, 39, 39, 39, 39, 39 }));
            Assert.True(cpu.PerCore.SetPerCoreRatios(new[] { 52, 51, 51, 51, 51, 51 }));
            cpu.Save(out var profile);
            Assert.Equal(new[] { "PerCoreRatios=52,51,51,51,51,51", "PerAtomRatios=39,39,39,39,39,39,39,39", "RingRatio=" + cpu.GetRingRatio() },
                profile.Take(3));

            Assert.True(cpu.SetCoreRatios(new[] { 51, 51, 49, 49, 49, 49 }));
            cpu.Load(profile);
            Assert.True(cpu.CheckPerCore());
            Assert.Equal(new[] { 52, 51, 51, 51, 51, 51 }, cpu.PerCore.GetPerCoreRatios());
            Assert.True(cpu.SetCoreRatios(new[] { 51, 51, 49, 49, 49, 49 }));
        }

        [Fact]
        public void EveryNameOfAComboVoltageValueReachesIt()
        {
            Z790Board.Start();
            var core = eLeetX.CpuControl.PerCoreVoltages.CoreVoltages[0];
            Assert.True(core.SetValue(PropertyNameEnum.AdaptiveVoltage, 1100));
            Assert.Equal(1100, core.GetValue(PropertyNameEnum.MaxOffsetVoltage));
            Assert.Equal(1100, core.GetValue(PropertyNameEnum.Adaptive));
            Assert.Equal(core.GetRange(PropertyNameEnum.OffsetVoltage), core.GetRange(PropertyNameEnum.MaxOffsetVoltage2));
            Assert.Equal(-500, core.GetRange(PropertyNameEnum.Offset).Min);
            Assert.False(core.SetValue(PropertyNameEnum.MaxVoltage, 1501));
            core.SetValue(PropertyNameEnum.Adaptive, 0);
        }

        [Fact]
        public void FanDefaultsComeFromTheSmbiosFanTable()
        {
            var board = Z790Board.Start();
            Assert.Equal((1, 60, 0x21), (SMBIOS.Instance.FanInfos[0].DetectMode, SMBIOS.Instance.FanInfos[0].PWM, SMBIOS.Instance.FanInfos[0].StepMode));
            var fans = FanControl.Instance;
            fans.LoadDefault(PropertyNameEnum.CpuFan);
            Assert.Equal(new Point(50, 50), fans.GetNodes(PropertyNameEnum.CpuFan)[3]);
            Assert.Equal(2, fans.GetTolerance(PropertyNameEnum.CpuFan));
            Assert.Equal((2, 1), (fans.GetStepUp(PropertyNameEnum.CpuFan), fans.GetStepDown(PropertyNameEnum.CpuFan)));

            SMBIOS.Use(Z590Module.Z590Board.SmbiosTable("Z790 DARK"));
            Assert.Empty(SMBIOS.Instance.FanInfos);
        }

        [Fact]
        public void ValuesAreSnappedToTheNearestStep()
        {
            Assert.Equal((1225, 1250, 1250), (Range.CorrectValue(1234, 25), Range.CorrectValue(1238, 25), Range.CorrectValue(1245, 10)));
        }
    }
}
