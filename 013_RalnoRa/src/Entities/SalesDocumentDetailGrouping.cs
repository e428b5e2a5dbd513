using System.Collections.ObjectModel;
using System.Linq;

namespace RalnoRa.Entities
{
    public static class SalesDocumentDetailGrouping
    {
        /// <summary>
        /// The lines as printed with cumulative values: lines of the same item, description,
        /// attributes, price, discount and tax become one line with their quantities and amounts
        /// summed, in the order of their first line. The lines themselves are not changed.
        /// </summary>
        public static ObservableCollection<SalesDocumentDetail> GroupForPrinting(this ObservableCollection<SalesDocumentDetail> details)
        {
            var grouped = new ObservableCollection<SalesDocumentDetail>();
            foreach (var lines in details.GroupBy(x => string.Join("|", x.ItemKeyId, x.Description, x.AttributesHolder, x.UnitPrice, x.TotalDiscountPercent, x.DefaultTaxRate)))
            {
                SalesDocumentDetail line = lines.First().Clone(false, false, true);
                foreach (SalesDocumentDetail other in lines.Skip(1))
                {
                    line.Quantity += other.Quantity;
                    line.Total += other.Total;
                    line.TotalAmount += other.TotalAmount;
                    line.TotalNetAmount += other.TotalNetAmount;
                    line.TotalTaxAmount += other.TotalTaxAmount;
                    line.DiscountAmount += other.DiscountAmount;
                    line.HeaderDiscountAmount += other.HeaderDiscountAmount;
                }
                grouped.Add(line);
            }
            return grouped;
        }
    }
}
