/*
 * Main command bytes for the Z10RGB general USB report. Values 0x01–0x0E form a dense run with
 * 0x05 missing; a separate group sits at 0x30, 0x31 and 0x33, where 0x32 has no member.
 */
namespace ZensaLix.Hardwares.Z10RGB
{
    public enum GeneralUsbMainCommand : byte
    {
        ReadFirmwareVersion = 0x01,
        ResetKeyboard = 0x02,
        EraseApFirmware = 0x03,
        EnterIapMode = 0x04,
        Profile = 0x06,
        KeyFunctionRam = 0x07,
        ReloadCurrentProfile = 0x08,
        ResetProfile = 0x09,
        DateTime = 0x0A,
        EKeyMode = 0x0B,
        GameModeDisableKeysRam = 0x0C,
        LcdBrightnessAndColorRam = 0x0D,
        LcdApplicationDisableEnableRam = 0x0E,
        FnKeyDisable = 0x30,
        ResetToFactoryDefault = 0x31,
        KeyPositionInformationReport = 0x33,
    }
}
