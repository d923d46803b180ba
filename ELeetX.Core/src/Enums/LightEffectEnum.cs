namespace ELeetX.Core.Enums
{
    /// <summary>
    /// The lighting effects, numbered as the LED controllers' LEDMode, since the two are cast into
    /// each other. The Z790 controller spells them in upper case, the Z690 controller and the
    /// pages in Pascal case; every spelling of one effect is one value, so ToString may give any
    /// of them (a page key built from the name needs each spelling registered).
    /// </summary>
    public enum LightEffectEnum
    {
        NONE = 0,
        Off = NONE,
        StaticOff = NONE,
        STATIC = 1,
        Static = STATIC,
        BREATHING = 2,
        Breathing = BREATHING,
        RAINBOW = 3,
        Rainbow = RAINBOW,
        Colorful = RAINBOW,
        PULSE = 4,
        Pulse = PULSE,
        RAINBOW_WAVE = 5,
        RainbowWave = RAINBOW_WAVE,
        WAVE = 6,
        Wave = WAVE,
        STAR = 7,
        Star = STAR,
        COLOR_STACK = 8,
        ColorStack = COLOR_STACK,
        TEMPERATURE = 9,
        Temperature = TEMPERATURE,
    }

    public enum DirectionEnum : byte
    {
        TwoWay,
        LeftToRight,
        RightToLeft,
    }
}
