/*
 * Holds an editable copy of one fan's settings, loaded from an IFanControl when constructed and
 * pushed back only when Apply is called, so edits stay local until then. GetProfile and SetProfile
 * turn the same fields into and out of a pipe-separated text profile. SetProfile changes only the
 * in-memory fields, so a caller must follow it with Apply to reach the hardware. Fans whose name
 * contains CPU still load a mode, but it is never put in a profile or written back.
 */
using ELeetX.Core.Enums;
using SmartFan.UI.Interfaces;
using System;
using System.Collections.Generic;
using System.Windows;

namespace SmartFan.UI.Models
{
    public class FanModel
    {
        /// <summary>
        /// Shared by the constructor and Apply; the model holds no other link to the hardware.
        /// </summary>
        private IFanControl _fanControl;

        private const string MODE = "Mode";
        private const string SOURCE = "Source";
        private const string PWM = "Pwm";
        private const string TOLERANCE = "Tolerance";
        private const string STEP_UP = "StepUp";
        private const string STEP_DOWN = "StepDown";
        private const string NODES = "Nodes";
        private const string IS_MANUAL = "IsManual";
        private const string IS_ADVANCED = "IsAdvanced";

        public PropertyNameEnum PropertyName { get; private set; }
        public bool IsFanModeSupported { get; private set; }

        public bool IsFanManual { get; set; }
        public bool IsSmartAdvanced { get; set; }

        public int FanMode { get; set; }
        public PropertyNameEnum FanSource { get; set; }
        public int FanPWM { get; set; }
        public int Tolerance { get; set; }
        public int StepUp { get; set; }
        public int StepDown { get; set; }
        public Point[] Nodes { get; set; }

        public FanModel(PropertyNameEnum propertyName, IFanControl fanControl)
        {
            _fanControl = fanControl;
            PropertyName = propertyName;
            // The mode is treated as fixed for any fan whose enum name contains "CPU", and this
            // flag gates Mode in both Apply and GetProfile.
            IsFanModeSupported = (propertyName.ToString().Contains("CPU")) ? false : true;

            FanMode = _fanControl.GetFanMode(propertyName);
            FanSource = _fanControl.GetFanSource(propertyName);
            FanPWM = _fanControl.GetFanPwm(propertyName);
            Tolerance = _fanControl.GetTolerance(propertyName);
            StepUp = _fanControl.GetStepUp(propertyName);
            StepDown = _fanControl.GetStepDown(propertyName);
            // Copied into a new array, so edits to Nodes, including SetProfile's in-place point
            // updates, never touch the array that GetNodes returned.
            List<Point> nodes = new List<Point>(_fanControl.GetNodes(propertyName));
            Nodes = nodes.ToArray();
            IsFanManual = _fanControl.GetFanManual(propertyName);
            IsSmartAdvanced = _fanControl.GetSmartAdvanced(propertyName);
        }

        /// <summary>
        /// Writes every field to the control in a fixed order, with the curve before the manual and
        /// advanced flags; the returned bools are not examined.
        /// </summary>
        public void Apply()
        {
            if (IsFanModeSupported)
            {
                _fanControl.SetFanMode(PropertyName, FanMode);
            }

            _fanControl.SetFanSource(PropertyName, FanSource);
            _fanControl.SetFanPwm(PropertyName, FanPWM);
            _fanControl.SetTolerance(PropertyName, Tolerance);
            _fanControl.SetStepUp(PropertyName, StepUp);
            _fanControl.SetStepDown(PropertyName, StepDown);
            _fanControl.SetNodes(PropertyName, Nodes);

            _fanControl.SetFanManual(PropertyName, IsFanManual);
            _fanControl.SetSmartAdvanced(PropertyName, IsSmartAdvanced);
        }

