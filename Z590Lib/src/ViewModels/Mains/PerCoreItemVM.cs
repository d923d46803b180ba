/*
 * One per-core row with a ratio picker and optional voltage pickers. The ratio is kept both as a
 * value and as an index into "xN" strings built from the inclusive range given at construction.
 * Voltages are indexes into three lists (adaptive target, override target, offset) that
 * CreateVoltage builds from Range dictionaries; CreateVoltage must run before any voltage member
 * is used. Index setters write the chosen value into the shared CoreVoltage and raise
 * VoltageChanged with 0. When target plus offset exceeds VoltageLimit, they raise it with -1, -2
 * or -3 instead, without writing, so the owner can pass that code to RevertIndex. IsOverride and
 * VcoreMode select which target list is live.
 */
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Z590Lib.Hardware;
using Z590Lib.Hardware.PerCore;

namespace Z590Lib.ViewModels.Mains
{
    internal class PerCoreItemVM : BindableBase
    {
        int _ratio;
        /// <summary>
        /// Always _ratio minus _ratioRange[0]; it is the position in RatioItems.
        /// </summary>
        int _ratioIndex;
        /// <summary>
        /// Inclusive [min, max].
        /// </summary>
        int[] _ratioRange;
        CoreVoltage _voltage;

        bool _isSupportVoltage;
        bool _isCoreVolEnable = true;

        Range _adaptiveRange;
        List<int> _adaptiveVoltages = new List<int>();

        Range _offsetRange;
        List<int> _offsetVoltages = new List<int>();

        Range _overrideRange;
        List<int> _overrideVoltages = new List<int>();

        bool _isOverride;
        int _vcoreMode;

        /// <summary>
        /// Each _ori field holds the index before the last set, so RevertIndex can return to it.
        /// </summary>
        int _oriAdaptiveIndex;
        int _adaptiveIndex;

        int _oriOffsetIndex;
        int _offsetIndex;

        int _oriOverrideIndex;
        int _overrideIndex;

        public PerCoreItemVM(string name, int index, int ratio, int[] ratioRange)
        {
            CmdRatioUp      = new DelegateCommand(onRatioUp);
            CmdRatioDown    = new DelegateCommand(onRatioDown);

            Name = name;
            Index = index;
            _ratioRange = ratioRange;
            createRatios();

            // Runs after createRatios so the index lines up with the items; it raises no
            // RatioChanged.
            Ratio = ratio;
        }

        public string Name { get; private set; }
        public int Index { get; private set; }

        public event EventHandler<int> RatioChanged;
        public event EventHandler<int> VoltageChanged;


        public ObservableCollection<string> RatioItems { get; set; }

        public int Ratio
        {
            get => _ratio;
            set
            {
                // Clamps to the range: with 8..50, setting 55 stores 50 and index 42.
                int temp = Math.Min(value, _ratioRange[1]);
                temp = Math.Max(temp, _ratioRange[0]);
                // Programmatic writes raise only the RatioIndex notification, never RatioChanged,
                // so owners can push values without being called back.
                if(_ratio != temp)
                {
                    _ratio = temp;
                    _ratioIndex = _ratio - _ratioRange[0];
                    RaisePropertyChanged("RatioIndex");
                }
            }
        }

        public int RatioIndex
        {
            get { return _ratioIndex; }
            set
            {
                // Not range-checked: index 5 with min 8 yields ratio 13. RatioChanged fires even
                // when the index is unchanged.
                SetProperty(ref _ratioIndex, value);
                _ratio = _ratioRange[0] + _ratioIndex;
                RatioChanged?.Invoke(this, _ratio);
            }
        }

        public void SetRatio(int ratio)
        {
            Ratio = ratio;
        }
        #region Core Ratio
        private void createRatios()
        {
            RatioItems = new ObservableCollection<string>();

            int s = _ratioRange[0];
            int e = _ratioRange[1];
            string id;

            // One item per integer, so 8..50 gives 43 items "x8" to "x50" and item index = ratio -
            // min.
            for (int i = s; i <= e; i++)
            {
                id = "x" + i.ToString();
                RatioItems.Add(id);
            }
        }

        public DelegateCommand CmdRatioUp { get; private set; }
        void onRatioUp()
        {
            int index = _ratioIndex + 1;
            if (index < RatioItems.Count)
            {
                RatioIndex = index;
            }
        }

        public DelegateCommand CmdRatioDown { get; private set; }
        void onRatioDown()
        {
            int index = _ratioIndex - 1;
            if (index >= 0)
            {
                RatioIndex = index;
            }
        }
        #endregion

