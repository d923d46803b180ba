/*
 * Scroll direction byte for the X20: 0 means up, 1 means down.
 */
namespace ZensaLix.Hardwares.X20.Defines
{
    public enum MouseWheelScroll : byte
    {
        Up = 0x00,
        Down = 0x01
    }
}
