/*
 * Keeps the hotkey for each profile in a dictionary that maps a HotKey to its 1-based profile
 * number. It persists that mapping in the ProfilesHotKey setting as a comma-separated list of
 * packed integer ids. The constructor loads the setting and writes it back when any stored key
 * fails to register, so the saved list then holds only the keys that loaded. SetProfileHotKey
 * swaps the key for one profile and disposes the replaced key. ActionProfile pushes one callback
 * onto every stored key and onto keys added later.
 */
using ELeetX.Core.Interfaces;
using ELeetX.Core.Models;
using ELeetX.Properties;
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace ELeetX.Models
{
    class HotkeysCtrl : IHotkeysCtrl
    {
        /// <summary>
        /// Callback given to every profile hotkey, kept so that keys added later by
        /// SetProfileHotKey receive the same one.
        /// </summary>
        private Action<HotKey>? _actionProfile;
        private const int PROFILE_COUNT = 9;
        /// <summary>
        /// Lookup by profile number scans the values, since the profile number is the value, not
        /// the key.
        /// </summary>
        private Dictionary<HotKey, int>? _profileHotKeys;
        public HotkeysCtrl()
        {
            initialHotKeys();
        }
        public Action<HotKey>? ActionProfile
        {
            get { return _actionProfile; }
            set
            {
                // A null or identical delegate is ignored, so stored keys keep their current
                // action.
                if ((value != null) && (value != _actionProfile))
                {
                    _actionProfile = value;
                    if (_profileHotKeys == null)
                        return;
                    foreach (HotKey hotKey in _profileHotKeys.Keys)
                    {
                        hotKey.Action = _actionProfile;
                    }
                }
            }
        }

        public Dictionary<HotKey, int>? ProfileHotKeys { get { return _profileHotKeys; } }

        private void initialHotKeys()
        {
            _profileHotKeys = new Dictionary<HotKey, int>();
            
            // When any stored key fails to register, the setting is rewritten from the keys that
            // did load.
            if (!loadSetting())
                SaveSetting();
        }
        private bool loadSetting()
        {
            // Entries map to profiles by position, and an empty entry still advances the profile
            // number. For example, ",X" assigns X to profile 2.
            string[] profilesHotKey = Settings.Default.ProfilesHotKey.Split(',');
            bool bOK = true;
            int profileNum = 0;
            for (int i = 0; i < profilesHotKey.Length; i++)
            {
                profileNum++;
                if (profilesHotKey[i] != "")
                {
                    // The low 16 bits hold the Key and the next 16 bits hold the ModifierKeys. For
                    // example, modifiers 2 and key 44 pack as (2 << 16) | 44 = 131116. A
                    // non-numeric entry makes int.Parse throw.
                    int iHotKey = int.Parse(profilesHotKey[i]);
                    Key key = (Key)Enum.ToObject(typeof(Key), iHotKey & 0xFFFF);
                    ModifierKeys modifiers = (ModifierKeys)Enum.ToObject(typeof(ModifierKeys), iHotKey >> 16 & 0xFFFF);
                    HotKey hotKey = new HotKey(key, modifiers);
                    // A key that did not register is left out, and the method reports failure.
                    if (hotKey.IsRegister == true)
                        _profileHotKeys?.Add(hotKey, profileNum);
                    else
                        bOK = false;
                }
                    
            }
            return bOK;
        }
        /// <summary>
        /// Always writes PROFILE_COUNT entries, leaving the entry empty for a profile without a
        /// key. If only profile 2 has a key, the text is ",id,,,,,,," with eight commas. Settings
        /// are saved only when the text changed.
        /// </summary>
        public void SaveSetting()
        {
            string profilesHotKey = "";
            for (int i = 0; i < PROFILE_COUNT; i++)
            {
                HotKey? hotKey = GetProfileHotKey(i + 1);
                if (hotKey != null)
                    profilesHotKey += hotKey.Id.ToString();
                profilesHotKey += (i == PROFILE_COUNT - 1) ? "" : ",";

            }
            if (Settings.Default.ProfilesHotKey != profilesHotKey)
            {
                Settings.Default.ProfilesHotKey = profilesHotKey;
                Settings.Default.Save();
            }
        }
        /// <summary>
        /// Returns the first key mapped to profileNum. Returns null when no key is mapped or the
        /// dictionary is missing.
        /// </summary>
        public HotKey? GetProfileHotKey(int profileNum)
        {
            if (_profileHotKeys == null)
                return null;
            if (_profileHotKeys.ContainsValue(profileNum))
            {
                foreach (HotKey hotKey in _profileHotKeys.Keys)
                {
                    if (_profileHotKeys[hotKey] == profileNum)
                    {
                        return hotKey;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Removes and disposes any key already mapped to the profile before adding the new one, so
        /// passing null just clears the profile. Returns false only when the dictionary is missing.
        /// </summary>
        public bool SetProfileHotKey(int profileNum, HotKey? hotKey)
        {
            if (_profileHotKeys == null)
                return false;
            if (_profileHotKeys.ContainsValue(profileNum))
            {
                foreach (HotKey hotKeyTmp in _profileHotKeys.Keys)
                {
                    if (_profileHotKeys[hotKeyTmp] == profileNum)
                    {
                        _profileHotKeys.Remove(hotKeyTmp);
                        hotKeyTmp.Dispose();
                        // The break ends the foreach right after Remove, because the Keys
                        // enumerator cannot continue once the dictionary has been modified.
                        break;
                    }
                }
            }
            if (hotKey == null)
                return true;
            hotKey.Action = _actionProfile;
            // Dictionary.Add throws if an equal HotKey is already mapped to another profile.
            _profileHotKeys.Add(hotKey, profileNum);
            return true;
        }


    }
}
