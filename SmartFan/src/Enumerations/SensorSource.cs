/*
 * Source codes that sit in bits 4-6 of a fan's control byte.
 */
namespace SmartFan.Enumerations
{
    public enum SensorSource : byte
    {
        MB = 0x00,
        VGA1 = 0x10,
        VGA2 = 0x20,
        VGA3 = 0x30,
        VGA4 = 0x40,
        VGA5 = 0x50,
        VGA6 = 0x60,
        VGA7 = 0x70,
    }
}
