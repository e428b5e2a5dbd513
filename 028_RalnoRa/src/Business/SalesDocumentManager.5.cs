using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using RalnoRa.Core;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Entities.Fiscal_Printers;
using RalnoRa.Entities.SAFT;
using RalnoRa.Entities.Treasury_Models;
using RalnoRa.Framework;
using RalnoRa.Security;
using RalnoRa.Utils;
using RalnoRa.Utils.Localization;

namespace RalnoRa.Business
{
    public partial class SalesDocumentManager : DocumentManager, IDisposable
    {
        public void ImportStockAuditFile(string path, string fileType)
        {
            // Only the literal values "xml" and "csv" are accepted, and the match is
            // case-sensitive. Any parse failure is shown to the user and ends the import before
            // the document changes.
            StockFile stockFile = null;
            List<string> logResults = new List<string>();

            try
            {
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
            catch (Exception e)
            {
                Log.Write(e);
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, "Erro ao importar ficheiro de inventário", "Ocorreu um erro ao importar o ficheiro:\n" + e.Message);
                return;
            }

            ObservableCollection<SalesDocumentDetail> newDetails = new ObservableCollection<SalesDocumentDetail>();
            HashSet<string> existingItemsKeys = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
            int existingDetailCount = _document.Details.Count;

            // A trailing line in the New state is the blank entry row. It is left out of the
            // count, so a document holding only that row does not trigger the append or replace
            // prompt.
            if (existingDetailCount >= 1 && _document.Details[_document.Details.Count - 1].State == DetailStateType.New)
                existingDetailCount--;

            MessageOption option = null;
            List<MessageOption> options = new List<MessageOption>()
                {
                    new MessageOption("Images/32x32/table_rows-add.png", Language.Translate(37720),
                        Language.Translate(37721), Language.Translate(37722)),
                    new MessageOption("Images/32x32/table_rows-remove-add.png", Language.Translate(37723),
                        Language.Translate(37724), Language.Translate(37725))
                };
            // The prompt is shown only when real lines exist. With no lines, option stays null,
            // neither branch below matches, and the imported lines become the whole document.
            if (existingDetailCount > 0)
            {
                option = MessageDispatcher.ShowOptionsMessage(true, Language.Translate(33827), Language.Translate(37556), Language.Translate(37557), options, options[0]);
                // A null option means the user cancelled the dialog, so the document is left
                // untouched.
                if (option == null)
                    return;
            }

            ItemStockProvider provider = new ItemStockProvider(_context);
            Dictionary<string, ItemStock> stockWarehouse = null;
            // Inventory documents read stock as of the document's reference date. Other flows read
            // current stock for the default warehouse.
            if (_document.TypeEntity.StockFlow == (int)StockFlowType.Inventory)
            {
                stockWarehouse = provider.GetAllForWarehouse(_defaultWarehouseId, _defaultTaxPointDate);
            }
            else
            {
                stockWarehouse = provider.GetAllForWarehouse(_defaultWarehouseId);
            }
            bool repeatedItemKeyId = false;
            bool allowAddItem = true;

            // Append keeps every saved line and records its item key. Any other choice (replace)
            // starts from an empty list, so existing lines are dropped when the document's details
            // are reassigned.
            if (option == options[0]) //Append
            {
                repeatedItemKeyId = true;

                foreach (var existingDetail in _document.Details)
                {
                    if (existingDetail.State != DetailStateType.New)
                    {
                        newDetails.Add(existingDetail);

                        // The set ignores case, so a file code that differs from an existing line
                        // only in case counts as already present.
                        if (!existingItemsKeys.Contains(existingDetail.ItemKeyId))
                            existingItemsKeys.Add(existingDetail.ItemKeyId);
                    }
                }
            }

            Stock stock;
            ItemBE item;
            List<Stock> notFoundItems = new List<Stock>();

            for (int i = 0; i < stockFile.Stock.Count; i++)
            {
                if (abx != null)
                    abx(this, new ProgressBarEventArgs(i + 1, stockFile.Stock.Count));

                stock = stockFile.Stock[i];
                item = null;
                // The in-memory item dictionary is tried first. The search by product number code
                // is used only when the product code is not found there.
                if (GlobalVars.GlobalDictionaryItems.ContainsKey(stock.ProductCode))
                    item = GlobalVars.GlobalDictionaryItems[stock.ProductCode];

                if (item == null)
                {
                    string hash = null;
                    item = _detailManager.FindItem(stock.ProductNumberCode, true, false, ref hash);
                }
                // Lines that are not found, not stock-controlled or discontinued are logged and
                // skipped, so one bad line never aborts the import.
                if (item == null)
                {
                    notFoundItems.Add(stock);
                    logResults.Add(Language.Translate(37813, stock.ProductCode));
                    continue;
                }
                else if (!item.StockControl)
                {
                    logResults.Add($"O produto '{item.KeyId}' não controla stock.");
                    continue;
                }
                else if (item.Discontinued)
                {
                    logResults.Add($"O produto '{item.KeyId}' não está marcado como descontinuado.");
                    continue;
                }

                // In append mode an item already on the document is skipped rather than
                // duplicated. The set is not updated inside this loop, so repeated codes within
                // the file itself are all added.
                if (repeatedItemKeyId)
                    allowAddItem = !existingItemsKeys.Contains(item.KeyId);

                if (allowAddItem && item.ItemType != (int)ItemType.Service && item.StockControl && !item.Discontinued)
                {
                    try
                    {
                        // The detail manager is reinitialised for every file line, so
                        // CurrentDetail is a new object each time before it is added to the list.
                        _detailManager.Init(false, false);       //Iniciar o detail manager
                        _detailManager.SetItem(item, false, false, false, false, true, new List<ItemAttributeElement>(), true, false);
                        _detailManager.SetQuantity(stock.ClosingStockQuantity, false);
                        // Items with no stock record in the warehouse get an empty stock object,
                        // so later code never sees a null CurrentStock.
                        if (stockWarehouse.ContainsKey(item.KeyId))
                            _detailManager.CurrentDetail.CurrentStock = stockWarehouse[item.KeyId];
                        else
                            _detailManager.CurrentDetail.CurrentStock = new ItemStock();
                        // Imported lines are marked Edit, not New, so they are not taken for the
                        // blank entry row.
                        _detailManager.CurrentDetail.State = DetailStateType.Edit;
                        newDetails.Add(_detailManager.CurrentDetail);
                    }
                    catch (Exception e)
                    {
                        logResults.Add(Language.Translate(37814, stock.ProductCode) + e.Message);
                    }
                }
            }

            // The list is swapped in one step, then totals are recalculated before the grid is
            // refreshed, so the refreshed view shows the updated totals.
            _document.Details = newDetails;
            Calculate();
            OnRefreshDetails();

            // Skipped and failed lines are reported together once the import has finished.
            if (logResults.Count > 0)
                MessageDispatcher.ShowMessageList<string>(Language.Translate(37815), Language.Translate(37797), logResults, MessageButton.OK, ViewMessageImage.Warning);
        }

