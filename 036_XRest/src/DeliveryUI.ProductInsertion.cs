/*
 * Turns a tagged product key from the delivery order screen into rows of listT2Products, then
 * re-applies any active campaign and refreshes the grid. InsertProduct first asks for a quantity
 * where the item needs one and checks online stock. It then dispatches on the leading tag to
 * plain, fractionated, menu, pizza, complement or observation handling; some tags only navigate
 * the product tables. The campaign path converts the rows to document bodies, lets the campaign
 * manager edit them, nets out negative lines and converts them back, carrying group numbers
 * through sort levels. Fields such as _globalQuantity, makeFractionated, menuComboKeyId and
 * pizzaKeyId carry state between calls.
 */
using System;
using System.Collections.Generic;
using Gtk;
using RalnoRa.PosDevices;
using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.Exceptions;
using System.Linq;
using RalnoRa.Business;
using static RalnoRa.Utils.Localization;
using System.Text.RegularExpressions;
using RalnoRa.Data;

namespace XRest
{
    public partial class DeliveryUI : Gtk.Dialog, IIcBoxListener
    {
        /// <summary>
        /// Adds one selection to the current order. The tag at the start of itemKeyId decides the
        /// branch, for example "[P]123" for a plain item "123". Group, menu-group and flavour-type
        /// tags only change which buttons are shown and add no row. mouseButton is not read here,
        /// and btnPrice is passed on to the pizza insertion.
        /// </summary>
        private void InsertProduct(string itemKeyId, uint mouseButton = 0, string btnPrice = "")
        {
            // Group tags are navigation, so the quantity prompt and the stock check only run for
            // item keys.
            if (!itemKeyId.Contains("[G]"))
            {
            // Strips one leading bracketed tag of capital letters, so "[P]123" and "[MP]123" both
            // become "123" for the dictionary lookup.
            string itemKeyVerify = Regex.Replace(itemKeyId, @"^\[+[A-Z]+]", string.Empty);
            if (GlobalVars.GlobalDictionaryItems.ContainsKey(itemKeyVerify))
            {
            if (GlobalVars.GlobalDictionaryItems[itemKeyVerify].RequiresQuantity)
            {
                // Asks for a quantity. Cancelling, or a value that is not positive, aborts the
                // whole insertion without touching the list.
                var kb = new KeyboardDG(Language.Translate(10302), "0", this, DialogFlags.DestroyWithParent);
                kb.FocusOutEvent += (a, b) =>
                                    {
                                        kb.Destroy();
                                    };
                // Only a run result of -3 together with a positive value is accepted as the
                // quantity for this insertion.
                if (kb.Run() == -3 && kb.Value > 0)
                    _globalQuantity = Convert.ToDecimal(StringUtils.StringToDouble(kb.Value));
                else
                    return;
            }
            if (GlobalVars.GlobalXConfigBE.OnlineStock)
            {
                var itemBE = GlobalVars.GlobalDictionaryItems[itemKeyVerify];
                // Only plain and fractionated items use the typed quantity; every other tag is
                // checked as one unit.
                var itemQuantityOfDocumentBody = (itemKeyId.Contains("[P]") || itemKeyId.Contains("[F]")) ? _globalQuantity : 1;
                try
                {
                    // The total checked is the item's quantity already on the delivery board, plus
                    // its quantity already in listT2Products, plus the new quantity. For example,
                    // 2 on the board, 1 in the list and 1 requested gives 4.
                    ItemsSelectionWT.GetInstance().VerifyStock(itemBE,
                        new DocumentBodyBE
                        {
                            ItemKeyId = itemBE.KeyId,
                            Quantity = itemQuantityOfDocumentBody
                        },
                        new ItemStockProvider(_currentDb).GetBoardQuantityOfItemByKeyId(
                            DeliveryHelper.Get().CurrentDeliveryBoard, itemBE, null) +
                        (listT2Products.Where(x => x.ItemKeyId == itemBE.KeyId).Sum(q => q.QuantityDecimal)) +
                        itemQuantityOfDocumentBody
                        , true, _currentDb);
                }
                catch (LowStockException ex)
                {
                    // Low stock only warns, so the insertion continues.
                    MessageDG.ShowExclamation(this, Constant.ApplicationName, ex.Message);
                }
                catch (NoStockException ex)
                {
                    // No stock, or any other failure, resets the typed quantity to 1 and abandons
                    // the insertion.
                    _globalQuantity = 1;
                    MessageDG.ShowError(this, Constant.ApplicationName, ex.Message);
                    return;
                }
                catch (Exception ex)
                {
                    _globalQuantity = 1;
                    MessageDG.ShowError(this, Constant.ApplicationName, ex.Message);
                    return;
                }
            }
            }
            }
            
            // Branches that only navigate, or that return early, leave this row unused; it is
            // still passed to ApplyCampaign and UpdateProductGrid at the end.
            var product = new DeliveryItemBE { Guid = Guid.NewGuid() };

            // Removes the three-character "[G]" tag and shows that group's products, remembering
            // the group and clearing the filter.
            if (itemKeyId.Contains("[G]"))
            {
                itemKeyId = itemKeyId.Remove(0, 3);
                FillTableProducts(Convert.ToInt32(itemKeyId), "", false);
                lastProductGroup = Convert.ToInt32(itemKeyId);
                lastProductFilter = "";
            }
            else if (itemKeyId.Contains("[P]") || (itemKeyId.Contains("[F]") && !makeFractionated))
            {
                // A plain item closes any open fractionated, menu or pizza selection first, so
                // later sub-items cannot attach to it.
                NewFractionated();
                NewMenuCombo("");
                NewPizza("");

                itemKeyId = itemKeyId.Remove(0, 3);
                var itemBE = GlobalVars.GlobalListItemBE.Find(l => l.KeyId == itemKeyId);
                lastItemAdded = itemBE;
                // ProdutoComPrecoZero receives the row by ref and its return value becomes the
                // row's price string.
                product.Price = ProdutoComPrecoZero(itemBE, ref product);
                product.ItemKeyId = itemBE.KeyId;
                product.Description = itemBE.Description;
                // The quantity is kept as text with three decimals and as a decimal rounded away
                // from zero. For example, 2.5 gives "2.500" and 2.5000.
                product.Quantity = _globalQuantity.ToString("0.000");
                product.QuantityDecimal = Math.Round(_globalQuantity, 3, MidpointRounding.AwayFromZero);
                product.Type = "[P]";
                product.OrderNumber = GetProductOrder(product);
                product.GroupNumber = GetProductGroup(product);
                product.Status = GetProductStatus(true);
                product.StatusDh = GetProductStatusDh(true);
                listT2Products.Add(product);
                // Resets the typed quantity, so the next item defaults to one.
                _globalQuantity = 1;
            }
            else if (itemKeyId.Contains("[F]") && makeFractionated)
            {
                itemKeyId = itemKeyId.Remove(0, 3);
                var itemBE = GlobalVars.GlobalListItemBE.Find(l => l.KeyId == itemKeyId);
                lastItemAdded = itemBE;
                // The first fraction fixes the item group. InsertProductFractionated then refuses
                // items from other groups until the fractionated group is reset.
                if (fractionatedGroupId == 0)
                    fractionatedGroupId = itemBE.GroupId;
                product = InsertProductFractionated(itemKeyId);
            }
            else if (itemKeyId.Contains("[M]") || itemKeyId.Contains("[MP]") || itemKeyId.Contains("[MG]")) // [M][MP][MG]
            {
                if (itemKeyId.Contains("[MG]"))
                {
                    var strMenuG = itemKeyId.Split('|');
                    itemKeyId = strMenuG[0];
                    menuComboFamiId = strMenuG[1];
                }
                var itemKeyIdOriginal = itemKeyId;
                // Any menu tag clears the last shown menu group, and the [MG] branch sets it
                // again.
                lastMenuComboGroup = 0;

                if (itemKeyId.Contains("[M]"))
                {
                    itemKeyId = itemKeyId.Remove(0, 3);
                    var itemBE = GlobalVars.GlobalListItemBE.Find(l => l.KeyId == itemKeyId);
                    if (itemBE.ItemType == (int)RalnoRa.Utils.ItemType.Menu)
                    {
                        // A menu with no composition entries cannot be opened, so the user is
                        // warned and nothing is added.
                        if (!(GlobalVars.GlobalListMenuComposition.FindAll(l => l.MenuId == itemKeyId)?.Count > 0)) { 
                            MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(46565));
                            return;
                        }

                    }
                    NewMenuCombo(itemKeyId);
                    lastItemAdded = itemBE;
                    product = InsertProductMenuCombo(itemKeyId, itemKeyIdOriginal, false);
                    // Disables clearing the product table while a menu is being filled.
                    btnT2ClearProducts.Sensitive = false;
                }
                else if (itemKeyId.Contains("[MP]"))
                {
                    // A menu part is only accepted while a menu is open, that is while
                    // menuComboKeyId is not "0".
                    if (menuComboKeyId == "0")
                        return;

                    itemKeyId = itemKeyId.Remove(0, 4);
                    var itemBE = GlobalVars.GlobalListItemBE.Find(l => l.KeyId == itemKeyId);
                    lastItemAdded = itemBE;
                    product = InsertProductMenuCombo(itemKeyId, itemKeyIdOriginal, false);
                    _globalQuantity = 1;
                    // InsertProductMenuCombo can return null, and then the campaign and grid
                    // refresh are skipped.
                    if(product == null)
                    {
                        return;
                    }
                }
                else
                {
                    // The text after the four-character "[MG]" tag must be a number; it selects
                    // the menu group whose products are shown.
                    var menuGroup = Convert.ToInt32(itemKeyId.Remove(0, 4));
                    FillTableProductsMenuGroup(menuComboKeyId, menuGroup, "", false);
                    lastMenuComboGroup = menuGroup;
                }
            }
            else if (itemKeyId.Contains("[PZ]") || itemKeyId.Contains("[PS") || itemKeyId.Contains("[PB]") || itemKeyId.Contains("[PE]") || itemKeyId.Contains("[PO]") || itemKeyId.Contains("[PP]") || itemKeyId.Contains("[PC]"))  // [PZ][PS][PB][PE][PO][PP][PC]
            {
                var itemKeyIdOriginal = itemKeyId;
                if (itemKeyId.Contains("[PZ]"))
                {
                    itemKeyId = itemKeyId.Remove(0, 4);
                    var itemBE = GlobalVars.GlobalListItemBE.Find(l => l.KeyId == itemKeyId);

                    // In default pizza mode, a dialog builds the whole pizza. All its rows are
                    // added only when it returns Ok, and the local row stays unused.
                    if (_deliveryConfiguration.IsDefaultPizzaMode)
                    {
                        DeliveryItemBE itemDefaultPizza = new DeliveryItemBE();
                        itemDefaultPizza.Type = "[PZ]";
                        itemDefaultPizza.OrderNumber = GetProductOrder(itemDefaultPizza);
                        itemDefaultPizza.GroupNumber = GetProductGroup(itemDefaultPizza);
                        itemDefaultPizza.Status = GetProductStatus(true);
                        itemDefaultPizza.StatusDh = GetProductStatusDh(true);
                        PizzaSelectionUI ddPizzaSelection = new PizzaSelectionUI(this, itemBE, true, itemDefaultPizza, 0, null);
                        if (ddPizzaSelection.Run() == ((int)Gtk.ResponseType.Ok))
                        {
                            foreach (DeliveryItemBE item in ddPizzaSelection.PizzaProducts)
                            {
                                listT2Products.Add(item);
                            }
                            // Called with null to clear the pizza product table after the dialog's
                            // rows are added.
                            btnT3ClearProductsClicked(null);
                        }
                    }
                    else
                    {
                        // Otherwise a pizza is opened, its first row is added and its own buttons
                        // are shown.
                        NewPizza(itemKeyId);
                        lastItemAdded = itemBE;
                        product = InsertProductPizza(itemKeyId, itemKeyIdOriginal, btnPrice);
                        FillTableProductsPizzaButtons(itemKeyId);
                        btnT2ClearProducts.Sensitive = false;
                    }

                }
                else if (itemKeyId.Contains("[PS") || itemKeyId.Contains("[PB]") || itemKeyId.Contains("[PE]") || itemKeyId.Contains("[PO]"))
                {
                    // Flavour types need an open pizza, that is pizzaKeyId not "0".
                    if (pizzaKeyId == "0")
                        return;

                    // The prefix is chosen from the tag, for example "[PS2]" gives "[S2] ". [PO]
                    // leaves the previous prefix unchanged.
                    if (itemKeyId.Contains("[PS1]")) pizzaFlavor = "[S1] ";
                    if (itemKeyId.Contains("[PS2]")) pizzaFlavor = "[S2] ";
                    if (itemKeyId.Contains("[PS3]")) pizzaFlavor = "[S3] ";
                    if (itemKeyId.Contains("[PS4]")) pizzaFlavor = "[S4] ";
                    if (itemKeyId.Contains("[PB]")) pizzaFlavor = "[PB] ";
                    if (itemKeyId.Contains("[PE]")) pizzaFlavor = "[PE] ";
                    pizzaType = itemKeyId;

                    FillTableProductsPizzaGroups(itemKeyId, "", false);
                }
                else if (itemKeyId.Contains("[PP]"))
                {
                    // Flavours join the last group in the list, or group 1 when the list is empty.
                    product.GroupNumber = (listT2Products.Count == 0) ? 1 : listT2Products.Max(l => l.GroupNumber);

                    // Refuses a flavour once the counter has reached PizzaConfig.MaximumItems, and
                    // goes back to the pizza families.
                    pizzaCountFlavors = GetCurrentPizzaFlavorCounter(pizzaFlavor, product.GroupNumber);
                    if (pizzaCountFlavors >= PizzaConfig.MaximumItems)
                    {
                        RalnoRa.Framework.MessageDispatcher.ViewMessage(RalnoRa.Framework.ViewMessageImage.Warning, Language.Translate(63), Language.Translate(45703));
                        BtnVoltarFamiliaPizzas();
                        return;
                    }

                    itemKeyId = itemKeyId.Remove(0, 4);
                    var itemBE = GlobalVars.GlobalListItemBE.Find(l => l.KeyId == itemKeyId);
                    lastItemAdded = itemBE;
                    product = InsertProductPizza(itemKeyId, "[PP]", btnPrice);

                    // Counts again after the insertion, so reaching the limit returns to the pizza
                    // families at once.
                    pizzaCountFlavors = GetCurrentPizzaFlavorCounter(pizzaFlavor, product.GroupNumber);
                    if (pizzaCountFlavors >= PizzaConfig.MaximumItems)
                        BtnVoltarFamiliaPizzas();
                    
                    _globalQuantity = 1;
                }
                else if (itemKeyId.Contains("[PC]"))
                {
                    var itemKeyIdPC = itemKeyId.Remove(0, 4);
                    product = InsertProductPizza(itemKeyIdPC, "[PC]", "");
                }
            }
            else if (itemKeyId.Contains("[C]"))
            {
                // Complements need an existing row to attach to.
                if (listT2Products.Count == 0) return;

                itemKeyId = itemKeyId.Remove(0, 3);
                var itemBE = GlobalVars.GlobalListItemBE.Find(l => l.KeyId == itemKeyId);
                var retailPrice = GetRetailPrice(itemBE);
                // A negative retail price counts as 0. Option-type complements and typed
                // observations are always free.
                var productPrice = retailPrice > 0 ? retailPrice : 0;
                if (itemBE.ItemType == (int)ItemType.Complement || itemBE.ItemType == (int)ItemType.TypedObservation)
                    if (itemBE.ComplementTypeHolder == ComplementType.Option)
                        productPrice = 0;
                product.ItemKeyId = itemBE.KeyId;
                product.Description = "   * " + itemBE.Description;
                // A free complement shows empty price and quantity; a priced one shows the price
                // with two decimals and quantity "1".
                product.Price = productPrice > 0 ? productPrice.ToString("0.00") : "";
                product.Quantity = productPrice > 0 ? "1" : "";
                product.Type = "[C]";
                product.OrderNumber = GetProductOrder(product);
                product.GroupNumber = GetProductGroup(product);
                product.Status = GetProductStatus(true);
                product.StatusDh = GetProductStatusDh(true);
                // Shifts the order numbers of following rows before the complement is added,
                // presumably so it sits beside its main item.
                IncrementOrders(ref listT2Products, product);
                listT2Products.Add(product);
                // When the complement's group contains the fractionated header row (key "9018"),
                // the group's fractions are recalculated.
                if (listT2Products.FindAll(l => l.GroupNumber == product.GroupNumber && l.ItemKeyId == "9018").Count > 0)
                    CalculateFractioned(ref listT2Products, product.GroupNumber);
            }
            else if (itemKeyId.Contains("[O]"))
            {
                // Observations also need an existing row. The text after "[O]" becomes an indented
                // description with no key, price or quantity.
                if (listT2Products.Count == 0) return;

                itemKeyId = itemKeyId.Remove(0, 3);
                product.ItemKeyId = "";
                product.Description = "   * " + itemKeyId;
                product.Price = "";
                product.Quantity = "";
                product.Type = "[O]";
                product.OrderNumber = GetProductOrder(product);
                product.GroupNumber = GetProductGroup(product);
                product.Status = GetProductStatus(true);
                product.StatusDh = GetProductStatusDh(true);
                IncrementOrders(ref listT2Products, product);
                listT2Products.Add(product);
            }

