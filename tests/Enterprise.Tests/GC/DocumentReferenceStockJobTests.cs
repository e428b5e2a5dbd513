using System;
using System.Data;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.ViewModel;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The document reference screen brings an origin document's lines into a sale: the stock it
    /// shows for each line is the stock of the line's warehouse on the line's tax point date (the
    /// movements before it), as for debit notes and transport documents, which are sales types.
    /// </summary>
    [Collection(Core.CoreSettingsCollection.Name)]
    public class DocumentReferenceStockJobTests
    {
        [Fact]
        public void AnOriginLineShowsTheStockOfItsTaxPointDateInASale()
        {
            if (!Core.SalesDatabase.MySqlConfigured())
                return;
            UserBE previous = SystemSettings.CurrentUser;
            try
            {
                using var database = new Core.SalesDatabase(DatabaseType.MySql);
                SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences() };
                var sale = new SalesDocumentViewModel(EDocumentType.Sales);
                var presenter = (SalesDocumentPresenter)sale.Presenter;
                XConfigDocumentsTypesBE invoice = presenter.CurrentDocument.TypeEntity;

                // A delivery note of item A on 10 June: 10 came in before it, 4 went out after it
                // (6 in stock now).
                Guid origin = Guid.NewGuid();
                DbUniversal db = database.Context;
                db.ExecuteCommand("INSERT INTO DocumentsBodys (DocumentGuid, Guid, ItemKeyId, Quantity, TaxPointDate, OriginWarehouse) VALUES (@doc, @line, 'A', 2, @date, 1);",
                    db.CreateParameter("@doc", origin.ToString()), db.CreateParameter("@line", Guid.NewGuid().ToString()), db.CreateParameter("@date", new DateTime(2026, 6, 10)));
                AddMovement(db, StockFlow.ingoing, 10m, new DateTime(2026, 6, 1));
                AddMovement(db, StockFlow.outgoing, 4m, new DateTime(2026, 6, 20));
                db.ExecuteCommand("INSERT INTO ItemStock (ItemKeyId, WarehouseId, AvailableQuantity, AttributeCode) VALUES ('A', 1, 6, '');");

                var note = new SalesDocument
                {
                    Guid = origin,
                    TypeEntity = new XConfigDocumentsTypesBE { Id = 901, KeyId = "GR", InvoiceType = "GR", DocumentType = invoice.DocumentType, StockFlow = (int)StockFlow.outgoing }
                };
                note.Details.Add(new SalesDocumentDetail { ItemKeyId = "A", OriginWarehouse = 1, State = DetailStateType.Edit, StockFlow = StockFlow.outgoing, Quantity = 2m });

                var conversion = new DocumentReferenceViewModel("conversion", presenter);
                conversion.AddDocumentToReferencesList(note);

                Assert.Equal(10m, note.Details[0].CurrentStock.AvailableQuantity);
            }
            finally
            {
                SystemSettings.CurrentUser = previous;
            }
        }

        private static void AddMovement(DbUniversal db, StockFlow flow, decimal quantity, DateTime date)
        {
            db.ExecuteCommand("INSERT INTO ItemStockOrders (ItemKeyId, WarehouseId, DocumentGuid, DetailGuid, Quantity, StockFlow, TaxPointDate) VALUES ('A', 1, @doc, @line, @quantity, @flow, @date);",
                new IDbDataParameter[]
                {
                    db.CreateParameter("@doc", Guid.NewGuid().ToString()), db.CreateParameter("@line", Guid.NewGuid().ToString()),
                    db.CreateParameter("@quantity", quantity), db.CreateParameter("@flow", (int)flow), db.CreateParameter("@date", date)
                });
        }
    }
}
