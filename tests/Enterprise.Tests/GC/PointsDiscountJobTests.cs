using System;
using System.Data;
using Enterprise.Tests.Core;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The points discount screen (ribbon PointsDiscount): customer C1 has 150 points from a sale
    /// and the point system's tier says 100 points are worth 5.00; 100 points turned into a voucher
    /// on the screen and saved give C1 a voucher of 5.00 and leave 50 points.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class PointsDiscountJobTests
    {
        [Fact]
        public void PointsTurnedIntoAVoucherLeaveTheRest()
        {
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            var dispatcher = new PlainMessageDispatcher { Answer = MessageResult.No };
            MessageDispatcher.Dispatcher = dispatcher;
            try
            {
                using (var database = new SalesDatabase())
                {
                    SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences() };
                    DbUniversal db = database.Context;
                    var sale = new DocumentHeaderBE
                    {
                        Guid = Guid.NewGuid(), DocumentTypeId = 1, InvoiceType = "FT", DocumentKeyId = "FT", SerieId = 1, Number = 1, EntityKeyId = "C1", EntityDescription = "Customer", Total = 150m,
                        CreationDate = DateTime.Today, CloseDate = DateTime.Today, OsDate = DateTime.Now, DueDate = DateTime.Today, CurrencyId = 1, CurrencyRate = 1, ATCUD = "0"
                    };
                    new SalesDocumentProvider(db).DocumentHeaderInsert(sale, "DocumentsHeaders");
                    db.ExecuteCommand("INSERT INTO EntityPointsLedger (DocGuid, Points, CheckingAccountFlow, EntityKeyId, IsDocumentVoid) VALUES (@p_guid, 150, 0, 'C1', 0);",
                        new IDbDataParameter[] { db.CreateParameter("@p_guid", sale.Guid.ToString()) });
                    GlobalVars.GlobalXConfigBE.SessionDate = DateTime.Today;
                    Assert.True(new PointsConfigDiscountPresenter().Save(new PointsConfigDiscount { Points = 100m, Value = 5m }, true));
                    var types = new DocumentTypeProvider(db);
                    types.Save(new XConfigDocumentsTypesBE { Id = 92, KeyId = "DCP", InvoiceType = "DCP", Description = "Points discount" }, true);
                    GlobalVars.GlobalListXConfigDocumentsTypes.Add(types.Get("DCP"));

                    var screen = new PointsDiscountViewModel();
                    screen.Type = 92;
                    screen.Series = 1;
                    screen.AccountId = "C1";
                    screen.DiscountType = PointsDiscountType.Value;
                    screen.PointsMovement = 100m;
                    Assert.Equal(5m, screen.VoucherValue);
                    Guid voucher = screen.Model.Voucher.Guid;
                    screen.SaveDocument(new CommandParameter("save"));

                    Assert.Equal(50m, new EntityPointsLedgerProvider(db).GetEntityPoints("C1", DateTime.Today));
                    Assert.Equal(5m, new VoucherProvider(db).Get(voucher).TotalValue);
                }
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
            }
        }
    }
}
