/*
 * Adds one sold item, identified by its PLU, as a line on the current board's document, or hands
 * it to the complement, menu or pizza flow instead. The item is checked first: the board lock, the
 * board and employee, free tables, then the cached item's type and availability. Taxes, attributes
 * and the price line are resolved next, then the price, which global values, dialogs or menu
 * prices can replace. Quantity, automatic offers and card-series consumption limits come after
 * that. The line is then built, priced and added through the document controller, the grid and
 * customer displays are refreshed, and card-system sending or complement selection may follow.
 * Much of the state is read from and written to GlobalVars and mainWindow, so earlier UI actions
 * shape the sale and the closing resets prepare the next one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Framework;
using RalnoRa.Business;
using RalnoRa.Entities;
using static RalnoRa.Entities.CommonStructures;
using Gtk;
using RalnoRa.Data;

namespace XRest
{
	public partial class ItemsSelectionWT : BinContainer
	{
		/// <summary>
		/// Item Method for normal sales
		/// </summary>
		/// <param name="boardNumber">Board Number</param>
		/// <param name="employeeNumber">Employee Number</param>
		/// <param name="plu">Item Code</param>
		public void ITEM_N(int boardNumber, int employeeNumber, string plu, Window window, string itemDescription, MenuCompositionBE itemMenuBE, bool ignoreRequiresQuantity, bool ignoreCardSystem, string attributeKey, DbUniversal dbContext = null)
		{
			// Check if Plu is valid otherwise exit!
			if (string.IsNullOrWhiteSpace(plu))
			{
				// An empty or whitespace PLU ends the call here, before a database context is
				// created or any global is changed.
				MessageDispatcher.ViewMessage(
					ViewMessageImage.Warning,
					Language.Translate(40121),
					Language.Translate(40867));

				return;
			}

			// All three flags start true and only the bar, price and quantity steps clear them.
			// They are checked together just before the line is built, so a bad value still lets
			// the dialogs, offers and limit checks in between run first.
			bool priceIsValid = true;
			bool quantityIsValid = true;
			bool barIsValid = true;
			// Set from ItemBE.Reserved further down. Reserved items skip the global-price and
			// asking-price branches.
			bool itemIsReserved = false;

			// Without a caller-supplied context, a clone of the current database is used. Every
			// provider created below shares this context, and it is passed on to MENU, PIZZA and
			// ENVIA.
			if (dbContext == null)
			{
				dbContext = Db.CurrentDatabase.Clone();
			}

			// Auto-close handling runs on every call, including calls that are later rejected.
			AutoCloseSessionManager.AutoCloseSession(dbContext, GlobalVars.GlobalXConfigBE, Function.DeleteKitchenMessages);

			// Written before any validation. Inserting a series entry price clears it again, and
			// it decides both whether the card-system send runs and whether a new board request is
			// raised at the end.
			GlobalVars.GlobalCardSystemIgnore = ignoreCardSystem;

			// Any item press restarts the auto-send timer, even one that ends up rejected.
			MainWindow.ResetAutoSendTimer();
			var complementProvider = new ItemComplementProvider(dbContext);
			var priceManager = new PriceTableManager(dbContext);
			// Filled inside the try from the board number and reused later for the zone discount,
			// the minimum-consumption lookup and the service tax.
			var saleZoneAreaObjectBe = (SaleZoneAreaObjectBE)null;

			// In the restaurant program only, a locked card registered under this board number
			// (looked up by its string form) blocks the sale and shows the lock's description.
			if (SolroMex.XDProgram == RalnoRa.License.XDProg.XDRestaurant)
			{
				LockedCardsBE lockedcard = Function.VerifyCardIsLocked(boardNumber.ToString(), dbContext);
				if (lockedcard != null)
				{
					MessageDG.ShowInfo(GetInstance().mainWindow, "",
						Language.Translate(12258) + " " + boardNumber.ToString() + ") \nObs: " + lockedcard.Description);
					return;
				}
			}

			saleZoneAreaObjectBe = null;

			try
			{
				// A false result ends the call with no message from this method.
				if (!ValidateBoardEmployeeRedirect(boardNumber, employeeNumber, plu))
				{
					return;
				}

				var saleZoneAreaObjectProvider = new SaleZoneAreaObjectProvider(dbContext);
				// The zone object may be null. A board flagged as a free table cannot receive
				// products.
				saleZoneAreaObjectBe = saleZoneAreaObjectProvider.Get(boardNumber);

				if (saleZoneAreaObjectBe != null && saleZoneAreaObjectBe.FreeTable)
				{
					MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName,
						Language.Translate(14072/*could not add product because this is a free table*/));
					return;
				}


				// Holds the reason from the last rule that rejected the item. If it stays empty,
				// the generic "could not add" text is shown.
				string rejectMessage = "";
				ItemBE itemBeInMemory = new ItemBE();

				try
				{
					// When no cached item has this KeyId, the null result makes the next member
					// access throw, and the inner catch turns that into the generic rejection. Two
					// cached items sharing the KeyId make SingleOrDefault throw, with the same
					// outcome.
					itemBeInMemory = GlobalVars.GlobalListItemBE.SingleOrDefault(o => o.KeyId == plu);

					// The table arrow is cleared unless a start request is pending or the terminal
					// keeps arrow orders. Outside delivery, a menu base or pizza base started
					// without a menu entry also keeps it: for example, a BaseForMenu item with
					// itemMenuBE null is not cleared.
					if (!mainWindow.GetStartRequest() && !IniFile.TerminalConfiguration.TerminalMisc.KeepTableArrowOrders)
					{
						if (!((itemBeInMemory.ItemType == (int)ItemType.BaseForMenu) && itemMenuBE == null && !GlobalVars.GlobalIsDelivery))
						{
							if (!((itemBeInMemory.ItemType == Convert.ToInt32(ItemType.BasePizza) || itemBeInMemory.ItemType == Convert.ToInt32(ItemType.BaseForPizza)) && itemMenuBE == null && !GlobalVars.GlobalIsDelivery))
							{
								ClearTableArrow();
							}
						}
					}

					// Offer-type items need AddNoPrice permission for the selling employee.
					// Discount permission is checked separately for the window's current employee,
					// who can differ from employeeNumber.
					if (itemBeInMemory.ItemType == (int)ItemType.Offer)
					{
						if (!UserActionManager.ValidatePermissionForDiscountProducts(employeeNumber, PermissionDiscountProducts.AddNoPrice))
						{
							MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(46790/*No permission to insert this item*/));
							return;
						}

						if (GlobalVars.GlobalItemOffer)
						{
							// reset offer variable
							GlobalVars.GlobalItemOffer = false;
						}

						// Without Discount permission, the total-price global is zeroed and the
						// price-change dialog further down is suppressed.
						if (!UserActionManager.ValidatePermissionForDiscountProducts(mainWindow.GetCurrentEmployeeNumber(), PermissionDiscountProducts.Discount))
						{
							// price set to zero
							GlobalVars.GlobalItemTotalPrice = 0;
							GlobalVars.GlobalUpdatePrice = false;
						}
					}
					else if (itemBeInMemory.ItemType.IsPaymentFee())
					{
						// A payment fee clears any pending offer flag, so the offer branch below
						// cannot give the fee away.
						if (GlobalVars.GlobalItemOffer)
						{
							GlobalVars.GlobalItemOffer = false;
						}
					}

					// Each rejection below sets the item to null. A later member access on the
					// null item then throws into the catch, which keeps rejectMessage, so the
					// specific reason is still the one shown.
					if (itemBeInMemory.Discontinued)
					{
						rejectMessage = Language.Translate(20479);// Produto Descontinuado!
						itemBeInMemory = null;
					}
					else if (itemBeInMemory.ItemType == (int)ItemType.ComplementOnly)
					{
						rejectMessage = Language.Translate(40740); // "Não é possível vender este produto diretamente no POS. Este produto pode ser colocado como complemento de um produto base.",
						itemBeInMemory = null;
					}

					// The document type comes from the document that would be applied to this
					// board and employee. A sales invoice selects one unavailability message, and
					// every other type selects the other.
					int documentType = (int)documentController.GetDocumentTypeObjectToApply(boardNumber, employeeNumber).DocumentType;
					if (itemBeInMemory.IsUnavailableTo((EDocumentType)documentType))
					{
						rejectMessage =
							documentType == ((int)EDocumentType.SalesInvoice) ?
							Language.Translate(40609) :
							Language.Translate(40610);
						itemBeInMemory = null;
					}


					// Particular items and preparation-level items cannot be sold through this
					// path.
					if (itemBeInMemory.ItemType == (int)ItemType.ParticularItem)
					{
						rejectMessage = Language.Translate(20478);
						itemBeInMemory = null;
					}

					if (itemBeInMemory.ItemType == (int)ItemType.PreparationLevel)
					{
						rejectMessage = Language.Translate(45600);
						itemBeInMemory = null;
					}

					// Campaign items need the campaign license module and an identified customer.
					// A customer whose KeyId is "0" counts as unidentified.
					if (itemBeInMemory.ItemType == (int)ItemType.Campaign)
					{
						if (!SolroMex.IsModuleActive(RalnoRa.License.LicenseModules.IDTECH))
						{
							rejectMessage = Language.Translate(40038);
							itemBeInMemory = null;
						}
						else if (GlobalVars.GlobalCustomer == null || GlobalVars.GlobalCustomer.KeyId == "0")
						{
							rejectMessage = Language.Translate(40012) + ". " + Language.Translate(14143);// Campanha precisa que o cliente seja identificado. Pesquise o cliente antes de continuar.
							itemBeInMemory = null;
						}
					}

					// Outside delivery, an item with complements opens a FamilyItemUI that lists
					// the item followed by its complements, and inLoop remembers the item. A later
					// call for the same item finds inLoop equal to it, so it clears inLoop and
					// goes on to the normal sale.
					if (itemBeInMemory.ShowComplements && itemBeInMemory.ItemType != Convert.ToInt32(ItemType.Complements) && !GlobalVars.GlobalIsDelivery)
					{
						List<ItemBE> complBeList = new List<ItemBE>();
						List<ItemBE> Itens = new List<ItemBE>();
						complBeList.AddRange(complementProvider.GetAllComplements(itemBeInMemory, false, ComplementType.Both, true));
						Itens.Add(itemBeInMemory);

						if (complBeList != null && complBeList.Count > 0 && inLoop != itemBeInMemory)
						{
							Itens.AddRange(complBeList);
							inLoop = itemBeInMemory;
							FamilyItemUI familyItemUI = new FamilyItemUI(this, Itens, window, mainWindow, 0, true, true, false, "", 1d, null);
							// The body returns on its first pass, so this runs one Gtk iteration
							// and exits. The sale is left to the complement window.
							while (familyItemUI != null)
							{
								Gtk.Application.RunIteration();
								return;
							}
						}
						else
							inLoop = null;
					}
					else
						inLoop = null;
				}
				catch (Exception)
				{
					// Any failure while reading or checking the item, including the deliberate
					// null accesses after a rejection, ends up as a null item.
					itemBeInMemory = null;
				}

				if (itemBeInMemory == null)
				{
					if (string.IsNullOrEmpty(rejectMessage))
					{
						MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName,
						Language.Translate(2005/*could not add the selected item*/));
					}
					else
					{
						MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, rejectMessage);
					}
					return;
				}

				// Taxes are resolved for the item's Tax1 code in this order: the customer's region
				// when it is above zero, then the board zone's alternative tax (primary only, no
				// secondary tax), then the configured region.
				var taxCodeProvider = new TaxCodeProvider(dbContext);

				XConfigTaxesBE primaryTax;
				XConfigTaxesBE secondaryTax;

				try
				{
					if (GlobalVars.GlobalCustomer != null && GlobalVars.GlobalCustomer.RegionId > 0)
					{
						primaryTax = taxCodeProvider.GetPrimaryTax(itemBeInMemory.Tax1, GlobalVars.GlobalCustomer.RegionId);
						secondaryTax = taxCodeProvider.GetSecondaryTax(itemBeInMemory.Tax1, GlobalVars.GlobalCustomer.RegionId);
					}
					else
					{
						var alternativeTax = BoardZoneBO.GetInstance().GetItemAlternativeTax(boardNumber, itemBeInMemory);

						if (alternativeTax != null)
						{
							primaryTax = alternativeTax;
							secondaryTax = null;
						}
						else
						{
							primaryTax = taxCodeProvider.GetPrimaryTax(itemBeInMemory.Tax1, GlobalVars.GlobalXConfigBE.RegionId);
							secondaryTax = taxCodeProvider.GetSecondaryTax(itemBeInMemory.Tax1, GlobalVars.GlobalXConfigBE.RegionId);
						}
					}
				}
				catch (Exception ex)
				{
					// A tax lookup failure shows the exception text and abandons the sale.
					MessageDG.ShowExclamation(null, Constant.ApplicationName,
					ex.Message);
					return;
				}

				itemIsReserved = ItemBE.Reserved.ReservedItems.Contains(plu);

				// Verificar campos fiscais
				if (GlobalVars.GlobalIsBrazil)
				{
					// This fiscal check only warns. The sale continues even when the item's fiscal
					// data is incomplete.
					if (!RalnoRa.Business.Brazil.ItemFiscalBrazilValidator.ItemMeetsMinimumFiscalRequirements(plu))
					{
						MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, "Dados fiscais do produto " + plu + " não estão preenchidos corretamente. Por favor verifique o cadastro.");
					}
				}

				ItemDocAttributeInfo attributeInfo = null;

				// Attribute handling applies only when the attributes module is licensed and the
				// item defines attributes. A caller-supplied attributeKey is parsed first, and the
				// selection dialog opens only if that yields nothing.
				if (SolroMex.IsModuleActive(RalnoRa.License.LicenseModules.ATRIBUTOS_PRODUTOS) && itemBeInMemory.AttributeInfo != null &&
						itemBeInMemory.AttributeInfo.Attributes != null && itemBeInMemory.AttributeInfo.Attributes.Count > 0)
				{
					if (!string.IsNullOrEmpty(attributeKey))
					{
						List<ItemAttributeElement> attributes = ItemAttributeElement.FromKey(attributeKey);

						if (attributes != null && attributes.Count > 0)
						{
							//carregar informação de preço dos atributos.
							attributeInfo = new ItemDocAttributeInfo();
							attributeInfo.Attributes = attributes;

							// Only the elements of price-bearing attributes are used to pick the
							// price lines.
							var cumulativeElements = attributeInfo.GetElements(itemBeInMemory.AttributeInfo.GetPriceAttributes());

							attributeInfo.PriceLines = itemBeInMemory.AttributeInfo.AttributePriceInfo.GetPriceLines(cumulativeElements);
						}
					}

					if (attributeInfo == null)
					{
						bool useNetPrice = false;

						// A customer from another region makes the dialog show net prices,
						// matching the net-price-plus-regional-tax rule used below.
						if (GlobalVars.GlobalCustomer != null && GlobalVars.GlobalCustomer.RegionId > 0 && GlobalVars.GlobalCustomer.RegionId != GlobalVars.GlobalXConfigBE.RegionId)
						{
							useNetPrice = true;
						}

						var attributesUI = new AttributesSelectUI(mainWindow, itemBeInMemory);
						attributesUI.UseNetPrice = useNetPrice;

						// Accepting stores the dialog price as the global price, which the price
						// branches below read. Cancelling abandons the whole sale.
						if (attributesUI.Run() == (int)ResponseType.Accept)
						{
							GlobalVars.SetGlobalPrice(attributesUI.Price);

							attributeInfo = attributesUI.ItemDocAttributeInfo;
							attributeInfo.PriceLines = itemBeInMemory.AttributeInfo.AttributePriceInfo.GetPriceLines(attributeInfo.Attributes);
						}
						else
						{
							//Cancelar inserção do artigo se o utilizador cancelar a deição dos atributos
							return;
						}
					}
				}

				// To get price and discount percentage
				var tableManager = new TableManager(dbContext);

				// The series discount comes from the zone object when one was found, and otherwise
				// from the board number.
				var serieForCurrentTable = (SeriesDiscountBE)null;
				if (saleZoneAreaObjectBe != null)
				{
					serieForCurrentTable = tableManager.GetSeriesDiscountForTable(saleZoneAreaObjectBe);
				}
				else
				{
					serieForCurrentTable = tableManager.GetSeriesDiscountForTable(boardNumber);
				}

				// Inserção da entrada no consumo
				if (serieForCurrentTable != null && itemBeInMemory.KeyId != "9016")
				{
					Function.InsertEntryPriceForConsumption(boardNumber, employeeNumber, serieForCurrentTable, false, dbContext);
					GlobalVars.GlobalCardSystemIgnore = false;
				}

				// In the restaurant program, outside delivery, the bar number is requested. A bar
				// of 0 marks the sale invalid, but that only takes effect at the combined validity
				// check.
				if (IniFile.TerminalConfiguration.RequestBarNumber && !GlobalVars.GlobalIsDelivery
					&& SolroMex.XDProgram == RalnoRa.License.XDProg.XDRestaurant)
				{
					BAR_REQUESTED(mainWindow);
					if (mainWindow.GetBar() == 0)
						barIsValid = false;
				}

				// For item "9016" on a series table, the price line is the series' own Price.
				// Otherwise the controller chooses it from the customer, board, series, bar and
				// item.
				int priceLine = 1;

				if (serieForCurrentTable != null && itemBeInMemory.KeyId == "9016")
				{
					// Price Line must be read from the series table
					priceLine = serieForCurrentTable.Price;
				}
				else
				{
					priceLine = documentController.GetActivePriceLineId(GlobalVars.GlobalCustomer, boardNumber, serieForCurrentTable, mainWindow.GetBar(), itemBeInMemory, dbContext);
				}

				// Price and discount
				PriceAndDiscounts priceAndDiscounts;
				// Attribute prices come from the attribute price lines, with the price line raised
				// to at least 1 (0 becomes 1). Without attributes, price and discounts come from
				// the price table for that line.
				if (attributeInfo != null)
				{
					if (priceLine <= 0)
						priceLine = 1;

					priceAndDiscounts = new PriceAndDiscounts();
					priceAndDiscounts.Prices = attributeInfo.GetPrice(priceLine);
				}
				else
				{
					priceAndDiscounts = priceManager.GetPriceAndDiscounts(priceLine, itemBeInMemory.KeyId);
				}

				// Menu bases outside delivery go to MENU with the same context, and the price and
				// taxes computed above are not used. A required quantity that is not supplied
				// stops the sale here.
				if (itemBeInMemory.ItemType == Convert.ToInt32(ItemType.BaseForMenu) && itemMenuBE == null && !GlobalVars.GlobalIsDelivery)
				{
					if (itemBeInMemory.RequiresQuantity && !ItemRequiresQuantity(0))
					{
						//does nothing
						return;
					}

					//goes to the Menu called from the action menubutton
					MENU(boardNumber, employeeNumber, itemBeInMemory.KeyId, dbContext);
					return;
				}

				// Pizza bases not started from a menu, outside delivery, go to PIZZA the same way.
				if (itemBeInMemory.ItemType == Convert.ToInt32(ItemType.BasePizza) || itemBeInMemory.ItemType == Convert.ToInt32(ItemType.BaseForPizza))
				{
					if (itemMenuBE == null && !GlobalVars.GlobalIsDelivery)
					{
						PIZZA(boardNumber, employeeNumber, itemBeInMemory, dbContext);
						return;
					}
				}

				// Net Price
				decimal price = 0;
				// A customer from a region other than the configured one gets the net price plus
				// that region's taxes. For example, net 10.00 with primary 23 and no secondary
				// gives tax 2.30, rounded to the currency's decimals, and a price of 12.30.
				// Everyone else gets the tax-included price.
				if (GlobalVars.GlobalCustomer != null && GlobalVars.GlobalCustomer.RegionId > 0 && GlobalVars.GlobalCustomer.RegionId != GlobalVars.GlobalXConfigBE.RegionId)
				{
					price = priceAndDiscounts.Prices.NetPrice;

					decimal taxPercentag;
					taxPercentag = 0;

					decimal itemTax = 0;
					itemTax = 0;

					if (primaryTax != null)
					{
						taxPercentag += primaryTax.Tax;
					}

					if (secondaryTax != null)
					{
						taxPercentag += secondaryTax.Tax;
					}



					// If the combined tax is non-zero, the regional tax is added to the net price.
					// Otherwise the net price is used as it is.
					if (taxPercentag != 0)
					{
						itemTax = Math.Round(
						   price * (taxPercentag / 100)
						   , GlobalVars.GlobalCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);
						price += itemTax;
					}
					else
					{
						price = priceAndDiscounts.Prices.NetPrice;
					}
				}
				else
				{
					price = priceAndDiscounts.Prices.TaxIncludedPrice;
				}

				// this value is in base currency, we need it in current currency!
				price = Math.Round(GlobalVars.GlobalActualCurrency.FromBaseCurrencyToTarget(price), 6);

				// offerPercentage is a string, and later checks compare it with exactly "0" to
				// mean no offer.
				OfferMethod offerMethod = OfferMethod.None;
				// Get the offer percent already defined
				string offerPercentage = "0";
				bool priceOverridenByUser = false;

				// The price-change dialog writes the global price. A zero price that was not
				// explicitly overridden marks the sale invalid. The flag is reset so the next item
				// does not ask again.
				if (GlobalVars.GlobalUpdatePrice)
				{
					/* CHANGE DESCRIPTION AND/OR PRICE */

					ALTERPRECO_WINDOW(mainWindow, itemBeInMemory, boardNumber);

					bool hasOverridenPrice;
					price = GlobalVars.GetGlobalPrice(out hasOverridenPrice);

					if (price == Decimal.Zero && !hasOverridenPrice)
					{
						priceIsValid = false;
					}

					// Reset the insert price flag for PriceOverride
					GlobalVars.GlobalUpdatePrice = false;
				}
				else if (((GlobalVars.GetGlobalPrice(out priceOverridenByUser) != Decimal.Zero
					   && GlobalVars.GlobalCustomer != null && !(GlobalVars.GlobalCustomer.PriceLine > 0))
					  || priceOverridenByUser) && (itemBeInMemory.ItemType != (int)ItemType.Complements && itemBeInMemory.ItemType != (int)ItemType.BaseForComplement) && !itemIsReserved)
				{
					/* USE GLOBAL VARIABLE WITH THE PRICE AND APPLY TAX */
					decimal itemTax = primaryTax.Tax;

					if (secondaryTax != null)
					{
						itemTax += secondaryTax.Tax;
					}

					bool forcePriceIncome;
					if (IniFile.TerminalConfiguration.PriceIncome)
					{
						// With PriceIncome set, the entered price is treated as net and the taxes
						// are added: for example, 10 with taxes 23 + 0 gives 12.30.
						price = GlobalVars.GetGlobalPrice(out forcePriceIncome) * ((itemTax / 100) + 1);
					}
					else
					{
						// use global variable value as price
						price = GlobalVars.GetGlobalPrice(out forcePriceIncome);
					}
				}
				else if (GlobalVars.GlobalItemOffer)
				{
					/* OFFER ON THE ITEM */
					offerPercentage = "100";
					GlobalVars.GlobalItemOffer = false;
					offerMethod = OfferMethod.Regalo;
				}
				else if (price == Decimal.Zero && itemBeInMemory.ItemType != (int)ItemType.Complements
					&& itemBeInMemory.ItemType != (int)ItemType.BaseForComplement && !itemIsReserved
					&& itemMenuBE == null && itemBeInMemory.AskingPrice && !GlobalVars.GlobalIsDelivery
					|| (price == Decimal.Zero && itemBeInMemory.AskingPrice && itemBeInMemory.ItemType == (int)ItemType.BaseForOrder
					&& itemBeInMemory.CompositeType == RalnoRa.Utils.CompositeType.ItemList && itemBeInMemory.CompositePriceType == RalnoRa.Utils.CompositePriceType.ItemSum))
				{
					/* CHANGE DESCRIPTION AND/OR PRICE */
					KeyboardDG keyboard = new KeyboardDG(Language.Translate(71), "0", window, DialogFlags.Modal);
					if (keyboard.Run() == (int)ResponseType.Accept)
					{
						decimal itemTax = primaryTax.Tax;

						if (secondaryTax != null)
						{
							itemTax += secondaryTax.Tax;
						}
						if (IniFile.TerminalConfiguration.PriceIncome)
						{
							// The same PriceIncome rule applies as for the global price: the taxes
							// are added to the keypad value.
							price = (decimal)keyboard.Value * ((itemTax / 100) + 1);
						}
						else
						{
							// use global variable value as price
							price = (decimal)keyboard.Value;
						}
					}
					else
					{
						return;
					}
				}
				else if (itemBeInMemory.ItemType == Convert.ToInt32(ItemType.Complements))
				{
					price = 0;
				}
				else if (itemBeInMemory.ItemType == Convert.ToInt32(ItemType.BaseForComplement))
				{
					price = 0;
				}

				// A SortLevel of 1 means a top-level line. Menu items take the menu's ItemOrder as
				// their level, and, unless they are the menu base, the menu's own item price
				// converted to the active currency. An applied offer keeps the price computed
				// above.
				int lineNum = 1;
				if (itemMenuBE != null && offerMethod == OfferMethod.None)
				{
					if (itemBeInMemory.ItemType != (int)ItemType.BaseForMenu)
					{
						price = Math.Round(GlobalVars.GlobalActualCurrency.FromBaseCurrencyToTarget(itemMenuBE.ItemPrice), 6);
					}
					lineNum = itemMenuBE.ItemOrder;
				}

				// Scale items read their weight through BALANCA with the item's tare and price,
				// unless the caller passed ignoreRequiresQuantity with a positive global quantity.
				// Menu bases skip quantity entirely and stay valid.
				if (itemBeInMemory.ItemType != Convert.ToInt32(ItemType.BaseForMenu) && itemBeInMemory.QuantityFromBalance)
				{
					if (ignoreRequiresQuantity && GlobalVars.GlobalQuantity > 0) {
						quantityIsValid = true;
					} else {
						quantityIsValid = BALANCA(itemBeInMemory.KerbWeight, price);
					}
				}
				else if (itemBeInMemory.ItemType != Convert.ToInt32(ItemType.BaseForMenu))
				{
					if (itemBeInMemory.RequiresQuantity)
					{
						if (ignoreRequiresQuantity && GlobalVars.GlobalQuantity > 0)
						{
							quantityIsValid = true;
						}
						else
						{
							quantityIsValid = ItemRequiresQuantity(0);
						}
					}
					else
					{
						quantityIsValid = true;
					}
				}

				/*
				 * In this stage we know all we need to have to generate a DocumentBody
				 */

				var str = "";
				// int.MinValue means no type override, and the item's own type is stored.
				int BypassItemType = int.MinValue;
				if (string.IsNullOrEmpty(itemDescription))
					str = itemBeInMemory.Description;
				else
					str = itemDescription;

				// Menu children with a negative ItemOrder take the menu's description. A
				// description containing "1/" keeps the item's own type.
				if ((itemMenuBE != null) && (Convert.ToInt32(itemMenuBE.ItemOrder) < 0))
				{
					str = itemMenuBE.ItemDescription;

					ItemBE baseItem = GlobalVars.GlobalListItemBE.Find(i => i.KeyId == itemMenuBE.ItemId);
					if (baseItem != null)
					{
						if (baseItem.ItemType == (int)ItemType.BaseForPizza && !str.Contains("1/"))
						{
							// Keep the type as 6 to indicate that this is a child in the Menu group and so ignore calculations inside cash receipt
							BypassItemType = (int)ItemType.BasePizza;
						}
					}
				}

				// The zone object is looked up again only when the first lookup returned null.
				if (saleZoneAreaObjectBe == null)
				{
					saleZoneAreaObjectBe = saleZoneAreaObjectProvider.Get(boardNumber);
				}
				// A zone discount is applied once. It moves into the global discount percentage,
				// and the zone is saved with 0, so it is not read from the zone again. For
				// example, a zone discount of 10 sets the global to 10 and stores 0.
				if (saleZoneAreaObjectBe != null && saleZoneAreaObjectBe.Discount > 0)
				{
					GlobalVars.GlobalDiscountPercentage = saleZoneAreaObjectBe.Discount;
					saleZoneAreaObjectBe.Discount = 0;
					DataOperationsManager.Save<SaleZoneAreaObjectBE, int>(saleZoneAreaObjectProvider, saleZoneAreaObjectBe, false);
				}

				decimal lineQuantity = 0;
				// The line quantity is read from the window's quantity buffer before the digit
				// buffer is cleared.
				lineQuantity = StringUtils.StringToDecimal(mainWindow.GetQuantity());
				ClearBufferDigit();

				// When salesman lines are enabled, the entered number replaces employeeNumber for
				// the line's creator and closer. An unparsable entry leaves 0, which is checked
				// like any other number. An unknown user abandons the sale, and cancelling keeps
				// the original employee.
				if (GlobalVars.SalesManLine)
				{
					KeyboardDG salesManKeyboard = new KeyboardDG(Language.Translate(10325), "0", mainWindow, DialogFlags.DestroyWithParent);
					if (salesManKeyboard.Run() == (int)ResponseType.Accept)
					{
						int.TryParse(salesManKeyboard.Value.ToString(), out employeeNumber);
						if (!Function.UserExistes(employeeNumber))
						{
							MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(2056));
							return;
						}
					}
				}

				// Automatic offers
				decimal offerPrice = 0.00M;
				decimal offerQuantity = 0.00M;
				// Gift cards and offer reasons never get automatic offers. An offer price of 0 or
				// less gives 100%. Otherwise the percentage is (1 - offerPrice / price) × 100:
				// price 4 with offer price 3 gives 25. Offered units are taken off this line and
				// get a line of their own.
				if (GlobalVars.GlobalListOfferBE != null && itemBeInMemory.ItemType != (int)ItemType.GiftCard && itemBeInMemory.ItemType != (int)ItemType.OfferReason && GlobalVars.GlobalListOfferBE.Count > 0)
				{
					if (GlobalVars.GlobalListOfferBE.Any(x => x.Active) && documentController.ValidateOffer(itemBeInMemory, price, out offerPrice, lineQuantity, out offerQuantity))
					{
						offerMethod = OfferMethod.OfferSystem;
						if (offerPrice <= 0)
						{
							offerPercentage = "100";
						}
						else
						{
							offerPercentage = Math.Round((1 - offerPrice / price) * 100, 6, MidpointRounding.AwayFromZero).ToString();
						}

						if (offerQuantity > 0.00M)
						{
							lineQuantity -= offerQuantity;
						}
					}
				}

				// Card series consumption limits
				if (SolroMex.XDProgram == RalnoRa.License.XDProg.XDRestaurant)
				{
					SeriesDiscountBE tableSeries = tableManager.GetSeriesDiscountForTable(boardNumber);
					if (tableSeries != null)
					{
						decimal consumptionTotal = documentController.NewList
							.Where(o => o.ItemKeyId != "9017" && (GlobalVars.GlobalDictionaryItems.ContainsKey(o.ItemKeyId)
								&& !GlobalVars.GlobalDictionaryItems[o.ItemKeyId].IsInformativeEcoTax()
								&& !GlobalVars.GlobalDictionaryItems[o.ItemKeyId].IsUndeductableEcoTax()))
							.Sum(o => o.Total + o.ChildrenMenu.Sum(m => m.Total));

						decimal customerDiscount = GlobalVars.GlobalCustomer == null ? 0 : GlobalVars.GlobalCustomer.Discount;
						// The estimate uses the window quantity, not lineQuantity, and subtracts
						// the offer and customer discounts. For example, price 5, quantity 2,
						// offer "0" and customer discount 10 give 10 - 0 - 1 = 9.
						decimal lineTotal = price * StringUtils.StringToDecimal(mainWindow.GetQuantity());
						lineTotal -= price * StringUtils.StringToDecimal(mainWindow.GetQuantity()) * (StringUtils.StringToDecimal(offerPercentage) / 100);
						lineTotal -= price * StringUtils.StringToDecimal(mainWindow.GetQuantity()) * (customerDiscount / 100);

						// Consumption series compare against the new-lines total, and other series
						// types against the document's virtual total. Service tax on the new line
						// is added when it is being calculated, using the forced percentage unless
						// that is -1.
						decimal expectedTotal = tableSeries.SerieType == SeriesDiscountType.Consumption ? consumptionTotal : documentController.VirtualTotal;
						expectedTotal += lineTotal;

						if (GlobalVars.GlobalCalculateServiceTax && lineTotal != 0)
						{
							expectedTotal += GlobalVars.ForcedServiceTax != -1 ? GlobalVars.ForcedServiceTax / 100 * lineTotal : GlobalVars.GlobalServiceTax / 100 * lineTotal;
						}

						// Advances are the original "9017" lines plus the non-fiscal advance. When
						// they exceed the series maximum, they become the limit.
						decimal advancesTotal = documentController.OriginalList
							.Where(o => o.ItemKeyId == "9017")
							.Sum(o => o.Total + o.ChildrenMenu.Sum(m => m.Total));
						advancesTotal += documentController.TotalNonFiscalAdvance;

						decimal maxConsumption = tableSeries.MaxConsumption;
						if (advancesTotal > tableSeries.MaxConsumption)
						{
							maxConsumption = advancesTotal;
						}

						// With prepaid cards, a balance below the expected total blocks the sale.
						// The error goes to the charge dialog when it is the initial page or is
						// visible, and to the main window otherwise.
						if (tableSeries.PrepaidCards && new CheckingAccountCardsBO(dbContext).GetBalance(boardNumber) < expectedTotal)
						{
							if (GlobalVars.GlobalInitialPageNumber == (int)Pages.FamixChargePage || famiXDG != null && famiXDG.Visible)
							{
								MessageDG.ShowError(famiXDG, Constant.ApplicationName, Language.Translate(14140));
							}
							else
							{
								MessageDG.ShowError(mainWindow, Constant.ApplicationName, Language.Translate(14140));
							}
							mainWindow.SetStartRequest(true);
							return;
						}

						// The limit is skipped while DisableCardSeriesLimit or the pre-consumption
						// flag is set. In card-system mode the document is cleared and the board
						// reset. Otherwise only a new board request is raised.
						if (maxConsumption < expectedTotal && !DisableCardSeriesLimit && !MainWindow.PCONSUMO_FLAG)
						{
							if (GlobalVars.GlobalInitialPageNumber == (int)Pages.FamixChargePage || famiXDG != null && famiXDG.Visible)
							{
								MessageDG.ShowError(famiXDG, Constant.ApplicationName, Language.Translate(12281));
								mainWindow.SetBoardNumber(0, false, true, dbContext);
							}
							else
							{
								MessageDG.ShowError(mainWindow, Constant.ApplicationName, Language.Translate(12281));
							}

							if (IniFile.TerminalConfiguration.CardSystem)
							{
								documentController.Clear();
								mainWindow.SetBoardNumber(0, false, true, dbContext);
							}
							else
							{
								mainWindow.SetStartRequest(true);
							}
							return;
						}

						// The bypass flag covers just one item: it is cleared after any check that
						// passes.
						DisableCardSeriesLimit = false;
					}
				}

				// This is where invalid bar, price or quantity finally stops the sale. The zone
				// discount, the salesman dialog and the offer calculation have already happened by
				// now.
				if (!(priceIsValid && quantityIsValid && barIsValid))
				{
					if (!GlobalVars.GlobalPriceRangeFixed)
					{
						GlobalVars.GlobalPriceRange = 0;
					}
					return;
				}

				var documentBodyBO = new DocumentBodyBO(dbContext);

				// Offered units go on a line of their own
				if (offerMethod != OfferMethod.None && offerQuantity > 0.00M)
				{
					var offerBody = new DocumentBodyBE();
					offerBody.SaleZoneAreaObjectId = boardNumber;
					offerBody.IdShop = IniFile.TerminalConfiguration.IdShop;
					offerBody.OriginWarehouse = IniFile.TerminalConfiguration.DefaultWarehouseId;
					offerBody.SerieId = 1;

					if (GlobalVars.GlobalCustomerLineDiscount && offerPercentage == "0" && itemBeInMemory.ItemType != (int)ItemType.GiftCard && itemBeInMemory.ItemType != (int)ItemType.OfferReason)
					{
						offerBody.Discount = (GlobalVars.GlobalCustomer == null ? "0" : GlobalVars.GlobalCustomer.Discount.ToString());
					}
					else
					{
						offerBody.Discount = offerPercentage;
					}

					offerBody.CreationUserId = employeeNumber;
					offerBody.CloseUserId = employeeNumber;
					offerBody.SortNumber = 1;
					offerBody.SortLevel = lineNum;
					offerBody.EntityKeyId = "1";
					offerBody.ItemKeyId = itemBeInMemory.KeyId;
					offerBody.ItemGroupId = itemBeInMemory.GroupId;
					offerBody.ItemDescription = str;
					offerBody.ItemType = ((BypassItemType == int.MinValue) ? itemBeInMemory.ItemType : BypassItemType);
					offerBody.Quantity = offerQuantity;
					offerBody.RetailPrice = price;
					offerBody.TaxId = primaryTax.Id;
					offerBody.TaxValue = primaryTax.Tax;

					if (secondaryTax != null)
					{
						offerBody.SecondTaxId = secondaryTax.Id;
						offerBody.SecondTaxValue = secondaryTax.Tax;
					}
					else
					{
						offerBody.SecondTaxId = 0;
						offerBody.SecondTaxValue = 0;
					}

					offerBody.PaymentType = 1;
					offerBody.Deleted = false;
					offerBody.Terminal = IniFile.Terminal;
					offerBody.NumDocCX = IniFile.TerminalConfiguration.NumDocCX;
					offerBody.Bar = mainWindow.GetBar();
					offerBody.IsOffer = offerMethod;
					offerBody.CurrencyId = GlobalVars.GlobalActualCurrency.Id;
					offerBody.CurrencyRate = GlobalVars.GlobalActualCurrency.EuroConvertionRate;
					offerBody.ServiceTaxUserId = Function.GetServiceTaxUserId(dataGridListView.DocumentList, itemBeInMemory, employeeNumber, dbContext);
					offerBody.DiscountValue = GlobalVars.GlobalDiscountPercentage;

					documentBodyBO.CalculateBody(offerBody, true);

					documentController.CurrentUserId = employeeNumber;
					documentController.AddDocumentBody(offerBody, itemBeInMemory, null, documentBodyBO);
					documentController.CurrentUserId = 0;

					dataGridListView.ModifyList(documentController.GetList());
					MoveTableHeaders();

					offerPercentage = "0";
					offerMethod = OfferMethod.None;
				}

				// With a total-price global, the quantity is total / price rounded to 6 places:
				// 7.50 at 2.50 gives 3. A negative line value throws, and the outer catch reports
				// it.
				if (price * (GlobalVars.GlobalItemTotalPrice == 0 ? lineQuantity : Math.Round(GlobalVars.GlobalItemTotalPrice / price, 6, MidpointRounding.AwayFromZero)) < 0)
				{
					throw new Exception(Language.Translate(6027));
				}

				var documentBody = new DocumentBodyBE();
				documentBody.SaleZoneAreaObjectId = boardNumber;
				documentBody.IdShop = IniFile.TerminalConfiguration.IdShop;
				documentBody.OriginWarehouse = IniFile.TerminalConfiguration.DefaultWarehouseId;
				documentBody.SerieId = 1;
				documentBody.CreationUserId = employeeNumber;
				documentBody.CloseUserId = employeeNumber;
				documentBody.SortNumber = 1;
				documentBody.SortLevel = lineNum;
				documentBody.EntityKeyId = "1";
				documentBody.ItemKeyId = itemBeInMemory.KeyId;
				documentBody.ItemGroupId = itemBeInMemory.GroupId;
				documentBody.ItemDescription = str;
				documentBody.ItemType = ((BypassItemType == int.MinValue) ? itemBeInMemory.ItemType : BypassItemType);
				// Uses the same quantity rule as the negative-value guard just above.
				documentBody.Quantity = (GlobalVars.GlobalItemTotalPrice == 0 ? lineQuantity : Math.Round(GlobalVars.GlobalItemTotalPrice / price, 6, MidpointRounding.AwayFromZero));
				documentBody.RetailPrice = price;

				// Price calculated on the menu where the offer was applied.  Convert current currency price into base to store
				if (itemMenuBE != null && offerMethod == OfferMethod.None)
				{
					documentBody.OriginalRetailPrice = itemMenuBE.OriginalRetailPrice;
				}

				// Digital coupons are stored with a negated price, so they reduce the total.
				if (itemBeInMemory.ItemType == (int)ItemType.DigitalCoupon)
				{
					documentBody.RetailPrice = -1 * price;
				}

				documentBody.TaxId = primaryTax.Id;
				documentBody.TaxValue = primaryTax.Tax;

				if (secondaryTax != null)
				{
					documentBody.SecondTaxId = secondaryTax.Id;
					documentBody.SecondTaxValue = secondaryTax.Tax;
				}
				else
				{
					documentBody.SecondTaxId = 0;
					documentBody.SecondTaxValue = 0;
				}

				documentBody.PaymentType = 1;
				documentBody.Deleted = false;
				documentBody.Terminal = IniFile.Terminal;
				documentBody.NumDocCX = IniFile.TerminalConfiguration.NumDocCX;
				documentBody.Bar = mainWindow.GetBar();
				documentBody.IsOffer = offerMethod;
				documentBody.CurrencyId = GlobalVars.GlobalActualCurrency.Id;
				documentBody.CurrencyRate = GlobalVars.GlobalActualCurrency.EuroConvertionRate;
				documentBody.ServiceTaxUserId = Function.GetServiceTaxUserId(dataGridListView.DocumentList, itemBeInMemory, employeeNumber, dbContext);
				documentBody.DiscountValue = GlobalVars.GlobalDiscountPercentage;


				// Discount precedence: offer reasons get "0"; with customer line discount and no
				// offer, the customer discount (not for gift cards); otherwise any offer
				// percentage. Without an offer, the block below can still replace the value.
				if (itemBeInMemory.ItemType == (int)ItemType.OfferReason)
				{
					// in Reason for offers the Discount is not to be attributed since we already have a reserved field
					// to store the Reason for Offering.  However In the cash receipt it will be necessary to ensure
					// that this value is taken into consideration when calculating the Taxes
					documentBody.Discount = "0";
				}
				else if (GlobalVars.GlobalCustomerLineDiscount && offerPercentage == "0" && itemBeInMemory.ItemType != (int)ItemType.GiftCard)
				{
					documentBody.Discount = (GlobalVars.GlobalCustomer == null ? "0" : GlobalVars.GlobalCustomer.Discount.ToString());
				}
				else if (offerPercentage != "0")
				{
					documentBody.Discount = offerPercentage;
				}

				if (offerPercentage == "0")
				{
					// Menu children below level 1 inherit the discount of their menu base at the
					// same SortLevel in the new lines, or "0" if none is found. Other lines take
					// the price table's discount when it is positive, replacing a customer
					// discount set above.
					if (itemMenuBE != null && documentBody.SortLevel > 1 && itemBeInMemory.ItemType != (int)ItemType.BaseForMenu)
					{
						documentBody.Discount = documentController.NewList.Find(o => o.SortLevel == documentBody.SortLevel && o.ItemType == (int)ItemType.BaseForMenu)?.Discount;

						if (documentBody.Discount == null) { documentBody.Discount = "0"; }
					}
					else if (priceAndDiscounts.Discounts.TotalPercentage > 0)
					{
						documentBody.Discount = priceAndDiscounts.Discounts.TotalPercentage.ToString();
					}
				}

				//calculate taxes, serviceTax and final price
				documentBodyBO.CalculateBody(documentBody, true);


				// When the last of more than 9 rows is selected, the grid scrolls to the bottom
				// before the new row appears.
				if (dataGridListView.SelectedRow > -1 && dataGridListView.SelectedRow == dataGridListView.RowsCount - 1 && dataGridListView.RowsCount > 9)
				{
					dataGridListView.TreeView.Vadjustment.Value = dataGridListView.TreeView.Vadjustment.Upper;
				}

				documentBody.AttributesInfo = attributeInfo;

				// With online stock, the quantity already on the board for this item and
				// attributes is added to this line before checking. A failed check abandons the
				// sale before the line is added.
				if (GlobalVars.GlobalXConfigBE.OnlineStock)
				{
					var quantityInTable = documentController.GetBoardQuantityOfItemByKeyId(boardNumber, itemBeInMemory, documentBody.AttributesInfo);

					if (!VerifyStock(mainWindow, itemBeInMemory, documentBody, (quantityInTable + documentBody.Quantity), false, dbContext))
					{
						return;
					}
				}

				#region PromocaoXpto

				PromoItemBE xpto = null;
				// Campaigns are looked up and previewed only for top-level lines, before the add.
				// They are applied after the add using the global quantity, not the line quantity.
				if (documentBody.SortLevel == 1)
				{
					CampaignManager campaignManager = new CampaignManager(dbContext, DocumentControllerBO.GetInstance());
					xpto = campaignManager.GetActiveCampaignForItem(itemBeInMemory.KeyId);

					if (xpto != null)
					{
						campaignManager.PreviewCampaignInBody(xpto, itemBeInMemory, documentBody, GlobalVars.GlobalBoardNumber);
					}
				}

				#endregion

				documentController.CurrentUserId = employeeNumber;

				// Complements added outside a menu, or from a menu entry whose ItemId starts with
				// "_", attach to a parent line. That parent is the last new line in a menu (kept
				// as it is in delivery) or the selected grid row otherwise. When the window is a
				// FamilyItemUI with a saved parent and AssignToMenu is set, that parent is used
				// instead.
				if (documentBody.ItemType == Convert.ToInt32(ItemType.Complements) ||
					documentBody.ItemType == Convert.ToInt32(ItemType.BaseForComplement))
				{
					if (itemMenuBE == null || itemMenuBE != null && itemMenuBE.ItemId.StartsWith("_")) //just to know whether it's outside a menu
					{
						if (itemMenuBE != null)
						{
							documentController.LastGroupedBody = GlobalVars.GlobalIsDelivery ? documentController.LastGroupedBody : documentController.NewList.Last();
						}
						else
						{
							// for completement BP->C and so on
							// we need to associate the line to the last grouped Item.
							// we do it not only for 'C' but also non-standalone 'BP'
							documentController.LastGroupedBody = dataGridListView.GetSelectedDocument();
						}
						DocumentBodyBE parentBody = (window as FamilyItemUI)?.DocumentBody as DocumentBodyBE;

						if (parentBody != null
							&& parentBody.SortKey > 0)
						{
							if (IniFile.TerminalConfiguration.TerminalMisc.AssignToMenu)
							{
								documentController.AddComplement(documentBodyBO, parentBody, itemBeInMemory, (documentBody.Quantity), true);
							}
							else
							{
								documentController.AddComplement(documentBodyBO, documentController.LastGroupedBody, itemBeInMemory, (documentBody.Quantity), true);
							}
						}
						else
						{
							documentController.AddComplement(documentBodyBO, documentController.LastGroupedBody, itemBeInMemory, (documentBody.Quantity), true);
						}
					}
					else
					{
						// Complements inside a real menu are added as ordinary lines under the
						// selected row.
						documentController.AddDocumentBody(documentBody, itemBeInMemory,
							dataGridListView.GetSelectedDocument(), documentBodyBO);
					}
				}
				else
				{
					documentController.AddDocumentBody(documentBody, itemBeInMemory,
						dataGridListView.GetSelectedDocument(), documentBodyBO);
				}

				#region PromocaoXpto

				if (documentBody.SortLevel == 1)
				{
					CampaignManager campaignManager = new CampaignManager(dbContext, DocumentControllerBO.GetInstance());

					if (xpto != null)
					{
						decimal quantity;
						quantity = (decimal)GlobalVars.GlobalQuantity;
						campaignManager.ApplyCampaign(xpto, itemBeInMemory, quantity, GlobalVars.GlobalBoardNumber);
					}

					campaignManager.ApplyAdvancedLineDiscounts(LR_Business.InvoiceGeneration.InvoicingHelper.DiscountManager, documentBody, GlobalVars.GlobalBoardNumber);
				}

				#endregion

				// After the refresh, the selection moves to the parent group when it is still
				// listed. Complements scroll the grid to the bottom and menu bases are expanded.
				// Otherwise the last row is selected.
				dataGridListView.ModifyList(documentController.GetList());

				if (documentController.LastGroupedBody != null &&
					dataGridListView.DocumentList.IndexOf(documentController.LastGroupedBody) >= 0)
				{
					dataGridListView.SelectedRow = dataGridListView.DocumentList.IndexOf(documentController.LastGroupedBody);
					if (documentBody.ItemType == Convert.ToInt32(ItemType.Complements) ||
						documentBody.ItemType == Convert.ToInt32(ItemType.BaseForComplement))
					{
						dataGridListView.TreeView.Vadjustment.Value = dataGridListView.TreeView.Vadjustment.Upper;
					}
					else if (documentController.LastGroupedBody.ItemType == (int)ItemType.BaseForMenu)
					{
						//expand the row always then there's a menu
						dataGridListView.Expand();
					}
				}
				else if (dataGridListView.RowsCount > 0)
				{
					dataGridListView.SelectedRow = dataGridListView.RowsCount - 1;
				}

				// update headers to new location, expansion of rows moves it away
				MoveTableHeaders();

				// The customer display, and the video overlay when a port is configured, show the
				// description, quantity, unit price and running total. Item "9002" is not shown.
				if (!itemBeInMemory.KeyId.Equals("9002"))
				{
					RalnoRa.PosDevices.Display.SetMessage(documentBody.ItemDescription,
										 documentBody.Quantity.ToString(),
										 string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, false) + "}", documentBody.RetailPrice),
										 string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, false) + "}", documentController.VirtualTotal) + GlobalVars.GlobalActualCurrency.KeyId,
										 false);

					if (!string.IsNullOrEmpty(IniFile.TerminalConfiguration.VideoPort))
					{
						VideoOverlayBO videoOverlayBO = new VideoOverlayBO();
						videoOverlayBO.ConfigurePort(IniFile.TerminalConfiguration.VideoPort);
						videoOverlayBO.EmulateDisplay(documentBody.ItemDescription,
									  documentBody.Quantity.ToString(),
									  string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, false) + "}", documentBody.RetailPrice),
									  string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, false) + "}", documentController.VirtualTotal),
									  false);
					}
				}
				SetTotalValue(documentController.VirtualTotal);

				/*
				 * CardSystem check!  Is the CardSystem parameter enabled and are we not selling directly the card?
				 */
				if (GlobalVars.GlobalCardSystem
					&& !GlobalVars.GlobalCardSystemIgnore
					&& !GlobalVars.GlobalIsDelivery
					&& !CanItemBeSent(documentBody))

				{ //Dos dois sistemas não se pode vender em simultâneo (CardSystem vs pre-consumo no boardnumber)
				  /*
				   * Nesta altura o produto ainda não foi enviado para a máquina (PreConsumo ou CardSystem). Não ocorreram
				   * anomalias, logo podemos enviálo agora se o parametro o definir.
				   *
				   * Verificar parametros!
				   */
					if (!MainWindow.PCONSUMO_FLAG && !MainWindow.FCONTA_FLAG)
					{
						if (IniFile.TerminalConfiguration.TerminalMisc.CardSystemDelay > 0)
						{
							CancellationTokenSource cToken = MessageDispatcher.ShowWaitingDialog(Language.Translate(45699), true);
							// The delay is in seconds and AutoReset is false, so the timer fires
							// once: 3 becomes 3000 ms.
							var delayTimer = new System.Timers.Timer(IniFile.TerminalConfiguration.TerminalMisc.CardSystemDelay * 1000) { AutoReset = false };
							delayTimer.Elapsed += (sender, args) =>
							{
								cToken?.Cancel();
							};
							delayTimer.Start();

							while (!cToken.IsCancellationRequested)
							{
								if (Gtk.Application.EventsPending())
								{
									Gtk.Application.RunIteration();
								}
							}

							ENVIA(dbContext, boardNumber, employeeNumber, false, false, IniFile.Terminal);
							documentController.ClearGrandValues();
						}
						else
						{
							ENVIA(dbContext, boardNumber, employeeNumber, false, false, IniFile.Terminal);
							documentController.ClearGrandValues();
						}
					}
				}

				// Allow assingning a product to a menu
				else if (itemBeInMemory.ShowComplements
						 && !GlobalVars.GlobalIsDelivery
						 && (documentBody.SortLevel == 1
							 || (itemMenuBE == null && IniFile.TerminalConfiguration.TerminalMisc.AssignToMenu)))
				{
					var normComplItems = complementProvider.GetAllComplements(documentBody.ItemKeyId, false, ComplementType.Mandatory, true) ?? new List<ItemBE>() ;
					var optComplItems = complementProvider.GetAllComplements(documentBody.ItemKeyId, false, ComplementType.Optional, false) ?? new List<ItemBE>();

					bool directComplItemAddProcessed = false;
					// Prioritize Normal complements

					if (normComplItems.Count > 0)
					{
						directComplItemAddProcessed = normComplItems[0].ComplementTypeHolder == ComplementType.Both;
					}
					else if (optComplItems.Count > 0)
					{
						directComplItemAddProcessed = optComplItems[0].ComplementTypeHolder == ComplementType.Both;
					}


					if (!directComplItemAddProcessed)
					{
						HandleFamilyItemSelectionOrDirectAdd(complementProvider, documentBody, normComplItems, optComplItems, window);
					}
				}

				/*
				 * Function ends
				 * So there are a few variables that we must reset!
				 * - Multiplication qty
				 * - Initial Price
				 * - Reset CardInserted
				 */
				mainWindow.SetQuantity(1);
				GlobalVars.SetGlobalPrice(0);
				mainWindow.SetBar(GlobalVars.GlobalBar); //Função chamada no inicio da venda!
				GlobalVars.GlobalItemTotalPrice = 0.00M;
				if (!GlobalVars.GlobalCardSystem || GlobalVars.GlobalCardSystemIgnore)
				{
					mainWindow.SetStartRequest(true); //Invocar novo pedido do Numero de mesa!
				}

				/*
				 * Na ultima entrada para a consumação vou definir o valor mínimo da mesa. Basta verificar se não é a primeira para o definir
				 */

				var serieDiscountBe = new SeriesDiscountBE();
				// Minimum consumption is taken from the zone's card series when it has one, and
				// from the board otherwise. The amount still missing is the minimum minus (total -
				// amounts not counted toward it), floored at 0: min 50, total 40, not counted 5
				// gives 15.
				if ((saleZoneAreaObjectBe != null) && (saleZoneAreaObjectBe.CardSerieId > 0))
					Function.VerifyMinimumPrice(saleZoneAreaObjectBe, ref serieDiscountBe);
				else
					Function.VerifyMinimumPrice(boardNumber, ref serieDiscountBe);


				//So agora vejo se existe algum produto que se exige ter o preco minimo não contabilizado, caso exista, esse preco é exluido da conta total para mostrar qual e falta!
				decimal totalnaomin = Function.GetTotalNotMinimum(documentController.GetList());
				decimal valorFaltaCons = (serieDiscountBe.MinConsumption - (totalPriceValue - totalnaomin)) > 0 ? (serieDiscountBe.MinConsumption - (totalPriceValue - totalnaomin)) : 0;

				if (documentController.SubTotal != 0)
				{
					// A forced service tax amount is turned into a percentage of the virtual
					// subtotal (0 when the subtotal is 0): 5 on 50 gives 10. Otherwise the forced
					// or global percentage is used when service tax is calculated, and 0 when it
					// is not.
					decimal vatServiceTax = (GlobalVars.ForcedServiceTaxValue != -1) ?
						((documentController.VirtualSubTotal == 0) ? 0 : GlobalVars.ForcedServiceTaxValue * 100 / documentController.VirtualSubTotal) :
						(GlobalVars.GlobalCalculateServiceTax ? (GlobalVars.ForcedServiceTax != -1 ? GlobalVars.ForcedServiceTax : GlobalVars.GlobalServiceTax) : 0);

					decimal totalServiceTax = documentController.VirtualTotalServiceTax;


					if (saleZoneAreaObjectBe != null)
					{
						// A cancelled or suspended service tax on the zone shows zero for both the
						// percentage and the total.
						if (saleZoneAreaObjectBe.ServiceTxCanceled || saleZoneAreaObjectBe.ServiceTxSuspended)
						{
							vatServiceTax = 0;
							totalServiceTax = 0;
						}
					}

					Function.SetInformation(documentController.VirtualSubTotal,
											documentController.VirtualTotalTaxes,
											documentController.HeaderDiscount,
											GlobalVars.GlobalDiscountPercentage,
											valorFaltaCons, serieDiscountBe.MinConsumption, vatServiceTax, totalServiceTax, documentController.ItemsCount);
				}
				else
				{
					Function.SetInformation("");
				}

				// Customers with a card get their discounts recalculated for the board when the
				// controller grants the casino discount request.
				if (GlobalVars.GlobalUsingCustomerBarDiscount && GlobalVars.GlobalCustomer != null && !string.IsNullOrEmpty(GlobalVars.GlobalCustomer.CustomerCard) && documentController.CasinoRequestDiscount(dbContext))
				{
					UpdateDiscounts(boardNumber, dbContext);
				}

				if (!GlobalVars.GlobalPriceRangeFixed)
				{
					GlobalVars.GlobalPriceRange = 0;
				}
			}
			catch (Exception ex)
			{
				// Any exception, including the negative-value guard, is shown and logged. Globals
				// changed before the failure keep their values.
				MessageDG.ShowExclamation(mainWindow, Language.Translate(32275), Language.Translate(44450) + ":\n" + ex.Message);
				RalnoRa.Utils.Log.Write(ex);
			}
		}
	}
}
