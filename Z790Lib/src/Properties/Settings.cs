namespace Z790Lib.Properties {
    
    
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
        /// The Z790 LED controller firmware file in FirmwareHid.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Z790_V01.00.bin")]
        public string Firmware {
            get {
                return ((string)(this["Firmware"]));
            }
            set {
                this["Firmware"] = value;
            }
        }
        
        /// <summary>
        /// The version of that file, in hexadecimal.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("A100")]
        public string FirmwareVersion {
            get {
                return ((string)(this["FirmwareVersion"]));
            }
            set {
                this["FirmwareVersion"] = value;
            }
        }
        
        /// <summary>
        /// The Z690 LED controller firmware file in FirmwareHid.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Z690_V01.00.bin")]
        public string Z690Firmware {
            get {
                return ((string)(this["Z690Firmware"]));
            }
            set {
                this["Z690Firmware"] = value;
            }
        }
        
        /// <summary>
        /// The version of that file, in hexadecimal.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("A100")]
        public string Z690FirmwareVersion {
            get {
                return ((string)(this["Z690FirmwareVersion"]));
            }
            set {
                this["Z690FirmwareVersion"] = value;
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
        public global::Z790Lib.Models.ProfileSetting ELeetX1Profiles {
            get {
                return ((global::Z790Lib.Models.ProfileSetting)(this["ELeetX1Profiles"]));
            }
            set {
                this["ELeetX1Profiles"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::Z790Lib.Models.ProfileSetting LEDTempProfile {
            get {
                return ((global::Z790Lib.Models.ProfileSetting)(this["LEDTempProfile"]));
            }
            set {
                this["LEDTempProfile"] = value;
            }
        }
    }
}
