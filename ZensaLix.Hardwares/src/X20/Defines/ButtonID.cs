/*
 * Single-byte codes for X20 buttons and actions. Values cluster at 0x00–0x08, 0x10–0x1B and 0x60.
 * A byte from one of the gaps still casts to this type without error but has no name, so
 * Enum.IsDefined is needed to spot it.
 */
namespace ZensaLix.Hardwares.X20.Defines
{
    public enum ButtonID : byte
    {
        NA = 0x00,
        LeftButton = 0x01,
        RightButton = 0x02,
        MiddleButton = 0x03,
        BackButton = 0x04,
        ForwardButton = 0x05,
        Button6 = 0x06,
        Button7 = 0x07,
        Button8 = 0x08,

        ScrollUp = 0x10,
        ScrollDown = 0x11,

        DPIUp = 0x12,
        DPIDown = 0x13,
        DPILoopUp = 0x14,
        DPILoopDown = 0x15,

        ProfileUp = 0x16,
        ProfileDown = 0x17,
        ProfileLoopUp = 0x18,
        ProfileLoopDown = 0x19,

        TLButton = 0x1A,
        TRButton = 0x1B,

        SnapButton = 0x60,
    }
}
