/*
 * Macro length constants; MacroReportLength, 0x408, equals 1032 in decimal.
 */
namespace ZensaLix.Hardwares.Z10RGB
{
    public enum MacroDataDefine : ushort
    {
        MacroReportLength = 0x408,
        MacroDataLength = 967,
        MacroNameLength = 50
    }
}
