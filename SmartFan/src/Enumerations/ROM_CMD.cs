/*
 * Codes written to the ROM_CMD register. Bit 7 marks an action as busy, and the low bits select
 * read, erase-and-write, erase or write.
 */
namespace SmartFan.Enumerations
{
    using System;

    [Flags]
    public enum ROM_CMD : byte
    {
        Read = 0b_0000_0000,
        EraseAndWrite = 0b_0000_0001,
        Erase = 0b_0000_0010,
        Write = 0b_0000_0011,
        Action_Busy = 0b_1000_0000,
        Function_Error = 0b_0111_1111,
        Read_Action = Action_Busy | Read,
        EraseAndWrite_Action = Action_Busy | EraseAndWrite,
        Erase_Action = Action_Busy | Erase,
        Write_Action = Action_Busy | Write
    }
}
