/*
 * Int-based action codes 1–7. Zero has no member, so default(KeyActionAction) is unnamed.
 */
namespace ZensaLix.Hardwares.Z10RGB
{
    public enum KeyActionAction
    {
        Start = 0x01,
        Save = 0x02,
        Delay = 0x03,
        Up = 0x04,
        Down = 0x05,
        Delete = 0x06,
        Edit = 0x07,
    }
}
