namespace ZensaLix.Hardwares.Z12RGB
{
    /// <summary>
    /// Zero starts the effect with the profile.
    /// </summary>
    public enum LedStartMode : byte
    {
        WithProfile = 0,    // Hardware          0x00 => Default
        OnKeyPressed = 1  // On key has assigned to trigger lighting pressed Version 4
    }
}
