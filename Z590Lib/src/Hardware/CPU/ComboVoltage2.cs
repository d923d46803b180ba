/*
 * Pairs the mailbox controller with a second IVoltageCtrl. Override targets go to that inner
 * control, while adaptive target and offset go to the mailbox. Monitoring, the override state and
 * the OverrideTarget slider range all come from the inner control. Its MonitorChanged events are
 * raised again with this object as sender.
 */
using System;
using Z590Lib.Hardware.LPC;

namespace Z590Lib.Hardware.CPU
{
    public class ComboVoltage2 : ComboVoltageBase, IVoltageCtrl
    {
        public ComboVoltage2(string name, MailboxVolCtrl mailboxVol, IVoltageCtrl voltageCtrl, ControlMode controlMode = ControlMode.Default):
                    base(name, mailboxVol, controlMode)
        {
            VoltageCtrl = voltageCtrl;
            if (voltageCtrl.IsSupportMonitor)
                voltageCtrl.MonitorChanged += monitorChangedHandler;
            // The inner range is stored as this object's OverrideTarget range, so isCorrectSetting
            // and getReg check override text against the inner grid.
            _controlRanges.Add(ControlMode.OverrideTarget, voltageCtrl.GetControlRange(ControlMode.OverrideTarget));
            IsInitialized = true;
        }

        public IVoltageCtrl VoltageCtrl { get; private set; }

        private void monitorChangedHandler(object sender, string e)
        {
            MonitorChanged?.Invoke(this, e);
        }

        public bool IsOverride { get { return VoltageCtrl.IsOverride; } }
        public bool IsSupportMonitor { get { return VoltageCtrl.IsSupportMonitor; } }
        public bool IsMonitoring { get { return VoltageCtrl.IsMonitoring; } set { VoltageCtrl.IsMonitoring = value; } }
        public string Monitor { get { return VoltageCtrl.Monitor; } }
        public event EventHandler<string> MonitorChanged;

        public int GetItemsIndex(ControlMode mode, bool isDefault = false)
        {
            // OverrideTarget indexes come from the inner control, which compares against its own
            // cached device value.
            if (mode == ControlMode.OverrideTarget)
                return VoltageCtrl.GetItemsIndex(mode, isDefault);

            var controlRange = GetControlRange(mode);
            if (controlRange.items == null)
                return 0;

            if (isDefault && !_isNoDefault)
                return controlRange.defaultIndex;

            var vol = mode == ControlMode.AdaptiveOffset ? MailboxVolCtrl.OffsetVol : MailboxVolCtrl.TargetVol;
            var index = 0;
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
            if (!isCorrectSetting())
                return false;

            // Set before branching: when the inner control is an ISL control in OverrideTarget
            // mode, setting false clears the override bits on the device.
            VoltageCtrl.IsOverrideUI = IsOverrideUI;

            if (IsOverrideUI)
            {
                // VoltageUI is copied so the inner Apply parses the same text. With && below, the
                // inner Apply runs only if clearing the mailbox succeeded.
                VoltageCtrl.VoltageUI = VoltageUI;
                // Adaptive 모드에서 함께 사용할 수 없으므로 off 시켜준다.
                return MailboxVolCtrl.SetVoltage(false, 0, 0) && VoltageCtrl.Apply();
            }
            else
            {
                ushort vol;
                // A string off its grid yields the default register here rather than stopping the
                // write.
                getReg(ControlMode.AdaptiveTarget, VoltageUI, out vol);

                ushort off;
                getReg(ControlMode.AdaptiveOffset, OffsetUI, out off);

                return MailboxVolCtrl.SetVoltage(false, vol, off);
            }
        }
    }
}
