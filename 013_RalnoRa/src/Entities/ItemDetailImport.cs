using System;

namespace RalnoRa.Entities
{
    public partial class ItemDetailImport
    {
        public string Barcode { get; set; }

        /// <summary>
        /// The supplier's code for the item on the imported line.
        /// </summary>
        public string SupplierItemId { get; set; }

        public decimal? UnitPrice { get; set; }

        /// <summary>
        /// Line total as the source gave it, after discounts.
        /// </summary>
        public decimal Total { get; set; }

        public decimal? Discount1 { get; set; }

        public decimal? Discount2 { get; set; }

        public decimal? Discount3 { get; set; }

        /// <summary>
        /// VAT rate of the line, in percent.
        /// </summary>
        public decimal TaxRate { get; set; }

        public int Warehouse { get; set; }

        public string Observations { get; set; }

        public DateTime? BatchExpirationDate { get; set; }

        /// <summary>
        /// Line the imported row is attached to.
        /// </summary>
        public Guid LinkedTo { get; set; }

        /// <summary>
        /// External reference of the document the row belongs to (spreadsheet generation groups rows by it).
        /// </summary>
        public string ExtraReference { get; set; }

        /// <summary>
        /// Line whose item is the model for creating the item when it does not exist.
        /// </summary>
        public DocumentDetail ModelItemBE { get; set; }

        /// <summary>
        /// Shallow copy; batch, serial number and model line are shared.
        /// </summary>
        public ItemDetailImport Clone()
        {
            return (ItemDetailImport)MemberwiseClone();
        }
    }
}
