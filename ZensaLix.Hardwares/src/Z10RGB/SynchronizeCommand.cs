/*
 * Byte switch: 0 is unsynchronized and 1 synchronizes.
 */
namespace ZensaLix.Hardwares.Z10RGB
{
    public enum SynchronizeCommand : byte
    {
        Unsynchronized = 0,
        Synchronize = 1
    }
}
