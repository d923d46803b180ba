/*
 * Holds the Z15 protocol codes: USB identifiers and header bytes, feature report IDs, general
 * commands with their sub-codes, and LED effect and key-action codes. Several enums reuse numbers
 * across names, so Enum.ToString on a shared value may print any of them.
 */
using System;

namespace ZensaLix.Hardwares.Z15RGBUK
{
	internal enum SubCommand : ushort
	{
		Write = 0x0000,
		Read = 0x0001,
		Default = 0x0002
	}

	public enum IdentifyCode : byte
	{
		RunningProfile = 0x00,
		RunningLedEffect = 0x01,
		SixOrNKey = 0x02,
		EKeyMode = 0x03,
		EKeyResetToDefault = 0x04,
		ReportKeyPosition = 0x06
	}

	/// <summary>
	/// ProfileInRAM and LedPreset are both 0x07, and GeneralUsb and LedTest are both 0x04, so these
	/// IDs cannot be told apart by value.
	/// </summary>
	public enum FeatureReportId : byte
	{
		Information = 0x03,
		ProfileInRAM = 0x07,
		LedColorSetting = 0x06,
		LedPreset = 0x07,
		GeneralUsb = 0x04,
		ProfileUsb = 0x08,
		MacroUsb = 0x09,
		MacroNameUsb = 0x0A,
		FirmwareUpdate = 0x05,
		LedTest = 0x04
	}

	/// <summary>
	/// Values are not in order, and EraseApFirmware and SleepMode share 3.
	/// </summary>
	public enum GeneralUsbMainCommand : byte
	{
		KeyFunctionRam = 7,
		ReloadCurrentProfile = 8,
		ResetProfile = 9,
		EKeyMode = 11,
		GameModeDisableKeysRam = 12,
		SixNKeyMode = 15,
		ReadFirmwareVersion = 1,
		ResetKeyboard = 2,
		EraseApFirmware = 3,
		EnterIapMode = 4,
		SaveProfile = 18,
		FnKeyDisable = 48,
		ResetToFactoryDefault = 49,
		Profile = 6,
		KeyPositionInformationReport = 51, // 0x00000033
		ReportRate = 27,
		ExternalFlashStatus = 52,
		SleepMode = 3,
		LedOnInSleep = 50
	}

	/// <summary>
	/// Only a few numbers exist, reused under many names: 0 is Write, SetProfile,
	/// PrimaryKeyAssignment, IAP, None and Disable alike, and ClearDateTime is the only 0x10.
	/// </summary>
	public enum GeneralUsbSubCommand : byte
	{
		SetProfile = 0,
		GetProfile = 1,
		Write = 0,
		Read = 1,
		Default = 2,
		PrimaryKeyAssignment = 0,
		SecondaryKeyAssignment = 1,
		WriteDateTime = 0,
		ClearDateTime = 0x10,
		AP = 0x01,
		IAP = 0x00,
		None = 0x00, // Added for other usage
		Disable = 0x00,
		Enable = 0x01
	}

	public enum FirmwareType : byte
	{
		AP_Firmware = 160, // 0xA0
		IAP_Firmware = 176 // 0xB0
	}

	public enum LedMainLightingEffectMode : byte
	{
		/// <summary>
		/// Members count up from Off = 0, so RainbowWave is 5 and Trigger is 7; inserting a member
		/// shifts every later code.
		/// </summary>
		Off = 0x00,
		StaticOn,
		Breathing,
		Pulse,
		SpiralRainbow,
		RainbowWave,
		StarShining,
		Trigger
	}

	public enum LedStartMode : byte
	{
		WithProfile = 0,
		OnKeyPressed = 1
	}

	public enum LedStopMode : byte
	{
		Never = 0,
		OnKeyPressed = 1,
		OnKeyReleased = 2
	}

	public enum RandomMode : byte
	{
		Disable = 0,
		Enable = 1
	}

	public enum ColorSettingCommand : byte
	{
		Leave = 0x00,
		Enter = 0x01
	}

	public enum TriggerSubMode : byte
	{
		TypeLighting = 0,
		OneKey = 1,
		ThreeByThreeGrid = 2
	}

	[Flags]
	public enum GameModeDisableKey : byte
	{
		NONE = 0b00000000,
		ALT_TAB = 0b00000001,
		TABKEY = 0b00000010,
		CTRL_ESC = 0b00000100,
		ALT_F4 = 0b00001000,
		LSHIFTKEY = 0b00010000,
		APPKEY = 0b00100000,
		WINKEY = 0b01000000,
		/// <summary>
		/// ALL is 0x7F, the OR of the seven flags; flags combine with |, so ALT_TAB | ALT_F4 is
		/// 0x09.
		/// </summary>
		ALL = 0b01111111
	}

	public enum LedSubLightingEffectMode : byte
	{
		// 通用
		None = 0x00,
		// Static off
		StaticOff = 0x00, // == None
		
		// Static On
		StaticOn = 0x00, // == None
		
		// Breathing
		Breathing = 0x00, // == None
		
		// Pulse
		Pulse = 0x00, // == None
		
		// Spiral Rainbow
		Clockwise = 0x00,
		CounterClockwise = 0x01,
		
		// Rainbow Wave
		Up = 0x00,
		Down = 0x01,
		Right = 0x02,
		Left = 0x03
	}

	public enum EKeyMode : byte
	{
		PCMode = 0,
		GameMode = 1
	}

	public enum LedTestMainCommand : byte
	{
		Test = 0x10
	}

	public enum LedTestSubCommand : byte
	{
		None = 0x00,
		SingleOff = 0x00, // = None
		SingleOn = 0x01,
		AllOff = 0x02,
		AllOn= 0x03,
		Exit = 0x10
	}

	/// <summary>
	/// IC_PrimarySecondary
	/// </summary>
	public enum IC_Index
	{
		RKP_PrimarySecondary = 0x00,
		RKP_KeyPosition,
		RKP_KeyStatus
	}

	/// <summary>
	/// PrimaryKey and Release share 0, and SecondaryKey and Press share 1.
	/// </summary>
	public enum IC_Data
	{
		RKP_PrimaryKey = 0x00,
		RKP_SecondaryKey,
		RKP_Release = 0x00,
		RKP_Press
	}

	public enum KeyActionAction
	{
		/// <summary>
		/// Numbering starts at 1, so Edit is 7 and default(KeyActionAction) matches no member.
		/// </summary>
		Start = 0x01,
		Save,
		Delay,
		Up,
		Down,
		Delete,
		Edit
	}

	internal enum Z15UKRGB
	{
		VENDOR_ID = 0x3842,
		PRODUCT_ID = 0x2597,
		PRODUCT_ID_IAP = 0x2559,
		
		// Region控制報告
		Header1 = 0xEA, // 234
		Header2 = 0x04
	}
}
