/*
 * Wraps one hardware Monitor for binding: Name is fixed at construction, while Value starts as the
 * monitor's formatted current reading and is then replaced by each string MonitorChanged delivers.
 */
using Prism.Mvvm;

namespace Z590Lib.ViewModels.Mains
{
    public class MonitorItemVM : BindableBase
    {
        private Hardware.Monitor _monitor;

        public MonitorItemVM(Hardware.Monitor monitor)
        {
            _monitor = monitor;
            _monitor.MonitorChanged += monitorChangedHandler;

            Name = _monitor.Name;
            Value = _monitor.GetValueStr(_monitor.Value);
        }

        private void monitorChangedHandler(object sender, string e)
        {
            Value = e;
        }

        public string Name { get; private set; }

        private string _value;
        public string Value
        {
            get => _value;

            set => SetProperty(ref _value, value);
        }
    }
}
