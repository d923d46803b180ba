namespace ZensaLix.Hardwares.Z690
{
    /// <summary>
    /// Zone flags: bit i is Led.LEDZones[i]. The first ArgbZonesCount (5) zones are addressable,
    /// as the colour stack payload takes them; Addr_3 and Addr_4 are the RGB headers. The last
    /// names are the zones the board
    /// pages select or name in profiles, mapped here by name: each has its own value outside the
    /// controller's byte. The values are chosen (see README).
    /// </summary>
    public enum LEDZone
    {
        CPU_Fan = 0x01,
        D_LED1 = 0x02,
        D_LED2 = 0x04,
        Addr_1 = 0x08,
        Addr_2 = 0x10,
        Addr_3 = 0x20,
        Addr_4 = 0x40,

        All_RGB = 0x60,
        All_ARGB = 0x1F,
        All = 0x7F,

        ARGB = 0x200,
        ARGB1 = 0x400,
        ARGB2 = 0x800,
        ARGB_1 = 0x1000,
        ARGB_2 = 0x2000,
        ARGB_3 = 0x4000,
        ARGB_4 = 0x8000,
        ARGB_1201 = 0x10000,
        ARGB_1202 = 0x20000,
        ARGB_AUDIO = 0x40000,
        ARGB_COVER = 0x80000,
        ARGB_PCH = 0x100000,
        CpuLED = 0x200000,
        RGB_PWM1 = 0x400000,
        RGB_PWM2 = 0x800000,
    }

    /// <summary>
    /// The controller's effect numbers; LightEffectEnum casts to and from them.
    /// </summary>
    public enum LEDMode : byte
    {
        StaticOff = 0x00,
        Off = StaticOff,
        Static = 0x01,
        Breathing = 0x02,
        Rainbow = 0x03,
        Pulse = 0x04,
        RainbowWave = 0x05,
        Wave = 0x06,
        Star = 0x07,
        ColorStack = 0x08,
    }

    public enum LEDMainCommand : byte
    {
        LED_Mode = 0x01,
        LED_Number = 0x02,
        LED_STATIC = 0x03,
        LED_BREATHING = 0x04,
        LED_RAINBOW = 0x05,
        LED_PULSE = 0x06,
        LED_RAINBOW_WAVE = 0x07,
        LED_WAVE = 0x08,
        LED_STAR = 0x09,
        LED_COLOR_STACK = 0x0A,
        LED_SPEED_RANGE = 0x0B,
    }

    /// <summary>
    /// DefaultSync reads the defaults; SpeedRange goes with LED_SPEED_RANGE, which only reads.
    /// </summary>
    public enum LEDSubCommand : byte
    {
        None = 0x00,
        Get = 0x01,
        Set = 0x02,
        DefaultSync = 0x03,
        SpeedRange = 0x04,
    }

    /// <summary>
    /// Mode is the dark mode, LED the sync, DefaultProfile the load of the defaults and Profile
    /// the save.
    /// </summary>
    public enum GeneralMainCommand : byte
    {
        Mode = 0x21,
        LED = 0x22,
        DefaultProfile = 0x23,
        Profile = 0x24,
    }

    public enum GeneralSubCommand : byte
    {
        None = 0x00,
        Get = 0x01,
        Set = 0x02,
        LoadProfile = 0x03,
        Save = 0x04,
    }
}
