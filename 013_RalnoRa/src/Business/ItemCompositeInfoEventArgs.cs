using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;

using RalnoRa.Entities;

namespace RalnoRa.Business
{
    /// <summary>
    /// Deriving from CancelEventArgs lets a handler set Cancel to stop the operation that raised
    /// this event.
    /// </summary>
    public class ItemCompositeInfoEventArgs : CancelEventArgs
    {
        public string AttributeKeySuggestion { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the item.
        /// </summary>
        /// <value>The item.</value>
        public ItemBE Item { get; set; }

        /// <summary>
        /// Defaults to true, so editing stays allowed unless a handler turns it off.
        /// </summary>
        public bool AllowEditAfterValidated { get; set; } = true;


        /// <summary>
        /// Gets or sets the document details.
        /// </summary>
        /// <value>The document details.</value>
        public List<SalesDocumentDetail> DocumentDetails { get; set; }

        /// <summary>
        /// Gets or sets the original detail.
        /// </summary>
        /// <value>The original detail.</value>
        public SalesDocumentDetail OriginalDetail { get; set; }

        public ItemCompositeInfoEventArgs(string attributeKeySuggestion)
        {
            AttributeKeySuggestion = attributeKeySuggestion;
        }

        public ItemCompositeInfoEventArgs() { }



    }
}
