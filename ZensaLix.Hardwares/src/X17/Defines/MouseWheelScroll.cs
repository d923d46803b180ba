/*
 * Wheel direction and the HID modifier bit set for the X17, matching the X15 definitions value for
 * value.
 */
namespace ZensaLix.Hardwares.X17.Defines
{
    public enum MouseWheelScroll : byte
    {
        Up = 0,
        Down = 1
    }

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
