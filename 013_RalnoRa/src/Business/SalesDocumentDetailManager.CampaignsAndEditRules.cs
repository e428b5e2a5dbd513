/*
 * Resolves items typed into a document line by cached key, barcode or supplier reference. It finds
 * which sales campaign applies to a line and expands one attribute-entry line into several detail
 * lines. It also adds ration complements and eco-tax child lines, refreshes per-warehouse stock,
 * decides which line fields may be edited, checks second-hand item rules and reads weights from a
 * scale. The methods share the manager's `_detail` and `_documentManager`. Helpers that add lines
 * follow the same order each time: `Init` to start a fresh `_detail`, then `SetItem`,
 * `SetQuantity`, a price setter, then merge or insert. `_documentManager.Calculate` or `Commit`
 * then updates the document.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Exceptions;
using RalnoRa.Framework;
using WeighingScaleManager = RalnoRa.Business.WeighingScaleManager;
#endregion

namespace RalnoRa.Business
{
	public partial class SalesDocumentDetailManager : DocumentDetailManager, IDisposable
	{
		#region Private methods
		/// <summary>
		/// Acts only when no earlier lookup has filled `item`; it needs an exact key in the global
		/// item dictionary and hands back a `Clone` of that entry.
		/// </summary>
		private static void SearchItem(string keyId, ref ItemBE item)
		{
			if (item == null)
			{
				if (GlobalVars.GlobalDictionaryItems.ContainsKey(keyId))
				{
					item = GlobalVars.GlobalDictionaryItems[keyId].Clone();
				}
			}
		}

		/// <summary>
		/// Runs only while `item` is still null and barcode search is requested. The parsed barcode
		/// must name an item key present in the cache. When the barcode carries attributes,
		/// `attributesKey` is rebuilt from them.
		/// </summary>
		private static void SearchBarcode(string keyId, bool searchBarcode, ref string attributesKey, ref decimal quantity, ref ItemBE item)
		{
			if (item == null & searchBarcode)
			{
				ItemBarcodeBE itemBarcode = BarcodeGenerator.ParseBarcode(keyId);
				if (itemBarcode != null && !string.IsNullOrEmpty(itemBarcode.ItemKeyId) && GlobalVars.GlobalDictionaryItems.ContainsKey(itemBarcode.ItemKeyId))
				{
					item = GlobalVars.GlobalDictionaryItems[itemBarcode.ItemKeyId].Clone();
					if (itemBarcode.Attributes != null && itemBarcode.Attributes.Count > 0)
					{
						attributesKey = ItemAttributeElement.GetKey(itemBarcode.Attributes);
					}
				}
				// This sits outside the cache check, so a positive barcode quantity replaces the
				// caller's quantity even when its item key is unknown; a quantity of 0 leaves the
				// caller's value unchanged.
				if (itemBarcode?.Quantity > 0)
				{
					quantity = itemBarcode.Quantity;
				}
			}
		}

		/// <summary>
		/// Matches `keyId` against supplier references case-insensitively. With exactly one match,
		/// that row's attribute key and item id go through `FindItem`, and the reference is stamped
		/// on the result as `SupplierItemId`. With several matches, the first row's cached item is
		/// used and `attributesKey` is left untouched.
		/// </summary>
		private void SearchSupplierReference(string keyId, bool SearchSupplierInfo, ref string attributesKey,
			ref ItemBE item)
		{
			if (SearchSupplierInfo && item == null && _documentManager.ItemSupplierData != null)
			{
				List<ItemSupplier> itemSupplier = _documentManager.ItemSupplierData.FindAll(x => x.SupplierItemId.Equals(keyId, StringComparison.InvariantCultureIgnoreCase));
				if (itemSupplier != null && itemSupplier.Count == 1)
				{
					if (itemSupplier[0].HasAttributes())
					{
						attributesKey = itemSupplier[0].AttributeKey;
					}

					item = FindItem(itemSupplier[0].ItemId, false, false, ref attributesKey, null);
					if (item != null)
					{
						item.SupplierItemId = keyId;
					}
					// Returning here keeps a single match that `FindItem` could not resolve from
					// reaching the several-matches branch below.
					return;
				}
				if (itemSupplier != null && itemSupplier.Count > 0 && GlobalVars.GlobalDictionaryItems.ContainsKey(itemSupplier[0].ItemId))
				{
					item = GlobalVars.GlobalDictionaryItems[itemSupplier[0].ItemId].Clone();
				}
			}
		}
		#endregion
		#region Public methods
		/// <summary>
		/// Only tests the lookup for null; the attribute key that `FindItem` fills in is thrown
		/// away.
		/// </summary>
		public bool ItemExists(string keyId)
		{
			string attributesKey = null;
			ItemBE item = FindItem(keyId, true, _documentManager.IsPurchase, ref attributesKey, null);
			return (item != null);
		}

		public bool SetDiscountCampaign(DateTime dateDocument, ItemBE item, out decimal discountPercent, out decimal price, out decimal afterQuantity, bool filterCurrentTerminal = true)
		{
			// Applies the campaign search to the current line and drops the raw campaign discount
			// and price outputs.
			return SetDiscountCampaign(_detail, dateDocument, item, out discountPercent, out price, out afterQuantity, filterCurrentTerminal, out _, out _);
		}

		/// <summary>
		/// Scans campaigns valid on `dateDocument`, in the provider's order, and the first rule
		/// that applies returns true. The `campaign*` outputs hold the rule's value whether or not
		/// the quantity is reached. `discountPercent` and `price` are filled only when
		/// `detail.Quantity` is at least the rule quantity. Example: a 10% item rule with quantity
		/// 3 on a line of 2 gives campaignDiscount 10, discountPercent 0, and true.
		/// </summary>
		private bool SetDiscountCampaign(SalesDocumentDetail detail, DateTime dateDocument, ItemBE item, out decimal discountPercent, out decimal price, out decimal afterQuantity, bool filterCurrentTerminal, out decimal campaignDiscount, out decimal campaignPrice)
		{
			afterQuantity = 0;
			discountPercent = 0;
			price = 0;
			campaignDiscount = 0;
			campaignPrice = 0;

			// The line type check reads `detail.Item`, while the rule matching below reads the
			// `item` argument.
			if (detail.Item != null && (detail.Item.ItemType == (int)ItemTypeEnum.Promotion || detail.Item.ItemType == (int)ItemTypeEnum.PaymentFee))
			{
				return false;
			}

			CampaignProvider campaignProvider = new CampaignProvider(_currentDb);
			List<SalesPromoBE> campaigns = campaignProvider.GetAll(dateDocument, filterCurrentTerminal);
			if ((campaigns != null) && (campaigns.Count > 0))
			{
				foreach (SalesPromoBE campaign in campaigns)
				{
					// Collects family-rule ids that did not match the item's own group, so they
					// can be tried against its parent groups after the rules are scanned.
					List<string> promoFamilies = new List<string> { };
					foreach (PromoItemBE promoItem in campaign.PromoItems)
					{
						// An empty item key never matches an item rule. An item rule with a
						// discount type other than the three handled here sets at most
						// `afterQuantity`, and the scan goes on.
						if (promoItem.Type == PromoType.Item  && !String.IsNullOrEmpty(item.KeyId) && (item.KeyId.Equals(promoItem.Id, StringComparison.InvariantCultureIgnoreCase)))
						{
							if (promoItem.AfterQuantity)
							{
								afterQuantity = promoItem.Quantity;
							}
							if (promoItem.DiscountType == CampaignsDiscountType.Percentage)
							{
								campaignDiscount = promoItem.Percentage;
								if (detail.Quantity >= promoItem.Quantity)
								{
									discountPercent = promoItem.Percentage;
								}
								return true;
							}
							if (promoItem.DiscountType == CampaignsDiscountType.FixedPrice)
							{
								campaignPrice = promoItem.CampaignFixedPrice;
								if (detail.Quantity >= promoItem.Quantity)
								{
									price = promoItem.CampaignFixedPrice;
								}
								return true;
							}
							if (promoItem.DiscountType == CampaignsDiscountType.LineDiscount)
							{
								// A line-discount rule takes the price of the rule's price line:
								// the tax-included retail price when the document uses
								// tax-included prices, otherwise the net price.
								if (_documentManager.CurrentDocument.HasTaxIncludedPrices)
								{
									campaignPrice = detail.Item.RetailPrice((int)promoItem.PriceLine);
								}
								else
								{
									campaignPrice = detail.Item.NetPrice((int)promoItem.PriceLine);
								}
								if (detail.Quantity >= promoItem.Quantity)
								{
									price = campaignPrice;
								}
								return true;
							}
						}
						if (promoItem.Type == PromoType.Family)
						{
							// For family rules, `afterQuantity` is written before the group is
							// compared, so it can come from a rule that does not match this item.
							if (promoItem.AfterQuantity)
							{
								afterQuantity = promoItem.Quantity;
							}
							if (promoItem.DiscountType == CampaignsDiscountType.Percentage)
							{
								// Group ids are compared as text, so `GroupId` 12 matches a rule
								// id "12" but not "012".
								if (promoItem.Id == item.GroupId.ToString())
								{
									if (detail.Quantity >= promoItem.Quantity)
									{
										discountPercent = promoItem.Percentage;
									}
									return true;
								}
								promoFamilies.Add(promoItem.Id);
							}
							else if (promoItem.DiscountType == CampaignsDiscountType.LineDiscount)
							{
								if (promoItem.Id == item.GroupId.ToString())
								{
									if (detail.Quantity >= promoItem.Quantity)
									{
										// Unlike item rules, a family line discount always uses
										// the net price of the price line and fills no
										// `campaignPrice`.
										price = detail.Item.NetPrice((int)promoItem.PriceLine);
									}
									return true;
								}
								promoFamilies.Add(promoItem.Id);
							}
							else if (promoItem.DiscountType == CampaignsDiscountType.FixedPrice)
							{
								// A fixed-price family rule ends the whole search with false,
								// whatever later rules or campaigns hold.
								return false;
							}
							continue;
						}
					}
					// Builds the chain of ancestor groups, nearest first, by following `IdParent`
					// until it reaches 0 or an unknown group. Example: group 12 with parent 5,
					// whose parent is 0, gives parents = [5]; the item's own group is not included
					// because it was compared directly above.
					List<int> parents = new List<int>();
					ItemGroupBE group1 = GlobalVars.GlobalListItemGroups.Find(x => x.Id == item.GroupId);

					if (group1 != null && group1.IdParent != 0)
					{
						int searchGroup = group1.IdParent;
						while (searchGroup != 0)
						{
							ItemGroupBE search = SearchParents(searchGroup);
							if (search != null)
							{
								parents.Add(search.Id);
								searchGroup = search.IdParent;
							}
							else
							{
								searchGroup = 0;
							}

						}
					}

					// Takes the first collected family id that equals an ancestor and rereads that
					// promo item from the provider. Only its `Percentage` is applied here,
					// whichever discount type the collected rule had.
					foreach (int parent in parents)
					{
						foreach (string family in promoFamilies)
						{
							if (parent.ToString() == family)
							{
								PromoItemBE promo = campaignProvider.GetPromoItem(campaign.Id, family, 1);
								if (detail.Quantity >= promo.Quantity)
								{
									discountPercent = promo.Percentage;
								}
								return true;
							}
						}
					}
				}
			}
			// Reached when no rule applied; this clears any `afterQuantity` left by a non-matching
			// family rule.
			discountPercent = 0;
			price = 0;
			afterQuantity = 0;
			return false;
		}

		/// <summary>
		/// Looks a group up by id in the global group list, giving null when it is absent.
		/// </summary>
		private ItemGroupBE SearchParents(int idGroup)
		{
			ItemGroupBE group = GlobalVars.GlobalListItemGroups.Find(x => x.Id == idGroup);
			if (group != null)
			{
				return group;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Replaces the current entry line with one detail per element of `details`. The new lines
		/// are inserted at the entry line's position, or at the top when it is not in the document,
		/// keeping their order. Each pass starts with `Init` and collects the `_detail` it leaves.
		/// Quantity is forced, the stock-validated mark is cleared, and the entered unit price is
		/// kept unless the line became an offer or discount.
		/// </summary>
		internal void HandleItemAttributes(List<SalesDocumentDetail> details, int taxCodeId)
		{
			int current = _documentManager.CurrentDocument.Details.IndexOf(_detail);
			if (current < 0)
			{
				current = 0;
			}

			SalesDocumentDetail remain = _detail;
			List<SalesDocumentDetail> newDetails = new List<SalesDocumentDetail>();

			foreach (SalesDocumentDetail newDetail in details)
			{
				this.Init(AddToHeader: false);

				ItemDetailAdditionFlags flags = ItemDetailAdditionFlags.validate |
					ItemDetailAdditionFlags.validateStock |
					ItemDetailAdditionFlags.updateStock |
					ItemDetailAdditionFlags.resetChildDetails |
					ItemDetailAdditionFlags.AllowDiscountinued |
					ItemDetailAdditionFlags.IsAttributeItem;
				newDetail.Item.Tax1 = taxCodeId;
				SetItem(newDetail.Item, newDetail.AttributesInfo.Attributes, flags);
				SetQuantity(newDetail.Quantity, validateStock: true, force: true);
				_detail.StockWasValidated = false;
				if (_detail.ObjectStatus != ObjectStatus.ItemOfferOrDiscount)
				{
					SetPrice(newDetail.UnitPrice);
				}

				// New lines inherit the `NewItem` status from the entry line they replace.
				if (remain.ObjectStatus.HasFlag(ObjectStatus.NewItem))
				{
					_detail.SetStatus(ObjectStatus.NewItem);
				}

				newDetails.Add(_detail);
			}

			if (newDetails.Count > 0)
			{
				// Whether batches and serial numbers are requested is decided from the first new
				// line only; when asked for at detail level, all new lines are handled in one
				// call.
				if (RequestBatches(newDetails[0]) && _documentManager.CurrentDocument.TypeEntity.BatchesRequest == ExtraInfoRequestType.Detail)
				{
					_documentManager.HandleBatch(new List<DocumentDetail>(newDetails), false, false, false, false);
				}

				if (RequestSerialNumbers(newDetails[0]) && _documentManager.CurrentDocument.TypeEntity.SerialNumbersRequest == ExtraInfoRequestType.Detail)
				{
					_documentManager.HandleSerialNumber(new List<DocumentDetail>(newDetails), false, false, false);
				}
			}

			bool attributesDetailsReplaced = false;
			foreach (SalesDocumentDetail newDetail in newDetails)
			{
				SalesDocumentDetail oldDetail;
				// When an existing line must absorb the new one, stock documents insert the line
				// only for the two listed `CheckDetailMerge` outcomes, and sales merge into the
				// old line. In any other case the new line is not inserted.
				if (MustMergeDetail(_documentManager.CurrentDocument.Details, newDetail, out oldDetail))
				{
					attributesDetailsReplaced = true;
					newDetail.State = DetailStateType.Edit;
					if (_documentManager.IsStock)
					{
						switch (CheckDetailMerge(newDetail, oldDetail))
						{
							case OptionRepeatItemStock.AddQuantityToNewItem:
								_documentManager.CurrentDocument.Details.Insert(current++, newDetail);
								break;
							case OptionRepeatItemStock.ReplaceOldItem:
								_documentManager.CurrentDocument.Details.Insert(current++, newDetail);
								break;
						}
					}
					else if (_documentManager.IsSale)
					{
						MergeDetails(newDetail, oldDetail);
					}
				}
				else
				{
					newDetail.State = DetailStateType.Edit;
					_documentManager.CurrentDocument.Details.Insert(current++, newDetail);
				}

				HandleAssociatedItems(newDetail);
			}

			// The original entry line is emptied, marked New and passed back to `Init`.
			remain.State = DetailStateType.New;
			remain.ItemKeyId = String.Empty;
			remain.Item = new ItemBE();
			remain.Description = String.Empty;
			remain.ClearValues(false);
			Init(remain, false, true);

			// Totals are recalculated once, after every insert or merge. A full refresh of the
			// details is raised only when at least one line was merged.
			_documentManager.Calculate();
			if (_documentManager.IsSale)
			{
				_documentManager.DisplayManager.ShowNewDetailMessage(_documentManager.CurrentDocument, newDetails.Last());
			}

			if (attributesDetailsReplaced)
			{
				_documentManager.OnRefreshDetails();
			}

			OnUpdateCurrentDetail();
		}

		/// <summary>
		/// Only plain sales documents get ration complements. Each complement whose item is cached
		/// becomes a line with quantity = line quantity × complement quantity, and a complement
		/// quantity of 0 is stored back as 1. Example: a line of 3 with complement quantity 2 gives
		/// 6; with 0 it gives 3. Shipment-cost items always get 1.
		/// </summary>
		internal void HandleAssociatedItems(SalesDocumentDetail detail)
		{
			if (_documentManager.DocType != EDocumentType.Sales)
			{
				return;
			}

			ItemComplementProvider provider = new ItemComplementProvider(_currentDb);
			List<ItemComplementBE> ItemComplement = provider.GetAll(detail.ItemKeyId, ComplementType.Ration);
			if (ItemComplement != null && ItemComplement.Count > 0)
			{
				List<SalesDocumentDetail> newDetails = new List<SalesDocumentDetail>();
				for (int x = 0; x < ItemComplement.Count; x++)
				{
					ItemComplementBE c = ItemComplement[x];
					if (GlobalVars.GlobalDictionaryItems.ContainsKey(c.ComplementKeyId))
					{
						if (c.Quantity == 0)
						{
							c.Quantity = 1;
						}

						decimal quantity = detail.Quantity * c.Quantity;

						ItemBE item = GlobalVars.GlobalDictionaryItems[c.ComplementKeyId];
						if (item.ItemType == (int)ItemType.ShipmentCosts)
						{
							quantity = 1;
						}

						List<ItemAttributeElement> attributes = null;
						if (item.AttributeInfo.HasAttributes)
						{
							SelectItemAttributeEventArgs args = new SelectItemAttributeEventArgs(item.AttributeInfo.Attributes, false, false)
							{
								ItemAttributesCode = String.Empty,
								ItemKeyid = item.KeyId,
								ItemDescription = item.Description
							};

							// If the attribute request is not handled, the method returns at once.
							// Later complements are skipped, and lines already collected are not
							// appended to the document, although they were committed.
							GlobalVars.RequestItemAttributes(this, args);
							if (!args.Handle)
							{
								return; // abort
							}

							attributes = args.ItemAttributesResult;
						}

						// Complement lines are added with stock validation and update flags but
						// without the `validate` flag used for attribute lines.
						Init(false, false);

						var flags = ItemDetailAdditionFlags.validateStock | ItemDetailAdditionFlags.updateStock | ItemDetailAdditionFlags.resetChildDetails;
						FunctionResponse response = SetItem(item, attributes, flags);
						if (response.Success)
						{
							response.Merge(RequestItemIssue(_detail));
						}

						if (response.Success)
						{
							List<ItemIssue> issues = _detail.ItemIssues;
							// When exactly one item issue is found, its retail price becomes the
							// line's tax-included price.
							if (issues != null && issues.Count == 1)
							{
								SetTaxIncludedPrice(_detail.ItemIssues[0].RetailPrice);
							}

							// A line whose item takes its quantity from the balance keeps a
							// positive quantity it already has; otherwise the computed quantity is
							// forced.
							if (!_detail.Item.QuantityFromBalance || _detail.Quantity <= 0)
							{
								SetQuantity(quantity, validateStock: false, force: true);
							}

							SalesDocumentDetail oldDetail;
							if (MustMergeDetail(_documentManager.CurrentDocument.Details, _detail, out oldDetail))
							{
								MergeDetails(_detail, oldDetail);
							}
							else
							{
								newDetails.Add(_detail);
							}

							Commit(false, false, false);
						}
					}
				}

				// upate current document to update other aggregate values like discounts and taxes
				if (newDetails.Count > 0)
				{
					// Rebuilds `Details` as a new collection so bindings see the change. A
					// trailing line still in New state, the blank entry row, is dropped before the
					// complements are appended after the existing lines.
					List<SalesDocumentDetail> constructNewDetailList = new List<SalesDocumentDetail>(_documentManager.CurrentDocument.Details);
					if (constructNewDetailList.Count >= 1 && constructNewDetailList.Last().State == DetailStateType.New)
					{
						constructNewDetailList.Remove(constructNewDetailList.Last());
					}

					constructNewDetailList.AddRange(newDetails);

					_documentManager.CurrentDocument.Details = new ObservableCollection<SalesDocumentDetail>(constructNewDetailList);
					_documentManager.OnPropertyChanged("CurrentDocument.Details");
				}
			}
		}

		/// <summary>
		/// Eco taxes apply to sales when the customer entity or the global configuration allows
		/// them, and to purchases when the advanced flag is set; otherwise nothing is added.
		/// </summary>
		internal void HandleEcotaxes(SalesDocumentDetail detail, bool commit)
		{
			bool applyEcotaxes = false;
			if (_documentManager.IsSale && _documentManager.CurrentDocument.Entity != null && _documentManager.CurrentDocument.Entity.ApplyEcoTaxOnSale)
			{
				applyEcotaxes = true;
			}
			else if (_documentManager.IsSale && GlobalVars.GlobalXConfigBE.OtherConfigurations.AllowSalesWithEcoTax)
			{
				applyEcotaxes = true;
			}
			else if (_documentManager.IsPurchase && FlagSettingsManager.HasFlag<AdvancedFlags>(AdvancedFlags.EcoTaxesInPurchases))
			{
				applyEcotaxes = true;
			}

			if (!applyEcotaxes)
			{
				return;
			}

			ItemComplementProvider provider = new ItemComplementProvider(_currentDb);
			List<ItemComplementBE> ItemComplement = provider.GetAll(detail.ItemKeyId, ComplementType.EcoTax);

			// Keeps the parent line in hand while `_detail` is re-initialised for each eco-tax
			// child.
			SalesDocumentDetail currentDetail = detail;
			if (ItemComplement != null && ItemComplement.Count > 0)
			{
				for (int x = 0; x < ItemComplement.Count; x++)
				{
					ItemComplementBE c = ItemComplement[x];
					if (applyEcotaxes && GlobalVars.GlobalDictionaryItemEcoTax.ContainsKey(c.ComplementKeyId))
					{
						ItemEcoTax itemEcotax = GlobalVars.GlobalDictionaryItemEcoTax[c.ComplementKeyId].Clone();

						ExpressionEvaluator parser = new ExpressionEvaluator(itemEcotax.Formula);
						// Complements with an empty formula or a formula that fails to parse add
						// no line. Otherwise the formula receives the parent's capacity, its net
						// total, the complement quantity as `ItemTax`, and the eco-tax rate.
						if (!String.IsNullOrEmpty(itemEcotax.Formula) && !parser.HasErrors)
						{
							parser.TrySetParamValue("Capacity", currentDetail.Item.Capacity);
							parser.TrySetParamValue("TotalNetAmount", currentDetail.TotalNetAmount);
							parser.TrySetParamValue("ItemTax", c.Quantity);
							parser.TrySetParamValue("Tax", itemEcotax.Tax);
							decimal? result = parser.GetValue();

							Init(false, commit);

							var flags = ItemDetailAdditionFlags.validateStock | ItemDetailAdditionFlags.updateStock | ItemDetailAdditionFlags.resetChildDetails;
							// The child line takes the parent's unit and no attributes. Its
							// quantity is the parent quantity, or the parent's `VolumeCount` for
							// volume-based taxes, and its net price is the formula result, with 0
							// when the result is null.
							ItemBE item = GlobalVars.GlobalDictionaryItems[itemEcotax.KeyId].Clone();
							item.ItemUnit = currentDetail.Item.ItemUnit;
							SetItem(item, new List<ItemAttributeElement>(), flags);
							decimal quantity = currentDetail.Quantity;
							if (c.CalculationType == EcoTaxCalculationType.CalculateByVolumes)
							{
								quantity = currentDetail.VolumeCount;
							}

							SetQuantity(quantity, validateStock: false, force: true);
							SetNetPrice(result.GetValueOrDefault());
							// The child is linked to the parent both by `ParentGuid` and by
							// joining its `ChildDetails`; it is committed only when `commit` is
							// true.
							_detail.ParentGuid = currentDetail.Guid;
							_detail.EcoTaxCalculationType = c.CalculationType;
							currentDetail.ChildDetails.Add(_detail);

							if (commit)
							{
								Commit(false, true, true);
							}
						}
					}
				}
			}
		}

		public void UpdateDetailStock()
		{
			UpdateDetailStock(_detail);
		}

		/// <summary>
		/// Only the item's stock attributes, ordered by attribute id, take part, so the keys line
		/// up with stock rows. `StockData` is filled with every warehouse plus a total row first.
		/// </summary>
		public void UpdateDetailStock(DocumentDetail detail)
		{
			List<ItemAttributeElement> attributes = null;
			if (detail.Item != null && detail.Item.AttributeInfo != null && detail.AttributesInfo != null)
			{
				attributes = ItemAttributeElement.KeysOrderByAttributeId(detail.AttributesInfo.GetElements(detail.Item.AttributeInfo.GetStockAttributes()));
			}

			detail.StockData = GetCompleteStock(detail.ItemKeyId, attributes);

			// For flows counted by tax point date, stock is queried for the origin warehouse at
			// that date for this document. A missing warehouse location is borrowed from the
			// `StockData` row with the same unique key.
			if (ItemStockProvider.ShouldCalculateAvailableQuantityBasedOnTaxPointDate(detail.StockFlow, _documentManager.DocType))
			{
				detail.CurrentStock = _stockProvider.Get(detail.ItemKeyId, detail.OriginWarehouse, detail.TaxPointDate, attributes, _documentManager.CurrentDocument.Guid);
				if (detail.CurrentStock != null && string.IsNullOrWhiteSpace(detail.CurrentStock.WarehouseLocation))
				{
					string keyStock = detail.CurrentStock.GetUniqueKey(true);
					ItemStock completeStockLine = detail.StockData.Find(x => x.GetUniqueKey(true).Equals(keyStock, StringComparison.InvariantCultureIgnoreCase));
					detail.CurrentStock.WarehouseLocation = completeStockLine?.WarehouseLocation;
				}
			}
			else
			{
				// Otherwise the row for the origin warehouse is taken from `StockData`. When none
				// exists, an empty row holding just the key fields is used, so `CurrentStock` is
				// never null on this path.
				ItemStock stockKey = new ItemStock { ItemKeyId = detail.ItemKeyId, Attributes = attributes, WarehouseId = detail.OriginWarehouse };
				string key = stockKey.GetUniqueKey(true);
				detail.CurrentStock = detail.StockData.Find(x => x.GetUniqueKey(true).Equals(key, StringComparison.InvariantCultureIgnoreCase));
				if (detail.CurrentStock == null)
				{
					detail.CurrentStock = stockKey;
				}
			}

			RaisePropertyChanged("CurrentDetail.CurrentStock.AvailableQuantity");
		}

		/// <summary>
		/// Prepends a total row that sums the quantities of all warehouses. Example: available 4
		/// and 6 give 10. The total row takes the newest entrance date with that warehouse's last
		/// cost price, and the latest exit date. No warehouses gives a single all-zero total row;
		/// any exception gives an empty list with no total row.
		/// </summary>
		private List<ItemStock> GetCompleteStock(string itemKeyId, List<ItemAttributeElement> itemAttributes)
		{
			try
			{
				List<ItemStock> warehousesStock = _stockProvider.GetAll(itemKeyId, itemAttributes);
				ItemStock totalStock = new ItemStock { WarehouseDescription = Language.Translate(32354) /*Todos*/ };
				foreach (var item in warehousesStock)
				{
					totalStock.AvailableQuantity += item.AvailableQuantity;
					totalStock.CustomerOrderQuantity += item.CustomerOrderQuantity;
					totalStock.CustomerConsignmentQuantity += item.CustomerConsignmentQuantity;
					totalStock.SupplierOrderQuantity += item.SupplierOrderQuantity;
					totalStock.SupplierConsignmentQuantity += item.SupplierConsignmentQuantity;
					if (item.LastEntrance > totalStock.LastEntrance)
					{
						totalStock.LastEntrance = item.LastEntrance;
						totalStock.LastCostPrice = item.LastCostPrice;
					}
					totalStock.LastExit = totalStock.LastExit.MaxDate(item.LastExit);
				}
				warehousesStock.Insert(0, totalStock);
				return warehousesStock;
			}
			catch
			{
				return new List<ItemStock>();
			}
		}

		/// <summary>
		/// Checks run in order and the first that applies decides. There must be an item, and menu
		/// or pizza lines in sales and return lines are read-only. Advance lines allow only
		/// `UnitPrice`, though `ItemKeyId` falls through to the general rules. Shipment-cost lines
		/// allow only the key and description. Fields not listed are editable.
		/// </summary>
		public bool CanEditField(string fieldName)
		{
			if (_detail?.Item == null)
			{
				return false;
			}

			if (_documentManager.IsSale && (_detail.Item.ItemType == (int)ItemType.Menu || _detail.Item.ItemType == (int)ItemType.Pizza))
			{
				return false;
			}

			if (_detail.IsReturn)
			{
				return false;
			}

			if (_detail.Item.ItemType == (int)ItemType.Advance && fieldName != "ItemKeyId")
			{
				return fieldName == "UnitPrice";
			}

			if (_detail.Item.ItemType == (int)ItemType.ShipmentCosts)
			{
				return ((fieldName == "ItemKeyId") || (fieldName == "Description"));
			}

			bool canEdit;
			switch (fieldName)
			{
				case "UnitPrice":
					canEdit = CanEditUnitPrice();
					break;
				case "ItemKeyId":
					canEdit = CanEditItemKeyId();
					break;
				case "Item.ThumbId":
					canEdit = false;
					break;
				case "SupplierItemKeyId":
					canEdit = true;
					break;
				case "DefaultTaxId":
					canEdit = _detail.Item.ItemType != (int)ItemType.Advance;
					break;
				case "Quantity":
					canEdit = CanEditQuantity();
					break;
				case "AttributesHolder":
					canEdit = CanEditAttributesHolder();
					break;
				case "ItemGroup.Id":
					canEdit = _detail.ObjectStatus.HasFlag(ObjectStatus.NewItem);
					break;
				case "TotalDiscountPercent":
					canEdit = CanEditTotalDiscountPercent();
					break;
				case "TaxPointDate":
					canEdit = _documentManager.CanChangeDetailDate(_detail, false, true);
					break;
				default:
					canEdit = true;
					break;
			}

			return canEdit;
		}

		/// <summary>
		/// Não permitimos alterar o preço quando for em retificativas na portugal com referências 
		/// para documentos fiscais, pois o preço unitário não pode ser alterada. Regra definida 
		/// pela autoridade tributária, faça-se cumprir.
		/// </summary>
		private bool CanEditUnitPrice()
		{
			// The price is locked only when all four hold at once: rectifying fiscal document
			// type, sales, Portuguese client licence, and at least one detail reference.
			return (!_documentManager.CurrentDocument.TypeEntity.IsRectifyingFiscalDocument()
					|| _documentManager.DocType != EDocumentType.Sales
					|| SolroMex.ClientCountryCode != (int)ClientLicenesCountry.Portugal
					|| _detail.DetailReferences == null
					|| _detail.DetailReferences.Count == 0);
		}

		/// <summary>
		/// Check if the detail does not claim to have references and it isn't in Point of Sales mode
		/// Also we can't change it if the detail already exists (in the DB)
		/// </summary>
		private bool CanEditItemKeyId()
		{
			if (_documentManager.DetailHasReferences(_detail))
			{
				return false;
			}

			if (_documentManager.UsePosMode && _detail.State != DetailStateType.New)
			{
				return false;
			}

			// A New line may change item even with serial numbers or batches attached; once it is
			// past New, either collection locks the key.
			if (_detail.State != DetailStateType.New
				&& ((_detail.ListItemSerialNumber != null && _detail.ListItemSerialNumber.Count > 0)
					|| (_detail.Batches != null && _detail.Batches.Count > 0)))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Check if the detail with component has serial numbers
		/// </summary>
		private bool CanEditQuantity()
		{
			// Serial numbers or batches on any component lock the quantity. So does a reference of
			// the item-contract kind, and so do serial numbers on a line past New; batches on the
			// line itself do not.
			if (_detail.HasComponents)
			{
				if (_detail.Components.Exists(x => ((x.ListItemSerialNumber?.Count > 0) || (x.Batches?.Count > 0))))
				{
					return false;
				}
			}

			if (_detail.DetailReferences.Exists(x => (x.RelationType == DocumentRelationType.ItemContract)))
			{
				return false;
			}

			if (_detail.State != DetailStateType.New)
			{
				if (_detail.ListItemSerialNumber?.Count > 0)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Allow to modify attributes if returning false, always allow for new items
		/// We should be able to change the attribute from detail to detail 
		/// if they are not participating in collections as for serial numbers and batches
		/// </summary>
		private bool CanEditAttributesHolder()
		{
			if (_detail.State == DetailStateType.New)
			{
				return true;
			}

			if (_detail.ListItemSerialNumber?.Count > 0 || _detail.Batches?.Count > 0)
			{
				return false;
			}

			return true;
		}

		private bool CanEditTotalDiscountPercent()
		{
			// Cashier items and payment-fee items never take a total discount.
			return (!_detail.Item.ItemType.IsCashierItem())
				   && (!_detail.Item.ItemType.IsPaymentFee());
		}

		/// <summary>
		/// `TaxOverProfit` marks second-hand items. Non-sales documents, order-sourced series,
		/// shipment costs and advances always pass. Otherwise the else-if chain reports only the
		/// first rule broken. Example: adding a second-hand item to a document with one ordinary
		/// line and no second-hand lines fails the first rule. The document checks are passed the
		/// current line's Guid.
		/// </summary>
		private FunctionResponse CheckSecondHandItemUsage(ItemBE item)
		{
			FunctionResponse response = new FunctionResponse(success: true);

			if (_documentManager.CurrentDocument.SeriesEntity?.SourceBilling == (int)SourceBilling.Order) // requisitions use products from stock
			{
				response.Success = true;
				return response;
			}

			if (!_documentManager.IsSale)
			{
				response.Success = true;
			}
			else if (item.ItemType == (int)ItemType.ShipmentCosts || item.ItemType == (int)ItemType.Advance)
			{
				response.Success = true;
			}
			else if (item.TaxOverProfit && !_documentManager.HasSecondHandItems(_detail.Guid) && _documentManager.CurrentDocument.ItemLineCount(_detail.Guid) >= 1)
			{
				response.AppendError(Language.Translate(40916) /*Não é possível misturar artigos de venda usada com outro artigos*/);
			}
			else if (!item.TaxOverProfit && _documentManager.HasSecondHandItems(_detail.Guid))
			{
				response.AppendError(Language.Translate(40917) /*Venda usada apenas é possível com artigos de venda usada*/);
			}
			else if (item.TaxOverProfit && !_documentManager.CurrentDocument.HasTaxIncludedPrices)
			{
				response.AppendError(Language.Translate(40918) /*Não pode inserir artigos de venda usada com documentos com preços tara*/);
			}
			else if (item.TaxOverProfit && GlobalVars.GlobalXConfigBE.OtherConfigurations.TaxUsedGoods <= 0)
			{
				response.AppendError(Language.Translate(40919) /*Definido sem taxa de IVA, ignorar esta tabela de IVA ???*/);
			}
			else if (item.TaxOverProfit && item.PurchasePrice == 0)
			{
				response.AppendError(Language.Translate(40920) /*Para artigos de venda usada, o preço de compra não pode ser zero, ignorar ???*/);
			}

			return response;
		}

		public decimal GetScaleWeight(ItemBE item)
		{
			decimal quantity = decimal.Zero;
			try
			{
				// A configured scale port, or the driver that needs no port, selects a live
				// reading. The item's `KerbWeight` is subtracted, the result is clamped at 0, and
				// it is rounded away from zero. Example: 1.2345 read, 0.2 kerb and 3 decimals give
				// 1.0345, then 1.035.
				if (!string.IsNullOrEmpty(IniFile.TerminalConfiguration.TradeBalancePort) || IniFile.TerminalConfiguration.TradeBalanceDriver == (int)WeighingScaleManager.ScaleDriver.MercuryAPIScale)
				{
					StringUtils.TryGetDecimal(new WeighingScaleManager().ReadWeight(IniFile.TerminalConfiguration.TradeBalanceDriver, 3), out quantity);
					quantity -= item.KerbWeight;
					if (quantity < 0)
					{
						quantity = 0;
					}

					quantity = Math.Round(quantity, GetQuantityDecimalsPlaces(), MidpointRounding.AwayFromZero);
					return quantity;
				}
				// Codigo de barras de produto definido no programa -> BalançaDeComercio = 24, Balança de salas = 0
				// TradeBalanceDriver como null sai da função com 0 na quantidade.
				if (GetQuantityManually(item, out quantity))
				{
					return quantity;
				}
			}
			catch (UnstableWeightReadingException)
			{
				// An unstable reading is handed to `FixUnstableWeight`, which supplies the result.
				return FixUnstableWeight(item, out quantity);
			}
			catch (Exception ex)
			{
				if (CanDisplayMessages)
				{
					MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(38291) /*Leitura de balança*/, ex.Message);
				}
				// Codigo de barras de produto definido no programa -> BalançaDeComercio = 24, Balança de salas = 0
				// TradeBalanceDriver como null sai da função com 0 na quantidade.
				if (GetQuantityManually(item, out quantity))
				{
					return quantity;
				}
				else
				{
					// -1 is returned only when reading threw and no manual quantity was obtained;
					// the plain fallback path returns whatever `GetQuantityManually` left in
					// `quantity`.
					quantity = -1;
				}
			}
			return quantity;
		}

		/// <summary>
		/// Quantity precision follows the document kind: sales, then purchases, with the stock
		/// setting for anything else.
		/// </summary>
		private int GetQuantityDecimalsPlaces()
		{
			if (_documentManager.IsSale)
			{
				return GlobalVars.GlobalXConfigBE.OtherConfigurations.SalesQuantityDecimalsPlaces;
			}
			else if (_documentManager.IsPurchase)
			{
				return GlobalVars.GlobalXConfigBE.OtherConfigurations.PurchaseQuantityDecimalsPlaces;
			}

			return GlobalVars.GlobalXConfigBE.OtherConfigurations.StockQuantityDecimalsPlaces;
		}
		#endregion
	}
}
