using System;

namespace Z490Lib.Hardware.MCU
{
    /// <summary>
    /// The lighting zones as the MCU numbers them: bit i is byte i of the mode block and offset i
    /// of the per-zone commands (0 the internal ARGB, 1 the external ARGB, 2 the external RGB
    /// channel); the SYNC zones are a board's zones together. NUL is no zone chosen yet, NONE a
    /// profile that keeps the chosen zone.
    /// </summary>
    [Flags]
    public enum LedZone : byte
    {
        NUL = 0x00,
        OB_ARGB = 0x01,
        EXT_ARGB = 0x02,
        EXT_RGB = 0x04,
        E499_SYNC = EXT_RGB | EXT_ARGB,
        E497_SYNC = EXT_RGB | EXT_ARGB | OB_ARGB,
        NONE = 0x80,
    }

    /// <summary>
    /// A zone's mode byte in the mode block. NOP leaves the zone as it is; read back it marks a
    /// controller that does not answer with a mode.
    /// </summary>
    public enum LEDLightEffectMode : byte
    {
        StaticOff = 0,
        StaticOn,
        Breathing,
        Rainbow,
        Pulse,
        RainbowWave,
        Wave,
        Star,
        ColorStack,
        LedMapping,
        NOP = 0xFF,
    }

    /// <summary>
    /// What the controller runs: its lighting application or its in-application programmer.
    /// </summary>
    public enum ProductID : byte
    {
        Unknown = 0,
        Z490 = 1,
        IAP = 2,
    }

    /// <summary>
    /// The result of a firmware update: success or the first step that failed.
    /// </summary>
    public enum StatusCode
    {
        STATUS_SUCCESS = 0,
        STATUS_INITIALIZE_FAILED,
        STATUS_READ_INFORMATION_FAILED,
        STATUS_ENABLE_WRITE_FAILED,
        STATUS_ENTER_IAP_MODE_FAILED,
        STATUS_ENTER_IAP_MODE_FAILED_STILL_IN_Z490,
        STATUS_ENTER_IAP_MODE_FAILED_INVALID_ID,
        STATUS_FILE_NOT_FOUND,
        STATUS_INVALID_FILE,
        STATUS_ERASE_SECTOR_FAILED,
        STATUS_SET_FLASH_ADDRESS_FAILED,
        STATUS_RESET_CHECKSUM_FAILED,
        STATUS_SET_FLASH_DATA_FAILED,
        STATUS_READ_CHECKSUM_FAILED,
        STATUS_CHECKSUM_ERROR,
        STATUS_FLASH_AP_COMPLETE_FAILED,
    }
}
