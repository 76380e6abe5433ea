using System.Collections.Generic;

using Newtonsoft.Json;

namespace sydavia.asdu.ui.Model
{
    /// <summary>
    /// A component group, to be installed as needed.
    /// </summary>
    public class PackageComponentGroup
    {
        /// <summary>
        /// User-friendly component group name.
        /// </summary>
        [JsonProperty("groupName")]
        public string GroupName { get; set; }

        /// <summary>
        /// Whether or not to skip the check for whether the components
        /// of this group exist.
        /// </summary>
        [JsonProperty("skipComponentsFoundCheck")]
        public bool SkipComponentsFoundCheck { get; set; }

        /// <summary>
        /// Components that comprise this group.  Each may or may not
        /// be installed based on the UpdateOnly property.
        /// </summary>
        [JsonProperty("components")]
        public List<PackageComponent> Components { get; set; }
    }
}
