/*
 * Keeps a sales document's detail lines in step with the rest of the document, and handles stock
 * import and batch and serial-number validation. ImportStockAuditFile reads an XML or CSV stock
 * file, matches each record to an item, builds edited lines off to the side, then swaps the
 * document's line collection, recalculates and raises RefreshDetails. The UpdateDetails methods
 * copy a header value (warehouse, salesman, closing user, tax point date, destination warehouse)
 * into every line, then raise RefreshDetails so the view reloads. Batch and serial-number handling
 * picks the lines that need that data and asks the interface through the RequestItemBatchInfo and
 * RequestItemSerialNumberInfo events. ValidateBatches and ValidateSerialNumbers raise those
 * requests only when the stored data does not add up. All of these share the manager's _document,
 * _detailManager and default warehouse and date fields.
 */
namespace RalnoRa.Business
{
    using System;
    using System.Collections.Generic;
    using RalnoRa.Data;
    using RalnoRa.Entities;
    using RalnoRa.Framework;
    using RalnoRa.Utils;
    using static RalnoRa.Utils.Localization;
    using RalnoRa.Entities.SAFT;
    using System.Linq;
    using System.Collections.ObjectModel;
    using RalnoRa.License;

    public partial class SalesDocumentManager : DocumentManager, IDisposable
    {
        /// <summary>
        /// Replaces or extends the document's lines with one edited line per stock record in the
        /// file. The whole file is read before any line changes, so a read failure leaves the
        /// document untouched. Problems with single records are collected and shown together at the
        /// end instead of stopping the import.
        /// </summary>
        public void ImportStockAuditFile(string path, string fileType)
        {
            // Deserializar o ficheiro
            StockFile stockFile = null;
            // Holds one message per skipped or failed record, shown as a single list only when it
            // is not empty.
            List<string> errorList = new List<string>();

            // Any failure while reading ends the import with no changes: the exception is logged
            // and shown as a warning with its text. This covers an unsupported fileType and a null
            // fileType, whose Equals call throws inside this block.
            try
            {
                // Verificar o formato do ficheiro
                if (fileType.Equals("xml"))
                {
                    stockFile = StockFile.Deserialize(path);
                }
                else if (fileType.Equals("csv"))
                {
                    stockFile = StockFile.DeserializeFromCsv(path);
                }
                else
                {
                    throw new Exception("Unknown FileType");
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(40969), Language.Translate(40970) + ex.Message);
                return;
            }

            // The new line collection is built here and assigned to the document only after every
            // record is processed.
            ObservableCollection<SalesDocumentDetail> currentDetails = new ObservableCollection<SalesDocumentDetail>();
            // Case-insensitive set of the item keys already on the document; in add mode a file
            // record whose item key is in the set is skipped.
            HashSet<string> itemsIdCache = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase); // use this to speed up the import process
            int existingLinesCount = _document.Details.Count;

            // The trailing line in New state is the empty entry row, not real content, so it is
            // not counted. Example: 2 saved lines plus the entry row give 2; a document holding
            // only the entry row gives 0, and no question is asked.
            if (existingLinesCount >= 1 && _document.Details[_document.Details.Count - 1].State == DetailStateType.New)
            {
                existingLinesCount--;
            }

            // If it has lines, ask the user what to do
            MessageOption MessageResponse = null;
            // Option 0 means add to the existing lines and option 1 means replace them; later code
            // compares the answer with messageOptions[0], so the order of this list matters.
            List<MessageOption> messageOptions = new List<MessageOption>()
            {
                new MessageOption ( "Images/32x32/table_rows-add.png", Language.Translate(37720), Language.Translate(37721),Language.Translate(37722)),
                new MessageOption ( "Images/32x32/table_rows-remove-add.png", Language.Translate(37723),Language.Translate(37724),Language.Translate(37725))
            };

            if (existingLinesCount > 0)
            {
                // Vai perguntar se querem substituir ou juntar aos existentes
                string messageTitle = Language.Translate(33827);
                string messageTextLine1 = Language.Translate(37556);
                string messageTextLine2 = Language.Translate(37557);

                MessageResponse = MessageDispatcher.ShowOptionsMessage<MessageOption>(true, messageTitle, messageTextLine1, messageTextLine2, messageOptions, messageOptions[0]);

                // A null answer means the dialog was dismissed, so the import stops before any
                // stock is read.
                if (MessageResponse == null)
                {
                    return;
                }
            }

            ItemStockProvider stockProvider = new ItemStockProvider(_context);

            Dictionary<string, ItemStock> warehouseStock = null;

            // Inventory-type documents read warehouse stock as of the document's tax point date;
            // other stock flows call the overload without a date. The result is keyed by item key
            // and gives each new line its current stock.
            if (_document.TypeEntity.StockFlow == (int)StockFlow.inventory)
            {
                warehouseStock = stockProvider.GetAllForWarehouse(_defaultWarehouseId, _defaultTaxPointDate);
            }
            else
            {
                warehouseStock = stockProvider.GetAllForWarehouse(_defaultWarehouseId);
            }

