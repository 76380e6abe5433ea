/*
 * Exposes the fields of one DownloadConfiguration as properties that raise PropertyChanged through
 * JobConfiguration's OnPropertyChanged. Each setter stores into DownloadSettings only when the
 * value differs, and only then notifies. Listeners such as the ini-backed configuration service
 * therefore rewrite the file only on a real change. Assigning fields on DownloadSettings directly
 * changes the same values without raising any notification.
 */
using sydavia.cloud.common.Configurations;
using sydavia.scheduler.common;

namespace sydavia.asdu.common
{
    public class ASDUDownloadConfiguration : JobConfiguration
    {
        /// <summary>
        /// The three cloud accessors cast DownloadSettings to CloudConfiguration, so they throw
        /// InvalidCastException unless that object is one.
        /// </summary>
        public string CredentialsFile
        {
            get => ((CloudConfiguration)DownloadSettings).CredentialsFile;
            set
            {
                // Equal strings, including two nulls, return here without notifying.
                if (value == ((CloudConfiguration)DownloadSettings).CredentialsFile) return;
                ((CloudConfiguration)DownloadSettings).CredentialsFile = value;
                OnPropertyChanged(nameof(CredentialsFile));
            }
        }

        public string CredentialsName
        {
            get => ((CloudConfiguration)DownloadSettings).CredentialsName;
            set
            {
                if (value == ((CloudConfiguration)DownloadSettings).CredentialsName) return;
                ((CloudConfiguration)DownloadSettings).CredentialsName = value;
                OnPropertyChanged(nameof(CredentialsName));
            }
        }

        public string CloudAddress
        {
            get => ((CloudConfiguration)DownloadSettings).CloudAddress;
            set
            {
                if (value == ((CloudConfiguration)DownloadSettings).CloudAddress) return;
                ((CloudConfiguration)DownloadSettings).CloudAddress = value;
                OnPropertyChanged(nameof(CloudAddress));
            }
        }

        /// <summary>
        /// The remaining properties use the DownloadConfiguration members directly and need no
        /// cast.
        /// </summary>
        public string RemoteFileBaseDir
        {
            get => DownloadSettings.RemoteFileBaseDir;
            set
            {
                if (value == DownloadSettings.RemoteFileBaseDir) return;
                DownloadSettings.RemoteFileBaseDir = value;
                OnPropertyChanged(nameof(RemoteFileBaseDir));
            }
        }

        public string DownloadLocation
        {
            get => DownloadSettings.DownloadLocation;
            set
            {
                if (value == DownloadSettings.DownloadLocation) return;
                DownloadSettings.DownloadLocation = value;
                OnPropertyChanged(nameof(DownloadLocation));
            }
        }

        public string NetworkShare
        {
            get => DownloadSettings.NetworkShare;
            set
            {
                if (value == DownloadSettings.NetworkShare)
                    return;
                DownloadSettings.NetworkShare = value;
                OnPropertyChanged(nameof(NetworkShare));
            }
        }

        /// <summary>
        /// Enum equality, so assigning the current mode raises nothing.
        /// </summary>
        public OperationMode Mode
        {
            get => DownloadSettings.Mode;
            set
            {
                if (value == DownloadSettings.Mode) return;
                DownloadSettings.Mode = value;
                OnPropertyChanged(nameof(Mode));
            }
        }

        /// <summary>
        /// Get-only and created with the object, so every wrapper property reads and writes this
        /// one instance for the object's whole lifetime.
        /// </summary>
        public DownloadConfiguration DownloadSettings { get; } = new DownloadConfiguration();
    }
}
