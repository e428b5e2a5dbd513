using System;
using System.Linq;
using Enterprise.Tests.Core;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Utils;
using VelteNex;
using Xunit;

namespace Enterprise.Tests.VelteNex
{
    [Collection(CoreSettingsCollection.Name)]
    public class SessionIncomeTests
    {
        /// <summary>
        /// The monitor on a MariaDB database of its own (its views made at start), in the POS's
        /// session of 17 May 2024: card 101 of the series "Disco" is open with 15.00 consumed, card
        /// 102 was paid with a 25.00 invoice-receipt at terminal 3. The series took 40.00 from 2
        /// cards, terminal 3 took 25.00, and of the cards that came in (40.00) one is paid (25.00)
        /// and one is not (15.00).
        /// </summary>
        [Fact]
        public void SessionIncomePerSeriesAndTerminalAndCardsByStatus()
        {
            if (!SalesDatabase.MySqlConfigured())
                return;
            using (var db = new SalesDatabase(DatabaseType.MySql))
            {
                var session = new DateTime(2024, 5, 17);
                db.Context.ExecuteCommand("UPDATE XConfig SET SessionDate = '2024-05-17' WHERE Id = 1");
                var disco = new SeriesDiscountBE { Id = 1, Name = "Disco", Observation = "", StartSerie = 100, EndSerie = 199, Active = true };
                new SeriesDiscountProvider(db.Context).Save(disco, true);
                db.Context.ExecuteCommand("INSERT INTO XConfigSaleZonesAreaObjects (Id, SaleZoneAreaId, Description, Status, Total) VALUES (101, 1, '101', 1, 15), (102, 1, '102', 2, 0)");
                XConfigDocumentsTypesBE invoiceReceipt = GlobalVars.GlobalListXConfigDocumentsTypes.Find(type => type.KeyId == "FR");
                var paid = new DocumentHeaderBE
                {
                    Guid = Guid.NewGuid(), DocumentTypeId = invoiceReceipt.Id, DocumentKeyId = "FR", InvoiceType = "FR", ATCUD = "0", EntityKeyId = "C1", SerieId = 1, Number = 1,
                    SaleZoneAreaObjectId = 102, Terminal = 3, Total = 25m, CreationDate = session.AddHours(23), CloseDate = session.AddHours(23)
                };
                new SalesDocumentProvider(db.Context).DocumentHeaderInsert(paid, "DocumentsHeaders");
                new SeriesDiscountProvider(db.Context).SaveSeriesDiscountHistory(session, 102, disco, paid.Guid);
                IniFile.Save();

                MainController._instance = null;
                MainController monitor = MainController.GetInstance();
                Assert.Equal(session, monitor.SessionDate);
                var series = new SeriesOnlineIncomeController(monitor).RetrieveSeriesOnlineIncomeList().Single();
                Assert.Equal(("Disco", 2, 40m), (series.SerieName, series.TotalCount, series.Total));
                var terminal = new TerminalsOnlineIncomeController(monitor).RetrieveTerminalsOnlineIncomeList().Single();
                Assert.Equal((3, 25m), (terminal.Number, terminal.Total));
                var cards = new XCardOnlineStatusController(monitor).RetrieveCardsByStatus();
                Assert.Equal(new[] { (2, 40m), (1, 25m), (1, 15m) }, cards.Take(3).Select(status => (status.TotalCards, status.TotalIncome)));
            }
        }
    }
}
