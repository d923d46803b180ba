using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ELeetX.Core;
using ELeetX.Tests.Z590Module;
using ELeetX.Tests.Z790Module;
using Stubs;
using Xunit;
using ZensaLix.Hardwares;
using Z590Lib.Models.LEDs;
using Z590Lib.Models.LEDs.LightingEffects;
using Z590Lib.ViewModels.LEDs;
using Z790Lib.Models.LEDs;
using ELeetXCtrl = Z590Lib.Models.ELeetXCtrl;
using ProfileSetting = Z790Lib.Models.ProfileSetting;
using Settings = Z790Lib.Properties.Settings;
using Z590 = ZensaLix.Hardwares.Z590;

namespace ELeetX.Tests.ZensaLix
{
    /// <summary>
    /// What the board LED controllers' reports carry to the LED MCU stand-in. (A colour stack
    /// takes System.Windows.Media.Color, which cannot load under Mono.)
    /// </summary>
    [Collection("Ring0")]
    public class LedReportTests
    {
        [Fact]
        public void Z590_TheLedCountOfThePagesRGB4ReachesTheMcu()
        {
            Z590Board.Start();
            var mcu = new LedMcu(6, 4);
            HidDevice.Finder = (vid, pid, page, exclusive) => new List<IHidDevice> { mcu };
            var led = new Z590LEDCtrl(null, "E599");
            AppProperties.IsLEDControlOn = false; // its LED data holds WPF colours, which Mono lacks
            led.OnInitialize();
            foreach (var zone in led.LEDZones)
                led.ZoneModels[zone] = new Rainbow();
            var ledCtrl = typeof(ELeetXCtrl).GetField("_ledCtrl", BindingFlags.NonPublic | BindingFlags.Instance);
            ledCtrl.SetValue(ELeetXCtrl.Instance, led);
            try
            {
                new LEDforE599ViewModel(null, null, null).ZoneARGB4.LEDNumber = 25;
            }
            finally
            {
                ledCtrl.SetValue(ELeetXCtrl.Instance, null);
            }
            Assert.True(new Z590.Led(mcu).GetLEDNumber(Z590.LEDZone.ARGB4, out byte number) && number == 25);
        }

        /// <summary>
        /// The device's ranges (2000/10000/40000) also fill its answer past the seven the report
        /// takes; the next Led's request is marshalled where that answer was.
        /// </summary>
        [Fact]
        public void Z590_UsesTheDevicesOwnSpeedRanges()
        {
            var mcu = new LedMcu(6, 4) { Ranges = Enumerable.Repeat(new ushort[] { 2000, 10000, 40000 }, 30).SelectMany(r => r).ToArray() };
            new Z590.Led(mcu);
            Assert.True(new Z590.Led(mcu).SetRainbow(Z590.LEDZone.ARGB2, 200, 50));   // the device's default cycle
            mcu.Ranges = new LedMcu(6, 4).Ranges;                                      // 1000/5000/20000
            Assert.True(new Z590.Led(mcu).GetRainbow(Z590.LEDZone.ARGB2, out _, out int speed));
            Assert.Equal(33, speed);
        }

        /// <summary>
        /// With LED control off no zone has a model; the zones' temperature lighting is what the
        /// temperature controller kept (the other effects' models need WPF's Color).
        /// </summary>
        [Fact]
        public void Z690_SavesAProfileWithLedControlOff()
        {
            Z790Board.Start();
            var mcu = new LedMcu(7, 5, productId: 0x300C);
            HidDevice.Finder = (vid, pid, page, exclusive) => new List<IHidDevice> { mcu };
            AppProperties.IsLEDControlOn = false;
            var led = new LEDControlZ690(null, "E699");
            var temps = new ProfileSetting.ProfileData { DetectType = new ProfileSetting.ProfileType { Type = "E699" }, Settings = led.LEDZones.Select(z => z + "=0,20,50,80,Blue,Green,Red").ToList() };
            var saved = Settings.Default.LEDTempProfile;
            Settings.Default.LEDTempProfile = new ProfileSetting { Profiles = new List<ProfileSetting.ProfileInfo> { new ProfileSetting.ProfileInfo { Index = 0, Datas = new List<ProfileSetting.ProfileData> { temps } } } };
            try
            {
                led.OnInitialize();
                led.Save(out var profile);
                Assert.Contains("CPU_FanModel=0,20,50,80,Blue,Green,Red", profile);
            }
            finally
            {
                Settings.Default.LEDTempProfile = saved;
            }
        }
    }
}
