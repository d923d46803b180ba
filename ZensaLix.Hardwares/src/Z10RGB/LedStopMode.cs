/*
 * Stop mode byte: 0 never stops, while 1 and 2 stop on key press or on release.
 */
namespace ZensaLix.Hardwares.Z10RGB
{
    public enum LedStopMode : byte
    {
        Never = 0,
        OnKeyPressed = 1,
        OnKeyReleased = 2
    }
}
