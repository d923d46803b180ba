/*
 * Byte values for the control mode; manual is bit 7 alone.
 */
namespace SmartFan.Enumerations
{
    public enum FanControlMode : byte
    {
        Smart = 0b_0000_0000,
        Manual = 0b_1000_0000,
    }
}