        #region Events

        internal void OnPropertyChanged(string PropertyName)
        {
            this.RaisePropertyChanged(PropertyName);
        }

        public void OnRefreshDetails()
        {
            if (RefreshDetails != null)
                RefreshDetails(this, new EventArgs());
        }

        /// <summary>
        /// Atualizar os ids para o armazem principal a todas as linhas do documento
        /// </summary>
        public void UpdateDetailsWarehouseId()
        {
            for (int i = 0; i < _document.Details.Count; i++)
            {
                SalesDocumentDetail detail = _document.Details[i];
                detail.OriginWarehouse = _defaultWarehouseId;
                _detailManager.UpdateDetailStock(detail);
            }
            this.OnRefreshDetails();
        }

        /// <summary>
        /// Atualizar o vendedor para todas as linhas do documento
        /// </summary>
        public void UpdateDetailsSalesmanId()
        {
            for (int i = 0; i < _document.Details.Count; i++)
            {
                SalesDocumentDetail detail = _document.Details[i];
                detail.UserId = _document.SalesManId;
            }
            this.OnRefreshDetails();
        }

        /// <summary>
        /// Atualizar a data de referência de todas as linhas do documento
        /// </summary>
        public void UpdateDetailsTaxPointDate(bool recalculateQuantity)
        {
            var itemStockProvider = new ItemStockProvider(_context);

            for (int i = 0; i < _document.Details.Count; i++)
            {
                var detail = _document.Details[i];

                if (recalculateQuantity)
                {
                    //regulariza quantidades e taxpoint dos lotes
                    if (recalculateQuantity)
                    {
                        var stock = itemStockProvider.Get(detail.ItemKeyId, detail.OriginWarehouse, DateTimeExtensions.MinDate(detail.TaxPointDate, _defaultTaxPointDate), DateTimeExtensions.MaxDate(detail.TaxPointDate, _defaultTaxPointDate));

                        // Both dates bound the stock query so it covers only the gap between the
                        // line date and the document date. Moving the line later subtracts what
                        // became available in that gap, and moving it earlier adds it. Example:
                        // line on the 10th with quantity 50, document on the 15th, and 8 units
                        // available between them: moving the line to the 15th gives 58.
                        if (detail.TaxPointDate > _defaultTaxPointDate)
                            detail.Quantity -= stock.AvailableQuantity; // subtrai se a data da linha for maior que a data do documento, assim a quantidade inventariada na linha não é alterada
                        else
                            detail.Quantity += stock.AvailableQuantity; //incrementa se a data da linha for menor que a data do documento, assim a quantidade inventariada na linha não é alterada
                    }
                }

                // The date is set only after the quantity is adjusted, because the adjustment
                // reads the line's old date.
                detail.TaxPointDate = _defaultTaxPointDate;

                if (detail.Batches != null && detail.Batches.Count > 0)
                {
                    foreach (var batch in detail.Batches)
                    {
                        // Only batches not yet saved take the new date. Batches that already exist
                        // keep their entry date.
                        if (batch.IsNew)
                            batch.SystemEntryDate = detail.TaxPointDate;
                    }
                }

                _detailManager.UpdateDetailStock(detail);
            }

            // Totals depend on quantity, so they are recalculated only when quantities may have
            // changed.
            if (recalculateQuantity)
                Calculate();

            this.OnRefreshDetails();
        }