            // Remover os artigos previamente existentes
            bool keepCurrentDetails = false;
            bool addToTheList = true;

            // When the user chose to replace, or when no question was asked and MessageResponse is
            // still null, this test fails and currentDetails starts empty, so every existing line,
            // including the entry row, is replaced by the imported ones.
            if (MessageResponse == messageOptions[0])
            {
                // Adicionar aos atuais - fazer uma cópia das linhas atuais para trabalhar em cima das copias
                keepCurrentDetails = true;

                // Only saved lines are copied, so the New entry row is dropped in both modes.
                foreach (var item in _document.Details)
                {
                    if (item.State != DetailStateType.New)
                    {
                        currentDetails.Add(item);

                        if (!itemsIdCache.Contains(item.ItemKeyId))
                        {
                            itemsIdCache.Add(item.ItemKeyId);
                        }
                    }
                }
            }

            // Agora importar as linhas do ficheiro
            List<Entities.SAFT.Stock> missingItems = new List<Entities.SAFT.Stock>();

            // Each record raises ImportAuditFileProgress with its 1-based position and the total,
            // e.g. 3 of 40, before it is checked, so skipped records still advance the progress.
            for (int i = 0; i < stockFile.Stock.Count; i++)
            {
                ProgressBarEventArgs args = new ProgressBarEventArgs(i + 1, stockFile.Stock.Count);
                if (ImportAuditFileProgress != null)
                {
                    ImportAuditFileProgress(this, args);
                }

                Entities.SAFT.Stock line = stockFile.Stock[i];

                //Verificar se o item existe pelo codigo
                ItemBE item = null;

                // Items are looked up first by product code in the global item dictionary, then by
                // ProductNumberCode through the detail manager's search.
                if (GlobalVars.GlobalDictionaryItems.ContainsKey(line.ProductCode) == true)
                {
                    item = GlobalVars.GlobalDictionaryItems[line.ProductCode];
                }

                // Procurar pelo código de barras
                if (item == null)
                {
                    string outroParm = null;

                    item = _detailManager.FindItem(line.ProductNumberCode, true, false, ref outroParm);
                }

                // A record with no matching item is reported by its product code and produces no
                // line.
                if (item == null)
                {
                    //Nao existe
                    missingItems.Add(line);
                    errorList.Add(Language.Translate(37813, line.ProductCode));
                }
                else
                {
                    // Items without stock control, or that are discontinued, are reported by item
                    // key and skipped.
                    if (item.StockControl == false)
                    {
                        errorList.Add(string.Format(Language.Translate(40971), item.KeyId));
                        continue;
                    }

                    if (item.Discontinued)
                    {
                        errorList.Add(string.Format(Language.Translate(40972), item.KeyId));
                        continue;
                    }

                    // In add mode this flag is recomputed for each record; otherwise it stays
                    // true. The set holds only the keys of kept lines, not those of imported ones,
                    // so a product repeated in the file gives one line per occurrence.
                    if (keepCurrentDetails)
                    {
                        addToTheList = !itemsIdCache.Contains(item.KeyId);
                    }

                    // Calcular a quantidade correta
                    if (addToTheList && item.ItemType != (int)ItemType.comment && item.StockControl && !item.Discontinued)
                    {
                        // Any exception while building the line adds an error with the product
                        // code and the exception text, and drops that record only; lines already
                        // built stay.
                        try
                        {
                            // Com base na quantidade atual e na quantidade do ficheiro determinar o movimento a gerar
                            _detailManager.Init(false, false);
                            _detailManager.SetItem(item, ItemDetailAdditionFlags.validateStock | ItemDetailAdditionFlags.resetChildDetails);
                            // The line quantity is the closing stock counted in the file, taken as
                            // is.
                            _detailManager.SetQuantity(line.ClosingStockQuantity, false, true);

                            // An item with no entry in the warehouse stock gets an empty ItemStock
                            // rather than null.
                            if (warehouseStock.ContainsKey(item.KeyId))
                            {
                                _detailManager.CurrentDetail.CurrentStock = warehouseStock[item.KeyId];
                            }
                            else
                            {
                                _detailManager.CurrentDetail.CurrentStock = new ItemStock();
                            }

                            // Marked Edit so the line counts as real content and not as the New
                            // entry row.
                            _detailManager.CurrentDetail.State = DetailStateType.Edit;
                            currentDetails.Add(_detailManager.CurrentDetail);
                        }
                        catch (Exception ex)
                        {
                            errorList.Add(Language.Translate(37814, line.ProductCode) + ex.Message);
                        }
                    }
                }
            }

            // Totals are recalculated before the refresh, so the view shows the new lines with
            // updated totals.
            _document.Details = currentDetails;
            Calculate();

