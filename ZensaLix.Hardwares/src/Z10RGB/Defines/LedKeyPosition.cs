/*
 * Key-position indexes for the Z10RGB LED map. The values run without gaps from 0x00 to 0x73, so
 * MAX_COUNT, 0x74 (116), equals the number of positions. That makes it usable as an array length,
 * giving one slot per member.
 */
namespace ZensaLix.Hardwares.Z10RGB.Defines
{
    public enum LedKeyPosition : byte
    {
        LKP_GameMode = 0x00,

        /// <summary>
        /// This block runs from LKP_ESC to LKP_MultimediaNextTrack and covers 0x01–0x14, twenty
        /// positions.
        /// </summary>
        LKP_ESC = 0x01,
        LKP_F1 = 0x02,
        LKP_F2 = 0x03,
        LKP_F3 = 0x04,
        LKP_F4 = 0x05,
        LKP_F5 = 0x06,
        LKP_F6 = 0x07,
        LKP_F7 = 0x08,
        LKP_F8 = 0x09,
        LKP_F9 = 0x0A,
        LKP_F10 = 0x0B,
        LKP_F11 = 0x0C,
        LKP_F12 = 0x0D,
        LKP_PrintScreen = 0x0E,
        LKP_ScrollLock = 0x0F,
        LKP_PauseBreak = 0x10,
        LKP_MultimediaStop = 0x11,
        LKP_MultimediaPreviousTrack = 0x12,
        LKP_MultimediaPlayPause = 0x13,
        LKP_MultimediaNextTrack = 0x14,

        /// <summary>
        /// From here on, each block opens with an LKP_E entry. This one spans 0x15–0x2A, 22
        /// positions.
        /// </summary>
        LKP_E1 = 0x15,
        LKP_GraveAccent = 0x16,
        LKP_1 = 0x17,
        LKP_2 = 0x18,
        LKP_3 = 0x19,
        LKP_4 = 0x1A,
        LKP_5 = 0x1B,
        LKP_6 = 0x1C,
        LKP_7 = 0x1D,
        LKP_8 = 0x1E,
        LKP_9 = 0x1F,
        LKP_0 = 0x20,
        LKP_Minus = 0x21,
        LKP_Equals = 0x22,
        LKP_Backspace = 0x23,
        LKP_Insert = 0x24,
        LKP_Home = 0x25,
        LKP_PageUp = 0x26,
        LKP_NumLock = 0x27,
        LKP_KeypadDivide = 0x28,
        LKP_KeypadMultiply = 0x29,
        LKP_KeypadMinus = 0x2A,

        /// <summary>
        /// Spans 0x2B–0x40, another 22 positions.
        /// </summary>
        LKP_E2 = 0x2B,
        LKP_Tab = 0x2C,
        LKP_Q = 0x2D,
        LKP_W = 0x2E,
        LKP_E = 0x2F,
        LKP_R = 0x30,
        LKP_T = 0x31,
        LKP_Y = 0x32,
        LKP_U = 0x33,
        LKP_I = 0x34,
        LKP_O = 0x35,
        LKP_P = 0x36,
        LKP_LBracket = 0x37,
        LKP_RBracket = 0x38,
        LKP_BackSlash = 0x39,
        LKP_Delete = 0x3A,
        LKP_End = 0x3B,
        LKP_PageDown = 0x3C,
        LKP_Keypad7 = 0x3D,
        LKP_Keypad8 = 0x3E,
        LKP_Keypad9 = 0x3F,
        LKP_KeypadPlus = 0x40,

        /// <summary>
        /// Spans 0x41–0x51, 17 positions.
        /// </summary>
        LKP_E3  = 0x41,
        LKP_CapsLock = 0x42,
        LKP_A = 0x43,
        LKP_S = 0x44,
        LKP_D = 0x45,
        LKP_F = 0x46,
        LKP_G = 0x47,
        LKP_H = 0x48,
        LKP_J = 0x49,
        LKP_K = 0x4A,
        LKP_L = 0x4B,
        LKP_Semicolon = 0x4C,
        LKP_SingleQuotation = 0x4D,
        LKP_Enter = 0x4E,
        LKP_Keypad4 = 0x4F,
        LKP_Keypad5 = 0x50,
        LKP_Keypad6 = 0x51,

        /// <summary>
        /// Spans 0x52–0x5E, 13 positions, ending at LKP_RSHIFT.
        /// </summary>
        LKP_E4 = 0x52,
        LKP_LSHIFT = 0x53,
        LKP_Z = 0x54,
        LKP_X = 0x55,
        LKP_C = 0x56,
        LKP_V = 0x57,
        LKP_B = 0x58,
        LKP_N = 0x59,
        LKP_M = 0x5A,
        LKP_Comma = 0x5B,
        LKP_Period = 0x5C,
        LKP_Slash = 0x5D,
        LKP_RSHIFT = 0x5E,

        /// <summary>
        /// LKP_E6 and LKP_E7 sit on either side of LKP_ArrowUp, inside the run 0x5F–0x65 that also
        /// holds Keypad 1–3 and KeypadEnter.
        /// </summary>
        LKP_E6 = 0x5F,

        LKP_ArrowUp = 0x60,

        LKP_E7 = 0x61,

        LKP_Keypad1 = 0x62,
        LKP_Keypad2 = 0x63,
        LKP_Keypad3 = 0x64,
        LKP_KeypadEnter = 0x65,

        /// <summary>
        /// The last block spans 0x66–0x73, 14 positions. Its end, 0x73, is one below MAX_COUNT.
        /// </summary>
        LKP_E5 = 0x66,
        LKP_LCONTROL = 0x67,
        LKP_FN = 0x68,
        LKP_LALT = 0x69,
        LKP_Space = 0x6A,
        LKP_RALT = 0x6B,
        LKP_WIN = 0x6C,
        LKP_Menu = 0x6D,
        LKP_RCONTROL = 0x6E,
        LKP_ArrowLeft = 0x6F,
        LKP_ArrowDown = 0x70,
        LKP_ArrowRight = 0x71,
        LKP_Keypad0 = 0x72,
        LKP_KeypadPeriod = 0x73,

        /// <summary>
        /// Must stay one past the highest position. Adding a key above 0x73 means raising this
        /// value too, or tables sized by it will have no slot for the new index.
        /// </summary>
        MAX_COUNT = 0x74
    }
}
