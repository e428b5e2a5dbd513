/*
 * Wraps the list of authenticated devices as an IConfig stored under the Id "DEVICESCONFIG" and
 * converted to and from JSON with Json.NET.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using RalnoRa.Entities.DeviceAuth;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
	public class DevicesConfig : IConfig
	{
		List<DeviceAuthentication> _devices;
        
		public DevicesConfig ()
		{
			_devices = new List<DeviceAuthentication> ();
		}

		public string Id
		{
			get { return "DEVICESCONFIG"; }
		}

		public string SecondaryId
		{
			get { return ""; }
		}

		public List<DeviceAuthentication> Devices
		{
			get { return _devices; }
			set { _devices = value; }
		}

		/// <summary>
		/// Malformed JSON, or JSON that yields null, returns false and leaves Devices unchanged.
		/// Otherwise the list is replaced by the deserialized one.
		/// </summary>
		public bool Deserialize (string objectString)
		{
			DevicesConfig config;
			try
			{
				config = JsonConvert.DeserializeObject<DevicesConfig>(objectString);
			}
			catch (Exception)
			{
				return false;
			}

			if (config != null)
			{
				Devices = config.Devices;
				return true;
			}

			return false;
		}

		public string Serialize ()
		{
			if (this != null)
				return JsonConvert.SerializeObject (this);

			return "";
		}
	}
}
