/*
 * Models one adjustable ratio entry with a clamped value, step buttons and a change event for
 * listeners. The value is kept within MinLimit and MaxLimit and shown either as a multiplier or as
 * a two-decimal clock value.
 */
using Prism.Commands;
using Prism.Mvvm;
using System;

namespace Z490Lib.ViewModels.Mains
{
    class RatioItemVM : BindableBase
    {
        public event EventHandler<int> RatioChanged;
        private int _ratio;
        /// <summary>
        /// Limits and IsEnabled are assigned before Ratio so the initial value is clamped against
        /// them.
        /// </summary>
        public RatioItemVM(string name, int index, int min, int max, int value,
            int minLimit, int maxLimit, bool isEnabled = true)
        {
            Name = name; Index = index;
            RatioMin = min; RatioMax = max; IsEnabled = isEnabled;
            MinLimit = minLimit; MaxLimit = maxLimit;
            Ratio = value;
            DecreaseCommand = new DelegateCommand(onDecrease);
            IncreaseCommand = new DelegateCommand(onIncrease);
        }

        public string Name { get; private set; }
        public int Index { get; private set; }
        public bool IsBclk { get; set; }
        public bool IsEnabled { get; private set; }
        public int RatioMin { get; private set; }
        public int RatioMax { get; private set; }
        public int MinLimit { get; private set; }
        public int MaxLimit { get; private set; }
        /// <summary>
        /// A clock entry shows hundredths, for example 10000 becomes 100.00; others show x45 for
        /// 45.
        /// </summary>
        public string RatioStr => IsBclk ? (1f * _ratio / 100).ToString("0.00") : $"x{_ratio}";
        public int Ratio
        {
            get => _ratio;
            set
            {
                // Clamp to the limits, for example MinLimit 8, MaxLimit 50 and value 60 store 50.
                int ratio = Math.Max(value, MinLimit); ratio = Math.Min(ratio, MaxLimit);
                if (_ratio != ratio)
                {
                    _ratio = ratio;
                    if (IsEnabled) { RatioChanged?.Invoke(this, _ratio); }
                }
                // Raised even when unchanged, so a binding snaps back to the clamped value.
                RaisePropertyChanged("Ratio"); RaisePropertyChanged("RatioStr");
            }
        }

        /// <summary>
        /// Writes the value without clamping and without raising RatioChanged.
        /// </summary>
        public void SetRatio(int ratio)
        { _ratio = ratio; RaisePropertyChanged("Ratio"); RaisePropertyChanged("RatioStr"); }

        public DelegateCommand DecreaseCommand { get; private set; }
        public DelegateCommand IncreaseCommand { get; private set; }
        private void onDecrease() { if (_ratio > MinLimit) { Ratio = _ratio - 1; } }
        private void onIncrease() { if (_ratio < MaxLimit) { Ratio = _ratio + 1; } }
    }
}
