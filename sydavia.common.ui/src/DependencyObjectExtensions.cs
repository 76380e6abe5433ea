/*
 * Searches a visual tree depth first for the first descendant of a requested type. It returns null
 * when the start object is null or nothing matches.
 */
using System.Windows;
using System.Windows.Media;

namespace sydavia.common.ui
{
    /// <summary>
    /// Provides DependencyObject extensions methods.
    /// </summary>
    public static class DependencyObjectExtensions
    {
        /// <summary>
        /// Finds a DependencyObject of a specific type.
        /// </summary>
        /// <typeparam name="T">The search type</typeparam>
        /// <param name="depObj">The object containing the children.</param>
        /// <returns>The item found (or null)</returns>
        public static T GetChildOfType<T>(this DependencyObject depObj) where T : DependencyObject
        {
            if (depObj is null)
            {
                return null;
            }

            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                var child = VisualTreeHelper.GetChild(depObj, i);

                // Each child is tested before its own subtree, and its subtree is searched before
                // its later siblings. For a Grid holding a Border that wraps a Button, asking for
                // Button checks the Border, then finds the Button inside it before looking at the
                // Border's next sibling.
                var result = child as T ?? child.GetChildOfType<T>();
                if (result is not null)
                {
                    return result;
                }
            }

            return null;
        }
    }
}
