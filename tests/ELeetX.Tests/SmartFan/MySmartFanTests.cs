using System.Linq;
using MachineStandIn;
using MyNetLibrary.WinRing0;
using SmartFan.Hardware;
using Xunit;

namespace ELeetX.Tests.SmartFan
{
    // EC pages as the README's chosen offsets place them: 0xC4 (FanVer 0x06, FanMode 0x07,
    // control/PWM pairs 0x09, ROM_Addr 0x19, ROM_CMD 0x1C), 0xC7 (curves from 0x21), 0xD1 (the
    // flash block's buffer).
    [Collection("Ring0")]
    public class MySmartFanTests
    {
        private static readonly byte[] _temps = { 0, 30, 40, 50, 60, 70, 80, 90 };
        private static readonly byte[] _pwms = { 20, 30, 40, 50, 60, 70, 80, 100 };

        private static Machine open()
        {
            var machine = new Machine();
            machine.SetEcMemory(0xC406, 3);
            Ring0.Use(machine);
            Ring0.Open();
            return machine;
        }

        [Fact]
        public void FanCurveSetIsReadBack()
        {
            var machine = open();
            var fan = new MySmartFan(new EC());
            Assert.True(fan.IsInitialized);

            Assert.True(fan.SetFanCurve(2, _temps, _pwms));
            Assert.True(fan.SetFanCurve(2, 3, 55, 65));
            Assert.True(fan.GetFanCurve(2, out byte[] temps, out byte[] pwms));
            Assert.Equal(new byte[] { 0, 30, 40, 55, 60, 70, 80, 90 }, temps);
            Assert.Equal(new byte[] { 20, 30, 40, 65, 60, 70, 80, 100 }, pwms);
            // Fan 2's curve: eight temperatures from 0x21 + 2 * 16, then eight duties.
            Assert.Equal(55, machine.GetEcMemory(0xC700 + 0x21 + 32 + 3));
            Assert.Equal(65, machine.GetEcMemory(0xC700 + 0x21 + 32 + 8 + 3));
        }

        [Fact]
        public void FanModeControlSensorAndPwmKeepTheOtherBits()
        {
            var machine = open();
            machine.SetEcMemory(0xC407, 0b_0010_0100, 0);
            machine.SetEcMemory(0xC409 + 2, 0x12, 40);
            var fan = new MySmartFan(new EC());

            Assert.True(fan.SetFanMode(1, 2));
            Assert.False(fan.SetFanMode(1, 3));
            Assert.True(fan.SetFanControl(1, true));
            Assert.True(fan.SetFanSensor(1, 0));
            Assert.True(fan.SetFanSpeed(1, 70));
            Assert.True(fan.GetFanMode(2, out int mode));

            Assert.Equal(2, mode);
            Assert.Equal(0b_0010_1000, machine.GetEcMemory(0xC407));
            // Manual bit set, source VGA1 kept, sensor CPU; then the PWM byte.
            Assert.Equal(0x90, machine.GetEcMemory(0xC40B));
            Assert.Equal(70, machine.GetEcMemory(0xC40C));
        }

        [Fact]
        public void ApplyToFlashWritesTheChecksummedBlock()
        {
            var machine = open();
            var flash = new byte[0x20000];
            machine.SetEcFlash(0xC41C, 0xC419, 0xD100, flash);
            var fan = new MySmartFan(new EC());
            fan.SetFanCurve(1, _temps, _pwms);
            fan.SetFanMode(1, 1);

            Assert.True(fan.ApplyToFlash());
            var block = flash.Skip(0x1E000).Take(256).ToArray();
            Assert.Equal(0xAA, block[0]);
            Assert.Equal(0, block.Sum(b => b) % 256);
            Assert.Equal(0b_0100, block[2]);
            Assert.Equal(_temps, block.Skip(0x25 + 16).Take(8));
            Assert.Equal(_pwms, block.Skip(0x25 + 24).Take(8));
        }

        [Fact]
        public void ApplyToFlashComparesWithTheStoredBlock()
        {
            var machine = open();
            var flash = new byte[0x20000];
            // Fan 1 was stored in mode 1; the live mode is 0 again.
            flash[0x1E000] = 0xAA;
            flash[0x1E000 + 1] = 0x52;
            flash[0x1E000 + 2] = 0b_0100;
            machine.SetEcFlash(0xC41C, 0xC419, 0xD100, flash);
            var fan = new MySmartFan(new EC());

            Assert.True(fan.ApplyToFlash());
            Assert.Equal(0, flash[0x1E000 + 2]);
        }

        [Fact]
        public void ApplyToFlashFailsWhenTheEcNeverAnswers()
        {
            var machine = open();
            var fan = new MySmartFan(new EC());
            fan.SetFanMode(1, 1);

            Assert.False(fan.ApplyToFlash());
            // The read command is still busy, so no write command followed.
            Assert.Equal(0x80, machine.GetEcMemory(0xC41C));
        }
    }
}
