using System;
using System.Collections.Generic;

namespace RalnoRa.Entities
{
    /// <summary>
    /// A price table (a row of PriceTable, used as price line Id): absolute tables list final
    /// prices, relative ones adjust the prices of the price line AbsolutePriceLineId by
    /// PercentageReference and the discounts, within the validity dates. Items holds its lines by
    /// "I" + item key or "G" + family id.
    /// </summary>
    public class PriceTable
    {
        public int Id { get; set; }

        public PriceTableType PriceTableType { get; set; }

        public string Description { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public int AbsolutePriceLineId { get; set; }

        public decimal PercentageReference { get; set; }

        public CommonStructures.DiscountPercentage Discounts { get; set; }

        public decimal Discount1
        {
            get { return Discounts.Percentage1; }
            set { var discounts = Discounts; discounts.Percentage1 = value; Discounts = discounts; }
        }

        public decimal Discount2
        {
            get { return Discounts.Percentage2; }
            set { var discounts = Discounts; discounts.Percentage2 = value; Discounts = discounts; }
        }

        public decimal Discount3
        {
            get { return Discounts.Percentage3; }
            set { var discounts = Discounts; discounts.Percentage3 = value; Discounts = discounts; }
        }

        public bool IsTaxIncludedPrice { get; set; }

        public Dictionary<string, PriceTableItem> Items { get; set; }

        /// <summary>
        /// Whether the table comes from the cloud store (SyncGuid identifies it there).
        /// </summary>
        public bool IsCloudTable { get; set; }

        public Guid SyncGuid { get; set; }

        /// <summary>The validity and type as the price tables list shows them; no date is blank.</summary>
        public string StartDateHolder => StartDate == DateTime.MinValue ? string.Empty : StartDate.ToShortDateString();

        public string EndDateHolder => EndDate == DateTime.MinValue || EndDate == DateTime.MaxValue ? string.Empty : EndDate.ToShortDateString();

        public string PriceTableTypeHolder => RalnoRa.Utils.EnumExtensions.GetEnumDisplayName(PriceTableType);

        public override string ToString()
        {
            return Description;
        }
    }
}
