/*
 * Wire-level constants for the X17: USB identifiers, feature report IDs, command and sub-command
 * bytes, LED, macro, DPI and calibration codes, plus one packed struct. Most enums are
 * byte-backed, so a member casts directly into a single report byte. The X17 enum is int-backed
 * and holds sizes up to 65536 alongside IDs, which a byte could not hold. Several enums give one
 * value more than one name, and casting such a value back to the enum yields one of those names
 * without saying which.
 */
using System.Runtime.InteropServices;

namespace ZensaLix.Hardwares.X17
{
    /// <summary>
    /// Pack = 1 keeps the marshalled struct at 3 bytes: CycleTime sits right after Brightness at
    /// offset 1, where default alignment would move it to offset 2 and make the struct 4 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct StepBrightness
    {
        public byte Brightness;
        public ushort CycleTime;
    }
    public enum LODCalibrationCommand : byte
    {
        Nop = 0x00,
        Start = 0x01,
        Stop = 0x02,
    }
    /// <summary>
    /// The gaps at 0x05 and 0x07 have no name, so casting those bytes gives an unnamed value that
    /// Enum.IsDefined rejects.
    /// </summary>
    public enum IdentifyCode : byte
    {
        RunningProfile = 0x00,
        RunningLedEffect = 0x01,
        SixOrNKey = 0x02,
        EKeyMode = 0x03,
        EKeyResetToDefault = 0x04,

        ReportKeyPosition = 0x06,

        RunningDPI = 0x08
    }

    public enum MacroCommand : byte
    {
        MacroStatus = 0x00,
        Macro = 0x01,
    }

    public enum ProfileCommand : byte
    {
        Profile = 0x00,
    }

    public enum FeatureReportId : byte
    {
        Information = 0x03,
        GeneralUsb = 0x04,
        FirmwareUpdate = 0x05,
        LedLightEffect = 0x07,
        ProfileUsb = 0x08,
        MacroUsb = 0x09,
    }

    public enum KeyActionAction
    {
        Start = 0x01,
        Save = 0x02,
        Delay = 0x03,
        Up = 0x04,
        Down = 0x05,
        Delete = 0x06,
        Edit = 0x07
    }

    /// <summary>
    /// States are plain numbers, not bits: MinimumLengthCompletedAndTimeout is 0x3, not
    /// MinimumLengthCompleted | Timeout (0x6).
    /// </summary>
    public enum SensorCalibrationState : byte
    {
        Idle = 0x0,
        InProgress = 0x1,
        MinimumLengthCompleted = 0x2,
        MinimumLengthCompletedAndTimeout = 0x3,
        Timeout = 0x4,
    }

    public enum FirmwareType : byte
    {
        AP_Firmware = 0xA0,
        IAP_Firmware = 0xB0
    }

    /// <summary>
    /// The codes do not grow with the rate. 1000 Hz is 0x00, lower rates count up to 0x03 for 125
    /// Hz, and the higher rates take 0x04 to 0x06 going from 8000 Hz down to 2000 Hz, so comparing
    /// enum values does not order the rates.
    /// </summary>
    public enum ReportRate : byte
    {
        _125Hz = 0x03,
        _250Hz = 0x02,
        _500Hz = 0x01,
        _1000Hz = 0x00,
        _8000Hz = 0x04,
        _4000Hz = 0x05,
        _2000Hz = 0x06,
    }

    /// <summary>
    /// Enable sets only the high bit (0x80), the same bit that SensorCalibrationStartMode.Start
    /// uses.
    /// </summary>
    public enum AngleSnapMode : byte
    {
        Enable = 0x80,
        Disable = 0x00
    }
    public enum LedLightEffectCommand : byte
    {
        Mode = 0x01,
        StaticOn = 0x02,
        Breathing = 0x03,
        Rainbow = 0x04,
        PulseHeadLeft = 0x06,
        PulseHeadRight = 0x07,
        PulseWheel = 0x08,
        PulseLogo = 0x09,
        Heartbeat = 0x0A,
        PulseLens = 0x0B,
        TriggerHeadLeft = 0x14,
        TriggerHeadRight = 0x15,
        TriggerWheel = 0x16,
        TriggerLogo = 0x17,
        BreathingExt = 0x19,
        PulseExt = 0x1B,
        TriggerExt = 0x1C,
        HeartbeatExt = 0x1D,
    }
    public enum LedMode : byte
    {
        Off = 0x00,
        StaticOn = 0x01,
        Breathing = 0x02,
        Rainbow = 0x03,
        Pulse = 0x04,
        Trigger = 0x05,
        Heartbeat = 0x06,
        GameLight = 0x07,

