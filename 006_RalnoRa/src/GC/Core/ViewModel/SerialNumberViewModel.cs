/*
 * Edits one serial number record for the item on a document line. The constructors build an
 * ItemSerialNumberPresenter scoped to the item, attribute key, batch, stock flow, origin warehouse
 * and negative-stock permission. Setting an identifier looks the value up through the presenter,
 * checks it against stock-flow and document-type rules, and may swap the edited record for the
 * stored one through the ItemSerialNumber setter. An injected FindItemSerialNumber delegate flags
 * clashes with serials held by other boxes in the per-identifier _error fields, which the
 * IDataErrorInfo members then read and update. SaveEntity appends the current record to the
 * detail's serial list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;
using System.ComponentModel;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.Business;
using RalnoRa.Framework;
using System.Collections;

namespace RalnoRa.GC.Core.ViewModel
{
    public class SerialNumberViewModel : EntityViewModel<ItemSerialNumber>, IDataErrorInfo
    {
        /// <summary>
        /// Fresh per instance and passed to FindItemSerialNumber, so the lookup can tell this box
        /// apart from the others it searches.
        /// </summary>
        private Guid _serialNumberBoxGuid;
        private ItemSerialNumberPresenter _presenter;
        private bool _isNew;
        /// <summary>
        /// Null means the value follows CanEditSerialNumber; only the second constructor can set an
        /// override.
        /// </summary>
        private bool? _canEditExtraFields = null;
        private ItemBE _item;
        private bool _showSearchSerialNumber = true;

        /// <summary>
        /// Each flag holds its identifier's digit ("1", "2", "3") while that identifier clashes,
        /// and is empty otherwise. Error joins them, so clashes on identifiers 1 and 3 give "13".
        /// </summary>
        private string _error1 = string.Empty;
        private string _error2 = string.Empty;
        private string _error3 = string.Empty;
        private string _atributeCode;
        /// <summary>
        /// Stays empty unless a sales line references an origin line whose document type moves
        /// stock; a non-empty value selects the presenter overload that takes it.
        /// </summary>
        private Guid _originBodyGuid = Guid.Empty;

        private Guid _batchGuid;
        private ItemSerialNumber _serialNumber;
        private DocumentDetail _detail;
        private XConfigDocumentsTypesBE _documentType;
        private StockFlow _stockFlow;
        private bool _allowNegativeStock = false;
        private int _warehouse;

        /// <summary>
        /// Serial number types offered as values for the property filter, filled at the end of both
        /// constructors.
        /// </summary>
        private IEnumerable<object> _allowedPropertyValues;

        private DelegateCommand<CommandParameter> _resetSerialNumber;


        #region CTOR


        /// <summary>
        /// Constructor for entering a new serial: it creates a blank ItemSerialNumber bound to the
        /// item, attribute key and batch. When detail is null only the filter values and extra
        /// fields are loaded, and the model, presenter and command stay unset.
        /// </summary>
        public SerialNumberViewModel(StockFlow stockFlow, XConfigDocumentsTypesBE documentType, DocumentDetail detail, Guid batchGuid = new Guid())
        {
            if (detail != null)
            {
                _serialNumberBoxGuid = Guid.NewGuid();

                _documentType = documentType;
                _detail = detail;
                _stockFlow = stockFlow;
                _item = _detail.Item;
                _atributeCode = null;
                _batchGuid = batchGuid;
                _warehouse = detail.OriginWarehouse;

                // Item setting 1 forces negative stock on and 2 forces it off. Any other value
                // defers to the origin warehouse's AllowNegativeStock flag, and a warehouse not in
                // the global list leaves it false.
                if (_item.NegativeStockPermission == 1)
                {
                    _allowNegativeStock = true;
                }
                else if (_item.NegativeStockPermission == 2)
                {
                    _allowNegativeStock = false;
                }
                else
                {
                    var w = GlobalVars.GlobalListWarehouses.FirstOrDefault(x => x.Id == _detail.OriginWarehouse);
                    if (w != null && w.AllowNegativeStock)
                        _allowNegativeStock = true;
                }

                // The attribute key scopes presenter lookups and is stored on the new record; it
                // stays null when the line carries no attribute info.
                if (_detail.AttributesInfo != null)
                {
                    _atributeCode = ItemAttributeElement.GetKey(_detail.AttributesInfo.Attributes);
                }

                // Only the first reference that targets this line through Conversion or
                // ReferenceOrigin is considered, and it is used only when its origin document type
                // has stock movement.
                if (_detail is SalesDocumentDetail)
                {
                    var sddetail = (SalesDocumentDetail)_detail;

                    if (sddetail.DetailReferences != null && sddetail.DetailReferences.Count > 0)
                    {
                        var reference = sddetail.DetailReferences.FirstOrDefault(x => x.DestinationBodyGuid == sddetail.Guid && (x.RelationType == RalnoRa.Entities.DocumentRelationType.Conversion || x.RelationType == RalnoRa.Entities.DocumentRelationType.ReferenceOrigin));

                        if (reference != null && reference.OriginDocIdentifier.TypeEntity.HasStockMovement)
                        {
                            _originBodyGuid = reference.OriginBodyGuid;
                        }
                    }
                }

                // When the item has no serial number type, the presenter is given Outgoing as the
                // movement type.
                if (_originBodyGuid == Guid.Empty)
                {
                    _presenter = new ItemSerialNumberPresenter(_detail.ItemKeyId, _atributeCode, _batchGuid, _stockFlow, _item.SerialNumberType != null ? _item.SerialNumberType.MovementType : ItemMovementType.Outgoing, _warehouse, _allowNegativeStock);
                }
                else
                {
                    _presenter = new ItemSerialNumberPresenter(_detail.ItemKeyId, _atributeCode, _batchGuid, _stockFlow, _item.SerialNumberType != null ? _item.SerialNumberType.MovementType : ItemMovementType.Outgoing, _warehouse, _allowNegativeStock, _originBodyGuid);
                }

                _presenter.DocumentType = _documentType;
                _serialNumber = new ItemSerialNumber()
                {
                    ItemKeyId = _item.KeyId,
                    SerialNumberType = _item.SerialNumberType,
                    AttributeCode = _atributeCode,
                    BatchGuid = _batchGuid
                };
                // Search is offered only for types whose movement is Outgoing; a null type hides
                // it.
                if (_serialNumber.SerialNumberType != null && _serialNumber.SerialNumberType.MovementType == ItemMovementType.Outgoing)
                {
                    _showSearchSerialNumber = true;
                }
                else
                {
                    _showSearchSerialNumber = false;
                }

                // The reset command is created only when a detail is supplied.
                _resetSerialNumber = new DelegateCommand<CommandParameter>("ResetSerialNumber", ResetSerialNumber);

                // Runs after the presenter and record exist, so the base class receives a fully
                // built model.
                this.SetModel(_serialNumber);
            }

            // Runs even when detail is null, so the property filter always has its value list.
            this._allowedPropertyValues = GlobalVars.GlobalSerialNumberTypes.Values.ToList().Cast<object>();
            RalnoRa.Framework.EntityExtraFieldHelper.Load(this);
        }

        /// <summary>
        /// Constructor wrapping an existing serial. The batch is left as an empty Guid.
        /// showSearchSerialNumber overrides the type-derived default when given, and
        /// canEditIdentifiers becomes the CanEditExtraFields override.
        /// </summary>
        public SerialNumberViewModel(StockFlow stockFlow, XConfigDocumentsTypesBE documentType, DocumentDetail detail, ItemSerialNumber itemSerialNumber, bool? showSearchSerialNumber = null, bool? canEditIdentifiers = null)
        {
            if (detail != null)
            {
                _serialNumberBoxGuid = Guid.NewGuid();

                _documentType = documentType;
                _detail = detail;
                _item = _detail.Item;
                _serialNumber = itemSerialNumber;
                _stockFlow = stockFlow;
                _batchGuid = new Guid();

                // A null argument first yields false here and is then recomputed from the serial's
                // type below.
                _showSearchSerialNumber = showSearchSerialNumber.GetValueOrDefault();
                _canEditExtraFields = canEditIdentifiers;
                _warehouse = detail.OriginWarehouse;

                if (_item.NegativeStockPermission == 1)
                {
                    _allowNegativeStock = true;
                }
                else if (_item.NegativeStockPermission == 2)
                {
                    _allowNegativeStock = false;
                }
                else
                {
                    var w = GlobalVars.GlobalListWarehouses.FirstOrDefault(x => x.Id == _detail.OriginWarehouse);
                    if (w != null && w.AllowNegativeStock)
                        _allowNegativeStock = true;
                }

                // Unlike the first constructor, this checks the supplied record's type rather than
                // the item's.
                if (!showSearchSerialNumber.HasValue)
                {
                    if (_serialNumber.SerialNumberType != null && _serialNumber.SerialNumberType.MovementType == ItemMovementType.Outgoing)
                    {
                        _showSearchSerialNumber = true;
                    }
                    else
                    {
                        _showSearchSerialNumber = false;
                    }
                }

                // Computed after the negative-stock check but before the presenter is built,
                // because the presenter is scoped by this key.
                if (_detail.AttributesInfo != null)
                {
                    _atributeCode = ItemAttributeElement.GetKey(_detail.AttributesInfo.Attributes);
                }

                if (_detail is SalesDocumentDetail)
                {
                    var sddetail = (SalesDocumentDetail)_detail;

                    if (sddetail.DetailReferences != null && sddetail.DetailReferences.Count > 0)
                    {
                        var reference = sddetail.DetailReferences.FirstOrDefault(x => x.DestinationBodyGuid == sddetail.Guid && (x.RelationType == RalnoRa.Entities.DocumentRelationType.Conversion || x.RelationType == RalnoRa.Entities.DocumentRelationType.ReferenceOrigin));

                        if (reference != null && reference.OriginDocIdentifier.TypeEntity.HasStockMovement)
                        {
                            _originBodyGuid = reference.OriginBodyGuid;
                        }
                    }
                }

                if (_originBodyGuid == Guid.Empty)
                {
                    _presenter = new ItemSerialNumberPresenter(_detail.ItemKeyId, _atributeCode, _batchGuid, _stockFlow, _item.SerialNumberType != null ? _item.SerialNumberType.MovementType : ItemMovementType.Outgoing, _warehouse, _allowNegativeStock);
                }
                else
                {
                    _presenter = new ItemSerialNumberPresenter(_detail.ItemKeyId, _atributeCode, _batchGuid, _stockFlow, _item.SerialNumberType != null ? _item.SerialNumberType.MovementType : ItemMovementType.Outgoing, _warehouse, _allowNegativeStock, _originBodyGuid);
                }

                _presenter.DocumentType = _documentType;
                _resetSerialNumber = new DelegateCommand<CommandParameter>("ResetSerialNumber", ResetSerialNumber);

                this.SetModel(_serialNumber);
            }

            this._allowedPropertyValues = GlobalVars.GlobalSerialNumberTypes.Values.ToList().Cast<object>();
            RalnoRa.Framework.EntityExtraFieldHelper.Load(this);
        }
        #endregion

        #region EntityViewModel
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
        protected override bool AllowExtraFieldsConfig
        {
            get
            {
                return true;
            }
        }
        public override ExtraFieldRegistryType ExtraFieldRegistryType
        {
            get
            {
                return ExtraFieldRegistryType.Single;
            }
        }
        /// <summary>
        /// One key, the record's Guid as text; an empty array when no record was set because detail
        /// was null.
        /// </summary>
        public override string[] BindingEntityKeysValues
        {
            get
            {
                if (this._serialNumber != null)
                {
                    return new String[] { _serialNumber.Guid.ToString() };
                }
                return new String[0];
            }
        }
        /// <summary>
        /// Same record as ItemSerialNumber; replacing it through that setter also changes what
        /// Model returns.
        /// </summary>
        public override ItemSerialNumber Model
        {
            get
            {
                return this._serialNumber;
            }
        }
        public override PresenterBase<ItemSerialNumber> Presenter
        {
            get
            {
                return this._presenter;
            }
        }
        public override Type ModelType
        {
            get
            {
                return typeof(ItemSerialNumber);
            }
        }
        public override string Title
        {
            get
            {
                return Localization.Language.Translate(39674);
            }
        }
        public override RalnoRa.Framework.PresenterBase BasePresenter
        {
            get
            {
                return null;
            }
        }
        public override object BaseModel
        {
            get
            {
                return null;
            }
        }
        public override void DeleteEntity(RalnoRa.Framework.CommandParameter param)
        {

        }
        public override void NewEntity(RalnoRa.Framework.CommandParameter param)
        {

        }
        /// <summary>
        /// Appends the current record to the detail's serial list, creating the list with this
        /// record as its only entry when it does not exist yet.
        /// </summary>
        public override void SaveEntity(RalnoRa.Framework.CommandParameter param)
        {
            if (_detail != null && _detail.ListItemSerialNumber != null)
            {
                _detail.ListItemSerialNumber.Add(_serialNumber);
            }
            else
            {
                _detail.ListItemSerialNumber = new List<ItemSerialNumber>() { _serialNumber };
            }
        }
        protected override bool CanExecute(RalnoRa.Framework.CommandParameter param)
        {
            return true;
        }




        #endregion

        #region PropertyFilter
        /// <summary>
        /// Lets extra fields be filtered by serial number type: values come from
        /// _allowedPropertyValues, matched on Id against the model path SerialNumberType.Id and
        /// shown by Description.
        /// </summary>
        public override bool AllowPropertyFilter
        {
            get
            {
                return true;
            }
        }
        public override Type PropertyType
        {
            get { return typeof(SerialNumberType); }
        }
        public override Type PropertyValueType
        {
            get { return typeof(Int32); }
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
            get { return Localization.Language.Translate(39675); }
        }
        public override string PropertyPath
        {
            get { return "SerialNumberType.Id"; }
        }
        public override IEnumerable<object> AllowedPropertyValues { get { return _allowedPropertyValues; } }
        #endregion

        #region CompanyViewModel
        public Guid SerialNumberBoxGuid
        {
            get
            {
                return _serialNumberBoxGuid;
            }
        }

        /// <summary>
        /// Setting replaces the whole edited record. A null value is ignored, so the current record
        /// is kept.
        /// </summary>
        public ItemSerialNumber ItemSerialNumber
        {
            get
            {
                return this._serialNumber;

            }
            set
            {
                if (value != null)
                {

                    // Checks the incoming record's Guid under the Code key, as non-global, against
                    // serials in other boxes. On a match a message is shown and the current record
                    // is kept unchanged.
                    if (this.FindItemSerialNumber(value.Guid.ToString(), (int)SerialNumberInfoKey.Code, value.SerialNumberType.Id, false, value.ItemKeyId, value.AttributeCode, this._serialNumberBoxGuid))
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Exclamation, RalnoRa.Utils.Localization.Language.Translate(39590), RalnoRa.Utils.Localization.Language.Translate(39676));
                        return;

                    }

                    // All three clash flags reset because the identifiers now belong to a
                    // different record.
                    this._error1 = string.Empty;
                    this._error2 = string.Empty;
                    this._error3 = string.Empty;


                    this._serialNumber = value;
                    this.SetModel(this._serialNumber);

                    // Extra field registries are rebuilt for the new record before the bound
                    // properties are refreshed.
                    this.NewExtraFieldsRegistries();

                    // Identifiers, reset visibility and editability all depend on the record, so
                    // each is re-raised for the view.
                    this.RaisePropertyChanged("ItemSerialNumber");
                    this.RaisePropertyChanged("Identifier1");
                    this.RaisePropertyChanged("Identifier2");
                    this.RaisePropertyChanged("Identifier3");
                    this.RaisePropertyChanged("ShowResetSerialNumber");
                    this.RaisePropertyChanged("CanEditSerialNumber");
                }

            }
        }

        /// <summary>
        /// A null or empty value is dropped entirely, with no lookup and no assignment.
        /// </summary>
        public string Identifier1
        {
            get
            {
                return this._serialNumber.Identifier1;
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    // IsValidIdentifier may swap in the stored record through the ItemSerialNumber
                    // setter, so the value assigned at the end goes into whichever record is
                    // current after that call.
                    if (!this.IsValidIdentifier((int)SerialNumberInfoKey.Identifier1, value))
                    {
                        return;
                    }

                    // The clash check is skipped when no finder delegate was supplied, leaving
                    // _error1 as it was.
                    if (this.FindItemSerialNumber != null)
                    {
                        // The type's Identifier1IsGlobal flag is passed so the finder can decide
                        // how widely to search for the same value.
                        if (this.FindItemSerialNumber(value, (int)SerialNumberInfoKey.Identifier1, this._serialNumber.SerialNumberType.Id, this._serialNumber.SerialNumberType.Identifier1IsGlobal, this._serialNumber.ItemKeyId, this._serialNumber.AttributeCode, this._serialNumberBoxGuid))
                        {
                            _error1 = "1";
                        }
                        else
                        {
                            _error1 = "";
                        }

                    }

                    this._serialNumber.Identifier1 = value;
                }


            }
        }

        /// <summary>
        /// Unlike Identifier1, an empty value still goes through validation, the clash check and
        /// assignment.
        /// </summary>
        public string Identifier2
        {
            get
            {
                return this._serialNumber.Identifier2;
            }
            set
            {
                if (!this.IsValidIdentifier((int)SerialNumberInfoKey.Identifier2, value))
                {
                    return;
                }

                if (this.FindItemSerialNumber != null)
                {
                    // Same clash check as Identifier1, using Identifier2IsGlobal and flag "2".
                    if (this.FindItemSerialNumber(value, (int)SerialNumberInfoKey.Identifier2, this._serialNumber.SerialNumberType.Id, this._serialNumber.SerialNumberType.Identifier2IsGlobal, this._serialNumber.ItemKeyId, this._serialNumber.AttributeCode, this._serialNumberBoxGuid))
                    {
                        _error2 = "2";
                    }
                    else
                    {
                        _error2 = "";
                    }

                }

                this._serialNumber.Identifier2 = value;
            }
        }

        /// <summary>
        /// Same flow as Identifier2, with Identifier3IsGlobal and flag "3".
        /// </summary>
        public string Identifier3
        {
            get
            {
                return this._serialNumber.Identifier3;
            }
            set
            {
                if (!this.IsValidIdentifier((int)SerialNumberInfoKey.Identifier3, value))
                {
                    return;
                }
                if (this.FindItemSerialNumber != null)
                {
                    if (this.FindItemSerialNumber(value, (int)SerialNumberInfoKey.Identifier3, this._serialNumber.SerialNumberType.Id, this._serialNumber.SerialNumberType.Identifier3IsGlobal, this._serialNumber.ItemKeyId, this._serialNumber.AttributeCode, this._serialNumberBoxGuid))
                    {
                        _error3 = "3";
                    }
                    else
                    {
                        _error3 = "";
                    }

                }

                this._serialNumber.Identifier3 = value;
            }
        }

        /// <summary>
        /// Looks the value up and decides whether it may be used under the current stock flow and
        /// document type. When it is accepted and a stored serial was found, that serial replaces
        /// the edited record. A rejection shows a message and returns false, so the calling setter
        /// discards the value.
        /// </summary>
        private bool IsValidIdentifier(int identifier, string value)
        {
            var itemSerialNumber = this.SelectSerialNumber(identifier, value);

            // Offline, only serials already known locally are accepted; an unknown value is always
            // rejected.
            if (GlobalVars.IsOffline)
            {
                if (itemSerialNumber != null)
                {
                    // Marked on the record being replaced, just before the found one takes its
                    // place.
                    _serialNumber.IsNew = false;
                    ItemSerialNumber = itemSerialNumber;
                    return true;
                }
                else
                {
                    RalnoRa.Framework.MessageDispatcher.ViewMessage(RalnoRa.Framework.ViewMessageImage.Exclamation,
                                                                     RalnoRa.Utils.Localization.Language.Translate(39590),
                                                                     RalnoRa.Utils.Localization.Language.Translate(42758));
                    return false;

                }
            }

            if (itemSerialNumber != null)
            {
                // Cleared before the checks and set back to true on each rejection below, so a
                // failed match leaves the record editable.
                _serialNumber.IsNew = false;
                // Outgoing flows need at least one unit available. With negative stock allowed,
                // exactly zero passes, but -1 is still rejected.
                if (_stockFlow == StockFlow.LogicalOut || this._stockFlow == StockFlow.Out)
                {
                    if (itemSerialNumber.AvailableQuantity < 1)
                    {
                        if (this._allowNegativeStock && itemSerialNumber.AvailableQuantity == 0)
                        {
                            //permissao para usar o serial sem stock
                        }
                        else
                        {
                            RalnoRa.Framework.MessageDispatcher.ViewMessage(RalnoRa.Framework.ViewMessageImage.Exclamation, RalnoRa.Utils.Localization.Language.Translate(39590), RalnoRa.Utils.Localization.Language.Translate(39677));
                            _serialNumber.IsNew = true;
                            return false;
                        }
                    }


                }

                // For incoming flows on NC or GD documents, any non-zero availability rejects.
                // Other documents pass only in these cases: GTF with quantity 0, negative stock
                // with quantity -1, or the DontValidadeNewSerialNumberExistStock flag with
                // quantity 0.
                if (_stockFlow == StockFlow.In)
                {
                    // NC and GD are caught here, so the next branch can only match GTF with zero
                    // availability.
                    if (_documentType != null && (_documentType.InvoiceType == "NC" || _documentType.InvoiceType == "GD"))
                    {
                        if (itemSerialNumber.AvailableQuantity != 0)
                        {
                            RalnoRa.Framework.MessageDispatcher.ViewMessage(RalnoRa.Framework.ViewMessageImage.Exclamation, RalnoRa.Utils.Localization.Language.Translate(39590), RalnoRa.Utils.Localization.Language.Translate(39678));
                            _serialNumber.IsNew = true;
                            return false;

                        }

                    }
                    else if (_documentType != null && (_documentType.InvoiceType == "NC" || _documentType.InvoiceType == "GD" || _documentType.InvoiceType == "GTF") && (itemSerialNumber.AvailableQuantity == 0))
                    {

                    }
                    else if (_allowNegativeStock && itemSerialNumber.AvailableQuantity == -1)
                    {

                    }
                    else if (RalnoRa.Business.FlagSettingsManager.HasFlag(AdvancedFlags.DontValidadeNewSerialNumberExistStock) && itemSerialNumber.AvailableQuantity == 0)
                    {

                    }
                    else
                    {
                        _serialNumber.IsNew = true;

                        RalnoRa.Framework.MessageDispatcher.ViewMessage(RalnoRa.Framework.ViewMessageImage.Exclamation, RalnoRa.Utils.Localization.Language.Translate(39590), RalnoRa.Utils.Localization.Language.Translate(39678));
                        return false;
                    }
                }
            }
            else
            {
                // An unknown serial on an outgoing flow is rejected when the type's movement is
                // not Incoming, unless negative stock is allowed and the document type is Stock.
                if (_stockFlow == StockFlow.LogicalOut || _stockFlow == StockFlow.Out)
                {
                    if (_item.SerialNumberType.MovementType != ItemMovementType.Incoming)
                    {
                        if (!_allowNegativeStock || this._documentType.DocumentType != (int)EDocumentType.Stock)
                        {
                            RalnoRa.Framework.MessageDispatcher.ViewMessage(RalnoRa.Framework.ViewMessageImage.Exclamation, RalnoRa.Utils.Localization.Language.Translate(39590), RalnoRa.Utils.Localization.Language.Translate(39679));
                            return false;
                        }

                    }
                }
            }

            // Applies to both found and unknown serials and uses the state of the still-current
            // record.
            if (!CanAddNewSerialNumber)
            {
                RalnoRa.Framework.MessageDispatcher.ViewMessage(RalnoRa.Framework.ViewMessageImage.Exclamation, RalnoRa.Utils.Localization.Language.Translate(39590), RalnoRa.Utils.Localization.Language.Translate(39679));
                return false;
            }

            // When nothing was found this is null, which the setter ignores, so the typed value
            // goes into the existing new record.
            ItemSerialNumber = itemSerialNumber;
            return true;
        }

        /// <summary>
        /// Incoming flows search with -1 in place of a warehouse and stamp any hit with the line's
        /// origin warehouse. Other flows search only within the origin warehouse.
        /// </summary>
        private ItemSerialNumber SelectSerialNumber(int identifier, string value)
        {
            if (_stockFlow == StockFlow.In)
            {
                var itemSerialNumber = _presenter.Get(value, identifier, _serialNumber.ItemKeyId, _serialNumber.AttributeCode, _serialNumber.BatchGuid, -1);
                if (itemSerialNumber != null)
                {
                    itemSerialNumber.WarehouseId = _detail.OriginWarehouse;
                }

                return itemSerialNumber;
            }
            else
            {
                return _presenter.Get(value, identifier, _serialNumber.ItemKeyId, _serialNumber.AttributeCode, _serialNumber.BatchGuid, _detail.OriginWarehouse);
            }
        }

        /// <summary>
        /// Identifiers are editable only while the record is new, that is, before a stored serial
        /// has been adopted.
        /// </summary>
        public bool CanEditSerialNumber
        {
            get
            {
                if (!_serialNumber.IsNew)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Uses the constructor override when one was given, otherwise follows CanEditSerialNumber.
        /// </summary>
        public bool CanEditExtraFields
        {
            get
            {
                if (!_canEditExtraFields.HasValue)
                {
                    return this.CanEditSerialNumber;
                }
                else
                {
                    return _canEditExtraFields.GetValueOrDefault();
                }
            }
        }

        /// <summary>
        /// Record flows always allow it. Otherwise it is blocked only when all hold: no negative
        /// stock, an Outgoing type, a new record and a flow other than In. Example: an Out flow
        /// with an Outgoing type and a new record returns false.
        /// </summary>
        public bool CanAddNewSerialNumber
        {
            get
            {
                if (this._stockFlow == StockFlow.Record)
                {
                    return true;
                }
                else if (!_allowNegativeStock && _item.SerialNumberType.MovementType == ItemMovementType.Outgoing && _serialNumber.IsNew && _stockFlow != StockFlow.In)
                {
                    return false;
                }
                return true;
            }
        }

        public DelegateCommand<CommandParameter> ResetSerialNumberCommand
        {
            get
            {
                return this._resetSerialNumber;
            }
            set { this._resetSerialNumber = value; }
        }

        /// <summary>
        /// Builds a blank record that keeps the item, attribute key, batch and type, then goes
        /// through the setter. That runs the clash check on the new Guid, clears the flags and
        /// refreshes bindings.
        /// </summary>
        private void ResetSerialNumber(CommandParameter obj)
        {
            var sn = new ItemSerialNumber();
            sn.ItemKeyId = _serialNumber.ItemKeyId;
            sn.AttributeCode = _serialNumber.AttributeCode;
            sn.BatchGuid = _serialNumber.BatchGuid;
            sn.SerialNumberType = _serialNumber.SerialNumberType;
            this.ItemSerialNumber = sn;
        }

        public bool ShowSearchSerialNumber
        {
            get
            {
                return this._showSearchSerialNumber;
            }
        }

        /// <summary>
        /// Visible only when search is shown and a stored serial has been adopted (record not new).
        /// </summary>
        public bool ShowResetSerialNumber
        {
            get
            {
                if (ShowSearchSerialNumber && !_serialNumber.IsNew)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Delegates to the base validation with a null parameter.
        /// </summary>
        public FunctionResponse Validate(SerialNumberInfoKey key)
        {
            return base.Validate(null);
        }
        #endregion

        #region IDataErrorInfo

        /// <summary>
        /// Supplied by the owner to search the other boxes; the identifier setters skip their clash
        /// check when it is null.
        /// </summary>
        public FindItemSerialNumberDelegate FindItemSerialNumber { get; set; }


        /// <summary>
        /// Non-empty whenever any identifier flag is set; see the _error fields for the format.
        /// </summary>
        public string Error
        {
            get
            {
                return _error1 + _error2 + _error3;
            }
        }

        /// <summary>
        /// Identifier1 is always required, while 2 and 3 are required only when the type's
        /// UseIdentifier2/UseIdentifier3 is set. A set flag returns the clash message without
        /// clearing it, so only a setter or a record swap can clear it.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                switch (columnName)
                {
                    case "Identifier1":
                        {
                            if (string.IsNullOrEmpty(_serialNumber.Identifier1))
                            {
                                _error1 = "1";
                                return RalnoRa.Utils.Localization.Language.Translate(39682);
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(_error1))
                                {
                                    return RalnoRa.Utils.Localization.Language.Translate(39681);
                                }
                                else
                                {
                                    // Only new records are checked against stored serials; an
                                    // adopted record would otherwise match itself.
                                    if (this._serialNumber.IsNew)
                                    {
                                        if (this._presenter.VerifyIfExist(_serialNumber.Identifier1, (int)SerialNumberInfoKey.Identifier1, this._serialNumber.ItemKeyId, this._serialNumber.SerialNumberType.Id, this._serialNumber.AttributeCode, this._serialNumber.SerialNumberType.Identifier1IsGlobal))
                                        {
                                            _error1 = "1";
                                            return RalnoRa.Utils.Localization.Language.Translate(39680);
                                        }
                                    }
                                    // Reached only when nothing was found, so a clean result
                                    // clears any earlier flag.
                                    _error1 = string.Empty;
                                }
                            }
                            return string.Empty;
                        }
                    // An empty Identifier2 is fine unless the type uses it; otherwise the flow
                    // matches Identifier1.
                    case "Identifier2":
                        {
                            if (string.IsNullOrEmpty(_serialNumber.Identifier2))
                            {
                                if (_serialNumber.SerialNumberType.UseIdentifier2)
                                {
                                    _error2 = "2";
                                    return RalnoRa.Utils.Localization.Language.Translate(39682);
                                }
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(_error2))
                                {
                                    return RalnoRa.Utils.Localization.Language.Translate(39681);
                                }
                                else
                                {
                                    // The existence check runs only for new records, through the
                                    // && short-circuit.
                                    if (this._serialNumber.IsNew && this._presenter.VerifyIfExist(_serialNumber.Identifier2, (int)SerialNumberInfoKey.Identifier2, this._serialNumber.ItemKeyId, this._serialNumber.SerialNumberType.Id, this._serialNumber.AttributeCode, this._serialNumber.SerialNumberType.Identifier2IsGlobal))
                                    {
                                        _error2 = "2";
                                        return RalnoRa.Utils.Localization.Language.Translate(39680);
                                    }
                                    _error2 = string.Empty;
                                }
                            }
                            return string.Empty;
                        }
                    // Same rules as Identifier2, driven by UseIdentifier3 and Identifier3IsGlobal.
                    case "Identifier3":
                        {
                            if (string.IsNullOrEmpty(_serialNumber.Identifier3))
                            {
                                if (_serialNumber.SerialNumberType.UseIdentifier3)
                                {
                                    _error3 = "3";
                                    return RalnoRa.Utils.Localization.Language.Translate(39682);
                                }
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(_error3))
                                {
                                    return RalnoRa.Utils.Localization.Language.Translate(39681);
                                }
                                else
                                {
                                    if (this._serialNumber.IsNew)
                                    {
                                        if (this._presenter.VerifyIfExist(_serialNumber.Identifier3, (int)SerialNumberInfoKey.Identifier3, this._serialNumber.ItemKeyId, this._serialNumber.SerialNumberType.Id, this._serialNumber.AttributeCode, this._serialNumber.SerialNumberType.Identifier3IsGlobal))
                                        {
                                            _error3 = "3";
                                            return RalnoRa.Utils.Localization.Language.Translate(39680);
                                        }
                                    }
                                    _error3 = string.Empty;
                                }
                            }
                            return string.Empty;
                        }

                    // Properties other than the three identifiers never report errors.
                    default:
                        {
                            return string.Empty;
                        }
                }
            }

        }
        #endregion
    }
}
