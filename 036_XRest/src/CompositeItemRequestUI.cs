/*
 * Shows a dialog that lets the user fill in the components of a composite item for a sales
 * document line, then writes the chosen components and, for fixed-price composites, a summed price
 * back onto that line. The constructor builds one editable row per composite detail of the item,
 * and each row keeps a cloned detail in a shared working list that its buttons and spin button
 * update. The OK handler validates that list, turns each entry into a sales component with stock
 * data and optional attributes, and only then closes the dialog. Exit and window close set
 * different responses before destroying the dialog.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Gtk;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Business;

namespace XRest
{
	/// <summary>
	/// Modal form whose Response tells the caller whether components were accepted (Ok), refused
	/// (Cancel) or the window was just closed (NoResponse).
	/// </summary>
	public class CompositeItemRequestUI : CommonFormUI
	{
		#region Members

		/// <summary>
		/// Composite item definition: its detail rows, closed flag, needed-component count and
		/// price rules drive both the layout and the pricing.
		/// </summary>
		private ItemBE _item;
		/// <summary>
		/// Sales document line that receives the created components, the stock flow change and the
		/// retail price.
		/// </summary>
		private DocumentBodyBE _detail;
		/// <summary>
		/// Working copies of the rows, one clone per displayed line; rows are added back here when
		/// edited after validation removed them.
		/// </summary>
		private List<CompositeDetail> _compositeDetails;

		#endregion Members

		#region Constructor

		/// <summary>
		/// The dialog is fully built here, so callers only need to run it and then read Response.
		/// </summary>
		public CompositeItemRequestUI(Window parentForm, DocumentBodyBE detail, ItemBE item)
		:
		base(parentForm, 680, 400, "", Language.Translate(41035))
		{
			_item = item;
			_detail = detail;
			_compositeDetails = new List<CompositeDetail>();

			Initialize(FormType.OkCancelForm);
			MyBuild();

			DeleteEvent += OnDeleteEvent;
		}

		#endregion Constructor

		#region Methods

		/// <summary>
		/// Wraps the row container in a viewport inside a scrolled window, so a composite with many
		/// details scrolls instead of growing the dialog.
		/// </summary>
		private void MyBuild()
		{
			var vbox = new VBox();

			//---Scrolled window
			var viewport = new Viewport();
			var sw = new ScrolledWindow();
			sw.Add(viewport);
			viewport.Add(vbox);

			new Label(Language.Translate(4251)).WidthRequest = (int)ViewUtils.scale(100);
			new Label(Language.Translate(70)).WidthRequest = (int)ViewUtils.scale(250);
			new Label(Language.Translate(10302)).WidthRequest = (int)ViewUtils.scale(100);

			// Each row adds its own clone to _compositeDetails, so the list starts in the same
			// order as the item's details.
			foreach (CompositeDetail detail in _item.CompositeDetails)
			{
				vbox.PackStart(CreateLineWidget(detail), false, false, 5);
			}

			Content.Add(sw);
			ShowAll();
		}


		/// <summary>
		/// Builds one row: read-only key and description boxes, a search button, a quantity spin
		/// button limited by the detail's quantity type, and a delete button.
		/// </summary>
		HBox CreateLineWidget(CompositeDetail detail)
		{
			var lineHbox = new HBox();
			var txtKeyId = new EntryXD { IsEditable = false, WidthRequest = (int)ViewUtils.scale(100) };
			lineHbox.PackStart(txtKeyId, false, false, 2);

			var searhItem = new XDctrButtonWT(ButtonType.SmallSearch);
			var btnDel = new XDctrButtonWT(ButtonType.SmallCancel);
			lineHbox.PackStart(searhItem, false, false, 2);

			var txtDescription = new EntryXD() { WidthRequest = (int)ViewUtils.scale(250), IsEditable = false };
			lineHbox.PackStart(txtDescription, false, false, 2);

			double minimumValue;
			double maxValue;
			// The spin limits follow the quantity type; for example an Interval detail with min -2
			// and max 0 gets the range 0 to 1, and a Variable detail gets 0 up to double.MaxValue.
			switch (detail.QuantityType)
			{
				case CompositeDetailQuantityType.Fixed:
					minimumValue = maxValue = (double)detail.Quantity;
					break;
				case CompositeDetailQuantityType.Interval:
					minimumValue = ((double) (detail.MinRangedQuantity < 0 ? 0 : detail.MinRangedQuantity));
					maxValue = ((double) (detail.MaxRangedQuantity <= 0 ? 1 : detail.MaxRangedQuantity));
					break;
				default: //Variable
					minimumValue = 0;
					maxValue = double.MaxValue;
					break;
			}

			var spQuantity = new SpinButton(minimumValue, maxValue, 1) { WidthRequest = (int)ViewUtils.scale(100), IsFloating = true, Digits = (uint)GlobalVars.GlobalXConfigBE.OtherConfigurations.SalesQuantityDecimalsPlaces  };
			spQuantity.SetIncrements(1, 10);
			lineHbox.PackStart(spQuantity, false, false, 2);

			lineHbox.PackStart(btnDel, false, false, 2);

			// The row works on a clone, so edits never touch the item's own CompositeDetails; the
			// clone starts at the lowest allowed quantity.
			var temp = (CompositeDetail) detail.Clone();
			temp.Quantity = (decimal) minimumValue;

			// A fixed component that exists in the global item dictionary is preset, and its
			// search button is disabled because the component cannot be swapped.
			if (temp.DetailType == CompositeDetailType.Fixed)
			{
				if (GlobalVars.GlobalDictionaryItems.ContainsKey(temp.ComponentKeyId))
				{
					temp.DetailItemKey = temp.ComponentKeyId;
					searhItem.Sensitive = false;
				}
			}

			// For fixed quantities the stored amount is divided by the needed-component count, for
			// example 6 with three needed components becomes 2.
			if (_item.CompositeNeededComponents != 1 && temp.QuantityType == CompositeDetailQuantityType.Fixed)
			{
				temp.Quantity = temp.Quantity / _item.CompositeNeededComponents;
			}

			// The row object is found again by reference each time; a row that validation dropped
			// from the list is added back when it is edited.
			spQuantity.ValueChanged += (sender, e) => {
										int index = _compositeDetails.IndexOf(temp);
										if (index < 0) { _compositeDetails.Add(temp); index = _compositeDetails.Count - 1; }
										_compositeDetails[index].Quantity = (decimal) spQuantity.Value;
			};

			// Only variable details can be searched; their ComponentKeyId is read as an item group
			// id, and a key that is not an integer makes the button do nothing.
			if (temp.DetailType == CompositeDetailType.Variable)
			{
				searhItem.Clicked += a =>
				{
					int id;
					if (int.TryParse(temp.ComponentKeyId, out id))
					{
						ItemBE item = SearchItem(id);
						if (item != null)
						{
						    int index = _compositeDetails.IndexOf(temp);
						    temp.DetailItemKey = item.KeyId;
							if (index < 0) _compositeDetails.Add(temp);
							else _compositeDetails[index] = temp;
							txtKeyId.Text = temp.DetailItemKey;
							txtDescription.Text = temp.Description;
							spQuantity.Value = (double) temp.Quantity;
						}
					}
				};
			}

			// Deleting is refused while the working list holds one entry or fewer, so at least one
			// component always remains; the row widget is also removed from its container.
			btnDel.Clicked += a =>
			{
				if (_compositeDetails.Count > 1)
				{
                    _compositeDetails.Remove(temp);
				    var parent = lineHbox.Parent as VBox;
				    if (parent != null)
				    {
				        parent.Remove(lineHbox);
				    }									
				}
				else
				{
					 MessageDG.ShowExclamation(this, "", Language.Translate(46794));
				}
			};

			// Closed composites keep every component, so deleting is disabled for them.
			if (_item.ClosedComposite) btnDel.Sensitive = false;

			// The clone joins the list before the boxes and spin button are filled below, so a
			// ValueChanged raised by that setup finds it instead of appending a second copy.
			_compositeDetails.Add(temp);
            

			txtKeyId.Text = temp.DetailItemKey;
			txtDescription.Text = temp.Description;
			spQuantity.Value = (double)temp.Quantity;

            return lineHbox;
		}

        /// <summary>
        /// Offers only non-discontinued items of the given group; returns null when nothing is
        /// chosen, which the caller checks.
        /// </summary>
        private ItemBE SearchItem(int itemGroup)
        {
            List<ItemBE> searchableItems = GlobalVars.GlobalListItemBE.Where(x => x.GroupId == itemGroup && x.Discontinued == false).ToList();
            var qsSearch = new QuickListSearchUI<ItemBE>(this, searchableItems, QuickSearchTypes.Items, 800, 600);
            return qsSearch.GetSelectedItem();
        }
        
		/// <summary>
		/// Returns the first error message found, or an empty string when all rows pass; for open
		/// composites, new rows with no item key or no positive quantity are dropped first instead
		/// of being reported.
		/// </summary>
		public string Validate()
		{
			if (!_item.ClosedComposite) 
			{
				// Rows that are not new stay in the list even when empty, so they still fail the
				// checks below.
				_compositeDetails.RemoveAll(x => (String.IsNullOrWhiteSpace(x.DetailItemKey) || x.Quantity <= 0) && x.IsNew);
			}

			string error = String.Empty;
			if (_compositeDetails.Exists(x => x.Quantity <= 0)) 
			{
					error = Language.Translate(39746);
			} 
			else if (_compositeDetails.Exists(x => x.QuantityType == CompositeDetailQuantityType.Interval && (x.Quantity < x.MinRangedQuantity || x.Quantity > x.MaxRangedQuantity))) 
			{
					error = Language.Translate(39747);
			}
			else if(_compositeDetails.Exists(x => (x.DetailItemKey == null || x.DetailItemKey == String.Empty))) 
			{
					error = Language.Translate(39748);
			}

			return error;
		}

        /// <summary>
        /// Same pruning and checks as Validate, except that any Interval or Variable row is an
        /// error because its quantity still has to be chosen, and rows with attributes must carry a
        /// complete attributes key.
        /// </summary>
        public string DialogShowInitialValidate()
		{
			if (!_item.ClosedComposite) 
			{
				_compositeDetails.RemoveAll(x => (String.IsNullOrWhiteSpace(x.DetailItemKey) || x.Quantity <= 0) && x.IsNew);
			}

			string error = String.Empty;
			if (_compositeDetails.Exists(x => x.Quantity <= 0)) 
			{
				error = Language.Translate(39746);
			} 
			else if (_compositeDetails.Exists(x => x.QuantityType == CompositeDetailQuantityType.Interval || x.QuantityType == CompositeDetailQuantityType.Variable)) 
			{
				error = Language.Translate(42510);
			}
			else if (_compositeDetails.Exists(x => (x.DetailItemKey == null || x.DetailItemKey == String.Empty))) 
			{
				error = Language.Translate(39748);
			}
            else if (_compositeDetails.Exists(x => x.HasAttributes() && (string.IsNullOrEmpty(x.AttributesKey) || x.AttributesKey.Contains("0"))))
            {
				error = Language.Translate(39749);
			}
			return error;
		}

		/// <summary>
		/// Runs only when validation passes; otherwise the error is shown and the dialog stays
		/// open.
		/// </summary>
		public override void FormButtonOK_Clicked(XDctrButtonWT button)
		{
			string error = Validate();

			if (String.IsNullOrEmpty(error))
			{
				decimal price = 0;
				// Remembers how many components the line already had, so a cancelled attribute
				// choice can remove just the ones added by this click.
				int initialComponentCount = _detail.Components == null ? 0 : _detail.Components.Count;
			    int priceLineToUse = -1;
                bool calculateCompositePriceWithAttributes = false;
				foreach (CompositeDetail selected in _compositeDetails)
				{
					// If the sale line has attributes, attribute price lines are used for each
					// component that has an attributes key.
					calculateCompositePriceWithAttributes = _detail.AttributesInfo != null && !String.IsNullOrWhiteSpace(selected.AttributesKey);
					
					var component = new SalesDocumentDetailComponent
					{
						ParentGuid = _detail.Guid,
						Guid = Guid.NewGuid(),
						Item = selected.Item,
						Quantity = selected.Quantity,
						ComponentUnits = selected.Quantity,
						VolumeCount = selected.Quantity,
						OriginWarehouse = _detail.OriginWarehouse,
						DestinationWarehouse = _detail.DestinationWarehouse
					};

					if (!String.IsNullOrWhiteSpace(selected.AttributesKey))
					{
						List<ItemAttributeElement> elements = ItemAttributeElement.FromKey(selected.AttributesKey);
						component.AttributesInfo = new ItemDocAttributeInfo { Attributes = elements };
                        bool useNetPrice = false;
                        // Net prices are used when the current customer has a region that differs
                        // from the configured region.
                        if (GlobalVars.GlobalCustomer != null && GlobalVars.GlobalCustomer.RegionId > 0 && GlobalVars.GlobalCustomer.RegionId != GlobalVars.GlobalXConfigBE.RegionId)
                        {
                            useNetPrice = true;
                        }

						// The attribute dialog runs for each component that has an attributes key.
						// Cancelling it aborts the whole OK action, and the components already
						// added to _detail in this run are removed again.
						var attributesSelectUI = new AttributesSelectUI(this, component.Item) {UseNetPrice = useNetPrice};
					    if (attributesSelectUI.Run() == (int) ResponseType.Accept)
						{
							GlobalVars.SetGlobalPrice(attributesSelectUI.Price);
							component.AttributesInfo = attributesSelectUI.ItemDocAttributeInfo;
							component.AttributesInfo.PriceLines = component.Item.AttributeInfo.AttributePriceInfo.GetPriceLines(component.AttributesInfo.Attributes);
						}
						else
						{
							MessageDG.ShowExclamation(this, "", Language.Translate(40896));
							// Returning here skips Destroy, so the dialog stays open and the user
							// can press OK again.
							if (_detail.Components != null) _detail.Components.RemoveRange(initialComponentCount, _detail.Components.Count - initialComponentCount);
							return;
						}
					}
					
					component.Batches = new List<ItemBatch>();
					component.ListItemSerialNumber = new List<ItemSerialNumber>();
					component.StockBehavior = (StockBehaviour) _detail.StockBehavior;

					// Items without stock control switch the whole line to no stock flow, not just
					// this component.
					if (component.Item.StockControl) UpdateDetailStock(component);
					else _detail.StockFlow = (int)StockFlow.NoStockFlow;

                    // Only fixed-price composites add to the price total; otherwise price stays 0
                    // and the line's retail price is left as it was.
                    if (_item.CompositePriceType == CompositePriceType.FixedPrice)
                    {
						// A CompositeDetailsPriceType other than UsePrice is itself the price line
						// number; UsePrice falls back to the customer or active price table.
						if (_item.CompositeDetailsPriceType != CompositeDetailsPriceType.UsePrice)
						{
						    priceLineToUse = (int) _item.CompositeDetailsPriceType;
						}
						else
						{
						    priceLineToUse = GetPriceLine(_detail);
						}

						var manager = new PriceTableManager();
						CommonStructures.PriceAndDiscounts priceAndDiscounts = manager.GetPriceAndDiscounts(priceLineToUse, component.ItemKeyId);

                        if (_item.TaxInclude)
                        {
							// With attributes on both the sale line and the component, and a price
							// line from 1 to 5, the attribute price line with that number is used
							// instead of the table price.
							if (calculateCompositePriceWithAttributes && priceLineToUse >= (int)PriceTableType.Price1 && priceLineToUse <= (int)PriceTableType.Price5)
							{
								switch (priceLineToUse)
								{
									case (int)PriceTableType.Price5:
										price += (component.AttributesInfo.PriceLines.Line5.TaxIncludedPrice * component.Quantity);
										break;
									case (int)PriceTableType.Price4:
										price += (component.AttributesInfo.PriceLines.Line4.TaxIncludedPrice * component.Quantity);
										break;
									case (int)PriceTableType.Price3:
										price += (component.AttributesInfo.PriceLines.Line3.TaxIncludedPrice * component.Quantity);
										break;
									case (int)PriceTableType.Price2:
										price += (component.AttributesInfo.PriceLines.Line2.TaxIncludedPrice * component.Quantity);
										break;
									default:
										price += (component.AttributesInfo.PriceLines.Line1.TaxIncludedPrice * component.Quantity);
										break;
								}
							}
							else
							{

								// The table price less its total discount percentage is rounded to
								// the currency's decimal places, then multiplied by quantity; for
								// example 9.99 with 12.5% becomes 8.74125, rounded to 8.74, and
								// two units add 17.48.
								decimal rawComponentPrice = Math.Round(priceAndDiscounts.Prices.TaxIncludedPrice - priceAndDiscounts.Prices.TaxIncludedPrice * (priceAndDiscounts.Discounts.TotalPercentage / 100), _detail.OriginalCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);
								price += (rawComponentPrice * component.Quantity);
							}
                        }
                        else
                        {
							if (calculateCompositePriceWithAttributes && priceLineToUse >= (int)PriceTableType.Price1 && priceLineToUse <= (int)PriceTableType.Price5)
							{
								switch (priceLineToUse)
								{
									case (int)PriceTableType.Price5:
										price += (component.AttributesInfo.PriceLines.Line5.NetPrice * component.Quantity);
										break;
									case (int)PriceTableType.Price4:
										price += (component.AttributesInfo.PriceLines.Line4.NetPrice * component.Quantity);
										break;
									case (int)PriceTableType.Price3:
										price += (component.AttributesInfo.PriceLines.Line3.NetPrice * component.Quantity);
										break;
									case (int)PriceTableType.Price2:
										price += (component.AttributesInfo.PriceLines.Line2.NetPrice * component.Quantity);
										break;
									default:
										price += (component.AttributesInfo.PriceLines.Line1.NetPrice * component.Quantity);
										break;
								}
							}
							else
							{

								// The net branch rounds to the currency's item decimal places
								// instead of its plain decimal places.
								decimal rawComponentPrice = Math.Round(priceAndDiscounts.Prices.NetPrice - priceAndDiscounts.Prices.NetPrice * (priceAndDiscounts.Discounts.TotalPercentage / 100), _detail.OriginalCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero);
								price += (rawComponentPrice * component.Quantity);
							}
                        }
                    }

					if (_detail.Components == null)
					{
						_detail.Components = new List<SalesDocumentDetailComponent>();
					}
					
					_detail.Components.Add(component);
				}

				// SetPrice refuses only negative values, so a positive total is always stored and
				// the response is Ok.
				if (price > 0 && !SetPrice(price))
				{
					Response = MessageDG.MessageResponse.Cancel;
				}
				else
				{
					Response = MessageDG.MessageResponse.Ok;
				}

				Destroy();
			}
			else
			{
				MessageDG.ShowError(this, "", error);
			}
		}

		/// <summary>
		/// Returns false without changing the line only for negative prices; zero is accepted.
		/// </summary>
		public bool SetPrice(decimal price)
		{
			if (price < 0)
			{
				return false;
			}
			_detail.RetailPrice = price;
			return true;
		}

		private int GetPriceLine(RalnoRa.Entities.DocumentBodyBE detail)
		{
			RalnoRa.Business.PriceTableManager manager = new RalnoRa.Business.PriceTableManager();
			int priceLine = 0;

			var item = RalnoRa.Utils.GlobalVars.GlobalDictionaryItems[detail.ItemKeyId];
			if (RalnoRa.Utils.GlobalVars.GlobalDictionaryEntities.ContainsKey(detail.EntityKeyId))
			{
				priceLine = RalnoRa.Utils.GlobalVars.GlobalDictionaryEntities[detail.EntityKeyId].PriceLine;
			}

			if (priceLine <= 0)
			{
				priceLine = manager.GetActivePriceTableId(detail.ItemKeyId);
			}

			if (priceLine <= 0)
			{
				priceLine = 1;
			}

			return priceLine;
		}

		/// <summary>
		/// Fills the component's stock: a logistic exit reads the origin warehouse stock at the tax
		/// point date, while any other flow loads all warehouse rows and picks the one whose unique
		/// key matches item, attributes and origin warehouse.
		/// </summary>
		private void UpdateDetailStock(SalesDocumentDetailComponent detail)
		{
			var stockManager = new RalnoRa.Data.ItemStockProvider();
			List<ItemAttributeElement> itemAttributes = null;

			// Only attributes that affect stock are used, ordered by attribute id, so the unique
			// keys compare the same way.
			if (detail.Item != null && detail.Item.AttributeInfo != null && detail.AttributesInfo != null)
			{
				itemAttributes = ItemAttributeElement.KeysOrderByAttributeId(detail.AttributesInfo.GetElements(detail.Item.AttributeInfo.GetStockAttributes()));
			}

			if (detail.StockFlow == StockFlow.LogisticExit)
			{
				detail.CurrentStock = stockManager.Get(detail.ItemKeyId, detail.OriginWarehouse, detail.TaxPointDate, itemAttributes, detail.ParentGuid);
			}
			else
			{
				detail.StockData = GetCompleteStock(detail.ItemKeyId, itemAttributes);

				ItemStock stock = new ItemStock
				{
					ItemKeyId = detail.ItemKeyId,
					Attributes = itemAttributes,
					WarehouseId = detail.OriginWarehouse,
				};

				string key = stock.GetUniqueKey(true);

				detail.CurrentStock = detail.StockData.FirstOrDefault(x => x.GetUniqueKey(true).Equals(key, StringComparison.InvariantCultureIgnoreCase));

				// When no stored row matches, an empty stock entry for that item, attributes and
				// warehouse is used, so CurrentStock is never null on this path.
				if (detail.CurrentStock == null)
				{
					detail.CurrentStock = stock;
				}
			}
		}

		/// <summary>
		/// Puts a summary row first that sums the quantities of every warehouse and keeps the
		/// latest exit and the latest entrance with that entrance's cost price; any exception
		/// yields an empty list.
		/// </summary>
		private List<ItemStock> GetCompleteStock(string itemKeyId, List<ItemAttributeElement> itemAttributes)
		{
			try
			{
				List<ItemStock> stockData = new RalnoRa.Data.ItemStockProvider().GetAll(itemKeyId, itemAttributes);

				var general = new ItemStock
				{
					WarehouseDescription = Language.Translate(32354),
				};

				foreach (ItemStock stock in stockData)
				{
					general.AvailableQuantity += stock.AvailableQuantity;
					general.CustomerOrderQuantity += stock.CustomerOrderQuantity;
					general.CustomerConsignmentQuantity += stock.CustomerConsignmentQuantity;
					general.SupplierOrderQuantity += stock.SupplierOrderQuantity;
					if (stock.LastEntrance > general.LastEntrance)
					{
						general.LastEntrance = stock.LastEntrance;
						general.LastCostPrice = stock.LastCostPrice;
					}

					if (stock.LastExit > general.LastExit) general.LastExit = stock.LastExit;
				}

				stockData.Insert(0, general);
				return stockData;
			}
			catch
			{
				return new List<ItemStock>();
			}
		}

		/// <summary>
		/// Pressing Exit counts as a refusal, unlike closing the window, which reports NoResponse.
		/// </summary>
		public override void FormButtonExit_Clicked(XDctrButtonWT button)
		{
			Response = MessageDG.MessageResponse.Cancel;
			Destroy();
		}

		protected void OnDeleteEvent(object o, DeleteEventArgs args)
		{
			Response = MessageDG.MessageResponse.NoResponse;
			Destroy();
		}
		#endregion Methods
	}
}
