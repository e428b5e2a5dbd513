/*
 * Keeps the configuration held in GlobalVars in step with the stored one. Each Save or Update
 * writes the XConfigBE through a new XConfigProvider on the chosen database, then replaces
 * GlobalVars.GlobalXConfigBE, then notifies the global sync service. The global changes only after
 * the write returns, so a write that throws leaves it as it was.
 */
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public class XConfigMemoryHelper : InMemoryOperationProvider
    {
        private readonly DbUniversal _currentDb;

        public XConfigMemoryHelper()
        {
            _currentDb = Db.CurrentDatabase;
        }

        public XConfigMemoryHelper(DbUniversal context)
        {
            _currentDb = context;
        }

        #region Implementation of IOperationProvider

        public void Save(XConfigBE entity, bool isNew)
        {
            if (isNew)
            {
                Save((object)entity);
            }
            else
            {
                Update(entity);
            }
        }

        public XConfigBE Get(int configId)
        {
            var xConfigProvider = new XConfigProvider(_currentDb);
            return xConfigProvider.Get(configId);
        }

        /// <summary>
        /// The object is cast to XConfigBE, so any other type throws InvalidCastException before
        /// anything is written.
        /// </summary>
        public void Save(object entity)
        {
            var xConfigProvider = new XConfigProvider(_currentDb);
            xConfigProvider.Save((XConfigBE)entity, true);

            GlobalVars.GlobalXConfigBE = (XConfigBE)entity;

            GlobalVars.GlobalSyncService.OnCreate(entity);
        }

        public void Update(object entity)
        {
            var xConfigProvider = new XConfigProvider(_currentDb);
            xConfigProvider.Save((XConfigBE)entity, false);

            GlobalVars.GlobalXConfigBE = (XConfigBE)entity;

            GlobalVars.GlobalSyncService.OnUpdate(entity);
        }

        /// <summary>
        /// The configuration is never deleted.
        /// </summary>
        public void Delete(object entity)
        {
            throw new System.NotSupportedException();
        }

        public System.Collections.IEnumerable GetList()
        {
            // This is always a one-element array, even while the global is still null.
            return new[] { GlobalVars.GlobalXConfigBE };
        }

        public void ReloadList()
        {
            // Reads the row for IniFile.ConfigID and replaces the global without notifying the
            // sync service.
            GlobalVars.GlobalXConfigBE = Get(IniFile.ConfigID);
        }

        #endregion
    }
}