        public void SetDocumentClosedFlag(bool value)
        {
            var provider = new SalesDocumentProvider(_context);
            provider.SetDocumentClosedFlag(_document.Guid, value);
            _document.Closed = value;
        }

        /// <summary>
        /// Atualizar a data de referência da linha nova
        /// </summary>
        public void UpdateNewDetailTaxPointDate()
        {
            // Last() throws on an empty list, so this expects the document to hold at least one
            // line.
            SalesDocumentDetail newdetail = _document.Details.Last();
            if (newdetail != null && newdetail.State == DetailStateType.New)
            {
                newdetail.TaxPointDate = _defaultTaxPointDate;
                this.OnRefreshDetails();
            }
        }

        /// <summary>
        /// Atualizar daddos de stock histórico para todas as linhas do documento
        /// </summary>
        public void UpdateDetailsStock(bool justResetValidationFlag)
        {
            for (int i = 0; i < _document.Details.Count; i++)
            {
                SalesDocumentDetail detail = _document.Details[i];
                if (!justResetValidationFlag)
                {
                    _detailManager.UpdateDetailStock(detail);
                }
                detail.StockWasValidated = false;
            }
            this.OnRefreshDetails();
        }

        /// <summary>
        /// Atualizar os ids para o armazem destino a todas as linhas do documento
        /// </summary>
        public void UpdateDetailsDestinationWarehouseId()
        {
            for (int i = 0; i < _document.Details.Count; i++)
            {
                _document.Details[i].DestinationWarehouse = _destinationWarehouseId;
            }
            this.OnRefreshDetails();
        }

        /// <summary>
        /// Validar a data de referencia com as infos de stock
        /// </summary>
        private bool ValidateTaxPointDate()
        {
            // This starts at MaxValue, so a document with no normal ingoing lines checks against
            // the largest possible date.
            DateTime minTaxPointDate = DateTime.MaxValue;
            for (int i = 0; i < _document.Details.Count; i++)
            {
                // Only ingoing lines with normal stock behaviour count. The earliest such date
                // must not fall before an existing inventory.
                if (_document.Details[i].StockFlow == StockFlow.ingoing && _document.Details[i].StockBehavior == StockBehavior.Normal)
                {
                    if (_document.Details[i].TaxPointDate < minTaxPointDate)
                        minTaxPointDate = _document.Details[i].TaxPointDate;
                }
            }
            return ValidateTaxPointDate(minTaxPointDate);
        }

