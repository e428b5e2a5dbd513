/*
 * Holds the saved list of credentials as an IConfig under the Id "MYXDCREDENTIALSCONFIG",
 * converted to and from JSON with Json.NET in the same way as DevicesConfig.
 */
using System;
using System.Collections.Generic;

namespace RalnoRa.Entities
{
	public class TorveVoCredentialsConfig : IConfig
	{
		List<TorveVoCredentials> _credentials;

		public TorveVoCredentialsConfig ()
		{
			_credentials = new List<TorveVoCredentials> ();
		}

		public string Id
		{
			get { return "MYXDCREDENTIALSCONFIG"; }
		}

		public string SecondaryId
		{
			get { return ""; }
		}

		public List<TorveVoCredentials> Credentials
		{
			get { return _credentials; }
			set { _credentials = value; }
		}

		/// <summary>
		/// Returns false on malformed JSON or a null result, keeping the current list. On success
		/// the whole list is replaced.
		/// </summary>
		public bool Deserialize (string objectString)
		{
			TorveVoCredentialsConfig config;
			try
			{
				config = Newtonsoft.Json.JsonConvert.DeserializeObject<TorveVoCredentialsConfig>(objectString);
			}
			catch (Exception)
			{
				return false;
			}

			if (config != null)
			{
				Credentials = config.Credentials;
				return true;
			}

			return false;
		}

		public string Serialize ()
		{
			if (this != null)
				return Newtonsoft.Json.JsonConvert.SerializeObject (this);

			return "";
		}
	}
}
