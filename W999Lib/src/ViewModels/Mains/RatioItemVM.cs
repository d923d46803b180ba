/*
 * Bindable multiplier entry shown as "x" plus the value, clamped from below by MinLimit. Assigning
 * Ratio raises RatioChanged for enabled items, while SetRatio changes the displayed value without
 * clamping or raising the event.
 */
using Prism.Mvvm;
using System;

namespace W999Lib.ViewModels.Mains
{
    internal class RatioItemVM : BindableBase
    {
        #region Event
        public event EventHandler<int> RatioChanged;
        #endregion

        #region Construct
        /// <summary>
        /// Ratio is assigned last so its setter already sees MinLimit and IsEnabled; any
        /// RatioChanged raised here has no subscribers yet.
        /// </summary>
        public RatioItemVM(string name, int index, int min, int max, int value, int minLimit, bool isEnabled = true)
        {
            Name = name;
            Index = index;
            // RatioMin and RatioMax are only stored; the Ratio setter enforces MinLimit alone,
            // with no upper bound.
            RatioMin = min;
            RatioMax = max;
            IsEnabled = isEnabled;
            MinLimit = minLimit;
            Ratio = value;
        }
        #endregion

        #region Propertie
        public string Name { get; private set; }
        public int Index { get; private set; }
        public bool IsEnabled { get; private set; }
        public int RatioMin { get; private set; }
        public int RatioMax { get; private set; }
        public int MinLimit { get; private set; }

        public string RatioStr { get { return "x" + _ratio.ToString(); } }
        //When user change, RatioChanged will be invoked.
        int _ratio;
        public int Ratio
        {
            get { return _ratio; }
            set
            {
                // For example, with MinLimit 8 a value of 5 becomes 8, while 60 passes unchanged.
                int v = Math.Max(value, MinLimit);
                if (_ratio != v)
                {
                    _ratio = v;
                    if (IsEnabled)
                    {
                        RatioChanged?.Invoke(this, _ratio);
                    }
                }
                // Raised even when the value did not change, so a binding that pushed a value
                // below the limit is refreshed to show the clamped one.
                RaisePropertyChanged("Ratio");
                RaisePropertyChanged("RatioStr");
            }
        }

        /// <summary>
        /// Set Ratio without invoke RatioChanged.
        /// </summary>
        /// <param name="ratio"></param>
        public void SetRatio(int ratio)
        {
            // Bypasses the MinLimit clamp as well as the event.
            _ratio = ratio;
            RaisePropertyChanged("Ratio");
            RaisePropertyChanged("RatioStr");
        }
        #endregion
    }
}
