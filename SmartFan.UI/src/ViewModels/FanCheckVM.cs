/*
 * Holds the checked and enabled state of one fan option, identified by a PropertyNameEnum value
 * given once at construction. Both flags are written through the base class's SetProperty rather
 * than assigned directly.
 */
using ELeetX.Core.Enums;
using SmartFan.UI.Interfaces;
using SmartFan.UI.Models;

namespace SmartFan.UI.ViewModels
{
    public class FanCheckVM : MyBindableBase
    {
        public FanCheckVM(PropertyNameEnum propertyName)
        {
            PropertyName = propertyName;
        }

        /// <summary>
        /// Set only by the constructor, so an instance keeps the same option for its whole life.
        /// </summary>
        public PropertyNameEnum PropertyName { get; private set; }

        private bool _isChecked;

        public bool IsChecked
        {
            get { return _isChecked; }
            set { SetProperty(ref _isChecked, value); }
        }

        private bool _isEnabled;

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { SetProperty(ref _isEnabled, value); }
        }
    }
}
