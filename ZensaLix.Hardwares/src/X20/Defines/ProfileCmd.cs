/*
 * Profile step, cycle and numbered-selection commands, encoded as the single bytes 0x01 through
 * 0x05.
 */
namespace ZensaLix.Hardwares.X20.Defines
{
    public enum ProfileCmd : byte
    {
        ProfileUp = 0x01,
        ProfileDown = 0x02,

        ProfileCycleUp = 0x03,
        ProfileCycleDown = 0x04,

        ProfileNN = 0x05
    }
}
