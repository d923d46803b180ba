namespace Z790Lib.Enums
{
    /// <summary>
    /// The lighting zones of the Z690/Z790 boards as the LED pages name them, and the masks. The
    /// controllers map a page's zone to their device zone by a table (LEDControl, LEDControlZ690;
    /// chosen values, see README) and a mask by name, so All and All_ARGB are also LEDZone names
    /// of ZensaLix.Hardwares.Z790 and .Z690. ARGB_1 is 0, the zone the LED page asks as 0 (the
    /// Z790 boards' first header, which keeps an LED count).
    /// </summary>
    public enum LedZoneEnum
    {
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
        All,
        All_ARGB,
    }
}
