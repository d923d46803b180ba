/*
 * Defines the byte and ushort codes of the X12 namespace for keys: HID keyboard usages under three
 * layout namings, the kinds of key action, HID consumer usages, LED key positions, modifier bits
 * and wheel direction. HidKeyCode, HidKeyCodeQWERTZ and HidKeyCodeAZERTY share one numbering and
 * differ only in which name sits on a few values. Casting between them by value therefore keeps
 * the physical key and changes its label. The System import supplies the Flags attribute used on
 * Modifier.
 */
using System;

namespace ZensaLix.Hardwares.X12.Defines
{
    /// <summary>
    /// 키보드 코드 자세한 설명은 HID USB 사양 참조
    /// </summary>
    public enum HidKeyCode : byte
    {
        /// <summary>
        /// Zero means no key. Like the HID keyboard usage table, this enum leaves 0x01–0x03
        /// unnamed, so casting such a byte gives a HidKeyCode whose ToString is only the number.
        /// </summary>
        HKC_NoEvent                 = 0x00,
        /// <summary>
        /// Letters run alphabetically over 0x04–0x1D, so letter index n (A = 0) is 0x04 + n; for
        /// example C is 0x04 + 2 = 0x06.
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
        /// Top-row digits go 1 to 9 and then 0. Digit d from 1 to 9 is 0x1D + d (5 gives 0x22), and
        /// 0 comes last at 0x27 rather than before 1.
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
        /// F1 to F12 are contiguous, so Fn is 0x39 + n; F12 gives 0x39 + 12 = 0x45.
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
        /// The arrows take 0x4F–0x52 in the order right, left, down, up. Stepping by +1 from Right
        /// gives Left, not Down.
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
        /// Keypad digits also put 0 after 9: keypad digit d from 1 to 9 is 0x58 + d (keypad 5 is
        /// 0x5D), and keypad 0 is 0x62.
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
        /// F13 to F24 resume at 0x68 after the unnamed 0x66–0x67, so Fn here is 0x5B + n; F13 is
        /// 0x68 and F24 is 0x73.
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
        /// The eight modifier keys fill 0xE0–0xE7, left side first. Subtracting 0xE0 gives the bit
        /// index of the matching Modifier flag: HKC_LSHIFT 0xE1 gives index 1, which is
        /// Modifier.LeftShift 0x02.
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
    /// Uses the HidKeyCode numbers for every member it has, except that Y and Z swap names, and it
    /// has no F13–F24. Casting HidKeyCode.HKC_Y (0x1C) to this type gives HKC_Z, and casting
    /// HKC_F13 (0x68) gives an unnamed value.
    /// </summary>
    public enum HidKeyCodeQWERTZ : byte
    {
        HKC_NoEvent = 0x00,
        HKC_A = 0x04,
        HKC_B = 0x05,
        HKC_C = 0x06,
        HKC_D = 0x07,
        HKC_E = 0x08,
        HKC_F = 0x09,
        HKC_G = 0x0A,
        HKC_H = 0x0B,
        HKC_I = 0x0C,
        HKC_J = 0x0D,
        HKC_K = 0x0E,
        HKC_L = 0x0F,
        HKC_M = 0x10,
        HKC_N = 0x11,
        HKC_O = 0x12,
        HKC_P = 0x13,
        HKC_Q = 0x14,
        HKC_R = 0x15,
        HKC_S = 0x16,
        HKC_T = 0x17,
        HKC_U = 0x18,
        HKC_V = 0x19,
        HKC_W = 0x1A,
        HKC_X = 0x1B,
        /// <summary>
        /// 0x1C is named Z here and 0x1D is named Y, the reverse of HidKeyCode; all other shared
        /// names keep their HidKeyCode values.
        /// </summary>
        HKC_Z = 0x1C,
        HKC_Y = 0x1D,
        HKC_1 = 0x1E,
        HKC_2 = 0x1F,
        HKC_3 = 0x20,
        HKC_4 = 0x21,
        HKC_5 = 0x22,
        HKC_6 = 0x23,
        HKC_7 = 0x24,
        HKC_8 = 0x25,
        HKC_9 = 0x26,
        HKC_0 = 0x27,
        HKC_ENTER = 0x28,
        HKC_ESC = 0x29,
        HKC_BACKSPACE = 0x2A,
        HKC_TAB = 0x2B,
        HKC_SPACE = 0x2C,
        HKC_MINUS = 0x2D,
        HKC_EQUALS = 0x2E,
        HKC_LEFT_BRACKET = 0x2F,
        HKC_RIGHT_BRACKET = 0x30,
        HKC_BACK_SLASH = 0x31,
        HKC_SEMICOLON = 0x33,
        HKC_SINGLE_QUOTATION = 0x34,
        HKC_GRAVE_ACCENT = 0x35,
        HKC_COMMA = 0x36,
        HKC_PERIOD = 0x37,
        HKC_SLASH = 0x38,
        HKC_CAPS_LOCK = 0x39,
        HKC_F1 = 0x3A,
        HKC_F2 = 0x3B,
        HKC_F3 = 0x3C,
        HKC_F4 = 0x3D,
        HKC_F5 = 0x3E,
        HKC_F6 = 0x3F,
        HKC_F7 = 0x40,
        HKC_F8 = 0x41,
        HKC_F9 = 0x42,
        HKC_F10 = 0x43,
        HKC_F11 = 0x44,
        HKC_F12 = 0x45,
        HKC_PRINT_SCREEN = 0x46,
        HKC_SCROLL_LOCK = 0x47,
        HKC_PAUSE_BREAK = 0x48,
        HKC_INSERT = 0x49,
        HKC_HOME = 0x4A,
        HKC_PAGE_UP = 0x4B,
        HKC_DELETE = 0x4C,
        HKC_END = 0x4D,
        HKC_PAGE_DOWN = 0x4E,
        HKC_RIGHT_ARROW = 0x4F,
        HKC_LEFT_ARROW = 0x50,
        HKC_DOWN_ARROW = 0x51,
        HKC_UP_ARROW = 0x52,
        HKC_NUM_LOCK = 0x53,
        HKC_KEYPAD_SLASH = 0x54,
        HKC_KEYPAD_STAR = 0x55,
        HKC_KEYPAD_MINUS = 0x56,
        HKC_KEYPAD_PLUS = 0x57,
        HKC_KEYPAD_ENTER = 0x58,
        HKC_KEYPAD_1 = 0x59,
        HKC_KEYPAD_2 = 0x5A,
        HKC_KEYPAD_3 = 0x5B,
        HKC_KEYPAD_4 = 0x5C,
        HKC_KEYPAD_5 = 0x5D,
        HKC_KEYPAD_6 = 0x5E,
        HKC_KEYPAD_7 = 0x5F,
        HKC_KEYPAD_8 = 0x60,
        HKC_KEYPAD_9 = 0x61,
        HKC_KEYPAD_0 = 0x62,
        HKC_KEYPAD_PERIOD = 0x63,
        /// <summary>
        /// After HKC_APP at 0x65 the next named value is the modifier 0xE0, so 0x68–0x73 have no
        /// name in this enum.
        /// </summary>
        HKC_APP = 0x65,
        HKC_LCONTROL = 0xE0,
        HKC_LSHIFT = 0xE1,
        HKC_LALT = 0xE2,
        HKC_LGUI = 0xE3,
        HKC_RCONTROL = 0xE4,
        HKC_RSHIFT = 0xE5,
        HKC_RALT = 0xE6,
        HKC_RGUI = 0xE7,
    }