        AudioVisualizer = 0x0,

        ScreenSampler = 0x0
    }
    public enum LedStartMode : byte
    {
        WithProfile = 0x00,
        OnKeyPressed = 0x01,
    }
    public enum LedStopMode : byte
    {
        Never = 0x00,
        OnKeyPressed = 0x01,
        OnKeyReleased = 0x02,
    }
    /// <summary>
    /// Each nonzero value pairs a LedStartMode with a LedStopMode. Values 0x01 to 0x03 start with
    /// the profile and stop never, on press or on release; 0x04 to 0x06 do the same for start on
    /// key press; 0x00 leaves the current setting.
    /// </summary>
    public enum LedStartStopMode : byte
    {
        KeepBeforeSetting = 0x00,
        StartWithProfileAndNeverStop = 0x01,
        StartWithProfileAndStopOnKeyPressed = 0x02,
        StartWithProfileAndStopOnKeyReleased = 0x03,
        StartOnKeyPressedAndNverStop = 0x04,
        StartOnKeyPressedAndStopOnKeyPressed = 0x05,
        StartOnKeyPressedAndStopOnKeyReleased = 0x06,
    }

    /// <summary>
    /// HEAD is HEAD_LEFT | HEAD_RIGHT (0x01 | 0x02 = 0x03) and ALL sets all four zone bits (0x0F),
    /// so zones combine with bitwise OR and can be tested with HasFlag.
    /// </summary>
    [System.Flags]
    public enum LedZone : byte
    {
        NONE = 0x00,
        HEAD_LEFT = 0x01,
        HEAD_RIGHT = 0x02,
        HEAD = 0x03,
        WHEEL = 0x04,
        LOGO = 0x08,
        ALL = 0x0F
    }
    public enum PulseColorMode : byte
    {
        _1 = 0x01,
        _2 = 0x02,
        _3 = 0x03,
        _4 = 0x04,
        _5 = 0x05,
        _6 = 0x06,
        _7 = 0x07,
        Random = 0x00,
    }

    public enum MacroFunction : byte
    {
        Write = 0x00,
        Read = 0x01,
    }
    public enum X17Mode : byte
    {
        Disable = 0x00,
        Enable = 0x01
    }

    public enum MacroFileAction
    {
        New = 0x01,
        Import = 0x02,
        Copy = 0x03,
        Export = 0x04,
        Delete = 0x05,
        Edit = 0x06,
    }

    public enum SensorCalibrationStartMode : byte
    {
        Nop = 0x00,
        Start = 0x80
    }
    public enum SensorCalibrationStopMode : byte
    {
        Stop = 0x00,
    }
    public enum ResponseCommand : byte
    {
        Success = 0xC0,
        Fail = 0xC1,
        InProcess = 0xC2
    }
    public enum ColorMode : byte
    {
        KeepBeforeSetting = 0x00,
        Custom = 0x01,
        Random = 0x02,
    }

    public enum DPILEDMode : byte
    {
        Off = 0x00,
        On = 0x01,
    }

    /// <summary>
    /// default(DPILockMode) is LockXY, because LockXY is 0x00 and UnlockXY is 0x04.
    /// </summary>
    public enum DPILockMode : byte
    {
        UnlockXY = 0x04,
        LockXY = 0x00,
    }


    /// <summary>
    /// Each key-press variant is its key-release variant with bit 0x08 set: Looping goes from 0x00
    /// to 0x08 and Repeat from 0x03 to 0x0B. TwoPhase (0x04) and Hold (0x0C) have no counterpart,
    /// and Invalid is 0xFF.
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

