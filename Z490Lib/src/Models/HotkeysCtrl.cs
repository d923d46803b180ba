/*
 * Keeps one global hotkey per profile slot, numbered 1 to 9, and stores them as a comma-separated
 * list in the ProfilesHotKey setting. The singleton constructor loads that list and registers each
 * entry as a HotKey; if any entry fails to register, SaveSetting rewrites the setting without it.
 * ActionProfile is pushed to every registered hotkey and to any hotkey added later through
 * SetProfileHotKey. SetProfileHotKey changes only the in-memory map, so callers must call
 * SaveSetting to keep the change.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using MyNetLibrary.Hotkey;
using Z490Lib.Properties;

namespace Z490Lib.Models
{
    class HotkeysCtrl
    {
        public static HotkeysCtrl Instance { get { return _lazyInstance.Value; } }
        private static readonly Lazy<HotkeysCtrl> _lazyInstance =
            new Lazy<HotkeysCtrl>(() => { return new HotkeysCtrl(); });

        private HotkeysCtrl()
        {
            initialHotKeys();
        }


        /// <summary>
        /// Handler attached to every profile hotkey; it is null until a caller sets it.
        /// </summary>
        private Action<HotKey> _actionProfile = null;

        public Action<HotKey> ActionProfile
        {
            get { return _actionProfile; }
            set
            {
                // A null value or the same handler is ignored, so assigning null cannot detach the
                // current handler.
                if(value!=null && value != _actionProfile)
                {
                    _actionProfile = value;
                    foreach(var hotKey in _profileHotKeys.Keys)
                    {
                        hotKey.Action = _actionProfile;
                    }
                }
            }
        }

        const int PROFILE_COUNT = 9;
        /// <summary>
        /// Maps each registered hotkey to its 1-based profile number.
        /// </summary>
        private Dictionary<HotKey, int> _profileHotKeys = null;

        public Dictionary<HotKey, int> ProfileHotKeys { get { return _profileHotKeys; } }

        private void initialHotKeys()
        {
            _profileHotKeys = new Dictionary<HotKey, int>();

            if(false == loadSetting())
            {
                SaveSetting();
            }
        }

        private bool loadSetting()
        {
            string[] profiles = Settings.Default.ProfilesHotKey.Split(new char[] { ',' });

            bool isAllRegister = true;
            int i = 0;
            // i counts positions, empty ones included, so "101,,202" gives profiles 1 and 3. Each
            // number holds the key in its low 16 bits and the modifier keys in its high 16 bits.
            for(int j = 0; j < profiles.Length; j++)
            {
                i++;
                if (profiles[j] != "")
                {
                    int id = int.Parse(profiles[j]);
                    Key key = (Key)Enum.ToObject(typeof(Key), id & 0xffff);
                    ModifierKeys mkeys = (ModifierKeys)Enum.ToObject(typeof(ModifierKeys), (id>>0x10) & 0xffff);
                    var hotkey = new HotKey(key, mkeys);
                    // A hotkey that fails to register is dropped, and the load then reports false.
                    if (hotkey.IsRegister)
                        _profileHotKeys.Add(hotkey, i);
                    else
                        isAllRegister = false;
                }
            }

            return isAllRegister;
        }

        public void SaveSetting()
        {
            string hotKeys = "";
            // Always writes PROFILE_COUNT slots and leaves empty ones blank, so nine slots give
            // eight commas. The setting is saved only when the text has changed.
            for(int ii=0; ii<PROFILE_COUNT; ii++)
            {
                HotKey hotKey = GetProfileHotKey(ii + 1);
                if(hotKey!=null)
                {
                    hotKeys += hotKey.Id.ToString();
                }
                hotKeys += (ii == (PROFILE_COUNT - 1)) ? "" : ",";
            }

            if(Settings.Default.ProfilesHotKey != hotKeys)
            {
                Settings.Default.ProfilesHotKey = hotKeys;
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// Returns null when no hotkey is bound to the profile number.
        /// </summary>
        public HotKey GetProfileHotKey(int profileNum)
        {
            if (_profileHotKeys.ContainsValue(profileNum))
            {
                foreach (HotKey hotkey in _profileHotKeys.Keys)
                {
                    if (_profileHotKeys[hotkey] == profileNum)
                    {
                        return hotkey;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Disposes the hotkey already bound to that profile before binding the new one; a null
        /// hotKey just clears the slot. It always returns true.
        /// </summary>
        public bool SetProfileHotKey(int profileNum, HotKey hotKey)
        {
            if (_profileHotKeys.ContainsValue(profileNum))
            {
                foreach (HotKey hotkey in _profileHotKeys.Keys)
                {
                    if (_profileHotKeys[hotkey] == profileNum)
                    {
                        _profileHotKeys.Remove(hotkey);
                        hotkey.Dispose();

                        break;
                    }
                }
            }

            if (hotKey == null)
                return true;

            hotKey.Action = _actionProfile;
            _profileHotKeys.Add(hotKey, profileNum);

            return true;
        }
    }
}
