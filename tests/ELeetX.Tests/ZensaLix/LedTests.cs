using System.Linq;
using Stubs;
using Xunit;
using ZensaLix.Converters;
using ZensaLix.Hardwares;
using Z590 = ZensaLix.Hardwares.Z590;
using Z690 = ZensaLix.Hardwares.Z690;
using Z790 = ZensaLix.Hardwares.Z790;

namespace ELeetX.Tests.ZensaLix
{
    /// <summary>
    /// The board LED controllers on the LED MCU stand-in. A second Led on the same controller
    /// reads back what the first one set. The effects that take a System.Windows.Media.Color
    /// cannot run under Mono (no PresentationCore); Rainbow stands for the effect settings.
    /// </summary>
    public class LedTests
    {
        [Fact]
        public void Z590_SetsAZoneAndReadsItBack()
        {
            var mcu = new LedMcu(6, 4);
            var led = new Z590.Led(mcu);
            Assert.True(led.SetRainbow(Z590.LEDZone.ARGB2, 200, 75));
            Assert.True(led.SetLEDMode(Z590.LEDZone.ARGB2, Z590.LEDMode.Rainbow));
            Assert.True(led.SetLEDNumber(Z590.LEDZone.ARGB4, 12));
            Assert.True(led.SetDarkMode(true));

            var again = new Z590.Led(mcu);
            Assert.Equal("1.23", again.McuVersion);
            Assert.True(again.GetLEDMode(Z590.LEDZone.ARGB2, out var mode) && mode == Z590.LEDMode.Rainbow);
            Assert.True(again.GetLEDMode(Z590.LEDZone.ARGB1, out mode) && mode == Z590.LEDMode.StaticOff);
            Assert.True(again.GetRainbow(Z590.LEDZone.ARGB2, out byte brightness, out int speed));
            Assert.Equal((200, 75), (brightness, speed));
            Assert.True(again.GetLEDNumber(Z590.LEDZone.ARGB4, out byte number) && number == 12);
            Assert.True(again.GetDefaultLEDNumber(Z590.LEDZone.ARGB4, out number) && number == 30);
            Assert.True(again.GetDarkMode(out bool dark) && dark);
        }

        [Fact]
        public void Z690_SetsAZoneAndReadsItBack()
        {
            var mcu = new LedMcu(7, 5);
            var led = new Z690.Led(mcu);
            Assert.True(led.SetRainbow(Z690.LEDZone.Addr_1, 200, 75));
            Assert.True(led.SetLEDMode(Z690.LEDZone.Addr_1, Z690.LEDMode.Rainbow));
            Assert.True(led.SetLEDNumber(Z690.LEDZone.D_LED1, 12));
            Assert.True(led.SetDarkMode(true));

            var again = new Z690.Led(mcu);
            Assert.Equal("1.23", again.McuVersion);
            Assert.True(again.GetLEDMode(Z690.LEDZone.Addr_1, out var mode) && mode == Z690.LEDMode.Rainbow);
            Assert.True(again.GetLEDMode(Z690.LEDZone.Addr_2, out mode) && mode == Z690.LEDMode.Off);
            Assert.True(again.GetRainbow(Z690.LEDZone.Addr_1, out byte brightness, out int speed));
            Assert.Equal((200, 75), (brightness, speed));
            Assert.True(again.GetLEDNumber(Z690.LEDZone.D_LED1, out byte number) && number == 12);
            Assert.True(again.GetDarkMode(out bool dark) && dark);
        }

        [Fact]
        public void Z790_SetsAZoneAndReadsItBack()
        {
            var mcu = new LedMcu(5, 5, 0xA205);
            var led = new Z790.Led(mcu);
            Assert.True(led.SetRainbow(Z790.LEDZone.ARGB3, 200, 75));
            Assert.True(led.SetLEDMode(Z790.LEDZone.ARGB3, Z790.LEDMode.RAINBOW));
            Assert.True(led.SetLEDNumber(Z790.LEDZone.ARGB2, 12));
            Assert.True(led.SetDarkMode(true));

            var again = new Z790.Led(mcu);
            Assert.Equal("2.05", again.McuVersion);
            Assert.True(again.GetLEDMode(Z790.LEDZone.ARGB3, out var mode) && mode == Z790.LEDMode.RAINBOW);
            Assert.True(again.GetLEDMode(Z790.LEDZone.ARGB4, out mode) && mode == Z790.LEDMode.OFF);
            Assert.True(again.GetRainbow(Z790.LEDZone.ARGB3, out byte brightness, out int speed));
            Assert.Equal((200, 75), (brightness, speed));
            Assert.True(again.GetLEDNumber(Z790.LEDZone.ARGB2, out byte number) && number == 12);
            Assert.True(again.GetDarkMode(out bool dark) && dark);
        }

        /// <summary>
        /// The LED count set for a zone at bit 2 is what the controller keeps.
        /// </summary>
        [Fact]
        public void TheLedCountOfALaterZoneReachesTheMcu()
        {
            var mcu = new LedMcu(6, 4);
            Assert.True(new Z590.Led(mcu).SetLEDNumber(Z590.LEDZone.ARGB1, 12));
            Assert.True(new Z590.Led(mcu).GetLEDNumber(Z590.LEDZone.ARGB1, out byte number) && number == 12);

            var z690 = new LedMcu(7, 5);
            Assert.True(new Z690.Led(z690).SetLEDNumber(Z690.LEDZone.D_LED2, 12));
            Assert.True(new Z690.Led(z690).GetLEDNumber(Z690.LEDZone.D_LED2, out number) && number == 12);
        }

