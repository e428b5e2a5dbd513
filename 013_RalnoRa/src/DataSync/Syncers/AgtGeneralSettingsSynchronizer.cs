using System.Collections;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;

namespace RalnoRa.DataSync.Syncers
{
    /// <summary>
    /// The synchronised AgtGeneralSettings settings are stored as configuration; the list
    /// holds what is stored.
    /// </summary>
    public class AgtGeneralSettingsSynchronizer : InMemoryOperationProvider
    {
        public IEnumerable GetList()
        {
            return new ConfigProvider().GetAll<AgtGeneralSettings>();
        }

        public void Save(object entity)
        {
            new ConfigProvider().Save((AgtGeneralSettings)entity);
        }

        public void Update(object entity)
        {
            new ConfigProvider().Save((AgtGeneralSettings)entity);
        }

        public void Delete(object entity)
        {
            new ConfigProvider().Delete((AgtGeneralSettings)entity);
        }

        public void ReloadList()
        {
            // Nothing is cached: GetList reads the stored settings each time.
        }
    }
}
