/*
 * Byte tags that tell AP firmware (0xA0) from IAP firmware (0xB0).
 */
namespace ZensaLix.Hardwares.Z10RGB
{
    public enum FirmwareType : byte
    {
        AP_Firmware = 0xA0,
        IAP_Firmware = 0xB0
    }
}
