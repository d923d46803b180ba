/*
 * Plain value type tying a PropertyNameEnum to a register number and offset, plus a right-shift
 * count and a 32-bit AND mask for picking bits out of a value.
 */
using ELeetX.Core.Enums;

namespace Z790Lib.Structs
{
    public struct Timing
    {
        public PropertyNameEnum PropertyName;

        public byte Register;
        public ushort Offset;
        public byte ShiftRight;
        public uint AndMask;

        /// <summary>
        /// Copies all five arguments unchanged; default(Timing) leaves every field at zero.
        /// </summary>
        public Timing(PropertyNameEnum propertyName, byte register, ushort offset, byte shiftRight, uint andMask)
        {
            PropertyName = propertyName;
            Register = register;
            Offset = offset;
            ShiftRight = shiftRight;
            AndMask = andMask;
        }
    }
}
