/*
 * Strongly typed access to the strings in Resources.resx.
 */
namespace sydavia.asdu.common.Properties
{
	public static class Resources
	{
		private static global::System.Resources.ResourceManager resourceMan;

		public static global::System.Resources.ResourceManager ResourceManager =>
			resourceMan ?? (resourceMan = new global::System.Resources.ResourceManager("sydavia.asdu.common.Properties.Resources", typeof(Resources).Assembly));

		public static global::System.Globalization.CultureInfo Culture { get; set; }

		public static string ASDUJob_Error_ASDU_Error => ResourceManager.GetString("ASDUJob_Error_ASDU_Error", Culture);

		public static string ASDUJob_Error_ASDU_Task_Error => ResourceManager.GetString("ASDUJob_Error_ASDU_Task_Error", Culture);

		public static string Category_Download => ResourceManager.GetString("Category_Download", Culture);

		public static string Category_Install => ResourceManager.GetString("Category_Install", Culture);

		public static string Category_UpdateCheck => ResourceManager.GetString("Category_UpdateCheck", Culture);

		public static string CleanupJob_Execute_ASDU_cleanup_completed => ResourceManager.GetString("CleanupJob_Execute_ASDU_cleanup_completed", Culture);

		public static string CleanupJob_Execute_Cleanup => ResourceManager.GetString("CleanupJob_Execute_Cleanup", Culture);

		public static string DeferAutomaticInstallationMessaging_0component_1version => ResourceManager.GetString("DeferAutomaticInstallationMessaging_0component_1version", Culture);

		public static string DeferAutomaticInstallationTitle => ResourceManager.GetString("DeferAutomaticInstallationTitle", Culture);

		public static string DownloadJob_Execute_Download => ResourceManager.GetString("DownloadJob_Execute_Download", Culture);

		public static string DownloadJob_Execute_Download_Cancelled => ResourceManager.GetString("DownloadJob_Execute_Download_Cancelled", Culture);

		public static string DownloadJob_Execute__downloaded_successfully___Click_to_begin_installation_0component_1version => ResourceManager.GetString("DownloadJob_Execute__downloaded_successfully___Click_to_begin_installation_0component_1version", Culture);

		public static string DownloadJob_Execute_download_cancelled_0component_1version => ResourceManager.GetString("DownloadJob_Execute_download_cancelled_0component_1version", Culture);

		public static string DownloadJob_Execute_download_interrupted_0component_1version => ResourceManager.GetString("DownloadJob_Execute_download_interrupted_0component_1version", Culture);

		public static string InstallCheckJob_AutoDownload => ResourceManager.GetString("InstallCheckJob_AutoDownload", Culture);

		public static string InstallCheckJob_Execute_ASDU_ran_the_local_install_check => ResourceManager.GetString("InstallCheckJob_Execute_ASDU_ran_the_local_install_check", Culture);

		public static string InstallCheckJob_Execute_Install_Check => ResourceManager.GetString("InstallCheckJob_Execute_Install_Check", Culture);

		public static string InstallCheckJob_Execute_Install_Check_Complete => ResourceManager.GetString("InstallCheckJob_Execute_Install_Check_Complete", Culture);

		public static string InstallCheckJob_Execute_There_are_updates_available_for_download => ResourceManager.GetString("InstallCheckJob_Execute_There_are_updates_available_for_download", Culture);

		public static string InstallCheckJob_Execute_Updates_Available => ResourceManager.GetString("InstallCheckJob_Execute_Updates_Available", Culture);

		public static string InstallJob_Execute_Install => ResourceManager.GetString("InstallJob_Execute_Install", Culture);

		public static string InstallJob_Execute_Install_Complete => ResourceManager.GetString("InstallJob_Execute_Install_Complete", Culture);

		public static string InstallJob_Execute__installed_successfully => ResourceManager.GetString("InstallJob_Execute__installed_successfully", Culture);

		public static string InstallJob_OnExecute_Installation_initiated_for => ResourceManager.GetString("InstallJob_OnExecute_Installation_initiated_for", Culture);

		public static string Installation_Component_Install_Failed => ResourceManager.GetString("Installation_Component_Install_Failed", Culture);

		public static string Installation_Component_Version_Installed => ResourceManager.GetString("Installation_Component_Version_Installed", Culture);

		public static string Installation_Title => ResourceManager.GetString("Installation_Title", Culture);

		public static string SignatureValidationDefaultErrorMessage => ResourceManager.GetString("SignatureValidationDefaultErrorMessage", Culture);

		public static string SignatureValidationInvalidRegistryEntry => ResourceManager.GetString("SignatureValidationInvalidRegistryEntry", Culture);

		public static string SignatureValidationNoRegistryKeysDefined => ResourceManager.GetString("SignatureValidationNoRegistryKeysDefined", Culture);

		public static string Software_Manager => ResourceManager.GetString("Software_Manager", Culture);

		public static string UpdateCheckJob_Execute_ASDU_Checked_for_updates => ResourceManager.GetString("UpdateCheckJob_Execute_ASDU_Checked_for_updates", Culture);

		public static string UpdateCheckJob_Execute_Update_Check => ResourceManager.GetString("UpdateCheckJob_Execute_Update_Check", Culture);

		public static string UpdateCheckJob_Execute_Update_Check_Complete => ResourceManager.GetString("UpdateCheckJob_Execute_Update_Check_Complete", Culture);

		public static string UpdateCheckJob_Execute_Update_Check_Error => ResourceManager.GetString("UpdateCheckJob_Execute_Update_Check_Error", Culture);
	}
}
