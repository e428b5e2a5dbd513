/*
 * Keeps device connection credentials as a list inside a configuration object stored through
 * ConfigProvider, and offers lookup, delete and save over that list. The constructor loads the
 * stored configuration, or saves a fresh one when loading fails. After that, every read works on
 * the in-memory list. Delete and Save write the whole configuration back.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
    public class TorveVoCredentialsProvider : IEntityProvider<TorveVoCredentials>, IEntityProvider<TorveVoCredentials, string>
    {
        private readonly TorveVoCredentialsConfig config;
        private readonly ConfigProvider configProvider;

        public TorveVoCredentialsProvider(DbUniversal context = null)
        {
            // A null context falls back to the current database.
            if (context == null) context = Db.CurrentDatabase;
            config = new TorveVoCredentialsConfig();
            configProvider = new ConfigProvider(context);

            // Saving the fresh configuration when Get reports failure means later writes have a
            // stored record to overwrite.
            if (!configProvider.Get(config)) configProvider.Save(config);
        }

        public bool Delete(TorveVoCredentials Entity) => Delete(Entity.CredentialId);

        /// <summary>
        /// Only the first credential with a matching id is removed. The loop returns straight after
        /// Remove, so the list is never iterated again once it has changed.
        /// </summary>
        public bool Delete(string credentialId)
        {
            foreach (var i in config.Credentials)
            {
                if (i.CredentialId == credentialId)
                {
                    config.Credentials.Remove(i);
                    configProvider.Save(config);
                    return true;
                }
            }

            return false;
        }

        public void Fill(TorveVoCredentials Entity)
        {
        }

        public TorveVoCredentials Get(string credentialId)
        {
            foreach (var i in config.Credentials)
            {
                if (i.CredentialId == credentialId) return i;
            }

            return null;
        }

        /// <summary>
        /// Returns the first credential of the given type, or null when none exists.
        /// </summary>
        public TorveVoCredentials GetOfType(SmartConnectionType type)
        {
            foreach (var i in config.Credentials)
            {
                if (i.Type == type) return i;
            }

            return null;
        }

        public List<TorveVoCredentials> GetFreeCredentialsForTerminal(int terminalId)
        {
            var res = new List<TorveVoCredentials>();

            foreach (var i in config.Credentials)
            {
                // Credentials assigned to the terminal count as free only while Active is false.
                if (i.Terminal == terminalId && !i.Active) res.Add(i);
            }

            return res;
        }

        public TorveVoCredentials GetWithAuthorization(string authorization)
        {
            foreach (var i in config.Credentials)
            {
                if (i.Authorization == authorization) return i;
            }

            return null;
        }

        /// <summary>
        /// Returns the live list, not a copy, so changes made by callers reach the next Save.
        /// </summary>
        public List<TorveVoCredentials> GetAll() => config.Credentials;

        public bool Save(TorveVoCredentials Entity, bool isNew)
        {
            var deleteEntity = false;

            switch (Entity.Type)
            {
                case SmartConnectionType.Scale:
                case SmartConnectionType.CardReader:
                case SmartConnectionType.CashDrawer:
                case SmartConnectionType.CashMoneySelfPayment:
                case SmartConnectionType.CashMoneyChangeSaloio:

                    // For these device types, a new credential replaces any stored one of the same
                    // type and device id. It also takes over that credential's alias.
                    if (isNew)
                    {
                        for (int i = 0; i < config.Credentials.Count; i++)
                        {
                            if (config.Credentials[i].Type == Entity.Type &&
                                config.Credentials[i].Device != null &&
                                Entity.Device != null &&
                                config.Credentials[i].Device.DeviceId == Entity.Device.DeviceId)
                            {
                                Entity.Device.Alias = config.Credentials[i].Device.Alias;
                                Delete(config.Credentials[i]);
                            }
                        }

                        Entity.IsNew = false;
                        config.Credentials.Add(Entity);
                    }
                    else
                    {
                        // An update whose id is not in the list changes nothing here, but the
                        // configuration is still saved below.
                        for (int i = 0; i < config.Credentials.Count; i++)
                        {
                            if (config.Credentials[i].CredentialId == Entity.CredentialId)
                            {
                                config.Credentials[i] = Entity;
                                break;
                            }
                        }
                    }

                    break;

                default:

                    for (int i = 0; i < config.Credentials.Count; i++)
                    {
                        if (config.Credentials[i].CredentialId == Entity.CredentialId)
                        {
                            // A credential whose id is already stored is treated as an update even
                            // when isNew is true, which stops the add below from creating a
                            // duplicate.
                            Entity.IsNew = isNew = false;
                            config.Credentials[i] = Entity;
                            break;
                        }
                    }

                    if (isNew) config.Credentials.Add(Entity);
                    break;
            }

            // The result is whatever the configuration provider's save returns.
            return configProvider.Save(config);
        }
    }
}
