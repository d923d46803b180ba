/*
 * Byte codes for polling rates; the numbers do not follow rate order.
 */
namespace ZensaLix.Hardwares.X12
{
    public enum ReportRate : byte
    {
        _125Hz = 3,
        _250Hz = 2,
        _500Hz = 1,
        _1000Hz = 0,
        _2000Hz = 6,
        _4000Hz = 5,
        _8000Hz = 4,
    }
};