        #region Core Voltage
        public CoreVoltage Voltage
        {
            get { return _voltage; }
            set 
            { 
                _voltage = value;
                // Runs the mode setter first, which may write the new voltage back and raise
                // VoltageChanged. The lookups below then resync the indexes; a value absent from a
                // list gives -1.
                IsOverride = _voltage.IsOverride;

                if (IsOverride)
                {
                    _overrideIndex = _overrideVoltages.IndexOf(_voltage.TargetVol);
                    RaisePropertyChanged("OverrideIndex");
                }
                else
                {
                    _adaptiveIndex = _adaptiveVoltages.IndexOf(_voltage.TargetVol);
                    RaisePropertyChanged("AdaptiveIndex");
                }
                _offsetIndex = _offsetVoltages.IndexOf(_voltage.OffsetVol);
                RaisePropertyChanged("OffsetIndex");
            }
        }

        public bool IsCoreVolEnable
        {
            get { return _isCoreVolEnable; }
            set
            {
                SetProperty(ref _isCoreVolEnable, value);
            }
        }
        public bool IsSupportVoltage
        {
            get { return _isSupportVoltage; }
            set
            {
                SetProperty(ref _isSupportVoltage, value);
            }
        }
        public void CreateVoltage(CoreVoltage voltage, Range adaptiveRange, Range offsetRange, Range overrideRange)
        {
            // Prism
            CmdTargetUp    = new DelegateCommand(onTargetUp);
            CmdTargetDown  = new DelegateCommand(onTargetDown);
            CmdOffsetUp    = new DelegateCommand(onOffsetUp);
            CmdOffsetDown  = new DelegateCommand(onOffsetDown);

            // range
            _adaptiveRange = adaptiveRange;
            _offsetRange = offsetRange;
            _overrideRange = overrideRange;

            // An index chosen in a picker is used directly on these key lists, so the keys must
            // line up with the items lists.
            _adaptiveVoltages = new List<int>(_adaptiveRange.values.Keys);
            _offsetVoltages = new List<int>(_offsetRange.values.Keys);
            _overrideVoltages = new List<int>(_overrideRange.values.Keys);

            // Collection
            AdaptiveItems = new ObservableCollection<string>(addV(_adaptiveRange.items));
            OffsetItems = new ObservableCollection<string>(addV(_offsetRange.items));
            OverrideItems = new ObservableCollection<string>(addV(_overrideRange.items));

            Voltage = voltage;
            IsSupportVoltage = true;
        }
        // add v for voltage
        private List<string> addV(List<string> items)
        {
            List<string> result = new List<string>(items);
            for (int i = 0; i < result.Count; i++)
            {
                // Numeric entries get a unit suffix ("1.250" becomes "1.250 V"); entries without a
                // dot are left as they are.
                if(result[i].Contains("."))
                {
                    result[i] += " V";
                }
            }
            return result;
        }

        public DelegateCommand CmdTargetUp { get; private set; }
        void onTargetUp()
        {
            // Steps the override list in override mode and the adaptive list otherwise; the bounds
            // check keeps the index within the items.
            if (_isOverride)
            {
                int index = _overrideIndex + 1;
                if (index < OverrideItems.Count)
                {
                    OverrideIndex = index;
                }
            }
            else
            {
                int index = _adaptiveIndex + 1;

                if (index < AdaptiveItems.Count)
                {
                    AdaptiveIndex = index;
                }
            }
        }

        public DelegateCommand CmdTargetDown { get; private set; }
        void onTargetDown()
        {
            if(_isOverride)
            {
                int index = _overrideIndex - 1;

                if (index >= 0)
                {
                    OverrideIndex = index;
                }
            }
            else
            {
                int index = _adaptiveIndex - 1;
                
                if (index >= 0)
                {
                    AdaptiveIndex = index;
                }
            }
        }

        public DelegateCommand CmdOffsetUp { get; private set; }
        void onOffsetUp()
        {
            int index = _offsetIndex + 1;
            if (index < OffsetItems.Count)
            {
                OffsetIndex = index;
            }
        }

        public DelegateCommand CmdOffsetDown { get; private set; }
        void onOffsetDown()
        {
            int index = _offsetIndex - 1;
            if (index >= 0)
            {
                OffsetIndex = index;
            }
        }

        public bool IsOverride
        {
            get { return _isOverride; }
            set
            {
                // revertVoltage compares the new mode with the one still stored in _voltage,
                // before it is written below. When the modes match, indexes come from the stored
                // values; otherwise they reset to the new mode's defaults. VcoreMode is then kept
                // in sync, and the mode, target and offset are written, skipping -1 indexes. No
                // limit check is made.
                if(_isOverride != value)
                {
                    SetProperty(ref _isOverride, value);
                    revertVoltage();

                    int mode = _isOverride ? 1 : 0;
                    if(mode != _vcoreMode)
                    {
                        _vcoreMode = mode;
                        RaisePropertyChanged("VcoreMode");
                    }
                    _voltage.IsOverride = _isOverride;
                    int targetIndex = _isOverride ? _overrideIndex : _adaptiveIndex;
                    if (targetIndex >= 0)
                    {
                        _voltage.TargetVol  = _isOverride ? _overrideVoltages[_overrideIndex] : _adaptiveVoltages[_adaptiveIndex];
                    }
                    if (_offsetIndex >= 0)
                    {
                        _voltage.OffsetVol  = _offsetVoltages[_offsetIndex];
                    }
                    VoltageChanged?.Invoke(this, 0);
                }
            }
        }

