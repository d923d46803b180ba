/*
 * Defines the X15 key codes: HID keyboard usages, kinds of key action and HID consumer usages.
 * Every HidKeyCode value equals the same-named value of the X12 HidKeyCode, but the two are
 * distinct types, so moving a code between them needs an explicit cast through its byte value.
 * KeyFunction matches the X12 one plus RGB_Button at 0x96. Every enum here is byte-based except
 * HidConsumerCode, which needs ushort for values above 0xFF.
 */
namespace ZensaLix.Hardwares.X15.Defines
{
    /// <summary>
    /// 키보드 코드 자세한 설명은 HID USB 사양 참조
    /// </summary>
    public enum HidKeyCode : byte
    {
        /// <summary>
        /// 0x00 marks an empty key slot; the HID usages 0x01–0x03 are not named.
        /// </summary>
        HKC_NoEvent                 = 0x00,
        /// <summary>
        /// Letter codes rise with the alphabet: letter index n (A = 0, Z = 25) is 0x04 + n, so Z is
        /// 0x04 + 25 = 0x1D.
        /// </summary>
        HKC_A                       = 0x04,
        HKC_B                       = 0x05,
        HKC_C                       = 0x06,
        HKC_D                       = 0x07,
        HKC_E                       = 0x08,
        HKC_F                       = 0x09,
        HKC_G                       = 0x0A,
        HKC_H                       = 0x0B,
        HKC_I                       = 0x0C,
        HKC_J                       = 0x0D,
        HKC_K                       = 0x0E,
        HKC_L                       = 0x0F,
        HKC_M                       = 0x10,
        HKC_N                       = 0x11,
        HKC_O                       = 0x12,
        HKC_P                       = 0x13,
        HKC_Q                       = 0x14,
        HKC_R                       = 0x15,
        HKC_S                       = 0x16,
        HKC_T                       = 0x17,
        HKC_U                       = 0x18,
        HKC_V                       = 0x19,
        HKC_W                       = 0x1A,
        HKC_X                       = 0x1B,
        HKC_Y                       = 0x1C,
        HKC_Z                       = 0x1D,
        /// <summary>
        /// Digits 1–9 run 0x1E–0x26 and 0 follows at 0x27, so sorting by value puts 0 after 9.
        /// </summary>
        HKC_1                       = 0x1E,
        HKC_2                       = 0x1F,
        HKC_3                       = 0x20,
        HKC_4                       = 0x21,
        HKC_5                       = 0x22,
        HKC_6                       = 0x23,
        HKC_7                       = 0x24,
        HKC_8                       = 0x25,
        HKC_9                       = 0x26,
        HKC_0                       = 0x27,
        /// <summary>
        /// Enter, Esc, Backspace, Tab and Space take 0x28–0x2C in that order; punctuation follows
        /// up to Slash at 0x38.
        /// </summary>
        HKC_ENTER                   = 0x28,
        HKC_ESC                     = 0x29,
        HKC_BACKSPACE               = 0x2A,
        HKC_TAB                     = 0x2B,
        HKC_SPACE                   = 0x2C,
        HKC_MINUS                   = 0x2D,
        HKC_EQUALS                  = 0x2E,
        HKC_LEFT_BRACKET            = 0x2F,
        HKC_RIGHT_BRACKET           = 0x30,
        HKC_BACK_SLASH              = 0x31,
        // 0x32은 사용하지 않음. 편의를 위해 여기서 정의하지 않음.
        HKC_SEMICOLON               = 0x33,
        HKC_SINGLE_QUOTATION        = 0x34,
        HKC_GRAVE_ACCENT            = 0x35,
        HKC_COMMA                   = 0x36,
        HKC_PERIOD                  = 0x37,
        HKC_SLASH                   = 0x38,
        HKC_CAPS_LOCK               = 0x39,
        /// <summary>
        /// F1 is 0x3A and each following F-key adds 1, up to F12 at 0x45; F13 does not continue
        /// from there.
        /// </summary>
        HKC_F1                      = 0x3A,
        HKC_F2                      = 0x3B,
        HKC_F3                      = 0x3C,
        HKC_F4                      = 0x3D,
        HKC_F5                      = 0x3E,
        HKC_F6                      = 0x3F,
        HKC_F7                      = 0x40,
        HKC_F8                      = 0x41,
        HKC_F9                      = 0x42,
        HKC_F10                     = 0x43,
        HKC_F11                     = 0x44,
        HKC_F12                     = 0x45,
        HKC_PRINT_SCREEN            = 0x46,
        HKC_SCROLL_LOCK             = 0x47,
        HKC_PAUSE_BREAK             = 0x48,
        HKC_INSERT                  = 0x49,
        HKC_HOME                    = 0x4A,
        HKC_PAGE_UP                 = 0x4B,
        HKC_DELETE                  = 0x4C,
        HKC_END                     = 0x4D,
        HKC_PAGE_DOWN               = 0x4E,
        /// <summary>
        /// Arrows run right, left, down, up over 0x4F–0x52, so adding 1 to Right gives Left.
        /// </summary>
        HKC_RIGHT_ARROW             = 0x4F,
        HKC_LEFT_ARROW              = 0x50,
        HKC_DOWN_ARROW              = 0x51,
        HKC_UP_ARROW                = 0x52,
        HKC_NUM_LOCK                = 0x53,
        HKC_KEYPAD_SLASH            = 0x54,
        HKC_KEYPAD_STAR             = 0x55,
        HKC_KEYPAD_MINUS            = 0x56,
        HKC_KEYPAD_PLUS             = 0x57,
        HKC_KEYPAD_ENTER            = 0x58,
        /// <summary>
        /// Keypad 1–9 are 0x59–0x61, and keypad 0 comes after them at 0x62; keypad digit d from 1
        /// to 9 is 0x58 + d.
        /// </summary>
        HKC_KEYPAD_1                = 0x59,
        HKC_KEYPAD_2                = 0x5A,
        HKC_KEYPAD_3                = 0x5B,
        HKC_KEYPAD_4                = 0x5C,
        HKC_KEYPAD_5                = 0x5D,
        HKC_KEYPAD_6                = 0x5E,
        HKC_KEYPAD_7                = 0x5F,
        HKC_KEYPAD_8                = 0x60,
        HKC_KEYPAD_9                = 0x61,
        HKC_KEYPAD_0                = 0x62,
        HKC_KEYPAD_PERIOD           = 0x63,
        // 0x64은 사용하지 않음. 편의를 위해 여기서 정의하지 않음.
        HKC_APP                     = 0x65,
        // 0x66 ~ 0x67는 사용하지 않음. 편의를 위해 여기서 정의하지 않음.
        HKC_F13                     = 0x68,
        /// <summary>
        /// The second F-key block starts at 0x68, after the unnamed 0x66–0x67, so F14 is 0x69 and
        /// F24 is 0x73.
        /// </summary>
        HKC_F14                     = 0x69,
        HKC_F15                     = 0x6A,
        HKC_F16                     = 0x6B,
        HKC_F17                     = 0x6C,
        HKC_F18                     = 0x6D,
        HKC_F19                     = 0x6E,
        HKC_F20                     = 0x6F,
        HKC_F21                     = 0x70,
        HKC_F22                     = 0x71,
        HKC_F23                     = 0x72,
        HKC_F24                     = 0x73,
        // 0x74 ~ 0xDF 는 사용하지 않음. 편의를 위해 여기서 정의하지 않음.
        // Ctrl, Shift, GUI 등은 0xE0 ~ 0xE7로 정의됨.
        HKC_LCONTROL                = 0xE0,
        /// <summary>
        /// The modifiers fill 0xE0–0xE7 with the left four first. Each right key is 4 above its
        /// left one, for example LSHIFT 0xE1 and RSHIFT 0xE5.
        /// </summary>
        HKC_LSHIFT                  = 0xE1,
        HKC_LALT                    = 0xE2,
        HKC_LGUI                    = 0xE3,
        HKC_RCONTROL                = 0xE4,
        HKC_RSHIFT                  = 0xE5,
        HKC_RALT                    = 0xE6,
        HKC_RGUI                    = 0xE7,
    }