            // Runs after every branch, using lastItemAdded, which navigation branches leave at the
            // previous item.
            ApplyCampaign(product, lastItemAdded, ref listT2Products);

            UpdateProductGrid(ref listT2Products, ref gridT2Products, product);
            entryT2Observation.Text = "";
            FillTableObservations(lastItemAdded, "");
        }

        /// <summary>
        /// Re-prices the whole order when the item has an active campaign. Null arguments or an
        /// empty list leave it unchanged.
        /// </summary>
        private void ApplyCampaign(DeliveryItemBE deliveryItem, RalnoRa.Entities.ItemBE itemBE, ref List<DeliveryItemBE> listProducts)
        {
            if (itemBE == null)
                return;

            if (deliveryItem == null)
                return;

            if (listProducts == null || listProducts.Count == 0)
                return;

            var promoItem = _campaignManager.GetActiveCampaignForItem(itemBE.KeyId);
            if (promoItem != null)
            {
                // Works on listT2Products rather than the listProducts argument. Bodies are sorted
                // into levels so the campaign can treat each group as a unit.
                var listDocBody = GetDocumentBodyListFromDeliveryItemList(listT2Products);
                _campaignManager.ApplyCampaignToList(promoItem, itemBE, ref listDocBody);
                // Nets the campaign's negative lines against matching positive lines before the
                // rows are rebuilt.
                GroupNegativeBodyQuantitiesList(ref listDocBody);

                var newListProducts = GetDeliveryItemListFromDocumentBodyList(listDocBody);
                // Rows are renumbered 1..n because lines may have been removed or added.
                RebuildOrderNumber(ref newListProducts);

                // The list is refilled in place rather than replaced, so existing references to it
                // stay valid.
                listProducts.Clear();
                listProducts.AddRange(newListProducts);
            }
        }

