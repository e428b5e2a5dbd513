/*
 * Builds and edits the lines of a delivery order held in listT2Products. It covers menu combos,
 * pizzas, typed search commands, observations and quantity increases. A combo starts with an [M]
 * head line that opens a new group, and [MP] component lines then join that group level by level.
 * The level and fill count are kept in menuComboLevel and countItensMenuCombo, and required
 * components are inserted by InsertAutomaticMenuProducts calling back into InsertProductMenuCombo.
 * Pizzas follow the same pattern: a [PZ] head, then [PP] flavour lines limited by
 * PizzaConfig.MaximumItems, and [PC] free-text lines. ActionFindProduct and IncreaseGridQuantity
 * both read or set _globalQuantity and the combo and pizza state before they call the insert
 * paths.
 */
#pragma warning disable 109

using System;
using System.Web;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using XRest;
using System.Collections.Generic;
using System.ComponentModel;
using Gdk;
using Gtk;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Framework;
using RalnoRa.Entities;
using RalnoRa.PosDevices;
using RalnoRa.Data;
using System.Windows.Forms;

namespace XRest
{
    public partial class DeliveryUI : Gtk.Dialog, IIcBoxListener
    {
        /// <summary>
        /// The type tag picks the branch. [M] adds a combo head, but only while newMenuCombo is
        /// set. [MP] adds a component at the current level. [MG] only refreshes the table. The
        /// method returns null when a pick is refused or no family row is found on any remaining
        /// level. Otherwise it returns the built line, or the blank line created at the start when
        /// no branch adds anything.
        /// </summary>
        private DeliveryItemBE InsertProductMenuCombo(string itemKeyId, string type, bool isAutoInsert = false)
        {
            var newDeliveryItem = new DeliveryItemBE();

            var item = GlobalVars.GlobalListItemBE.Find(l => l.KeyId == itemKeyId);

            // An empty product list has no group yet, so NewMenuCombo runs with this item's key
            // before a branch is chosen.
            if (listT2Products.Count == 0)
            {
                NewMenuCombo(item.KeyId);
            }

            // The head is added only while newMenuCombo is set, and the flag is cleared below.
            // Later picks in the same combo therefore take the [MP] path.
            if (newMenuCombo && type.Contains("[M]"))
            {
                newDeliveryItem = new DeliveryItemBE();
                newDeliveryItem.ItemKeyId = item.KeyId;
                newDeliveryItem.Description = item.Description;
                newDeliveryItem.Price = GetRetailPrice(item).ToString("0.00");
                newDeliveryItem.Quantity = "1";
                newDeliveryItem.Type = "[M]";
                newDeliveryItem.OrderNumber = GetProductOrder(newDeliveryItem);
                // The head opens a new group, one above the highest group number in use. For
                // example, with groups 1 and 3 present the head gets 4, and with an empty list it
                // gets 1. Components then join the highest group.
                newDeliveryItem.GroupNumber = ((listT2Products.Count == 0) ? 1 : listT2Products.Max(l => l.GroupNumber) + 1);
                newDeliveryItem.Status = GetProductStatus(true);
                newDeliveryItem.StatusDh = GetProductStatusDh(true);

                listT2Products.Add(newDeliveryItem);

                // This runs before the level counter moves, so the required-item lookup targets
                // the level after the current one. If it inserts an item it has already raised
                // menuComboLevel, and the increment below raises it once more.
                InsertAutomaticMenuProducts(itemKeyId);

                // The fill count restarts at 1 rather than 0, so it runs one ahead of the number
                // of picks. The level checks further down depend on that offset.
                countItensMenuCombo = 1;
                menuComboFamiId = "";
                newMenuCombo = false;
                menuComboLevel++;

                entryT2ProductName.Text = "";
                FillTableProductsMenuCombo(item.KeyId, menuComboLevel, "");
            }
            else if (type.Contains("[MP]"))
            {
                // The first lookup is for a composition row whose ItemId equals the item key
                // exactly. When none matches, the item is resolved through its product family
                // further down.
                var newMenuComposition = GlobalVars.GlobalListMenuComposition.Find(l => l.MenuId == menuComboKeyId && l.ItemId == item.KeyId);
                var currentGroupNumber = listT2Products.Count == 0 ? 1 : listT2Products.Max(l => l.GroupNumber);
                // The highest LineLevel among this menu's rows. LINQ Max throws
                // InvalidOperationException when the menu has no composition rows at all.
                var maxLineLevel = GlobalVars.GlobalListMenuComposition.FindAll(l => l.MenuId == menuComboKeyId).Max(l => l.LineLevel);
                // Sums what this combo group already holds on the current level. An empty match
                // sums to 0.
                decimal currentLevelQuantity = (decimal)(listT2Products.Where(l => l.GroupNumber == currentGroupNumber && l.MenuItemLevelHolder == menuComboLevel)?.Sum(x => x.QuantityDecimal));

                if (newMenuComposition != null)
                {
                    newDeliveryItem = new DeliveryItemBE();
                    newDeliveryItem.ItemKeyId = item.KeyId;
                    newDeliveryItem.Description = "   " + item.Description;
                    newDeliveryItem.Price = newMenuComposition.ItemPrice.ToString("0.00");
                    // Groupable rows cap the requested quantity to the room left on the level, and
                    // other rows add exactly one. For example, with LineItems 3, 1 already picked
                    // and _globalQuantity 5, the quantity becomes "2".
                    newDeliveryItem.Quantity = newMenuComposition.IsGroupable ? CalculateAddableQuantity(newMenuComposition, currentLevelQuantity) : Convert.ToDecimal(1).ToString();
                    newDeliveryItem.Type = "[MP]";
                    newDeliveryItem.OrderNumber = GetProductOrder(newDeliveryItem);
                    newDeliveryItem.GroupNumber = currentGroupNumber;
                    newDeliveryItem.Status = "P_NOVO";
                    newDeliveryItem.StatusDh = "";
                    newDeliveryItem.MenuItemLevelHolder = menuComboLevel;
                }
                else
                {
                    //encontrar o próximo MenuItem de Familia de produto a partir do FamiId
                    if (String.IsNullOrWhiteSpace(menuComboFamiId))
                    {
                        // The level is saved so that a failed family search leaves the combo on
                        // the level it started from.
                        var levelBeforeSearch = menuComboLevel;
                        do
                        {
                            // Family rows are matched by ItemId pattern for the current level and
                            // the item's group id. For example, level 2 and group 7 need an ItemId
                            // starting "(2," and ending ")FAMI_7".
                            newMenuComposition = GlobalVars.GlobalListMenuComposition.FirstOrDefault(l => l.MenuId == menuComboKeyId && l.ItemId.StartsWith("(" + menuComboLevel + ",") && l.ItemId.EndsWith(")FAMI_" + item.ItemGroup.Id));
                            if (newMenuComposition == null)
                            {
                                // When no family row exists on this level, the search moves up one
                                // level and tries again.
                                menuComboLevel++;
                            }

                            // Once the level passes the menu's highest LineLevel the loop stops,
                            // and newMenuComposition can still be null; the level is then put back
                            // and nothing is added.
                            if(menuComboLevel > maxLineLevel)
                            {
                                break;
                            }
                        } while (newMenuComposition == null);

                        if (newMenuComposition == null)
                        {
                            menuComboLevel = levelBeforeSearch;
                            return null;
                        }

                        // The pick goes on the level found, so the quantity already chosen is
                        // that level's.
                        currentLevelQuantity = listT2Products.Where(l => l.GroupNumber == currentGroupNumber && l.MenuItemLevelHolder == menuComboLevel).Sum(x => x.QuantityDecimal);
                    }
                    else
                    {
                        // A family already chosen is stored in menuComboFamiId, and its row is
                        // looked up by that exact ItemId.
                        newMenuComposition = GlobalVars.GlobalListMenuComposition.FirstOrDefault(l => l.MenuId == menuComboKeyId && l.ItemId == menuComboFamiId);
                    }

                    newDeliveryItem = new DeliveryItemBE();
                    // When the row's IsFamiNZeroPrice flag is set, the item's own retail price is
                    // charged. Otherwise the composition row's ItemPrice is used.
                    if (newMenuComposition.IsFamiNZeroPrice)
                    {
                        newDeliveryItem.Price = GetRetailPrice(item).ToString("0.00");
                    }
                    else
                    {
                        newDeliveryItem.Price = newMenuComposition.ItemPrice.ToString("0.00");
                    }

                    newDeliveryItem.ItemKeyId = item.KeyId;
                    newDeliveryItem.Description = "   " + item.Description;
                    // Family picks take _globalQuantity without capping it, and a value of zero or
                    // less becomes 1. For example, 3 stays "3". Any excess is caught by the limit
                    // check below.
                    newDeliveryItem.Quantity = _globalQuantity <= 0 ? "1" : _globalQuantity.ToString();
                    newDeliveryItem.Type = "[MP]";
                    newDeliveryItem.OrderNumber = GetProductOrder(newDeliveryItem);
                    newDeliveryItem.GroupNumber = currentGroupNumber;
                    newDeliveryItem.Status = "P_NOVO";
                    newDeliveryItem.StatusDh = "";
                    newDeliveryItem.MenuItemLevelHolder = menuComboLevel;
                }

                // Below the menu's top level, an accepted pick can complete the level and move the
                // combo on, and the table is refilled. On the top level only the limit check and
                // the add happen.
                if (maxLineLevel > menuComboLevel)
                {
                    // The pick is refused when the level is already full or when this pick would
                    // take the level past LineItems. Returning null tells the caller that nothing was added.
                    if (currentLevelQuantity >= newMenuComposition.LineItems || (currentLevelQuantity + Convert.ToDecimal(newDeliveryItem.Quantity) > newMenuComposition.LineItems))
                    {
                        // The message receives the item key and LineItems truncated to a whole
                        // number.
                        MessageDG.ShowExclamation(this, "Delivery", Language.Translate(40756, item.KeyId, ((int)newMenuComposition.LineItems).ToString()));

                        newDeliveryItem = null;
                    }
                    else
                    {
                        listT2Products.Add(newDeliveryItem);

                        // The fill count grows by the whole part of the quantity. For example,
                        // with LineItems 2 the count goes 1 to 2 after the first unit and 2 to 3
                        // after the second. The completion test below is then true.
                        countItensMenuCombo += (int)newDeliveryItem.QuantityDecimal;
                    }

                    // This test also runs after a refused pick. A refusal leaves the count
                    // unchanged, so a refusal alone does not complete the level.
                    if (newMenuComposition.LineItems < countItensMenuCombo)
                    {
                        // Before moving on, any required item for the next level is inserted
                        // automatically.
                        if(GetAutomaticMenuItem(menuComboKeyId) != null)
                        {
                            InsertAutomaticMenuProducts(menuComboKeyId);
                        }

                        menuComboFamiId = "";
                        countItensMenuCombo = 1;

                        // Automatic inserts skip this increment, because
                        // InsertAutomaticMenuProducts raised menuComboLevel before calling in.
                        // Raising it here as well would skip a level.
                        if (!isAutoInsert)
                        {
                            menuComboLevel++;
                        }
                    }

                    entryT2ProductName.Text = "";
                    FillTableProductsMenuCombo(menuComboKeyId, menuComboLevel, "");
                }
                else
                {
                    // This is the same limit rule as below the top level, but with a translated
                    // title and the key plus description in the message. The level is never
                    // advanced here.
                    if (currentLevelQuantity >= newMenuComposition.LineItems || currentLevelQuantity + Convert.ToDecimal(newDeliveryItem.Quantity) > newMenuComposition.LineItems)
                    {
                        MessageDG.ShowExclamation(this,
                                                         Language.Translate(14043),
                                                        Language.Translate(40756, item.KeyId + " - " + item.Description, ((int)newMenuComposition.LineItems).ToString()));

                        newDeliveryItem = null;
                    }
                    else
                    {
                        listT2Products.Add(newDeliveryItem);
                    }
                }


            }
            else if (type.Contains("[MG]"))
            {
                // [MG] only redraws the current level's table. The blank line created at the start
                // is returned without being added.
                FillTableProductsMenuCombo(menuComboKeyId, menuComboLevel, "");
            }

            return newDeliveryItem;
        }

