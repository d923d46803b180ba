using ELeetX.Core.Events;
using MyNetLibrary.WinRing0;
using Xunit;
using Z590Lib.Hardware.CPU;
using Z590Lib.Models;

namespace ELeetX.Tests.Z590Module
{
    [Collection("Ring0")]
    public class Z590Tests
    {
        [Fact]
        public void StartsTheBoardMainboardFirst()
        {
            Z590Board.Start();
            var eLeetX = ELeetXCtrl.Instance;
            Assert.True(Z590Board.Supported);
            Assert.Equal("Z590Main", Z590Board.Initialized.ViewName);
            Assert.Equal("E599", Z590Board.Initialized.HardwareId);
            Assert.Equal(MicroArchitecture.RocketLake, eLeetX.CPU.SupportMicroArchitecture);
            Assert.Equal(8, eLeetX.CPU.CoreCount);
            Assert.NotNull(eLeetX.MemoryCtrl);
            Assert.NotNull(eLeetX.PerCoreCtrl);
            Assert.NotNull(eLeetX.LEDCtrl);
        }
    }
}
