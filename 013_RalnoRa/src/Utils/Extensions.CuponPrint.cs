using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;

namespace RalnoRa.Utils
{
    public static partial class Extensions
    {
        /// <summary>
        /// An address as a coupon prints it: the street, then postal code and city, then the
        /// country, each on its own line when it has one; nothing for no address.
        /// </summary>
        public static string ToCuponPrint(Address address)
        {
            if (address == null)
                return string.Empty;
            var lines = new[] { address.Line1, ((address.PostalCode ?? string.Empty) + " " + (address.City ?? string.Empty)).Trim(), address.Country };
            return string.Join("\n", lines.Where(l => !string.IsNullOrWhiteSpace(l)).Select(l => l.Trim()));
        }

        /// <summary>
        /// The lines of a document as its coupon prints them: lines of items that group on the
        /// account (see DocumentBodyExtensions.CanGroupOnAccount) are printed once per item,
        /// price, discount, tax and cancellation, with their quantities and amounts added up;
        /// every other line is printed as it is, in its place.
        /// </summary>
        public static List<DocumentBodyBE> ToCuponPrintBodyList(this List<DocumentBodyBE> bodys, DocumentHeaderBE document)
        {
            var result = new List<DocumentBodyBE>();
            var groups = new Dictionary<string, DocumentBodyBE>();
            foreach (DocumentBodyBE body in bodys)
            {
                if (!body.CanGroupOnAccount())
                {
                    result.Add(body);
                    continue;
                }

                string key = string.Join("|", body.ItemKeyId, body.RetailPrice, body.Discount, body.TaxId, body.Deleted, body.IsOffer);
                DocumentBodyBE line;
                if (!groups.TryGetValue(key, out line))
                {
                    line = body.Clone();
                    groups.Add(key, line);
                    result.Add(line);
                    continue;
                }
                line.Quantity += body.Quantity;
                line.TotalIncome += body.TotalIncome;
                line.TotalTaxes += body.TotalTaxes;
                line.TotalDiscounts += body.TotalDiscounts;
                line.Total += body.Total;
                line.TotalNetAmount += body.TotalNetAmount;
                line.TotalTaxAmount += body.TotalTaxAmount;
                line.TotalAmount += body.TotalAmount;
                line.TaxAmount += body.TaxAmount;
                line.TotalHoldingTaxes += body.TotalHoldingTaxes;
            }
            return result;
        }
    }
}
