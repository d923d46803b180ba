namespace Z790Lib.Enums
{
    /// <summary>
    /// The lighting zones of the Z690/Z790 boards: the controllers' own zones, the masks and the
    /// zones the LED pages name. The controllers map a zone to their device zone by name
    /// (Enum.Parse both ways), so each name that reaches a controller is also a LEDZone name of
    /// ZensaLix.Hardwares.Z790 or .Z690. CpuLED is 0, the zone the LED page asks as 0.
    /// </summary>
    public enum LedZoneEnum
    {
        CpuLED,
        All,
        All_ARGB,
        ARGB,
        ARGB1,
        ARGB2,
        ARGB3,
        ARGB4,
        ARGB5,
        ARGB_1,
        ARGB_2,
        ARGB_3,
        ARGB_4,
        ARGB_1201,
        ARGB_1202,
        ARGB_AUDIO,
        ARGB_COVER,
        ARGB_PCH,
        RGB_PWM1,
        RGB_PWM2,
        CPU_Fan,
        D_LED1,
        D_LED2,
        Addr_1,
        Addr_2,
        Addr_3,
        Addr_4,
    }
}
