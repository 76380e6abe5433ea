using Newtonsoft.Json;

namespace sydavia.asdu.ui.Model
{
    /// <summary>
    /// A component of a package that may be installed.
    /// </summary>
    public class PackageComponent
    {
        /// <summary>
        /// User friendly name of the component being installed.
        /// </summary>
        [JsonProperty("componentName")]
        public string ComponentName { get; set; }

        /// <summary>
        /// Technical id of the component being installed.
        /// </summary>
        [JsonProperty("componentId")]
        public string ComponentId { get; set; }

        /// <summary>
        /// Whether or not to install this component if it's not
        /// already installed--i.e., only update the product if it's
        /// found on the system.
        /// </summary>
        [JsonProperty("updateOnly")]
        public bool UpdateOnly { get; set; } = true;
    }
}
