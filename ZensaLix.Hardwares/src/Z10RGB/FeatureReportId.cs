/*
 * Feature report IDs for the Z10RGB. GeneralUsb and LedTest share 0x04, so the report ID alone
 * cannot tell them apart.
 */
namespace ZensaLix.Hardwares.Z10RGB
{
    public enum FeatureReportId: byte
    {
        Information = 0x03,
        GeneralUsb = 0x04,
        LedTest = 0x04,
        FirmwareUpdate = 0x05,
        LedColorSetting = 0x06,
        LedPreset = 0x07,
        ProfileUsb = 0x08,
        MacroUsb = 0x09,
        LcdFullScreenSetting = 0x0A,
    }
}
