/*
 * Holds the Z20RGB lighting-effect selection block, a main mode followed by a sub mode and 126
 * reserved bytes, packed with no padding.
 */
using System.Runtime.InteropServices;

namespace ZensaLix.Hardwares.Z20RGB
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct LightingEffectMode
    {
        public LedMainLightingEffectMode LedMainMode;
        public LedSubLightingEffectMode LedSubMode;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 126)]
        public byte[] Reserved;
    }
    /// <summary>
    /// Many names share a value because the sub byte is read against the main mode: 0 is StaticOn,
    /// Clockwise, Up or Outward alike, so converting 0 back to a name can return any of these
    /// aliases.
    /// </summary>
    public enum LedSubLightingEffectMode : byte
    {
        None            = 0x00,
        StaticOff       = 0x00,
        StaticOn        = 0x00,
        Breathing       = 0x00,
        Pulse           = 0x00,
        Clockwise       = 0x00,
        Up              = 0x00,
        Outward         = 0x00,
        HS_Left         = 0x00,
        CounterClockwise = 0x01,
        Down            = 0x01,
        Inward          = 0x01,
        HS_Right        = 0x01,
        Right           = 0x02,
        Left            = 0x03,
    }
}
