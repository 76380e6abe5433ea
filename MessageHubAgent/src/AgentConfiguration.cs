/*
 * Where an agent finds the hub: the URL the hub last started on (ServerConfiguration), or the
 * HubUri of section [MessageHub] in the given INI file.
 */
using System.ComponentModel;
using MessageHubAgent.Interfaces;
using MessageHubCommon.Settings;
using sydavia.common.Settings;

namespace MessageHubAgent
{
	public class AgentConfiguration : IAgentConfiguration
	{
		private string _hubUri;

		public AgentConfiguration(string name)
		{
			_hubUri = new ServerConfiguration().StartUri;
		}

		public AgentConfiguration(string name, string iniFile) : this(name)
		{
			_hubUri = new IniSettings(iniFile).GetSetting("MessageHub", nameof(HubUri), _hubUri);
		}

		public string HubUri
		{
			get => _hubUri;
			set
			{
				if (_hubUri == value) return;
				_hubUri = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HubUri)));
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;
	}
}
