/*
 * Holds one row of an item's history for list display: document, last sale date, entity, prices
 * and discounts. Attributes decide which properties are hidden from lists and how columns are
 * labelled and formatted. DocumentIdentifier and DiscountHolder build their display text from the
 * stored fields each time they are read.
 */
using System;
using System.Linq;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
	public class ItemShortInfo
	{
		
		[BrowsableFlags( BrowsableFlagTypes.IgnoreInList)]
		public string KeyId { get; set; }

		[BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
		public string Description { get; set; }

		[EntityLinkCellTemplate("DocTypeId", DocTypeField.Id, "SerieId", "Number")]
		[DisplayNameLocalized(33696)]
		public string DocumentIdentifier
		{
			get
			{
				// Finds the document type by DocTypeId in the global list and gives "KeyId
				// Serie/Number". For example, key "XY", SerieId 3 and Number 125 give "XY 3/125".
				// If no type matches, the result is "".
				var docType = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.Id == DocTypeId);
				if (docType != null)
				{
					return docType.KeyId + " " + SerieId + "/" + Number;
				}
				return "";
			}
		}

		[DisplayNameLocalized(33949)]
		public DateTime LastSaleDate { get; set; }

		[BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
		public DateTime LastPurchaseDate { get; set; }

		[BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
		public string EntityKeyId { get; set; }

		[BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
		public string EntityDescription { get; set; }

		[AmountCellTemplate(true)]
		[DisplayNameLocalized(31342)]
		public decimal RetailPrice { get; set; }

		[AmountCellTemplate(true)]
		[DisplayNameLocalized(31348)]
		public decimal NetPrice { get; set; }

		[BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
		public int DocTypeId { get; set; }

		[BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
		public int SerieId { get; set; }

		[BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
		public int Number { get; set; }

		[DisplayNameLocalized(31285)]
		[BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
		public decimal Discount { get; set; }

		[BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
		public decimal Discount1 { get; set; }
		[BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
		public decimal Discount2 { get; set; }
		[BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
		public decimal Discount3 { get; set; }

		[DisplayNameLocalized(31285)]
		public string DiscountHolder 
		{
			get
			{
				// The escaped \% is a literal percent sign, so the value is not multiplied by 100:
				// 12.5 gives "12.50%".
				var res =  Discount.ToString("##0.00\\%");
				// The breakdown appears only when Discount2 is above 0, and Discount3 is added
				// only when it is above 0. For example, 14.5, 10, 5 and 0 give "14.50% (10.00 +
				// 5.00)"; a Discount1 on its own shows no breakdown.
				if(Discount2 > 0)
				{
					res += " (" + Discount1.ToString("##0.00") + " + " + Discount2.ToString("##0.00");
					if (Discount3 > 0)
					{
						res += " + " + Discount3.ToString("##0.00");
					}
					res += ")";
				}
				return res;
			}
		}
	}
}
