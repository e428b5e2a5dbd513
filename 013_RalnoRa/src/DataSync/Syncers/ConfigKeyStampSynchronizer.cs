using System.Collections;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Framework;

namespace RalnoRa.DataSync.Syncers
{
    /// <summary>
    /// Holds the last sync stamp received for each configuration key; a stamp replaces the one of
    /// the same key.
    /// </summary>
    public class ConfigKeyStampSynchronizer : InMemoryOperationProvider
    {
        private static readonly List<ConfigKeyStamp> _stamps = new List<ConfigKeyStamp>();

        public IEnumerable GetList()
        {
            lock (_stamps) {
                return _stamps.ToArray();
            }
        }

        public void Save(object entity)
        {
            var stamp = entity as ConfigKeyStamp;
            if (stamp == null) {
                return;
            }
            lock (_stamps) {
                _stamps.RemoveAll(x => x.Key == stamp.Key);
                _stamps.Add(stamp);
            }
        }

        public void Update(object entity)
        {
            Save(entity);
        }

        public void Delete(object entity)
        {
            var stamp = entity as ConfigKeyStamp;
            if (stamp == null) {
                return;
            }
            lock (_stamps) {
                _stamps.RemoveAll(x => x.Key == stamp.Key);
            }
        }

        public void ReloadList()
        {
            // The stamps live only in memory, as they arrive.
        }
    }
}
