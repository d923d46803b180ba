/*
 * Feature command bytes that set the Z10 LCD contrast and backlight, or its display data.
 */
namespace ZensaLix.Hardwares.Z10
{
    public enum FeatureCommand : byte
    {
        FC_SET_LCM_CONTRAST_BACKLIGHT_INTENSITY = 0x20,
        FC_SET_LCM_DISPLAY_DATA                 = 0x21,
    }
}
