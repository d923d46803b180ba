/*
 * Three one-byte register codes, named Reg, Page and Data.
 */
namespace SmartFan.Enumerations
{
    public enum ECReg : byte
    {
        Reg = 0x10,
        Page = 0x11,
        Data = 0x12,
    }
}
