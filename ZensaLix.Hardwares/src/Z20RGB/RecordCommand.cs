/*
 * Byte codes to stop, start or cancel recording: 0, 1 and 2.
 */
namespace ZensaLix.Hardwares.Z20RGB
{
    public enum RecordCommand : byte
    {
        Stop    = 0x00,
        Start   = 0x01,
        Cancel  = 0x02,
    }
}
