/*
 * One stored device authentication: the device, application and credential that identify it, its
 * token, alias and terminal. It also carries NeedsResync, which is set when the terminal's address
 * changes.
 */
using System;

namespace RalnoRa.Entities.DeviceAuth
{
	public class DeviceAuthentication
	{
		public DeviceAuthentication ()
		{
		}

		public string DeviceId { get; set; }

		public int ApplicationId { get; set; }

		public string Token { get; set; }

		public string Alias { get; set; }

		public int Terminal { get; set; }

		public string CredentialId { get; set; }

		public bool NeedsResync { get; set; }
	}
}
