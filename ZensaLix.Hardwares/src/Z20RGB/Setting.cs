/*
 * Defines Z20RGB setting codes and the packed blocks for time-of-flight settings. Each block has
 * Pack = 1 and ends in a reserved array. TOFEnable (1 + 127) and the ushort blocks (2 + 126) each
 * total 128 bytes.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace ZensaLix.Hardwares.Z20RGB
{
    #region Enum
    public enum TofMode : byte
    {
        On  = 0x01,
        Off = 0x00
    }
    public enum ProfileFunction : byte
    {
        Write = 0x00,
        Read  = 0x01,
    }
    public enum SynchronizeCommand : byte
    {
        Unsynchronized  = 0x00,
        Synchronize     = 0x01,
    }
    /// <summary>
    /// Lower codes mean faster reporting: 0x00 is 4000 Hz and 0x02 is 1000 Hz.
    /// </summary>
    public enum ReportRate : byte
    {
        _4000Hz = 0x00,
        _2000Hz = 0x01,
        _1000Hz = 0x02,
    }
    /// <summary>
    /// A one-byte true/false flag: 0x00 is false and 0x01 is true.
    /// </summary>
    public enum StatusOfUse : byte
    {
        False = 0x00,
        True = 0x01,
    }
    /// <summary>
    /// Selects six-key (0x00) or N-key (0x01) reporting.
    /// </summary>
    public enum SixKeyNKeyMode : byte
    {
        SixKey = 0x00,
        NKey = 0x01,
    }
    #endregion
    #region Internal Description
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct TOFEnable
    {
        public byte Enable;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 127)]
        public byte[] Reserved;
    }
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct TOFDistanceSetting
    {
        public UInt16 Distance;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 126)]
        public byte[] Reserved;
    }
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct TOFTime
    {
        /// <summary>
        /// Same layout as TOFDistanceSetting: one ushort, then 126 reserved bytes, for 128 in
        /// total.
        /// </summary>
        public UInt16 Time;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 126)]
        public byte[] Reserved;
    }
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct TOFApproachingAction
    {
        public ApproachingAction Action;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 126)]
        public byte[] Reserved;
    }
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct TOFLeavingAction
    {
        public LeavingAction Action;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 126)]
        public byte[] Reserved;
    }
    #endregion
}
