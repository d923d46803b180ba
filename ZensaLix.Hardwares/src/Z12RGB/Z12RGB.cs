namespace ZensaLix.Hardwares.Z12RGB
{
    /// <summary>
    /// Z12RGB constants. They differ from the Z10RGB only in the product ID. Header2 is 0x02 for
    /// this model; the UK model uses 0x04. The underlying type is int, so values need a cast
    /// before they go into a byte.
    /// </summary>
    public enum Z12RGB
    {
        VENDOR_ID = 0x3842,
        PRODUCT_ID = 0x2612,
        PRODUCT_ID_UK = 0x2622,
        PRODUCT_ID_IAP = 0x2606,
        Header1 = 0xEA,
        Header2 = 0x02,

        C_SZ_CODEFLASH_BLOCK = 256,
        /// <summary>
        /// This gives 256 times 256, which is 65536 bytes.
        /// </summary>
        C_MAX_APCODE_SZ = (256 * C_MAX_APCODE_BLOCKS),
        C_MAX_APCODE_BLOCKS = 256,
        C_SZ_FW_PREAMBLE = 8,
        C_POS_FWBLK_START = 9,
        /// <summary>
        /// One block is 256 data bytes plus 9, which is 265 bytes.
        /// </summary>
        C_SZ_FW_BLK = C_SZ_CODEFLASH_BLOCK + 9
    }
}
