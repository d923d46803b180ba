/*
 * Data shapes for stored profiles, serialized as XML in application settings: each slot index
 * holds per-model entries that pair a detected hardware type and its conditions with that model's
 * setting strings.
 */
using System.Collections.Generic;
using System.Configuration;

namespace Z590Lib.Models
{
    [SettingsSerializeAs(SettingsSerializeAs.Xml)]
    public class ProfileSetting
    {
        public List<ProfileInfo> Profiles { get; set; }

        public struct ProfileInfo
        {
            public int Index;
            public List<ProfileData> Datas;
        }

        public struct ProfileData
        {
            public ProfileType DetectType;
            public List<string> Settings;
        }

        public struct ProfileType
        {
            public string Type;
            public List<string> Conditions;
        }
    }
}
