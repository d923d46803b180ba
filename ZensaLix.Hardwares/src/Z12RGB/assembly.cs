/*
 * Declares the Z12 wire format: byte-packed parameter blocks for each LED effect, plus the
 * command, mode and response codes written into them. Each LED block opens with zone, start and
 * stop bytes, then mode bytes and reserved padding that bring the first effect-specific field to
 * offset 16. MainCommand names line up with these blocks. SubCommand, ProfileFunction,
 * ProfileReadWrite and MacroDirection each encode read and write with different numbers, so they
 * cannot be swapped for one another.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ZensaLix.Hardwares.Z12RGB
{
	// C#> SizeOf(GetType(LedTriggerParameters))
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	struct LedTriggerParameters
	{
		/// <summary>
		/// Pack = 1 removes padding, so the five mode bytes take offsets 0-4, FadeInTime 5-6 and
		/// FadeOutTime 7-8; the seven reserved bytes then put ColorShiftTime at 16.
		/// </summary>
		public LedZoneSelect ZoneSelect;
		public LedStartMode StartMode;
		public LedStopMode StopMode;
		public RandomMode RandomMode;
		public TriggerSubMode TriggerSubMode;
		public ushort FadeInTime;
		public ushort FadeOutTime;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
		public byte[] Reserved;
		public ushort ColorShiftTime;
		public byte DisplayGroupNumberOfCycle;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
		public ARGB[] GroupColor;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 77)]
		public byte[] Reserved1;
	}

	// C#> SizeOf(GetType(LedStaticOnParameters))
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	struct LedStaticOnParameters
	{
		/// <summary>
		/// This block has no RandomMode byte, so it carries 13 reserved bytes instead of 12, which
		/// keeps Color at offset 16 like the other blocks.
		/// </summary>
		public LedZoneSelect ZoneSelect;
		public LedStartMode StartMode;
		public LedStopMode StopMode;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 13)]
		public byte[] Reserved;
		public ARGB Color;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 108)]
		public byte[] Reserved1;
	}

	// C#> SizeOf(GetType(LedRainbowWaveParameters))
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	struct LedRainbowWaveParameters
	{
		public LedZoneSelect ZoneSelect;
		public LedStartMode StartMode;
		public LedStopMode StopMode;
		public RandomMode RandomMode;
		public LedSubLightingEffectMode Direction;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 11)]
		public byte[] Reserved;
		public ushort CycleTime;
		public byte DisplayGroupNumberOfCycle;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
		public ARGB[] GroupColor;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 77)]
		public byte[] Reserved1;
	}

	// C#> SizeOf(GetType(LedStarShiningParameters))
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	struct LedStarShiningParameters
	{
		/// <summary>
		/// Every field here is a byte or a ushort, so the size is fixed at 3 + 13 + 2 + 1 + 109 =
		/// 128 bytes, with CycleTime at 16 and Brightness at 18.
		/// </summary>
		public LedZoneSelect ZoneSelect;
		public LedStartMode StartMode;
		public LedStopMode StopMode;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 13)]
		public byte[] Reserved;
		public ushort CycleTime;
		public byte Brightness;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 109)]
		public byte[] Reserved1;
	}

	// C#> SizeOf(GetType(LightingEffectMode))
	// Note that this struct contains 1 reserved members
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	struct LightingEffectMode
	{
		public LedMainLightingEffectMode LedMainMode;
		public LedSubLightingEffectMode LedSubMode;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 126)]
		public byte[] Reserved;
	}

	internal enum SubCommand : ushort
	{
		Write = 0x0000,
		Read = 0x0001,
		ReadDefault = 0x0002
	}

	/// <summary>
	/// Mixes USB identifiers with the two header bytes; Header2 is 0x02 here, while the Z15 header
	/// enum uses 0x04.
	/// </summary>
	public enum Z12RGB
	{
		VENDOR_ID = 0x3842,
		PRODUCT_ID = 0x2612,
		PRODUCT_ID_UK = 0x2622,
		PRODUCT_ID_IAP = 0x2606,

		Header1 = 0xea,
		Header2 = 0x02
	}

	internal enum MainCommand : byte
	{
		KeyFunction = 0x0b,
		LED_LightingEffectMode = 0x0c,
		LED_StaticOnParameters = 0x0d,
		LED_BreathingParameters = 0x0e,
		LED_PulseParameters = 0x0f,
		LED_SpiralRainbowParameters = 0x10,
		LED_RainbowWaveParameters = 0x11,
		LED_TriggerParameters = 0x12,
		LED_StarShiningParameters = 0x13,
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

	public enum ProfileReadWrite : byte
	{
		Read = 1,
		Write = 2
	}

	public enum TriggerSubMode : byte
	{
		TypeLighting = 0,
		OneKey = 1,
		ThreeByThreeGrid = 2
	}

	/// <summary>
	/// Zones are single bits 0-4, so Zone1 | Zone3 is 0x05; All is bit 7 rather than the union of
	/// the zones, and bits 5 and 6 have no name.
	/// </summary>
	[Flags]
	public enum LedZoneSelect : byte
	{
		[Description("None")]
		None = 0b00000000, // 0x00
		[Description("Zone 1")]
		Zone1 = 1 << 0,
		[Description("Zone 2")]
		Zone2 = 1 << 1,
		[Description("Zone 3")]
		Zone3 = 1 << 2,
		[Description("Zone 4")]
		Zone4 = 1 << 3,
		[Description("Zone 5")]
		Zone5 = 1 << 4,
		[Description("All")]
		All = 1 << 7
	}

	/// <summary>
	/// Most names share 0x00, so Enum.ToString on 0 can return any of them; compare numeric values,
	/// not names.
	/// </summary>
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

		// Rainbow Wave
		Up = 0x00,
		Down = 0x01,
		Right = 0x02,
		Left = 0x03,

		// Star Shining
		StarShining = 0x00,

		// Trigger
		TypeLighting = 0x00,
		OneKey = 0x01,
		ThreeByThreeGrid = 0x02
	}

	public enum MacroDataDefine : ushort
	{
		/// <summary>
		/// Gives 1024 + 8 = 1032 bytes per macro report, and TotalCount evaluates to 90 + 10 = 100.
		/// </summary>
		MacroReportLength = 1024 + 8, // == 1032
		MacroDataLength = 967, // 收到時的長度一定等於送出時的長度
		MacroNameLength = 50,
		SoftwareCount = 90,
		HardwareCount = 10,
		TotalCount = SoftwareCount + HardwareCount
	}

	public enum MacroMainCommand : byte
		{
		Status = 0x00,
		Data = 0x01
	}

	public enum MacroFileAction
	{
		New = 0x01,
		Import,
		Copy,
		Export,
		Delete,
		Edit
	}

	public enum MacroDirection : byte
	{
		Write = 0x02,
		Read = 0x01
	}

	/// <summary>
	/// Each KeyPress method is its KeyRelease counterpart with bit 3 (0x08) set: Looping 0x00
	/// becomes 0x08 and Repeat 0x03 becomes 0x0B; TwoPhase 0x04 and Hold 0x0C have no pair.
	/// </summary>
	public enum RunMethodOfMacro : byte
	{
		Looping_KeyRelease = 0x00,
		OneShot_KeyRelease = 0x01,
		MultiStage_KeyRelease = 0x02,
		Repeat_KeyRelease = 0x03,
		TwoPhase = 0x04,
		Looping_KeyPress = 0x08,
		OneShot_KeyPress = 0x09,
		MultiStage_KeyPress = 0x0a,
		Repeat_KeyPress = 0x0b,
		Hold = 0x0c,
		Invalid = 0xff
	}

	public enum ResponseCommand : byte
	{
		Success = 0xc0,
		Fail = 0xc1,
		InProcess = 0xc2
	}

	public enum LedTestMainCommand : byte
	{
		Test = 0x10
	}

	/// <summary>
	/// SingleOff shares 0x00 with None, so the two cannot be told apart once converted from a byte.
	/// </summary>
	public enum LedTestSubCommand : byte
	{
		None = 0x00,
		SingleOff = 0x00, // = None
		SingleOn = 0x01,
		AllOff = 0x02,
		AllOn= 0x03,
		Exit = 0x10
	}

	public enum ProfileFunction : byte
	{
		Write = 0x00,
		Read = 0x01
	}
}