        /// <summary>
        /// Builds key:value pairs joined by '|', with Nodes last as a flat X,Y list, for example
        /// "Pwm:50|...|IsAdvanced:False|Nodes:30,20,60,50" for two points.
        /// </summary>
        public string GetProfile()
        {
            string profile = "";

            if (IsFanModeSupported)
            {
                profile += MODE + ":" + FanMode.ToString() + "|";
            }

            profile += SOURCE + ":" + FanSource.ToString() + "|";
            profile += PWM + ":" + FanPWM.ToString() + "|";
            profile += TOLERANCE + ":" + Tolerance.ToString() + "|";
            profile += STEP_UP + ":" + StepUp.ToString() + "|";
            profile += STEP_DOWN + ":" + StepDown.ToString() + "|";

            profile += IS_MANUAL + ":" + (IsFanManual ? "True" : "False") + "|";
            profile += IS_ADVANCED + ":" + (IsSmartAdvanced ? "True" : "False") + "|";

            profile += NODES + ":";
            int count = Nodes.Length;
            for (int i = 0; i < count; i++)
            {
                profile += Nodes[i].X.ToString() + "," + Nodes[i].Y.ToString();
                // No comma follows the last pair, so the split in SetProfile yields exactly two
                // values per point.
                profile += (i == count - 1) ? "" : ",";
            }

            return profile;
        }

        /// <summary>
        /// Parses text in GetProfile's format; any key may be absent, and that field then keeps its
        /// current value. Each '|' item must contain a ':', and each key may appear only once,
        /// since Dictionary.Add throws on a repeat.
        /// </summary>
        public void SetProfile(string profile)
        {
            string[] items = profile.Split(new char[] { '|' });
            Dictionary<string, string> itemPairs = new Dictionary<string, string>();
            foreach (string item in items)
            {
                string[] vals = item.Split(new char[] { ':' });
                itemPairs.Add(vals[0], vals[1]);
            }

            if (itemPairs.ContainsKey(NODES))
            {
                string[] nodeVals = itemPairs[NODES].Split(new char[] { ',' });
                // Points are replaced only when the count matches the current curve, so 4 points
                // need 8 values; a profile from a curve of another length leaves Nodes unchanged.
                if (nodeVals.Length == (Nodes.Length * 2))
                {
                    int index = 0;
                    for (int i = 0; i < Nodes.Length; i++)
                    {
                        // Nodes is an array, so assigning to a point's X and Y changes the stored
                        // element in place.
                        Nodes[i].X = int.Parse(nodeVals[index++]);
                        Nodes[i].Y = int.Parse(nodeVals[index++]);
                    }
                }
            }

            if (itemPairs.ContainsKey(MODE))
            {
                // Mode is read even for a CPU-named fan, but Apply still skips writing it there.
                FanMode = int.Parse(itemPairs[MODE]);
            }

            PropertyNameEnum tmp;
            if (itemPairs.ContainsKey(SOURCE))
            {
                // An unknown source name keeps the current source instead of throwing.
                if (Enum.TryParse<PropertyNameEnum>(itemPairs[SOURCE], out tmp))
                {
                    FanSource = tmp;
                }
            }

            if (itemPairs.ContainsKey(PWM))
            {
                FanPWM = int.Parse(itemPairs[PWM]);
            }

            if (itemPairs.ContainsKey(TOLERANCE))
            {
                Tolerance = int.Parse(itemPairs[TOLERANCE]);
            }

            if (itemPairs.ContainsKey(STEP_UP))
            {
                StepUp = int.Parse(itemPairs[STEP_UP]);
            }

            if (itemPairs.ContainsKey(STEP_DOWN))
            {
                StepDown = int.Parse(itemPairs[STEP_DOWN]);
            }

            if (itemPairs.ContainsKey(IS_MANUAL))
            {
                // Any text other than exactly "True" reads as false.
                IsFanManual = (itemPairs[IS_MANUAL] == "True") ? true : false;
            }

            if (itemPairs.ContainsKey(IS_ADVANCED))
            {
                IsSmartAdvanced = (itemPairs[IS_ADVANCED] == "True") ? true : false;
            }
        }
    }
}