        /// <summary>
        /// Returns false when any inventory exists after the given date.
        /// </summary>
        public bool ValidateTaxPointDate(DateTime date)
        {
            ItemStockProvider provider = new ItemStockProvider(_context);
            return !provider.HasPosteriorInventories(date);
        }

        #endregion

        private void InitVoucher(decimal total, int deductibleAfter, int expirationDays)
        {

            // Use and expiry dates are whole days counted from the document creation date with the
            // time dropped. Example: created 1 Mar at 15:00 with deductibleAfter 2 gives a usage
            // date of 3 Mar at 00:00.
            Voucher issuedVoucher = new Voucher()
            {
                Guid = Guid.NewGuid(),
                DocSerieId = _document.Series,
                DocNumber = _document.Number,
                CreationDate = _document.CreateDate,
                CurrencyId = _document.Currency.Id,
                CurrencyRate = _document.Currency.EuroConvertionRate,
                DocGuid = _document.Guid,
                TotalValue = total,
                TypeEntity = _document.TypeEntity,
                DocTypeId = _document.Type,
                Deleted = _document.Deleted,
                UsageDate = _document.CreateDate.AddDays(deductibleAfter).Date,
                ExpirationDate = _document.CreateDate.AddDays(expirationDays).Date
            };

            _document.IssuedVoucher = issuedVoucher;
        }

        #region Properties

        public OptionRepeatItemStock RepeatedStockOption
        {
            get
            {
                return _repeatedStockOption;
            }
            set
            {
                _repeatedStockOption = value;
            }
        }

        #endregion

        /// <summary>
        /// Dispatch notify item stock
        /// </summary>
        /// <param name="e"></param>
        internal void OnNotifyRepeatedItemStock(NotifyRepeatedItemStockEventArgs e)
        {
            // If no handler is subscribed, the event args come back unchanged.
            if (RequestNotifyRepeatedItemStock != null)
            {
                RequestNotifyRepeatedItemStock(this, e);

                // An unhandled request resets the choice to None. A handled one is kept for later
                // repeats only when the user asked to reuse it.
                if (e.Handled)
                {
                    if (e.UseSameDefinition)
                        _repeatedStockOption = e.SelectedOption;
                }
                else
                {
                    e.SelectedOption = OptionRepeatItemStock.None;
                }
            }
        }

        //devolver true sempre que exista um artigo igual com a flag taxOverProfit = true
        internal bool HasSecondHandItems(Guid currentDetailGuid)
        {
            // Returns true when another line, not this one, is a tax-over-profit item that is
            // neither a service nor a composition.
            return _document.Details.FirstOrDefault(x => x.Item.TaxOverProfit == true && x.Guid != currentDetailGuid && x.Item.ItemType != (int)ItemType.Service && x.Item.ItemType != (int)ItemType.Composition) != null;
        }

        public void SetDocumentNature(DocumentNature documentNature)
        {
            _saleNature = documentNature;
        }

        #region IDisposable Members

        /// <summary>
        /// References and event handlers are cleared so subscribers are released. The manager must
        /// not be used after this call.
        /// </summary>
        public void Dispose()
        {
            _document = null;
            _saleNature = null;
            _currentTerminal = null;
            ShowEntityWarningMessage = null;
            RequestNotifyRepeatedItemStock = null;
            abw = null;
            RefreshDetails = null;
            abx = null;
            displayManager = null;
            RequestItemBatchInfo = null;
            RequestItemSerialNumberInfo = null;
            _context = null;
            _detailManager.Dispose();
        }

        #endregion

