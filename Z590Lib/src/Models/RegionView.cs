/*
 * Keeps a list of navigation-aware views and calls OnNavigatedFrom on each when Notify runs.
 */
using Prism.Regions;
using System;
using System.Collections.Generic;

namespace Z590Lib.Models
{
    public class RegionView
    {
        public void Register(INavigationAware view)
        {
            if (_viewList.Contains(view) == false)
            {
                _viewList.Add(view);
            }
        }
        public void Remove(INavigationAware view)
        {
            if (_viewList.Contains(view) == true)
            {
                _viewList.Remove(view);
            }
        }

        public bool IsNotify { get; set; } = false;

        public void Notify(NavigationContext navigationContext)
        {
            IsNotify = true;
            // Iterates a copy so a view can Register or Remove during its callback without
            // breaking the loop; IsNotify stays true afterwards, since nothing here resets it.
            foreach (INavigationAware view in _viewList.ToArray())
            {
                view.OnNavigatedFrom(navigationContext);
            }
        }

        List<INavigationAware> _viewList = new List<INavigationAware>();
    }
}
