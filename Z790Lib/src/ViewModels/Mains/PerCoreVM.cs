/*
 * Builds and drives the per-core overclocking page: a ratio row for each P core, each E core and
 * the ring, a voltage row for each P and E core entry, and a list of CPU-wide voltage rows. The
 * constructor reads current values from the inherited _cpu and _superIO objects. Edits from the
 * rows arrive through ValueChanged handlers, which link related rows and enable the apply command.
 * RestoreUI reloads every row from the CPU, and OnDefault resets all three groups. OnApply writes
 * ratios and CPU-wide voltages, and writes per-core voltages only when Vcore is not in override
 * mode; the timer tick reports invalid voltage input and refreshes voltage monitor readings.
 */
using ELeetX.Core.Enums;
using ELeetX.Core.Interfaces;
using ELeetX.Core.Structs;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Z790Lib.Interfaces;

namespace Z790Lib.ViewModels.Mains
{
    internal class PerCoreVM : OverClockBaseVM
    {
        #region -  Public Properties  -
        /// <summary>
        /// Filled once by initialRatios: all P core rows, then all E core rows, then the ring row
        /// last.
        /// </summary>
        public ObservableCollection<RatioItemVM> RatioItems { get; } = new ObservableCollection<RatioItemVM>();

        /// <summary>
        /// P core voltage rows followed by E core voltage rows; the same objects are also held in
        /// _coreVoltageItems and _atomVoltageItems.
        /// </summary>
        public ObservableCollection<ComboVoltageItemVM> CoreVoltageItems { get; } = new ObservableCollection<ComboVoltageItemVM>();

        /// <summary>
        /// One row per entry of _comboVoltages, at the same index, which updateComboVoltageMonitors
        /// and restoreDefaultComboVoltages rely on.
        /// </summary>
        public ObservableCollection<ComboVoltageItemVM> ComboVoltageItems { get; } = new ObservableCollection<ComboVoltageItemVM>();
        #endregion

        #region -  Locale  -
        /// <summary>
        /// _coreItems[i] and _atomItems[i] are the rows for P core i and E core i; _atomItems stays
        /// null when the CPU has no E cores.
        /// </summary>
        RatioItemVM[] _coreItems;
        RatioItemVM[] _atomItems;
        RatioItemVM _ringItem;

        List<ComboVoltageItemVM> _coreVoltageItems = new List<ComboVoltageItemVM>();
        /// <summary>
        /// Indexed in the same order as AtomGroupIds by AtomVoltage_ValueChanged.
        /// </summary>
        List<ComboVoltageItemVM> _atomVoltageItems = new List<ComboVoltageItemVM>();

        bool _isPerVcore = true;
        IComboVoltage[] _comboVoltages;

        /// <summary>
        /// The CPU-wide entry whose property is Vcore; OnApply checks its override mode to decide
        /// whether per-core voltages are written.
        /// </summary>
        IComboVoltage _vcore;
        #endregion

        #region -  Constructor  -
        public PerCoreVM(DelegateCommand applyCommand, DelegateCommand defaultCommand)
            : base(applyCommand, defaultCommand)
        {
            // Without a CPU object nothing is built, so every collection stays empty and the row
            // arrays stay null.
            if (_cpu == null) return;

            initialRatios();            // per core ratios
            initialCoreVoltages();      // per core voltages

            initialComboVoltages();     // combo voltages
        }
        #endregion

        #region -  Timer Event  -
        protected override void timerTick(object sender, EventArgs e)
        {
            if (_comboVoltageItemVM != null) // 當 ComboBox 上的數值有錯誤時，此旗標不為 null 秀出訊息給使用者。
                ShowComboVoltageMessage();

            // The invalid-input message is shown before the base tick runs, and monitor readings
            // are refreshed after it.
            base.timerTick(sender, e);

            updateComboVoltageMonitors();
        }
        #endregion

