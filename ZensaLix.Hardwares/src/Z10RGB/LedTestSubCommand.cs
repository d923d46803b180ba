/*
 * LED test sub-commands; None and SingleOff are both 0x00, so their names cannot be told apart.
 */
namespace ZensaLix.Hardwares.Z10RGB
{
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
