/*
 * Keeps a document's pending lines in step with the per-terminal temporary table, named
 * "TmpDocumentsBodys" plus the terminal number, and with the grouped list shown on screen.
 * `_newList` mirrors the table rows. `_groupedList` holds view lines whose `ChildList` carries the
 * individual rows. `UpdateBody` applies a signed quantity change. `RemoveBody`,
 * `RemoveBodyFromList` and `RecalculateGroupedBodies` then prune both lists and re-sum each
 * grouped line from its children. `RecalculateComponents` keeps composite component rows at the
 * line quantity times their component units. The rest looks up bar discounts, calls `CasinoAPI` to
 * request or confirm discounts, and picks the document type and series from global configuration.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    public partial class DocumentControllerBO : IDocumentVisualization
    {
        #region Private Methods

        /// <summary>
        /// A line found in `_newList` is deleted from the temp table and dropped from the list. A
        /// line not found there is cancelled by re-adding it with negated quantity. Menu and pizza
        /// lines also clear their menu rows, matched by `SortLevel`.
        /// </summary>
        private void RemoveBody(DocumentBodyBE body, DocumentBodyBO documentBodyBO)
        {
            int index = _newList.IndexOf(body);
            if (index >= 0)
            {
                SalesDocumentProvider sdp = new SalesDocumentProvider(documentBodyBO.CurrentDb);
                sdp.DocumentBodyDelete(body, "TmpDocumentsBodys" + IniFile.Terminal.ToString());

                if (body.ItemType == (int)ItemType.Menu || body.ItemType == (int)ItemType.Pizza)
                {
                    documentBodyBO.DeleteMenu("TmpDocumentsBodys" + IniFile.Terminal.ToString(), body.SortLevel);

                    if (body.ItemType == (int)ItemType.Menu)
                    {
                        MenuAuxiliaryDataProvider mrp = new MenuAuxiliaryDataProvider(documentBodyBO.CurrentDb);
                        mrp.DeleteMenu(body);
                    }
                }

                // Removal from `_newList` comes after the database deletes. Composite component
                // rows are then removed from the list only, not from the table.
                _newList.RemoveAt(index);
                if (body.ItemType == (int)ItemType.Composite && body.Parent != null && body.Parent.Components != null)
                {
                    foreach (var c in body.Parent.Components)
                    {
                        // A component row matches on the component's item and description, the
                        // removed line's `SortKey`, and a `ParentGuid` equal to the removed line's
                        // `Guid`.
                        DocumentBodyBE bodyComponent = _newList.Find(delegate (DocumentBodyBE o) { return (o.ItemKeyId == c.ItemKeyId && o.ItemDescription == c.Description && o.SortKey == body.SortKey && o.ParentGuid == body.Guid); });

                        if (bodyComponent != null)
                        {
                            _newList.Remove(bodyComponent);
                        }
                    }
                }
            }
            else
            {
                // Mutates the caller's object: a line of quantity 3 is re-added through `AddBody`
                // as -3.
                body.Quantity = -1 * body.Quantity;
                AddBody(body, documentBodyBO);

                // Sent menu items are cancelled only for menu or pizza lines with a `SortLevel`
                // above 1.
                if (body.SortLevel > 1)
                {
                    if (body.ItemType == (int)ItemType.Menu || body.ItemType == (int)ItemType.Pizza)
                    {
                        documentBodyBO.CancelSentMenuItems(body.SortLevel, IniFile.Terminal);
                    }
                }
            }
        }

        /// <summary>
        /// `quantity` is a signed delta. Negative values look for the last pending row with the
        /// same item and `SortKey`. Zero or positive values look for the first non-deleted pending
        /// row with identical item, description, price, discount and `SortKey`. The found row
        /// absorbs the delta; otherwise a new row is built.
        /// </summary>
        private void UpdateBody(DocumentBodyBO documentBodyBO, DocumentBodyBE body, decimal quantity)
        {
            #region Detalhe grelhado
            //Ver se a linha está na tabele TmpDocumentsBodys, se não estiver, adicioná-la

            DocumentBodyBE bodyOnDB_List = null;

            if (quantity < 0)
            {
                bodyOnDB_List = _newList.LastOrDefault(o => o.ItemKeyId == body.ItemKeyId && o.SortKey == body.SortKey);
                if (bodyOnDB_List == null)
                {
                    #region Tentar remover o grelhado

                    // Sort keys already held by pending rows for this item are excluded, so the
                    // grouped search settles on a view line under a different sort key.
                    List<int> sortkeys = _newList.Where(o => o.ItemKeyId == body.ItemKeyId).Select(o => o.SortKey).ToList();
                    DocumentBodyBE bodyOnView_List = FindBodyInList(_groupedList, body, sortkeys);

                    if (bodyOnView_List == null)
                    {
                        throw new Exception("Cannot Delete this DocumentBody");
                    }

                    //Criar uma linha com os valores que têm de ir para o tmpdocumentsbodys
                    bodyOnDB_List = CloneFullBody(bodyOnView_List, quantity, documentBodyBO);
                    bodyOnView_List.Quantity += bodyOnDB_List.Quantity;
                    documentBodyBO.RecalculateBody(bodyOnView_List);
                    // The view line leaves its parent's `ChildList`, or the top level when it has
                    // no parent. Only then are the new row's values recalculated and the row
                    // stored.
                    if (bodyOnView_List.Quantity == 0)
                    {
                        // A view line found here may be a child of a grouped line or a top-level
                        // line.
                        RemoveBodyFromList(documentBodyBO, bodyOnView_List.Parent != null ? bodyOnView_List.Parent.ChildList : _groupedList, bodyOnView_List);
                    }

                    documentBodyBO.RecalculateBody(bodyOnDB_List);

                    // The cancellation reasons come from the incoming line, because the clone was
                    // taken from the view line.
                    bodyOnDB_List.ReasonsCancellation = body.ReasonsCancellation;

                    AddBody(bodyOnDB_List, documentBodyBO);

                    RecalculateComponents(documentBodyBO, bodyOnDB_List, body);
                    if (bodyOnDB_List.Parent != null)
                    {
                        RecalculateGroupedBodies(documentBodyBO, bodyOnDB_List.Parent);
                    }

                    // The early return skips the shared update path below, since the negative row
                    // was just added rather than merged.
                    return;
                    #endregion
                }
            }
            else
            {
                #region Caso em que a linha foi "Clonada" (tocar 2x)

                foreach (var line in _newList)
                {
                    if (line.ItemKeyId == body.ItemKeyId &&
                        line.ItemDescription == body.ItemDescription &&
                        line.RetailPrice == body.RetailPrice &&
                        line.Discount == body.Discount &&
                        line.SortKey == body.SortKey &&
                        !line.Deleted)
                    {
                        bodyOnDB_List = line;
                        break;
                    }
                }

                #endregion
            }

            SalesDocumentProvider sdp = new SalesDocumentProvider(documentBodyBO.CurrentDb);
            if (bodyOnDB_List != null)
            {
                #region Já existe a linha na tabela TmpDocumentsBodys

                // The previous quantity is kept so sent menu items can be rescaled from old to
                // new.
                decimal qtyantes = bodyOnDB_List.Quantity;
                bodyOnDB_List.Quantity += quantity;

                // When the row found is a different object from the view line, a negative or zero
                // delta is applied to the view line too. For example, row 2 and view 5 with delta
                // -2 end with row 0 and view 3.
                if (!bodyOnDB_List.Equals(body))
                {
                    if (quantity <= 0)
                    {
                        body.Quantity += quantity;
                    }
                }

                // A row reaching zero is removed through `RemoveBody`. Because it was found in
                // `_newList`, that call takes the delete path rather than the cancellation path.
                if (bodyOnDB_List.Quantity == 0)
                {
                    RemoveBody(bodyOnDB_List, documentBodyBO);

                    sdp.DocumentBodyDeleteByParentGuid(bodyOnDB_List, "TmpDocumentsBodys" + IniFile.Terminal.ToString());
                }
                else
                {
                    documentBodyBO.RecalculateBody(bodyOnDB_List);
                    sdp.DocumentBodyUpdate(bodyOnDB_List, "TmpDocumentsBodys" + IniFile.Terminal.ToString());

                    if (bodyOnDB_List.ChildrenMenu != null)
                    {
                        if (bodyOnDB_List.ItemType == (int)ItemType.Menu || bodyOnDB_List.ItemType == (int)ItemType.Pizza)
                        {
                            documentBodyBO.UpdateSentMenuItemsByQuantity(bodyOnDB_List.SortLevel, IniFile.Terminal, bodyOnDB_List.Quantity, qtyantes);
                        }
                    }

                    RecalculateComponents(documentBodyBO, bodyOnDB_List, body);
                }

                // The view line is pruned when it reaches zero. Otherwise its grouped parent is
                // re-summed, and dropped from the top level if its total became 0.
                if (body.Quantity == 0)
                {
                    if (body.Parent != null)
                    {
                        RemoveBodyFromList(documentBodyBO, body.Parent.ChildList, body);
                    }
                    else
                    {
                        RemoveBodyFromList(documentBodyBO, _groupedList, body);
                    }
                }
                else
                {
                    if (bodyOnDB_List.Parent != null)
                    {
                        RecalculateGroupedBodies(documentBodyBO, bodyOnDB_List.Parent);

                        if (bodyOnDB_List.Parent.Quantity == 0)
                        {
                            RemoveBodyFromList(documentBodyBO, _groupedList, bodyOnDB_List.Parent);
                        }
                    }
                }
                #endregion
            }
            else
            {
                #region Não existindo na tabela, insere a linha na tabela ou altera o valor na List local

                // No matching row exists, so a copy of the view line is built carrying only the
                // delta as its quantity.
                bodyOnDB_List = new DocumentBodyBE();
                bodyOnDB_List = (DocumentBodyBE)body.Clone();
                bodyOnDB_List.Quantity = quantity;
                // Composite copies drop their components, which are rebuilt as separate rows by
                // `RecalculateComponents`. Other copies get `SortKey` 0.
                if (body.ItemType == (int)ItemType.Composite && body.Components != null)
                {
                    bodyOnDB_List.Components = null;
                }
                else
                {
                    bodyOnDB_List.SortKey = 0;
                }

                documentBodyBO.RecalculateBody(bodyOnDB_List);

                AddBody(bodyOnDB_List, documentBodyBO);
                // The new row is also added to its parent's `ChildList` so the grouped view
                // includes it.
                bodyOnDB_List.Parent.ChildList.Add(bodyOnDB_List);

                RecalculateComponents(documentBodyBO, bodyOnDB_List, body);

                #endregion
            }

            #endregion
        }

        /// <summary>
        /// Sets a grouped line's quantity to the sum of its children that share its `ItemKeyId`.
        /// Its `ChildrenMenu` becomes the concatenation of every child's `ChildrenMenu`.
        /// </summary>
        private void RecalculateGroupedBodies(DocumentBodyBO documentBodyBO, DocumentBodyBE body)
        {
            decimal totalchilds = 0;
            int intteste = 0;

            if (documentBodyBO == null)
            {
                documentBodyBO = new DocumentBodyBO();
            }

            // Children with another `ItemKeyId` do not count toward the total.
            for (int i = 0; i < body.ChildList.Count; i++)
            {
                if (body.ChildList[i].ItemKeyId == body.ItemKeyId)
                {
                    totalchilds += body.ChildList[i].Quantity;
                    documentBodyBO.RecalculateBody(body);
                }
            }

            // The combined list holds the children's own menu objects, so the scaling below
            // changes those children's items as well.
            body.ChildrenMenu = body.ChildList.SelectMany(x => x.ChildrenMenu).ToList();

            // The difference between the old and new quantity is truncated to an integer before
            // scaling.
            intteste = (int)(body.Quantity - totalchilds);

            if (body.ItemType == (int)ItemType.Menu)
            {
                foreach (var item in body.ChildrenMenu)
                {
                    // Each menu item shrinks by its share of that difference, truncated. For
                    // example, parent 3, children sum 2 and an item of 6 give (6/3)*1 = 2, so the
                    // item becomes 4.
                    int valor = (int)((item.Quantity / body.Quantity) * intteste);
                    item.Quantity = item.Quantity - valor;
                }
            }

            body.Quantity = totalchilds;
            documentBodyBO.RecalculateBody(body);
        }

        /// <summary>
        /// Recalculates a single line with a freshly created `DocumentBodyBO`, for callers that
        /// hold no business object.
        /// </summary>
        public void RecalculateBody(DocumentBodyBE body)
        {
            DocumentBodyBO documentBodyBO = new DocumentBodyBO();
            documentBodyBO.RecalculateBody(body);
        }

        /// <summary>
        /// Acts only when the incoming line is composite. The components are read from its grouped
        /// parent when it has one. Each component row is created if missing, then set to
        /// `body.Quantity` times `ComponentUnits`; for example, 3 lines at 2 units give 6.
        /// </summary>
        private void RecalculateComponents(DocumentBodyBO documentBodyBO, DocumentBodyBE body, DocumentBodyBE parent)
        {
            if (body != null && parent != null && parent.ItemType == (int)ItemType.Composite)
            {
                if (parent.Parent != null)
                {
                    parent = parent.Parent;
                }

                if (parent.Components != null)
                {
                    int sortLevel = body.SortLevel;
                    // `SortLevel` is held at 0 while complements are added and updated, then
                    // restored after the loop.
                    body.SortLevel = 0;
                    foreach (var c in parent.Components)
                    {
                        DocumentBodyBE bodyComponent = _newList.Find(delegate (DocumentBodyBE o) { return (o.ItemKeyId == c.ItemKeyId && o.ItemDescription == c.Description && o.SortKey == body.SortKey && o.ParentGuid == body.Guid); });

                        SalesDocumentDetailComponent newComponent = c.Clone(true);
                        if (bodyComponent != null)
                        {
                            // Reusing the existing row's `Guid` makes `UpdateComplement` target
                            // that row instead of a new one.
                            newComponent.Guid = bodyComponent.Guid;
                        }

                        newComponent.ParentGuid = body.Guid;
                        newComponent.SortKey = body.SortKey;

                        if (bodyComponent == null)
                        {
                            // A new component is first added at one line's worth of units. The
                            // next line then scales it to the full quantity.
                            newComponent.Quantity = newComponent.ComponentUnits;
                            AddComplement(documentBodyBO, body, newComponent, false, newComponent.Guid);
                        }

                        newComponent.Quantity = body.Quantity * newComponent.ComponentUnits;
                        UpdateComplement(documentBodyBO, body, newComponent);
                    }

                    body.SortLevel = sortLevel;
                }

                // A child row keeps no component list of its own once its component rows exist.
                if (body.Parent != null)
                {
                    body.Components = null;
                }
            }
        }

        /// <summary>
        /// Searches without excluding any sort keys.
        /// </summary>
        private DocumentBodyBE FindBodyInList(List<DocumentBodyBE> list, DocumentBodyBE body)
        {
            return FindBodyInList(list, body, null);
        }

        /// <summary>
        /// Checks the top level by `IndexOf`, then recurses into each top-level line's `ChildList`.
        /// The first match whose `SortKey` is not excluded wins. Exclusion applies only at this
        /// level, since the recursive calls pass none. If every match is excluded, the result is
        /// whatever the search of the last top-level line returned.
        /// </summary>
        private DocumentBodyBE FindBodyInList(List<DocumentBodyBE> list, DocumentBodyBE body, List<int> exceptSortKeys)
        {
            DocumentBodyBE foundBody = null;
            int index = list.IndexOf(body);

            if (index >= 0)
            {
                foundBody = list[index];
            }

            if (foundBody == null)
            {
                foreach (DocumentBodyBE b in list)
                {
                    foundBody = FindBodyInList(b.ChildList, body);
                    if (foundBody != null && (exceptSortKeys == null || foundBody == null || !exceptSortKeys.Contains(foundBody.SortKey))) { break; }
                }
            }

            return foundBody;
        }

        /// <summary>
        /// Throws when the line cannot be found. A line without a parent is removed from the top of
        /// `_groupedList`, whichever list was passed in.
        /// </summary>
        private void RemoveBodyFromList(DocumentBodyBO documentBodyBO, List<DocumentBodyBE> list, DocumentBodyBE body)
        {
            DocumentBodyBE body2 = FindBodyInList(list, body);
            if (body2 == null)
            {
                throw new Exception("Cant find DocumentBody");
            }

            if (body2.Parent == null)
            {
                int index = _groupedList.IndexOf(body2);

                if (index >= 0)
                {
                    _groupedList.RemoveAt(index);
                }
            }
            else
            {
                // A child line is taken out of its grouped parent together with its menu items.
                // Complement rows under the parent sharing its `SortKey` are then removed in full.
                DocumentBodyBE parentBodyOnList = FindBodyInList(_groupedList, body2.Parent);

                parentBodyOnList.ChildList.Remove(body2);
                foreach (var item in body2.ChildrenMenu)
                {
                    parentBodyOnList.ChildrenMenu.Remove(item);
                }

                List<DocumentBodyBE> lt = parentBodyOnList.ChildList.Where(o => o.SortKey == body.SortKey && (o.ItemType == (int)ItemType.Complement || o.ItemType == (int)ItemType.ComplementScreen)).ToList();
                if (lt != null && lt.Count > 0)
                {
                    foreach (DocumentBodyBE t in lt)
                    {
                        RemoveFromDocumentBody(null, t, t.Quantity);
                    }
                }

                // The parent is re-summed after the removal. A parent left with no children is
                // removed in turn, which recurses one level up.
                RecalculateGroupedBodies(documentBodyBO, parentBodyOnList);

                if (parentBodyOnList.ChildList.Count == 0)
                {
                    RemoveBodyFromList(documentBodyBO, _groupedList, parentBodyOnList);
                }
            }
        }

        private DocumentBodyBE GetComplementBody(string itemKeyId, string itemDescription, decimal quantity, int sortkey)
        {
            DocumentBodyBE complementBody = null;

            return complementBody;
        }
        #endregion Private Methods

        /// <summary>
        /// Rebuilds `_groupedList` so complement lines follow the line with the same `SortKey`.
        /// Only lines with `SortLevel` 1 or below, or menus, are carried into the rebuilt list.
        /// Leftover complements are appended at the end.
        /// </summary>
        private void ReorderGroupedList()
        {
            List<DocumentBodyBE> complistOrdered = _groupedList.Where(o => o.ItemType == (int)ItemType.Complement || o.ItemType == (int)ItemType.ComplementScreen).ToList();
            List<DocumentBodyBE> list = _groupedList.Where(o => o.ItemType != (int)ItemType.Complement && o.ItemType != (int)ItemType.ComplementScreen).ToList();

            List<DocumentBodyBE> nwlist = new List<DocumentBodyBE>();

            foreach (DocumentBodyBE l in list)
            {
                if (l.SortLevel <= 1 || l.ItemType == (int)ItemType.Menu)
                {
                    nwlist.Add(l);

                    for (int i = 0; i < complistOrdered.Count; i++)
                    {
                        if (complistOrdered[i].SortKey == l.SortKey)
                        {
                            nwlist.Add(complistOrdered[i]);
                            complistOrdered.RemoveAt(i);
                            i--;
                        }
                    }

                }

            }

            for (int i = 0; i < complistOrdered.Count; i++)
            {
                nwlist.Add(complistOrdered[i]);
            }

            // `OrderBy` is stable, so the interleaving above survives only among entries whose
            // sort keys tie. Mode 0 orders by sort key, item type and description; other modes
            // order by sort key and `Id`.
            if (IniFile.TerminalConfiguration.DocumentSortMode == 0)
            {
                _groupedList = nwlist.OrderBy(o => o.SortKey).ThenBy(o => o.ItemType).ThenBy(o => o.ItemDescription).ToList();
            }
            else
            {
                _groupedList = nwlist.OrderBy(o => o.SortKey).ThenBy(o => o.Id).ToList();
            }
        }

        #region Public Methods

        /// <summary>
        /// Totals are snapshotted only when grand values are in use. `_originalList` is always
        /// rebuilt from clones of every child row, not of the grouped lines. Clearing it first
        /// keeps repeated calls from duplicating entries.
        /// </summary>
        public void SaveGrandValues()
        {
            if (_useGrandValues)
            {
                _grandTotal = Total;
                _grandSubtotal = SubTotal;
                _grandTotalDiscounts = TotalDiscounts;
                _grandTotalServiceTaxes = TotalServiceTax;
                _grandTotalTaxes = TotalTaxes;
            }

            _originalList.Clear();
            foreach (DocumentBodyBE body in _groupedList)
            {
                foreach (DocumentBodyBE childBody in body.ChildList)
                {
                    _originalList.Add(childBody.Clone());
                }
            }
        }

        /// <summary>
        /// The tip value is reset here too, although `SaveGrandValues` never sets it.
        /// </summary>
        public void ClearGrandValues()
        {
            _grandTotal = 0;
            _grandSubtotal = 0;
            _grandTotalDiscounts = 0;
            _grandTotalServiceTaxes = 0;
            _grandTotalTaxes = 0;
            _grandTipValue = 0;
        }

        /// <summary>
        /// Returns null for a null input. Menu and pizza copies get their own cloned menu items,
        /// each calculated before the new quantity is set and the copy is calculated.
        /// </summary>
        private DocumentBodyBE CloneFullBody(DocumentBodyBE originalBody, decimal quantity, DocumentBodyBO documentBodyBO)
        {
            if (originalBody != null)
            {
                DocumentBodyBE returnBody = originalBody.Clone();

                if (returnBody.ItemType == (int)ItemType.Menu || returnBody.ItemType == (int)ItemType.Pizza)
                {
                    returnBody.ChildrenMenu = originalBody.CloneChildrenMenu();

                    if (returnBody.ChildrenMenu != null)
                    {
                        foreach (DocumentBodyBE menuBody in returnBody.ChildrenMenu)
                        {
                            documentBodyBO.CalculateBody(menuBody, true);
                        }
                    }
                }

                returnBody.Quantity = quantity;
                documentBodyBO.CalculateBody(returnBody, true);

                return returnBody;
            }

            return null;
        }

        /// <summary>
        /// Takes `quantityToRemove` off the lines in order. For example, lines of 2 and 3 with 4 to
        /// remove apply -2 and then -2. The events fire and true is returned only when the whole
        /// amount is covered. Otherwise false is returned with the partial changes already applied.
        /// </summary>
        private bool RemoveDocumentBody(DocumentBodyBO documentBodyBO, List<DocumentBodyBE> targetList, DocumentBodyBE sourceDocumentBody, decimal quantityToRemove)
        {
            foreach (DocumentBodyBE documentBodyBE in targetList)
            {
                if (quantityToRemove <= 0)
                {
                    break;
                }

                // Every line touched inherits the source line's cancellation reasons before its
                // quantity changes.
                documentBodyBE.ReasonsCancellation = sourceDocumentBody.ReasonsCancellation;

                decimal qty = quantityToRemove;
                quantityToRemove -= documentBodyBE.Quantity;
                if (qty > documentBodyBE.Quantity)
                {
                    UpdateBody(documentBodyBO, documentBodyBE, -1 * documentBodyBE.Quantity);
                }
                else
                {
                    UpdateBody(documentBodyBO, documentBodyBE, -1 * qty);
                }
            }

            if (quantityToRemove <= 0)
            {
                OnListChanged(this, new EventArgs());
                OnItemRemoved(documentBodyBO, sourceDocumentBody);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Gives the line its parent's `SortKey` and writes it by `Guid` to both the
        /// `tmpdocumentstables` table and the terminal's bodies table. Each write uses a clone of
        /// the current database.
        /// </summary>
        private void UpdateSortKeyToMatchParent(DocumentBodyBE body, DocumentBodyBE parentBody)
        {
            DocumentBodyBO bO = new DocumentBodyBO(RalnoRa.Data.Db.CurrentDatabase.Clone());
            body.SortKey = parentBody.SortKey;
            new SalesDocumentProvider(bO.CurrentDb).DocumentBodyUpdateByGuid(body, "tmpdocumentstables");
            new SalesDocumentProvider(bO.CurrentDb).DocumentBodyUpdateByGuid(body, "tmpdocumentsbodys" + IniFile.Terminal.ToString());
        }

        #endregion Public Methods

        #region Static Methods
        /// <summary>
        /// Reads the discount stored for a customer in a service zone. Returns true only when a
        /// non-null value is found. Failures are logged and give false, with `discount` left at 0.
        /// </summary>
        public static bool GetCustomerBarDiscount(DbUniversal dbContext, string entitykeyId, int bar, out decimal discount)
        {
            discount = 0;
            try
            {
                string strFilterQry = "Select iddesconto from customerbardiscount where idcliente = @p_idcliente and idzonaservico = @p_idzonaservico;";
                DataRow row = dbContext.GetDataRow(strFilterQry,
                    dbContext.CreateParameter("@p_idcliente", entitykeyId),
                    dbContext.CreateParameter("@p_idzonaservico", bar));
                if (row != null && !row.IsNull("iddesconto"))
                {
                    discount = StringUtils.StringToDecimal(row["iddesconto"].ToString());
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Runs only when bar discounts are enabled. The request is keyed by the header `Guid` and
        /// covers the sum of line totals. A gold card, read from the global customer rather than
        /// `customer`, sends the header's discount value as the percentage. Confirmation follows
        /// only on an OK result with a positive discount. Every exception is logged and swallowed.
        /// </summary>
        public void CasinoConfirmDiscount(Entity customer, DocumentHeaderBE header, List<DocumentBodyBE> bodyList, XConfigDocumentsTypesBE documentType)
        {
            if (GlobalVars.GlobalUsingCustomerBarDiscount)
            {
                try
                {
                    if (bodyList.Count == 0)
                    {
                        return;
                    }

                    string id = header.Guid.ToString();
                    CasinoAPI casinoAPI = new CasinoAPI();
                    decimal total = bodyList.Sum(x => x.Total);
                    decimal discountPercentage = 0;

                    bool hasGoldCard = false;
                    if (GlobalVars.GlobalCustomer.CustomValues.ContainsKey("GoldCard"))
                    {
                        hasGoldCard = (bool)(GlobalVars.GlobalCustomer["GoldCard"] ?? false);
                    }
                    if (hasGoldCard)
                    {
                        discountPercentage = header.DiscountValue;
                    }

                    DiscountRequestResponse dRR = casinoAPI.RequestDiscount(IniFile.TerminalConfiguration.Bar.ToString(), customer.CustomerCard, total, id, discountPercentage);

                    if (dRR != null)
                    {
                        if (dRR.Result == "OK")
                        {
                            if (dRR.DiscountValue > 0)
                            {
                                DiscountConfirmationResponse dCR = casinoAPI.ConfirmDiscount(customer.CustomerCard, id, header.DocumentIdentifier, total);

                                if (dCR != null)
                                {
                                    if (dCR.Result == "OK")
                                    {
                                        Console.WriteLine("CasinoAPI: Operação efetuada com sucesso");
                                    }
                                    else
                                    {
                                        Console.WriteLine("CasinoAPI: " + dCR.ErrorMessage);
                                    }
                                }
                                else
                                {
                                    Log.Write("CasinoAPI: ConfirmDiscount not respond");
                                }
                            }
                        }
                        else
                        {
                            Log.Write("CasinoAPI: " + dRR.ErrorMessage);
                        }
                    }
                    else
                    {
                        Log.Write("CasinoAPI: RequestDiscount not respond");
                    }
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                }
            }
        }

        /// <summary>
        /// Asks for a discount on the current board total under a new id. An OK result stores the
        /// granted amount as a percentage rounded to 6 places; for example, 5 off 40 gives 12.5. A
        /// non-OK result resets the percentage to 0. A missing response leaves it as it was.
        /// </summary>
        public bool CasinoRequestDiscount(DbUniversal dbContext)
        {
            string id = Guid.NewGuid().ToString();
            decimal total = new DocumentBodyBO(dbContext).GetCurrentTotal(GlobalVars.GlobalBoardNumber);
            decimal discountPercentage = 0;

            bool hasGoldCard = false;
            if (GlobalVars.GlobalCustomer.CustomValues.ContainsKey("GoldCard"))
            {
                hasGoldCard = (bool)(GlobalVars.GlobalCustomer["GoldCard"] ?? false);
            }
            if (hasGoldCard)
            {
                discountPercentage = GlobalVars.GlobalDiscountPercentage;
            }

            CasinoAPI casinoAPI = new CasinoAPI();
            DiscountRequestResponse dRR = casinoAPI.RequestDiscount(IniFile.TerminalConfiguration.Bar.ToString(), GlobalVars.GlobalCustomer.CustomerCard, total, id, discountPercentage);

            if (dRR != null)
            {
                if (dRR.Result == "OK")
                {
                    if (total != 0)
                    {
                        decimal newDiscountValue = Math.Round((dRR.DiscountValue * 100) / total, 6);
                        GlobalVars.GlobalDiscountPercentage = newDiscountValue;

                        // Gold-card holders are warned when the granted percentage differs from
                        // the one they asked for.
                        if (hasGoldCard && newDiscountValue != discountPercentage)
                        {
                            MessageDispatcher.ViewMessage(ViewMessageImage.Warning,
                                "Desconto inválido",
                                "Valor máximo aplicado: " + dRR.DiscountValue.ToString("C"));
                        }
                    }
                    // True is returned on any OK result, even when a zero total left the
                    // percentage untouched.
                    return true;
                }
                else
                {
                    GlobalVars.GlobalDiscountPercentage = 0;
                    Log.Write("CasinoAPI: RequestDiscount not respond:" +
                        "\n" + dRR.ErrorMessage);
                }
            }
            else
            {
                Log.Write("CasinoAPI: RequestDiscount not respond");
            }

            return false;
        }


        #region new document types and series methods
        /// <summary>
        /// Resolves the ids through the global board and employee lists. A missing list or id
        /// passes null on to the selector.
        /// </summary>
        public XConfigDocumentsTypesBE GetDocumentTypeObjectToApply(int szaoId, int userId)
        {
            return GetDocumentTypeObjectToApply(
                GlobalVars.GlobalListBoardsBD == null ? null
                : GlobalVars.GlobalListBoardsBD.FirstOrDefault(o => o.Id == szaoId),
                GlobalVars.GlobalListEmployee == null ? null
                : GlobalVars.GlobalListEmployee.FirstOrDefault(o => o.Id == userId));

        }
        /// <summary>
        /// Returns null when no document types are configured; otherwise the selector decides from
        /// the user and the zone.
        /// </summary>
        public XConfigDocumentsTypesBE GetDocumentTypeObjectToApply(SaleZoneAreaObjectBE szao, UserBE user)
        {
            List<XConfigDocumentsTypesBE> configdocsTypes = GlobalVars.GlobalListXConfigDocumentsTypes;
            if (configdocsTypes == null || configdocsTypes.Count <= 0)
            { return null; }

            return DocumentTypeSelector.SelectEntity(user, szao);
        }
        /// <summary>
        /// Resolves the ids the same way as the type lookup before selecting a series for the given
        /// type.
        /// </summary>
        public XConfigDocumentsSeriesBE GetDocumentSerieObjectToApply(int szaoId, int userId, XConfigDocumentsTypesBE docType)
        {
            return GetDocumentSerieObjectToApply(
                GlobalVars.GlobalListBoardsBD == null ? null
                : GlobalVars.GlobalListBoardsBD.FirstOrDefault(o => o.Id == szaoId),
                GlobalVars.GlobalListEmployee == null ? null
                : GlobalVars.GlobalListEmployee.FirstOrDefault(o => o.Id == userId),
                docType);

        }
        /// <summary>
        /// Returns null when no series are configured; otherwise selects a series within the given
        /// type.
        /// </summary>
        public XConfigDocumentsSeriesBE GetDocumentSerieObjectToApply(SaleZoneAreaObjectBE szao, UserBE user, XConfigDocumentsTypesBE docType)
        {
            List<XConfigDocumentsSeriesBE> configdocsSeries = GlobalVars.GlobalListXConfigDocumentsSeries;
            if (configdocsSeries == null || configdocsSeries.Count <= 0)
            { return null; }

            // Returns null when no document type is given.
            if (docType == null)
            { return null; }

            return DocumentSeriesSelector.SelectEntity(docType.Id, user, szao);
        }
        public void GetDocumentTypeAndSerieObjectsToApply(int szaoId, int userId, out XConfigDocumentsTypesBE docType, out XConfigDocumentsSeriesBE docSerie)
        {
            docType = GetDocumentTypeObjectToApply(szaoId, userId);
            // If no document types are configured, docType is null here and the series lookup
            // returns null.
            docSerie = GetDocumentSerieObjectToApply(szaoId, userId, docType);
        }
        /// <summary>
        /// The series is chosen for the type returned just before, so a null type yields a null
        /// series.
        /// </summary>
        public void GetDocumentTypeAndSerieObjectsToApply(SaleZoneAreaObjectBE szao, UserBE user, out XConfigDocumentsTypesBE docType, out XConfigDocumentsSeriesBE docSerie)
        {
            docType = GetDocumentTypeObjectToApply(szao, user);
            docSerie = GetDocumentSerieObjectToApply(szao, user, docType);
        }
        #endregion
    }
}