        public FunctionResponse HandleBatch(List<DocumentDetail> details, bool forceShow = false, bool onlyEmpty = false)
        {
            List<DocumentDetail> newDetails = CheckBatchMovementType(details, forceShow, onlyEmpty);

            // por defeito validação é success
            FunctionResponse response = new FunctionResponse() { Success = true };
            // Validation fails only when lines need batch data and a handler is subscribed.
            // Without a handler the result stays successful.
            if (newDetails.Count > 0 && RequestItemBatchInfo != null)
            {
                response.Success = false;
                // Batch data stays editable on a new document or on one that is not a fiscal sale
                // document.
                bool allowEdit = _document.IsNew || !_document.IsFiscalSaleDocument(true); //para já é sempre a novo , quando o documento for fiscalizado nao permitir editar
                // Batch suggestions are offered only on new outgoing documents.
                bool allowSugestion = _document.TypeEntity.StockFlow == (int)StockFlowType.Outgoing && _document.IsNew; // caso seja saida sugere os dados do lote

                ItemBatchInfoEventArgs args = new ItemBatchInfoEventArgs()
                {
                    Details = newDetails,
                    StockFlow = (StockFlow)_document.TypeEntity.StockFlow,
                    AllowEdit = allowEdit,
                    AllowSugestion = allowSugestion
                };

                RequestItemBatchInfo(this, args);

                // A cancelled dialog leaves the response as a failure.
                if (!args.Cancel)
                {
                    response.Success = true;
                }
            }

            return response;
        }

        internal List<DocumentDetail> CheckBatchMovementType(List<DocumentDetail> details, bool forceShow = false, bool onlyEmpty = false)
        {
            List<DocumentDetail> newDetails = new List<DocumentDetail>();

            foreach (DocumentDetail detail in details)
            {
                if (detail.Item.BatchType != null)//verificar tipo de movimento
                {
                    // forceShow includes the line even when the document's stock flow would not
                    // require batches for this movement type.
                    if (CheckItemMovementType(detail.Item.BatchType.MovementType) || forceShow)
                    {
                        // With onlyEmpty set, only lines with no batches yet are returned.
                        if ((onlyEmpty && detail.Batches.Count == 0) || !onlyEmpty)
                        {
                            newDetails.Add(detail);
                        }
                    }
                }
            }
            return newDetails;
        }

        /// <summary>
        /// Ignored stock flow and passive stock behaviour never ask for batch or serial data,
        /// whatever the item's movement type.
        /// </summary>
        private bool CheckItemMovementType(ItemMovementType movType)
        {
            if (_document.TypeEntity.StockFlow == (int)StockFlowType.Ignore) // se movimento de stock é ignore não valida nada
                return false;

            if (_document.TypeEntity.StockBehaviour == (int)StockBehaviorType.Passive)
                return false;

            // EntryAndExit matches any active flow. Entry matches only ingoing documents and Exit
            // only outgoing ones.
            if (movType == ItemMovementType.EntryAndExit)
                return true;

            if (_document.TypeEntity.StockFlow == (int)StockFlowType.Ingoing && movType == ItemMovementType.Entry)
                return true;

            if (_document.TypeEntity.StockFlow == (int)StockFlowType.Outgoing && movType == ItemMovementType.Exit)
                return true;

            return false;
        }

        /// <summary>
        /// valida artigos que sao tratados por nº série e por defeito pede a informação ficando na variavel cancel do evento RequestItemSerialNumberInfo
        /// </summary>
        /// <param name="details">lista de detalhes</param>
        /// <param name="forceShow">força o pedido de informação com base no tipo de tratamento</param>
        /// <param name="validateAll">valida todos, para importações</param>
        /// <returns>resposta </returns>
        public FunctionResponse HandleSerialNumber(List<DocumentDetail> details, bool forceShow = false, bool validateAll = false, bool onlyEmpty =false)
        {
            FunctionResponse response = new FunctionResponse() { Success = true };
            List<DocumentDetail> newDetails = new List<DocumentDetail>();

            foreach (DocumentDetail detail in details)
            {
                if (detail.Item.SerialNumberType != null)//verificar tipo de movimento
                {
                    if (CheckItemMovementType(detail.Item.SerialNumberType.MovementType) || forceShow)
                    {
                        if ((onlyEmpty && detail.ListItemSerialNumber.Count ==0) || !onlyEmpty)
                        {
                            newDetails.Add(detail);
                        }
                    }
                }
            }

            // Entra no pedido com qualquer artigo
            if (newDetails != null && newDetails.Count > 0 && RequestItemSerialNumberInfo != null)
            {
                response.Success = false;
                bool allowEdit = _document.IsNew || !_document.IsFiscalSaleDocument(true);
                ItemSerialNumberInfoEventArgs args = new ItemSerialNumberInfoEventArgs()
                {
                    Details = newDetails,
                    StockFlow = (StockFlow)_document.TypeEntity.StockFlow,
                    AllowEdit = allowEdit,
                    ShowSearchSerialNumber = true,
                    CanEditExtraFields = true,
                    ValidateAll = validateAll,
                    CurrentDocument = this.CurrentDocument
                };

                RequestItemSerialNumberInfo(this, args);

                if (!args.Cancel)
                {
                    response.Success = true;
                }
            }

            return response;
        }

