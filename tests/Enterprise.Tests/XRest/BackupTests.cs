using System;
using System.IO;
using System.Threading;
using Enterprise.Tests.Core;
using Ionic.Zip;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.XRest
{
    /// <summary>
    /// The POS's backup and restore (BackupUtilCLR, as its backup screens run it) and the check that opens
    /// Angola's VAT migration.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class BackupTests
    {
        private static BackupUtilCLR.BackupCompletedStatus Restore(string zip)
        {
            var done = new ManualResetEventSlim();
            var code = BackupUtilCLR.BackupCompletedStatus.ERROR;
            var util = new BackupUtilCLR();
            util.RestoreCompleted += (sender, e) => { code = e.Code; done.Set(); };
            util.StartRestore(zip);
            Assert.True(done.Wait(TimeSpan.FromMinutes(2)));
            return code;
        }

        [Fact]
        public void BackupOfTheServerDatabaseRestoresWhatWasDeletedAndRefusesAnotherEnginesArchive()
        {
            if (!SalesDatabase.MySqlConfigured())
                return;
            string folder = Path.Combine(Path.GetTempPath(), "ralnora-backup-" + Guid.NewGuid().ToString("N"));
            using (var db = new SalesDatabase(DatabaseType.MySql))
            {
                var util = new BackupUtilCLR();
                BackupUtilCLR.BackupCompletedStatus? backedUp = null;
                util.BackupCompleted += (sender, e) => backedUp = e.Code;
                util.StartBackupInForeground(folder);
                Assert.Equal(BackupUtilCLR.BackupCompletedStatus.SUCCESS, backedUp);
                string zip = Assert.Single(Directory.GetFiles(folder, "backup-*.zip"));

                db.Context.ExecuteCommand("DELETE FROM Items WHERE KeyId = 'B';");
                Assert.Equal(BackupUtilCLR.BackupCompletedStatus.SUCCESS, Restore(zip));
                Assert.Equal(1L, Convert.ToInt64(db.Context.ExecuteScalarCommand("SELECT COUNT(*) FROM Items WHERE KeyId = 'B';")));

                string sqliteZip = Path.Combine(folder, "sqlite.zip");
                using (var other = new ZipFile())
                {
                    other.AddEntry("xd.db", new byte[] { 1 });
                    other.Save(sqliteZip);
                }
                Assert.Equal(BackupUtilCLR.BackupCompletedStatus.INCOMPATIBLE_DATABASES, Restore(sqliteZip));
            }
            Directory.Delete(folder, true);
        }

        [Fact]
        public void VatMigrationIsNeededUntilAVatRegimeIsSet()
        {
            using (new SalesDatabase())
            {
                Assert.True(new UpdateAODataProvider().MigrationNeeded());
                var settings = new XConfigMisc();
                new ConfigProvider(Db.CurrentDatabase).Get(settings);
                settings.AOTaxRegime = AOTaxRegime.RegimeGeral;
                new ConfigProvider(Db.CurrentDatabase).Save(settings);
                Assert.False(new UpdateAODataProvider().MigrationNeeded());
            }
        }
    }
}
