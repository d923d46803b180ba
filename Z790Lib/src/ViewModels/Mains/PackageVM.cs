/*
 * Extends the overclock base with ratio rows for P cores, E cores (only when the CPU has any) and
 * the ring, plus rows for the CPU combo voltages, all refreshed by the inherited timer. Ratio
 * edits are kept consistent as they happen: core rows are pushed into non-increasing order around
 * the edited core, E cores are held to at most eight ratio groups, and the ring may not exceed the
 * first P core. Apply and Default set the CPU ApplyMode to 1, run the base clock and voltage work,
 * and then write the combo voltages and all ratios. RestoreUI reloads every row from hardware; it
 * runs on entering the page and after a profile load.
 */
using ELeetX.Core;
using ELeetX.Core.Enums;
using ELeetX.Core.Structs;
using Z790Lib.Interfaces;
using Prism.Commands;
using System;
using System.Collections.ObjectModel;

namespace Z790Lib.ViewModels.Mains
{
    class PackageVM : OverClockBaseVM
    {
        public PackageVM(DelegateCommand applyCommand, DelegateCommand defaultCommand):base(applyCommand,defaultCommand)
        {
            // _cpu is null when the controller wasn't initialized; the ratio and combo voltage
            // rows then stay empty.
            if (_cpu == null)
                return;

            initialRatios();
            initialComboVoltages();
        }

        public ObservableCollection<RatioItemVM> RatioItems { get;  } = new ObservableCollection<RatioItemVM>();
        public ObservableCollection<ComboVoltageItemVM> ComboVoltageItems { get;  } = new ObservableCollection<ComboVoltageItemVM>();

        private RatioItemVM[] _coreItems;
        private RatioItemVM[] _atomItems;
        private RatioItemVM _ringItem;
      
        private IComboVoltage[] _comboVoltages;

        protected override void timerTick(object sender, EventArgs e)
        {
            base.timerTick(sender, e);
            updateComboVoltageMonitors();
        }

        private void initialRatios()
        {
            Range coreRange = _cpu.CoreRatioRange;
            Range ringRange = _cpu.RingRatioRange;
            // min and max span both the core and ring ranges and are passed to every row,
            // alongside that row's own range in the last two arguments.
            int min = Math.Min(coreRange.Min, ringRange.Min);
            int max = Math.Max(coreRange.Max, ringRange.Max);
            // Uses two-digit numbering when either core count reaches 10, for example "P Core #01"
            // instead of "P Core #1".
            string format = _cpu.CoreCount >= 10 || _cpu.AtomCount >= 10 ? "00" : "";

            int[] ratios = _cpu.GetCoreRatios();

            _coreItems = new RatioItemVM[ratios.Length];
            for (int i = 0; i < ratios.Length; i++)
            {
                RatioItemVM item = new RatioItemVM("P Core #" + (i + 1).ToString(format), i, min, max,
                    ratios[i], coreRange.Min, coreRange.Max);

                item.ValueChanged += CoreItem_ValueChanged;

                RatioItems.Add(item);
                _coreItems[i] = item;
            }

            if (_cpu.AtomCount > 0)
            {
                Range atomRange = _cpu.AtomRatioRange;
                int[] ratiosA = _cpu.GetAtomRatios();

                _atomItems = new RatioItemVM[ratiosA.Length];

                for (int i = 0; i < ratiosA.Length; i++)
                {
                    RatioItemVM item = new RatioItemVM("E Core #" + (i + 1).ToString(format), i, min, max,
                        ratiosA[i], atomRange.Min, atomRange.Max);

                    item.ValueChanged += AtomItem_ValueChanged;

                    RatioItems.Add(item);
                    _atomItems[i] = item;
                }
            }

            int ringValue = _cpu.GetRingRatio();
            
            // The ring row starts clamped to the first P core ratio, for example ring 48 with core
            // #1 at 45 shows 45. Its upper limit is the lower of the core and ring maximums.
            if (ringValue > ratios[0])
                ringValue =  ratios[0];

            _ringItem = new RatioItemVM("Ring", 0, min,max,ringValue,ringRange.Min , Math.Min(coreRange.Max,ringRange.Max));

            _ringItem.ValueChanged += RingItem_ValueChanged;
            RatioItems.Add(_ringItem);
        }


