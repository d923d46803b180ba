/*
 * Page codes that pick the register page an IEC call addresses.
 */
namespace SmartFan.Enumerations
{
    public enum ECPage : byte
    {
        AcpiRam = 0xC4,
        SmartFan = 0xC7,
        SmartFanRom = 0xD1
    }
}
