using System.Collections;
using RalnoRa.Data;
using RalnoRa.Entities.B2B;
using RalnoRa.Framework;

namespace RalnoRa.DataSync.Syncers
{
    /// <summary>
    /// The synchronised B2BConfig settings are stored as configuration; the list
    /// holds what is stored.
    /// </summary>
    public class B2BSettingsSynchronizer : InMemoryOperationProvider
    {
        public IEnumerable GetList()
        {
            return new ConfigProvider().GetAll<B2BConfig>();
        }

        public void Save(object entity)
        {
            new ConfigProvider().Save((B2BConfig)entity);
        }

        public void Update(object entity)
        {
            new ConfigProvider().Save((B2BConfig)entity);
        }

        public void Delete(object entity)
        {
            new ConfigProvider().Delete((B2BConfig)entity);
        }

        public void ReloadList()
        {
            // Nothing is cached: GetList reads the stored settings each time.
        }
    }
}
