/*
 * Base for messages tied to one component version. Subclasses pass their version and name through,
 * and Id joins ComponentId and ComponentVersion with an underscore.
 */
namespace sydavia.asdu.contract.v1
{
	using MessageHubCommon;
	using Newtonsoft.Json;
	using System;

	public class ComponentVersionMessage : HubMessageBase
	{
		public ComponentVersionMessage(int version, string messageName) : base(version, messageName)
		{
		}

		[JsonProperty("componentId")] public Guid ComponentId { get; set; }

		[JsonProperty("componentVersion")] public string ComponentVersion { get; set; }

		[JsonIgnore] public string Id => $"{ComponentId}_{ComponentVersion}";
	}
}
