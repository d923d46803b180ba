/*
 * Consumer-control codes in the X17 definitions for media, volume, browser and launcher keys, one
 * name per HID usage.
 */
namespace ZensaLix.Hardwares.X17.Defines
{
    /// <summary>
    /// Values are usage IDs from the USB HID Consumer page. The type is ushort because the entries
    /// from HCC_Media_Select (0x183) upward exceed one byte, so any place that stores these codes
    /// needs two bytes.
    /// </summary>
    public enum HidConsumerCode : ushort
    {
        HCC_Scan_Next_Track                 = (0xB5),
        HCC_Scan_Previous_Track             = (0xB6),
        HCC_Stop                            = (0xB7),
        HCC_PlayPause                       = (0xCD),
        HCC_Mute                            = (0xE2),
        HCC_Volume_Up                       = (0xE9),
        HCC_Volume_Down                     = (0xEA),
        HCC_Media_Select                    = (0x183),
        HCC_Mail                            = (0x18A),
        HCC_Calculator                      = (0x192),
        HCC_My_Computer                     = (0x194),
        HCC_WWW_Search                      = (0x221),
        HCC_WWW_Home                        = (0x223),
        HCC_WWW_Back                        = (0x224),
        HCC_WWW_Forward                     = (0x225),
        HCC_WWW_Stop                        = (0x226),
        HCC_WWW_Refresh                     = (0x227),
        HCC_WWW_Favorites                   = (0x22A),
    }
}
