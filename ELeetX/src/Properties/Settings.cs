using System.Configuration;

namespace ELeetX.Properties
{
    /// <summary>
    /// The program's settings: user scope ones are saved per user, application scope ones come from
    /// ELeetX.exe.config.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool IsStartMinimized
        {
            get { return (bool)this["IsStartMinimized"]; }
            set { this["IsStartMinimized"] = value; }
        }

        /// <summary>
        /// Nine comma-separated entries, one per profile: a hotkey's Id, or empty for none.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue(",,,,,,,,")]
        public string ProfilesHotKey
        {
            get { return (string)this["ProfilesHotKey"]; }
            set { this["ProfilesHotKey"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("2")]
        public uint UpdatePeriod
        {
            get { return (uint)this["UpdatePeriod"]; }
            set { this["UpdatePeriod"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LastUpdate
        {
            get { return (string)this["LastUpdate"]; }
            set { this["LastUpdate"] = value; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("False")]
        public bool LogEnable
        {
            get { return (bool)this["LogEnable"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue(@"%LOCALAPPDATA%\ELeetX\")]
        public string DataPath
        {
            get { return (string)this["DataPath"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("ELeetX.log")]
        public string LogFile
        {
            get { return (string)this["LogFile"]; }
        }
    }
}