        /// <summary>
        /// Maps each order row to a document body. The group number becomes a sort level, so rows
        /// of one group share the same level.
        /// </summary>
        private List<DocumentBodyBE> GetDocumentBodyListFromDeliveryItemList(List<DeliveryItemBE> deliveryItemList)
        {
            var bodyList = new List<DocumentBodyBE>();
            var sortLevelByGroupNumberDictionary = GetSortLevelByGroupNumberDictionary(deliveryItemList);

            // The discount is written with six decimals, for example 0.1 becomes "0.100000".
            // GroupNegativeBodyQuantitiesList compares these strings exactly.
            foreach (var deliveryItem in deliveryItemList)
                bodyList.Add(new DocumentBodyBE
                {
                    Guid = deliveryItem.Guid,
                    ItemKeyId = deliveryItem.ItemKeyId,
                    ItemType = (int) deliveryItem.ItemTypeHolder,
                    ItemGroupId = deliveryItem.ItemGroupId,
                    ItemDescription = deliveryItem.Description,
                    RetailPrice = deliveryItem.PriceDecimal,
                    Quantity = deliveryItem.QuantityDecimal,
                    SortNumber = deliveryItem.OrderNumber,
                    Discount = deliveryItem.LineDiscount.ToString("0.000000"),
                    SortLevel = sortLevelByGroupNumberDictionary[deliveryItem.GroupNumber]
                });

            return bodyList;
        }