    public enum GeneralUsbMainCommand : byte
    {
        ReadFirmwareVersion = 0x01,
        ResetMouse = 0x02,
        EraseApFirmware = 0x03,
        EnterIapMode = 0x04,
        LoadProfile = 0x06,
        KeyFunctionRam = 0x07,
        ReloadCurrentProfile = 0x08,
        ResetProfile = 0x09,
        ResetToFactoryDefault = 0x0B,

        AngleSnap = 0x0C,
        ARGBGotoStaticOffTime = 0x0D,
        DPI = 0x0E,
        ReportRate = 0x0F,
        LODCalibration = 0x10,
        LODFunction = 0x11,
        DPIKeyStage = 0x12,
        DPIKeyStageY = 0x13,
        DPIKeyStageX = 0x14,
        SensorCalibrationStart = 0x15,
        SensorCalibrationState = 0x16,
        SensorCalibrationStop = 0x17,
        SensorCalibrationValid = 0x18,

        SensorLiftCutFunction = 0x19,
        ReadConfiguration = 0x1B,
        ReadConfiguration22 = 0x22,
        Header_GetDelayValue = 0x25,
        SaveProfile = 0x28,
        LoadDefaultProfile = 0x29,
        FnKeyDisable = 0x30,
        KeyPositionInformationReport = 0x33,
    }

    /// <summary>
    /// Many names share a value: None, IAP, SetProfile, Write, PrimaryKeyAssignment, WriteDateTime
    /// and Disable are all 0x00. The byte alone therefore picks none of them, and ToString on such
    /// a value may print any of the aliases.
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
        Enable = 0x01
    }

    /// <summary>
    /// Members are int, so they need a cast such as (int)X17.VENDOR_ID or (byte)X17.Header1
    /// wherever a number is needed.
    /// </summary>
    public enum X17 : int
    {
        VENDOR_ID = 0x3842,
        PRODUCT_ID = 0x2417,
        PRODUCT_ID_IAP = 0x2401,
        PRODUCT_ID_LPC551 = 0x240D,
        PRODUCT_ID_IAP_LPC551 = 0x240C,
        Header1 = 0xEA,
        Header2 = 0x02,
        Header_GetValue = 0x01,
        Header_SetValue = 0x02,
        Header_GetDefValue = 0x03,

        C_SZ_CODEFLASH_BLOCK = 256,
        C_MAX_APCODE_SZ = 65536,
        /// <summary>
        /// 65536 / 256 gives 256 blocks.
        /// </summary>
        C_MAX_APCODE_BLOCKS = (C_MAX_APCODE_SZ / C_SZ_CODEFLASH_BLOCK),
        C_SZ_FW_PREAMBLE = 0x8,
        C_POS_FWBLK_START = (0x9),
        /// <summary>
        /// 256 plus C_POS_FWBLK_START (9) gives 265.
        /// </summary>
        C_SZ_FW_BLK = ((C_SZ_CODEFLASH_BLOCK) + (C_POS_FWBLK_START)),
    }

    public enum IC_Index : int
    {
        RKP_PrimarySecondary = 0,
        RKP_KeyPosition = 1,
        RKP_KeyStatus = 2,
    }

    /// <summary>
    /// Values repeat in pairs: PrimaryKey and Release are both 0, and SecondaryKey and Press are
    /// both 1. A value is therefore read against the IC_Index slot it belongs to.
    /// </summary>
    public enum IC_Data : int
    {
        RKP_PrimaryKey = 0,
        RKP_SecondaryKey = 1,

        RKP_Release = 0,
        RKP_Press = 1,
    }

    /// <summary>
    /// As enum members these lengths need a cast, such as (int)MacroDataDefine.MacroReportLength,
    /// before they can size a buffer.
    /// </summary>
    public enum MacroDataDefine : ushort
    {
        MacroReportLength = 1032,
        MacroDataLength = 967,
        MacroNameLength = 25
    }
}
