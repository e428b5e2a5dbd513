using System.Linq;
using Enterprise.Tests.Core;
using RalnoRa.Data;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The back office's database maintenance on MySQL (the ribbon's diagnosis, fix collation and
    /// fix engine): a table left on MyISAM with another collation is reported, and the two fixes
    /// bring it to InnoDB and the schema's collation.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class DatabaseMaintenanceTests
    {
        [Fact]
        public void ATableOffTheSchemaCollationAndEngineIsReportedAndFixed()
        {
            if (!SalesDatabase.MySqlConfigured())
                return;
            using (new SalesDatabase(DatabaseType.MySql))
            {
                Db.CurrentDatabase.ExecuteCommand("create table maint_probe (id int, name varchar(20)) engine=MyISAM default charset=latin1 collate latin1_swedish_ci;");
                var before = Db.DiagnoseDatabase();
                Assert.Contains("maint_probe: MyISAM", before.DetailsEngine);
                Assert.Contains("maint_probe: latin1_swedish_ci", before.DetailsCollation);

                Db.FixEngine();
                Db.FixCollation();

                var after = Db.DiagnoseDatabase();
                Assert.DoesNotContain(after.DetailsEngine, x => x.StartsWith("maint_probe:"));
                Assert.DoesNotContain(after.DetailsCollation, x => x.StartsWith("maint_probe:"));
                Assert.Equal(0, after.NumTotalOccurrences);
            }
        }
    }
}
