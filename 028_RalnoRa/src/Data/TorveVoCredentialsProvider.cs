/*
 * Keeps all credentials in one config object that is loaded once in the constructor, and writes
 * that whole config back through configProvider after each delete or save. Every lookup scans the
 * in-memory list in order and returns the first match.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
	public class TorveVoCredentialsProvider : IEntityProvider<TorveVoCredentials>
	{
		
		private RalnoRa.Entities.TorveVoCredentialsConfig config;
		private ConfigProvider configProvider;
		
		public TorveVoCredentialsProvider()
		{
			config = new TorveVoCredentialsConfig();
			
			configProvider = new ConfigProvider();
			// If no stored config is found, the new default is saved so that later loads find one.
			if (!configProvider.Get(config))
			{
				configProvider.Save(config);
			}
		}

		public bool Delete (TorveVoCredentials Entity)
		{
			return this.Delete(Entity.CredentialId);
		}

		public bool Delete (string credentialId)
		{
			foreach (TorveVoCredentials c in config.Credentials) {
				if( c.CredentialId == credentialId)
				{
					config.Credentials.Remove(c);
					configProvider.Save(config);
					// This return must come straight after Remove, because going on with the
					// foreach over the changed list would throw InvalidOperationException.
					return true;
				}
			}
			return false;
		}

		public void Fill (TorveVoCredentials Entity)
		{
			throw new NotSupportedException ();
		}

		public TorveVoCredentials Get (string credentialId)
		{
			foreach (TorveVoCredentials c in config.Credentials) {
				if( c.CredentialId == credentialId)
				{
					return c;
				}
			}
			return null;
		}

		public List<TorveVoCredentials> GetFreeCredentialsForTerminal (int terminalId)
		{
			List<TorveVoCredentials> assignedCredentials = new List<TorveVoCredentials>();
			foreach (TorveVoCredentials c in config.Credentials) {
				// Only credentials that belong to this terminal and are not Active are returned.
				// The list is empty if none match.
				if( c.Terminal == terminalId && !c.Active )
				{
					assignedCredentials.Add(c);
				}
			}
			return assignedCredentials;
		}
		
		public TorveVoCredentials GetWithAuthorization (string authorization)
		{
			foreach (TorveVoCredentials c in config.Credentials) {
				if( c.Authorization == authorization)
				{
					return c;
				}
			}
			return null;
		}
		
		public List<TorveVoCredentials> GetAll ()
		{
			// This returns the live list, so changes made by the caller alter the config but are
			// not saved.
			return config.Credentials;
		}

		public bool Save (TorveVoCredentials Entity, bool isNew)
		{
			// A new entity is appended after IsNew is cleared. An existing entity replaces the
			// first entry with the same CredentialId. If no entry matches, the list stays as it
			// was, but the config is still saved.
			if(isNew)
			{
				Entity.IsNew = false;
				config.Credentials.Add(Entity);
			}
			else
			{
				for (int i=0; i < config.Credentials.Count; i++) 
				{
					if( config.Credentials[i].CredentialId == Entity.CredentialId)
					{
						config.Credentials[i] = Entity;
						break;
					}
				}
			}
			return configProvider.Save(config);
		}

	}
}
