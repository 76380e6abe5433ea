/*
 * Contract for pushing directories and files into an archive and pulling files back out.
 */
using System;

namespace sydavia.asdu.common.Interfaces
{
    public interface IArchiveService
    {
        /// <summary>
        /// allowFileCopy may filter file paths; it defaults to null.
        /// </summary>
        void PushDirectory(string sourceDirectoryPath, string destinationRelativePath, bool recursive, Func<string, bool> allowFileCopy = null);
        void PushFile(string sourceFilePath, string destinationRelativePath);
        void PullFile(string sourceFileName, string destinationFilePath);
    }
}
