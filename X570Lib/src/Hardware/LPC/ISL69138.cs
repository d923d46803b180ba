/*
 * Controls one output page of an SMBus voltage regulator, using the bus handle, address, page,
 * offset, cached voltage and control range from ISL_Base. Every access first writes the page to
 * register 0x00, then touches register 0x21 for the target value or bits 0x30 of register 0xF0 for
 * the feedback-select override. In OverrideTarget mode it keeps two flags: _isOverrideUI holds the
 * requested override state and _isOverride holds what the hardware was last found or set to. Apply
 * turns the VoltageUI string into a target and calls SetVoltage only when the target or the
 * override request differs from the current state.
 */
using Z590Lib.Hardware;
using System;

namespace X570Lib.Hardware.LPC {
    class ISL69138 : ISL_Base, IVoltageCtrl
    {
        /// <summary>
        /// Kept up to date only in OverrideTarget mode; in other modes it stays false.
        /// </summary>
        bool _isOverride = false;
        /// <summary>
        /// Records the requested state; hardware follows it at the next SetVoltage, or at once when
        /// it is cleared.
        /// </summary>
        bool _isOverrideUI = false;

        public ISL69138(string name, byte address, byte page, ISuperIO superIO = null, int index = 0, ControlMode mode = ControlMode.Default)
            : base(name, address, page, superIO, index, mode)
        {
            if (mode == ControlMode.OverrideTarget)
            {
                _isOverride = isOverride();
            }
        }


        /// <summary>
        /// Returns true only when the page write and the word read both succeed and bits 4 and 5 of
        /// 0xF0 are both set. Any bus failure reads as false.
        /// </summary>
        bool isOverride()
        {
            if (_smbus.WriteByte(_address, 0x00, _page)) // Select Page
            {
                // Test whether the Feedback select override is enabled
                ushort temp = 0;
                if (_smbus.ReadWord(_address, 0xF0, ref temp) && (temp & 0x30) == 0x30)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Bits 4–5 of 0xF0 are cleared (mask 0xffcf) only in OverrideTarget mode with the UI flag
        /// off; in every other case, including Default mode, they are set. _voltage and _isOverride
        /// change only after every write succeeds, so a failure after the 0x21 write returns false
        /// with the target already changed.
        /// </summary>
        public bool SetVoltage(ushort voltage)
        {
            if (_smbus.WriteByte(_address, 0x00, _page)) // Select Page
            {
                // The sum is cast to 16 bits; for example, voltage 1250 with _offset 10 writes
                // 1260.
                ushort v = (ushort)(voltage + _offset);
                if (_smbus.WriteWord(_address, 0x21, v))
                {
                    // Enable Feedback Selection Override, or disable it when the UI flag is off in OverrideTarget mode
                    ushort data = 0;
                    if (_smbus.ReadWord(_address, 0xF0, ref data))
                    {
                        if (ControlMode == ControlMode.OverrideTarget && !_isOverrideUI)
                            data &= 0xffcf;
                        else
                            data |= 0x30;
                        if (_smbus.WriteWord(_address, 0xF0, data))
                        {
                            _voltage = voltage;
                            if (ControlMode == ControlMode.OverrideTarget)
                            {
                                _isOverride = _isOverrideUI;
                            }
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
            // Turning the flag off in OverrideTarget mode clears the override bits at once.
            // Turning it on only records the request, which SetVoltage applies later.
            set
            {
                _isOverrideUI = value;
                // Disable Feedback Selection Override
                if (ControlMode == ControlMode.OverrideTarget && !_isOverrideUI)
                {
                    if(_smbus.WriteByte(_address, 0x00, _page)) // Select Page
                    {
                        ushort data = 0;
                        if(_smbus.ReadWord(_address, 0xF0, ref data))
                        {
                            data &= 0xffcf;
                            if(_smbus.WriteWord(_address, 0xF0, data))
                            {
                                _isOverride = false;
                            };
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Parses VoltageUI as volts and truncates volts × 1000 to an integer key, so "1.25"
        /// becomes 1250. The key is looked up in _controlRange.values, and a parse failure or
        /// lookup exception returns false before any bus access.
        /// </summary>
        public bool Apply()
        {
            ushort value;
            ushort currentVoltage;
            bool isChanged;
            bool result;

            try {
                int v = (int)(float.Parse(VoltageUI) * 1000.0f);
                value = _controlRange.values[v];
            }
            catch (Exception) {
                return false;
            }

            GetVoltage(out currentVoltage);

            isChanged = false;
            // Compares against the _voltage cached by the last successful SetVoltage.
            if (value != _voltage)
            {
                isChanged = true;
            }

            // OverrideTarget 需要检查 override
            if (ControlMode == ControlMode.OverrideTarget) {
                // Reads the hardware here, so an override state that was changed by something else
                // is also detected.
                if (_isOverrideUI != isOverride()) {
                    isChanged = true;
                }
            }

            result = true;
            if (isChanged)
            {
                // Stops the timer while the regulator is written, then restores its previous
                // Enabled state, so a timer that was off stays off.
                bool isTimerEnabled = false;
                if (_timer != null)
                {
                    isTimerEnabled = _timer.Enabled;
                    _timer.Stop();
                }

                if (!SetVoltage(value))
                {
                    result = false;
                }

                if (_timer != null)
                {
                    _timer.Enabled = isTimerEnabled;
                }
            }

            // True when nothing needed changing or when SetVoltage succeeded.
            return result;
        }
    }
}
