/*
 * Matches the X20 key table value for value, but HKC_LSHIFT (225) is the only modifier usage it
 * keeps from 224–231. The two are distinct types, so converting between them needs a cast through
 * byte.
 */
namespace ZensaLix.Hardwares.Z10RGB.Defines
{
    public enum HidKeyCode : byte
    {
        HKC_NoEvent = 0,
        /// <summary>
        /// A–Z are consecutive from 4, so a letter's code is 4 plus its alphabet index: 'Z' is 4 +
        /// 25 = 29.
        /// </summary>
        HKC_A = 4,
        HKC_B = 5,
        HKC_C = 6,
        HKC_D = 7,
        HKC_E = 8,
        HKC_F = 9,
        HKC_G = 10,
        HKC_H = 11,
        HKC_I = 12,
        HKC_J = 13,
        HKC_K = 14,
        HKC_L = 15,
        HKC_M = 16,
        HKC_N = 17,
        HKC_O = 18,
        HKC_P = 19,
        HKC_Q = 20,
        HKC_R = 21,
        HKC_S = 22,
        HKC_T = 23,
        HKC_U = 24,
        HKC_V = 25,
        HKC_W = 26,
        HKC_X = 27,
        HKC_Y = 28,
        HKC_Z = 29,
        /// <summary>
        /// Digits start at 1: '1' is 30 and '9' is 38, with '0' after them at 39.
        /// </summary>
        HKC_1 = 30,
        HKC_2 = 31,
        HKC_3 = 32,
        HKC_4 = 33,
        HKC_5 = 34,
        HKC_6 = 35,
        HKC_7 = 36,
        HKC_8 = 37,
        HKC_9 = 38,
        HKC_0 = 39,
        HKC_ENTER = 40,
        HKC_ESC = 41,
        HKC_BACKSPACE = 42,
        HKC_TAB = 43,
        HKC_SPACE = 44,
        HKC_MINUS = 45,
        HKC_EQUALS = 46,
        HKC_LEFT_BRACKET = 47,
        HKC_RIGHT_BRACKET = 48,
        HKC_BACK_SLASH = 49,
        HKC_SEMICOLON = 51,
        HKC_SINGLE_QUOTATION = 52,
        HKC_GRAVE_ACCENT = 53,
        HKC_COMMA = 54,
        HKC_PERIOD = 55,
        HKC_SLASH = 56,
        HKC_CAPS_LOCK = 57,
        HKC_F1 = 58,
        HKC_F2 = 59,
        HKC_F3 = 60,
        HKC_F4 = 61,
        HKC_F5 = 62,
        HKC_F6 = 63,
        HKC_F7 = 64,
        HKC_F8 = 65,
        HKC_F9 = 66,
        HKC_F10 = 67,
        HKC_F11 = 68,
        HKC_F12 = 69,
        HKC_PRINT_SCREEN = 70,
        HKC_SCROLL_LOCK = 71,
        HKC_PAUSE_BREAK = 72,
        HKC_INSERT = 73,
        HKC_HOME = 74,
        HKC_PAGE_UP = 75,
        HKC_DELETE = 76,
        HKC_END = 77,
        HKC_PAGE_DOWN = 78,
        HKC_RIGHT_ARROW = 79,
        HKC_LEFT_ARROW = 80,
        HKC_DOWN_ARROW = 81,
        HKC_UP_ARROW = 82,
        /// <summary>
        /// Keypad digits follow the same shape: Keypad 1–9 are 89–97 and Keypad 0 is 98.
        /// </summary>
        HKC_NUM_LOCK = 83,
        HKC_KEYPAD_SLASH = 84,
        HKC_KEYPAD_STAR = 85,
        HKC_KEYPAD_MINUS = 86,
        HKC_KEYPAD_PLUS = 87,
        HKC_KEYPAD_ENTER = 88,
        HKC_KEYPAD_1 = 89,
        HKC_KEYPAD_2 = 90,
        HKC_KEYPAD_3 = 91,
        HKC_KEYPAD_4 = 92,
        HKC_KEYPAD_5 = 93,
        HKC_KEYPAD_6 = 94,
        HKC_KEYPAD_7 = 95,
        HKC_KEYPAD_8 = 96,
        HKC_KEYPAD_9 = 97,
        HKC_KEYPAD_0 = 98,
        HKC_KEYPAD_PERIOD = 99,
        HKC_APP = 101,
        /// <summary>
        /// F13–F24 occupy 104–115, apart from F1–F12 at 58–69.
        /// </summary>
        HKC_F13 = 104,
        HKC_F14 = 105,
        HKC_F15 = 106,
        HKC_F16 = 107,
        HKC_F17 = 108,
        HKC_F18 = 109,
        HKC_F19 = 110,
        HKC_F20 = 111,
        HKC_F21 = 112,
        HKC_F22 = 113,
        HKC_F23 = 114,
        HKC_F24 = 115,
        /// <summary>
        /// Usage 225 lines up with Modifier.LeftShift (1 &lt;&lt; 1) under the rule that usage 224
        /// + n maps to bit n.
        /// </summary>
        HKC_LSHIFT = 225,
    }
}
