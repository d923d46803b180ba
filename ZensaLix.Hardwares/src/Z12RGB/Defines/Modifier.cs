/*
 * One bit per modifier key; a byte with bits 0 and 4 set, 0x11, means both Control keys.
 */
namespace ZensaLix.Hardwares.Z12RGB.Defines
{
    [System.Flags]
    public enum Modifier : byte
    {
        None = 0,
        LeftControl = 1 << 0,
        LeftShift = 1 << 1,
        LeftAlt = 1 << 2,
        LeftGUI = 1 << 3,
        RightControl = 1 << 4,
        RightShift = 1 << 5,
        RightAlt = 1 << 6,
        RightGUI = 1 << 7
    }
}
