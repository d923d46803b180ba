/*
 * Lists the command bytes for Z20RGB requests and replies. MainCommand picks which setting block a
 * request concerns, and SubCommand says whether it is written, read or read as its default.
 * ResponseCommand is the status byte for success, failure or work still in process.
 */
namespace ZensaLix.Hardwares.Z20RGB
{
    internal enum MainCommand : byte
    {
        TOF_Enable              = 0x03,
        TOF_DistanceSetting     = 0x04,
        TOF_ApproachingTime     = 0x05,
        TOF_ApproachingAction   = 0x06,
        TOF_LeavingTime         = 0x07,
        TOF_LeavingAction       = 0x08,
        TOF_ApproachingLedLightingEffect = 0x09,
        TOF_WelcomeTimeOfLedEffect = 0x0A,
        KeyFunction             = 0x0B,
        LED_LightingEffectMode  = 0x0C,
        LED_StaticOnParameters  = 0x0D,
        LED_BreathingParameters = 0x0E,
        LED_PulseParameters     = 0x0F,
        LED_SpiralRainbowParameters = 0x10,
        LED_RainbowWaveParameters   = 0x11,
        LED_TriggerParameters       = 0x12,
        LED_StarShiningParameters   = 0x13,
        LED_FadeInAndOutParameters  = 0x14,
        LED_ByRowParameters         = 0x15,
        LED_ExplosionParameters     = 0x16,
        LED_RainingParameters       = 0x17,
        LED_BarberLightParameters   = 0x18,
        LED_WaveLightBarParameters  = 0x19,
        LED_ThunderParameters       = 0x1A,
    }
    /// <summary>
    /// Unlike the other codes, this one is backed by ushort, so a field of this type marshals as
    /// two bytes.
    /// </summary>
    internal enum SubCommand : ushort
    {
        Write       = 0x00,
        Read        = 0x01,
        ReadDefault = 0x02,
    }
    public enum ResponseCommand : byte
    {
        Success     = 0xC0,
        Fail        = 0xC1,
        InProcess   = 0xC2,
    }
}
