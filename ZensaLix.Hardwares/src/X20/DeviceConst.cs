/*
 * Wire-level constants for the X20 and its dongle: USB IDs, identify and command codes, status
 * bytes, and lighting, macro, sensor and button-mapping values. Many names match enums in the X17
 * namespace but carry different numbers, such as IdentifyCode.RunningDPI (0x01 here, 0x08 there)
 * and ColorMode.Custom (0x00 here, 0x01 there), so the namespace chosen decides which byte is
 * used. Command IDs repeat across groups, so an ID byte alone does not identify a command.
 */
namespace ZensaLix.Hardwares.X20
{
    /// <summary>
    /// Shares VENDOR_ID 0x3842 with the X17. The mouse and the dongle differ only in product ID.
    /// </summary>
    public enum X20 : int
    {
        VENDOR_ID = 0x3842,
        PRODUCT_ID = 0x2420,
        PRODUCT_ID_DONGLE = 0x2402,
    }
    public enum IdentifyCode : byte
    {
        RunningDPI = 0x01,
        RunningProfile = 0x02,
        NTFButton = 0x03,
        LODCalibration = 0x04,
        ConnectWireless = 0x06,
        WirelessModeCharger = 0x07,
    }
    public enum CalibrationMode : byte
    {
        Stop = 0x00,
        Start = 0x01,
    }

    public enum ColorMode : byte
    {
        Custom = 0x00,
        Random = 0x01,
    }

    public enum Bool : byte
    {
        Disable = 0x00,
        Enable = 0x01
    }

    public enum ChargingStatus : byte
    {
        NotInCharging = 0x00,
        DeviceWasInCharging = 0x01,
    }

    /// <summary>
    /// Each rate is a single bit, and the code halves as the rate doubles: 125 Hz is 0x08 and 1000
    /// Hz is 0x01, while Unknown (0x00) has no bit.
    /// </summary>
    public enum ReportRate : byte
    {
        Unknown = 0x00,
        _125Hz = 0x08,
        _250Hz = 0x04,
        _500Hz = 0x02,
        _1000Hz = 0x01,
    }

    /// <summary>
    /// default(ConnectMode) is Wired, not Unknown, because Wired is 0x00.
    /// </summary>
    public enum ConnectMode : byte
    {
        Unknown = 0xFF,
        Wired = 0x00,
        Wireless = 0x01,
        Bluetooth = 0x02,
    }
    public enum DeviceMode : byte
    {
        NormalMode = 0x00,
        TestMode = 0xA0,
        DFUMode = 0xB0
    }
    public enum CommandStatus : byte
    {
        CommandBusy = 0xA0,
        CommandSuccessful = 0xA1,
        CommandFailure = 0xA2,
        UnsupportedCommand = 0xA3
    }
    public enum CommandType : byte
    {
        DeviceInfoType = 0x00,
        SensorInfoType = 0x01,
        LightingInfoType = 0x02,
        ButtonInfoType = 0x03,
        MacroInfoType = 0x04
    }
    public enum CommandDeviceID : byte
    {
        wired = 0x00,
        Wireless = 0x02,
    }

    /// <summary>
    /// Where both a Set and a Get exist, Get is Set with bit 0x80 added (DeviceSerialNumberSet
    /// 0x02, Get 0x82). Numbering restarts in each group, so DeviceModeSet, DevicePollingInfoSet,
    /// DeviceLightingEffectSet and ButtonMappingSet are all 0x00, and a byte cast back to CommandID
    /// may print any of its aliases.
    /// </summary>
    public enum CommandID : byte
    {
        DeviceModeSet = 0x00,
        DeviceModeGet = 0x80,

        FirmwareVersionGet = 0x81,
        DeviceSerialNumberSet = 0x02,
        DeviceSerialNumberGet = 0x82,
        DeviceBatteryInfoSet = 0x03,
        DeviceBatteryInfoGet = 0x83,
        DeviceBatteryCriticalInfoSet = 0x04,
        DeviceBatteryCriticalInfoGet = 0x84,

