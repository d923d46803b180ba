using System;

namespace ZensaLix.Hardwares.Z12RGB.Defines
{
	/// <summary>
	/// Modifier1
	/// </summary>
	[Flags]
	public enum Modifier : byte
	{
		/// <summary>
		/// This follows the HID modifier byte, with bit 0 LeftControl up to bit 7 RightGUI. Combine
		/// with |; for example LeftControl | LeftShift = 0x03.
		/// </summary>
		RightGUI = 0b10000000,  // 0x80
		RightAlt = 0b01000000,  // 0x40
		RightShift = 0b00100000,  // 0x20
		RightControl = 0b00010000,  // 0x10
		LeftGUI = 0b00001000,  // 0x08
		LeftAlt = 0b00000100,  // 0x04
		LeftShift = 0b00000010,  // 0x02
		LeftControl = 0b00000001,  // 0x01
		/// <summary>
		/// None is 0, so HasFlag(None) is true for every value.
		/// </summary>
		None = 0b00000000
	}

	/// <summary>
	/// Code4
	/// </summary>
	public enum HidKeyCode : byte
	{
		/// <summary>
		/// Values follow the HID keyboard usage page. Unlisted codes such as 0x32 still cast to
		/// this type, but they have no name.
		/// </summary>
		HKC_NoEvent = 0x00, // (No Event)
		
		HKC_A = 0x04, // Keyboard a and A
		HKC_B = 0x05, // Keyboard b and B
		HKC_C = 0x06, // Keyboard c and C
		HKC_D = 0x07, // Keyboard d and D
		HKC_E = 0x08, // Keyboard e and E
		HKC_F = 0x09, // Keyboard f and F
		HKC_G = 0x0A, // Keyboard g and G
		HKC_H = 0x0B, // Keyboard h and H
		HKC_I = 0x0C, // Keyboard i and I
		HKC_J = 0x0D, // Keyboard j and J
		HKC_K = 0x0E, // Keyboard k and K
		HKC_L = 0x0F, // Keyboard l and L
		HKC_M = 0x10, // Keyboard m and M
		HKC_N = 0x11, // Keyboard n and N
		HKC_O = 0x12, // Keyboard o and O
		HKC_P = 0x13, // Keyboard p and P
		HKC_Q = 0x14, // Keyboard q and Q
		HKC_R = 0x15, // Keyboard r and R
		HKC_S = 0x16, // Keyboard s and S
		HKC_T = 0x17, // Keyboard t and T
		HKC_U = 0x18, // Keyboard u and U
		HKC_V = 0x19, // Keyboard v and V
		HKC_W = 0x1A, // Keyboard w and W
		HKC_X = 0x1B, // Keyboard x and X
		HKC_Y = 0x1C, // Keyboard y and Y
		HKC_Z = 0x1D, // Keyboard z and Z
		