        /// <summary>
        /// A group whose only row is a main item gets level 1. Any other group gets a generated
        /// level, which is negative when the row that set it is a pizza row.
        /// </summary>
        private Dictionary<int, int> GetSortLevelByGroupNumberDictionary(List<DeliveryItemBE> deliveryItemList)
        {
            // Added to each generated id and incremented, so levels generated in one pass differ
            // by at least their offset even if GetUniqueId repeats a value.
            var insertLevelOneOffset = 0;
            const int mainItemFirstLevel = 1;
            var canBeFirstLevelItemType = new[] {"[P]", "[M]", "[MP]", "[PZ]", "[PP]"};

            var sortLevelByGroupNumberDictionary = new Dictionary<int, int>();
            foreach (DeliveryItemBE deliveryItem in deliveryItemList)
            {
                int groupLevel;
                // Rows are only examined while their group is unseen or still at level 1; once a
                // group has a generated level, its later rows are skipped.
                if (!sortLevelByGroupNumberDictionary.TryGetValue(deliveryItem.GroupNumber, out groupLevel) ||
                    groupLevel == mainItemFirstLevel)
                {
                    // For example, rows [P] g1, [C] g1, [P] g2 give g1 level 1, which the [C] row
                    // then replaces with a generated id, and g2 level 1.
                    if (!sortLevelByGroupNumberDictionary.ContainsKey(deliveryItem.GroupNumber) && canBeFirstLevelItemType.Contains(deliveryItem.Type))
                    {
                        sortLevelByGroupNumberDictionary[deliveryItem.GroupNumber] = mainItemFirstLevel;
                    }
                    else if (deliveryItem.Type == "[PZ]")
                    {
                        sortLevelByGroupNumberDictionary[deliveryItem.GroupNumber] = -1*StringUtils.GetUniqueId(false) + insertLevelOneOffset++;
                    }
                    else
                    {
                        sortLevelByGroupNumberDictionary[deliveryItem.GroupNumber] = StringUtils.GetUniqueId(false) + insertLevelOneOffset++;
                    }
                }
            }

            return sortLevelByGroupNumberDictionary;
        }

