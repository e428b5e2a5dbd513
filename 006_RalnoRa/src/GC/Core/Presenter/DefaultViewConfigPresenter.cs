/*
 * Keeps default view configurations in the shared dictionary GlobalVars.GlobalDefaultViewSettings,
 * keyed by config Id, and serves every read from that dictionary rather than from storage. The
 * public Save and Delete methods first change the dictionary, then write through ConfigProvider,
 * then raise a DataOperationsManager event, and turn any exception into a false result. The
 * explicit InMemoryOperationProvider members change only the dictionary: they neither persist nor
 * notify.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Data;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.Presenter
{
    public class DefaultViewConfigPresenter : PresenterBase<DefaultViewConfig>, InMemoryOperationProvider
    {
        /// <summary>
        /// Used only to persist writes; no read in this class goes through it.
        /// </summary>
        private ConfigProvider _provider = new ConfigProvider();

        /// <summary>
        /// Looks only in the shared dictionary and returns null for an unknown id, without falling
        /// back to the provider.
        /// </summary>
        public DefaultViewConfig Get(string viewId)
        {
            if (GlobalVars.GlobalDefaultViewSettings.ContainsKey(viewId))
            {
                return GlobalVars.GlobalDefaultViewSettings[viewId];
            }

            return null;
        }

        /// <summary>
        /// The dictionary is updated before persisting, so it holds the new config even when the
        /// provider returns false or throws. OnUpdate is raised for both new and existing ids, and
        /// it is raised even when the save result is false.
        /// </summary>
        public bool Save(DefaultViewConfig config)
        {
            try
            {
                // Checking the key first lets an existing id be replaced instead of letting Add
                // fail on a duplicate key.
                if (GlobalVars.GlobalDefaultViewSettings.ContainsKey(config.Id))
                {
                    GlobalVars.GlobalDefaultViewSettings[config.Id] = config;
                }
                else
                {
                    GlobalVars.GlobalDefaultViewSettings.Add(config.Id, config);
                }

                bool result = _provider.Save(config);

                DataOperationsManager.OnUpdate(config);

                return result;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// ToList returns a new list, so callers can reorder or trim it without touching the
        /// dictionary, but the config objects in it are shared.
        /// </summary>
        public override List<DefaultViewConfig> GetEntityList(bool LoadFullData = false)
        {
            return GlobalVars.GlobalDefaultViewSettings.Values.ToList();
        }

        /// <summary>
        /// Which event fires depends on the caller's isNew flag, not on whether the id was already
        /// in the dictionary.
        /// </summary>
        public override bool Save(DefaultViewConfig config, bool isNew)
        {
            try
            {
                if (GlobalVars.GlobalDefaultViewSettings.ContainsKey(config.Id))
                {
                    GlobalVars.GlobalDefaultViewSettings[config.Id] = config;
                }
                else
                {
                    GlobalVars.GlobalDefaultViewSettings.Add(config.Id, config);
                }

                bool result = _provider.Save(config, isNew);
                if (isNew)
                {
                    DataOperationsManager.OnCreate(config);
                }
                else 
                {
                    DataOperationsManager.OnUpdate(config);
                }
                
                return result;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The entry leaves the dictionary before the provider delete runs, so it stays removed
        /// even if that delete fails.
        /// </summary>
        public override bool Delete(DefaultViewConfig config)
        {
            try
            {
                GlobalVars.GlobalDefaultViewSettings.Remove(config.Id);
                bool result = _provider.Delete(config);

                DataOperationsManager.OnDelete(config);

                return result;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override IList GetAll(bool LoadFullData = false)
        {
            
            return GetEntityList(LoadFullData);
        }

        /// <summary>
        /// A null value or a value of another type gives false without reaching the typed Save,
        /// because `is` fails in both cases.
        /// </summary>
        public override bool Save(object value, bool isNew)
        {
            return value is DefaultViewConfig && Save(value as DefaultViewConfig, isNew);
        }

        public override bool Delete(object value)
        {
            return value is DefaultViewConfig && Delete(value as DefaultViewConfig);
        }

        #region InMemoryOperationProvider interface
        /// <summary>
        /// Save and Update run the same upsert, and both ignore entities that are not
        /// DefaultViewConfig.
        /// </summary>
        void InMemoryOperationProvider.Save(object entity)
        {
            if (entity is DefaultViewConfig)
            {
                var value = entity as DefaultViewConfig;

                if (GlobalVars.GlobalDefaultViewSettings.ContainsKey(value.Id))
                {
                    GlobalVars.GlobalDefaultViewSettings[value.Id] = value;
                }
                else
                {
                    GlobalVars.GlobalDefaultViewSettings.Add(value.Id, value);
                }
            }
        }

        void InMemoryOperationProvider.Update(object entity)
        {
            if (entity is DefaultViewConfig)
            {
                var value = entity as DefaultViewConfig;

                if (GlobalVars.GlobalDefaultViewSettings.ContainsKey(value.Id))
                {
                    GlobalVars.GlobalDefaultViewSettings[value.Id] = value;
                }
                else
                {
                    GlobalVars.GlobalDefaultViewSettings.Add(value.Id, value);
                }
            }
        }

        void InMemoryOperationProvider.Delete(object entity)
        {
            if (entity is DefaultViewConfig)
            {
                var value = entity as DefaultViewConfig;
                GlobalVars.GlobalDefaultViewSettings.Remove(value.Id);
            }
        }

        IEnumerable InMemoryOperationProvider.GetList()
        {
            return GlobalVars.GlobalDefaultViewSettings.Values.ToList();
        }

        /// <summary>
        /// Does nothing, because the list is the shared dictionary itself and there is nothing to
        /// reload.
        /// </summary>
        void InMemoryOperationProvider.ReloadList()
        {
            return;
        }
        #endregion
    }
}
