/*
 * Int constants for the Z10RGB. C_MAX_APCODE_SZ is 256 × 256 = 65536 and C_SZ_FW_BLK is 256 + 9 =
 * 265; cast header values before writing them as bytes.
 */
namespace ZensaLix.Hardwares.Z10RGB
{
    public enum Z10RGB
    {
        VENDOR_ID = 0x3842,
        PRODUCT_ID = 0x2611,
        Header1 = 0xEA,
        Header2 = 0x02,

        C_SZ_CODEFLASH_BLOCK = 256,
        C_MAX_APCODE_SZ = (256 * C_MAX_APCODE_BLOCKS),
        C_MAX_APCODE_BLOCKS = 256,
        C_SZ_FW_PREAMBLE = 8,
        C_POS_FWBLK_START = 9,
        C_SZ_FW_BLK =	C_SZ_CODEFLASH_BLOCK + 9
    }
}
