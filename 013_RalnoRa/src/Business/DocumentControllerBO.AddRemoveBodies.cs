/*
 * Adds, merges and removes sale lines of a document, keeping three things in step: the in-memory
 * _newList of unsent lines, the _groupedList of grouped lines, and the rows of the per-terminal
 * "TmpDocumentsBodys" table. An added line first cancels pending negative-quantity lines of the
 * same item key. It then either merges into a matching grouped line chosen by GetCorrectSortKey,
 * or is stored as a new line and placed by AddBodyToGroupedList. Removal tries progressively
 * looser candidate lists, from the exact sort key to the user's own entries and finally any entry
 * of the item, and checks the user's privileges on the way. Menu child additions and quantity
 * changes update the unsent menu and its grouped copy, write the affected rows and raise
 * OnListChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

using RalnoRa.Entities;
using static RalnoRa.Entities.CommonStructures;

using RalnoRa.Utils.Exceptions;
using static RalnoRa.Utils.Localization;

using RalnoRa.Utils;

using RalnoRa.Data;

namespace RalnoRa.Business
{
    public partial class DocumentControllerBO : IDocumentVisualization
    {
        #region public methods

        /// <summary>
        /// Add Document Body
        /// </summary>
        /// <param name="body"></param>
        /// <param name="item"></param>
        /// <param name="selectedParent"></param>
        /// <param name="documentBodyBO"></param>
        public void AddDocumentBody(DocumentBodyBE body, ItemBE item, DocumentBodyBE selectedParent = null, DocumentBodyBO documentBodyBO = null)
        {
            // When no DocumentBodyBO is passed, one is built on a clone of the current database,
            // and that same instance is used for every recalculation and write below.
            if (documentBodyBO == null)
            {
                documentBodyBO = new DocumentBodyBO(Data.Db.CurrentDatabase.Clone());
            }

            // Outside Brazil a menu line's retail price is set to 0 and its amounts recalculated
            // before any netting or merging reads them.
            if (body.ItemType == (int)ItemTypeEnum.Menu && !GlobalVars.GlobalIsBrazil)
            {
                body.RetailPrice = 0;
                documentBodyBO.RecalculateBody(body);
            }

            // With the terminal's AssignToMenu option, a top-level line (SortLevel 1) of a
            // non-menu item may be taken over by AssignToMenu. When that returns true the line is
            // fully handled and nothing below runs, including the eco-tax step.
            if (IniFile.TerminalConfiguration.TerminalMisc.AssignToMenu && body.SortLevel == 1 &&
                item.ItemType != (int)ItemTypeEnum.Menu)
            {

                if (AssignToMenu(body, item, selectedParent))
                    return;

            }

            // Pending negative quantities of the same item key are netted off body.Quantity first.
            // A false result means nothing is left to add, and the eco-tax step is skipped as
            // well.
            if (ProcessPendingDeletionsInTemporaryBodies(documentBodyBO, body) == false)
                return;

            // A line whose quantity is 0 here, for example after netting, is neither stored nor
            // merged, but the eco-tax step below still runs for it.
            if (body.Quantity != 0)
            {
                DocumentBodyBE existantBody = null;
                documentBodyBO.RecalculateBody(body);
                // GetCorrectSortKey gives either 0 with existantBody null, meaning a new line, or
                // the sort key of a grouped line this one can merge into.
                body.SortKey = GetCorrectSortKey(body, item, out existantBody);

                // New Item -> Insert
                if (existantBody == null)
                {
                    // The stored line is a clone added as a child of body, with body as its
                    // parent, so body acts as the grouped line and its ChildList holds the
                    // individual entries. After AddBody, the clone's sort key and Id are copied
                    // back so both refer to the same stored row.
                    DocumentBodyBE newBody = body.Clone();
                    newBody.Parent = body;
                    body.ChildList.Add(newBody);

                    AddBody(newBody, documentBodyBO);

                    // set the Id of the returned body to the Id of the refered body
                    body.SortKey = newBody.SortKey;
                    body.Id = newBody.Id;
                    // body itself, not the stored clone, is what enters the grouped list.
                    AddBodyToGroupedList(body);
                }
                else // Exists -> Update
                {
                    // Merge case: body becomes an entry under the existing grouped line,
                    // UpdateBody applies its quantity, and the grouped line's totals are
                    // recalculated. The existing line, not body, is remembered as the last grouped
                    // body.
                    body.Parent = existantBody;
                    UpdateBody(documentBodyBO, body, body.Quantity);

                    RecalculateGroupedBodies(documentBodyBO, existantBody);
                    _lastGroupedBody = existantBody;
                }

                // Listeners are notified in both the insert and the merge case, before
                // OnItemAdded.
                OnListChanged(this, new EventArgs());
                OnItemAdded(documentBodyBO, body, item);
            }
            // Eco tax is applied only when the option is enabled and either the document
            // references dictionary is null or it has no key for this line's Guid.
            if (GlobalVars.GlobalXConfigBE.OtherConfigurations.AllowSalesWithEcoTax)
            {
                if (GlobalVars.GlobalDictionaryDocumentReferences == null ||
                    !GlobalVars.GlobalDictionaryDocumentReferences.ContainsKey(body.Guid))
                {
                    ApplyEcotaxToBody(body, item);
                }
            }
        }


        /// <summary>
        /// Inserts a document body into the _groupedList list in its correct order.
        /// </summary>
        /// <param name="body">Document body</param>
        private void AddBodyToGroupedList(DocumentBodyBE body)
        {
            // Check if the current item is a main or if its a Child of menu
            if ((body.SortLevel <= 1 || body.ItemType == (int)ItemTypeEnum.Menu) &&
                         (body.SortLevel >= 1 || body.ItemType == (int)ItemTypeEnum.MenuChild))
            {
                // if it is a simple item we can add it to the list.
                _groupedList.Add(body);
                // The condition admits three kinds of line: a line at SortLevel 1 of any type, a
                // Menu line above level 1, and a MenuChild line below level 1. These become
                // top-level entries, appended in arrival order.
                _lastGroupedBody = body;
                return;
            }
            // Find Parent
            DocumentBodyBE parent = null;
            // Try to find the Parent of this child (Parent is a Menu)
            // first in the list of menus
            var grandParent = _groupedList.FirstOrDefault(x => (x.SortLevel == body.SortLevel) &&
                                                               ((x.SortLevel > 1 && x.ItemType == (int)ItemTypeEnum.Menu) ||
                                                                (x.SortLevel < 1 && x.ItemType == (int)ItemTypeEnum.MenuChild)));

            // then in the child list of all the menus
            if (grandParent == null)
            {
                // With no grouped menu at the same SortLevel, the line goes into no grouped
                // collection; it is only remembered as the last grouped body.
                _lastGroupedBody = body;
                return;
            }
            // grandParent is the first grouped Menu (level above 1) or MenuChild (level below 1)
            // sharing the line's SortLevel. A line with a ParentGuid is placed next to its parent
            // inside that menu's ChildrenMenu.
            if (body.ParentGuid != Guid.Empty)
            {

                // The parent is either the grouped menu itself or one of its ChildrenMenu entries
                // with that Guid.
                var parentMenu = (grandParent.Guid == body.ParentGuid)
                    ? grandParent
                    : grandParent.ChildrenMenu.FirstOrDefault(x => x.Guid == body.ParentGuid);
                if (parentMenu != null)
                {
                    UpdateSortKeyToMatchParent(body, parentMenu);
                    // The line is inserted right after its parent. If the parent is not in that
                    // ChildrenMenu, as when it is the grouped menu itself, IndexOf returns -1 and
                    // the line goes to position 0.
                    int index = grandParent.ChildrenMenu.IndexOf(parentMenu);
                    grandParent.ChildrenMenu.Insert(index + 1, body);
                }
                else
                {
                    // A ParentGuid matching neither the menu nor its children appends the line at
                    // the end.
                    grandParent.ChildrenMenu.Add(body);
                }
            }
            else
            {
                grandParent.ChildrenMenu.Add(body);
            }

            // There is a parent then add the child to the parent child children list
            if ((parent = _groupedList.SelectMany(x => x.ChildList)
                                      .FirstOrDefault(x => x.SortLevel == body.SortLevel &&
                                                    ((x.SortLevel > 1 && x.ItemType == (int)ItemTypeEnum.Menu) ||
                                                     (x.SortLevel < 1 && x.ItemType == (int)ItemTypeEnum.MenuChild)))) != null)
            {
                // Separately, the first child entry of any grouped line that is a menu at the same
                // SortLevel also receives the line in its ChildrenMenu.
                parent.ChildrenMenu.Add(body);
            }
            _lastGroupedBody = body;
        }
        /// <summary>
        /// Returns the correct and unique Sortkey for the given body
        /// </summary>
        /// <param name="body"></param>
        /// <param name="item"></param>
        /// <param name="existantBody">Reference to the body with the resulting Sortkey</param>
        /// <returns></returns>
        private Int32 GetCorrectSortKey(DocumentBodyBE body, ItemBE item, out DocumentBodyBE existantBody)
        {
            existantBody = null;

            // Lines of a missing item, of an item not set to group on orders, or of a combo never
            // merge; 0 tells the caller to store a new line.
            if (item == null || !item.GroupOnOrders || item.ItemType == (int)ItemTypeEnum.Combo)
            {
                return 0;
            }

            // Check if item has same Itemkey, name, retail price
            //  and line discount
            var checkDocumentList = _groupedList.Where(o => o.ItemKeyId == body.ItemKeyId &&
                                                            o.ItemDescription == body.ItemDescription &&
                                                            o.RetailPrice == body.RetailPrice &&
                                                            o.Discount == body.Discount &&
                                                            o.DiscountValue == body.DiscountValue &&
                                                            o.Bar == body.Bar &&
                                                            o.CreationUserId == body.CreationUserId &&
                                                            o.SortLevel == body.SortLevel &&
                                                            o.AttributesCode == body.AttributesCode &&
                                                            o.CanChange() == body.CanChange()
                                                            ).ToList();

            // With KeepTableArrowOrders set, only candidates whose CreationDate is still
            // DateTime.MinValue stay eligible, so a candidate with any other creation date is
            // never merged into.
            if (checkDocumentList.Count > 0 &&
                IniFile.TerminalConfiguration.TerminalMisc.KeepTableArrowOrders)
            {   
                // Resolves #69466
                checkDocumentList = checkDocumentList.Where(o => o.CreationDate == DateTime.MinValue).ToList();
            }

            if (checkDocumentList.Count > 0)
            {
                // Candidates are tried in grouped-list order. The first one with no Print or
                // Submit marker line carrying the same sort key is chosen.
                for (int i = 0; i < checkDocumentList.Count; i++)
                {
                    // Check if it is Print or Submitted
                    var submittedItem = _groupedList.LastOrDefault(o => o.SortKey == checkDocumentList[i].SortKey &&
                        (o.ItemType == (int)ItemTypeEnum.Print || o.ItemType == (int)ItemTypeEnum.Submit));


                    // canjoin depends only on body, not on the candidate. When body's Guid is a
                    // key of the document references dictionary, no candidate can be chosen and 0
                    // is returned.
                    var canjoin = GlobalVars.GlobalDictionaryDocumentReferences == null ||
                                  !GlobalVars.GlobalDictionaryDocumentReferences.ContainsKey(body.Guid);

                    // It can only be included in the current list if it was a new item
                    // i.e. it has not been submitted yet, and can be joined
                    if (submittedItem == null && canjoin)
                    {
                        existantBody = checkDocumentList[i];
                        return existantBody.SortKey;
                    }
                }
            }

            // No joinable candidate: 0, with existantBody still null.
            return 0;
        }

        #endregion public methods

        #region private methods
        /// <summary>
        /// Nets body.Quantity against unsent lines of the same item key that are not menus, not
        /// flagged deleted and have a negative quantity. Those temporary rows are deleted or shrunk
        /// in the process. Returns false only when body.Quantity is 0 at the moment a pending line
        /// is about to be handled, and true otherwise.
        /// </summary>
        private bool ProcessPendingDeletionsInTemporaryBodies(DocumentBodyBO documentBodyBO, DocumentBodyBE body)
        {
            // List of Items to Remove from List
            List<DocumentBodyBE> temporaryDeletionItems = _newList.Where(o =>
                                                                         // Same ItemKey
                                                                         o.ItemKeyId == body.ItemKeyId &&
                                                                         // Dont mix deletionos of normal itens with Menu
                                                                         o.ItemType != (Int32)ItemTypeEnum.Menu &&
                                                                         // quantity minus
                                                                         o.Quantity < 0 &&
                                                                         // only those not deleted
                                                                         o.Deleted == false).ToList();

            // If the item key no longer appears in the grouped list, the pending lines are not
            // netted: all are flagged Deleted and the work list is emptied, so the loop below does
            // nothing and body is added in full.
            if (_newList.Count > 0 && temporaryDeletionItems.Count > 0)
            {
                // Check if itemkey does not exist in the _groupedList list (the one that still exists as item)
                if (_groupedList.LastOrDefault(o => o.ItemKeyId == body.ItemKeyId) == null)
                {


                    // In this case, mark all previous -qty deleted records as Deleted = true. 
                    // This prevents merging of -qty items with quantities below 0 in Body_send.
                    foreach (DocumentBodyBE bodyBE in temporaryDeletionItems)
                    {
                        bodyBE.Deleted = true;
                    }

                    temporaryDeletionItems.Clear();
                }

            }
            // The data provider is built on documentBodyBO's database, so its deletes and updates
            // go to the same context as the recalculations.
            SalesDocumentProvider DocumentDAO = new SalesDocumentProvider(documentBodyBO.CurrentDb);
            // The loop walks a separate list built with ToList, so removing entries from _newList
            // inside it does not disturb the iteration.
            foreach (DocumentBodyBE temporary in temporaryDeletionItems)
            {
                // Earlier pending lines have used up the whole quantity, or body arrived with
                // quantity 0 while pending lines exist.
                if (body.Quantity == 0)
                {
                    return false;
                }

                // Temporary [item]'s quantity is equal or smaller than -quantity to remove 
                if (Math.Abs(temporary.Quantity) <= body.Quantity)
                {
                    // Remove Equal or below -[quantity] to remove
                    _newList.Remove(temporary);

                    // Whole pending line absorbed. For example, body 3 against pending -2: the
                    // pending row leaves _newList and the table. A copy with quantity 2, Id 0 and
                    // no children is recalculated and added under the grouped line with that key,
                    // and body drops to 1.
                    DocumentBodyBE deletedTemporaryClone = temporary.Clone();
                    deletedTemporaryClone.ChildList = new List<DocumentBodyBE>();
                    deletedTemporaryClone.Id = 0;
                    deletedTemporaryClone.Quantity *= -1;

                    //If have parent, is combo or menu =>Remove from parent or from list
                    DocumentBodyBE mainBody = temporary.Parent ?? temporary;

                    // SR #17-42111
                    // if is a combo, it deletes the components inmediatly if delete the father
                    if (temporary.ItemType == (int) ItemTypeEnum.Combo)
                    {
                        // For a combo, its unsent component rows, matched by key, description, the
                        // combo's sort key and the combo's Guid as parent, are removed from
                        // _newList and from the temporary table together with it. The components
                        // are read from the pending line's parent when it has one.
                        if (mainBody.Components != null)
                        {
                            foreach (var component in mainBody.Components)
                            {
                                
                                // Find in unsent items
                                var componentBody = _newList.Find(o => o.ItemKeyId == component.ItemKeyId &&
                                                                       o.ItemDescription == component.Description &&
                                                                       o.SortKey == temporary.SortKey &&
                                                                       o.ParentGuid == temporary.Guid);
                                if (componentBody != null)
                                {
                                    _newList.Remove(componentBody);
                                    DocumentDAO.DocumentBodyDelete(componentBody,
                                                                   "TmpDocumentsBodys" +
                                                                   IniFile.Terminal);
                                }
                            }   
                        }
                    }
                    
                    
                    // The grouped target is looked up before any deletion. When none exists, the
                    // positive copy is recalculated but attached nowhere.
                    DocumentBodyBE bodyToUpdate = _groupedList.LastOrDefault(o => o.ItemKeyId == body.ItemKeyId);
                    // Delete Item row
                    DocumentDAO.DocumentBodyDelete(temporary,
                                                   "TmpDocumentsBodys" + IniFile.Terminal);

                    // If Item is a Menu or a menu child
                    if (temporary.ItemType == (int)ItemTypeEnum.Menu ||
                        temporary.ItemType == (int)ItemTypeEnum.MenuChild)
                    {
                        // For Menu and MenuChild rows, DeleteMenu is also called with the
                        // temporary table name and the row's SortLevel.
                        documentBodyBO.DeleteMenu("TmpDocumentsBodys" + IniFile.Terminal, temporary.SortLevel);
                    }

                    documentBodyBO.RecalculateBody(deletedTemporaryClone);

                    if (bodyToUpdate != null)
                    {
                        bodyToUpdate.ChildList.Add(deletedTemporaryClone);
                        RecalculateGroupedBodies(documentBodyBO, bodyToUpdate);
                    }

                    // temporary.Quantity is negative here, so this subtracts the absorbed amount
                    // from body.
                    body.Quantity += temporary.Quantity;
                }
                else //Temporary is greater than to remove
                {
                    // Pending line only partly absorbed. For example, pending -5 against body 3: a
                    // copy with quantity 3 and Id 0 is made, the pending line becomes -2, and body
                    // becomes 0, so any further pending line makes the method return false.
                    DocumentBodyBE cloneRemoved = temporary.Clone();

                    cloneRemoved.Id = 0;
                    cloneRemoved.Quantity = body.Quantity;

                    temporary.Quantity += body.Quantity;
                    body.Quantity += (-1 * body.Quantity);

                    documentBodyBO.RecalculateBody(temporary);


                    // A pending line brought to exactly 0 is deleted from the temporary table,
                    // with DeleteMenu for menu types; otherwise its new quantity is written back.
                    if (temporary.Quantity == 0)
                    {
                        DocumentDAO.DocumentBodyDelete(temporary,
                                                       "TmpDocumentsBodys" + IniFile.Terminal);
                        if (temporary.ItemType == (int)ItemTypeEnum.Menu || temporary.ItemType == (int)ItemTypeEnum.MenuChild)
                        {
                            documentBodyBO.DeleteMenu("TmpDocumentsBodys" + IniFile.Terminal, temporary.SortLevel);
                        }
                    }
                    else
                    {
                        DocumentDAO.DocumentBodyUpdate(temporary,
                                                       "TmpDocumentsBodys" + IniFile.Terminal);
                    }

                    // The copy goes under the pending line's Parent, which is dereferenced and so
                    // must be set for lines reaching this branch. The parent's grouped totals and
                    // the components are then recalculated.
                    temporary.Parent.ChildList.Add(cloneRemoved);
                    RecalculateGroupedBodies(documentBodyBO, temporary.Parent);

                    RecalculateComponents(documentBodyBO, temporary, body);
                }
            }

            return true;
        }
        #endregion private methods

        #region Old menu funcs

        /// <summary>
        /// The sign of quantityToRemove is ignored. After the privilege check, the removal itself
        /// is done by RemoveTemporaryBodies.
        /// </summary>
        public void RemoveFromDocumentBody(UserBE currentUser, DocumentBodyBE body, decimal quantityToRemove, DocumentBodyBO documentBodyBO = null)
        {
            quantityToRemove = Math.Abs(quantityToRemove);

            // With no user passed, the employee whose Id is CurrentUserId is taken from the global
            // list; SingleOrDefault yields null for no match and throws for several.
            if (currentUser == null)
            {
                currentUser = GlobalVars.GlobalListEmployee.SingleOrDefault(o => o.Id == CurrentUserId);
            }

            // Users without the register cancel privilege can only remove
            // quantities that have not been sent yet
            if (currentUser.RegisterCancel == false)
            {
                // Without RegisterCancel, the request must be covered by unsent lines with the
                // same key, description, price and equivalent discount. For example, removing 3
                // when the unsent matches hold 1 and 1 leaves 1, and the translated error is
                // thrown.
                var remainingToRemove = quantityToRemove;

                if (_newList.Count > 0)
                {
                    foreach (DocumentBodyBE saved in _newList)
                    {
                        if (saved.ItemKeyId == body.ItemKeyId && saved.ItemDescription == body.ItemDescription &&
                            saved.RetailPrice == body.RetailPrice && StringUtils.CompareDiscountString(saved.Discount, body.Discount))
                        {
                            remainingToRemove -= saved.Quantity;

                        }
                        // The coverage check runs after every unsent line, matching or not, and
                        // stops the scan once the request is covered.
                        if (remainingToRemove <= 0)
                        {
                            break;
                        }
                    }
                }

                if (remainingToRemove > 0)
                {
                    throw new Exception(Language.Translate(57));
                }
            }

            if (documentBodyBO == null)
            {
                // Unlike AddDocumentBody, the default DocumentBodyBO here uses Db.CurrentDatabase
                // itself rather than a clone.
                documentBodyBO = new DocumentBodyBO(Db.CurrentDatabase);
            }

            RemoveTemporaryBodies(documentBodyBO, currentUser, body, quantityToRemove);
        }



        /// <summary>
        /// Calls RemoveDocumentBody with progressively wider candidate lists and stops at the first
        /// call that returns true.
        /// </summary>
        private void RemoveTemporaryBodies(DocumentBodyBO documentBodyBO, UserBE currentUser, DocumentBodyBE body, decimal quantityToRemove)
        {
            // First pass: unsent lines with the same item key and sort key and a positive
            // quantity.
            List<DocumentBodyBE> itensByKey = _newList.Where(o => o.ItemKeyId == body.ItemKeyId &&
                                                                  o.SortKey == body.SortKey &&
                                                                  o.Quantity > 0).ToList();

            if (RemoveDocumentBody(documentBodyBO, itensByKey, body, quantityToRemove))
            {
                return;
            }


            // Items by Itemkey, e.g. allows removing 2 beers entered as 1 each 
            itensByKey.Clear();
            // For Menu and MenuChild lines this list stays empty, so the second pass is made with
            // no candidates.
            if (body.ItemType != (Int32)ItemTypeEnum.Menu && body.ItemType != (Int32)ItemTypeEnum.MenuChild)
            {
                itensByKey = _newList.Where(o => o.ItemKeyId == body.ItemKeyId &&
                                                                    o.ItemDescription == body.ItemDescription &&
                                                                    o.RetailPrice == body.RetailPrice &&
                                                                    StringUtils.CompareDiscountString(o.Discount, body.Discount) &&
                                                                    o.Quantity > 0).ToList();
            }

            if (RemoveDocumentBody(documentBodyBO, itensByKey, body, quantityToRemove))
            {
                return;
            }

            // Only Sales People or managers can remove others items
            if (currentUser == null ||
                (!currentUser.Supervisor && !currentUser.Manager &&
                !currentUser.RegisterCancel))
            {
                // Removing beyond the unsent lines requires Supervisor, Manager or RegisterCancel;
                // a null user is rejected the same way.
                throw new Exception(Language.Translate(57));
            }

            RemoveDocumentBodyForEmployeeBar(documentBodyBO, body, quantityToRemove);
        }
        /// <summary>
        /// Works on the child entries of the grouped line matching body. Each pass orders them
        /// newest CreationDate first.
        /// </summary>
        private void RemoveDocumentBodyForEmployeeBar(DocumentBodyBO documentBodyBO, DocumentBodyBE body, decimal quantityToRemove)
        {
            DocumentBodyBE firstBodyBE = FindBodyInList(_groupedList, body);

            // The global bar takes precedence; a value of 0 falls back to the terminal's
            // configured bar.
            int currentBar = GlobalVars.GlobalBar;
            if (currentBar == 0)
            {
                currentBar = IniFile.TerminalConfiguration.Bar;
            }


            // When no grouped line matches or it has no children, nothing is removed and no error
            // is raised.
            if (firstBodyBE == null || firstBodyBE.ChildList == null)
            {
                return;
            }
            // Pass one: entries created by the current user in the current bar.
            List<DocumentBodyBE> itensByKey = firstBodyBE.ChildList.Where(o => o.ItemKeyId == firstBodyBE.ItemKeyId &&
                                                                              o.CreationUserId == CurrentUserId &&
                                                                              o.Bar == currentBar
                                                                              ).OrderByDescending(o => o.CreationDate).ToList();



            if (RemoveDocumentBody(documentBodyBO, itensByKey, body, quantityToRemove))
            {
                return;
            }


            // If not found, then removes the ones I have inserted in another bar
            itensByKey =
            firstBodyBE.ChildList.Where(o => o.ItemKeyId == firstBodyBE.ItemKeyId &&
                                             o.CreationUserId == CurrentUserId).OrderByDescending(o => o.CreationDate).ToList();


            // Pass two: the current user's entries from any bar.
            if (RemoveDocumentBody(documentBodyBO, itensByKey, body, quantityToRemove))
            {
                return;
            }

            // Last pass: every child entry with the item key, whatever the user or bar.
            itensByKey =
                firstBodyBE.ChildList.Where(o => o.ItemKeyId == firstBodyBE.ItemKeyId).OrderByDescending(o => o.CreationDate).ToList();

            // Overwrite parent
            DocumentBodyBE parentMenu = itensByKey.Find(x => x.Guid == firstBodyBE.Guid);

            // The child entry sharing the grouped line's Guid gets its ChildrenMenu replaced by
            // the grouped line's ChildrenMenu before the final removal.
            if (parentMenu != null)
            {
                if (parentMenu.ChildrenMenu == null)
                {
                    parentMenu.ChildrenMenu = new List<DocumentBodyBE>();
                }
                parentMenu.ChildrenMenu.Clear();
                parentMenu.ChildrenMenu.AddRange(firstBodyBE.ChildrenMenu);

            }



            // The final pass is skipped for an empty list, and its result is not checked.
            if (itensByKey.Count > 0)
            {
                RemoveDocumentBody(documentBodyBO, itensByKey, body, quantityToRemove);
            }
        }
        #endregion

        #region Menus

        /// <summary>
        /// Adds a menu child to the menu at the child's SortLevel, in the unsent list and then in
        /// the grouped list, writing rows only once.
        /// </summary>
        public void AddChild(DocumentBodyBE child)
        {
            bool existBodyIsTemp = false;
            // The unsent menu is the first unsent line at the child's SortLevel with a positive
            // quantity, whatever its item type.
            DocumentBodyBE existTemporaryBody = _newList.FirstOrDefault(o => o.SortLevel == child.SortLevel && o.Quantity > 0);

            MenuAuxiliaryDataProvider menuAuxiliaryDataProvider = new MenuAuxiliaryDataProvider();
            SalesDocumentProvider salesDocumentProvider = new SalesDocumentProvider();

            if (existTemporaryBody != null)
            {
                existBodyIsTemp = true;

                if (existTemporaryBody.ChildrenMenu == null)
                {
                    existTemporaryBody.ChildrenMenu = new List<DocumentBodyBE>();
                }

                // In the unsent case, the menu's prices are processed first. The child row is then
                // inserted into the temporary table, its original retail price and table id are
                // saved as auxiliary data, and the menu row and its other children rows are
                // rewritten.
                existTemporaryBody.ChildrenMenu.Add(child);

                ProcessMenuWithOriginalPrice(existTemporaryBody);

                salesDocumentProvider.DocumentBodyInsert(child, "TmpDocumentsBodys" + IniFile.Terminal);
                menuAuxiliaryDataProvider.Save(new MenuAuxiliaryData()
                {
                    Guid = child.Guid,
                    Price = new Price() {TaxIncludedPrice = child.OriginalRetailPrice},
                    TableId = child.SaleZoneAreaObjectId}, true);
                salesDocumentProvider.DocumentBodyUpdate(existTemporaryBody, "TmpDocumentsBodys" + IniFile.Terminal);

                if (existTemporaryBody.ChildrenMenu != null)
                {
                    foreach (var children in existTemporaryBody.ChildrenMenu)
                    {
                        // The new child was just inserted, so it is not updated again.
                        if (children.Guid != child.Guid)
                        {
                            salesDocumentProvider.DocumentBodyUpdate(children, "TmpDocumentsBodys" + IniFile.Terminal);
                        }
                    }
                }
            }

            
            // Main Body
            DocumentBodyBE firstBodyBE = _groupedList.FirstOrDefault(o => o.SortLevel == child.SortLevel && o.Quantity > 0);

            // The Menu already exists in the list
            if (firstBodyBE != null)
            {
                if (firstBodyBE.ChildrenMenu == null)
                {
                    firstBodyBE.ChildrenMenu = new List<DocumentBodyBE>();
                }

                // The child is also added to the grouped menu's ChildrenMenu. Row writes happen
                // here only when no unsent menu was found, so the child row is inserted once.
                firstBodyBE.ChildrenMenu.Add(child);

                if (existBodyIsTemp == false)
                {
                    ProcessMenuWithOriginalPrice(firstBodyBE);

                    salesDocumentProvider.DocumentBodyInsert(child, "TmpDocumentsBodys" + IniFile.Terminal);
                    menuAuxiliaryDataProvider.Save(new MenuAuxiliaryData()
                    {
                        Guid = child.Guid,
                        Price = new Price() { TaxIncludedPrice = child.OriginalRetailPrice },
                        TableId = child.SaleZoneAreaObjectId
                    }, true);
                    // In this branch the menu row is updated in "TmpDocumentsTables" rather than
                    // the per-terminal bodies table.
                    salesDocumentProvider.DocumentBodyUpdate(firstBodyBE, "TmpDocumentsTables");

                    foreach (var children in firstBodyBE.ChildrenMenu)
                    {
                        var newrow = salesDocumentProvider.DocumentBodySelect(children.Guid,
                                                                              "TmpDocumentsBodys" + IniFile.Terminal);
                        // The new child is never passed to RecalculateQuantityWhenAddNewItem;
                        // every other child is recalculated against the grouped menu.
                        if (newrow != null && newrow.Quantity < 0 && newrow.Guid == child.Guid)
                        {
                            // A newly added row with negative quantity is left as it is
                        }
                        else if (children.Guid != child.Guid)
                        {
                            RecalculateQuantityWhenAddNewItem(children, firstBodyBE);
                        }
                    }
                }



            }

            // Listeners are notified even when no menu was found and the child was added nowhere.
            OnListChanged(this, new EventArgs());
        }


        /// <summary>
        /// Adds quantityToAdd either to a child of a Menu-type line at the child's SortLevel or to
        /// the menu itself, first on the unsent copy, then on the grouped one.
        /// </summary>
        public void AddQuantityInChild(DocumentBodyBE child, Int32 quantityToAdd)
        {
            Boolean existBodyIsTemp = false;
            MenuAuxiliaryDataProvider menuAuxiliaryDataProvider = new MenuAuxiliaryDataProvider();
            SalesDocumentProvider salesDocumentProvider = new SalesDocumentProvider();

            // Unlike AddChild, only Menu-type lines are considered; whether an unsent one exists
            // is passed to ProcessSentMenuItems as isNew.
            DocumentBodyBE existTemporaryBody = _newList.FirstOrDefault(o => o.SortLevel == child.SortLevel && o.Quantity > 0 && o.ItemType == (Int32)ItemTypeEnum.Menu);
            if (existTemporaryBody != null)
            {
                existBodyIsTemp = true;
                ProcessTemporaryMenuItems(existTemporaryBody, child, quantityToAdd, salesDocumentProvider);
            }

            // Main Body
            DocumentBodyBE firstBodyBE = _groupedList.FirstOrDefault(o => o.SortLevel == child.SortLevel && o.Quantity > 0 && o.ItemType == (Int32)ItemTypeEnum.Menu);

            // The Menu already exists in the list
            if (firstBodyBE != null)
            {
                ProcessSentMenuItems(firstBodyBE, child, quantityToAdd, existBodyIsTemp, salesDocumentProvider);
            }



            OnListChanged(this, new EventArgs());
        }
        // Funções auxiliares para reduzir a complexidade
        private void ProcessTemporaryMenuItems(DocumentBodyBE menuTemp, DocumentBodyBE child, Int32 quantityToAdd, SalesDocumentProvider salesDocumentProvider)
        {
            if (menuTemp.ChildrenMenu == null)
            {
                menuTemp.ChildrenMenu = new List<DocumentBodyBE>();
            }

            // The quantity goes to the matching child when there is one, otherwise to the menu
            // line itself.
            DocumentBodyBE existingChildMenuItem = FindMatchingChildItem(menuTemp, child);
        
            if (existingChildMenuItem != null){
                existingChildMenuItem.Quantity += quantityToAdd;
            }
            else
            {
                menuTemp.Quantity += quantityToAdd;
            }

            ProcessMenuWithOriginalPrice(menuTemp);


            DocumentBodyBO _documentBodyBO = new DocumentBodyBO();
			
            string tempDoc = "TmpDocumentsBodys" + IniFile.Terminal;
         
            // Only the changed line is recalculated, then the menu row and all its children rows
            // are rewritten in the temporary table.
            _documentBodyBO.CalculateBody(existingChildMenuItem ?? menuTemp, true);
            salesDocumentProvider.DocumentBodyUpdate(menuTemp, tempDoc);
			
            foreach (var children in menuTemp.ChildrenMenu)
            {
                salesDocumentProvider.DocumentBodyUpdate(children, tempDoc);
            }
        }

        /// <summary>
        /// isNew is true when an unsent menu was already updated by ProcessTemporaryMenuItems.
        /// </summary>
        private void ProcessSentMenuItems(DocumentBodyBE menu, DocumentBodyBE child, Int32 quantityToAdd, Boolean isNew, SalesDocumentProvider salesDocumentProvider)
        {

            if (menu.ChildrenMenu == null)
            {
                menu.ChildrenMenu = new List<DocumentBodyBE>();
            }

            DocumentBodyBE existingChildMenuItem = FindMatchingChildItem(menu, child);

            // Update quantities of the menu and its items
            if (isNew && child.ItemType == (Int32)ItemTypeEnum.Menu)
            {
                // In that case only a Menu-type child raises the grouped menu's quantity; any
                // other child leaves the grouped copy unchanged.
                menu.Quantity += quantityToAdd;
                new DocumentBodyBO().CalculateBody(menu, true);
                
            }
            
            // Update quantities of a childbody. A childbody has no children.

            if (!isNew)
            {
                // No unsent menu. For example, initial 2 and add 1: the line is set to 1,
                // recalculated and written to the temporary table, so the stored row holds just
                // the added quantity. In memory it then becomes 3 and is recalculated.
                Int32 initialQuantity = existingChildMenuItem != null ? (Int32)existingChildMenuItem.Quantity : (Int32)menu.Quantity;

                if (existingChildMenuItem != null){
                    existingChildMenuItem.Quantity = quantityToAdd;
                } else {
                    menu.Quantity = quantityToAdd;
                }

                RecalculateBody(existingChildMenuItem ?? menu);
                UpdateItemInTempDatabase(existingChildMenuItem ?? menu, salesDocumentProvider);

                if (existingChildMenuItem != null){
                    existingChildMenuItem.Quantity = initialQuantity + quantityToAdd;
                } else {
                    menu.Quantity = initialQuantity + quantityToAdd;
                }

                new DocumentBodyBO().CalculateBody(existingChildMenuItem ?? menu, true);
                
                
                
                // After the menu's original-price processing and RecalculateMenu, the quantity is
                // set once more to initial plus added and the line recalculated, so the in-memory
                // line ends at that total.
                ProcessMenuWithOriginalPrice(menu);
                RecalculateMenu(menu);

                if (existingChildMenuItem != null){
                    existingChildMenuItem.Quantity = initialQuantity + quantityToAdd;
                } else {
                    menu.Quantity = initialQuantity + quantityToAdd;
                }

                new DocumentBodyBO().CalculateBody(existingChildMenuItem ?? menu, true);
            }
        }




        
        #endregion
    }

}
