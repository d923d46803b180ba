/*
 * Setting codes for the X15: DPI LED on or off, XY lock, polling rate and light-effect commands.
 * Report-rate codes do not follow rate order: 1000 Hz is 0 and 8000 Hz is 4.
 */
namespace ZensaLix.Hardwares.X15
{
    public enum DPILEDMode : byte
    {
        On = 1,
        Off = 0,
    }

    public enum DPILockMode : byte
    {
        LockXY = 0,
        /// <summary>
        /// UnlockXY sets only bit 0x04; LockXY is 0.
        /// </summary>
        UnlockXY = 4,
    }

    public enum ReportRate : byte
    {
        _125Hz = 3,
        _250Hz = 2,
        _500Hz = 1,
        _1000Hz = 0,
        _2000Hz = 6,
        _4000Hz = 5,
        _8000Hz = 4,
    }

    /// <summary>
    /// Command numbers are not declared in value order: PulseLens 11 comes before Heartbeat 10.
    /// </summary>
    public enum LedLightEffectCommand : byte
    {
        Mode = 1,
        StaticOn = 2,
        Breathing = 3,
        Rainbow = 4,
        PulseHeadLeft = 6,
        PulseHeadRight = 7,
        PulseWheel = 8,
        PulseLogo = 9,
        PulseLens = 11,
        Heartbeat = 10,
        TriggerHeadLeft = 20,
        TriggerHeadRight = 21,
        TriggerWheel = 22,
        TriggerLogo = 23,
        BreathingExt = 25,
        PulseExt = 27,
        TriggerExt = 28,
        HeartbeatExt = 29,
    }
};
