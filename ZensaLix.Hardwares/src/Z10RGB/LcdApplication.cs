using System;

namespace ZensaLix.Hardwares.Z10RGB
{
    // Flag enum for app disable and enable
    [Flags]
    public enum LcdApplication : byte
    {
        /// <summary>
        /// Bit 4 is unused, so ALL is not the value of a contiguous run of bits.
        /// </summary>
        NONE = 0,
        SIX_N_KEY = 1 << 0,
        PRECISION_X1 = 1 << 1,
        PROFILE = 1 << 2,
        MODE = 1 << 3,
        TIME = 1 << 5,
        /// <summary>
        /// ALL = 0x2F is 0x01|0x02|0x04|0x08|0x20, which is every named bit.
        /// </summary>
        ALL = 0x2F
    }
}
