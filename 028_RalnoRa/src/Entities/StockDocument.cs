/*
 * Declares a stock document type that adds nothing to its item transaction base.
 */
using RalnoRa.Utils;
using Newtonsoft.Json;

namespace RalnoRa.Entities
{
    [ClassTranslation(32144)]
    public class StockDocument : ItemTransactionDocument
    {
        #region Constructor
        public StockDocument() { }
        #endregion
    }
}
