namespace ZensaLix.Hardwares.Z10RGB
{
    /// <summary>
    /// RunningProfile is 0 and the next four count up to 4; 5 is skipped before ReportKeyPosition
    /// at 6.
    /// </summary>
    public enum IdentifyCode: byte
    {
        RunningProfile,
        RunningLedEffect,
        SixOrNKey,
        EKeyMode,
        EKeyResetToDefault,
        ReportKeyPosition = 0x06,
    }
}
