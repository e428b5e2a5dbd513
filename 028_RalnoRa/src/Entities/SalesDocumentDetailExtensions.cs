/*
 * Converts sales document lines between the in-memory SalesDocumentDetail and the stored
 * DocumentBodyBE row, in both directions, and does the same for a line's components. Loading goes
 * through FillFromBodies, which calls FillFromBody per row and can then load attributes, batches
 * and serial numbers through SalesDocumentProvider. Saving uses the FillFromSalesDocumentDetail
 * overloads, which take document-level values from the header and terminal values from IniFile and
 * GlobalVars. Item and group lookups read the GlobalVars caches first; items missing from the
 * cache and taxes missing from the document fall back to the given context or Db.CurrentDatabase.
 */
using System.Linq;
using System;
using RalnoRa.Utils;
using RalnoRa.Data;

namespace RalnoRa.Entities
{
	public static class SalesDocumentDetailExtensions
	{
        /// <summary>
        /// Rebuilds one in-memory line from a stored body. The document may be null: tax-included
        /// pricing, document taxes and references are then skipped and the tax is loaded from the
        /// database (the given one, else the current one).
        /// </summary>
        public static void FillFromBody(this SalesDocumentDetail detail, ItemTransactionDocument document,  DocumentBodyBE body, DbUniversal context = null)
		{

            // Worked out before anything else so the reference loop at the end needs no further
            // null checks on the document.
            bool hasReference = document != null && document.DocumentReferences != null && document.DocumentReferences.Count > 0;
            if (document!=null)
            {
                // Without a document, IsTaxIncluded keeps whatever value the detail already had.
                detail.IsTaxIncluded = document.HasTaxIncludedPrices;
            }
            detail.State = DetailStateType.Edit;
            detail.DestinationWarehouse = body.DestinationWarehouse;
			detail.DocumentGuid = body.DocumentGuid;
			detail.Guid = body.Guid;
			detail.ItemKeyId = body.ItemKeyId;



	        // The blank item is what survives if the lookup below throws, so the line still gets
	        // an item with an empty description.
	        ItemBE item=new ItemBE();
            item.Description = "";
			try
			{
                if (GlobalVars.GlobalDictionaryItems.ContainsKey( body.ItemKeyId))
				{
                    // The cached entry is cloned before use because the line's description is
                    // overwritten on detail.Item below.
                    item = GlobalVars.GlobalDictionaryItems[body.ItemKeyId].Clone();
				}
				else
				{
					item = (context ?? Db.CurrentDatabase).ItemSelect(body.ItemKeyId, false);
				}
			}
			catch (Exception ex)
			{
				// Lookup failures are only logged; item then stays the blank one. If ItemSelect
				// returns null instead, the next branch gives the line a fresh ItemBE.
				Log.Write(ex);
			}
			if (item != null)
			{
				detail.Item = item;
			}
			else
			{
				detail.Item = new ItemBE();
			}
			// A stored description wins over the catalogue one, even an empty string; only null
			// falls back to the item's own description.
			if (body.ItemDescription != null)
			{
				detail.Item.Description = body.ItemDescription;
			}
			else if (item != null)
			{
				detail.Item.Description = item.Description;
			}

            // An unknown group id yields an empty ItemGroupBE, so ItemGroup is never null after
            // this method.
            ItemGroupBE group = GlobalVars.GlobalListItemGroups.FirstOrDefault((ItemGroupBE x) => x.Id == body.ItemGroupId);
			if (group == null)
			{
				group = new ItemGroupBE();
			}
			detail.ItemGroup = group;
			detail.Item.ItemType = body.ItemType;
			detail.OriginWarehouse = body.OriginWarehouse;
			detail.ParentGuid = body.ParentGuid;
            // Price is a struct, so it is filled in a local and assigned whole; setting fields
            // through detail.Price would only change a copy.
            CommonStructures.Price price = default(CommonStructures.Price);
			price.NetPrice = body.NetPrice;
			price.TaxIncludedPrice = body.RetailPrice;
			detail.Price = price;
			detail.Quantity = body.Quantity;
			detail.SystemEntryDate = body.CreationDate;
			detail.Total = body.Total;
			detail.TotalAmount = body.TotalAmount;
			detail.TotalIncome = body.TotalIncome;
			detail.TotalNetAmount = body.TotalNetAmount;
			detail.TotalTaxes = body.TotalTaxes;
			detail.TotalTaxAmount = body.TotalTaxAmount;
			detail.Commission = body.Commission;
			detail.HeaderDiscountAmount = body.HeaderDiscountAmount;
            CommonStructures.DiscountPercentage dp = default(CommonStructures.DiscountPercentage);
			dp.Percentage1 = body.DiscountPercent1;
			dp.Percentage2 = body.DiscountPercent2;
			dp.Percentage3 = body.DiscountPercent3;
			detail.DiscountPercent = dp;
            // The discount amount is worked out only when there is a document and a positive total
            // percentage; otherwise DiscountAmount is left as it was. For a total price of 19.99
            // at 15% with two decimal places: 19.99 - 2.9985 = 16.9915, which rounds to 16.99, so
            // the discount is 19.99 - 16.99 = 3.00.
            if (dp.TotalPercentage>0 && document != null)
            {
                 decimal discountBase1;
                 discountBase1 = Math.Round(detail.GetTotalPrice() - detail.GetTotalPrice() * (dp.TotalPercentage / 100), document.Currency.DecimalPlaces, MidpointRounding.AwayFromZero);
                decimal discountamount = Math.Round(detail.GetTotalPrice(), document.Currency.DecimalItemPlaces, MidpointRounding.AwayFromZero) - discountBase1;
                detail.DiscountAmount = discountamount;
        }

            // Stored integers are cast straight to the enums; a value with no matching member is
            // kept as is, without an error.
            detail.StockFlow = (StockFlow)body.StockFlow;
			detail.StockBehavior = (StockBehaviour)body.StockBehavior;
			detail.LastCostPrice = body.LastCostPrice;
			detail.AverageCostPrice = body.AverageCostPrice;
			detail.HoldingTaxAmount = body.TotalHoldingTaxes;
			detail.HoldingTaxPercentage = body.HoldingTaxValue;
            // The document's tax with the same id is cloned, and the first match then takes this
            // line's amounts and secondary tax from the body.
            TaxValue t = null;
            if(document!=null)
			foreach (TaxValue tax in document.Taxes)
			{
				if (tax.Id == body.TaxId)
				{
					t = tax.Clone();
					t.TaxAmount = body.TaxAmount;
					t.TaxIncidenceAmount = body.TotalNetAmount;
					t.TaxTotalAmount = body.TotalAmount;
					t.SecondaryId = body.SecondTaxId;
					t.SecondaryTaxAmount = body.SecondTaxAmount;
					t.SecondaryTax = body.SecondTaxValue;
					break;
				}
			}
			// Without a matching document tax, the configuration is read from the database. If
			// that also returns null, the TaxValue carries only the body's amounts, so
			// detail.TaxValue is never null.
			if (t == null)
			{
                XConfigTaxesBE tax_be = new XConfigTaxesBE();
                tax_be = (context ?? Db.CurrentDatabase).XConfigTaxesSelect(body.TaxId);
				t = new TaxValue();
				if (tax_be!=null)
				{
					t.Description = tax_be.Description;
					t.DocumentDescription = tax_be.DocumentDescription;
					t.ExemptionKeyId = tax_be.ExemptionKeyId;
					t.Id = tax_be.Id;
					t.Tax = tax_be.Tax;
					t.TaxCode = tax_be.TaxCode;
					t.TaxType = tax_be.TaxType;
				}
				 
				t.TaxAmount = body.TaxAmount;
				t.TaxIncidenceAmount = body.TotalNetAmount;
				t.TaxTotalAmount = body.TotalAmount;
				t.SecondaryId = body.SecondTaxId;
				t.SecondaryTaxAmount = body.SecondTaxAmount;
				t.SecondaryTax = body.SecondTaxValue;
			}
			detail.TaxValue = t;

			detail.UserId = body.CreationUserId;
			detail.TaxPointDate = body.TaxPointDate;
			 
			detail.VolumeCount = body.VolumeCount;
			detail.ItemMeasure.Measure1 = body.Measure1;
			detail.ItemMeasure.Measure2 = body.Measure2;
			detail.ItemMeasure.Measure3 = body.Measure3;
            // Measure descriptions come from the looked-up item's unit, not from detail.Item, so
            // they stay unset when the lookup failed or the item has no unit.
            if (item!=null && item.ItemUnit!=null)
            {
            detail.ItemMeasure.Measure1Description = item.ItemUnit.Measures.Measure1Description;
			detail.ItemMeasure.Measure2Description = item.ItemUnit.Measures.Measure2Description;
			detail.ItemMeasure.Measure3Description = item.ItemUnit.Measures.Measure3Description;
            }
			detail.Observations = body.Observation;
			detail.Components = body.Components;

             // A reference is attached when this line is either its origin or its destination;
             // thanks to the OR, one that names the line on both sides is added once.
             if (hasReference==true)
            {
                foreach(DocumentReferenceBE reference in document.DocumentReferences )
                {
                    if(detail.Guid == reference.OriginBodyGuid || detail.Guid == reference.DestinationBodyGuid)
                    {
                        detail.DetailReferences.Add(reference);
                    }
                }
            }
         }

