/*
 * Mode byte; the values 0, 1 and 2 select PC, game or LCD mode.
 */
namespace ZensaLix.Hardwares.Z10RGB
{
    public enum EKeyMode : byte
    {
        PCMode = 0x00,

        GameMode = 0x01,

        LCDMode = 0x02
    }
}
