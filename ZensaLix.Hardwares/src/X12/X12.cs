/*
 * Holds X12 protocol constants: USB vendor and product IDs (with a separate product ID for IAP
 * mode), reply header bytes, firmware block sizes, and small byte enums for profile, macro and
 * response codes. X12 is int-based because the IDs and the 64 KiB size exceed a byte.
 */
namespace ZensaLix.Hardwares.X12
{
    public enum X12 : int
    {
        VENDOR_ID = 0x3842,
        PRODUCT_ID = 0x2422,
        PRODUCT_ID_IAP = 0x2421,

        // return packet from firmware
        Header1 = 0xEA,
        Header2 = 0x02,

        Header_GetValue = 0x01,
        Header_SetValue = 0x02,
        Header_GetDefValue = 0x03,

        C_SZ_CODEFLASH_BLOCK = 256,
        C_MAX_APCODE_SZ = 64 * 1024,
        /// <summary>
        /// 64 × 1024 / 256 = 256 blocks. C_POS_FWBLK_START is the 8-byte preamble + 1 = 9, and
        /// C_SZ_FW_BLK is 256 + 9 = 265.
        /// </summary>
        C_MAX_APCODE_BLOCKS = (C_MAX_APCODE_SZ / C_SZ_CODEFLASH_BLOCK),
        C_SZ_FW_PREAMBLE = 8,
        C_POS_FWBLK_START = (C_SZ_FW_PREAMBLE + 1),
        C_SZ_FW_BLK = (C_SZ_CODEFLASH_BLOCK + 9),
    }

    public enum X12Mode : byte
    {
        Disable = 0,
        Enable = 1,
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

    public enum ResponseCommand : byte
    {
        Success = 0xC0,
        Fail = 0xC1,
        InProcess = 0xC2,
    }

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
        /// The name and data lengths add up to 25 + 967 = 992, leaving 40 of the 1032 report bytes
        /// outside them.
        /// </summary>
        MacroReportLength = 1032,
        MacroNameLength = 25,
        MacroDataLength = 967,
    }

    public enum RunMethodOfMacro : byte
    {
        Looping_KeyRelease        = 0,
        OneShot_KeyRelease        = 1,
        MultiStage_KeyRelease     = 2,
        Repeat_KeyRelease         = 3,
        TwoPhase                  = 4,

        /// <summary>
        /// Each key-press value is the key-release value with 0x08 set, for example Repeat 3
        /// becomes 11.
        /// </summary>
        Looping_KeyPress          = 8,
        OneShot_KeyPress          = 9,
        MultiStage_KeyPress       = 10,
        Repeat_KeyPress           = 11,
        Hold                      = 12,

        Invalid                   = 0xFF
    }
};
