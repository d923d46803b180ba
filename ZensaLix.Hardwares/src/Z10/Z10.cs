/*
 * Z10 ID values and LCD size, held as int constants. Each needs a cast, for example
 * (int)Z10.LCM_WIDTH gives 160.
 */
namespace ZensaLix.Hardwares.Z10
{
    public enum Z10
    {
        REPORT_ID = 0x07,
        LCM_WIDTH = 160,
        LCM_HEIGHT = 32,

        VENDOR_ID = 0x3842,
        PRODUCT_ID = 0x2601,

        DISPLAY_DEFAULT = 0xFE,
        CLEAR_ALL_PAGE_DISPLAY = 0xFF
    }
}
