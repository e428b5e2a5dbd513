using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using static RalnoRa.Entities.CommonStructures;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
	//Classe responsável por criar e controlar documentos de referência que entram como origem de uma factura
    public class DocumentReferenceViewModel : ViewModelBase<DocumentReferenceBE>
    {
        #region Variables

        private readonly string _action;
        private readonly DocumentRelationType _documentRelationType;
        private readonly SalesDocumentPresenter _presenter;
        private string _messageAddDocument;
        private readonly ObservableCollection<ItemTransactionDocument> _originDocumentsList;
        private XConfigDocumentsTypesBE _currentDocumentType;
        private XConfigDocumentsSeriesBE _currentDocumentSerie;
        private int _currentDocumentNumber;
        private ItemTransactionDocument _currentSelectedDocumentToRemove;
        private ItemTransactionDocument _returnReference;
        private readonly ObservableCollection<SalesDocumentDetail> _availableDetailsList;
        private readonly ObservableCollection<SalesDocumentDetail> _addedDetailsList;
        private SalesDocumentDetail _selectedAvailableDetail;
        private SalesDocumentDetail _selectedAddedDetail;
        private bool _isSecondStepVisible;
        private ObservableCollection<RalnoRa.Framework.Column> _originHeaderColumns;
        private ObservableCollection<RalnoRa.Framework.Column> _originDetailColumns;
        private List<XConfigDocumentsTypesBE> _availableDocs;
        private List<XConfigDocumentsSeriesBE> _availableSeries;
        private readonly ItemTransactionDocument _originDocument;
        private IList _documents;
        private bool _isInternalDoc;
        private string _entityKeyFilter;
        private string _entityTypeDescription;
        private bool _isReturn;
        private readonly ConfigProvider _configProvider;
        private DocumentReferenceConfigurations _configurations;

        //O título da janela que slai no GCInvoiceWindow, será um de 3 consoante o tipo de referencia: Conversão, Origem ou Cópia
        public override string Title
        {
            get
            {
                // Any other relation type gives an empty title.
                if (_documentRelationType == DocumentRelationType.Origin) return Language.Translate(33945);
                if (_documentRelationType == DocumentRelationType.Conversion) return Language.Translate(33946);
                if (_documentRelationType == DocumentRelationType.Copy) return Language.Translate(33947);
                return String.Empty;
            }
        }

        //quando é referenciado um documento interno que tenha informação na sua entityType, este deverá ser possível filtrar o documento
        //pelo contabilista, veterinário, técnico, etc, sempre que um novo documento é referenciado. Pode servir igualmente para identificar o 
        //utilizador do documento
        public EntityPresenter EntityPresenter
        {
            get
            {
                // _currentDocumentType must be set whenever the document is internal. A new
                // presenter is built on every read.
                return _isInternalDoc ? new EntityPresenter(_currentDocumentType.DefaultEntityType) : null;
            }
        }


        #endregion

        #region Lifecycle

        public DocumentReferenceViewModel(string action, SalesDocumentPresenter presenter, ItemTransactionDocument OriginDocument = null)
        {
            _presenter = presenter;
            _action = action;
            _originDocument = OriginDocument;
            // The entity check defaults to on outside stock mode; a saved configuration overrides
            // it below.
            EntityCheck = !_presenter.SalesManager.IsStock;

            if (_action == "returnGoods")
            {
                _isReturn = true;
            }

            // An action not listed here leaves _documentRelationType at the enum default.
            if (_action == "origin" || _action == "returnGoods")
            {
                _documentRelationType = DocumentRelationType.Origin;
            }
            else if (_action == "conversion" || _action == "convertTo")
            {
                _documentRelationType = DocumentRelationType.Conversion;
            }
            else if (_action == "copy")
            {
                _documentRelationType = DocumentRelationType.Copy;
            }

            _configProvider = new ConfigProvider();
            _configurations = new DocumentReferenceConfigurations(_documentRelationType);
            // LoadConfigurations sets _configurations to null when nothing was saved for this
            // relation type, which is why later uses test for null.
            LoadConfigurations();

            if (_configurations != null)
            {
                EntityCheck = _configurations.EntityCheck;
            }

            _originDocumentsList = new ObservableCollection<ItemTransactionDocument>();
            _availableDetailsList = new ObservableCollection<SalesDocumentDetail>();
            _addedDetailsList = new ObservableCollection<SalesDocumentDetail>();

            // This runs after _originDocument is set, so an origin passed in selects the
            // destination-type branch.
            LoadAvailableLists();

            //quando é passado um documento de origem, passa directamente para o segundo passo
            if (_originDocument != null)
            {
                // From here on, _originDocument is the instance returned by Clone, and
                // UpdateDetailQuantities rewrites its Details.
                _originDocument = OriginDocument.Clone(true, false, true);
                _isSecondStepVisible = true;
                // If no line has quantity left, Details ends up empty and the second step opens
                // with no available lines.
                UpdateDetailQuantities(_originDocument);
                AddDocumentToReferencesList(_originDocument);
                _originDocumentsList.Add(_originDocument);
            }
        }

        //carrega os tipos de documento e as séries disponíveis consoante o tipo de referência
        private void LoadAvailableLists()
        {
            string invoiceType = null;
            // The current document's own type is excluded. Returns look for "NC" natures and drop
            // that exclusion.
            int excludedTypeId = _presenter.CurrentDocument.Type;
            var allowedNatures = new List<string>();
            var availableTypes = new List<XConfigDocumentsTypesBE>();

            if (_originDocument == null)
            {
                if (_documentRelationType != DocumentRelationType.Copy)
                {
                    if (_isReturn)
                    {
                        invoiceType = "NC";
                        excludedTypeId = 0;
                    }
                    else
                    {
                        invoiceType = _presenter.CurrentDocument.TypeEntity.InvoiceType.ToUpper();
                    }

                    if (_documentRelationType == DocumentRelationType.Conversion)
                    {
                        allowedNatures = DocumentNature.GetAllowedConversionNatures(invoiceType);
                    }
                    else
                    {
                        allowedNatures = DocumentNature.GetAllowedReferenceNatures(invoiceType);
                    }

                    if (allowedNatures != null && allowedNatures.Count > 0)
                    {
                        foreach (var documentType in _presenter.GetDocumentsTypesList())
                        {
                            if (allowedNatures.Contains(documentType.InvoiceType) && documentType.Id != excludedTypeId)
                            {
                                availableTypes.Add(documentType);
                            }
                        }
                    }
                }
                else
                {
                    // Copies may come from any configured type except DocumentType 2, whatever the
                    // current document's nature.
                    availableTypes = GlobalVars.GlobalListXConfigDocumentsTypes.Where(doc => doc.DocumentType != 2).ToList();
                }

                // When no type is allowed, the type, the series and both lists stay null.
                if (availableTypes.Count > 0)
                {
                    XConfigDocumentsTypesBE selectedType = null;
                    XConfigDocumentsSeriesBE selectedSerie = null;
                    _availableSeries = _presenter.GetDocumentsSeriesList();

                    //repõe as últimas escolhas do utilizador
                    if (_configurations != null)
                    {
                        // A remembered type is restored only if it is still allowed, while the
                        // remembered series is looked up among all series.
                        selectedType = availableTypes.Find(x => x.Id == _configurations.DocumentTypeId);
                        selectedSerie = _availableSeries.Find(x => x.Id == _configurations.DocumentSerieId);
                    }

                    if (selectedType == null)
                    {
                        selectedType = availableTypes[0];
                    }

                    if (selectedSerie == null)
                    {
                        // Falls back to the terminal's default series, then to the first series.
                        selectedSerie = _availableSeries.Find(x => x.Id == IniFile.TerminalConfiguration.DefaultSerieId);

                        if (selectedSerie == null && _availableSeries.Count > 0)
                        {
                            selectedSerie = _availableSeries[0];
                        }
                    }

                    // This sets the field, not the property, so the internal-document check in the
                    // CurrentDocumentType setter does not run for this initial choice.
                    _currentDocumentType = selectedType;
                    _availableDocs = availableTypes;
                    _currentDocumentSerie = selectedSerie;
                }
            }
            else
            {
                // With an origin document, destination types come from its nature. The first
                // allowed type is taken and saved choices are ignored.
                invoiceType = _originDocument.TypeEntity.InvoiceType.ToUpper();
                allowedNatures = DocumentNature.GetAllowedDocumentConversionDestinations(invoiceType);

                if (allowedNatures.Count > 0)
                {
                    foreach (var documentType in _presenter.GetDocumentsTypesList())
                    {
                        if (allowedNatures.Contains(documentType.InvoiceType) && documentType.Id != _presenter.CurrentDocument.Type)
                        {
                            availableTypes.Add(documentType);
                        }
                    }
                }

                if (availableTypes.Count > 0)
                {
                    _currentDocumentType = availableTypes[0];
                }

                _availableSeries = _presenter.GetDocumentsSeriesList();
                // Only the terminal's default series is tried here, and it stays null if that id
                // is not in the list.
                _currentDocumentSerie = _availableSeries.Find(x => x.Id == IniFile.TerminalConfiguration.DefaultSerieId);
                _availableDocs = availableTypes;
            }

            // Opening the screen resets the Mbway and Guita payment verifications.
            _presenter.ResetVerificationMbwayPayment();
            _presenter.ResetVerificationGuitaPayment();
        }

        public void ResetVerificationMbwayPayment()
        {
            _presenter.ResetVerificationMbwayPayment();
        }

        public void ResetVerificationGuitaPayment()
        {
            _presenter.ResetVerificationGuitaPayment();
        }

        //é o método que retorna a criteria e o tipo de referencia para uma nova instancia de busca de documento a ser referenciado
        public SalesDocumentFindReferencePresenter FindReferencePresenter
        {
            get
            {
                // CurrentDocumentType and CurrentDocumentSerie must be set here. Copies never
                // filter by entity.
                var criteria = new DocumentSelectionCriteria
                {
                    TypeId = CurrentDocumentType.Id,
                    SeriesId = CurrentDocumentSerie.Id
                };

                //se o tipo de doc, é interno, temos que filtrar as referencias pelo utilizador deste tipo, independentemente da natureza
                if (_isInternalDoc && _documentRelationType != DocumentRelationType.Copy)
                {
                    //no caso do tipo de documento interno for opcional, quando EntityKeyFilter não foi definido, não deve filtrar referencias de documentos internos
                    if (string.IsNullOrEmpty(_entityKeyFilter))
                    {
                        criteria.InitialEntity = null;
                        criteria.FinalEntity = null;
                    }
                    else
                    {
                        criteria.InitialEntity = _entityKeyFilter;
                        criteria.FinalEntity = _entityKeyFilter;
                    }
                }
                else if (CurrentCustomer != null && CurrentCustomer.KeyId != null && _documentRelationType != DocumentRelationType.Copy)
                {
                    criteria.InitialEntity = CurrentCustomer.KeyId;
                    criteria.FinalEntity = CurrentCustomer.KeyId;
                }
                return new SalesDocumentFindReferencePresenter(criteria, _documentRelationType);
            }
        }

        public ItemTransactionDocument ReturnReference
        {
            get
            {
                return this._returnReference;
            }
            set
            {
                // For internal documents, picking a return reference sets the entity filter to
                // that document's entity.
                if (value != null && _isInternalDoc)
                {
                    EntityKeyFilter = value.EntityId;
                }
                this._returnReference = value;
            }
        }

        //na referencia das guias, se escolheu mais do que uma guia, reseta a lista de documentos, segunda passagem
        public IList SelectedDocuments
        {
            get { return _documents; }
            set
            {
                _documents = value;
                // With several documents selected, each is added by number using the current type
                // and series. A single selection is not added here, and a customer is required
                // except for copies.
                if (_documents != null && _documents.Count > 1)
                {
                    if ((CurrentCustomer != null && !string.IsNullOrEmpty(CurrentCustomer.KeyId)) || _action == "copy")
                    {
                        foreach (Object selected in _documents)
                        {
                            var item = selected as ItemTransactionDocument;
                            if (item != null)
                            {
                                // The field is set directly, so no change fires per document; the
                                // number is reset and announced once after the loop.
                                this._currentDocumentNumber = item.Number;
                                this.AddDocumentHeaderReference(true);
                            }
                        }

                        CurrentDocumentNumber = 0;
                        RaisePropertyChanged("CurrentDocumentNumber");
                    }
                }
            }
        }

        //passo1 no selectWindow do wpf
        public bool IsStep1Visible
        {
            get { return !_isSecondStepVisible; }
        }

        //passo2 no selectWindow do wpf
        public bool IsStep2Visible
        {
            get { return _isSecondStepVisible; }
            set
            {
                SetProperty(ref _isSecondStepVisible, value, "IsStep2Visible");
                this.RaisePropertyChanged("IsStep1Visible");
            }
        }

        public decimal MaxQuantityToAdd
        {
            get
            {
                // The limit is the full quantity of the selected line; with nothing selected it is
                // 1.
                if (_selectedAvailableDetail != null)
                {
                    return _selectedAvailableDetail.Quantity;
                }

                return 1;
            }
        }

        public decimal MaxQuantityToRemove
        {
            get
            {
                if (_selectedAddedDetail != null)
                {
                    return _selectedAddedDetail.Quantity;
                }

                return 1;
            }
        }

        public bool CanMoveNext
        {
            get
            {
                if (_originDocumentsList.Count > 0)
                {
                    return true;
                }

                return false;
            }
        }

        public bool CanRemoveDocument
        {
            get { return _currentSelectedDocumentToRemove != null; }
        }

        public bool CanAddOne
        {
            get
            {
                // Single-unit moves are not offered for service items. When the current document
                // is "FRT" or "RTF", no per-line moves are offered, but Add All stays available.
                return (_selectedAvailableDetail != null) && (_selectedAvailableDetail.Item.ItemType != (int) ItemTypeChoice.Service)
                       && _presenter.CurrentDocument.InvoiceType != "FRT" && _presenter.CurrentDocument.InvoiceType != "RTF";
            }
        }

        public bool CanAdd
        {
            get
            {
                return (_selectedAvailableDetail != null) && _presenter.CurrentDocument.InvoiceType != "FRT" && _presenter.CurrentDocument.InvoiceType != "RTF";
            }
        }

        public bool CanAddAll
        {
            get
            {

                return _availableDetailsList != null && _availableDetailsList.Count > 0;
            }
        }

        public bool CanRemove
        {
            get
            {
                return (_selectedAddedDetail != null) && _presenter.CurrentDocument.InvoiceType != "FRT" && _presenter.CurrentDocument.InvoiceType != "RTF";
            }
        }

        public bool CanRemoveOne
        {
            get
            {
                return (_selectedAddedDetail != null) && (_selectedAddedDetail.Item.ItemType != (int) ItemTypeChoice.Service)
                       && _presenter.CurrentDocument.InvoiceType != "FRT" && _presenter.CurrentDocument.InvoiceType != "RTF";
            }
        }

        public bool CanRemoveAll
        {
            get
            {
                return _addedDetailsList != null && _addedDetailsList.Count > 0;
            }
        }

        public string CurrentCustomerName
        {
            get
            {
                if (_isInternalDoc)
                {
                    return string.Empty;
                }

                //not a valid entity condition
                if (_presenter.SalesManager.UsePosMode && _presenter.CurrentDocument.Entity.KeyId == "0")
                {
                    return string.Empty;
                }

                return _presenter.CurrentDocument.Entity.KeyId + " - " + _presenter.CurrentDocument.Entity.Name;
            }
        }

        //método que retorna a entidade do documento, uma vez que por defeito são internos e não tem entidade
        public Entity CurrentCustomer
        {
            get
            {
                // Internal documents and the POS key "0" report no customer, which removes the
                // customer filter in FindReferencePresenter.
                if (_isInternalDoc)
                {
                    return null;
                }

                //not a valid entity condition
                if (_presenter.SalesManager.UsePosMode && _presenter.CurrentDocument.Entity.KeyId == "0")
                {
                    return null;
                }

                //otherwise
                return _presenter.CurrentDocument.Entity;
            }
            set
            {
                _presenter.CurrentDocument.Entity = value;
                this.RaisePropertyChanged("CurrentCustomerName");
            }
        }

        public string EntityKeyFilter
        {
            get
            {
                return _entityKeyFilter;
            }
            set
            {
                _entityKeyFilter = value;
                RaisePropertyChanged("EntityKeyFilter");
            }
        }

        public string EntityTypeDescription
        {
            get
            {
                return _entityTypeDescription;
            }
            set
            {
                _entityTypeDescription = value;
                RaisePropertyChanged("EntityTypeDescription");
            }
        }

        //List<tiposdeintos>
        public List<XConfigDocumentsTypesBE> DocumentTypesList
        {
            get { return _availableDocs; }
        }

        //List<series>
        public List<XConfigDocumentsSeriesBE> DocumentSeriesList
        {
            get { return _availableSeries; }
        }

        public XConfigDocumentsTypesBE CurrentDocumentType
        {
            get { return _currentDocumentType; }
            set
            {
                SetProperty(ref _currentDocumentType, value, "CurrentDocumentType");
                _isInternalDoc = false;
                //caso seja um tipo de documento interno, deve mudar o actual entityType para o tipo de entidade deste documento configurado
                if (_currentDocumentType != null && _currentDocumentType.InvoiceType.Equals("DI") &&
                    _currentDocumentType.DefaultEntityType > (int)EntityTypeChoice.None)
                {
                    var entityType = new RalnoRa.GC.Core.Presenter.EntityTypesPresenter().GetEntityType(_currentDocumentType.DefaultEntityType);
                    EntityTypeDescription = entityType.Description + ":";
                    _isInternalDoc = true;
                }
            }
        }

        public XConfigDocumentsSeriesBE CurrentDocumentSerie
        {
            get { return _currentDocumentSerie; }
            set
            {
                SetProperty(ref _currentDocumentSerie, value, "CurrentDocumentSerie");
            }
        }

        public int CurrentDocumentNumber
        {
            get { return _currentDocumentNumber; }
            set { SetProperty(ref _currentDocumentNumber, value, "CurrentDocumentNumber"); }
        }

        public ObservableCollection<ItemTransactionDocument> OriginDocumentsList
        {
            get { return _originDocumentsList; }
        }

        //quando está em second step, deve apresentar o documento de origem que foi passado no window inicial do sales component na consola
        public bool ShowDestinationDocuments
        {
            get { return _originDocument != null; }
        }

        public int SalesmanDocConverterOption {
            get { return (int)_salesmanDocConverterOption; }
            set { _salesmanDocConverterOption = (SalesmanDocConverterOption)value; }
        }

        private SalesmanDocConverterOption _salesmanDocConverterOption = global::RalnoRa.GC.Core.ViewModel.SalesmanDocConverterOption.MapToDocument;

        public bool IsDocConverter {
            get { return _documentRelationType == DocumentRelationType.Conversion && !ShowDestinationDocuments; }
        }

        public bool ShowEntityCheck
        {
            get { return _documentRelationType == DocumentRelationType.Copy && _presenter.SalesManager.IsSale; }
        }

        public bool EntityCheck { get; set; }

        public bool ShowUseDestinWarehouse
        {
            get { return _documentRelationType == DocumentRelationType.Origin; }
        }

        public bool UseDestinWarehouse { get; set; }

        public ItemTransactionDocument CurrentSelectedDocumentToRemove
        {
            get { return _currentSelectedDocumentToRemove; }
            set
            {
                SetProperty(ref _currentSelectedDocumentToRemove, value, "CurrentSelectedDocumentToRemove");
                this.RaisePropertyChanged("CanRemoveDocument");
                this.RaisePropertyChanged("CanMoveNext");
            }
        }

        #endregion

        #region OriginStep

        public ObservableCollection<RalnoRa.Framework.Column> OriginHeaderColumns
        {
            get
            {
                if (_originHeaderColumns == null)
                {
                    _originHeaderColumns = new ObservableCollection<RalnoRa.Framework.Column>
                    {
                        new RalnoRa.Framework.Column("DocumentIdentifier", Language.Translate(33948)),
                        new RalnoRa.Framework.Column("CreateDate", Language.Translate(33949), false, new DateCellTemplateAttribute(false, false)),
                        new RalnoRa.Framework.Column("TotalAmount", Language.Translate(33950), false, new AmountCellTemplateAttribute())
                    };
                }
                return _originHeaderColumns;
            }
        }

        public ObservableCollection<RalnoRa.Framework.Column> OriginDetailColunms
        {
            get
            {
                if (_originDetailColumns == null)
                {
                    _originDetailColumns = new ObservableCollection<RalnoRa.Framework.Column>
                    {
                        new RalnoRa.Framework.Column("ItemKeyId", Language.Translate(33951)),
                        new RalnoRa.Framework.Column("DescriptionHolder", Language.Translate(33952)),
                        new RalnoRa.Framework.Column("Quantity", Language.Translate(33953), false, new QuantityCellTemplateAttribute()),
                        new RalnoRa.Framework.Column("UnitPrice", Language.Translate(33954), false, new AmountCellTemplateAttribute()),
                        new RalnoRa.Framework.Column("Total", Language.Translate(33955), false, new AmountCellTemplateAttribute())
                    };
                }

                return _originDetailColumns;
            }
        }

        public string MessageAddDocument
        {
            get { return _messageAddDocument; }
            set { SetProperty(ref _messageAddDocument, value, "MessageAddDocument"); }
        }

        #endregion

        #region SecondStep

        public ObservableCollection<SalesDocumentDetail> AvailableDetailsList
        {
            get { return _availableDetailsList; }
        }

        public ObservableCollection<SalesDocumentDetail> AddedDetailsList
        {
            get { return _addedDetailsList; }
        }

        public SalesDocumentDetail SelectedAvailableDetail
        {
            get { return _selectedAvailableDetail; }
            set
            {
                SetProperty(ref _selectedAvailableDetail, value, "SelectedAvailableDetail");
                RaisePropertyChanged("CanAddOne");
                RaisePropertyChanged("CanAdd");
                RaisePropertyChanged("CanAddAll");
                RaisePropertyChanged("MaxQuantityToAdd");
                RaisePropertyChanged("MaxQuantityToRemove");
            }
        }

        public SalesDocumentDetail SelectedAddedDetail
        {
            get { return _selectedAddedDetail; }
            set
            {
                SetProperty(ref _selectedAddedDetail, value, "SelectedAddedDetail");
                RaisePropertyChanged("CanRemoveOne");
                RaisePropertyChanged("CanRemove");
                RaisePropertyChanged("CanRemoveAll");
                RaisePropertyChanged("MaxQuantityToAdd");
                RaisePropertyChanged("MaxQuantityToRemove");
            }
        }

        #endregion

        #region BackButton Buttons

        public bool CanGoBack
        {
            get { return _originDocument == null; }
        }

        #endregion

        #region OriginMethods

        //metodo para adicionar um documento como origem de documentos para conversão ou cópia
        public bool AddDocumentHeaderReference(bool ShowMessage = true)
        {
			// With ShowMessage false, this generic text stays after a failure because specific
			// messages are set only when ShowMessage is true. It is cleared only on success.
			MessageAddDocument = Language.Translate(33956);

            SalesDocument tempDoc;

			// Type, series and number are checked before the document is read. tempDoc is assigned
			// only by ValidateTempDocument, so it must run before CheckDocumentConditions;
			// evaluation stops at the first failure.
			if (!ValidateDocumentType(ShowMessage) || 
				!ValidateDocumentSerie(ShowMessage) ||
				!ValidateDocumentNumber(ShowMessage) ||
				!ValidateTempDocument(ShowMessage, out tempDoc) ||
				!CheckDocumentConditions(ShowMessage, tempDoc))
			{
				return false;
			}
            // This runs before UpdateDetailQuantities, so zero-tax lines already have matching
            // prices when quantities are recalculated.
            AdjustsPriceOfEachItemInDetailsList(tempDoc);
            
            // For copies, the entity check and the quantity update are skipped and every line
            // keeps its full quantity.
            if (!ValidatePaymentConditions(ShowMessage, tempDoc) ||
                !ConfigureAndValidateDocumentEntity(ShowMessage, tempDoc))
				return false;
			
            AddDocumentToReferencesList(tempDoc);
			_originDocumentsList.Add(tempDoc);

			this.RaisePropertyChanged("OriginDocumentsList");
			this.RaisePropertyChanged("CanMoveNext");
			this.RaisePropertyChanged("AvailableDetailsList");
			this.RaisePropertyChanged("AddedDetailsList");
			// Resetting the number forces a new one before the next add, since
			// ValidateDocumentNumber rejects 0.
			CurrentDocumentNumber = 0;
            MessageAddDocument = "";

            return true;
        }

        private bool ConfigureAndValidateDocumentEntity(bool ShowMessage, SalesDocument salesDocument)
        {
			if (_action != "copy")
			{
				// The entity is adopted before quantities are checked. A document rejected for
				// having no quantity left may already have set the current customer.
				if (!ConfigureEntityForCurrentDocument(ShowMessage, salesDocument))
					return false;


				if (!UpdateDetailQuantities(salesDocument))
				{
					// When nothing remains and the origin holds a "GA" payment, the Guita
					// verification is reset.
					CheckPaymentMechanismGuitaExist(salesDocument);

					SetValueInMessageAddDocument(ShowMessage, 33964);
					return false;
				}
			}

			return true;
		}

        private void CheckPaymentMechanismGuitaExist(SalesDocument salesDocument)
        {
			bool exist = salesDocument.PaymentDetails.Exists(x => x.PaymentMechanism == "GA");
			if (exist)
				ResetVerificationGuitaPayment();
		}

        private bool ConfigureEntityForCurrentDocument(bool ShowMessage, SalesDocument salesDocument)
        {
			var entity = salesDocument.Entity;

			// A current document with no entity, or key "0" in POS mode, takes the origin's
			// entity. After that, every further origin must have the same key. Internal documents
			// skip both rules.
			if (string.IsNullOrEmpty(_presenter.CurrentDocument.Entity.KeyId) || 
			    (_presenter.SalesManager.UsePosMode && _presenter.CurrentDocument.Entity.KeyId == "0"))
            {
                if (!_isInternalDoc)
				{
					// Entities marked ForbiddenDocuments are not adopted.
					if (entity.ForbiddenDocuments)
					{
						MessageAddDocument = Language.Translate(14019);
						return false;
					}

					_presenter.SalesManager.SetEntity(entity.Clone(), false);
					_presenter.SalesManager.SetExtraAddress(salesDocument, entity);
				    _presenter.SalesManager.RaisePropertyChanged("AvailableTaxList");
                    RaisePropertyChanged("CurrentCustomerName");
                }
            }
            // compara se os documentos não são de entidades diferentes
            else if (!_isInternalDoc && _presenter.CurrentDocument.Entity.KeyId != entity.KeyId)
            {
                SetValueInMessageAddDocument(ShowMessage, 33963);
                return false;
            }

			return true;
        }

        private bool UpdateDetailQuantities(ItemTransactionDocument doc)
        {
			var transferedDetailsList = new ObservableCollection<RalnoRa.Entities.SalesDocumentDetail>();

			// Efetua o cálculo das quantidades da factura que faltam, caso estas foram a primeira vez inseridas na factura final
			foreach (var detail in doc.Details)
			{
				var detailsManager = _presenter.SalesManager.GetNewDetailManager();
				decimal tempDetailQuantity = detail.Quantity;
				decimal maxQuantityAvailable = detail.Quantity;
				// Zero-quantity lines are skipped before the unit price division below, which
				// would otherwise divide by zero. They are also left out of the rebuilt Details.
				if (tempDetailQuantity == 0)
					continue;

				// Tipo de documento
				var currentDocumentType = _presenter.CurrentDocument.TypeEntity;
				var tempDocumentType = doc.TypeEntity;

				// HasTaxIncludedPrices não vem inicializado do Documento tempDoc pois é derivado da Entidade e do tipo de doc
				doc.HasTaxIncludedPrices = _presenter.SalesManager.CurrentDocument.HasTaxIncludedPrices;
				detail.CloseUserId = SystemSettings.CurrentUser.Id;
				detailsManager.Init(detail);

				// coloca os descontos a 0
				if (_documentRelationType == DocumentRelationType.Origin)
				{
					// se a consola for sem preços com iva incluido, existe dois preços nos detalhes do documento da origem
					var price = new Price
					{
						TaxIncludedPrice = (detail.TotalAmount / detail.Quantity),
						NetPrice = (detail.TotalNetAmount / detail.Quantity)
					};
					doc.HasTaxIncludedPrices = _presenter.SalesManager.CurrentDocument.HasTaxIncludedPrices;
					detail.Price = price;

					detail.HeaderDiscountAmount = 0;
					detailsManager.SetDiscountAmount(0);
					detailsManager.SetTotalDiscountPercentage(0);
				}

				// Efetua o cálculo das quantidades referidas em relação à nova factura, independentemente de estarem a ser convertidas na nova ou não
				var auxDetailReferences = doc.DocumentReferences.Where(x => x.RelationType == _documentRelationType && x.OriginBodyGuid == detail.Guid);
				// Only references of the same relation type that point at this exact line count,
				// so a conversion does not use up quantity taken by a copy.
				var quantityAlreadyReferenced = auxDetailReferences.Sum(x => x.Quantity);

				// se já existir algum valor referenciado, ainda é possivel criar outra referencia de anexo somente com uma quantidade nula ou negativa 
				if (doc.TypeEntity.IsAdvancement && doc.HasBeenUsedForOriginReferences(DocumentRelationType.Conversion))
					tempDetailQuantity = 0;
				else
					tempDetailQuantity -= quantityAlreadyReferenced;

				//(gc-271 - antes era adicionado o conteúdo da lista das references, mas caso quisessem copiar guitas de adiantamentos com métodos de pagamento por exemplo
				//faria não pela lista mas pelo total dos pagamentos. Verificar se não traz problemas reposicionar isto aqui, pré field?)
				if (_action != "convertTo")
				{
					// References already added to the document being built are also subtracted, so
					// adding the same origin twice cannot transfer more than remains; "convertTo"
					// skips this step. Example: a line of 10 with 3 referenced earlier and 2
					// already in this document leaves 5.
					quantityAlreadyReferenced = _presenter.CurrentDocument.DocumentReferences.Sum(x => x.OriginBodyGuid == detail.Guid ? x.Quantity : 0);
					tempDetailQuantity -= quantityAlreadyReferenced;
				}

				if (tempDetailQuantity <= 0)
					continue;

				// calculado manualmente, devido às referências
				if (detail.Item.StockControl)
				{
					//caso o tipo de doc. corrente seja com stock, ou este tipo de doc tenha stock bem distinto do tipo de doc. temporario(de confonto)
					//aumenta ou reduz a quantidade em funçao da maximidade do stock
					if (currentDocumentType.StockFlow != tempDocumentType.StockFlow || currentDocumentType.StockBehaviour != tempDocumentType.StockBehaviour)
					{
						// copiar e transformar logo o stockFlow e o StockBehaviour - slide 37				
						detail.StockFlow = (StockFlow) currentDocumentType.StockFlow;
						detail.StockBehavior = (StockBehaviour) currentDocumentType.StockBehaviour;

						if (currentDocumentType.StockFlow != (int)StockFlow.none && currentDocumentType.StockBehaviour != 2 && currentDocumentType.StockFlow != (int)StockFlow.ingoing && currentDocumentType.StockBehaviour != 0)
						{
							//iniciliza o stock para ser adquirido o correcto
							//truque: coloca a quantidade a zero para ir buscar o stock para esse armazém independentemente da quantidade disponivel ser negativa

							detail.Quantity = 0;
							detailsManager.UpdateDetailStock(detail);

							//vai aos detalhes de stock que está a querer transferir para obter a quantidade correcta do stock actual
							if (currentDocumentType.StockBehaviour != 1 && detail.CurrentStock.AvailableQuantity > 0 && detail.CurrentStock.AvailableQuantity < tempDetailQuantity)
							{
								//defenido a quantidade disponivel para nao ficar com o stock negativo ao transformar neste documento
								tempDetailQuantity = detail.CurrentStock.AvailableQuantity;
							}
						}
					}
				}

				if (detail.HasComponents)
					foreach (var comp in detail.Components)
					{
						if (comp.Item.StockControl)
						{
							if (currentDocumentType.StockFlow != tempDocumentType.StockFlow || currentDocumentType.StockBehaviour != tempDocumentType.StockBehaviour)
							{
								comp.StockFlow = (StockFlow)currentDocumentType.StockFlow;
								comp.StockBehavior = (StockBehaviour)currentDocumentType.StockBehaviour;
							}
						}
					}

				if (detailsManager.SetQuantity(tempDetailQuantity, false, false, false, true, true))
				{
					//caso seja um documento com venda de embalagens e sendo a quantidade alterada, deverá ser efetuada tambem a formula de medidas
					if (detail.Item.UnitOfSale > 0 && maxQuantityAvailable != tempDetailQuantity)
					{
						ItemUnitBE itemUnitSale = GlobalVars.GlobalListItemUnit.FirstOrDefault(x => x.Id == detail.Item.UnitOfSale);
						if (itemUnitSale != null && itemUnitSale.UseFormula && !string.IsNullOrEmpty(itemUnitSale.Formula) && detail.ItemMeasure != null)
						{
							//calculado na formula
							decimal totalCalculatedMeasure1 = (tempDetailQuantity * detail.VolumeCount) / maxQuantityAvailable;
							detailsManager.SetMeasures(detail.ItemMeasure.Measure1,
								 detail.ItemMeasure.Measure2,
								 detail.ItemMeasure.Measure3,
								 totalCalculatedMeasure1);
						}
					}

					transferedDetailsList.Add(detail);
				}
			}

			// Details is replaced here, so lines with nothing left, zero lines and lines whose
			// SetQuantity failed disappear from this document. Callers add only what remains, and
			// the result is false when no line is left.
			doc.Details = transferedDetailsList;

			// se existirem detalhes ou seja detalhes tranferidos
			return transferedDetailsList.Count > 0;
        }

		public bool IsEmptyDocumentList()
		{
			// A single line counts as empty because the details keep a blank New line at the end.
			if (_presenter.CurrentDocument.Details.Count == 1)
				return true;

			return false;
		}

        //Remove uma linha da lista de origens para se poder escolher outra origem
        public void RemoveDocumentHeaderReference()
        {
			// Payment verifications are reset before the selection check, even when nothing is
			// selected.
			ResetPaymentVerification(_presenter.VerificationMbwayPayment, _presenter.ResetVerificationMbwayPayment);
			ResetPaymentVerification(_presenter.VerificationGuitaPayment, _presenter.ResetVerificationGuitaPayment);

            if (_currentSelectedDocumentToRemove != null)
            {
                // Lines of the removed document are dropped from both lists by DocumentGuid,
                // including lines already moved to the added list.
                RemoveSelectedCurrentDocument(_addedDetailsList);
                RemoveSelectedCurrentDocument(_availableDetailsList);

                _originDocumentsList.Remove(_currentSelectedDocumentToRemove);

                // The selection falls to the first remaining document; the field is set directly
                // and the change is raised once.
                if (_originDocumentsList.Count > 0)
                {
                    _currentSelectedDocumentToRemove = _originDocumentsList[0];
                }
                else
                {
                    _currentSelectedDocumentToRemove = null;
                }

                RaisePropertyChanged("CurrentSelectedDocumentToRemove");
            }
        }

        //passa as linhas do documento temporario para a lista que sai no segundo passo para se escolher os artigos para incluir na fatura final
        public void AddDocumentToReferencesList(ItemTransactionDocument doc)
        {
            var headerStockList = new Dictionary<string, Dictionary<int, ItemStock>>();

            //carrega o stock para os artigos do documento
            if (doc.TypeEntity.StockFlow != (int)StockFlow.NoStock || _presenter.CurrentDocument.TypeEntity.StockFlow != (int)StockFlow.NoStock)
            {
                var debitOrTransferDocTypes = _presenter.CurrentDocument.TypeEntity.DocumentType == (int)DocumentType.DebitNoteWithItens ||
                                              _presenter.CurrentDocument.TypeEntity.DocumentType == (int)DocumentType.Transport;
                
                headerStockList = new ItemStockProvider().GetAllForDocument(doc.Guid, debitOrTransferDocTypes);
            }

            for (int i = 0; i < doc.Details.Count; i++)
            {
                // Blank New lines are not offered.
                if (doc.Details[i].State != DetailStateType.New)
                {
                    VerifyCurrentStockDetail(doc.Details[i], headerStockList);
                    _availableDetailsList.Add(doc.Details[i]);

                    // The first offered line becomes the selection only when nothing is selected
                    // yet.
                    if (_selectedAvailableDetail == null)
                    {
                        SelectedAvailableDetail = _availableDetailsList[0];
                    }
                }
            }
        }

        private void VerifyCurrentStockDetail(SalesDocumentDetail salesDocumentDetail, Dictionary<string, Dictionary<int, ItemStock>> stock)
        {
            if (!string.IsNullOrEmpty(salesDocumentDetail.ItemKeyId))
            {
                var itemStock = new ItemStock {ItemKeyId = salesDocumentDetail.ItemKeyId};

                if (salesDocumentDetail.HasAttributes())
                {
                    itemStock.Attributes = salesDocumentDetail.ItemAttributes;
                }

                var stockKey = itemStock.GetUniqueKey(false);

                // Lookup is by item key plus attributes, then by origin warehouse. A known item
                // without that warehouse keeps its CurrentStock, while an unknown item on a
                // stock-moving line gets an empty ItemStock.
                if (stock.ContainsKey(stockKey))
                {
                    if (stock[stockKey].ContainsKey(salesDocumentDetail.OriginWarehouse))
                    {
                        salesDocumentDetail.CurrentStock = stock[stockKey][salesDocumentDetail.OriginWarehouse];
                    }
                }
                else if (salesDocumentDetail.StockFlow != StockFlow.NoStock)
                {
                    salesDocumentDetail.CurrentStock = new ItemStock();
                }
            }
        }

        //Adiciona a quantidade escolhida de um artigo à lista das linhas que perztencerão à fatura final

        #region Second Step Buttons Methods
        public void AddQuantity(decimal quantity = 1)
        {
            // A move larger than the selected line's quantity is ignored; with nothing selected
            // the limit is 1.
            if (_selectedAvailableDetail != null && MaxQuantityToAdd >= quantity)
            {
                TransferDetail(_availableDetailsList, _addedDetailsList, _selectedAvailableDetail, quantity);
                // The spin values are clamped so they never exceed what the new selection can
                // move.
                if (QuantityToAdd > MaxQuantityToAdd) QuantityToAdd = MaxQuantityToAdd;
                if (QuantityToRemove > MaxQuantityToRemove) QuantityToRemove = MaxQuantityToRemove;
                RaisePropertyChanged("CanAddOne");
                RaisePropertyChanged("CanAdd");
                RaisePropertyChanged("CanAddAll");
                RaisePropertyChanged("QuantityToAdd");
                RaisePropertyChanged("QuantityToRemove");
                RaisePropertyChanged("MaxQuantityToAdd");
                RaisePropertyChanged("MaxQuantityToRemove");
            }
        }
        public decimal QuantityToAdd { get; set; } = 1;

        //Remove a quantidade escolhida de um artigo à lista das linhas que perztencerão à fatura final
        public void RemoveQuantity(decimal quantity = 1)
        {
            if (_selectedAddedDetail != null && MaxQuantityToRemove >= quantity)
            {
                TransferDetail(_addedDetailsList, _availableDetailsList, _selectedAddedDetail, quantity);
                if (QuantityToRemove > MaxQuantityToRemove) QuantityToRemove = MaxQuantityToRemove;
                if (QuantityToAdd > MaxQuantityToAdd) QuantityToAdd = MaxQuantityToAdd;
                RaisePropertyChanged("CanRemoveOne");
                RaisePropertyChanged("CanRemove");
                RaisePropertyChanged("CanRemoveAll");
                RaisePropertyChanged("QuantityToAdd");
                RaisePropertyChanged("QuantityToRemove");
                RaisePropertyChanged("MaxQuantityToAdd");
                RaisePropertyChanged("MaxQuantityToRemove");
            }
        }
        public decimal QuantityToRemove { get; set; } = 1;

        //Adiciona a quantidade toda de um artigo à lista das linhas que perztencerão à fatura final que seá seleccionado na lista de cima
        public void AddLine()
        {
            if (_selectedAvailableDetail != null)
            {
                TransferDetail(_availableDetailsList, _addedDetailsList, _selectedAvailableDetail, _selectedAvailableDetail.Quantity);

                QuantityToAdd = 1;
                QuantityToRemove = 1;

                RaisePropertyChanged("CanAddOne");
                RaisePropertyChanged("CanAdd");
                RaisePropertyChanged("CanAddAll");
                RaisePropertyChanged("QuantityToAdd");
                RaisePropertyChanged("QuantityToRemove");
                RaisePropertyChanged("MaxQuantityToAdd");
                RaisePropertyChanged("MaxQuantityToRemove");
            }
        }

        //Remove a quantidade total de um artigo à lista das linhas que perztencerão à fatura final
        public void RemoveLine()
        {
            if (_selectedAddedDetail != null)
            {
                TransferDetail(_addedDetailsList, _availableDetailsList, _selectedAddedDetail, _selectedAddedDetail.Quantity);

                QuantityToAdd = 1;
                QuantityToRemove = 1;

                RaisePropertyChanged("CanRemoveOne");
                RaisePropertyChanged("CanRemove");
                RaisePropertyChanged("CanRemoveAll");
                RaisePropertyChanged("QuantityToAdd");
                RaisePropertyChanged("QuantityToRemove");
                RaisePropertyChanged("MaxQuantityToAdd");
                RaisePropertyChanged("MaxQuantityToRemove");
            }
        }

        //Adiciona todas as linhas à lista das linhas que perztencerão à fatura final
        public void AddAll()
        {
            // Each pass moves the whole first line, which removes it, so the loop ends when the
            // list is empty.
            while(_availableDetailsList.Count > 0)
            {
                TransferDetail(_availableDetailsList, _addedDetailsList, _availableDetailsList[0], _availableDetailsList[0].Quantity);
            }

            QuantityToAdd = 1;
            QuantityToRemove = 1;

            RaisePropertyChanged("CanAddOne");
            RaisePropertyChanged("CanAdd");
            RaisePropertyChanged("QuantityToAdd");
            RaisePropertyChanged("QuantityToRemove");
            RaisePropertyChanged("MaxQuantityToAdd");
            RaisePropertyChanged("MaxQuantityToRemove");
        }

        //Remove todas as linhas à lista das linhas que perztencerão à fatura final
        public void RemoveAll()
        {
            while(_addedDetailsList.Count > 0)
            {
                TransferDetail(_addedDetailsList, _availableDetailsList, _addedDetailsList[0], _addedDetailsList[0].Quantity);
            }

            QuantityToAdd = 1;
            QuantityToRemove = 1;

            RaisePropertyChanged("CanRemoveOne");
            RaisePropertyChanged("CanRemove");
            RaisePropertyChanged("QuantityToAdd");
            RaisePropertyChanged("QuantityToRemove");
            RaisePropertyChanged("MaxQuantityToAdd");
            RaisePropertyChanged("MaxQuantityToRemove");
        }
        #endregion

        #region AdditionalMethodsForSecondStep
        //Adiciona um artigo a uma das listas presentes na interface do utilizador
        private void AddToList(ObservableCollection<SalesDocumentDetail> list, SalesDocumentDetail detail, decimal quantity)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].Guid == detail.Guid)
                {
                    // Lines are matched by Guid, so moving part of a line back merges into the
                    // existing entry instead of adding a duplicate.
                    SetDetailQuantity(list[i], list[i].Quantity + quantity);
                    return;
                }
            }
            //A lista não contém o detalhe, então adiciona-se
            list.Add(detail.Clone());
            SetDetailQuantity(list[list.Count - 1], quantity);
        }


        //Remove um artigo a uma das listas presentes na interface do utilizador
        private void RemoveFromList(ObservableCollection<SalesDocumentDetail> list, SalesDocumentDetail detail, decimal quantity)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].Guid == detail.Guid)
                {
                    decimal newDetailQuantity = list[i].Quantity - quantity;

                    // Reaching zero or below removes the entry, and a Guid not in the list changes
                    // nothing.
                    if (newDetailQuantity <= 0)
                    {
                        list.RemoveAt(i);
                        return;
                    }

                    SetDetailQuantity(list[i], newDetailQuantity);
                    return;
                }
            }
        }
        #endregion

		private void SetDetailQuantity(RalnoRa.Entities.SalesDocumentDetail detail, decimal quantity)
		{
			// The shared DetailManager acts on the detail last passed to Init, so every call below
			// applies to this detail.
			_presenter.SalesManager.DetailManager.Init(detail);

			//caso seja artigo com embalagens com compra por medida, deverá ser efetuada a formula de medidas
			if (detail.Item.UnitOfSale > 0 && detail.Quantity != quantity)
			{
				ItemUnitBE itemUnitSale = GlobalVars.GlobalListItemUnit.FirstOrDefault(x => x.Id == detail.Item.UnitOfSale);
				if (itemUnitSale != null && itemUnitSale.UseFormula && !string.IsNullOrEmpty(itemUnitSale.Formula) && detail.ItemMeasure != null)
				{
					// The old detail.Quantity is the divisor, so this must run before SetQuantity
					// below changes it. Example: VolumeCount 10 with quantity 5 moved to 2 gives
					// 4.
					decimal measure = (quantity * detail.VolumeCount) / detail.Quantity;
					_presenter.SalesManager.DetailManager.SetMeasures(detail.ItemMeasure.Measure1, detail.ItemMeasure.Measure2, detail.ItemMeasure.Measure3, measure);
				}
			}

			_presenter.SalesManager.DetailManager.SetQuantity(quantity, calcDiscount: false, retrieveBatchesLike: false, propagateComponentChanges: false, generateBatchesWarningMessage: false, ignoreSelectableComponents: false);
		}

		//Função que movimenta um artigo de uma lista para outra na interface do utilizador,
        //sendo essa movimentação implementada apenas no campo visual e refletida na lista atraves
        //da chamada dos métodos AddToList e RemoveFromList
        private void TransferDetail(ObservableCollection<SalesDocumentDetail> FromList, ObservableCollection<SalesDocumentDetail> ToList, SalesDocumentDetail Detail, decimal Quantity)
        {
            // Remove runs first. When part of a line stays behind, Detail already holds the
            // reduced quantity by the time AddToList clones it.
            RemoveFromList(FromList, Detail, Quantity);
            AddToList(ToList, Detail, Quantity);
            RaisePropertyChanged("AvailableDetailsList");
            RaisePropertyChanged("AddedDetailsList");
        }

        //Método que valida algumas variáveis à escolha pelo utilizador e envia pelo evento e variáveis do delegado a informação que recebeu,
        //como as linhas escolhidas para se transferirem para um campo na fatura e essas linhas são compiladas para formar um documento criado pelo envio
        public bool Save()
        {
			// An empty selection is refused before anything is changed.
			if (_addedDetailsList.Count == 0)
			{
				MessageDispatcher.Show(Language.Translate(39172), Language.Translate(32275), MessageButton.OK, MessageImage.Warning);
				return false;
			}

			if (!_presenter.SalesManager.CurrentDocument.HasTaxIncludedPrices)
			{
				// Se consola sem preços com iva incluido e um artigo referenciado na factura origem tem IVA sobre a margem
				// Erro: Não é permitido fazer referências de Guias de Transporte pois um ou mais artigos escolhidos tem IVA sobre a margem. Para poder continuar tem que retirar esses artigos da selecção
				if (_addedDetailsList.Any(x => x.Item.TaxOverProfit))
				{
					MessageDispatcher.ViewMessage(ViewMessageImage.Information, Language.Translate(41938), Language.Translate(41939));
					return false;
				}
			}

			if (_documentRelationType == DocumentRelationType.Copy || _documentRelationType == DocumentRelationType.Conversion)
			{
				// Copies and conversions take the current tax rates, while Origin references keep
				// the rates stored on the origin lines.
				SetActualTaxes(_addedDetailsList);
			}

			// copiar
			if (_documentRelationType == DocumentRelationType.Copy)
			{
				// Copied lines go in without warehouse, references, batches or serial numbers, and
				// no document reference is recorded, so the copy has no link to its source.
				foreach (var detail in _addedDetailsList)
				{
					detail.DestinationWarehouse = 0;
					detail.DetailReferences = new List<DocumentReferenceBE>();
					detail.Batches = new List<ItemBatch>();
					detail.ListItemSerialNumber = new List<ItemSerialNumber>();
				}

				_presenter.SalesManager.AppendDetailLines(_addedDetailsList, EntityCheck, processGiftCards: false);
				SaveConfigurations();
				return true;
			}

			// converter em outro documento
			if (_originDocument != null)
			{
				// With an origin document passed in, nothing is appended to the current document
				// here. Only the last choices are saved, and AddedDetailsList holds the selection.
				SaveConfigurations();
				return true;
			}

			//remove a última linha criada, pois esta lista já tem uma linha a nulas  por defeito
			ObservableCollection<SalesDocumentDetail> auxDetails = _presenter.CurrentDocument.Details;
			// The current document keeps a blank New line at the end. It is removed so the
			// referenced lines follow the real lines.
			if (auxDetails.Count > 0 && auxDetails[auxDetails.Count - 1].State == DetailStateType.New)
			{
				auxDetails.RemoveAt(auxDetails.Count - 1);
			}

			//valida se a quantidade de batches corresponde à quantidade do artigo, caso contrario considera que os dados dos lotes não são validos
			var messageError = new List<string>();
			var currentDateTime = DateTime.Now;
			if (_addedDetailsList != null && _addedDetailsList.Count > 0)
			{
				foreach (var addedDetail in _addedDetailsList)
				{
					if (addedDetail.Batches != null && addedDetail.Batches.Count > 0)
					{
						// Batches are kept only when their quantities add up to the line quantity;
						// a line of 5 with batches of 2 and 2 loses them.
						if (addedDetail.Batches.Sum(x => x.Quantity) != addedDetail.Quantity)
						{
							addedDetail.Batches = new List<ItemBatch>();
						}
					}

					if (addedDetail.ListItemSerialNumber != null && addedDetail.ListItemSerialNumber.Count > 0)
					{
						// Serial numbers are kept only when there is one per unit; a line of 3
						// with two serials loses them.
						if (addedDetail.ListItemSerialNumber.Count != addedDetail.Quantity)
						{
							addedDetail.ListItemSerialNumber = new List<ItemSerialNumber>();
						}
					}
				}
			}

			// Cria por cada linha da fatura origem uma relação à que se encontra na lista dos selecionados, para gerir no backoffice
			Dictionary<Guid, Guid> originBodyGuidToDestinyBodyGuid = new Dictionary<Guid, Guid>();
			foreach (var detail in _addedDetailsList)
			{
				bool validDetail = true;

				// se tem algum desconto fixado, este desconto deve ser automaticamente ser verificado na origem do destino para que este o considere ao calcular a sua total em fatura (está aqui pois é o mesmo hack que em baixo existe no bind para calculo do preço final)
				if (detail.DiscountAmount > 0)
				{
					detail.DiscountSetByUser = true;
				}

				// Se o documento é de venda e a operação é de conversão, deverão ser mantidas as referências pelo artigo, caso contrário,
				// caso o artigo tenha vindo de uma conversão, anteriormente aos seus detalhes deverão ser mapeadas as referências de cada artigo que deu origem ao original em questão (down the line)
				if (_presenter.SalesManager.IsSale && _documentRelationType == DocumentRelationType.Conversion)
				{
					_presenter.SalesManager.DetailManager.SetAdvancedDiscountLineSettingToReferences(detail);
				}
				var detailAux = detail.Clone(false, false, true);
				detailAux.Guid = Guid.NewGuid();
				detailAux.ClearCustomValuesIds();
				detailAux.Terminal = IniFile.Terminal;

				// Each origin line Guid is mapped to its new Guid so that later lines whose
				// ParentGuid points at an origin line are re-pointed to the new parent. A child is
				// re-pointed only when its parent comes earlier in the added list; otherwise it
				// keeps the origin Guid.
				originBodyGuidToDestinyBodyGuid[detail.Guid] = detailAux.Guid;

				if (detailAux.ParentGuid != Guid.Empty && originBodyGuidToDestinyBodyGuid.ContainsKey(detailAux.ParentGuid))
				{
					detailAux.ParentGuid = originBodyGuidToDestinyBodyGuid[detailAux.ParentGuid];
				}

				// StockWasValidated starts false and is set true only by the stock branches below.
				detailAux.DocumentGuid = _presenter.SalesManager.CurrentDocument.Guid;
				detailAux.StockWasValidated = false;

				//atribui o utilizador do artigo (sim ,por detalhe, pois um documento pode ter mais do que um utilizador em uso pelo big boss)
				if (_salesmanDocConverterOption == global::RalnoRa.GC.Core.ViewModel.SalesmanDocConverterOption.MapToDocument)
					detailAux.UserId = _presenter.SalesManager.SalesmanId;

				//Caso o artigo tenha interação a stock com restrição a documentos iguais
				//Se o documento original não for um doc.sem stock, está a querer trocar do doc. normal para outro doc. da um movimento de stock especifico
				//invertendo os sinais se necessário. Caso um documenteo esteja a querer dar origem a doc. sem stock trasforma em a quantidade em valor absoluto
				//abcdonando assim o sinal dos valores				

				if (detailAux.Item.StockControl)
				{
					// Only stock-controlled items take the destination flow; every line takes the
					// destination behaviour.
					detailAux.StockFlow = (StockFlow)_presenter.CurrentDocument.TypeEntity.StockFlow;
				}

				detailAux.StockBehavior = (StockBehaviour)_presenter.CurrentDocument.TypeEntity.StockBehaviour;

				// Clearing the copied references leaves only the reference created here for this
				// destination line.
				detailAux.DetailReferences.Clear();
				detailAux.SystemEntryDate = currentDateTime;

				var reference = new DocumentReferenceBE
				{
					OriginDocumentGuid = detail.DocumentGuid,
					OriginBodyGuid = detail.Guid,
					Quantity = detail.Quantity,
					DestinationDocumentGuid = _presenter.SalesManager.CurrentDocument.Guid,
					DestinationBodyGuid = detailAux.Guid,
					RelationType = _documentRelationType
				};

				// Lines with no stock movement, and Origin references where the user chose the
				// destination warehouse, take the default warehouse instead of the origin's.
				if (detailAux.StockFlow == StockFlow.NoStock || (UseDestinWarehouse && _documentRelationType == DocumentRelationType.Origin))
					detailAux.OriginWarehouse = _presenter.SalesManager.DefaultWarehouseId;

				detailAux.DestinationWarehouse = 0;

				// The origin header is found by Guid so its identifier and external key can be
				// copied onto the reference.
				var selectedDocument = _originDocumentsList.FirstOrDefault(x => x.Guid == reference.OriginDocumentGuid);

				if (selectedDocument != null)
				{
					reference.OriginDocIdentifier = selectedDocument.GetIdentifier();

					if (reference.OriginDocIdentifier != null)
						reference.OriginDocIdentifier.TaxPointDate = detailAux.TaxPointDate; //(STT) Adicionar ponto fiscal no docIdentifier

					reference.ExternalDocIdentifier = selectedDocument.ExternalDocumentPrimaryKey.Expression;
					// ExtraDocReference is used when the origin has no external key expression.
					if (string.IsNullOrEmpty(reference.ExternalDocIdentifier)){
						reference.ExternalDocIdentifier = selectedDocument.ExtraDocReference;
					}

				}

				//Se o tipo de documento do documento de origem não tem stock por isso o ponto fiscal toma o valor atual
				//No caso da origem ser serviço, também não atualiza a data do ponto.fiscal pois a data original já foi definida pelo utilizador no inicio
				if (selectedDocument.TypeEntity.StockFlow == (int)StockFlow.NoStock || (_documentRelationType == DocumentRelationType.Origin && detailAux.TaxPointDate < _presenter.SalesManager.DefaultTaxPointDate))
				{
					detailAux.TaxPointDate = _presenter.SalesManager.DefaultTaxPointDate;
					detailAux.LastCostPrice = detailAux.Item.PurchaseNetPrice;
				}
				else if (selectedDocument.TypeEntity.StockFlow != _presenter.SalesManager.CurrentDocument.TypeEntity.StockFlow
						|| selectedDocument.TypeEntity.StockBehaviour != _presenter.SalesManager.CurrentDocument.TypeEntity.StockBehaviour)
				{
					/* (gc-94) NOTAS
					 * O anterior estava OK, pergunta se não deve ser ainda mais rígido sei lá no caso do doc de origem ser uma guia, eu quero validar alem da quantidade da guia agnt transformar
					 * em fatura original a randon ser devidamente baseado no stock existente para esse artigo e não como está agr, que está a ser considerado um documento de YESSTOCK (=fatura)
					 * Qual o problema de eu ter -500 unidades de um artigo mas poder querer referenciar 5 unidades ou converter 5 unidades na origem para fatura. Nada
					*/

					//seja como for, nao e a data de origem que deve prevalecer pois a data do novo documento de destino que deverá ser a data decisiva para o ponto fiscal, sendo que caso esta seja mais antiga que a data actual,
					//a data actual e colocada no ponto fiscal
					detailAux.LastCostPrice = detailAux.Item.PurchaseNetPrice;
					var stockFlowOrigin = selectedDocument.TypeEntity.StockFlow;
					var stockBehaviourOrigin = selectedDocument.TypeEntity.StockBehaviour;

					//se o ponto fiscal não tiver informado, fica com a data do documento atual
					//se a origem for exclusiva e esse valor for menor que o Default, tambem fica a atual
					if (selectedDocument.TypeEntity.StockBehaviour == (int)StockBehaviour.Exclusive && _presenter.SalesManager.DefaultTaxPointDate > detailAux.TaxPointDate)
					{
						detailAux.TaxPointDate = _presenter.SalesManager.DefaultTaxPointDate;
					}

					//caso seja uma fatura com influencia a stock negativo, deve-se alterar o valor da origem para de esta forma podermos validar o seu stock
					//uma validação de documentos com stock é de que se uma entrada for dada como base de conversão ou de documento que anule a entrada,
					//o documento será considerado como referido do ponto de vista do stock, para que não seja anulado e é considerado como de saida, o seu stock na origem em questão
					//se os documentos forem ambos highest ou ambos best_cost, fica como esta
					if (selectedDocument.TypeEntity.StockBehaviour == (int)StockBehaviour.BestCost && _presenter.SalesManager.IsSale)
					{
						stockBehaviourOrigin = (int)StockBehaviour.None;
						if (stockFlowOrigin == (int)StockFlow.StockInflow) { stockFlowOrigin = (int)StockFlow.StockOutflow; }
						else if (stockFlowOrigin == (int)StockFlow.StockOutflow) { stockFlowOrigin = (int)StockFlow.StockInflow; }
					}

					var stockFlowDestiny = _presenter.SalesManager.CurrentDocument.TypeEntity.StockFlow;
					var stockBehaviourDestiny = _presenter.SalesManager.CurrentDocument.TypeEntity.StockBehaviour;

					if (stockBehaviourDestiny == (int)StockBehaviour.BestCost && _presenter.SalesManager.IsSale)
					{
						stockBehaviourDestiny = (int)StockBehaviour.None;
						if (stockFlowDestiny == (int)StockFlow.StockInflow) { stockFlowDestiny = (int)StockFlow.StockOutflow; }
						else if (stockFlowDestiny == (int)StockFlow.StockOutflow) { stockFlowDestiny = (int)StockFlow.StockInflow; }
					}

					//caso a stockflow seja igual e o stock behavior é diferente mas o sentido é igual (in-in-inexlcusivo, in-in-highest), faz as validações necessárias, caso
					//se trate de movimentos diferentes, invertendo apenas o stockflow recebemos as validações automáticas do motor
					if (stockFlowOrigin == stockFlowDestiny && stockBehaviourOrigin == stockBehaviourDestiny)
					{
						detailAux.StockWasValidated = true;
					}
				}
				else  // caso seja ambos com sentido e comportamento iguais, mas o utilizador queira alterar manualmente a quantidade do artigo
				{
					// Same flow and behaviour on both documents, so the line counts as validated
					// without a stock check.
					detailAux.StockWasValidated = true;
				}

				// Only conversions re-check stock. A line that fails is dropped and its message
				// collected, and Save still returns true for the remaining lines.
				if (_documentRelationType == DocumentRelationType.Conversion && !detailAux.StockWasValidated)
				{
					if (!_presenter.SalesManager.DetailManager.ValidateDetailStock(detailAux))
					{
						validDetail = false;
						messageError.Add(Language.Translate(39174, detailAux.ItemKeyId.ToUpper()));
					}
				}

				if (validDetail)
				{

					if (_isReturn)
					{
						// This runs after the reference was built from detail.Quantity. The
						// reference keeps the positive quantity and the returned line carries it
						// negated, e.g. 3 returned units give a reference of 3 and a line of -3.
						detailAux.Quantity *= -1;
						detailAux.IsReturn = true;
					}

					_presenter.SalesManager.UpdateDetailSupplierInfo(detailAux);
					detailAux.DetailReferences.Add(reference);
					// The same reference object is held by the line and by the document's
					// reference list.
					_presenter.SalesManager.CurrentDocument.DocumentReferences.Add(reference);

					if (detailAux.HasComponents)
						foreach (var compDetail in detailAux.Components)
						{
							// The component's original Guid is kept before it is overwritten,
							// because the component's own reference to the origin needs it.
							Guid auxGuid = compDetail.Guid;
							compDetail.DocumentGuid = detailAux.DocumentGuid;
							compDetail.Guid = Guid.NewGuid();

							compDetail.OriginWarehouse = detailAux.OriginWarehouse;
							compDetail.DestinationWarehouse = detailAux.DestinationWarehouse;
							compDetail.ParentGuid = detailAux.Guid;

							// guardar uma referencia para cada componente da linha do artigo expandido
							compDetail.Reference = new DocumentReferenceBE
							{
								OriginDocumentGuid = detail.DocumentGuid,
								OriginBodyGuid = auxGuid,
								OriginDocIdentifier = selectedDocument?.GetIdentifier(),
								DestinationBodyGuid = compDetail.Guid,
								DestinationDocumentGuid = _presenter.SalesManager.CurrentDocument.Guid,
								DestinationDocIdentifier = _presenter.SalesManager.CurrentDocument.GetIdentifier(),
								Quantity = compDetail.Quantity,
								RelationType = _documentRelationType
							};

							_presenter.SalesManager.CurrentDocument.DocumentReferences.Add(compDetail.Reference);
						}

					_presenter.SalesManager.CurrentDocument.Details.Add(detailAux);

					//Se o desconto for diferente de 0 calcular
					if (detailAux.DiscountPercent.TotalPercentage > 0)
					{
						detailAux.IsTaxIncluded = _presenter.SalesManager.CurrentDocument.HasTaxIncludedPrices;

						var priceAux = detailAux.UnitPrice * detailAux.Quantity;
						// Example with 2 decimal places: unit price 9.99, quantity 3 and a 10%
						// discount give priceAux 29.97 and net 26.973, rounded to 26.97, so
						// DiscountAmount becomes 3.00. For returns, Quantity is already negative
						// here, so both values come out negative.
						var netPriceAux = Math.Round(priceAux - (priceAux * (detailAux.DiscountPercent.TotalPercentage / 100)), _presenter.SalesManager.CurrentDocument.Currency.DecimalPlaces, MidpointRounding.AwayFromZero);
						var newDiscountAmount = (Math.Round(priceAux, _presenter.SalesManager.CurrentDocument.Currency.DecimalPlaces, MidpointRounding.AwayFromZero)) - netPriceAux;

						detailAux.DiscountAmount = newDiscountAmount;
					}
				}
			}

			// se o utilizador for definido pelo tipo de documento a converter, atribui os detalhes de vendedor também ao todal do documento, visto este apenas ter sido configurado por linha (master detalhe)
			if (!_presenter.SalesManager.IsColumnVisible(nameof(SalesDocumentDetail.UserId)) && _presenter.SalesManager.SalesmanId != 0 &&
				_presenter.SalesManager.CurrentDocument.Details != null && _presenter.SalesManager.CurrentDocument.Details.Count > 0)
			{
				// With the salesman column hidden, the header salesman is taken from the first
				// line's UserId. Nothing changes when that id is not in the employee list.
				var user = GlobalVars.GlobalListEmployee.FirstOrDefault(x => x.Id == _presenter.SalesManager.CurrentDocument.Details[0].UserId);

				if (user != null)
				{
					_presenter.SalesManager.CurrentDocument.SalesManId = user.Id;
					_presenter.SalesManager.CurrentDocument.SalesMan = user;
					_presenter.SalesManager.RaiseProperty(nameof(_presenter.SalesManager.SalesmanId));
					_presenter.SalesManager.RaiseProperty(nameof(_presenter.SalesManager.SalesmanName));
					_presenter.SalesManager.RaiseProperty(nameof(_presenter.SalesManager.SalesmanPhoto));
					_presenter.SalesManager.RaiseProperty(nameof(_presenter.SalesManager.SalesmanNamePos));
					_presenter.SalesManager.RaiseProperty(nameof(_presenter.SalesManager.SalesmanIdPos));
				}
			}

			// Totals are calculated once, after all lines and references are in.
			_presenter.SalesManager.Calculate();

			// Reset discount fields
			_presenter.SalesManager.DetailManager.Init(true, true);

			// Rejected lines are reported together after the document is recalculated.
			if (messageError.Count > 0)
			{
				MessageDispatcher.ShowMessageList(Language.Translate(39175), Language.Translate(32275), messageError, MessageButton.OK, ViewMessageImage.Information);
			}

			SaveConfigurations();

			return true;
		}

		// Colocar as taxas atuais, uma vez que é reutilizada a tabela de preços e a configuração de preços é do documento a converter
		private void SetActualTaxes(ObservableCollection<SalesDocumentDetail> addedDetailsList)
		{
			if (addedDetailsList == null || addedDetailsList.Count == 0)
				return;

			foreach (var sdd in addedDetailsList)
			{
				if (sdd.Item != null && sdd.Item.ItemType != (int)ItemTypeChoice.Space)
				{
					// Rates are looked up by id in the global tax list, and an id not found keeps
					// the stored rate. Space items are skipped.
					var itemTax = GlobalVars.GlobalListTaxes.Find(x => x.Id == sdd.TaxValue.Id);

					if (itemTax != null)
					{
						sdd.TaxValue.Tax = itemTax.Tax;
					}

					var itemTaxSecondary = GlobalVars.GlobalListTaxes.Find(x => x.Id == sdd.TaxValue.SecondaryId);

					if (itemTaxSecondary != null)
					{
						sdd.TaxValue.SecondaryTax = itemTaxSecondary.Tax;
					}
				}
			}
		}

		private void SetValueInMessageAddDocument(bool show, int messageId)
        {
            if (show)
            {
                MessageAddDocument = Language.Translate(messageId);
            }
        }
        
        // Calcular as novas totais sem impostos dos artigos para quando o documento tem impostos incluidos, alterar as novas totais sem impostos
        private void AdjustsPriceOfEachItemInDetailsList(SalesDocument tempDoc)
        {
            if (tempDoc.Details != null && tempDoc.Details.Count > 0)
            {
                foreach (var detail in tempDoc.Details)
                {
                    // Lines at 0% tax get a tax-included price equal to the net price, e.g. net
                    // 10.00 gives tax-included 10.00.
                    if (detail.TaxValue != null && detail.TaxValue.Tax == 0)
                    {
                        var price = detail.Price;
                        price.TaxIncludedPrice = price.NetPrice;
                        detail.Price = price;
                    }
                }
            }
        }
        
        // Verificar se o tipo, a serie e o número do documento que se quer importar já não existe na lista de origem de documentos
        private int CheckDocumentTypeSeriesNumberInList()
        {
            // Returns -1 when the chosen type, series and number are already in the origin list,
            // otherwise the list count. Callers only test for a negative value.
            int i;
            for (i = 0; i < _originDocumentsList.Count; i++)
            {
                if (_originDocumentsList[i].Type == _currentDocumentType.Id &&
                    _originDocumentsList[i].Series == _currentDocumentSerie.Id &&
                    _originDocumentsList[i].Number == _currentDocumentNumber)
                {
                    i = -1;
                    break;
                }
            }

            return i;
        }

		private void ResetPaymentVerification(int verificationValue, Action resetVerification)
        {
			// Only a positive verification value triggers the reset, which also clears the add
			// message.
			if (verificationValue > 0)
			{
				resetVerification();
				MessageAddDocument = string.Empty;
			}
        }

		// Remover as linhas do documento de origem selecionado
		private void RemoveSelectedCurrentDocument(ObservableCollection<SalesDocumentDetail> salesDocumentDetails)
		{
			if (salesDocumentDetails != null && salesDocumentDetails.Count > 0)
			{
				for (int i = salesDocumentDetails.Count - 1; i >= 0; i--)
				{
					if (_currentSelectedDocumentToRemove.Guid.Equals(salesDocumentDetails[i].DocumentGuid))
					{
						salesDocumentDetails.RemoveAt(i);
					}
				}
			}
		}

		private bool ValidateDocumentType(bool ShowMessage)
		{
			if (_currentDocumentType == null)
			{
				SetValueInMessageAddDocument(ShowMessage, 33957);
				return false;
			}
			return true;
		}

		private bool ValidateDocumentSerie(bool ShowMessage)
		{
			if (_currentDocumentSerie == null)
			{
				SetValueInMessageAddDocument(ShowMessage, 33958);
				return false;
			}

			return true;
		}

		private bool ValidateDocumentNumber(bool ShowMessage)
		{
			if (_currentDocumentNumber <= 0)
			{
				SetValueInMessageAddDocument(ShowMessage, 33959);
				return false;
			}
			return true;
		}

		private bool CheckDocumentConditions(bool ShowMessage, SalesDocument tempDoc)
		{
			if (CheckDocumentTypeSeriesNumberInList() < 0)
			{
				SetValueInMessageAddDocument(ShowMessage, 33962);
				return false;
			}

			var dataProvider = new SalesDocumentProvider();
			// A document that has payment documents against it cannot be converted.
			if (_documentRelationType == DocumentRelationType.Conversion && dataProvider.GetPaymentDocuments(tempDoc.Type, tempDoc.Series, tempDoc.Number).Count > 0)
			{
				SetValueInMessageAddDocument(ShowMessage, 40324);
				return false;
			}
			return true;
		}

		private bool ValidateTempDocument(bool ShowMessage, out SalesDocument tempDoc)
		{
			var dataProvider = new SalesDocumentProvider();
			tempDoc = dataProvider.Get<SalesDocument>(_currentDocumentType.Id, _currentDocumentSerie.Id, _currentDocumentNumber);

			if (tempDoc == null || tempDoc.Deleted)
			{
				// 33960 is shown when no document exists for the key, 33961 when it exists but is
				// deleted.
				SetValueInMessageAddDocument(ShowMessage, (tempDoc == null) ? 33960 : 33961);
				return false;
			}
			return true;
		}

		private bool ValidatePaymentConditions(bool ShowMessage, SalesDocument tempDoc)
		{
			if (_presenter.AlreadyExistsDocumentWithMbWayPayment(tempDoc, OriginDocumentsList))
			{
				SetValueInMessageAddDocument(ShowMessage, 46080);
				return false;
			}

			if (_presenter.AlreadyExistsDocumentWithGuitaPaid(tempDoc, OriginDocumentsList))
			{
				SetValueInMessageAddDocument(ShowMessage, 46351);
				return false;
			}

			return true;
		}

		// Guarda as últimas escolhas do utilizador para o tipo de referência actual
		public void SaveConfigurations()
		{
			// A fresh object is built on every save, so ids left unset now do not carry over from
			// the previous save. The choices are stored per relation type.
			_configurations = new DocumentReferenceConfigurations(_documentRelationType);

			if (_currentDocumentType != null)
			{
				_configurations.DocumentTypeId = _currentDocumentType.Id;
			}

			if (_currentDocumentSerie != null)
			{
				_configurations.DocumentSerieId = _currentDocumentSerie.Id;
			}

			_configurations.EntityCheck = EntityCheck;
			_configProvider.Save(_configurations);
		}

		public void LoadConfigurations()
		{
			// Get returns false when nothing is stored for this relation type.
			if (!_configProvider.Get(_configurations))
			{
				_configurations = null;
			}
		}

		#region ViewModelBase

		// The screen edits the references of the presenter's document: that document is its model.
		public override DocumentReferenceBE Model => null;

		public override PresenterBase<DocumentReferenceBE> Presenter => null;

		public override PresenterBase BasePresenter => _presenter;

		public override object BaseModel => _presenter.CurrentDocument;

		public override Type ModelType => typeof(DocumentReferenceViewModel);

		public override MenuGroups Menu => null;

		protected override bool CanExecute(CommandParameter param) => true;

		#endregion

        #endregion
	}
}