    /// <summary>
    /// Keeps the HidKeyCode numbers but moves names. A and Q swap (0x14 and 0x04), W and Z swap
    /// (0x1D and 0x1A), and M takes 0x33 while SEMICOLON takes 0x10; Y stays at 0x1C. For example,
    /// HidKeyCode.HKC_A (0x04) cast to this type is HKC_Q.
    /// </summary>
    public enum HidKeyCodeAZERTY : byte
    {
        HKC_NoEvent = 0x00,
        HKC_Q = 0x04,
        HKC_B = 0x05,
        HKC_C = 0x06,
        HKC_D = 0x07,
        HKC_E = 0x08,
        HKC_F = 0x09,
        HKC_G = 0x0A,
        HKC_H = 0x0B,
        HKC_I = 0x0C,
        HKC_J = 0x0D,
        HKC_K = 0x0E,
        HKC_L = 0x0F,
        /// <summary>
        /// 0x10, which HidKeyCode names M, is SEMICOLON here; HKC_M appears below at 0x33,
        /// HidKeyCode's semicolon position.
        /// </summary>
        HKC_SEMICOLON = 0x10,
        HKC_N = 0x11,
        HKC_O = 0x12,
        HKC_P = 0x13,
        HKC_A = 0x14,
        HKC_R = 0x15,
        HKC_S = 0x16,
        HKC_T = 0x17,
        HKC_U = 0x18,
        HKC_V = 0x19,
        HKC_Z = 0x1A,
        HKC_X = 0x1B,
        /// <summary>
        /// W is declared before Y although its value is higher (0x1D against 0x1C). Declaration
        /// order has no effect on the values, and each value stays unique within this enum.
        /// </summary>
        HKC_W = 0x1D,
        HKC_Y = 0x1C,
        HKC_1 = 0x1E,
        HKC_2 = 0x1F,
        HKC_3 = 0x20,
        HKC_4 = 0x21,
        HKC_5 = 0x22,
        HKC_6 = 0x23,
        HKC_7 = 0x24,
        HKC_8 = 0x25,
        HKC_9 = 0x26,
        HKC_0 = 0x27,
        HKC_ENTER = 0x28,
        HKC_ESC = 0x29,
        HKC_BACKSPACE = 0x2A,
        HKC_TAB = 0x2B,
        HKC_SPACE = 0x2C,
        HKC_MINUS = 0x2D,
        HKC_EQUALS = 0x2E,
        HKC_LEFT_BRACKET = 0x2F,
        HKC_RIGHT_BRACKET = 0x30,
        HKC_BACK_SLASH = 0x31,
        HKC_M = 0x33,
        HKC_SINGLE_QUOTATION = 0x34,
        HKC_GRAVE_ACCENT = 0x35,
        HKC_COMMA = 0x36,
        HKC_PERIOD = 0x37,
        HKC_SLASH = 0x38,
        HKC_CAPS_LOCK = 0x39,
        HKC_F1 = 0x3A,
        HKC_F2 = 0x3B,
        HKC_F3 = 0x3C,
        HKC_F4 = 0x3D,
        HKC_F5 = 0x3E,
        HKC_F6 = 0x3F,
        HKC_F7 = 0x40,
        HKC_F8 = 0x41,
        HKC_F9 = 0x42,
        HKC_F10 = 0x43,
        HKC_F11 = 0x44,
        HKC_F12 = 0x45,
        HKC_PRINT_SCREEN = 0x46,
        HKC_SCROLL_LOCK = 0x47,
        HKC_PAUSE_BREAK = 0x48,
        HKC_INSERT = 0x49,
        HKC_HOME = 0x4A,
        HKC_PAGE_UP = 0x4B,
        HKC_DELETE = 0x4C,
        HKC_END = 0x4D,
        HKC_PAGE_DOWN = 0x4E,
        HKC_RIGHT_ARROW = 0x4F,
        HKC_LEFT_ARROW = 0x50,
        HKC_DOWN_ARROW = 0x51,
        HKC_UP_ARROW = 0x52,
        HKC_NUM_LOCK = 0x53,
        HKC_KEYPAD_SLASH = 0x54,
        HKC_KEYPAD_STAR = 0x55,
        HKC_KEYPAD_MINUS = 0x56,
        HKC_KEYPAD_PLUS = 0x57,
        HKC_KEYPAD_ENTER = 0x58,
        HKC_KEYPAD_1 = 0x59,
        HKC_KEYPAD_2 = 0x5A,
        HKC_KEYPAD_3 = 0x5B,
        HKC_KEYPAD_4 = 0x5C,
        HKC_KEYPAD_5 = 0x5D,
        HKC_KEYPAD_6 = 0x5E,
        HKC_KEYPAD_7 = 0x5F,
        HKC_KEYPAD_8 = 0x60,
        HKC_KEYPAD_9 = 0x61,
        HKC_KEYPAD_0 = 0x62,
        HKC_KEYPAD_PERIOD = 0x63,
        /// <summary>
        /// As with QWERTZ, nothing is named between 0x65 and the modifiers, so F13–F24 cast to this
        /// type stay unnamed.
        /// </summary>
        HKC_APP = 0x65,
        HKC_LCONTROL = 0xE0,
        HKC_LSHIFT = 0xE1,
        HKC_LALT = 0xE2,
        HKC_LGUI = 0xE3,
        HKC_RCONTROL = 0xE4,
        HKC_RSHIFT = 0xE5,
        HKC_RALT = 0xE6,
        HKC_RGUI = 0xE7,
    }