		/// <summary>
		/// A null list adds nothing, and bodies with a null or empty ItemKeyId are skipped. New
		/// lines are appended to whatever the list already holds.
		/// </summary>
		public static void FillFromBodies(this System.Collections.Generic.List<SalesDocumentDetail> details, ItemTransactionDocument document, System.Collections.Generic.List<DocumentBodyBE> bodies, bool fulldata = false, RalnoRa.Data.DbUniversal context = null)
		{
			if (bodies == null)
			{
				return;
			}
			for (int i = 0; i < bodies.Count; i++)
			{
				if (!string.IsNullOrEmpty(bodies[i].ItemKeyId))
				{
					SalesDocumentDetail sdd = new SalesDocumentDetail();
					// No context is passed here, so item and tax lookups inside FillFromBody use
					// Db.CurrentDatabase; context is used only by the provider below.
					SalesDocumentDetailExtensions.FillFromBody(sdd, document, bodies[i]);
					if (fulldata)
					{
						// The default context is set on the first full-data line and reused for
						// the rest.
						if (context == null)
						{
							context = Db.CurrentDatabase;
						}
                        SalesDocumentProvider provider = new SalesDocumentProvider(context);
						sdd.AttributesInfo = new ItemDocAttributeInfo
						{
							Attributes = provider.GetDetailAttributes(sdd)
						};
						provider.GetDetailBatches(sdd);
						provider.GetDetailSerialNumbers(sdd);
					}
					details.Add(sdd);
				}
			}
		}

