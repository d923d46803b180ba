namespace ZensaLix.Hardwares.Z12RGB
{
    /// <summary>
    /// Macro transfer sizes.
    /// </summary>
    public enum MacroDataDefine : ushort
    {
        MacroReportLength = 0x408,   // Report data size of feature set command
        /// <summary>
        /// 967 data bytes plus a 50-byte name fit in 1032.
        /// </summary>
        MacroDataLength = 967,
        MacroNameLength = 50,
        SoftwareCount = 90,
        HardwareCount = 10,
        TotalCount = SoftwareCount + HardwareCount
    }
}
