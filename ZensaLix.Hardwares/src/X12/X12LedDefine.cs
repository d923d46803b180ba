/*
 * LED zone flags, pulse colour and start/stop mode codes for the X12, plus a packed brightness
 * step. System supplies Flags, and InteropServices supplies StructLayout.
 */
using System;
using System.Runtime.InteropServices;

namespace ZensaLix.Hardwares.X12
{
    [Flags]
    public enum LedZone : byte
    {
        NONE = 0,
        HEAD_LEFT = 1,
        HEAD_RIGHT = 2,
        /// <summary>
        /// HEAD is HEAD_LEFT | HEAD_RIGHT (1 | 2), and ALL sets all four zone bits.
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

    public enum LedStopMode : byte
    {
        Never = 0,
        OnKeyPressed = 1,
        OnKeyReleased = 2,
    }

    public enum LedStartStopMode : byte
    {
        KeepBeforeSetting = 0,
        StartWithProfileAndNeverStop = 1,
        StartWithProfileAndStopOnKeyPressed = 2,
        StartWithProfileAndStopOnKeyReleased = 3,
        StartOnKeyPressedAndNverStop = 4,
        StartOnKeyPressedAndStopOnKeyPressed = 5,
        StartOnKeyPressedAndStopOnKeyReleased = 6,
    }

    /// <summary>
    /// Pack = 1 keeps the struct at 3 bytes, with CycleTime directly after Brightness at offset 1;
    /// default alignment would pad it to 4.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct StepBrightness
    {
        public byte Brightness;
        public ushort CycleTime;
    }
};
