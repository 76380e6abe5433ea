/*
 * View models implementing this receive the parameter passed during navigation.
 */
namespace sydavia.common.ui.ViewModel
{
    public interface INavigationAwareViewModel
    {
        void SetNavigationParameter(object parameter);
    }
}
