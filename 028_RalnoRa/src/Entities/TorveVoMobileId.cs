/*
 * Identification of a mobile device linked to a credential through CredentialsId; SaveMobileId
 * uses that id as the key when updating the host device. ApplicationId is a string here, unlike
 * the integer in DeviceAuthentication.
 */
using System;

namespace RalnoRa.Entities
{
	public class TorveVoMobileId
	{
		string configurationId;
		string deviceId;
		string alias;
		string applicationId;
		string credentialsId;

		public TorveVoMobileId ()
		{
		}

		public string ConfigurationId
		{
			get { return configurationId; }
			set { configurationId = value; }
		}

		public string DeviceId
		{
			get { return deviceId; }
			set { deviceId = value; }
		}

		public string Alias
		{
			get { return alias; }
			set { alias = value; }
		}

		public string ApplicationId
		{
			get { return applicationId; }
			set { applicationId = value; }
		}

		public string CredentialsId
		{
			get { return credentialsId; }
			set { credentialsId = value; }
		}
	}
}
