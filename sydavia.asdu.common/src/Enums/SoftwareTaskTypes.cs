/*
 * Kinds of software task, each with a fixed explicit number so reordering members keeps stored
 * values.
 */
namespace sydavia.asdu.common.Enums
{
    public enum SoftwareTaskTypes
    {
        ShowMainWindow = 0,
        Notify = 1,
        UpdateCheck = 2,
        InstallCheck = 3,
        Download = 4,
        Install = 5,
        Modify = 6,
        Cleanup = 7,
        Launch = 8,
        NotifyUpdateCheckFailed = 9
    }
}