        /// <summary>
        /// Rebuilds order rows from bodies. One counter numbers the groups in order of first
        /// appearance.
        /// </summary>
        private List<DeliveryItemBE> GetDeliveryItemListFromDocumentBodyList(List<DocumentBodyBE> bodyList)
        {
            var deliveryItemList = new List<DeliveryItemBE>();
            var sortLevelGroupNumberDictionary = new Dictionary<int, int>();
            var numberToIncrementGroup = 1;

            foreach (var body in bodyList)
            {
                // Each distinct level other than 1 gets one group number. For example, levels X,
                // X, 1, Y give groups 1, 1, 2 and 3.
                if (!sortLevelGroupNumberDictionary.ContainsKey(body.SortLevel) && body.SortLevel != 1)
                {
                    sortLevelGroupNumberDictionary.Add(body.SortLevel, numberToIncrementGroup++);
                }

                deliveryItemList.Add(new DeliveryItemBE
                {
                    Guid = body.Guid,
                    PriceDecimal = body.RetailPrice,
                    ItemKeyId = body.ItemKeyId,
                    Description = body.ItemDescription,
                    QuantityDecimal = body.Quantity,
                    LineDiscount = Convert.ToDecimal(body.Discount),
                    Type = DeliveryItemManager.GetDeliveryItemType(body),
                    Status = GetProductStatus(true),
                    StatusDh = GetProductStatusDh(true),
                    OrderNumber = body.SortNumber,
                    GroupNumber = body.SortLevel == 1
                        ? numberToIncrementGroup++
                        : sortLevelGroupNumberDictionary[body.SortLevel]
                });
            }
            return deliveryItemList;
        }

