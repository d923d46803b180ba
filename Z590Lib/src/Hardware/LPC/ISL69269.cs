/*
 * Controls one voltage rail of an ISL69269 device over SMBus, using the paging, range and
 * monitoring logic of ISL_Base. The flow matches the ISL69138 class. The difference is that
 * SetVoltage reads and writes Setting as a single byte, while isOverride and the IsOverrideUI
 * setter read and write a word. Apply writes only when the parsed target or the override choice
 * differs from the device. It pauses monitoring around the write and clears the override bits
 * afterwards when the UI asks for none.
 */
using System;
using Z590Lib.Hardware.SMBUS;

namespace Z590Lib.Hardware.LPC
{
    class ISL69269 : ISL_Base, IVoltageCtrl
    {
        /// <summary>
        /// _isOverride follows the device's 0x30 bits in OverrideTarget mode; _isOverrideUI holds
        /// the requested state.
        /// </summary>
        bool _isOverride, _isOverrideUI;

        public ISL69269(string name, byte address, byte page, ISuperIO superIO = null, int index = 0, ControlMode mode = ControlMode.Default) :
            base(name, address, page, superIO, index, mode)
        {
            // Other modes skip the bus read and start with no override.
            if (mode == ControlMode.OverrideTarget)
                _isOverride = isOverride();
        }

        private bool isOverride()
        {
            if (_smbus.WriteByte(_address, 0x00, _page))
            {
                ushort value = 0;
                // Override counts only when both 0x30 bits are set; any bus failure reads as
                // false.
                if (_smbus.ReadWord(_address, (byte)REG.Setting, ref value))
                    if ((value & 0x30) == 0x30)
                        return true;
            }
            return false;
        }

        public bool SetVoltage(ushort voltage)
        {
            if (_smbus.WriteByte(_address, 0x00, _page))
            {
                // The offset is added on write and removed in GetVoltage; e.g. voltage 1000 with
                // offset 20 sends 1020.
                var value = (ushort)(voltage + _offset);
                if (_smbus.WriteWord(_address, (byte)REG.Target, value))
                {
                    byte set = 0;
                    // Byte-wide read-modify-write keeps the other bits of Setting as they were.
                    if (_smbus.ReadByte(_address, (byte)REG.Setting, ref set))
                    {
                        set |= 0x30;
                        if (_smbus.WriteByte(_address, (byte)REG.Setting, set))
                        {
                            // Cached only after the page, target and Setting writes all succeed.
                            _voltage = voltage;
                            // Adaptive mode 는 override가 없다
                            if (ControlMode == ControlMode.OverrideTarget)
                                _isOverride = true;
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public bool IsOverride { get { return _isOverride; } }
        public bool IsOverrideUI
        {
            get { return _isOverrideUI; }
            set
            {
                _isOverrideUI = value;
                // In other modes, changing the flag has no effect on the device.
                if (ControlMode == ControlMode.OverrideTarget && (!_isOverrideUI))
                {
                    if (_smbus.WriteByte(_address, 0x00, _page))
                    {
                        ushort rtn = 0;
                        if (_smbus.ReadWord(_address, (byte)REG.Setting, ref rtn))
                        {
                            rtn &= 0xffcf; // 0x30 off
                            if (_smbus.WriteWord(_address, (byte)REG.Setting, rtn))
                                _isOverride = false;
                        }
                    }
                }
            }
        }

        public bool Apply()
        {
            ushort vol;
            try
            {
                // Text must be a number on the grid; "Default" or anything else makes Apply return
                // false before any write.
                var mv = (int)(float.Parse(VoltageUI) * 1000);
                vol = _controlRange.values[mv];
            }
            catch (Exception) { return false; }

            ushort value;
            // Re-reads the target so _voltage is current for the comparison.
            GetVoltage(out value);
            bool isChanged = false;
            if (vol != _voltage)
                isChanged = true;
            if (ControlMode == ControlMode.OverrideTarget && _isOverrideUI != isOverride())
                isChanged = true;

            bool ret = true;
            if (isChanged)
            {
                // The timer's previous state is saved and put back after the write, whatever
                // SetVoltage returns.
                bool isMonitoring = false;
                if (_timer != null)
                {
                    isMonitoring = _timer.Enabled;
                    _timer.Stop();
                }
                if (!SetVoltage(vol))
                    ret = false;
                // Undoes the override bits SetVoltage just set when the UI chose no override.
                if (ControlMode == ControlMode.OverrideTarget && !_isOverrideUI)
                    IsOverrideUI = false;

                if (_timer != null)
                    _timer.Enabled = isMonitoring;
            }
            return ret;
        }
    }
}
