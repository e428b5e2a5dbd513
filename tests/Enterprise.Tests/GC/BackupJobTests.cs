using System;
using System.Data;
using System.IO;
using System.Linq;
using Enterprise.Tests.Core;
using RalnoRa.Data;
using RalnoRa.GC.Utils;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The back office's backup on MySQL (the backup manager's and the mandatory backup's BackupManager): a backup
    /// written to a folder, restored after the data changed, gives the data back as it was when it was written.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class BackupJobTests
    {
        [Fact]
        public void ARestoredBackupGivesTheDataBackAsItWasBackedUp()
        {
            if (!SalesDatabase.MySqlConfigured())
                return;
            string folder = Path.Combine(Path.GetTempPath(), "ralnora-backup-" + Guid.NewGuid().ToString("N"));
            using (new SalesDatabase(DatabaseType.MySql))
            {
                try
                {
                    Db.CurrentDatabase.ExecuteCommand("create table backup_probe (id int primary key, name varchar(20)); insert into backup_probe values (1, 'before');");

                    string file = BackupManager.Backup(folder);
                    Assert.True(File.Exists(file));

                    Db.CurrentDatabase.ExecuteCommand("update backup_probe set name = 'after'; insert into backup_probe values (2, 'new');");
                    BackupManager.Restore(file);

                    DataTable rows = Db.CurrentDatabase.GetDataTable("select id, name from backup_probe order by id;");
                    Assert.Equal(new[] { "1 before" }, rows.Rows.Cast<DataRow>().Select(r => $"{r["id"]} {r["name"]}"));
                }
                finally
                {
                    if (Directory.Exists(folder))
                        Directory.Delete(folder, true);
                }
            }
        }
    }
}
