/*
 * Paged register access used by MySmartFan. It offers byte and 16-bit reads and writes addressed
 * by register number or by a field name of protocol type T, plus transfers of a whole page to or
 * from a struct.
 */
namespace SmartFan.Interfaces
{
    using System;
    using global::SmartFan.Enumerations;

    public interface IEC
    {
        bool IsInitialized { get; }
        Byte Read(ECPage page, Byte reg);
        Byte Read<T>(ECPage page, string reg);
        UInt16 ReadWord(ECPage page, Byte reg);
        void Write(ECPage page, Byte reg, Byte data);
        void Write<T>(ECPage page, string reg, Byte data);
        void WriteWord(ECPage page, Byte reg, UInt16 data);
        void GetProtocol<T>(ECPage page, ref T protocol);
        void SetProtocol<T>(ECPage page, T protocol);
    }
}