		/// <summary>
		/// Writes a line into its stored row, taking number, series, type, currency, session and
		/// entity from the header, and terminal and shift values from IniFile and GlobalVars.
		/// detail.TaxValue, detail.Item, header.PaymentType and header.Currency are dereferenced
		/// without checks.
		/// </summary>
		public static void FillFromSalesDocumentDetail(this RalnoRa.Entities.DocumentBodyBE body, RalnoRa.Entities.SalesDocumentDetail detail, RalnoRa.Entities.ItemTransactionDocument header)
		{
            body.HoldingTaxValue = detail.HoldingTaxPercentage;
            body.TotalHoldingTaxes = detail.HoldingTaxAmount;

			body.Number = header.Number;
			body.SerieId = header.Series;
			body.DocumentTypeId = header.Type;
			body.DestinationWarehouse = detail.DestinationWarehouse;
			// Line and header discounts are stored together: 3.00 on the line plus a 1.50 header
			// share gives 4.50.
			body.TotalDiscounts = detail.DiscountAmount + detail.HeaderDiscountAmount;
			body.HeaderDiscountAmount = detail.HeaderDiscountAmount;
			// DiscountValue holds the header's percentage, while Discount below holds the line's
			// own percentage as text.
			body.DiscountValue = header.HeaderDiscountPercentage.TotalPercentage;
            // The percentage text is used as is up to eight characters; longer text is rounded to
            // six decimals first, so 33.333333333 is stored as 33.333333. ToString follows the
            // current culture's decimal separator.
            body.Discount = detail.DiscountPercent.TotalPercentage.ToString().Length <= 8 ? detail.DiscountPercent.TotalPercentage.ToString() : Math.Round(detail.DiscountPercent.TotalPercentage, 6, System.MidpointRounding.AwayFromZero).ToString();
			body.DiscountPercent1 = detail.DiscountPercent.Percentage1;
			body.DiscountPercent2 = detail.DiscountPercent.Percentage2;
			body.DiscountPercent3 = detail.DiscountPercent.Percentage3;
			body.DocumentGuid = header.Guid;
			body.Guid = detail.Guid;
			body.ItemKeyId = detail.Item.KeyId;
			body.ItemDescription = detail.Item.Description;
			body.ItemType = detail.Item.ItemType;
			// A line without a group is stored with group id 0.
			body.ItemGroupId = ((detail.ItemGroup != null) ? detail.ItemGroup.Id : 0);
			body.ParentGuid = detail.ParentGuid;
			body.RetailPrice = detail.Price.TaxIncludedPrice;
			body.NetPrice = detail.Price.NetPrice;
			body.Quantity = detail.Quantity;
			body.TotalTaxAmount = detail.TotalTaxAmount;
			body.TotalTaxes = detail.TotalTaxes;
			body.TaxId = detail.TaxValue.Id;
			body.TaxType = detail.TaxValue.TaxType;
			body.TaxValue = detail.TaxValue.Tax;
			body.TaxCode = detail.TaxValue.TaxCode;
			body.TaxAmount = detail.TaxValue.TaxAmount;
			body.SecondTaxId = detail.TaxValue.SecondaryId;
			body.SecondTaxAmount = detail.TaxValue.SecondaryTaxAmount;
			body.SecondTaxValue = detail.TaxValue.SecondaryTax;
			body.TotalAmount = detail.TotalAmount;
			body.Total = detail.Total;
			body.TotalIncome = detail.TotalIncome;
			body.TotalNetAmount = detail.TotalNetAmount;
			body.PaymentType = header.PaymentType.Id;
			body.Deleted = header.Deleted;
			body.DeletedDate = DateTime.MinValue;
			body.Bar = IniFile.TerminalConfiguration.Bar;
			body.IdShop = IniFile.TerminalConfiguration.IdShop;
			body.ReasonsCancellation = 0;
			body.Observation = (( detail.Observations == null) ? string.Empty : detail.Observations);
			body.IsOffer = detail.IsOffer;
			body.CurrencyId = header.Currency.Id;
			body.CurrencyRate = header.Currency.EuroConvertionRate;
			body.OriginWarehouse = detail.OriginWarehouse;
			body.DestinationWarehouse = detail.DestinationWarehouse;
			body.PaymentDivisionDiscount = 0m;
			body.CloseUserId = detail.UserId;
			body.CreationUserId = detail.UserId;
			body.Shift = GlobalVars.GlobalXConfigBE.Shift;
			body.Terminal = IniFile.Terminal;
			body.NumDocCX = IniFile.TerminalConfiguration.NumDocCX;
			body.SaleZoneAreaObjectId = IniFile.Terminal;
			body.OrderNumber = GlobalVars.GlobalXConfigBE.OrderCounter;
			body.SessionDate = detail.SystemEntryDate;
			body.Session = header.CashierAccountSessionId;
			body.CreationDate = detail.SystemEntryDate;
			body.ClosedDate = header.CreateDate;
			body.SortNumber = 1;
			body.SortLevel = detail.SortLevel;
			body.EntityKeyId = header.EntityId;
			body.TaxPointDate = detail.TaxPointDate;
			body.Commission = detail.Commission;
			body.StockFlow = (int)detail.StockFlow;
			body.StockBehavior = (int)detail.StockBehavior;
			body.LastCostPrice = detail.LastCostPrice;
			body.AverageCostPrice = detail.AverageCostPrice;
			body.VolumeCount = detail.VolumeCount;
			// This assignment comes last, so SaleZoneAreaObjectId ends up as header.Table, not the
			// terminal set earlier.
			body.SaleZoneAreaObjectId = header.Table;
			body.Measure1 = detail.ItemMeasure.Measure1;
			body.Measure2 = detail.ItemMeasure.Measure2;
			body.Measure3 = detail.ItemMeasure.Measure3;
			body.DiscontWasEvaluated = detail.DiscountWasEvaluated;
		}

