using System;
using System.Windows.Input;

namespace W999Lib.Models
{
    /// <summary>
    /// A system-wide hotkey whose modifiers are given as KeyModifier (the same values as WPF's
    /// ModifierKeys and the user32 MOD_ flags); the action receives this hotkey.
    /// </summary>
    public class HotKey : ELeetX.Core.Models.HotKey
    {
        [Flags]
        public enum KeyModifier
        {
            None = 0x0000,
            Alt = 0x0001,
            Ctrl = 0x0002,
            Shift = 0x0004,
            Win = 0x0008,
        }

        public HotKey(Key key, KeyModifier keyModifier, Action<HotKey> action, bool register = true)
            : base(key, (ModifierKeys)keyModifier, hotKey => action?.Invoke((HotKey)hotKey), register)
        {
        }
    }
}
