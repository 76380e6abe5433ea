/*
 * Install-check settings read from the UpdateCheck section of config.ini.
 */
using sydavia.scheduler.common;

namespace sydavia.asdu.common
{
    /// <summary>
    /// Install-check settings: whether components of product lines that are not installed and
    /// pre-release versions are listed. Setters raise PropertyChanged only on a real change.
    /// </summary>
    public class InstallCheckConfiguration : JobConfiguration
    {
        private bool _showAllProductLines;
        private bool _showPreReleases;

        public bool ShowAllProductLines
        {
            get => _showAllProductLines;
            set
            {
                if (value == _showAllProductLines) return;
                _showAllProductLines = value;
                OnPropertyChanged();
            }
        }

        public bool ShowPreReleases
        {
            get => _showPreReleases;
            set
            {
                if (value == _showPreReleases) return;
                _showPreReleases = value;
                OnPropertyChanged();
            }
        }
    }
}
