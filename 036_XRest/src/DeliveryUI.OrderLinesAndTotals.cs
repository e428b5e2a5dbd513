/*
 * Manages the order lines of the delivery dialog: lowering quantities, deleting lines with their
 * dependent lines, copying lines from the last-order and request-more grids, handing out order and
 * group numbers, and computing subtotal, line discounts and delivery tax. The methods share
 * listT2Products, which UpdateProductGrid sorts by OrderNumber and pushes into gridT2Products;
 * lines with the same GroupNumber belong together as a header with its child lines. In edit mode,
 * deleted lines stay in the list marked "P_CANCELAR", and the totals skip lines in "P_CANCELAR" or
 * "P_CANCELADO". UpdateProductGrid finishes by calling UpdateTotal, which refreshes the button
 * states and then the labels through SetTotalValue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.License;
using RalnoRa.PosDevices;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
	public partial class DeliveryUI : Dialog, IIcBoxListener, IDisposable
	{
		/// <summary>
		/// Finds the "[M]" header that shares the product's GroupNumber and returns the highest
		/// LineLevel among the global menu composition rows for that menu, comparing ids
		/// case-insensitively through ToUpper; a menu with no composition rows gives 0.
		/// </summary>
		private int GetMaxLineLevelFromMenu(DeliveryItemBE product)
		{
			var idItemMenu = listT2Products.Find(menuHeader => menuHeader.Type == "[M]" && menuHeader.GroupNumber == product.GroupNumber).ItemKeyId;
			var list = GlobalVars.GlobalListMenuComposition.FindAll(l => l.MenuId.ToUpper() == idItemMenu.ToUpper());
			if (!list.Any())
				return 0;
			return list.Max(i => i.LineLevel);
		}

		/// <summary>
		/// Adds up QuantityDecimal for the lines in the group whose trimmed description starts with
		/// currentFlavor, ignoring case, and casts the sum to int; matching lines of 0.5 and 1.0
		/// sum to 1.5, which becomes 1.
		/// </summary>
		private int GetCurrentPizzaFlavorCounter(string currentFlavor, int groupNumber = 1)
		{
			var variation = listT2Products.Where(x => x.GroupNumber == groupNumber && x.Description.Trim().StartsWith(currentFlavor, StringComparison.InvariantCultureIgnoreCase));
			return variation.Count() > 0 ? (int)variation.Sum(y => y.QuantityDecimal) : 0;
		}
		/// <summary>
		/// Lowers the selected line by exactly one unit.
		/// </summary>
		private void OnButtonDecreaseQuantityClicked(XDctrButtonWT button)
		{
			DecreaseGridQuantity(1);
		}

		/// <summary>
		/// Lowers the selected line's quantity by qnt and adjusts its child lines in the same
		/// group; a "[PP]" line is deleted instead, and a quantity that falls to zero or below
		/// deletes the line.
		/// </summary>
		private void DecreaseGridQuantity(decimal qnt)
		{
			var product = gridT2Products.GetSelectedDocument();
			if (product == null)
				return;
			// && binds tighter than ||, so "[F]" qualifies only with ItemKeyId "9018", while
			// "[P]", "[M]", "[PZ]" and "[MP]" qualify with any non-empty ItemKeyId.
			if (((product.Type.Equals("[P]") || product.Type.Equals("[F]") && product.ItemKeyId.Equals("9018")) || product.Type.Equals("[M]") || product.Type.Equals("[PZ]") || product.Type.Equals("[MP]")) && !string.IsNullOrEmpty(product.ItemKeyId))
			{
				// A menu header cannot be lowered while menuComboKeyId holds anything other than
				// "0", and a pizza header likewise while pizzaKeyId is not "0".
				if (product.Type.Equals("[M]") && menuComboKeyId != "0")
				{
					MessageDG.ShowInfo(this, Language.Translate(20307), Language.Translate(20308));
					return;
				}
				if (product.Type.Equals("[PZ]") && pizzaKeyId != "0")
				{
					MessageDG.ShowInfo(this, Language.Translate(20307), Language.Translate(20309));
					return;
				}
				// A "[MP]" line changes only while menuComboKeyId is not "0"; a required component
				// also stops once the "[MP]" quantities of its group sum to 1 or less.
				if (product.Type.Equals("[MP]"))
				{
					var menuComp = GlobalVars.GlobalListMenuComposition.Find(l => l.ItemId == product.ItemKeyId);
					var itemQnt = listT2Products.Where(x => x.Type == "[MP]" && x.GroupNumber == product.GroupNumber).Sum(x => x.QuantityDecimal);
					if (menuComboKeyId == "0" || menuComp != null && menuComp.ItemRequired && itemQnt <= 1)
						return;
				}
				// The row index is kept so the same row can be selected again after ModifyList
				// rebuilds the grid.
				var selectedRow = gridT2Products.SelectedSourceRow;
				var quantity = StringUtils.StringToDecimal(product.Quantity) - qnt;
				if (quantity <= 0)
				{
					ActionDeleteProduct(product);
				}
				else
				{
					// The quantity before the decrease, needed below to scale a menu's children in
					// proportion.
					var productQnt = product.QuantityDecimal;
					product.Quantity = quantity.ToString("0.000");
					
					// Computed at most once per call, because every flavor line receives the same
					// value.
					string calculatedQuantity = null;
					// Children are the other lines in the group; under a non-menu parent, lines
					// typed "[M]", "[MP]" or "MG" are left alone, while under a "[M]" parent every
					// child is adjusted.
					foreach (var childrenProduct in listT2Products.FindAll(menuItem => menuItem.GroupNumber == product.GroupNumber && menuItem.OrderNumber != product.OrderNumber))
					{
						if (!childrenProduct.Type.Equals("[M]") && !childrenProduct.Type.Equals("[MP]") && !childrenProduct.Type.Equals("MG") || product.Type.Equals("[M]"))
						{
							// A "[PP]" line whose description starts with "[S" gets the pizza
							// quantity split across its flavors instead of a plain subtraction.
							if (childrenProduct.Description.Trim().StartsWith("[S") && childrenProduct.Type.Equals("[PP]"))
							{
								if (calculatedQuantity == null)
									calculatedQuantity = CalculatePizzaFlavorQuantity(product);

								childrenProduct.Quantity = calculatedQuantity;
							}
							else
							{
								// Under a menu going from 2 to 1, a child at 2 becomes 2 - 2/2 =
								// 1; under other parents a child at 3 lowered by 1 becomes 2.
								if (product.Type.Equals("[M]"))
									childrenProduct.Quantity = (childrenProduct.QuantityDecimal - childrenProduct.QuantityDecimal / productQnt).ToString("0.000");
								else
									childrenProduct.Quantity = (childrenProduct.QuantityDecimal - qnt).ToString("0.000");
							}
						}
					}

					// The product is removed and added again, then the list is re-sorted by
					// OrderNumber so it keeps its order before the grid is refreshed.
					listT2Products.Remove(listT2Products.Find(menuItem => menuItem.OrderNumber == product.OrderNumber));
					listT2Products.Add(product);
					listT2Products.Sort((x, y) => x.OrderNumber.CompareTo(y.OrderNumber));
					gridT2Products.ModifyList(listT2Products);
					gridT2Products.SelectedRow = selectedRow;
				}
			    SetTotalValue();
			}

			else if (product.Type.Equals("[PP]"))
			{
				ActionDeleteProduct(product);
			}

			// Campaign rules are re-applied for the product's item whenever lines remain and its
			// key is in the global item dictionary, even if the line itself was just deleted.
			ItemBE itemBE;
			if (listT2Products.Count > 0 && GlobalVars.GlobalDictionaryItems.TryGetValue(product.ItemKeyId, out itemBE))
			{
				ApplyCampaign(product, itemBE, ref listT2Products);
				UpdateProductGrid(ref listT2Products, ref gridT2Products, product);
			}

		}

		/// <summary>
		/// Deletes the selected line; unless menuComboLevel is above 0 or the line was "[PP]", the
		/// product-entry state is then reset.
		/// </summary>
		private void OnButtonT2DeleteProductClicked(XDctrButtonWT button)
		{
			var product = gridT2Products.GetSelectedDocument();
			if (product == null)
				return;
			ActionDeleteProduct(product);
			if (menuComboLevel <= 0 && product.Type != "[PP]")
				btnT3ClearProductsClicked(null);
			ItemBE itemBE;
			if (listT2Products.Count > 0 && GlobalVars.GlobalDictionaryItems.TryGetValue(product.ItemKeyId, out itemBE))
			{
				ApplyCampaign(product, itemBE, ref listT2Products);
				UpdateProductGrid(ref listT2Products, ref gridT2Products, product);
			}
		}

		/// <summary>
		/// Builds the set of lines to delete from the product's type, then removes or cancels them;
		/// it does nothing when no grid row is selected, whatever product is passed.
		/// </summary>
		private void ActionDeleteProduct(DeliveryItemBE product)
		{
			bool isPizzaOrFractioned = false;
            var deleteProducts = new List<DeliveryItemBE>();
            if (gridT2Products.GetSelectedDocument() == null)
				return;
			// A "[P]" line, or a "[F]" with "9018", takes its whole group with it.
			if (product.Type == "[P]" || (product.Type == "[F]" && product.ItemKeyId.Equals("9018")))
			{
				deleteProducts = listT2Products.FindAll(l => l.GroupNumber == product.GroupNumber);
			}
			else if (product.Type == "[F]" || product.Type == "[M]" || product.Type == "[PZ]")
			{
				foreach (var delivery in listT2Products)
				{
					if (delivery.OrderNumber >= product.OrderNumber)
					{
						if (delivery.Type == "[O]" || delivery.Type == "[C]" || delivery.Type == "[MP]" || delivery.Type == "[PP]" || delivery.Type == "[PC]" || delivery.OrderNumber == product.OrderNumber)
						{
							deleteProducts.Add(delivery);
						}
						else
						{
							break;
						}
					}
				}
				if (product.Type == "[PZ]" || product.Type == "[M]")
				{
					isPizzaOrFractioned = true;
				}
			}
			else
			{
			    // "[PP]" and "[PC]" lines are collected only while pizzaKeyId is not "0";
			    // otherwise the filter tests product.Type and comes back empty for those two
			    // types.
			    if (pizzaKeyId != "0" && (product.Type == "[PP]" || product.Type == "[PC]"))
			    {
			        deleteProducts = listT2Products.FindAll(l => l.OrderNumber == product.OrderNumber);
			    }
			    else
			    {
			        deleteProducts = listT2Products.FindAll(l => l.OrderNumber == product.OrderNumber && product.Type != "[PP]" && product.Type != "[PC]");
			    }
			}


			if (deleteProducts.Count > 0)
			{
				foreach (var item in deleteProducts)
				{
					// In edit mode, every line whose status is not "P_ENVIAR" (the status
					// GetProductStatus gives additions in edit mode) stays in the list marked
					// "P_CANCELAR" with "[-]"; all other lines are removed.
					if (DeliveryHelper.Get().EditOrder && item.Status != "P_ENVIAR")
					{
						item.Status = "P_CANCELAR";
						item.StatusDh = "[-]";
					}
					else
					{
						listT2Products.Remove(item);
					}
				}
				// Removing one fraction changes the fraction count, so the remaining descriptions
				// and the group's "9018" price are recalculated.
				if (product.Type == "[F]" && !product.ItemKeyId.Equals("9018"))
				{
					CalculateFractioned(ref listT2Products, product.GroupNumber);
				}
				UpdateProductGrid(ref listT2Products, ref gridT2Products, product);
				if (isPizzaOrFractioned)
				{
					btnT3ClearProductsClicked(null);
				}
			}
		}

		/// <summary>
		/// Clears the product-entry state: quantity back to 1, the search text, the product and
		/// observation tables, the last group and filter, and starts an empty combo and an empty
		/// pizza.
		/// </summary>
		private void btnT3ClearProductsClicked(XDctrButtonWT button)
		{
			_globalQuantity = 1;
			lastItemAdded = null;
			entryT2ProductName.Text = "";
			FillTableProducts(0, "", false);
			FillTableObservations(null, "");
			lastProductGroup = 0;
			lastProductFilter = "";
			NewMenuCombo("");
			NewPizza("");
		}


		/// <summary>
		/// Moves to payment only after the permission check, the client and address checks, and a
		/// non-empty line list; any exception is only logged.
		/// </summary>
		private void OnButtonT2NextClicked(XDctrButtonWT button)
		{
			try
			{
				if (!currentUser.CheckActionPermission("xdpos_operations_delivery_order"))
				{
					MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(57));
					return;
				}
				if (DeliveryTabPaymentHelper.Get().ValidadeClienteAndAddress(uscPayment) && DeliveryTabClientHelper.Get().ValidateTabClient(uscClient))
				{
					if (listT2Products.Count == 0)
					{
						MessageDG.ShowInfo(this, Language.Translate(42548), Language.Translate(20274));
					}
					else
					{
						//Finalizacao do modo de edicao da montagem da pizza inteira  
						if (pizzaKeyId != "0") 
						{
							// A pizza still being assembled (pizzaKeyId not "0") is finished
							// before the tab changes.
							BtnConcluirPizza();
						}
						ChangeTab(2);
						// Subtotal adds the line discounts back onto GetTotalValue: lines
						// totalling 45 with 5 of discounts give 55, and the tax is computed on 55.
						var discounts = GetLineDiscounts();
						var subtotal = GetTotalValue() + discounts;
						var tax = GetDeliveryTaxValue(subtotal);
						var statusDelivery = DeliveryHelper.Get().CurrentDeliveryStatusBE;
						if (statusDelivery != null)
						{
							statusDelivery.SubtotalValue = subtotal;
							statusDelivery.DeliveryTaxValue = tax;
							statusDelivery.LineDiscountsValue = discounts;
						}
						DeliveryTabPaymentHelper.Get().LoadDataPaymentDetails(uscPayment, subtotal, tax, discounts);
					}
				}
			}
			catch (Exception ex)
			{
				Log.Write("[Delivery] Erro ao abrir pagamento: " + ex);
			}
		}

		/// <summary>
		/// Copies the selected rows of either the last-order grid or the request-more grid into the
		/// current order through InsertProduct, keyed as Type followed by ItemKeyId; discontinued
		/// items are warned about and skipped, and lines with ItemKeyId "9018" are not inserted.
		/// </summary>
		private void AddToGridProducts(bool isTheLast)
		{
			DeliveryItemBE deliveryItemBE;
			if (isTheLast)
			{
				foreach (var rowIndex in gridT2LastOrder.SelectedSourceRows)
				{
					deliveryItemBE = gridT2LastOrder.DocumentList[rowIndex];

					if (!IsDeliveryItemAddable(deliveryItemBE))
					{
						MessageDG.ShowExclamation(this, Language.Translate(63), $"{Language.Translate(20479)} {Language.Translate(44571)}{deliveryItemBE.ItemKeyId}");
						continue;
					}

					if (deliveryItemBE.Type == "[P]" || deliveryItemBE.Type == "[PZ]" || deliveryItemBE.Type == "[M]")
					{
						//caso o item do ultimo pedido seja pizza ou combo apagar da tela todos itens referentes as opcoes da pizza ou combo
						if (!string.IsNullOrWhiteSpace(menuComboKeyId) && menuComboKeyId != "0")
							btnT3ClearProductsClicked(null);

						if (deliveryItemBE.ItemKeyId != "9018")
						{
							InsertProduct(deliveryItemBE.Type + deliveryItemBE.ItemKeyId, 0);
						}
					}
					else if (deliveryItemBE.Type == "[MP]")
					{
						// In the last-order path, "[MP]" rows are inserted with no clearing step
						// first.
						InsertProduct(deliveryItemBE.Type + deliveryItemBE.ItemKeyId, 0);
					}
				}
				tabOrder.CurrentTab = 1;
			}
			else
			{
				foreach (var rowIndex in gridT2RequestMore.SelectedSourceRows)
				{
					deliveryItemBE = gridT2RequestMore.DocumentList[rowIndex];

					if (!IsDeliveryItemAddable(deliveryItemBE))
					{
						MessageDG.ShowExclamation(this, Language.Translate(63), $"{Language.Translate(20479)} {Language.Translate(44571)}{deliveryItemBE.ItemKeyId}");
						continue;
					}

					// Only "[P]" and "[PZ]" rows are copied from the request-more grid.
					if (deliveryItemBE.Type == "[P]" || deliveryItemBE.Type == "[PZ]")
					{
						if (deliveryItemBE.ItemKeyId != "9018")
						{
							InsertProduct(deliveryItemBE.Type + deliveryItemBE.ItemKeyId, 0);
						}
					}
				}
				tabOrder.CurrentTab = 1;
			}
		}

		/// <summary>
		/// An item is addable unless a global item with that key exists and is Discontinued, so an
		/// unknown key counts as addable; SingleOrDefault throws if several items share the key.
		/// </summary>
		private bool IsDeliveryItemAddable(DeliveryItemBE itemBE)
		{
			var item = GlobalVars.GlobalListItemBE.SingleOrDefault(item => item.KeyId.Equals(itemBE.ItemKeyId));
			return !(item is ItemBE && item.Discontinued);
		}

		/// <summary>
		/// For a "[PZ]" line of the last order, gives its index and the index of the last "[PP]" or
		/// "[PC]" line directly after it; with 3 "[PZ]", 4 "[PP]", 5 "[PC]", 6 "[P]" the result is
		/// 3, 5 and true, and a pizza with no such lines returns false.
		/// </summary>
		private bool FindLastOrderPizzaIndex(DeliveryItemBE item, out int startIndex, out int endIndex)
		{
			startIndex = -1;
			endIndex = -1;
			if (item != null && item.Type == "[PZ]")
			{
				var index = listT2LastOrder.IndexOf(item);
				if (index >= 0)
				{
					startIndex = index;
					DeliveryItemBE deliveryItemBE = null;
					for (int i = index + 1; i < listT2LastOrder.Count; i++)
					{
						deliveryItemBE = listT2LastOrder[i];
						if (deliveryItemBE.Type != "[PP]" && deliveryItemBE.Type != "[PC]")
							break;
						endIndex = i;
					}
				}
			}
			return startIndex >= 0 && endIndex >= 0;
		}

		/// <summary>
		/// "[O]" and "[C]" lines take the number right after the selected line, and the last row is
		/// selected first when nothing is selected; other types get the highest OrderNumber plus 1,
		/// or 1 on an empty list.
		/// </summary>
		private int GetProductOrder(DeliveryItemBE product)
		{
			if (product.Type == "[O]" || product.Type == "[C]")
			{
				if (gridT2Products.GetSelectedDocument() == null)
				{
					gridT2Products.SelectedRow = gridT2Products.DocumentList.Count - 1;
				}

				int OrderNumber = gridT2Products.GetSelectedDocument().OrderNumber + 1;

				return OrderNumber;
			}
			if (listT2Products.Count == 0)
			{
				return 1;
			}
			else
			{
				return listT2Products.Max(l => l.OrderNumber) + 1;
			}
		}

		/// <summary>
		/// Same rule for groups: "[O]" and "[C]" join the selected line's group, while other types
		/// open a new group, the highest GroupNumber plus 1, or 1 when the list is empty.
		/// </summary>
		private int GetProductGroup(DeliveryItemBE product)
		{
			if (product.Type == "[O]" || product.Type == "[C]")
			{
				if (gridT2Products.GetSelectedDocument() == null)
				{
					gridT2Products.SelectedRow = gridT2Products.DocumentList.Count - 1;
				}
				int GroupNumber = gridT2Products.GetSelectedDocument().GroupNumber;

				return GroupNumber;
			}
			if (listT2Products.Count == 0)
			{
				return 1;
			}
			else
			{
				return listT2Products.Max(l => l.GroupNumber) + 1;
			}
		}

		/// <summary>
		/// Status for a line being added or cancelled: "P_ENVIAR" or "P_CANCELAR" in edit mode, and
		/// always "P_NOVO" otherwise.
		/// </summary>
		private string GetProductStatus(bool toAdd)
		{
			if (DeliveryHelper.Get().EditOrder)
			{
				if (toAdd)
				{
					return "P_ENVIAR";
				}
				else
				{
					return "P_CANCELAR";
				}
			}
			else
			{
				return "P_NOVO";
			}
		}

		/// <summary>
		/// The matching grid marker: "[+]" or "[-]" in edit mode, otherwise an empty string.
		/// </summary>
		private string GetProductStatusDh(bool toAdd)
		{
			if (DeliveryHelper.Get().EditOrder)
			{
				if (toAdd)
				{
					return "[+]";
				}
				else
				{
					return "[-]";
				}
			}
			else
			{
				return "";
			}
		}

		/// <summary>
		/// Subtotal and tax are shown with two decimals, and the total uses the global currency
		/// mask.
		/// </summary>
		private void SetTotalValue()
		{
			decimal deliveryTax = 0;
			decimal deliveryTotal = 0;
			var subtotal = GetTotalValue();
			deliveryTax = GetDeliveryTaxValue(subtotal);
			deliveryTotal = subtotal + deliveryTax;
			labelT2Subtotal.Text = Language.Translate(14415) + ": " + subtotal.ToString("0.00");
			labelT2DeliveryTax.Text = Language.Translate(20063) + ": " + deliveryTax.ToString("0.00");
			labelT2Total.Text = Language.Translate(10202) + ": " + deliveryTotal.ToString(GlobalVars.GlobalCurrency.MaskCurrency(false, true));
		}

		/// <summary>
		/// Sums TotalAmount over every line not in "P_CANCELAR" or "P_CANCELADO".
		/// </summary>
		private decimal GetTotalValue()
		{
			decimal total = 0;
			foreach (var deliveryItemBE in listT2Products)
			{
				if (deliveryItemBE.Status != "P_CANCELAR" && deliveryItemBE.Status != "P_CANCELADO")
				{
					total += deliveryItemBE.TotalAmount;
				}
			}
			return total;
		}

		/// <summary>
		/// Sums TotalLineDiscountValue, skipping the same cancelled statuses as GetTotalValue.
		/// </summary>
		private decimal GetLineDiscounts()
		{
			decimal total = 0;
			foreach (var deliveryItemBE in listT2Products)
			{
				if (deliveryItemBE.Status != "P_CANCELAR" && deliveryItemBE.Status != "P_CANCELADO")
				{
					total += deliveryItemBE.TotalLineDiscountValue;
				}
			}
			return total;
		}

		/// <summary>
		/// Returns 0 when no delivery regions exist or when there is neither an address nor a
		/// status, and keeps the stored tax when the status has an ExtenderType.
		/// </summary>
		private decimal GetDeliveryTaxValue(decimal total)
		{
			DeliveryStatusBE statusBE = DeliveryHelper.Get().CurrentDeliveryStatusBE;
			EntityAddress address = DeliveryHelper.Get().CurrentAddress;

			if (GlobalVars.GlobalListDeliveryRegion.Count == 0)
				return 0;

			if (address == null && statusBE == null)
				return 0;

			if ((statusBE?.ExtenderType) != null)
			{
				return statusBE.DeliveryTaxValue;
			}

			// The status's DeliveryTaxId wins over the address region; a null status here implies
			// a non-null address because of the earlier check.
			var deliveryRegion = statusBE?.DeliveryTaxId ?? address.DeliveryRegionId;

			var region = GlobalVars.GlobalListDeliveryRegion.Find(region => region.Id == deliveryRegion);

			// When no region matches, the configured default region is used only if
			// ForceUseDeliveryRegion is set and the default id is above 0.
			if (region == null && _deliveryConfiguration is not null)
			{
				if (
					(_deliveryConfiguration.ForceUseDeliveryRegion)
					&& _deliveryConfiguration.DefaultDeliveryRegion > 0
				)
				{
					region = GlobalVars.GlobalListDeliveryRegion.Find(l => l.Id == _deliveryConfiguration.DefaultDeliveryRegion);
				}
			}

			if (region == null)
			{
				return 0;
			}

			// Type 0 is a fixed fee: a stored tax that differs from the region value is returned
			// unchanged, otherwise the region value is returned.
			if (statusBE != null && region.Type == 0 && statusBE.DeliveryTaxValue != region.Value)
			{
				return statusBE.DeliveryTaxValue;
			}

			if (region.Type == 0)
			{
				return region.Value;
			}

			// Any other type is a percentage: total * (Value/100 + 0.000001), so 100 at 10 gives
			// 10.0001; if the stored tax disagrees with that formula applied to the stored
			// subtotal, the stored tax is returned instead.
			if (statusBE != null && statusBE.SubtotalValue * (1 + region.Value * (decimal)0.01 + (decimal)0.000001) - statusBE.SubtotalValue != statusBE.DeliveryTaxValue)
			{
				return statusBE.DeliveryTaxValue;
			}

			return total * (1 + region.Value * (decimal)0.01 + (decimal)0.000001) - total;
		}


		/// <summary>
		/// Sorts the list, rebinds the grid and chooses the selected row, then refreshes buttons
		/// and totals; exceptions are logged by message only.
		/// </summary>
		private void UpdateProductGrid(ref List<DeliveryItemBE> list, ref DataGridList<DeliveryItemBE> grid, DeliveryItemBE itemBE)
		{
			try
			{
				list.Sort((X, Y) => X.OrderNumber.CompareTo(Y.OrderNumber));
				grid.ModifyList(list);
				if (itemBE != null)
				{
					if (itemBE.Type != null)
					{
						// For header types, the row of the line is selected if a line with its
						// OrderNumber is still present, otherwise the last row.
						if (itemBE.Type == "[P]" || itemBE.Type == "[F]" || itemBE.Type == "[PZ]" || itemBE.Type == "[M]" || itemBE.Type == "[MP]")
						{
							if (listT2Products.FirstOrDefault(l => l.OrderNumber == itemBE.OrderNumber) != null)
							{
								grid.SelectedRow = list.IndexOf(itemBE);
							}
							else
							{
								grid.SelectedRow = list.Count - 1;
							}
						}

						else
						{
							// For child types, the first line found in the same group is selected,
							// or the last row if the group is gone.
							var itemGroup = listT2Products.FirstOrDefault(l => l.GroupNumber == itemBE.GroupNumber && (l.Type != "[O]" || l.Type != "[C]" || l.Type != "[PP]" || l.Type != "[MP]"));
							if (itemGroup != null)
							{
								grid.SelectedRow = list.IndexOf(itemGroup);
							}
							else
							{
								grid.SelectedRow = list.Count - 1;
							}
						}
					}
				}
				else
				{
					grid.SelectedRow = list.Count - 1;
				}

				UpdateTotal();
				// Dumps the lines and the combo state to the console only while a debugger is
				// attached.
				if (System.Diagnostics.Debugger.IsAttached)
				{
					Console.WriteLine(" ");
					Console.WriteLine(" ");
					Console.WriteLine(" ");
					Console.WriteLine("====== LISTANDO PRODUTOS ======");
					Console.WriteLine(" ");
					foreach (var item in list)
					{
						Console.Write("ID: " + item.ItemKeyId + "  ");
						Console.Write("DESCRIPTION: " + item.Description + "  ");
						Console.Write("TYPE: " + item.Type + "  ");
						Console.Write("PRICE: " + item.Price + "  ");
						Console.Write("QUANTITY: " + item.Quantity + "  ");
						Console.Write("ORDER: " + item.OrderNumber + "  ");
						Console.Write("GROUP: " + item.GroupNumber + "  ");
						Console.Write("STATUS: (" + item.Status + ")");
						Console.WriteLine(" ");
					}
					Console.WriteLine(" ");
					Console.WriteLine("====== LISTANDO VARIAVEIS ======");
					Console.WriteLine(" ");
					Console.WriteLine("newMenuCombo: " + newMenuCombo);
					Console.WriteLine("menuComboKeyId: " + menuComboKeyId);
					Console.WriteLine("menuComboLevel: " + menuComboLevel);
					Console.WriteLine("lastMenuComboGroup: " + lastMenuComboGroup);
					Console.WriteLine("countItensMenuCombo: " + countItensMenuCombo);
					Console.WriteLine("menuComboFamiId: " + menuComboFamiId);
				}
			}
			catch (Exception ex)
			{
				Log.Write(ex.Message);
			}
		}

		/// <summary>
		/// Moves every line at or after the product's OrderNumber up by one, so orders 1, 2, 3 with
		/// the product at 2 become 1, 3, 4; the caller's variable is then pointed at a new list
		/// holding the same items.
		/// </summary>
		private void IncrementOrders(ref List<DeliveryItemBE> listT2Products, DeliveryItemBE product)
		{
			List<DeliveryItemBE> list = new List<DeliveryItemBE>();
			foreach (DeliveryItemBE current in listT2Products)
			{
				if (current.OrderNumber >= product.OrderNumber)
				{
					current.OrderNumber++;
				}
				list.Add(current);
			}
			listT2Products = new List<DeliveryItemBE>();
			listT2Products = list;
		}

		/// <summary>
		/// Increase and decrease stay disabled in edit mode, delete is enabled whenever any line
		/// exists, and all three are disabled on an empty list.
		/// </summary>
		private void UpdateTotal()
		{
			if (listT2Products.Count > 0)
			{
				if (DeliveryHelper.Get().EditOrder)
				{
					btnT2Increase.Sensitive = false;
					btnT2Decrease.Sensitive = false;
				}
				else
				{
					btnT2Increase.Sensitive = true;
					btnT2Decrease.Sensitive = true;
				}
				btnT2Delete.Sensitive = true;
			}
			else
			{
				btnT2Increase.Sensitive = false;
				btnT2Decrease.Sensitive = false;
				btnT2Delete.Sensitive = false;
			}
			SetTotalValue();
		}

		/// <summary>
		/// Gives every active fraction of the group the prefix "   1/N " and prices the group's
		/// "9018" line from its fractions' retail prices; it reads listT2Products and returns the
		/// rebuilt list through listItem.
		/// </summary>
		private void CalculateFractioned(ref List<DeliveryItemBE> listItem, int group)
		{
			var qntCalculo = "   1/" + listItem.FindAll(l => l.Type.Equals("[F]") && !l.ItemKeyId.Equals("9018") && l.GroupNumber == group && l.Status != "P_CANCELAR" && l.Status != "P_CANCELADO").Count.ToString() + " ";
			decimal price = 0;
			decimal factionedsValue = 0;
			int countFractioned = 0;
			List<DeliveryItemBE> updateList = new();
			foreach (var item in listT2Products)
			{
				if (item.Type.Equals("[F]") && !item.ItemKeyId.Equals("9018") && item.GroupNumber == group && item.Status != "P_CANCELAR" && item.Status != "P_CANCELADO")
				{
					// Remove(0, 6) drops the old prefix's leading spaces and "1/N", and Trim
					// removes the space after it, before the new prefix is added.
					var description = item.Description.Remove(0, 6).Trim();
					item.Description = qntCalculo + description;
					updateList.Add(item);
					var aux = GetRetailPrice(GlobalVars.GlobalListItemBE.Find(l => l.KeyId == item.ItemKeyId));
					factionedsValue += aux;
					// With fractions priced 30 and 40, PriceRules 0 gives the highest, 40, and
					// PriceRules 1 the average, 35; any other rule leaves the price at 0.
					switch (_deliveryConfiguration.PriceRules)
					{
						case 0:
							price = (price > aux) ? price : aux;
							break;
						default:
							break;
					}

					countFractioned++;
					continue;
				}
				updateList.Add(item);
			}

			switch (_deliveryConfiguration.PriceRules)
			{
				case 1:
					if (countFractioned > 0)
						price = factionedsValue / (decimal)countFractioned;
					break;
				default:
					break;
			}

			// The "9018" line is moved to the end of updateList with its new price; the order is
			// restored later when the grid sorts by OrderNumber.
			var product = updateList.Find(l => l.ItemKeyId.Equals("9018") && l.GroupNumber == group);
			updateList.Remove(product);
			product.Price = price.ToString("0.00");
			updateList.Add(product);
			listItem = new();
			listItem = updateList;
		}

		/// <summary>
		/// Prices the pizza in pizzaGroup: flavor lines (description containing "[S") combine by
		/// SellingRules, while other lines, the "[PZ]" line included, add their current price;
		/// every line's own price is then blanked and the sum goes on the pizza.
		/// </summary>
		private void CalculatePizza()
		{
			decimal sabores = 0;
			decimal preco = 0;
			if (listT2Products.Count == 0)
				return;
			var pizza = listT2Products.Find(l => l.Type.Equals("[PZ]") && l.GroupNumber == pizzaGroup);
			if (pizza == null)
				return;

			// PizzaConfig is loaded once from the provider and reused on later calls.
			if (PizzaConfig == null)
				PizzaConfig = _pizzaConfigProvider.DbSelect(pizza.ItemKeyId);

			var pizzaGroupItems = listT2Products.FindAll(l => l.GroupNumber == pizzaGroup);
			var quantityFlavor = CalculatePizzaFlavorQuantity(pizza);
			foreach (var item in pizzaGroupItems)
			{
				if (item.Description.Contains("[S"))
				{
					// Flavors of 30 and 40 give 40 under rule 1, 35 under rule 2 after the
					// division below, and 70 under any other rule.
					switch (PizzaConfig.SellingRules)
					{
						case 1:
							sabores = (sabores > item.PriceDecimal) ? sabores : item.PriceDecimal;
							break;
						default:
							sabores += item.PriceDecimal;
							break;
					}
					// Flavor lines get the split quantity, while the other lines copy the pizza's
					// quantity.
					item.Quantity = quantityFlavor;
				}
				else
				{
					preco += item.PriceDecimal;
					item.Quantity = pizza.Quantity;
				}
				item.Price = "";
			}

			int flavorCounter = pizzaGroupItems.Count(l => l.Description.Contains("[S"));
			if (PizzaConfig.SellingRules == 2 && flavorCounter > 0)
			{
				sabores /= (decimal)flavorCounter;
			}

			pizza.Price = (sabores + preco).ToString("0.00");

			UpdateProductGrid(ref listT2Products, ref gridT2Products, null);
		}

		/// <summary>
		/// Divides the pizza quantity by NumberItems from its config and formats it with three
		/// decimals, so 2 split over 4 gives "0.500"; with NumberItems 1 the quantity string is
		/// returned unchanged, and the config is read from the provider on every call.
		/// </summary>
		private string CalculatePizzaFlavorQuantity(DeliveryItemBE pizza)
		{
			var numberItems = _pizzaConfigProvider.DbSelect(pizza.ItemKeyId).NumberItems;
			return numberItems == 1 ? pizza.Quantity : ((double)pizza.QuantityDecimal / numberItems).ToString("0.000");
		}
	}
}