		/// <summary>
		/// Builds the child row for one component of a line, linked through ParentGuid to the
		/// line's Guid. Quantity is the per-unit amount times the line quantity, so 3 per unit on a
		/// line of 2 stores 6, while VolumeCount keeps 3.
		/// </summary>
		public static void FillFromSalesDocumentDetail(this RalnoRa.Entities.DocumentBodyBE body, RalnoRa.Entities.SalesDocumentDetail detail, RalnoRa.Entities.SalesDocumentDetailComponent component, RalnoRa.Entities.ItemTransactionDocument header)
		{
			body.Number = header.Number;
			body.SerieId = header.Series;
			body.DocumentTypeId = header.Type;
			body.OriginWarehouse = detail.OriginWarehouse;
			body.DestinationWarehouse = detail.DestinationWarehouse;
			body.Guid = component.Guid;
			body.ParentGuid = detail.Guid;
			body.DocumentGuid = header.Guid;
			body.ItemKeyId = component.ItemKeyId;
			body.ItemDescription = component.Item.Description;
			body.ItemType = component.Item.ItemType;
			body.ItemGroupId = component.Item.GroupId;
			body.RetailPrice = component.Price.TaxIncludedPrice;
			body.NetPrice = component.Price.NetPrice;
			body.Quantity = component.Quantity * detail.Quantity;
			body.VolumeCount = component.Quantity;
			body.CurrencyId = header.Currency.Id;
			body.CurrencyRate = header.Currency.EuroConvertionRate;
			body.CloseUserId = detail.UserId;
			body.CreationUserId = detail.UserId;
			body.Shift = GlobalVars.GlobalXConfigBE.Shift;
			body.Terminal = IniFile.Terminal;
			body.NumDocCX = IniFile.TerminalConfiguration.NumDocCX;
			body.SaleZoneAreaObjectId = IniFile.Terminal;
			body.OrderNumber = GlobalVars.GlobalXConfigBE.OrderCounter;
			body.SessionDate = detail.SystemEntryDate;
			body.Session = header.CashierAccountSessionId;
			body.CreationDate = detail.SystemEntryDate;
			body.ClosedDate = header.CreateDate;
			body.SortNumber = 1;
			body.SortLevel = detail.SortLevel;
			body.EntityKeyId = header.EntityId;
			// As in the line overload, the table value set here replaces the terminal assigned
			// above.
			body.SaleZoneAreaObjectId = header.Table;
			body.TaxPointDate = detail.TaxPointDate;
			body.StockFlow = (int)component.StockFlow;
			body.StockBehavior = (int)component.StockBehavior;
			body.LastCostPrice = component.LastCostPrice;
			body.AverageCostPrice = component.AverageCostPrice;
		}

