/*
 * Holds a grid-row snapshot of a sales document: its guid, customer, salesman, total, header
 * discount and copies of its details. The customer and salesman columns are read-only views over
 * the Customer and Salesman objects, so both must be set before the grid reads them. The document
 * constructor sets them and the parameterless one does not.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using RalnoRa.Entities;
using static RalnoRa.Entities.CommonStructures;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    [ClassTranslation(38617, 38616)]
    public class TempTicket
    {
        /// <summary>
        /// Hidden from browsing, like Customer and Salesman, whose id and name columns the grid
        /// shows instead.
        /// </summary>
        [Browsable(false)]
        public Guid TicketGuid { get; set; }

        [ColumnWidth(30)]
        [BrowsableFlags(BrowsableFlagTypes.Grid)]
        public int Id { get; set; }

        [Browsable(false)]
        public Entity Customer { get; set; }

        [DisplayNameLocalized(31845)]
        [ColumnWidth(50)]
        [ColumnCustomSort(ColumnCustomSort.ColumnCustomSortMode.Default)]
        [BrowsableFlags(BrowsableFlagTypes.Grid)]
        public String CustomerKeyId
        {
            get
            {
                // A null Customer throws NullReferenceException.
                return Customer.KeyId;
            }
        }

        [DisplayNameLocalized(31846)]
        [ColumnWidth(150)]
        [BrowsableFlags(BrowsableFlagTypes.Grid)]
        public String CustomerName
        {
            get
            {
                return Customer.Name;
            }
        }

        [DisplayNameLocalized(38614)]
        [ColumnWidth(80)]
        [BrowsableFlags(BrowsableFlagTypes.Grid)]
        public string CustomerVat
        {
            get
            {
                return Customer.Vat;
            }
        }

        [Browsable(false)]
        public UserBE Salesman { get; set; }

        [DisplayNameLocalized(38615)]
        [ColumnWidth(50)]
        [BrowsableFlags(BrowsableFlagTypes.Grid)]
        public int SalesmanId
        {
            get
            {
                // Like the customer columns, these read through Salesman, which the parameterless
                // constructor leaves unset.
                return Salesman.Id;
            }
        }

        [DisplayNameLocalized(31298)]
        [ColumnWidth(150)]
        [BrowsableFlags(BrowsableFlagTypes.Grid)]
        public String SalesmanName
        {
            get
            {
                return Salesman.Name;
            }
        }

        [DisplayNameLocalized(34015)]
        [ColumnWidth(80)]
        [BrowsableFlags(BrowsableFlagTypes.Grid)]
        [AmountCellTemplateAttribute]
        public Decimal Total { get; set; }

        public DiscountPercentage HeaderDiscountPercentage { get; set; }

        public ObservableCollection<SalesDocumentDetail> Details { get; set; }

        public TempTicket(ItemTransactionDocument doc) : this()
        {
            TicketGuid = doc.Guid;

            Customer = doc.Entity;

            Salesman = doc.SalesMan;
            // Taken from the document's VirtualTotalAmount at construction and not recalculated
            // from the copied details.
            Total = doc.VirtualTotalAmount;

            HeaderDiscountPercentage = doc.HeaderDiscountPercentage;

            Details = new ObservableCollection<SalesDocumentDetail>();

            // Only details whose State is not DetailStateType.Edit are kept, in the document's
            // order. Each kept detail is cloned and DetailReferences is cleared on the clone, so
            // the snapshot rows carry no reference links.
            foreach (SalesDocumentDetail detail in doc.Details)
            {
                if (detail.State != DetailStateType.Edit)
                {
                    SalesDocumentDetail newDetail = detail.Clone();
                    newDetail.DetailReferences = null;
                    Details.Add(newDetail);
                }
            }
        }


        /// <summary>
        /// Leaves Customer, Salesman and Details unset.
        /// </summary>
        public TempTicket()
        {

        }
    }
}
