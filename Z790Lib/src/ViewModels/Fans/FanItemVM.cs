/*
 * View model for one fan channel that mirrors the shared FanControl's PWM duty and manual flag and
 * writes user edits back. The constructor reads the current values and subscribes to FanControl's
 * change events only when the controller is supported. The handlers react only to this channel and
 * update the fields without writing back, so controller-driven changes do not loop. SmartFan opens
 * a modal FanSetup dialog, and while it is open Info forwards text into it.
 */
using ELeetX.Core.Enums;
using Prism.Commands;
using Prism.Mvvm;
using SmartFan.UI.Interfaces;
using SmartFan.UI.Views;
using System;
using Z790Lib.Models.Fans;

namespace Z790Lib.ViewModels.Fans
{
    internal class FanItemVM : BindableBase
    {
        public PropertyNameEnum PropertyName { get; }
        public string Name { get; }

        private FanControl _fanControl;

        private bool _isSpeedEnabled;

        private int _speed;

        public FanItemVM(PropertyNameEnum propertyName)
        {
            PropertyName = propertyName;
            Name = propertyName.ToString();

            _fanControl = FanControl.Instance;

            // When unsupported, no events are hooked and SmartFan stays null, so a bound button
            // has no command.
            if (_fanControl.IsSupported)
            {
                _speed = _fanControl.GetFanPwm(propertyName);
                _fanControl.FanPwmChanged += new EventHandler<PropertyNameEnum>(FanControl_FanPwmChanged);

                _isSpeedEnabled = _fanControl.GetFanManual(propertyName);
                _fanControl.IsFanManualChanged += new EventHandler<PropertyNameEnum>(FanControl_IsFanManualChanged);

                SmartFan = new DelegateCommand(smartFan);
            }
        }

        public bool IsSpeedEnabled
        {
            get => _isSpeedEnabled;
            // SetProperty returns false for an equal value, so FanControl is written only on a
            // real change.
            set
            {
                if (SetProperty(ref _isSpeedEnabled, value))
                    _fanControl.SetFanManual(PropertyName, _isSpeedEnabled);
            }
        }
        public int SpeedMin => 0;
        public int SpeedMax => 100;
        public int Speed
        {
            get => _speed;
            // Turns IsSpeedEnabled on first, and that setter calls SetFanManual, so the manual
            // flag reaches the controller before the PWM value. Input is clamped: 130 becomes 100
            // and -5 becomes 0.
            set
            {
                if (!_isSpeedEnabled)
                    IsSpeedEnabled = true;
                int v = value;
                if (value < SpeedMin)
                    v = SpeedMin;
                else if (value > SpeedMax)
                    v = SpeedMax;
                if (SetProperty(ref _speed, v))
                    _fanControl.SetFanPwm(PropertyName, _speed);
            }
        }

        #region FanControl_FanPwmChanged
        /// <summary>
        /// Writes the backing field directly and raises the notification, bypassing the Speed
        /// setter, so a change that came from the controller triggers no SetFanPwm call or manual
        /// switch.
        /// </summary>
        private void FanControl_FanPwmChanged(object? sender, PropertyNameEnum e)
        {
            if (e == PropertyName)
            {
                int v = _fanControl.GetFanPwm(e);
                if (v != _speed)
                {
                    _speed = v;
                    RaisePropertyChanged(nameof(Speed));
                }
            }
        }
        #endregion

        #region FanControl_IsFanManualChanged
        /// <summary>
        /// Same pattern as the PWM handler: it updates the field and notifies without calling
        /// SetFanManual again.
        /// </summary>
        private void FanControl_IsFanManualChanged(object? sender, PropertyNameEnum e)
        {
            if (e == PropertyName)
            {
                bool v = _fanControl.GetFanManual(e);
                if (v != _isSpeedEnabled)
                {
                    _isSpeedEnabled = v;
                    RaisePropertyChanged(nameof(IsSpeedEnabled));
                }
            }
        }
        #endregion

        public DelegateCommand SmartFan { get; private set; }
        private FanSetup? _fanSetup;
        /// <summary>
        /// Closes any dialog still referenced before opening a new one. ShowDialog blocks until the
        /// dialog closes, and the reference is then cleared so Info stops forwarding.
        /// </summary>
        private void smartFan()
        {
            _fanSetup?.Close();
            _fanSetup = new FanSetup(PropertyName, _fanControl);
            _fanSetup.ShowDialog();
            _fanSetup = null;
        }

        string _info = "";
        public string Info 
        {
            get => _info;
            // The inequality check means FanSpeed is called only for new text; with no dialog
            // open, the value is just stored.
            set
            {
                if (_info != value)
                {
                    SetProperty(ref _info, value);
                    _fanSetup?.FanSpeed(_info);
                }
            }
        }
    }
}
