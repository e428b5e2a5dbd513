using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RalnoRa.Data;
using RalnoRa.Utils;

namespace RalnoRa.CloudSync
{
    /// <summary>
    /// Sends the accumulated totals (per item, family, terminal and salesman and day) to the cloud:
    /// for each totals table described by an accumulated cloud table configuration, the days that
    /// cloudaccsync marks NeedSync go day by day; an accepted day is marked sent.
    /// </summary>
    public class AccumulatedTotalsSyncManager
    {
        /// <summary>Rows sent per request.</summary>
        private static int BatchSize => IniFile.CloudAccSyncBatch > 0 ? IniFile.CloudAccSyncBatch : 500;

        private readonly List<ICloudTableConfigProvider> _providers;
        private int _synchronizing;

        public AccumulatedTotalsSyncManager()
        {
            _providers = EntitiesCloudSyncManager.FindProviders(true).Keys.ToList();
        }

        public bool IsSynchronizing => _synchronizing != 0;

        public Task SyncAction()
        {
            return Task.Run(() =>
            {
                if (Interlocked.Exchange(ref _synchronizing, 1) != 0)
                    return;
                try
                {
                    var db = Db.CurrentDatabase.Clone();
                    foreach (var provider in _providers)
                    {
                        var days = db.GetDataTable("SELECT SyncDate FROM cloudaccsync WHERE EntityType = @p_entityType AND NeedSync <> 0 AND NeedUpdate = 0 ORDER BY SyncDate;",
                            new IDbDataParameter[] { db.CreateParameter("@p_entityType", provider.TableName) });
                        foreach (DataRow day in days.Rows)
                        {
                            var date = Convert.ToDateTime(day["SyncDate"]);
                            var tables = new CloudSyncTableConfigManager(provider).FillByDate(BatchSize, date);
                            if (tables.Any(t => !EntitiesCloudSyncManager.Send("accumulated", new { SyncDate = date, Tables = new[] { t } })))
                                break;

                            db.ExecuteCommand("UPDATE cloudaccsync SET NeedSync = 0 WHERE EntityType = @p_entityType AND SyncDate = @p_syncDate;",
                                new IDbDataParameter[] { db.CreateParameter("@p_entityType", provider.TableName), db.CreateParameter("@p_syncDate", date) });
                        }
                    }
                }
                catch (Exception ex)
                {
                    CloudSyncService.Instance.NotifyError("Accumulated: " + ex.Message, ex, CloudSyncServiceCategory.Accumulated);
                }
                finally
                {
                    _synchronizing = 0;
                }
            });
        }

        /// <summary>Asks the cloud to forget the totals of the days between the two dates.</summary>
        public Task ClearAccumulatedTotalsBetweenDates(DateTime startDate, DateTime endDate)
        {
            return Task.Run(() => EntitiesCloudSyncManager.Send("accumulated/clear", new { StartDate = startDate.Date, EndDate = endDate.Date }));
        }
    }
}
