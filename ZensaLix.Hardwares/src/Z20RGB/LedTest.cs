/*
 * Byte codes for the LED test command; None and SingleOff share the value 0x00.
 */
namespace ZensaLix.Hardwares.Z20RGB
{
    public enum LedTestMainCommand : byte
    {
        Test = 0x10
    }
    public enum LedTestSubCommand : byte
    {
        None = 0x00,
        SingleOff = 0x00,
        SingleOn = 0x01,
        AllOff = 0x02,
        AllOn = 0x03,
        Exit = 0x10
    }
}
