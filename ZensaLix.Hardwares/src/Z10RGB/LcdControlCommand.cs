/*
 * Byte for leaving (0) or entering (1) the LCD full-screen setting.
 */
namespace ZensaLix.Hardwares.Z10RGB
{
    public enum LcdControlCommand : byte
    {
        LeaveLcdFullScreenSetting = 0x00,
        EnterLcdFullScreenSetting = 0x01
    }
}
