using ELeetX.Core;
using Z590Lib.Models;
using Z590Lib.Models.LEDs.LightingEffects;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Z590Lib.ViewModels.LEDs.LightingEffects
{
    /// <summary>
    /// View model for the temperature-linked colour effect. The monitor index and the colours go
    /// straight into the model. The three temperatures are only staged until ApplyCommand runs.
    /// </summary>
    internal class TemperatureViewModel : BindableBase, INavigationAware
    {
        private readonly IApplicationCommands _applicationCommands;

        private string? _deviceID;
        private RegionView? _ledRegionViews;

        private Temperature? _model;

        public TemperatureViewModel(IApplicationCommands applicationCommands)
        {
            _applicationCommands = applicationCommands;
            ApplyCommand = new DelegateCommand(onApply);
        }

        #region Monitor
        public ObservableCollection<string>? Monitors { get; private set; }

        private int _monitorIndex;
        public int MonitorIndex
        {
            get => _monitorIndex;
            set
            {
                SetProperty(ref _monitorIndex, value);
                _model!.MonitorIndex = _monitorIndex;
            }
        }

        private string _colorHigh = "Red";
        public string ColorHigh
        {
            get => _colorHigh;
            set
            {
                SetProperty(ref _colorHigh, value);
                _model!.ColorH = _colorHigh;
            }
        }

        private string _colorMiddle = "Green";
        public string ColorMiddle
        {
            get => _colorMiddle;
            set
            {
                SetProperty(ref _colorMiddle, value);
                _model!.ColorM = _colorMiddle;
            }
        }

        private string _colorLow = "Blue";
        public string ColorLow
        {
            get => _colorLow;
            set
            {
                SetProperty(ref _colorLow, value);
                _model!.ColorL = _colorLow;
            }
        }

        public int TempMin => 0;
        public int TempMax => 100;

        /// <summary>
        /// Clamps a value to TempMin..TempMax, so -5 becomes 0 and 120 becomes 100.
        /// </summary>
        private int correctTemp(int value)
        {
            int v = value;
            if (value < TempMin)
                v = TempMin;
            else if (value > TempMax)
                v = TempMax;
            return v;
        }

        private int _tempHigh;
        public int TempHigh
        {
            get => _tempHigh;
            set 
            { 
                int v = correctTemp(value);
                // A changed temperature only marks ApplyCommand active. The model is left
                // untouched until onApply.
                if (v != _tempHigh && SetProperty(ref _tempHigh, v))
                    ApplyCommand.IsActive = true;
            }
        }

        private int _tempMiddle;
        public int TempMiddle
        {
            get => _tempMiddle;
            set
            {
                int v = correctTemp(value);
                if (v != _tempMiddle && SetProperty(ref _tempMiddle, v))
                    ApplyCommand.IsActive = true;
            }
        }

        private int _tempLow;
        public int TempLow
        {
            get => _tempLow;
            set
            {
                int v = correctTemp(value);
                if (v != _tempLow && SetProperty(ref _tempLow, v))
                    ApplyCommand.IsActive = true;
            }
        }
        public DelegateCommand ApplyCommand { get; private set; }
        private void onApply()
        {
            bool isApplied = false;
            // The temperatures must be strictly ordered within 0..100. For example, 30/50/80 is
            // accepted, while 50/50/80 or 80/50/30 is rejected and the UI reverts.
            if (TempHigh > TempMiddle && TempHigh <= TempMax &&
                TempMiddle > TempLow && TempMiddle < TempHigh &&
                TempLow >= TempMin && TempLow < TempMiddle)
            {
                _model!.TempH = TempHigh;
                _model.TempM = TempMiddle;
                _model.TempL = TempLow;
                // ApplyTemps runs only after all three values have been assigned.
                _model.ApplyTemps();
                isApplied = true;
            }

            // revertUI goes through the setters, which can set IsActive back to true. For that
            // reason it must run before IsActive is cleared.
            if (!isApplied)
                revertUI();

            ApplyCommand.IsActive = false;
        }
        #endregion

        #region init
        private void onInitialize()
        {
            if (_model is not null)
            {
                // Monitors is rebuilt as a new collection from the model's list each time a
                // different model is loaded.
                Monitors = new ObservableCollection<string>(_model.Monitors);
                // Backing fields are set directly, so loading does not activate ApplyCommand or
                // write the values back into the model.
                _monitorIndex = _model.MonitorIndex;
                _colorHigh = _model.ColorH;
                _colorMiddle = _model.ColorM;
                _colorLow = _model.ColorL;
                _tempHigh = _model.TempH;
                _tempMiddle = _model.TempM;
                _tempLow = _model.TempL;

                RaisePropertyChanged(nameof(Monitors));
                RaisePropertyChanged(nameof(MonitorIndex));
                RaisePropertyChanged(nameof(ColorHigh));
                RaisePropertyChanged(nameof(ColorMiddle));
                RaisePropertyChanged(nameof(ColorLow));
                RaisePropertyChanged(nameof(TempHigh));
                RaisePropertyChanged(nameof(TempMiddle));
                RaisePropertyChanged(nameof(TempLow));
            }
        }
        #endregion

        /// <summary>
        /// Restores the three temperatures from the model through their setters, so the bindings
        /// refresh. As a side effect, this may re-activate ApplyCommand.
        /// </summary>
        private void revertUI()
        {
            TempHigh = _model!.TempH;
            TempMiddle = _model.TempM;
            TempLow = _model.TempL;
        }

        #region INavigationAware
        public bool IsNavigationTarget(NavigationContext navigationContext)
            => navigationContext.Parameters["DeviceID"] as string == _deviceID;
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Edits that were never applied are discarded on leaving. The revert comes before
            // IsActive is cleared for the same reason as in onApply.
            if (ApplyCommand.IsActive)
            {
                revertUI();
                ApplyCommand.IsActive = false;
            }

            if (_ledRegionViews is not null)
            {
                if (_ledRegionViews.IsNotify)
                    _ledRegionViews.IsNotify = false;
                else
                {
                    _ledRegionViews?.Remove(this);
                    // The local command leaves the application-wide apply command only together
                    // with its removal from the region.
                    _applicationCommands.ApplyCommand.UnregisterCommand(ApplyCommand);
                }
            }
        }
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            _deviceID ??= navigationContext.Parameters["DeviceID"] as string;

            var model = navigationContext.Parameters["Model"] as Temperature;
            if (model != _model)
            {
                _model = model;
                onInitialize();
            }

            // The local command is registered on every navigation to this view.
            _applicationCommands.ApplyCommand.UnregisterCommand(ApplyCommand);
            _applicationCommands.ApplyCommand.RegisterCommand(ApplyCommand);

            _ledRegionViews ??= navigationContext.Parameters["LEDRegion"] as RegionView;
            _ledRegionViews?.Register(this);
        }
        #endregion
    }
}
