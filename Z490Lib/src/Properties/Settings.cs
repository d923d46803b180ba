/*
 * Exposes the library's per-user persisted settings through one shared, synchronized instance of
 * an ApplicationSettingsBase subclass. Each property reads and writes the base indexer under its
 * own name. Values not yet saved fall back to the string in the property's DefaultSettingValue
 * attribute, converted to the property type. Changes stay in memory until the base Save method is
 * called.
 */
namespace Z490Lib.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.8.1.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Synchronized wraps the instance so indexer reads and writes from several threads are
        /// serialized. Because the field is static, every caller shares this one object and its
        /// unsaved changes.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Z490_V01.33.bin")]
        public string Z490_Firmware {
            get {
                // The indexer key must match the property name exactly, because the base class
                // finds settings by the property names it reflects. Renaming only one of them
                // makes the lookup fail at run time.
                return ((string)(this["Z490_Firmware"]));
            }
            set {
                // Assigning through the indexer raises the base SettingChanging and
                // PropertyChanged events. The value is not written to the user config until Save
                // runs.
                this["Z490_Firmware"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("289")]
        public ushort Z490_Firmware_Version {
            get {
                // The default "289" is parsed into a ushort by the settings infrastructure. The
                // stored value is kept apart from the file name above, so the two can drift unless
                // both are updated together.
                return ((ushort)(this["Z490_Firmware_Version"]));
            }
            set {
                this["Z490_Firmware_Version"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool IsUpgradeRequired {
            get {
                // This defaults to true and is stored per user, so it stays true for each user
                // until code sets it false and saves.
                return ((bool)(this["IsUpgradeRequired"]));
            }
            set {
                this["IsUpgradeRequired"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::Z490Lib.Models.ELeetXSetting ELeetXProfiles {
            get {
                return ((global::Z490Lib.Models.ELeetXSetting)(this["ELeetXProfiles"]));
            }
            set {
                this["ELeetXProfiles"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("65571,65572,65573,65574,65575,65576,65577,65578,65579")]
        public string ProfilesHotKey {
            get {
                // The default holds nine comma-separated integers in a single string. Callers must
                // split and parse it themselves, and the cast here does no format checking.
                return ((string)(this["ProfilesHotKey"]));
            }
            set {
                this["ProfilesHotKey"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string TempExtRGB {
            get {
                // This and the next four string settings default to an empty string rather than
                // null. Callers that test for "no data yet" should check for empty.
                return ((string)(this["TempExtRGB"]));
            }
            set {
                this["TempExtRGB"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string TempExtARGB {
            get {
                return ((string)(this["TempExtARGB"]));
            }
            set {
                this["TempExtARGB"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string TempOnBoardARGB {
            get {
                return ((string)(this["TempOnBoardARGB"]));
            }
            set {
                this["TempOnBoardARGB"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string E497SyncInfo {
            get {
                return ((string)(this["E497SyncInfo"]));
            }
            set {
                this["E497SyncInfo"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string E499SyncInfo {
            get {
                return ((string)(this["E499SyncInfo"]));
            }
            set {
                this["E499SyncInfo"] = value;
            }
        }
        
        /// <summary>
        /// The constructor does nothing itself; the base class loads stored values on first access
        /// through the indexer.
        /// </summary>
        public Settings() {
        }
    }
}
