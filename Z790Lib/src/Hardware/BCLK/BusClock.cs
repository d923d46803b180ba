using ELeetX.Core.Enums;
using ELeetX.Core.Interfaces;
using ELeetX.Core.Structs;
using Z590Lib.Hardware.BCLK;

namespace Z790Lib.Hardware.BCLK
{
    /// <summary>
    /// The CPU's base clock in hundredths of MHz (10000 = 100.00 MHz), on the Intel boards'
    /// SMBus clock generator.
    /// </summary>
    public class BusClock : IControlProperty<int>
    {
        private readonly IBclkCtrl _bclk = new Z490Bclk();

        public PropertyNameEnum PropertyName => PropertyNameEnum.BCLK;

        public Range Range => new Range(_bclk.BclkMin, _bclk.BclkMax, 1, 10000);

        public int GetValue() => _bclk.GetBclk();

        public bool SetValue(int value) => _bclk.SetBclk(value);
    }
}
