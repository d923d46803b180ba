/*
 * Macro transfer direction byte: 0 writes and 1 reads.
 */
namespace ZensaLix.Hardwares.Z10RGB
{
    public enum MacroFunction : byte
    {
        Write = 0x00,
        Read = 0x01
    }
}