    /// <summary>
    /// Codes below 0x80 are general kinds: keyboard, consumer, macro and key-position report. Codes
    /// from 0x80 up are mouse buttons, wheel scroll and Fn actions, and 0xFF is Disable. Unnamed
    /// bytes such as 1 or 4–10 still convert to this enum without error but are not defined
    /// members.
    /// </summary>
    public enum KeyFunction : byte
    {
        // General
        KeyboardEmulation = 0,
        ConsumerDeviceEmulation = 2,
        MacroFunction = 3,
        InformationReportKeyPosition = 11,

        // Mouse Button
        MouseClicks = 0x80,
        /// <summary>
        /// MouseClicks (0x80) heads the button group; the individual buttons take 0x81–0x88, one
        /// value each.
        /// </summary>
        MouseLeftClick = 0x81,
        MouseRightClick = 0x82,
        MouseWheelClick = 0x83,
        MouseForwardClick = 0x84,
        MouseBackClick = 0x85,
        MouseTLClick = 0x86,
        MouseTRClick = 0x87,
        MouseSnipClick = 0x88,

        // Mouse Wheel Scroll
        MouseWheelScroll = 0x89,
        /// <summary>
        /// Up and down are 0x8A and 0x8B. The MouseWheelScroll enum at the end of this file uses
        /// its own values 0 and 1, so the two are not interchangeable by value.
        /// </summary>
        MouseWheelScrollUp = 0x8A,
        MouseWheelScrollDown = 0x8B,