        /// <summary>
        /// Cancels each negative line against a positive line with the same key, the same discount
        /// text and the same absolute quantity.
        /// </summary>
        private void GroupNegativeBodyQuantitiesList(ref List<DocumentBodyBE> newlistProducts)
        {
            var negativeBodyList = newlistProducts.Where(x => x.Quantity < 0).ToList();

            // With no negative lines, even zero-quantity lines are left in place.
            if (negativeBodyList.Count == 0)
                return;

            // Drops the negative and zero lines from the list. Negatives with no matching partner
            // are therefore lost.
            newlistProducts.RemoveAll(x => x.Quantity <= 0);

            foreach (var body in newlistProducts)
            {
                if (negativeBodyList.Any(x => x.ItemKeyId == body.ItemKeyId && x.Discount == body.Discount && Math.Abs(x.Quantity) == body.Quantity))
                {
                    // The last matching negative is used. For example, 2 of key A with -2 of key A
                    // at the same discount gives 0, and the row is then removed.
                    var negativeBody = negativeBodyList.Last(x => x.ItemKeyId == body.ItemKeyId && x.Discount == body.Discount && Math.Abs(x.Quantity) == body.Quantity);
                    body.Quantity += negativeBody.Quantity;
                    negativeBodyList.Remove(negativeBody);

                    // Stops early once every negative has been used.
                    if (negativeBodyList.Count == 0)
                        break;
                }
            }

            // Removes the positive lines that were cancelled to zero.
            newlistProducts.RemoveAll(x => x.Quantity <= 0);
        }

