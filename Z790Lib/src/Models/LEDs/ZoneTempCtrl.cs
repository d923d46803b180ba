/*
 * Colours one zone from a monitored value. While active, it registers the Temperature model's
 * chosen monitor with IMonitoring, and on each MonitorChanged from that monitor it computes a
 * colour from the model's three thresholds and sends it through ILEDCtrl.SetTempLight. Model must
 * be set before the zone is activated, because OnApply reads it. Deactivating unregisters the
 * monitor, and the change handler then ignores events.
 */
using Z790Lib.Interfaces;
using Z790Lib.Enums;
using ELeetX.Core.Models.LightingEffects;
using ELeetX.Core.Enums;
using System.Windows.Media;

namespace Z790Lib.Models.LEDs
{
    public class ZoneTempCtrl
    {
        private ILEDCtrl _ledCtrl;
        private Temperature _model;
        private bool _isActived;

        private IMonitoring<int> _monitoring;
        /// <summary>
        /// An index into _monitoring.Monitors that starts at 0. The setters unregister by this
        /// index, so Monitors must have an entry at it.
        /// </summary>
        private int _monitorIndex; // monitor index

        public LedZoneEnum Zone { get; private set; }

        public ZoneTempCtrl(ILEDCtrl ctrl, LedZoneEnum zone, IMonitoring<int> monitoring)
        {
            _ledCtrl = ctrl;
            Zone = zone;
            _monitoring = monitoring;
            // Subscribed for the object's lifetime. onMonitorChanged filters events by IsActived.
            _monitoring.MonitorChanged += onMonitorChanged;
        }

        public Temperature Model
        {
            get { return _model; }
            set
            {
                if (_model != value)
                {
                    // When the model is swapped while active, the old monitor is unregistered, and
                    // OnApply then registers the new model's monitor and repaints at once.
                    if (_model != null && IsActived)
                        _monitoring.RegisterMonitor(_monitoring.Monitors[_monitorIndex], false);
                    _model = value;
                    if (IsActived)
                        OnApply();
                }
            }
        }

        public bool IsActived
        {
            get { return _isActived; }
            set
            {
                if (_isActived != value)
                {
                    _isActived = value;
                    // Activating runs OnApply. Deactivating only unregisters the current monitor
                    // and leaves the light as it is.
                    if (_isActived)
                        OnApply();
                    else
                        _monitoring.RegisterMonitor(_monitoring.Monitors[_monitorIndex], false);
                }
            }
        }

        public void OnApply()
        {
            MonitorIndex = _model.MonitorIndex;
            // Sets the field directly so the IsActived setter is not re-entered.
            _isActived = true;
            var m = _monitoring.Monitors[_monitorIndex];
            _monitoring.RegisterMonitor(m, true);
            // Paints once with the current value instead of waiting for the next change.
            UpdateLight(_monitoring.GetValue(m));
        }

        public int MonitorIndex
        {
            get { return _monitorIndex; }
            set
            {
                if (_monitorIndex != value)
                {
                    // Swaps the registration even while the zone is inactive.
                    _monitoring.RegisterMonitor(_monitoring.Monitors[_monitorIndex], false);
                    _monitoring.RegisterMonitor(_monitoring.Monitors[value], true);
                    _monitorIndex = value;
                }
            }
        }

        private void onMonitorChanged(object sender, int value)
        {
            if (!IsActived)
                return;

            // Events whose sender is not a PropertyNameEnum, or is a different monitor, are
            // ignored.
            if (sender is PropertyNameEnum)
            {
                var name = (PropertyNameEnum)sender;
                if (name == _monitoring.Monitors[_monitorIndex])
                    UpdateLight(value);
            }
        }

        public void UpdateLight(int value)
        {
            _ledCtrl?.SetTempLight(Zone, GetTempColor(value));
        }

        /// <summary>
        /// Colours are fixed at or below TempL, exactly at TempM, and at or above TempH. Between
        /// them the colour is interpolated linearly with integer division. Example: L=30 red, M=50
        /// blue, current 40 gives red 10*(-255)/20+255=128 and blue 10*255/20=127.
        /// </summary>
        public Color GetTempColor(int current)
        {
            var colorL = (Color)ColorConverter.ConvertFromString(_model.ColorL);
            var colorM = (Color)ColorConverter.ConvertFromString(_model.ColorM);
            var colorH = (Color)ColorConverter.ConvertFromString(_model.ColorH);

            int tempL = _model.TempL;
            int tempM = _model.TempM;
            int tempH = _model.TempH;

            if (current <= tempL)
                return colorL;
            if (current == tempM)
                return colorM;
            if (current >= tempH)
                return colorH;
            // Alpha is always full, whatever the model's colours carry.
            float alpha = (float)(0xFF);

            float red, green, blue;
            if (current < tempM)
            {
                red = (current - tempL) * (colorM.R - colorL.R) / (tempM - tempL) + colorL.R;
                green = (current - tempL) * (colorM.G - colorL.G) / (tempM - tempL) + colorL.G;
                blue = (current - tempL) * (colorM.B - colorL.B) / (tempM - tempL) + colorL.B;
                return Color.FromArgb((byte)alpha, (byte)red, (byte)green, (byte)blue);
            }

            red = (current - tempM) * (colorH.R - colorM.R) / (tempH - tempM) + colorM.R;
            green = (current - tempM) * (colorH.G - colorM.G) / (tempH - tempM) + colorM.G;
            blue = (current - tempM) * (colorH.B - colorM.B) / (tempH - tempM) + colorM.B;
            return Color.FromArgb((byte)alpha, (byte)red, (byte)green, (byte)blue);
        }

    }
}
