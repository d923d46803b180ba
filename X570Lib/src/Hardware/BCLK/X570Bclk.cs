/*
 * Reads and sets a bus clock value through Ring0 physical-memory access, in hundredths (10000
 * means an integer part of 100). BclkMin and BclkMax load limits from the SMBIOS singleton on
 * first access. GetBclk decodes the word at 0xFED80E10 and caches the result in _bclk, which BCLK
 * returns. SetBclk rounds the request to the 6.25 step and compares it with a fresh GetBclk. It
 * then writes a mode bit, the encoded value and a trigger, in that order.
 */
using MyNetLibrary;
using MyNetLibrary.WinRing0;
using System;

namespace X570Lib.Hardware.BCLK
{
    class X570Bclk : IBclkCtrl
    {
        private SMBIOS _smbios;

        /// <summary>
        /// Stays 0 until GetBclk first succeeds.
        /// </summary>
        private int _bclk = 0;
        public int BCLK { get { return _bclk; } }

        /// <summary>
        /// Fallback limits, used when SMBIOS has no BCLK entry; only the low 16 bits of the SMBIOS
        /// Min and Max replace them.
        /// </summary>
        private int _bclkMin = 9600;
        private int _bclkMax = 11800;

        /// <summary>
        /// Runs once in practice, because it assigns _smbios, which both limit getters test for
        /// null before calling it.
        /// </summary>
        private void initialBclkInfo()
        {
            _smbios = SMBIOS.Instance;
            var smbios = _smbios.SystemInfos;

            var key = SMBIOS.SystemInfoMode.BCLK;
            if (smbios.ContainsKey(key))
            {
                var si = smbios[key];
                _bclkMin = si.Min & 0xFFFF;
                _bclkMax = si.Max & 0xFFFF;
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
        /// Integer part = 100 + 8 * (field bits 3–4) − 4 * (field bit 2) + (field bits 0–1). The
        /// fraction part is fraction * 6.25, truncated. A field of 0b01001 with fraction 8 gives
        /// 109 * 100 + 50 = 10950. A failed read returns 0 and keeps the old _bclk.
        /// </summary>
        public int GetBclk()
        {
            uint value = 0;

            if (Ring0.ReadPhysicalMemory<uint>(0xFED80E10, ref value, 1, 4) > 0)
            {
                uint field = (value & (0b111110000)) >> 4;
                uint fraction = (value & (0b11110000000000000000000000000)) >> 25;
                uint bclk = 100 + ((field >> 3) & 0b11) * 8 - ((field >> 2) & 0b1) * 4 + (field & 0b11);
                bclk = bclk * 100 + (fraction * 625 / 100);

                _bclk = (int)bclk;
                return _bclk;
            }

            return 0;
        }



        public float BclkStep
        {
            get
            {
                return 6.25f;
            }
        }

        /// <summary>
        /// Rounds to the nearest multiple of 6.25, halves away from zero, then truncates: 10010 /
        /// 6.25 = 1601.6 rounds to 1602, times 6.25 is 10012.5, returned as 10012.
        /// </summary>
        private int correctBclk(int value)
        {
            return (int)((int)Math.Round(value / BclkStep, 0, MidpointRounding.AwayFromZero) * BclkStep);
        }

        /// <summary>
        /// Returns true only when the rounded value already matches the value read from hardware.
        /// Every path that writes returns false, and _bclk is not refreshed after a write.
        /// </summary>
        public bool SetBclk(int setBclk)
        {
            var valBclk = correctBclk(setBclk);

            GetBclk();
            if (valBclk == _bclk) return true;

            uint sendToMSRValue = 0;

            if (Ring0.ReadPhysicalMemory<uint>(0xFED80E08, ref sendToMSRValue, 1, 4) > 0)
            {
                // Bit 0 of the word at 0xFED80E08 is set only for exactly 10000 and cleared for
                // every other value; a failed read of that word returns before anything is
                // written.
                if(valBclk == 10000)
                {
                    sendToMSRValue = sendToMSRValue | 1;
                    Ring0.WritePhysicalMemoryUInt(0xFED80E08, sendToMSRValue, 1, 1);
                }
                else
                {
                    sendToMSRValue = sendToMSRValue & 0xFFFFFFFE;
                    Ring0.WritePhysicalMemoryUInt(0xFED80E08, sendToMSRValue, 1, 1);
                }
            }
            else
            {
                return false;
            }

            // Inverse of GetBclk's decoding. For 10950: integer 109 and fraction 50 / 6 = 8, so
            // bits 25-29 hold 16 + 8. (109 - 96) / 8 = 1 goes to bit 7, and 109 is not below 108,
            // so bit 6 stays clear. 109 - 108 = 1 goes in at bit 4, and GetBclk reads the result
            // back as 10950.
            uint intBclk = ((uint)valBclk) / 100;
            uint fracBclk = ((((uint)valBclk) % 100) / 6);
            uint _Cmd = (0b10000 + fracBclk) << 25;
            uint deltaBclk = ((intBclk - 96) / 8) << 7;
            _Cmd = _Cmd | deltaBclk;
            // Bit 6 makes GetBclk subtract 4. For 9900 the delta is 0 and 99 is below 100, so bit
            // 6 is set and 99 - 96 = 3 goes in at bit 4, read back as 100 - 4 + 3 = 99.
            byte overCarrier = (byte)(intBclk < 100 + (deltaBclk >> 7) * 8 ? 0b00000001 : 0b0);
            _Cmd = (_Cmd | (((UInt32)overCarrier) << 6));
            byte deltaBclk_Fraction = (byte)(intBclk - ((100 + (deltaBclk >> 7) * 8) - (overCarrier << 2)));
            _Cmd = _Cmd | (((UInt32)deltaBclk_Fraction) << 4);

            Ring0.WritePhysicalMemoryUInt(0xFED80E10, _Cmd, 1, 4);

            if (Ring0.ReadPhysicalMemory<uint>(0xFED80E40, ref sendToMSRValue, 1, 4) > 0)
            {
                // Send to MSR Change bclk command
                sendToMSRValue = sendToMSRValue | 0x40000000 | 0x2000000;
                Ring0.WritePhysicalMemoryUInt(0xFED80E40, sendToMSRValue, 1, 4);
            }

            return false;
        }
    }
}
