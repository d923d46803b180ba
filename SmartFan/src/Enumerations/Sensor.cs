/*
 * Sensor numbers 0 to 15, which fill the four low bits of a fan's control byte.
 */
namespace SmartFan.Enumerations
{
    public enum Sensor : byte
    {
        CPU = 0,
        PWM,
        SYS,
        Temp4,
        Temp5,
        Temp6,
        Temp7,
        Temp8,
        Temp9,
        Temp10,
        Temp11,
        Temp12,
        Temp13,
        Temp14,
        Temp15,
        Temp16,
    }
}
