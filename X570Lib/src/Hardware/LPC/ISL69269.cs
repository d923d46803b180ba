/*
 * Provides the same SMBus regulator-page control as ISL69138: the page select goes to register
 * 0x00, the target to 0x21, and the override bits 0x30 to register 0xF0. The requested
 * (_isOverrideUI) and observed (_isOverride) override flags are kept only in OverrideTarget mode.
 * SetVoltage reads and writes 0xF0 as a single byte with mask 0xcf, while isOverride and the
 * IsOverrideUI setter use word access to the same register. Apply decides whether a write is
 * needed and pauses the base-class timer around it.
 */
using Z590Lib.Hardware;
using System;

namespace X570Lib.Hardware.LPC {
    class ISL69269 : ISL_Base, IVoltageCtrl {
        bool _isOverride = false;
        bool _isOverrideUI = false;

        public ISL69269(string name, byte address, byte page, ISuperIO superIO = null, int index = 0, ControlMode mode = ControlMode.Default)
            : base(name, address, page, superIO, index, mode) {
            // Outside OverrideTarget mode the hardware is not queried, so IsOverride stays false.
            if (mode == ControlMode.OverrideTarget) {
                _isOverride = isOverride();
            }
        }


        /// <summary>
        /// Any failed bus step reads as not overridden; true needs bits 4 and 5 both set.
        /// </summary>
        bool isOverride() {
            if (_smbus.WriteByte(_address, 0x00, _page)) // Select Page
            {
                // Test whether the Feedback select override is enabled
                ushort temp = 0;
                if (_smbus.ReadWord(_address, 0xF0, ref temp) && (temp & 0x30) == 0x30) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Writes voltage + _offset to 0x21, then updates 0xF0 with a byte read-modify-write.
        /// _voltage and _isOverride are updated only when every step succeeds.
        /// </summary>
        public bool SetVoltage(ushort voltage) {
            if (_smbus.WriteByte(_address, 0x00, _page)) // Select Page
            {
                ushort v = (ushort)(voltage + _offset);
                if (_smbus.WriteWord(_address, 0x21, v)) {
                    // Enable Feedback Selection Override, or disable it when the UI flag is off in OverrideTarget mode
                    byte data = 0;
                    if (_smbus.ReadByte(_address, 0xF0, ref data)) {
                        // The bits are cleared only in OverrideTarget mode with the UI flag off;
                        // every other mode sets them.
                        if (ControlMode == ControlMode.OverrideTarget && !_isOverrideUI)
                            data &= 0xcf;
                        else
                            data |= 0x30;
                        if (_smbus.WriteByte(_address, 0xF0, data)) {
                            _voltage = voltage;
                            if (ControlMode == ControlMode.OverrideTarget) {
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

        public bool IsOverrideUI {
            get { return _isOverrideUI; }
            // Clearing the flag in OverrideTarget mode removes the override bits at once. Setting
            // it waits for the next SetVoltage.
            set {
                _isOverrideUI = value;
                // Disable Feedback Selection Override
                if (ControlMode == ControlMode.OverrideTarget && !_isOverrideUI) {
                    if (_smbus.WriteByte(_address, 0x00, _page)) // Select Page
                    {
                        ushort data = 0;
                        if (_smbus.ReadWord(_address, 0xF0, ref data)) {
                            data &= 0xffcf;
                            if (_smbus.WriteWord(_address, 0xF0, data)) {
                                _isOverride = false;
                            };
                        }
                    }
                }
            }
        }


        /// <summary>
        /// A bad VoltageUI string or a key missing from _controlRange.values returns false without
        /// touching the bus. For example, "0.9" maps to key 900.
        /// </summary>
        public bool Apply() {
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
            if (value != _voltage) {
                isChanged = true;
            }

            // OverrideTarget 需要检查 override
            if (ControlMode == ControlMode.OverrideTarget) {
                // Compares the request with a live hardware read, not with the cached _isOverride.
                if (_isOverrideUI != isOverride()) {
                    isChanged = true;
                }
            }

            result = true;
            // The timer's previous Enabled state is restored after the write, whether or not the
            // write succeeded.
            if (isChanged) {
                bool isTimerEnabled = false;
                if (_timer != null) {
                    isTimerEnabled = _timer.Enabled;
                    _timer.Stop();
                }

                if (!SetVoltage(value)) {
                    result = false;
                }

                if (_timer != null) {
                    _timer.Enabled = isTimerEnabled;
                }
            }

            return result;
        }
    }
}
