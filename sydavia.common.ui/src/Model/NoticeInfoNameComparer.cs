/*
 * Orders notices by their name, so NoticeProvider's set lists them alphabetically and keeps one
 * notice per name.
 */
using System.Collections.Generic;

namespace sydavia.common.ui.Model
{
    public class NoticeInfoNameComparer : IComparer<NoticeInfo>
    {
        public int Compare(NoticeInfo x, NoticeInfo y)
        {
            return string.Compare(x?.Name, y?.Name, System.StringComparison.CurrentCulture);
        }
    }
}