        #region -  PerCoreRatio  -
        private void initialRatios()
        {
            Range ratioRange = _cpu.CoreRatioRange;

            // Pads core numbers to two digits when either core count reaches 10, e.g. "P Core #01"
            // through "P Core #12"; otherwise numbers print without padding.
            string zero = _cpu.CoreCount >= 10 || _cpu.AtomCount >= 10 ? "00" : "";

            int[] ratios = _cpu.PerCore.GetPerCoreRatios();
            _coreItems = new RatioItemVM[ratios.Length];

            for (int i = 0; i < ratios.Length; i++)
            {
                RatioItemVM item = new RatioItemVM("P Core #" + (i + 1).ToString(zero), i, ratios[i],
                                                   ratioRange.Min, ratioRange.Max);
                item.ValueChanged += this.CoreItem_ValueChanged;
                RatioItems.Add(item);
                _coreItems[i] = item;
            }

            if (_cpu.AtomCount>0)
            {
                Range atomRange = _cpu.AtomRatioRange;
                int[] atomRatios = _cpu.PerCore.GetPerAtomRatios();
                _atomItems = new RatioItemVM[atomRatios.Length];

                for (int i = 0; i < atomRatios.Length; i++)
                {
                    RatioItemVM item = new RatioItemVM("E Core #" + (i + 1).ToString(zero), i, atomRatios[i],
                                                       atomRange.Min, atomRange.Max);
                    item.ValueChanged += this.AtomItem_ValueChanged;
                    RatioItems.Add(item);
                    _atomItems[i] = item;
                }
            }


            // Only the highest P core ratio read from the CPU is used here; min is ignored.
            getMinMaxPerCore(ratios, out int min, out int max);

            // The starting ring ratio is capped at that highest P core ratio, e.g. P ratios 55 and
            // 57 with a ring ratio of 60 start the ring row at 57.
            int ringRatio = _cpu.GetRingRatio();
            if (ringRatio > max)
                ringRatio = max;

            Range range = _cpu.RingRatioRange;
            // The ring row's upper limit is the lower of the P core and ring maxima.
            _ringItem = new RatioItemVM("Ring", 0, ringRatio, range.Min, Math.Min(ratioRange.Max, range.Max));
            _ringItem.ValueChanged += this.RingItem_ValueChanged;
            RatioItems.Add(_ringItem);
        }

        /// <summary>
        /// A P core change may lower the highest P core ratio, so the ring row is pulled down to it
        /// when needed.
        /// </summary>
        protected void CoreItem_ValueChanged(object sender, int e)
        {
            checkRingRatio();
            _applyCommand.IsActive = true;
        }

        /// <summary>
        /// Sets the new ratio on every E core row sharing the edited row's group id in
        /// AtomGroupIds, itself included; SetRatio raises no ValueChanged, so this does not
        /// recurse. Example: ids {0,0,0,0,1,1,1,1}, editing row 2 to 40 sets rows 0 to 3 to 40.
        /// </summary>
        protected void AtomItem_ValueChanged(object sender, int e)
        {
            int index = (sender as RatioItemVM).Index;
            int[] ids = _cpu.PerCore.AtomGroupIds;

            int id = ids[index];
            for (int i = 0; i < ids.Length; i++)
            {
                if (ids[i] == id)
                {
                    _atomItems[i].SetRatio(e);
                }
            }

            _applyCommand.IsActive = true;
        }

        /// <summary>
        /// Raising the ring above the highest P core ratio lifts every P core row sitting at that
        /// maximum to the ring value, clamped by each row's limits. Example: P rows 52, 55, 55 with
        /// the ring set to 57 become 52, 57, 57. SetRatio fires no event, so checkRingRatio is not
        /// re-entered.
        /// </summary>
        protected void RingItem_ValueChanged(object sender, int e)
        {
            getMinMaxPerCore(_coreItems, out int min, out int max);

            if (e > max)
            {
                for (int i = 0; i < _coreItems.Length; i++)
                {
                    if (_coreItems[i].Ratio == max)
                        _coreItems[i].SetRatio(e);
                }
            }

            _applyCommand.IsActive = true;
        }

        /// <summary>
        /// Keeps the ring ratio at or below the highest P core ratio; E core ratios are not
        /// considered.
        /// </summary>
        protected void checkRingRatio()
        {
            getMinMaxPerCore(_coreItems, out int min, out int max);

            if (_ringItem.Ratio > max)
                _ringItem.SetRatio(max);
        }

        /// <summary>
        /// Single pass over the rows; needs at least one row, since element 0 seeds both min and
        /// max.
        /// </summary>
        void getMinMaxPerCore(RatioItemVM[] ratioItems, out int min, out int max)
        {
            min = ratioItems[0].Ratio;
            max = min;

            for (int i = 1; i < ratioItems.Length; i++)
            {
                int r = ratioItems[i].Ratio;
                if (r < min)
                    min = r;
                else if (r > max)
                    max = r;
            }
        }

