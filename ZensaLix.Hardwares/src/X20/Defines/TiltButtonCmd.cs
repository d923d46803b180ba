/*
 * Tilt scroll commands. ScrollLeft has no explicit value, so it takes the next one, 0x11.
 */
namespace ZensaLix.Hardwares.X20.Defines
{
    public enum TiltButtonCmd : byte
    {
        ScrollRight = 0x10,
        ScrollLeft
    }
}
