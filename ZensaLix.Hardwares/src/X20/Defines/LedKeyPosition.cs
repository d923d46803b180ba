/*
 * Indexes of the ten X20 button positions, 0–9. MAX_COUNT takes the next value, 10, and so serves
 * as the count.
 */
namespace ZensaLix.Hardwares.X20.Defines
{
    public enum LedKeyPosition : byte
    {
        LKP_L = 0,
        LKP_R = 1,
        LKP_M = 2,
        LKP_FORWARD = 3,
        LKP_BACK = 4,
        LKP_TL = 5,
        LKP_TR = 6,
        LKP_SNIP = 7,
        LKP_PROFILE_CYCLE_PLUS = 8,
        LKP_DPI_CYCLE_PLUS = 9,
        MAX_COUNT
    }
}
