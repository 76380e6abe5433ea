/*
 * Describes one installable component as it travels in the component-list messages, with short
 * JSON keys such as v for Version and name for Title. It implements ISoftwareComponent so code
 * outside the contract can work with it through that interface.
 */
namespace sydavia.asdu.contract
{
	using sydavia.asdu.common.Enums;
	using sydavia.asdu.common.Interfaces;
	using Newtonsoft.Json;
	using System;

	public class SoftwareComponent : ISoftwareComponent
	{
		 [JsonProperty("componentid")]
        public Guid ComponentId { get; set; }

        [JsonProperty("v")]
        public string Version { get; set; }

        //The name of the component/software
        [JsonProperty("name")]
        public string Title { get; set; }

        // A description of the package usually includes a short feature summary, often listed in bullet points
        [JsonProperty("descr")]
        public string Description { get; set; }

        [JsonProperty("releasenotes")]
        public string ReleaseNotes { get; set; }

        [JsonProperty("moreinfo")]
        public string FindOutMore { get; set; }

        [JsonProperty("state")]
        public SoftwareStates State { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("company")]
        public string Company { get; set; }

        [JsonProperty("filename")]
        public string FileName { get; set; } // The executable file name when installed

        [JsonProperty("modifiable")]
        public bool Modifiable { get; set; }

        [JsonProperty("canrununattended")]
        public bool CanRunUnattended { get; set; }

        [JsonProperty("updatesversion")]
        public string UpdatesVersion { get; set; }

        /// <summary>
        /// Not serialized. Joins ComponentId and Version with an underscore, for example a Guid
        /// plus version 2.1 gives "&lt;guid&gt;_2.1", so two versions of one component get distinct
        /// keys.
        /// </summary>
        [JsonIgnore]
        public string Id => $"{ComponentId}_{Version}";
	}
}
