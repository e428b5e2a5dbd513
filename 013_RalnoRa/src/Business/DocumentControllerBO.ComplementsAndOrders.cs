using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using static RalnoRa.Entities.CommonStructures;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    /// <summary>
    /// Visualization for the orders.
    /// </summary>
    public partial class DocumentControllerBO : IDocumentVisualization
    {
        /// <summary>
        /// Search for a menu to assign the article to
        /// </summary>
        /// <param name="documentBodyBO"></param>
        /// <param name="body"></param>
        /// <returns></returns>
        public bool AssignToMenuInDataBase(DocumentBodyBO documentBodyBO, DocumentBodyBE body)
        {
            // Nothing is read or written when no menu composition is loaded, or when the body
            // already has a `SortLevel` above 1; the caller gets false and handles the line as an
            // ordinary one.
            if (GlobalVars.GlobalListMenuComposition == null || GlobalVars.GlobalListMenuComposition.Count == 0 || body.SortLevel > 1)
            {
                return false;
            }

            // The catalogue item is looked up once: its `GroupId` is matched against family
            // entries and its `RetailPrice1` prices family slots.
            var item = GlobalVars.GlobalListItemBE.Find(x => x.KeyId == body.ItemKeyId);
            var db = documentBodyBO.CurrentDb;
            var menuAuxDataProvider = new MenuAuxiliaryDataProvider(db);
            var salesDocumentProvider = new SalesDocumentProvider(db);

            // Menus of this table are gathered from both `TmpDocumentsTables` and this terminal's
            // temporary table, filtered by `SaleZoneAreaObjectId`, so menus in either table can
            // receive the line.
            var tmpDataBase = salesDocumentProvider.GetAllDocumentBody("TmpDocumentsTables", body.SaleZoneAreaObjectId);

            var tmpData1 = salesDocumentProvider.GetAllDocumentBody($"TmpDocumentsBodys{IniFile.Terminal}", body.SaleZoneAreaObjectId);
            if (tmpData1 != null)
            {
                tmpDataBase.AddRange(tmpData1);
            }


            foreach (var i in tmpDataBase)
            {
                // Lines above level 1 get their `OriginalRetailPrice` back from the auxiliary
                // record saved under their `Guid` by the `Save` calls further down, so the mounted
                // menus carry those prices.
                if (i.SortLevel > 1)
                {
                    var auxData = menuAuxDataProvider.Get(i.Guid);
                    if (auxData != null)
                    {
                        i.OriginalRetailPrice = auxData.Price.TaxIncludedPrice;
                    }
                }
            }

            // Mounting fills each menu line's `ChildrenMenu`; the quota count below relies on it.
            tmpDataBase = documentBodyBO.GetDocumentsBodyMountList(tmpDataBase);

            var listMenu = tmpDataBase.Where(x => x.ItemType == (int)ItemType.Menu).ToList();
            if (listMenu == null || listMenu.Count <= 0)
            {
                return false;
            }

            foreach (var menu in listMenu)
            {
                // An exact item entry of the menu's composition is preferred over a family entry.
                var composition = GlobalVars.GlobalListMenuComposition.FirstOrDefault(m => m.MenuId == menu.ItemKeyId && m.ItemId == body.ItemKeyId);

                if (composition == null)
                {
                    //verify if a family has that item
                    composition = GlobalVars.GlobalListMenuComposition.FirstOrDefault(x => x.MenuId == menu.ItemKeyId && x.ItemId.Contains("FAMI_") && (Convert.ToInt32(x.ItemId.Split('_')[1]) == item.GroupId));
                }

                if (composition == null)
                {
                    continue;
                }

                decimal menuItemQuantity = 0;

                // All entries at the same `LineLevel` share one quota: explicit item ids are
                // collected here, and the next line adds every catalogue item of each listed
                // family, so any alternative already chosen at that level counts.
                var compositionItems = GlobalVars.GlobalListMenuComposition.Where(m => m.MenuId == menu.ItemKeyId && m.LineLevel == composition.LineLevel && !m.ItemId.Contains("FAMI_")).Select(m => m.ItemId).ToList();
                var compositionItemGroups = GlobalVars.GlobalListMenuComposition.Where(m => m.MenuId == menu.ItemKeyId && m.LineLevel == composition.LineLevel && m.ItemId.Contains("FAMI_")).Select(m => m.ItemId).ToList();

                foreach (var itemGroupLevelStringId in compositionItemGroups)
                {
                    compositionItems.AddRange(GlobalVars.GlobalListItemBE.Where(g => g.GroupId.ToString() == itemGroupLevelStringId.Split('_')[1]).Select(g => g.KeyId).ToList());
                }
                
                // Quantities of the menu's existing children that belong to this level are summed
                // as the used part of the quota.
                foreach (var menuItem in menu.ChildrenMenu)
                {
                    if (compositionItems.Contains(menuItem.ItemKeyId))
                    {
                        menuItemQuantity += menuItem.Quantity;
                    }
                }

                // The quota is `menu.Quantity * LineItems`; for example, 2 menus with `LineItems`
                // 1 and one drink already in give a free quantity of 1.
                if (menu.Quantity * composition.LineItems > menuItemQuantity)
                {
                    var difQuantity = (menu.Quantity * composition.LineItems) - menuItemQuantity;
                    // The whole body fits in the free slots, so the body itself becomes a child of
                    // the menu.
                    if (body.Quantity <= difQuantity)
                    {
                        // A family slot flagged `IsFamiNZeroPrice` takes the item's `RetailPrice1`
                        // (0 when the item is not found); every other slot takes the composition's
                        // `ItemPrice`.
                        if (composition.ItemId.Contains("FAMI_") && composition.IsFamiNZeroPrice)
                        {
                            body.RetailPrice = item?.RetailPrice1 ?? 0;
                        }
                        else
                        {
                            body.RetailPrice = composition.ItemPrice;
                        }

                        body.OriginalRetailPrice = body.RetailPrice;

                        // A fresh `SortKey`, plus the menu's `SortLevel` and `Discount`, tie the
                        // line to the menu; `LoadCurrentOrder` and `AddTotalMenuValue` find a
                        // sub-line's menu by `SortLevel`.
                        body.SortKey = StringUtils.GetUniqueId(false);
                        body.SortLevel = menu.SortLevel;
                        body.Discount = menu.Discount;
                        documentBodyBO.RecalculateBody(body);
                        menu.ChildrenMenu.Add(body);

                        // A failure while reprocessing the menu is only written to the console, so
                        // the insert and the updates below still run.
                        try
                        {
                            documentBodyBO.ProcessMenuDocumentBodys(menuAuxDataProvider.AssignOriginalPrice(menu));
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                        }

                        // The new line is inserted in the terminal table, and its original price
                        // is saved as auxiliary data keyed by `Guid`, the record read back at the
                        // start of later calls.
                        salesDocumentProvider.DocumentBodyInsert(body, $"TmpDocumentsBodys{IniFile.Terminal}");
                        menuAuxDataProvider.Save(new MenuAuxiliaryData { Guid = body.Guid, Price = new Price { TaxIncludedPrice = body.OriginalRetailPrice }, TableId = body.SaleZoneAreaObjectId }, true);
                        //Update father
                        documentBodyBO.RecalculateBody(menu);

                        // After recalculation, the menu head row in `TmpDocumentsTables` is
                        // updated with the new totals.
                        salesDocumentProvider.DocumentBodyUpdate(menu, "TmpDocumentsTables");

                        foreach (var subMenuItem in menu.ChildrenMenu)
                        {
                            if (subMenuItem.Guid == body.Guid) {
                                continue;
                            }

                            // Each other child is updated in `TmpDocumentsTables` first; zero
                            // affected rows means it is not there, so the same update is retried
                            // on this terminal's table. The new line is skipped because it was
                            // just inserted.
                            if (salesDocumentProvider.DocumentBodyUpdateByGuid(subMenuItem, "TmpDocumentsTables") == 0)
                            {
                                salesDocumentProvider.DocumentBodyUpdateByGuid(subMenuItem, $"TmpDocumentsBodys{IniFile.Terminal}");
                            }
                        }
                        return true;
                    }
                    else
                    {
                        // The body is larger than the free quantity, so it is split: with a free
                        // quantity of 1 and a body quantity of 3, the body keeps 2 and a clone of
                        // 1 joins the menu.
                        body.Quantity -= difQuantity;

                        documentBodyBO.RecalculateBody(body);

                        // The clone gets the free quantity and is then priced, keyed and persisted
                        // exactly as the whole body is in the branch above.
                        var childBody = body.Clone(true);
                        childBody.Quantity = difQuantity;
                        if (composition.ItemId.Contains("FAMI_") && composition.IsFamiNZeroPrice)
                        {
                            childBody.RetailPrice = item?.RetailPrice1 ?? 0;
                        }
                        else
                        {
                            childBody.RetailPrice = composition.ItemPrice;
                        }

                        childBody.OriginalRetailPrice = childBody.RetailPrice;

                        childBody.SortKey = StringUtils.GetUniqueId(false);
                        childBody.SortLevel = menu.SortLevel;
                        childBody.Discount = menu.Discount;
                        documentBodyBO.RecalculateBody(childBody);
                        menu.ChildrenMenu.Add(childBody);

                        try
                        {
                            documentBodyBO.ProcessMenuDocumentBodys(menuAuxDataProvider.AssignOriginalPrice(menu));
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                        }

                        salesDocumentProvider.DocumentBodyInsert(childBody, $"TmpDocumentsBodys{IniFile.Terminal}");
                        menuAuxDataProvider.Save(new MenuAuxiliaryData { Guid = childBody.Guid, Price = new Price { TaxIncludedPrice = childBody.OriginalRetailPrice }, TableId = childBody.SaleZoneAreaObjectId }, true);
                        //Update father
                        documentBodyBO.RecalculateBody(menu);

                        salesDocumentProvider.DocumentBodyUpdate(menu, "TmpDocumentsTables");

                        foreach (var subMenuItem in menu.ChildrenMenu)
                        {
                            if (subMenuItem.Guid == childBody.Guid)
                            {
                                continue;
                            }

                            if (salesDocumentProvider.DocumentBodyUpdateByGuid(subMenuItem, "TmpDocumentsTables") == 0)
                            {
                                salesDocumentProvider.DocumentBodyUpdateByGuid(subMenuItem, $"TmpDocumentsBodys{IniFile.Terminal}");
                            }
                        }

                        // Whatever quantity the body still holds is carried on to the next menu in
                        // the loop.
                        if (body.Quantity <= 0)
                        {
                            return true;
                        }
                    }
                }
            }

            // Reaching here means no menu took the whole remaining quantity; any split portions
            // already inserted stay in place, and `body` keeps its reduced quantity.
            return false;
        }

        /// <summary>
        /// Add a complement to the last body to the list.
        /// This is used to add complements or additional items to a main item.
        /// </summary>
        /// <param name="documentBodyBO">the documentBodyBO</param>
        /// <param name="parentBody">the parent body for this complement</param>
        /// <param name="complementKeyId">The complement item KeyId</param>
        /// <param name="quantity">the quantity of this complement</param>
        public void AddComplement(DocumentBodyBO documentBodyBO, DocumentBodyBE parentBody, string complementKeyId, decimal quantity, bool showOnGroupedList = true)
        {
            // The complement is resolved by `KeyId` and passed on; `SingleOrDefault` throws if two
            // catalogue items share that key.
            var complement = GlobalVars.GlobalListItemBE.SingleOrDefault(o => o.KeyId == complementKeyId);
            AddComplement(documentBodyBO, parentBody, complement, quantity);
        }

        /// <summary>
        /// Add a complement to the last body to the list.
        /// This is used to add complements or additional items to a main item.
        /// </summary>
        /// <param name="documentBodyBO">the documentBodyBO</param>
        /// <param name="parentBody">the parent body for this complement</param>
        /// <param name="complement">The complement item KeyId</param>
        /// <param name="quantity">the quantity of this complement</param>
        public void AddComplement(DocumentBodyBO documentBodyBO, DocumentBodyBE parentBody, ItemBE complement, decimal quantity, bool showOnGroupedList = true, Guid? complementGuid = null)
        {
            DocumentBodyBE complementBody = null;
            DocumentBodyBE newBody = null;
            // Stays 0 when there is no parent or the parent is not a group head; 0 later means
            // "generate a new sort key".
            int lastSortKey = 0;
            int parentBodyItemGroupId = 0;
            // Every body this method creates is level 1.
            int sortLevel = 1;

            SalesDocumentProvider salesDocumentProvider = new SalesDocumentProvider(documentBodyBO.CurrentDb);

            if (parentBody != null)
            {
                parentBodyItemGroupId = parentBody.ItemGroupId;

                //check if the parent body changed and get the new sortKey to have one unique complement body
                if (parentBody.SortLevel != 1)
                {
                    // A parent above level 1 keeps its own `SortKey`; a level-1 parent instead
                    // uses `GetLastBodySortKey`, the sort key of the last line in its group, so
                    // the complement attaches to the most recent instance.
                    lastSortKey = parentBody.SortKey;
                }
                else
                {
                    lastSortKey = GetLastBodySortKey(parentBody);
                }
                
                // A complement already present with the same item, description and sort key is
                // reused, and the last match wins.
                var complements = _newList.Where(o => o.ItemKeyId == complement.KeyId && o.ItemDescription == complement.Description && o.SortKey == lastSortKey).ToList();

                if (complements != null && complements.Count > 0)
                {
                    complementBody = complements[complements.Count - 1];
                }

                if (complementBody != null)
                {
                    // `quantity` may be negative; if the result is exactly 0 (2 plus −2, for
                    // example), the body leaves both lists and the temporary table, and a
                    // menu-type complement also removes its menu rows at its `SortLevel`.
                    complementBody.Quantity += quantity;

                    if (complementBody.Quantity == 0)
                    {
                        RemoveBodyFromList(documentBodyBO, _newList, complementBody);
                        RemoveBodyFromList(documentBodyBO, parentBody.ChildList, complementBody);
                        salesDocumentProvider.DocumentBodyDelete(complementBody, $"TmpDocumentsBodys{IniFile.Terminal}");
                        
                        if (complementBody.ItemType == (int)ItemType.Menu) {
                            documentBodyBO.DeleteMenu($"TmpDocumentsBodys{IniFile.Terminal}", complementBody.SortLevel);
                        }
                    }
                    else
                    {
                        salesDocumentProvider.DocumentBodyUpdate(complementBody, $"TmpDocumentsBodys{IniFile.Terminal}");
                    }

                    // The existing complement was changed in place, so no new body is created.
                    ReorderGroupedList();
                    return;
                }
            }
            else
            {
                // if we have parent body it's not show for a grouped 
                if (complement.GroupOnOrders)
                {
                    // Without a parent, only `GroupOnOrders` items merge, and they merge with the
                    // last matching body in `_newList` whatever its sort key.
                    complementBody = _newList.LastOrDefault(o => o.ItemKeyId == complement.KeyId && o.ItemDescription == complement.Description && complement.GroupOnOrders == true);
                }
            }

            // Only the no-parent branch can reach this with a match, since the parent branch
            // returned already.
            if (complementBody != null)
            {
                complementBody.Quantity += quantity;
                salesDocumentProvider.DocumentBodyUpdate(complementBody, $"TmpDocumentsBodys{IniFile.Terminal}");
            }
            else
            {
                newBody = new DocumentBodyBE();
                // A supplied `Guid` is kept so later lookups by that `Guid`, such as
                // `UpdateComplement`'s search of `_newList`, find this body.
                if (complementGuid != null)
                {
                    newBody.Guid = complementGuid.Value;
                }
                newBody.Id = 0;

                if (parentBody != null)
                {
                    newBody.ParentGuid = parentBody.Guid;
                }

                // The table comes from `GlobalBoardNumber`, not from the parent body.
                newBody.SaleZoneAreaObjectId = GlobalVars.GlobalBoardNumber;

                // Sharing the parent's sort key keeps the complement with its main line;
                // `GetMainItemBodyWithSortKey` skips complement types when it searches by that
                // key.
                if (lastSortKey > 0)
                    newBody.SortKey = lastSortKey;
                else
                    newBody.SortKey = StringUtils.GetUniqueId(false);

                // The complement inherits the parent's group when there is one, otherwise it uses
                // its own catalogue group.
                if (parentBodyItemGroupId > 0)
                    newBody.ItemGroupId = parentBodyItemGroupId;
                else
                    newBody.ItemGroupId = complement.GroupId;

                newBody.ItemKeyId = complement.KeyId;
                newBody.ItemDescription = complement.Description;
                newBody.ItemType = complement.ItemType;
                newBody.SortLevel = sortLevel;
                newBody.RetailPrice = 0;
                newBody.Quantity = quantity;
                newBody.CreationUserId = CurrentUserId;
                newBody.Terminal = IniFile.Terminal;

                // The bar falls back to the terminal configuration when `GlobalBar` is 0; the same
                // rule is used in `GetBodyWithItem` and `AddBodyToActiveOrder`.
                if (GlobalVars.GlobalBar > 0)
                    newBody.Bar = GlobalVars.GlobalBar;
                else
                    newBody.Bar = IniFile.TerminalConfiguration.Bar;

                newBody.SortNumber = 1;
                newBody.Discount = "";

                // The body's `ChildList` starts with a clone of itself, giving the same
                // head-plus-line layout that `AddBodyToActiveOrder` builds for new heads.
                newBody.ChildList.Add(newBody.Clone());

                salesDocumentProvider.DocumentBodyInsert(newBody, $"TmpDocumentsBodys{IniFile.Terminal}");

                _newList.Add(newBody);

                // `sortLevel` is always 1 here, so `showOnGroupedList` alone decides whether the
                // body is displayed.
                if (newBody.SortLevel == 1 & showOnGroupedList)
                {
                    _groupedList.Add(newBody);
                }
            }

            ReorderGroupedList();
        }

        public void AddComplement(DocumentBodyBO documentBodyBO, DocumentBodyBE body, SalesDocumentDetailComponent compositeDetail, bool showOnDetailList = false, Guid? compositeGuid = null)
        {
            // `showOnDetailList` defaults to false, so complements added from a composite detail
            // stay out of `_groupedList` unless the caller asks otherwise.
            AddComplement(documentBodyBO, body, compositeDetail.Item, compositeDetail.Quantity, showOnDetailList, compositeGuid);
        }

        public void UpdateComplement(DocumentBodyBO documentBodyBO, DocumentBodyBE body, SalesDocumentDetailComponent compositeDetail)
        {
            SalesDocumentProvider salesDocumentProvider = new SalesDocumentProvider(documentBodyBO.CurrentDb);

            // The detail is matched to an existing body by `Guid`; no match means it is treated as
            // a new body.
            var tempBody = _newList.Find(o => o.Guid == compositeDetail.Guid);

            if (tempBody == null)
            {
                // new body
                tempBody = new DocumentBodyBE();
                tempBody.FillFromBodyComponent(compositeDetail, body, false);
                tempBody.Quantity = compositeDetail.Quantity;

                // A new detail with zero quantity only issues a delete against the temporary
                // table, and nothing is added to the lists.
                if (tempBody.Quantity == 0)
                {
                    salesDocumentProvider.DocumentBodyDelete(tempBody, $"TmpDocumentsBodys{IniFile.Terminal}");
                    return;
                }

                // The self-clone in `ChildList` mirrors the layout used by `AddComplement`.
                tempBody.ChildList.Add(tempBody.Clone());

                salesDocumentProvider.DocumentBodyInsert(tempBody, $"TmpDocumentsBodys{IniFile.Terminal}");

                _newList.Add(tempBody);

                // A new body is added to `_newList` only, so `_groupedList` is neither extended
                // nor reordered here.
                return;
            }

            // The detail's quantity replaces the old one rather than being added to it, and the
            // body is re-parented to the detail's `ParentGuid`.
            tempBody.Quantity = compositeDetail.Quantity;
            tempBody.ParentGuid = compositeDetail.ParentGuid;

            // A zero quantity removes the body exactly as `AddComplement` does, including the menu
            // rows of a menu-type body.
            if (tempBody.Quantity == 0)
            {
                RemoveBodyFromList(documentBodyBO, _newList, tempBody);
                RemoveBodyFromList(documentBodyBO, body.ChildList, tempBody);
                salesDocumentProvider.DocumentBodyDelete(tempBody, $"TmpDocumentsBodys{IniFile.Terminal}");
                
                if (tempBody.ItemType == (int)ItemType.Menu) {
                                      documentBodyBO.DeleteMenu($"TmpDocumentsBodys{IniFile.Terminal}", tempBody.SortLevel);
                }
            }
            else 
            {
                salesDocumentProvider.DocumentBodyUpdate(tempBody, $"TmpDocumentsBodys{IniFile.Terminal}");
            }

            ReorderGroupedList();
        }

        /// <summary>
        /// Get the most recent body that has the item selected and return it. 
        /// This is used when a bargun is present, so the item to add will be the most recent.
        /// </summary>
        /// <param name="itemKeyId">The item key id</param>
        /// <returns></returns>
        public DocumentBodyBE GetBodyWithItem(string itemKeyId)
        {
            // A `GlobalBar` of 0 means no bar is selected, so the terminal's configured bar is
            // used.
            var bar = GlobalVars.GlobalBar;
            if (bar == 0)
            {
                bar = IniFile.TerminalConfiguration.Bar;
            }
            return GetBodyWithItem(itemKeyId, CurrentUserId, bar);
        }

        
        /// <summary>
        /// Get the most recent body that has the item selected and return it. 
        /// This is used when a bargun is present, so the item to add will be the most recent.
        /// </summary>
        /// <param name="itemKeyId">The item key id</param>
        /// <returns></returns>
        public DocumentBodyBE GetBodyWithItem(string itemKeyId, int employeeId)
        {
            var bar = GlobalVars.GlobalBar;
            if (bar == 0)
            {
                bar = IniFile.TerminalConfiguration.Bar;
            }
            return GetBodyWithItem(itemKeyId, employeeId, bar);
        }

        /// <summary>
        /// Get the most recent body that has the item selected and return it. 
        /// This is used when a bargun is present, so the item to add will be the most recent.
        /// </summary>
        /// <param name="itemKeyId">The item key id</param>
        /// <returns></returns>
        public DocumentBodyBE GetBodyWithItem(string itemKeyId, int employeeId, int bar)
        {
            // The search runs from the end of `_groupedList` for the last head with this item and
            // returns the last line of its `ChildList`, the most recently added one; null when no
            // head has the item.
            int index = _groupedList.FindLastIndex(o => o.ItemKeyId == itemKeyId);
            if (index > -1)
            {
                return _groupedList[index].ChildList[_groupedList[index].ChildList.Count - 1];
            }

            return null;
        }
        /// <summary>
        /// Get a specific body from the selected list
        /// </summary>
        /// <param name="list">The list of the bodies</param>
        /// <param name="sortkeyToFind">the sortKey to find</param>
        /// <returns></returns>
        public DocumentBodyBE GetMainItemBodyWithSortKey(List<DocumentBodyBE> list, int sortkeyToFind)
        {
            foreach (var body in list)
            {
                // Entries with children are searched recursively, depth first, and a match found
                // there is returned at once.
                if (body.ChildList != null && body.ChildList.Count > 0)
                {
                    // A line with children is searched through them; the next lines follow when
                    // the sort key is not among them.
                    DocumentBodyBE found = GetMainItemBodyWithSortKey(body.ChildList, sortkeyToFind);
                    if (found != null)
                    {
                        return found;
                    }
                    continue;
                }

                // The first childless entry ends the loop: the result is the last body in the
                // whole current list with the sort key that is not a complement type, or null. For
                // a list `[A(with children), B, C]`, A's children are searched first, then the
                // last match over A, B and C is returned on reaching B.
                return list.LastOrDefault(o => o.SortKey == sortkeyToFind && o.ItemType != (int)ItemType.Complement && o.ItemType != (int)ItemType.ComplementScreen);
            }
            return null;
        }

        /// <summary>
        /// Get the list of documents bodies
        /// </summary>
        /// <returns></returns>
        public List<DocumentBodyBE> GetList()
        {
            // The live list is returned, so changes made by callers affect this controller
            // directly.
            return _groupedList;
        }

        /// <summary>
        /// Get the list without the groups
        /// </summary>
        /// <returns></returns>
        public List<DocumentBodyBE> GetOriginalList()
        {
            return _originalList;
        }

        /// <summary>
        /// Get the id of the last body for the selected body
        /// </summary>
        /// <param name="body"></param>
        /// <returns></returns>
        public int GetLastBodySortKey(DocumentBodyBE body)
        {
            // Only group heads are found here; any other body yields 0, which makes
            // `AddComplement` generate a new sort key.
            var index = _groupedList.IndexOf(body);
            if (index > -1)
            {
                if (_groupedList[index].ChildList != null && _groupedList[index].ChildList.Count > 0)
                {
                    return _groupedList[index].ChildList[_groupedList[index].ChildList.Count - 1].SortKey;
                }

                // A head with an empty or null `ChildList` falls back to its own sort key.
                return _groupedList[index].SortKey;
            }

            return 0;
        }

        public void UpdateDiscounts(DbUniversal dbContext, decimal percentage)
        {
            DocumentBodyBO documentBodyBO = new DocumentBodyBO(dbContext);

            // The percentage is written to `DiscountValue` of each head and child whose item type
            // allows discounts, and each group's totals are recalculated afterwards.
            _groupedList.ForEach(body =>
            {
                if (((ItemType)body.ItemType).CanApplyDiscount())
                {
                    body.DiscountValue = percentage;
                }

                body.ChildList.ForEach(childBody =>
                {
                    if (((ItemType)childBody.ItemType).CanApplyDiscount())
                    {
                        childBody.DiscountValue = percentage;
                    }
                });

                RecalculateGroupedBodies(documentBodyBO, body);
            });

            // The change event is raised only when there is at least one line.
            if (_groupedList.Count > 0)
            {
                OnListChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Load the current status of the order. This is used when the order is resumed.
        /// </summary>
        /// <param name="list"></param>
        public void LoadCurrentOrder(List<DocumentBodyBE> list, DbUniversal dbContext, bool cleanUp = true)
        {
            // Passing false for `cleanUp` appends the loaded bodies to the current lists instead
            // of replacing them.
            if (cleanUp)
            {
                CleanUp();
            }

            if (list != null && list.Count > 0)
            {
                DocumentBodyBO documentBodyBO = new DocumentBodyBO(dbContext);
                foreach (var item in list)
                {
                    // Menu sub-lines are not shown as lines; their `Total` goes to the menu head
                    // with the same `SortLevel`, so a head must come before its sub-lines in
                    // `list` or their totals are lost.
                    if (item.SortLevel > 1 && item.ItemType != (int)ItemType.Menu)
                    {                        
                        AddTotalMenuValue(item);
                        continue;
                    }

                    // With `isNew` true, each line is stamped with this terminal, bar and user and
                    // added to `_newList`.
                    AddBodyToActiveOrder(item, true, documentBodyBO);
                }
                ReorderGroupedList();
                OnListChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Load the current status of the order. 
        /// This is used when an order is loaded. This will add the items to the grouped list, but will not add the
        /// items to the list that needs to be sent to the database later.
        /// </summary>
        /// <param name="list"></param>
        public void LoadSentOrders(List<DocumentBodyBE> list, DbUniversal dbContext)
        {
            // Grand values and the lists are always cleared before a sent order is loaded.
            ClearGrandValues();
            CleanUp();

            if (list != null && list.Count > 0)
            {
                DocumentBodyBO documentBodyBO = new DocumentBodyBO(dbContext);
                foreach (var item in list)
                {
                    // Only `Complement`-type bodies are skipped here; `ComplementScreen` bodies
                    // still load.
                    if (item.ItemType != (int)ItemType.Complement)
                    {
                        if (item.SortLevel > 1 && item.ItemType != (int)ItemType.Menu)
                        {
                            AddTotalMenuValue(item);
                            continue;
                        }

                        AddBodyToActiveOrder(item, false, documentBodyBO);
                    }
                }
                ReorderGroupedList();
                OnListChanged(this, new EventArgs());
            }
        }

        public void AddTotalMenuValue(DocumentBodyBE b)
        {
            // The first menu head with the same `SortLevel` receives the total; if there is none,
            // the amount is dropped.
            DocumentBodyBE menu = _groupedList.FirstOrDefault(o => o.SortLevel == b.SortLevel && o.ItemType == (int)ItemType.Menu);
            if (menu != null)
            {
                menu.Total += b.Total;
            }
        }

        private void AddBodyToActiveOrder(DocumentBodyBE b, bool isNew, DocumentBodyBO documentBodyBO)
        {
            // check if the new body exists already in the list
            // this search cannot be done for certain items like:
            // Composition
            // Has Attributes
            var item = GlobalVars.GlobalListItemBE.SingleOrDefault(o => o.KeyId == b.ItemKeyId);

            DocumentBodyBE srchBody = null;

            // can be improve a lot, by precalculating this dates
            if (item != null && item.GroupOnOrders && item.KeyId != "9017" && !item.IsInformativeEcoTax() && !item.IsUndeductableEcoTax() &&
                item.ItemType != (int)ItemType.Menu && item.ItemType != (int)ItemType.Pizza && item.AttributeInfo.HasAttributes == false)
            {
                if (item.ItemType == (int)ItemType.Complement || item.ItemType == (int)ItemType.ComplementScreen)
                {
                    // A complement joins a group only when its sort key matches, so it stays under
                    // the same main line.
                    srchBody = _groupedList.LastOrDefault(o => o.ItemKeyId == b.ItemKeyId && o.ItemDescription == b.ItemDescription && o.SortKey == b.SortKey);
                }
                else
                {
                    // Other lines must match on item, price, description, discount and `CanChange`
                    // to share a group.
                    var checkList = _groupedList.Where(o => o.ItemKeyId == b.ItemKeyId && o.RetailPrice == b.RetailPrice
                        && o.ItemDescription == b.ItemDescription && o.Discount == b.Discount
                        && o.CanChange() == b.CanChange()).ToList();

                    if (checkList != null && checkList.Count > 0)
                    {
                        //Check if it already exists in the front base array
                        for (int i = 0; i < checkList.Count; i++)
                        {
                            // A candidate whose sort key is also used by a complement is passed
                            // over, keeping lines with complements separate; for example, with two
                            // coffee heads where the first has a sugar complement on its key, the
                            // second head is chosen.
                            if (_groupedList.LastOrDefault(o => o.SortKey == checkList[i].SortKey && (o.ItemType == (int)ItemType.Complement || o.ItemType == (int)ItemType.ComplementScreen)) == null)
                            {
                                srchBody = checkList[i];
                                break;
                            }
                        }
                    }
                }
            }

            // the new body is found
            if (srchBody != null)
            {
                // In this branch `b` itself is stored as a child of the matching head, and the
                // group's totals are then recalculated.
                b.Parent = srchBody;    //set parent
                srchBody.ChildList.Add(b);
                if (isNew)
                {
                    b.Terminal = IniFile.Terminal;

                    if (GlobalVars.GlobalBar > 0)
                        b.Bar = GlobalVars.GlobalBar;
                    else
                        b.Bar = IniFile.TerminalConfiguration.Bar;

                    b.CreationUserId = CurrentUserId;
                    _newList.Add(b);
                }
                RecalculateGroupedBodies(documentBodyBO, srchBody);
            }
            else
            {
                // there isn't any body, so we copy and add to all lists
                DocumentBodyBE body1;
                DocumentBodyBE body2;

                // With no match, `body1` becomes the new head and `body2` its first line; both are
                // clones of `b`, so `b` itself is not placed in the lists, and both share `b`'s
                // `ChildrenMenu` entries.
                body1 = b.Clone();

                // main body
                body2 = b.Clone();
                body2.ChildrenMenu.AddRange(b.ChildrenMenu);

                body1.ChildrenMenu.AddRange(b.ChildrenMenu);

                body2.Parent = body1;
                if (isNew)
                {
                    body2.Terminal = IniFile.Terminal;

                    if (GlobalVars.GlobalBar > 0)
                        body2.Bar = GlobalVars.GlobalBar;
                    else
                        body2.Bar = IniFile.TerminalConfiguration.Bar;

                    body2.CreationUserId = CurrentUserId;
                    _newList.Add(body2);

                    // The head copies the stamps of its line so both show the same terminal, bar
                    // and user.
                    body1.Terminal = body2.Terminal;
                    body1.Bar = body2.Bar;
                    body1.CreationUserId = body2.CreationUserId;
                }
                // The new head is appended without a recalculation; callers reorder and raise the
                // change event afterwards.
                body1.ChildList.Add(body2);
                _groupedList.Add(body1);
            }
        }
    }
}
