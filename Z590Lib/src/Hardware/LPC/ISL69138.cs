/*
 * Controls one voltage rail of an ISL69138 device over SMBus, on top of the paging, range and
 * monitoring logic of ISL_Base. Every access first writes the page to register 0x00, then uses the
 * Target word or the Setting register, whose two 0x30 bits mark override. Apply parses VoltageUI
 * and compares it, and the override choice, with what the device reports. Only when one differs
 * does it pause monitoring, write the target and, if the UI asks for no override, clear the bits
 * again.
 */
using System;
using Z590Lib.Hardware.SMBUS;

namespace Z590Lib.Hardware.LPC
{
    class ISL69138 : ISL_Base, IVoltageCtrl
    {
        /// <summary>
        /// _isOverride mirrors the device bits and is tracked only in OverrideTarget mode;
        /// _isOverrideUI is the requested state.
        /// </summary>
        bool _isOverride, _isOverrideUI;

        public ISL69138(string name, byte address, byte page, ISuperIO superIO = null, int index = 0, ControlMode mode = ControlMode.Default) :
            base(name, address, page, superIO, index, mode)
        {
            // Only OverrideTarget instances read the override state at start; others leave it
            // false.
            if (mode == ControlMode.OverrideTarget)
                _isOverride = isOverride();
        }

        private bool isOverride()
        {
            if (_smbus.WriteByte(_address, 0x00, _page))
            {
                ushort value = 0;
                // Both 0x30 bits must be set; a failed page write or read counts as not
                // overridden.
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
                // _offset is added here and subtracted in GetVoltage, so callers see the same
                // value both ways. E.g. voltage 1000 with offset 20 writes 1020.
                var value = (ushort)(voltage + _offset);
                if (_smbus.WriteWord(_address, (byte)REG.Target, value))
                {
                    ushort set = 0;
                    if (_smbus.ReadWord(_address, (byte)REG.Setting, ref set))
                    {
                        // Setting is read, ORed and written back so its other bits keep their
                        // values.
                        set |= 0x30;
                        if (_smbus.WriteWord(_address, (byte)REG.Setting, set))
                        {
                            // The cache and override flag change only after every bus step has
                            // succeeded.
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
                // Outside OverrideTarget mode the setter only stores the flag.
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
                // There is no "Default" case: "Default" or off-grid text makes float.Parse or the
                // lookup throw, and Apply returns false without touching the bus.
                var mv = (int)(float.Parse(VoltageUI) * 1000);
                vol = _controlRange.values[mv];
            }
            catch (Exception) { return false; }

            ushort value;
            // Refreshes _voltage from the device so the comparison below uses the live target.
            GetVoltage(out value);
            bool isChanged = false;
            if (vol != _voltage)
                isChanged = true;
            if (ControlMode == ControlMode.OverrideTarget && _isOverrideUI != isOverride())
                isChanged = true;

            bool ret = true;
            if (isChanged)
            {
                // Monitoring is paused during the writes and restored to its previous state
                // afterwards, even when SetVoltage fails.
                bool isMonitoring = false;
                if (_timer != null)
                {
                    isMonitoring = _timer.Enabled;
                    _timer.Stop();
                }
                if (!SetVoltage(vol))
                    ret = false;
                // SetVoltage has just set the 0x30 bits, so a UI choice of no override clears them
                // again here.
                if (ControlMode == ControlMode.OverrideTarget && !_isOverrideUI)
                    IsOverrideUI = false;
                
                if (_timer != null)
                    _timer.Enabled = isMonitoring;
            }
            return ret;
        }
    }
}
