/*
 * Consumer-control codes from the USB HID Consumer usage page. The type is ushort because several
 * codes exceed one byte: HCC_WWW_Favorites is 554, or 0x022A, which needs two bytes.
 */
namespace ZensaLix.Hardwares.X20.Defines
{
    public enum HidConsumerCode : ushort
    {
        HCC_Scan_Next_Track = 181,
        HCC_Scan_Previous_Track = 182,
        HCC_Stop = 183,
        HCC_PlayPause = 205,
        HCC_Mute = 226,
        HCC_Volume_Up = 233,
        HCC_Volume_Down = 234,
        HCC_Media_Select = 387,
        HCC_Mail = 394,
        HCC_Calculator = 402,
        HCC_My_Computer = 404,
        HCC_WWW_Search = 545,
        HCC_WWW_Home = 547,
        HCC_WWW_Back = 548,
        HCC_WWW_Forward = 549,
        HCC_WWW_Stop = 550,
        HCC_WWW_Refresh = 551,
        HCC_WWW_Favorites = 554
    }
}
