/*
 * Controls a UP1816P output through one SMBus register. Its byte holds a range bit (bit 7) and a
 * step count (bits 0 to 6) measured from a reference _refV. SetControlRange turns each millivolt
 * slider value into such a byte with calcOutputReg. Apply looks up the byte for VoltageUI and
 * writes it with SetVoltage when it differs from what GetVoltage reads back. An optional SuperIO
 * channel is polled once a second. ControlMode is fixed at Default and IsOverride is always false.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using Z590Lib.Hardware.SMBUS;

namespace Z590Lib.Hardware.LPC
{
    class UP1816P : IVoltageCtrl
    {
        private SMBUS.SMBUS _smbus;
        private byte _address, _out;
        /// <summary>
        /// _refV is the reference that step counts are measured from, and _rOhm sets the size of
        /// one step. _isSink swaps which side of _refV uses range bit 1.
        /// </summary>
        private int _refV, _rOhm;
        private bool _isSink;

        private float _monitor = 0;
        private Timer _timer;

        private Range _controlRange;

        private ISuperIO _superIO;
        private int _index;

        private ushort _voltage;
        private int _offset;

        public UP1816P(string name, byte address, byte regOut, int refV, int rOhm, bool isSink, ISuperIO superIO = null, int index = 0)
        {
            _smbus = SMBUS.SMBUS.Instance;

            Name = name;
            ControlMode = ControlMode.Default;
            // ControlMode 를 쓰지 않는다.

            _address = address;
            _out = regOut;
            ushort voltage;
            // Read before _refV and the other settings are stored, with _offset still 0;
            // IsInitialized records whether the register answered.
            IsInitialized = GetVoltage(out voltage);
            _refV = refV;
            _rOhm = rOhm;
            _isSink = isSink;

            _superIO = superIO;
            _index = index;
            if (_superIO != null)
            {
                _timer = new Timer(1000);
                _timer.Elapsed += timerTick;
            }
        }

        private void timerTick(object sender, EventArgs e)
        {
            if (_superIO == null)
            {
                _timer.Stop();
                return;
            }

            float temp = ReadVoltage() / 1000f;
            if (temp != _monitor)
            {
                _monitor = temp;
                MonitorChanged?.Invoke(this, Monitor);
            }
        }

        public Range GetControlRange(ControlMode controlMode)
        {
            return _controlRange;
        }

        public void SetControlRange(int min, int max, int step, int defaultVol)
        {
            _refV = defaultVol; // DEFAULT 값을 참조값으로 넘겨받는다!!
            // min, max 는 defaultVol 을 기준으로 +,-가 되도록 만든다.

            var range = new Range()
            {
                mode = ControlMode.Default,
                min = min,
                max = max,
                step = step,
                defaultVol = defaultVol
            };

            var index = 0;
            // When the default lies above max, slider values act as offsets from _refV and ro adds
            // it back; otherwise ro is 0 and keys are absolute. E.g. min -50, max 50, step 10,
            // default 1800 gives keys -50 to 50 with bytes computed for 1750 to 1850.
            var ro = _refV > max ? _refV : 0;
            var items = new List<string>();
            var values = new Dictionary<int, ushort>();
            if (defaultVol < min)   // default 가 min 보다 작을 경우, Default 값을 슬라이더에 추가한다.
            {
                items.Add("Default");
                // The "Default" entry stores the number itself as its byte rather than a
                // calcOutputReg result.
                values.Add(defaultVol, (ushort)defaultVol);
                range.defaultIndex = 0;
                index++;
            }
            // Keys start at min, so they never collide with a "Default" key below min; step must
            // be positive for the loop to end.
            for (int i = min; i <= max; i = i + step)
            {
                var mv = i / 1000f;
                items.Add(mv.ToString("0.000"));
                var reg = calcOutputReg(i + ro);
                values.Add(i, reg);

                if (defaultVol == i)
                    range.defaultIndex = index;

                index++;
            }
            range.items = items;
            range.values = values;
            _controlRange = range;
        }

        public int ReadVoltage()
        {
            if (_superIO == null) return 0;

            return _superIO.GetVoltage(_index);
        }

        public bool GetVoltage(out ushort voltage)
        {
            voltage = 0;

            byte outValue = 0;
            if (_smbus.ReadByte(_address, _out, ref outValue))
            {
                // E.g. a raw byte 0x82 with offset 0 gives 130; SetVoltage adds the offset back.
                voltage = (ushort)(outValue - _offset);
                _voltage = voltage;

                return true;
            }

            return false;
        }

        public bool SetVoltage(ushort voltage)
        {
            // The byte cast keeps only the low 8 bits of voltage plus offset.
            byte vol = (byte)(voltage + _offset);

            byte orgOut = 0;
            if (_smbus.ReadByte(_address, _out, ref orgOut))
            {
                // When bit 7 is about to change, the register first gets only the new range bit
                // with step count 0, then the full byte below. A failed read skips this step and
                // goes straight to the full write.
                if ((orgOut & 0x80) != (vol & 0x80))
                {
                    orgOut = (byte)(vol & 0x80);
                    if (!_smbus.WriteByte(_address, _out, orgOut))
                        return false;
                }
            }

            if (_smbus.WriteByte(_address, _out, vol))
            {
                _voltage = voltage;
                return true;
            }

            return false;
        }

        private byte calcOutputReg(int value)
        {
            // Range 1 covers values at or above _refV in source mode and below _refV in sink mode;
            // range 0 covers the other side.
            var range = value >= _refV ? (_isSink ? 0 : 1) : (_isSink ? 1 : 0);
            int x;
            if (range == 0)
            {
                // One step is x * _rOhm * 10 / 1000 in integer arithmetic; with _rOhm 500 that is
                // 5 per step, used in the examples below.
                for (x = 0; x < 128; x++)
                {
                    if (_isSink)
                    {
                        // Sink, at or above _refV: the loop backs off one step at the first
                        // overshoot, so x is the largest count with _refV + 5x <= value. E.g.
                        // _refV 1000 and value 1013 give x 2 and byte 0x02. x cannot go below 0
                        // because x 0 never overshoots here.
                        if (_refV + (x * _rOhm * 10/1000) > value)
                        {
                            x--;
                            break;
                        }
                    }
                    else
                    {
                        // Source, below _refV: x is the first count with _refV - 5x <= value; e.g.
                        // _refV 1000 and value 990 give x 2 and byte 0x02.
                        if (_refV - (x * _rOhm * 10 / 1000) <= value)
                            break;
                    }
                }
            }
            else
            {
                for (x = 0; x < 128; x++)
                {
                    if (_isSink)
                    {
                        // Sink, below _refV: the same search but marked range 1; e.g. _refV 1000
                        // and value 985 give x 3 and byte 0x83.
                        if (_refV - (x * _rOhm * 10 / 1000) <= value)
                            break;
                    }
                    else
                    {
                        // Source, at or above _refV: x is the largest count with _refV + 5x <=
                        // value; e.g. value equal to _refV gives x 0 and byte 0x80.
                        if (_refV + (x * _rOhm * 10 / 1000) > value)
                        {
                            x--;
                            break;
                        }
                    }

                }
            }

            // If no step matched, x is held at the largest step, 127, so bit 7 keeps the range.
            // E.g. range 1, x 2 gives 0x82.
            if (x > 127) x = 127;
            return (byte)((range << 7) + x);
        }

        public int Offset
        {
            get { return _offset; }
            set
            {
                // Re-reads the register so _voltage reflects the new offset.
                _offset = value;
                ushort voltage;
                GetVoltage(out voltage);
            }
        }

        public string Name { get; private set; }
        public bool IsInitialized { get; private set; } = false;

        public ControlMode ControlMode { get; private set; }

        public bool IsSupportMonitor { get { return _superIO != null; } }
        public bool IsMonitoring
        {
            get { return _timer.Enabled; }
            set
            {
                if (_timer.Enabled != value)
                {
                    // One tick runs first so Monitor is current; _timer exists only with a
                    // SuperIO.
                    if (value) timerTick(null, null);
                    _timer.Enabled = value;
                }
            }
        }
        public string Monitor { get { return (_monitor).ToString("0.000"); } }
        public bool IsOverride { get { return false; } }

        public bool IsOverrideUI { get; set; }
        public string VoltageUI { get; set; }
        public string OffsetUI { get; set; }

        public int VoltageLimit { get; set; } = 0;
        public bool IsVoltageIncorrect(ControlMode mode, string vol) { return false; }
        public event EventHandler<string> MonitorChanged;

        public bool Apply()
        {
            ushort vol = 0;
            // "Default" maps to byte 0 without a lookup; other text must hit a grid key or Apply
            // returns false.
            if (VoltageUI != "Default")
            {
                try
                {
                    var mv = (int)(float.Parse(VoltageUI) * 1000);
                    vol = _controlRange.values[mv];
                }
                catch (Exception) { return false; }
            }

            ushort value;
            // Refreshes _voltage from the register before deciding whether to write.
            GetVoltage(out value);
            bool isChanged = false;
            if (vol != _voltage)
                isChanged = true;

            bool ret = true;
            if (isChanged)
            {
                // Monitoring is paused around the write and put back as it was, even if the write
                // fails.
                bool isMonitoring = false;
                if (_timer != null)
                {
                    isMonitoring = _timer.Enabled;
                    _timer.Stop();
                }
                if (!SetVoltage(vol))
                    ret = false;

                if (_timer != null)
                    _timer.Enabled = isMonitoring;
            }
            return ret;
        }

        public List<string> GetItems(ControlMode controlMode)
        {
            return _controlRange.items;
        }

        public int GetItemsIndex(ControlMode mode, bool isDefault = false)
        {
            // Unlike ISL_Base, isDefault returns the default index even when no default was given.
            if (isDefault)
                return _controlRange.defaultIndex;

            int index = 0;
            foreach (var item in _controlRange.values.Values)
            {
                if (item == _voltage)
                    return index;
                index++;
            }
            return _controlRange.defaultIndex;
        }
    }
}
