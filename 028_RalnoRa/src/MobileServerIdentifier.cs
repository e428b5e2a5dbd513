/*
 * Describes a mobile server by IP, port, token, licence text and device type. ToIdentifier copies
 * it into a ServerIdentifier, putting Token into LicenseIdentification; Port and this object's
 * LicenseIdentification are not copied.
 */
using System.Security.Cryptography;

using RalnoRa.Entities;

namespace RalnoRa
{
	public class MobileServerIdentifier
	{
		public MobileServerIdentifier()
		{
		}

		public string IP { get; set; }
		public string Token { get; set; }
		public string LicenseIdentification { get; set; }
		public string DeviceType { get; set; }
		public int Port {get;set;}

		public static ServerIdentifier ToIdentifier(MobileServerIdentifier obj)
		{
			ServerIdentifier identifier = new ServerIdentifier ();

			identifier.IP = obj.IP;
			identifier.LicenseIdentification = obj.Token;
			identifier.DeviceType = obj.DeviceType;

			return identifier;
		}
	}
}