        /// <summary>
        /// Returns the smaller of _globalQuantity and the room left on the level, which is
        /// LineItems minus what is already picked. For example, with LineItems 4 and 1 picked the
        /// room is 3, so a request of 2 gives "2" and a request of 5 gives "3". A full level gives
        /// zero or less, and the caller then refuses the pick.
        /// </summary>
        private string CalculateAddableQuantity(MenuCompositionBE itemToAdd, decimal currentLevelQuantity)
        {
            decimal addableQuantity = itemToAdd.LineItems - currentLevelQuantity;
            
            if (_globalQuantity <= addableQuantity)
            {
                return _globalQuantity.ToString();
            }
            else
            {
                return addableQuantity.ToString();
            }
        }

        /// <summary>
        /// Finds the menu's first row marked ItemRequired on the level just above menuComboLevel.
        /// The answer therefore depends on the level at the moment of the call.
        /// </summary>
        private MenuCompositionBE GetAutomaticMenuItem(string menuId)
        {
            return GlobalVars.GlobalListMenuComposition.FirstOrDefault(l => l.MenuId == menuId && l.ItemRequired && l.LineLevel == (menuComboLevel + 1));
        }

        /// <summary>
        /// The level and the fill count are raised before the recursive [MP] insert, so the
        /// required item lands on its own level. That insert can complete the level again and chain
        /// into the next required item.
        /// </summary>
        private void InsertAutomaticMenuProducts(string itemKeyId)
        {
            //verifica se tem item obrigatório que deve ser adicionado automaticamente
            var itemRequired = GetAutomaticMenuItem(itemKeyId);

            // If the current group already holds this item, it is not inserted again. Repeated
            // calls at the same level therefore add no duplicates.
            if (itemRequired != null && !VerifyRequiredSubItemIsAlreadyAddedToTheMenuItemBase(itemRequired.ItemId))
            {
                countItensMenuCombo = 1;
                menuComboLevel++;

                InsertProductMenuCombo(itemRequired.ItemId, "[MP]", true);
            }
        }