    /// <summary>
    /// Byte codes for what a key does: 0, 2, 3 and 11 for general kinds, 0x80–0x96 for mouse, Fn
    /// and RGB actions, and 0xFF for Disable.
    /// </summary>
    public enum KeyFunction : byte
    {
        // General
        KeyboardEmulation            = 0,
        ConsumerDeviceEmulation      = 2,
        MacroFunction                = 3,
        InformationReportKeyPosition = 11,

        // Mouse Button
        MouseClicks         = 0x80,
        /// <summary>
        /// The individual mouse buttons take 0x81–0x88, after the group value MouseClicks at 0x80.
        /// </summary>
        MouseLeftClick      = 0x81,
        MouseRightClick     = 0x82,
        MouseWheelClick     = 0x83,
        MouseForwardClick   = 0x84,
        MouseBackClick      = 0x85,
        MouseTLClick        = 0x86,
        MouseTRClick        = 0x87,
        MouseSnipClick      = 0x88,

        // Mouse Wheel Scroll
        MouseWheelScroll        = 0x89,
        /// <summary>
        /// Scroll up and down are 0x8A and 0x8B, right after the group value MouseWheelScroll at
        /// 0x89.
        /// </summary>
        MouseWheelScrollUp      = 0x8A,
        MouseWheelScrollDown    = 0x8B,

