using ELeetX.Core.Interfaces;
using ELeetX.Core.Models;
using ELeetX.Models;
using ELeetX.Properties;
using System;
using System.Collections;
using System.Linq;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Windows.Input;
using Xunit;

namespace ELeetX.Tests.Program
{
    [Collection("Settings")]
    public class UpdateOnLineTests
    {
        // The check itself opens the program's message box (WPF), so the rule that decides whether
        // a check is due is called directly.
        private static bool isDue(UpdatePeriod period, string lastUpdate)
        {
            Settings.Default.UpdatePeriod = (uint)period;
            var update = new UpdateOnLine { LastUpdate = lastUpdate };
            return (bool)typeof(UpdateOnLine).GetMethod("isTimeToUpdate", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(update, null);
        }

        private static string daysAgo(int days) => DateTime.Now.AddDays(-days).ToString("MM/dd/yyyy HH:mm", CultureInfo.InvariantCulture);

        [Fact]
        public void ACheckIsDueByPeriodAndLastUpdate()
        {
            Assert.False(isDue(UpdatePeriod.Never, ""));
            Assert.True(isDue(UpdatePeriod.OnStartup, daysAgo(0)));
            Assert.False(isDue(UpdatePeriod.Weekly, daysAgo(6)));
            Assert.True(isDue(UpdatePeriod.Weekly, daysAgo(8)));
            Assert.True(isDue(UpdatePeriod.Monthly, "not a date"));
        }
    }

    [Collection("Settings")]
    public class HotkeysCtrlTests
    {
        [Fact]
        public void SavesEachProfilesHotKeyInItsOwnEntry()
        {
            Settings.Default.ProfilesHotKey = ",,,,,,,,";
            var hotkeys = new HotkeysCtrl();
            var hotKey = new HotKey(Key.F3, ModifierKeys.Alt, null, false);

            hotkeys.SetProfileHotKey(3, hotKey);
            hotkeys.SaveSetting();
            Assert.Equal(",," + (0x10000 + (int)Key.F3) + ",,,,,,", Settings.Default.ProfilesHotKey);
            Assert.Same(hotKey, hotkeys.GetProfileHotKey(3));

            // One made from a device's modifier byte (right Alt) and HID key code.
            hotkeys.SetProfileHotKey(3, new HotKey(Key.F3, 0x40, 0x3C));
            hotkeys.SaveSetting();
            Assert.Equal(",," + (0x10000 + (int)Key.F3) + ",,,,,,", Settings.Default.ProfilesHotKey);

            hotkeys.SetProfileHotKey(3, null);
            hotkeys.SaveSetting();
            Assert.Equal(",,,,,,,,", Settings.Default.ProfilesHotKey);
        }

        [Fact]
        public void AMalformedSettingStopsTheLoad()
        {
            Settings.Default.ProfilesHotKey = "F3,,,,,,,,";
            Assert.Throws<FormatException>(() => new HotkeysCtrl());
            Settings.Default.ProfilesHotKey = ",,,,,,,,";
        }
    }

    public class ResourceNameTests
    {
        private static string[] names(string assembly)
        {
            using (var reader = new ResourceReader(Assembly.Load(assembly).GetManifestResourceStream(assembly + ".g.resources")))
                return reader.Cast<DictionaryEntry>().Select(entry => (string)entry.Key).ToArray();
        }

        [Fact]
        public void PagesAndResourcesAreNamedAsThePagesNameThem()
        {
            // MainWindow names its icon "Resource/ELEET X1.ico", relative to views/mainwindow.
            Assert.Contains("views/mainwindow.baml", names("ELeetX"));
            Assert.Contains("views/resource/eleet%20x1.ico", names("ELeetX"));
            // WPF finds a library's default styles at themes/generic.baml.
            Assert.Contains("themes/generic.baml", names("JALNOVEX.UI"));
            Assert.Contains("themes/generic.baml", names("SmartFan.UI"));
        }
    }
}
