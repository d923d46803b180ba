/*
 * Same key-function byte values as the Z10RGB table. Profile2–Profile5 follow Profile1 implicitly,
 * so ProfileN is 0x10 + N; Profile5 is 0x15, just before ProfileCyclePlus at 0x16.
 */
namespace ZensaLix.Hardwares.Z12RGB.Defines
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
