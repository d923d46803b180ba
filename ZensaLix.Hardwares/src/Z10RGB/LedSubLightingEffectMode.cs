/*
 * Sub-mode byte whose names overlap. The value 0 is None, every static, breathing and pulse name,
 * Clockwise and Up, so compare numbers, not names.
 */
namespace ZensaLix.Hardwares.Z10RGB
{
    public enum LedSubLightingEffectMode : byte
    {
        None = 0,
        StaticOff = 0,
        StaticOn = 0,
        Breathing = 0,
        Pulse = 0,

        // Rainbow Wave
        Clockwise = 0,
        CounterClockwise = 1,

        // Star Shining
        Up = 0,
        Down = 1,
        Right = 2,
        Left = 3,
    }
}