            OnRefreshDetails();

            if (errorList.Count > 0)
            {
                MessageDispatcher.ShowMessageList(Language.Translate(37815), Language.Translate(37797), errorList, MessageButton.OK, ViewMessageImage.Warning);
            }
        }

        /// <summary>
        /// Lets other classes in the assembly raise change notifications on this manager by
        /// forwarding the property name to RaisePropertyChanged.
        /// </summary>
        internal void OnPropertyChanged(string PropertyName)
        {
            // Para compensar na lógica do cálculo dos documentos para uma comparação mais rapida
            this.RaisePropertyChanged(PropertyName);
        }

        /// <summary>
        /// Raises RefreshDetails with empty arguments when something is subscribed; each
        /// UpdateDetails method ends with this call.
        /// </summary>
        public void OnRefreshDetails()
        {
            if (RefreshDetails != null)
            {
                RefreshDetails(this, new System.EventArgs());
            }
        }

        /// <summary>
        /// Sets every line's origin warehouse to the default warehouse and reloads that line's
        /// stock through the detail manager. The cast throws if any line is not a
        /// SalesDocumentDetail.
        /// </summary>
        public void UpdateDetailsWarehouseId()
        {
            for (int i = 0; i < _document.Details.Count; i++)
            {
                SalesDocumentDetail detail = (SalesDocumentDetail)_document.Details[i];

                detail.OriginWarehouse = _defaultWarehouseId;

                _detailManager.UpdateDetailStock(detail);
            }

            OnRefreshDetails();
        }

        /// <summary>
        /// Copies the document's salesman into each line before the commission recalculation for
        /// that line, so the recalculation runs with the new UserId.
        /// </summary>
        public void UpdateDetailsSalesmanId()
        {
            for (int i = 0; i < _document.Details.Count; i++)
            {
                _document.Details[i].UserId = _document.SalesManId;
                _detailManager.UpdateDetailCommission(_document.Details[i]);
            }

            OnRefreshDetails();
        }

        /// <summary>
        /// Copies CloseUserId into every line; stock and totals are not recomputed.
        /// </summary>
        public void UpdateDetailsCloseUserId()
        {
            for (int i = 0; i < _document.Details.Count; i++)
            {
                _document.Details[i].CloseUserId = CloseUserId;
            }

            OnRefreshDetails();
        }

        /// <summary>
        /// Moves each line's tax point date to the document's default date where
        /// CanChangeDetailDate allows it. With recalculateQuantity, every line's quantity is
        /// shifted by the stock found between the old and new dates, every line's date is changed,
        /// and totals are recalculated at the end.
        /// </summary>
        public void UpdateDetailsTaxPointDate(bool recalculateQuantity)
        {
            ItemStockProvider stockProvider = new ItemStockProvider(_context);

            for (int i = 0; i < _document.Details.Count; i++)
            {
                SalesDocumentDetail detail = (SalesDocumentDetail)_document.Details[i];

                // A line starts as stock-controlling; a line converted from, or referencing,
                // another document into this one takes the value from that origin document's type.
                bool controlStockDetail = true;

                if (detail.DetailReferences != null && detail.DetailReferences.Count > 0)
                {
                    // Se a refrência do documento for de guia ou outro do genero, então o atributo primário é o StockFlow e depois o HasStockMovement
                    DocumentReferenceBE referenceWithConversion = detail.DetailReferences.FirstOrDefault(x => (x.RelationType == DocumentRelationType.Conversion
                    || x.RelationType == DocumentRelationType.ReferenceOrigin) && x.DestinationDocumentGuid == _document.Guid);

                    if (referenceWithConversion != null && referenceWithConversion.OriginDocIdentifier != null)
                    {
                        XConfigDocumentsTypesBE originDocType = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.Id == referenceWithConversion.OriginDocIdentifier.Type);

                        if (originDocType != null)
                        {
                            // Origin types with stock movement control stock, except transfers,
                            // which count as not controlling stock.
                            controlStockDetail = originDocType.HasStockMovement;

                            if (originDocType.HasStockMovement && originDocType.StockFlow == (int)StockFlow.transfer)
                            {
                                controlStockDetail = false;
                            }
                        }
                    }
                }

                // Decided before the date is changed, because the rule compares the line's current
                // date with the default date.
                bool checkIfUpdate = CanChangeDetailDate(detail, recalculateQuantity, controlStockDetail);

                if (recalculateQuantity)
                {
                    List<ItemAttributeElement> attributesKeys = null;

                    // When the item's attribute info or the line's attributes are missing, null is
                    // passed and the stock lookup is not limited to stock attributes.
                    if (detail.Item != null && detail.Item.AttributeInfo != null && detail.AttributesInfo != null)
                    {
                        attributesKeys = ItemAttributeElement.KeysOrderByAttributeId(detail.AttributesInfo.GetElements(detail.Item.AttributeInfo.GetStockAttributes()));
                    }

                    // Recalcular a quantidade delta entre os stocks das duas datas
                    // Como existe a possibilidade de as datas estarem trocadas tenho que ter cuidado com isto
                    ItemStock minStockItem = stockProvider.Get(detail.ItemKeyId, detail.OriginWarehouse, DateTimeExtensions.MinDate(detail.TaxPointDate, _defaultTaxPointDate), DateTimeExtensions.MaxDate(detail.TaxPointDate, _defaultTaxPointDate), attributesKeys);

                    // Stock is read between the earlier and the later of the two dates, whichever
                    // order they are in. Example: quantity 10 and 3 available in that range; if
                    // the line's date is after the new date the quantity becomes 7, otherwise 13.
                    if (detail.TaxPointDate > _defaultTaxPointDate)
                    {
                        // Neste caso tenho que somar o stock argora que há mais stock disponivel na data de corte
                        detail.Quantity -= minStockItem.AvailableQuantity;
                    }
                    else
                    {
                        // Neste caso tenho que remover a quantidade que estava disponivel
                        detail.Quantity += minStockItem.AvailableQuantity;
                    }
                }

                // Atualizar o preço e o stock
                if (checkIfUpdate || recalculateQuantity)
                {
                    detail.TaxPointDate = _defaultTaxPointDate;

                    // Batch entry dates are set to the line's new date before the line's stock is
                    // reloaded.
                    if (detail.Batches != null && detail.Batches.Count > 0)
                    {
                        foreach (ItemBatch batch in detail.Batches)
                        {
                            batch.SystemEntryDate = detail.TaxPointDate;
                        }
                    }

                    _detailManager.UpdateDetailStock(detail);
                }
            }