		HKC_1 = 0x1E, // Keyboard 1 and !
		HKC_2 = 0x1F, // Keyboard 2 and @
		HKC_3 = 0x20, // Keyboard 3 and #
		HKC_4 = 0x21, // Keyboard 4 and $
		HKC_5 = 0x22, // Keyboard 5 and %
		HKC_6 = 0x23, // Keyboard 6 and ^
		HKC_7 = 0x24, // Keyboard 7 and &
		HKC_8 = 0x25, // Keyboard 8 and *
		HKC_9 = 0x26, // Keyboard 9 and (
		HKC_0 = 0x27, // Keyboard 0 and )
		HKC_ENTER = 0x28, // Keyboard Return (ENTER)if
		HKC_ESC = 0x29, // Keyboard ESCAPEi
		HKC_BACKSPACE = 0x2A, // Keyboard DELETE(Backspache)
		HKC_TAB = 0x2B, // Keyboard Tabi
		HKC_SPACE = 0x2C, // Keyboard Spacebar i
		HKC_MINUS = 0x2D, // Keyboard - and (underscore)i
		HKC_EQUALS = 0x2E, // Keyboard = and +i
		HKC_LEFT_BRACKET = 0x2F, // Keyboard [ and {i
		HKC_RIGHT_BRACKET = 0x30, // Keyboard ] and }i
		HKC_BACK_SLASH = 0x31, // Keyboard \ and |,i,11,5
		HKC_SEMICOLON = 0x33, // Keyboard ; and :v
		HKC_SINGLE_QUOTATION = 0x34, // Keyboard ‘ and “i
		HKC_GRAVE_ACCENT = 0x35, // Keyboard Grave Accent and Tilde
		HKC_COMMA = 0x36, // Keyboard, and <v
		HKC_PERIOD = 0x37, // Keyboard. and >v
		HKC_SLASH = 0x38, // Keyboard / and ?v
		HKC_CAPS_LOCK = 0x39, // Keyboard Caps Lock
		HKC_F1 = 0x3A, // Keyboard F1
		HKC_F2 = 0x3B, // Keyboard F2
		HKC_F3 = 0x3C, // Keyboard F3
		HKC_F4 = 0x3D, // Keyboard F4
		HKC_F5 = 0x3E, // Keyboard F5
		HKC_F6 = 0x3F, // Keyboard F6
		HKC_F7 = 0x40, // Keyboard F7
		HKC_F8 = 0x41, // Keyboard F8
		HKC_F9 = 0x42, // Keyboard F9
		HKC_F10 = 0x43, // Keyboard F10
		HKC_F11 = 0x44, // Keyboard F11
		HKC_F12 = 0x45, // Keyboard F12
		HKC_PRINT_SCREEN = 0x46, // Keyboard PrintScreen
		HKC_SCROLL_LOCK = 0x47, // Keyboard Scroll Lock
		HKC_PAUSE_BREAK = 0x48, // Keyboard Pausei
		HKC_INSERT = 0x49, // Keyboard Inserti
		HKC_HOME = 0x4A, // Keyboard Homei
		HKC_PAGE_UP = 0x4B, // Keyboard PageUpi
		HKC_DELETE = 0x4C, // Keyboard Delete Forward
		HKC_END = 0x4D, // Keyboard Endi
		HKC_PAGE_DOWN = 0x4E, // Keyboard PageDowni
		
		HKC_RIGHT_ARROW = 0x4F, // Keyboard RightArrow
		HKC_LEFT_ARROW = 0x50, // Keyboard LeftArrow
		HKC_DOWN_ARROW = 0x51, // Keyboard DownArrow
		HKC_UP_ARROW = 0x52, // Keyboard UpArrow
		HKC_NUM_LOCK = 0x53, // Keypad Num Lock and Clearv
		HKC_KEYPAD_SLASH = 0x54, // Keypad /v
		HKC_KEYPAD_STAR = 0x55, // Keypad *v
		HKC_KEYPAD_MINUS = 0x56, // Keypad -v
		HKC_KEYPAD_PLUS = 0x57, // Keypad +v
		HKC_KEYPAD_ENTER = 0x58, // Keypad ENTER
		HKC_KEYPAD_1 = 0x59, // Keypad 1 and End
		HKC_KEYPAD_2 = 0x5A, // Keypad 2 and Down Arrow
		HKC_KEYPAD_3 = 0x5B, // Keypad 3 and PageDn
		HKC_KEYPAD_4 = 0x5C, // Keypad 4 and Left Arrow
		HKC_KEYPAD_5 = 0x5D, // Keypad 5
		HKC_KEYPAD_6 = 0x5E, // Keypad 6 and Right Arrow
		HKC_KEYPAD_7 = 0x5F, // Keypad 7 and Home
		HKC_KEYPAD_8 = 0x60, // Keypad 8 and Up Arrow
		HKC_KEYPAD_9 = 0x61, // Keypad 9 and PageUp
		HKC_KEYPAD_0 = 0x62, // Keypad 0 and Insert
		HKC_KEYPAD_PERIOD = 0x63, // Keypad. and Delete
		HKC_APP = 0x65, // Keyboard Application
		HKC_F13 = 0x68, // Keyboard F13
		HKC_F14 = 0x69, // Keyboard F14
		HKC_F15 = 0x6A, // Keyboard F15
		HKC_F16 = 0x6B, // Keyboard F16
		HKC_F17 = 0x6C, // Keyboard F17
		HKC_F18 = 0x6D, // Keyboard F18
		HKC_F19 = 0x6E, // Keyboard F19
		HKC_F20 = 0x6F, // Keyboard F20
		HKC_F21 = 0x70, // Keyboard F21
		HKC_F22 = 0x71, // Keyboard F22
		HKC_F23 = 0x72, // Keyboard F23
		HKC_F24 = 0x73, // Keyboard F24
		/// <summary>
		/// This is the usage code for left shift. As a modifier bit the same key is
		/// Modifier.LeftShift, 0x02.
		/// </summary>
		HKC_LSHIFT = 0xE1 // Left Shift
	}