		/// <summary>
		/// Works like the overload above, but copies the document-level values from an already
		/// filled parent row instead of from a header and detail.
		/// </summary>
		public static void FillFromBodyComponent(this RalnoRa.Entities.DocumentBodyBE body, RalnoRa.Entities.SalesDocumentDetailComponent component, RalnoRa.Entities.DocumentBodyBE parent)
		{
			body.Number = parent.Number;
			body.SerieId = parent.SerieId;
			body.DocumentTypeId = parent.DocumentTypeId;
			body.OriginWarehouse = parent.OriginWarehouse;
			body.DestinationWarehouse = parent.DestinationWarehouse;
			body.Guid = component.Guid;
			body.ParentGuid = parent.Guid;
			body.DocumentGuid = parent.DocumentGuid;
			body.ItemKeyId = component.ItemKeyId;
			body.ItemDescription = component.Item.Description;
			body.ItemType = component.Item.ItemType;
			body.ItemGroupId = component.Item.GroupId;
			body.RetailPrice = component.Price.TaxIncludedPrice;
			body.NetPrice = component.Price.NetPrice;
			// This multiplies the per-unit quantity by the parent's quantity.
			body.Quantity = component.Quantity * parent.Quantity;
			body.VolumeCount = component.Quantity;
			body.CurrencyId = parent.CurrencyId;
			body.CurrencyRate = parent.CurrencyRate;
			body.CloseUserId = parent.CloseUserId;
			body.CreationUserId = parent.CreationUserId;
			body.Shift = parent.Shift;
			body.Terminal = IniFile.Terminal;
			body.NumDocCX = parent.NumDocCX;
			body.SaleZoneAreaObjectId = IniFile.Terminal;
			body.OrderNumber = parent.OrderNumber;
			body.SessionDate = parent.SessionDate;
			body.Session = parent.Session;
			body.CreationDate = parent.CreationDate;
			body.ClosedDate = parent.ClosedDate;
			body.SortNumber = parent.SortNumber;
			body.SortLevel = parent.SortLevel;
			body.EntityKeyId = parent.EntityKeyId;
			// The parent's SaleZoneAreaObjectId replaces the terminal assigned a few lines up.
			body.SaleZoneAreaObjectId = parent.SaleZoneAreaObjectId;
			body.TaxPointDate = parent.TaxPointDate;
			body.StockFlow = (int)component.StockFlow;
			body.StockBehavior = (int)component.StockBehavior;
			body.LastCostPrice = component.LastCostPrice;
			body.AverageCostPrice = component.AverageCostPrice;
		}

