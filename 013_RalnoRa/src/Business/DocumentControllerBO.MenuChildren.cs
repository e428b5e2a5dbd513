/*
 * Removes children or quantities from menu lines and assigns newly added items to menus, keeping
 * the in-memory lists `_newList` and `_groupedList` in step with the rows in the per-terminal
 * table TmpDocumentsBodys and in TmpDocumentsTables. Each removal entry point first handles the
 * matching menu in `_newList`, then the matching menu in `_groupedList`, passing an isNew flag
 * that changes how the second step works, and finally raises OnListChanged. For a menu found only
 * in `_groupedList`, removals are not written as plain deletes: a negative-quantity copy of the
 * line is merged into the terminal table through UpdateItemInTempDatabase. AssignToMenu fills menu
 * composition lines up to their capacity, splitting an added line across menus when needed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Imaging;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using static RalnoRa.Entities.CommonStructures;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    public partial class DocumentControllerBO : IDocumentVisualization
    {
        /// <summary>
        /// Menus are matched to the child only by SortLevel, positive Quantity and menu type, so a
        /// menu whose Quantity is already zero or negative is not found and is left alone.
        /// </summary>
        public void RemoveChild(DocumentBodyBE child, int quantityToRemove, bool removeItemFromChildrenMenu)
        {
            bool isNew = false;

            MenuAuxiliaryDataProvider auxiliaryDataProvider = new MenuAuxiliaryDataProvider();
            SalesDocumentProvider salesDocumentProvider = new SalesDocumentProvider();

            string dbTable = $"TmpDocumentsBodys{IniFile.Terminal}";

            var menuTemp = _newList.FirstOrDefault(o =>
                o.SortLevel == child.SortLevel && o.Quantity > 0 && o.ItemType == (int)ItemType.Menu);

            // isNew records that the menu was found in `_newList`; the `_groupedList` step below
            // then only trims its in-memory list instead of recording a negative line.
            if (menuTemp?.ChildrenMenu != null)
            {
                isNew = true;
                ProcessTemporaryChildRemoval(menuTemp, child, quantityToRemove, removeItemFromChildrenMenu,
                    auxiliaryDataProvider, salesDocumentProvider);
            }

            var menuSent = _groupedList.FirstOrDefault(o =>
                o.SortLevel == child.SortLevel && o.Quantity > 0 && o.ItemType == (int)ItemType.Menu);

            if (menuSent?.ChildrenMenu != null)
            {
                ProcessSentChildRemoval(menuSent, child, quantityToRemove, removeItemFromChildrenMenu, isNew,
                    auxiliaryDataProvider, salesDocumentProvider);
            }

            // Raised even when neither list held a matching menu.
            OnListChanged(this, new EventArgs());
        }

        /// <summary>
        /// Applies the removal directly to the terminal table, either deleting the child's row and
        /// its auxiliary data or lowering its quantity in place. The menu's prices are then rebuilt
        /// and the menu and every remaining child are written back.
        /// </summary>
        private void ProcessTemporaryChildRemoval(DocumentBodyBE menuTemp, DocumentBodyBE child, int quantityToRemove,
            bool removeItemFromChildrenMenu, MenuAuxiliaryDataProvider auxiliaryDataProvider,
            SalesDocumentProvider salesDocumentProvider)
        {
            string dbTable = $"TmpDocumentsBodys{IniFile.Terminal}";

            // Returns silently when no child matches ItemKeyId, SortLevel and SortKey together.
            var existingItem = FindMatchingChildItem(menuTemp, child);
            if (existingItem == null) return;

            existingItem.ReasonsCancellation = child.ReasonsCancellation;

            if (removeItemFromChildrenMenu)
            {
                menuTemp.ChildrenMenu.Remove(existingItem);
                salesDocumentProvider.DocumentBodyDelete(existingItem, dbTable);
                auxiliaryDataProvider.Delete(existingItem.Guid);
            }
            else
            {
                existingItem.Quantity -= quantityToRemove;
                RecalculateBody(existingItem);
                salesDocumentProvider.DocumentBodyUpdate(existingItem, dbTable);
            }

            // Runs after the child change so the remaining children are repriced before they are
            // written.
            ProcessMenuWithOriginalPrice(menuTemp);
            UpdateMenuAndChildrenInDatabase(menuTemp, salesDocumentProvider, dbTable);
        }

        /// <summary>
        /// For a menu already handled through `_newList` with a full removal, only the in-memory
        /// child is dropped, because the temporary step already deleted its rows. With isNew set
        /// and a partial removal, only ReasonsCancellation is copied.
        /// </summary>
        private void ProcessSentChildRemoval(DocumentBodyBE menu, DocumentBodyBE child, int quantityToRemove,
            bool removeItemFromChildrenMenu, bool isNew,
            MenuAuxiliaryDataProvider auxiliaryDataProvider, SalesDocumentProvider salesDocumentProvider)
        {
            var existingItem = FindMatchingChildItem(menu, child);
            if (existingItem == null) return;

            existingItem.ReasonsCancellation = child.ReasonsCancellation;

            if (isNew & removeItemFromChildrenMenu)
            {
                menu.ChildrenMenu.Remove(existingItem);
                return;
            }

            // Records the removal as a negative line. Example: current 3, remove 1 gives Quantity
            // 1, then -1, which UpdateItemInTempDatabase merges. The in-memory quantity then ends
            // at 2. On a full removal the whole current quantity is negated instead.
            if (!isNew)
            {
                var currentQuantity = (int)existingItem.Quantity;

                if (removeItemFromChildrenMenu)
                {
                    menu.ChildrenMenu.Remove(existingItem);
                }
                else
                {
                    existingItem.Quantity = quantityToRemove;
                }

                // CalculateBody and the database merge must see the negative value before the
                // quantity is restored below.
                existingItem.Quantity *= -1;

                RecalculateBody(existingItem);
                UpdateItemInTempDatabase(existingItem, salesDocumentProvider);

                if (removeItemFromChildrenMenu)
                {
                    auxiliaryDataProvider.Delete(existingItem.Guid);
                }

                existingItem.Quantity = currentQuantity - quantityToRemove;

                new DocumentBodyBO().CalculateBody(existingItem, true);

                ProcessMenuWithOriginalPrice(menu);
                RecalculateMenu(menu);

                existingItem.Quantity = currentQuantity - quantityToRemove;
                new DocumentBodyBO().RecalculateBody(existingItem);
            }
        }

        /// <summary>
        /// Same two-step flow as RemoveChild, applied to a menu header. removeAllItemMenu drops the
        /// menu and, through RemoveChild, each of its children.
        /// </summary>
        public void RemoveQuantityMenuHeader(DocumentBodyBE menuHeader, int quantityToRemove,
            bool removeAllItemMenu)
        {
            bool isNew = false;
            MenuAuxiliaryDataProvider auxiliaryDataProvider = new MenuAuxiliaryDataProvider();
            SalesDocumentProvider salesDocumentProvider = new SalesDocumentProvider();
            var dbTable = "TmpDocumentsBodys" + IniFile.Terminal;

            //menu new
            DocumentBodyBE menuTemp = _newList.FirstOrDefault(o =>
                o.SortLevel == menuHeader.SortLevel && o.Quantity > 0 && o.ItemType == (int)ItemType.Menu);
            if (menuTemp?.ChildrenMenu != null)
            {
                isNew = true;
                ProcessTemporaryMenuHeaderRemoval(menuTemp, menuHeader, quantityToRemove, removeAllItemMenu, auxiliaryDataProvider, salesDocumentProvider);
            }

            DocumentBodyBE menuSent =
                _groupedList.FirstOrDefault(o =>
                    o.SortLevel == menuHeader.SortLevel && o.Quantity > 0 && o.ItemType == (int)ItemType.Menu);
            if (menuSent?.ChildrenMenu != null)
            {
                ProcessSentMenuHeaderRemoval(menuSent, menuHeader, quantityToRemove, removeAllItemMenu, isNew,
                    auxiliaryDataProvider, salesDocumentProvider);
            }

            OnListChanged(this, new EventArgs());
        }

        /// <summary>
        /// Applies a header removal to the terminal table. A full removal deletes the menu row and
        /// auxiliary data and then removes each child.
        /// </summary>
        private void ProcessTemporaryMenuHeaderRemoval(DocumentBodyBE menuTemp, DocumentBodyBE menuHeader,
            int quantityToRemove, bool removeAllItemMenu,
            MenuAuxiliaryDataProvider auxiliaryDataProvider, SalesDocumentProvider salesDocumentProvider)
        {
            string dbTable = $"TmpDocumentsBodys{IniFile.Terminal}";
            // Snapshot, because RemoveChild removes entries from menuTemp.ChildrenMenu while this
            // loop runs.
            List<DocumentBodyBE> menuChild = menuTemp.ChildrenMenu.ToList();

            menuTemp.ReasonsCancellation = menuHeader.ReasonsCancellation;

            if (removeAllItemMenu)
            {
                salesDocumentProvider.DocumentBodyDelete(menuTemp, dbTable);
                auxiliaryDataProvider.Delete(menuTemp.Guid);
                // Each call locates the menu again by SortLevel, so menuTemp must still be in
                // `_newList` with a positive quantity here. It is removed from `_newList` only
                // after the loop. Each call also raises OnListChanged.
                foreach (DocumentBodyBE child in menuChild)
                {
                    RemoveChild(child, (int)child.Quantity, true);
                }
                _newList.Remove(menuTemp);
                return;
            }
            else
            {
                menuTemp.Quantity -= quantityToRemove;
                RecalculateBody(menuTemp);
                salesDocumentProvider.DocumentBodyUpdate(menuTemp, dbTable);
            }

            ProcessMenuWithOriginalPrice(menuTemp);
            UpdateMenuAndChildrenInDatabase(menuTemp, salesDocumentProvider, dbTable);
            new DocumentBodyBO().RecalculateBody(menuTemp);
        }

        /// <summary>
        /// For a menu not in `_newList`, writes the header removal as a negative line, like
        /// ProcessSentChildRemoval does for a child.
        /// </summary>
        private void ProcessSentMenuHeaderRemoval(DocumentBodyBE menu, DocumentBodyBE menuHeader,
            int quantityToRemove, bool removeAllItemMenu,
            bool isNew, MenuAuxiliaryDataProvider auxiliaryDataProvider, SalesDocumentProvider salesDocumentProvider)
        {
            List<DocumentBodyBE> menuChild = menu.ChildrenMenu.ToList();

            menu.ReasonsCancellation = menuHeader.ReasonsCancellation;

            // The menu object is still mutated below even after it leaves `_groupedList`.
            if (isNew & removeAllItemMenu)
            {
                _groupedList.Remove(menu);
            }

            if (isNew)
            {
                menu.Quantity -= quantityToRemove;
            }

            if (!isNew)
            {
                var currentQuantity = (int)menu.Quantity;

                // Children are removed before the quantity is negated and before the menu leaves
                // `_groupedList`. Otherwise RemoveChild's lookup, which needs a positive quantity,
                // would no longer find this menu.
                if (removeAllItemMenu)
                {
                    foreach (DocumentBodyBE child in menuChild)
                    {
                        RemoveChild(child, (int)child.Quantity, true);
                    }
                }
                else
                {
                    menu.Quantity = quantityToRemove;
                }

                // Example: current 2, remove 1 gives Quantity 1, then -1, merged into the terminal
                // table by UpdateItemInTempDatabase.
                menu.Quantity *= -1;
                new DocumentBodyBO().CalculateBody(menu, true);
                UpdateItemInTempDatabase(menu, salesDocumentProvider);

                if (removeAllItemMenu)
                {
                    auxiliaryDataProvider.Delete(menu.Guid);
                    _groupedList.Remove(menu);
                }
                else
                {
                    menu.Quantity = currentQuantity - quantityToRemove;
                }

                // Sets the final in-memory quantity whichever branch ran above.
                menu.Quantity = currentQuantity - quantityToRemove;
                new DocumentBodyBO().CalculateBody(menu, true);
            }

            new DocumentBodyBO().RecalculateBody(menu);
        }

        /// <summary>
        /// A child matches only when ItemKeyId, SortLevel and SortKey are all equal. Returns null
        /// when none does.
        /// </summary>
        private DocumentBodyBE FindMatchingChildItem(DocumentBodyBE menu, DocumentBodyBE child)
        {
            return menu.ChildrenMenu.FirstOrDefault(x =>
                x.ItemKeyId == child.ItemKeyId && x.SortLevel == child.SortLevel && x.SortKey == child.SortKey);
        }

        /// <summary>
        /// Writes the menu first, then each child in list order, all to the same table.
        /// </summary>
        private void UpdateMenuAndChildrenInDatabase(DocumentBodyBE menu, SalesDocumentProvider salesDocumentProvider,
            string dbTable)
        {
            salesDocumentProvider.DocumentBodyUpdate(menu, dbTable);

            foreach (var child in menu.ChildrenMenu)
            {
                salesDocumentProvider.DocumentBodyUpdate(child, dbTable);
            }
        }

        /// <summary>
        /// Merges a line into the terminal table by Guid. If no row exists, the line is inserted as
        /// is, so a negative quantity becomes a negative row. Otherwise the quantities are added:
        /// row 2 plus -2 gives 0 and the row is deleted, while row 3 plus -1 gives 2 and the row is
        /// recalculated and updated.
        /// </summary>
        private void UpdateItemInTempDatabase(DocumentBodyBE item, SalesDocumentProvider salesDocumentProvider)
        {
            string dbTable = $"tmpdocumentsbodys{IniFile.Terminal}";
            var tempItem = salesDocumentProvider.DocumentBodySelect(item.Guid, dbTable);

            if (tempItem == null)
            {
                salesDocumentProvider.DocumentBodyInsert(item, dbTable);
            }
            else
            {
                tempItem.Quantity += item.Quantity;
                if (tempItem.Quantity == 0)
                {
                    salesDocumentProvider.DocumentBodyDelete(tempItem, dbTable);
                }
                else
                {
                    new DocumentBodyBO().CalculateBody(tempItem, true);
                    salesDocumentProvider.DocumentBodyUpdateByGuid(tempItem, dbTable);
                }
            }
        }

        /// <summary>
        /// Re-splits each child's quantity between the terminal table and TmpDocumentsTables. It is
        /// skipped entirely when GlobalIsBrazil is set, or when the menu is null or has no
        /// children.
        /// </summary>
        private void RecalculateMenu(DocumentBodyBE menu)
        {
            if (GlobalVars.GlobalIsBrazil) return;

            string tmpDBSent = $"TmpDocumentsBodys{IniFile.Terminal}";
            SalesDocumentProvider salesDocumentProvider = new SalesDocumentProvider();
            DocumentBodyBO documentBodyBO = new DocumentBodyBO();

            if (menu?.ChildrenMenu == null || menu.ChildrenMenu.Count <= 0) return;

            foreach (var menuChild in menu.ChildrenMenu)
            {
                var documentBody = salesDocumentProvider.DocumentBodySelect(menuChild.Guid, tmpDBSent);
                if (documentBody != null)
                {
                    // Handle case where the body already exists in the given database
                    UpdateMenuChildWithTemporaryItem(menuChild, documentBody, salesDocumentProvider, documentBodyBO, tmpDBSent);
                }
                else
                {
                    // Handle case where the body doesn't exist
                    UpdateMenuChildWithoutTemporaryItem(menuChild, salesDocumentProvider, documentBodyBO);
                }
            }
        }

        /// <summary>
        /// Works on clones, so menuChild keeps its full quantity. Example: child 5 with terminal
        /// row 2 writes 2 to the terminal table and 5 - 2 = 3 to TmpDocumentsTables.
        /// </summary>
        private void UpdateMenuChildWithTemporaryItem(DocumentBodyBE menuChild, DocumentBodyBE temporaryItem,
            SalesDocumentProvider salesDocumentProvider, DocumentBodyBO documentBodyBO, string tmpBodys)
        {
            var updatedDocumentBody = menuChild.Clone();

            updatedDocumentBody.Quantity = temporaryItem.Quantity;
            documentBodyBO.CalculateBody(updatedDocumentBody, true);
            salesDocumentProvider.DocumentBodyUpdateByGuid(updatedDocumentBody, tmpBodys);

            var tmpDocumentTable = menuChild.Clone();
            tmpDocumentTable.Quantity = menuChild.Quantity - temporaryItem.Quantity;

            documentBodyBO.CalculateBody(tmpDocumentTable, true);
            salesDocumentProvider.DocumentBodyUpdateByGuid(tmpDocumentTable, "TmpDocumentsTables");
        }

        /// <summary>
        /// With no terminal row, the child's whole quantity goes to TmpDocumentsTables.
        /// </summary>
        private void UpdateMenuChildWithoutTemporaryItem(DocumentBodyBE menuChild,
            SalesDocumentProvider salesDocumentProvider, DocumentBodyBO documentBodyBO)
        {
            documentBodyBO.CalculateBody(menuChild, true);
            salesDocumentProvider.DocumentBodyUpdateByGuid(menuChild, "TmpDocumentsTables");
        }

        /// <summary>
        /// Writes the terminal-table and TmpDocumentsTables quantities for a sub-item while keeping
        /// its in-memory quantity unchanged. Skipped when GlobalIsBrazil is set.
        /// </summary>
        private void RecalculateQuantityWhenAddNewItem(DocumentBodyBE subItem, DocumentBodyBE menu)
        {
            if (GlobalVars.GlobalIsBrazil)
            {
                return;
            }

            string dbRoot = $"TmpDocumentsBodys{IniFile.Terminal}";
            string tmpDocumentTableName = "TmpDocumentsTables";
            SalesDocumentProvider salesDocumentProvider = new SalesDocumentProvider();
            DocumentBodyBO documentBodyBO = new DocumentBodyBO();
            // Saved here so it can be restored after the temporary per-table quantities below.
            int quantity = (int)subItem.Quantity;
            // Looked up by Id, whereas the TmpDocumentsTables lookup further down uses Guid.
            var itemFromDbRoot = salesDocumentProvider.DocumentBodySelect(subItem.Id, dbRoot);

            if (itemFromDbRoot == null)
            {
                ProcessMenuWithOriginalPrice(menu);
                salesDocumentProvider.DocumentBodyUpdate(subItem, dbRoot);
                salesDocumentProvider.DocumentBodyUpdate(subItem, tmpDocumentTableName);
            }
            else
            {
                // Example: object 4, terminal row 1, TmpDocumentsTables row 3. The terminal row is
                // written with 1 and TmpDocumentsTables with 3, then the object returns to 4. A
                // missing TmpDocumentsTables row counts as 1.
                subItem.Quantity = itemFromDbRoot.Quantity;
                documentBodyBO.CalculateBody(subItem, true);
                salesDocumentProvider.DocumentBodyUpdate(subItem, dbRoot);
                var tmpSalesTableSelect =
                    salesDocumentProvider.DocumentBodySelect(subItem.Guid, tmpDocumentTableName);
                subItem.Quantity = tmpSalesTableSelect?.Quantity ?? 1;
                documentBodyBO.CalculateBody(subItem, true);
                salesDocumentProvider.DocumentBodyUpdateByGuid(subItem, tmpDocumentTableName);
                subItem.Quantity = quantity;
                documentBodyBO.CalculateBody(subItem, true);
            }
        }

        /// <summary>
        /// Returns true only when a row with this Guid is found in both TmpDocumentsTables and the
        /// terminal table.
        /// </summary>
        public bool VerifyDocumentBodyExistsInBothTables(Guid guid)
        {
            SalesDocumentProvider salesDocumentProvider = new SalesDocumentProvider();
            var tmpDocumentsTablesSelect = salesDocumentProvider.DocumentBodySelect(guid,
                "tmpdocumentstables");
            var tmpDocumentsBodys = salesDocumentProvider.DocumentBodySelect(guid,
                "tmpdocumentsbodys" + IniFile.Terminal);
            return tmpDocumentsTablesSelect != null && tmpDocumentsBodys != null;
        }

        /// <summary>
        /// Tries to place body into menus in `_groupedList`. Returns true when all of it was
        /// placed, or when the user declined the confirmation. Returns false when there is no
        /// composition data, SortLevel is above 1, or quantity is still left after trying every
        /// menu; in that case body keeps the leftover quantity.
        /// </summary>
        private bool AssignToMenu(DocumentBodyBE body, ItemBE item,
            DocumentBodyBE selectedParent)
        {
            if (GlobalVars.GlobalListMenuComposition == null ||
                GlobalVars.GlobalListMenuComposition.Count == 0 || body.SortLevel > 1)
            {
                return false;
            }

            var menus = _groupedList.Where(x => x.ItemType == (int)ItemType.Menu).ToList();
            if (selectedParent != null && menus != null)
            {
                // OrderByDescending on a bool puts the menu matching selectedParent first and
                // keeps the others in their order.
                menus = menus
                    .OrderByDescending(x => x.ItemKeyId == selectedParent.ItemKeyId &&
                                            x.SortLevel == selectedParent.SortLevel)
                    .ToList();
            }

            if (menus != null && menus.Count > 0)
            {
                foreach (var menu in menus)
                {
                    // A direct item entry for this menu is preferred. Otherwise a family entry
                    // "FAMI_<n>" is used, where the integer after the first underscore equals the
                    // item's GroupId.
                    var composition = GlobalVars.GlobalListMenuComposition.FirstOrDefault(m =>
                        m.MenuId == menu.ItemKeyId && m.ItemId == body.ItemKeyId);

                    if (composition == null)
                    {
                        composition = GlobalVars.GlobalListMenuComposition.FirstOrDefault(x =>
                            x.MenuId == menu.ItemKeyId && x.ItemId.Contains("FAMI_") &&
                            Convert.ToInt32(x.ItemId.Split('_')[1]) == item.GroupId);
                    }

                    if (composition == null)
                    {
                        continue;
                    }

                    // Sums the quantities of children already filling the same composition line
                    // (same LineLevel), matched by item id or by family group.
                    var countMax = 0m;

                    var compositionComponents = GlobalVars.GlobalListMenuComposition
                        .Where(m => m.MenuId == menu.ItemKeyId && m.LineLevel == composition.LineLevel)
                        .Select(m => m.ItemId)
                        .ToList();


                    // Complements attached to a parent line do not use up line capacity.
                    foreach (var childMenu in menu.ChildrenMenu)
                    {
                        if ((childMenu.ItemType == (int)ItemType.Complement || childMenu.ItemType == (int)ItemType.ComplementScreen) &&
                            childMenu.ParentGuid != Guid.Empty)
                        {
                            continue;
                        }

                        if (compositionComponents.Contains(childMenu.ItemKeyId))
                        {
                            countMax += childMenu.Quantity;
                        }
                        else if (compositionComponents.Any(id => id.Contains("FAMI_") &&
                                                                 Convert.ToInt32(id.Split('_')[1]) == childMenu.ItemGroupId))
                        {
                            countMax += childMenu.Quantity;
                        }
                    }

                    // Capacity is menu quantity times LineItems. Example: a menu of 2 with
                    // LineItems 1 holding one child of 1 leaves 1 free. A full line moves on to
                    // the next menu.
                    if ((menu.Quantity * composition.LineItems) <= countMax)
                    {
                        continue;
                    }

                    var quantity = (menu.Quantity * composition.LineItems) - countMax;

                    // The whole body fits. With more than one menu unit, the user is asked to
                    // confirm, and the question shows the menu quantity.
                    if (body.Quantity <= quantity)
                    {
                        if (menu.Quantity > 1)
                        {
                            var result = MessageDispatcher.Show(
                                $"O artigo \"{item.Description}\" vai ser adicionado a {menu.Quantity:0.00#} menus ({menu.DescriptionHolder}) \n" +
                                "Pretende continuar ?", "Artigo", MessageButton.YesNo, MessageImage.Question);

                            if (result == MessageResult.No)
                            {
                                return true;
                            }
                        }

                        // A family entry flagged IsFamiNZeroPrice keeps the item's own
                        // RetailPrice1. Every other entry uses the composition's price.
                        if (composition.ItemId.Contains("FAMI_") && composition.IsFamiNZeroPrice)
                        {
                            body.RetailPrice = item.RetailPrice1;
                        }
                        else
                        {
                            body.RetailPrice = composition.ItemPrice;
                        }

                        body.OriginalRetailPrice = body.RetailPrice;

                        // Taking the menu's SortLevel is what links the line to this menu, since
                        // the menu lookups match on SortLevel.
                        body.SortKey = StringUtils.GetUniqueId();
                        body.SortLevel = menu.SortLevel;
                        body.Discount = menu.Discount;

                        UpdateOrAddSubItemToMenuInProcessAssign(menu, body, composition);
                        return true;
                    }

                    // Only part fits. A groupable line takes all the free quantity, and any other
                    // line takes 1. Example: body 3 with 2 free and groupable gives a sub-item of
                    // 2 and leaves 1 for the next menu.
                    body.Quantity -= composition.IsGroupable ? quantity : 1;
                    RecalculateBody(body);

                    // The clone is what joins the menu; body keeps the remainder.
                    var subItem = body.Clone(true);
                    subItem.Quantity = composition.IsGroupable ? quantity : 1;

                    if (composition.ItemId.Contains("FAMI_") && composition.IsFamiNZeroPrice)
                    {
                        subItem.RetailPrice = item.RetailPrice1;
                    }
                    else
                    {
                        subItem.RetailPrice = composition.ItemPrice;
                    }

                    subItem.OriginalRetailPrice = subItem.RetailPrice;

                    subItem.SortKey = StringUtils.GetUniqueId();
                    subItem.SortLevel = menu.SortLevel;
                    subItem.Discount = menu.Discount;
                    UpdateOrAddSubItemToMenuInProcessAssign(menu, subItem, composition);

                    if (body.Quantity <= 0)
                    {
                        return true;
                    }
                }
            }

            // Reached when no menu took the entire quantity.
            return false;
        }

        /// <summary>
        /// Matches on ItemKeyId and SortLevel only.
        /// </summary>
        private bool VerifySubItemExistInChildrenMenu(DocumentBodyBE menu, DocumentBodyBE subItem)
        {
            return menu.ChildrenMenu.Exists(x => x.ItemKeyId == subItem.ItemKeyId && x.SortLevel == subItem.SortLevel);
        }

        /// <summary>
        /// Inserts the line into the terminal table and stores its original retail price and
        /// SaleZoneAreaObjectId as auxiliary data under the same Guid.
        /// </summary>
        private void SaveDocumentBody(DocumentBodyBE subItem)
        {
            SalesDocumentProvider salesDocumentProvider = new SalesDocumentProvider();
            MenuAuxiliaryDataProvider auxiliaryDataProvider = new MenuAuxiliaryDataProvider();

            salesDocumentProvider.DocumentBodyInsert(subItem, "TmpDocumentsBodys" + IniFile.Terminal);

            auxiliaryDataProvider.Save(
                new MenuAuxiliaryData()
                {
                    Guid = subItem.Guid,
                    Price = new Price() { TaxIncludedPrice = subItem.OriginalRetailPrice },
                    TableId = subItem.SaleZoneAreaObjectId
                }, true);
        }

        /// <summary>
        /// Either merges subItem into an existing equal child or appends it as a new child.
        /// Afterwards it reprices the menu, recalculates the split quantities and remembers the
        /// menu in `_lastGroupedBody`.
        /// </summary>
        private void UpdateOrAddSubItemToMenuInProcessAssign(DocumentBodyBE menu, DocumentBodyBE subItem,
            MenuCompositionBE composition)
        {
            DocumentBodyBE sameItemToBeGrouped = null;
            SalesDocumentProvider salesDocumentProvider = new SalesDocumentProvider();

            // Merging requires a groupable composition and that CanSubItemHaveComplement is false.
            // That means some child with this ItemKeyId has no complement attached, so the lookup
            // below always finds one.
            if (VerifySubItemExistInChildrenMenu(menu, subItem) && composition.IsGroupable &&
                !CanSubItemHaveComplement(subItem, menu))
            {
                sameItemToBeGrouped = menu.ChildrenMenu.FirstOrDefault(x => x.ItemKeyId == subItem.ItemKeyId &&
                                                                       !menu.ChildrenMenu.Any(y =>
                                                                           y.ParentGuid == x.Guid));

                int menuChildQuantity = (int)sameItemToBeGrouped.Quantity;
                int subItemQuantity = (int)subItem.Quantity;

                // Only the added amount is merged into the terminal row. Example: existing 2 plus
                // new 1 adds 1 to the row, and the object then shows 3.
                sameItemToBeGrouped.Quantity = subItem.Quantity;
                RecalculateBody(sameItemToBeGrouped);
                UpdateItemInTempDatabase(sameItemToBeGrouped, salesDocumentProvider);
                sameItemToBeGrouped.Quantity = menuChildQuantity + subItemQuantity;
            }
            else
            {
                // New lines are added to the list and inserted with their auxiliary data.
                RecalculateBody(subItem);
                menu.ChildrenMenu.Add(subItem);
                SaveDocumentBody(subItem);
            }

            ProcessMenuWithOriginalPrice(menu);
            RecalculateBody(sameItemToBeGrouped ?? subItem);
            RecalculateMenu(menu);
            _lastGroupedBody = menu;
        }

        /// <summary>
        /// True when complements are defined for the item. Otherwise true only when every existing
        /// child with this ItemKeyId already has a child whose ParentGuid points to it; this is
        /// also true when no such child exists.
        /// </summary>
        private bool CanSubItemHaveComplement(DocumentBodyBE subItem, DocumentBodyBE menu)
        {
            var itemComplementProvider = new ItemComplementProvider();
            var complements = itemComplementProvider.Get(subItem.ItemKeyId);

            if (complements.Any())
            {
                return true;
            }

            var childMenus = menu.ChildrenMenu.Where(a => a.ItemKeyId == subItem.ItemKeyId).ToList();

            return childMenus.All(item => menu.ChildrenMenu.Any(c => c.ParentGuid == item.Guid));
        }

        /// <summary>
        /// Rebuilds the menu's child pricing from the stored original prices and passes it to the
        /// shared DocumentBodyBO instance.
        /// </summary>
        private static void ProcessMenuWithOriginalPrice(DocumentBodyBE menu)
        {
            MenuAuxiliaryDataProvider menuAuxiliaryDataProvider = new MenuAuxiliaryDataProvider();

            // Any exception is only written to the console, so a pricing failure does not stop the
            // removal or assignment that called this.
            try
            {
                DocumentBodyBO.GetInstance()
                    .ProcessMenuDocumentBodys(menuAuxiliaryDataProvider.AssignOriginalPrice(menu));
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }
    }
}
