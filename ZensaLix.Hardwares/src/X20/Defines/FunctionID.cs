/*
 * Byte function codes for the X20. 0x03 and 0x0C–0x0F have no member, and the three macro slots
 * take consecutive values 0x10, 0x11 and 0x12.
 */
namespace ZensaLix.Hardwares.X20.Defines
{
    public enum FunctionID : byte
    {
        OFF = 0x00,

        ButtonCode = 0x01,
        XClick = 0x02,

        KeyboardCode = 0x04,
        ConsumerKeys = 0x05,
        PowerKeys = 0x06,

        DPI = 0x07,
        Profile = 0x08,

        FnButton = 0x09,
        TLButton = 0x0A,
        NtfButton = 0x0B,

        MacroI = 0x10,
        MacroII = 0x11,
        MacroIII = 0x12,
    }
}
