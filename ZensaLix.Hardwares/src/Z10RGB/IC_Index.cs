/*
 * Indexes 0–2 for the primary/secondary, key position and key status fields.
 */
namespace ZensaLix.Hardwares.Z10RGB
{
    // IC (Information Communications)
    public enum IC_Index
    {
        RKP_PrimarySecondary = 0,
        RKP_KeyPosition = 1,
        RKP_KeyStatus = 2,
    }
}
