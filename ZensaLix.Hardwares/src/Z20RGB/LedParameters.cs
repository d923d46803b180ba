/*
 * Defines the byte-level settings blocks for the Z20RGB lighting effects. The zone, start, stop,
 * random and trigger enums are byte-backed, so each takes one byte. Every parameter struct is
 * sequential with Pack = 1, so its fields sit back to back with no padding when marshaled. Each
 * struct opens with a 16-byte header of one-byte mode fields padded by a reserved array, which
 * puts effect-specific fields such as CycleTime at offset 16. A trailing reserved array pads each
 * block out; for LedStarShiningParameters that gives 16 + 2 + 1 + 109 = 128 bytes.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace ZensaLix.Hardwares.Z20RGB
{
    /// <summary>
    /// Bit flags, so zones combine with OR: WASD | Arrow_Keys is 0x18. All is its own bit 0x80, not
    /// the union 0x3F of the six zone bits, and bit 0x40 has no name. The Description strings give
    /// display text.
    /// </summary>
    [Flags]
    public enum LedZoneSelect : byte
    {
        [Description("None")]
        None = 0b_0000_0000,
        [Description("Numpad Keys")]
        Numpad_Keys = 0b_0000_0001,
        [Description("FN Keys")]
        FN_Keys = 0b_0000_0010,
        [Description("Number Keys")]
        Number_Keys = 0b_0000_0100,
        [Description("Arrow Keys")]
        Arrow_Keys = 0b_0000_1000,
        [Description("WASD")]
        WASD = 0b_0001_0000,
        [Description("LightBars")]
        LightBars = 0b_0010_0000,
        [Description("All")]
        All = 0b_1000_0000,
    }
    public enum LedStartMode : byte
    {
        WithProfile = 0,
        OnKeyPressed,
    }
    public enum LedStopMode : byte
    {
        Never = 0,
        OnKeyPressed,
        OnKeyReleased,
    }
    public enum RandomMode : byte
    {
        Disable = 0,
        Enable,
    }
    public enum TriggerSubMode : byte
    {
        TypeLighting = 0,
        OneKey,
        ThreeByThreeGrid,
    }
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct LedStaticOnParameters
    {
        public LedZoneSelect ZoneSelect;
        public LedStartMode StartMode;
        public LedStopMode StopMode;
        public RandomMode RandomMode;

        /// <summary>
        /// ByValArray fields are marshaled inline, and the marshaler requires each such array to
        /// hold exactly SizeConst elements. These must therefore be allocated at 12 and 108 before
        /// the struct is written out.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
        public byte[] Reserved;
        public ARGB Color;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 108)]
        public byte[] Reserved1;
    }
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct LedPulseParameters
    {
        public LedZoneSelect ZoneSelect;
        public LedStartMode StartMode;
        public LedStopMode StopMode;
        public RandomMode RandomMode;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
        public byte[] Reserved;

        /// <summary>
        /// The header here is four mode bytes plus 12 reserved, so CycleTime begins at offset 16.
        /// </summary>
        public ushort CycleTime;
        public byte DisplayGroupNumberOfCycle;
        public byte OnHoldPercentage;
        public byte OffHoldPercentage;
        public ARGB Background;

        /// <summary>
        /// Eight colors are stored inline, and like the byte arrays, GroupColor must have exactly
        /// eight elements when marshaled.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public ARGB[] GroupColor;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 71)]
        public byte[] Reserved1;
    }
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct LedSpiralRainbowParameters
    {
        public LedZoneSelect ZoneSelect;
        public LedStartMode StartMode;
        public LedStopMode StopMode;
        /// <summary>
        /// The fourth header byte carries a direction here instead of a RandomMode, using the
        /// shared LedSubLightingEffectMode values such as Clockwise = 0 and CounterClockwise = 1.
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
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct LedRainbowWaveParameters
    {
        public LedZoneSelect ZoneSelect;
        public LedStartMode StartMode;
        public LedStopMode StopMode;
        public RandomMode RandomMode;
        public LedSubLightingEffectMode Direction;

        /// <summary>
        /// With five mode bytes ahead of it, this reserved block is 11 bytes rather than 12, which
        /// keeps the header at 16 bytes and CycleTime at offset 16.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 11)]
        public byte[] Reserved;

        public ushort CycleTime;
        public byte DisplayGroupNumberOfCycle;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public ARGB[] GroupColor;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 77)]
        public byte[] Reserved1;
    }
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct LedTriggerParameters
    {
        public LedZoneSelect ZoneSelect;
        public LedStartMode StartMode;
        public LedStopMode StopMode;
        public RandomMode RandomMode;
        /// <summary>
        /// The fifth mode byte selects TypeLighting (0), OneKey (1) or ThreeByThreeGrid (2), and it
        /// shrinks the reserved block that follows to 11 bytes.
        /// </summary>
        public TriggerSubMode TriggerSubMode;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 11)]
        public byte[] Reserved;

        public ushort ColorShiftTime;
        public byte DisplayGroupNumberOfCycle;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public ARGB[] GroupColor;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 77)]
        public byte[] Reserved1;
    }
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct LedStarShiningParameters
    {
        public LedZoneSelect ZoneSelect;
        public LedStartMode StartMode;
        public LedStopMode StopMode;

        /// <summary>
        /// Only three mode bytes precede this block, so it grows to 13 to keep the header at 16
        /// bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 13)]
        public byte[] Reserved;

        public ushort CycleTime;
        public byte Brightness;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 109)]
        public byte[] Reserved1;
    }
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct LedWaveLightBarParameters
    {
        public LedZoneSelect ZoneSelect;
        public LedStartMode StartMode;
        public LedStopMode StopMode;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 13)]
        public byte[] Reserved;

        public ushort CycleTime;
        public ARGB Color;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 106)]
        public byte[] Reserved1;
    }
}
