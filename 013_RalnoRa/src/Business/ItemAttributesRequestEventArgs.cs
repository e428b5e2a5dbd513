using System;
using System.Collections.Generic;
using System.ComponentModel;
using RalnoRa.Entities;

namespace RalnoRa.Business
{
    /// <summary>
    /// Asks the screen which attribute combinations (size, colour...) of an item to sell: the
    /// handler fills <see cref="Details"/> with one line per chosen combination and clears
    /// <see cref="CancelEventArgs.Cancel"/>; a handler that does nothing cancels.
    /// </summary>
    public class ItemAttributesRequestEventArgs : CancelEventArgs
    {
        public ItemBE Item { get; set; }

        /// <summary>The document's prices include tax.</summary>
        public bool TaxIncluded { get; set; }

        /// <summary>Price line the new lines are priced with.</summary>
        public int PriceLine { get; set; }

        /// <summary>A detail manager the handler builds the lines with.</summary>
        public SalesDocumentDetailManager DetailManager { get; set; }

        public SalesDocumentManager Manager { get; set; }

        /// <summary>The supplier data of the document's items (purchases).</summary>
        public List<ItemSupplier> ItemSupplierData { get; set; }

        /// <summary>The lines chosen (answer).</summary>
        public List<SalesDocumentDetail> Details { get; set; } = new List<SalesDocumentDetail>();
    }
}
