/*
 * Two values that separate installed software from the add-feature mode.
 */
namespace sydavia.asdu.ui.ViewModel
{
    public enum SoftwareMode
    {
        Installed,
        AddFeature
    }
}
