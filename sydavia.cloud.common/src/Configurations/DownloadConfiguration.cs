/*
 * Cloud settings plus the local download folder, the remote base folder, the network share and
 * the operation mode that decides which repositories are used.
 */
namespace sydavia.cloud.common.Configurations
{
	public class DownloadConfiguration : CloudConfiguration
	{
		public string DownloadLocation { get; set; }

		public string RemoteFileBaseDir { get; set; }

		public string NetworkShare { get; set; }

		public OperationMode Mode { get; set; }
	}
}
