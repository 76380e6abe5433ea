/*
 * Strongly typed access to the strings in Resource.resx.
 */
namespace sydavia.aws.s3.Properties
{
	internal static class Resource
	{
		private static global::System.Resources.ResourceManager resourceMan;

		internal static global::System.Resources.ResourceManager ResourceManager =>
			resourceMan ?? (resourceMan = new global::System.Resources.ResourceManager("sydavia.aws.s3.Properties.Resource", typeof(Resource).Assembly));

		internal static global::System.Globalization.CultureInfo Culture { get; set; }

		internal static string S3Downloader_Download_Error_downloading_file => ResourceManager.GetString("S3Downloader_Download_Error_downloading_file", Culture);

		internal static string Downloader_Download_Unable_to_contact_remote_server___Missing_Credentials => ResourceManager.GetString("Downloader_Download_Unable_to_contact_remote_server___Missing_Credentials", Culture);
	}
}
