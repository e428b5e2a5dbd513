using System.Collections.Generic;
using System.Collections.ObjectModel;
using RalnoRa.Entities;
using RalnoRa.Framework;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The lists and edit states the document screens (the document lines control and the point of
    /// sale) read beside the header: the document types offered, the lines' sub-grids and which
    /// header fields may still change.
    /// </summary>
    public partial class SalesDocumentViewModel
    {
        /// <summary>The document types the screen offers (loaded with the screen's document group and nature).</summary>
        public List<XConfigDocumentsTypesBE> DocumentTypesList => _documentsTypesList;

        /// <summary>The sub-grids of the lines (references, batches, serial numbers, components, issues).</summary>
        public ObservableCollection<DetailDescriptor> DetailDescriptors => _detailDescriptors;

        /// <summary>The columns of the lines grid (the document type's, as the presenter loaded them).</summary>
        public ObservableCollection<Column> TableViewColumns => _presenter.SalesManager.Columns;

        /// <summary>The header discount may be given while the fiscal content may change.</summary>
        public bool IsHeaderDiscountEnable => FiscalDocumentEditionEnabled;

        /// <summary>The customer (account) may be changed.</summary>
        public bool CanChangeAccount => CustomerDocumentEditEnable;

        /// <summary>The tax region may be changed until the document has lines.</summary>
        public bool CanChangeTaxRegion => FiscalDocumentEditionEnabled && (_presenter.CurrentDocument.Details == null || _presenter.CurrentDocument.Details.Count == 0);

        /// <summary>
        /// True blocks the editor of a cell of the latest purchase prices panel: only the new
        /// margin and the new price are typed in, and only where the document may change cost prices.
        /// </summary>
        public bool CanEditCellPurchaseItemInfo(string fieldName)
        {
            return !CanChangeCostPrice || (fieldName != nameof(ItemPricesInfo.NewMargin) && fieldName != nameof(ItemPricesInfo.NewPrice));
        }

        /// <summary>The current account balance of the document's customer (0 without one).</summary>
        public decimal CustomerBalance => _presenter.CurrentDocument.Entity?.Balance ?? 0;
    }
}
