namespace ZensaLix.Hardwares.Z590
{
    /// <summary>
    /// Zone flags: bit i is Led.LEDZones[i]. ARGB3 and ARGB4 (the pages' RGB3/RGB4) are bits
    /// 0-1, the zones that keep an LED count; the four ARGB zones are bits 0-3, the ones the
    /// colour stack payload takes (ARGB1-2, bits 2-3, the onboard ones); RGB1-2 are bits 4-5.
    /// The masks below carry several spellings of one value; every spelling of a mask contains
    /// "All" except the RGB ones. The last names are zones of other boards' controllers that
    /// callers select or name in profiles: each has its own value, outside the controller's
    /// byte, so that its name survives ToString. The values are chosen (see README).
    /// </summary>
    public enum LEDZone
    {
        Empty = 0x00,
        RGB1 = 0x10,
        RGB2 = 0x20,
        ARGB1 = 0x04,
        ARGB2 = 0x08,
        ARGB3 = 0x01,
        ARGB4 = 0x02,

        All_RGB = 0x30,
        RGBLED = All_RGB,
        All_ARGB = 0x0F,
        AllARGB = All_ARGB,
        AllArgbLED = All_ARGB,
        All = 0x3F,
        AllLED = All,
        AllZone = All,

        RGB = 0x100,
        Onboard = 0x200,
        Board = 0x400,
        OardLED = 0x800,
        ArgbLED = 0x1000,
        llLED = 0x2000,
        rrLED = 0x4000,
        Vramh = 0x8000,
        Vr1 = 0x10000,
        Vr2 = 0x20000,
        Vr3 = 0x40000,
        Vr4 = 0x80000,
    }

    /// <summary>
    /// The controller's effect numbers; LightEffect casts to and from them.
    /// </summary>
    public enum LEDMode : byte
    {
        StaticOff = 0x00,
        LightingOff = StaticOff,
        StaticOn = 0x01,
        Breathing = 0x02,
        Rainbow = 0x03,
        Pulse = 0x04,
        WaveRainbow = 0x05,
        WaveColor = 0x06,
        Star = 0x07,
        ColorStack = 0x08,
    }

    public enum LEDMainCommand : byte
    {
        LEDMode = 0x01,
        LEDNumber = 0x02,
        StaticOn = 0x03,
        Breathing = 0x04,
        Rainbow = 0x05,
        Pulse = 0x06,
        RainbowWave = 0x07,
        Wave = 0x08,
        Star = 0x09,
        ColorStack = 0x0A,
        SpeedRange = 0x0B,
    }

    /// <summary>
    /// Empty sets, get reads the current values, init reads the defaults.
    /// </summary>
    public enum LEDSubCommand : byte
    {
        Empty = 0x00,
        get = 0x01,
        init = 0x03,
    }

    public enum GeneralMainCommand : byte
    {
        DarkMode = 0x21,
        Sync = 0x22,
        LoadDefault = 0x23,
        Save = 0x24,
    }

    public enum GeneralSubCommand : byte
    {
        Empty = 0x00,
        Get = 0x01,
    }
}
