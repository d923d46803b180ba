/*
 * Reply status bytes: 0xC0 for success, 0xC1 for failure, 0xC2 for still in process.
 */
namespace ZensaLix.Hardwares.Z12RGB
{
    public enum ResponseCommand : byte
    {
        Success = 0xC0,
        Fail = 0xC1,
        InProcess = 0xC2,
    }
}