        public bool ValidateBatches()
        {
            FunctionResponse response = new FunctionResponse() { Success = true };

            // Batches are checked only when the module is licensed and the document type asks for
            // them per line.
            if (SolroMex.IsModuleActive(License.LicenseModules.Batches) && _document.TypeEntity.BatchesRequest == ExtraInfoRequestType.Detail)
            {
                bool hasNotComplete = false;

                foreach (var detail in CurrentDocument.Details)
                {
                    if (detail.Item != null && detail.Item.BatchType != null && CheckItemMovementType(detail.Item.BatchType.MovementType) && detail.Batches != null)
                    {
                        // Batches with no key do not count. The keyed batch quantities must add up
                        // exactly to the line quantity. Example: line quantity 5, batches A=3 and
                        // an unkeyed 2 gives 3, which is incomplete.
                        decimal sum = detail.Batches.Sum(x => string.IsNullOrEmpty(x.KeyId) ? 0 : x.Quantity);

                        if (sum != detail.Quantity)
                        {
                            hasNotComplete = true;
                            break;
                        }
                    }
                }

                if (hasNotComplete)
                {
                    // When any line is incomplete, every line of the document is sent to the batch
                    // dialog, not only the failing ones.
                    response = HandleBatch(new List<DocumentDetail>(_document.Details), false, false);

                    if (!response.Success && response.ErrorList.Count > 0)
                        response.ShowErrorMessage(true);
                }
                else
                {
                    response.Success = true;
                }
            }

            return response.Success;
        }

        /// <summary>
        /// Validar se faltam nºs série por confirmar 
        /// </summary>
        /// <returns>resposta sucesso falso ou true</returns>
        public bool ValidateSerialNumbers()
        {
            FunctionResponse response = new FunctionResponse();

            if (SolroMex.IsModuleActive(License.LicenseModules.SerialNumbers) && _document.TypeEntity.SerialNumbersRequest == ExtraInfoRequestType.Detail)
            {
                bool hasNotComplete = false;

                foreach (var detail in CurrentDocument.Details)
                {
                    if (detail.Item != null && detail.Item.SerialNumberType != null && CheckItemMovementType(detail.Item.SerialNumberType.MovementType) && detail.ListItemSerialNumber != null)
                    {
                        // Each entry with any identifier counts as one unit.
                        int sum = detail.ListItemSerialNumber.Sum(x => (string.IsNullOrEmpty(x.Identifier1) && string.IsNullOrEmpty(x.Identifier2) && string.IsNullOrEmpty(x.Identifier2)) ? 0 : 1); // a quantidade pode ser null, o valor a somar é zero, caso contrário 1 por vereada

                        // The quantity is rounded up, so 2.5 units need 3 serial numbers.
                        if (sum != (int)Math.Ceiling(detail.Quantity))
                        {
                            hasNotComplete = true;
                            break;
                        }
                    }
                }

                if (hasNotComplete)
                {
                    // All lines go to the dialog, with default flags.
                    response = HandleSerialNumber(new List<DocumentDetail>(_document.Details));
                    if (!response.Success && response.ErrorList.Count > 0)
                        response.ShowErrorMessage(true);
                }
                else
                {
                    response.Success = true;
                }
            }
            else
            {
                response.Success = true;
            }

            return response.Success;
        }

        public bool ValidateAttributes()
        {
            FunctionResponse response = new FunctionResponse() { Success = true };

            if (SolroMex.IsModuleActive(License.LicenseModules.Attributes))
            {
                foreach (var detail in _document.Details)
                {
                    // Every line whose item has attributes must have its attributes set. All
                    // missing lines are collected before one message is shown.
                    if (detail.Item.AttributeInfo.HasAttributes && string.IsNullOrEmpty(detail.AttributesHolder))
                    {
                        response.Success = false;
                        response.ErrorList.Add("Necessário definir os atributos para o artigo " + detail.ItemKeyId);
                    }
                }

                if (!response.Success && response.ErrorList.Count > 0)
                    response.ShowErrorMessage(true);
            }

            return response.Success;
        }

