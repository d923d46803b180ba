/*
 * Keeps numbered hardware-setting profiles for a fixed set of IProfile models and persists them in
 * application settings. A lazily created singleton registers the available models. It then splits
 * the stored profiles into those whose detect types match the current models and those kept aside
 * unused. LoadProfile hands each matching model its saved string list, and SaveProfile collects
 * the models' current strings into a slot. Every change goes through SaveSetting, which writes the
 * active and unused profiles back together, while ProfileImport and ProfileExport move the active
 * profiles through an XML file on the desktop.
 */
using ZensaLix.Hardwares;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Z790Lib.Interfaces;
using Z790Lib.Models.Fans;

namespace Z790Lib.Models
{
    /// <summary>
    /// The attribute makes the settings system store this class as XML, and XmlSerializer reads and
    /// writes the same shape in import and export, so the nested structs rely on public fields and
    /// lists.
    /// </summary>
    [SettingsSerializeAs(SettingsSerializeAs.Xml)]
    public class ProfileSetting
    {
        /// <summary>
        /// One model's part of a profile: the detect type naming which model it belongs to, and the
        /// strings that model's Save produced and its Load consumes.
        /// </summary>
        public struct ProfileData
        {
            public ProfileType DetectType;
            public List<string> Settings;
        }

        /// <summary>
        /// A numbered profile slot; Index becomes the key of _profiles, and Datas holds one entry
        /// per model that was registered when it was saved.
        /// </summary>
        public struct ProfileInfo
        {
            public int Index;
            public List<ProfileData> Datas;
        }

        /// <summary>
        /// Identifies a model; two types match when their Type strings are equal and Conditions
        /// hold the same strings in any order, as isMatchType checks.
        /// </summary>
        public struct ProfileType
        {
            public string Type;
            public List<string> Conditions;
        }

        public List<ProfileInfo> Profiles { get; set; }
    }

    internal class ELeetXProfile
    {
        /// <summary>
        /// Mirrors the persisted settings object; SaveSetting replaces it with a new instance on
        /// every write.
        /// </summary>
        private ProfileSetting _setting;
        /// <summary>
        /// Stored profiles whose detect types do not match the current models; kept so that saving
        /// writes them back instead of dropping them.
        /// </summary>
        private List<ProfileSetting.ProfileInfo> _unusedProfile;
        /// <summary>
        /// Active profiles by slot index, each a list of per-model data.
        /// </summary>
        private Dictionary<int, List<ProfileSetting.ProfileData>> _profiles;
        /// <summary>
        /// Detect types of the registered models in registration order, the pattern a stored
        /// profile must match to become active.
        /// </summary>
        private List<ProfileSetting.ProfileType> _profileTypes;

        /// <summary>
        /// Lazy&lt;T&gt; in its default mode builds the instance once even under concurrent first
        /// access, so the hardware probing in the constructor runs a single time.
        /// </summary>
        private static readonly Lazy<ELeetXProfile> _lazyInstance = new Lazy<ELeetXProfile>(() => new ELeetXProfile());
        public static ELeetXProfile Instance { get { return _lazyInstance.Value; } }

        private ELeetXCtrl _eleet = ELeetXCtrl.Instance;
        private FanControl _fanControl = FanControl.Instance;

        /// <summary>
        /// Registered models in the order the constructor adds them; every load and save walks this
        /// list.
        /// </summary>
        private List<IProfile> _models = new List<IProfile>();

        private ELeetXProfile()
        {
            // When the controller is not initialized, no models are added and initialProfiles is
            // skipped, leaving _profiles and the other collections null, so the public methods
            // assume an initialized controller.
            if (_eleet.IsInitialized)
            {
                addProfile(_eleet.MainboardControl);
                addProfile(_eleet.CpuControl);
                addProfile(_eleet.MemoryControl);
                addProfile(_eleet.LEDCtrl);
                if (_fanControl.IsSupported)
                {
                    addProfile(_fanControl);
                }
                // Must run after every addProfile call, because getProfileTypes takes its snapshot
                // from _models.
                initialProfiles();
            }
        }

        private void addProfile(IProfile profile)
        {
            // A null control is skipped, so absent hardware contributes no profile type.
            if (profile != null)
            {
                _models.Add(profile);
            }
        }

