/*
 * Reads the title and product attributes from the entry assembly. It returns null when there is no
 * entry assembly or the attribute is absent.
 */
using System;
using System.Linq;
using System.Reflection;

namespace sydavia.common.ui.ViewModel
{
    /// <summary>
    /// Helper class for accessing information in the entry assembly.
    /// </summary>
    public static class AssemblyInfoReader
    {
        private static T GetAssemblyAttribute<T>(this ICustomAttributeProvider provider) where T : Attribute
        {
            // SingleOrDefault gives null when the attribute is missing and throws if more than one
            // is present.
            return provider.GetCustomAttributes(typeof(T), false).OfType<T>().SingleOrDefault();
        }

        /// <summary>
        /// Attempts to read the assembly title from the entry assembly.
        /// </summary>
        public static string AssemblyTitle =>
            Assembly.GetEntryAssembly()?.GetAssemblyAttribute<AssemblyTitleAttribute>()?.Title;

        public static string AssemblyProduct =>
            Assembly.GetEntryAssembly()?.GetAssemblyAttribute<AssemblyProductAttribute>()?.Product;
    }
}
