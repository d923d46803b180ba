/*
 * Byte key functions for the Z10RGB. Profile1 is 0x11 and Profile2–Profile5 count up implicitly to
 * 0x15, so ProfileN is 0x10 + N; Profile3, for example, is 0x13.
 */
namespace ZensaLix.Hardwares.Z10RGB.Defines
{
    public enum KeyFunction : byte
    {
        KeyboardEmulation = 0x00,
        ConsumerDeviceEmulation = 0x02,
        MacroFunction = 0x03,
        FnKey = 0x04,
        EKey = 0x05,
        MouseWheelScroll = 0x06,
        MouseLeftClick = 0x07,
        MouseRightClick = 0x08,
        MouseWheelClick = 0x09,
        InformationReportKeyPosition = 0x0B,
        Profile1 = 0x11,
        Profile2,
        Profile3,
        Profile4,
        Profile5,
        ProfileCyclePlus = 0x16,
        ProfileCycleMinus = 0x17,
        Disable = 0xFF
    }
}
