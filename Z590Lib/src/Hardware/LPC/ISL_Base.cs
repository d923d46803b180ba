/*
 * Provides the shared SMBus handling for the ISL classes: register addresses, page selection,
 * offset handling, one slider range and optional once-a-second monitoring through a SuperIO
 * channel. GetVoltage selects the page, reads the Target word, subtracts _offset and caches the
 * result in _voltage. Derived Apply methods and GetItemsIndex compare against that cache. The
 * range maps each millivolt key to the same number as its register value, and one range serves
 * every ControlMode.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using Z590Lib.Hardware.SMBUS;

namespace Z590Lib.Hardware.LPC
{
    class ISL_Base
    {

        public enum REG
        {
            Page = 0x00,
            Target = 0x21,
            Setting = 0xF0,
        }

        /// <summary>
        /// The shared SMBUS.Instance; every instance sends through it.
        /// </summary>
        protected SMBUS.SMBUS _smbus;
        protected byte _address;
        protected byte _page;

        private float _monitor = 0;
        protected Timer _timer;

        protected Range _controlRange;

        private bool _isNoDefault;

        private ISuperIO _superIO;
        private int _index;

        /// <summary>
        /// Target with the offset removed; refreshed by GetVoltage and by successful writes in
        /// derived classes.
        /// </summary>
        protected ushort _voltage;
        protected int _offset;

        public ISL_Base(string name, byte address, byte page, ISuperIO superIO = null, int index = 0, ControlMode mode = ControlMode.Default)
        {
            _smbus = SMBUS.SMBUS.Instance;

            Name = name;
            _address = address;
            _page = page;
            ushort voltage;
            // The first read runs with _offset still 0; IsInitialized records whether the device
            // answered.
            IsInitialized = GetVoltage(out voltage);
            ControlMode = mode;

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

            // ReadVoltage gives 0 without a SuperIO; a reading of 850 becomes 0.850.
            float temp = ReadVoltage() / 1000f;
            if (temp != _monitor)
            {
                _monitor = temp;
                MonitorChanged?.Invoke(this, Monitor);
            }
        }

        /// <summary>
        /// The mode argument is ignored; every mode shares _controlRange.
        /// </summary>
        public Range GetControlRange(ControlMode controlMode)
        {
            return _controlRange;
        }

        public void SetControlRange(int min, int max, int step, int defaultVol)
        {
            var range = new Range()
            {
                mode = ControlMode.Default,
                min = min,
                max = max,
                step = step,
                defaultVol = defaultVol
            };

            // A negative default sets _isNoDefault so GetItemsIndex ignores isDefault.
            if (defaultVol < 0)
            {
                _isNoDefault = true;
                range.defaultIndex = 0;
            }

            var index = 0;
            var items = new List<string>();
            var values = new Dictionary<int, ushort>();
            // Each key is its own register value: min 700, max 900, step 100 gives keys and
            // registers 700, 800 and 900, and items "0.700" to "0.900". Unlike ComboVoltageBase,
            // there is no "Default" entry.
            for (int i = min; i <= max; i = i + step)
            {
                var mv = i / 1000f;
                items.Add(mv.ToString("0.000"));
                ushort v = (ushort)i;
                values.Add(i, v);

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
            // Writing the page to register 0x00 selects the rail before the Target read.
            if (_smbus.WriteByte(_address, 0x00, _page))
            {
                ushort v = 0;
                if (_smbus.ReadWord(_address, (byte)REG.Target, ref v))
                {
                    // E.g. a raw 1020 with _offset 20 gives 1000.
                    voltage = (ushort)(v - _offset);
                    _voltage = voltage;
                    return true;
                }
            }

            return false;
        }

        public int Offset
        {
            get { return _offset; }
            set
            {
                // Re-reads the device so _voltage reflects the new offset at once.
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
                    // The tick runs before the timer starts, so Monitor is current when monitoring
                    // begins; _timer exists only with a SuperIO.
                    if (value) timerTick(null, null);
                    _timer.Enabled = value;
                }
            }
        }

        public string Monitor { get { return (_monitor).ToString("0.000"); } }
        public event EventHandler<string> MonitorChanged;

        public string VoltageUI { get; set; }
        public string OffsetUI { get; set; }
        public int VoltageLimit { get; set; } = 0;
        /// <summary>
        /// No target-plus-offset limit is applied here; this returns false.
        /// </summary>
        public bool IsVoltageIncorrect(ControlMode mode, string vol) { return false; }

        public List<string> GetItems(ControlMode controlMode)
        {
            return _controlRange.items;
        }

        public int GetItemsIndex(ControlMode mode, bool isDefault = false)
        {
            if (isDefault && !_isNoDefault)
                return _controlRange.defaultIndex;

            int index = 0;
            // Matches the cached _voltage against register values; the position serves as the
            // items index because both collections are filled in the same loop.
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