        private void initialProfiles()
        {
            _setting = Z790Lib.Properties.Settings.Default.ELeetX1Profiles;
            _unusedProfile = new List<ProfileSetting.ProfileInfo>();
            _profiles = new Dictionary<int, List<ProfileSetting.ProfileData>>();
            _profileTypes = getProfileTypes();
            // With nothing stored, the collections exist but stay empty.
            if (_setting == null) return;
            for (int i = 0; i < _setting.Profiles.Count; i++)
            {
                var info = _setting.Profiles[i];
                // Only profiles saved with exactly the current set of models become active; for
                // example, a profile saved with fan data is set aside on a board where fan control
                // is unsupported, since the type counts differ.
                if (isMatchTypes(getDetectTypes(info)))
                {
                    // Dictionary.Add throws ArgumentException if two stored profiles share an
                    // Index.
                    _profiles.Add(info.Index, info.Datas);
                }
                else
                {
                    _unusedProfile.Add(info);
                }
            }
        }

        private List<ProfileSetting.ProfileType> getProfileTypes()
        {
            List<ProfileSetting.ProfileType> types = new List<ProfileSetting.ProfileType>();
            for (int i = 0; i < _models.Count; i++)
            {
                types.Add(_models[i].ProfileType);
            }
            return types;
        }

        private List<ProfileSetting.ProfileType> getDetectTypes(ProfileSetting.ProfileInfo info)
        {
            List<ProfileSetting.ProfileType> types = new List<ProfileSetting.ProfileType>();
            for (int i = 0; i < info.Datas.Count; i++)
            {
                types.Add(info.Datas[i].DetectType);
            }
            return types;
        }

        /// <summary>
        /// Order-independent match of two type lists: the counts must be equal, and each current
        /// type must pair with a different stored type. For current [A, B] and stored [B, A], A
        /// pairs with the second entry and B with the first, giving true.
        /// </summary>
        private bool isMatchTypes(List<ProfileSetting.ProfileType> types)
        {
            if (types.Count != _profileTypes.Count) return false;
            // Records stored types already paired, so one stored entry cannot satisfy two current
            // types.
            Dictionary<ProfileSetting.ProfileType, bool> dict = new Dictionary<ProfileSetting.ProfileType, bool>();
            for (int i = 0; i < _profileTypes.Count; i++)
            {
                bool isMatch = false;
                for (int j = 0; j < types.Count; j++)
                {
                    if (!dict.ContainsKey(types[j]) && isMatchType(_profileTypes[i], types[j]))
                    {
                        isMatch = true;
                        dict.Add(types[j], true);
                        break;
                    }
                }
                if (!isMatch) return false;
            }
            return true;
        }

        /// <summary>
        /// Compares Type, then compares Conditions as a multiset in which each condition of type1
        /// claims a not-yet-used index in type2. For [x, x] against [x, y], the first x takes index
        /// 0, the second finds no unused x, and the result is false.
        /// </summary>
        private bool isMatchType(ProfileSetting.ProfileType type1, ProfileSetting.ProfileType type2)
        {
            if (type1.Type != type2.Type) return false;
            if (type1.Conditions.Count != type2.Conditions.Count) return false;
            Dictionary<int, bool> dict = new Dictionary<int, bool>();
            for (int i = 0; i < type1.Conditions.Count; i++)
            {
                bool isMatch = false;
                for (int j = 0; j < type2.Conditions.Count; j++)
                {
                    if (!dict.ContainsKey(j) && type1.Conditions[i] == type2.Conditions[j])
                    {
                        isMatch = true;
                        dict.Add(j, true);
                        break;
                    }
                }
                if (!isMatch) return false;
            }
            return true;
        }
        