		/// <summary>
		/// With addingFirstTime the body is a new line and takes the component's quantity as it
		/// is; otherwise the component's quantity multiplies the parent's quantity.
		/// </summary>
		public static void FillFromBodyComponent(this RalnoRa.Entities.DocumentBodyBE body, RalnoRa.Entities.SalesDocumentDetailComponent component, RalnoRa.Entities.DocumentBodyBE parent, bool addingFirstTime)
		{
			body.FillFromBodyComponent(component, parent);
			if (addingFirstTime)
			{
				// This replaces the product that the base overload wrote to Quantity.
				body.Quantity = component.Quantity;
			}
		}

		/// <summary>
		/// Both Quantity and VolumeCount take the stored quantity, which for a component row is the
		/// total across the parent. ComponentUnits, stock flow and stock behaviour are not read
		/// back here.
		/// </summary>
		public static SalesDocumentDetailComponent ToDetailComponent(this DocumentBodyBE body)
		{
			SalesDocumentDetailComponent component = new SalesDocumentDetailComponent();
			component.Guid = body.Guid;
			component.ItemKeyId = body.ItemKeyId;
			component.Item.Description = body.ItemDescription;
			component.Item.ItemType = body.ItemType;
			component.Item.GroupId = body.ItemGroupId;
            component.Price = new CommonStructures.Price
            {
                TaxIncludedPrice = body.RetailPrice,
                NetPrice = body.NetPrice
            };
			component.Quantity = body.Quantity;
			component.VolumeCount = body.Quantity;
			component.LastCostPrice = body.LastCostPrice;
			component.AverageCostPrice = body.AverageCostPrice;
			return component;
		}

		/// <summary>
		/// The same, with the units per unit of the parent worked out from the parent's quantity:
		/// 6 units under a parent of 2 are 3 per unit.
		/// </summary>
		public static SalesDocumentDetailComponent ToDetailComponent(this DocumentBodyBE body, decimal parentQuantity)
		{
			SalesDocumentDetailComponent component = body.ToDetailComponent();
			// A zero parent quantity would make decimal division throw, so the stored quantity is
			// used as is; a body of 6 under a parent of 0 gives 6.
			component.ComponentUnits = parentQuantity != 0 ? body.Quantity / parentQuantity : body.Quantity;
			return component;
		}
	}
}
