/*
 * Light-effect codes for the X15: effect mode, zone flags, pulse colour, start and stop triggers,
 * colour mode and a packed brightness step. System supplies Flags, and InteropServices supplies
 * StructLayout.
 */
using System;
using System.Runtime.InteropServices;

namespace ZensaLix.Hardwares.X15
{
    public enum LedMode : byte
    {
        Off             = 0,
        StaticOn        = 1,
        Breathing       = 2,
        Rainbow         = 3,
        Pulse           = 4,
        Trigger         = 5,
        Heartbeat       = 6,
        GameLight       = 7,
        AudioVisualizer = 0,
        ScreenSampler   = 0,
    }

    [Flags]
    public enum LedZone : byte
    {
        NONE = 0,
        HEAD_LEFT = 1,
        HEAD_RIGHT = 2,
        /// <summary>
        /// HEAD (3) is both head halves together and ALL (15) is all four zone bits, so
        /// HasFlag(HEAD) is true only when both halves are set.
        /// </summary>
        HEAD = 3,
        WHEEL = 4,
        LOGO = 8,
        ALL = 15,
    }

    public enum PulseColorMode : byte
    {
        Random = 0,
        _1 = 1,
        _2 = 2,
        _3 = 3,
        _4 = 4,
        _5 = 5,
        _6 = 6,
        _7 = 7,
    }

    public enum LedStartMode : byte
    {
        WithProfile    = 0,
        OnKeyPressed   = 1,
    }

    public enum LedStopMode : byte
    {
        Never          = 0,
        OnKeyPressed   = 1,
        OnKeyReleased  = 2,
    }

    public enum ColorMode : byte
    {
        KeepBeforeSetting   = 0,
        Custom              = 1,
        Random              = 2,
    }

    /// <summary>
    /// Pack = 1 gives a 3-byte layout with no padding before CycleTime.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct StepBrightness
    {
        public byte Brightness;
        public ushort CycleTime;
    }
};