        /// <summary>
        /// The current group is the highest group number in the list. The result is true only when
        /// a line with this key is in that group, and false for a null or empty list.
        /// </summary>
        private bool VerifyRequiredSubItemIsAlreadyAddedToTheMenuItemBase(string itemKeyId)
        {
            if (listT2Products == null || listT2Products.Count == 0)
            {
                return false;
            }

            int currentGroupNumber = listT2Products.Max(p => p.GroupNumber);

            return listT2Products.Any(p => p.GroupNumber == currentGroupNumber && p.ItemKeyId == itemKeyId);
        }

        /// <summary>
        /// [PZ] adds a pizza head in a new group and records it in pizzaGroup. [PP] adds flavour
        /// lines to the highest group. [PC] adds a free-text line whose text is passed in
        /// itemKeyId. [PC] skips the item lookup because that text is not an item key.
        /// </summary>
        private DeliveryItemBE InsertProductPizza(string itemKeyId, string type, string btnPrice = "")
        {
            var newDeliveryItem = new DeliveryItemBE();

            ItemBE item = null;

            if (!type.Contains("[PC]"))
            {
                item = GlobalVars.GlobalListItemBE.Find(l => l.KeyId == itemKeyId);
            }

            if (listT2Products.Count == 0)
            {
                NewPizza(item.KeyId);
            }

            // The pizza head uses the same newMenuCombo flag as the combo head.
            if (newMenuCombo && type.Contains("[PZ]"))
            {
                newDeliveryItem = new DeliveryItemBE();
                newDeliveryItem.ItemKeyId = item.KeyId;
                newDeliveryItem.Description = item.Description;
                newDeliveryItem.Price = GetRetailPrice(item).ToString("0.00");
                newDeliveryItem.Quantity = "1";
                newDeliveryItem.Type = "[PZ]";
                newDeliveryItem.OrderNumber = GetProductOrder(newDeliveryItem);
                newDeliveryItem.GroupNumber = ((listT2Products.Count == 0) ? 1 : listT2Products.Max(l => l.GroupNumber) + 1);
                newDeliveryItem.Status = GetProductStatus(true);
                newDeliveryItem.StatusDh = GetProductStatusDh(true);

                listT2Products.Add(newDeliveryItem);
                pizzaGroup = newDeliveryItem.GroupNumber;
            }
            else if (type.Contains("[PP]"))
            {
                var qtdToAdd = Decimal.One;

                //Verificação de limite do tamanho de pizza
                if (_globalQuantity + pizzaCountFlavors > PizzaConfig.MaximumItems)
                {
                    // The room left is shown in the warning and nothing is added. For example,
                    // with a maximum of 4, a count of 3 and a request of 2, the room is 2 - (5 -
                    // 4) = 1.
                    qtdToAdd = _globalQuantity - ((_globalQuantity + pizzaCountFlavors) - PizzaConfig.MaximumItems);
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(45701), Language.Translate(45702, qtdToAdd.ToString()));
                    return null;
                }

                // The do-while adds one line per pass and always adds at least one. For example, a
                // quantity of 2.5 passes at 2.5, 1.5 and 0.5, which makes three lines.
                qtdToAdd = _globalQuantity;

                do
                {
                    newDeliveryItem = new DeliveryItemBE();
                    newDeliveryItem.ItemKeyId = item.KeyId;
                    newDeliveryItem.Type = "[PP]";
                    newDeliveryItem.OrderNumber = GetProductOrder(newDeliveryItem);
                    newDeliveryItem.GroupNumber = ((listT2Products.Count == 0) ? 1 : listT2Products.Max(l => l.GroupNumber));
                    newDeliveryItem.Status = "P_NOVO";
                    newDeliveryItem.StatusDh = "";

                    // A button price, such as the one IncreaseGridQuantity passes from an existing
                    // line, overrides the retail price.
                    if (string.IsNullOrEmpty(btnPrice))
                    {
                        newDeliveryItem.Price = GetRetailPrice(item).ToString("0.00");
                    }
                    else
                    {
                        newDeliveryItem.Price = btnPrice;
                    }

                    // The item's config row for the active pizza config decides the prefix. Types
                    // 2 and 3 get "+ ", and any other type gets the current pizzaFlavor marker in
                    // place of "|". For example, a marker of "[A] " gives "   [A] Desc".
                    var itemPizzaConfig = ListPizzaConfigItem.Find(l => l.PizzaConfigId == PizzaConfig.Id && l.ItemKeyId == item.KeyId);

                    if (itemPizzaConfig.Type == 2 || itemPizzaConfig.Type == 3)
                    {
                        newDeliveryItem.Description = "   + " + item.Description;
                    }
                    else
                    {
                        newDeliveryItem.Description = "   " + "| " + item.Description;
                        newDeliveryItem.Description = newDeliveryItem.Description.Replace("|", pizzaFlavor);
                    }

                    listT2Products.Add(newDeliveryItem);

                    qtdToAdd--;
                }
                while (qtdToAdd > 0);
            }
            else if (type.Contains("[PC]"))
            {
                // A comment line has no item key and a price of "0", and its description is the
                // typed text behind "** ".
                newDeliveryItem = new DeliveryItemBE();
                newDeliveryItem.ItemKeyId = "";
                newDeliveryItem.Description = "   " + "** " + itemKeyId;
                newDeliveryItem.Price = "0";
                newDeliveryItem.Type = "[PC]";
                newDeliveryItem.OrderNumber = GetProductOrder(newDeliveryItem);
                newDeliveryItem.GroupNumber = ((listT2Products.Count == 0) ? 1 : listT2Products.Max(l => l.GroupNumber));
                newDeliveryItem.Status = "P_NOVO";
                newDeliveryItem.StatusDh = "";

                listT2Products.Add(newDeliveryItem);
            }

