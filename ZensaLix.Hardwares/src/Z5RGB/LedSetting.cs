/*
 * Z5RGB report-rate, six-key/N-key, key-mode and game-mode key-blocking codes, each stored as one
 * byte.
 */
using System;

namespace ZensaLix.Hardwares.Z5RGB
{
    public enum ReportRate : byte
    {
        _4000Hz = 0,
        _2000Hz = 1,
        _1000Hz = 2,
    }
    public enum SixKeyNKeyMode : byte
    {
        SixKey = 0x00,
        NKey = 0x01,
    }
    public enum EKeyMode : byte
    {
        PCMode = 0x00,
        GameMode = 0x01,
    }
    /// <summary>
    /// Flags combine with OR; ALL is 0x7F, exactly the seven named bits, and NONE clears them.
    /// </summary>
    [Flags]
    public enum GameModeDisableKey : byte
    {
        NONE = 0x00,
        ALT_TAB     = 0b_0000_0001,
        TABKEY      = 0b_0000_0010,
        CTRL_ESC    = 0b_0000_0100,
        ALT_F4      = 0b_0000_1000,
        LSHIFTKEY   = 0b_0001_0000,
        APPKEY      = 0b_0010_0000,
        WINKEY      = 0b_0100_0000,
        ALL         = 0b_0111_1111,
    }
}
