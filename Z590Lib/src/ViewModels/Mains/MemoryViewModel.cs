/*
 * Shows each memory timing reported by the memory controller as a slider and writes the slider
 * values back to the hardware on Apply. SliderItems and _timingTypes are filled in the same loop,
 * so slider i pairs with timing type i; onApply, onDefault and revertByHardware all rely on that
 * pairing. The local Default and Apply commands are registered with the application-wide commands
 * while the view is shown and unregistered when it is left. Apply turns active after a slider
 * change. It turns inactive after applying, after a profile load or on leaving, and leaving with
 * unapplied edits first resets the sliders to the current hardware values.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ELeetX.Core;
using Z590Lib.Events;
using Z590Lib.Hardware;
using Z590Lib.Hardware.Memory;
using Z590Lib.Models;
using ValueType = Z590Lib.Hardware.CPU.ValueType;

namespace Z590Lib.ViewModels.Mains
{
    class MemoryViewModel : BindableBase, INavigationAware
    {
        /// <summary>
        /// Taken from the "Hardware ID" navigation parameter on the first navigation that carries
        /// it, then kept; IsNavigationTarget compares against it.
        /// </summary>
        string _hardwareId;

        private RegionView _mainRegionViews;
        private IApplicationCommands _applicationCommands;
        private readonly IEventAggregator _eventAggregator;
        private IMemoryCtrl _memoryCtrl;
        private List<TimingType> _timingTypes;

        public DelegateCommand DefaultCommand { get; private set; }
        public DelegateCommand ApplyCommand { get; private set; }

        public MemoryViewModel(IEventAggregator ea, IApplicationCommands applicationCommands)
        {
            // If the ELeetXCtrl singleton is not initialized or has no memory controller,
            // SliderItems stays null, and the null guards in onDefault and revertByHardware skip
            // their work.
            onInitialize();

            _eventAggregator = ea;
            _eventAggregator?.GetEvent<ProfileLoaded>()?.Subscribe(onProfileLoaded);

            _applicationCommands    = applicationCommands;
            DefaultCommand          = new DelegateCommand(onDefault);
            ApplyCommand            = new DelegateCommand(onApply);
        }

        /// <summary> MemoryのTiming Items </summary>
        public ObservableCollection<SliderItemVM> SliderItems { get; set; }

        private void onInitialize()
        {
            ELeetXCtrl  eLeetX    = ELeetXCtrl.Instance;
            if (!eLeetX.IsInitialized) return;

            _memoryCtrl     = eLeetX.MemoryCtrl;
            if (_memoryCtrl == null) return;

            //Memory gets Controller
            SliderItems = new ObservableCollection<SliderItemVM>();
            // Each timing supplies its range as the slider bounds and its current hardware value
            // as the starting position; the uint values are cast to int for SliderItemVM.
            _timingTypes = _memoryCtrl.GetTimings();
            for (int i = 0; i < _timingTypes.Count; i++)
            {
                string  name = _timingTypes[i].ToString();
                uint    min, max, current;
                _memoryCtrl.GetTimingRange(_timingTypes[i], out min, out max);
                _memoryCtrl.GetTimingValue(_timingTypes[i], ValueType.Current, out current);

                SliderItemVM    itemVM = new SliderItemVM(name, (int)min, (int)max, (int)current);
                itemVM.SliderChanged += onSliderChanged;
                SliderItems.Add(itemVM);
            }

            // SliderItems is assigned a new collection rather than filled in place, so bindings
            // need this notification to pick it up.
            RaisePropertyChanged("SliderItems");
        }

        private void onApply()
        {
            // Every slider is written, changed or not, pairing slider i with timing type i.
            for (int i = 0; i < SliderItems.Count; i++)
            {
                uint    val = ((uint)SliderItems[i].Value);
                _memoryCtrl.SetTiming(_timingTypes[i], val);
            }

            // Applyを無効化
            ApplyCommand.IsActive = false;
        }

        private void onDefault()
        {
            if (SliderItems == null) return;

            for (int i = 0; i < SliderItems.Count; i++)
            {
                uint    val;
                if (_memoryCtrl.GetTimingValue(_timingTypes[i], ValueType.Default, out val))
                {
                    SliderItems[i].Value = (int)val;
                }
            }
            // Defaults go to the hardware at once, and onApply also leaves Apply inactive
            // afterwards.
            onApply();
        }

        private void onSliderChanged(object sender, int e)
        {
            // Any slider movement enables Apply; nothing is written until onApply runs.
            ApplyCommand.IsActive = true;
        }

        private void onProfileLoaded()
        {
            // The sliders are re-read from the Current hardware values; a timing whose read fails
            // keeps its slider value.
            revertByHardware();

            // Applyを無効化
            ApplyCommand.IsActive = false;
        }

        private void revertByHardware()
        {
            if (SliderItems == null) return;

            for (int i = 0; i < SliderItems.Count; i++)
            {
                uint    val;
                if (_memoryCtrl.GetTimingValue(_timingTypes[i], ValueType.Current, out val))
                {
                    SliderItems[i].Value = (int)val;
                }
            }
        }
        #region "INavigationAware"
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Prism reuses this instance only when the requested "Hardware ID" equals the stored
            // one; two null values also match.
            return (navigationContext.Parameters["Hardware ID"] as string) == _hardwareId;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // An Apply that is still active means the slider edits were never written, so they are
            // dropped by reloading the hardware values.
            if (ApplyCommand.IsActive)
            {
                //Wait Apply and Revert UI.
                revertByHardware();
            }

            DefaultCommand.IsActive = false;
            ApplyCommand.IsActive = false;

            _applicationCommands.DefaultCommand.UnregisterCommand(DefaultCommand);
            _applicationCommands.ApplyCommand.UnregisterCommand(ApplyCommand);

            if (_mainRegionViews != null)
            {
                // When the RegionView has IsNotify set, the flag is cleared and this view model
                // stays registered; otherwise it is removed.
                if (_mainRegionViews.IsNotify)
                {
                    _mainRegionViews.IsNotify = false;
                    return;
                }

                _mainRegionViews?.Remove(this);
            }
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (_hardwareId == null && navigationContext.Parameters.ContainsKey("Hardware ID"))
            {
                _hardwareId = navigationContext.Parameters["Hardware ID"] as string;
            }

            // The local commands are hooked into the application-wide Default and Apply commands,
            // and OnNavigatedFrom undoes this. Only Default is activated here; Apply waits for a
            // slider change.
            _applicationCommands.DefaultCommand.RegisterCommand(DefaultCommand);
            _applicationCommands.ApplyCommand.RegisterCommand(ApplyCommand);

            DefaultCommand.IsActive = true;

            if (_mainRegionViews == null)
            {
                _mainRegionViews = navigationContext.Parameters["MainRegion"] as RegionView;
            }
            _mainRegionViews?.Register(this);
        }
        #endregion
    }
}
