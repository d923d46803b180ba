/*
 * Holds the state shared by the mailbox-based voltage controls: name, mode, the UI strings and one
 * slider range per ControlMode. SetControlRange builds each range as display strings plus a map
 * from millivolt keys to register codes from MailboxVolCtrl.CalcOutputReg. getReg turns UI text
 * back into a register through that map. isCorrectSetting uses getReg to check the strings before
 * derived classes write anything. Each mode a derived Apply uses needs its range set first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Z590Lib.Hardware.LPC;

namespace Z590Lib.Hardware.CPU
{
    public class ComboVoltageBase
    {
        public MailboxVolCtrl MailboxVolCtrl { get; private set; }

        public ComboVoltageBase(string name, MailboxVolCtrl mailboxVol, ControlMode controlMode = ControlMode.Default)
        {
            Name = name;
            MailboxVolCtrl = mailboxVol;

            ControlMode = controlMode;
            // AdaptiveOffset has no override, so the UI flag starts false and the offset text is
            // checked.
            if (controlMode == ControlMode.AdaptiveOffset)
                IsOverrideUI = false;
            _controlRanges = new Dictionary<ControlMode, Range>();
        }

        protected bool isCorrectSetting()
        {
            ushort overrideVol;
            // The target string is checked against the override or adaptive grid, as the UI flag
            // selects; AdaptiveOffset instances have no target to check.
            if (ControlMode != ControlMode.AdaptiveOffset)
            {
                var mode = IsOverrideUI ? ControlMode.OverrideTarget : ControlMode.AdaptiveTarget;
                if (!getReg(mode, VoltageUI, out overrideVol))
                    return false;
            }

            ushort offsetVol;
            if (!IsOverrideUI && !getReg(ControlMode.AdaptiveOffset, OffsetUI, out offsetVol))
                return false;

            return true;
        }

        protected bool getReg(ControlMode mode, string str, out ushort reg)
        {
            var controlRange = GetControlRange(mode);
            // E.g. with defaultVol 500 this returns values[500]. Other text is parsed as volts, so
            // "1.000" becomes key 1000.
            if (str == "Default")
            {
                reg = controlRange.values[controlRange.defaultVol];
                return true;
            }
            try
            {
                // The cast truncates; a number not on the step grid misses the key and lands in
                // the catch.
                var mv = (int)(float.Parse(str) * 1000);
                reg = controlRange.values[mv];
                return true;
            }
            catch (Exception) { }
            // Text that does not parse, or lies off the step grid, yields the default register (0
            // when there is no default) and false.
            controlRange.values.TryGetValue(controlRange.defaultVol, out reg);
            return false;
        }

        protected Dictionary<ControlMode, Range> _controlRanges;

        public Range GetControlRange(ControlMode controlMode)
        {
            // A mode never set returns a new, unfilled Range; GetItemsIndex tests its items for
            // null.
            if (_controlRanges.Keys.Contains(controlMode))
                return _controlRanges[controlMode];
            
            return new Range();
        }

        /// <summary>
        /// Set once any range is built with a negative default and never cleared, so GetItemsIndex
        /// then ignores isDefault for every mode of this instance.
        /// </summary>
        protected bool _isNoDefault;

        /// <summary>
        /// Example: min 800, max 1000, step 100, defaultVol 500 gives items "Default", "0.800",
        /// "0.900", "1.000" with keys 500, 800, 900, 1000 and defaultIndex 0. With defaultVol 900
        /// instead, there is no "Default" entry and defaultIndex is 1.
        /// </summary>
        public void SetControlRange(ControlMode controlMode, int min, int max, int step, int defaultVol = 0)
        {
            var range = new Range()
            {
                mode = controlMode,
                min = min,
                max = max,
                step = step,
                defaultVol = defaultVol
            };

            if (defaultVol < 0)
            {
                _isNoDefault = true;
                range.defaultIndex = 0;
            }

            var index = 0;
            var items = new List<string>();
            var values = new Dictionary<int, ushort>();
            // Only a non-negative default below min gets its own "Default" entry. Its register is
            // the number itself, not a CalcOutputReg result.
            if (defaultVol < min && defaultVol >= 0)
            {
                items.Add("Default");
                values.Add(defaultVol, (ushort)defaultVol);
                range.defaultIndex = 0;
                index++;
            }

            // Keys are millivolts on the step grid starting at min; step must be positive for the
            // loop to end.
            for (int i = min; i <= max; i = i + step)
            {
                var mv = i / 1000f;
                items.Add(mv.ToString("0.000"));
                var reg = MailboxVolCtrl.CalcOutputReg(i);
                values.Add(i, reg);

                if (defaultVol == i)
                    range.defaultIndex = index;

                index++;
            }
            range.items = items;
            range.values = values;

            // Calling again for the same mode replaces the earlier range.
            if (_controlRanges.Keys.Contains(controlMode))
                _controlRanges[controlMode] = range;
            else
                _controlRanges.Add(controlMode, range);
        }

        public string Name { get; private set; }
        public bool IsInitialized { get; protected set; }

        public ControlMode ControlMode { get; private set; }

        public List<string> GetItems(ControlMode controlMode)
        {
            return GetControlRange(controlMode).items;
        }

        public bool IsOverrideUI { get; set; }
        public string VoltageUI { get; set; }
        public string OffsetUI { get; set; }

        public int VoltageLimit { get; set; }

        /// <summary>
        /// Flags an adaptive setting whose target plus offset, both in millivolts, exceeds
        /// VoltageLimit. Override mode, "Default" text and other modes give false. E.g. VoltageUI
        /// "1.200" with offset "0.100" sums to 1300, above a limit of 1250, so the result is true.
        /// </summary>
        public bool IsVoltageIncorrect(ControlMode mode, string vol)
        {
            var ret = false;
            if (IsOverrideUI == false && vol != "Default")
            {
                switch (mode)
                {
                    case ControlMode.AdaptiveTarget:
                        {
                            var tvol = (int)(float.Parse(vol) * 1000);
                            var tofs = (int)(float.Parse(OffsetUI) * 1000);

                            if (tvol + tofs > VoltageLimit)
                                ret = true;
                        }
                        break;

                    case ControlMode.AdaptiveOffset:
                        // A default target has no number to add, so the offset is not limited on
                        // its own.
                        if (VoltageUI != "Default")
                        {
                            var tvol = (int)(float.Parse(VoltageUI) * 1000);
                            var tofs = (int)(float.Parse(vol) * 1000);

                            if (tvol + tofs > VoltageLimit)
                                ret = true;
                        }
                        break;
                }
            }
            return ret;
        }
    }
}
