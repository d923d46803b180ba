/*
 * Main LED effect byte, running from 0 (Off) to 7 (Trigger) with no gaps.
 */
namespace ZensaLix.Hardwares.Z10RGB
{
    public enum LedMainLightingEffectMode : byte
    {
        Off = 0,
        StaticOn = 1,
        Breathing = 2,
        Pulse = 3,
        SpiralRainbow = 4,
        RainbowWave = 5,
        StarShining = 6,
        Trigger = 7
    }
}
