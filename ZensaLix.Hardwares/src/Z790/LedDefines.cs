namespace ZensaLix.Hardwares.Z790
{
    /// <summary>
    /// Zone flags: bit i is Led.LEDZones[i]; all five headers are addressable, so All and
    /// All_ARGB are one mask. The last names are the zones the board pages select or name in
    /// profiles, mapped here by name: each has its own value outside the controller's byte. The
    /// values are chosen (see README).
    /// </summary>
    public enum LEDZone
    {
        AREA_NONE = 0x00,
        ARGB1 = 0x01,
        ARGB2 = 0x02,
        ARGB3 = 0x04,
        ARGB4 = 0x08,
        ARGB5 = 0x10,

        All_ARGB = 0x1F,
        All = All_ARGB,

        ARGB = 0x200,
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
        OFF = StaticOff,
        STATIC_ON = 0x01,
        BREATHING = 0x02,
        RAINBOW = 0x03,
        PULSE = 0x04,
        RAINBOW_WAVE = 0x05,
        WAVE = 0x06,
        STAR = 0x07,
        COLOR_STACK = 0x08,
    }

    /// <summary>
    /// LED_MODE_COLOR is the static colour, LED_MODE_COLOR_SPEED the breathing.
    /// </summary>
    public enum LEDMainCommand : byte
    {
        LED_MODE = 0x01,
        LED_NUMBER = 0x02,
        LED_MODE_COLOR = 0x03,
        LED_MODE_COLOR_SPEED = 0x04,
        LED_RAINBOW = 0x05,
        LED_PULSE = 0x06,
        LED_RAINBOW_WAVE = 0x07,
        LED_WAVE = 0x08,
        LED_STAR = 0x09,
        LED_COLOR_STACK = 0x0A,
        LED_GET_MODE_SPEED_RANGE = 0x0B,
    }

    /// <summary>
    /// DEFAULT_MODE_VALUE reads the defaults.
    /// </summary>
    public enum LEDSubCommand : byte
    {
        NO_USE = 0x00,
        GET = 0x01,
        SET = 0x02,
        DEFAULT_MODE_VALUE = 0x03,
    }

    public enum GeneralMainCommand : byte
    {
        CMD_DARK_MODE = 0x21,
        CMD_LED_SYNC = 0x22,
        CMD_LOAD_DEFAULT_SETTING = 0x23,
        CMD_SAVE_CONFIG = 0x24,
    }

    public enum GeneralSubCommand : byte
    {
        NO_USE = 0x00,
        GET = 0x01,
        SET = 0x02,
    }
}
