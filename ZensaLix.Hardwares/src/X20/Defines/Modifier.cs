/*
 * One bit per modifier key, so combinations OR together: LeftControl | LeftShift is 0x03, and all
 * eight set is 0xFF.
 */
namespace ZensaLix.Hardwares.X20.Defines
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
        RightGUI = 1 << 7,
    }
}
