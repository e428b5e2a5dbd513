/*
 * Connection details for a device: server address and port, token, terminal, licence and
 * credential id.
 */
namespace RalnoRa.Entities.DeviceAuth
{
	public class DeviceConfiguration
	{
		public DeviceConfiguration ()
		{
		}

		public string ServerIP { get; set; }

		public int Port { get; set;}

		public string Token { get; set; }

		public int Terminal { get; set; }

		public string Licence { get; set; }

		public string CredentialId { get; set; }
	}
}
