/*
 * DPI stage step and cycle commands; the snip jump (0x05) has its own separate enum.
 */
namespace ZensaLix.Hardwares.X20.Defines
{
    public enum DPICmd : byte
    {
        DPIStageUp = 0x01,
        DPIStageDown = 0x02,

        DPIStageCycleUp = 0x06,
        DPIStageCycleDown = 0x07,
    }

    public enum DPISnipCmd : byte
    {
        DPIStageJumpSnip = 0x05,
    }
}
