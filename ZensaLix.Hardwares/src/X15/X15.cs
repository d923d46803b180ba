/*
 * Collects the X15 protocol constants: device IDs and firmware sizes in the int-based X15 enum,
 * feature report IDs, main and sub command bytes, and codes for firmware type, LED start/stop,
 * macros, angle snap, identify requests and key actions. Many sub-command and data enums reuse 0
 * and 1 under different names. Converting such a byte back to its enum therefore cannot tell which
 * name was meant, and equality checks against any of those names give the same result.
 */
namespace ZensaLix.Hardwares.X15
{
    public enum X15 : int
    {
        /// <summary>
        /// Same vendor ID as the X12 but its own product IDs, one for normal mode and one for IAP
        /// mode.
        /// </summary>
        VENDOR_ID  = 0x3842,
        PRODUCT_ID = 0x2415,
        PRODUCT_ID_IAP = 0x240B,

        // return packet from firmware
        Header1 = 0xEA,
        Header2 = 0x02,

        Header_GetValue = 0x01,
        Header_SetValue = 0x02,
        Header_GetDefValue = 0x03,

        C_SZ_CODEFLASH_BLOCK = 256,
        C_MAX_APCODE_SZ      = 64 * 1024,
        /// <summary>
        /// As for the X12: 65536 / 256 = 256 blocks, a 265-byte firmware block (256 + 9), and a
        /// block start position of 9 (8-byte preamble + 1).
        /// </summary>
        C_MAX_APCODE_BLOCKS  = (C_MAX_APCODE_SZ / C_SZ_CODEFLASH_BLOCK),
        C_SZ_FW_PREAMBLE     = 8,
        C_POS_FWBLK_START    = (C_SZ_FW_PREAMBLE + 1),
        C_SZ_FW_BLK          = (C_SZ_CODEFLASH_BLOCK + 9),
    }

    public enum X15Mode : byte
    {
        Disable = 0,
        Enable = 1,
    }

    /// <summary>
    /// Feature report IDs are 3, 4, 5, 7, 8 and 9; 1, 2 and 6 have no name.
    /// </summary>
    public enum FeatureReportId : byte
    {
        Information    = 3,
        GeneralUsb     = 4,
        FirmwareUpdate = 5,
        LedLightEffect = 7,
        ProfileUsb     = 8,
        MacroUsb       = 9,
    }

    /// <summary>
    /// Main command numbers are sparse: 5, 10, 26, 28–39, 42–47, 49 and 50 are not named, and
    /// casting those bytes gives an undefined member.
    /// </summary>
    public enum GeneralUsbMainCommand : byte
    {
        ReadFirmwareVersion      = 1,
        ResetMouse               = 2,
        EraseApFirmware          = 3,
        EnterIapMode             = 4,

        LoadProfile              = 6,
        KeyFunctionRam           = 7,
        ReloadCurrentProfile     = 8,
        ResetProfile             = 9,
        ResetToFactoryDefault    = 11,

        AngleSnap                 = 12,
        ARGBGotoStaticOffTime = 13,
        DPI                      = 14,
        ReportRate               = 15,

        LODCalibration           = 16,
        LODFunction              = 17,
        /// <summary>
        /// The three DPI key-stage commands are consecutive: 18, then Y at 19 and X at 20.
        /// </summary>
        DPIKeyStage              = 18,
        DPIKeyStageY             = 19,
        DPIKeyStageX             = 20,

        SensorCalibrationStart   = 21,
        SensorCalibrationState   = 22,
        SensorCalibrationStop    = 23,
        SensorCalibrationValid   = 24,
        SensorLiftCutFunction    = 25,

        ReadConfiguration        = 27,

        SaveProfile              = 40,
        LoadDefaultProfile       = 41,

        FnKeyDisable             = 48,

        KeyPositionInformationReport = 51,
    }

    /// <summary>
    /// Value 0 is shared by None, IAP, SetProfile, Write, PrimaryKeyAssignment, WriteDateTime and
    /// Disable, and value 1 by AP, GetProfile, Read, SecondaryKeyAssignment and Enable. ToString on
    /// 0 or 1 returns just one of those names.
    /// </summary>
    public enum GeneralUsbSubCommand : byte
    {
        None = 0,
        IAP = 0,
        AP  = 1,

        SetProfile = 0,
        GetProfile = 1,

        Write = 0,
        Read  = 1,

        PrimaryKeyAssignment = 0,
        SecondaryKeyAssignment = 1,

