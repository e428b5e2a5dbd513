using System;
using System.Collections.Generic;
using System.Data;
using Enterprise.Tests.Core;
using RalnoRa.CloudSync;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The cloud console (XDCloudConsoleViewModel, as the ribbon opens it): the batch sizes saved
    /// go to the ini file, where the sync managers read the rows they send per request; a sync
    /// window shorter than 30 minutes, also across midnight, is refused, a longer one is stored in
    /// the cloud settings the service checks its runs against.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class CloudConsoleJobTests
    {
        [Fact]
        public void TheBatchSizesAndTheSyncWindowAreSaved()
        {
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            MessageDispatcher.Dispatcher = new PlainMessageDispatcher();
            int batch = IniFile.CloudSyncBatch, accumulatedBatch = IniFile.CloudAccSyncBatch;
            try
            {
                using (new SalesDatabase())
                {
                    try
                    {
                        var console = new XDCloudConsoleViewModel();
                        console.CloudSyncBatch = 200;
                        console.CloudAccSyncBatch = 100;
                        console.SaveSettingsIniFile();
                        IniFile.CloudSyncBatch = IniFile.CloudAccSyncBatch = 0;
                        IniFile.Load();
                        Assert.Equal(new[] { 200, 100 }, new[] { IniFile.CloudSyncBatch, IniFile.CloudAccSyncBatch });

                        console.InitialSyncTime = DateTime.Today.AddHours(23).AddMinutes(50);
                        console.FinalSyncTime = DateTime.Today.AddMinutes(10);
                        Assert.False(console.ValidateAdvancedSetting().Item1);
                        console.InitialSyncTime = DateTime.Today.AddHours(23);
                        console.FinalSyncTime = DateTime.Today.AddMinutes(20);
                        Assert.True(console.ValidateAdvancedSetting().Item1);
                        Assert.True(console.SaveAdvancedSetting());

                        var stored = new XDCloud();
                        new ConfigProvider().Get(stored);
                        Assert.Equal(TimeSpan.FromHours(23), stored.InitialSyncTime);
                        Assert.True(CloudSyncService.Instance.IsSyncingAllowed(stored, TimeSpan.FromMinutes(10)));
                        Assert.False(CloudSyncService.Instance.IsSyncingAllowed(stored, TimeSpan.FromHours(12)));
                    }
                    finally
                    {
                        // Saved back while the test's settings folder is the current one.
                        IniFile.CloudSyncBatch = batch;
                        IniFile.CloudAccSyncBatch = accumulatedBatch;
                        IniFile.Save();
                    }
                }
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
            }
        }

        /// <summary>
        /// A day's item totals read for the cloud (FillByDate) through a table configuration without a query of its own:
        /// only that day's row goes, not the day before's (MariaDB, where the totals tables are).
        /// </summary>
        [Fact]
        public void ADaysTotalsAreReadWithoutTheOtherDays()
        {
            if (!SalesDatabase.MySqlConfigured())
                return;
            using (var database = new SalesDatabase(DatabaseType.MySql))
            {
                database.Context.ExecuteCommand("INSERT INTO itemaccumulatedtotal (SyncDate, ItemKeyId, Total) VALUES (@p_day, 'A', 10), (@p_before, 'A', 20);",
                    new IDbDataParameter[] { database.Context.CreateParameter("@p_day", DateTime.Today), database.Context.CreateParameter("@p_before", DateTime.Today.AddDays(-1)) });

                CloudSyncTable day = Assert.Single(new CloudSyncTableConfigManager(new ItemTotals()).FillByDate(500, DateTime.Today));
                Assert.Single(day.Values);
                Assert.Equal(10m, Convert.ToDecimal(day.GetValue(0, "Total")));
            }
        }

        /// <summary>The item totals table as a cloud table configuration without a query of its own.</summary>
        private class ItemTotals : ICloudTableConfigProvider
        {
            public string TypeName => "ItemAccumulatedTotal";
            public string TableName => "itemaccumulatedtotal";
            public string OrderBy => "SyncDate";
            public string[] WhereClauses => new string[0];
            public string CustomQuery => null;
            public string SyncCollumnName => "SyncStamp";
            public IDbDataParameter[] Parameters => null;
            public List<TableRelation> TableRelations => new List<TableRelation>();
            public Tuple<string, IDbDataParameter[]> GetSingleEntityParameters(object entity) => null;
            public Tuple<string, object>[] GetDeleteEntityKeyValues(object entity) => null;
            public string GetResetCloudSyncStampQuery() => string.Empty;
            public Tuple<int, int> GetCloudSyncStatus(DbUniversal database) => null;
            public bool UpdateCloudSyncStamp(CloudSyncTable entity, List<object> values, DbUniversal database) => false;
        }
    }
}
