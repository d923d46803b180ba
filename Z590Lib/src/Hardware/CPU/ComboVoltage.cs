/*
 * Drives one CPU voltage through the mailbox controller and, when a CPU or SuperIO reader is
 * given, polls a live reading once a second. Each constructor picks one reading source and hooks
 * the matching tick handler. The shared _monitor value changes only when a tick sees a different
 * number, and only then is MonitorChanged raised. Apply checks the UI strings through the base
 * class and turns them into register codes with getReg. It compares them with what the mailbox
 * already holds and writes only when something differs.
 */
using System;
using System.Timers;
using Z590Lib.Hardware.LPC;

namespace Z590Lib.Hardware.CPU
{
    public class ComboVoltage : ComboVoltageBase, IVoltageCtrl
    {
        private Timer _timer = null;
        /// <summary>
        /// Last reading after dividing the source value by 1000; shared by both tick handlers and
        /// formatted by Monitor.
        /// </summary>
        private float _monitor = 0f;
        private ISuperIO _superIO = null;
        private int _index;
        private ISupportCPU _cpu;

        /// <summary>
        /// only CPU monitor
        /// </summary>
        public ComboVoltage(string name, ISupportCPU cpu, MailboxVolCtrl mailboxVol, ControlMode controlMode = ControlMode.Default) :
            base(name, mailboxVol, controlMode)
        {
            _cpu = cpu;
            
            if (_cpu != null)
            {
                // Each constructor wires only one source; this one uses the CPU Vcore reading.
                // Without a CPU, _timer stays null, so IsMonitoring may only be used when
                // IsSupportMonitor is true.
                _timer = new Timer(1000);
                _timer.Elapsed += timerTick;
            }
            IsInitialized = true;
        }

        /// <summary>
        /// Others. maybe ISuperIO supported.
        /// </summary>
        public ComboVoltage(string name, MailboxVolCtrl mailboxVol, ISuperIO superIO = null, int index = 0, ControlMode controlMode = ControlMode.Default) :
            base(name, mailboxVol, controlMode)
        {
            _superIO = superIO;
            _index = index;

            if (_superIO != null)
            {
                _timer = new Timer(1000);
                _timer.Elapsed += timerTickSuperIO;
            }
            IsInitialized = true;
        }

        private void timerTickSuperIO(object sender, System.EventArgs e)
        {
            if (_superIO == null)
            {
                _timer.Stop();
                return;
            }

            // E.g. a reading of 1234 becomes 1.234, and Monitor then returns "1.234".
            float temp = _superIO.GetVoltage(_index) / 1000f;
            if (temp != _monitor)
            {
                _monitor = temp;
                // System.Timers.Timer raises Elapsed on a thread-pool thread, so subscribers may
                // be called off the UI thread.
                MonitorChanged?.Invoke(this, Monitor);
            }
        }

        private void timerTick(object sender, System.EventArgs e)
        {
            if (_cpu == null)
            {
                _timer.Stop();
                return;
            }

            float temp = _cpu.ReadVcoreVoltage() / 1000f;
            if (temp != _monitor)
            {
                _monitor = temp;
                MonitorChanged?.Invoke(this, Monitor);
            }
        }

        /// <summary>
        /// In AdaptiveOffset mode this is false whatever the mailbox reports.
        /// </summary>
        public bool IsOverride { get { return ControlMode != ControlMode.AdaptiveOffset && MailboxVolCtrl.IsOverride; } }
        public bool IsSupportMonitor { get { return _cpu != null || _superIO != null; } }
        public bool IsMonitoring
        {
            get { return _timer.Enabled; }
            set
            {
                if (_timer.Enabled != value)
                {
                    _timer.Enabled = value;
                    // Runs one tick at once so Monitor holds a fresh value before the first 1000
                    // ms interval passes.
                    if (value)
                    {
                        if (_cpu != null)
                            timerTick(null, null);
                        if (_superIO != null)
                            timerTickSuperIO(null, null);
                    }
                }
            }
        }

        public string Monitor { get { return _monitor.ToString("0.000"); } }
        public event EventHandler<string> MonitorChanged;

        public int GetItemsIndex(ControlMode mode, bool isDefault = false)
        {
            // Returns the slider index of the value the mailbox now holds: the offset register for
            // AdaptiveOffset, the target register otherwise. A mode with no items gives 0, and a
            // value not on the grid falls back to the default index.
            var controlRange = GetControlRange(mode);
            if (controlRange.items == null)
                return 0;

            if (isDefault && !_isNoDefault)
                return controlRange.defaultIndex;

            var vol = mode == ControlMode.AdaptiveOffset ? MailboxVolCtrl.OffsetVol : MailboxVolCtrl.TargetVol;
            var index = 0;
            // Compares register codes, not millivolt keys; the position in values is used as the
            // index into items, which SetControlRange fills in the same loop.
            foreach (var item in controlRange.values.Values)
            {
                if (item == vol)
                    return index;
                index++;
            }
            return controlRange.defaultIndex;
        }

        public bool Apply()
        {
            // Stops before any bus traffic when VoltageUI or OffsetUI is not on the grid of the
            // mode in use.
            if (!isCorrectSetting())
                return false;

            bool bOverride;
            ushort overrideVol; ushort offsetVol;
            MailboxVolCtrl.GetVoltage(out bOverride, out overrideVol, out offsetVol);
            var isChanged = false;

            // A switch between override and adaptive alone is enough to force a write.
            if (IsOverrideUI != MailboxVolCtrl.IsOverride)
                isChanged = true;
            // Zeroing sends the part that does not apply as 0: the offset in override, the target
            // in AdaptiveOffset mode.
            overrideVol = offsetVol = 0;
            if (ControlMode != ControlMode.AdaptiveOffset)
            {
                // E.g. IsOverrideUI true and VoltageUI "1.250" give the OverrideTarget register
                // stored under key 1250, sent with offset 0.
                var mode = IsOverrideUI ? ControlMode.OverrideTarget : ControlMode.AdaptiveTarget;
                getReg(mode, VoltageUI, out overrideVol);
                if (overrideVol != MailboxVolCtrl.TargetVol)
                    isChanged = true;
            }

            if (IsOverrideUI == false)
            {
                getReg(ControlMode.AdaptiveOffset, OffsetUI, out offsetVol);
                if (offsetVol != MailboxVolCtrl.OffsetVol)
                    isChanged = true;
            }
            var ret = true;
            // The mailbox is written only when a compared value differs; an unchanged setting
            // returns true with no write.
            if (isChanged && !MailboxVolCtrl.SetVoltage(IsOverrideUI, overrideVol, offsetVol))
                ret = false;
            return ret;
        }
    }
}
