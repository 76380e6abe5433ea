/*
 * Where the cloud credentials are kept and which cloud address (bucket) to use.
 */
namespace sydavia.cloud.common.Configurations
{
	public class CloudConfiguration
	{
		public string CredentialsFile { get; set; }

		public string CredentialsName { get; set; }

		public string CloudAddress { get; set; }
	}
}
