/*
 * Describes one product through a ProductType category, bindable display state and plain
 * identifiers. Name, IsChecked and ProductType go through BindableBase.SetProperty, which raises
 * PropertyChanged only when the new value differs, so bound views refresh. The Guid and string
 * properties are plain auto-properties and raise no change notification.
 */
using Prism.Mvvm;
using System;

namespace ELeetX.Core.Events
{
    /// <summary>
    /// The values count from zero in declaration order, so Keyboard is 0 and HardwareMain is 6.
    /// </summary>
    public enum ProductType
    {
        Keyboard ,
        Mouse,
        Mainboard,
        Capture,
        Wifi,
        Board,
        HardwareMain,
    }
    public class ProductInfo : BindableBase
    {
        private string _name;
        private bool _isChecked;
        private ProductType _productType;

        public Guid DeviceGuid { get; set; }
        public Guid ProfileManagerGuid { get; set; }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                SetProperty(ref _name, value);
            }
        }

        public string ViewName { get; set; }
        public string HardwareId { get; set; }
        public Guid CustomEffectChannelGuid { get; set; }
        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                SetProperty(ref _isChecked, value);
            }
        }
        public ProductType ProductType
        {
            get
            {
                return _productType;
            }
            set
            {
                SetProperty(ref _productType, value);
            }
        }
    }
}