        DeviceProfileInfoSet = 0x05,
        DeviceProfileInfoGet = 0x85,
        DeviceProfileMaxSet = 0x06,
        DeviceProfileMaxGet = 0x86,

        DeviceSleepTimeSet = 0x07,
        DeviceSleepTimeGet = 0x87,
        DeviceDebounceTimeSet = 0x08,
        DeviceDebounceTimeGet = 0x88,
        DeviceLightingEffectParameters = 0x81,

        DeviceConnectionStatus = 0x89,

        DevicePollingInfoSet = 0x00,
        DevicePollingInfoGet = 0x80,

        DeviceDPIStagesInfoSet = 0x01,
        DeviceDPIStagesInfoGet = 0x81,

        DeviceDPIActiveStageInfoSet = 0x02,
        DeviceDPIActiveStageInfoGet = 0x82,

        DeviceDPIInfoSet = 0x03,
        DeviceDPIInfoGet = 0x83,

        SensorAdvanceInfoSet = 0x04,
        SensorAdvanceInfoGet = 0x84,
        SensorwakeupENSet = 0x09,
        SensorwakeupENGet = 0x89,
        CalibrationInfoSet = 0x05,
        CalibrationInfoGet = 0x85,
        CalibrationDataSet = 0x06,
        CalibrationDataGet = 0x86,
        CalibrationEnableSet = 0x07,
        CalibrationEnableGet = 0x87,
        LODSensorData = 0x88,

        DeviceLightingEffectSet = 0x00,
        DeviceLightingEffectGet = 0x80,

        DeviceLightingEffectParametersSet = 0x01,
        DeviceLightingEffectParametersGet = 0x81,

        DeviceLightingBrightnessSet = 0x02,
        DeviceLightingBrightnessGet = 0x82,

        DeviceLightingAnimationFrameSet = 0x03,
        DeviceLightingAnimationFrameGet = 0x83,

        ButtonMappingSet = 0x00,
        ButtonMappingGet = 0x80,

        MacrosSpaceInfoGet = 0x80,
        CreateMacroSet = 0x01,
        CreateMacroGet = 0x81,
        DeleteMacroSet = 0x02,

        MacroDataSet = 0x03,
        MacroDataGet = 0x83,
    }

    /// <summary>
    /// Values match CommandStatus member for member, so a status byte casts to either enum with the
    /// same meaning by name.
    /// </summary>
    public enum ResponseCommand : byte
    {
        CommandBusy = 0xA0,
        CommandSuccessful = 0xA1,
        CommandFailure = 0xA2,
        UnsupportedCommand = 0xA3
    }
    public enum ProfileCommand : byte
    {
        Profile = 0x00,
    }
    public enum MacroFunction : byte
    {
        Write = 0x00,
        Read = 0x01,
    }
    public enum MacroCommand : byte
    {
        MacroStatus = 0x00,
        Macro = 0x01,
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
    /// Heartbeat (0x05) and Trigger (0x06) are in the opposite order from the X17 LedMode, where
    /// Trigger is 0x05.
    /// </summary>
    public enum LedMode : byte
    {
        Off = 0x00,
        StaticOn = 0x01,
        Breathing = 0x02,
        Rainbow = 0x03,
        Pulse = 0x04,
        Heartbeat = 0x05,
        Trigger = 0x06,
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

    /// <summary>
    /// The bits combine: IndependentXY | AngleSnap is 0x03, and None means neither is set.
    /// </summary>
    [System.Flags]
    public enum SensorMode : byte
    {
        None = 0x00,
        IndependentXY = 0x01,
        AngleSnap = 0x02,
    }
    /// <summary>
    /// Tail is 0x00 and so carries no bit. ALL (0x03) is Scroll | Logo, and HasFlag(Tail) is true
    /// for every value.
    /// </summary>
    [System.Flags]
    public enum LedZone : byte
    {
        Scroll = 0x01,
        Tail = 0x00,
        Logo = 0x02,
        ALL = 0x03
    }

