/*
 * Lays out the Z15 trigger-effect block byte for byte: with one-byte packing, five mode bytes, two
 * fade words and seven reserved bytes put ColorShiftTime at offset 16 and the eight group colors
 * at 19.
 */
using System.Runtime.InteropServices;
using System.Windows.Media.Animation;

namespace ZensaLix.Hardwares.Z15RGBUK
{
	// C#> SizeOf(GetType(LedTriggerParameters))
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	struct LedTriggerParameters
	{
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
}
