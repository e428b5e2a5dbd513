using System.Collections;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;

namespace RalnoRa.DataSync.Syncers
{
    /// <summary>
    /// The synchronised XDSobaConfiguration settings are stored as configuration; the list
    /// holds what is stored.
    /// </summary>
    public class XDSobaSettingsSynchronizer : InMemoryOperationProvider
    {
        public IEnumerable GetList()
        {
            return new ConfigProvider().GetAll<XDSobaConfiguration>();
        }

        public void Save(object entity)
        {
            new ConfigProvider().Save((XDSobaConfiguration)entity);
        }

        public void Update(object entity)
        {
            new ConfigProvider().Save((XDSobaConfiguration)entity);
        }

        public void Delete(object entity)
        {
            new ConfigProvider().Delete((XDSobaConfiguration)entity);
        }

        public void ReloadList()
        {
            // Nothing is cached: GetList reads the stored settings each time.
        }
    }
}
