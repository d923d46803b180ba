/*
 * Holds one adjustable ratio for a bound view. The value is clamped to MinLimit..MaxLimit, stepped
 * by one through the two commands, shown through RatioStr, and reported through RatioChanged when
 * enabled. SetRatio writes a value with no clamping and no event.
 */
using Prism.Commands;
using Prism.Mvvm;
using System;

namespace Z590Lib.ViewModels.Mains
{
	class RatioItemVM : BindableBase
	{
		private int _ratio;

		public event EventHandler<int> RatioChanged;

		public RatioItemVM(string name, int index, int min, int max, int value,
			int minLimit, int maxLimit, bool isEnabled = true)
		{
			Name = name;
			Index = index;
			RatioMin = min;
			RatioMax = max;
			IsEnabled = isEnabled;
			MinLimit = minLimit;
			MaxLimit = maxLimit;
			// Assigned after the limits so the setter clamps it. No handler can be attached yet,
			// so no RatioChanged is raised.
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
		public string RatioStr
		{
			get
			{
				if (IsBclk)
				{
					// A BCLK value is kept in hundredths, so 10000 shows as "100.00". A plain
					// ratio of 45 shows as "x45".
					return (_ratio / 100f).ToString("0.00");
				}
				return "x" + (_ratio).ToString();
			}
		}
		public int Ratio
		{
			get { return _ratio; }
			set
			{
				int ratio = Math.Max(value, MinLimit);
				ratio = Math.Min(ratio, MaxLimit);
				if (_ratio != ratio)
				{
					_ratio = ratio;
					if (IsEnabled)
					{
						RatioChanged?.Invoke(this, _ratio);
					}
				}
				// Raised even when the value did not change, so a view that sent an out-of-range
				// number reads back the clamped one.
				RaisePropertyChanged("Ratio");
				RaisePropertyChanged("RatioStr");
			}
		}

		public void SetRatio(int ratio)
		{
			_ratio = ratio;
			RaisePropertyChanged("Ratio");
			RaisePropertyChanged("RatioStr");
		}

		public DelegateCommand DecreaseCommand { get; private set; }
		private void onDecrease()
		{
			if (_ratio > MinLimit)
			{
				Ratio = _ratio - 1;
			}
		}

		public DelegateCommand IncreaseCommand { get; private set; }
		private void onIncrease()
		{
			if (_ratio < MaxLimit)
			{
				Ratio = _ratio + 1;
			}
		}
	}
}
