/*
 * Command to run an installer file with an argument string for one component version. It declares
 * componentId and componentVersion itself instead of deriving from ComponentVersionMessage, so it
 * has no Id.
 */
namespace sydavia.asdu.contract.v1
{
	using MessageHubCommon;
	using Newtonsoft.Json;
	using System;

	public class RunInstallationCommandMsgV1 : HubMessageBase
	{ 
		public RunInstallationCommandMsgV1()
			: base(contract.Version.Ver1, MessageNames.RunInstallationMessage)
		{ }

		[JsonProperty("file")]
		public string File { get; set; }

		[JsonProperty("args")]
		public string Arguments { get; set; }
		
		[JsonProperty("componentId")]
        public Guid ComponentId { get; set; }
        [JsonProperty("componentVersion")]
        public string ComponentVersion { get; set; }
	}
}