        /// <summary>
        /// The onboard zones' rainbow wave runs on their own curve; the speed set reads back.
        /// </summary>
        [Fact]
        public void TheRainbowWaveSpeedOfAnOnboardZoneReadsBack()
        {
            var z590 = new Z590.Led(new LedMcu(6, 4));
            Assert.True(z590.SetRainbowWave(Z590.LEDZone.ARGB1, 200, 75));
            Assert.True(z590.GetRainbowWave(Z590.LEDZone.ARGB1, out byte brightness, out int speed));
            Assert.Equal((200, 75), (brightness, speed));

            var z690 = new Z690.Led(new LedMcu(7, 5));
            Assert.True(z690.SetRainbowWave(Z690.LEDZone.D_LED2, 200, 75));
            Assert.True(z690.GetRainbowWave(Z690.LEDZone.D_LED2, out brightness, out speed));
            Assert.Equal((200, 75), (brightness, speed));

            var z790 = new Z790.Led(new LedMcu(5, 5));
            Assert.True(z790.SetRainbowWave(Z790.LEDZone.ARGB5, 200, 75));
            Assert.True(z790.GetRainbowWave(Z790.LEDZone.ARGB5, out brightness, out speed));
            Assert.Equal((200, 75), (brightness, speed));
        }

        /// <summary>
        /// Bit i is LEDZones[i], each printed under its own name; with an rgbMode the ARGB zones
        /// take the mode and the RGB zones rgbMode.
        /// </summary>
        [Fact]
        public void ZonesAreBitsInListOrder()
        {
            var mcu = new LedMcu(6, 4);
            var z590 = new Z590.Led(mcu);
            Assert.Equal(new[] { "ARGB3", "ARGB4", "ARGB1", "ARGB2", "RGB1", "RGB2" }, z590.LEDZones.Select(z => z.ToString()));
            Assert.Equal(Enumerable.Range(0, 7).Select(i => (Z690.LEDZone)(1 << i)), new Z690.Led(new LedMcu(7, 5)).LEDZones);
            Assert.Equal(Enumerable.Range(0, 5).Select(i => (Z790.LEDZone)(1 << i)), new Z790.Led(new LedMcu(5, 5)).LEDZones);
            Assert.All(z590.LEDZones, z => Assert.Equal(z, (Z590.LEDZone)(1 << z590.LEDZones.IndexOf(z))));

            Assert.True(z590.SetLEDMode(Z590.LEDZone.AllLED, Z590.LEDMode.Star, (int)Z590.LEDMode.Rainbow));
            var again = new Z590.Led(mcu);
            Assert.True(again.GetLEDMode(Z590.LEDZone.ARGB4, out var mode) && mode == Z590.LEDMode.Star);
            Assert.True(again.GetLEDMode(Z590.LEDZone.RGB1, out mode) && mode == Z590.LEDMode.Rainbow);

            // The Z690's addressable zones are its first five, the ones its colour stack takes.
            var z690 = new Z690.Led(new LedMcu(7, 5));
            Assert.True(z690.SetLEDMode(Z690.LEDZone.All, Z690.LEDMode.Star, (int)Z690.LEDMode.Rainbow));
            Assert.True(z690.GetLEDMode(Z690.LEDZone.CPU_Fan, out var z690Mode) && z690Mode == Z690.LEDMode.Star);
            Assert.True(z690.GetLEDMode(Z690.LEDZone.Addr_4, out z690Mode) && z690Mode == Z690.LEDMode.Rainbow);
        }

        /// <summary>
        /// A report's checksum makes its bytes sum to 0.
        /// </summary>
        [Fact]
        public void ChecksumZeroesTheByteSum()
        {
            var speedRanges = new Z590.SpeedRangeReport(new Z590.LEDUsbCommand(Z590.LEDMainCommand.SpeedRange, Z590.LEDSubCommand.init, Z590.LEDSubCommand.Empty),
                Enumerable.Repeat(new SpeedRange { SpeedMin = 1000, SpeedDef = 5000, SpeedMax = 20000 }, 7).ToArray());
            speedRanges.CalculateCheckSum();
            var pulse = new Z690.ColorsReport(new Z690.LEDUsbCommand(Z690.LEDMainCommand.LED_PULSE, Z690.LEDSubCommand.Set, Z690.LEDSubCommand.None), Z690.LEDZone.All,
                Enumerable.Repeat(new Color7Speed(3, Enumerable.Repeat(new ARGB(255, 1, 2, 3), 7).ToArray(), 5000), 7).ToArray());
            pulse.CalculateCheckSum();

            Assert.Equal(0, StructToByteArrayConverter.Serialize(speedRanges).Sum(b => b) % 256);
            Assert.Equal(0, StructToByteArrayConverter.Serialize(pulse).Sum(b => b) % 256);
            Assert.NotEqual(0, speedRanges.CheckSum);
        }
    }
}