        /// <summary>
        /// Same scan over raw ratio values, used in initialRatios before the ring row exists.
        /// </summary>
        void getMinMaxPerCore(int[] ratios,out int min,out int max)
        {
            min = ratios[0];
            max = min;

            for (int i = 1; i < ratios.Length; i++)
            {
                int r = ratios[i];
                if (r < min)
                    min = r;
                else if (r >max)
                    max = r;
            }
        }

        #region -  Ratio UI  -
        /// <summary>
        /// Reloads ratio rows from the CPU through SetRatio, so no ValueChanged fires and the apply
        /// command is not enabled by the reload.
        /// </summary>
        protected void ratioRestoreUI()
        {
            int[] ratios = _cpu.PerCore.GetPerCoreRatios();
            setRatios(ratios, _coreItems);

            if (_cpu.AtomCount > 0)
            {
                ratios = _cpu.PerCore.GetPerAtomRatios();
                setRatios(ratios, _atomItems);
            }

            _ringItem.SetRatio(_cpu.GetRingRatio());
        }

        /// <summary>
        /// Defaults are shown in the rows and then written to the CPU at once through
        /// applyRatios(true); the voltage default methods make no such apply call.
        /// </summary>
        protected void restoreDefaultRatios()
        {
            int[] ratios = _cpu.PerCore.DefaultPerCoreRatios;

            setRatios(ratios, _coreItems);


            if (_cpu.AtomCount > 0)
            {
                ratios = _cpu.PerCore.DefaultPerAtomRatios;
                setRatios(ratios, _atomItems);
            }

            _ringItem.SetRatio(_cpu.RingRatioRange.DefaultValue);

            applyRatios(true);
        }

        protected void applyRatios(bool isForced = true)
        {
            int[] ratios = _cpu.PerCore.GetPerCoreRatios();

            // checkRatios runs before isForced is tested, so row values are copied into the array
            // even when the write is forced; with the operands swapped, a forced call would write
            // back the unchanged CPU values.
            if (checkRatios(ref ratios, _coreItems) || isForced)
                _cpu.PerCore.SetPerCoreRatios(ratios);


            if (_cpu.AtomCount > 0)
            {
                ratios = _cpu.PerCore.GetPerAtomRatios();

                if (checkRatios(ref ratios, _atomItems) || isForced)
                    _cpu.PerCore.SetPerAtomRatios(ratios);
            }

            // The ring ratio is written when it differs from the CPU's or when forced.
            if ((_cpu.GetRingRatio() != _ringItem.Ratio) || isForced)
                _cpu.SetRingRatio(_ringItem.Ratio);
        }

        /// <summary>
        /// Assumes values holds at least as many entries as there are rows.
        /// </summary>
        void setRatios(int[] values, RatioItemVM[] ratioItems)
        {
            for (int i = 0; i < ratioItems.Length; i++)
            {
                ratioItems[i].SetRatio(values[i]);
            }
        }

        /// <summary>
        /// Copies each row's ratio into values and reports whether any differed. Example: CPU
        /// {50,52} and rows {50,54} leave values as {50,54} and return true.
        /// </summary>
        bool checkRatios(ref int[] values, RatioItemVM[] ratioItems)
        {
            bool result = false;

            for (int i = 0; i < ratioItems.Length; i++)
            {
                if (values[i] != ratioItems[i].Ratio)
                {
                    values[i] = ratioItems[i].Ratio;
                    result = true;
                }
            }

            return result;
        }
        #endregion
        #endregion

        #region -  Per Core Voltage  -
        protected void initialCoreVoltages()
        {
            foreach (var voltage in _cpu.PerCoreVoltages.CoreVoltages)
            {
                // false gives the row no per-Vcore toggle; initialComboVoltages passes true only
                // for the Vcore entry.
                ComboVoltageItemVM item = new ComboVoltageItemVM(voltage,false);
                item.ValueChanged += this.CoreVoltage_ValueChanged;
                CoreVoltageItems.Add(item);
                _coreVoltageItems.Add(item);
            }

            if (_cpu.AtomCount > 0)
            {
                foreach (var voltage in _cpu.PerCoreVoltages.AtomVoltages)
                {
                    ComboVoltageItemVM item = new ComboVoltageItemVM(voltage, false);
                    item.ValueChanged += this.AtomVoltage_ValueChanged;
                    CoreVoltageItems.Add(item);
                    _atomVoltageItems.Add(item);
                }
            }
        }

