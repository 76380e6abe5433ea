/*
 * Strongly typed access to the strings in Resources.resx.
 */
namespace sydavia.cloud.common.Properties
{
	internal static class Resources
	{
		private static global::System.Resources.ResourceManager resourceMan;

		internal static global::System.Resources.ResourceManager ResourceManager =>
			resourceMan ?? (resourceMan = new global::System.Resources.ResourceManager("sydavia.cloud.common.Properties.Resources", typeof(Resources).Assembly));

		internal static global::System.Globalization.CultureInfo Culture { get; set; }

		internal static string FileDownloader_Download_Error_downloading_file => ResourceManager.GetString("FileDownloader_Download_Error_downloading_file", Culture);

		internal static string FileDownloader_Download_Error_validating_download => ResourceManager.GetString("FileDownloader_Download_Error_validating_download", Culture);

		internal static string FileDownloader_Download_Invalid_signing_certificate => ResourceManager.GetString("FileDownloader_Download_Invalid_signing_certificate", Culture);
	}
}