	/// <summary>
	/// Code3
	/// </summary>
	public enum HidConsumerCode : ushort
	{
		/// <summary>
		/// These are HID consumer page usages. Several exceed 0xFF (for example 0x0183), so all two
		/// bytes are needed.
		/// </summary>
		HCC_Scan_Next_Track = 0x00B5, // Scan Next Track
		HCC_Scan_Previous_Track = 0x00B6, // Scan Previous Track
		HCC_Stop = 0x00B7, // Stop
		HCC_PlayPause = 0x00CD, // Play/Pause
		HCC_Mute = 0x00E2, // Mute
		HCC_Volume_Up = 0x00E9, // Volume Up
		HCC_Volume_Down = 0x00EA, // Volume Down
		HCC_Media_Select = 0x0183, // AL Consumer Control Configuration (Media Select)
		HCC_Mail = 0x018A, // AL Email Reader (Mail)
		HCC_Calculator = 0x0192, // AL Calculator
		HCC_My_Computer = 0x0194, // AL Local Machine Browser (My Computer)
		HCC_WWW_Search = 0x0221, // AC Search
		HCC_WWW_Home = 0x0223, // AC Home
		HCC_WWW_Back = 0x0224, // AC Back
		HCC_WWW_Forward = 0x0225, // AC Forward
		HCC_WWW_Stop = 0x0226, // AC Stop
		HCC_WWW_Refresh = 0x0227, // AC Refresh
		HCC_WWW_Favorites = 0x022A // AC Bookmarks
	}

	/// <summary>
	/// Type2
	/// </summary>
	public enum KeyFunction : byte
	{
		KeyboardEmulation = 0x00,
		ConsumerDeviceEmulation = 0x02,
		MacroFunction = 0x03,
		FnKey = 0x04,
		EKey = 0x05,
		MouseWheelScroll = 0x06, // Under E-dispatch mode and Game mode
		MouseLeftClick = 0x07, // Under E-dispatch mode and Game mode
		MouseRightClick = 0x08, // Under E-dispatch mode and Game mode
		MouseWheelClick = 0x09, // Under E-dispatch mode and Game mode
		InformationReportKeyPosition = 0x0b,
		SystemControlReport = 0x0c,
		/// <summary>
		/// Profile n is 0x10 + n, so Profile1 is 0x11 and Profile9 is 0x19. 0x1a to 0x1d have no
		/// name.
		/// </summary>
		Profile1 = 0x11,
		Profile2 = 0x12,
		Profile3 = 0x13,
		Profile4 = 0x14,
		Profile5 = 0x15,
		Profile6 = 0x16,
		Profile7 = 0x17,
		Profile8 = 0x18,
		Profile9 = 0x19,
		ProfileCyclePlus = 0x1e, // Profile C+
		ProfileCycleMinus = 0x1f, // Profile C-
		IncreaseBrightness = 0x20,
		DecreaseBrightness = 0x21,
		IncreaseLightEffect = 0x22,
		DecreaseLightEffect = 0x23,
		Disable = 0xff,
	}

