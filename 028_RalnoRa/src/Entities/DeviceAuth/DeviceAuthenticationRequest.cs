/*
 * Data of a device authentication request: alias, device and application ids, and the
 * authorization code it presents.
 */
using System;

namespace RalnoRa.Entities.DeviceAuth
{
	public class DeviceAuthenticationRequest
	{
		public DeviceAuthenticationRequest ()
		{
		}

		public string Alias { get; set; }

		public string DeviceId { get; set; }
				
		public int ApplicationId { get; set; }

		public string AuthorizationCode { get; set; }

	}
}
