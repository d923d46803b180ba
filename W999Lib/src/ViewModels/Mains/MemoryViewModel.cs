/*
 * Backs the memory page and holds only the hardware id. IsNavigationTarget lets the region reuse
 * an instance for the same id, OnNavigatedTo replaces the id whenever the parameters carry one,
 * and leaving the page changes nothing.
 */
using Prism.Events;
using Prism.Mvvm;
using W999Lib.Models;

namespace W999Lib.ViewModels.Mains
{
    public class MemoryViewModel : BindableBase, Prism.Regions.INavigationAware
    {
        private string _hardwareId;

        #region INavigationAware

        public bool IsNavigationTarget(Prism.Regions.NavigationContext navigationContext)
        {
            return (navigationContext.Parameters[Parameter.HardwareId] as string == _hardwareId);
        }

        public void OnNavigatedFrom(Prism.Regions.NavigationContext navigationContext)
        {
        }

        public void OnNavigatedTo(Prism.Regions.NavigationContext navigationContext)
        {
            if (navigationContext.Parameters.ContainsKey(Parameter.HardwareId))
            {
                _hardwareId = navigationContext.Parameters[Parameter.HardwareId] as string;
            }
        }

        #endregion
    }
}
