/*
 * Macro file action codes New through Edit, counting implicitly from 1 to 6.
 */
namespace ZensaLix.Hardwares.Z10RGB
{
    public enum MacroFileAction
    {
        New = 0x01,
        Import,
        Copy,
        Export,
        Delete,
        Edit,
    }
}
