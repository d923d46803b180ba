/*
 * Byte flag for leaving (0) or entering (1) color setting mode.
 */
namespace ZensaLix.Hardwares.Z10RGB
{
    public enum ColorSettingCommand : byte
    {
        Leave = 0x00,
        Enter = 0x01
    }
}
