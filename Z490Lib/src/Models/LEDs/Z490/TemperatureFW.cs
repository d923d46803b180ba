/*
 * Holds one zone's temperature-lighting settings, saves them to application settings as a
 * comma-separated string, and paints the zone with a static color derived from a temperature
 * reading. The constructor loads the saved string and writes defaults back when it cannot be
 * parsed or fails validation. Once a monitor list is supplied, an active entry subscribes to the
 * monitor picked by TempInfo.monitor. On each MonitorChanged event it blends between the low,
 * middle and high colors and sends the result to the MCU. When IsSync is set, that color goes to
 * SyncLedZone instead of the entry's own zone.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using Z490Lib.Hardware;
using Z590Lib.Hardware;
using Z490Lib.Hardware.MCU;
using Z490Lib.Properties;

namespace Z490Lib.Models.LEDs.Z490
{
    class TemperatureFW
    {
        #region Const
        /// <summary>
        /// Defaults keep high &gt; middle &gt; low, the order Str2TempInfo checks: readings at or
        /// below 20 show Blue, at or above 80 Red, and values between are blended.
        /// </summary>
        private const int TEMP_H = 80;
        private const int TEMP_M= 50;
        private const int TEMP_L= 20;
        private const string COLOR_H = "Red";
        private const string COLOR_M = "Green";
        private const string COLOR_L = "Blue";
        #endregion

        #region Members
        private LedZone _ledZone;
        public LedZone LEDZone { get { return _ledZone; }}

        private TempInfo _tempInfo;
        public TempInfo TempInfo { get { return _tempInfo; } }
        #endregion

        #region Members -- Sync
        private LedZone _syncLedZone;
        private bool _isSync;
        #endregion

        #region Members -- Temperature changer
        /// <summary>
        /// The monitor this entry is subscribed to; set by onActive and cleared to null when the
        /// entry is deactivated.
        /// </summary>
        private Monitor _activeMonitor;
        private List<Monitor> _monitors;
        private Color _colorH;
        private Color _colorM;
        private Color _colorL;
        #endregion

        #region MCU
        private Z490Mcu _mcu = Z490Mcu.Instance;
        #endregion

        #region Constructor
        public TemperatureFW(LedZone zone)
        {
            _ledZone = zone;

            // A false result means the saved string was missing or invalid and _tempInfo already
            // holds defaults, which are then written back.
            if (!loadTempInfo(out _tempInfo))
            {
                saveTempInfo();
            }
        }

        private TempInfo getTempDefault()
        {
            return new TempInfo()
            {
                isActive = false,
                monitor = TempMonitor.CPU,
                high = TEMP_H,
                middle = TEMP_M,
                low = TEMP_L,
                colorH = COLOR_H,
                colorM = COLOR_M,
                colorL = COLOR_L
            };
        }

        /// <summary>
        /// Only EXT_RGB, EXT_ARGB and OB_ARGB have settings; any other zone parses an empty string,
        /// which fails and yields defaults.
        /// </summary>
        private bool loadTempInfo(out TempInfo tempInfo)
        {
            string info = "";
            switch (_ledZone)
            {
                case LedZone.EXT_RGB:
                    info = Settings.Default.TempExtRGB;
                    break;
                case LedZone.EXT_ARGB:
                    info = Settings.Default.TempExtARGB;
                    break;
                case LedZone.OB_ARGB:
                    info = Settings.Default.TempOnBoardARGB;
                    break;
            }

            return Str2TempInfo(info, out tempInfo);
        }

        private void saveTempInfo()
        {
            string info = TempInfo2Str(_tempInfo);
            switch (_ledZone)
            {
                case LedZone.EXT_RGB:
                    Settings.Default.TempExtRGB = info;
                    break;
                case LedZone.EXT_ARGB:
                    Settings.Default.TempExtARGB = info;
                    break;
                case LedZone.OB_ARGB:
                    Settings.Default.TempOnBoardARGB = info;
                    break;
            }

            // Saves on every change, so construction, SetTemp and each IsActive change persist
            // immediately.
            Settings.Default.Save();
        }

        /// <summary>
        /// Expects eight fields in TempInfo2Str order, e.g. "True,CPU,80,50,20,Red,Green,Blue". Too
        /// few fields, a non-numeric threshold or an unknown monitor name throws and is caught,
        /// giving defaults. Extra fields are ignored, and isActive is true only for the exact text
        /// True.
        /// </summary>
        private bool Str2TempInfo(string info, out TempInfo tempInfo)
        {
            string[] values = info.Split(',');
            int index = 0;

            try
            {
                tempInfo = new TempInfo()
                {
                    isActive = (values[index++] == "True"),
                    monitor = (TempMonitor)Enum.Parse(typeof(TempMonitor), values[index++]),
                    high = int.Parse(values[index++]),
                    middle = int.Parse(values[index++]),
                    low = int.Parse(values[index++]),
                    colorH = values[index++],
                    colorM = values[index++],
                    colorL = values[index++]
                };

                // getTempColor divides by middle-low and high-middle, so thresholds not strictly
                // descending, such as 50,50,20, are replaced by defaults.
                if (tempInfo.high > tempInfo.middle && tempInfo.middle > tempInfo.low)
                {
                    return true;
                }

                // Let's reset to the default value.
                tempInfo = getTempDefault();
                return false;
            }catch(Exception)
            {
            }

            tempInfo = getTempDefault();
            return false;
        }

        /// <summary>
        /// Field order must stay identical to what Str2TempInfo reads.
        /// </summary>
        private string TempInfo2Str(TempInfo tempInfo)
        {
            return "" + tempInfo.isActive.ToString() + "," +
                tempInfo.monitor.ToString() + "," +
                tempInfo.high.ToString() + "," +
                tempInfo.middle.ToString() + "," +
                tempInfo.low.ToString() + "," +
                tempInfo.colorH + "," +
                tempInfo.colorM + "," +
                tempInfo.colorL;

        }
        #endregion

        #region Interface
        /// <summary>
        /// _monitors must already be assigned, because onActive indexes it; the entry subscribes
        /// and repaints before the new info is saved.
        /// </summary>
        public void SetTemp(TempInfo newTemp)
        {
            _tempInfo = newTemp;
            onActive();
            saveTempInfo();
        }

        public bool IsActive
        {
            get
            {
                return _tempInfo.isActive;
            }

            set
            {
                // Only a real change does any work, so repeated assignments neither resubscribe
                // nor save. Turning on relies on _activeMonitor having been set by onActive, and
                // turning off unsubscribes and forgets the monitor.
                if (_tempInfo.isActive != value)
                {
                    _tempInfo.isActive = value;
                    if (_tempInfo.isActive)
                    {
                        _activeMonitor.MonitorChanged += onMonitorChanged;
                    }
                    else
                    {
                        if (null != _activeMonitor)
                        {
                            _activeMonitor.MonitorChanged -= onMonitorChanged;
                        }
                        _activeMonitor = null;
                    }

                    saveTempInfo();
                }
            }
        }

        /// <summary>
        /// The TempMonitor value is used as the index into _monitors, so the list order must follow
        /// the enum. ColorConverter throws on color names it does not know.
        /// </summary>
        private void onActive()
        {
            _colorH = (Color)ColorConverter.ConvertFromString(_tempInfo.colorH);
            _colorM = (Color)ColorConverter.ConvertFromString(_tempInfo.colorM);
            _colorL = (Color)ColorConverter.ConvertFromString(_tempInfo.colorL);

            Monitor monitor = _monitors[(int)_tempInfo.monitor];


            // Moving the subscription keeps only one handler attached at a time.
            if (_activeMonitor != monitor)
            {
                if (null != _activeMonitor)
                {
                    _activeMonitor.MonitorChanged -= onMonitorChanged;
                }

                _activeMonitor = monitor;
                _activeMonitor.MonitorChanged += onMonitorChanged;
            }

            updateLight();
        }

        public LedZone SyncLedZone
        {
            get {
                return _syncLedZone;
            }

            set
            {
                _syncLedZone = value;
            }
        }

        public bool IsSync
        {
            get
            {
                return _isSync;
            }

            set
            {
                // Only the EXT_RGB entry can be synced; other entries ignore the assignment.
                if (_ledZone != LedZone.EXT_RGB)
                {
                    return;
                }

                if(_isSync != value)
                {
                    _isSync = value;
                    if (_tempInfo.isActive)
                    {
                        updateLight();
                    }
                }
            }
        }

        public List<Monitor> Monitors
        {
            get
            {
                return _monitors;
            }

            set
            {
                // An entry that was loaded as active starts following its monitor here, once the
                // mainboard has been found.
                _monitors = value;

                if (_tempInfo.isActive)
                {
                    onActive();
                }
            }
        }

        /// <summary>
        /// Events from a monitor that is no longer the active one, or arriving while the entry is
        /// inactive, remove this handler from that monitor.
        /// </summary>
        private void onMonitorChanged(object sender, string e)
        {
            Monitor monitor = sender as Monitor;
            if (_tempInfo.isActive && monitor == _activeMonitor)
            {
                updateLight();
            }
            else
            {
                monitor.MonitorChanged -= onMonitorChanged;
            }
        }

        /// <summary>
        /// At or below low gives the low color, at or above high the high color, and exactly middle
        /// the middle color. In between, each channel is interpolated linearly and cut down to a
        /// byte. Example with 20/50/80 and Blue(0,0,255)/Green(0,128,0): a reading of 35 gives R 0,
        /// G 15*128/30=64 and B 15*(0-255)/30+255=127.5, which becomes 127.
        /// </summary>
        private Color getTempColor()
        {
            float value = _activeMonitor.Value;

            if(value <= _tempInfo.low)
            {
                return _colorL;
            }

            if(value == _tempInfo.middle)
            {
                return _colorM;
            }

            if(value >= _tempInfo.high)
            {
                return _colorH;
            }

            float alpha = 255;
            float red;
            float green;
            float blue;
            if (value < _tempInfo.middle)
            {
                red = ((value - _tempInfo.low) * (_colorM.R - _colorL.R) / (_tempInfo.middle - _tempInfo.low) + _colorL.R);
                green = ((value - _tempInfo.low) * (_colorM.G - _colorL.G) / (_tempInfo.middle - _tempInfo.low) + _colorL.G);
                blue = ((value - _tempInfo.low) * (_colorM.B - _colorL.B) / (_tempInfo.middle - _tempInfo.low) + _colorL.B);

                return Color.FromArgb((byte)alpha, (byte)red, (byte)green, (byte)blue);
            }

            red = ((value - _tempInfo.middle) * (_colorH.R - _colorM.R) / (_tempInfo.high - _tempInfo.middle) + _colorM.R);
            green = ((value - _tempInfo.middle) * (_colorH.G - _colorM.G) / (_tempInfo.high - _tempInfo.middle) + _colorM.G);
            blue = ((value - _tempInfo.middle) * (_colorH.B - _colorM.B) / (_tempInfo.high - _tempInfo.middle) + _colorM.B);

            return Color.FromArgb((byte)alpha, (byte)red, (byte)green, (byte)blue);
        }

        /// <summary>
        /// Deactivates through the IsActive setter first, which drops the subscription and saves
        /// the inactive state; the defaults then replace the info in memory without being saved.
        /// </summary>
        public void LoadDefault()
        {
            _isSync = false;
            IsActive = false;
            _tempInfo = getTempDefault();
        }

        private void updateLight()
        {
            // A synced entry drives SyncLedZone instead of its own zone; either way the MCU gets a
            // static color.
            LedZone targetZone = _isSync ? _syncLedZone : _ledZone;
            _mcu.SetStaticOn(targetZone, getTempColor());
        }
        #endregion
    }
}