	/// <summary>
	/// Type3
	/// </summary>
	public enum MouseWheelScroll : byte
	{
		Up = 0x00,
		Down = 0x01
	}

	/// <summary>
	/// KeyPostion
	/// </summary>
	public enum LedKeyPosition : byte
	{
		LKP_GameMode = 0x00,
		LKP_ESC = 0x01, // Key ESC
		LKP_F1 = 0x02, // Key F1
		LKP_F2 = 0x03, // Key F2
		LKP_F3 = 0x04, // Key F3
		LKP_F4 = 0x05, // Key F4
		LKP_F5 = 0x06, // Key F5
		LKP_F6 = 0x07, // Key F6
		LKP_F7 = 0x08, // Key F7
		LKP_F8 = 0x09, // Key F8
		LKP_F9 = 0x0A, // Key F9
		LKP_F10 = 0x0B, // Key F10
		LKP_F11 = 0x0C, // Key F11
		LKP_F12 = 0x0D, // Key F12
		LKP_PrintScreen = 0x0E,
		LKP_ScrollLock = 0x0F,
		LKP_PauseBreak = 0x10,
		LKP_MultimediaStop = 0x11,
		LKP_MultimediaPreviousTrack = 0x12,
		LKP_MultimediaPlayPause = 0x13,
		LKP_MultimediaNextTrack = 0x14,
		/// <summary>
		/// Each row is an offset from an anchor: 0x24, 0x3A, 0x50, 0x61 or 0x75. For example LKP_E1
		/// = 0x24 - 0x0F = 0x15 and LKP_1 = 0x24 - 0x0D = 0x17.
		/// </summary>
		LKP_E1 = 0x24 - 0x0F,
		LKP_GraveAccent = 0x24 - 0x0E,
		LKP_1 = 0x24 - 0x0D, // Key 1
		LKP_2 = 0x24 - 0x0C, // Key 2
		LKP_3 = 0x24 - 0x0B, // Key 3
		LKP_4 = 0x24 - 0x0A, // Key 4
		LKP_5 = 0x24 - 0x09, // Key 5
		LKP_6 = 0x24 - 0x08, // Key 6
		LKP_7 = 0x24 - 0x07, // Key 7
		LKP_8 = 0x24 - 0x06, // Key 8
		LKP_9 = 0x24 - 0x05, // Key 9
		LKP_0 = 0x24 - 0x04, // Key 0
		LKP_Minus = 0x24 - 0x03, // Key -
		LKP_Equals = 0x24 - 0x02, // Key =
		LKP_Backspace = 0x24 - 0x01, // Key BACK SPACE
		LKP_Insert = 0x24 + 0x00, // Key Insert
		LKP_Home = 0x24 + 0x01, // Key Home
		LKP_PageUp = 0x24 + 0x02, // Key Page Up
		LKP_NumLock = 0x24 + 0x03, // Keypad Num Lock
		LKP_KeypadDivide = 0x24 + 0x04,
		LKP_KeypadMultiply = 0x24 + 0x05,
		LKP_KeypadMinus = 0x24 + 0x06,
		LKP_E2 = 0x3A - 0x0F,
		LKP_Tab = 0x3A - 0x0E, // Key Tab
		LKP_Q = 0x3A - 0x0D, // Key Q
		LKP_W = 0x3A - 0x0C, // Key W
		LKP_E = 0x3A - 0x0B, // Key E
		LKP_R = 0x3A - 0x0A, // Key R
		LKP_T = 0x3A - 0x09, // Key T
		LKP_Y = 0x3A - 0x08, // Key Y
		LKP_U = 0x3A - 0x07, // Key U
		LKP_I = 0x3A - 0x06, // Key I
		LKP_O = 0x3A - 0x05, // Key O
		LKP_P = 0x3A - 0x04, // Key P
		LKP_LBracket = 0x3A - 0x03, // Key [
		LKP_RBracket = 0x3A - 0x02, // Key ]
		LKP_BackSlash = 0x3A - 0x01, // Key Back Slash
		LKP_Delete = 0x3A + 0x00, // Key Delete
		LKP_End = 0x3A + 0x01, // Key End
		LKP_PageDown = 0x3A + 0x02, // Key Page Down
		LKP_Keypad7 = 0x3A + 0x03, // Keypad 7
		LKP_Keypad8 = 0x3A + 0x04, // Keypad 8
		LKP_Keypad9 = 0x3A + 0x05, // Keypad 9
		LKP_KeypadPlus = 0x3A + 0x06, // Keypad +
		LKP_E3 = 0x50 - 0x0F,
		LKP_CapsLock = 0x50 - 0x0E,
		LKP_A = 0x50 - 0x0D, // Key A
		LKP_S = 0x50 - 0x0C, // Key S
		LKP_D = 0x50 - 0x0B, // Key D
		LKP_F = 0x50 - 0x0A, // Key F
		LKP_G = 0x50 - 0x09, // Key G
		LKP_H = 0x50 - 0x08, // Key H
		LKP_J = 0x50 - 0x07, // Key J
		LKP_K = 0x50 - 0x06, // Key K
		LKP_L = 0x50 - 0x05, // Key L
		LKP_Semicolon = 0x50 - 0x04, // Key ;
		LKP_SingleQuotation = 0x50 - 0x03, // Key '
		LKP_Enter = 0x50 - 0x02,
		LKP_Keypad4 = 0x50 - 0x01, // Keypad 4
		LKP_Keypad5 = 0x50 + 0x00, // Keypad 5
		LKP_Keypad6 = 0x50 + 0x01, // Keypad 6
		LKP_E4 = 0x61 - 0x0F,
		LKP_LSHIFT = 0x61 - 0x0E, // Left Shift Key
		LKP_Z = 0x61 - 0x0D, // Key Z
		LKP_X = 0x61 - 0x0C, // Key X
		LKP_C = 0x61 - 0x0B, // Key C
		LKP_V = 0x61 - 0x0A, // Key V
		LKP_B = 0x61 - 0x09, // Key B
		LKP_N = 0x61 - 0x08, // Key N
		LKP_M = 0x61 - 0x07, // Key M
		LKP_Comma = 0x61 - 0x06, // Key ,
		LKP_Period = 0x61 - 0x05, // Key .
		LKP_Slash = 0x61 - 0x04, // Key /
		LKP_RSHIFT = 0x61 - 0x03, // Right Shift Key
		/// <summary>
		/// E6 and E7 sit either side of ArrowUp, so ArrowUp is 0x60 and Keypad1 is 0x62.
		/// </summary>
		LKP_E6 = 0x61 - 0x02,
		LKP_ArrowUp = 0x61 - 0x01, // Key Up Arrow
		LKP_E7 = 0x61 + 0x00,
		LKP_Keypad1 = 0x61 + 0x01, // Keypad 1
		LKP_Keypad2 = 0x61 + 0x02, // Keypad 2
		LKP_Keypad3 = 0x61 + 0x03, // Keypad 3
		LKP_KeypadEnter = 0x61 + 0x04,
		LKP_E5 = 0x75 - 0x0F,
		LKP_LCONTROL = 0x75 - 0x0E, // Left Control Key
		LKP_WIN = 0x75 - 0x0D,
		LKP_LALT = 0x75 - 0x0C, // Left ALT Key
		LKP_Space = 0x75 - 0x0B, // Key Space Bar
		LKP_RALT = 0x75 - 0x0A, // Right ALT Key
		LKP_FN = 0x75 - 0x09,
		LKP_Menu = 0x75 - 0x08, // Key Menu Application
		LKP_RCONTROL = 0x75 - 0x07, // Right Control Key
		LKP_ArrowLeft = 0x75 - 0x06, // Key Left Arrow
		LKP_ArrowDown = 0x75 - 0x05, // Key Down Arrow
		LKP_ArrowRight = 0x75 - 0x04, // Key Right Arrow
		LKP_Keypad0 = 0x75 - 0x03, // Keypad 0
		LKP_KeypadPeriod = 0x75 - 0x02, // Keypad ,PERIOD ,
		LKP_WheelUp = 0x75 - 0x01,
		/// <summary>
		/// WheelUp 0x74, WheelDown 0x75 and Mute 0x76 end the computed rows.
		/// </summary>
		LKP_WheelDown = 0x75 + 0x00,
		LKP_Mute = 0x75 + 0x01,
		
