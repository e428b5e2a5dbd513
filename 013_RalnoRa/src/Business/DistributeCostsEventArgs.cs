using System;
using System.Data.Common;

using RalnoRa.Entities;

using System.Collections.ObjectModel;



#nullable enable

namespace RalnoRa.Business
{
    /// <summary>
    /// Plain data with no Cancel flag; it holds the lines plus the shipment and document totals to
    /// spread across them.
    /// </summary>
    public class DistributeCostsEventArgs
    {

        /// <summary>
        /// Neither constructor assigns Details, so it stays null until a caller sets it.
        /// </summary>
        public DistributeCostsEventArgs()
        {

        }

        public DistributeCostsEventArgs(Guid orginDocumentGuid)
        {
            OrginDocumentGuid = orginDocumentGuid;
        }

        /// <summary>
        /// Gets or sets the orgin document GUID.
        /// </summary>
        /// <value>The orgin document GUID.</value>
        public Guid OrginDocumentGuid { get; set; }

        /// <summary>
        /// Gets or sets the details.
        /// </summary>
        /// <value>The details.</value>
        public ObservableCollection<SalesDocumentDetail> Details { get; set; }

        /// <summary>
        /// Gets or sets the total shipment cost.
        /// </summary>
        /// <value>The total shipment cost.</value>
        public decimal TotalShipmentCost { get; set; }

        /// <summary>
        /// Gets or sets the total document cost.
        /// </summary>
        /// <value>The total document cost.</value>
        public decimal TotalDocumentCost { get; set; }
    }
}
