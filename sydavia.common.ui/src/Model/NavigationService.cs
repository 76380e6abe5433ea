/*
 * Navigates the Frame of a given name, wherever it sits in the visual tree of the application's
 * windows, between pages registered under keys. Each navigation builds a new instance of the
 * page's type and hands the parameter to the page's view model when it is navigation aware.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using sydavia.common.ui.ViewModel;

namespace sydavia.common.ui.Model
{
    public class NavigationService : INavigationService, IMutableNavigationService
    {
        private readonly string _frameName;
        private readonly Dictionary<string, Type> _pages = new Dictionary<string, Type>();
        private readonly List<NavigationLocation> _locations = new List<NavigationLocation>();

        public NavigationService(string frameName)
        {
            _frameName = frameName;
        }

        public string CurrentPageKey { get; private set; }

        public object Parameter { get; private set; }

        public IEnumerable<NavigationLocation> NavigableLocations => _locations;

        public void AddPage<T>(string key, string localizedName = null, string icon = "") where T : class
        {
            // A key registered again keeps one location, pointing at the latest page type.
            _pages[key] = typeof(T);
            _locations.RemoveAll(l => l.SourceKey == key);
            _locations.Add(new NavigationLocation(key, new Uri(typeof(T).FullName, UriKind.Relative), localizedName ?? key, icon));
        }

        public void GoBack()
        {
            var frame = FindFrame();
            if (frame != null && frame.CanGoBack)
            {
                frame.GoBack();
            }
        }

        public void NavigateTo(string pageKey)
        {
            NavigateTo(pageKey, null);
        }

        public void NavigateTo(string pageKey, object parameter)
        {
            if (!_pages.TryGetValue(pageKey, out var pageType))
            {
                throw new ArgumentException("No page registered under key " + pageKey, nameof(pageKey));
            }

            // Before the frame exists (its window not yet shown) there is nowhere to navigate.
            var frame = FindFrame();
            if (frame == null)
            {
                return;
            }

            Parameter = parameter;
            var page = Activator.CreateInstance(pageType);
            if ((page as FrameworkElement)?.DataContext is INavigationAwareViewModel viewModel)
            {
                viewModel.SetNavigationParameter(parameter);
            }

            CurrentPageKey = pageKey;
            frame.Navigate(page);
        }

        public void Refresh()
        {
            FindFrame()?.Refresh();
        }

        /// <summary>
        /// A frame named in its window's markup is found by name even before the window is laid
        /// out; one inside a page shown in another frame is found through the visual tree.
        /// </summary>
        private Frame FindFrame()
        {
            return Application.Current?.Windows.OfType<Window>()
                .Select(w => w.FindName(_frameName) as Frame ?? FindFrame(w))
                .FirstOrDefault(f => f != null);
        }

        private Frame FindFrame(DependencyObject parent)
        {
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is Frame frame && frame.Name == _frameName)
                {
                    return frame;
                }

                var result = FindFrame(child);
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }
    }
}