        public void RaiseProperty(string property)
        {
            RaisePropertyChanged(property);
        }
    }

    public class EntityWarningMessageEventArgs : EventArgs
    {
        private Entity _entity;

        public EntityWarningMessageEventArgs(Entity entity)
        {
            _entity = entity;
        }

        public Entity Entity
        {
            get { return _entity; }
        }
    }

    public class OverDueDocumentsException : Exception
    {
        private List<DueDocument> _dueDocuments;

        public OverDueDocumentsException(List<DueDocument> documents)
            : base(Language.Translate(36473))
        {
            _dueDocuments = documents;
        }

        private bool _creditLimitexceeded = false;

        public OverDueDocumentsException(List<DueDocument> documents, bool CreditLimitExceeded)
            : base(Language.Translate(36473))
        {
            _dueDocuments = documents;
            _creditLimitexceeded = CreditLimitExceeded;
        }

        public List<DueDocument> DueDocuments
        {
            get { return _dueDocuments; }
        }
    }

    public class NotifyRepeatedItemStockEventArgs : EventArgs
    {
        private OptionRepeatItemStock _selectedOption;
        private bool _useSameDefinition;

        public NotifyRepeatedItemStockEventArgs()
        {
        }

        public bool Handled { get; set; }

        public OptionRepeatItemStock SelectedOption
        {
            get { return _selectedOption; }
            set { _selectedOption = value; }
        }

        public bool UseSameDefinition
        {
            get { return _useSameDefinition; }
            set { _useSameDefinition = value; }
        }

        public SalesDocumentDetail CurrentDetail { get; set; }

        public SalesDocumentDetail NewDetail { get; set; }

    }

    #region DocumentFieldSettings
    /*
        Estrutura serializável com as definições de configuração da grelha
        Tipo de documento
    */
    public class DocumentFieldSettings : IConfig
    {
        private XConfigDocumentsTypesBE _doc;
        private List<Column> _fields;

        private string _secondaryId = null;

        public DocumentFieldSettings()
        {

        }

        public DocumentFieldSettings(XConfigDocumentsTypesBE doc)
        {
            this._doc = doc;
        }

        public List<Column> Fields
        {
            get { return _fields; }
            set { _fields = value; }
        }

        public string Id
        {
            get { return "DocumentFieldSettings"; }
        }

        public string SecondaryId
        {
            get
            {
                // An explicit secondary id takes precedence. Otherwise the document type key is
                // used, which needs the constructor that takes a document type.
                if (!string.IsNullOrEmpty(_secondaryId))
                    return _secondaryId;

                return _doc.KeyId;
            }
            set { _secondaryId = value; }
        }

        public string Serialize()
        {
            // Only the column list is stored. The document type and the secondary id are not part
            // of the JSON.
            return Newtonsoft.Json.JsonConvert.SerializeObject(this._fields);
        }

        /// <summary>
        /// Returns false and logs the error on invalid JSON, leaving the field list unchanged.
        /// </summary>
        public bool Deserialize(string objectString)
        {
            try
            {
                this._fields = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Column>>(objectString);
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                Log.Write(ex.InnerException);
                return false;
            }
        }

    }
    #endregion

    public class SimplifiedInvoiceLimitExceededException : Exception
    {
        public SimplifiedInvoiceLimitExceededException(string message)
            : base(message)
        {
            ;
        }
    }

    public class InvalidApplicationCertification : Exception
    {
        public InvalidApplicationCertification(string message)
            : base(message)
        {
            ;
        }
    }

    public class TextInfoRequestEventArgs : CancelEventArgs
    {
        private string _title;
        private string _description;
        /// <summary>
        /// The default value of 200 is always overwritten by the constructor argument.
        /// </summary>
        private int _maxLength = 200;

        public TextInfoRequestEventArgs(string title, string description, int maxLength)
        {
            _title = title;
            _description = description;
            _maxLength = maxLength;
        }

        public string Title
        {
            get { return _title; }
        }

        public string Description
        {
            get { return _description; }
        }

        public string Data { get; set; }

        public int MaxLength
        {
            get { return _maxLength; }
        }
    }
}
