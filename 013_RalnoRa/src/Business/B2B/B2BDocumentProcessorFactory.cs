/*
 * Chooses the B2B processor from the document's runtime type, gives each processor its own clone
 * of the current database, and throws B2BOperationException for any other type.
 */
using RalnoRa.Data;
using RalnoRa.Entities;

namespace RalnoRa.Business.B2B
{
    public class B2BDocumentProcessorFactory
    {
        public IB2BDocumentProcessor Create(ItemTransactionDocument itemTransactionDocument)
        {
            return itemTransactionDocument switch
            {
                SalesDocument => new B2BSalesDocumentProcessor(Db.CurrentDatabase.Clone()),
                PurchaseDocument => new B2BPurchaseDocumentProcessor(Db.CurrentDatabase.Clone()),
                _ => throw new B2BOperationException("Unsupported document type"),
            };
        }
    }
}
