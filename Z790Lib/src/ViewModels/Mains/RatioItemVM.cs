/*
 * Holds one ratio row clamped to MinLimit..MaxLimit, working as a step control or, with the
 * five-argument constructor, as a combo box listing every allowed ratio. User edits through Ratio,
 * SelectedIndex or the increase and decrease commands raise ValueChanged. SetRatio changes the
 * value without that event, so owners can update linked rows without feedback loops.
 */
using ELeetX.Core.Interfaces;
using Prism.Commands;
using Prism.Mvvm;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System;
using Z790Lib.Views.Mains;

namespace Z790Lib.ViewModels.Mains
{
    class RatioItemVM : BindableBase
    {
        #region -  Private Members  -
        private int _ratio;
        private bool _isComboBox;
        #endregion

        #region -  Public Properties  -
        public ObservableCollection<string> ValueItems { get; } = new ObservableCollection<string>();

        public string Name { get; private set; }

        public int Index { get; private set; }

        public int MinLimit { get; private set; }

        public int MaxLimit { get; private set; }

        public int Ratio
        {
            get { return _ratio; }
            // Clamps the value, raises ValueChanged only when the clamped value differs, and
            // always raises change notices for Ratio and RatioStr. Example: limits 8..60, setting
            // 70 stores 60. It does not move SelectedIndex.
            set
            {
                // 下限
                int ratio = Math.Max(value, MinLimit);
                // 上限
                ratio = Math.Min(ratio, MaxLimit);
                if (_ratio != ratio)
                {
                    _ratio = ratio;
                    ValueChanged?.Invoke(this, _ratio);
                }
            
                RaisePropertyChanged();
                RaisePropertyChanged("RatioStr");
            }
        }

        /// <summary>
        /// Same clamping as Ratio but never raises ValueChanged; in combo mode it also moves the
        /// selection to the new ratio.
        /// </summary>
        public void SetRatio(int ratio)
        {
            // 下限
            int r = Math.Max(ratio, MinLimit);
            // 上限
            r = Math.Min(r, MaxLimit);
            _ratio = r;

            RaisePropertyChanged("Ratio");
            RaisePropertyChanged("RatioStr");

            if (_isComboBox)
            {
                _selectedIndex = _ratios.IndexOf(r);
                RaisePropertyChanged("SelectedIndex");
            }
        }

        public int RatioMin { get; private set; }

        public int RatioMax { get; private set; }

        public string RatioStr => "x" + _ratio;
        #endregion

        #region -  Events  -
        public event EventHandler<int> ValueChanged;
        #endregion

        #region -  Private  -

        /// <summary>
        /// Lists every ratio from MinLimit to MaxLimit, e.g. 8..10 gives "x8", "x9", "x10", then
        /// selects the current ratio, so Ratio must already be set.
        /// </summary>
        private void createItems()
        {
            for (int i = MinLimit; i <= MaxLimit; i++)
            {
                _ratios.Add(i);
                ValueItems.Add("x" + i);
            }

            _selectedIndex = _ratios.IndexOf(Ratio);
        }
        #endregion

        #region -  Constructor  -
        /// <summary>
        /// Step-mode constructor: no list is built, so SelectedIndex is not used. Ratio is set
        /// before any handler can be attached, so that ValueChanged reaches no one.
        /// </summary>
        public RatioItemVM(string name, int index, int min,int max,int value
                           ,int minLimit,int maxLimit)
        {
            Name = name;
            Index = index;
            RatioMin = min;
            RatioMax = max;
            MinLimit = minLimit;
            MaxLimit = maxLimit;
            Ratio = value;

            DecreaseCommand = new DelegateCommand(onDecrease);
            IncreaseCommand = new DelegateCommand(onIncrease);
        }

        /// <summary>
        /// _ratios[i] is the ratio at list position i, which is MinLimit + i.
        /// </summary>
        List<int> _ratios = new List<int>();
        private int _selectedIndex;

        /// <summary>
        /// ComboBox部分
        /// </summary>
        public RatioItemVM(string name, int index, int value, int minLimit, int maxLimit)
        {
            Name = name;
            Index = index;
            MinLimit = minLimit;
            MaxLimit = maxLimit;
            Ratio = value;

            DecreaseCommand = new DelegateCommand(onDecrease);
            IncreaseCommand = new DelegateCommand(onIncrease);

            _isComboBox = true;
            createItems();
        }

        #endregion

        #region -  ComboBox  -
        public int SelectedIndex
        {
            get => _selectedIndex;
            set
            {
                // A new index is turned back into a ratio through _ratios and reported with
                // ValueChanged; no clamping is needed because the list holds only allowed values.
                if (SetProperty(ref _selectedIndex, value))
                {
                    _ratio = _ratios[_selectedIndex];
                    ValueChanged?.Invoke(this, _ratio);
                }
            }
        }
        #endregion

        #region -  Commands  -

        public DelegateCommand DecreaseCommand { get; private set; }

        public DelegateCommand IncreaseCommand { get; private set; }
        #endregion

        #region -  Command Actions  -
        private void onDecrease()
        {
            // The bound check on _ratio keeps the index inside the list; in combo mode the step
            // moves the selection so SelectedIndex and the ratio stay matched.
            if (_ratio > MinLimit)
            {
                if (_isComboBox)
                {
                    SelectedIndex = _selectedIndex - 1;
                    return;
                }

                Ratio = _ratio - 1;
            }
        }

        private void onIncrease()
        {
            if (_ratio < MaxLimit)
            {
                if (_isComboBox)
                {
                    SelectedIndex = _selectedIndex + 1;
                    return;
                }

                Ratio = _ratio + 1;
            }
        }
        #endregion
    }
}
