using MyNetLibrary;

namespace Z590Lib.Hardware.BCLK
{
    /// <summary>
    /// The external clock generator of the Intel boards, on SMBus at 0xD2: word register 0x00 holds
    /// the BCLK in hundredths of MHz (chosen values, see README). The limits come from the SMBIOS
    /// BCLK entry, else 90.00 to 150.00 MHz.
    /// </summary>
    public class Z490Bclk : IBclkCtrl
    {
        private const byte Address = 0xD2;
        private const byte BclkRegister = 0x00;

        private SMBIOS _smbios;
        private int _bclkMin = 9000;
        private int _bclkMax = 15000;

        private void initialBclkInfo()
        {
            _smbios = SMBIOS.Instance;
            var key = SMBIOS.SystemInfoMode.BCLK;
            if (_smbios.SystemInfos.ContainsKey(key))
            {
                var si = _smbios.SystemInfos[key];
                _bclkMin = si.Min;
                _bclkMax = si.Max;
            }
        }

        public int BclkMin
        {
            get
            {
                if (_smbios == null) initialBclkInfo();
                return _bclkMin;
            }
        }

        public int BclkMax
        {
            get
            {
                if (_smbios == null) initialBclkInfo();
                return _bclkMax;
            }
        }

        /// <summary>
        /// 0 when the clock generator does not answer.
        /// </summary>
        public int GetBclk()
        {
            ushort value = 0;
            if (SMBUS.SMBUS.Instance.ReadWord(Address, BclkRegister, ref value))
                return value;
            return 0;
        }

        /// <summary>
        /// Values outside BclkMin..BclkMax are refused.
        /// </summary>
        public bool SetBclk(int setBclk)
        {
            if (setBclk < BclkMin || setBclk > BclkMax)
                return false;
            return SMBUS.SMBUS.Instance.WriteWord(Address, BclkRegister, (ushort)setBclk);
        }
    }
}
