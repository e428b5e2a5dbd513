using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Enterprise.Tests.Core;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Presenter;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The production orders made from customer order lines (the wizard's SavePO through
    /// ProductionOrderPresenter): a new order is saved with the order lines it produces for, each
    /// referenced with its quantity.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class ProductionOrdersFromOrdersJobTests
    {
        [Fact]
        public void ANewOrderKeepsTheOrderLinesItProducesFor()
        {
            using (new SalesDatabase())
            {
                Guid orderDocument = Guid.NewGuid(), orderLine = Guid.NewGuid();
                var presenter = new ProductionOrderPresenter(1);
                var order = new ProductionOrder
                {
                    Guid = Guid.NewGuid(),
                    SerieId = 1,
                    Number = presenter.GetNewSugestedNumber(1),
                    ItemKeyId = "A",
                    CompositeType = CompositeType.Composed,
                    ProductionState = ProductionState.ToDo,
                    ProductionQuantity = 4,
                    CreationDate = DateTime.Today,
                    ProductionDate = DateTime.Today,
                    FinalDate = DateTime.Today,
                    Details = new List<ProductionOrderDetail>()
                };
                order.DocumentsReferences.Add(new DocumentReferenceBE(orderDocument, orderLine, 4, order.Guid, Guid.Empty, DocumentRelationType.Composition));

                Assert.True(presenter.Save(order, true));

                DataTable references = Db.CurrentDatabase.GetDataTable("SELECT OriginDocumentGuid, DestinationDocumentGuid, Quantity, RelationType FROM DocumentsReferences WHERE OriginBodyGuid = @p_line;",
                    new DbParameter[] { Db.CurrentDatabase.CreateParameter("@p_line", orderLine.ToString()) });
                DataRow reference = Assert.Single(references.Rows.Cast<DataRow>());
                Assert.Equal(orderDocument.ToString(), Convert.ToString(reference["OriginDocumentGuid"]));
                Assert.Equal(order.Guid.ToString(), Convert.ToString(reference["DestinationDocumentGuid"]));
                Assert.Equal(4m, Convert.ToDecimal(reference["Quantity"]));
                Assert.Equal((int)DocumentRelationType.ProductionOrder, Convert.ToInt32(reference["RelationType"]));
            }
        }
    }
}
