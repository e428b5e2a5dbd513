using System;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Utils;
using Xunit;
using Status = RalnoRa.Business.OfflineDatabaseManager.ProgressStatus;

namespace Enterprise.Tests.Core
{
    /// <summary>
    /// The terminal's offline copy of the company database (OfflineDatabaseManager), on the MariaDB
    /// server of the tests standing for this machine's server.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class OfflineDatabaseTests
    {
        /// <summary>
        /// Made as the POS makes it at start (InitializeOfflineDatabase, then Start), the copy holds
        /// the company's items. A document issued in it keeps it from being overwritten (Start
        /// stops), and ExportOfflineDocuments moves the document to the company database.
        /// </summary>
        [Fact]
        public void OfflineCopyTakesTheCompanyDataAndSendsBackItsDocuments()
        {
            if (!SalesDatabase.MySqlConfigured()) return;
            using (var db = new SalesDatabase(DatabaseType.MySql))
            {
                IniFile.OfflineDbPort = IniFile.DbPort;
                IniFile.OfflineDbUser = IniFile.DbUser;
                IniFile.OfflineDbPassword = IniFile.DbPassword;
                string offlineName = IniFile.DbName + "_offline";
                try
                {
                    var manager = new OfflineDatabaseManager();
                    manager.InitializeOfflineDatabase();
                    Assert.Equal(Status.Successful, manager.Status);
                    manager.Start();
                    Assert.Equal(Status.Successful, manager.Status);

                    var offline = new DbUniversal(DatabaseType.MySql, IniFile.DbUser, IniFile.DbPassword, offlineName, "localhost", IniFile.DbPort, IniFile.DbExtraOptions, IniFile.DbDriver);
                    offline.Open();
                    Assert.Equal(2L, Count(offline, "Items WHERE KeyId IN ('A', 'B')"));

                    offline.ExecuteCommand("INSERT INTO DocumentsHeaders (DocumentTypeId, SerieId, Number) VALUES (1, 9, 1)");
                    Assert.True(manager.OfflineDocumentsAvailable());
                    manager.Start();
                    Assert.Equal(Status.PendingOfflineDocuments, manager.Status);

                    manager.ExportOfflineDocuments();
                    Assert.Equal(Status.Successful, manager.Status);
                    Assert.Equal(1L, Count(db.Context, "DocumentsHeaders WHERE SerieId = 9 AND Number = 1"));
                    Assert.False(manager.OfflineDocumentsAvailable());
                }
                finally
                {
                    db.Context.ExecuteCommand("DROP DATABASE IF EXISTS `" + offlineName + "`;");
                }
            }
        }

        private static long Count(DbUniversal db, string from)
        {
            return Convert.ToInt64(db.GetDataTable("SELECT COUNT(*) FROM " + from).Rows[0][0]);
        }
    }
}
