/*
 * Singleton store for saved profiles, built from the ELeetXCtrl objects that implement IProfile:
 * mainboard, CPU, and the memory and LED controllers when present. ELeetXCtrl must be initialized
 * and supported before Instance is first read; otherwise _models and _profiles stay null. Stored
 * profiles whose recorded hardware types match the current list are kept in _profiles by slot
 * index, and the rest go to _unusedProfile so they survive each rewrite. Loading passes a slot's
 * strings to each model, and saving joins each model's strings and writes all profiles back to
 * Settings.
 */
using System.Collections.Generic;
using Z490Lib.Hardware.Memory;
using System.Windows;
using Z490Lib.Properties;
using static Z490Lib.Models.ELeetXSetting;
using System;

namespace Z490Lib.Models
{
    class ELeetXProfile
    {
        private static readonly Lazy<ELeetXProfile> _lazyInstance = new Lazy<ELeetXProfile>(() => { return new ELeetXProfile(); });
        private ELeetXCtrl _eleet;
        private List<IProfile> _models;
        private ELeetXSetting _setting;
        private List<ProfileData> _unusedProfile;
        private Dictionary<int, List<string>> _profiles;
        private List<ProfileType> _profileTypes;

        public static ELeetXProfile Instance
        {
            get { return _lazyInstance.Value; }
        }

        /// <summary>
        /// The order models are added in (mainboard, CPU, memory, LED) fixes both the ProfileType
        /// order that isMatchType compares and the order in which saved strings are joined.
        /// </summary>
        private ELeetXProfile()
        {
            _eleet = ELeetXCtrl.Instance;
            if (_eleet.IsInitialized && _eleet.IsSupported)
            {
                IProfile profile;
                _models = new List<IProfile>();

                profile = _eleet.Mainboard as IProfile;
                _models.Add(profile);

                profile = _eleet.CPU as IProfile;
                _models.Add(profile);

                if (_eleet.MemoryCtrl != null)
                {
                    profile = _eleet.MemoryCtrl as IProfile;
                    _models.Add(profile);
                }

                if (_eleet.LEDCtrl != null)
                {
                    profile = _eleet.LEDCtrl as IProfile;
                    _models.Add(profile);
                }

                initialProfiles();
            }
        }

        private void initialProfiles()
        {
            ELeetXSetting setting = Settings.Default.ELeetXProfiles;
            _setting = setting;
            _unusedProfile = new List<ProfileData>();
            _profiles = new Dictionary<int, List<string>>();
            _profileTypes = getProfileTypes();

            // With no stored settings the collections are still created empty, so later calls work
            // without null checks.
            if (setting == null)
                return;

            for (int i = 0; i < setting.Profiles.Count; i++)
            {
                ProfileData profile = setting.Profiles[i];

                if (isMatchType(profile.DetectTypes))
                {
                    // Dictionary.Add throws if two matching stored profiles share an Index.
                    _profiles.Add(profile.Index, profile.Settings);
                }
                else
                {
                    _unusedProfile.Add(profile);
                }
            }
        }

        private List<ProfileType> getProfileTypes()
        {
            List<ProfileType> types = new List<ProfileType>();
            for (int i = 0; i < _models.Count; i++)
            {
                types.Add(_models[i].ProfileType);
            }

            return types;
        }

        /// <summary>
        /// Compares position by position: the type string and then every condition string must be
        /// equal. For example, current [Mainboard, CPU, Memory] against stored [Mainboard, CPU]
        /// fails on the count check, and a null list never matches.
        /// </summary>
        private bool isMatchType(List<ProfileType> types)
        {
            if (types == null || types.Count != _profileTypes.Count) return false;

            for (int i = 0; i < _profileTypes.Count; i++)
            {
                if (_profileTypes[i].Type != types[i].Type) return false;

                int count = _profileTypes[i].Conditions.Count;
                if (count != types[i].Conditions.Count) return false;
                if (count > 0)
                {
                    for (int j = 0; j < _profileTypes[i].Conditions.Count; j++)
                    {
                        if (_profileTypes[i].Conditions[j] != types[i].Conditions[j]) return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// An unknown index does nothing; otherwise every model receives the same full string list
        /// for that slot.
        /// </summary>
        public void LoadProfile(int index)
        {
            if (_profiles.ContainsKey(index))
            {
                foreach (IProfile model in _models)
                {
                    model.Load(_profiles[index]);
                }
            }
        }

        /// <summary>
        /// Each model's Save replaces temp, and the results are appended in model order. Index 0 is
        /// kept only in memory here, while a positive index is written to settings at once.
        /// </summary>
        public void SaveProfile(int index)
        {
            List<string> configs = new List<string>();
            for (int i = 0; i < _models.Count; i++)
            {
                List<string> temp = new List<string>();
                _models[i].Save(out temp);
                configs.AddRange(temp);
            }

            if (_profiles.ContainsKey(index))
            {
                _profiles[index] = configs;
            }
            else
            {
                _profiles.Add(index, configs);
            }

            if (index > 0)
                SaveSetting();
        }

        /// <summary>
        /// Rebuilds the stored list from scratch: unmatched profiles first, then every in-memory
        /// slot tagged with the current hardware types. A slot 0 held in memory is therefore
        /// written too whenever this runs.
        /// </summary>
        public void SaveSetting()
        {
            if (_setting != null)
            {
                _setting.Profiles.Clear();
                _setting = null;
            }
            _setting = new ELeetXSetting();
            _setting.Profiles = new List<ProfileData>();
            List<ProfileData> profiles = new List<ProfileData>(_unusedProfile);
            foreach (int key in _profiles.Keys)
            {
                ProfileData profile = new ProfileData()
                {
                    DetectTypes = _profileTypes,
                    Index = key,
                    Settings = _profiles[key],
                };
                profiles.Add(profile);
            }

            _setting.Profiles = profiles;
            Settings.Default.ELeetXProfiles = _setting;
            Settings.Default.Save();
        }

        /// <summary>
        /// A missing index changes nothing and skips the write.
        /// </summary>
        public void DeleteProfile(int index)
        {
            if(_profiles.ContainsKey(index))
            {
                _profiles.Remove(index);
                SaveSetting();
            }
        }

        public bool IsProfileData(int index)
        {
            if (_profiles.ContainsKey(index))
                return true;
            else
                return false;
        }
    }
}
