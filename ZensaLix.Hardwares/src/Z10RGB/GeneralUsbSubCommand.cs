/*
 * Sub-command bytes whose names overlap. The byte 0x00 alone is None, IAP, SetProfile, Write,
 * PrimaryKeyAssignment, WriteDateTime and Disable at once, so Enum.ToString cannot recover which
 * one was meant.
 */
namespace ZensaLix.Hardwares.Z10RGB
{
    public enum GeneralUsbSubCommand : byte
    {
        None    = 0x00,

        IAP     = 0x00,
        AP      = 0x01,

        SetProfile = 0x00,
        GetProfile = 0x01,

        Write = 0x00,
        Read = 0x01,

        PrimaryKeyAssignment = 0x00,
        SecondaryKeyAssignment = 0x01,

        WriteDateTime = 0x00,
        ClearDateTime = 0x10,

        Disable = 0x00,
        Enable = 0x01,
    }
}
