using System;
using System.Data;
using Enterprise.Tests.Core;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.ViewModel;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The back office's SAF-T correction window (SaftFixViewModel, as SaftFixView drives it): the
    /// documents are corrected only once the backup is done, and what was corrected is shown.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class SaftFixJobTests
    {
        [Fact]
        public void DocumentsAreCorrectedOnlyAfterTheBackup()
        {
            using (var database = new SalesDatabase())
            {
                DbUniversal db = database.Context;
                var day = new DateTime(2025, 3, 1, 12, 0, 0);
                db.ExecuteCommand("INSERT INTO DocumentsHeaders (Guid, DocumentTypeId, SerieId, Number, CreationDate, CloseDate, EntityKeyId, Total) VALUES (@g, 1, 1, 1, @d, @d, '', 10);",
                    new IDbDataParameter[] { db.CreateParameter("@g", Guid.NewGuid().ToString()), db.CreateParameter("@d", day) });
                db.ExecuteCommand("INSERT INTO DocumentsBodys (Guid, DocumentTypeId, SerieId, Number, CloseDate, ItemDescription, ItemType, Quantity, RetailPrice, NetPrice, Deleted) VALUES (@g, 1, 1, 1, @d, 'Sopa', 1, 1, 10, 10, 0);",
                    new IDbDataParameter[] { db.CreateParameter("@g", Guid.NewGuid().ToString()), db.CreateParameter("@d", day.AddDays(1)) });

                var window = new SaftFixViewModel { ProblemDescription = "the file failed validation" };
                window.Rectify();
                Assert.Single(SaftBO.CheckAllDataBaseDocumentErrors());
                Assert.Equal("the file failed validation", window.ProblemDescription);

                window.BackupDone = true;
                window.Rectify();
                Assert.Empty(SaftBO.CheckAllDataBaseDocumentErrors());
                Assert.Contains("data de fecho", window.ProblemDescription);
            }
        }
    }
}
