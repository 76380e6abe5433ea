/*
 * Defines the wire names of the hub messages as string constants, and each v1 message class passes
 * one of them to its base constructor. A request that expects a reply has a twin name built by
 * appending ResponseSuffix, so both sides agree on the pair.
 */
namespace sydavia.asdu.contract
{
	public static class MessageNames
	{
		/// <summary>
		/// Because these are const, their values are compiled into every caller, so changing one
		/// means rebuilding each assembly that uses it. Example: getfullcomponentlist becomes
		/// getfullcomponentlistresponse.
		/// </summary>
		public const string ResponseSuffix = "response";

		public const string GetFullComponentList = "getfullcomponentlist";
		public const string GetFullComponentListResponse = GetFullComponentList + ResponseSuffix;
		public const string SoftwareStateChanged = "softwarestatechanged";
		public const string SoftwareStateChangedResponse = SoftwareStateChanged + ResponseSuffix;
		public const string SoftwareProgress = "softwareprogress";
		public const string SoftwareProgressResponse = SoftwareProgress + ResponseSuffix;
		public const string BeginSoftwareAction = "beginsoftwareaction";
		public const string BeginSoftwareActionResponse = BeginSoftwareAction + ResponseSuffix;
		public const string CancelSoftwareAction = "cancelsoftwareaction";
		public const string CancelSoftwareActionResponse = CancelSoftwareAction + ResponseSuffix;
		public const string ComponentListUpdated = "componentlistupdated";
		public const string ResumeSoftwareAction = "resumesoftwareaction";
		public const string SoftwareActionError = "softwareactionerror";
		public const string NotificationMessage = "notificationmessage";
		public const string RunInstallationMessage = "runinstallation";
		public const string InstallPackage = "installpackage";

		/// <summary>
		/// The value sent on the wire is autoinstallnotification, whatever the identifier says.
		/// </summary>
		public const string AutoInstallationNotification = "autoinstallnotification";
		public const string AutoInstallationNotificationResponse = AutoInstallationNotification + ResponseSuffix;

		//USER MODE - for admin programs only
		public const string UserModePullMsg = "usermodepull";
		public const string UserModePullMsgResponse = UserModePullMsg + ResponseSuffix;
		public const string UserModePullCancelMsg = "usermodepullcancel";
		public const string UserModePullProceedMsg = "usermodepullproceed";
		public const string UserModePushMsg = "usermodepush";
		public const string UserModePushMsgResponse = UserModePushMsg + ResponseSuffix;

	}
}
