/*
 * Shared list of navigation-aware views, used by a parent to pass its own navigation away on to
 * every registered child.
 */
using Prism.Regions;
using System.Collections.Generic;

namespace WifiLib.ViewModels
{
    public class RegionView
    {
        /// <summary>
        /// Register skips views already present, so each view appears at most once.
        /// </summary>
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
        /// Notify sets this flag and nothing here clears it; the views that receive the call reset
        /// it.
        /// </summary>
        public bool IsNotify
        {
            get; set;
        } = false;

        public void Notify(NavigationContext navigationContext)
        {
            IsNotify = true;

            // The loop runs over a copy, so views can remove themselves from the list during the
            // call.
            INavigationAware[] views = _viewList.ToArray();
            foreach (var view in views)
            {
                view.OnNavigatedFrom(navigationContext);
            }
        }

    }
}
