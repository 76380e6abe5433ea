namespace sydavia.asdu.ui.Model
{
    /// <summary>
    /// Event argument for changes to the software list.
    /// </summary>
    public class SoftwareListUpdateEventArg
    {
        /// <summary>
        /// Update type being handled.
        /// </summary>
        public SoftwareListUpdateType UpdateType { get; set; }
    }
}
