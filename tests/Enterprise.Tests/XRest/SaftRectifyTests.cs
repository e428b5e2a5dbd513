using System;
using System.Data;
using System.Linq;
using Enterprise.Tests.Core;
using RalnoRa.Business;
using RalnoRa.Data;
using Xunit;

namespace Enterprise.Tests.XRest
{
    /// <summary>
    /// The POS error report's correction run (ErrorReportWindowUI, after its backup) on a SQLite
    /// sales database: what the SAF-T checks find is corrected where the document itself tells
    /// how, and listed where it does not.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class SaftRectifyTests : IDisposable
    {
        private readonly SalesDatabase _db = new SalesDatabase();

        public void Dispose() => _db.Dispose();

        private void AddHeader(int number, DateTime close)
        {
            DbUniversal db = _db.Context;
            db.ExecuteCommand("INSERT INTO DocumentsHeaders (Guid, DocumentTypeId, SerieId, Number, CreationDate, CloseDate, EntityKeyId, Total) VALUES (@g, 1, 1, @n, @d, @d, '', 10);",
                new IDbDataParameter[] { db.CreateParameter("@g", Guid.NewGuid().ToString()), db.CreateParameter("@n", number), db.CreateParameter("@d", close) });
        }

        private void AddLine(int number, DateTime close, string description, decimal quantity, decimal price)
        {
            DbUniversal db = _db.Context;
            db.ExecuteCommand("INSERT INTO DocumentsBodys (Guid, DocumentTypeId, SerieId, Number, CloseDate, ItemDescription, ItemType, Quantity, RetailPrice, NetPrice, Deleted) VALUES (@g, 1, 1, @n, @d, @t, 1, @q, @p, @p, 0);",
                new IDbDataParameter[] { db.CreateParameter("@g", Guid.NewGuid().ToString()), db.CreateParameter("@n", number), db.CreateParameter("@d", close), db.CreateParameter("@t", description), db.CreateParameter("@q", quantity), db.CreateParameter("@p", price) });
        }

        [Fact]
        public void CorrectionsLeaveOnlyWhatTheDocumentsCannotTell()
        {
            var day = new DateTime(2025, 3, 1, 12, 0, 0);
            AddHeader(1, day);
            AddLine(1, day.AddDays(1), "Sopa", 1, 10);
            AddHeader(2, day);
            AddLine(2, day, "Caf\u0001e", 1, 10);
            AddHeader(3, day);
            AddLine(3, day, "Agua", -2, -5);
            AddHeader(4, day);
            AddLine(4, day, "Vinho", -1, 10);
            Assert.Equal(4, SaftBO.CheckAllDataBaseDocumentErrors().Count);

            Assert.Single(SaftBO.RectifyCloseDateDifferents());
            Assert.Single(SaftBO.RectifyInvalidCharaters());
            var negative = SaftBO.RectifyNegativeLines();
            Assert.Equal(2, negative.Count);
            Assert.Contains(negative, l => l.Contains("não corrigida"));

            // Only the line whose sign the document cannot tell is still reported; the turned
            // line keeps its total (2 x 5).
            var left = SaftBO.CheckAllDataBaseDocumentErrors();
            Assert.Single(left);
            Assert.Contains("linhas negativas", left[0]);
            DataRow turned = _db.Context.GetDataRow("SELECT Quantity, RetailPrice FROM DocumentsBodys WHERE Number = 3;");
            Assert.Equal(2m, Convert.ToDecimal(turned["Quantity"]));
            Assert.Equal(5m, Convert.ToDecimal(turned["RetailPrice"]));
            Assert.Equal("Cafe", Convert.ToString(_db.Context.ExecuteScalarCommand("SELECT ItemDescription FROM DocumentsBodys WHERE Number = 2;")));
        }
    }
}