    /// <summary>
    /// Each MAKE code is followed by its BREAK code one higher, as in KEY_MAKE 0x02 and KEY_BREAK
    /// 0x03, or MDF_MAKE 0x09 and MDF_BREAK 0x0A.
    /// </summary>
    public enum MacroEventType : byte
    {
        BUTTON = 0x01,
        KEY_MAKE = 0x02,
        KEY_BREAK = 0x03,
        POWER_MAKE = 0x04,
        POWER_BREAK = 0x05,
        CS_MAKE = 0x06,
        CS_BREAK = 0x07,
        Movement = 0x08,
        MDF_MAKE = 0x09,
        MDF_BREAK = 0x0A,
        SCROLL_WHEEL = 0x10,
        DELAY_1 = 0x20,
        DELAY_2 = 0x21
    }
    /// <summary>
    /// Information, GeneralUsb and LedTest all equal 0x04, so each of them yields the same report
    /// ID byte.
    /// </summary>
    public enum FeatureReportId : byte
    {
        Information = 0x04,
        GeneralUsb = 0x04,
        LedTest = 0x04,
        FirmwareUpdate = 0x05,
        LedColorSetting = 0x06,
        LedPreset = 0x07,
        ProfileUsb = 0x08,
        MacroUsb = 0x09,
    }

    public enum SensorCalibrationState : byte
    {
        Idle = 0x0,
        InProgress = 0x1,
        MinimumLengthCompleted = 0x2,
        MinimumLengthCompletedAndTimeout = 0x3,
        Timeout = 0x4,
    }
    public enum GeneralUsbSubCommand : byte
    {
        PrimaryKeyAssignment = 0x00,
        SecondaryKeyAssignment = 0x01,
    }

    public enum LOD : byte
    {
        LOD0 = 0x00,
        LOD1 = 0x01,
    }

    /// <summary>
    /// Same bit layout as the X17 Modifier, but without None and without [Flags], so a combined
    /// value such as LCTRL | LSHIFT (0x03) prints as a number.
    /// </summary>
    public enum MDFKEY : byte
    {
        RWIN = 0x80,
        RALT = 0x40,
        RSHIFT = 0x20,
        RCTRL = 0x10,
        LWIN = 0x08,
        LALT = 0x04,
        LSHIFT = 0x02,
        LCTRL = 0x01,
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
    /// <summary>
    /// Values match the X17 RunMethodOfMacro, including bit 0x08 marking the key-press variants.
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
    /// <summary>
    /// Start and stop parts combine by OR: StartOnKeypress (0x80) with StopOnKeypress (0x01) gives
    /// StartStoppress 0x81, and with StopOnkeyrelease (0x02) gives StartStoprelease 0x82.
    /// StartWithProfile and Stopnever are both 0x00.
    /// </summary>
    public enum TrigType : byte
    {
        StartWithProfile = 0x00,
        StartOnKeypress = 0x80,
        Stopnever = 0x00,
        StopOnKeypress = 0x01,
        StopOnkeyrelease = 0x02,
        StartStoppress = 0x81,
        StartStoprelease = 0x82
    }
    /// <summary>
    /// Each member is a single bit, so several buttons fit in one byte. D1 leaves 0x02 and the bits
    /// above 0x10 unused, while D2 uses all eight bits. Without [Flags], combined values print as
    /// numbers.
    /// </summary>
    public enum NTFButtonMappingTableD1 : byte
    {
        LeftTL = 0x01,
        Sniper = 0x04,
        ScrollUp = 0x08,
        ScrollDown = 0x10
    }

    public enum NTFButtonMappingTableD2 : byte
    {
        LeftButtom = 0x01,
        RightButtom = 0x02,
        MidButton = 0x04,
        Backward = 0x08,
        Forward = 0x10,
        Profile = 0x20,
        DPI = 0x40,
        RightTL = 0x80
    }
    public enum MacroDataDefine : ushort
    {
        MacroReportLength = 1032,
        MacroDataLength = 967,
        MacroNameLength = 25
    }
}
