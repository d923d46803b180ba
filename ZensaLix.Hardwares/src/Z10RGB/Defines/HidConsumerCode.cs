/*
 * Holds the same consumer-control usages as the X20 copy, value for value, but as a distinct type,
 * so values move between the two only by casting. It is stored as ushort because codes such as 387
 * exceed 255.
 */
namespace ZensaLix.Hardwares.Z10RGB.Defines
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
