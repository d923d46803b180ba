/*
 * Firmware kind tags: 0xA0 for AP, 0xB0 for IAP.
 */
namespace ZensaLix.Hardwares.Z12RGB
{
    public enum FirmwareType : byte
    {
        AP_Firmware = 0xA0,
        IAP_Firmware = 0xB0
    }
}
