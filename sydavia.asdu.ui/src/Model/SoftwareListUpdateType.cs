/*
 * Lists the kinds of change that a software list update can report.
 */
namespace sydavia.asdu.ui.Model
{
    public enum SoftwareListUpdateType
    {
        Add,
        State,
        UpdateCheck,
        UpdateCheckFailed
    }
}
