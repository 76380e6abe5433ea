/*
 * Contract for supplying notices, behind which the real and designer implementations are swapped.
 */
using System.Collections.Generic;

namespace sydavia.common.ui.Model
{
    public interface INoticeProvider
    {
        ICollection<NoticeInfo> GetNotices();
    }
}
