/*
 * Holds the single LED test main command byte, 0x10.
 */
namespace ZensaLix.Hardwares.Z10RGB
{
    public enum LedTestMainCommand : byte
    {
        Test = 0x10
    }
}
