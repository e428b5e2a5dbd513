/*
 * Mirrors one XDCloud settings object in GlobalVars for sync operations, stopping CloudSyncService
 * around each change and restarting it only when IsXDCloudActive holds. Save, Update and Delete
 * run on the caller's thread. ReloadList hands its stop-load-start sequence to a BackgroundWorker,
 * so it returns before the reload has finished.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using RalnoRa.CloudSync;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.DataSync.Syncers
{
    public class XDCloudSettingsSynchronizer : InMemoryOperationProvider
    {
        public void Delete(object entity)
        {
            CloudSyncService.Instance.Stop();
            GlobalVars.GlobalXDCloudSettings = null;
            CloudSyncService.Instance.Stop();
        }

        public IEnumerable GetList()
        {
            // The list holds zero or one item, depending on whether settings are currently set.
            var result = new List<XDCloud>();
            if (GlobalVars.GlobalXDCloudSettings != null)
            {
                result.Add(GlobalVars.GlobalXDCloudSettings);
            }
            return result;
        }

        public void ReloadList()
        {
            // The work runs off the calling thread, so code reading GlobalXDCloudSettings right
            // after ReloadList returns may still see the previous value.
            var bgWorker = new BackgroundWorker();
            bgWorker.DoWork += (s, e) =>
            {
                CloudSyncService.Instance.Stop();
                GlobalVars.LoadXDCloudSettings();
                if (GlobalVars.IsXDCloudActive)
                {
                    CloudSyncService.Instance.Start();
                }
            };
            bgWorker.RunWorkerAsync();
        }

        public void Save(object entity)
        {
            ReplaceXDCloudSettings((XDCloud)entity);
        }

        public void Update(object entity)
        {
            ReplaceXDCloudSettings((XDCloud)entity);
        }

        /// <summary>
        /// The activity check comes after the assignment, so it is made once the new settings are
        /// in place.
        /// </summary>
        private void ReplaceXDCloudSettings(XDCloud settings)
        {
            CloudSyncService.Instance.Stop();
            GlobalVars.GlobalXDCloudSettings = settings;
            if (GlobalVars.IsXDCloudActive)
            {
                CloudSyncService.Instance.Start();
            }
        }
    }
}
