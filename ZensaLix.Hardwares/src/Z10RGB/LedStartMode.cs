/*
 * Start mode byte: 0 starts with the profile, 1 starts on key press.
 */
namespace ZensaLix.Hardwares.Z10RGB
{
    public enum LedStartMode : byte
    {
        WithProfile = 0,
        OnKeyPressed = 1
    }
}
