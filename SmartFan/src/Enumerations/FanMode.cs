/*
 * Per-fan mode codes, stored two bits per fan in the FanMode word.
 */
namespace SmartFan.Enumerations
{
    public enum FanMode : ushort
    {
        AutoByIC = 0b_0000_0000,
        DC = 0b_0000_0001,
        PWM = 0b_0000_0010,
    }
}
