/*
 * Byte command values for the NtfButton function; only 0x01 is defined.
 */
namespace ZensaLix.Hardwares.X20.Defines
{
    public enum NTFButtonCmd : byte
    {
        NTFButtonD1 = 0x01
    }
}
