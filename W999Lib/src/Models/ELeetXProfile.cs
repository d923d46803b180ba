using System;
using System.Collections.Generic;
using Z590Lib.Models;

namespace W999Lib.Models
{
    /// <summary>
    /// Singleton that matches stored profiles to the hardware found now. It must first be used only
    /// after ELeetXCtrl has initialized, or its fields stay null.
    /// </summary>
    class ELeetXProfile
    {
        private static readonly Lazy<ELeetXProfile> _lazyInstance = new Lazy<ELeetXProfile>(() => new ELeetXProfile());
        public static ELeetXProfile Instance => _lazyInstance.Value;
        private ELeetXProfile()
        {
            _eleet = ELeetXCtrl.Instance;
            if (_eleet.IsInitialized && _eleet.IsSupported)
            {
                // The CPU holds every setting a profile keeps: ratios and mailbox voltages.
                _models = new List<IProfile> { _eleet.CPU as IProfile };


                initialProfiles();
            }
        }

        private void initialProfiles()
        {
            _setting = Properties.Settings.Default.ELeetX1Profiles;
            _unusedProfile = new List<ProfileSetting.ProfileInfo>();
            _profiles = new Dictionary<int, List<ProfileSetting.ProfileData>>();

            _profileTypes = getProfileTypes();
            if (_setting == null)
            {
                return;
            }
            // Profiles saved for a different hardware set go to _unusedProfile and are written
            // back on save, so they survive a board or CPU change.
            for (int i = 0; i < _setting.Profiles.Count; i++)
            {
                ProfileSetting.ProfileInfo profileInfo = _setting.Profiles[i];
                //search detect types
                if (isMatchTypes(getDetectTypes(profileInfo)) == true)
                {
                    // A duplicate Index among matching stored profiles throws here.
                    _profiles.Add(profileInfo.Index, profileInfo.Datas);
                }
                else
                {
                    _unusedProfile.Add(profileInfo);
                }
            }
        }
        private List<ProfileSetting.ProfileType> getProfileTypes()
        {
            List<ProfileSetting.ProfileType> profileTypes = new List<ProfileSetting.ProfileType>();
            for (int i = 0; i < _models.Count; i++)
            {
                profileTypes.Add(_models[i].ProfileType);
            }
            return profileTypes;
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
        /// True only when the stored types and the current types pair off one-to-one in any order.
        /// </summary>
        private bool isMatchTypes(List<ProfileSetting.ProfileType> types)
        {
            // A different count fails at once, for example a profile saved with an LED controller
            // when none is present now.
            if (types.Count != _profileTypes.Count)
            {
                return false;
            }
            //check types and _profileTypes
            Dictionary<ProfileSetting.ProfileType, bool> find = new Dictionary<ProfileSetting.ProfileType, bool>();
            for (int i = 0; i < _profileTypes.Count; i++)
            {
                bool found = false;
                for (int j = 0; j < types.Count; j++)
                {
                    if (find.ContainsKey(types[j]) == false && isMatchType(_profileTypes[i], types[j]) == true)
                    {
                        found = true;
                        find.Add(types[j], true);
                        break;
                    }
                }
                if (found == false)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Types match when the names are equal and the conditions are equal in any order, so
        /// {"a","b"} matches {"b","a"}.
        /// </summary>
        private bool isMatchType(ProfileSetting.ProfileType type1, ProfileSetting.ProfileType type2)
        {
            if (type1.Type != type2.Type)
            {
                return false;
            }
            if (type1.Conditions.Count != type2.Conditions.Count)
            {
                return false;
            }
            Dictionary<int, bool> find = new Dictionary<int, bool>();
            for (int i = 0; i < type1.Conditions.Count; i++)
            {
                bool found = false;
                for (int j = 0; j < type2.Conditions.Count; j++)
                {
                    if (find.ContainsKey(j) == false && type1.Conditions[i] == type2.Conditions[j])
                    {
                        found = true;
                        find.Add(j, true);
                        break;
                    }
                }
                if (found == false)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Load profile setting
        /// </summary>
        public void LoadProfile(int index)
        {
            // An unknown index is ignored. Each model loads the first stored entry whose type
            // matches its own.
            if (_profiles.ContainsKey(index) == true)
            {
                List<ProfileSetting.ProfileData> datas = _profiles[index];
                foreach (IProfile profile in _models)
                {
                    for (int i = 0; i < datas.Count; i++)
                    {
                        if (isMatchType(profile.ProfileType, datas[i].DetectType) == true)
                        {
                            profile.Load(datas[i].Settings);
                            break;
                        }

                    }
                }
            }
        }
        /// <summary>
        /// load profile setting for specific model(IProfile)
        /// </summary>
        public void LoadProfile(int index, IProfile model)
        {
            // Same as above, but only the given model is loaded.
            if (_profiles.ContainsKey(index) == true)
            {
                List<ProfileSetting.ProfileData> datas = _profiles[index];
                foreach (IProfile profile in _models)
                {
                    if (profile == model)
                    {
                        for (int i = 0; i < datas.Count; i++)
                        {
                            if (isMatchType(profile.ProfileType, datas[i].DetectType) == true)
                            {
                                profile.Load(datas[i].Settings);
                                break;
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Save Profile
        /// </summary>
        public void SaveProfile(int index)
        {
            List<ProfileSetting.ProfileData> datas = new List<ProfileSetting.ProfileData>();

            for (int i = 0; i < _models.Count; i++)
            {
                List<string> settings = new List<string>();
                _models[i].Save(out settings);

                ProfileSetting.ProfileData profileData = new ProfileSetting.ProfileData
                {
                    DetectType = _models[i].ProfileType,
                    Settings = settings
                };
                datas.Add(profileData);
            }

            if (_profiles.ContainsKey(index) == true)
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
        /// Rebuilds the whole stored list, unused profiles first and then active ones, and persists
        /// it at once.
        /// </summary>
        public void SaveSetting()
        {
            if (_setting != null)
            {
                _setting.Profiles.Clear();
                _setting = null;
            }
            _setting = new ProfileSetting();
            _setting.Profiles = new List<ProfileSetting.ProfileInfo>();

            //copy unused profiles
            List<ProfileSetting.ProfileInfo> profiles = new List<ProfileSetting.ProfileInfo>(_unusedProfile);
            foreach (int index in _profiles.Keys)
            {
                ProfileSetting.ProfileInfo profileInfo = new ProfileSetting.ProfileInfo
                {
                    Index = index,
                    Datas = _profiles[index]
                };
                profiles.Add(profileInfo);
            }
            _setting.Profiles = profiles;

            Properties.Settings.Default.ELeetX1Profiles = _setting;
            Properties.Settings.Default.Save();
        }
        /// <summary>
        /// Only the given model's settings are captured. The others are stored with empty lists,
        /// replacing what the slot held for them.
        /// </summary>
        public void SaveProfile(int index, IProfile model)
        {
            List<ProfileSetting.ProfileData> datas = new List<ProfileSetting.ProfileData>();

            for (int i = 0; i < _models.Count; i++)
            {
                List<string> settings = new List<string>();
                if (_models[i] == model)
                {
                    _models[i].Save(out settings);
                }
                ProfileSetting.ProfileData profileData = new ProfileSetting.ProfileData
                {
                    DetectType = _models[i].ProfileType,
                    Settings = settings
                };
                datas.Add(profileData);
            }

            if (_profiles.ContainsKey(index) == true)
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
        /// Deleting an unknown index does nothing and does not save.
        /// </summary>
        public void DeleteProfile(int index)
        {
            if (_profiles.ContainsKey(index) == true)
            {
                _profiles.Remove(index);
                SaveSetting();
            }
        }
        public bool IsProfileData(int index)
        {
            if (_profiles.ContainsKey(index) == true)
            {
                return true;
            }
            return false;
        }
        private ELeetXCtrl _eleet;
        private List<IProfile> _models;
        private ProfileSetting _setting;
        private List<ProfileSetting.ProfileInfo> _unusedProfile;
        private Dictionary<int, List<ProfileSetting.ProfileData>> _profiles;
        private List<ProfileSetting.ProfileType> _profileTypes;
    }
}
