/*
 * Holds a string key with a timestamp; the attribute names ConfigKeyStampSynchronizer as its sync
 * provider.
 */
using System;
using RalnoRa.DataSync.Syncers;

namespace RalnoRa.Entities
{
    [DataSyncProvider(typeof(ConfigKeyStampSynchronizer))]
    public class ConfigKeyStamp
    {
        public string Key { get; set; }

        public DateTime SyncStamp { get; set; }
    }
}