        /// <summary>
        /// Makes order numbers 1-based and contiguous, following list order.
        /// </summary>
        private void RebuildOrderNumber(ref List<DeliveryItemBE> newListProducts)
        {
            for (int i = 0; i < newListProducts.Count; i++)
            {
                newListProducts[i].OrderNumber = i + 1;
            }
        }

        /// <summary>
        /// Adds one fraction row, opening a new fractionated header first when needed. It returns
        /// the fraction row.
        /// </summary>
        private DeliveryItemBE InsertProductFractionated(string itemKeyId)
        {
            var product = new DeliveryItemBE();
            var itemBE = GlobalVars.GlobalListItemBE.Find(l => l.KeyId == itemKeyId);

            // Items from a different item group than the current fractionated group are ignored;
            // an empty row is returned and nothing is added.
            if (fractionatedGroupId != 0 && fractionatedGroupId != itemBE.GroupId)
                return new DeliveryItemBE();

            if (listT2Products.Count == 0)
                newFractionated = true;

            // The header has key "9018", the configured name, quantity "1" and a new group number
            // one above the current maximum.
            if (newFractionated)
            {
                product = new DeliveryItemBE();
                product.ItemKeyId = "9018";
                product.Description = _deliveryConfiguration.FractionatedName;
                product.Price = "";
                product.Quantity = "1";
                product.Type = "[F]";
                product.OrderNumber = GetProductOrder(product);
                product.GroupNumber = (listT2Products.Count == 0)
                    ? 1
                    : listT2Products.Max(l => l.GroupNumber) + 1;
                product.Status = GetProductStatus(true);
                product.StatusDh = GetProductStatusDh(true);
                listT2Products.Add(product);
                newFractionated = false;
            }

            product = new DeliveryItemBE();
            product.ItemKeyId = itemBE.KeyId;
            product.Price = "";
            product.Quantity = "";
            product.Type = "[F]";
            product.OrderNumber = GetProductOrder(product);
            // The fraction joins the highest group, which is the header's group just created, or
            // the open fractionated group.
            product.GroupNumber = (listT2Products.Count == 0)
                ? 1
                : listT2Products.Max(l => l.GroupNumber);
            // Fraction rows get this fixed status text and an empty status time, unlike rows built
            // through GetProductStatus.
            product.Status = "P_NOVO";
            product.StatusDh = "";
            // The new row's share is shown as one over the number of fractions including itself.
            // For example, a third flavour is described as "   1/3 ".
            var count = (listT2Products.FindAll(l => l.Type.Equals("[F]") && !l.ItemKeyId.Equals("9018") 
                && l.GroupNumber == product.GroupNumber).Count + 1).ToString();
            product.Description = "   1/" + count + " " + itemBE.Description;
            listT2Products.Add(product);

            // Recalculates the group, presumably to update prices and shares of every fraction in
            // it.
            CalculateFractioned(ref listT2Products, product.GroupNumber);

            var fractions = listT2Products.FindAll(l => l.Type.Equals("[F]") && !l.ItemKeyId.Equals("9018")
                                                                              && l.GroupNumber ==
                                                                              product.GroupNumber).Count;
            // Reaching the item's fraction maximum or itemsFractionated closes this fractionated
            // item, so the next fraction starts a new header.
            if (fractions >= itemBE.MaxQuantityFractionated || fractions >= itemsFractionated)
                NewFractionated();

            return product;
        }
    }
}
