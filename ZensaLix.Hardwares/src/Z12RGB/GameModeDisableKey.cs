/*
 * Game mode disable flags on bits 0–6. ALL is their OR, 0x7F, and bit 7 has no flag.
 */
namespace ZensaLix.Hardwares.Z12RGB
{
    [System.Flags]
    public enum GameModeDisableKey : byte
    {
        NONE = 0,
        ALT_TAB = 1 << 0,
        TABKEY = 1 << 1,
        CTRL_ESC = 1 << 2,
        ALT_F4 = 1 << 3,
        LSHIFTKEY = 1 << 4,
        APPKEY = 1 << 5,
        WINKEY = 1 << 6,
        ALL = ALT_TAB | TABKEY | CTRL_ESC | ALT_F4 | LSHIFTKEY | APPKEY | WINKEY,
    }
}