        public int VcoreMode
        {
            get { return _vcoreMode; }
            set
            {
                // 0 means adaptive and 1 means override; any other value is ignored.
                if (value < 0 || value > 1) return;

                SetProperty(ref _vcoreMode, value);
                IsOverride = _vcoreMode == 1 ? true : false;
            }
        }
     
        public int VoltageLimit { get; set; }
       
        private bool checkVoltageLimit()
        {
            // A limit of 0 disables the check.
            if (VoltageLimit == 0) return false;

            // Sums the live target and the offset: adaptive 1300 plus offset 50 gives 1350, which
            // exceeds a limit of 1300.
            int current = IsOverride ? _overrideVoltages[_overrideIndex] + _offsetVoltages[_offsetIndex] :
                _adaptiveVoltages[_adaptiveIndex] + _offsetVoltages[_offsetIndex];

            if (current > VoltageLimit)
            {
                return true;
            }

            return false;
        }

        public void RevertIndex(int typeIndex)
        {
            // The codes match the negative VoltageChanged arguments: -1 adaptive, -2 offset, -3
            // override. Other values do nothing.
            switch (typeIndex)
            {
                case -1:
                    AdaptiveIndex = _oriAdaptiveIndex;
                    break;
                case -2:
                    OffsetIndex = _oriOffsetIndex;
                    break;
                case -3:
                    OverrideIndex = _oriOverrideIndex;
                    break;
                default:
                    break;
            }
        }

        #region Voltage Collection

        public ObservableCollection<string> AdaptiveItems { get; set; }
        public int AdaptiveIndex
        {
            get { return _adaptiveIndex; }
            set
            {
                // On a rejection the new index stays shown and _voltage is left unchanged until
                // RevertIndex restores the saved index.
                _oriAdaptiveIndex = _adaptiveIndex;

                SetProperty(ref _adaptiveIndex, value);

                if (checkVoltageLimit())
                {
                    VoltageChanged?.Invoke(this, -1);
                    return;
                }

                _voltage.TargetVol = _adaptiveVoltages[_adaptiveIndex];
                VoltageChanged?.Invoke(this, 0);
            }
        }

        public ObservableCollection<string> OffsetItems { get; set; }
        public int OffsetIndex 
        {
            get { return _offsetIndex; }
            set
            {
                _oriOffsetIndex = _offsetIndex;

                SetProperty(ref _offsetIndex, value);

                if (checkVoltageLimit())
                {
                    VoltageChanged?.Invoke(this, -2);
                    return;
                }

                _voltage.OffsetVol = _offsetVoltages[_offsetIndex];
                VoltageChanged?.Invoke(this, 0);
            }
        }

        public ObservableCollection<string> OverrideItems { get; set; }
        public int OverrideIndex 
        {
            get { return _overrideIndex; }
            set
            {
                _oriOverrideIndex = _overrideIndex;

                SetProperty(ref _overrideIndex, value);

                if (checkVoltageLimit())
                {
                    VoltageChanged?.Invoke(this, -3);
                    return;
                }

                _voltage.TargetVol = _overrideVoltages[_overrideIndex];
                VoltageChanged?.Invoke(this, 0);
            }
        }
        #endregion
        private void revertVoltage()
        {
            // Mode unchanged from the stored voltage: indexes are looked up from its values;
            // otherwise they take the Range defaults.
            if (IsOverride == _voltage.IsOverride)
            {
                if (IsOverride)
                {
                    _overrideIndex = _overrideVoltages.IndexOf(_voltage.TargetVol);
                    RaisePropertyChanged("OverrideIndex");
                }
                else
                {
                    _adaptiveIndex = _adaptiveVoltages.IndexOf(_voltage.TargetVol);
                    RaisePropertyChanged("AdaptiveIndex");
                }
                _offsetIndex = _offsetVoltages.IndexOf(_voltage.OffsetVol);
                RaisePropertyChanged("OffsetIndex");
            }
            else // set default
            {
                if(IsOverride)
                {
                    _overrideIndex =_overrideRange.defaultIndex;
                    RaisePropertyChanged("OverrideIndex");
                }
                else
                {
                    _adaptiveIndex = _adaptiveRange.defaultIndex;
                    RaisePropertyChanged("AdaptiveIndex");
                }
                _offsetIndex = _offsetRange.defaultIndex;
                RaisePropertyChanged("OffsetIndex");
            }
        }
        #endregion

        public void RevertUIbyHardware(int ratio, CoreVoltage voltage=null)
        {
            Ratio = ratio;
            // A null voltage leaves the voltage state as it is and updates only the ratio.
            if (voltage != null)
            {
                Voltage = voltage;
            }
        }
    }
}
