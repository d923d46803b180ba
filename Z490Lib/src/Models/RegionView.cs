/*
 * Keeps a list of navigation-aware views without duplicates; Notify sets IsNotify and calls
 * OnNavigatedFrom on each registered view with the given context.
 */
using Prism.Regions;
using System.Collections.Generic;

namespace Z490Lib.Models
{
    public class RegionView
    {
        private List<INavigationAware> _viewList = new List<INavigationAware>();
        public void Register(INavigationAware view)
        {
            if (!_viewList.Contains(view))
            {
                _viewList.Add(view);
            }
        }

        public void Remove(INavigationAware view)
        {
            if (_viewList.Contains(view))
            {
                _viewList.Remove(view);
            }
        }

        /// <summary>
        /// Set by Notify and never cleared here.
        /// </summary>
        public bool IsNotify { get; set; }

        public void Notify(NavigationContext navigationContext)
        {
            IsNotify = true;

            // Looping over a copy lets a view remove itself during its callback without breaking
            // the loop.
            foreach (var view in _viewList.ToArray())
            {
                view.OnNavigatedFrom(navigationContext);
            }
        }
    }
}
