using System.Collections.Generic;
using System.ComponentModel;
using RalnoRa.Entities;

namespace RalnoRa.Business
{
    /// <summary>
    /// Asks the screen to pick one of the open global shipment documents. Cancel starts out true;
    /// the handler clears it when a document is chosen and puts it in SelectedDocument.
    /// </summary>
    public class ShipmentDocumentSelectionRequestEventArgs : CancelEventArgs
    {
        public ShipmentDocumentSelectionRequestEventArgs(List<ItemTransactionDocument> documents)
            : base(true)
        {
            Documents = documents ?? new List<ItemTransactionDocument>();
        }

        /// <summary>
        /// The documents offered for selection.
        /// </summary>
        public List<ItemTransactionDocument> Documents { get; private set; }

        /// <summary>
        /// The document the user picked, or null.
        /// </summary>
        public ItemTransactionDocument SelectedDocument { get; set; }
    }
}