        protected void CoreItem_ValueChanged(object sender, int e)
        {
            int index = (sender as RatioItemVM).Index;

            doSequence(index,e,_coreItems);

            checkRingRatio();

            _applyCommand.IsActive = true;
        }

        protected void AtomItem_ValueChanged(object sender, int e)
        {
            int index = (sender as RatioItemVM).Index;

            doSequence(index, e, _atomItems);
            checkStage(_atomItems);

            _applyCommand.IsActive = true;
        }

        protected void RingItem_ValueChanged(object sender, int e)
        {
            // This mirrors checkRingRatio: if the ring goes above P core #1, that core is raised
            // to match.
            if (e > _coreItems[0].Ratio)
                _coreItems[0].SetRatio(e);

            _applyCommand.IsActive = true;
        }


        /// <summary>
        /// Keeps the array non-increasing around the edited index. It walks left, raising lower
        /// entries to value until it meets one already at least value, then walks right, lowering
        /// higher entries until it meets one at most value. For example, 50,48,46,44 with index 2
        /// set to 49 becomes 50,49,49,44.
        /// </summary>
        protected void doSequence(int index,int value,RatioItemVM[] ratioItems)
        {
            if (index - 1 >= 0)
            {
                for (int i = index - 1; i >= 0; i--)
                {
                    if (ratioItems[i].Ratio >= value)
                        break;
                    ratioItems[i].SetRatio(value);
                }
            }


            if (index + 1 < ratioItems.Length)
            {
                for (int i = index + 1; i < ratioItems.Length; i++)
                {
                    if (ratioItems[i].Ratio <= value)
                        break;
                    ratioItems[i].SetRatio(value);
                }
            }
        }

        /// <summary>
        /// Applies only with more than eight entries. It counts runs of equal ratios, and once
        /// eight runs exist, every later entry that differs is overwritten with the eighth run's
        /// value. For example, ten cores at 10,9,8,7,6,5,4,3,2,1 become 10,9,8,7,6,5,4,3,3,3.
        /// </summary>
        protected void checkStage(RatioItemVM[] ratioItems)
        {
            if (ratioItems.Length > 8)
            {
                int stage = 1;
                int value = ratioItems[0].Ratio;
                for (int i = 1; i < ratioItems.Length; i++)
                {
                    if (value != ratioItems[i].Ratio)
                    {
                        if (stage == 8)
                        {
                            ratioItems[i].SetRatio(value);
                        }
                        else
                        {
                            stage++;
                            value = ratioItems[i].Ratio;
                        }
                    }
                }
            }
        }
        protected void checkRingRatio()
        {

            int value = _coreItems[0].Ratio;

            if (_ringItem.Ratio > value)
                _ringItem.SetRatio(value);
        }

        /// <summary>
        /// Reloads all ratio rows from the CPU's current values.
        /// </summary>
        protected void ratioRestoreUI()
        {
            if (_cpu == null)
                return;

            int[] ratios = _cpu.GetCoreRatios();
            setRatios(ratios, _coreItems);

            if (_cpu.AtomCount > 0)
            {
                ratios = _cpu.GetAtomRatios();

                setRatios(ratios, _atomItems);
            }

            _ringItem.SetRatio(_cpu.GetRingRatio());

        }

        /// <summary>
        /// Loads the default ratios into the rows, sets the ring from its range's DefaultValue,
        /// then writes everything with a forced apply, so Default changes the hardware immediately.
        /// </summary>
        protected void restoreDefaultRatios()
        {
            int[] ratios = _cpu.DefaultCoreRatios;

            setRatios(ratios, _coreItems);

            if (_cpu.AtomCount > 0)
            {
                ratios = _cpu.DefaultAtomRatios;

                setRatios(ratios, _atomItems);
            }

            _ringItem.SetRatio(_cpu.RingRatioRange.DefaultValue);

            applyRatios(true);
        }

