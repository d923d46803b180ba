/*
 * Shows the timings reported by the memory control as a list of sliders, lets the user edit them
 * in the view model, and writes them back on Apply or Default. Sliders, timing names and ranges
 * are built once at construction and kept in parallel by index. ApplyCommand.IsActive doubles as
 * the record of unsaved edits: a slider change sets it, and applying or loading a profile clears
 * it. Leaving the view while it is still set reloads the stored values. Navigation registers the
 * local commands with the application-wide Default and Apply commands and tracks the view in a
 * shared RegionView.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows.Media.Animation;
using ELeetX.Core;
using System.Windows;
using System.Windows.Controls;
using ELeetX.Core.Enums;
using ELeetX.Core.Events;
using ELeetX.Core.Structs;
using Prism.Ioc;
using Z790Lib.Interfaces;
using Z790Lib.Models;

namespace Z790Lib.ViewModels.Mains
{
    internal class MemoryViewModel : BindableBase, INavigationAware
    {
        private string _hardwareId;
        private RegionView _mainRegionViews;
        private IApplicationCommands _applicationCommands;
        private readonly IEventAggregator _eventAggregator;
        private IMemory _memoryCtrl;
        private PropertyNameEnum[] _timingNames;
        private Range[] _timingRanges;

        public DelegateCommand DefaultCommand { get; private set; }
        public DelegateCommand ApplyCommand { get; private set; }

        public MemoryViewModel(IEventAggregator ea,
            IApplicationCommands applicationCommands)
        {
            // Runs before the profile subscription and command creation. If the controller is not
            // initialized or reports no timing names, SliderItems stays null, and onDefault and
            // updateUI then return at once.
            onInitialize();
            _eventAggregator = ea;
            _eventAggregator?.GetEvent<ProfileNLoaded>()?.Subscribe(onProfileLoaded);
            _applicationCommands = applicationCommands;
            DefaultCommand = new DelegateCommand(onDefault);
            ApplyCommand = new DelegateCommand(onApply);
        }

        public ObservableCollection<SliderItemVM> SliderItems { get; set; }

        private void onInitialize()
        {
            ELeetXCtrl ctrl = ELeetXCtrl.Instance;
            if (!ctrl.IsInitialized) return;
            _memoryCtrl = ctrl.MemoryControl;
            _timingNames = _memoryCtrl.ControlPropertyNames();
            if (_timingNames == null)
            {
                return;
            }
            SliderItems = new ObservableCollection<SliderItemVM>();
            _timingRanges = new Range[_timingNames.Length];
            // Slider i, _timingNames[i] and _timingRanges[i] describe the same timing, which lets
            // onApply, onDefault and updateUI pair them by index.
            for (int i = 0; i < _timingNames.Length; i++)
            {
                var propertyName = _timingNames[i];
                var r = _memoryCtrl.GetRange(propertyName);
                _timingRanges[i] = r;
                int p = _memoryCtrl.GetProperty(propertyName);
                // The slider gets only Min, Max and the value read now; the range is kept for
                // onDefault because its DefaultValue is not passed on.
                var sliderItem = new SliderItemVM(propertyName.ToString(), r.Min, r.Max, p);
                sliderItem.SliderChanged += onSliderChanged;
                SliderItems.Add(sliderItem);
            }
            RaisePropertyChanged(nameof(SliderItems));
        }

        private void onSliderChanged(object sender, int e)
        {
            ApplyCommand.IsActive = true;
        }

        /// <summary>
        /// Writes every slider's value, changed or not, to the timing at the same index, then marks
        /// that no edits are pending.
        /// </summary>
        private void onApply()
        {
            for (int i = 0; i < SliderItems.Count; i++)
            {
                int value = SliderItems[i].Value;
                _memoryCtrl.SetProperty(_timingNames[i], value);
            }
            ApplyCommand.IsActive = false;
        }

        /// <summary>
        /// Moves each slider to its range default and applies at once, so Default takes effect
        /// without a separate Apply.
        /// </summary>
        private void onDefault()
        {
            if (SliderItems == null) return;
            for (int i = 0; i < SliderItems.Count; i++)
            {
                SliderItems[i].Value = _timingRanges[i].DefaultValue;
            }
            onApply();
        }

        /// <summary>
        /// The values are read again before the flag is cleared, so the reloaded values leave Apply
        /// inactive even if setting a slider raises SliderChanged.
        /// </summary>
        private void onProfileLoaded(int index = 0)
        {
            updateUI();
            ApplyCommand.IsActive = false;
        }

        private void updateUI()
        {
            if (SliderItems == null) return;
            for (int i = 0; i < SliderItems.Count; i++)
            {
                int value = _memoryCtrl.GetProperty(_timingNames[i]);
                SliderItems[i].Value = value;
            }
        }

        /// <summary>
        /// Matches only the hardware ID this instance first received; a null ID on either side
        /// matches only another null.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            string id = navigationContext.Parameters["Hardware ID"] as string;
            return id == _hardwareId;
        }

        /// <summary>
        /// Pending edits are discarded by reading the values again. When the region's IsNotify flag
        /// is set, the departure is treated as a notification: the flag is consumed and the view
        /// stays registered. Otherwise the view is removed from the region.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            if (ApplyCommand.IsActive) // cancel operations
            {
                updateUI();
            }
            DefaultCommand.IsActive = false;
            ApplyCommand.IsActive = false;
            _applicationCommands.DefaultCommand.UnregisterCommand(DefaultCommand);
            _applicationCommands.ApplyCommand.UnregisterCommand(ApplyCommand);
            if (_mainRegionViews != null)
            {
                if (_mainRegionViews.IsNotify) // notify not navigation
                {
                    _mainRegionViews.IsNotify = false;
                }
                else
                {
                    _mainRegionViews?.Remove(this);
                }
            }
        }
        /// <summary>
        /// The hardware ID and the region come from the first navigation that supplies them and are
        /// kept afterwards; the commands are registered on every arrival to match the unregistering
        /// in OnNavigatedFrom.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            if ((_hardwareId == null) && (navigationContext.Parameters.ContainsKey("Hardware ID")))
            {
                _hardwareId = navigationContext.Parameters["Hardware ID"] as string;
            }
            _applicationCommands.DefaultCommand.RegisterCommand(DefaultCommand);
            _applicationCommands.ApplyCommand.RegisterCommand(ApplyCommand);
            DefaultCommand.IsActive = true;
            if (_mainRegionViews == null)
            {
                _mainRegionViews = navigationContext.Parameters["MainRegion"] as RegionView;
            }
            _mainRegionViews?.Register(this);
        }
    }
}
