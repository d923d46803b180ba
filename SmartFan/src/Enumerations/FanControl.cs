/*
 * Fan control choices as plain integers: standard, advanced and manual.
 */
namespace SmartFan.Enumerations
{
    public enum FanControl
    {
        Standard = 0b_0000_0000,
        Advanced = 0b_0000_0001,
        Manual = 0b_0000_0010
    }
}
