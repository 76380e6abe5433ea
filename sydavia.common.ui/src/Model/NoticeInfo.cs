/*
 * Plain data for one notice: display name, optional version, file path.
 */
namespace sydavia.common.ui.Model
{
    public class NoticeInfo
    {
        public string Name { get; set; }

        public string Version { get; set; }

        public string FileLocation { get; set; }
    }
}
