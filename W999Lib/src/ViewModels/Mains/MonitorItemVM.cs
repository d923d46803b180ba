/*
 * Wraps one hardware monitor for binding. The name is copied once at construction and the value
 * starts as the monitor's formatted current reading. Each later MonitorChanged event replaces the
 * value with the event's string and raises change notification.
 */
using Prism.Mvvm;
using W999Lib.Hardware;
using Z590Lib.Hardware;

namespace W999Lib.ViewModels.Mains {
    class MonitorItemVM : BindableBase {
        Monitor _monitor;
        string _value;

        public MonitorItemVM(Monitor monitor) {
            _monitor = monitor;
            _monitor.MonitorChanged += monitorChangedHandler;
            Name = _monitor.Name;
            Value = _monitor.GetValueStr(_monitor.Value);
        }

        void monitorChangedHandler(object sender, string e) {
            Value = e;
        }

        public string Name { get; private set; }
        public string Value {
            get {
                return _value;
            }
            set {
                SetProperty(ref _value, value);
            }
        }
    }
}