            // Only quantity changes affect totals, so Calculate runs only then; the refresh
            // happens on every call.
            if (recalculateQuantity)
            {
                Calculate();
            }

            OnRefreshDetails();
        }

        /// <summary>
        /// Decides whether a line's date may follow the document date. Outside purchases, a line
        /// with a conversion or origin reference into this document never moves. Otherwise it moves
        /// if its references are null, quantities are recalculated, its date is earlier than the
        /// default date, its reference does not control stock, or the document is a purchase.
        /// Example: a stock-controlled sales line with an empty, non-null reference list and a date
        /// later than the default does not move.
        /// </summary>
        public bool CanChangeDetailDate(SalesDocumentDetail detail, bool recalculateQuantity, bool referenceControlStock)
        {
            // First we check if the detail has a reference with a document anulation
            if (detail.DetailReferences != null && detail.DetailReferences.Any(x => (x.RelationType == DocumentRelationType.ReferenceOrigin
                || x.RelationType == DocumentRelationType.Conversion) && x.DestinationDocumentGuid == _document.Guid) && !IsPurchase)
            {
                return false;
            }

            // Não alterar a data do detalhe se ele tiver reference ou se tiver sido editado a data e a quantidade
            return detail.DetailReferences == null || recalculateQuantity || detail.TaxPointDate < _defaultTaxPointDate || !referenceControlStock || IsPurchase;
        }

        /// <summary>
        /// Writes the closed flag to storage first and then mirrors it on the in-memory document,
        /// so a throwing write leaves the in-memory flag unchanged.
        /// </summary>
        public void SetDocumentClosedFlag(bool value)
        {
            SalesDocumentProvider salesDoc = new SalesDocumentProvider(_context);
            salesDoc.SetDocumentClosedFlag(_document.Guid, value);

            _document.Closed = value;
        }

        /// <summary>
        /// Only the trailing entry row gets the default date; other lines keep theirs. Last throws
        /// on an empty line collection.
        /// </summary>
        public void UpdateNewDetailTaxPointDate()
        {
            // Update only the New Detail
            SalesDocumentDetail newDetail = (SalesDocumentDetail)_document.Details.Last();

            if (newDetail != null && newDetail.State == DetailStateType.New)
            {
                newDetail.TaxPointDate = _defaultTaxPointDate;
                OnRefreshDetails();
            }
        }

        /// <summary>
        /// With justResetValidationFlag the stock reload is skipped, but every line is still marked
        /// as not stock-validated.
        /// </summary>
        public void UpdateDetailsStock(bool justResetValidationFlag)
        {
            for (int i = 0; i < _document.Details.Count; i++)
            {
                SalesDocumentDetail detail = (SalesDocumentDetail)_document.Details[i];

                if (justResetValidationFlag == false)
                {
                    _detailManager.UpdateDetailStock(detail);
                }

                detail.StockWasValidated = false;
            }

            OnRefreshDetails();
        }

        /// <summary>
        /// Copies _destinationWarehouseId into every line without reloading stock.
        /// </summary>
        public void UpdateDetailsDestinationWarehouseId()
        {
            for (int i = 0; i < _document.Details.Count; i++)
            {
                _document.Details[i].DestinationWarehouse = _destinationWarehouseId;
            }

            OnRefreshDetails();
        }

        /// <summary>
        /// Builds the voucher issued by this document and stores it in IssuedVoucher, replacing any
        /// earlier one. The total is rounded to the currency's decimal places with midpoints away
        /// from zero, e.g. 12.345 with 2 places becomes 12.35.
        /// </summary>
        private void InitVoucher(decimal total, int deductibleAfter, int expirationDays)
        {
            Voucher voucher = new Voucher()
            {
                Guid = Guid.NewGuid(),
                DocSerieId = _document.Series,

                DocNumber = _document.Number,
                CreationDate = _document.CreateDate,

                CurrencyId = _document.Currency.Id,
                CurrencyRate = _document.Currency.EuroConvertionRate,

                DocGuid = _document.Guid,
                TotalValue = Math.Round(total, _document.Currency.DecimalPlaces, MidpointRounding.AwayFromZero),

                TypeEntity = _document.TypeEntity,
                DocTypeId = _document.Type,
                Deleted = _document.Deleted
            };

            Voucher item = voucher;
            // Usage starts deductibleAfter days after creation, with the time cut off, and expiry
            // counts expirationDays from that usage date. Example: created at midday,
            // deductibleAfter 2 and expirationDays 30 give usage at midnight two days later and
            // expiry at midnight 32 days after the creation day.
            item.UsageDate = _document.CreateDate.AddDays(deductibleAfter).Date;
            item.ExpirationDate = item.UsageDate.AddDays(expirationDays).Date;
            _document.IssuedVoucher = item;
        }

        /// <summary>
        /// Stored choice for repeated item stock; OnNotifyRepeatedItemStock sets it when the
        /// handler asks to reuse its answer.
        /// </summary>
        public OptionRepeatItemStock RepeatedStockOption
        {
            get { return _repeatedStockOption; }
            set { _repeatedStockOption = value; }
        }

        /// <summary>
        /// Asks subscribers how to treat stock for a repeated item. With no subscriber, e is left
        /// as it came. An unhandled request resets the choice to None. A handled one with
        /// UseSameDefinition stores the choice in RepeatedStockOption.
        /// </summary>
        internal void OnNotifyRepeatedItemStock(NotifyRepeatedItemStockEventArgs e)
        {
            if (RequestNotifyRepeatedItemStock != null)
            {
                RequestNotifyRepeatedItemStock(this, e);

                if (e.Handled)
                {
                    if (e.UseSameDefinition == true)
                    {
                        _repeatedStockOption = e.SelectedOption;
                    }
                }
                else
                {
                    e.SelectedOption = OptionRepeatItemStock.None;
                }
            }
        }

        /// <summary>
        /// True when some line other than currentDetailGuid holds an item taxed over profit,
        /// ignoring comment and returnable package items; Item is read on every line checked.
        /// </summary>
        internal bool HasSecondHandItems(Guid currentDetailGuid)
        {
            return _document.Details.FirstOrDefault(x => (x.Item.TaxOverProfit == true)
                && x.Guid != currentDetailGuid
                && x.Item.ItemType != (int)ItemType.comment
                && !(x.Item.ItemType == (int)ItemType.ReturnablePackage))
                != null;
        }

        public void SetDocumentNature(DocumentNature documentNature)
        {
            _saleNature = documentNature;
        }

        /// <summary>
        /// Clears the document, nature, context, display manager and every event subscription, then
        /// disposes the base manager and last the detail manager.
        /// </summary>
        public void Dispose()
        {
            _document = null;
            _saleNature = null;
            ShowEntityWarningMessage = null;
            RequestNotifyRepeatedItemStock = null;
            RefreshDetails = null;
            ImportAuditFileProgress = null;
            displayManager = null;
            RequestItemBatchInfo = null;
            RequestItemSerialNumberInfo = null;
            _context = null;

            base.Dispose();
            _detailManager.Dispose();
        }

        /// <summary>
        /// Asks the interface for batch data on the given lines. Returns Success true without
        /// asking when none of them need batches or nothing listens to RequestItemBatchInfo;
        /// otherwise Success is true only if the handler did not cancel.
        /// </summary>
        public FunctionResponse HandleBatch(List<DocumentDetail> details, bool forceShow = false, bool onlyEmpty = false, bool autoFill = false, bool alwaysShowWindow = false)
        {
            List<DocumentDetail> detailsWithBatch = CheckBatchMovementType(details, forceShow, onlyEmpty);
            // The whole document is filtered as well, so the handler gets batch lines from every
            // line, not only the requested ones.
            List<DocumentDetail> allDetailsWithBatch = CheckBatchMovementType(new List<DocumentDetail>(_document.Details), forceShow, onlyEmpty);

            FunctionResponse result = new FunctionResponse() { Success = true };

            // a mecânica actual obriga a enviar todos os detalhes; inclusive os que não tem linhas
            if (detailsWithBatch.Count > 0 && RequestItemBatchInfo != null)
            {
                result.Success = false;


                // Quando o documento já foi confirmado no logico não pode alterar nada do legado, 
                // a regra do fiscal não pode deixar alterar e no restaurante temos tudo e mais alguma coisa

                bool allowEdit = _document.IsNew || !_document.IsFiscalSaleDocument(true);

                // Request from interface
                ItemBatchInfoEventArgs e = new ItemBatchInfoEventArgs();
                // AllowEdit is true only for new documents or documents that are not fiscal sale
                // documents.
                e.Details = detailsWithBatch;
                e.AllDetails = allDetailsWithBatch;
                e.AllowEdit = allowEdit;
                e.DocumentType = DocType;
                e.OriginalBatches = _originalBatches;
                e.AlwaysShowWindow = alwaysShowWindow;

                // For consignment sales only ingoing and outgoing flows are passed on, and any
                // other flow leaves e.StockFlow at its default; other documents pass their stock
                // flow unchanged.
                if (_document.TypeEntity.StockBehaviour == (int)StockBehaviour.Consignment && IsSale)
                {
                    if (_document.TypeEntity.StockFlow == (int)StockFlow.ingoing)
                    {
                        e.StockFlow = StockFlow.ingoing;
                    }
                    else if (_document.TypeEntity.StockFlow == (int)StockFlow.outgoing)
                    {
                        e.StockFlow = StockFlow.outgoing;
                    }
                }
                else
                {
                    e.StockFlow = (StockFlow)_document.TypeEntity.StockFlow;
                }

                // Vamos sugerir para lotes que atualmente têm stock (outgoing) e para os ajustes
                e.AllowSugestion = (e.StockFlow == StockFlow.outgoing || e.StockFlow == StockFlow.inventory) && _document.IsNew;

                // Suggestions exist only for new documents with outgoing or inventory flow. Inside
                // that case, a default warehouse with AutoFillBatches turns on filling unknown
                // batches, and a document type with ForceAskBatches then turns both that and
                // AutoFill off, because it is applied last.
                if (e.AllowSugestion)
                {
                    e.AutoFill = autoFill;

                    // Check if we want to always fill in lots
                    int warehouseId = this._defaultWarehouseId;

                    // A default warehouse id of zero or less skips the warehouse lookup.
                    if (warehouseId > 0)
                    {
                        WarehouseBE warehouse = GlobalVars.GlobalListWarehouses.FirstOrDefault(x => x.Id == warehouseId);

                        if (warehouse != null && warehouse.AutoFillBatches)
                        {
                            e.FillUnknownBatch = true;
                        }
                    }

                    if (this._document.TypeEntity != null && this._document.TypeEntity.ForceAskBatches)
                    {
                        e.FillUnknownBatch = false;
                        e.AutoFill = false;
                    }
                }

                // The handler runs synchronously, and its Cancel flag decides the result.
                RequestItemBatchInfo(this, e);

                if (e.Cancel == false)
                {
                    result.Success = true;
                }
            }

            return result;
        }
        /// <summary>
        /// Returns the lines that need batch data; lines with quantity zero or below are left out.
        /// A line qualifies when its item has a batch type and the document's movement matches it
        /// or forceShow is set. A sales line with a batch type also qualifies when a reference
        /// comes from a document type whose stock flow is not none and whose behaviour is not
        /// Order. onlyEmpty limits both paths to lines without batches, and each line is added at
        /// most once.
        /// </summary>
        internal List<DocumentDetail> CheckBatchMovementType(List<DocumentDetail> details, bool forceShow = false, bool onlyEmpty = false)
        {
            List<DocumentDetail> detailsFiltered = new List<DocumentDetail>();

            foreach (DocumentDetail detail in details)
            {

                if (detail.Quantity <= 0)
                {
                    continue;
                }

                if (detail.Item.BatchType != null && (ItemTransactionValidator.CheckItemMovementType(_document, detail.Item.BatchType.MovementType) || forceShow))
                {
                    if ((onlyEmpty && detail.Batches.Count == 0) || !onlyEmpty)
                    {
                        detailsFiltered.Add(detail);

                        continue;
                    }
                }

                if (detail.Item.BatchType != null && detail is SalesDocumentDetail)
                {
                    if ((onlyEmpty && detail.Batches.Count == 0) || !onlyEmpty)
                    {
                        SalesDocumentDetail detailCasted = ((SalesDocumentDetail)detail);

                        if (detailCasted.DetailReferences != null && detailCasted.DetailReferences.Count > 0)
                        {
                            foreach (DocumentReferenceBE docRef in detailCasted.DetailReferences)
                            {
                                if (docRef.OriginDocIdentifier != null && docRef.OriginDocIdentifier.TypeEntity != null
                                    && docRef.OriginDocIdentifier.TypeEntity.StockFlow != (int)StockFlow.none
                                    && docRef.OriginDocIdentifier.TypeEntity.StockBehaviour != (int)StockBehaviour.Order
                                    )
                                {
                                    detailsFiltered.Add(detail);
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            return detailsFiltered;
        }

        /// <summary>
        /// Picks lines needing serial numbers with the same rules as CheckBatchMovementType, then
        /// asks the interface as HandleBatch does. Success is false only when some line qualifies,
        /// a listener exists and the handler cancels. validateAll is passed through to the handler
        /// unchanged.
        /// </summary>
        public FunctionResponse HandleSerialNumber(List<DocumentDetail> details, bool forceShow = false, bool validateAll = false, bool onlyEmpty = false)
        {
            FunctionResponse result = new FunctionResponse();
            result.Success = true;

            List<DocumentDetail> detailsWithSerialNumbers = new List<DocumentDetail>();

            foreach (DocumentDetail detail in details)
            {
                if (detail.Quantity <= 0)
                {
                    continue;
                }

                if (detail.Item.SerialNumberType != null && (ItemTransactionValidator.CheckItemMovementType(_document, detail.Item.SerialNumberType.MovementType) || forceShow))
                {
                    if ((onlyEmpty && detail.ListItemSerialNumber.Count == 0) || !onlyEmpty)
                    {
                        detailsWithSerialNumbers.Add(detail);
                        continue;
                    }
                }

                if (detail.Item.SerialNumberType != null && detail is SalesDocumentDetail)
                {
                    if ((onlyEmpty && detail.ListItemSerialNumber.Count == 0) || !onlyEmpty)
                    {
                        SalesDocumentDetail detailCasted = ((SalesDocumentDetail)detail);
                        

                        if (detailCasted.DetailReferences != null && detailCasted.DetailReferences.Count > 0)
                        {
                            foreach (DocumentReferenceBE docRef in detailCasted.DetailReferences)
                            {
                                if (docRef.OriginDocIdentifier != null && docRef.OriginDocIdentifier.TypeEntity != null
                                    && docRef.OriginDocIdentifier.TypeEntity.StockFlow != (int)StockFlow.none
                                    && docRef.OriginDocIdentifier.TypeEntity.StockBehaviour != (int)StockBehaviour.Order
                                    )
                                {
                                    detailsWithSerialNumbers.Add(detail);
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            if (detailsWithSerialNumbers != null && detailsWithSerialNumbers.Count > 0 && RequestItemSerialNumberInfo != null)
            {
                result.Success = false;

                // Quando o documento já foi confirmado no logico não pode alterar nada do legado, 
                // a regra do fiscal não pode deixar alterar e no restaurante temos tudo e mais alguma coisa

                bool allowEdit = _document.IsNew || !_document.IsFiscalSaleDocument(true);

                // Request from interface
                ItemSerialNumberInfoEventArgs e = new ItemSerialNumberInfoEventArgs();
                e.Details = detailsWithSerialNumbers;
                e.AllowEdit = allowEdit;
                // Serial-number requests always allow searching and editing extra fields;
                // AllowEdit still depends on the document state.
                e.ShowSearchSerialNumber = true;
                e.CanEditExtraFields = true;
                e.ValidateAll = validateAll;
                e.CurrentDocument = CurrentDocument;

                if (_document.TypeEntity.StockBehaviour == (int)StockBehaviour.Consignment && IsSale)
                {
                    if (_document.TypeEntity.StockFlow == (int)StockFlow.ingoing)
                    {
                        e.StockFlow = StockFlow.ingoing;
                    }
                    else if (_document.TypeEntity.StockFlow == (int)StockFlow.outgoing)
                    {
                        e.StockFlow = StockFlow.outgoing;
                    }
                }
                else
                {
                    e.StockFlow = (StockFlow)_document.TypeEntity.StockFlow;
                }

                RequestItemSerialNumberInfo(this, e);

                if (e.Cancel == false)
                {
                    result.Success = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Checks batches only when the QuantityBatchesWMS module is active and batches are
        /// requested per line; otherwise returns true. A line fails when the quantity in batches
        /// that have a key differs from its own quantity. Example: quantity 5 with batch A of 3 and
        /// an unkeyed batch of 2 sums to 3, so the batch request is raised. Null batch lists are
        /// not checked.
        /// </summary>
        public bool ValidateBatches()
        {
            // Validate Batches
            FunctionResponse result = new FunctionResponse() { Success = true };

            if (SolroMex.IsModuleActive(LicenseModules.QuantityBatchesWMS) && _document.TypeEntity.BatchesRequest == ExtraInfoRequestType.Detail)
            {
                bool invalidDetail = false;

                foreach (SalesDocumentDetail detail in _document.Details)
                {
                    if (detail.Item != null && detail.Item.BatchType != null && ItemTransactionValidator.CheckItemMovementType(_document, detail.Item.BatchType.MovementType))
                    {
                        if (detail.Batches != null)
                        {
                            if (detail.Batches.Sum(x => !string.IsNullOrEmpty(x.KeyId) ? x.Quantity : 0) != detail.Quantity)
                            {
                                invalidDetail = true;
                                break;
                            }
                        }
                    }

                    // Components are checked with the same rule, and the first mismatch in a line
                    // or component ends the scan.
                    if (detail.HasComponents)
                    {
                        bool componentCheckFailed = false;

                        foreach (DocumentDetail component in detail.Components)
                        {
                            if (component.Item != null && component.Item.BatchType != null && ItemTransactionValidator.CheckItemMovementType(_document, component.Item.BatchType.MovementType))
                            {
                                if (component.Batches != null)
                                {
                                    if (component.Batches.Sum(x => !string.IsNullOrEmpty(x.KeyId) ? x.Quantity : 0) != component.Quantity)
                                    {
                                        componentCheckFailed = true;
                                        break;
                                    }
                                }
                            }
                        }

                        if (componentCheckFailed)
                        {
                            invalidDetail = true;
                            break;
                        }
                    }
                }

                if (invalidDetail)
                {
                    // The request gets the top-level lines plus every component, each component
                    // tagged with its parent line's item key.
                    List<DocumentDetail> allDetails = new List<DocumentDetail>(_document.Details);

                    foreach (SalesDocumentDetail detail in _document.Details)
                    {
                        if (detail.HasComponents)
                        {
                            foreach (SalesDocumentDetailComponent component in detail.Components)
                            {
                                // Se não for colocmaos isto ele vai fazer a revalidação dos lotes, o que vai levar a substituir o asterisco atribuido aos componentes
                                component.ComponentBelongs = detail.ItemKeyId;
                                allDetails.Add(component);
                            }
                        }
                    }

                    // The result of the request becomes the result here; its error list is shown
                    // only when it failed and holds messages.
                    result = HandleBatch(allDetails);

                    if (result.Success == false && result.ErrorList.Count > 0)
                    {
                        result.ShowErrorMessage(true, false);
                    }
                }
                else
                {
                    result.Success = true;
                }
            }

            return result.Success;
        }

        /// <summary>
        /// Checks serial numbers only when the SerialNumbersWMS module is active and serial numbers
        /// are requested per line. The count of serial numbers must equal the quantity rounded up,
        /// e.g. a quantity of 2.5 needs 3. Components are not checked here.
        /// </summary>
        public bool ValidateSerialNumbers()
        {
            // Validate Serial Numbers
            FunctionResponse result = new FunctionResponse();

            if (SolroMex.IsModuleActive(LicenseModules.SerialNumbersWMS) && _document.TypeEntity.SerialNumbersRequest == ExtraInfoRequestType.Detail)
            {
                bool invalidDetail = false;

                foreach (SalesDocumentDetail detail in _document.Details)
                {
                    if (detail.Item != null && detail.Item.SerialNumberType != null && ItemTransactionValidator.CheckItemMovementType(_document, detail.Item.SerialNumberType.MovementType))
                    {
                        if (detail.ListItemSerialNumber != null)
                        {
                            if (detail.ListItemSerialNumber.Sum(x => x.Count) != (int)Math.Ceiling(detail.Quantity))
                            {
                                invalidDetail = true;
                                break;
                            }
                        }
                    }
                }

                if (invalidDetail)
                {
                    // All lines are passed, and HandleSerialNumber picks those that need serial
                    // numbers.
                    result = HandleSerialNumber(new List<DocumentDetail>(_document.Details));

                    if (result.Success == false && result.ErrorList.Count > 0)
                    {
                        result.ShowErrorMessage(true, false);
                    }
                }
                else
                {
                    result.Success = true;
                }
            }
            else
            {
                result.Success = true;
            }

            return result.Success;
        }

        /// <summary>
        /// Checks attributes only when the ItemAttributes module is active. Unlike the batch check
        /// it does not stop at the first failure: each line whose item has attributes but no
        /// AttributesHolder adds an error naming its item key, and all errors are shown together.
        /// Item and AttributeInfo are read on every line.
        /// </summary>
        public bool ValidateAttributes()
        {
            // Validate attributes
            FunctionResponse result = new FunctionResponse() { Success = true };

            if (SolroMex.IsModuleActive(LicenseModules.ItemAttributes))
            {
                foreach (SalesDocumentDetail detail in _document.Details)
                {
                    if (detail.Item.AttributeInfo.HasAttributes && string.IsNullOrEmpty(detail.AttributesHolder))
                    {
                        result.Success = false;
                        result.ErrorList.Add(Language.Translate(40979) + detail.ItemKeyId);
                    }
                }

                if (result.Success == false && result.ErrorList.Count > 0)
                {
                    result.ShowErrorMessage(true, false);
                }
            }

            return result.Success;
        }
    }
}