        WriteDateTime = 0,
        /// <summary>
        /// ClearDateTime at 0x10 is the only sub-command value above 1.
        /// </summary>
        ClearDateTime = 0x10,

        Disable = 0,
        Enable  = 1,
    }

    /// <summary>
    /// IC_Index and IC_Data use the default int type rather than byte, so storing them in a byte
    /// needs a cast.
    /// </summary>
    public enum IC_Index
    {
        RKP_PrimarySecondary = 0,
        RKP_KeyPosition      = 1,
        RKP_KeyStatus        = 2,
    }

    /// <summary>
    /// Both pairs use 0 and 1, so RKP_PrimaryKey equals RKP_Release and RKP_SecondaryKey equals
    /// RKP_Press.
    /// </summary>
    public enum IC_Data
    {
        RKP_PrimaryKey   = 0,
        RKP_SecondaryKey = 1,

        RKP_Release      = 0,
        RKP_Press        = 1,
    }

    /// <summary>
    /// AP and IAP firmware differ only in the high nibble, 0xA0 against 0xB0.
    /// </summary>
    public enum FirmwareType : byte
    {
        AP_Firmware = 0xA0,
        IAP_Firmware = 0xB0,
    }

    /// <summary>
    /// Values 1–6 equal 1 + 3 × start + stop, using LedStartMode and LedStopMode from
    /// X15LedDefine.cs, with 0 meaning keep the current setting. For example, start OnKeyPressed
    /// (1) with stop OnKeyReleased (2) gives 1 + 3 + 2 = 6.
    /// </summary>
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

    public enum ProfileCommand : byte
    {
        Profile = 0,
    }

    public enum MacroCommand : byte
    {
        MacroStatus = 0,
        Macro = 1,
    }

    /// <summary>
    /// Replies are coded 0xC0–0xC2: success, failure and still in progress.
    /// </summary>
    public enum ResponseCommand : byte
    {
        Success = 0xC0,
        Fail = 0xC1,
        InProcess = 0xC2,
    }

    /// <summary>
    /// MacroFileAction is int-based and starts at 1, so a default-initialised variable holds 0,
    /// which has no name.
    /// </summary>
    public enum MacroFileAction
    {
        New = 1,
        Import = 2,
        Copy = 3,
        Export = 4,
        Delete = 5,
        Edit = 6,
    }

    public enum MacroFunction : byte
    {
        Write = 0,
        Read = 1,
    }

    public enum MacroDataDefine : ushort
    {
        /// <summary>
        /// Name and data take 25 + 967 = 992 of the 1032 report bytes, leaving 40 outside these two
        /// lengths.
        /// </summary>
        MacroReportLength = 1032,
        MacroNameLength = 25,
        MacroDataLength   = 967,
    }

    /// <summary>
    /// Enable sets only bit 0x80; Disable is 0.
    /// </summary>
    public enum AngleSnapMode : byte
    {
        Enable = 0x80,
        Disable = 0,
    }

    /// <summary>
    /// Key-press values are the key-release values with 0x08 added, for example Looping 0 becomes 8
    /// and Repeat 3 becomes 11. Values 5–7 are unnamed, and Invalid is 0xFF.
    /// </summary>
    public enum RunMethodOfMacro : byte
    {
        Looping_KeyRelease        = 0,
        OneShot_KeyRelease        = 1,
        MultiStage_KeyRelease     = 2,
        Repeat_KeyRelease         = 3,
        TwoPhase                  = 4,

        Looping_KeyPress          = 8,
        OneShot_KeyPress          = 9,
        MultiStage_KeyPress       = 10,
        Repeat_KeyPress           = 11,
        Hold                      = 12,

        Invalid                   = 0xFF
    }

    // dialog (send)
    public enum IdentifyCode : byte
    {
        /// <summary>
        /// The identify codes skip 5 and 7; RunningDPI is 8.
        /// </summary>
        RunningProfile = 0,
        RunningLedEffect = 1,
        SixOrNKey = 2,
        EKeyMode = 3,
        EKeyResetToDefault = 4,
        ReportKeyPosition = 6,
        RunningDPI = 8,
    }

    /// <summary>
    /// Int-based codes 1–7; 0 is unnamed, so a default KeyActionAction holds an undefined value.
    /// </summary>
    public enum KeyActionAction
    {
        Start    = 1,
        Save     = 2,
        Delay    = 3,
        Up       = 4,
        Down     = 5,
        Delete   = 6,
        Edit     = 7,
    }
};
