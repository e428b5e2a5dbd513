/*
 * Handles part of the sales document editor's state: confirming before replacing an edited
 * document, assigning the salesman in POS mode, and refreshing every bound property after the
 * document changes. It also builds the nested grids shown under detail rows and tracks which
 * extra-field table and registry record are selected for the header and for each detail line.
 * Setting CurrentDocument hands the document to the presenter, reloads grid columns when the
 * document type differs, raises all notifications through RaiseProperties and then points the
 * header and detail extra-field data at the new document. CurrentAgreement feeds a JSON-cloned
 * copy of the agreement's document into that same setter. The extra-table setters cascade:
 * choosing a table creates a blank registry record, and setting a registry syncs its Id into the
 * matching registry-id property. Detail selections are also remembered per detail line, keyed by
 * the detail's Guid string.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using RalnoRa.Framework;
using RalnoRa.Entities;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using System.ComponentModel;
using RalnoRa.License;
using System.Collections.ObjectModel;
using System.Data;
using Newtonsoft.Json;
using RalnoRa.Entities.B2B;

namespace RalnoRa.GC.Core.ViewModel
{
    public partial class SalesDocumentViewModel : ViewModelBase<ItemTransactionDocument>, IDataErrorInfo, ISubscriber, ICachedViewModel
    {
        /// <summary>
        /// Returns false only when the user answers No to a confirmation. With the
        /// AskConfirmationWhenIsDirty preference off, it returns true without asking. An empty or
        /// null action shows the change-document prompt and "DocumentIdentifier" shows the
        /// identifier prompt. Any other action string returns true even when the document is dirty.
        /// </summary>
        private bool CanInitializeNewDocument(string action, bool askedQuestionForChanges)
        {
            if (SystemSettings.CurrentUser.Preferences.AskConfirmationWhenIsDirty)
            {
                // Because && binds tighter than ||, askedQuestionForChanges only skips the
                // HasChanges comparison against the original document. A document that has details
                // still triggers the prompt.
                if (CurrentDocument.HasDetails(_forCovenantEdition) ||
                    !askedQuestionForChanges && CurrentDocument.HasChanges(_presenter.SalesManager.OriginalDocument))
                {
                    if (string.IsNullOrEmpty(action)) //change document
                    {
                        if (MessageDispatcher.Show(Language.Translate(33857), Language.Translate(33858), MessageButton.YesNo, MessageImage.Question) == MessageResult.No)
                        {
                            return false;
                        }
                    }
                    else if (action == "DocumentIdentifier") //set document identifier
                    {
                        if (MessageDispatcher.Show(
                                Language.Translate(45690), Language.Translate(38558),
                                MessageButton.YesNo, MessageImage.Question) == MessageResult.No)
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        #region methods

        /// <summary>
        /// Leaves the salesman untouched when the document type's defaults already name a salesman
        /// (SalesmanId &gt; 0). It also does nothing unless POS mode is active and the terminal has
        /// no default user (DefaultUserId == 0).
        /// </summary>
        public void SetSalesmanToPosMode()
        {
            var docDefaultConfig = IniFile.TerminalConfiguration.GetDocDefaultsConfig(CurrentDocument.Type);
            if ( docDefaultConfig != null && docDefaultConfig.SalesmanId > 0 )
                return;
            if (_POSModeActive && IniFile.TerminalConfiguration != null && IniFile.TerminalConfiguration.DefaultUserId == 0)
            {
                UserBE selectedSalesMan = null;
                // A fixed salesman is reapplied without a search or password. If SetSalesman
                // returns false, selectedSalesMan stays null and the method ends with no change.
                if (CurrentSalesmanPosMode != null && CurrentSalesmanPosMode.FixedUser)
                {
                    if (_presenter.SalesManager.SetSalesman(CurrentSalesmanPosMode))
                    {
                        _presenter.SalesManager.UpdateDetailsSalesmanId();                        
                        this.RaiseProperties();
                        return;
                    }
                }
                else
                {
                    // Offers only employees that have a profile other than None and are not
                    // inactive, with the document's current salesman passed as the starting value.
                    // A null result (nothing chosen) ends the method.
                    selectedSalesMan = Utils.Search.FindEntity<UserBE>(GlobalVars.GlobalListEmployee.Where(x => x.Profile != UserProfile.None && !x.Inactive).ToList(), _presenter.CurrentDocument.SalesMan, string.Empty);
                }

                if (selectedSalesMan != null)
                {
                    bool canProceed = true;
                    if (IniFile.TerminalConfiguration.TerminalMisc.RequestSalesmanPassword)
                    {
                        // When the terminal requires it, the chosen salesman's own password must
                        // be entered. A false result leaves both the document and
                        // CurrentSalesmanPosMode unchanged.
                        canProceed = MessageDispatcher.ValidateFunctionPassword(Language.Translate(42368), Language.Translate(42369, new string[] { selectedSalesMan.Name }), selectedSalesMan.Password, true);
                    }

                    if (canProceed)
                    {
                        // Stored before SetSalesman runs, so the remembered POS salesman changes
                        // even if SetSalesman then returns false.
                        CurrentSalesmanPosMode = selectedSalesMan;
                        if (_presenter.SalesManager.SetSalesman(selectedSalesMan))
                        {
                            _presenter.SalesManager.UpdateDetailsSalesmanId();
                            this.RaiseProperties();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Salesman remembered by SetSalesmanToPosMode. When its FixedUser flag is set, later calls
        /// reapply it instead of asking again.
        /// </summary>
        public UserBE CurrentSalesmanPosMode { get; set; }

        /// <summary>
        /// Rebuilds the resume tax column list first, then raises a change notification for each
        /// bound property that is read from the current document. The CurrentDocument setter and
        /// the salesman assignment call it. Any new document-dependent property must be added here
        /// or its binding keeps the old value. Most names are plain strings, so renaming a property
        /// without editing its string silently stops its refresh.
        /// </summary>
        protected virtual void RaiseProperties()
        {
            FillCollumnResumeTaxList();

            RaisePropertyChanged("Model");
            RaisePropertyChanged("ModelCarrierDescription");
            RaisePropertyChanged("CreateDate");
            RaisePropertyChanged("Type");
            RaisePropertyChanged("Series");
            RaisePropertyChanged("Number");
            RaisePropertyChanged("AccountId");
            RaisePropertyChanged("SalesmanId");
            RaisePropertyChanged("SalesmanName");
            RaisePropertyChanged("Account");
            RaisePropertyChanged("Details");
            RaisePropertyChanged("LoadPlaceCountry");
            RaisePropertyChanged("LoadPlaceDate");
            RaisePropertyChanged("UnloadPlaceDate");
            RaisePropertyChanged("UnLoadPlaceCountry");
            RaisePropertyChanged("UnloadPlaceNullAddress");
            RaisePropertyChanged("UnLoadPlaceNullCountry");
            RaisePropertyChanged("LoadPlaceNullCountry");
            RaisePropertyChanged("LoadPlaceNullAddress");
            RaisePropertyChanged("PaymentModeId");
            RaisePropertyChanged("PaymentTypeList");
            RaisePropertyChanged("PaymentTypeId");
            RaisePropertyChanged("HeaderDiscountPercentage1");
            RaisePropertyChanged("HeaderDiscountPercentage2");
            RaisePropertyChanged("HeaderDiscountPercentage3");
            RaisePropertyChanged("HeaderDiscountAmount");
            RaisePropertyChanged("DueDate");
            RaisePropertyChanged("Observations");
            RaisePropertyChanged("IsCustomerVatEnabled");
            RaisePropertyChanged("CustomerVat");
            RaisePropertyChanged("CustomerCountryCode");
            RaisePropertyChanged("MultipleRowSelectionEnabled");
            RaisePropertyChanged("FiscalDocumentEditionEnabled");
            RaisePropertyChanged("ShowWarningText");
            RaisePropertyChanged("WarningText");
            RaisePropertyChanged("ExternalDocumentInvoiceType");
            RaisePropertyChanged("ExternalDocumentKeyId");
            RaisePropertyChanged("ExternalDocumentSeries");
            RaisePropertyChanged("ExternalDocumentNumber");
            RaisePropertyChanged("ExternalInvoiceTypeEnabled");
            RaisePropertyChanged("CustomerDocumentEditEnable");
            RaisePropertyChanged("NonGcDocumentEditionEnabled");
            RaisePropertyChanged("HasTaxIncludedPrices");
            RaisePropertyChanged("TaxCalculationTypeHolder");
            RaisePropertyChanged("RequestEmissionReason");
            RaisePropertyChanged("RequestOriginExternalVisibility");
            RaisePropertyChanged("RequestOriginVisibility");
            RaisePropertyChanged("DocumentEditionEnabled");
            RaisePropertyChanged("CanChangePaymentType");
            RaisePropertyChanged("VirtualTotalAmount");
            RaisePropertyChanged("ShowDetailExtraValues");
            RaisePropertyChanged("ExtObj");
            RaisePropertyChanged("ExtraDocReference");
            RaisePropertyChanged("DefaultWarehouseId");
            RaisePropertyChanged("DestinationWarehouseId");
            RaisePropertyChanged("TaxPointDate");
            RaisePropertyChanged("CanChangeTaxCalculationType");
            RaisePropertyChanged("TaxRegion");
            RaisePropertyChanged("AvailableTaxList");
            RaisePropertyChanged("HasAtDocCode");
            RaisePropertyChanged("AllowMasterDetail");
            RaisePropertyChanged("RoundValue");
            RaisePropertyChanged("InvoiceEntityKeyId");
            RaisePropertyChanged("InvoiceEntityName");
            RaisePropertyChanged("CIUSPT_CommitmentCode");
            RaisePropertyChanged("CIUSPT_ContractDocumentReference");
            RaisePropertyChanged("InsuranceDeductibleItem");
            RaisePropertyChanged("InsuranceDeductibleItemName");
            RaisePropertyChanged(nameof(InsuranceDeductibleAmount));
            RaisePropertyChanged(nameof(IsInternalSalesDocument));
            RaisePropertyChanged(nameof(IsRepairNote));
            this.RaisePropertyChanged("HasLoadPlace");
            this.RaisePropertyChanged("HasUnloadPlace");
            RaisePropertyChanged("RelatedDocuments");
            RaisePropertyChanged("HasRelatedDocuments");
            RaisePropertyChanged("SelectedBusinessAccountId");
            RaisePropertyChanged("SelectedDocStatus");
            RaisePropertyChanged("IsStockTransfer");
            RaisePropertyChanged("IsNew");
            RaisePropertyChanged("PaymentDetails");
            RaisePropertyChanged("IsPaymentDetailVisible");
            RaisePropertyChanged("CurrentDetail");
            RaisePropertyChanged("ShowLockButton");
            RaisePropertyChanged("ShowUnlockButton");
            RaisePropertyChanged("Title");
            RaisePropertyChanged("HasSuspendedDocuments");
            RaisePropertyChanged("HasAdvancementDocuments");
            RaisePropertyChanged("HasAssociatedVehicle");
            RaisePropertyChanged("SelectedVehicle");
            RaisePropertyChanged("ShowDeductions");
            RaisePropertyChanged("ShowReturns");
            RaisePropertyChanged("HasAttributesColumn");
            RaisePropertyChanged("TaxFreeCanBeSet");
            RaisePropertyChanged("ShowGenerateMBReference");
            RaisePropertyChanged("ShowViewMBReference");
            RaisePropertyChanged("EnableAnyMBReference");
            RaisePropertyChanged("EntityCaption");
            RaisePropertyChanged("ShowDistributeCosts");
            RaisePropertyChanged("ShowReverseDistributeCosts");
            RaisePropertyChanged("ShowLoyaltyDiscount");
            RaisePropertyChanged("HandlePublicEntity");
            RaisePropertyChanged("ShowCIUS_PTExtraGroup");
            RaisePropertyChanged("MustSubmitInvoiceToPublicPlatform");
            RaisePropertyChanged("WasSubmitInvoiceToPublicPlatform");
            RaisePropertyChanged("CanViewBalance");
            RaiseB2BPanelProperties();
        }

        /// <summary>
        /// Raises the two B2B panel properties; it runs as the final step of RaiseProperties.
        /// </summary>
        private void RaiseB2BPanelProperties()
        {
            this.RaisePropertyChanged("ShowB2BInfoPanel");
            this.RaisePropertyChanged("B2BDocumentStatus");
        }

        /// <summary>
        /// ShowDistributeCosts and ShowReverseDistributeCosts are exact opposites of
        /// DocumentHasDistributeCosts, so exactly one of them is true at any time.
        /// </summary>
        public bool ShowDistributeCosts
        {
            get
            {
                return !_presenter.SalesManager.DocumentHasDistributeCosts;
            }
        }

        public bool ShowReverseDistributeCosts
        {
            get
            {
                return _presenter.SalesManager.DocumentHasDistributeCosts;
            }
        }

        /// <summary>
        /// ShowLockButton and ShowUnlockButton mirror the document's Closed flag, so only one of
        /// the two buttons is visible.
        /// </summary>
        public bool ShowLockButton
        {
            get
            {
                return !_presenter.CurrentDocument.Closed;
            }
        }

        public bool ShowUnlockButton
        {
            get
            {
                return _presenter.CurrentDocument.Closed;
            }
        }

        /// <summary>
        /// The permission key is built with nameof, giving "CustomerViewModel.ShowBalance".
        /// Renaming CustomerViewModel therefore changes the key that is checked.
        /// </summary>
        public static bool CanViewBalance
        {
            get { return SystemSettings.CurrentUser.CheckActionPermission($"{nameof(CustomerViewModel)}.ShowBalance"); }
        }

        /// <summary>
        /// Asks the view to close by raising the closure request with false; the command parameter
        /// is not read.
        /// </summary>
        private void CloseView(CommandParameter param)
        {
            RaiseViewClosureRequest(false);
        }

        /// <summary>
        /// Rebuilds the detail grid descriptors only when the hash from DetailDescriptorsNeeded
        /// differs from the cached _currentDetailDescriptors. When the hash is unchanged, it
        /// returns early without touching the list or raising notifications.
        /// </summary>
        public void PrepareDetailDescriptors()
        {
            int detailDescriptorsHash = DetailDescriptorsNeeded();
            if (detailDescriptorsHash != _currentDetailDescriptors)
            {
                _currentDetailDescriptors = detailDescriptorsHash;
                _detailDescriptors.Clear();
            }
            else
            {
                return;
            }

            // Document references are added first and do not depend on detail rows. The row-level
            // grids below need at least one detail.
            if (DocumentHasReferences())
            {
                _detailDescriptors.Add(new GridDetailDescriptor("DetailReferences", FillColumnReferencesDetailsDescriptor(), Language.Translate(35601))
                {
                    ModelType = typeof(DocumentReferenceBE)
                });
            }

            if (_presenter.CurrentDocument.Details.Count > 0)
            {
                // Each row-level grid needs both its license module to be active and matching data
                // in the document. They are added in a fixed order: batches, serial numbers,
                // components, then item issues.
                if (SolroMex.IsModuleActive(LicenseModules.GC_EXPIRE_DATE) && DocumentHasBatches())
                {
                    _detailDescriptors.Add(new GridDetailDescriptor("Batches", GetItemBatchColumns(), Language.Translate(41505)));
                }

                if (SolroMex.IsModuleActive(LicenseModules.GC_PRODUCT_SERIE) && DocumentHasSerialNumbers())
                {
                    _detailDescriptors.Add(new GridDetailDescriptor("ListItemSerialNumber", GetItemSerialNumberColumns(), Language.Translate(39627)));
                }

                if (SolroMex.IsModuleActive(LicenseModules.GC_COMPOSITE_ITEMS) && DocumentHasCompositeDetails())
                {
                    _detailDescriptors.Add(new GridDetailDescriptor("Components", GetItemCompositeColumns(), Language.Translate(42370)));
                }

                if (SolroMex.IsModuleActive(LicenseModules.GC_SHOPFLOOR_MODULE) && DocumentHasItemIssues())
                {
                    _detailDescriptors.Add(new GridDetailDescriptor("ItemIssues", GetItemIssueColumns(), Language.Translate(46606)));
                }
            }

            // Raised after the list is rebuilt so bound grids read the new descriptor set and the
            // selection mode derived from it.
            RaisePropertyChanged("AllowMasterDetail");
            RaisePropertyChanged("DetailDescriptors");
            RaisePropertyChanged("MultipleRowSelectionEnabled");
        }

        #endregion methods

        #region ExtraFields
        /// <summary>
        /// Plain accessor. Assigning here neither raises a notification nor rebinds the document;
        /// the CurrentDocument setter points SalesDocument at the current document.
        /// </summary>
        public SalesDocumentDetailExtraFieldsData DetailExtraFields
        {
            get { return _detailExtraFields; }
            set
            {
                _detailExtraFields = value;
            }
        }

        /// <summary>
        /// Plain accessor, like DetailExtraFields. The CurrentDocument setter keeps its Document in
        /// step with the presenter's document.
        /// </summary>
        public SalesDocumentExtraFieldsData HeaderExtraFields
        {
            get { return _headerExtraFields; }
            set
            {
                _headerExtraFields = value;
            }
        }

        /// <summary>
        /// Reads _headerExtraFields directly, so header extra fields must be assigned before this
        /// is bound. It is true once at least one single extra table exists.
        /// </summary>
        public bool HasHeaderExtraTables
        {
            get { return _headerExtraFields.SingleExtraTables.Count > 0; }
        }

        /// <summary>
        /// Same rule as HasHeaderExtraTables, applied to the detail extra fields.
        /// </summary>
        public bool HasDetailExtraTables
        {
            get { return _detailExtraFields.SingleExtraTables.Count > 0; }
        }

        /// <summary>
        /// Raises ShowTabOrderSetup with empty EventArgs when at least one handler is attached. The
        /// command parameter is not used.
        /// </summary>
        protected void OnShowTabOrderSetup(RalnoRa.Framework.CommandParameter param)
        {
            if (ShowTabOrderSetup != null)
            {
                ShowTabOrderSetup(this, new EventArgs());
            }
 
        }
        #endregion

        /// <summary>
        /// Set-only property. When the agreement carries a document, that document is cast to
        /// SalesDocument and round-tripped through JSON, which gives the editor a newly built
        /// object graph instead of the agreement's own instance. The same settings, with the price
        /// and discount-percentage struct converters, are used for both directions so those values
        /// serialize and read back the same way. Without a document, a new document is started
        /// instead.
        /// </summary>
        public CovenantsAgreement CurrentAgreement
        {
            set
            {
                _agreement = value;
                if (_agreement.Document != null)
                {
                    JsonSerializerSettings settings = new JsonSerializerSettings();
                    settings.Converters.Add(new PriceStructConverter());
                    settings.Converters.Add(new DiscountPercentageStructConverter());
                    var document = JsonConvert.SerializeObject((SalesDocument)_agreement.Document, Formatting.None, settings);
                    CurrentDocument = JsonConvert.DeserializeObject<SalesDocument>(document, settings);
                }
                else
                {
                    InitializeNewDocument();
                }
            }
        }

        /// <summary>
        /// The getter is protected and forwards to the presenter. The setter starts a new document
        /// on null; otherwise it runs a fixed sequence of steps on the presenter's copy.
        /// </summary>
        public ItemTransactionDocument CurrentDocument
        {
            protected get
            {
                return _presenter.CurrentDocument;
            }
            set
            {
                if (value != null)
                {
                    _presenter.CurrentDocument = value;

                    // Columns are reloaded only when the loaded column set belongs to another
                    // document type. Switching between two documents of the same type keeps the
                    // current columns.
                    if (_presenter.LoadedColumnsDocId != _presenter.SalesManager.CurrentDocument.Type)
                    {
                        _presenter.LoadSaleViewColumns();
                    }

                    // Notifications are raised before the extra-field data objects are repointed
                    // at the new document.
                    RaiseProperties();

                    if (_headerExtraFields != null)
                    {
                        _headerExtraFields.Document = _presenter.CurrentDocument;
                    }

                    if (_detailExtraFields != null)
                    {
                        _detailExtraFields.SalesDocument = _presenter.CurrentDocument;
                    }

                    // The first detail's TaxPointDate becomes the sales manager's default. A
                    // document with no details leaves the previous default in place.
                    if (_presenter.CurrentDocument.Details.Count > 0)
                    {
                        _presenter.SalesManager.DefaultTaxPointDate = _presenter.CurrentDocument.Details[0].TaxPointDate;
                    }
                }
                else
                {
                    InitializeNewDocument();
                }
            }
        }

        /// <summary>
        /// The caption depends on whether the current detail already has an item key. Both variants
        /// append a line break and the shortcut caption of the Sale window's "editItem" command.
        /// </summary>
        public string NewItemButtonLabel
        {
            get
            {
                if (CurrentDetail == null || string.IsNullOrEmpty(CurrentDetail.ItemKeyId))
                {
                    return Language.Translate(33776) + "\n" + Utils.Utils.GetCommandShortcutCaption(WindowTypes.Sale, "editItem");
                }
                else
                {
                    return Language.Translate(37152) + "\n" + Utils.Utils.GetCommandShortcutCaption(WindowTypes.Sale, "editItem");
                }
            }
        }

        /// <summary>
        /// True as soon as the document has one or more document references.
        /// </summary>
        public bool ShowDetailExtraValues
        {
            get
            {
                return _presenter.CurrentDocument.DocumentReferences.Count > 0;
            }
        }

        /// <summary>
        /// Forwards to HeaderExtraFields, so it must be set before this is read.
        /// </summary>
        public List<ExtraFieldsTable> SingleExtraTables
        {
            get { return HeaderExtraFields.SingleExtraTables; }
        }

        public List<EntityExtraField> ExtraFields
        {
            get { return HeaderExtraFields.ExtraFields; }
        }

        public ObservableCollection<ExtraTablesAndFieldsSettings> ExtraHeaderTablesSettings
        {
            get
            {
                return _extraHeaderTablesSettings;
            }
        }

        public ObservableCollection<ExtraTablesAndFieldsSettings> ExtraDetailTablesSettings
        {
            get
            {
                return _extraDetailTablesSettings;
            }
        }

        /// <summary>
        /// Keeps the id and the selected header registry object in step: a differing id is written
        /// onto the registry's Id. The vehicle properties are refreshed because they depend on this
        /// selection.
        /// </summary>
        public int SelectedHeaderRegistryId
        {
            get { return _selectedHeaderRegistryId; }
            set
            {
                _selectedHeaderRegistryId = value;
                if (_selectedHeaderRelatedRegistry != null && _selectedHeaderRegistryId != _selectedHeaderRelatedRegistry.Id)
                {
                    _selectedHeaderRelatedRegistry.Id = _selectedHeaderRegistryId;
                }
                RaisePropertyChanged("SelectedHeaderRegistryId");
                RaisePropertyChanged("HasAssociatedVehicle");
                RaisePropertyChanged("SelectedVehicle");
            }
        }
       
        /// <summary>
        /// The id is set through SelectedHeaderRegistryId rather than its field, so that setter's
        /// notifications also run. A null registry maps to id 0.
        /// </summary>
        public ExtraFieldsRegistry SelectedHeaderRelatedRegistry
        {
            get
            {
                return _selectedHeaderRelatedRegistry;
            }
            set
            {
                _selectedHeaderRelatedRegistry = value;
                if (_selectedHeaderRelatedRegistry != null)
                {
                    SelectedHeaderRegistryId = _selectedHeaderRelatedRegistry.Id;
                }
                else
                {
                    SelectedHeaderRegistryId = 0;
                }

                RaisePropertyChanged("SelectedHeaderRelatedRegistry");
                RaisePropertyChanged("HasAssociatedVehicle");
                RaisePropertyChanged("SelectedVehicle");
            }
        }

        /// <summary>
        /// The previous Guid is captured before overwriting so that reselecting the same table
        /// keeps the current registry record. A different real table gets a blank registry with Id
        /// 0. IsXDfree is set when the Guid begins with "XDfree0", and only then does FieldName
        /// carry the Guid.
        /// </summary>
        public ExtraTablesAndFieldsSettings SelectedHeaderRelatedExtraTable
        {
            get
            {
                return _selectedHeaderRelatedExtraTable;
            }
            set
            {
                string guid = null;
                if (_selectedHeaderRelatedExtraTable != null)
                {
                    guid = _selectedHeaderRelatedExtraTable.Guid;
                }
                _selectedHeaderRelatedExtraTable = value;
                if (_selectedHeaderRelatedExtraTable != null)
                {
                    // A Guid of "-1" is handled like null: the registry is cleared and the
                    // selection falls back to the first table setting.
                    if (_selectedHeaderRelatedExtraTable.Guid != "-1")
                    {
                        if (_selectedHeaderRelatedExtraTable.Guid != guid)
                        {
                            SelectedHeaderRelatedRegistry = new ExtraFieldsRegistry()
                            {
                                Id = 0,
                                IsXDfree = _selectedHeaderRelatedExtraTable.Guid.StartsWith("XDfree0"),
                                FieldName = _selectedHeaderRelatedExtraTable.Guid.StartsWith("XDfree0") ? _selectedHeaderRelatedExtraTable.Guid : null
                            };
                        }
                    }
                    else
                    {
                        SelectedHeaderRelatedRegistry = null;
                        if (_extraHeaderTablesSettings != null && _extraHeaderTablesSettings.Count > 0)
                        {
                            // The fallback is written to the field, not the property, so this
                            // setter does not run again and no blank registry is created for the
                            // fallback table.
                            _selectedHeaderRelatedExtraTable = _extraHeaderTablesSettings[0];
                        }
                    }
                }
                else
                {
                    SelectedHeaderRelatedRegistry = null;
                    if (_extraHeaderTablesSettings != null && _extraHeaderTablesSettings.Count > 0)
                    {
                        _selectedHeaderRelatedExtraTable = _extraHeaderTablesSettings[0];
                    }
                }

                RaisePropertyChanged("SelectedHeaderRelatedExtraTable");
            }
        }
        
        /// <summary>
        /// Mirrors SelectedHeaderRegistryId for the detail registry, but raises only its own
        /// notification.
        /// </summary>
        public int SelectedDetailRegistryId
        {
            get { return _selectedDetailRegistryId; }
            set
            {
                _selectedDetailRegistryId = value;
                if (_selectedDetailRelatedRegistry != null && _selectedDetailRegistryId != _selectedDetailRelatedRegistry.Id)
                {
                    _selectedDetailRelatedRegistry.Id = _selectedDetailRegistryId;
                }

                RaisePropertyChanged("SelectedDetailRegistryId");
            }
        }

        /// <summary>
        /// Finds the first detail table whose TypeName equals the record's FieldName for XDfree
        /// records, or whose Description equals it otherwise. The table must be selected before the
        /// record, because selecting a table installs a blank registry that the given record then
        /// replaces. With no match, it returns false and changes nothing.
        /// </summary>
        public bool SetDetailExtraTableRecord(ExtraFieldsRegistry record)
        {
            var table = _extraDetailTablesSettings.FirstOrDefault(x => (x.TypeName == record.FieldName && record.IsXDfree || x.Description == record.FieldName && !record.IsXDfree));
            if (table != null)
            {
                SelectedDetailRelatedExtraTable = table;
                SelectedDetailRelatedRegistry = record;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Besides storing the value, this records it for the current detail line, keyed by the
        /// detail Guid string, so each line keeps its own registry. Null is stored as well. The Id
        /// is then synced through SelectedDetailRegistryId, with null mapping to 0.
        /// </summary>
        public ExtraFieldsRegistry SelectedDetailRelatedRegistry
        {
            get
            {
                return _selectedDetailRelatedRegistry;
            }
            set
            {
                _selectedDetailRelatedRegistry = value;
                if (CurrentDetail != null)
                {
                    // The key test avoids a duplicate-key exception from Add, so the dictionary
                    // keeps exactly one entry per detail Guid.
                    if (_selectedDetailRelatedRegistries.ContainsKey(CurrentDetail.Guid.ToString()))
                    {
                        _selectedDetailRelatedRegistries[CurrentDetail.Guid.ToString()] = _selectedDetailRelatedRegistry;
                    }
                    else
                    {
                        _selectedDetailRelatedRegistries.Add(CurrentDetail.Guid.ToString(), _selectedDetailRelatedRegistry);
                    }
                }

                if (_selectedDetailRelatedRegistry != null)
                {
                    SelectedDetailRegistryId = _selectedDetailRelatedRegistry.Id;
                }
                else
                {
                    SelectedDetailRegistryId = 0;
                }
                RaisePropertyChanged("SelectedDetailRelatedRegistry");
            }
        }

        /// <summary>
        /// A table can be chosen only while a current detail exists. The choice is kept per detail
        /// Guid string, just as the registry is.
        /// </summary>
        public ExtraTablesAndFieldsSettings SelectedDetailRelatedExtraTable
        {
            get
            {
                return _selectedDetailRelatedExtraTable;
            }
            set
            {
                if (CurrentDetail != null)
                {
                    _selectedDetailRelatedExtraTable = value;
                    if (_selectedDetailRelatedExtraTable != null)
                    {
                        if (_selectedDetailRelatedExtraTables.ContainsKey(CurrentDetail.Guid.ToString()))
                        {
                            _selectedDetailRelatedExtraTables[CurrentDetail.Guid.ToString()] = _selectedDetailRelatedExtraTable;
                        }
                        else
                        {
                            _selectedDetailRelatedExtraTables.Add(CurrentDetail.Guid.ToString(), _selectedDetailRelatedExtraTable);

                        }

                        // Unlike the header setter, this always installs a blank registry, even
                        // when the same table is selected again.
                        SelectedDetailRelatedRegistry = new ExtraFieldsRegistry()
                        {
                            Id = 0,
                            IsXDfree = _selectedDetailRelatedExtraTable.Guid.StartsWith("XDfree0"),
                            FieldName = _selectedDetailRelatedExtraTable.Guid.StartsWith("XDfree0") ? _selectedDetailRelatedExtraTable.Guid : null
                        };
                    }
                    else
                    {
                        // Clearing the table removes the detail's stored table entry. The
                        // selection then falls back to the first setting through the field, and
                        // the registry is cleared, which records null for the detail.
                        if (_selectedDetailRelatedExtraTables.ContainsKey(CurrentDetail.Guid.ToString()))
                        {
                            _selectedDetailRelatedExtraTables.Remove(CurrentDetail.Guid.ToString());
                        }

                        if (_extraDetailTablesSettings != null && _extraDetailTablesSettings.Count > 0)
                        {
                            _selectedDetailRelatedExtraTable = _extraDetailTablesSettings[0];
                        }
                        SelectedDetailRelatedRegistry = null;
                    }
                }
                else
                {
                    // With no current detail, the requested value is discarded. The first setting
                    // becomes the selection and the registry is cleared.
                    if (_extraDetailTablesSettings != null && _extraDetailTablesSettings.Count > 0)
                    {
                        _selectedDetailRelatedExtraTable = _extraDetailTablesSettings[0];
                    }
                    SelectedDetailRelatedRegistry = null;

                    // A message is shown only when a real table was requested, so clearing the
                    // selection without a current detail is silent.
                    if (value != null)
                    {
                        MessageDispatcher.ViewMessage(Language.Translate(33860), Language.Translate(33861));
                    }
                }

                RaisePropertyChanged("SelectedDetailRelatedExtraTable");
            }
        }
    }
}