        // Fn Key
        FnKey = 0x8C,
        /// <summary>
        /// The codes after FnKey (0x8C) skip 0x8E, 0x93 and 0x94, which have no name.
        /// </summary>
        MouseDPICyclePlus = 0x8D,
        MouseDPIPlus = 0x8F,
        MouseDPIMinus = 0x90,
        MouseProfileCyclePlus = 0x91,
        MouseProfileCycleMinus = 0x92,
        MouseProfileNumber = 0x95,

        Disable = 0xFF,
    }

    /// <summary>
    /// Stored as ushort because several codes do not fit in a byte, for example Media_Select at
    /// 0x0183. The numbers are HID consumer page usages, and only the listed ones are named.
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
        HCC_WWW_Search               = 0x0221,
        HCC_WWW_Home                 = 0x0223,
        HCC_WWW_Back                 = 0x0224,
        HCC_WWW_Forward              = 0x0225,
        HCC_WWW_Stop                 = 0x0226,
        HCC_WWW_Refresh              = 0x0227,
        HCC_WWW_Favorites            = 0x022A,
    }

    /// <summary>
    /// Positions are numbered 0–9 without gaps, so each can index an array directly. MAX_COUNT (10)
    /// equals the number of positions and is not itself a position.
    /// </summary>
    public enum LedKeyPosition : byte
    {
        LKP_L       = 0,
        LKP_R       = 1,
        LKP_M       = 2,
        LKP_FORWARD = 3,
        LKP_BACK    = 4,
        LKP_R_FORWARD = 5,
        LKP_R_BACK  = 6,
        LKP_HAND    = 7,

        LKP_PROFILE_CYCLE_PLUS  = 8,
        LKP_DPI_CYCLE_PLUS      = 9,

        MAX_COUNT               = 10
    }

    /// <summary>
    /// Flags byte where bit n stands for the modifier key HidKeyCode 0xE0 + n, as in the modifier
    /// byte of a HID boot keyboard report. Flags combine with |: LeftControl | LeftShift is 0x03,
    /// and None (0) means no modifier.
    /// </summary>
    [Flags]
    public enum Modifier : byte
    {
        None         = 0x00,
        LeftControl  = 0x01,
        LeftShift    = 0x02,
        LeftAlt      = 0x04,
        LeftGUI      = 0x08,
        RightControl = 0x10,
        RightShift   = 0x20,
        RightAlt     = 0x40,
        RightGUI     = 0x80,
    }

    public enum MouseWheelScroll : byte
    {
        Up = 0,
        Down = 1,
    }
};
