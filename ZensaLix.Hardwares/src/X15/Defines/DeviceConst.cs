/*
 * Byte-sized codes for the X15: key and LED positions, wheel direction, and keyboard modifier
 * bits.
 */
namespace ZensaLix.Hardwares.X15.Defines
{
    public enum LedKeyPosition : byte
    {
        LKP_L = 0,
        LKP_R = 1,
        LKP_M = 2,
        LKP_TL = 3,
        LKP_TR = 4,
        LKP_R_SIDE_KEY = 5,
        LKP_03 = 6,
        LKP_02 = 7,
        LKP_09 = 8,
        LKP_DPI_CYCLE_PLUS = 9,
        LKP_08 = 10,
        LKP_01 = 11,
        LKP_10 = 12,
        LKP_PROFILE_CYCLE_PLUS = 13,
        LKP_04 = 14,
        LKP_06 = 15,
        LKP_FORWARD = 17,
        LKP_07 = 18,
        LKP_05 = 19,
        LKP_BACK = 21,
        /// <summary>
        /// MAX_COUNT is one above the highest position (LKP_BACK = 21), and 16 and 20 have no name,
        /// so a table of MAX_COUNT entries has 22 slots, two of them unnamed.
        /// </summary>
        MAX_COUNT = 22
    }
    public enum MouseWheelScroll : byte
    {
        Up = 0,
        Down = 1
    }

    /// <summary>
    /// Bits follow the USB HID keyboard modifier byte, from bit 0 for left Control to bit 7 for
    /// right GUI, so LeftControl | LeftShift is 0x03.
    /// </summary>
    [System.Flags]
    public enum Modifier : byte
    {
        RightGUI = 0x80,
        RightAlt = 0x40,
        RightShift = 0x20,
        RightControl = 0x10,
        LeftGUI = 0x08,
        LeftAlt = 0x04,
        LeftShift = 0x02,
        LeftControl = 0x01,
        None = 0x00
    }
}
