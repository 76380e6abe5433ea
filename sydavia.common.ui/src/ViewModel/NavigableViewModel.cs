/*
 * Base for view models that are handed a navigation parameter, which is kept in a protected field
 * for derived classes. Dispose only runs ViewModelBase.Cleanup, so derived classes release their
 * resources by overriding Cleanup.
 */
using GalaSoft.MvvmLight;
using System;

namespace sydavia.common.ui.ViewModel
{
    /// <summary>
    /// This should be the base class for all viewmodels that will be navigated through a 
    /// NavigationManager.
    /// </summary>
    public abstract class NavigableViewModel : ViewModelBase, IDisposable, INavigationAwareViewModel
    {
        protected object NavigationParameter;

        public void Dispose()
        {
            Cleanup();
        }

        /// <summary>
        /// Stores an object that can be used during the navigation process. This is provided by the
        /// NavigationManager.
        /// </summary>
        public virtual void SetNavigationParameter(object parameter)
        {
            NavigationParameter = parameter;
        }
    }
}
