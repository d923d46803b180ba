/*
 * Random mode byte: Disable is 0 and Enable is 1.
 */
namespace ZensaLix.Hardwares.Z12RGB
{
    public enum RandomMode : byte
    {
        Disable = 0x00,
        Enable = 0x01
    }
}
