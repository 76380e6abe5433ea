/*
 * Strongly typed access to the strings in Resource.resx.
 */
namespace sydavia.bellaro.dam.Properties
{
	internal static class Resource
	{
		private static global::System.Resources.ResourceManager resourceMan;

		internal static global::System.Resources.ResourceManager ResourceManager =>
			resourceMan ?? (resourceMan = new global::System.Resources.ResourceManager("sydavia.bellaro.dam.Properties.Resource", typeof(Resource).Assembly));

		internal static global::System.Globalization.CultureInfo Culture { get; set; }

		internal static string damDownloader_Download_Error_downloading_file => ResourceManager.GetString("damDownloader_Download_Error_downloading_file", Culture);

		internal static string damDownloader_Download_Error_validating_download_ => ResourceManager.GetString("damDownloader_Download_Error_validating_download_", Culture);
	}
}
