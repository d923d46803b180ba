using ELeetX.Core.Models;
using System;
using System.Collections.Generic;

namespace ELeetX.Core.Interfaces
{
    /// <summary>
    /// The system-wide hotkeys that select profiles 1-9.
    /// </summary>
    public interface IHotkeysCtrl
    {
        /// <summary>
        /// Called with the pressed hotkey; ProfileHotKeys gives its profile number.
        /// </summary>
        Action<HotKey> ActionProfile { get; set; }

        Dictionary<HotKey, int> ProfileHotKeys { get; }

        void SaveSetting();

        HotKey GetProfileHotKey(int profileNum);

        bool SetProfileHotKey(int profileNum, HotKey hotKey);
    }
}
