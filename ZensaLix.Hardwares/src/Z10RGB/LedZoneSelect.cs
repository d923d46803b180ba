using System;

namespace ZensaLix.Hardwares.Z10RGB
{
    // Flag enum with Value which will be set
    [Flags]
    public enum LedZoneSelect : byte
    {
        /// <summary>
        /// Bits 0 to 4 select zones, and bits 5 and 6 are unused.
        /// </summary>
        None = 0,
        Numpad_Keys = 1 << 0,
        FN_Keys = 1 << 1,
        Number_Keys = 1 << 2,
        Arrow_Keys = 1 << 3,
        ASWD = 1 << 4,
        All = 0x80
    }
}
