/*
 * Edits one item batch (lot) for a single document detail line and checks it against stock. The
 * constructor works out the stock rules from the detail's item, its origin warehouse and, for
 * sales lines, an origin document line. It hands them to an ItemBatchPresenter and starts a blank
 * batch through NewEntity. Typing an id into ItemBatchId asks the presenter for that batch. A
 * found batch is adopted through the ItemBatch setter; otherwise a new batch is started if
 * CanAddNewBatch permits. ItemBatch, SetItemBatch, SetItemBatchDirectly and SetItemBatchToShow
 * replace the model and set _maxQuantityFromBatch, which Validate, Error and the indexer later
 * use. SaveEntity appends the batch to the detail's Batches list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using RalnoRa.Utils;
using RalnoRa.Framework;
using RalnoRa.Entities;
using RalnoRa.GC.Core.Presenter;
using Newtonsoft.Json;
using static RalnoRa.Utils.Localization;
using RalnoRa.Business;
namespace RalnoRa.GC.Core.ViewModel
{

    /// <summary>
    /// Implements IDataErrorInfo, so bindings call Error and the string indexer to get messages for
    /// the Quantity and ItemBatchId columns.
    /// </summary>
    public class ItemBatchViewModel : EntityViewModel<ItemBatch>, IDataErrorInfo
    {
        /// <summary>
        /// Tells a batch being created apart from one adopted from the presenter. It is set by
        /// NewEntity and by a failed id lookup, and cleared when a batch is adopted. CanAddNewBatch
        /// and the stock checks in Validate, Error and the indexer all read it.
        /// </summary>
        private bool _isNew;
        /// <summary>
        /// Read only through IsLast, and only while secondary fields are not editable.
        /// </summary>
        private bool _isLast;
        private ItemBatch _batch;
        private bool _hasDuplicate;
        /// <summary>
        /// Upper bound on Quantity in Validate, Error and the indexer. It comes from the
        /// constructor (default 999999999), the MaxQuantity setter or UpdateMaxQuantity.
        /// </summary>
        private decimal _maxQuantity;
        private ItemBE _item;       
        private string _attributeCode;
        private DocumentDetail _detail;
        private StockFlow _stockFlow;
        private bool _controlStock;
        private ItemMovementType _itemMovementType;
        private bool _allowNegativeStock;
        /// <summary>
        /// Stock quantity of the selected batch as the presenter reported it, or as copied in the
        /// direct and display paths. For exit-stock batch items without negative stock, a Quantity
        /// above it is rejected.
        /// </summary>
        private decimal _maxQuantityFromBatch;
        private int _warehouse;
        private ItemBatchPresenter _presenter;
        private IEnumerable<object> _allowedPropertyValues;
        private bool _allowEditSecondaryFields;
        /// <summary>
        /// Stays Guid.Empty unless a sales line has a qualifying origin line in a stock-moving
        /// document. It goes to the presenter and into the stock key.
        /// </summary>
        private Guid _originBodyGuid = Guid.Empty;

        private EDocumentType _documentType;

        //se os dados deste dicionario forem passado aqui, então a distribuição deverá ser limitada a estes resultados
        private Dictionary<BatchStockKey, decimal> _originalBatches;

        //a chave de lote que estamos a trabalhar de momento
        private BatchStockKey _actualBatchStockKey;

        /// <summary>
        /// Every stock rule is derived here only when detail is not null. With a null detail only
        /// the batch type list and extra fields are loaded, and _batch stays null.
        /// </summary>
        public ItemBatchViewModel(StockFlow stockFlow, DocumentDetail detail, EDocumentType documentType, decimal maxQuantity = 999999999, bool allowEditSecondaryFields = false, Dictionary<BatchStockKey, decimal> originalBatches = null)
        {
            _documentType = documentType;
            _originalBatches = originalBatches;

            // A transfer is treated as an entry. CanAddNewBatch then does not block unknown ids,
            // and the exit-stock quantity checks do not apply.
            if (stockFlow == StockFlow.StockTransfer) { stockFlow = StockFlow.EntryStock; }

			if (detail != null)
			{
				_detail = detail;
				_item = _detail.Item;
				_stockFlow = stockFlow;
				_maxQuantity = maxQuantity;
				_allowEditSecondaryFields = allowEditSecondaryFields;
				// Only ItemMovementType.Batch turns on the per-batch stock checks used throughout
				// the class.
				_itemMovementType = this._item.BatchType.MovementType;
                // The origin warehouse scopes every presenter lookup and the stock key.
                _warehouse = detail.OriginWarehouse;

                #region Negative stock permission
                //validar se está autorizado vender em stock negativo
                if (this._item.NegativeStockPermission == 1)
                {
                    // An item value of 1 forces negative stock on and a value of 2 forces it off,
                    // whatever the warehouse says.
                    _allowNegativeStock = true;
                }
                else if (this._item.NegativeStockPermission == 2)
                {
                    _allowNegativeStock = false;
                }
                else
                {
                    // Any other item value defers to the origin warehouse. If that warehouse is
                    // not in GlobalListWarehouses, or does not allow negative stock,
                    // _allowNegativeStock keeps its default of false.
                    var armazem = GlobalVars.GlobalListWarehouses.FirstOrDefault(x => x.Id == _detail.OriginWarehouse);
                    if (armazem != null)
                    {
                        if (armazem.AllowNegativeStock)
                        {
                            _allowNegativeStock = true;
                        }
                    }
                }
                #endregion
                #region Atributo
                if (_detail.AttributesInfo != null)
                {
                    // The attribute key scopes batch lookups, fills GetKey and becomes the
                    // AttributeCode of new batches. It is empty when the line has no attribute
                    // info.
                    _attributeCode = ItemAttributeElement.GetKey(_detail.AttributesInfo.Attributes);
                }
                else
                {
                    _attributeCode = string.Empty;
                }
                #endregion
                // When the item does not control stock, CanAddNewBatch accepts any id and the
                // checks against batch stock are skipped.
                _controlStock = _item.StockControl;

                #region Descobrir o temp de origem, de momento só na venda
                // Only sales lines are searched for an origin. The reference must point to this
                // line as destination and be a Conversion or a ReferenceOrigin.
                if (_detail is SalesDocumentDetail)
                {
                    SalesDocumentDetail sddetail = (SalesDocumentDetail)_detail;

                    if (sddetail.DetailReferences != null && sddetail.DetailReferences.Count > 0)
                    {
                        //aqui só pode existir um documento
                        var dr = sddetail.DetailReferences.FirstOrDefault(x => x.DestinationBodyGuid == sddetail.Guid && (x.RelationType == DocumentRelationType.Conversion || x.RelationType == DocumentRelationType.ReferenceOrigin));

                        // The origin line is kept only when its document type's StockBehaviour is
                        // not 1 and its StockFlow is not none. Otherwise the origin stays
                        // Guid.Empty.
                        if (dr != null)
                        {
                            //verificar se o documento tem permissão stock
                            if (dr.OriginDocIdentifier.TypeEntity.StockBehaviour != 1 &&
                                dr.OriginDocIdentifier.TypeEntity.StockFlow != (int)StockFlow.none)
                            {
                                _originBodyGuid = dr.OriginBodyGuid;
                            }
                        }
                    }
                }
                #endregion

                // Groups item, warehouse, attribute and origin into one key, which goes to the
                // presenter together with _originalBatches.
                _actualBatchStockKey = new BatchStockKey();
                _actualBatchStockKey.ItemKeyId = _item.KeyId;
                _actualBatchStockKey.Warehouse = _warehouse;
                _actualBatchStockKey.AttributeKey = _attributeCode;
                _actualBatchStockKey.OriginBodyGuid = _originBodyGuid;




                // The two calls differ only in the origin argument: null is passed instead of
                // Guid.Empty when no origin line was found.
                if (_originBodyGuid == Guid.Empty)
                    _presenter = new ItemBatchPresenter
                     (
                        _item.KeyId,
                        _attributeCode,
                        _stockFlow,
                        _controlStock,
                        _itemMovementType,
                        _warehouse,
                        _allowNegativeStock,
                        null,
                        _originalBatches,
                        _actualBatchStockKey
                    );
                else
                    _presenter = new ItemBatchPresenter
                     (
                        _item.KeyId,
                        _attributeCode,
                        _stockFlow,
                        _controlStock,
                        _itemMovementType,
                        _warehouse,
                        _allowNegativeStock,
                        _originBodyGuid,
                        _originalBatches,
                        _actualBatchStockKey
                    );

                // _batch is still null here, so the quantity starts at 0 and NewEntity replaces
                // it. Example: with the default maxQuantity the new batch gets 999999999; with
                // maxQuantity 0 and a detail quantity of 5 it gets 5.
                NewEntity(null);
            }
            // Batch types offered by the property filter through AllowedPropertyValues. This list
            // is loaded even when detail is null.
            _allowedPropertyValues = GlobalVars.GlobalBatchTypes.Values.ToList().Cast<object>();

            // Runs after NewEntity, so _batch is already set whenever a detail was given.
            EntityExtraFieldHelper.Load(this);

        }

        /// <summary>
        /// Reports false whenever secondary fields are editable, whatever value was stored.
        /// </summary>
        public bool IsLast
        {
            get {
                if (_allowEditSecondaryFields)
                { return false; }
                return _isLast; }
            set
            {
                _isLast = value;
                RaisePropertyChanged("IsLast");
            }
        }

        /// <summary>
        /// The setter ignores empty values and the current id. It tries to adopt an existing batch
        /// first and otherwise starts a new one under the typed id.
        /// </summary>
        public string ItemBatchId
        {
            get { return _batch.KeyId; }
            set
            {
                if (!string.IsNullOrEmpty(value) && value != _batch.KeyId)
                {
                    #region Tenta buscar o lote por id
                    // The lookup is scoped by the line's item, its attribute key and its origin
                    // warehouse.
                    var batch = _presenter.Get(value, _detail.ItemKeyId, _attributeCode, _warehouse);
                    if (batch != null)
                    {
                        //validar se não é um lote de stock negativo
                        if (!GlobalVars.IsOffline)
                        {
                            // Online only, for an exit of a stock-controlled batch item. A batch
                            // with zero or negative stock is refused unless negative stock is
                            // allowed. The change notification makes the view reread the unchanged
                            // KeyId.
                            if (_controlStock && _stockFlow == StockFlow.ExitStock && _itemMovementType == ItemMovementType.Batch)
                            {
                                if (!_allowNegativeStock && batch.Quantity <= decimal.Zero)
                                {
                                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(39590), Language.Translate(39689));
                                    this.RaisePropertyChanged("ItemBatchId");
                                    return;
                                }
                            }
                        }

                        // Adoption goes through the ItemBatch setter, which copies the batch and
                        // reconciles its quantity.
                        ItemBatch = batch;
                        return;
                    }
                    #endregion
                    #region Cria novo lote
                    // Set before CanAddNewBatch is read, because its exit-stock rule depends on
                    // _isNew.
                    this._isNew = true;

                    // On refusal the warning depends on offline mode, and the batch keeps its old
                    // KeyId.
                    if (!this.CanAddNewBatch)
                    {
                        if (GlobalVars.IsOffline)
                            MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(39590), Language.Translate(42248));
                        else
                            MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(39590), Language.Translate(39690));

                     //'Não foi possível encontrar o lote. Verifique se o lote existe ou se selecionou o artigo correcto'


                        this.RaisePropertyChanged("ItemBatchId");
                        // Restores the flag from the current batch, since no new batch was
                        // started.
                        this._isNew = this._batch.IsNew;
                        return;
                    }

                    if (_isNew)
                    {
                        // NewEntity keeps the current quantity, resets type and dates and marks
                        // the batch new. Only then is the typed id written in.
                        NewEntity(null);
                        this._batch.KeyId = value;

                        // The view rebinds to the replaced model and rechecks which fields can be
                        // edited.
                        this.RaisePropertyChanged("ItemBatch");

                        this.RaisePropertyChanged("CanEditBatch");
                        this.RaisePropertyChanged("CanEditBatchProductionDate");
                    }
                    #endregion
                }
            }
        }

        public string MaskCulture
        {
            // Name of the current thread's culture, such as "pt-PT", for the view's numeric mask.
            get { return Thread.CurrentThread.CurrentCulture.Name; }
        }

        public string ItemKeyId
        {
            get { return _detail.Item.KeyId; }
        }

        /// <summary>
        /// Writes straight into the batch and raises no notification. Checks happen through the
        /// IDataErrorInfo members.
        /// </summary>
        public decimal Quantity
        {
            get { return _batch.Quantity; }
            set
            {
                _batch.Quantity = value;
            }
        }

        /// <summary>
        /// Setting it raises no notification and triggers no revalidation.
        /// </summary>
        public decimal MaxQuantity
        {
            get { return _maxQuantity; }
            set
            {
                _maxQuantity = value;
                
            }
        }

        /// <summary>
        /// A null value is ignored. Offline, the batch is copied but the current quantity is kept;
        /// there is no presenter lookup and no notification, and _isNew and the model are left as
        /// they were.
        /// </summary>
        public ItemBatch ItemBatch
        {
            get { return _batch; }
            set
            {
                if (value != null)
                {
                    if (GlobalVars.IsOffline)
                    {
                        decimal qtd1 = _batch.Quantity;
                        // The JSON round trip builds a separate object graph, so later edits do
                        // not touch the instance that was passed in.
                        _batch = JsonConvert.DeserializeObject<ItemBatch>(JsonConvert.SerializeObject(value));
                        _batch.Quantity = qtd1;
                    }
                    else
                    {
                        decimal originalQuantity = _batch.Quantity;

                        _batch = JsonConvert.DeserializeObject<ItemBatch>(JsonConvert.SerializeObject(value));
                        // Online, stock quantity from the presenter replaces the copied quantity
                        // when the batch is found. That value also becomes the exit limit.
                        var bdData = _presenter.Get(_batch);

                        if (bdData != null)
                        {
                            _batch.Quantity = bdData.Quantity;
                        }

                        _maxQuantityFromBatch = _batch.Quantity;

                        // For exits and production output of stock-controlled batch items: with
                        // stock 10 and a current quantity of 4, the quantity stays 4. With stock 3
                        // and a current quantity of 4, the quantity stays 3 and CheckQuantity is
                        // invoked. With negative stock allowed and stock at or below 0, the
                        // quantity of 4 is kept.
                        if (_controlStock && (_stockFlow == StockFlow.ExitStock || _stockFlow == StockFlow.ProductionOutput) && _itemMovementType == ItemMovementType.Batch)
                        {
                            if (_allowNegativeStock && _batch.Quantity <= decimal.Zero)
                            {
                                _batch.Quantity = originalQuantity;
                            }
                            else if (_batch.Quantity >= originalQuantity)
                            {
                                _batch.Quantity = originalQuantity;
                            }
                            else
                            {
                                this.CheckQuantity();
                            }
                        }
                        else
                        {
                            // Other flows, or items not controlled by batch stock, keep the
                            // quantity that was already entered.
                            _batch.Quantity = originalQuantity;
                        }


                        // The adopted batch counts as existing from now on, so the exit-stock
                        // quantity rules and the CanAddNewBatch restriction apply to it.
                        this._isNew = false;
                        this.SetModel(this._batch);

                        this.RaisePropertyChanged("ItemBatch");
                        this.RaisePropertyChanged("ItemBatchId");
                        this.RaisePropertyChanged("Quantity");

                        this.RaisePropertyChanged("CanEditBatch");
                        this.RaisePropertyChanged("CanEditBatchProductionDate");
                    }                    
                }
            }
        }

        //usado para descobrir lote, depois de foi usado o 
        //SetItemBatch
        //mas desta vez quer mostrar tudo com aquela quantidade
        public void SetItemBatchToShow(ItemBatch itemBatch)
        {
            // Unlike the other setters, this does no copy and no presenter lookup and raises no
            // notifications. The given instance itself becomes the model, and its quantity becomes
            // the limit.
            this._maxQuantityFromBatch = itemBatch.Quantity;
            this._batch = itemBatch;
            this._isNew = false;
            this.SetModel(this._batch);
        }

        public Guid OriginBodyGuid
        {
            get { return _originBodyGuid; }
        }


        /// <summary>
        /// Works like the online ItemBatch setter but also runs offline. It clamps only for
        /// stock-controlled exits and never calls CheckQuantity: with stock 10 and a current
        /// quantity of 4 the result is 4, and with stock 3 it stays 3. Movement type and
        /// negative-stock permission are not consulted here.
        /// </summary>
        public void SetItemBatch(ItemBatch batch)
        {
            if (batch != null)
            {
                decimal actualQuantity = this._batch.Quantity;

                this._batch = JsonConvert.DeserializeObject<ItemBatch>(JsonConvert.SerializeObject(batch));
                var bdData = _presenter.Get(_batch);

                if (bdData != null)
                {
                    _batch.Quantity = bdData.Quantity;
                }

                _maxQuantityFromBatch = _batch.Quantity;

                if (this._controlStock)
                {
                    if (this._stockFlow == StockFlow.ExitStock && _batch.Quantity >= actualQuantity)
                    {
                        _batch.Quantity = actualQuantity;
                    }
                }

                this._isNew = false;
                this.SetModel(this._batch);

                this.RaisePropertyChanged("ItemBatch");
                this.RaisePropertyChanged("ItemBatchId");
                this.RaisePropertyChanged("Quantity");
                this.RaisePropertyChanged("CanEditBatch");
                this.RaisePropertyChanged("CanEditBatchProductionDate");

            }
            
        }

        //Este metodo nao faz os calculos com o original
        public void SetItemBatchDirectly( ItemBatch batch)
        {
            if (batch != null)
            {
                this._batch = JsonConvert.DeserializeObject<ItemBatch>(JsonConvert.SerializeObject(batch));
                this._maxQuantityFromBatch = _batch.Quantity;

                this._isNew = false;
                this.SetModel(this._batch);

                this.RaisePropertyChanged("ItemBatch");
                this.RaisePropertyChanged("ItemBatchId");
                this.RaisePropertyChanged("Quantity");
                this.RaisePropertyChanged("CanEditBatch");
                this.RaisePropertyChanged("CanEditBatchProductionDate");
            }

        }

        /// <summary>
        /// Updated only when the indexer is evaluated for "ItemBatchId".
        /// </summary>
        public bool HasDuplicate
        {
            get { return _hasDuplicate; }
        }

        /// <summary>
        /// Editable secondary fields always allow editing. Otherwise the answer follows the model's
        /// own IsNew flag, not the _isNew field.
        /// </summary>
        public bool CanEditBatch
        {
            get
            {
                if (_allowEditSecondaryFields)
                { return true; }

                if (!_batch.IsNew)
                { return false; }

                return true;
            }
        }

        /// <summary>
        /// A batch that cannot be edited still lets a missing production date be filled in.
        /// </summary>
        public bool CanEditBatchProductionDate
        {
            get
            {
                if (!CanEditBatch)
				{
                    if (!_batch.ProductionDate.HasValue)
                    {
                        return true;
                    }
                }
                return CanEditBatch;
            }
        }

        public bool AllowEditSecondaryFields
        {
            get { return this._allowEditSecondaryFields; }
            set
            {
                this._allowEditSecondaryFields = value;
            }
        }

        /// <summary>
        /// Returns false offline. Items without stock control accept any new id. A stock-controlled
        /// item is refused only when negative stock is forbidden, movement is per batch, _isNew is
        /// set and the flow is not EntryStock. Exits and production output therefore cannot invent
        /// batch ids.
        /// </summary>
        public bool CanAddNewBatch
		{
			get
            {
                if (GlobalVars.IsOffline)
                {
                    return false;
                }
                else
                {
                    if (!_controlStock)
                    {
                        #region Artigo não controla stock pode criar qualquer lote
                        return true;
                        #endregion
                    }
                    else
                    {
                        #region Artigo controla stock
                        if (_controlStock && !_allowNegativeStock && _itemMovementType == ItemMovementType.Batch && _isNew && _stockFlow != StockFlow.EntryStock)
                        {
                            //não pode vender stock com stock 0 e com negativo não permitido
                            #region Sem permissão continua
                            return false;
                            #endregion
                        }
                        else
                        {
                            #region Com stock negativo pode continuar
                            return true;
                            #endregion
                        }
                        #endregion
                    }
                }
			}
		}

        /// <summary>
        /// Decimal places come from the configuration for the document type. For example, 3 sales
        /// decimals give "###,###,###,###,###,##0.000". Any other document type uses the general
        /// QuantityDecimalsPlaces setting.
        /// </summary>
        public string QuantityMask
        {
            get
            {
                if(_documentType == EDocumentType.Sales)
                {
                    return string.Format("###,###,###,###,###,##0.{0}",new string('0', GlobalVars.GlobalXConfigBE.OtherConfigurations.SalesQuantityDecimalsPlaces));
                }
                else if(_documentType == EDocumentType.Purchase)
                {
                    return string.Format("###,###,###,###,###,##0.{0}", new string('0', GlobalVars.GlobalXConfigBE.OtherConfigurations.PurchaseQuantityDecimalsPlaces));
                }
                else if(_documentType == EDocumentType.Stock)
                {
                    return string.Format("###,###,###,###,###,##0.{0}", new string('0', GlobalVars.GlobalXConfigBE.OtherConfigurations.StockQuantityDecimalsPlaces));
                }

                return string.Format("###,###,###,###,###,##0.{0}", new string('0', GlobalVars.GlobalXConfigBE.OtherConfigurations.QuantityDecimalsPlaces));
            }
        }


        public string ItemAttributeHolder
        {
            get { return this._detail.AttributesHolder; }
        }

        /// <summary>
        /// Called by the indexer with GetKey() and the batch id. A true result marks the id as a
        /// duplicate.
        /// </summary>
        public FindItemBatchDelegate FindItemBatch { get; set; }

        /// <summary>
        /// Base validation runs first. Only the first failing batch rule is appended, in this
        /// order: missing id, quantity, required dates, minimum expiry, then past expiry. The
        /// unknown-batch id skips every rule after the id check.
        /// </summary>
        public FunctionResponse Validate()
        {
            FunctionResponse response = this.Validate(null);

            if(string.IsNullOrEmpty(this._batch.KeyId))
            {
                response.AppendError(this._batch.ItemKeyId + " - " + Language.Translate(39637));
            }
            else
            {
                if (!string.IsNullOrEmpty(this._batch.KeyId) && this._batch.KeyId == Constant.UnknownBatchKeyId)
                {
                    return response;
                }

                // Example: with _maxQuantity 10, a quantity of 12 reports the message formatted
                // with 10. For per-batch exits without negative stock, a quantity above the batch
                // stock is also rejected, but only for batches that are not new.
                if (_batch.Quantity <= decimal.Zero)
                {
                    response.AppendError(this._batch.ItemKeyId + " - " + Language.Translate(39635));
                }
                else if (_batch.Quantity > _maxQuantity)
                {
                    response.AppendError(this._batch.ItemKeyId + " - " + string.Format(Language.Translate(39636), _maxQuantity));
                }
                else if (_controlStock && !_isNew && _stockFlow == StockFlow.ExitStock && _itemMovementType == ItemMovementType.Batch &&
                    !_allowNegativeStock && _batch.Quantity > _maxQuantityFromBatch)
                {
                    response.AppendError(this._batch.ItemKeyId + " - " + Language.Translate(39737));
                }
                else
                {
                    //validar o lote
                    if (_batch.BatchType != null && _batch.BatchType.HasExpirationDate && !_batch.ExpirationDate.HasValue)
                    {
                        response.AppendError(this._batch.ItemKeyId + " - " + Language.Translate(39638));
                    }
                    else if (_batch.BatchType != null && _batch.BatchType.HasProductionDate && !_batch.ProductionDate.HasValue)
                    {
                        response.AppendError(this._batch.ItemKeyId + " - " + Language.Translate(39639));
                    }
                    else
                    {



                        // Only entries, judged by the detail's own StockFlow, must meet the
                        // minimum shelf life. Example: with 30 minimum days, an expiry date before
                        // now plus 30 days fails.
                        if (_detail.StockFlow == StockFlow.EntryStock &&
                            _batch.BatchType != null && _batch.BatchType.HasExpirationDate &&
                            _batch.BatchType.MinimumExpirationDays > 0)
                        {
                            DateTime minimumExpirationDate = DateTime.Now.AddDays(_batch.BatchType.MinimumExpirationDays);

                            if (minimumExpirationDate > _batch.ExpirationDate)
                            {
                                // Administrators may confirm the short expiry. Answering No fails
                                // the result without adding a message, and either way the
                                // past-expiry check is skipped.
                                if (SystemSettings.CurrentUser.IsAdmin)
                                {
                                    var result = MessageDispatcher.Show(Language.Translate(40250), Language.Translate(39314), MessageButton.YesNo, MessageImage.Question, MessageResult.No);

                                    if (result == MessageResult.No)
                                    {
                                        response.Success = false;
                                    }
                                }
                                else
                                {
                                    response.AppendError(this._batch.ItemKeyId + " - " + string.Format(Language.Translate(39640), _batch.BatchType.MinimumExpirationDays));
                                }

                                return response;
                            }


                            
                        }
                        // Compares dates only, so a batch that expires today passes. The
                        // required-date rule above guarantees ExpirationDate has a value here.
                        if (_batch.BatchType != null && _batch.BatchType.HasExpirationDate && _batch.ExpirationDate.Value.Date < DateTime.Now.Date)
                        {
                            if(_batch.BatchType.ExpirationOption == BatchExpirationOption.NotPermit || _batch.BatchType.ExpirationOption == BatchExpirationOption.Warn)
                            {
                                // The prompt appears for Warn, or for administrators under
                                // NotPermit. Non-administrators under NotPermit get an error.
                                // Other ExpirationOption values are not checked.
                                if(SystemSettings.CurrentUser.IsAdmin || _batch.BatchType.ExpirationOption == BatchExpirationOption.Warn)
                                {
                                    var result = MessageDispatcher.Show(Language.Translate(40251), Language.Translate(39314), MessageButton.YesNo, MessageImage.Question, MessageResult.No);
                                    if(result == MessageResult.No)
                                    {
                                        response.Success = false;
                                        return response;
                                    }
                                }
                                else
                                {
                                    response.AppendError(this._batch.ItemKeyId + " - " + Language.Translate(40252));
                                }
                            }
                           
                        }
                    }
                }
            }
            return response;
        }

        /// <summary>
        /// Identifies the detail line for duplicate checks by its Guid, its ComponentBelongs for
        /// component lines and its attribute key.
        /// </summary>
        public BatchInfoKey GetKey()
        {
            BatchInfoKey key = new BatchInfoKey();
            key.DetailGuid = _detail.Guid.ToString();

            if (_detail is SalesDocumentDetailComponent)
            {
                SalesDocumentDetailComponent cmp = (SalesDocumentDetailComponent)_detail;
                key.ComponentBelongs = cmp.ComponentBelongs;
            }

            if (_detail.AttributesInfo != null)
            {
                key.AttributeKey = ItemAttributeElement.GetKey(_detail.AttributesInfo.Attributes);
            }

            return key;
        }

        /// <summary>
        /// Example: detail quantity 10, sum 7 and this batch's quantity 3 give 10 - 7 + 3 = 6.
        /// </summary>
        public void UpdateMaxQuantity(decimal sum)
        {
            _maxQuantity = _detail.Quantity - sum + _batch.Quantity;
        }

        #region IEntityViewModel<ItemBatch> Members

        /// <summary>
        /// Exposes the _isNew field, which is separate from the model's own IsNew.
        /// </summary>
        public override bool IsNew
        {
            get
            {
                return _isNew;
            }
            protected set
            {
                _isNew = value;
            }
        }

        public override string Title
        {
            get {
                //{?41505?}'Selecione o lote'
                return Language.Translate(41505); }
        }

        public override Type ModelType
        {
            get { return typeof(ItemBatch); }
        }

        public override object BaseModel
        {
            get { return _batch; }
        }

        public override ItemBatch Model
        {
            get { return _batch; }
        }

        public override PresenterBase BasePresenter
        {
            get { return this._presenter; }
        }

        protected override bool AllowExtraFieldsConfig
        {
            get { return true; }
        }

        #endregion

        #region EntityExtraFieldViewModel Members

        /// <summary>
        /// Returns the batch Guid, or an empty array when no batch exists, as with a null detail.
        /// </summary>
        public override string[] BindingEntityKeysValues
        {
            get {

                if(_batch != null)
                {
                    return new string[] { _batch.Guid.ToString() };
                }

                
                return new string[] { };
                
            }
        }

        public override PresenterBase<ItemBatch> Presenter
        {
            get { return _presenter; }
        }

        public override bool CanCloseRecord()
        {
            return true;
        }

        /// <summary>
        /// The extra fields are registered as a single record for this entity.
        /// </summary>
        public override ExtraFieldRegistryType ExtraFieldRegistryType
        {
            get { return ExtraFieldRegistryType.Single; }
        }

        #endregion

        #region IPropertyFilterable Members

        /// <summary>
        /// Batches can be filtered by batch type: the int Id is the value, Description is the
        /// display text, and the filter applies to the BatchType.Id path.
        /// </summary>
        public override bool AllowPropertyFilter
        {
            get { return true; }
        }

        public override Type PropertyType
        {
            get { return typeof(BatchType); }
        }

        public override Type PropertyValueType
        {
            get { return typeof(int); }
        }

        public override string PropertyValueMember
        {
            get { return "Id"; }
        }

        public override string PropertyDisplayMember
        {
            get { return "Description"; }
        }

        public override string PropertyDescription
        {
            get {
                //{?39691?}'Tipo de lote'
                return Language.Translate(39691); }
        }

        public override string PropertyPath
        {
            get { return "BatchType.Id"; }
        }

        public override IEnumerable<object> AllowedPropertyValues
        {
            get {
                return _allowedPropertyValues;
            }
        }

        #endregion

        #region IDataErrorInfo Members

        /// <summary>
        /// Repeats the indexer's Quantity rules but tests the upper bound before the zero check.
        /// Example: a quantity of -1 with a maximum of 10 reports the zero-or-less message.
        /// </summary>
        public string Error
        {
            get {

                if (_batch.Quantity > _maxQuantity)
                {
                    return string.Format(Language.Translate(39636), _maxQuantity);
                }
                else if(_batch.Quantity <= decimal.Zero)
                {
                    return Language.Translate(39635);
                }
                else if (_controlStock && !_isNew && _stockFlow == StockFlow.ExitStock && _itemMovementType == ItemMovementType.Batch &&
                    !_allowNegativeStock && _batch.Quantity > _maxQuantityFromBatch)
                {
                    return Language.Translate(39737);
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Evaluating "ItemBatchId" updates _hasDuplicate as a side effect. It is skipped when no
        /// FindItemBatch delegate is set or the id is empty.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string validationMessage = string.Empty;
                switch (columnName)
                {
                    case "Quantity":
                        if (_batch.Quantity > _maxQuantity)
                        {
                            validationMessage = string.Format(Language.Translate(39636), _maxQuantity);
                        }
                        else
                        {
                            if (_batch.Quantity <= decimal.Zero)
                            {
                                validationMessage = Language.Translate(39635);
                            }
                            else if (_controlStock && !_isNew && _stockFlow == StockFlow.ExitStock && _itemMovementType == ItemMovementType.Batch &&
                            !_allowNegativeStock && _batch.Quantity > _maxQuantityFromBatch)
                            {
                                validationMessage = Language.Translate(39737);
                            }
                        }
                        break;
                    case "ItemBatchId":
                        if (FindItemBatch != null && !string.IsNullOrEmpty(_batch.KeyId))
                        {

                            if (FindItemBatch(GetKey(), _batch.KeyId))
                            {
                                validationMessage = Language.Translate(39634);
                                _hasDuplicate = true;
                            }
                            else
                            {
                                _hasDuplicate = false;
                            }
                        }
                        break;
                    default:
                        break;
                }
                return validationMessage;
            }
        }

        #endregion

        #region EntityViewModel Members

        /// <summary>
        /// Keeps the previous batch's quantity and takes the item's batch type, using the global
        /// instance when it is registered. A zero quantity falls back to _maxQuantity, or to the
        /// detail quantity when the maximum is 0.
        /// </summary>
        public override void NewEntity(CommandParameter param)
        {
            decimal qtd = 0;

            if (this._batch != null)
            {
                qtd = this._batch.Quantity;
            }

            this._batch = new ItemBatch
            {
                BatchType = _detail.Item.BatchType,
                ItemKeyId = _detail.ItemKeyId,
                Quantity = qtd,
                AttributeCode = _attributeCode,
                SystemEntryDate = _detail.TaxPointDate
            };

            if(GlobalVars.GlobalBatchTypes.ContainsKey(_detail.Item.BatchType.Id))
            {
                _batch.BatchType = GlobalVars.GlobalBatchTypes[_detail.Item.BatchType.Id];
            }


            if (_batch.Quantity == decimal.Zero)
            {
                //fica com a maxima
                if (this._maxQuantity != 0)
                {
                    this._batch.Quantity = this._maxQuantity;
                }
                else
                {
                    //ultima hipotese é ciar com a do documento
                    this._batch.Quantity = this._detail.Quantity;
                }
            }

            if (this._batch.BatchType != null && this._batch.BatchType.HasExpirationDate)
            {
                // Example: with 30 minimum days the expiry becomes now plus 31 days, which passes
                // Validate's minimum check of now plus 30.
                this._batch.ExpirationDate = DateTime.Now;

                if (this._batch.BatchType.MinimumExpirationDays > 0)
                {
                    _batch.ExpirationDate = _batch.ExpirationDate.Value.AddDays(_batch.BatchType.MinimumExpirationDays + 1);
                }
            }

            if (this._batch.BatchType != null && this._batch.BatchType.HasProductionDate)
            {
                this._batch.ProductionDate = DateTime.Now;
            }

            // Marking the batch new and setting it as the model lets the view treat the batch as
            // one being created.
            _isNew = true;
            SetModel(_batch);

            this.RaisePropertyChanged("CanEditBatch");
            this.RaisePropertyChanged("CanEditBatchProductionDate");
        }

        /// <summary>
        /// Appends the batch without checking for duplicates. The list is created on first use.
        /// </summary>
        public override void SaveEntity(CommandParameter param)
        {
            if (this._detail.Batches != null)
            {
                this._detail.Batches.Add(_batch);
            }
            else
            {
                this._detail.Batches = new List<ItemBatch>(1) { _batch };
            }

        }

        public override void DeleteEntity(CommandParameter param)
        {
            
        }

        protected override bool CanExecute(CommandParameter param)
        {
            return true;
        }

	    #endregion

        /// <summary>
        /// Invoked by the ItemBatch setter when the stock reported for the batch is below the
        /// quantity already entered.
        /// </summary>
        public CheckQuantityDelegate CheckQuantity { get; set; }
    }
}