        /// <summary>
        /// Applies slot index to every model: each model gets the Settings of the first stored
        /// entry whose detect type matches its own. Models without a match are left unchanged, and
        /// an unknown index does nothing.
        /// </summary>
        public void LoadProfile(int index)
        {
            if (_profiles.ContainsKey(index))
            {
                var data = _profiles[index];
                foreach (var model in _models)
                {
                    for (int j = 0; j < data.Count; j++)
                    {
                        if (isMatchType(model.ProfileType, data[j].DetectType))
                        {
                            model.Load(data[j].Settings);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same as LoadProfile(index) but restricted to the given model, found by reference among
        /// the registered models; a model that is not registered loads nothing.
        /// </summary>
        public void LoadProfile(int index, IProfile model)
        {
            if (_profiles.ContainsKey(index))
            {
                var data = _profiles[index];
                foreach (var m in _models)
                {
                    if(m == model)
                    {
                        for (int j = 0; j < data.Count; j++)
                        {
                            if (isMatchType(m.ProfileType, data[j].DetectType))
                            {
                                m.Load(data[j].Settings);
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Captures every model's current settings into slot index, replacing any previous content,
        /// and persists immediately.
        /// </summary>
        public void SaveProfile(int index)
        {
            List<ProfileSetting.ProfileData> datas = new List<ProfileSetting.ProfileData>();
            for(int i = 0; i < _models.Count; i++)
            {
                List<string> data;
                _models[i].Save(out data);
                ProfileSetting.ProfileData profile = new ProfileSetting.ProfileData
                {
                    DetectType = _models[i].ProfileType,
                    Settings = data,
                };
                datas.Add(profile);
            }
            if (_profiles.ContainsKey(index))
            {
                _profiles[index] = datas;
            }
            else
            {
                _profiles.Add(index, datas);
            }
            SaveSetting();
        }


        /// <summary>
        /// Rebuilds the settings object from scratch, with unused profiles first and then the
        /// active slots in dictionary order, and saves it through the application settings, so
        /// every in-memory change is written as a whole.
        /// </summary>
        public void SaveSetting()
        {
            if (_setting != null)
            {
                // The settings property references this same object, so clearing here empties what
                // it holds until the new object is assigned below.
                _setting.Profiles.Clear();
                _setting = null;
            }
            _setting = new ProfileSetting();
            _setting.Profiles = new List<ProfileSetting.ProfileInfo>();
            List<ProfileSetting.ProfileInfo> infos = new List<ProfileSetting.ProfileInfo>(_unusedProfile);
            foreach (var k in _profiles.Keys)
            {
                ProfileSetting.ProfileInfo info = new ProfileSetting.ProfileInfo
                {
                    Index = k,
                    Datas = _profiles[k],
                };
                infos.Add(info);
            }
            _setting.Profiles = infos;
            Z790Lib.Properties.Settings.Default.ELeetX1Profiles = _setting;
            Z790Lib.Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Saves only the given model's settings and stores every other registered model with an
        /// empty settings list. The slot still carries all detect types, which lets it match again
        /// on reload.
        /// </summary>
        public void SaveProfile(int index, IProfile model)
        {
            List<ProfileSetting.ProfileData> datas = new List<ProfileSetting.ProfileData>();
            for (int i = 0; i < _models.Count; i++)
            {
                List<string> data = new List<string>();
                if (_models[i] == model)
                {
                    _models[i].Save(out data);
                }
                ProfileSetting.ProfileData profile = new ProfileSetting.ProfileData
                {
                    DetectType = _models[i].ProfileType,
                    Settings = data,
                };
                datas.Add(profile);
            }
            if (_profiles.ContainsKey(index))
            {
                _profiles[index] = datas;
            }
            else
            {
                _profiles.Add(index, datas);
            }
            SaveSetting();
        }

        /// <summary>
        /// Settings are written only when the slot existed.
        /// </summary>
        public void DeleteProfile(int index)
        {
            if (_profiles.ContainsKey(index))
            {
                _profiles.Remove(index);
                SaveSetting();
            }
        }

        public bool IsProfileData(int index)
        {
            if (_profiles.ContainsKey(index)) return true;
            return false;
        }

        /// <summary>
        /// Reads Profile.log from the desktop as XML; a missing file is ignored, while a
        /// deserialization error propagates after the reader is closed. Profiles in the file that
        /// do not match this hardware are dropped, not added to the unused list.
        /// </summary>
        public void ProfileImport()
        {
            string fileName = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\" + "Profile.log";
            if (File.Exists(fileName))
            {
                TextReader textReader = null;
                try
                {
                    var ser = new XmlSerializer(typeof(ProfileSetting));
                    textReader = new StreamReader(fileName);
                    var data = (ProfileSetting)ser.Deserialize(textReader);
                    // The file's profiles for this hardware replace those of the same number.
                    foreach (var info in data.Profiles)
                        if (isMatchTypes(getDetectTypes(info)))
                            _profiles[info.Index] = info.Datas;
                    SaveSetting();
                }
                finally
                {
                    if (textReader != null) textReader.Close();
                }

            }
        }

        /// <summary>
        /// Writes only the active slots, not the unused profiles, to Profile.log on the desktop in
        /// the XML form ProfileImport reads, deleting any existing file first.
        /// </summary>
        public void ProfileExport()
        {
            ProfileSetting setting = new ProfileSetting();
            List<ProfileSetting.ProfileInfo> profiles = new List<ProfileSetting.ProfileInfo>();
            foreach (var k in _profiles.Keys)
            {
                ProfileSetting.ProfileInfo info = new ProfileSetting.ProfileInfo
                {
                    Index = k,
                    Datas = _profiles[k],
                };
                profiles.Add(info);
            }
            setting.Profiles = profiles;
            string fileName = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\" + "Profile.log";
            TextWriter textWriter = null;
            try
            {
                if (File.Exists(fileName)) File.Delete(fileName);
                var ser = new XmlSerializer(typeof(ProfileSetting));
                textWriter = new StreamWriter(fileName);
                ser.Serialize(textWriter, setting);
            }
            finally
            {
                if (textWriter != null) textWriter.Close();
            }
        }
    }
}
