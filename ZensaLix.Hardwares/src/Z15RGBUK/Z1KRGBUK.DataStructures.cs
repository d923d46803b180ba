/*
 * Defines the byte-packed blocks exchanged with the Z15 keyboard: one key-assignment report and
 * one parameter block per LED effect. Each LED block opens with zone, start and stop bytes,
 * usually followed by a random-mode byte, then reserved bytes that bring the effect's own timing
 * and color fields to offset 16. Every ByValArray field must be given at least its SizeConst
 * elements before marshalling, or the marshaller throws.
 */
using System.Runtime.InteropServices;

namespace ZensaLix.Hardwares.Z15RGBUK
{
	// C#> SizeOf(GetType(KeyFunctionReport))
	// Note that this struct contains 1 reserved member
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	struct KeyFunctionReport
	{
		// This variable represents either a GeneralUsbSubCommand or a SubCommand
		public GeneralUsbSubCommand PrimarySecondary;
		/// <summary>
		/// KeyPosition occupies byte 1 and KeyDefine follows at byte 2; the 122 reserved bytes
		/// after it pad the report.
		/// </summary>
		public Defines.LedKeyPosition KeyPosition;
		public Defines.KeyDefine KeyDefine;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 122)]
		public byte[] Reserved;
	}

	// C#> SizeOf(GetType(LedSpiralRainbowParameters))
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	struct LedSpiralRainbowParameters
	{
		public LedZoneSelect ZoneSelect;
		public LedStartMode StartMode;
		public LedStopMode StopMode;
		/// <summary>
		/// Direction takes the place of RandomMode and uses Clockwise 0x00 or CounterClockwise
		/// 0x01.
		/// </summary>
		public LedSubLightingEffectMode Direction;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
		public byte[] Reserved;
		public ushort CycleTime;
		public byte DisplayGroupNumberOfCycle;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
		public ARGB[] GroupColor;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 77)]
		public byte[] Reserved1;
	}

	// C#> SizeOf(GetType(LedByRowParameters))
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	struct LedByRowParameters
	{
		public LedZoneSelect ZoneSelect;
		public LedStartMode StartMode;
		public LedStopMode StopMode;
		public RandomMode RandomMode;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
		public byte[] Reserved;
		/// <summary>
		/// This effect has no cycle time, so the count byte sits at 16 and only seven colors follow
		/// from offset 17.
		/// </summary>
		public byte DisplayGroupNumberOfCycle;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
		public ARGB[] GroupColor;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 83)]
		public byte[] Reserved1;
	}

	// C#> SizeOf(GetType(LedStaticOnParameters))
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	struct LedStaticOnParameters
	{
		public LedZoneSelect ZoneSelect;
		public LedStartMode StartMode;
		public LedStopMode StopMode;
		/// <summary>
		/// Unlike the Z12 layout, this one carries a RandomMode byte and 12 reserved bytes, which
		/// still places Color at 16.
		/// </summary>
		public RandomMode RandomMode;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
		public byte[] Reserved;
		public ARGB Color;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 108)]
		public byte[] Reserved1;
	}

	// C#> SizeOf(GetType(LedBreathingParameters))
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	struct LedBreathingParameters
	{
		public LedZoneSelect ZoneSelect;
		public LedStartMode StartMode;
		public LedStopMode StopMode;
		public RandomMode RandomMode;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
		public byte[] Reserved;
		/// <summary>
		/// CycleTime fills offsets 16-17, and the two hold-percentage colors start at 18.
		/// </summary>
		public ushort CycleTime;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
		public HoldPercentageARGB[] GroupColor;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
		public byte[] Reserved1;
	}

	// C#> SizeOf(GetType(LedPulseParameters))
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	struct LedPulseParameters
	{
		public LedZoneSelect ZoneSelect;
		public LedStartMode StartMode;
		public LedStopMode StopMode;
		public RandomMode RandomMode;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
		public byte[] Reserved;
		public ushort CycleTime;
		/// <summary>
		/// After CycleTime at 16-17, the count, on-hold and off-hold bytes take 18, 19 and 20, and
		/// Background starts at 21, ahead of the eight group colors.
		/// </summary>
		public byte DisplayGroupNumberOfCycle;
		public byte OnHoldPercentage;
		public byte OffHoldPercentage;
		public ARGB Background;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
		public ARGB[] GroupColor;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 71)]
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
		/// With no RandomMode byte, 13 reserved bytes keep CycleTime at 16; all fields are
		/// fixed-width, totalling 3 + 13 + 2 + 1 + 109 = 128 bytes.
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

	// C#> SizeOf(GetType(LedBarberLightParameters))
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	struct LedBarberLightParameters
	{
		public LedZoneSelect ZoneSelect;
		public LedStartMode StartMode;
		public LedStopMode StopMode;
		public RandomMode RandomMode;
		public LedSubLightingEffectMode Direction;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 11)]
		public byte[] Reserved;
		/// <summary>
		/// CycleTime sits at 16-17, and exactly three colors start at 18.
		/// </summary>
		public ushort CycleTime;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
		public ARGB[] GroupColor;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 98)]
		public byte[] Reserved1;
	}
}
