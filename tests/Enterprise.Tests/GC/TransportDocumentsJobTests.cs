using System;
using System.Linq;
using Enterprise.Tests.Core;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The transport documents screen (TransportDocumentsViewModel): the month's shipment documents
    /// are listed, those still without the tax authority's transport code are filtered, and a code
    /// typed by hand is stored on the checked document only.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class TransportDocumentsJobTests
    {
        [Fact]
        public void AManualTransportCodeIsStoredOnTheCheckedDocument()
        {
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            var dispatcher = new PlainMessageDispatcher();
            MessageDispatcher.Dispatcher = dispatcher;
            try
            {
                using (var database = new SalesDatabase())
                {
                    SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences() };
                    var db = database.Context;
                    db.ExecuteCommand("INSERT INTO XConfigDocumentsTypes (Id, KeyId, Description, DocumentType, CashierFlow, InvoiceType) VALUES (960, 'GT', 'Transport', 0, 0, 'GT');");
                    GlobalVars.LoadListXConfigDocumentsTypes();
                    foreach (var (number, code) in new[] { (1, ""), (2, "99") })
                    {
                        db.ExecuteCommand("INSERT INTO DocumentsHeaders (Guid, DocumentTypeId, SerieId, Number, CreationDate, CloseDate, NumberPersons, Total, TotalNetAmount, ATDocCodeId) " +
                                          "VALUES (@guid, 960, 1, @number, @date, @date, 0, 10, 8.13, @code);",
                            db.CreateParameter("@guid", Guid.NewGuid().ToString()), db.CreateParameter("@number", number),
                            db.CreateParameter("@date", DateTime.Now), db.CreateParameter("@code", code));
                    }

                    var screen = new TransportDocumentsViewModel();
                    Assert.Equal(new[] { 1, 2 }, screen.FilterTransportDocumentList.Select(x => x.Number).OrderBy(x => x));

                    screen.WithOutCode = true;
                    screen.LoadCurrentTransportDocuments(false);
                    DocumentHeaderBE pending = Assert.Single(screen.FilterTransportDocumentList);
                    Assert.Equal(1, pending.Number);

                    screen.SelectedDocument = pending;
                    Assert.False(screen.ManualAttribution("123456"));
                    screen.SelectedAllDocuments(true);
                    Assert.True(screen.ManualAttribution("123456"), string.Join("\n", dispatcher.Messages));
                    Assert.Equal("123456", db.ExecuteScalarCommand("SELECT ATDocCodeId FROM DocumentsHeaders WHERE DocumentTypeId = 960 AND Number = 1;").ToString());
                    Assert.Equal("99", db.ExecuteScalarCommand("SELECT ATDocCodeId FROM DocumentsHeaders WHERE DocumentTypeId = 960 AND Number = 2;").ToString());
                }
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
            }
        }

        /// <summary>
        /// The screen's property grid (bound to Model) shows the checked document.
        /// </summary>
        [Fact]
        public void TheScreensModelIsTheCheckedDocument()
        {
            using (new SalesDatabase())
            {
                SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences() };
                var screen = new TransportDocumentsViewModel();
                var document = new DocumentHeaderBE { Number = 7 };
                screen.SelectedDocument = document;
                Assert.Same(document, screen.Model);
                Assert.Same(document, screen.BaseModel);
            }
        }
    }
}
