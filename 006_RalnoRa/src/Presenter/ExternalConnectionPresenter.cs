/*
 * Persists ExternalConnectionConfig records through ConfigProvider and mirrors them in
 * GlobalVars.GlobalDictionaryExtConn, keyed by Name. After a successful write it raises the
 * matching DataOperationsManager create, update or delete event. The explicit
 * InMemoryOperationProvider methods change only the shared dictionary, with no storage call and no
 * event. The cache is touched only after the provider reports success, so a failed save or delete
 * leaves it as it was.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.Presenter
{
    public class ExternalConnectionPresenter : PresenterBase<ExternalConnectionConfig>, InMemoryOperationProvider
    {
        private ConfigProvider _configProvider;

        public ExternalConnectionPresenter()
        {
            _configProvider = new ConfigProvider();
        }

        public override List<ExternalConnectionConfig> GetEntityList(bool LoadFullData = false)
        {
            return _configProvider.GetAll<ExternalConnectionConfig>();
        }

        public override bool Save(ExternalConnectionConfig value, bool isNew)
        {
            // Everything below runs only when ConfigProvider accepts the save. A false result
            // returns immediately, with no cache change and no event.
            if (_configProvider.Save((IConfig)value, isNew))
            {
                if (isNew)
                {
                    // When a new config's Name is already cached, the existing entry is kept
                    // rather than overwritten, but OnCreate still fires.
                    if (!GlobalVars.GlobalDictionaryExtConn.ContainsKey(value.Name))
                        GlobalVars.GlobalDictionaryExtConn.Add(value.Name, value);
                    DataOperationsManager.OnCreate((object)value);
                }
                else
                {
                    // The entry is replaced only when its Name is already a key. If it is not, the
                    // cache is left as is, yet OnUpdate still fires.
                    if (GlobalVars.GlobalDictionaryExtConn.ContainsKey(value.Name))
                        GlobalVars.GlobalDictionaryExtConn[value.Name] = value;
                    DataOperationsManager.OnUpdate((object)value);
                }
                return true;
            }
            return false;
        }

        public override bool Delete(ExternalConnectionConfig value)
        {
            if (_configProvider.Delete((IConfig)value))
            {
                if (GlobalVars.GlobalDictionaryExtConn.ContainsKey(value.Name))
                    GlobalVars.GlobalDictionaryExtConn.Remove(value.Name);
                // OnDelete fires whether or not the Name was present in the cache.
                DataOperationsManager.OnDelete((object)value);
                return true;
            }
            return false;
        }

        public override System.Collections.IList GetAll(bool LoadFullData = false)
        {
            return GetEntityList(false);
        }

        public override bool Save(object value, bool isNew)
        {
            return Save((ExternalConnectionConfig)value, isNew);
        }

        public override bool Delete(object value)
        {
            return Delete((ExternalConnectionConfig)value);
        }

        /// <summary>
        /// Returns the shared dictionary's Values collection itself, not a ToList copy, so callers
        /// enumerate the live cache.
        /// </summary>
        public IEnumerable GetList()
        {
            return GlobalVars.GlobalDictionaryExtConn.Values;
        }

        /// <summary>
        /// Adds the config only when its Name is absent. Any exception, including a failed cast of
        /// a non-ExternalConnectionConfig entity, is discarded without logging.
        /// </summary>
        void InMemoryOperationProvider.Save(object entity)
        {
            try
            {
                ExternalConnectionConfig config = (ExternalConnectionConfig)entity;
                if (GlobalVars.GlobalDictionaryExtConn.ContainsKey(config.Name))
                    return;
                GlobalVars.GlobalDictionaryExtConn.Add(config.Name, config);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Replaces only an existing entry. An unknown Name is ignored and never added.
        /// </summary>
        void InMemoryOperationProvider.Update(object entity)
        {
            try
            {
                ExternalConnectionConfig config = (ExternalConnectionConfig)entity;
                if (!GlobalVars.GlobalDictionaryExtConn.ContainsKey(config.Name))
                    return;
                GlobalVars.GlobalDictionaryExtConn[config.Name] = config;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Removes the entry by Name if present. Errors are discarded as in the other in-memory
        /// methods.
        /// </summary>
        void InMemoryOperationProvider.Delete(object entity)
        {
            try
            {
                ExternalConnectionConfig config = (ExternalConnectionConfig)entity;
                if (!GlobalVars.GlobalDictionaryExtConn.ContainsKey(config.Name))
                    return;
                GlobalVars.GlobalDictionaryExtConn.Remove(config.Name);
            }
            catch (Exception ex)
            {
            }
        }

        public void ReloadList()
        {
        }
    }
}
