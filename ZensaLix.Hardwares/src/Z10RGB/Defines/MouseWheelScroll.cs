/*
 * Wheel direction byte for the Z10RGB: Up is 0, Down is 1.
 */
namespace ZensaLix.Hardwares.Z10RGB.Defines
{
    public enum MouseWheelScroll : byte
    {
        Up = 0x00,
        Down = 0x01
    }
}
