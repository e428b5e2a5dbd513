/*
 * Manages the one line being edited in a sales, purchase or stock document owned by a
 * SalesDocumentManager. It assigns an item to that line and works out the line's tax, price
 * source, discounts, cost, stock figures and measures, then recomputes the line totals. Most
 * setters compare a local copy through SetProperty and then call UpdateTotals or
 * UpdateDetailTotals, so totals, tax amounts, commission and average cost follow every change of
 * price, quantity or discount. Init makes a line current, ValidateDetail checks it and may fold it
 * into an equal row, and Commit inserts it into the document, adds eco-tax and complement rows,
 * recalculates the header and starts a fresh line. Decisions that need the user, such as
 * attributes, advancements, composites, alternative items and stock warnings, are handed to
 * attached event handlers, so the outcome depends on which handlers exist. Item, group, tax,
 * employee and warehouse lookups read the shared caches in GlobalVars.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using static RalnoRa.Entities.CommonStructures;
using RalnoRa.Utils;
using RalnoRa.Utils.Localization;
using System.Collections.ObjectModel;
using RalnoRa.Framework;
using RalnoRa.Data;
using RalnoRa.Exceptions;

namespace RalnoRa.Business
{
    /// <summary>
    /// Works on one current detail at a time, held in _detail. Every public setter acts on that
    /// line unless a detail is passed in explicitly, so Init must have run before any setter is
    /// called; apart from SetMeasures and part of CanEditField, the setters do not check for a null
    /// _detail.
    /// </summary>
    public class SalesDocumentDetailManager: DocumentDetailManager, IDisposable
    {
        /// <summary>
        /// Owning document manager. It supplies the current document, the document kind flags
        /// (IsSale, IsPurchase, IsStock), default warehouses and dates, supplier data and header
        /// recalculation. Dispose clears it, and almost every member here dereferences it.
        /// </summary>
        private SalesDocumentManager _documentManager;
        /// <summary>
        /// The line being edited. Init replaces it, so loops that create several rows
        /// (HandleItemAttributes, HandleAssociatedItems) first keep their own reference to the line
        /// they started from.
        /// </summary>
        private SalesDocumentDetail _detail;
        /// <summary>
        /// These four are public delegate fields, not events, so outside code can also overwrite or
        /// invoke them. Each one is checked for null before it is raised here.
        /// </summary>
        public EventHandler<ItemWarningMessageEventArgs> ShowItemWarningMessage;
        public EventHandler<ItemStockWarningMessageEventArgs> ShowItemStockWarning;
        public EventHandler<AlternativeItemRequest> ShowAlternativeItemRequest;
        public EventHandler<ItemTotalQuantityEventArgs> ItemTotalQuantityRequest;

        /// <summary>
        /// Resolves the active price table for an item, and the price and discounts of a given
        /// price line, for ResetPrice, GetPriceLine and HandleCompositeItem.
        /// </summary>
        private PriceTableManager _priceTableManager;

        /// <summary>
        /// Shared stock reader used by UpdateDetailStock, GetCompleteStock and SetTaxPointDate.
        /// UpdateDetailTotals and OnItemStockWarning create their own local providers instead.
        /// </summary>
        private ItemStockProvider stockProvider = new ItemStockProvider();

        /// <summary>
        /// With assign left true, the new manager registers itself as the document manager's
        /// DetailManager and replaces any manager registered before it. Passing false builds a
        /// manager for the same document that the document manager does not point to.
        /// </summary>
        public SalesDocumentDetailManager(SalesDocumentManager documentManager, bool assign = true)
        {
            _priceTableManager = new PriceTableManager();
            _documentManager = documentManager;

            if (assign)
            {
                _documentManager.DetailManager = this;
            }
        }

        // Eventos
        public event EventHandler UpdateCurrentDetail;
        /// <summary>
        /// Raised only for lines still in the New state, from Init and ResetIfNew, so the UI can
        /// bind to the blank line that becomes current.
        /// </summary>
        public event EventHandler<DetailUpdatedEventArgs> NewDetailInitialized;
        /// <summary>
        /// Raised by MergeDetails with the surviving row after another line has been folded into it
        /// and removed from the document.
        /// </summary>
        public event EventHandler<DetailUpdatedEventArgs> DetailMergeNotify;
        /// <summary>
        /// Raised while an item that declares an ExtraTableType is assigned. The handler must set
        /// Handled, or the item is reported with an error.
        /// </summary>
        public event EventHandler<ExtraTableRecordRequestEventArgs> RequestExtraTableRecord;
        /// <summary>
        /// Raised for Advance items. The handler returns the advancement document to deduct, or
        /// cancels.
        /// </summary>
        public event EventHandler<AdvancementDocumentIdentifierRequestEventArgs> RequestAdvancementDocumentIdentifier;
        /// <summary>
        /// Raised when an item with attributes arrives without chosen attributes and the attributes
        /// column is not editable in the grid. The handler fills Details with one line per chosen
        /// combination.
        /// </summary>
        public event EventHandler<ItemAttributesRequestEventArgs> RequestItemAttributes;
        /// <summary>
        /// Raised for default composite items in sales. The handler supplies the component lines
        /// and may cancel.
        /// </summary>
        public event EventHandler<ItemCompositeInfoEventArgs> RequestItemCompositeInfo;
        /// <summary>
        /// Armazena os dados do detalhe de venda selecionado
        /// </summary>
        public SalesDocumentDetail CurrentDetail
        {
            get
            {
                return _detail;
            }
        }

        /// <summary>
        /// Associa o produto ao detalhe com as validações por defeito
        /// </summary>
        public bool SetItem(ItemBE item)
        {
            // A null item or an item with a null key returns false at once. Otherwise validation,
            // stock validation and stock refresh are switched on, but resetChildDetails is not, so
            // existing child rows of a committed line are kept. Errors collected in the response
            // are shown to the user here and only the success flag is returned.
            if (item == null || item.KeyId == null)
                return false;
            ItemDetailAdditionFlags flags = ItemDetailAdditionFlags.validate | ItemDetailAdditionFlags.validateStock | ItemDetailAdditionFlags.updateStock;
            FunctionResponse response = SetItem(item, flags);
            if (response.ErrorList.Count > 0)
                response.ShowErrorMessage();
            return response.Success;

        }

        /// <summary>
        /// Older boolean form. Each true argument sets one ItemDetailAdditionFlags bit, and the
        /// attribute key string is parsed with ItemAttributeElement.FromKey before the flag-based
        /// overload runs. Errors are shown here as in the single-argument form.
        /// </summary>
        [Obsolete("Use FunctionResponse SetItem(ItemBE item, List<ItemAttributeElement> attributes, ItemAdditionFlags flags)")]
        public bool SetItem(ItemBE item, bool validate, bool updateStock, bool force = false, bool fromScale = false, bool resetChildDetails = true, string attributesKey = null, bool validateStock = true)
        {
            List<ItemAttributeElement> attributes = ItemAttributeElement.FromKey(attributesKey);
            ItemDetailAdditionFlags flags = ItemDetailAdditionFlags.none;
            if (validate)
                flags |= ItemDetailAdditionFlags.validate;
            if (updateStock)
                flags |= ItemDetailAdditionFlags.updateStock;
            if (force)
                flags |= ItemDetailAdditionFlags.force;
            if (fromScale)
                flags |= ItemDetailAdditionFlags.fromScale;
            if (resetChildDetails)
                flags |= ItemDetailAdditionFlags.resetChildDetails;
            if (validateStock)
                flags |= ItemDetailAdditionFlags.validateStock;
            FunctionResponse response = SetItem(item, attributes, flags);
            if (response.ErrorList.Count > 0)
                response.ShowErrorMessage();
            return response.Success;
        }

        /// <summary>
        /// Same boolean-to-flag translation as the overload above, but the attribute list is passed
        /// in directly instead of as a key string.
        /// </summary>
        [Obsolete("Use FunctionResponse SetItem(ItemBE item, List<ItemAttributeElement> attributes, ItemAdditionFlags flags)")]
        public bool SetItem(ItemBE item, bool validate, bool updateStock,
            bool force = false, bool fromScale = false, bool resetChildDetails = true,
            List<ItemAttributeElement> attributes = null, bool validateStock = true, bool isBulkOperation = false)
        {
            ItemDetailAdditionFlags flags = ItemDetailAdditionFlags.none;
            if (validate)
                flags |= ItemDetailAdditionFlags.validate;
            if (updateStock)
                flags |= ItemDetailAdditionFlags.updateStock;
            if (force)
                flags |= ItemDetailAdditionFlags.force;
            if (fromScale)
                flags |= ItemDetailAdditionFlags.fromScale;
            if (resetChildDetails)
                flags |= ItemDetailAdditionFlags.resetChildDetails;
            if (validateStock)
                flags |= ItemDetailAdditionFlags.validateStock;
            FunctionResponse response = SetItem(item, attributes, flags);
            if (response.ErrorList.Count > 0)
                response.ShowErrorMessage();
            return response.Success;
        }

        /// <summary>
        /// Flag-based form without preselected attributes. With no attributes passed, items that
        /// have attributes may be routed through the RequestItemAttributes dialog.
        /// </summary>
        public FunctionResponse SetItem(ItemBE item, ItemDetailAdditionFlags flags)
        {
            return SetItem(item, null, flags);
        }

        /// <summary>
        /// Associa o produto ao detalhe
        /// </summary>
        /// <param name="item">da reposta</param>
        /// <returns>Sucesso da operação</returns>
        public FunctionResponse SetItem(ItemBE item, List<ItemAttributeElement> attributes, ItemDetailAdditionFlags flags)
        {
            // The response starts as a success. Each check merges its own response, and the method
            // returns as soon as a merged result fails, so later steps run only for items that
            // passed the earlier ones.
            FunctionResponse response = new FunctionResponse()
            {
                Success = true,
            };

            // In bulk mode every step that would ask the user something (discontinued prompt,
            // attribute dialog, extra table record, warning message) records an error or a list
            // entry instead of showing a dialog.
            bool isBulkOperation = flags.CheckFlag(ItemDetailAdditionFlags.isBulkOperation);

            // SetProperty works on a local copy of the line's current item key and reports a
            // change only when the new key differs. Reassigning the same item therefore does
            // nothing and returns success, unless the force flag is set.
            string previousItemKeyId = _detail.Item.KeyId;
            if (flags.CheckFlag(ItemDetailAdditionFlags.force) || SetProperty<string>(ref previousItemKeyId, item.KeyId, "CurrentDetail.Item.KeyId"))
            {
                // The previous item is kept so it can be put back when advancement handling, the
                // tax lookup or stock validation rejects the new one.
                ItemBE currentItem = _detail.Item;

                // Consistency of second-hand (TaxOverProfit) items is checked before anything
                // else, whatever the flags.
                if (!response.Merge(CheckSecondHandItemUsage(item)).Success)
                    return response;

                // verifica se pode usar o artigo selecionado
                if (flags.CheckFlag(ItemDetailAdditionFlags.validate))
                {
                    // ValidItemType refuses item types meant for other front ends, EcoTax outside
                    // purchases, and, in bulk mode, Advance items and open default composites.
                    if (!response.Merge(ValidItemType(item, isBulkOperation)).Success)
                        return response;

                    // Discontinued items are refused in bulk mode. Otherwise they need a Yes from
                    // the user; answering No fails the call without an error text.
                    if (item.Discontinued)
                    {
                        if (isBulkOperation)
                        {
                            response.AppendError(item.KeyId.ToUpper() + " - Este artigo está marcado como descontinuado.");
                            return response;
                        }

                        if (MessageDispatcher.Show(Language.Translate(37543, item.KeyId), Language.Translate(37544), MessageButton.YesNo, MessageImage.Question) == MessageResult.No)
                        {
                            response.Success = false;
                            return response;
                        }
                    }
                }

                // A atribuição das propriedades do artigo tem que ser a última coisa a ser atribuida porque a interface está ligada a estas propriedades
                ItemBE originalItemReference = item.Clone();

                // The dialog path below runs only when the item has attributes, none were passed
                // in, the document does not allow the AttributesHolder column to be edited, and a
                // handler is attached. In every other case the code falls through and assigns the
                // item directly.
                if (item.AttributeInfo.HasAttributes) //inicializa os atributos caso o produto não tenha, caso tenha passa para o mesmo
                {
                    if (attributes == null || attributes.Count == 0)
                    {
                        if (!_documentManager.IsColumnEditable("AttributesHolder"))
                        {
                            if (RequestItemAttributes != null)
                            {
                                // The handler receives the item clone, the line's tax mode, the
                                // resolved price line and a separate detail manager. With these it
                                // can price each combination without touching this line.
                                ItemAttributesRequestEventArgs args = new ItemAttributesRequestEventArgs()
                                {
                                    Cancel = true,
                                    Item = originalItemReference,
                                    TaxIncluded = this._detail.IsTaxIncluded,
                                    PriceLine = GetPriceLine(_detail),
                                    DetailManager = _documentManager.GetNewDetailManager(false),
                                };

                                // Bulk mode stops here with an error; the event arguments have
                                // already been built but are not used.
                                if (isBulkOperation)
                                {
                                    response.AppendError(item.KeyId.ToUpper() + " - Não foram indicados os atributos para este artigo.");
                                    return response;
                                }

                                RequestItemAttributes(this, args);

                                // A cancelled dialog or an empty selection leaves the current line
                                // untouched and reports failure.
                                if (args.Cancel || args.Details == null || args.Details.Count == 0)
                                {
                                    response.Success = false;
                                    return response;
                                }

                                // Each chosen combination becomes its own row through
                                // HandleItemAttributes, which also resets this line to a blank
                                // one. On this path the item is never stored on the current line.
                                HandleItemAttributes(args.Details);
                                response.Success = true;
                                return response;
                            }
                        }
                    }
                }

                // oldPrice carries a unit price typed before any item was chosen. It is captured
                // only when the line had no item key yet, and later replaces the price-table
                // lookup. Zero means there is no such price.
                decimal oldPrice = 0;
                if (string.IsNullOrEmpty(_detail.ItemKeyId))
                {
                    oldPrice = _detail.UnitPrice;
                    _detail.ItemKeyId = item.KeyId;
                }
                _detail.Item = originalItemReference;
                _detail.AttributesInfo = null; //limpar os atributos do detalhe apenas depois de colocar o código do artigo 
                // The supplier code is cleared and marked as new. ResetPrice fills it again for
                // purchases when the supplier list knows the item, and then locks it.
                _detail.SupplierItemKeyId = null;
                _detail.IsNewSupplierItemKeyId = true;

                // Preselected attributes are applied only if the item really has attributes.
                // SetItemAttributes also reloads stock, resets batches and serials and reprices
                // the line, and its result is not checked here.
                if (_detail.Item.AttributeInfo.HasAttributes && attributes != null)
                {
                    SetItemAttributes(attributes);
                }

                // Unidentified items get an empty tax, price, group and discount and no stock
                // movement, and all of the pricing below is skipped for them.
                if (item.ItemType == (byte)ItemType.Unidentified)
                {
                    _detail.StockFlow = StockFlow.none;
                    _detail.Price = new Price();
                    _detail.LastCostPrice = 0;
                    _detail.AverageCostPrice = 0;
                    _detail.ItemGroup = new ItemGroupBE();
                    _detail.TaxValue = new TaxValue();
                    _detail.DiscountAmount = 0;
                    _detail.DiscountPercent = new DiscountPercentage();
                }
                else
                {
                    // Advance items are completed by HandleAdvancementItem, which sets price, tax
                    // and references itself. On failure the previous item is restored and its
                    // description refreshed. In both cases the method returns here, so the later
                    // pricing, stock, validation and child-reset steps do not run.
                    if (item.ItemType == (byte)ItemType.Advance)
                    {
                        // Tratar artigos do tipo Adiantamento;
                        if (!response.Merge(HandleAdvancementItem(item)).Success)
                        {
                            _detail.Item = currentItem;
                            RaisePropertyChanged("CurrentDetail.Item.Description");

                        }
                        return response;
                    }

                    //Obtem a taxa pré-definida de acordo com o produto selecionado
                    //Caso o @item tenha que utilizar uma taxa externa valor de retorno é "true", caso contrário terá que ir buscar a taxa à localidade
                    bool taxFound = false;
                    // taxFound is already true when no lookup is needed: Deposit items and items
                    // whose Tax1 is -1 keep whatever tax the line has. For any other item, its tax
                    // code must resolve in the document's tax region.
                    if (item.ItemType == (byte)ItemType.Deposit)
                    {
                        taxFound = true;
                    }
                    else if (item.Tax1 == -1) // Valor especial
                    {
                        taxFound = true;
                    }
                    else
                    {
                        taxFound = SetTaxCodeId(item.Tax1);
                    }

                    // A missing tax aborts with an exception, except in stock documents. The
                    // previous item is restored first so the UI shows it again.
                    if (!taxFound && !_documentManager.IsStock)
                    {
                        _detail.Item = currentItem;
                        RaisePropertyChanged("CurrentDetail.Item.Description");
                        throw new Exception(Language.Translate(36288));
                    }

                    // Stock behaviour always comes from the document type. Stock flow does too,
                    // but only for items with StockControl; other items never move stock.
                    _detail.StockBehavior = (StockBehaviour)_documentManager.CurrentDocument.TypeEntity.StockBehaviour;

                    if (_detail.Item.StockControl)
                    {
                        _detail.StockFlow = (StockFlow)_documentManager.CurrentDocument.TypeEntity.StockFlow;
                        // Stock figures are loaded before pricing because ResetPrice reads
                        // CurrentStock.AverageCostPrice for price line -1.
                        if (flags.CheckFlag(ItemDetailAdditionFlags.updateStock))
                            //atualiza o stock no detalhe ( stock disponível, preço de custo médio, quantidade já alocada e pedidos de cliente)
                            UpdateDetailStock(_detail);
                    }
                    else
                    {
                        _detail.StockFlow = StockFlow.none;
                    }

                    //se vem de cima o preço no detalhe ja esta definido

                    // atualiza o preço de venda de acordo com a linha de preço no cliente selecionado e na comissão do artigo no grupo de artigo
                    if (oldPrice != 0)
                    {
                        // A price typed before the item was chosen wins over the price tables.
                        // Otherwise ResetPrice resolves the price from the price line, the
                        // supplier data or the cost.
                        SetPrice(oldPrice);
                    }
                    else
                    {
                        ResetPrice(_detail);
                    }

                    //Para artigos de peso aparece automaticamente a quantidade igual ao peso aferido na balança
                    if (_detail.Item.QuantityFromBalance == true && _documentManager.IsSale && (flags.CheckFlag(ItemDetailAdditionFlags.fromScale) == false))
                    {
                        // Weighed items in sales read the scale, unless the call itself came from
                        // a scale ticket. GetScaleWeight returns -1 on failure or cancel, which
                        // leaves the quantity unchanged, while a reading of 0 is accepted and sets
                        // the quantity to 0.
                        decimal scaleWeight = GetScaleWeight(_detail.Item);
                        if (scaleWeight >= 0)
                            _detail.Quantity = scaleWeight;
                    }

                    // Calcula se tiver campanhas promocionais ativas;
                    if (item.ItemType == (byte)ItemType.Discount || item.ItemType == (byte)ItemType.Deposit || item.ItemType == (byte)ItemType.Advance)
                    {
                        // These item types start with a zero line discount. The call is forced and
                        // skips the range check and the user's discount limit.
                        this.SetTotalDiscountPercentage(0, true, true);
                    }
                    else if (_documentManager.IsSale && _documentManager.CurrentDocument.TypeEntity.IsInvoice() && (flags.CheckFlag(ItemDetailAdditionFlags.fromScale) == false))
                    {
                        // Campaign discounts apply only to invoices in sales and not to lines from
                        // the scale. When no campaign matches, the line keeps the discount it
                        // already had.
                        decimal discount;
                        if (this.SetDiscountCampaign(_documentManager.CurrentDocument.CreateDate, item, out discount, true))
                        {
                            this.SetTotalDiscountPercentage(discount, true, false);
                        }
                    }

                    // Warning messages made only of spaces are ignored. In bulk mode the message
                    // goes into ErrorList, which the boolean overloads then show; otherwise
                    // ShowItemWarningMessage is raised when attached.
                    if (string.IsNullOrEmpty(item.WarningMessage) == false && item.WarningMessage.Trim().Length > 0)
                    {
                        if (isBulkOperation)
                        {
                            response.ErrorList.Add(item.WarningMessage);
                        }
                        else
                        {
                            if (ShowItemWarningMessage != null)
                            {
                                ShowItemWarningMessage(this, new ItemWarningMessageEventArgs(item));
                            }
                        }
                    }

                    // SingleOrDefault throws if the cached group list holds the same id twice. An
                    // unknown group gives an empty ItemGroupBE, so the commission lookup in
                    // UpdateDetailTotals still has an object to read.
                    ItemGroupBE group = GlobalVars.GlobalListItemGroups.SingleOrDefault(x => x.Id == item.GroupId);
                    _detail.ItemGroup = group == null ? new ItemGroupBE() : group;
                    _detail.ItemMeasure = GetMeasureFromItem(_detail.Item);

                    // Cost comes from the composition when the item has no net purchase price, or
                    // when the configuration asks for cost by composition and a composition
                    // exists. It is the sum of each component's PurchaseNetPrice times its
                    // quantity; components missing from the cache count as zero. Example: 3 × 2.00
                    // plus 2 × 1.50 gives LastCostPrice 9.00.
                    bool costFromComposition = false;
                    if (item.PurchaseNetPrice == 0 || GlobalVars.GlobalXConfigBE.OtherConfigurations.CalculateItemAveragePriceByComposition)
                    {
                        if (GlobalVars.GlobalDictionaryItemCompositions.ContainsKey(_detail.ItemKeyId))
                        {
                            decimal averageCostPrice = 0;
                            List<ItemCompositionBE> comp = GlobalVars.GlobalDictionaryItemCompositions[_detail.ItemKeyId];
                            foreach (ItemCompositionBE entry in comp)
                            {
                                if (GlobalVars.GlobalDictionaryItems.ContainsKey(entry.CompositionKeyId))
                                {
                                    ItemBE entryItem = GlobalVars.GlobalDictionaryItems[entry.CompositionKeyId];
                                    averageCostPrice += entryItem.PurchaseNetPrice * entry.Quantity;
                                }
                            }

                            _detail.LastCostPrice = averageCostPrice;
                            costFromComposition = true;
                        }
                    }

                    // Otherwise the cost is the attribute-specific net price when attribute info
                    // is set on the line, and the item's PurchaseNetPrice when it is not.
                    if (!costFromComposition)
                    {
                        if (_detail.AttributesInfo != null && _detail.HasAttributes())
                        {
                            _detail.LastCostPrice = _detail.Item.AttributeInfo.AttributePriceInfo.GetPrice(0, _detail.ItemAttributes).NetPrice;
                        }
                        else
                        {
                            _detail.LastCostPrice = _detail.Item.PurchaseNetPrice;
                        }
                    }
                }

                //vendedor corresponde ao do documento
                _detail.UserId = _documentManager.SalesmanId;

                // The description is refreshed before validation, so the UI shows the new item
                // even if validation later puts the old one back.
                RaisePropertyChanged("CurrentDetail.Item.Description");

                bool continueProcessing = true;

                // Everything in this block runs only with the validate flag. The validateStock
                // flag only has an effect inside it.
                if (flags.CheckFlag(ItemDetailAdditionFlags.validate))
                {
                    // Stock documents accept only stock-controlled items. The error is only added
                    // to ErrorList, and the remaining checks below still run.
                    if (_documentManager.DocType == EDocumentType.Stock && _detail.Item.StockControl == false)
                    {
                        response.ErrorList.Add(Language.Translate(36290, _detail.ItemKeyId));
                    }
                    else if (flags.CheckFlag(ItemDetailAdditionFlags.validateStock) && ValidateDetailStock(_detail, !isBulkOperation, false))
                    {
                        // Stock passed, so the UI is refreshed, but only when the line's key
                        // equals the item just assigned. ValidateDetailStock was called with
                        // notifications, except in bulk mode, and without reloading, because stock
                        // was loaded above when updateStock is set.
                        if (_detail.ItemKeyId.Equals(item.KeyId, StringComparison.InvariantCultureIgnoreCase))
                        {
                            OnUpdateCurrentDetail();
                        }
                    }
                    else if (flags.CheckFlag(ItemDetailAdditionFlags.validateStock))
                    {
                        // Stock was refused: the previous item is restored, the price cleared with
                        // SetPrice(0), and the call returns with the formatted error.
                        response.AppendError(String.Format(Language.Translate(39891), item.KeyId, item.Description));
                        _detail.Item = currentItem;
                        SetPrice(0);
                        RaisePropertyChanged("CurrentDetail.Item.Description");
                        continueProcessing = false;
                        return response;
                    }

                    // Items tied to an extra table need a record chosen through
                    // RequestExtraTableRecord. Bulk mode only records the error and carries on,
                    // and with no handler attached the requirement is not enforced.
                    if (!String.IsNullOrEmpty(item.ExtraTableType))
                    {
                        if (isBulkOperation)
                        {
                            response.AppendError(item.KeyId.ToUpper() + " - Este artigo obriga a indicação de uma tabela relacionada. Não pode ser adicionado através de importação em massa.");
                        }
                        else
                        {
                            if (RequestExtraTableRecord != null)
                            {
                                ExtraTableRecordRequestEventArgs args = new ExtraTableRecordRequestEventArgs(item);
                                RequestExtraTableRecord(this, args);
                                if (args.Handled == false)
                                {
                                    response.AppendError(Language.Translate(38517));
                                    return response;
                                }
                            }
                        }
                    }


                    // Default composites in sales need the Composites module. HandleCompositeItem
                    // asks for the components and may replace the line price with their sum.
                    if (item.ItemType == (byte)ItemType.Composite && item.CompositeType == CompositeType.Default && _documentManager.IsSale)
                    {
                        if (SolroMex.IsModuleActive(License.LicenseModules.Composites))
                        {
                            if (!response.Merge(HandleCompositeItem(item, flags.CheckFlag(ItemDetailAdditionFlags.updateStock))).Success)
                                return response;
                        }
                        else
                        {
                            response.AppendError("Módulo Artigos Compostos não disponível");
                            return response;
                        }
                    }
                }

                // Reassigning the item of a committed line (Edit state) drops its child rows. They
                // are found as the consecutive rows right after the parent whose ParentGuid
                // matches, which relies on Commit inserting children just after their parent. The
                // header is then recalculated and the line marked Changed so Commit processes it
                // again.
                if (continueProcessing && flags.CheckFlag(ItemDetailAdditionFlags.resetChildDetails))
                {
                    if (_detail.State == DetailStateType.Edit)
                    {
                        int nextChild = _documentManager.CurrentDocument.Details.IndexOf(_detail) + 1;
                        while ((nextChild < _documentManager.CurrentDocument.Details.Count) && (_documentManager.CurrentDocument.Details[nextChild].ParentGuid == _detail.Guid))
                        {
                            _documentManager.CurrentDocument.Details.RemoveAt(nextChild);
                        }
                        _detail.ChildDetails.Clear();
                        _documentManager.Calculate();
                        _detail.State = DetailStateType.Changed;
                    }
                }
            }
            // When the key did not change and force is off, nothing is done and the fresh success
            // response is returned.
            return response;
        }

        /// <summary>
        /// Chooses where a line's price comes from. A positive number is a price table line, 0
        /// means the item's purchase price fields, -1 the average cost (stock documents) and -2 the
        /// supplier's price list (purchases). Sales use the customer's price line, or the item's
        /// active price table when there is no customer or its line is zero or below. Purchases
        /// stay at 0 unless the item is in the supplier list and its cost is not fixed. Any other
        /// document kind gets 0.
        /// </summary>
        private int GetPriceLine(SalesDocumentDetail detail)
        {
            int priceLine = 0;
            ItemBE item = detail.Item;
            if (_documentManager.IsSale)
            {
                if (_documentManager.CurrentDocument.Entity != null)
                    priceLine = _documentManager.CurrentDocument.Entity.PriceLine;

                if (priceLine <= 0)
                    priceLine = _priceTableManager.GetActivePriceTableId(detail.ItemKeyId);
            }
            else if (_documentManager.IsPurchase)
            {
                // se existir na lista de artigos por fornecedor mete, é tabela de preços linha - 2 caso contrário utilizar o preco de venda (0)
                if (_documentManager.ItemSupplierData != null)
                {

                    ItemSupplier isi = null;
                    isi = _documentManager.ItemSupplierData.FirstOrDefault<ItemSupplier>(x => x.ItemId.Equals(item.KeyId, StringComparison.InvariantCultureIgnoreCase));
                    if (isi != null)
                        priceLine = (item.FixedCostPrice) ? 0 : -2;
                }
            }
            else if (_documentManager.IsStock)
            {
                priceLine = -1;
            }

            return priceLine;
        }

        /// <summary>
        /// Reprices from the source chosen by GetPriceLine and, for supplier and price-table
        /// prices, also sets the three discount parts. Prices and discounts are written through
        /// SetPrice and SetDiscountPercentage1 to 3, which act on _detail, so the detail passed in
        /// must be the current line for the result to land on it.
        /// </summary>
        public void ResetPrice(SalesDocumentDetail detail)
        {
            ItemSupplier isi = null;
            bool documentHasTaxIncluded = detail.IsTaxIncluded;
            ItemBE item = detail.Item;
            bool hasAttributes = false;
            // A line with a zero default tax rate is priced as net even in a tax-included
            // document. Stock documents are always priced as net below.
            if (detail.DefaultTaxRate == 0)
                documentHasTaxIncluded = false;

            if (_documentManager.IsSale)
            {
                // In sales, attribute price lines take over from the price table later on when the
                // line has attribute info.
                if (detail.AttributesInfo != null)
                {
                    hasAttributes = true;
                }
            }
            else if (_documentManager.IsPurchase)
            {
                // se existir na lista de artigos por fornecedor mete, é tabela de preços linha - 2 caso contrário utilizar o preco de venda (0)
                if (_documentManager.ItemSupplierData != null)
                {
                    // This is the same lookup GetPriceLine performs, so whenever that method
                    // returns -2, isi here is the supplier entry it found.
                    isi = _documentManager.ItemSupplierData.FirstOrDefault<ItemSupplier>(x => x.ItemId.Equals(item.KeyId, StringComparison.InvariantCultureIgnoreCase));
                    if (isi != null)
                    {
                        // The supplier's own item code is copied and marked as not new, so
                        // CanEditField then refuses edits to SupplierItemKeyId.
                        detail.SupplierItemKeyId = isi.SupplierItemId;
                        detail.IsNewSupplierItemKeyId = false;
                        detail.Warning = null;
                    }
                    else if (!String.IsNullOrWhiteSpace(_documentManager.CurrentDocument.EntityId) && _documentManager.CurrentDocument.EntityId != "0")
                    {
                        // When a supplier is chosen but does not list the item, the line keeps its
                        // price source and only gets a warning text.
                        detail.Warning = "Este artigo não é vendido por este fornecedor";
                    }
                }
                else
                {
                    detail.SupplierItemKeyId = null;
                    detail.IsNewSupplierItemKeyId = false;
                    detail.Warning = null;
                }
            }
            else if (_documentManager.IsStock)
            {
                documentHasTaxIncluded = false;
            }

            int priceLine = GetPriceLine(detail);

            // Supplier prices use the retail price when the document is tax-included and the net
            // price otherwise, and the supplier's three discounts are applied as well.
            if (priceLine == -2)
            {
                if (documentHasTaxIncluded)
                    SetPrice(isi.RetailPrice);
                else
                    SetPrice(isi.NetPrice);

                SetDiscountPercentage1(isi.Discount1);
                SetDiscountPercentage2(isi.Discount2);
                SetDiscountPercentage3(isi.Discount3);
            }
            else
            {
                // The average cost wins when stock data exists and the average is not zero;
                // otherwise the item's net purchase price is used.
                if (priceLine == -1)
                {
                    if (detail.CurrentStock != null)
                    {
                        if (detail.CurrentStock.AverageCostPrice != 0)
                        {
                            SetPrice(detail.CurrentStock.AverageCostPrice);
                        }
                        else
                        {
                            SetPrice(item.PurchaseNetPrice);
                        }
                    }
                    else
                    {
                        SetPrice(item.PurchaseNetPrice);
                    }
                }
                else if (priceLine == 0)
                {
                    if (documentHasTaxIncluded)
                        SetPrice(item.PurchasePrice);
                    else
                        SetPrice(item.PurchaseNetPrice);
                }
                else
                {
                    PriceAndDiscounts priceAndDiscounts = _priceTableManager.GetPriceAndDiscounts(priceLine, detail.ItemKeyId);
                    if (documentHasTaxIncluded)
                    {
                        if (hasAttributes && priceLine >= 1 && priceLine <= 5)
                        {
                            switch (priceLine)
                            {
                                case 5: SetPrice(detail.AttributesInfo.PriceLines.Line5.TaxIncludedPrice); break;
                                case 4: SetPrice(detail.AttributesInfo.PriceLines.Line4.TaxIncludedPrice); break;
                                case 3: SetPrice(detail.AttributesInfo.PriceLines.Line3.TaxIncludedPrice); break;
                                case 2: SetPrice(detail.AttributesInfo.PriceLines.Line2.TaxIncludedPrice); break;
                                default: SetPrice(detail.AttributesInfo.PriceLines.Line1.TaxIncludedPrice); break;
                            }
                        }
                        else
                        {
                            SetPrice(priceAndDiscounts.Prices.TaxIncludedPrice);
                            if (priceAndDiscounts.Discounts.TotalPercentage != 0)
                            {
                                SetDiscountPercentage1(priceAndDiscounts.Discounts.Percentage1);
                                SetDiscountPercentage2(priceAndDiscounts.Discounts.Percentage2);
                                SetDiscountPercentage3(priceAndDiscounts.Discounts.Percentage3);
                            }
                        }
                    }
                    else
                    {
                        if (hasAttributes && priceLine >= 1 && priceLine <= 5)
                        {
                            switch (priceLine)
                            {
                                case 5: SetPrice(detail.AttributesInfo.PriceLines.Line5.NetPrice); break;
                                case 4: SetPrice(detail.AttributesInfo.PriceLines.Line4.NetPrice); break;
                                case 3: SetPrice(detail.AttributesInfo.PriceLines.Line3.NetPrice); break;
                                case 2: SetPrice(detail.AttributesInfo.PriceLines.Line2.NetPrice); break;
                                default: SetPrice(detail.AttributesInfo.PriceLines.Line1.NetPrice); break;
                            }
                        }
                        else
                        {
                            SetPrice(priceAndDiscounts.Prices.NetPrice);
                            if (priceAndDiscounts.Discounts.TotalPercentage != 0)
                            {
                                SetDiscountPercentage1(priceAndDiscounts.Discounts.Percentage1);
                                SetDiscountPercentage2(priceAndDiscounts.Discounts.Percentage2);
                                SetDiscountPercentage3(priceAndDiscounts.Discounts.Percentage3);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Refuses item types this document cannot take. The restaurant, menu, complement,
        /// fractioned and cash movement types listed first are always refused. EcoTax is refused
        /// outside purchase documents, and, in bulk mode, Advance items and default composites
        /// without a closed composition are refused. Every other type passes.
        /// </summary>
        private FunctionResponse ValidItemType(ItemBE item, bool isBulkOperation)
        {
            FunctionResponse validation = new FunctionResponse()
            {
                Success = true,
            };

            switch ((ItemType)item.ItemType)
            {
                case ItemType.Complement:
                case ItemType.Menu:
                case ItemType.Pizza:
                case ItemType.PizzaSubtitle:
                case ItemType.ComplementScreen:
                case ItemType.Fractionated:
                case ItemType.CashIn:
                case ItemType.CashOut:
                    validation.AppendError(item.KeyId.ToUpper() + " - Este artigo é de uso exclusivo do XD POS/REST");
                    break;
                case ItemType.EcoTax:
                    if (_documentManager.IsPurchase == false)
                    {
                        validation.AppendError(item.KeyId.ToUpper() + " - Este artigo apenas pode ser adicionado manualmente em documentos de compra.");
                    }
                    break;
                case ItemType.Advance:
                    if (isBulkOperation)
                    {
                        validation.AppendError(item.KeyId.ToUpper() + " - Este artigo não pode ser adiciondo através de importação em lote;");
                    }
                    break;
                case ItemType.Composite:
                    if (isBulkOperation && item.CompositeType == CompositeType.Default && item.HasClosedComposition() == false)
                    {
                        validation.AppendError(item.KeyId.ToUpper() + " - Este artigo não pode ser adiciondo através de importação em lote;");
                    }
                    break;
            }

            return validation;
        }

        /// <summary>
        /// Define o ID do produto e adiciona a linha no documento
        /// </summary>
        /// <param name="itemId">ID do item</param>
        /// <returns></returns>
        public bool SetItemID(string itemId)
        {
            // Typed codes are never treated as coming from the scale.
            return SetItemID(itemId, false);
        }

        /// <summary>
        /// Resolves typed text to an item. The item cache and supplier codes are searched first,
        /// with barcode search off, so a barcode falls through to HandleItemBarcode, which can also
        /// apply the barcode's price, quantity or attributes. Text that is neither an item nor a
        /// barcode returns false.
        /// </summary>
        private bool SetItemID(string itemId, bool fromScale)
        {
            ItemBE item = HandleItemKeyId(itemId, false);
            if (item == null)
            {
                // Processa o código de barras
                ItemBarcodeBE barcode = Utils.BarcodeGenerator.ParseBarcode(itemId);
                if (barcode != null)
                    return HandleItemBarcode(barcode);
            }

            if (item != null)
            {
                // Define o produto no detalhe caso exista
                ItemDetailAdditionFlags flags = ItemDetailAdditionFlags.validate | ItemDetailAdditionFlags.updateStock | ItemDetailAdditionFlags.resetChildDetails;
                if (fromScale)
                    flags |= ItemDetailAdditionFlags.fromScale;
                return SetItem(item, null, flags).Success;
            }
            return false;
        }

        /// <summary>
        /// The single text "=" builds a transient unidentified item instead of a lookup. Anything
        /// else goes through FindItem with supplier codes enabled and barcode search as requested,
        /// and any attribute key found in a barcode is discarded here.
        /// </summary>
        public ItemBE HandleItemKeyId(string itemId, bool searchBarcode = true)
        {
            ItemBE item = null;
            // Caso seja introduzido o sinal de igual cria um artigo indiferenciado;
            if (itemId == "=")
            {
                item = new ItemBE();
                item.ItemType = (byte)Utils.ItemType.Unidentified;
                item.KeyId = "=";
            }
            else
            {
                string tmpKey = null;
                item = FindItem(itemId, searchBarcode, true, ref tmpKey);
            }

            return item;
        }


        /// <summary>
        /// Define o Id do utilizador
        /// </summary>
        /// <param name="userId">ID do item</param>
        /// <returns></returns>
        public bool SetUserId(int userId)
        {
            // Zero is refused. An id equal to the current one succeeds without a lookup, and a new
            // id must exist in the cached employee list.
            if (userId == 0)
                return false;

            if (_detail.UserId != userId)
            {
                UserBE user = GlobalVars.GlobalListEmployee.FirstOrDefault(x => x.Id == userId);
                if (user == null)
                    return false;

                _detail.UserId = userId;
            }

            return true;
        }

        /// <summary>
        /// Copies the item's three measures and, when the item has a unit, that unit's three
        /// measure labels.
        /// </summary>
        private ItemMeasures GetMeasureFromItem(ItemBE item)
        {
            ItemMeasures measure = new ItemMeasures();
            measure.Measure1 = item.Measure1;
            measure.Measure2 = item.Measure2;
            measure.Measure3 = item.Measure3;

            if (item.ItemUnit != null)
            {
                measure.Measure1Description = item.ItemUnit.Measures.Measure1Description;
                measure.Measure2Description = item.ItemUnit.Measures.Measure2Description;
                measure.Measure3Description = item.ItemUnit.Measures.Measure3Description;
            }

            return measure;
        }

        /// <summary>
        /// Fails at once when CheckAdvancementUsage refuses. With a handler attached, the response
        /// is set to failure first, so a cancelled or empty answer fails, and only a returned
        /// document leads to AppendAdvancement, whose result replaces the response. Without a
        /// handler, the usage check result is returned as it is.
        /// </summary>
        private FunctionResponse HandleAdvancementItem(ItemBE item)
        {
            FunctionResponse response = CheckAdvancementUsage();
            if (response.Success && RequestAdvancementDocumentIdentifier != null)
            {
                response.Success = false;
                AdvancementDocumentIdentifierRequestEventArgs args = new AdvancementDocumentIdentifierRequestEventArgs()
                {
                    EntityKeyId = _documentManager.CurrentDocument.EntityId,
                };

                RequestAdvancementDocumentIdentifier(this, args);
                if (!args.Cancel && args.AdvancementDocument != null)
                {
                    response = AppendAdvancement(item, args.AdvancementDocument);
                }
            }

            return response;
        }

        /// <summary>
        /// Turns the current line into a deduction of an earlier advancement document, linked to it
        /// by a document reference.
        /// </summary>
        public FunctionResponse AppendAdvancement(ItemBE item, ItemTransactionDocument doc)
        {
            SalesDocumentProvider provider = new SalesDocumentProvider();
            // The pending amount is read from the document passed in before that document is
            // replaced by the copy loaded by Guid, so the caller's TotalNetAmount is what can be
            // deducted.
            decimal pendingAmount = doc.TotalNetAmount;
            doc = provider.Get<SalesDocument>(doc.Guid);

            // All setting errors are collected, and the line is changed only when none occurred.
            FunctionResponse response = CheckAdvancementDocSettings(doc);
            if (response.Success)
            {
                _detail.ItemKeyId = item.KeyId;
                _detail.Item = item.Clone();
                _detail.Description = String.Format("Dedução de adiantamento {0} emitido em {1}", doc.DocumentIdentifier, doc.CreateDate.ToShortDateString());
                _detail.StockFlow = StockFlow.none;
                _detail.Price = new Price();
                _detail.LastCostPrice = 0;
                _detail.AverageCostPrice = 0;
                _detail.ItemGroup = new ItemGroupBE();

                // The advancement's single tax, or an empty tax when it has none, becomes the line
                // tax, so the deduction is taxed like the original document.
                if (doc.Taxes.Count == 0)
                    _detail.TaxValue = new TaxValue();
                else
                    _detail.TaxValue = doc.Taxes[0];

                // MaxNetAmount caps later price edits on this line through
                // ValidadeAdvancementValue.
                _detail.MaxNetAmount = pendingAmount;

                // Tax-included documents first convert the pending net amount to a tax-included
                // unit price. The price is written directly, so SetPrice and its cap check are
                // bypassed here.
                if (_documentManager.CurrentDocument.HasTaxIncludedPrices)
                {
                    pendingAmount = RalnoRa.Utils.Calculate.CalculateTaxIncludedPrice(pendingAmount, _detail.TaxValue.Tax);
                    SetTaxIncludedPrice(pendingAmount);
                }
                else
                {
                    SetNetPrice(pendingAmount);
                }

                // Quantity -1 makes the line subtract the advancement from the totals;
                // ValidateDetail accepts negative quantities for Advance items.
                _detail.Quantity = -1;

                // The Advancement reference is added to both the document and the line.
                // CheckAdvancementDocSettings searches the document's list to refuse the same
                // advancement a second time.
                DocumentReferenceBE reference = new DocumentReferenceBE();
                reference.RelationType = DocumentRelationType.Advancement;
                reference.OriginDocIdentifier = new DocumentIdentifier(doc.TypeEntity, doc.Series, doc.Number);
                reference.OriginDocumentGuid = doc.Guid;
                reference.DestinationBodyGuid = _detail.Guid;
                reference.DestinationDocumentGuid = _documentManager.CurrentDocument.Guid;
                reference.DestinationDocIdentifier = new DocumentIdentifier(_documentManager.CurrentDocument.TypeEntity, _documentManager.CurrentDocument.Series, _documentManager.CurrentDocument.Number);
                reference.Quantity = 1;

                _documentManager.CurrentDocument.DocumentReferences.Add(reference);
                _detail.DetailReferences.Add(reference);
            }

            return response;
        }

        /// <summary>
        /// Usage rules for Advance items, checked in order and stopping at the first failure: the
        /// document must be a sale, of a fiscal sale type, not itself an advancement type, and it
        /// must have a customer (EntityId neither blank nor "0").
        /// </summary>
        internal FunctionResponse CheckAdvancementUsage()
        {
            FunctionResponse response = new FunctionResponse()
            {
                Success = true,
            };

            if (!_documentManager.IsSale)
            {
                response.ErrorList.Add("Os artigos do tipo 'Adiantamento' apenas podem ser movimentados em documentos de venda.");
                response.Success = false;
            }
            else if (!_documentManager.CurrentDocument.TypeEntity.IsFiscalSaleDocument(false))
            {
                response.ErrorList.Add("Os artigos do tipo 'Adiantamento' apenas podem ser movimentados em documentos de venda.");
                response.Success = false;
            }
            else if (_documentManager.CurrentDocument.TypeEntity.IsAdvancement)
            {
                response.ErrorList.Add("O documento atual está configurado para emitir adiantamento. Não é possível deduzir outros adiantamentos.");
                response.Success = false;
            }
            else if (String.IsNullOrWhiteSpace(_documentManager.CurrentDocument.EntityId) || _documentManager.CurrentDocument.EntityId == "0")
            {
                response.ErrorList.Add("Para poder indicar um adiantamento tem que primeiro selecionar o cliente");
                response.Success = false;
            }

            return response;
        }

        /// <summary>
        /// Unlike CheckAdvancementUsage, every rule is checked and all errors are collected. The
        /// advancement may have at most one tax, must not already be referenced in this document,
        /// and must belong to the same customer, compared case-insensitively.
        /// </summary>
        private FunctionResponse CheckAdvancementDocSettings(ItemTransactionDocument document)
        {
            FunctionResponse response = new FunctionResponse()
            {
                Success = true,
            };

            if (document.Taxes.Count > 1)
            {
                response.ErrorList.Add("O documento de adiantamento apenas pode ter uma taxa");
                response.Success = false;
            }

            if (_documentManager.CurrentDocument.DocumentReferences != null && _documentManager.CurrentDocument.DocumentReferences.Count > 0)
            {
                DocumentReferenceBE reference = _documentManager.CurrentDocument.DocumentReferences.FirstOrDefault(x => x.OriginDocumentGuid == document.Guid);
                if (reference != null)
                {
                    response.ErrorList.Add("O adiantamento indicado já está referenciado neste mesmo documento");
                    response.Success = false;
                }
            }

            if (!document.EntityId.Equals(_documentManager.CurrentDocument.EntityId, StringComparison.InvariantCultureIgnoreCase))
            {
                response.ErrorList.Add("O adiantamento indicado não é para o cliente atual");
                response.Success = false;
            }

            return response;
        }

        /// <summary>
        /// Applies a parsed barcode. The item is looked up by the barcode's key only, and the
        /// barcode's attribute code is parsed into attributes for SetItem. The flags omit validate,
        /// so SetItem's validation block, including its stock check, is skipped.
        /// </summary>
        private bool HandleItemBarcode(ItemBarcodeBE barcode)
        {
            // Captured before SetItem so the default case can tell whether the barcode repeats the
            // item already on the line.
            string previousItemKeyId = _detail.ItemKeyId;
            string attributesKey = barcode.ItemAttributeCode;
            ItemBE item = FindItem(barcode.ItemKeyId, false, false, ref attributesKey);
            List<ItemAttributeElement> attributes = ItemAttributeElement.FromKey(attributesKey);
            ItemDetailAdditionFlags flags = ItemDetailAdditionFlags.validateStock | ItemDetailAdditionFlags.updateStock | ItemDetailAdditionFlags.resetChildDetails;

            if (item != null && SetItem(item, attributes, flags).Success)
            {
                // The barcode's own description is appended once. If the line description already
                // starts with it, compared case-insensitively, nothing is added.
                if (barcode.Description != null && !_detail.Description.StartsWith(barcode.Description, StringComparison.InvariantCultureIgnoreCase))
                {
                    _detail.Description = _detail.Description + " " + barcode.Description;
                }

                bool result = true;
                // BarcodeType selects what the barcode carries: 1 a retail price, 2 a quantity, 3
                // a total amount that is turned into a quantity, 4 attributes. Any other type sets
                // the barcode quantity when it is above 1 and the item changed, and then, in
                // sales, the barcode price unless UseItemPrice is set.
                switch (barcode.BarcodeType)
                {
                    case 1:
                        result = SetPrice(barcode.RetailPrice);
                        break;
                    case 2:
                        result = SetQuantity(barcode.Quantity, true, false, false);
                        break;
                    case 3:
                        result = SetTotalAmount(item, barcode.RetailPrice);
                        break;
                    case 4:
                        result = SetItemAttributes(barcode.Attributes);
                        break;
                    default:
                        if (barcode.Quantity > 1)
                        {
                            if (previousItemKeyId == null || !previousItemKeyId.Equals(item.KeyId, StringComparison.InvariantCultureIgnoreCase))
                            {
                                result = SetQuantity(barcode.Quantity, true, false, false);
                            }
                        }

                        if (result && !barcode.UseItemPrice && _documentManager.IsSale)
                        {
                            if (_documentManager.CurrentDocument.HasTaxIncludedPrices)
                                result = SetPrice(barcode.RetailPrice);
                            else
                                result = SetPrice(barcode.NetPrice);
                        }
                        break;
                }

                // The UI is refreshed even when the type-specific step failed; the return value
                // reports that step.
                OnUpdateCurrentDetail();
                return result;
            }

            return false;
        }

        /// <summary>
        /// Raises UpdateCurrentDetail so bindings reread the whole line. Several setters call it
        /// after changing fields that have no notification of their own.
        /// </summary>
        public void OnUpdateCurrentDetail()
        {
            if (UpdateCurrentDetail != null)
            {
                UpdateCurrentDetail(this, EventArgs.Empty);
            }
        }

        private bool SetTotalAmount(ItemBE item, decimal total)
        {
            int priceLine = 0;
            if (_documentManager.IsSale)
            {
                if (_documentManager.CurrentDocument.Entity != null)
                    priceLine = _documentManager.CurrentDocument.Entity.PriceLine;

                if (priceLine == 0)
                    priceLine = 1;
            }

            bool taxIncluded = _detail.IsTaxIncluded;
            if (_detail.DefaultTaxRate == 0)
                taxIncluded = false;

            decimal quantity = 1;
            switch (priceLine)
            {
                case 0:
                    quantity = taxIncluded ? total / item.PurchasePrice : total / item.PurchaseNetPrice;
                    break;
                case 1:
                    quantity = taxIncluded ? total / item.RetailPrice1 : total / item.NetPrice1;
                    break;
                case 2:
                    quantity = taxIncluded ? total / item.RetailPrice2 : total / item.NetPrice2;
                    break;
                case 3:
                    quantity = taxIncluded ? total / item.RetailPrice3 : total / item.NetPrice3;
                    break;
                case 4:
                    quantity = taxIncluded ? total / item.RetailPrice4 : total / item.NetPrice4;
                    break;
                case 5:
                    quantity = taxIncluded ? total / item.RetailPrice5 : total / item.NetPrice5;
                    break;
                default:
                    quantity = taxIncluded ? total / item.RetailPrice1 : total / item.NetPrice1;
                    break;
            }

            return SetQuantity(quantity, true, false, false);
        }

        public bool SetTotalAmount(decimal total)
        {
            return true;
        }

        /// <summary>
        /// Null, empty or blank descriptions are refused. The text is trimmed and stored only when
        /// it differs from the current one; an unchanged description returns false.
        /// </summary>
        public bool SetItemDescription(string itemDescription)
        {
            if (string.IsNullOrEmpty(itemDescription) || string.IsNullOrEmpty(itemDescription.Trim()))
                return false;

            itemDescription = itemDescription.Trim();
            string description = _detail.Description;
            if (SetProperty<string>(ref description, itemDescription, "CurrentDetail.Item.Description"))
            {
                _detail.Description = description;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Short form: the weight calculation mode is honoured and the call is not from the scale.
        /// </summary>
        public bool SetQuantity(decimal quantity, bool validateStock = true)
        {
            return SetQuantity(quantity, validateStock, true, false);
        }

        /// <summary>
        /// Sets the line quantity and then re-derives everything that depends on it: weight-mode
        /// totals, discounts and totals, reference quantities, eco-tax children, stock validation
        /// and the campaign discount. It returns false and restores the old quantity when the
        /// weight handler declines or stock validation fails. An unchanged quantity returns true
        /// with no recalculation.
        /// </summary>
        public bool SetQuantity(decimal quantity, bool validateStock, bool checkWeightCalcMode, bool fromScale, bool checkReferences = true)
        {
            // newQuantity is the copy SetProperty compares and updates; previousQuantity is the
            // value to roll back to.
            decimal newQuantity = _detail.Quantity;
            decimal previousQuantity = _detail.Quantity;

            // Zero or negative quantities are refused in documents that move stock in or out,
            // except for Deposit items or when ClientCountryCode is 34.
            if (quantity <= 0)
            {
                if (_documentManager.CurrentDocument.TypeEntity.StockFlow == (int)StockFlow.ingoing || _documentManager.CurrentDocument.TypeEntity.StockFlow == (int)StockFlow.outgoing)
                {
                    if (_detail.Item.ItemType != (byte)ItemType.Deposit && SolroMex.ClientCountryCode != 34)
                        return false;
                }
            }

            // For lines that reference an origin document, the sum of matching reference
            // quantities caps the new quantity, but only in rectifying documents
            // (ReferenceOrigin); conversions are not capped here. Example: references totalling 3
            // refuse a quantity of 4 with a warning.
            if (checkReferences && _detail.DetailReferences != null && _detail.DetailReferences.Count > 0)
            {
                DocumentRelationType relType = DocumentRelationType.Conversion;
                if (_documentManager.CurrentDocument.TypeEntity.IsRectifyingFiscalDocument())
                    relType = DocumentRelationType.ReferenceOrigin;

                decimal referencedQuantity = _detail.DetailReferences.Sum(x => (x.DestinationBodyGuid == _detail.Guid && x.RelationType == relType) ? x.Quantity : 0);
                if (quantity > referencedQuantity && referencedQuantity > 0 && relType == DocumentRelationType.ReferenceOrigin)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(36291), Language.Translate(36292));
                    return false;
                }
            }

            if (SetProperty<decimal>(ref newQuantity, quantity, "CurrentDetail.Quantity"))
            {
                _detail.Quantity = newQuantity;

                // Normal items with a quantity calculation mode let ItemTotalQuantityRequest
                // compute the real quantity and volume count. If the request is not handled, the
                // old quantity comes back and the call fails.
                if (checkWeightCalcMode && _detail.Item.ItemType == (byte)ItemType.Normal && ((Utils.ItemQuantityMode)_detail.Item.QuantityCalcMode != ItemQuantityMode.None) && ItemTotalQuantityRequest != null)
                {
                    ItemTotalQuantityEventArgs args = new ItemTotalQuantityEventArgs(_detail, ItemTotalQuantityEventArgs.ChangedFields.QuantityField);
                    ItemTotalQuantityRequest(this, args);
                    if (args.Handled)
                    {
                        _detail.Quantity = args.TotalQuantity;
                        _detail.VolumeCount = args.VolumeCount;
                        OnUpdateCurrentDetail();
                    }
                    else
                    {
                        _detail.Quantity = previousQuantity;
                        return false;
                    }
                }

                // An existing percentage discount is reapplied so the discount amount follows the
                // new quantity; without one, only the totals are recomputed.
                if (_detail.DiscountPercent.TotalPercentage > 0)
                {
                    SetTotalDiscountPercentage(_detail.DiscountPercent.TotalPercentage, true, false);
                }
                else
                {
                    UpdateTotals();
                }

                // Conversion and ReferenceOrigin references of this line follow the new quantity
                // but never exceed their OriginalQuantity. Example: an OriginalQuantity of 5 and a
                // new quantity of 7 keep the reference at 5.
                if (_detail.DetailReferences != null && _detail.DetailReferences.Count > 0)
                {
                    foreach (DocumentReferenceBE reference in _detail.DetailReferences)
                    {
                        if (reference.RelationType == DocumentRelationType.Conversion || reference.RelationType == DocumentRelationType.ReferenceOrigin)
                        {
                            if (reference.DestinationBodyGuid == _detail.Guid)
                            {
                                if (quantity <= reference.OriginalQuantity)
                                    reference.Quantity = quantity;
                                else
                                    reference.Quantity = reference.OriginalQuantity;
                            }
                        }
                    }
                }

                // EcoTax child rows copy the parent quantity and are recalculated without
                // notifications. The document manager is then asked to refresh its rows.
                if (_detail.ChildDetails != null && _detail.ChildDetails.Count > 0)
                {
                    foreach (SalesDocumentDetail child in _detail.ChildDetails)
                    {
                        if (child.Item.ItemType == (byte)ItemType.EcoTax)
                        {
                            child.Quantity = _detail.Quantity;
                            UpdateDetailTotals(child, false);
                        }
                    }

                    if (_documentManager.RefreshDetails != null)
                    {
                        _documentManager.RefreshDetails(this, new EventArgs());
                    }
                }

                // Stock is validated with notifications after the recalculation. On failure the
                // old quantity is restored and false is returned.
                if (validateStock && !ValidateDetailStock(_detail, true, false))
                {
                    _detail.Quantity = previousQuantity;
                    return false;
                }

                decimal discount;
                // Quantity thresholds in campaigns (AfterQuantity) are evaluated again on each
                // change in invoices, but not for lines from the scale.
                if (_documentManager.IsSale && _documentManager.CurrentDocument.TypeEntity.IsInvoice() && !fromScale && SetDiscountCampaign(_documentManager.CurrentDocument.CreateDate, _detail.Item, out discount, true))
                {
                    SetTotalDiscountPercentage(discount, true, false);
                }

                return true;
            }

            return true;
        }

        /// <summary>
        /// Trata de colocar os atributos no detalhe e de testar o stock
        /// </summary>
        public bool SetItemAttributes(string attributesKey)
        {
            // The key is parsed into attribute and value pairs, and an empty result is refused.
            // Every pair must name an attribute of the item and one of that attribute's values
            // before the list overload applies them.
            List<ItemAttributeElement> elements = ItemAttributeElement.FromKey(attributesKey);
            if (elements == null || elements.Count == 0)
                return false;

            bool validAttributes = true;
            List<ItemAttribute> attributes = _detail.Item.AttributeInfo.Attributes;
            foreach (ItemAttributeElement element in elements)
            {
                validAttributes &= attributes.Any(a => a.Id == element.ItemAttributeId && a.Values.Any(v => v.Id == element.ItemAttributeValueId));
            }

            return validAttributes && SetItemAttributes(elements);
        }

        /// <summary>
        /// Builds attribute and value pairs from UI attribute objects. Every attribute of the item
        /// must be present in the list and have a SelectedValueId found among its values; the first
        /// miss refuses the whole set.
        /// </summary>
        public bool SetItemAttributes(List<ItemAttribute> attributes)
        {
            bool isValid = true;

            ItemDocAttributeInfo docAttributeInfo = new ItemDocAttributeInfo();
            ItemAttributeInfo attributeInfo = _detail.Item.AttributeInfo;
            List<ItemAttributeElement> elements = new List<ItemAttributeElement>();

            foreach (ItemAttribute attribute in attributeInfo.Attributes)
            {
                ItemAttribute newAttribute = attributes.FirstOrDefault<ItemAttribute>(x => x.Id == attribute.Id);
                if (newAttribute == null)
                {
                    isValid = false;
                    break;
                }

                ItemAttributeValue value = newAttribute.Values.FirstOrDefault<ItemAttributeValue>(x => x.Id == newAttribute.SelectedValueId);
                if (value == null)
                {
                    isValid = false;
                    break;
                }

                elements.Add(new ItemAttributeElement(newAttribute.Id, value.Id));
            }

            if (isValid)
            {
                return SetItemAttributes(elements);
            }

            return isValid;
        }

        /// <summary>
        /// Applies attribute pairs to the line. They are stored together with the price lines of
        /// the price-relevant attributes, then stock is reloaded for that combination and validated
        /// with notifications. Only when stock passes are batches and serials requested again and
        /// the line repriced; otherwise the previous attribute info is put back and false returned.
        /// </summary>
        public bool SetItemAttributes(List<ItemAttributeElement> attributes)
        {
            ItemDocAttributeInfo previousValues = _detail.AttributesInfo;

            ItemDocAttributeInfo docAttributeInfo = new ItemDocAttributeInfo();
            ItemAttributeInfo attributeInfo = _detail.Item.AttributeInfo;


            docAttributeInfo.Attributes = attributes;
            // Price lines depend only on the attributes flagged as price attributes, so two
            // combinations that differ only in other attributes share the same prices.
            List<ItemAttributeElement> priceElements = docAttributeInfo.GetElements(attributeInfo.GetPriceAttributes());
            docAttributeInfo.PriceLines = attributeInfo.AttributePriceInfo.GetPriceLines(priceElements);

            _detail.AttributesInfo = docAttributeInfo;

            if (ValidateDetailStock(_detail, true, true))
            {
                //Remove os lotes e numeros de serie caso já existam e volta a pedir os mesmos
                bool resetBatches = false;
                // Batches and serial numbers chosen for another combination are discarded and
                // asked for again. Serial numbers are requested only if the batch step succeeded.
                if (_detail.Batches != null && _detail.Batches.Count > 0)
                {
                    _detail.Batches = new List<ItemBatch>();
                    resetBatches = true;
                }

                if (_detail.ListItemSerialNumber != null && _detail.ListItemSerialNumber.Count > 0)
                {
                    _detail.ListItemSerialNumber = new List<ItemSerialNumber>();
                    resetBatches = true;
                }

                if (resetBatches)
                {
                    if (HandleBatches(_detail).Success)
                        HandleSerialNumbers(_detail);
                    resetBatches = false;
                }

                //associa o preço ao detalhe se aplicando ou não a taxa
                ResetPrice(_detail);

                OnUpdateCurrentDetail();

                return true;
            }
            _detail.AttributesInfo = previousValues;
            return false;
        }

        /// <summary>
        /// Método para alterar as alturas,comprimentos e larguras do artigo se aplicável
        /// </summary>
        /// <param name="measure1"></param>
        /// <param name="measure2"></param>
        /// <param name="measure3"></param>
        /// <param name="quantity"></param>
        public void SetMeasures(decimal measure1, decimal measure2, decimal measure3, decimal quantity)
        {
            // Does nothing when no line is current. The measures are stored as given, and the
            // volume count is set directly, without any quantity recalculation or totals update.
            if (_detail != null)
            {
                if (_detail.ItemMeasure == null)
                    _detail.ItemMeasure = new ItemMeasures();

                if (_detail.Item != null && _detail.Item.ItemUnit != null)
                {
                    _detail.ItemMeasure.Measure1Description = _detail.Item.ItemUnit.Measures.Measure1Description;
                    _detail.ItemMeasure.Measure2Description = _detail.Item.ItemUnit.Measures.Measure2Description;
                    _detail.ItemMeasure.Measure3Description = _detail.Item.ItemUnit.Measures.Measure3Description;
                }

                _detail.ItemMeasure.Measure1 = measure1;
                _detail.ItemMeasure.Measure2 = measure2;
                _detail.ItemMeasure.Measure3 = measure3;

                _detail.VolumeCount = quantity;
            }
        }

        /// <summary>
        /// Stores a new volume count. For normal items with a quantity calculation mode and a
        /// handler attached, ItemTotalQuantityRequest turns it into a total quantity, which goes
        /// through SetQuantity with stock validation. A declined request or a refused quantity puts
        /// the old volume count back and returns false. Without a handler, or with
        /// checkWeightCalcMode off, only the count changes.
        /// </summary>
        public bool SetVolumeCount(decimal value, bool checkWeightCalcMode = true)
        {
            decimal previousValue = _detail.VolumeCount;
            decimal newValue = _detail.VolumeCount;
            if (SetProperty<decimal>(ref newValue, value))
            {
                _detail.VolumeCount = value;

                if (_detail.Item.ItemType == (byte)Utils.ItemType.Normal && ((Utils.ItemQuantityMode)_detail.Item.QuantityCalcMode != ItemQuantityMode.None))
                {
                    if (checkWeightCalcMode && ItemTotalQuantityRequest != null)
                    {
                        ItemTotalQuantityEventArgs args = new ItemTotalQuantityEventArgs(_detail, ItemTotalQuantityEventArgs.ChangedFields.VolumeCountField);
                        ItemTotalQuantityRequest(this, args);
                        if (args.Handled)
                        {
                            if (SetQuantity(args.TotalQuantity, true, false, false) == false)
                            {
                                _detail.VolumeCount = previousValue;
                                return false;
                            }
                            else
                            {
                                // The handler's volume count is written after SetQuantity, because
                                // SetQuantity is called with checkWeightCalcMode false and does
                                // not touch VolumeCount.
                                _detail.VolumeCount = args.VolumeCount;
                            }
                        }
                        else
                        {
                            _detail.VolumeCount = previousValue;
                            return false;
                        }
                    }
                }

                OnUpdateCurrentDetail();
            }

            return true;
        }

        /// <summary>
        /// Define o preco da linha
        /// </summary>
        /// <param name="price"></param>
        /// <returns></returns>
        public bool SetPrice(decimal price)
        {
            // Negative prices are refused, and Advance lines are also refused above their
            // MaxNetAmount. The value is read as tax-included or net according to the document,
            // not the line's IsTaxIncluded flag.
            if (price < 0)
            {
                return false;
            }

            if (!ValidadeAdvancementValue(_detail, price))
                return false;

            if (_documentManager.CurrentDocument.HasTaxIncludedPrices)
                return SetTaxIncludedPrice(price);
            else
                return SetNetPrice(price);
        }

        /// <summary>
        /// Define o tax id da linha
        /// </summary>
        /// <param name="taxId"></param>
        /// <returns></returns>
        public bool SetTaxId(int taxId)
        {
            // Unidentified and Deposit lines accept only tax id 0, which clears the tax. All other
            // lines need a non-zero tax id that maps, through the cached tax groups, to a tax code
            // that resolves in the document's region.
            if (_detail.Item.ItemType == (byte)Utils.ItemType.Unidentified || _detail.Item.ItemType == (byte)Utils.ItemType.Deposit)
            {
                if (taxId != 0)
                    return false;

                return SetTaxValue(new TaxValue());
            }
            else
            {
                if (taxId == 0)
                    return false;

                XConfigTaxGroupBE taxGroup = GlobalVars.GlobalListTaxesGroups.FirstOrDefault(x => x.TaxId == taxId);
                if (taxGroup == null)
                    return false;

                return SetTaxCodeId(taxGroup.TaxCodeId);
            }
        }

        /// <summary>
        /// Resolves a tax code to a TaxValue with the primary rate and, if present, a secondary
        /// rate, using the document's tax region or, without one, the configured region. Amounts
        /// start at zero. Returns null when no primary tax exists for that region or the provider
        /// throws; the exception is swallowed.
        /// </summary>
        public TaxValue GetTaxValue(int taxCodeId)
        {
            XConfigTaxesBE primaryTax = null;
            XConfigTaxesBE secondaryTax = null;

            try
            {
                TaxCodeProvider provider = new TaxCodeProvider();

                if (_documentManager.CurrentDocument.TaxRegion != null)
                {
                    primaryTax = provider.GetPrimaryTax(taxCodeId, _documentManager.CurrentDocument.TaxRegion.Id);
                    secondaryTax = provider.GetSecondaryTax(taxCodeId, _documentManager.CurrentDocument.TaxRegion.Id);
                }
                else
                {
                    primaryTax = provider.GetPrimaryTax(taxCodeId, GlobalVars.GlobalXConfigBE.RegionId);
                    secondaryTax = provider.GetSecondaryTax(taxCodeId, GlobalVars.GlobalXConfigBE.RegionId);
                }

                TaxValue t = null;

                if (primaryTax != null)
                {
                    t = new TaxValue();

                    t.Id = primaryTax.Id;
                    t.Tax = primaryTax.Tax;
                    t.TaxCode = primaryTax.TaxCode;
                    t.TaxType = primaryTax.TaxType;
                    t.Description = primaryTax.Description;
                    t.DocumentDescription = primaryTax.DocumentDescription;
                    t.ExemptionKeyId = primaryTax.ExemptionKeyId;

                    t.TaxAmount = 0;
                    t.TaxIncidenceAmount = 0;
                    t.TaxTotalAmount = 0;
                    if (secondaryTax != null)
                    {
                        t.SecondaryId = secondaryTax.Id;
                        t.SecondaryTax = secondaryTax.Tax;
                    }
                }

                return t;
            }
            catch
            { }

            return null;
        }


        /// <summary>
        /// Returns false when the code does not resolve. Otherwise it returns the result of
        /// SetTaxValue, which is also false when the tax equals the current one.
        /// </summary>
        public bool SetTaxCodeId(int taxCodeId)
        {
            TaxValue t = GetTaxValue(taxCodeId);

            if (t != null)
                return SetTaxValue(t);
            else return false;
        }
        /// <summary>
        /// Define o taxvalue da linha
        /// </summary>
        /// <param name="taxValue"></param>
        /// <returns></returns>
        public bool SetTaxValue(TaxValue taxValue)
        {
            // Totals depend on the rate, so they are recomputed only when the tax actually
            // changes; an unchanged tax returns false.
            TaxValue tmpTax = _detail.TaxValue;

            if (SetProperty<TaxValue>(ref tmpTax, taxValue, "CurrentDetail.TaxValue"))
            {
                _detail.TaxValue = tmpTax;
                //ao mudar a taxa tem que recalcular calcular os totais de linha
                UpdateTotals();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Converts a money discount into a total line discount percentage. The cap is the
        /// tax-included gross amount reduced by the header discount, rounded to the currency
        /// places, and larger amounts are refused. Example: 10.00 × 2 = 20.00 with a 10% header
        /// discount gives a cap of 18.00; a discount of 4.50 yields (18 − 4.5) × 100 / 18 = 75.00,
        /// so the line gets 25% and DiscountAmount 4.50.
        /// </summary>
        public bool SetDiscountAmount(decimal discountAmount, bool forceUpdate = true)
        {
            decimal discountPercentage = _documentManager.CurrentDocument.HeaderDiscountPercentage.TotalPercentage;
            decimal beforeDiscountAmount = Math.Round(_detail.Price.TaxIncludedPrice * _detail.Quantity, _documentManager.CurrentDocument.Currency.DecimalPlaces, MidpointRounding.AwayFromZero);
            decimal maxDiscountAmount = Math.Round((beforeDiscountAmount - (beforeDiscountAmount * (discountPercentage / 100))), _documentManager.CurrentDocument.Currency.DecimalPlaces, MidpointRounding.AwayFromZero);

            if (discountAmount > maxDiscountAmount)
                return false;

            // An amount equal to the current one succeeds without work. A line whose TotalAmount
            // is zero returns true without storing the amount.
            if (_detail.DiscountAmount != discountAmount)
            {
                if (_detail.TotalAmount == 0)
                    return true;

                decimal newDiscountPercentage = Math.Round(((maxDiscountAmount - discountAmount) * 100) / maxDiscountAmount, 2, MidpointRounding.AwayFromZero);
                decimal deltaDiscountPercentage = 100 - newDiscountPercentage;
                // The amount is stored, and the totals recomputed, only when the derived
                // percentage differs from the current total percentage; otherwise false is
                // returned.
                if (UpdateTotalDiscountPercentage(_detail, deltaDiscountPercentage))
                {
                    _detail.DiscountAmount = discountAmount;

                    //recalcula o total com as alterações de desconto e taxa de desconto
                    UpdateTotals();
                    return true;
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Define a percentagem desonto total da linha
        /// </summary>
        /// <param name="discountPercentage"></param>
        public FunctionResponse SetTotalDiscountPercentage(decimal discountPercentage, bool forceUpdate = true, bool validate = true)
        {
            return SetTotalDiscountPercentage(_detail, discountPercentage, forceUpdate, validate);
        }

        /// <summary>
        /// With validate, the percentage must lie between 0 and 100 and must not exceed the user's
        /// MaxDiscount when that limit is above zero. The discount amount is then derived from
        /// GetTotalPrice: for 50.00 at 10% the discounted value is 45.00, and the stored
        /// DiscountAmount is 50.00 − 45.00 = 5.00. Totals are recomputed only when that amount
        /// changed, and forceUpdate recomputes the amount even if the percentage was already the
        /// same.
        /// </summary>
        private FunctionResponse SetTotalDiscountPercentage(SalesDocumentDetail detail, decimal discountPercentage, bool forceUpdate, bool validate)
        {
            FunctionResponse response = new FunctionResponse() { Success = true, };

            if (validate)
            {
                if (discountPercentage < 0 || discountPercentage > 100)
                {
                    response.Success = false;
                    response.ErrorList.Add(Language.Translate(38489));
                    return response;
                }
                else if (discountPercentage > SystemSettings.CurrentUser.MaxDiscount && SystemSettings.CurrentUser.MaxDiscount > 0)
                {
                    response.Success = false;
                    response.ErrorList.Add(Language.Translate(38488));
                    return response;
                }
            }

            // UpdateTotalDiscountPercentage runs first and replaces DiscountPercent with an object
            // that carries only the total. Callers that need the three parts must assign them
            // afterwards.
            if (UpdateTotalDiscountPercentage(detail, discountPercentage) || forceUpdate)
            {
                decimal discountAmount = Math.Round(detail.GetTotalPrice() - (detail.GetTotalPrice() * (discountPercentage / 100)), _documentManager.CurrentDocument.Currency.DecimalPlaces, MidpointRounding.AwayFromZero);
                decimal deltaAmount = Math.Round(detail.GetTotalPrice(), _documentManager.CurrentDocument.Currency.DecimalPlaces, MidpointRounding.AwayFromZero) - discountAmount;
                if (UpdateDiscountAmount(detail, deltaAmount))
                {
                    UpdateDetailTotals(detail);
                }
            }

            return response;
        }
        /// <summary>
        /// Define o desconto1 da linha
        /// </summary>
        /// <param name="discountPercentage"></param>
        public FunctionResponse SetDiscountPercentage1(decimal discountPercentage, bool forceUpdate = true)
        {
            return SetDiscountPercentage1(_detail, discountPercentage, forceUpdate);
        }

        /// <summary>
        /// Builds a new three-part discount from the changed first part and the current second and
        /// third parts, and validates its combined TotalPercentage through
        /// SetTotalDiscountPercentage. Only on success are the three parts stored, replacing the
        /// total-only object set during that call.
        /// </summary>
        public FunctionResponse SetDiscountPercentage1(SalesDocumentDetail detail, decimal discountPercentage, bool forceUpdate = true)
        {
            FunctionResponse response = new FunctionResponse()
            {
                Success = true,
            };

            decimal discount1 = detail.DiscountPercent.Percentage1;
            if (SetProperty<decimal>(ref discount1, discountPercentage, "CurrentDetail.DiscountPercent.Percentage1") || forceUpdate)
            {
                DiscountPercentage newDiscountPercentage;
                newDiscountPercentage = new DiscountPercentage();
                newDiscountPercentage.Percentage1 = discount1;
                newDiscountPercentage.Percentage2 = detail.DiscountPercent.Percentage2;
                newDiscountPercentage.Percentage3 = detail.DiscountPercent.Percentage3;

                response = SetTotalDiscountPercentage(detail, newDiscountPercentage.TotalPercentage, true, true);
                if (response.Success)
                    detail.DiscountPercent = newDiscountPercentage;
            }

            return response;
        }

        /// <summary>
        /// Define o desconto2 da linha
        /// </summary>
        /// <param name="discountPercentage"></param>
        public FunctionResponse SetDiscountPercentage2(decimal discountPercentage, bool forceUpdate = true)
        {
            return SetDiscountPercentage2(_detail, discountPercentage, forceUpdate);
        }

        /// <summary>
        /// Same flow as the first part, with the second part replaced.
        /// </summary>
        public FunctionResponse SetDiscountPercentage2(SalesDocumentDetail detail, decimal discountPercentage, bool forceUpdate = true)
        {
            FunctionResponse response = new FunctionResponse()
            {
                Success = true,
            };

            decimal discount2 = detail.DiscountPercent.Percentage2;
            if (SetProperty<decimal>(ref discount2, discountPercentage, "CurrentDetail.DiscountPercent.Percentage2") || forceUpdate)
            {
                DiscountPercentage newDiscountPercentage;
                newDiscountPercentage = new DiscountPercentage();
                newDiscountPercentage.Percentage1 = detail.DiscountPercent.Percentage1;
                newDiscountPercentage.Percentage2 = discount2;
                newDiscountPercentage.Percentage3 = detail.DiscountPercent.Percentage3;
                response = SetTotalDiscountPercentage(detail, newDiscountPercentage.TotalPercentage, true, true);
                if (response.Success)
                    detail.DiscountPercent = newDiscountPercentage;
            }

            return response;
        }

        /// <summary>
        /// Define o desconto3 da linha
        /// </summary>
        /// <param name="discountPercentage"></param>
        public FunctionResponse SetDiscountPercentage3(decimal discountPercentage, bool forceUpdate = true)
        {
            return SetDiscountPercentage3(_detail, discountPercentage, forceUpdate);
        }


        /// <summary>
        /// Same flow as the first part, with the third part replaced.
        /// </summary>
        public FunctionResponse SetDiscountPercentage3(SalesDocumentDetail detail, decimal discountPercentage, bool forceUpdate = true)
        {
            FunctionResponse response = new FunctionResponse()
            {
                Success = true,
            };

            decimal discount3 = detail.DiscountPercent.Percentage3;
            if (SetProperty<decimal>(ref discount3, discountPercentage, "CurrentDetail.DiscountPercent.Percentage3") || forceUpdate)
            {
                DiscountPercentage newDiscountPercentage;
                newDiscountPercentage = new DiscountPercentage();
                newDiscountPercentage.Percentage1 = detail.DiscountPercent.Percentage1;
                newDiscountPercentage.Percentage2 = detail.DiscountPercent.Percentage2;
                newDiscountPercentage.Percentage3 = discount3;
                response = SetTotalDiscountPercentage(detail, newDiscountPercentage.TotalPercentage, true, true);
                if (response.Success)
                    detail.DiscountPercent = newDiscountPercentage;
            }

            return response;
        }

        /// <summary>
        /// Armazéns
        /// </summary>

        public bool SetOriginWarehouseId(int warehouseId, bool validate = true)
        {
            // A new warehouse reloads the stock figures for it and, with validate, checks stock
            // with notifications. A refusal returns false, but the new warehouse stays on the
            // line. An unchanged warehouse returns true without a reload.
            int tmpWarehouse = _detail.OriginWarehouse;
            if (SetProperty<int>(ref tmpWarehouse, warehouseId))
            {
                _detail.OriginWarehouse = warehouseId;
                UpdateDetailStock(_detail);

                if (validate)
                {
                    if (ValidateDetailStock(_detail, true))
                    {
                        RaisePropertyChanged("OriginWarehouse");
                        OnUpdateCurrentDetail();
                        return true;
                    }
                    else
                        return false;
                }
                else
                    return true;
            }
            return true;
        }

        public bool SetTaxPointDate(DateTime taxPointDate)
        {
            return SetTaxPointDate(taxPointDate, false);
        }

        /// <summary>
        /// Changes the tax point date and reloads the stock figures. With recalculateQuantity, the
        /// available quantity between the earlier and the later of the two dates is added to the
        /// line quantity directly, without SetQuantity's checks. The method always returns true.
        /// </summary>
        public bool SetTaxPointDate(DateTime taxPointDate, bool recalculateQuantity)
        {
            DateTime tmpTaxDate = _detail.TaxPointDate;
            DateTime previousTaxDate = _detail.TaxPointDate;

            if (SetProperty<DateTime>(ref tmpTaxDate, taxPointDate))
            {
                _detail.TaxPointDate = taxPointDate;

                if (recalculateQuantity)
                {
                    //Se alterei a data para uma anterior tenho que ver se não vendi mais do que o que tinha se a data for anterior à data do último fecho
                    ItemStock itemStock = stockProvider.Get(_detail.ItemKeyId, _detail.OriginWarehouse, previousTaxDate.MinDate(taxPointDate), previousTaxDate.MaxDate(taxPointDate));
                    _detail.Quantity += itemStock.AvailableQuantity;
                }

                RaisePropertyChanged("TaxPointdate");
                UpdateDetailStock(_detail);
            }
            return true;

        }
        /// <summary>
        /// Atualiza a percentagem total de desconto na linha
        /// </summary>
        /// <param name="detail"></param>
        /// <param name="discountPercentage"></param>
        /// <returns></returns>
        private bool UpdateTotalDiscountPercentage(SalesDocumentDetail detail, decimal discountPercentage)
        {
            // Returns whether the total changed. When it did, the line gets a fresh
            // DiscountPercentage holding only the total, which drops the three individual parts.
            decimal totalPercentage = detail.DiscountPercent.TotalPercentage;
            if (SetProperty<decimal>(ref totalPercentage, discountPercentage, "CurrentDetail.DiscountPercent.TotalPercentage"))
            {
                DiscountPercentage dp;
                dp = new DiscountPercentage();
                dp.TotalPercentage = totalPercentage;
                detail.DiscountPercent = dp;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Atualiza o valor total do desconto na linha
        /// </summary>
        /// <param name="detail"></param>
        /// <param name="discountAmount"></param>
        /// <returns></returns>
        private bool UpdateDiscountAmount(SalesDocumentDetail detail, decimal discountAmount)
        {
            // Stores a new discount amount and reports whether it changed; totals are left to the
            // caller.
            decimal auxDiscountAmount = detail.DiscountAmount;
            if (SetProperty<decimal>(ref auxDiscountAmount, discountAmount, "CurrentDetail.DiscountAmount"))
            {
                detail.DiscountAmount = auxDiscountAmount;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Define o preco da linha com imposto incluido
        /// </summary>
        /// <param name="price"></param>
        /// <returns></returns>
        private bool SetTaxIncludedPrice(decimal price)
        {

            //********preços unitários
            //preco unitário com taxa
            Price p;
            // The net unit price is backed out of the tax-included price using both tax rates and
            // rounded to the currency's item decimals. Example: 12.30 at 23% with no secondary tax
            // gives 12.30 / 1.23 = 10.00. Purchases also record that net price as the last cost.
            p = new Price();
            decimal totalTax = _detail.TaxValue.Tax + _detail.TaxValue.SecondaryTax;
            p.TaxIncludedPrice = price;
            p.NetPrice = Math.Round(price / (1 + (totalTax / 100)), _documentManager.CurrentDocument.Currency.DecimalItemPlaces, MidpointRounding.AwayFromZero);
            _detail.Price = p;

            if (_documentManager.IsPurchase)
                _detail.LastCostPrice = p.NetPrice;

            // Se já tiver preenchido os desconto com valores inválidos, refaz os cálculos
            if (_detail.DiscountPercent.TotalPercentage > 0)
            {
                // Reapplying the percentage recomputes the discount amount for the new price, and
                // that call in turn updates the totals.
                SetTotalDiscountPercentage(_detail.DiscountPercent.TotalPercentage, true, false);
            }
            else
            {
                UpdateTotals();
            }
            return true;
        }

        /// <summary>
        /// Define o preco da linha sem imposto incluido
        /// </summary>
        /// <param name="price"></param>
        /// <returns></returns>
        private bool SetNetPrice(decimal price)
        {
            // Returns false when the line has no tax yet. The tax-included price adds the unit tax
            // rounded to item decimals: 10.00 at 23% gives 2.30 of tax and 12.30.
            if (_detail.TaxValue != null)
            {

                //********preços unitários
                //preco unitário com taxa
                decimal totalTax = _detail.TaxValue.Tax + _detail.TaxValue.SecondaryTax;
                decimal currentDetailTaxUnitValue = Math.Round((price * (totalTax / 100)), _documentManager.CurrentDocument.Currency.DecimalItemPlaces, MidpointRounding.AwayFromZero);
                Price p;
                p = new Price();
                p.NetPrice = price;
                p.TaxIncludedPrice = price + currentDetailTaxUnitValue;
                _detail.Price = p;

                if (_documentManager.IsPurchase)
                    _detail.LastCostPrice = price;

                // Se já tiver preenchido os desconto com valores inválidos, refaz os cálculos
                if (_detail.DiscountPercent.TotalPercentage > 0)
                {
                    SetTotalDiscountPercentage(_detail.DiscountPercent.TotalPercentage, true, false);
                }
                else
                {
                    UpdateTotals();
                }
            }
            else
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Atualiza os totais do detalhe actual
        /// </summary>
        public void UpdateTotals()
        {
            // Recomputes the current line with property notifications.
            UpdateDetailTotals(_detail);
        }

        public void UpdateTotals(bool NotifyChanges)
        {
            UpdateDetailTotals(_detail, NotifyChanges);
        }

        /// <summary>
        /// Atualiza os totais do detalhe
        /// </summary>
        internal void UpdateDetailTotals(SalesDocumentDetail detail, bool NotifyChanges = true)
        {
            // Lines without a tax or without an item key are left untouched. Money values are
            // rounded to the document currency's DecimalPlaces, midpoint away from zero. Results
            // are written either directly (NotifyChanges false) or through SetProperty, so that
            // bindings of the current line are told about each changed field.
            if (detail.TaxValue == null)
                return;

            if (string.IsNullOrWhiteSpace(detail.ItemKeyId))
                return;

            decimal totalTax = detail.TaxValue.Tax + detail.TaxValue.SecondaryTax; // Soma o valor da taxa com a taxa regional

            decimal TotalAmount;
            decimal TotalTaxAmount;
            decimal Total = 0;
            decimal RoundValue = 0;
            decimal TotalIncome = 0;
            decimal TotalTaxes = 0;
            decimal TotalNetAmount = 0;
            decimal HeaderDiscountAmount = 0;
            decimal taxableAmount = 0;
            decimal headerDiscountPercent;
            // Para estes tipos de artigo não é considerado o desconto do header
            if (detail.Item.ItemType == (byte)ItemType.Discount || detail.Item.ItemType == (byte)ItemType.Advance || detail.Item.ItemType == (byte)ItemType.EcoTax)
            {
                headerDiscountPercent = 0;
            }
            else
            {
                headerDiscountPercent = _documentManager.CurrentDocument.HeaderDiscountPercentage.TotalPercentage;
            }

            // Tax-included documents start from the gross: Total is price × quantity minus the
            // line discount, TotalAmount applies the header discount, and net values are backed
            // out of them. Example with 2 decimals: 12.30 × 2 − 0.60 = 24.00; a 10% header
            // discount gives 21.60 and HeaderDiscountAmount 2.40; TotalNetAmount = round(21.60 /
            // 1.23) = 17.56 and TotalTaxAmount 4.04.
            if (_documentManager.CurrentDocument.HasTaxIncludedPrices)
            { // Caso seja considerado o imposto como incluido faz os cálculos em cima do Total
                // Calcula o valor total de todos os artigos com taxas, subtrai depois o valor de desconto e arredonda o valor
                Total = Math.Round((detail.Price.TaxIncludedPrice * detail.Quantity) - detail.DiscountAmount, _documentManager.CurrentDocument.Currency.DecimalPlaces, MidpointRounding.AwayFromZero);

                // Aplica o desconto do header ao Total e arredonda o valor
                TotalAmount = Math.Round(Total - (Total * (headerDiscountPercent / 100)), _documentManager.CurrentDocument.Currency.DecimalPlaces, MidpointRounding.AwayFromZero);

                // Margin scheme (TaxOverProfit) in sales: the line is split into up to two child
                // lines, each with its own tax. The first carries the purchase value
                // (PurchasePrice × quantity, capped at Total) at the line's tax. The second
                // carries what remains of TotalAmount under the configured used-goods tax, and
                // only when that remainder is positive. The line's TaxValues and ChildDetails are
                // replaced by these.
                if (detail.Item.TaxOverProfit && _documentManager.IsSale)
                {
                    decimal profitValue = detail.Item.PurchasePrice * detail.Quantity;
                    decimal taxValue = Total - profitValue;

                    if (profitValue > Total)
                    {
                        profitValue = Total;
                        taxValue = 0;
                    }

                    // The remainder is taken from TotalAmount, that is after the header discount.
                    // Example: a purchase value of 50.00 and a TotalAmount of 80.00 leave 30.00
                    // for the used-goods tax.
                    taxValue = TotalAmount - profitValue;

                    List<SalesDocumentDetail> childDetails = new List<SalesDocumentDetail>();

                    List<TaxValue> taxValues = new List<TaxValue>();

                    TaxValue tax = detail.TaxValue.Clone();
                    // Amounts here include tax, so the taxable base is the value divided by 1 plus
                    // the rate: 50.00 at 23% gives 40.65 and 9.35 of tax.
                    tax.TaxIncidenceAmount = profitValue / (1 + (tax.Tax / 100));
                    tax.TaxAmount = profitValue - tax.TaxIncidenceAmount;
                    tax.TaxTotalAmount = tax.TaxIncidenceAmount + tax.TaxAmount;

                    TotalNetAmount = Math.Round((tax.TaxIncidenceAmount), _documentManager.CurrentDocument.Currency.DecimalPlaces, MidpointRounding.AwayFromZero);
                    TotalIncome = tax.TaxIncidenceAmount;
                    RoundValue = Math.Round((tax.TaxTotalAmount / (1 + (tax.Tax / 100))), _documentManager.CurrentDocument.Currency.DecimalPlaces, MidpointRounding.AwayFromZero) - (TotalAmount / (1 + (totalTax / 100)));

                    // Child clones carry no cost, stock flow or discounts, and TaxOverProfit is
                    // switched off on the child's item so the recursive UpdateDetailTotals call
                    // takes the ordinary path.
                    SalesDocumentDetail child = detail.Clone(true);
                    child.LastCostPrice = 0;
                    child.ParentGuid = detail.Guid;
                    child.Item.TaxOverProfit = false;
                    child.StockFlow = StockFlow.none;
                    child.TaxValue = tax;
                    child.DiscountAmount = 0;
                    child.DiscountPercent = new DiscountPercentage();
                    child.HeaderDiscountAmount = 0;
                    child.Total = profitValue;
                    child.Price = new Price() { NetPrice = profitValue / detail.Quantity, TaxIncludedPrice = profitValue / detail.Quantity };
                    UpdateDetailTotals(child, false);
                    taxValues.Add(tax);
                    childDetails.Add(child);


                    // The second tax comes from the configured used-goods tax code. If that code
                    // does not resolve, or nothing positive remains, only the first child is
                    // created.
                    tax = this.GetTaxValue(GlobalVars.GlobalXConfigBE.OtherConfigurations.TaxUsedGoods);
                    if (tax != null && taxValue > 0)
                    {
                        tax = tax.Clone();
                        tax.TaxIncidenceAmount = taxValue / (1 + (tax.Tax / 100));
                        tax.TaxAmount = taxValue - tax.TaxIncidenceAmount;
                        tax.TaxTotalAmount = tax.TaxIncidenceAmount + tax.TaxAmount;
                        TotalNetAmount += Math.Round((tax.TaxIncidenceAmount), _documentManager.CurrentDocument.Currency.DecimalPlaces, MidpointRounding.AwayFromZero);
                        TotalIncome += tax.TaxIncidenceAmount;
                        RoundValue += Math.Round((tax.TaxTotalAmount / (1 + (tax.Tax / 100))), _documentManager.CurrentDocument.Currency.DecimalPlaces, MidpointRounding.AwayFromZero) - (TotalAmount / (1 + (totalTax / 100)));

                        child = detail.Clone(true);
                        child.LastCostPrice = 0;
                        child.ParentGuid = detail.Guid;
                        child.Item.TaxOverProfit = false;
                        child.StockFlow = StockFlow.none;
                        child.TaxValue = tax;
                        child.DiscountAmount = 0;
                        child.DiscountPercent = new DiscountPercentage();
                        child.HeaderDiscountAmount = 0;
                        child.Total = taxValue;
                        child.Price = new Price() { NetPrice = taxValue / detail.Quantity, TaxIncludedPrice = taxValue / detail.Quantity };
                        UpdateDetailTotals(child, false);
                        taxValues.Add(tax);
                        childDetails.Add(child);
                    }

                    detail.TaxValues.Clear();
                    detail.TaxValues.AddRange(taxValues);
                    if (detail.TaxValues.Count > taxValues.Count)
                        detail.TaxValues.RemoveAt(0);

                    detail.ChildDetails.Clear();
                    detail.ChildDetails.AddRange(childDetails);
                }
                else
                {
                    // Ordinary tax-included path: TotalIncome is the unrounded net before the
                    // header discount, and RoundValue records the rounding gap of the net after it
                    // (17.56 − 17.5609… ≈ −0.001 in the example above).
                    TotalIncome = Total / (1 + (totalTax / 100));
                    // Retira a taxa ao valor total com desconto e arredonda o valor
                    TotalNetAmount = Math.Round((TotalAmount / (1 + (totalTax / 100))), _documentManager.CurrentDocument.Currency.DecimalPlaces, MidpointRounding.AwayFromZero);

                    // Diferença entre o valor sem taxa arredondado e o valor sem taxa exato
                    RoundValue = Math.Round((TotalAmount / (1 + (totalTax / 100))), _documentManager.CurrentDocument.Currency.DecimalPlaces, MidpointRounding.AwayFromZero) - (TotalAmount / (1 + (totalTax / 100)));
                    taxableAmount = TotalIncome;
                }

                HeaderDiscountAmount = Total - TotalAmount;
            }
            else
            { // Caso a taxa não seja considerada faz os cálculos em cima do SubTotal que é o valor total sem taxas
                // Calcula o preço * quantidade e arredonda o valor
                TotalIncome = Math.Round((detail.Price.NetPrice * detail.Quantity), _documentManager.CurrentDocument.Currency.DecimalPlaces, MidpointRounding.AwayFromZero);

                // Net documents start from the net: round(price × quantity) minus the line
                // discount, taxed to give Total, after which the header discount reduces the net.
                // Example: 10.00 × 2 − 1.00 = 19.00; Total = round(19 × 1.23) = 23.37; a 10%
                // header discount gives TotalNetAmount 17.10, HeaderDiscountAmount 1.90,
                // TotalAmount = round(17.10 × 1.23) = 21.03 and TotalTaxAmount 3.93.
                TotalIncome -= detail.DiscountAmount;

                // Aplica a taxa ao valor sem taxas e arredonda o valor
                Total = Math.Round((TotalIncome * (1 + (totalTax / 100))), _documentManager.CurrentDocument.Currency.DecimalPlaces, MidpointRounding.AwayFromZero);

                TotalNetAmount = Math.Round(TotalIncome, _documentManager.CurrentDocument.Currency.DecimalPlaces, MidpointRounding.AwayFromZero);

                // Subtrai o desconto do header
                TotalNetAmount -= TotalNetAmount * (headerDiscountPercent / 100);
                HeaderDiscountAmount = TotalIncome - TotalNetAmount;
                TotalAmount = Math.Round(TotalNetAmount * (1 + (totalTax / 100)), _documentManager.CurrentDocument.Currency.DecimalPlaces, MidpointRounding.AwayFromZero);

                TotalNetAmount = Math.Round(TotalNetAmount, _documentManager.CurrentDocument.Currency.DecimalPlaces, MidpointRounding.AwayFromZero);

                taxableAmount = TotalIncome;
            }

            // TotalTaxes is the tax before the header discount, and TotalTaxAmount the tax after
            // it.
            TotalTaxes = Total - TotalIncome;
            TotalTaxAmount = TotalAmount - TotalNetAmount;

            // The line's tax record stores the taxable base, the amount of each rate computed from
            // that base, and the tax-included Total.
            detail.TaxValue.TaxIncidenceAmount = taxableAmount;
            detail.TaxValue.TaxAmount = taxableAmount * (detail.TaxValue.Tax / 100);
            detail.TaxValue.SecondaryTaxAmount = taxableAmount * (detail.TaxValue.SecondaryTax / 100);
            detail.TaxValue.TaxTotalAmount = Total;

            // Without notification the fields are written straight away, as for child lines and
            // merged rows that are not the bound line.
            if (!NotifyChanges)
            {
                detail.TotalAmount = TotalAmount;
                detail.TotalNetAmount = TotalNetAmount;
                detail.TotalTaxAmount = TotalTaxAmount;
                detail.Total = Total;
                detail.TotalIncome = TotalIncome;
                detail.TotalTaxes = TotalTaxes;
                detail.HeaderDiscountAmount = HeaderDiscountAmount;
            }
            else
            {
                decimal aux;
                aux = detail.TotalAmount;
                if (SetProperty<decimal>(ref aux, TotalAmount, "CurrentDetail.TotalAmount"))
                    detail.TotalAmount = TotalAmount;

                aux = detail.TotalNetAmount;
                if (SetProperty<decimal>(ref aux, TotalNetAmount, "CurrentDetail.TotalNetAmount"))
                    detail.TotalNetAmount = TotalNetAmount;

                aux = detail.TotalTaxAmount;
                if (SetProperty<decimal>(ref aux, TotalTaxAmount, "CurrentDetail.TaxAmount"))
                    detail.TotalTaxAmount = TotalTaxAmount;

                aux = detail.Total;
                if (SetProperty<decimal>(ref aux, Total, "CurrentDetail.Total"))
                    detail.Total = Total;

                aux = detail.TotalIncome;
                if (SetProperty<decimal>(ref aux, TotalIncome, "CurrentDetail.TotalIncome"))
                    detail.TotalIncome = TotalIncome;

                aux = detail.TotalTaxes;
                if (SetProperty<decimal>(ref aux, TotalTaxes, "CurrentDetail.TotalTaxes"))
                    detail.TotalTaxes = TotalTaxes;

                aux = detail.HeaderDiscountAmount;
                if (SetProperty<decimal>(ref aux, HeaderDiscountAmount, "CurrentDetail.HeaderDiscountAmount"))
                    detail.HeaderDiscountAmount = HeaderDiscountAmount;
            }

            detail.RoundValue = RoundValue;

            // Commission priority: the item's, then its group's, then the customer's, each only
            // when positive. Next comes the line user's commission, falling back to the document
            // salesman's; an employee's commission is taken even when it is zero, and with no
            // employee found the commission is left as it was.
            if (detail.Item.Commission > 0)
            {
                detail.Commission = detail.Item.Commission;
            }
            else if (detail.ItemGroup != null && detail.ItemGroup.Commission > 0)
            {
                detail.Commission = detail.ItemGroup.Commission;
            }
            else
            {
                if (_documentManager.CurrentDocument.Entity != null && _documentManager.CurrentDocument.Entity.Commission > 0)
                {
                    detail.Commission = _documentManager.CurrentDocument.Entity.Commission;
                }
                else
                {
                    UserBE user = GlobalVars.GlobalListEmployee.FirstOrDefault(x => x.Id == detail.UserId);
                    if (user == null)
                        user = GlobalVars.GlobalListEmployee.FirstOrDefault(x => x.Id == _documentManager.CurrentDocument.SalesManId);

                    if (user != null)
                        detail.Commission = user.Commission;
                }
            }

            // Stock documents value the line at its own net price for the average cost, and use
            // the item's net purchase price as last cost when it is positive.
            if (_documentManager.IsStock)
            {
                if (detail.Item.PurchaseNetPrice > 0)
                    detail.LastCostPrice = detail.Item.PurchaseNetPrice;
                else
                    detail.LastCostPrice = detail.Price.NetPrice;

                detail.AverageCostPrice = detail.Price.NetPrice;
            }
            else if (detail.StockFlow != StockFlow.none && detail.StockBehavior == StockBehaviour.Stock && detail.CurrentStock != null)
            {
                // Ingoing stock blends the current average with the line: (average × available +
                // TotalNetAmount) / (available + quantity). Example: 10 units at 5.00 plus 5 units
                // for 40.00 gives 90 / 15 = 6.00. A resulting quantity of zero or below gives 0.
                // Outgoing and transfer lines take the warehouse average as it is.
                if (detail.StockFlow == StockFlow.ingoing)
                {
                    // ingoing
                    if (detail.CurrentStock.AvailableQuantity + detail.Quantity > 0)
                        detail.AverageCostPrice = ((detail.CurrentStock.AverageCostPrice * detail.CurrentStock.AvailableQuantity) + detail.TotalNetAmount) / (detail.CurrentStock.AvailableQuantity + detail.Quantity);
                    else
                        detail.AverageCostPrice = 0;
                }
                else if (detail.StockFlow == StockFlow.outgoing || detail.StockFlow == StockFlow.transfer)
                {
                    // outgoing
                    detail.AverageCostPrice = detail.CurrentStock.AverageCostPrice;
                }
            }
            else if (detail.StockFlow == StockFlow.none && detail.StockBehavior == StockBehaviour.Stock && GlobalVars.GlobalXConfigBE.OtherConfigurations.CalculateItemAveragePriceByComposition && !string.IsNullOrWhiteSpace(detail.ItemKeyId))
            {
                // Lines that move no stock but use stock behaviour, with composition costing on,
                // take their average cost from the components: each component's warehouse average
                // times its quantity, read from the origin warehouse of the current line _detail.
                // Components without stock data count as zero.
                if (GlobalVars.GlobalDictionaryItemCompositions.ContainsKey(detail.ItemKeyId))
                {
                    decimal averageCost = 0;
                    foreach (var c in GlobalVars.GlobalDictionaryItemCompositions[detail.ItemKeyId])
                    {
                        ItemStockProvider stockProvider = new ItemStockProvider();
                        ItemStock stock = stockProvider.Get(c.CompositionKeyId, _detail.OriginWarehouse);
                        if (stock != null)
                        {
                            averageCost += c.Quantity * stock.AverageCostPrice;
                        }
                    }

                    detail.AverageCostPrice = averageCost;
                }
            }
        }

        /// <summary>
        /// Inicializa a lista de detalhes,limpa os detalhes área detalhes
        /// </summary>
        public void Init(bool AddToHeader = true, bool notify = true)
        {
            // Starts a fresh empty line; by default it is appended to the document straight away.
            Init(new SalesDocumentDetail(), AddToHeader, notify);
        }

        /// <summary>
        /// Only a line still in the New state is cleared back to defaults, and a committed line is
        /// left alone. Totals are recomputed without notifications, and the UI is then told to show
        /// the blank line.
        /// </summary>
        public void ResetIfNew()
        {
            if (_detail.State == DetailStateType.New)
            {
                _detail.ItemKeyId = String.Empty;
                _detail.Description = String.Empty;
                _detail.Quantity = 1;
                _detail.OriginWarehouse = _documentManager.DefaultWarehouseId;
                _detail.DestinationWarehouse = _documentManager.DestinationWarehouseId;
                _detail.StockFlow = (StockFlow)_documentManager.CurrentDocument.TypeEntity.StockFlow;
                _detail.TaxPointDate = _documentManager.DefaultTaxPointDate;
                _detail.Price = new Price();
                _detail.IsTaxIncluded = _documentManager.CurrentDocument.HasTaxIncludedPrices;
                _detail.DocumentGuid = _documentManager.CurrentDocument.Guid;
                // The customer's line discount is preset as the total discount of each new line.
                _detail.TotalDiscountPercent = _documentManager.CustomerLineDiscount;

                UpdateDetailTotals(_detail, false);

                if (_detail.State == DetailStateType.New)
                {
                    OnUpdateCurrentDetail();
                }

                if (NewDetailInitialized != null && _detail.State == DetailStateType.New)
                {
                    NewDetailInitialized(this, new DetailUpdatedEventArgs(_detail, true));
                }
            }
        }


        /// <summary>
        /// Makes the given line current, creating a new one when null is passed. Only New lines
        /// receive the document defaults; existing lines are taken as they are, so Init can also
        /// switch editing to a committed row. AddToHeader appends the line to the document's list
        /// immediately, which Commit otherwise does.
        /// </summary>
        public void Init(SalesDocumentDetail detail, bool AddToHeader = false, bool notify = true)
        {
            //caso não seja passado nada como parametro de entrada inicializa
            if (detail == null)
                detail = new SalesDocumentDetail();

            _detail = detail;

            //define os valores por defeito
            if (_detail.State == DetailStateType.New)
            {
                _detail.Quantity = 1;
                _detail.OriginWarehouse = _documentManager.DefaultWarehouseId;
                _detail.DestinationWarehouse = _documentManager.DestinationWarehouseId;
                _detail.StockFlow = (StockFlow)_documentManager.CurrentDocument.TypeEntity.StockFlow;
                _detail.TaxPointDate = _documentManager.DefaultTaxPointDate;
                _detail.UserId = _documentManager.SalesmanId;
                _detail.IsTaxIncluded = _documentManager.CurrentDocument.HasTaxIncludedPrices;
                _detail.TotalDiscountPercent = _documentManager.CustomerLineDiscount;
                _detail.DocumentGuid = _documentManager.CurrentDocument.Guid;
            }

            if (AddToHeader)
            {
                _detail.DocumentGuid = _documentManager.CurrentDocument.Guid; //associa o id do documento actual ao detalhe

                _documentManager.CurrentDocument.Details.Add(_detail);

            }

            //Notifica interface que foi criado um novo detalhe que vai ser o corrente
            if (notify && NewDetailInitialized != null && _detail.State == DetailStateType.New)
            {
                NewDetailInitialized(this, new DetailUpdatedEventArgs(_detail, true));
            }
        }

        /// <summary>
        /// Finalises the current line. New and Changed lines become Edit. New lines are added to
        /// the document unless addToHeader is false: right after the parent row when ParentGuid is
        /// set and the parent is found, otherwise at the end. Complements and eco taxes are then
        /// added through HandleAssociatedItems. Afterwards the header is recalculated when asked,
        /// the display is told, and a committed New line is followed by a fresh one from Init.
        /// </summary>
        public bool Commit(bool calculateHeader = true, bool addToHeader = true)
        {
            try
            {
                DetailStateType previousState = _detail.State;


                if (_detail.State == DetailStateType.New || _detail.State == DetailStateType.Changed)
                {
                    if (_detail.State == DetailStateType.New)
                    {
                        if (addToHeader)
                        {
                            _detail.DocumentGuid = _documentManager.CurrentDocument.Guid;

                            if (_detail.ParentGuid != Guid.Empty)
                            {
                                int index = -1;
                                for (int i = 0; i < _documentManager.CurrentDocument.Details.Count; i++)
                                {
                                    if (_documentManager.CurrentDocument.Details[i].Guid == _detail.ParentGuid)
                                    {
                                        // Deixo apenas o primeiro na lista de possíveis
                                        index = (index > 0) ? 1 : i;
                                    }
                                }

                                if (index >= 0)
                                {
                                    // Armazena o pai
                                    _documentManager.CurrentDocument.Details.Insert(index + 1, _detail);
                                }
                            }
                            else // Caso seja um detalhe normal adiciona à lista de detalhes
                                _documentManager.CurrentDocument.Details.Add(_detail);
                        }
                    }

                    // Associated rows are added once the line is in Edit state.
                    // HandleAssociatedItems moves _detail to each complement row through Init and
                    // Commit, so the saved previousState, not _detail, decides below whether a
                    // fresh line follows.
                    _detail.State = DetailStateType.Edit;

                    HandleAssociatedItems(_detail, false);
                }

                if (calculateHeader)
                    _documentManager.Calculate();

                _documentManager.DisplayManager.ShowNewDetailMessage(_documentManager.CurrentDocument, _detail);

                _documentManager.OnPropertyChanged(nameof(_documentManager.CanChangeTaxCalculationType));

                if (previousState == DetailStateType.New)
                    Init(false, true); // Inicializa os detalhes para um novo;

                return true;
            }
            catch (Exception ex)
            {
                // Ao guardar um detalhe se houver algum erro renicia;
                Log.Write(ex);
                // Any failure is logged, and editing restarts on a new line that is appended to
                // the document at once; the line being committed is not restored.
                Init(true, true);
                return false;
            }
        }

        public bool ValidateDetail(bool notify = true)
        {
            return ValidateDetail(_detail, notify);
        }

        /// <summary>
        /// Checks the line in order and stops at the first failure, showing a message for some
        /// rules when notify is set. It also has side effects: batches and serial numbers may be
        /// requested, stock is validated, and an equal row may absorb this line (sales) or be
        /// resolved through the repeated-item option (stock documents).
        /// </summary>
        public bool ValidateDetail(SalesDocumentDetail detail, bool notify = true)
        {
            if (detail == null)
                return false;

            if (detail.ItemKeyId == null)
                return false;

            if (string.IsNullOrEmpty(detail.Description) || detail.Description.Trim() == "")
                return false;

            // Blank keys fail like missing ones. After this, negative quantities are refused only
            // when ClientCountryCode is 351, and even then Deposit and Advance items may be
            // negative.
            if (String.IsNullOrWhiteSpace(detail.ItemKeyId))
                return false;

            //quantidade tem que ser superior a zero
            if (detail.Quantity < 0 && detail.Item.ItemType != (byte)Utils.ItemType.Deposit && detail.Item.ItemType != (byte)ItemType.Advance && SolroMex.ClientCountryCode == 351)
                return false;

            // Cash in and cash out items are always refused here, with a message when notify is
            // set.
            if (detail.Item.ItemType == (byte)Utils.ItemType.CashIn || detail.Item.ItemType == (byte)Utils.ItemType.CashOut)
            {
                if (notify)
                    Framework.MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(31581), Language.Translate(39351));
                return false;
            }

            // A zero quantity is refused, except in documents whose StockFlow is 4 or 5, the same
            // values MustMergeDetail treats separately.
            if (detail.Quantity == 0 && _documentManager.CurrentDocument.TypeEntity.StockFlow != 4 && _documentManager.CurrentDocument.TypeEntity.StockFlow != 5)
                return false;

            // O preço unitário da linha não pode ser inferior a 0
            if (detail.UnitPrice < 0)
                return false;

            // Verifica se o artigo tem atributos e caso tenha se está preenchido o código dos atributos
            if (detail.Item.AttributeInfo.HasAttributes && string.IsNullOrEmpty(detail.AttributesHolder))
            {
                if (notify)
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(37546), "Não foram indicados os atributos para este produto.");
                return false;
            }

            // Required, active extra fields for this document type must have values; see
            // ValidateMandatoryExtraFields.
            if (this.ValidateMandatoryExtraFields(detail) == false)
            {
                if (notify)
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(31581), "Há campos extra obrigatórios não preenchidos.");
                return false;
            }

            // Advance lines must stay within the pending advancement, judged on the line's
            // TotalNetAmount.
            if (!ValidadeAdvancementValue())
                return false;

            // Default composites check the batches and serials of their components as a group and
            // fail if either is incomplete. Other lines only request them, and that result does
            // not fail validation.
            if (SolroMex.IsModuleActive(License.LicenseModules.Composites) && detail.Item.ItemType == (byte)ItemType.Composite && detail.Item.CompositeType == CompositeType.Default && detail.Components != null)
            {
                FunctionResponse batches = _documentManager.HandleBatch(new List<DocumentDetail>(detail.Components), false, false);
                FunctionResponse serialNumbers = new FunctionResponse() { Success = true };
                if (batches.Success)
                    serialNumbers = _documentManager.HandleSerialNumber(new List<DocumentDetail>(detail.Components), false, false);

                if (batches.Success == false || serialNumbers.Success == false)
                {
                    if (notify)
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(31581), "Existem lotes/números de série obrigatórios não preenchidos.");
                    return false;
                }
            }
            else
            {
                FunctionResponse batches = HandleBatches(detail);

                if (batches.Success)
                    HandleSerialNumbers(detail);
            }

            // Stock is checked, with notifications according to notify; a refusal fails
            // validation.
            if (!ValidateDetailStock(detail, notify))
                return false;

            SalesDocumentDetail mergeDetail;
            // A sales line that MustMergeDetail pairs with an equal row is folded into it and
            // removed, and validation reports success for the surviving row. In stock documents,
            // the repeated-item choice is resolved by CheckDetailMerge, after which the method
            // also returns true.
            if (MustMergeDetail(detail, out mergeDetail))
            {
                if (_documentManager.IsStock)
                {
                    // preenche as propriedades do detalhe em função das propriedades da tabela de stock do artigo
                    // verificar o preço de custo unitário médio
                    switch (CheckDetailMerge(detail, mergeDetail))
                    {
                        case OptionRepeatItemStock.AddQuantityToNewItem:
                            break;
                        case OptionRepeatItemStock.AddQuantityToOldItem:
                            break;
                        case OptionRepeatItemStock.ReplaceOldItem:
                            break;
                    }
                }
                else if (_documentManager.IsSale)
                {
                    MergeDetails(detail, mergeDetail);
                    return true;
                }
            }
            else if (_documentManager.CurrentDocument.TypeEntity.StockFlow == (int)StockFlow.transfer)
            {
                // Transfers need a destination warehouse that differs from the origin. This is
                // checked only when no merge took place.
                if (detail.DestinationWarehouse == 0)
                {
                    if (notify)
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(37546), Language.Translate(37547));
                    }
                    return false;
                }

                if (detail.DestinationWarehouse == detail.OriginWarehouse)
                {
                    if (notify)
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(37546), Language.Translate(37548));
                    }
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Finds another row of the document to merge with. In documents with StockFlow 4 or 5, any
        /// row with the same key (case-insensitive) and the same attribute holder matches. In
        /// sales, only a New line of an identified item marked GroupOnOrders merges, and the other
        /// row must also match the discount total and unit price and have no document references.
        /// The first match is returned.
        /// </summary>
        private bool MustMergeDetail(SalesDocumentDetail detail, out SalesDocumentDetail mergeDetail)
        {
            bool returnValue = false;
            mergeDetail = null;
            // caso este documento de stock verificar se duplica ou não artigos;
            if (_documentManager.CurrentDocument.TypeEntity.StockFlow == 4 || _documentManager.CurrentDocument.TypeEntity.StockFlow == 5)
            {
                mergeDetail = _documentManager.CurrentDocument.Details.FirstOrDefault(
                        x => x.Guid != detail.Guid && !string.IsNullOrEmpty(x.ItemKeyId) && x.ItemKeyId.Equals(detail.ItemKeyId, StringComparison.InvariantCultureIgnoreCase) && x.AttributesHolder == detail.AttributesHolder
                    );
            }
            else if (_documentManager.IsSale && detail.Item != null && detail.Item.ItemType != (byte)ItemType.Unidentified && detail.Item.GroupOnOrders == true && detail.State == DetailStateType.New)
            {
                mergeDetail = _documentManager.CurrentDocument.Details.FirstOrDefault(
                        x => x.Guid != detail.Guid && !string.IsNullOrEmpty(x.ItemKeyId)
                             && x.ItemKeyId.Equals(detail.ItemKeyId, StringComparison.InvariantCultureIgnoreCase)
                             && x.DiscountPercent.TotalPercentage == detail.DiscountPercent.TotalPercentage
                             && x.UnitPrice == detail.UnitPrice
                             && (x.DetailReferences == null || x.DetailReferences.Count == 0) // Evitar agrupar linhas que tenham relação com outro documento
                             && x.AttributesHolder == detail.AttributesHolder);
            }

            // Se encontrou algum detalhe duplicado então pergunta ao utilizador o que quer fazer com os mesmos
            if (mergeDetail != null)
            {
                returnValue = true;
            }

            return returnValue;
        }

        /// <summary>
        /// Resolves a repeated item using the document's preset option or, when that is None, the
        /// option chosen by the NotifyRepeatedItemStock handler. ReplaceOldItem removes the old
        /// row. AddQuantityToOldItem adds the new quantity to the old row and removes the new one.
        /// AddQuantityToNewItem removes the old row and adds its quantity to the new one. Example:
        /// old 3 and new 2 give 5 on whichever row survives.
        /// </summary>
        internal OptionRepeatItemStock CheckDetailMerge(SalesDocumentDetail detail, SalesDocumentDetail tmpDetail)
        {
            OptionRepeatItemStock optionMessage = _documentManager.RepeatedStockOption;
            if (optionMessage == OptionRepeatItemStock.None)
            {
                NotifyRepeatedItemStockEventArgs e = new NotifyRepeatedItemStockEventArgs();
                e.CurrentDetail = tmpDetail;
                e.NewDetail = detail;

                _documentManager.OnNotifyRepeatedItemStock(e);

                optionMessage = e.SelectedOption;
            }

            if (optionMessage == OptionRepeatItemStock.ReplaceOldItem)
            {
                _documentManager.CurrentDocument.Details.Remove(tmpDetail);
                UpdateDetailTotals(detail, true);
            }
            else if (optionMessage == OptionRepeatItemStock.AddQuantityToOldItem)
            {
                tmpDetail.Quantity = tmpDetail.Quantity + detail.Quantity;
                UpdateDetailTotals(tmpDetail, false);
                _documentManager.CurrentDocument.Details.Remove(detail);
            }
            else if (optionMessage == OptionRepeatItemStock.AddQuantityToNewItem)
            {
                _documentManager.CurrentDocument.Details.Remove(tmpDetail);
                detail.Quantity = detail.Quantity + tmpDetail.Quantity;
                UpdateDetailTotals(detail, true);
            }

            return optionMessage;
        }

        /// <summary>
        /// Folds a sales line into an equal row. Quantities add up; batches with the same key
        /// (case-insensitive) add their quantities while new keys are appended; serial numbers are
        /// appended. The campaign discount is recomputed for the combined quantity, or the existing
        /// percentage reapplied, before the totals are refreshed without notification and the
        /// source line is removed from the document.
        /// </summary>
        private void MergeDetails(SalesDocumentDetail detail, SalesDocumentDetail mergeDetail)
        {
            mergeDetail.Quantity += detail.Quantity;
            if (detail.Batches != null && detail.Batches.Count > 0)
            {
                if (mergeDetail.Batches == null)
                    mergeDetail.Batches = new List<ItemBatch>();

                foreach (ItemBatch batch in detail.Batches)
                {
                    ItemBatch b = mergeDetail.Batches.FirstOrDefault(x => x.KeyId.Equals(batch.KeyId, StringComparison.InvariantCultureIgnoreCase));
                    if (b == null)
                    {
                        mergeDetail.Batches.Add(batch);
                    }
                    else
                    {
                        b.Quantity += batch.Quantity;
                    }
                }
            }

            if (detail.ListItemSerialNumber != null && detail.ListItemSerialNumber.Count > 0)
            {
                if (mergeDetail.ListItemSerialNumber == null)
                    mergeDetail.ListItemSerialNumber = new List<ItemSerialNumber>();

                mergeDetail.ListItemSerialNumber.AddRange(detail.ListItemSerialNumber);
            }

            decimal discountPercent;
            if (_documentManager.IsSale && SetDiscountCampaign(mergeDetail, _documentManager.CurrentDocument.CreateDate, mergeDetail.Item, out discountPercent))
            {
                this.SetTotalDiscountPercentage(mergeDetail, discountPercent, true, false);
            }
            else
            {
                SetTotalDiscountPercentage(mergeDetail, mergeDetail.DiscountPercent.TotalPercentage, true, false);
            }

            UpdateDetailTotals(mergeDetail, false);

            _documentManager.CurrentDocument.Details.Remove(detail);

            if (DetailMergeNotify != null)
            {
                DetailMergeNotify(this, new DetailUpdatedEventArgs(mergeDetail));
            }
        }

        /// <summary>
        /// Acts only when batches are required and their total differs from the quantity. Excess
        /// batches are trimmed from the end: the last one is reduced by the excess, or removed when
        /// it is not larger than the excess. Example: batches 3 and 1 with quantity 2 lose the 1,
        /// then the 3 becomes 2. Missing quantity is not added here; the document manager's batch
        /// dialog opens when the document asks for batches per line, or when serials are asked for
        /// per line and are still needed.
        /// </summary>
        public FunctionResponse HandleBatches(DocumentDetail detail)
        {
            FunctionResponse validation = new FunctionResponse()
            {
                Success = true,
            };

            if (RequestBatches(detail))
            {
                decimal detailBatchesTotal = detail.Batches.Sum(x => x.Quantity);
                if (detail.Batches != null && detail.Batches.Count > 0 && detailBatchesTotal != detail.Quantity)
                {
                    //Neste caso a soma dos lotes é maior que a quantidade de linha indicada. Assim, vai removendo lotes até bater a certa
                    while (detail.Quantity < detailBatchesTotal)
                    {
                        if (detail.Batches.Last().Quantity > detailBatchesTotal - detail.Quantity)
                        {
                            detail.Batches.Last().Quantity -= (detailBatchesTotal - detail.Quantity);
                        }
                        else
                        {
                            detail.Batches.Remove(detail.Batches.Last());
                        }
                        detailBatchesTotal = detail.Batches.Sum(x => x.Quantity);
                    }
                }
                if (_documentManager.CurrentDocument.TypeEntity.BatchesRequest == ExtraInfoRequestType.Detail
                        || (_documentManager.CurrentDocument.TypeEntity.SerialNumbersRequest == ExtraInfoRequestType.Detail && RequestSerialNumbers(detail)))
                {
                    validation = _documentManager.HandleBatch(new List<DocumentDetail>(1) { detail }, false, false);
                }
            }

            return validation;
        }

        /// <summary>
        /// Serial numbers are required when the module is active, the item has a serial type, their
        /// count differs from the quantity, the document is not an order and moves stock, and the
        /// serial type covers that direction: EntryAndExit always, Entry for ingoing and Exit for
        /// outgoing documents.
        /// </summary>
        private bool RequestSerialNumbers(DocumentDetail detail)
        {
            return (SolroMex.IsModuleActive(License.LicenseModules.ItemSerialNumber)
                && detail.Item.SerialNumberType != null
                && (decimal)detail.ListItemSerialNumber.Count != detail.Quantity
                && (_documentManager.CurrentDocument.TypeEntity.StockBehaviour != (int)StockBehaviour.Order)
                && (_documentManager.CurrentDocument.TypeEntity.StockFlow != (int)StockFlow.none)
                && (((detail.Item.SerialNumberType.MovementType == ItemMovementType.EntryAndExit))
                || (_documentManager.CurrentDocument.TypeEntity.StockFlow == (int)StockFlow.ingoing && detail.Item.SerialNumberType.MovementType == ItemMovementType.Entry)
                || (_documentManager.CurrentDocument.TypeEntity.StockFlow == (int)StockFlow.outgoing && detail.Item.SerialNumberType.MovementType == ItemMovementType.Exit)));
        }

        /// <summary>
        /// Brings an existing serial list to the line quantity. Extra entries are removed from the
        /// end, and missing ones are added as blanks that copy the first entry's attribute code and
        /// batch, so the grid filters them together. An empty list is left to the dialog, which
        /// opens when the document asks for serials per line. Counts are compared as decimals, so a
        /// quantity of 2.5 pads the list to 3 entries.
        /// </summary>
        public FunctionResponse HandleSerialNumbers(DocumentDetail detail)
        {
            FunctionResponse validation = new FunctionResponse()
            {
                Success = true,
            };

            if (RequestSerialNumbers(detail))
            {
                if (detail.ListItemSerialNumber != null && detail.ListItemSerialNumber.Count > 0 && (decimal)detail.ListItemSerialNumber.Count != detail.Quantity)
                {
                    if ((decimal)detail.ListItemSerialNumber.Count > detail.Quantity)
                    {
                        while (detail.Quantity < (decimal)detail.ListItemSerialNumber.Count)
                        {
                            detail.ListItemSerialNumber.RemoveAt(detail.ListItemSerialNumber.Count - 1);
                        }
                    }
                    else if (detail.ListItemSerialNumber != null && (decimal)detail.ListItemSerialNumber.Count < detail.Quantity)
                    {
                        while (detail.Quantity > (decimal)detail.ListItemSerialNumber.Count)
                        {
                            detail.ListItemSerialNumber.Add(
                                new ItemSerialNumber()
                                {
                                    ItemKeyId = detail.Item.KeyId,
                                    SerialNumberType = detail.Item.SerialNumberType,
                                    AttributeCode = detail.ListItemSerialNumber[0].AttributeCode, //O atributo é fundametnal para filtrar coisas na data grid
                                    BatchGuid = detail.ListItemSerialNumber[0].BatchGuid, //O atributo é fundametnal para filtrar coisas na data grid
                                }
                            );
                        }
                    }
                }

                if (_documentManager.CurrentDocument.TypeEntity.SerialNumbersRequest == ExtraInfoRequestType.Detail)
                {
                    validation = _documentManager.HandleSerialNumber(new List<DocumentDetail>(1) { detail }, false, true, false);
                }
            }

            return validation;
        }

        /// <summary>
        /// Same conditions as RequestSerialNumbers, applied to the item's batch type and the sum of
        /// batch quantities.
        /// </summary>
        private bool RequestBatches(DocumentDetail detail)
        {
            return (SolroMex.IsModuleActive(License.LicenseModules.ItemBatch)
                && detail.Item.BatchType != null
                && detail.Batches.Sum(x => x.Quantity) != detail.Quantity
                && (_documentManager.CurrentDocument.TypeEntity.StockBehaviour != (int)StockBehaviour.Order)
                && (_documentManager.CurrentDocument.TypeEntity.StockFlow != (int)StockFlow.none)
                && (((detail.Item.BatchType.MovementType == ItemMovementType.EntryAndExit))
                || (_documentManager.CurrentDocument.TypeEntity.StockFlow == (int)StockFlow.ingoing && detail.Item.BatchType.MovementType == ItemMovementType.Entry)
                || (_documentManager.CurrentDocument.TypeEntity.StockFlow == (int)StockFlow.outgoing && detail.Item.BatchType.MovementType == ItemMovementType.Exit)));
        }

        /// <summary>
        /// Checks the current line using its TotalNetAmount.
        /// </summary>
        public bool ValidadeAdvancementValue()
        {
            return ValidadeAdvancementValue(_detail, _detail.TotalNetAmount);
        }

        /// <summary>
        /// Only Advance lines are limited. The value, converted to net when the line is
        /// tax-included, must not exceed MaxNetAmount in absolute value, so the negative total of a
        /// deduction is compared by size. A refusal shows a warning.
        /// </summary>
        public bool ValidadeAdvancementValue(SalesDocumentDetail detail, decimal value)
        {
            if (detail.Item.ItemType == (byte)Utils.ItemType.Advance)
            {
                if (detail.IsTaxIncluded)
                {
                    value = RalnoRa.Utils.Calculate.CalculateNetPrice(value, detail.TaxValue.Tax);
                }

                if (Math.Abs(value) > detail.MaxNetAmount)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(31581), "O valor indicado ultrapassa o valor pendente do adiantamento;");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Without extra tables for this line type, every line passes. Tables limited by
        /// AllowedValuesKeys apply only to document types whose KeyId is listed, compared
        /// case-insensitively. For each remaining table, every required and active field must have
        /// a non-null value under the detail indexer key "Table.Field"; the first empty one fails.
        /// </summary>
        private bool ValidateMandatoryExtraFields(SalesDocumentDetail detail)
        {
            if (!GlobalVars.GlobalDictionaryExtraTablesByType.ContainsKey(typeof(SalesDocumentDetail).Name))
                return true;

            Dictionary<string, ExtraFieldsTable> dict = GlobalVars.GlobalDictionaryExtraTablesByType[typeof(SalesDocumentDetail).Name];
            foreach (ExtraFieldsTable table in dict.Values)
            {
                bool shouldProcess = true;
                if (table.AllowedValuesKeys != null && table.AllowedValuesKeys.Count > 0)
                {
                    shouldProcess = table.AllowedValuesKeys.FirstOrDefault(x => x.ToString().Equals(_documentManager.CurrentDocument.TypeEntity.KeyId, StringComparison.InvariantCultureIgnoreCase)) != null;
                }

                if (!shouldProcess)
                    continue;

                string squery = table.GetFullTableName();
                if (GlobalVars.GlobalDictionaryExtraFieldsByTable.ContainsKey(squery))
                {
                    Dictionary<string, EntityExtraField> fields = GlobalVars.GlobalDictionaryExtraFieldsByTable[squery];
                    foreach (EntityExtraField field in fields.Values)
                    {
                        if (field.Required && (field.Inactive == false))
                        {
                            string key = table.Name + "." + field.Name;
                            if (detail[key] == null)
                            {
                                return false;
                            }
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Decides whether a line may take the stock it needs and records the verdict in
        /// StockWasValidated and Error. Lines that do not move stock out or transfer it, items
        /// without stock control, lines without stock data and zero quantities pass at once. So do
        /// lines with conversions when every converted origin document has a non-zero stock flow
        /// and the same flow and behaviour as this document type.
        /// </summary>
        internal bool ValidateDetailStock(SalesDocumentDetail detail, bool showNotification = false, bool reloadStockData = false, List<SalesDocumentDetail> temporaryDetails = null)
        {
            if (reloadStockData)
                UpdateDetailStock(detail);

            bool Result = false;

            if ((detail.StockFlow == StockFlow.outgoing || detail.StockFlow == StockFlow.transfer) == false || detail.Item.StockControl == false
                || detail.CurrentStock == null || detail.Quantity == 0)
            {
                Result = true;
            }

            if (Result)
            {
                detail.StockWasValidated = true;
                return true;
            }

            if (detail.DetailReferences != null)
            {
                if (detail.DetailReferences.Count(x => x.RelationType == DocumentRelationType.Conversion) > 0)
                {
                    Result = true;

                    foreach (DocumentReferenceBE item in detail.DetailReferences)
                    {
                        if (item.RelationType == DocumentRelationType.Conversion)
                        {
                            DocumentIdentifier di = item.OriginDocIdentifier;
                            if (di.TypeEntity.StockFlow == 0 || di.TypeEntity.StockFlow != _documentManager.CurrentDocument.TypeEntity.StockFlow || di.TypeEntity.StockBehaviour != _documentManager.CurrentDocument.TypeEntity.StockBehaviour)
                            {
                                Result = false;
                            }
                        }
                    }
                }
            }

            if (Result)
            {
                detail.StockWasValidated = true;
                return true;
            }

            Result = true;
            WarehouseBE warehouse = GlobalVars.GlobalListWarehouses.FirstOrDefault<WarehouseBE>(x => x.Id == detail.OriginWarehouse);
            bool allowNegativeStock = false;
            bool showNegativeStockWarning = true;
            bool showMinimumStockWarning = false;

            // The item's own negative-stock setting wins. When the item defers to the warehouse,
            // the warehouse decides both whether negative stock is allowed and whether to warn
            // about it.
            if (detail.Item.NegativeStockPermission == (int)NegativeStockPermission.Allowed)
                allowNegativeStock = true;
            else if (detail.Item.NegativeStockPermission == (int)NegativeStockPermission.Forbidden)
                allowNegativeStock = false;
            else if (warehouse.AllowNegativeStock == true)
            {
                allowNegativeStock = true;
                showNegativeStockWarning = warehouse.ShowNegativeStockWarning;
            }

            if (detail.Item.MinimumStockWarning == (int)MinimumStockWarning.Show)
            {
                showMinimumStockWarning = true;
            }
            else if (warehouse.AllowWarningMinStock == true)
            {
                showMinimumStockWarning = true;
            }

            // Quantities of the same item, warehouse and stock attribute key already on other
            // rows, and in temporaryDetails, count against the same stock.
            decimal currentQuantity = GetItemQuantityInCurrentTransaction(detail, temporaryDetails);
            if (GlobalVars.IsOffline)
            {
                // Offline mode allows negative stock and suppresses the negative-stock warning.
                allowNegativeStock = true;
                showNegativeStockWarning = false;
            }

            if (detail.StockBehavior == StockBehaviour.Stock)
            {
                // Stock behaviour compares against the warehouse's existing quantity. Example: 10
                // in stock, 4 on other rows and 7 here exceed it by 1, so the user is warned when
                // warnings are on, and the line passes only if negative stock is allowed or the
                // warning led to an alternative item. Staying within stock but dropping below the
                // minimum (10 − 7 − 2 = 1 under a minimum of 2) only warns.
                if (detail.Quantity + currentQuantity > detail.CurrentStock.WarehouseExistentQuantity)
                {
                    if (showNegativeStockWarning == true && showNotification != false)
                    {
                        Result = OnItemStockWarning(detail.Item, warehouse, detail.CurrentStock, false, detail.Quantity, detail.StockBehavior);
                        if (!Result)
                            Result = allowNegativeStock;
                    }
                    else
                    {
                        Result = allowNegativeStock;
                    }
                }
                // Para funcionar corretamente apenas depois de a 1ª linha ser introduzida se não na 1ª linha que insera da messagem
                else if ((detail.CurrentStock.WarehouseExistentQuantity - detail.Quantity - currentQuantity) < detail.CurrentStock.MinimumQuantity)
                {
                    if (showMinimumStockWarning)
                    {
                        if (showNotification)
                        {
                            OnItemStockWarning(detail.Item, warehouse, detail.CurrentStock, true, detail.Quantity, detail.StockBehavior);
                        }
                    }
                }
            }
            else if (detail.StockBehavior == StockBehaviour.Order)
            {
                //Em caso de pedidos de cliente a quantidade encomendada a clientes não influencia nos cálculos orudem de stock. Caso se tratogem de pedidos a fornecedor então as encomendas a cliente influenciam no stock disponível.
                if (_documentManager.CurrentDocument.TypeEntity.DocumentType == (int)DocumentType.Customer)
                {
                    // Orders are checked against the customer order quantity in customer documents
                    // and against the supplier order quantity otherwise. The warning here never
                    // changes the result.
                    if (detail.Quantity + currentQuantity > detail.CurrentStock.CustomerOrderQuantity)
                    {
                        if (showNegativeStockWarning)
                        {
                            if (showNotification)
                            {
                                OnItemStockWarning(detail.Item, warehouse, detail.CurrentStock, false, detail.Quantity, detail.StockBehavior);
                            }
                        }
                        Result = allowNegativeStock;
                    }
                }
                else
                {
                    if (detail.Quantity + currentQuantity > detail.CurrentStock.SupplierOrderQuantity)
                    {
                        if (showNegativeStockWarning)
                        {
                            if (showNotification)
                            {
                                OnItemStockWarning(detail.Item, warehouse, detail.CurrentStock, false, detail.Quantity, detail.StockBehavior);
                            }
                        }
                        Result = allowNegativeStock;
                    }
                }
            }
            else if (detail.StockBehavior == StockBehaviour.Consignment)
            {
                // Consignments use the customer or supplier consignment quantity in the same way.
                if (_documentManager.CurrentDocument.TypeEntity.DocumentType == (int)DocumentType.Customer)
                {
                    if (detail.Quantity + currentQuantity > detail.CurrentStock.CustomerConsignmentQuantity)
                    {
                        if (showNegativeStockWarning)
                        {
                            if (showNotification)
                            {
                                OnItemStockWarning(detail.Item, warehouse, detail.CurrentStock, false, detail.Quantity, detail.StockBehavior);
                            }
                        }
                        Result = allowNegativeStock;
                    }
                }
                else
                {
                    if (detail.Quantity + currentQuantity > detail.CurrentStock.SupplierConsignmentQuantity)
                    {
                        if (showNegativeStockWarning)
                        {
                            if (showNotification)
                            {
                                OnItemStockWarning(detail.Item, warehouse, detail.CurrentStock, false, detail.Quantity, detail.StockBehavior);
                            }
                        }
                        Result = allowNegativeStock;
                    }
                }
            }

            // The verdict is stored on the line, with an error text on refusal that is cleared on
            // success.
            detail.StockWasValidated = Result;

            if (!Result)
                detail.Error = $"O produto '{detail.ItemKeyId}' provoca rutura de stock";
            else
                detail.Error = null;

            return Result;
        }

        public bool ValidateDetailStock(SalesDocumentDetail detail)
        {
            // Silent check without a stock reload.
            return ValidateDetailStock(detail, false, false);
        }


        public bool ValidateDetailStock(SalesDocumentDetail detail, List<SalesDocumentDetail> temporaryDetails)
        {
            // temporaryDetails lets callers count rows that are not in the document yet.
            return ValidateDetailStock(detail, false, false, temporaryDetails);
        }

        /// <summary>
        /// Tells the UI about a stock problem. It returns true only in a customer document, when
        /// the user picked one of the alternatives offered for the requested quantity and SetItem
        /// accepted it, which replaces the item on the current line. Minimum-stock warnings and
        /// supplier documents only raise ShowItemStockWarning. When an alternative handler is
        /// attached but declines, no stock warning is raised.
        /// </summary>
        private bool OnItemStockWarning(ItemBE item, WarehouseBE warehouse, ItemStock currentStock, bool isRestockWarning, decimal minimumQuantity, StockBehaviour stockBehaviour)
        {
            if (ShowItemStockWarning != null)
            {
                ItemStockProvider stockProvider = new ItemStockProvider();
                if (isRestockWarning == false)
                {
                    if (_documentManager.CurrentDocument.TypeEntity.DocumentType == (int)DocumentType.Customer)
                    {
                        List<ItemComplementBE> alternativeItems = stockProvider.GetAlternativeItems(item.KeyId, warehouse.Id, minimumQuantity);
                        if (alternativeItems != null && alternativeItems.Count > 0 && ShowAlternativeItemRequest != null)
                        {
                            AlternativeItemRequest request = new AlternativeItemRequest(item, warehouse, alternativeItems);
                            ShowAlternativeItemRequest(this, request);
                            if (request.Handled && request.SelectedItem != null)
                            {
                                return SetItem(request.SelectedItem);
                            }
                        }
                        else
                        {
                            ShowItemStockWarning(this, new ItemStockWarningMessageEventArgs(item, warehouse, currentStock, false, stockBehaviour));
                        }
                    }
                    else
                    {
                        ShowItemStockWarning(this, new ItemStockWarningMessageEventArgs(item, warehouse, currentStock, false, stockBehaviour));
                    }
                }
                else
                {
                    ShowItemStockWarning(this, new ItemStockWarningMessageEventArgs(item, warehouse, currentStock, true, stockBehaviour));
                }
            }

            return false;
        }

        /// <summary>
        /// Sums the quantities of other rows with the same item key (case-insensitive) and origin
        /// warehouse, in the document and in temporaryDetails. For items with attributes, only rows
        /// whose stock key, built from the stock-relevant attributes, equals this line's key are
        /// counted. The line itself is excluded by reference.
        /// </summary>
        private decimal GetItemQuantityInCurrentTransaction(SalesDocumentDetail currentDetail, List<SalesDocumentDetail> temporaryDetails)
        {
            decimal quantity = 0;
            String stockCode = null;
            List<ItemAttribute> itemStockAttributes = null;
            if (currentDetail.Item.AttributeInfo.HasAttributes && currentDetail.AttributesInfo != null)
            {
                itemStockAttributes = currentDetail.Item.AttributeInfo.GetStockAttributes();
                stockCode = currentDetail.AttributesInfo.GetStockKey(itemStockAttributes);
            }

            for (int i = 0; i < _documentManager.CurrentDocument.Details.Count; i++)
            {
                SalesDocumentDetail selectedDetail = _documentManager.CurrentDocument.Details[i];
                if (selectedDetail != currentDetail
                    && selectedDetail.ItemKeyId != null
                    && selectedDetail.ItemKeyId.Equals(currentDetail.ItemKeyId, StringComparison.InvariantCultureIgnoreCase)
                    && currentDetail.OriginWarehouse == selectedDetail.OriginWarehouse)
                {
                    if (stockCode != null)
                    {
                        if (selectedDetail.AttributesInfo != null && selectedDetail.AttributesInfo.GetStockKey(itemStockAttributes).Equals(stockCode))
                        {
                            quantity += selectedDetail.Quantity;
                        }
                    }
                    else
                    {
                        quantity += selectedDetail.Quantity;
                    }
                }
            }

            if (temporaryDetails != null)
            {
                for (int i = 0; i < temporaryDetails.Count; i++)
                {
                    SalesDocumentDetail selectedDetail = temporaryDetails[i];
                    if (selectedDetail != currentDetail
                        && selectedDetail.ItemKeyId != null
                        && selectedDetail.ItemKeyId.Equals(currentDetail.ItemKeyId, StringComparison.InvariantCultureIgnoreCase)
                        && currentDetail.OriginWarehouse == selectedDetail.OriginWarehouse)
                    {
                        if (stockCode != null)
                        {
                            if (selectedDetail.AttributesInfo != null && selectedDetail.AttributesInfo.GetStockKey(itemStockAttributes).Equals(stockCode))
                            {
                                quantity += selectedDetail.Quantity;
                            }
                        }
                        else
                        {
                            quantity += selectedDetail.Quantity;
                        }
                    }
                }
            }

            return quantity;
        }

        /// <summary>
        /// Send the complete name of the column in the format of [EXTRATABLENAME].[COLUMNNAME] and this method will check if the
        /// column indicated is an extra field or not
        /// </summary>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public bool IsExtraField(string columnName, out EntityExtraField field)
        {
            // Accepts exactly one dot-separated pair such as Table.Column. The table is looked up
            // among the extra tables of this line type and the column among that table's fields,
            // and the field is returned when both exist.
            field = null;

            if (!GlobalVars.GlobalDictionaryExtraTablesByType.ContainsKey(typeof(SalesDocumentDetail).Name))
                return false;

            if (string.IsNullOrWhiteSpace(columnName))
                return false;

            if (!columnName.Contains('.'))
                return false;

            char[] delimeters = new char[] { '.' };
            string[] tokens = columnName.Split(delimeters, StringSplitOptions.RemoveEmptyEntries);
            if (tokens.Length <= 1 || tokens.Length > 2)
                return false;

            Dictionary<string, ExtraFieldsTable> tables = GlobalVars.GlobalDictionaryExtraTablesByType[typeof(SalesDocumentDetail).Name];

            if (tables.ContainsKey(tokens[0]))
            {
                ExtraFieldsTable ExtraFieldTable = tables[tokens[0]];
                string sQuery = ExtraFieldTable.GetFullTableName();

                if (GlobalVars.GlobalDictionaryExtraFieldsByTable.ContainsKey(sQuery))
                {
                    Dictionary<string, EntityExtraField> efields = GlobalVars.GlobalDictionaryExtraFieldsByTable[sQuery];

                    if (efields.ContainsKey(tokens[1]))
                    {
                        field = efields[tokens[1]];
                        return true;
                    }
                }
            }
            return false;
        }

        ~SalesDocumentDetailManager()
        {
            Console.Write("Destroy");
        }

        /// <summary>
        /// Looks a code up in three steps and stops at the first hit. First the item cache by key.
        /// Then, with SearchBarcode, a parsed barcode whose item key is cached; this also sets
        /// attributesKey from the barcode's attributes. Then, with SearchSupplierInfo and supplier
        /// data present, a supplier code (case-insensitive) resolved to its item key by one lookup
        /// that searches no further.
        /// </summary>
        public ItemBE FindItem(string keyId, bool SearchBarcode, bool SearchSupplierInfo, ref string attributesKey)
        {
            ItemBE item = null;

            // Primeiro verifica se o código corresponde ao código do artigo
            if (GlobalVars.GlobalDictionaryItems.ContainsKey(keyId))
            {
                item = GlobalVars.GlobalDictionaryItems[keyId];
            }

            // Depois verifica se é código de barras
            if (item == null)
            {
                if (SearchBarcode)
                {
                    ItemBarcodeBE barcode = BarcodeGenerator.ParseBarcode(keyId);
                    if (barcode != null && !string.IsNullOrEmpty(barcode.ItemKeyId) && GlobalVars.GlobalDictionaryItems.ContainsKey(barcode.ItemKeyId))
                    {
                        item = GlobalVars.GlobalDictionaryItems[barcode.ItemKeyId];
                        if (barcode.Attributes != null && barcode.Attributes.Count > 0)
                        {
                            attributesKey = ItemAttributeElement.GetKey(barcode.Attributes);
                        }
                    }
                }
            }

            // Faz pesquisa por códigos de fornecedor caso permitido e ainda não tenha encontrado produto
            if (SearchSupplierInfo && item == null && _documentManager.ItemSupplierData != null)
            {
                ItemSupplier supplierInfo = _documentManager.ItemSupplierData.FirstOrDefault<ItemSupplier>(x => x.SupplierItemId.Equals(keyId, StringComparison.InvariantCultureIgnoreCase));
                if (supplierInfo != null)
                {
                    item = FindItem(supplierInfo.ItemId, false, false, ref attributesKey);
                }
            }

            return item;
        }

        public bool ItemExists(string keyId)
        {
            string tmpKey = null;
            // Supplier codes count only in purchase documents.
            return FindItem(keyId, true, _documentManager.IsPurchase, ref tmpKey) != null;
        }

        /// <summary>
        /// Obtem o desconto de uma campanha
        /// </summary>
        /// <param name="item">Item da linha</param>
        /// <returns>desconto</returns>
        public bool SetDiscountCampaign(DateTime dateDocument, ItemBE item, out decimal discountPercent, bool filterCurrentTerminal = true)
        {
            return SetDiscountCampaign(_detail, dateDocument, item, out discountPercent, filterCurrentTerminal);
        }


        /// <summary>
        /// Obtem o desconto de uma campanha
        /// </summary>
        /// <param name="item">Item da linha</param>
        /// <returns>desconto</returns>
        private bool SetDiscountCampaign(SalesDocumentDetail detail, DateTime dateDocument, ItemBE item, out decimal discountPercent, bool filterCurrentTerminal = true)
        {
            // Searches the campaigns active on the document date, optionally for this terminal,
            // and returns the first match: a promo item whose Id equals the item key, or a family
            // promo whose Id equals the item's group. AfterQuantity promos give their percentage
            // only from the set quantity upwards and the customer's line discount below it; both
            // cases return true. If nothing matches, family promos are compared with the ancestors
            // of the item's group, from its parent upwards.
            CampaignProvider provider = new CampaignProvider();
            List<SalesPromoBE> pl = provider.GetAll(dateDocument, filterCurrentTerminal);

            if (pl != null && pl.Count > 0)
            {
                foreach (SalesPromoBE spbe in pl)
                {
                    //Verificar se é artigo ou família caso seja remover da lista
                    List<string> promoItems = new List<string>();

                    foreach (PromoItemBE pibe in spbe.PromoItems)
                    {
                        //Verificar se é artigo ou família caso seja remover da lista
                        if (pibe.Type == PromoType.Item)
                        {
                            if (string.IsNullOrEmpty(item.KeyId) == false && pibe.Id == item.KeyId.ToString())
                            {
                                if (pibe.AfterQuantity)
                                {
                                    if (detail.Quantity >= pibe.Quantity)
                                    {
                                        discountPercent = pibe.Percentage;
                                    }
                                    else
                                    {
                                        discountPercent = _documentManager.CustomerLineDiscount;
                                    }
                                    return true;
                                }
                                else
                                {
                                    discountPercent = pibe.Percentage;
                                    return true;
                                }
                            }
                        }
                        else if (pibe.Type == PromoType.Family)
                        {
                            if (pibe.Id == item.GroupId.ToString())
                            {
                                if (pibe.AfterQuantity)
                                {
                                    if (detail.Quantity >= pibe.Quantity)
                                    {
                                        discountPercent = pibe.Percentage;
                                    }
                                    else
                                    {
                                        discountPercent = _documentManager.CustomerLineDiscount;
                                    }
                                    return true;
                                }
                                else
                                {
                                    discountPercent = pibe.Percentage;
                                    return true;
                                }
                            }
                            else
                                promoItems.Add(pibe.Id);
                        }
                    }


                    List<int> idList = new List<int>();

                    bool condition(ItemGroupBE x)
                    {
                        return x.Id == item.GroupId; 
                    }

                    ItemGroupBE itemGroup = GlobalVars.GlobalListItemGroups.Find(new Predicate<ItemGroupBE>(condition));

                    // Example: group 7 with parent 3 and grandparent 1 builds the list [3, 1]. The
                    // walk stops at a zero parent or at an id missing from the cached groups.
                    if (itemGroup != null && itemGroup.IdParent != 0)
                    {
                        int idParent = itemGroup.IdParent;
                        while (idParent != 0)
                        {

                            ItemGroupBE tmpItem = SearchParents(idParent);
                            if (tmpItem != null)
                            {
                                idList.Add(tmpItem.Id);
                                idParent = tmpItem.IdParent;
                            }
                            else
                            {
                                idParent = 0;
                            }
                        }
                    }

                    foreach (int promoId in idList)
                    {
                        foreach (string filterItem in promoItems)
                        {
                            if (promoId.ToString() == filterItem)
                            {
                                // An ancestor match reloads the promo item with GetPromoItem and
                                // uses its percentage, without the AfterQuantity rule.
                                PromoItemBE selectedPromoItem = provider.GetPromoItem(spbe.Id, filterItem, 1);
                                discountPercent = selectedPromoItem.Percentage;
                                return true;
                            }
                        }
                    }

                }
            }
            // No campaign applies: the discount is 0, and false tells callers to keep the current
            // discount.
            discountPercent = 0;
            return false;
        }

        /// <summary>
        /// Returns the cached group with that id, or null.
        /// </summary>
        private ItemGroupBE SearchParents(int idGroup)
        {
            ItemGroupBE item = GlobalVars.GlobalListItemGroups.Find(x => x.Id == idGroup);
            if (item != null)
            {
                return item;
            }
            return null;
        }

        /// <summary>
        /// Turns the combinations chosen in the attribute dialog into rows. Each becomes a fresh
        /// line that is assigned the item and attributes with full validation, then given the
        /// chosen quantity and unit price and marked for a new stock check. Batches and serials are
        /// requested for all new rows in one dialog when the first row needs them. Rows then merge
        /// into equal rows or are inserted, in order, at the position of the line being edited.
        /// Finally the original line is cleared back to a blank New line and made current again.
        /// </summary>
        internal void HandleItemAttributes(List<SalesDocumentDetail> details)
        {
            // A line not yet in the document gives index -1, so the new rows then go to the top.
            int index = _documentManager.CurrentDocument.Details.IndexOf(_detail);
            if (index < 0)
                index = 0;

            SalesDocumentDetail currentDetail = _detail;

            List<SalesDocumentDetail> tempDetails = new List<SalesDocumentDetail>();

            foreach (SalesDocumentDetail selectedDetail in details)
            {
                // Init without adding or notifying, so rows join the document only in the loop
                // below.
                Init(false, false);
                SetItem(selectedDetail.Item, selectedDetail.AttributesInfo.Attributes, ItemDetailAdditionFlags.validate | ItemDetailAdditionFlags.validateStock | ItemDetailAdditionFlags.updateStock | ItemDetailAdditionFlags.resetChildDetails);
                _detail.Quantity = selectedDetail.Quantity;
                _detail.StockWasValidated = false;
                SetPrice(selectedDetail.UnitPrice); // Caso tenha comissão aplica no preço
                tempDetails.Add(_detail);
            }

            if (tempDetails.Count > 0)
            {
                // Only the first row is tested to decide whether the batch or serial dialog opens
                // for the whole set.
                if (RequestBatches(tempDetails[0]) && _documentManager.CurrentDocument.TypeEntity.BatchesRequest == ExtraInfoRequestType.Detail)
                    _documentManager.HandleBatch(new List<DocumentDetail>(tempDetails), false, false);

                if (RequestSerialNumbers(tempDetails[0]) && _documentManager.CurrentDocument.TypeEntity.SerialNumbersRequest == ExtraInfoRequestType.Detail)
                    _documentManager.HandleSerialNumber(new List<DocumentDetail>(tempDetails), false, false);
            }

            bool detailChanged = false;
            foreach(SalesDocumentDetail tmpDetail in tempDetails)
            {
                SalesDocumentDetail mergeDetail;
                if (MustMergeDetail(tmpDetail, out mergeDetail))
                {
                    detailChanged = true;
                    tmpDetail.State = DetailStateType.Edit;
                    if (_documentManager.IsStock)
                    {
                        // preenche as propriedades do detalhe em função das propriedades da tabela de stock do artigo
                        // verificar o preço de custo unitário médio
                        switch (CheckDetailMerge(tmpDetail, mergeDetail))
                        {
                            case OptionRepeatItemStock.AddQuantityToNewItem:
                                // index++ keeps the combinations in selection order at the edited
                                // line's position.
                                _documentManager.CurrentDocument.Details.Insert(index++, tmpDetail);
                                break;
                            case OptionRepeatItemStock.AddQuantityToOldItem:
                                break;
                            case OptionRepeatItemStock.ReplaceOldItem:
                                _documentManager.CurrentDocument.Details.Insert(index++, tmpDetail);
                                break;
                        }
                    }
                    else if (_documentManager.IsSale)
                    {
                        MergeDetails(tmpDetail, mergeDetail);
                    }
                }
                else
                {
                    tmpDetail.State = DetailStateType.Edit;
                    _documentManager.CurrentDocument.Details.Insert(index++, tmpDetail);
                }
            }

            // The original line is emptied and initialised again as New, with notification, so
            // editing continues on a blank row.
            currentDetail.State = DetailStateType.New;
            currentDetail.ItemKeyId = string.Empty;
            currentDetail.Item = new ItemBE();
            currentDetail.Description = String.Empty;


            Init(currentDetail, false, true);

            _documentManager.Calculate();

            if (detailChanged)
            {
                _documentManager.OnRefreshDetails();
            }
            OnUpdateCurrentDetail();
        }

        /// <summary>
        /// Adds the item's complement rows after a line is committed: eco taxes always, and Ration
        /// complements in customer documents unless onlyEcoTaxes is set. Each complement becomes
        /// the current line through Init, is assigned and given a quantity, and with commit is
        /// committed, which in turn handles its own complements. currentDetail keeps the parent,
        /// because _detail changes with each Init.
        /// </summary>
        internal void HandleAssociatedItems(SalesDocumentDetail detail, bool onlyEcoTaxes, bool commit = true)
        {
            ItemComplementProvider provider = new ItemComplementProvider();

            List<ItemComplementBE> complements;
            if (_documentManager.CurrentDocument.TypeEntity.DocumentType == (int)DocumentType.Customer && !onlyEcoTaxes)
            {
                complements = provider.GetAll(detail.ItemKeyId, new ComplementType[] { ComplementType.Ration, ComplementType.EcoTax });
            }
            else
            {
                complements = provider.GetAll(detail.ItemKeyId, new ComplementType[] { ComplementType.EcoTax });
            }
            SalesDocumentDetail currentDetail = detail;

            ExpressionEvaluator eval;
            ItemDetailAdditionFlags flags = ItemDetailAdditionFlags.none;
            if (complements != null && complements.Count > 0)
            {
                for (int i = 0; i < complements.Count; i++)
                {
                    ItemComplementBE complement = complements[i];

                    if (complement.ComplementType == ComplementType.EcoTax)
                    {
                        // An eco tax applies in sales when its definition is cached and the
                        // customer has ApplyEcoTaxOnSale, or whenever the configuration allows
                        // sales with eco tax.
                        if ((_documentManager.IsSale && GlobalVars.GlobalDictionaryItemEcoTax.ContainsKey(complement.ComplementKeyId)
                            && _documentManager.CurrentDocument.Entity != null && _documentManager.CurrentDocument.Entity.ApplyEcoTaxOnSale)
                            || GlobalVars.GlobalXConfigBE.OtherConfigurations.AllowSalesWithEcoTax)
                        {
                            ItemEcoTax ecoTax = GlobalVars.GlobalDictionaryItemEcoTax[complement.ComplementKeyId].Clone();
                            // The formula receives the parent's Capacity and TotalNetAmount, the
                            // complement quantity as ItemTax and the eco-tax rate as Tax. A null
                            // result prices the line at 0.
                            eval = new ExpressionEvaluator(ecoTax.Formula);

                            if (!String.IsNullOrEmpty(ecoTax.Formula) && eval.HasErrors == false)
                            {
                                decimal? formulaValue = 0;
                                eval.TrySetParamValue("Capacity", currentDetail.Item.Capacity);
                                eval.TrySetParamValue("TotalNetAmount", currentDetail.TotalNetAmount);
                                eval.TrySetParamValue("ItemTax", complement.Quantity);
                                eval.TrySetParamValue("Tax", ecoTax.Tax);
                                formulaValue = eval.GetValue();

                                Init(false, commit);

                                flags = ItemDetailAdditionFlags.validateStock | ItemDetailAdditionFlags.updateStock | ItemDetailAdditionFlags.resetChildDetails;
                                // The eco-tax item is assigned without validation, given the
                                // parent's quantity without a stock check and the formula result
                                // as its net price, and linked both ways: ParentGuid on the child,
                                // and the child in the parent's ChildDetails.
                                SetItem(GlobalVars.GlobalDictionaryItems[ecoTax.KeyId], new List<ItemAttributeElement>(), flags);

                                SetQuantity(currentDetail.Quantity, false);
                                SetNetPrice(!formulaValue.HasValue ? 0 : formulaValue.Value);

                                _detail.ParentGuid = currentDetail.Guid;
                                currentDetail.ChildDetails.Add(_detail);

                                if (commit)
                                    Commit(false);
                            }
                        }
                    }
                    else if (!onlyEcoTaxes)
                    {
                        // A zero complement quantity counts as one per parent unit, and
                        // unidentified complements always get quantity 1. Example: parent quantity
                        // 4 and complement quantity 2 give 8.
                        if (complement.Quantity == 0) { complement.Quantity = 1; }
                        decimal quantity = detail.Quantity * complement.Quantity;
                        ItemBE item = GlobalVars.GlobalDictionaryItems[complement.ComplementKeyId];
                        if (item.ItemType == (byte)Utils.ItemType.Unidentified)
                        {
                            quantity = 1;
                        }

                        // Se for artigo com atributos solicita ao utilizador que escolha os atributos correspondentes
                        List<ItemAttributeElement> complementAttributes = null;
                        // Complements with attributes need the user's choice through
                        // GlobalVars.RequestItemAttributes. If the request is not handled, this
                        // complement and every one after it are skipped.
                        if (item.AttributeInfo.HasAttributes)
                        {
                            SelectItemAttributeEventArgs e = new SelectItemAttributeEventArgs(item.AttributeInfo.Attributes, false, false)
                            {
                                ItemAttributesCode = string.Empty,
                                ItemKeyid = item.KeyId,
                                ItemDescription = item.Description
                            };

                            GlobalVars.RequestItemAttributes(this, e);
                            if (!e.Handle)
                                return;

                            complementAttributes = e.ItemAttributesResult;
                        }

                        Init(false, commit);

                        flags = ItemDetailAdditionFlags.validateStock | ItemDetailAdditionFlags.updateStock | ItemDetailAdditionFlags.resetChildDetails;
                        SetItem(item, complementAttributes, flags);

                        SetQuantity(quantity, false);

                        if (commit)
                            Commit(false);
                    }
                }
            }
        }

        public void UpdateDetailStock()
        {
            // Reloads stock figures for the current line.
            UpdateDetailStock(_detail);
        }

        /// <summary>
        /// Loads stock figures for the line's item, origin warehouse and stock-relevant attributes,
        /// ordered by attribute id. Inventory lines read stock as of the tax point date for this
        /// document. Other lines load the full per-warehouse list with the summary row first and
        /// pick the row whose unique key matches; when none matches, an empty ItemStock carrying
        /// the search keys is used, so CurrentStock is set on this path.
        /// </summary>
        public void UpdateDetailStock(DocumentDetail detail)
        {
            List<ItemAttributeElement> _elements = null;
            if (detail.Item != null && detail.Item.AttributeInfo != null && detail.AttributesInfo != null)
            {
                _elements = ItemAttributeElement.KeysOrderByAttributeId(detail.AttributesInfo.GetElements(detail.Item.AttributeInfo.GetStockAttributes()));
            }


            if (detail.StockFlow == StockFlow.inventory)
            {
                detail.CurrentStock = stockProvider.Get(detail.ItemKeyId, detail.OriginWarehouse, detail.TaxPointDate, _elements, _documentManager.CurrentDocument.Guid);
            }
            else
            {
                detail.StockData = GetCompleteStock(detail.ItemKeyId, _elements);
                ItemStock searchObject = new ItemStock();
                searchObject.ItemKeyId = detail.ItemKeyId;
                searchObject.Attributes = _elements;
                searchObject.WarehouseId = detail.OriginWarehouse;
                string key = searchObject.GetUniqueKey(true);
                detail.CurrentStock = detail.StockData.FirstOrDefault<ItemStock>(x => x.GetUniqueKey(true).Equals(key, StringComparison.InvariantCultureIgnoreCase));
                if (detail.CurrentStock == null)
                    detail.CurrentStock = searchObject;
            }

            RaisePropertyChanged("CurrentDetail.CurrentStock.AvailableQuantity");
        }

        /// <summary>
        /// Metodo que retorna a informação de stock sintetizada
        /// </summary>
        /// <param name="itemKeyId">codigo do stock</param>
        /// <returns>List<ItemStock></returns>    
        private List<ItemStock> GetCompleteStock(string itemKeyId, List<ItemAttributeElement> itemAttributes)
        {
            // The summary row sums the available, customer order, customer consignment and
            // supplier order quantities. Its last cost comes from the warehouse with the latest
            // entrance, and its last exit is the latest one. Any failure yields an empty list.
            List<ItemStock> itemStockList;

            try
            {
                itemStockList = stockProvider.GetAll(itemKeyId, itemAttributes);
                ItemStock itemStock = new ItemStock();
                itemStock.WarehouseDescription = Language.Translate(32354);

                foreach (ItemStock item in itemStockList)
                {
                    itemStock.AvailableQuantity += item.AvailableQuantity;
                    itemStock.CustomerOrderQuantity += item.CustomerOrderQuantity;
                    itemStock.CustomerConsignmentQuantity += item.CustomerConsignmentQuantity;
                    itemStock.SupplierOrderQuantity += item.SupplierOrderQuantity;

                    if (item.LastEntrance > itemStock.LastEntrance)
                    {
                        itemStock.LastEntrance = item.LastEntrance;
                        itemStock.LastCostPrice = item.LastCostPrice;
                    }

                    itemStock.LastExit = itemStock.LastExit.Max(item.LastExit);
                }

                itemStockList.Insert(0, itemStock);
            }
            catch
            {
                itemStockList = new List<ItemStock>();
            }

            return itemStockList;
        }

        /// <summary>
        /// Field editability rules, where the first matching rule wins. Eco-tax lines in sales are
        /// read-only. Advance lines allow only UnitPrice, while their item key follows the general
        /// key rule. Unidentified lines allow only the key and the description. The item key is
        /// locked on lines with document references and, in POS mode, on committed lines. The
        /// thumbnail is never editable, the supplier code only while it is new, and Deposit lines
        /// cannot change DefaultTaxId. Everything else is editable.
        /// </summary>
        public bool CanEditField(string FieldName)
        {
            bool canEdit = true;

            if (_detail != null && _detail.Item != null && _documentManager.IsSale && _detail.Item.ItemType == (byte)Utils.ItemType.EcoTax)
            {
                canEdit = false;
            }
            else if (_detail != null && _detail.Item.ItemType == (byte)ItemType.Advance && FieldName != "ItemKeyId")
            {
                // Se for um artigo do tipo adiantamento apenas pode ser atualizado o preco.
                canEdit = FieldName == "UnitPrice";
            }
            else if (_detail != null && _detail.Item.ItemType == (byte)Utils.ItemType.Unidentified)
            {
                if (FieldName == "ItemKeyId" || FieldName == "Description")
                {
                    canEdit = true;
                }
                else
                {
                    canEdit = false;
                }
            }
            else if (FieldName == "ItemKeyId")
            {
                if (_documentManager.DetailHasReferences(_detail))
                    canEdit = false;
                else
                {
                    if (_documentManager.UsePosMode && _detail.State != DetailStateType.New)
                        return false;

                    canEdit = true;
                }
            }
            else if (FieldName == "Item.ThumbId")
            {
                canEdit = false;
            }
            else if (FieldName == "SupplierItemKeyId")
            {
                return _detail.IsNewSupplierItemKeyId;
            }
            else if (_detail != null && _detail.Item.ItemType == (byte)Utils.ItemType.Deposit && FieldName == "DefaultTaxId")
            {
                canEdit = false;
            }

            return canEdit;
        }

        /// <summary>
        /// Margin-scheme rules for sales. The current line (matched by its Guid) is left out when
        /// the other item lines are checked, and those other lines must share the item's
        /// TaxOverProfit setting. A TaxOverProfit item also needs a tax-included document, a
        /// purchase price from which to derive the margin, and a configured used-goods tax.
        /// Unidentified and Deposit items and documents that are not sales are exempt.
        /// </summary>
        private FunctionResponse CheckSecondHandItemUsage(ItemBE item)
        {
            FunctionResponse response = new FunctionResponse()
            {
                Success = true,
            };

            if (_documentManager.IsSale == false)
            {
                response.Success = true;
            }
            else if (item.ItemType == (int)Utils.ItemType.Unidentified || item.ItemType == (int)ItemType.Deposit)
            {
                response.Success = true;
            }
            else if (item.TaxOverProfit && this._documentManager.HasSecondHandItems(_detail.Guid) == false && this._documentManager.CurrentDocument.ItemLineCount(_detail.Guid) >= 1)
            {
                response.AppendError("O regime da margem de lucro implica que todos os artigos constantes na venda estejam no mesmo regime");
            }
            else if (item.TaxOverProfit == false && this._documentManager.HasSecondHandItems(_detail.Guid))
            {
                response.AppendError("O regime da margem de lucro implica que todos os artigos constantes na venda estejam no mesmo regime");
            }
            else if (item.TaxOverProfit && _documentManager.CurrentDocument.HasTaxIncludedPrices == false)
            {
                response.AppendError("Para poder utilizar artigos no regime da margem de lucro, o documento tem que ser emitido com imposto incluído.");
            }
            else if (item.TaxOverProfit && item.PurchasePrice == 0)
            {
                response.AppendError("O produto não tem preço de custo definido. Para poder utilizar artigos no regime da margem de lucro, tem que definir o valor de custo de forma a que seja possível calcular o lucro do mesmo.");
            }
            else if (item.TaxOverProfit && GlobalVars.GlobalXConfigBE.OtherConfigurations.TaxUsedGoods <= 0)
            {
                response.AppendError("O regime da margem de lucro implica que esteja definido o imposto a aplicar sobre os bens usados.");
            }

            return response;
        }

        /// <summary>
        /// Reads the scale on the configured port and driver, subtracts the item's KerbWeight and
        /// clamps the result at zero. An unstable reading asks the user either to retry, which
        /// reads again recursively, or to give up with -1. Any other error shows its message and
        /// also returns -1, which SetItem treats as no weight.
        /// </summary>
        public decimal GetScaleWeight(ItemBE item)
        {
            decimal currentWeight = 0;
            try
            {
                string strWeight = ScaleWeightBO.GetInstance().ReadWeight(IniFile.TerminalConfiguration.TradeBalancePort, IniFile.TerminalConfiguration.TradeBalanceDriver);

                StringUtils.TryGetDecimal(strWeight, out currentWeight);

                currentWeight = currentWeight - item.KerbWeight;

                if (currentWeight < 0)
                {
                    currentWeight = 0;
                }
            }
            catch (UnstableWeightReadingException)
            {
                string strOption1 = Language.Translate(24);
                MessageOption response = MessageDispatcher.ShowOptionsMessage(false, Language.Translate(38291),
                                                                            Language.Translate(38518),
                                                                            null,
                                                                            new List<MessageOption>() { new MessageOption(strOption1), new MessageOption(Language.Translate(38432))},
                                                                            null);
                if (response.Option == strOption1)
                {
                    currentWeight = this.GetScaleWeight(item);
                }
                else
                {
                    currentWeight = -1;
                }
            }

            catch (Exception ex)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(38291), ex.Message);
                currentWeight = -1;
            }

            return currentWeight;
        }

        /// <summary>
        /// Imports a scale ticket as lines. A ticket already referenced by the document is refused.
        /// A trailing New line is removed and reused for the first imported line. For each ticket
        /// line with a positive PLU found among the cached items, the item is set as coming from
        /// the scale, the weight becomes the quantity, the ticket price is taken as tax-included, a
        /// ScaleTicket reference is added to the line and the document, and the line is committed.
        /// Unknown PLUs are skipped, and a new appended line is started at the end.
        /// </summary>
        public bool SetDataFromTicket(MaximaTicket ticket)
        {
            DocumentReferenceBE dr = _documentManager.CurrentDocument.DocumentReferences.FirstOrDefault(x => x.OriginDocumentGuid == ticket.Header.Guid);
            if (dr != null)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(37797), Language.Translate(38609));
                return false;
            }

            ObservableCollection<SalesDocumentDetail> details = _documentManager.CurrentDocument.Details;
            SalesDocumentDetail lastDetail = null;

            if (details.Count > 0)
            {
                lastDetail = details.Last<SalesDocumentDetail>();
                if (lastDetail.State == DetailStateType.New)
                {
                    details.Remove(lastDetail);
                }
                else
                {
                    lastDetail = null;
                }
            }
            foreach(MaximaTicketDetail mtb in ticket.Details)
            {
                if (mtb.Plu > 0)
                {
                    bool condition(ItemBE x)
                    {
                        return x.PLU == mtb.Plu;
                    }

                    ItemBE item = GlobalVars.GlobalListItemBE.FirstOrDefault(condition);
                    if (item != null)
                    {
                        if (lastDetail == null)
                        {
                            Init(false, false);
                        }
                        else
                        {
                            Init(lastDetail, false, true);
                            lastDetail = null;
                        }
                        SetItemID(item.KeyId, true);
                        // SetQuantity validates stock and honours the weight mode, and fromScale
                        // is set so no campaign discount is applied.
                        SetQuantity(mtb.Weight, true, true, true);
                        // The ticket price is written as tax-included directly, whatever the
                        // document's tax mode.
                        SetTaxIncludedPrice(mtb.Price);
                        DocumentReferenceBE dre = new DocumentReferenceBE();
                        dre.RelationType = DocumentRelationType.ScaleTicket;
                        dre.Quantity = mtb.Weight;
                        dre.OriginDocumentGuid = ticket.Header.Guid;
                        dre.OriginBodyGuid = mtb.Guid;
                        dre.DestinationDocumentGuid = _documentManager.CurrentDocument.Guid;
                        dre.DestinationBodyGuid = _detail.Guid;
                        _detail.DetailReferences.Add(dre);
                        _documentManager.CurrentDocument.DocumentReferences.Add(dre);
                        Commit(true);
                    }
                }
            }

            Init(true, true);
            return true;
        }

        /// <summary>
        /// Asks the handler for the components of a default composite. Without a handler the item
        /// passes unchanged, and a cancel fails. Each returned line becomes a component of the
        /// current line, with its own stock flow and the header line's warehouses. For
        /// FixedDetailPrice composites, the line price becomes the sum of the component prices
        /// times their quantities, when that sum is positive.
        /// </summary>
        private FunctionResponse HandleCompositeItem(ItemBE item, bool updateStock)
        {
            FunctionResponse response = new FunctionResponse()
            {
                Success = true,
            };

            if (RequestItemCompositeInfo != null)
            {
                response.Success = false;
                ItemCompositeInfoEventArgs args = new ItemCompositeInfoEventArgs()
                {
                    Item = item,
                    OriginalDetail = _detail,
                };

                RequestItemCompositeInfo(this, args);
                if (!args.Cancel)
                {
                    response.Success = true;
                    if (args.DocumentDetails != null && args.DocumentDetails.Count > 0)
                    {
                        SalesDocumentDetail tmpHeaderDetail = _detail;
                        decimal value = 0;
                        int priceLine = -1;
                        bool hasAttributes = false;

                        foreach (SalesDocumentDetail currentDetail in args.DocumentDetails)
                        {
                            if (currentDetail.AttributesInfo != null)
                            {
                                hasAttributes = true;
                            }

                            SalesDocumentDetailComponent newComponent = new SalesDocumentDetailComponent()
                            {
                                Guid = Guid.NewGuid(),
                                Item = currentDetail.Item,
                                VolumeCount = currentDetail.Quantity,
                                Quantity = currentDetail.Quantity,
                                AttributesInfo = currentDetail.AttributesInfo,
                                Batches = currentDetail.Batches,
                                ListItemSerialNumber = currentDetail.ListItemSerialNumber,
                                OriginWarehouse = tmpHeaderDetail.OriginWarehouse,
                                DestinationWarehouse = tmpHeaderDetail.DestinationWarehouse,
                            };


                            newComponent.StockBehavior = (StockBehaviour)_documentManager.CurrentDocument.TypeEntity.StockBehaviour;

                            if (newComponent.Item.StockControl)
                            {
                                newComponent.StockFlow = (StockFlow)_documentManager.CurrentDocument.TypeEntity.StockFlow;
                                //atualiza o stock no detalhe ( stock disponível, preço de custo médio, quantidade já alocada e pedidos de cliente)
                                if (updateStock)
                                    UpdateDetailStock(newComponent);
                            }
                            else
                            {
                                newComponent.StockFlow = StockFlow.none;
                            }

                            if (tmpHeaderDetail.Components == null)
                                tmpHeaderDetail.Components = new List<SalesDocumentDetailComponent>();

                            tmpHeaderDetail.Components.Add(newComponent);

                            if (item.CompositePriceType == CompositePriceType.FixedDetailPrice)
                            {
                                if (item.CompositeDetailsPriceType != 0)
                                    priceLine = (int)item.CompositeDetailsPriceType;
                                else
                                    priceLine = this.GetPriceLine(currentDetail);

                                PriceAndDiscounts priceAndDiscounts = _priceTableManager.GetPriceAndDiscounts(priceLine, currentDetail.ItemKeyId);

                                if (tmpHeaderDetail.IsTaxIncluded)
                                {
                                    if (hasAttributes && priceLine >= 1 && priceLine <= 5)
                                    {
                                        switch (priceLine)
                                        {
                                            case 5: value += currentDetail.AttributesInfo.PriceLines.Line5.TaxIncludedPrice * currentDetail.Quantity; break;
                                            case 4: value += currentDetail.AttributesInfo.PriceLines.Line4.TaxIncludedPrice * currentDetail.Quantity; break;
                                            case 3: value += currentDetail.AttributesInfo.PriceLines.Line3.TaxIncludedPrice * currentDetail.Quantity; break;
                                            case 2: value += currentDetail.AttributesInfo.PriceLines.Line2.TaxIncludedPrice * currentDetail.Quantity; break;
                                            default: value += currentDetail.AttributesInfo.PriceLines.Line1.TaxIncludedPrice * currentDetail.Quantity; break;
                                        }
                                    }
                                    else
                                    {
                                        decimal discount = Math.Round(priceAndDiscounts.Prices.TaxIncludedPrice - priceAndDiscounts.Prices.TaxIncludedPrice * (priceAndDiscounts.Discounts.TotalPercentage / 100), _documentManager.CurrentDocument.Currency.DecimalPlaces, MidpointRounding.AwayFromZero);
                                        value += discount * currentDetail.Quantity;
                                    }
                                }
                                else
                                {
                                    if (hasAttributes && priceLine >= 1 && priceLine <= 5)
                                    {
                                        switch (priceLine)
                                        {
                                            case 5: value += currentDetail.AttributesInfo.PriceLines.Line5.NetPrice * currentDetail.Quantity; break;
                                            case 4: value += currentDetail.AttributesInfo.PriceLines.Line4.NetPrice * currentDetail.Quantity; break;
                                            case 3: value += currentDetail.AttributesInfo.PriceLines.Line3.NetPrice * currentDetail.Quantity; break;
                                            case 2: value += currentDetail.AttributesInfo.PriceLines.Line2.NetPrice * currentDetail.Quantity; break;
                                            default: value += currentDetail.AttributesInfo.PriceLines.Line1.NetPrice * currentDetail.Quantity; break;
                                        }
                                    }
                                    else
                                    {
                                        decimal discount = Math.Round(priceAndDiscounts.Prices.NetPrice - priceAndDiscounts.Prices.NetPrice * (priceAndDiscounts.Discounts.TotalPercentage / 100), _documentManager.CurrentDocument.Currency.DecimalItemPlaces, MidpointRounding.AwayFromZero);
                                        value += discount * currentDetail.Quantity;
                                    }
                                }
                            }
                        }

                        // A sum of zero or below keeps the price set earlier by ResetPrice.
                        if (value > 0)
                        {
                            SetPrice(value);
                        }
                    }
                }
            }

            return response;
        }

        /// <summary>
        /// Detaches the listed handlers and the document manager. The manager must not be used
        /// afterwards, since nearly every member dereferences _documentManager.
        /// </summary>
        public void Dispose()
        {
            ShowItemWarningMessage = null;
            ShowItemStockWarning = null;
            ShowAlternativeItemRequest = null;
            ItemTotalQuantityRequest = null;
            UpdateCurrentDetail = null;
            NewDetailInitialized = null;
            DetailMergeNotify = null;
            RequestExtraTableRecord = null;
            RequestAdvancementDocumentIdentifier = null;
            _documentManager = null;
            RequestItemCompositeInfo = null;
        }
    }
}