        // Fn Key
        FnKey                   = 0x8C,
        /// <summary>
        /// The Fn actions skip 0x8E, 0x93 and 0x94, which have no name.
        /// </summary>
        MouseDPICyclePlus       = 0x8D,
        MouseDPIPlus            = 0x8F,
        MouseDPIMinus           = 0x90,
        MouseProfileCyclePlus   = 0x91,
        MouseProfileCycleMinus  = 0x92,
        MouseProfileNumber      = 0x95,


        /// <summary>
        /// RGB_Button at 0x96 is the highest code below Disable, and it is the one value this enum
        /// has beyond the X12 KeyFunction.
        /// </summary>
        RGB_Button = 0x96,

        Disable = 0xFF,
    }

    /// <summary>
    /// ushort is needed because values such as 0x0192 (Calculator) do not fit in a byte. Each value
    /// is a HID consumer page usage, and any other usage number converts to an unnamed member.
    /// </summary>
    public enum HidConsumerCode : ushort
    {
        HCC_Scan_Next_Track          = 0x00B5,
        HCC_Scan_Previous_Track      = 0x00B6,
        HCC_Stop                     = 0x00B7,
        HCC_PlayPause                = 0x00CD,
        HCC_Mute                     = 0x00E2,
        HCC_Volume_Up                = 0x00E9,
        HCC_Volume_Down              = 0x00EA,
        HCC_Media_Select             = 0x0183,
        HCC_Mail                     = 0x018A,
        HCC_Calculator               = 0x0192,
        HCC_My_Computer              = 0x0194,
        /// <summary>
        /// The browser-control usages run 0x0221–0x0227 with 0x0222 unnamed; Favorites then jumps
        /// to 0x022A.
        /// </summary>
        HCC_WWW_Search               = 0x0221,
        HCC_WWW_Home                 = 0x0223,
        HCC_WWW_Back                 = 0x0224,
        HCC_WWW_Forward              = 0x0225,
        HCC_WWW_Stop                 = 0x0226,
        HCC_WWW_Refresh              = 0x0227,
        HCC_WWW_Favorites            = 0x022A,
    }
};
