using ELeetX.Core.Enums;
using SmartFan.Hardware;
using SmartFan.Interfaces;
using System;

namespace X570Lib.Models.Fans
{
    /// <summary>
    /// The board's fans as the EC's smart fan control (SmartFan) drives them. A fan is one of the
    /// mainboard's fan monitors, reached by its index.
    /// </summary>
    public class FanControl
    {
        private static readonly Lazy<FanControl> _lazyInstance = new Lazy<FanControl>(() => new FanControl());
        public static FanControl Instance { get { return _lazyInstance.Value; } }
        private readonly ISmartFan _smartFan;

        /// <summary>
        /// Supported when the EC reports a fan control version of 3 or more.
        /// </summary>
        private FanControl()
        {
            _smartFan = MySmartFan.Instance;
            IsSupported = _smartFan.Initialize();
        }

        public bool IsSupported { get; }

        /// <summary>
        /// Gives the fan back to the EC's smart control in its standard mode; a name the board has
        /// no fan monitor of changes nothing.
        /// </summary>
        public void LoadDefault(PropertyNameEnum name)
        {
            var monitor = ELeetXCtrl.Instance.Mainboard?.SuperIOmain.FanMonitors.Find(m => m.PropertyName == name);
            if (!IsSupported || monitor == null)
                return;
            _smartFan.SetFanControl(monitor.Index, false);
            _smartFan.SetSmartFanMode(monitor.Index, false);
        }

        /// <summary>
        /// Does nothing when unsupported.
        /// </summary>
        public void ApplyToFlash()
        {
            if (IsSupported)
                _smartFan.ApplyToFlash();
        }
    }
}
