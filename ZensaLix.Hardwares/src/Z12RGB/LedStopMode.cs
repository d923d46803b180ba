namespace ZensaLix.Hardwares.Z12RGB
{
    /// <summary>
    /// Zero means the effect never stops.
    /// </summary>
    public enum LedStopMode : byte
    {
        Never = 0,                      // Hardware           0x00 => Default
        OnKeyPressed = 1,               // On key has assigned to trigger lighting pressed  Version 4
        /// <summary>
        /// OnKeyReleased is the only release-based option.
        /// </summary>
        OnKeyReleased = 2  // On key has assigned to trigger lighting release ( only for 0x17 )  Version 4
    }
}
