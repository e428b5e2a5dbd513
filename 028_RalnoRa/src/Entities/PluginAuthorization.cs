/*
 * Plain holder of a hash, a signature and a username, with no logic.
 */
using RalnoRa.Entities;
using Newtonsoft.Json;

namespace RalnoRa.Entities
{
	public class PluginAuthorization
	{
		public PluginAuthorization ()
		{
		}

		public string Hash { get; set; }
		public string Signature { get; set; }
		public string Username { get; set; }
	}


}
