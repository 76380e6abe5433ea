/*
 * Small path helpers for the access-rights checks.
 */
using System.IO;

namespace IOExtensions {
    public static class Helpers {
        /// <summary>
        /// True for a directory, false for a file, null when the path is neither.
        /// </summary>
        public static bool? IsDirFile(string path) {
            if(Directory.Exists(path)) {
                return true;
            }
            if(File.Exists(path)) {
                return false;
            }
            return null;
        }
    }
}