		/// <summary>
		/// These differ from the UK enum, where Sharp is 0x4D, UK_BackSlash is 0x54 and 0x77 is
		/// Mute. Positions of the two models are not interchangeable.
		/// </summary>
		LKP_Sharp = 0x77, // Key
		LKP_UK_BackSlash = 0x78,

		/// <summary>
		/// Light bars and logo use separate ranges starting at 0xA0, 0xB0 and 0xC0. Values between
		/// those ranges name nothing.
		/// </summary>
		LKP_LeftLightBar1 = 0xA0, // Left Light Bar 1
		LKP_LeftLightBar2 = 0xA1, // Left Light Bar 2
		LKP_LeftLightBar3 = 0xA2, // Left Light Bar 3
		LKP_LeftLightBar4 = 0xA3, // Left Light Bar 4
		LKP_LeftLightBar5 = 0xA4, // Left Light Bar 5
		LKP_LeftLightBar6 = 0xA5, // Left Light Bar 6
		LKP_LeftLightBar7 = 0xA6, // Left Light Bar 7
		LKP_LeftLightBar8 = 0xA7, // Left Light Bar 8
		LKP_LeftLightBar9 = 0xA8, // Left Light Bar 9
		
		LKP_RightLightBar1 = 0xB0, // Right Light Bar 1
		LKP_RightLightBar2 = 0xB1, // Right Light Bar 2
		LKP_RightLightBar3 = 0xB2, // Right Light Bar 3
		LKP_RightLightBar4 = 0xB3, // Right Light Bar 4
		LKP_RightLightBar5 = 0xB4, // Right Light Bar 5
		LKP_RightLightBar6 = 0xB5, // Right Light Bar 6
		LKP_RightLightBar7 = 0xB6, // Right Light Bar 7
		LKP_RightLightBar8 = 0xB7, // Right Light Bar 8
		LKP_RightLightBar9 = 0xB8, // Right Light Bar 9

		LKP_Logo1 = 0xC0, // Logo LED 1
		LKP_Logo2 = 0xC1, // Logo LED 2
		LKP_Logo3 = 0xC2, // Logo LED 3
		LKP_Logo4 = 0xC3, // Logo LED 4

		/// <summary>
		/// One past Logo4. A table indexed by position needs 0xC4 = 196 slots, and many of them
		/// have no member.
		/// </summary>
		MAX_COUNT = 0xC4,
		LEDNA = 0xFF
	}

	public enum LedZonePosition : byte
	{
		LED_ZONE0 = 0x00,
		LED_ZONE1 = 0x01,
		LED_ZONE2 = 0x02,
		LED_ZONE3 = 0x03,
		LED_ZONE4 = 0x04,
		LED_ZONE5 = 0x05,
		/// <summary>
		/// Six zones, ZONE0 to ZONE5, while LedZoneSelect has bits only for zones 1 to 5.
		/// </summary>
		MAX_COUNT = 0x06
	}
}
