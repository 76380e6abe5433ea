/*
 * Returns two fixed notices, one without a version and one with a version, so designers see sample
 * data without any files being read; each call builds a new set.
 */
using System.Collections.Generic;
using sydavia.common.ui.Model;

namespace sydavia.common.ui.Design
{
    public class DesignNoticeProvider : INoticeProvider
    {
        ICollection<NoticeInfo> INoticeProvider.GetNotices()
        {
            return new HashSet<NoticeInfo>()
            {
                new NoticeInfo(){ Name = "SYDAVIA Open Source"},
                new NoticeInfo(){ Name = "Designer Notice", Version = "1.2.3"},
            };
        }
    }
}
