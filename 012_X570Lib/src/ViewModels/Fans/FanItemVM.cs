using ELeetX.Core.Enums;
using Prism.Mvvm;
using Z590Lib.Hardware;

namespace X570Lib.ViewModels.Fans
{
    /// <summary>
    /// One fan. Value holds the formatted speed pushed by its monitor's MonitorChanged.
    /// </summary>
    public class FanItemVM : BindableBase
    {
        private string _value;

        public FanItemVM(Monitor monitor)
        {
            PropertyName = monitor.PropertyName;
            Name = monitor.Name;
            Value = monitor.GetValueStr(monitor.Value);
            monitor.MonitorChanged += (sender, e) => Value = e;
        }

        public PropertyNameEnum PropertyName { get; private set; }
        public string Name { get; private set; }

        public string Value
        {
            get { return _value; }
            set { SetProperty(ref _value, value); }
        }
    }
}
