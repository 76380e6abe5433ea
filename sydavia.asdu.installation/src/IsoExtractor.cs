using System.IO;
using DiscUtils;
using DiscUtils.Iso9660;

namespace sydavia.asdu.installation
{
    /// <summary>
    /// class to extract an ISO
    /// </summary>
    public static class IsoExtractor
    {
        /// <summary>
        /// extract an Iso
        /// </summary>
        /// <param name="isoName">full path and name of iso</param>
        /// <param name="extractionPath">extraction path</param>
        public static void ExtractIso(string isoName, string extractionPath)
        {
            // extract iso
            using (var fs = File.Open(isoName, FileMode.Open))
            {
                // The CDReader is disposed explicitly, while the stream is closed by the using
                // block.
                var cd = new CDReader(fs, true, true);
                // A trailing backslash is added here, and ExtractDirectory adds another one before
                // each directory name.
                ExtractDirectory(cd.Root, extractionPath + "\\","");
                cd.Dispose();
            }
        }

        /// <summary>
        /// recursive directory extraction
        /// </summary>
        /// <param name="dir">DirecotryInfo</param>
        /// <param name="rootPath">root directory that it gets extracted to</param>
        /// <param name="pathinIso">path within the iso</param>
        public static void ExtractDirectory(DiscDirectoryInfo dir, string rootPath, string pathinIso)
        {
            // append subdirectory to path and rootPath
            if (!string.IsNullOrWhiteSpace(pathinIso))
                pathinIso = pathinIso + "\\" + dir.Name;
            // The current directory's name is always added to rootPath, so the root of the disc
            // image becomes a subfolder named after the root's Name.
            rootPath = rootPath + "\\" + dir.Name;
            // append current dir to rootpath
            AppendDirectory(rootPath);
            // iterate through directories
            foreach (var item in dir.GetDirectories())
            {
                ExtractDirectory(item, rootPath, pathinIso);
            }
            // extract files
            foreach (var file in dir.GetFiles())
            {
                using (var fileStream = file.OpenRead())
                using (var outputStream = File.Create(rootPath + "\\" + file.Name))
                    fileStream.CopyTo(outputStream);
            }

        }

        /// <summary>
        /// When creation fails because of a missing or overlong path, this retries with the parent
        /// directory. In that case the requested directory itself is not created.
        /// </summary>
        private static void AppendDirectory(string path)
        {
            try
            {
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
            }
            catch (DirectoryNotFoundException)
            {
                AppendDirectory(Path.GetDirectoryName(path));
            }
            catch (PathTooLongException)
            {
                AppendDirectory(Path.GetDirectoryName(path));
            }
        }
    }
}
