/*
 * Wheel direction byte: Up is 0, Down is 1, the same as the Z10RGB type.
 */
namespace ZensaLix.Hardwares.Z12RGB.Defines
{
    public enum MouseWheelScroll : byte
    {
        Up = 0x00,
        Down = 0x01
    }
}
