namespace X570Lib.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.8.1.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        /// The LED display firmware file in FirmwareHid.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("X570_V01.00.bin")]
        public string X570_Firmware {
            get {
                return ((string)(this["X570_Firmware"]));
            }
            set {
                this["X570_Firmware"] = value;
            }
        }
        
        /// <summary>
        /// The version of that file, in hexadecimal.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("A100")]
        public string X570_Firmware_Version {
            get {
                return ((string)(this["X570_Firmware_Version"]));
            }
            set {
                this["X570_Firmware_Version"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool IsUpgradeRequired {
            get {
                return ((bool)(this["IsUpgradeRequired"]));
            }
            set {
                this["IsUpgradeRequired"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::Z590Lib.Models.ProfileSetting ELeetX1Profiles {
            get {
                return ((global::Z590Lib.Models.ProfileSetting)(this["ELeetX1Profiles"]));
            }
            set {
                this["ELeetX1Profiles"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::Z590Lib.Models.ProfileSetting LEDTempProfile {
            get {
                return ((global::Z590Lib.Models.ProfileSetting)(this["LEDTempProfile"]));
            }
            set {
                this["LEDTempProfile"] = value;
            }
        }
    }
}
