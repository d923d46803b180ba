/*
 * Z12RGB protocol enums and the packed structs built from them. The enums supply byte values for
 * report IDs, main and sub commands, macros and LED effects. The structs use Sequential layout
 * with Pack = 1, so when marshalled their fields sit in declaration order with no padding. Several
 * enums repeat values, so a received byte cannot be decoded back to one name.
 */
using System;
using System.Runtime.InteropServices;

namespace ZensaLix.Hardwares.Z12RGB
{
    #region Enum
    public enum FeatureReportId : byte
    {
        Information = 0x03,
        GeneralUsb = 0x04,
        FirmwareUpdate = 0x05,
        LedColorSetting = 0x06,
        LedPreset = 0x07,       // v3
        /// <summary>
        /// Shares 0x07 with LedPreset, just as LedTest shares 0x04 with GeneralUsb; casting a
        /// report byte back gives a single name for both.
        /// </summary>
        ProfileInRAM = 0x07,    // v4
        ProfileUsb = 0x08,
        MacroUsb = 0x09,
        MacroNameUsb = 0x0A,    // v3                
        LedTest = 0x04,
        SWCustomizeData = 0x0F, // v4
    }

    public enum GeneralUsbMainCommand : byte
    {
        ReadFirmwareVersion = 0x01,
        ResetKeyboard = 0x02,
        EraseApFirmware = 0x03,
        EnterIapMode = 0x04,
        Profile = 0x06,  // v3
        KeyFunctionRam = 0x07,
        ResetProfile = 0x09,
        EKeyMode = 0x0B,  // v3
        GameModeDisableKeysRam = 0x0C,  // v3
        SaveProfile = 0x12,  // v4
        ReadConfiguration = 0x22,  // v4
        KeyboardUSUKKey = 0x26,  // v4
        GameModeDisableKeysFNWINstatus = 0x27,  // v4
        FnKeyDisable = 0x30,
        ResetToFactoryDefault = 0x31,
        KeyPositionInformationReport = 0x33,
        ExternalFlashStatus = 0x34,
    }
    public enum KeyActionAction
    {
        Start = 0x01,
        Save = 0x02,
        Delay = 0x03,
        Up = 0x04,
        Down = 0x05,
        Delete = 0x06,
        Edit = 0x07,
    }
    /// <summary>
    /// Names overlap by value: 0x00 is None, IAP, SetProfile, Write, PrimaryKeyAssignment,
    /// WriteDateTime and Disable at once.
    /// </summary>
    public enum GeneralUsbSubCommand : byte
    {
        None = 0x00,

        IAP = 0x00,
        AP = 0x01,

        SetProfile = 0x00,
        GetProfile = 0x01,

        Write = 0x00,
        Read = 0x01,

        PrimaryKeyAssignment = 0x00,
        SecondaryKeyAssignment = 0x01,

        WriteDateTime = 0x00,
        ClearDateTime = 0x10,

        Disable = 0x00,
        Enable = 0x01,
    }

    public enum ProfileFunction : byte
    {
        Write = 0x00,
        Read = 0x01
    }
    /// <summary>
    /// Press variants are release variants plus 0x08; for example, OneShot_KeyRelease 0x01 becomes
    /// OneShot_KeyPress 0x09.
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
        MultiStage_KeyPress = 0x0A,
        Repeat_KeyPress = 0x0B,
        Hold = 0x0C,

        Invalid = 0xFF
    }
    public enum MacroFunction : byte
    {
        Write = 0x00,
        Read = 0x01
    }
    public enum MacroFileAction
    {
        New = 0x01,
        Import,
        Copy,
        Export,
        Delete,
        Edit,
    }
    public enum FNWINStatus : byte
    {
        WindowsL = 0x00,
        FNL = 0x01
    }
    #region Led Color Setting
    public enum SynchronizeCommand : byte
    {
        Unsynchronized = 0,
        Synchronize = 1
    }

    public enum ColorSettingCommand : byte
    {
        Leave = 0x00,
        Enter = 0x01
    }
    #endregion
    #region LED Mode - LED effect related definition
    /// <summary>
    /// Unlike the Z10RGB table this one has no 4, so values jump from Pulse (3) to RainbowWave (5).
    /// </summary>
    public enum LedMainLightingEffectMode : byte
    {
        Off = 0,
        StaticOn = 1,
        Breathing = 2,
        Pulse = 3,
        RainbowWave = 5,
        StarShining = 6,
        Trigger = 7
    }
    #endregion
    public enum EKeyMode : byte
    {
        PCMode = 0x00,
        GameMode = 0x01
    }

    public enum IdentifyCode : byte
    {
        RunningProfile,
        RunningLedEffect,
        SixOrNKey,
        EKeyMode,
        EKeyResetToDefault,
        ReportKeyPosition = 0x06,
    }

    // IC(Information Communications)
    public enum IC_Data
    {
        /// <summary>
        /// Casting through int gives 0 and 1, the same numbers as RKP_Release and RKP_Press.
        /// </summary>
        RKP_PrimaryKey = (int)GeneralUsbSubCommand.PrimaryKeyAssignment,
        RKP_SecondaryKey = (int)GeneralUsbSubCommand.SecondaryKeyAssignment,
        RKP_Release = 0,
        RKP_Press = 1,
    }

    // IC(Information Communications)
    public enum IC_Index
    {
        RKP_PrimarySecondary = 0,
        RKP_KeyPosition = 1,
        RKP_KeyStatus = 2,
    }
    #endregion enum

    #region Struct
    /// <summary>
    /// Key-function layout: a GeneralUsbSubCommand byte choosing primary or secondary, a
    /// LedKeyPosition byte, the key definition, then 122 reserved bytes, packed with no padding.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct KeyFunctionReport
    {
        public GeneralUsbSubCommand PrimarySecondary;
        public Defines.LedKeyPosition KeyPosition;
        public Defines.KeyDefine KeyDefine;
        /// <summary>
        /// SizeConst makes Reserved take 122 inline bytes; a shorter managed array makes
        /// marshalling fail.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 122)]
        public byte[] Reserved;
    }

    /// <summary>
    /// Four bytes in order, a function code and three parameters; with Pack = 1, Marshal.SizeOf is
    /// exactly 4.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct KeyParameter
    {
        public byte KeyParameterFunction;
        public byte KeyParameter1;
        public byte KeyParameter2;
        public byte KeyParameter3;
    }

    #region LED Mode - LED effect related definition

    /// <summary>
    /// Breathing effect block laid out in order: zone, start, stop and random fields, 12 reserved
    /// bytes, a 16-bit cycle time, two group colors, then 100 reserved bytes.
    /// </summary>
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
        /// Pack = 1 puts CycleTime directly after Reserved with no alignment padding.
        /// </summary>
        public ushort CycleTime;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public HoldPercentageARGB[] GroupColor;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
        public byte[] Reserved1;
    }

    /// <summary>
    /// Pulse effect block with the same header and 12 reserved bytes as breathing. Then come the
    /// cycle time, group count per cycle, on and off hold percentages, a background color, eight
    /// group colors and 71 reserved bytes.
    /// </summary>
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
        public byte DisplayGroupNumberOfCycle;
        public byte OnHoldPercentage;
        public byte OffHoldPercentage;

        public ARGB Background;
        /// <summary>
        /// Eight ARGB entries are laid out inline right after Background.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public ARGB[] GroupColor;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 71)]
        public byte[] Reserved1;
    }
    #endregion
    #endregion Struct
}
