/*
 * Trigger effect sub-mode byte, with values 0–2.
 */
namespace ZensaLix.Hardwares.Z10RGB
{
    public enum TriggerSubMode : byte
    {
        TypeLighting = 0x00,
        OneKey = 0x01,
        ThreeByThreeGrid = 0x02
    }
}
