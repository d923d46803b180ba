/*
 * Sub-command bytes for Z5RGB USB requests. Names share values because each is read alongside a
 * main command, so 0x01 means AP, GetProfile, Read, SecondaryKeyAssignment or Enable depending on
 * context.
 */
namespace ZensaLix.Hardwares.Z5RGB
{
    public enum GeneralUsbSubCommand : byte
    {
        None                    = 0x00,
        IAP                     = 0x00,
        AP                      = 0x01,
        SetProfile              = 0x00,
        GetProfile              = 0x01,
        Write                   = 0x00,
        Read                    = 0x01,
        Default                 = 0x02,
        PrimaryKeyAssignment    = 0x00,
        SecondaryKeyAssignment  = 0x01,
        WriteDateTime           = 0x00,
        ClearDateTime           = 0x10,
        Disable                 = 0x00,
        Enable                  = 0x01
    }
}
