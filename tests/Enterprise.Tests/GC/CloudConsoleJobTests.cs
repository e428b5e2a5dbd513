using System;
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
    }
}
