/*
 * Collects notice files from a Notices folder beside the executing assembly and turns each into a
 * NoticeInfo whose name and version come from the file name. GetNotices enumerates .txt files,
 * then .md files, BuildNotice splits each file name, and the results go into a set ordered by
 * NoticeInfoNameComparer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;

namespace sydavia.common.ui.Model
{
    public class NoticeProvider : INoticeProvider
    {
        public ICollection<NoticeInfo> GetNotices()
        {
            // Entries that the comparer reports equal are kept once, and the first one added
            // stays.
            SortedSet<NoticeInfo> notices = new SortedSet<NoticeInfo>(new NoticeInfoNameComparer());

            List<string> filter = new List<string>
            {
                "*.txt",
                "*.md"
            };
            foreach (string currentFilter in filter)
            {
                // A failure, such as a missing Notices folder, skips only the current pattern, and
                // notices already added stay in the set.
                try
                {
                    IEnumerable<string> noticeFiles = Directory.EnumerateFiles(NoticesPath(), currentFilter);

                    foreach (var noticeFile in noticeFiles)
                    {
                        notices.Add(BuildNotice(noticeFile));
                    }
                }
                catch
                {
                    //ignore
                }
            }

            return notices;
        }

        private static NoticeInfo BuildNotice(string filePath)
        {
            string fileName = Path.GetFileName(filePath);
            string extension = Path.GetExtension(filePath);
            var notice = new NoticeInfo
            {
                Name = Path.GetFileNameWithoutExtension(filePath),
                FileLocation = filePath
            };

            // Example: "Lib.12.0.3.txt" matches ".12.0.3.txt", which gives Name "Lib" and Version
            // "12.0.3". Files without such a suffix keep the name without extension and a null
            // Version.
            Regex regex = new Regex(@"[.][\d*].\d*.\d*.\d*" + extension);
            if (regex.IsMatch(fileName))
            {
                Match match = regex.Match(fileName);
                notice.Name = fileName.Replace(match.Value, "");
                notice.Version = match.Value.Substring(1, match.Length - extension.Length - 1);
            }

            return notice;
        }

        private static string ExecutingAssemblyPath()
        {
            var uriBuilder = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
            // CodeBase is a URI, so its path is unescaped before the directory is taken.
            return Path.GetDirectoryName(Uri.UnescapeDataString(uriBuilder.Path));
        }

        private string NoticesPath()
        {
            return Path.Combine(ExecutingAssemblyPath(), "Notices");
        }
    }
}
