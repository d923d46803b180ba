using ELeetX.Core.Enums;
using X570Lib.ViewModels.Mains;
using Z590Lib.Hardware;

namespace X570Lib.ViewModels.Fans
{
    /// <summary>
    /// One fan: its monitor's row, and the fan's name for the fan control.
    /// </summary>
    public class FanItemVM : MonitorItemVM
    {
        public FanItemVM(Monitor monitor) : base(monitor)
        {
            PropertyName = monitor.PropertyName;
        }

        public PropertyNameEnum PropertyName { get; private set; }
    }
}