        /// <summary>
        /// A negative e stores the row for the next timer tick to report and nothing is copied to
        /// other rows.
        /// </summary>
        private void AtomVoltage_ValueChanged(object sender, int e)
        {
            _applyCommand.IsActive = true;        // ComboBox 選到無效值則當下不觸發 CommandManager 事件，使用者會一直觸發 ComboBoxItemTextBox.TextChanged
            if (e < 0)
            {   //e < 0 表示控制項上的數值有誤
                _comboVoltageItemVM = sender as ComboVoltageItemVM;
                return;
            }

            ComboVoltageItemVM item = sender as ComboVoltageItemVM;
            if (item != null)
            {
                // The edited row's mode and voltages are copied to every E core voltage row whose
                // AtomGroupIds entry matches its own. Override mode copies only the override
                // voltage; otherwise both the adaptive and offset voltages are copied.
                int index = item.ComboVoltage.Index;
                int[] ids = _cpu.PerCore.AtomGroupIds;

                int id = ids[index];
                for (int i = 0; i < ids.Length; i++)
                {
                    if (ids[i] == id)
                    {
                        _atomVoltageItems[i].SetOverrideMode(item.IsOverride);

                        if (item.IsOverride)
                        {
                            _atomVoltageItems[i].SetVoltage(PropertyNameEnum.OverrideVoltage,
                                                            item.GetVoltage(PropertyNameEnum.OverrideVoltage));
                        }else
                        {
                            _atomVoltageItems[i].SetVoltage(PropertyNameEnum.AdaptiveVoltage,
                                                            item.GetVoltage(PropertyNameEnum.AdaptiveVoltage));

                            _atomVoltageItems[i].SetVoltage(PropertyNameEnum.OffsetVoltage,
                                                            item.GetVoltage(PropertyNameEnum.OffsetVoltage));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unlike E core voltage rows, P core voltage rows are not linked to each other.
        /// </summary>
        private void CoreVoltage_ValueChanged(object sender, int e)
        {
            _applyCommand.IsActive = true;      // ComboBox 選到無效值則當下不觸發 CommandManager 事件，使用者會一直觸發 ComboBoxItemTextBox.TextChanged
            if (e < 0)
                _comboVoltageItemVM = sender as ComboVoltageItemVM;   //e < 0 表示控制項上的數值有誤
        }

        protected void coreVoltageRestoreUI()
        {
            // The per-core voltage data is reloaded first so each row then refreshes from current
            // values.
            _cpu.PerCoreVoltages.RestoreData();

            foreach(ComboVoltageItemVM item in CoreVoltageItems)
            {
                item.RestoreUI();
            }
        }

        protected void restoreDefaultCoreVoltages()
        {
            // This method itself makes no Apply call for the voltages.
            _cpu.PerCoreVoltages.RestoreDefault();

            coreVoltageRestoreUI();
        }

        /// <summary>
        /// OnApply calls this only when Vcore is not in override mode.
        /// </summary>
        protected void applyCoreVoltages()
        {
            // 先暫存所有 ComboBox 數值
            foreach (ComboVoltageItemVM item in CoreVoltageItems)
            {
                item.Apply();
            }
            // Apply setting into cpu
            _cpu.PerCoreVoltages.Apply();
        }
        #endregion

        #region -  ComboBox Voltages  -

        /// <summary>
        /// Mirrors the Vcore row's per-core toggle; set from the Vcore entry's override state at
        /// start-up and by ComboVoltage_IsPerVcoreChanged.
        /// </summary>
        public bool IsPerVcore
        {
            get { return _isPerVcore; }
            set
            {
                SetProperty(ref _isPerVcore, value);
            }
        }

        #region -  Internal Functions  -
        /// <summary>
        /// Turning the toggle on while Vcore is in override mode re-sets the row's own override
        /// voltage on it; turning it off reloads the per-core voltage rows. Either way the apply
        /// command is enabled.
        /// </summary>
        private void ComboVoltage_IsPerVcoreChanged(object sender, bool e)
        {
            if (e)
            {
                ComboVoltageItemVM item = sender as ComboVoltageItemVM;
                if (item != null && item.ComboVoltage.IsOverride)
                {
                    item.SetVoltage(PropertyNameEnum.OverrideVoltage,
                                    item.GetVoltage(PropertyNameEnum.OverrideVoltage));
                }
            }
            else
            {
                coreVoltageRestoreUI();
            }

            IsPerVcore = e;
            _applyCommand.IsActive = true;
        }

        protected void initialComboVoltages()
        {
            var monitorVoltages = new List<PropertyNameEnum>(_superIO.VoltageNames);

            _comboVoltages = _cpu.PerCoreVoltages.CpuVoltages.GetItems();

            for(int i = 0; i<_comboVoltages.Length; i++)
            {
                // Only the Vcore entry gets the per-core toggle. The toggle starts as the
                // inverse of its override state, and _vcore keeps the entry for OnApply.
                bool isPerCoreVc = _comboVoltages[i].PropertyName == PropertyNameEnum.Vcore;

                ComboVoltageItemVM item = new ComboVoltageItemVM(_comboVoltages[i],isPerCoreVc);
                item.ValueChanged += this.ComboVoltage_ValueChanged;

                if (isPerCoreVc)
                {
                    IsPerVcore = !_comboVoltages[i].IsOverride;
                    item.IsPerVcoreChanged += this.ComboVoltage_IsPerVcoreChanged;
                    _vcore = _comboVoltages[i];
                }


                // A monitor reading is shown only for entries whose property name is among the
                // super I/O's voltage names.
                if (monitorVoltages.Contains(_comboVoltages[i].PropertyName))
                {
                    item.IsMonitorVisible = true;
                }

                ComboVoltageItems.Add(item);
            }
        }

        /// <summary>
        /// CPU-wide voltage rows are not linked to each other.
        /// </summary>
        private void ComboVoltage_ValueChanged(object sender, int e)
        {
            _applyCommand.IsActive = true;        // ComboBox 選到無效值則當下不觸發 CommandManager 事件，使用者會一直觸發 ComboBoxItemTextBox.TextChanged
            if (e < 0)
                _comboVoltageItemVM = sender as ComboVoltageItemVM;   //e < 0 表示控制項上的數值有誤
        }

        protected void updateComboVoltageMonitors()
        {
            for (int i = 0; i < ComboVoltageItems.Count; i++)
            {
                if (ComboVoltageItems[i].IsMonitorVisible)
                {
                    // Relies on ComboVoltageItems[i] and _comboVoltages[i] being the same entry;
                    // readings show three decimals, e.g. 1.25 becomes "1.250".
                    float m = _superIO.VoltageMonitor(_comboVoltages[i].PropertyName);
                    ComboVoltageItems[i].Monitor = m.ToString("0.000");
                }
            }
        }

        #region -  Combo Voltages UI  -
        protected void comboVoltageRestoreUI()
        {
            foreach (ComboVoltageItemVM item in ComboVoltageItems)
            {
                item.RestoreUI();
            }
        }

        protected void restoreDefaultComboVoltages()
        {
            for (int i = 0; i < _comboVoltages.Length; i++)
            {
                _comboVoltages[i].RestoreDefault();
                // Resetting defaults also turns the Vcore row's per-core toggle back on.
                if (_comboVoltages[i].PropertyName == PropertyNameEnum.Vcore)
                    ComboVoltageItems[i].IsPerVcore = true;
            }

            comboVoltageRestoreUI();
        }

        /// <summary>
        /// Each row applies its values through its own voltage object; this method itself makes
        /// no PerCoreVoltages.Apply call.
        /// </summary>
        protected void applyComboVoltages()
        {
            // 先暫存所有 ComboBox 數值
            foreach (ComboVoltageItemVM item in ComboVoltageItems)
            {
                item.Apply();
            }
        }
        #endregion
        #endregion
        #endregion

        #region -  Events Override  -
        public override void RestoreUI()
        {
            // Base state is restored first, then ratios, per-core voltages and CPU-wide voltages.
            base.RestoreUI();

            ratioRestoreUI();
            coreVoltageRestoreUI();
            comboVoltageRestoreUI();
        }

        public override void EnterUI()
        {
            // Rows are reloaded before the base class enters the page.
            RestoreUI();

            base.EnterUI();
        }

        public override void OnDefault()
        {
            _cpu.ApplyMode = 2;

            // CPU-wide voltages are reset before per-core voltages and ratios; only the ratio step
            // writes to the CPU here.
            base.OnDefault();
            restoreDefaultComboVoltages();

            restoreDefaultCoreVoltages();
            restoreDefaultRatios();
        }

        public override void OnApply()
        {
            _cpu.ApplyMode = 2;

            base.OnApply();
            // Runs with isForced at its default of true, so every core ratio and the ring ratio
            // are written on each apply.
            applyRatios();
            applyComboVoltages();


            if (!_vcore.IsOverride)
                applyCoreVoltages();
        }

        public override void OnProfileLoaded()
        {
            // A loaded profile is shown by reloading every row from the CPU.
            RestoreUI();
        }
        #endregion
    }
}
