/*
 * RKP_PrimaryKey and RKP_SecondaryKey take 0 and 1 from GeneralUsbSubCommand; Release and Press
 * reuse the same 0 and 1.
 */
namespace ZensaLix.Hardwares.Z10RGB
{
    // IC => Information Communications
    public enum IC_Data
    {
        RKP_PrimaryKey = (int)GeneralUsbSubCommand.PrimaryKeyAssignment,
        RKP_SecondaryKey = (int)GeneralUsbSubCommand.SecondaryKeyAssignment,
        RKP_Release = 0,
        RKP_Press = 1,
    }
}
