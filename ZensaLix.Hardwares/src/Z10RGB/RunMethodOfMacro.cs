/*
 * Each key-press method is its key-release twin with bit 3 (0x08) set. Repeat_KeyRelease 0x03
 * becomes Repeat_KeyPress 0x0B, and TwoPhase 0x04 pairs with Hold 0x0C.
 */
namespace ZensaLix.Hardwares.Z10RGB
{
    public enum RunMethodOfMacro : byte
    {
        Looping_KeyRelease = 0x00,
        OneShot_KeyRelease = 0x01,
        MultiStage_KeyRelease = 0x02,
        Repeat_KeyRelease = 0x03,
        TwoPhase = 0x04,

        Looping_KeyPress = 0x08,
        OneShot_KeyPress = 0x09,
        MultiStage_KeyPress = 0x0A,
        Repeat_KeyPress = 0x0B,
        Hold = 0x0C,

        Invalid = 0xFF
    }
}