        /// <summary>
        /// checkRatios copies the row values into the arrays just read from hardware and reports
        /// whether any entry differed. With isForced true, which every caller here passes, each set
        /// is written anyway.
        /// </summary>
        protected void applyRatios(bool isForced = true)
        {
            int[] ratios = _cpu.GetCoreRatios();

            if (checkRatios(ref ratios, _coreItems) || isForced)
                _cpu.SetCoreRatios(ratios);

            if (_cpu.AtomCount > 0)
            {
                ratios = _cpu.GetAtomRatios();

                if (checkRatios(ref ratios, _atomItems) || isForced)
                    _cpu.SetAtomRatios(ratios);
            }

            if (_cpu.GetRingRatio() != _ringItem.Ratio || isForced)
                _cpu.SetRingRatio(_ringItem.Ratio);
        }

        /// <summary>
        /// Loops over the rows, so values needs at least as many entries as there are rows.
        /// </summary>
        private void setRatios(int[] values, RatioItemVM[] ratioItems)
        {
            for (int i = 0; i < ratioItems.Length; i++)
            {
                ratioItems[i].SetRatio(values[i]);
            }
        }

        private bool checkRatios(ref int[] values, RatioItemVM[] ratioItems)
        {
            bool isChanged = false;

            for (int i = 0; i < ratioItems.Length; i++)
            {
                if (values[i] != ratioItems[i].Ratio)
                {
                    values[i] = ratioItems[i].Ratio;
                    isChanged = true;
                }
            }

            return isChanged;
        }

        protected void initialComboVoltages()
        {
            var names = new System.Collections.Generic.List<PropertyNameEnum>(_superIO.VoltageNames);

            _comboVoltages = _cpu.CpuVoltages.GetItems();
            for (int i = 0; i < _comboVoltages.Length; i++)
            {
                ComboVoltageItemVM item = new ComboVoltageItemVM(_comboVoltages[i], false);
                item.ValueChanged += ComboVoltage_ValueChanged;

                if (names.Contains(_comboVoltages[i].PropertyName))
                    item.IsMonitorVisible = true;

                ComboVoltageItems.Add(item);
            }
        }

        /// <summary>
        /// A negative change value stores this item for ShowComboVoltageMessage, which later shows
        /// its limit warning and restores it.
        /// </summary>
        private void ComboVoltage_ValueChanged(object sender, int e)
        {
            _applyCommand.IsActive = true;

            if (e<0)
                _comboVoltageItemVM = sender as ComboVoltageItemVM;
        }
        protected void updateComboVoltageMonitors()
        {
            for (int i = 0; i < ComboVoltageItems.Count; i++)
            {
                if (ComboVoltageItems[i].IsMonitorVisible)
                {
                    // Indexes _comboVoltages by i, which relies on initialComboVoltages adding the
                    // rows one-to-one in the same order.
                    float value = _superIO.VoltageMonitor(_comboVoltages[i].PropertyName); 
                    ComboVoltageItems[i].Monitor = value.ToString("0.000");
                }
            }
        }

        protected void comboVoltageRestoreUI()
        {
            foreach (var item in ComboVoltageItems)
                item.RestoreUI();

        }

        /// <summary>
        /// Defaults are written through the combo voltage objects, then the rows reload from them.
        /// </summary>
        protected void restoreDefaultComboVoltages()
        {
            for (int i = 0; i < _comboVoltages.Length; i++)
                _comboVoltages[i].RestoreDefault();

            comboVoltageRestoreUI();
        }

        protected void applyComboVoltages()
        {
            foreach (var item in ComboVoltageItems)
                item.Apply();
        }

        public override void RestoreUI()
        {
            base.RestoreUI();

            ratioRestoreUI();
            comboVoltageRestoreUI();
        }

        public override void EnterUI()
        {
            // The rows are reloaded before the base refresh and timer start, so the page opens
            // showing hardware values.
            RestoreUI();

            base.EnterUI();
        }

        public override void OnDefault()
        {
            // Runs in this order: ApplyMode, base voltage defaults, combo voltage defaults, then
            // ratios, which restoreDefaultRatios writes to hardware.
            _cpu.ApplyMode = 1;
            base.OnDefault();

            restoreDefaultComboVoltages();
            restoreDefaultRatios();
        }

        public override void OnApply()
        {
            // Runs in this order: ApplyMode, base clocks and voltages, combo voltages, then a
            // forced write of all ratios.
            _cpu.ApplyMode = 1;
            base.OnApply();

            applyComboVoltages();
            applyRatios(true);
        }

        public override void OnProfileLoaded()
        {
            RestoreUI();
        }
    }
}
