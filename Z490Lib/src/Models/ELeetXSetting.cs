/*
 * XML-serialized settings shape for stored profiles; each ProfileData ties a slot index and its
 * flat setting strings to the hardware type list they were captured on.
 */
using System.Collections.Generic;
using System.Configuration;

namespace Z490Lib.Models
{
    [SettingsSerializeAs(SettingsSerializeAs.Xml)] // For Setiing
    public class ELeetXSetting
    {
        public List<ProfileData> Profiles { get; set; }

        public struct ProfileType
        {
            public string Type;
            public List<string> Conditions;
        }

        public struct ProfileData
        {
            public List<ProfileType> DetectTypes;

            public int Index;

            public List<string> Settings;
        }
    }
}