            return newDeliveryItem;
        }

        private void OnEntryProductKeyRelease(object o, Gtk.KeyReleaseEventArgs args)
        {
            // Only the Return key starts a search; other keys leave the table as it is.
            if (args.Event.Key == Gdk.Key.Return)
            {
                ActionFindProduct();
            }
        }

        /// <summary>
        /// Typed text is checked in order as "q*key", which inserts, then "q-key", which lowers a
        /// grid row, then "q+key", which raises one. Any other text, or a command whose key is not
        /// found, filters the table for the current mode.
        /// </summary>
        private void ActionFindProduct()
        {
            try
            {
                var command = entryT2ProductName.Text.Split('*');
                decimal qtd = 1;
                var filterText = entryT2ProductName.Text;

                // For example, "3*1001" gives qtd 3 and the filter text "1001". When the number
                // fails to parse, the whole entry text stays as the filter.
                if (command.Length > 1 && decimal.TryParse(command[0], out qtd) && qtd > 0)
                {
                    filterText = command[1].Trim();

                    var product = GlobalVars.GlobalListItemBE.FirstOrDefault(x => x.KeyId == filterText);

                    if (product != null)
                    {
                        var qryString = string.Empty;

                        // The tag prefix tells InsertProduct which insert path to take. Recipes
                        // get [F], menus [M], pizzas [PZ], and everything else [P].
                        if (product.ItemType == Convert.ToInt32(ItemType.Recipe))
                        {
                            qryString = "[F]" + product.KeyId;
                        }
                        else if (product.ItemType == Convert.ToInt32(ItemType.Menu))
                        {
                            qryString = "[M]" + product.KeyId;
                        }
                        else if (product.ItemType == Convert.ToInt32(ItemType.Pizza))
                        {
                            qryString = "[PZ]" + product.KeyId;
                        }
                        else
                        {
                            qryString = "[P]" + product.KeyId;
                        }

                        // _globalQuantity is set before the insert because the insert paths read
                        // it for the line quantity.
                        this._globalQuantity = qtd;

                        InsertProduct(qryString, 0, "");

                        return;
                    }
                }
                else
                {
                    command = entryT2ProductName.Text.Split('-');

                    if (command.Length > 1 && decimal.TryParse(command[0], out qtd) && qtd > 0)
                    {
                        filterText = command[1].Trim();

                        // The first grid row with that key is selected, because the quantity
                        // change acts on the selected row.
                        int findIndex = this.gridT2Products.DocumentList.FindIndex(x => x.ItemKeyId == filterText);

                        if (findIndex >= 0)
                        {
                            this.gridT2Products.SelectedRow = findIndex;

                            DecreaseGridQuantity(qtd);

                            this.entryT2ProductName.Text = string.Empty;

                            return;
                        }
                    }
                    else
                    {
                        command = entryT2ProductName.Text.Split('+');

                        if (command.Length > 1 && decimal.TryParse(command[0], out qtd) && qtd > 0)
                        {
                            filterText = command[1].Trim();
                            int findIndex = this.gridT2Products.DocumentList.FindIndex(x => x.ItemKeyId == filterText);

                            if (findIndex >= 0)
                            {
                                this.gridT2Products.SelectedRow = findIndex;

                                IncreaseGridQuantity(qtd);

                                this.entryT2ProductName.Text = string.Empty;

                                return;
                            }
                        }
                    }
                }

                // The table to fill depends on the mode. A combo with no group chosen lists the
                // current level, a combo with a group lists that group, and a pizza lists groups
                // by pizzaType. Otherwise the plain product list is shown.
                if (menuComboKeyId != "0" && lastMenuComboGroup == 0)
                {
                    if (!string.IsNullOrEmpty(filterText))
                    {
                        FillTableProductsMenuCombo(menuComboKeyId, menuComboLevel, filterText);
                        // The filter is remembered for the combo level view and the plain list,
                        // but cleared in the group view.
                        lastProductFilter = filterText;
                        lastProductGroup = 0;
                    }
                    else
                    {
                        FillTableProductsMenuCombo(menuComboKeyId, menuComboLevel, "");
                        FillTableObservations(null, "");
                    }

                    showPriceProduct = this._deliveryConfiguration.IsShowPrice;
                }
                else if (menuComboKeyId != "0" && lastMenuComboGroup != 0)
                {
                    if (!string.IsNullOrEmpty(filterText))
                    {
                        FillTableProductsMenuGroup(menuComboKeyId, lastMenuComboGroup, filterText);
                        lastProductFilter = "";
                    }
                    else
                    {
                        FillTableProductsMenuGroup(menuComboKeyId, lastMenuComboGroup, "");
                        FillTableObservations(null, "");
                    }

                    showPriceProduct = this._deliveryConfiguration.IsShowPrice;
                }
                else if (pizzaKeyId != "0")
                {
                    if (!string.IsNullOrEmpty(filterText))
                    {
                        FillTableProductsPizzaGroups(pizzaType, filterText);
                    }
                    else
                    {
                        FillTableProductsPizzaGroups(pizzaType, "");
                        FillTableObservations(null, "");
                    }

                    showPriceProduct = this._deliveryConfiguration.IsShowPrice;
                }
                else
                {
                    if (!string.IsNullOrEmpty(filterText))
                    {
                        FillTableProducts(0, filterText);
                        lastProductFilter = filterText;
                        lastProductGroup = 0;
                    }
                    else
                    {
                        FillTableProducts(0, "");
                        FillTableObservations(null, "");
                    }

                    showPriceProduct = this._deliveryConfiguration.IsShowPrice;

                    // When exactly one product matches in the plain list, it is inserted at once.
                    // The EventBox's Name serves as the insert command.
                    if (this.tableT2Products.Children.Length == 1)
                    {
                        InsertProduct(((Gtk.EventBox)((Gtk.Container)this.tableT2Products).Children[0]).Name, 0, "");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in the search is shown and logged, and then the dialog carries on.
                MessageDG.ShowInfo(this, Language.Translate(65), Language.Translate(42532) + " " + ex.Message);
                Log.Write("[DOE] Erro delivery pesquisa produto: " + ex);
            }
        }

        private void OnEntryObservationKeyRelease(object o, Gtk.KeyReleaseEventArgs args)
        {
            if (!string.IsNullOrEmpty(entryT2Observation.Text))
            {
                // Enter on a non-empty observation adds it. When the field is empty, the
                // observation table is reset for the last added item.
                if (args.Event.Key == Gdk.Key.Return || args.Event.Key == Gdk.Key.KP_Enter)
                {
                    AddObservationToMyProducts(null);
                    return;
                }
            }

            if (string.IsNullOrEmpty(entryT2Observation.Text))
            {
                FillTableObservations(lastItemAdded, "");
            }
        }

        /// <summary>
        /// The typed text first filters the observations. No matches inserts the text as a free
        /// "[O]" observation, and exactly one match inserts that observation. With several matches
        /// nothing is inserted, so the user can choose.
        /// </summary>
        private void AddObservationToMyProducts(XDctrButtonWT button)
        {
            FillTableObservations(lastItemAdded, entryT2Observation.Text);

            if (tableT2Observations.Children.Length == 0 && !string.IsNullOrEmpty(entryT2Observation.Text))
            {
                InsertProduct("[O]" + entryT2Observation.Text, 0, "");
            }
            else if (tableT2Observations.Children.Length == 1)
            {
                InsertProduct(((Gtk.EventBox)this.tableT2Observations.Children[0]).Name, 0, "");
            }
        }

        private void OnButtonIncreaseQuantityClicked(XDctrButtonWT button)
        {
            IncreaseGridQuantity(1);
        }

        /// <summary>
        /// Acts on the selected grid row. Head lines ([P], [M], [PZ], and [F] only for the one key
        /// checked) pass a stock check and scale their related lines. [PP] and [MP] lines add
        /// another flavour or component within their limits. Finally, any campaign is applied again
        /// and the total is refreshed.
        /// </summary>
        private void IncreaseGridQuantity(decimal qnt)
        {
            var product = gridT2Products.GetSelectedDocument();

            if (product == null)
            {
                return;
            }

            if ((product.Type.Equals("[P]") || (product.Type.Equals("[F]") && product.ItemKeyId.Equals("9018")) || product.Type.Equals("[M]") || product.Type.Equals("[PZ]")))
            {
                if (!string.IsNullOrEmpty(product.ItemKeyId))
                {
                    // A combo or pizza head cannot be raised while its combo or pizza is still
                    // open, that is, while its key is not "0".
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

                    var selectedProductInGridRow = gridT2Products.SelectedSourceRow;

                    if (GlobalVars.GlobalXConfigBE.OnlineStock)
                    {
                        try
                        {
                            var itemStockProvider = new ItemStockProvider(_currentDb);

                            // The stock needed is the board's quantity, plus every line of this
                            // item in the order, plus the increase. Any exception from the lookup
                            // or the check shows its message and stops the increase.
                            var currentItemStock = itemStockProvider.GetBoardQuantityOfItemByKeyId(
                                DeliveryHelper.Get().CurrentDeliveryBoard,
                                GlobalVars.GlobalListItemBE.Find(x => x.KeyId == product.ItemKeyId),
                                null) +
                                    listT2Products.Where(x => x.ItemKeyId == product.ItemKeyId).Sum(i => i.QuantityDecimal) +
                                    qnt;

                            ItemsSelectionWT.GetInstance().VerifyStock(
                                GlobalVars.GlobalListItemBE.Find(itemOnStock => itemOnStock.KeyId == product.ItemKeyId),
                                new DocumentBodyBE
                                {
                                    ItemKeyId = product.ItemKeyId,
                                    Quantity = qnt
                                },
                                currentItemStock,
                                true,
                                _currentDb);
                        }
                        catch (Exception ex)
                        {
                            MessageDG.ShowExclamation(this, Constant.ApplicationName, ex.Message);
                            return;
                        }
                    }

                    // The old head quantity is kept so that component lines can be scaled in
                    // proportion.
                    var qticms = product.QuantityDecimal;

                    product.Quantity = (product.QuantityDecimal + qnt).ToString("0.000");

                    string flavorQuantity = null;

                    // Related lines are other lines with the same key and type. For [M] and [PZ]
                    // heads they also include the [MP], [MG] and [PP] lines in the same group.
                    foreach (var item2 in listT2Products.FindAll(x => x != product && ((x.ItemKeyId == product.ItemKeyId && x.Type == product.Type) || ((product.Type.Equals("[M]") || product.Type.Equals("[PZ]")) && x.GroupNumber == product.GroupNumber && (x.Type.Equals("[MP]") || x.Type.Equals("[MG]") || x.Type.Equals("[PP]"))))))
                    {
                        // Flavour lines whose description starts with "[S" all get one value from
                        // CalculatePizzaFlavorQuantity, computed on first use.
                        if (item2.Description.Trim().StartsWith("[S") && item2.Type.Equals("[PP]"))
                        {
                            if (flavorQuantity == null)
                            {
                                flavorQuantity = CalculatePizzaFlavorQuantity(product);
                            }

                            item2.Quantity = flavorQuantity;
                        }
                        else if (item2.Type.Equals("[MP]") || item2.Type.Equals("[MG]"))
                        {
                            // Components keep their ratio to the head. For example, a component of
                            // 3 under a head going from 2 to 3 becomes (3 / 2) * 3 = 4.500.
                            item2.Quantity = ((item2.QuantityDecimal / qticms) * product.QuantityDecimal).ToString("0.000");
                        }
                        else
                        {
                            item2.Quantity = (item2.QuantityDecimal + qnt).ToString("0.000");
                        }
                    }

                    // The first line with the same key and type is replaced by the selected line.
                    // The list is then sorted by ItemKeyId before the grid is reloaded.
                    listT2Products.Remove(listT2Products.Find(l => l.ItemKeyId == product.ItemKeyId && l.Type == product.Type));
                    listT2Products.Add(product);
                    listT2Products.Sort((x, y) => string.Compare(x.ItemKeyId, y.ItemKeyId));

                    gridT2Products.ModifyList(listT2Products);
                    gridT2Products.SelectedRow = selectedProductInGridRow;

                    SetTotalValue();
                }
            }

            if (product.Type.Equals("[PP]"))
            {
                if (PizzaConfig != null)
                {
                    // The flavour name is the text between the first brackets of the description,
                    // with the brackets put back.
                    string flavorName = "[" + product.Description.Between("[", "]") + "]";

                    pizzaCountFlavors = GetCurrentPizzaFlavorCounter(flavorName, product.GroupNumber);

                    // A pizza already at MaximumItems refuses another flavour and returns to the
                    // pizza families.
                    if (pizzaCountFlavors >= PizzaConfig.MaximumItems)
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(63), Language.Translate(45703));
                        BtnVoltarFamiliaPizzas();
                        return;
                    }

                    pizzaFlavor = flavorName + " ";

                    // The extra flavour line is inserted with the selected line's price, so it
                    // matches the existing line.
                    InsertProduct(product.Type + product.ItemKeyId, 0, product.Price);

                    pizzaCountFlavors = GetCurrentPizzaFlavorCounter(flavorName, product.GroupNumber);

                    if (pizzaCountFlavors == PizzaConfig.MaximumItems)
                    {
                        BtnVoltarFamiliaPizzas();
                    }
                }
            }
            else if (product.Type.Equals("[MP]"))
            {
                if (menuComboKeyId == "0")
                    return;

                //Buscando informações de menu composition para verificar se existe a quantidade suficiente para entrar na condição abaixo
                var menuItem = GlobalVars.GlobalListMenuComposition.Find(l => l.MenuId == menuComboKeyId &&
                                                                         l.ItemId == "(" + product.MenuItemLevelHolder + ",1)MP_" + product.ItemKeyId);

                if (menuItem == null)
                {
                    menuItem = GlobalVars.GlobalListMenuComposition.Find(l => l.MenuId == menuComboKeyId && l.ItemId.EndsWith("MP_" + product.ItemKeyId));
                }

                var maxLineLevel = GlobalVars.GlobalListMenuComposition.FindAll(l => l.MenuId == menuComboKeyId).Max(l => l.LineLevel);
                // Sums only lines that match the selected one on key, type, status, status
                // timestamp, level and group.
                decimal currentLevelQuantity = (decimal)(listT2Products
                                                 .Where(x => x.ItemKeyId == product.ItemKeyId && x.Type == product.Type && x.Status == product.Status && x.StatusDh == product.StatusDh &&
                                                         x.MenuItemLevelHolder == product.MenuItemLevelHolder && x.GroupNumber == product.GroupNumber).Sum(i => i.QuantityDecimal));

                decimal currentItemQty = currentLevelQuantity + qnt;

                //O item no menu nivel selecionado já chegou na quantidade máxima.
                if (menuItem != null && (currentItemQty > menuItem.LineItems || (Convert.ToDecimal(product.Quantity) >= menuItem.LineItems)))
                {
                    MessageDG.ShowExclamation(this,
                                                      "Delivery",
                                                     Language.Translate(40756, product.ItemKeyId, ((int)menuItem.LineItems).ToString()));

                    product = null;
                    return;
                }

                // Groupable components raise the existing line, written with no decimals, and
                // count toward the fill. Other components are cloned as a separate line with a new
                // order number.
                if (menuItem != null && menuItem.IsGroupable)
                {
                    product.Quantity = (product.QuantityDecimal + qnt).ToString("0");
                    countItensMenuCombo += (int)qnt;

                    UpdateProductGrid(ref listT2Products, ref gridT2Products, product);
                }
                else
                {
                    var clonedProduct = product.Clone();

                    clonedProduct.OrderNumber = GetProductOrder(clonedProduct);

                    listT2Products.Add(clonedProduct);

                    product = clonedProduct;
                }

                // This compares the component's new total quantity against the level's LineItems,
                // or the menu's highest LineLevel when no composition row is found. The result
                // decides when the combo moves on to the next level.
                if (currentItemQty >= (menuItem != null ? menuItem.LineItems : maxLineLevel))
                {
                    menuComboFamiId = "";
                    countItensMenuCombo = 1;

                    //verifica se tem item obrigatório que deve ser adicionado automaticamente
                    if(GetAutomaticMenuItem(menuComboKeyId) != null)
                    {
                        InsertAutomaticMenuProducts(menuComboKeyId);
                    }


                    // The level moves only while it is below the menu's maximum. It becomes one
                    // past the product's level unless it is already higher. For example, level 1
                    // with a product on level 1 becomes 2, and level 3 stays 3.
                    if (menuComboLevel < GetMaxLineLevelFromMenu(product))
                    {
                        menuComboLevel = menuComboLevel > product.MenuItemLevelHolder ? menuComboLevel : (product.MenuItemLevelHolder + 1);
                    }

                    FillTableProductsMenuCombo(menuComboKeyId, menuComboLevel, "");
                }
            }

            // When the order has lines and the item is known in GlobalDictionaryItems, the
            // campaign is applied again and the grid and total are refreshed.
            if (listT2Products.Count > 0 && GlobalVars.GlobalDictionaryItems.TryGetValue(product.ItemKeyId, out var productInfo))
            {
                ApplyCampaign(product, productInfo, ref listT2Products);
                UpdateProductGrid(ref listT2Products, ref gridT2Products, product);
                SetTotalValue();
            }
        }
    }
}
