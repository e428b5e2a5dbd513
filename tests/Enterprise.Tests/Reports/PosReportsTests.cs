using System;
using System.Data;
using System.Linq;
using Enterprise.Tests.Core;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using XRest;
using Xunit;

namespace Enterprise.Tests.Reports
{
    /// <summary>
    /// The POS's reports (036 SyvoVanBase) on a SQLite sales database: a sale saved as the POS saves it, then the
    /// report run with its period parameters as the report screen runs it.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class PosReportsTests : IDisposable
    {
        private readonly SalesDatabase _db = new SalesDatabase();

        public void Dispose() => _db.Dispose();

        /// <summary>A closed document's header as the POS's invoicing writes it (type 2 a simplified invoice, 4 a credit note).</summary>
        private void Document(int type, int number, DateTime closed, decimal total)
        {
            Assert.Equal(0, new DocumentHeaderBO(_db.Context).DbInsert(new DocumentHeaderBE
            {
                Guid = Guid.NewGuid(), DocumentTypeId = type, InvoiceType = type == 4 ? "NC" : "FS", DocumentKeyId = type == 4 ? "NC" : "FS",
                CashierFlow = type == 4 ? 2 : 1, SerieId = 1, Number = number, Terminal = 1, CloseUserId = 1, CreationUserId = 1,
                CreationDate = closed, CloseDate = closed, EntityKeyId = "0", PaymentType = 1, CurrencyId = 1, CurrencyRate = 1,
                Total = total, PaidAmount = total
            }, "DocumentsHeaders"));
        }

        /// <summary>
        /// The sales of the day less its credit notes are the day's row; the sale of the day before is outside the
        /// period; a period without documents has no row.
        /// </summary>
        [Fact]
        public void TotalsPerDayGiveTheDaysSalesLessItsReturns()
        {
            Document(2, 1, DateTime.Today.AddHours(9), 25m);
            Document(2, 2, DateTime.Today.AddHours(13), 10m);
            Document(4, 1, DateTime.Today.AddHours(14), 5m);
            Document(2, 3, DateTime.Today.AddDays(-1).AddHours(20), 40m);

            var report = new TotalPerDaySyvoVan();
            report.VerifyParameters();
            report.Refresh();

            DataRow day = Assert.Single(report.ValuesTable.Rows.Cast<DataRow>());
            Assert.Equal(DateTime.Today.ToString("yyyy-MM-dd"), day["Date"].ToString());
            Assert.Equal(30m, Convert.ToDecimal(day["Total"]));
            Assert.Equal(30m, Convert.ToDecimal(day["SubTotal"]));

            var period = report.ParameterGroups.SelectMany(g => g.Parameters).Where(p => p.ParamHolder == "@initialDate" || p.ParamHolder == "@finalDate").ToList();
            foreach (var parameter in period)
                parameter.SetParameterValue(DateTime.Today.AddDays(-2), true);
            report.Refresh();
            Assert.Empty(report.ValuesTable.Rows);
        }
    }
}
