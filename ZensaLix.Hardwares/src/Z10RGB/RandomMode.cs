/*
 * Byte switch for random mode: 0 disables it and 1 enables it.
 */
namespace ZensaLix.Hardwares.Z10RGB
{
    public enum RandomMode : byte
    {
        Disable = 0x00,
        Enable = 0x01
    }
}
