using ELeetX.Core.Enums;
using ELeetX.Core.Interfaces;
using ELeetX.Core.Structs;
using Z590Lib.Hardware.SMBUS;

namespace Z790Lib.Hardware.BCLK
{
    /// <summary>
    /// The PEG/DMI reference clock in hundredths of MHz, in word register 0x02 of the clock
    /// generator that holds the BCLK (0xD2); 95.00 to 110.00 MHz (chosen values, see README).
    /// </summary>
    public class PegDmiClock : IControlProperty<int>
    {
        private const byte Address = 0xD2;
        private const byte PegDmiRegister = 0x02;

        public PropertyNameEnum PropertyName => PropertyNameEnum.PEGvsDMI;

        public Range Range { get; } = new Range(9500, 11000, 1, 10000);

        /// <summary>
        /// 0 when the clock generator does not answer.
        /// </summary>
        public int GetValue()
        {
            ushort value = 0;
            if (SMBUS.Instance.ReadWord(Address, PegDmiRegister, ref value))
                return value;
            return 0;
        }

        /// <summary>
        /// Values outside Range are refused.
        /// </summary>
        public bool SetValue(int value)
        {
            if (value < Range.Min || value > Range.Max)
                return false;
            return SMBUS.Instance.WriteWord(Address, PegDmiRegister, (ushort)value);
        }
    }
}
