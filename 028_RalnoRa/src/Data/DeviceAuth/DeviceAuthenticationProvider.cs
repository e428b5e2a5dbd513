/*
 * Keeps the list of authenticated devices in a DevicesConfig stored through ConfigProvider. It
 * offers lookup by token, by the device identity or by credential, plus updates and resync flags.
 * Both constructors load the config from storage, saving an empty one when none exists, into
 * static fields. Every new instance therefore replaces the list seen by all instances. Each change
 * edits the list in memory and then saves the whole config.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Entities.DeviceAuth;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data.DeviceAuth
{
	public class DeviceAuthenticationProvider : IEntityProvider<DeviceAuthentication>
	{
		/// <summary>
		/// Static and overwritten by every constructor, so an older instance reads and saves
		/// whatever the newest instance loaded.
		/// </summary>
		static DevicesConfig config;
		static ConfigProvider configProvider;

		public DeviceAuthenticationProvider ()
		{
			config = new DevicesConfig ();
			configProvider = new ConfigProvider ();

			if (!configProvider.Get (config))
				configProvider.Save (config);
		}

		/// <summary>The devices kept in the configuration of the given database.</summary>
		public DeviceAuthenticationProvider (DbUniversal context)
		{
			config = new DevicesConfig ();
			// A null context falls back to Db.CurrentDatabase.
			configProvider = new ConfigProvider (context ?? Db.CurrentDatabase);

			if (!configProvider.Get (config))
				configProvider.Save (config);
		}
        
		/// <summary>
		/// Removes only the first device matching ApplicationId, DeviceId and CredentialId.
		/// Returning right after Remove keeps the foreach from continuing over a modified list,
		/// which would throw.
		/// </summary>
		public bool Delete(DeviceAuthentication Entity)
		{
			foreach (DeviceAuthentication device in config.Devices)
			{
				if (device.ApplicationId == Entity.ApplicationId && device.DeviceId == Entity.DeviceId && Entity.CredentialId == device.CredentialId)
				{
					config.Devices.Remove (device);
					configProvider.Save (config);
					return true;
				}
			}
			return false;
		}

		public bool Delete(string deviceId, int applicationId, string credentialId)
		{
			foreach (DeviceAuthentication device in config.Devices)
			{
				if (device.ApplicationId == applicationId && device.DeviceId == deviceId && credentialId == device.CredentialId)
				{
					config.Devices.Remove (device);
					configProvider.Save (config);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Removes only the first device with this credential, even if several share it.
		/// </summary>
		public bool Delete(string credentialId)
		{
			foreach (DeviceAuthentication device in config.Devices)
			{
				if (credentialId == device.CredentialId)
				{
					config.Devices.Remove (device);
					configProvider.Save (config);
					return true;
				}
			}
			return false;
		}

		public void Fill (DeviceAuthentication Entity)
		{
		}

		/// <summary>
		/// First device whose Token matches, or null.
		/// </summary>
		public DeviceAuthentication Get(string token)
		{
			foreach (DeviceAuthentication device in config.Devices)
			{
				if (device.Token == token)
					return device;
			}
			return null;
		}

		public DeviceAuthentication Get(string deviceId, int applicationId, string credentialId)
		{
			foreach (DeviceAuthentication device in config.Devices)
			{
				if (device.DeviceId == deviceId && device.ApplicationId == applicationId && device.CredentialId == credentialId)
					return device;
			}
			return null;
		}

		/// <summary>
		/// ApplicationId is compared with the integer value of the enum.
		/// </summary>
		public List<DeviceAuthentication> GetAllForApplicationAndTerminal (SmartConnectionType type, int terminal)
		{
			List<DeviceAuthentication> list = new List<DeviceAuthentication> ();
			foreach (DeviceAuthentication device in config.Devices)
				if (device.ApplicationId == (int)type && device.Terminal == terminal)
					list.Add (device);
			return list;
		}

		public List<DeviceAuthentication> GetAllForApplication (SmartConnectionType type)
		{
			List<DeviceAuthentication> list = new List<DeviceAuthentication> ();
			foreach (DeviceAuthentication device in config.Devices)
				if (device.ApplicationId == (int)type)
					list.Add (device);
			return list;
		}

		public DeviceAuthentication GetWithCredentialId(string credentialId)
		{
			foreach (DeviceAuthentication device in config.Devices)
				if (device.CredentialId == credentialId)
					return device;
			return null;
		}

		/// <summary>
		/// Returns the live list, not a copy; changes made to it persist only when something later
		/// saves the config.
		/// </summary>
		public List<DeviceAuthentication> GetAll()
		{
			return config.Devices;
		}

		/// <summary>
		/// A new entity is appended with no duplicate check. Otherwise the first device with the
		/// same ApplicationId, DeviceId and CredentialId is replaced. When none matches, nothing
		/// changes, but the config is still saved and that result is returned.
		/// </summary>
		public bool Save(DeviceAuthentication Entity, bool isNew)
		{
			if (isNew)
				config.Devices.Add (Entity);
			else
			{
				for (int i = 0; i < config.Devices.Count; i++)
				{
					if (config.Devices [i].ApplicationId == Entity.ApplicationId &&
					    config.Devices [i].DeviceId == Entity.DeviceId &&
					    config.Devices [i].CredentialId == Entity.CredentialId)
					{
						config.Devices [i] = Entity;
						break;
					}
				}
			}
			return configProvider.Save (config);
		}

		/// <summary>
		/// Flags only devices of this terminal (IniFile.Terminal) and saves even when none matched.
		/// </summary>
		public bool SetNeedsResync()
		{			
			for (int i = 0; i < config.Devices.Count; i++)
			{
				if (config.Devices [i].Terminal == RalnoRa.Utils.IniFile.Terminal)
					config.Devices [i].NeedsResync = true;
			}
			return configProvider.Save (config);
		}

		/// <summary>
		/// Clears the flag on the first device with this token and saves regardless.
		/// </summary>
		public bool SetResynced(string token)
		{
			for (int i = 0; i < config.Devices.Count; i++)
			{
				if (config.Devices [i].Token == token)
				{
					config.Devices [i].NeedsResync = false;
					break;
				}
			}

			return configProvider.Save (config);
		}

		public bool DevicesNeedResync()
		{
			foreach (DeviceAuthentication device in config.Devices)
				if (device.Terminal == RalnoRa.Utils.IniFile.Terminal && device.NeedsResync)
					return true;
			return false;
		}

		/// <summary>
		/// Builds a new provider, which reloads the stored config into the shared static fields
		/// before the token lookup.
		/// </summary>
		public static bool IsValid(string token)
		{
			DeviceAuthenticationProvider provider = new DeviceAuthenticationProvider ();
			var result = provider.Get (token);
			if (result != null)
				return true;
			return false;
		}
	}
}
