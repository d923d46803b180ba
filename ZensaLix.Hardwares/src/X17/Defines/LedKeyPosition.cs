/*
 * X17 positions run from 0 through 9 with no gaps, so MAX_COUNT (10) equals the number of named
 * positions.
 */
namespace ZensaLix.Hardwares.X17.Defines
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
        MAX_COUNT = 10
    }
}
