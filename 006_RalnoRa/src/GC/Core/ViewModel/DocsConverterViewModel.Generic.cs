/*
 * Drives a four-step conversion of unconverted sales documents into documents of a chosen target
 * type: search, convert, save and print. Each step is a command that first checks `_nextstep`,
 * then queues one action per grid row that is not unchecked on a `BackgroundActionsWorker`; its
 * completion handler replaces `DocsToGrid` and moves the step forward. `_docsOriginals` keeps the
 * loaded sources, `_docsToGrid` holds what the user edits and `_docsToProcess` collects each
 * step's results. Conversion copies the checked lines into new documents, optionally merged per
 * account, and links them with `Transform` references. Insurance-deductible invoices can produce
 * an extra invoice and a credit note that are saved in the same transaction as the main document.
 * The shared `_manager` carries the current document between calls, so every step points it at its
 * document before working.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.BusinessAccountFlow.Utils;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Printing;
using RalnoRa.License;
using RalnoRa.Plugins.Manager;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils.Printing;
using Layout = RalnoRa.Utils.Printing.Layout;

namespace RalnoRa.GC.Core.ViewModel
{
	public class DocsConverterViewModel<T> : DocsConverterViewModel where T : ItemTransactionDocument, new()
	{
        /// <summary>
        /// Rows bound to the grid. The whole collection is replaced after each step, and several
        /// paths set it to null to empty the grid.
        /// </summary>
        private ObservableCollection<DocHeaderToConvert<T>> _docsToGrid;
        /// <summary>
        /// Filled by `GetUnconvertedDocument` during search, in the same order as the grid rows
        /// built from it. `GetQuantity` relies on that shared index to return a line's original
        /// quantity.
        /// </summary>
        private List<DocHeaderToConvert<T>> _docsOriginals;
        /// <summary>
        /// Output of the current step. Convert, save and print each reset it at their start, and
        /// their completion handlers copy it into the grid.
        /// </summary>
        private List<DocHeaderToConvert<T>> _docsToProcess;
        /// <summary>
        /// Layout options chosen in `PrintDocuments`. `PrintDocument` reads them once for every
        /// queued document.
        /// </summary>
        private List<PrintLayoutOpt> _printSettings;
        /// <summary>
        /// Flags returned by the email-field check in `PrintDocuments`. They decide which of an
        /// entity's addresses receive mailed documents.
        /// </summary>
        private SendEmailContacts _contacts;
        /// <summary>
        /// Worker of the step that is running. `CancelProcess` cancels whichever worker was last
        /// assigned here.
        /// </summary>
        private BackgroundActionsWorker _worker;
        /// <summary>
        /// Folder chosen for PDF export. It is empty when no PDF option was chosen or the folder
        /// dialog was not confirmed with OK.
        /// </summary>
        private string _exportPath;
        /// <summary>
        /// Tri-state filter for time items: true checks them, false unchecks them, and null leaves
        /// lines untouched.
        /// </summary>
        private bool? _itemTimeTypeChecked;
        /// <summary>
        /// Reset to true at the start of every conversion action. It is cleared once a grouped
        /// target's header discount has been dropped because it differed from a source's.
        /// </summary>
        private bool _verifyHeaderDiscount = true;

        private readonly TransportationDocumentManager _tManager = new TransportationDocumentManager();
        /// <summary>
        /// Created only when `ZENSALIAManager.IsActiveModule` holds. Otherwise it stays null and
        /// the send after saving is skipped through the null-conditional call.
        /// </summary>
        private readonly ZENSALIAManager _zensaLiaManager;

        /// <summary>
        /// Lazily loaded list of layouts for electronic invoicing, cached for the lifetime of the
        /// view model.
        /// </summary>
        private List<Layout> _layouts;

        /// <summary>
        /// Number given to the next converted document. It starts at the stored counter plus one
        /// and advances only when a conversion passes both validations.
        /// </summary>
        private int _currentNumber;

        /// <summary>
        /// Caption and format text for asking whether a print layout should be used. The layout
        /// name fills the placeholder in the second one.
        /// </summary>
        private readonly string _print_message_caption = Language.Translate(30389);
        private readonly string _print_message_layout = Language.Translate(38133);

        /// <summary>
        /// Passes `typeof(T)` to the base, then resets both the search and the form so
        /// `ItemTimeTypeChecked` is loaded from the saved settings and the grid starts empty.
        /// </summary>
        public DocsConverterViewModel() : base(typeof(T))
		{
			ResetData(true, true);
            if (ZENSALIAManager.IsActiveModule)
                _zensaLiaManager = new ZENSALIAManager(Db.CurrentDatabase.Clone());
        }

        public List<DocHeaderToConvert<T>> DocsOriginals
        {
            get
            {
                return this._docsOriginals;
            }
        }

        public ObservableCollection<DocHeaderToConvert<T>> DocsToGrid
        {
            get { return this._docsToGrid; }
            set
            {
                this._docsToGrid = value;
                this.RaisePropertyChanged("DocsToGrid");
            }
        }

        /// <summary>
        /// Returns a new list typed as the base row class, built from the current grid collection.
        /// </summary>
        public override List<DocHeaderToConvert> DocsInGrid => _docsToGrid.Cast<DocHeaderToConvert>().ToList();

        /// <summary>
        /// Writes the value into the saved settings as well as the field. While the grid is waiting
        /// to be converted, a non-null value is pushed onto every time-item line, and the document
        /// and grid-header check states are then recalculated.
        /// </summary>
        public override bool? ItemTimeTypeChecked
        {
            get => _itemTimeTypeChecked;
            set
            {
                this._settings.ItemTimeTypeChecked = this._itemTimeTypeChecked = value;

                // Only runs after a search has filled the grid and before conversion, since the
                // step must be convert. A null value changes no lines.
                if (this._itemTimeTypeChecked != null && _docsToGrid != null && _nextstep == step.convert && _docsToGrid.Count > 0)
                {
                    int detailsChecked;
                    int allDetailsChecked = 0;
                    int allDetails = 0;
                    bool detailsChanged;
                    bool docsheaderchanges = false;

                    for (int i = 0; i < _docsToGrid.Count; i++)
                    {
                        if (_docsToGrid[i].Doc.Details != null && _docsToGrid[i].Doc.Details.Count > 0)
                        {
                            detailsChecked = 0;
                            detailsChanged = false;
                            for (int j = 0; j < _docsToGrid[i].Doc.Details.Count; j++)
                            {
                                // Only time-item lines whose check differs from the new value
                                // change. Every other line keeps its check but still counts in the
                                // totals below.
                                if (_docsToGrid[i].Doc.Details[j].Item.ItemType == ItemTypes.ItemTime && _docsToGrid[i].Doc.Details[j].IsChecked != _itemTimeTypeChecked)
                                {
                                    _docsToGrid[i].Doc.Details[j].IsChecked = _itemTimeTypeChecked.Value;
                                    detailsChanged = true;
                                }

                                // Counts checked lines per document and across all documents,
                                // whatever their item type, to derive the tri-state header values.
                                if (_docsToGrid[i].Doc.Details[j].IsChecked == true)
                                {
                                    detailsChecked++;
                                    allDetailsChecked++;
                                }
                                allDetails++;
                            }

                            // The document's tri-state is only recalculated when one of its lines
                            // changed. Example: 3 lines, two time items set to false, one other
                            // line still checked gives `detailsChecked` = 1, which is neither 0
                            // nor 3, so the row becomes null (partial).
                            if (detailsChanged)
                            {
                                if (detailsChecked == 0 && _docsToGrid[i].IsChecked != false)
                                {
                                    _docsToGrid[i].IsChecked = false;
                                    docsheaderchanges = true;
                                }
                                else if (detailsChecked == _docsToGrid[i].Doc.Details.Count && _docsToGrid[i].IsChecked != true)
                                {
                                    _docsToGrid[i].IsChecked = true;
                                    docsheaderchanges = true;
                                }
                                else if (_docsToGrid[i].IsChecked != null)
                                {
                                    _docsToGrid[i].IsChecked = null;
                                    docsheaderchanges = true;
                                }
                                // Writing a clone back into the same index makes the
                                // `ObservableCollection` raise a replace notification, so the grid
                                // redraws the row with its new line checks.
                                _docsToGrid[i] = _docsToGrid[i].Clone();
                            }
                        }
                    }
                    
                    if (docsheaderchanges)
                    {
                        // Uses the totals over all documents. Example: 10 lines in total with 0
                        // checked gives false, 10 checked gives true, and any other count gives
                        // the partial null state.
                        if (allDetailsChecked == 0 && this._gridHeaderIsChecked != false)
                        {
                            this.GridHeaderIsChecked = false;
                        }
                        else if (allDetailsChecked == allDetails && this._gridHeaderIsChecked != true)
                        {
                            this.GridHeaderIsChecked = true;
                        }
                        else if (_gridHeaderIsChecked != null)
                        {
                            _gridHeaderIsChecked = null;
                        }
                    }

                }
                this.RaisePropertyChanged("ItemTimeTypeChecked");
            }
        }

        /// <summary>
        /// If a step is still running, the user must agree to cancel it first; declining leaves
        /// everything as it was.
        /// </summary>
        protected override void SearchDocsToConvert(CommandParameter param)
        {
            if (_isProcessing)
                if (!CancelProcess())
                    return;

            // Cleared here because `GetUnconvertedDocument` sets it again when any loaded document
            // carries an insurance deductible item.
            ShowCreditNoteDocType = false; // Reset Visual

            RaiseForceCommitEditing();
        
            SaveFormSettings();

            var criteria = new DocumentSelectionCriteria
            {
                InitialDate = this._dateEmInitial,
                FinalDate = this._dateEmFinal,
                InvoiceTypes = this._invoiceTypesToSearch,
                SeriesIds = this._seriesToSearch
            };

            // The entity bounds join the criteria only when they differ from the default values
            // "0" and "999999"; the defaults mean no entity limit.
            if (this._entityInitial != "0")
            {
                criteria.InitialEntity = this._entityInitial;
            }

            if (this._entityFinal != "999999")
            {
                criteria.FinalEntity = this._entityFinal;
            }

            this.ProgressBar?.Invoke("WorkStarted", new BackgroundActionStartedArgs(Language.Translate(33481)));
            // Header list for the date, type and series ranges. An empty or null result goes
            // straight to the "nothing found" message.
            var headers = this._salesDocProvider.GetUnconvertedHeaders(criteria);

            if (headers != null && headers.Count > 0)
            {
                _docsOriginals = new List<DocHeaderToConvert<T>>();
                _worker = new BackgroundActionsWorker();
                for (int i = 0; i < headers.Count; i++)
                {
                    // Headers whose document type already matches the target type are left out, so
                    // no document is converted into its own type.
                    if (headers[i].DocumentTypeId != this._selectedDocType.Id)
                    {
                        this._worker.AddAction<DocumentHeaderBE>(this.GetUnconvertedDocument, headers[i],
                            Language.Translate(33482) + " " + (i + 1));
                    }
                }

                // Loading runs on the worker, and `SearchCompleted` fills the grid when all queued
                // loads finish. When every header was filtered out, the same message as for an
                // empty search is shown.
                if (this._worker.ActionCount > 0)
                {
                    this.SetIsProcessing();
                    this.ProgressBar?.Invoke(_worker, EventArgs.Empty);
                    this._worker.BackgroundActionStarted += this.ActionStarted;
                    this._worker.BackgroundActionCompleted += this.ActionCompleted;
                    this._worker.WorkCompleted += this.SearchCompleted;
                    this._worker.WorkCanceled += this.WorkCanceled;
                    this._worker.RunWithCancellationSupport();
                }
                else
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Information, Language.Translate(33483),
                        Language.Translate(33484));
                    DocsToGrid = null;
                    this.ProgressBar?.Invoke("WorkCompleted", EventArgs.Empty);
                }
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Information, Language.Translate(33483),
                    Language.Translate(33484));
                this.DocsToGrid = null;
                this.ProgressBar?.Invoke("WorkCompleted", EventArgs.Empty);
            }
	
	        // `ConvertDocuments` only proceeds once the step is convert, which `SearchCompleted`
	        // sets after loading.
	        this._nextstep = step.search;
        }

        void GetUnconvertedDocument(DocumentHeaderBE header)
        {
            // Each queued header loads its full document with empty criteria and wraps it in a
            // row. This runs once per header on the worker.
            var document = new DocHeaderToConvert<T>(this._salesDocProvider.GetUnconvertedDocument<T>(header, new DocumentSelectionCriteria()));

            if (document != null && document.Doc != null)
            {
                // A deductible item on a source that will become an invoice shows the credit-note
                // type selector. It also tags the row with its own guid as `InsuranceGroupGuid`,
                // which keeps it ungrouped in `ConvertDocument` and locks its non-time lines in
                // `CanCheckUncheckLine`.
                if (document.Doc.ExtraInfo.HasInsuranceDeductibleItem() && this._selectedDocType.IsInvoice())
                {
                    this.ShowCreditNoteDocType = true;
                    document.InsuranceGroupGuid = document.Doc.Guid;
                }

                // A target type with a load place and a header without a load place description
                // gets the default address for the document's origin warehouse.
                if (document.Doc.TypeEntity.HasLoadPlace() && string.IsNullOrEmpty(header.LoadPlaceDescription))
                {
                    document.Doc.LoadPlace = this.GetDefaultLoadPlaceAddress(document.Doc.OriginWarehouse.Id);
                }

                foreach (var sdd in document.Doc.Details)
                {
                    // Subtitle lines and lines without an item are skipped. The others take the
                    // current primary and secondary tax rates from the global tax list by id, and
                    // ids that are not found keep their loaded rate.
                    if (sdd.Item != null && sdd.Item.ItemType != ItemTypes.SubTitle)
                    {
                        var taxOnLine = RalnoRa.Utils.GlobalVars.GlobalListTaxes.FirstOrDefault(x => x.Id == sdd.TaxValue.Id);
                        if (taxOnLine != null)
                            sdd.TaxValue.Tax = taxOnLine.Tax;

                        var taxOnLine2 = RalnoRa.Utils.GlobalVars.GlobalListTaxes.FirstOrDefault(x => x.Id == sdd.TaxValue.SecondaryId);
                        if (taxOnLine2 != null)
                            sdd.TaxValue.SecondaryTax = taxOnLine2.Tax;
                    }
                }
                
                // Appended in load order. The grid is built from this list, so row positions match
                // the `_docsOriginals` positions that `GetQuantity` uses.
                this._docsOriginals.Add(document);
            }
        }

        private Address GetDefaultLoadPlaceAddress(int warehouseId)
        {
            // Starts from the client's own address, with the city also used as state or province.
            var address = new Address
            {
                Line1 = SolroMex.ClientAddress,
                City = SolroMex.ClientCity,
                StateOrProvince = SolroMex.ClientCity,
                PostalCode = SolroMex.ClientPostalCode,
                Country = RalnoRa.Utils.Localization.GetCountryCode(SolroMex.ClientCountryCode)
            };

            // A negative warehouse id or an empty list keeps the client address. Otherwise the
            // first load/unload place whose `WarehouseId` matches replaces every field.
            if (RalnoRa.Utils.GlobalVars.GlobalListLoadUnloadPlace != null && RalnoRa.Utils.GlobalVars.GlobalListLoadUnloadPlace.Count > 0 && warehouseId >= 0)
            {
                int pos = -1;
                if ((pos = RalnoRa.Utils.GlobalVars.GlobalListLoadUnloadPlace.FindIndex(x => x.WarehouseId == warehouseId)) >= 0)
                {
                    address.Line1 = RalnoRa.Utils.GlobalVars.GlobalListLoadUnloadPlace[pos].Description;
                    address.City = RalnoRa.Utils.GlobalVars.GlobalListLoadUnloadPlace[pos].City;
                    address.StateOrProvince = RalnoRa.Utils.GlobalVars.GlobalListLoadUnloadPlace[pos].City;
                    address.PostalCode = RalnoRa.Utils.GlobalVars.GlobalListLoadUnloadPlace[pos].PostalCode;
                    address.Country = RalnoRa.Utils.GlobalVars.GlobalListLoadUnloadPlace[pos].Country;
                }
            }
            return address;
        }

        private void SearchCompleted(object sender, EventArgs e)
        {
            if (this.ProgressBar != null)
                this.ProgressBar.Invoke("ActionStarted", new BackgroundActionStartedArgs(Language.Translate(33485)));
            
            // Grid rows are `Clone(true)` results rather than the objects in `_docsOriginals`, so
            // `GetQuantity` can still read quantities from the list it compares against.
            DocsToGrid = new ObservableCollection<DocHeaderToConvert<T>>(_docsOriginals.Select(x => x.Clone(true)).ToList());
            if (this.ProgressBar != null)
                this.ProgressBar.Invoke("WorkCompleted", null);

            ChangeNextStep(step.convert);
        }

        /// <summary>
        /// Needs the convert step. A running worker is cancelled instead, after confirmation, and
        /// an out-of-order call only shows a warning.
        /// </summary>
        protected override void ConvertDocuments(CommandParameter obj)
        {
            if (_isProcessing)
                this.CancelProcess();
            else if (_nextstep != step.convert)
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33468), Language.Translate(33486));
            else
            {
                this.RaiseForceCommitEditing();
        
                this.SaveFormSettings();

                this._docsToProcess = new List<DocHeaderToConvert<T>>();
                this._worker = new BackgroundActionsWorker();

                object docs = null;
                // In Individual mode the actions append straight into `_docsToProcess`. In Grouped
                // mode they fill a dictionary keyed by account or document identifier, copied
                // later by `LoadConvertedDocumentList`. For any other mode `docs` stays null and
                // each conversion action does nothing.
                if (this._selectedOutputConverter == OutputConverters.Individual)
                {
                    docs = this._docsToProcess;
                }
                else if (this._selectedOutputConverter == OutputConverters.Grouped)
                {
                    docs = new Dictionary<string, DocHeaderToConvert<T>>();
                }

                // Reads the counter for the target type and series; a missing counter is replaced
                // by a new counter object. Example: a stored counter of 41 makes the first
                // converted document number 42.
                var cCounter = new DocumentCounterProvider(_context).Get(this._selectedDocType.Id, this._selectedSerie.Id);
                
                if (cCounter == null)
                    cCounter = new XConfigDocumentsCountersBE();

                this._currentNumber = cCounter.Counter + 1;

                var num = 0;
                // Rows that are checked or partially checked (null) are converted; only fully
                // unchecked rows are skipped.
                foreach (var x in _docsToGrid.Where(doc => doc.IsChecked != false))
                {
                    this._worker.AddAction<KeyValuePair<object, DocHeaderToConvert<T>>>(this.ConvertDocument, new KeyValuePair<object, DocHeaderToConvert<T>>(docs, x), Language.Translate(33487) + (++num));
                }
                if (this._worker.ActionCount > 0)
                {

                    // Queued after every conversion action, so in Grouped mode `_docsToProcess`
                    // receives the merged documents once they have all been built.
                    if (this._selectedOutputConverter == OutputConverters.Grouped)
                    {
                        this._worker.AddAction<object>(this.LoadConvertedDocumentList, docs);
                    }

                    this.SetIsProcessing();

                    // Extensions are told a conversion run is starting before any document is
                    // handed to `DocumentExtensionManager.ConvertDocument`.
                    DocumentExtensionManager.ConversionProcessStarted();

                    if (this.ProgressBar != null)
                        this.ProgressBar.Invoke(this._worker, null);

                    this._worker.BackgroundActionStarted += this.ActionStarted;
                    this._worker.BackgroundActionCompleted += this.ActionCompleted;
                    this._worker.WorkCompleted += this.ConvertCompleted;
                    this._worker.WorkCanceled += this.WorkCanceled;
                    _worker.RunWithCancellationSupport();
                    
                }
                else
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33468), Language.Translate(33488));
            }
        }

        private void ConvertDocument(KeyValuePair<object, DocHeaderToConvert<T>> kvp)
        {
            System.Threading.Thread.Sleep(5);
            // Reset for every source row, so the header-discount comparison in the inner
            // `ConvertDocument` is made against each new source.
            this._verifyHeaderDiscount = true;
    
	        if (kvp.Value != null)
	        {
		        // Individual mode: every source becomes its own target, built from `Clone(false)`
		        // of the row with a full header reset.
		        if (kvp.Key is List<DocHeaderToConvert<T>>)
		        {
                    ((List<DocHeaderToConvert<T>>) kvp.Key).Add(this.ConvertDocument(kvp.Value.Clone(false), kvp.Value, true));
                }
                else if (kvp.Key is Dictionary<string, DocHeaderToConvert<T>>)
                {
                    var dic = ((Dictionary<string, DocHeaderToConvert<T>>)kvp.Key);
                    var obj = kvp.Value.Clone(false);

                    // Insurance-deductible sources are keyed by their own document identifier, so
                    // they never merge with other documents of the same account.
                    if (kvp.Value.InsuranceGroupGuid != Guid.Empty)
                    {
                        dic.Add(kvp.Value.Doc.DocumentIdentifier, this.ConvertDocument(obj, kvp.Value, true));
                    }
                    else if (dic.ContainsKey(kvp.Value.Doc.Account.KeyId))
                    {
                        // A later source of an account already in the dictionary is converted
                        // without the header reset, which only appends its lines to that account's
                        // document. Example: A and B for account C1 plus C for C2 give two
                        // documents, C1 holding the lines of A and B.
                        this.ConvertDocument(dic[kvp.Value.Doc.Account.KeyId], kvp.Value, false);
                    }
                    else
                    {
                        dic.Add(kvp.Value.Doc.Account.KeyId, this.ConvertDocument(obj, kvp.Value, true));
                    }
                }
	        }
        }

	    /// <summary>
	    /// Builds or extends `docToConvert` from the checked lines of `docOriginal`. `clean` resets
	    /// the header for a new target. After the lines, it applies invoice-entity and insurance
	    /// handling, then runs extension hooks, calculation and validation. Errors inside the final
	    /// try block end up as the row's `Validate` text with the row unchecked, instead of being
	    /// thrown.
	    /// </summary>
	    private DocHeaderToConvert<T> ConvertDocument(DocHeaderToConvert<T> docToConvert, DocHeaderToConvert<T> docOriginal, bool clean = true)
	    {
            if (clean)
            {
                if (this._selectedOutputConverter == OutputConverters.Grouped
                    && docToConvert.Doc.Entity != null
                    && GlobalVars.GlobalDictionaryEntities.ContainsKey(docToConvert.Doc.Entity.KeyId))
                {
                    // In Grouped mode the entity is replaced by a clone of the global entity with
                    // the same key, so the merged document uses the current entity record.
                    docToConvert.Doc.Entity = GlobalVars.GlobalDictionaryEntities[docToConvert.Doc.Entity.KeyId].Clone();
                }

                docToConvert.Doc.IsNew = true;
                docToConvert.Doc.Guid = Guid.NewGuid();
                docToConvert.Doc.Type = this._selectedDocType.Id;
                docToConvert.Doc.TypeEntity = this._selectedDocType;
                docToConvert.Doc.Series = this._selectedSerie.Id;
                // Takes the running number. `Tag` gets a "?????" suffix as the number part until
                // `SaveDocument` writes the real identifier.
                docToConvert.Doc.Number = _currentNumber;
                docToConvert.Doc.SeriesEntity = this._selectedSerie;
                docToConvert.Doc.SalesManId = docOriginal.Doc.Entity.SalesMan;
                docToConvert.Doc.SalesMan = RalnoRa.Utils.GlobalVars.GlobalListEmployee.FirstOrDefault(x => docOriginal.Doc.SalesMan != null && x.Id == docOriginal.Doc.SalesMan.Id);
                docToConvert.Doc.SalesManId = docOriginal.Doc.SalesMan == null ? 0 : docOriginal.Doc.SalesManId;
                docToConvert.Doc.CreateDate = this._dateEmission;
                docToConvert.Doc.LoadPlaceDate = this._dateLoad;
                // Unload date is the day after the load date at 23:59:00. Example: loading on day
                // D at 09:00 gives unloading on D+1 at 23:59:00.
                DateTime nextday = this._dateLoad.AddDays(1);
                docToConvert.Doc.UnloadPlaceDate = new DateTime(nextday.Year, nextday.Month, nextday.Day, 23, 59, 00);
                docToConvert.Doc.Tag = docToConvert.Doc.TypeEntity.KeyId + " " + docToConvert.Doc.Series + "/?????";
                // Lines, stock snapshot, references and payment details start empty and are
                // rebuilt from the source lines below.
                docToConvert.Doc.Details = new ObservableCollection<SalesDocumentDetail>();
                docToConvert.Doc.OriginalStock = new Dictionary<string, decimal>();
                docToConvert.Doc.DocumentReferences = new List<DocumentReferenceBE>();
                docToConvert.IsChecked = true;
                docToConvert.Doc.NumbersCopies = 0;
                docToConvert.Doc.HasTaxIncludedPrices = this._selectedDocType.IsTaxIncluded;
                docToConvert.Doc.ATDocCodeId = "";
                docToConvert.Doc.PaymentDetails = new List<InvoicePaymentDetailsBE>();

                // Invoice targets whose type requires an extra reference carry the source
                // document's identifier; other invoice targets get an empty reference.
                if (this._docType == EDocumentType.Invoices)
                {
                    if (docToConvert.Doc.TypeEntity.MandatoryExtraReference)
                    {
                        docToConvert.Doc.ExtraDocReference = docOriginal.Document.DocumentIdentifier;
                    }
                    else
                    {
                        docToConvert.Doc.ExtraDocReference = string.Empty;
                    }
                }

                SetPaymentType(docToConvert);

                // A default payment mode of 0, or one missing from the global list, makes the due
                // date the emission date. A known mode computes the due date from the emission
                // date.
                if (docToConvert.Doc.Entity != null)
                {
                    if (docToConvert.Doc.Entity.DefaultPaymentMode == 0)
                        docToConvert.Doc.DueDate = this._dateEmission;
                    else
                    {
                        var pMode = GlobalVars.GlobalListPaymentMode.FirstOrDefault(x => x.Id == docToConvert.Doc.Entity.DefaultPaymentMode);
                        if (pMode == null)
                            docToConvert.Doc.DueDate = this._dateEmission;
                        else
                            docToConvert.Doc.DueDate = pMode.CalculateDueDate(this._dateEmission);
                    }
                }

                //ExtraTable
                if (!_convertHeaderExtraTable && !_convertHeaderRelatedExtraTable)
                {
                    // With both header extra-table options off, every custom value is dropped.
                    docToConvert.Doc.CustomValues = new Dictionary<string, object>();
                }
                else
                {
                    // Only the related-table option on: every key except
                    // `DocumentExtraFieldReference` and the `ExtraTableReferences.` keys is
                    // removed. The keys are copied with `ToArray` first, because removing from a
                    // dictionary while enumerating its keys throws.
                    if (!_convertHeaderExtraTable)
                    {
                        foreach (var item in docToConvert.Doc.CustomValues.Keys.Where(x => x != "DocumentExtraFieldReference" && !x.StartsWith("ExtraTableReferences.")).Select(x => x).ToArray())
                        {
                            docToConvert.Doc.CustomValues.Remove(item);
                        }
                    }
                    else
                    {
                        // Extra-table option on: every ".Id" value outside `ExtraTableReferences.`
                        // is set to 0, so the copied values no longer carry the source's ids.
                        foreach (var item in docToConvert.Doc.CustomValues.Where(x => !x.Key.StartsWith("ExtraTableReferences.") && x.Key.EndsWith(".Id")).Select(x => x.Key).ToArray())
                        {
                            docToConvert.Doc.CustomValues[item] = 0;
                        }
                    }

                    // With the related option on, the extra-field reference is pointed at the new
                    // document guid. With it off, the reference and all `ExtraTableReferences.`
                    // keys are removed.
                    if (_convertHeaderRelatedExtraTable)
                    {
                        if (docToConvert.Doc.CustomValues.ContainsKey("DocumentExtraFieldReference") && docToConvert.Doc.CustomValues["DocumentExtraFieldReference"] is DocumentExtraFieldReference)
                        {
                            ((DocumentExtraFieldReference)docToConvert.Doc.CustomValues["DocumentExtraFieldReference"]).DocGuid = docToConvert.Doc.Guid.ToString();
                        }
                    }
                    else
                    {
                        if (docToConvert.Doc.CustomValues.ContainsKey("DocumentExtraFieldReference"))
                        {
                            docToConvert.Doc.CustomValues.Remove("DocumentExtraFieldReference");
                        }

                        foreach (var item in docToConvert.Doc.CustomValues.Keys.Where(x => x.StartsWith("ExtraTableReferences.")).Select(x => x).ToArray())
                        {
                            docToConvert.Doc.CustomValues.Remove(item);
                        }
                    }
                }
            }
            // Runs for new and merged targets alike, so a converted document never starts as
            // already sent to B2B.
            ClearB2BExtraInfo(docToConvert);

            // Grouped only. Example: a target holding a 5% header discount meets a source with 0%;
            // the target's header discount is replaced by a new empty `DiscountPercentage`.
            if (this._selectedOutputConverter == OutputConverters.Grouped && this._verifyHeaderDiscount && docToConvert.Doc.HeaderDiscountPercentage.TotalPercentage != docOriginal.Doc.HeaderDiscountPercentage.TotalPercentage)
            {
                docToConvert.Doc.HeaderDiscountPercentage = new CommonStructures.DiscountPercentage();
                this._verifyHeaderDiscount = false;
            }


            // Maps each source line guid to its copy's new guid. A child line's `ParentGuid` is
            // remapped when its parent was copied earlier in the loop; a parent appearing later
            // leaves the old guid.
            var detailsDicGuids = new Dictionary<Guid, Guid>();
            // Points the shared manager at the target before its detail manager prices the copied
            // lines.
            this._manager.CurrentDocument = docToConvert.Doc;

            for (int i = 0; i < docOriginal.Doc.Details.Count; i++)
            {
                if (docOriginal.Doc.Details[i].IsChecked)
                {
                    var detail = docOriginal.Doc.Details[i].Clone(false, false, true);

                    // Each copied line gets a new guid, custom value ids cleared, the current time
                    // and terminal, and the target's tax-included setting.
                    detail.Guid = Guid.NewGuid();
                    detail.ClearCustomValuesIds();
                    detail.SystemEntryDate = DateTime.Now;
                    detail.Terminal = IniFile.Terminal;
                    detail.IsTaxIncluded = docToConvert.Doc.HasTaxIncludedPrices;

                    _manager.DetailManager.SetPrice(detail);

                    // With the current-discounts option on, a line that has a discount goes
                    // through `SetAdvancedDiscountLineSettingToReferences`. Otherwise the line is
                    // marked `DiscountSetByUser`.
                    if (_applyCurrentDiscounts && detail.DiscountPercent.TotalPercentage != 0)
                    {
                        this._manager.DetailManager.SetAdvancedDiscountLineSettingToReferences(detail);
                    }
                    else
                    {
                        detail.DiscountSetByUser = true;
                    }

                    detailsDicGuids[docOriginal.Doc.Details[i].Guid] = detail.Guid;

                    if (detail.ParentGuid != Guid.Empty && detailsDicGuids.ContainsKey(detail.ParentGuid))
                    {
                        detail.ParentGuid = detailsDicGuids[detail.ParentGuid];
                    }
                    
                    // A chosen origin warehouse overrides every line's origin and clears its
                    // destination.
                    if (this._selectedWarehouseOrigin != null && this._selectedWarehouseOrigin.Id != 0)
                    {
                        detail.OriginWarehouse = this._selectedWarehouseOrigin.Id;
                        detail.DestinationWarehouse = 0;
                    }

                    // Only the "GR" and "GT" types keep a destination warehouse, taken from the
                    // selection when it differs from the line's origin. For every other type the
                    // destination is zeroed further down.
                    if (this._selectedDocType.InvoiceType == "GR" || this._selectedDocType.InvoiceType == "GT")
                    {
                        if (this._selectedWarehouseDestination != null && this._selectedWarehouseDestination.Id != 0 && this._selectedWarehouseDestination.Id != detail.OriginWarehouse)
                        {
                            detail.DestinationWarehouse = this._selectedWarehouseDestination.Id;
                        }
                    }

                    //ExtraTable
                    if (!_convertDetailsExtraTable && !_convertDetailsRelatedExtraTable)
                    {
                        // Line extra-table values follow the same four cases as the header. When
                        // the related option is on, the reference also receives the new line guid.
                        detail.CustomValues = new Dictionary<string, object>();
                    }
                    else
                    {
                        if (!_convertDetailsExtraTable)
                        {
                            foreach (var item in detail.CustomValues.Keys.Where(x => x != "DocumentExtraFieldReference" && !x.StartsWith("ExtraTableReferences.")).Select(x => x).ToArray())
                            {
                                detail.CustomValues.Remove(item);
                            }
                        }
                        else
                        {
                            foreach (var item in detail.CustomValues.Where(x => !x.Key.StartsWith("ExtraTableReferences.") && x.Key.EndsWith(".Id")).Select(x => x.Key).ToArray())
                            {
                                detail.CustomValues[item] = 0;
                            }
                        }

                        if (_convertDetailsRelatedExtraTable)
                        {
                            if (detail.CustomValues.ContainsKey("DocumentExtraFieldReference") && detail.CustomValues["DocumentExtraFieldReference"] is DocumentExtraFieldReference)
                            {
                                var dEFR = ((DocumentExtraFieldReference)detail.CustomValues["DocumentExtraFieldReference"]);
                                dEFR.DocGuid = docToConvert.Doc.Guid.ToString();
                                dEFR.DetailGuid = detail.Guid.ToString();
                            }
                        }
                        else
                        {
                            if (detail.CustomValues.ContainsKey("DocumentExtraFieldReference"))
                            {
                                detail.CustomValues.Remove("DocumentExtraFieldReference");
                            }

                            foreach (var item in detail.CustomValues.Keys.Where(x => x.StartsWith("ExtraTableReferences.")).Select(x => x).ToArray())
                            {
                                detail.CustomValues.Remove(item);
                            }
                        }
                    }

                    // Links the source line to its copy. Its quantity is the source line's
                    // quantity, even when grouping later adds it onto an existing line.
                    DocumentReferenceBE reference = new DocumentReferenceBE
                    {
                        RelationType = DocumentRelationType.Transform,
                        OriginDocumentGuid = docOriginal.Doc.Guid,
                        OriginBodyGuid = docOriginal.Doc.Details[i].Guid,
                        OriginDocIdentifier = docOriginal.Doc.GetIdentifier(),
                        Quantity = docOriginal.Doc.Details[i].Quantity,
                        DestinationDocumentGuid = docToConvert.Doc.Guid,
                        DestinationBodyGuid = detail.Guid
                    };

                    // The value stored in the end is `ExternalDocumentPrimaryKey.Expression`,
                    // written after the tax point date below.
                    if (String.IsNullOrEmpty(reference.ExternalDocIdentifier))
                    {
                        reference.ExternalDocIdentifier = docOriginal.Doc.ExtraDocReference;
                    }

                    /**
                     * Set document TaxPointDate
                     */
                    reference.OriginDocIdentifier.TaxPointDate = docOriginal.Doc.Details[i].TaxPointDate;

                    /**
                     * Set External Document Primary Key
                     */
                    reference.ExternalDocIdentifier = docOriginal.Doc.ExternalDocumentPrimaryKey.Expression;

                    // The same reference object sits on the line and in the document's list, so
                    // redirecting `DestinationBodyGuid` during grouping shows in both places.
                    detail.DetailReferences = new List<DocumentReferenceBE> { reference };
                    docToConvert.Doc.DocumentReferences.Add(reference);

                    // Each component gets a new guid parented to the new line and its own
                    // `Transform` reference from its old guid, added to the document's reference
                    // list.
                    if (detail.HasComponents)
                    {
                        foreach (var item in detail.Components)
                        {
                            var oldGuid = item.Guid;
                            item.Guid = Guid.NewGuid();
                            item.ParentGuid = detail.Guid;

                            item.Reference = new DocumentReferenceBE()
                            {
                                OriginDocumentGuid = docOriginal.Doc.Guid,
                                OriginBodyGuid = oldGuid,
                                OriginDocIdentifier = docOriginal.Doc.GetIdentifier(),
                                DestinationBodyGuid = item.Guid,
                                DestinationDocumentGuid = docToConvert.Doc.Guid,
                                DestinationDocIdentifier = docToConvert.Doc.GetIdentifier(),
                                Quantity = item.Quantity,
                                RelationType = DocumentRelationType.Transform
                            };

                            docToConvert.Doc.DocumentReferences.Add(item.Reference);
                        }
                    }

                    detail.DocumentGuid = docToConvert.Doc.Guid;

                    SetStockInformation(docToConvert, docOriginal, detail);

                    // Recomputes the discount amount from the unit price. Example: 9.99 × 3 =
                    // 29.97 with 15% off and 2 decimal places; the net is 25.4745, rounded to
                    // 25.47, so `DiscountAmount` = 29.97 − 25.47 = 4.50.
                    decimal percentage = detail.DiscountPercent.TotalPercentage;
                    if (percentage > 0)
                    {
                        detail.IsTaxIncluded = docToConvert.Doc.HasTaxIncludedPrices;
                        decimal unitPriceBeforeDiscounts = detail.UnitPrice * detail.Quantity;
                        decimal netAmount = Math.Round(unitPriceBeforeDiscounts - unitPriceBeforeDiscounts * (detail.DiscountPercent.TotalPercentage / 100), docToConvert.Doc.Currency.DecimalPlaces, MidpointRounding.AwayFromZero);
                        decimal discount = Math.Round(unitPriceBeforeDiscounts, docToConvert.Doc.Currency.DecimalPlaces, MidpointRounding.AwayFromZero) - netAmount;
                        detail.DiscountAmount = discount;
                    }

                    var allowCreateNewGroup = true;
                    
                    // With item grouping on, a matching line already in the target absorbs the
                    // quantity and takes this line's reference. The new line is then not added,
                    // while its reference stays in the document list.
                    if (this._settings.GroupItems)
                    {
                        var itemToGroup = docToConvert.Doc.Details.FindForGroup(detail, false);
                        if (itemToGroup != null)
                        {
                            //Agrupamento de items
                            allowCreateNewGroup = false;
                            itemToGroup.Quantity = itemToGroup.Quantity + detail.Quantity;
                            reference.DestinationBodyGuid = itemToGroup.Guid;
                            
                            if (itemToGroup.DetailReferences == null)
                                itemToGroup.DetailReferences = new List<DocumentReferenceBE> { reference };
                            else
                                itemToGroup.DetailReferences.Add(reference);
                        }
                    }
                    // Non-"GR"/"GT" targets never keep a destination warehouse, including any set
                    // by the warehouse selection above.
                    if (this._selectedDocType.InvoiceType != "GR" && this._selectedDocType.InvoiceType != "GT")
                        detail.DestinationWarehouse = 0;
                    if (allowCreateNewGroup)
                        docToConvert.Doc.Details.Add(detail);
                }
            }

            // Everything from here on reports failures through the row's `Validate` text instead
            // of ending the worker action.
            try
            {
                if (this._docType == EDocumentType.Invoices && docToConvert.Doc.ExtraInfo.HasData())
                {
                    // `ShowCreditNoteDocType` is a single view-model flag set during search, so it
                    // applies to every invoice conversion in the run, not only to rows with a
                    // deductible.
                    if (ShowCreditNoteDocType)
                    {
                        if (docToConvert.Doc.ExtraInfo.InsuranceDedutibleItem != null && !string.IsNullOrEmpty(docToConvert.Doc.ExtraInfo.InsuranceDedutibleItem.KeyId)
                            && docToConvert.Doc.ExtraInfo.InvoiceEntity != null && !string.IsNullOrEmpty(docToConvert.Doc.ExtraInfo.InvoiceEntity.KeyId))
                        {
                            // Only a deductible smaller than the document total triggers the
                            // split. Example: total 1000 with deductible 150 bills this document
                            // to the invoice entity and adds two related documents for 150.
                            if (docToConvert.Doc.ExtraInfo.InsuranceDeductibleAmount < docToConvert.Doc.TotalAmount)
                            {
                                var entityToInvoice = docToConvert.Doc.ExtraInfo.InvoiceEntity;
                                docToConvert.Doc.Entity = entityToInvoice;
                                docToConvert.Doc.Account = this.CopyEntityToAccount(entityToInvoice);
                                docToConvert.Doc.ExtraInfo.InvoiceEntity = null;
                                // An invoice entity without a region takes the configured region.
                                // A region different from the document's tax region re-taxes every
                                // line through `UpdateDetailsForTaxRegion`.
                                if (entityToInvoice.RegionId == 0)
                                {
                                    entityToInvoice.RegionId = GlobalVars.GlobalXConfigBE.RegionId;
                                }

                                if (entityToInvoice.RegionId != docToConvert.Doc.TaxRegion.Id) //id
                                {
                                    this._manager.CurrentDocument = docToConvert.Doc;
                                    docToConvert.Doc.TaxRegion = GlobalVars.GlobalListRegions.FirstOrDefault(x => x.Id == entityToInvoice.RegionId); //id
                                    this._manager.UpdateDetailsForTaxRegion();
                                }

                                var address = new Address
                                {
                                    Line1 = entityToInvoice.Address,
                                    PostalCode = entityToInvoice.PostalCode,
                                    StateOrProvince = entityToInvoice.State,
                                    City = entityToInvoice.City,
                                    Country = entityToInvoice.Country
                                };

                                docToConvert.Doc.Address = address;

                                // Adds the deductible invoice first and the credit note second;
                                // `SaveDocument` saves them in this order after the main document.
                                docToConvert.RelatedDocuments.Add(this.GenerateInsuranceDeductibleInvoice(docToConvert, docOriginal, false));
                                docToConvert.RelatedDocuments.Add(this.GenerateInsuranceDeductibleInvoice(docToConvert, docOriginal, true));

                                // Clears the deductible fields so the main document no longer
                                // carries the deductible once the two related documents hold it.
                                docToConvert.Doc.ExtraInfo.InsuranceDedutibleItem = null;
                                docToConvert.Doc.ExtraInfo.InsuranceDeductibleTax = null;
                                docToConvert.Doc.ExtraInfo.InsuranceDeductibleAmount = 0;
                                docToConvert.Doc.ExtraInfo.InsuranceDeductibleNetAmount = 0;
                            }
                        }
                        else if (docToConvert.Doc.ExtraInfo.InvoiceEntity != null)
                        {
                            // With no deductible item but an invoice entity present, the document
                            // is only re-addressed to that entity.
                            var entityToInvoice = docToConvert.Doc.ExtraInfo.InvoiceEntity;
                            docToConvert.Doc.Entity = entityToInvoice;
                            docToConvert.Doc.Account = this.CopyEntityToAccount(entityToInvoice);
                            var address = new Address
                            {
                                Line1 = entityToInvoice.Address,
                                PostalCode = entityToInvoice.PostalCode,
                                StateOrProvince = entityToInvoice.State,
                                City = entityToInvoice.City,
                                Country = entityToInvoice.Country
                            };

                            docToConvert.Doc.Address = address;
                            docToConvert.Doc.ExtraInfo.InvoiceEntity = null;
                        }
                        // Enviar fatura com valor declinado da franquia e enviar anulação de franquia
                    }
                    else if ((docToConvert.Doc.ExtraInfo.InvoiceEntity != null 
                                && docToConvert.Doc.ExtraInfo.InvoiceEntity.KeyId != null) && docToConvert.Doc.ExtraInfo.InvoiceEntity.IsCustomer
                                && SolroMex.ClientVat != "500000000")
                    {
                        // Outside credit-note mode, a customer invoice entity with a key
                        // re-addresses the document, unless the client VAT equals the excluded
                        // value in the condition.
                        var entityToInvoice = docToConvert.Doc.ExtraInfo.InvoiceEntity;
                        docToConvert.Doc.Entity = entityToInvoice;
                        docToConvert.Doc.Account = this.CopyEntityToAccount(entityToInvoice);
                        docToConvert.Doc.ExtraInfo.InvoiceEntity = null;
                        var address = new Address
                        {
                            Line1 = entityToInvoice.Address,
                            PostalCode = entityToInvoice.PostalCode,
                            StateOrProvince = entityToInvoice.State,
                            City = entityToInvoice.City,
                            Country = entityToInvoice.Country
                        };

                        docToConvert.Doc.Address = address;
                    }
                }

                // Resets the manager, then clears payment mode and type before choosing them from
                // the source's values for the target's invoice type.
                this._manager.Init();
                this._manager.CurrentDocument = docToConvert.Doc;

                this._manager.SetPaymentMode(new PaymentModeBE());
                this._manager.SetPaymentType(new PaymentTypeBE());

                this.SetPaymentFromInvoiceType(this._manager, docOriginal.Doc.PaymentMode, docOriginal.Doc.PaymentType);

                // An extension can refuse the conversion. Its error message is thrown and caught
                // below, leaving the row unchecked with that message.
                var resultBE = DocumentExtensionManager.ConvertDocument(this._manager.CurrentDocument);
                if (!resultBE.Success)
                {
                    throw new Exception(resultBE.GetErrorMessage());
                }

                this._manager.Calculate();
                // The third validation argument is false when the `DisableOfflineSafetyChecks`
                // flag is set. Only a successful validation followed by a successful extension
                // check moves the number on.
                if (this._manager.Validate(false, true, true && !FlagSettingsManager.HasFlag(AdvancedFlags.DisableOfflineSafetyChecks), false, true, true, true, true))
                {
                    resultBE = DocumentExtensionManager.Validate(this._manager.CurrentDocument);
                    if (!resultBE.Success)
                    {
                        throw new Exception(resultBE.GetErrorMessage());
                    }

                    _currentNumber++;
                }

                // A message left on the row by an earlier step is kept; otherwise the row shows
                // the conversion-success text.
                if (string.IsNullOrEmpty(docToConvert.Validate))
                {
                    docToConvert.Validate = this._convertOk;
                }
            }
            catch (Exception e)
            {
                docToConvert.IsChecked = false;
                docToConvert.Validate = e.Message;
            }

            return docToConvert;
	    }

        /// <summary>
        /// For a payment mode with credit days and a payment type that does not go to the checking
        /// account, switches to the first active checking-account type that issues no bank receipt.
        /// If there is none, it takes any active checking-account type; if that also fails, the
        /// type is left as it was.
        /// </summary>
        private static void SetPaymentType(DocHeaderToConvert<T> docToConvert)
        {
            PaymentModeBE paymentMode = docToConvert.Doc.PaymentMode;
            if (paymentMode != null && paymentMode.IncrementDays > 0 && !docToConvert.Doc.PaymentType.SendToCheckingAccount)
            {
                List<PaymentTypeBE> paymentTypes = new List<PaymentTypeBE>(GlobalVars.GlobalListPaymentType.Where(x => x.Inactive == false));

                PaymentTypeBE paymentType = paymentTypes.FirstOrDefault(y => y.Inactive == false && y.SendToCheckingAccount == true && !y.IssueBankReceipt());

                if (paymentType == null)
                    paymentType = paymentTypes.FirstOrDefault(y => y.SendToCheckingAccount == true);

                if (paymentType != null)
                {
                    docToConvert.Doc.PaymentType = paymentType;
                }
            }
        }

        /// <summary>
        /// Sets stock flow and behaviour from the target type; the stock flow is set only for
        /// stock-controlled items. How the tax point date and cost price are set depends on how the
        /// source type moved stock.
        /// </summary>
        private void SetStockInformation(DocHeaderToConvert<T> docToConvert, DocHeaderToConvert<T> docOriginal, SalesDocumentDetail sdd)
        {

            if (sdd.Item.StockControl)
            {
                sdd.StockFlow = (StockFlow)docToConvert.Doc.TypeEntity.StockFlow;
            }

            sdd.StockBehavior = (StockBehaviour)docToConvert.Doc.TypeEntity.StockBehaviour;

            // A source that moved no stock gives the line the stock date as tax point and the
            // item's purchase net price as last cost price.
            if (docOriginal.Doc.TypeEntity.StockFlow == (int)StockFlow.None)
            {
                sdd.TaxPointDate = this._dateStock;
                sdd.LastCostPrice = sdd.Item.PurchaseNetPrice;
                return;
            }

            // When source and target share stock flow and behaviour, the line is marked
            // `StockWasValidated` and keeps its cost price and tax point.
            if (docToConvert.Doc.TypeEntity.StockFlow == docOriginal.Doc.TypeEntity.StockFlow
                && docToConvert.Doc.TypeEntity.StockBehaviour == docOriginal.Doc.TypeEntity.StockBehaviour)
            {
                sdd.StockWasValidated = true;
            }
            else
            {
                sdd.LastCostPrice = sdd.Item.PurchaseNetPrice;
                // When the source saved stock (its stock behaviour is the plain available stock),
                // the tax point moves to the stock date.
                if (docOriginal.Doc.TypeEntity.StockBehaviour == (int)StockBehaviour.Available)
                {
                    sdd.TaxPointDate = this._dateStock;
                }
            }
        }

        /// <summary>
        /// Builds an account from the invoice entity's key, name, balance, email and collections.
        /// The collections are assigned, not rebuilt.
        /// </summary>
        private Account CopyEntityToAccount(Entity entity)
        {
            var account = new Account
            {
                AccountList = entity.AccountList,
                AddressList = entity.AddressList,
                Balance = entity.Balance,
                ContactEmail = entity.ContactEmail,
                ContactList = entity.ContactList,
                CustomValues = entity.CustomValues,
                KeyId = entity.KeyId,
                Name = entity.Name
            };

            return account;
        }

        /// <summary>
        /// Grouped mode only. `_docsToProcess` is replaced by the merged documents; any other
        /// argument leaves it unchanged.
        /// </summary>
        private void LoadConvertedDocumentList(object list)
        {
            if (list != null && list is Dictionary<string, DocHeaderToConvert<T>>)
            {
                _docsToProcess = ((Dictionary<string, DocHeaderToConvert<T>>)list).Values.ToList();
            }
    
	    }

        /// <summary>
        /// Moves to the save step and shows the converted documents, including failed ones with
        /// their messages.
        /// </summary>
        private void ConvertCompleted(object sender, EventArgs e)
        {
            ChangeNextStep(step.save);

            if (this.ProgressBar != null)
                this.ProgressBar.Invoke("WorkCompleted", null);

            DocsToGrid = new ObservableCollection<DocHeaderToConvert<T>>(_docsToProcess);
        }

        /// <summary>
        /// Same guards as conversion. Each row that is not unchecked is queued with the two
        /// reference-line options (description, date).
        /// </summary>
        protected override void SaveDocuments(CommandParameter obj)
        {
            if (_isProcessing)
                this.CancelProcess();
            else if (_nextstep != step.save)
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33468), Language.Translate(33489));
            else
            {
                this.RaiseForceCommitEditing();
        
                this.SaveFormSettings();

                this._docsToProcess = new List<DocHeaderToConvert<T>>();
                this._worker = new BackgroundActionsWorker();

                for (int i = 0; i < _docsToGrid.Count; i++)
                {
                    if (_docsToGrid[i].IsChecked != false)
                        this._worker.AddAction<KeyValuePair<DocHeaderToConvert<T>, Tuple<bool, bool>>>(
                            this.SaveDocument,
                            new KeyValuePair<DocHeaderToConvert<T>, Tuple<bool, bool>>(_docsToGrid[i], new Tuple<bool, bool>(this._withReferenceDescription, this._withReferenceDate)),
                            Language.Translate(33490) + (i + 1));
                }

                if (_worker.ActionCount > 0)
                {
                    this.SetIsProcessing();

                    if (this.ProgressBar != null)
                        this.ProgressBar.Invoke(this._worker, null);

                    this._worker.BackgroundActionStarted += this.ActionStarted;
                    this._worker.BackgroundActionCompleted += this.ActionCompleted;
                    this._worker.WorkCompleted += this.SaveCompleted;

                    // Saving runs with `Run` rather than the cancellable variant, and no cancel
                    // handler is attached.
                    this._worker.Run();
                }
                else
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33468), Language.Translate(33491));
            }
        }

        private void SaveDocument(KeyValuePair<DocHeaderToConvert<T>, Tuple<bool, bool>> kvp)
        {
            System.Threading.Thread.Sleep(15);
            this._manager.Init();
            // Works on a `Clone(true, false, true)` of the row's document marked as new with its
            // AT code cleared.
            this._manager.CurrentDocument = kvp.Key.Doc.Clone(true, false, true);
            this._manager.CurrentDocument.IsNew = true;
            this._manager.CurrentDocument.ATDocCodeId = "";
            var docsSucess = new List<ItemTransactionDocument>();

            // Reference lines are added only when the description option is on and the items are
            // not both grouped and merged across sources.
            if (kvp.Value.Item1 && (!this._settings.GroupItems || this._selectedOutputConverter != OutputConverters.Grouped))
            {
                string reference = string.Empty;
                string detailDescription = string.Empty;
                for (int i = 0; i < this._manager.CurrentDocument.Details.Count; i++)
                {
                    // A line whose first reference names a different origin than the previous one
                    // gets a "=" description line inserted before it, and `i++` steps past the
                    // original line. Example: lines from X, X, Y become =X, X1, X2, =Y, Y1.
                    if (this._manager.CurrentDocument.Details[i].DetailReferences != null && this._manager.CurrentDocument.Details[i].DetailReferences.Count > 0 &&
                        this._manager.CurrentDocument.Details[i].DetailReferences[0].OriginDocIdentifier != null && this._manager.CurrentDocument.Details[i].DetailReferences[0].OriginDocIdentifier.ToString() != reference)
                    {
                        reference = this._manager.CurrentDocument.Details[i].DetailReferences[0].OriginDocIdentifier.ToString();
                        detailDescription = Language.Translate(33492) + reference;
                        if (kvp.Value.Item2)
                            detailDescription += string.Format(Language.Translate(39326), this._manager.CurrentDocument.Details[i].DetailReferences[0].OriginDocIdentifier.CreationDate);

                        this._manager.DetailManager.Init();
                        
                        this._manager.DetailManager.SetItemID("=");
                        this._manager.DetailManager.SetItemDescription(detailDescription);
                        this._manager.DetailManager.CurrentDetail.IsChecked = true;
                        this._manager.DetailManager.CurrentDetail.DocumentGuid = this._manager.CurrentDocument.Guid;
                        this._manager.CurrentDocument.Details.Insert(i, this._manager.DetailManager.CurrentDetail);
                        i++;
                    }
                }
            }
	        
            // Added to the results before saving, so a failed save still shows as a row with its
            // message.
            var baseDoc = new DocHeaderToConvert<T>((T)this._manager.CurrentDocument);
            baseDoc.RelatedDocuments = kvp.Key.RelatedDocuments;
	        this._docsToProcess.Add(baseDoc);
            DocHeaderToConvert<T> lastExtraDoc = null;

            try
            {
                // Direct-debit data is set only for sales whose type has a cashier flow and whose
                // payment type issues direct debit.
                if (_manager.CurrentDocument.TypeEntity.CashierFlow != (int)CashierFlow.NoAction && _manager.IsSale && _manager.CurrentDocument.PaymentType != null && _manager.CurrentDocument.PaymentType.IssueDirectDebit)
                    _manager.SetEntityDirectDebit();
	            this._manager.Calculate();

	            // The validation result is not checked here; `Save` decides success.
	            this._manager.Validate(false, true, true, false, true, true, true, true);

	            lastExtraDoc = null;

	            try
	            {
		            // The main document and its related documents are saved in one transaction,
		            // committed only after all of them have been attempted.
		            this._context.StartTransaction();
		            if (this._manager.Save(true, true))
		            {
				        // On success the tag becomes the real identifier, and every transform
				        // reference gets the saved document's final identifier.
				        baseDoc.IsChecked = baseDoc.ShowTagLink = true;
				        baseDoc.Validate = this._saveOk;
				        baseDoc.Doc.Tag = baseDoc.Doc.DocumentIdentifier.ToString();

				        docsSucess.Add(_manager.CurrentDocument);

                        foreach (var reference in baseDoc.Doc.DocumentReferences)
                        {
                            reference.DestinationDocIdentifier = baseDoc.Doc.GetIdentifier();
                        }

                        // Related documents are saved after the main one, with their first
                        // reference and first line pointing at the saved main document; they take
                        // a clone of its payment mode.
                        if (baseDoc.RelatedDocuments != null && baseDoc.RelatedDocuments.Count > 0)
                        {
                            foreach (var extraDoc in baseDoc.RelatedDocuments)
                            {
                                this._docsToProcess.Add(extraDoc);
                                extraDoc.IsChecked = extraDoc.ShowTagLink = true;
                                lastExtraDoc = extraDoc;
                                this._manager.Init();
                                this._manager.CurrentDocument = extraDoc.Doc;
                                this._manager.CurrentDocument.IsNew = true;

                                this._manager.CurrentDocument.DocumentReferences[0].OriginDocIdentifier = baseDoc.Doc.GetIdentifier();
                                this._manager.CurrentDocument.Details[0].DetailReferences[0].OriginDocIdentifier = baseDoc.Doc.GetIdentifier();

                                this._manager.CurrentDocument.Details[0].IsChecked = true;

                                this._manager.SetPaymentMode(baseDoc.Doc.PaymentMode.Clone());

                                // For an initial-balance item, a credit note ("NC") describes both
                                // documents. `firstDoc` is the earliest row of the same insurance
                                // group whose first line is also initial balance, which is the
                                // extra invoice added just before the credit note.
                                if (this._manager.CurrentDocument.Details[0].Item.ItemType == ItemTypes.InitialBalance)
                                {
                                    if (this._manager.CurrentDocument.InvoiceType == "NC")
                                    {
                                        var firstDoc = this._docsToProcess.FirstOrDefault(x => x.InsuranceGroupGuid == extraDoc.InsuranceGroupGuid
                                                                                                && x.Doc.Details[0].Item.ItemType == ItemTypes.InitialBalance);

                                        string messageDetail = Language.Translate(41932, new string[] { baseDoc.Doc.TypeEntity.Description, baseDoc.Doc.DocumentIdentifier, baseDoc.Doc.CreateDate.ToString("dd-MM-yyyy"),
                                                                                                         firstDoc.Doc.EntityName, firstDoc.Doc.TypeEntity.Description, firstDoc.Doc.DocumentIdentifier, firstDoc.Doc.CreateDate.ToString("dd-MM-yyyy") });
                                        // When the text with the entity name exceeds 200
                                        // characters, a second text is used that has the entity
                                        // VAT in place of the name.
                                        if (messageDetail.Length > 200)
                                        {
                                            messageDetail = Language.Translate(41933, new string[] { baseDoc.Doc.TypeEntity.Description, baseDoc.Doc.DocumentIdentifier, baseDoc.Doc.CreateDate.ToString("dd-MM-yyyy"),
                                                                                                         firstDoc.Doc.Entity.Vat, firstDoc.Doc.TypeEntity.Description, firstDoc.Doc.DocumentIdentifier, firstDoc.Doc.CreateDate.ToString("dd-MM-yyyy") });
                                        }

                                        this._manager.CurrentDocument.Details[0].Description = messageDetail;
                                        // Copies the key, sets the main document's final number
                                        // and assigns the copy back, so the change holds whether
                                        // the key is a struct or a class.
                                        var reference = this._manager.CurrentDocument.ExternalDocumentPrimaryKey;
                                        reference.Number = baseDoc.Doc.Number;
                                        this._manager.CurrentDocument.ExternalDocumentPrimaryKey = reference;
                                    }
                                    else
                                    {
                                        this._manager.CurrentDocument.Details[0].Description = Language.Translate(41934, new string[] { baseDoc.Doc.EntityName, baseDoc.Doc.TypeEntity.Description, baseDoc.Doc.DocumentIdentifier,
                                                                                                                                        baseDoc.Doc.CreateDate.ToString("dd-MM-yyyy") });
                                    }
                                }

                                this._manager.Calculate();
                                this._manager.Validate();

                                // A related document that fails to save is only marked on its row.
                                // No exception is raised, so the transaction still commits the
                                // other documents.
                                if (this._manager.Save(true, true))
                                {
                                    extraDoc.Validate = this._saveOk;
                                    extraDoc.Doc.Tag = extraDoc.Doc.DocumentIdentifier.ToString();

                                    docsSucess.Add(_manager.CurrentDocument);
                            }
                            else
                            {
                                    extraDoc.Validate = Language.Translate(33493);
                                    extraDoc.IsChecked = extraDoc.ShowTagLink = false;
                            }
                                // Cleared after each related save, so the rollback handler only
                                // blames the related document that was being saved when the
                                // exception occurred.
                                lastExtraDoc = null;
                            }
                        }
                    }
                        else
                    {
                        // A main document that fails to save is only marked as failed; the commit
                        // below still runs.
                        baseDoc.IsChecked = baseDoc.ShowTagLink = false;
                        baseDoc.Validate = Language.Translate(33493);
                    }

		            this._context.CommitTransaction();
			        // Extension notifications run after the commit; their exceptions are discarded
			        // so they cannot undo a committed save.
			        try
			        {
				        foreach (var savedDoc in docsSucess)
					        DocumentExtensionManager.DocumentSaved(savedDoc);
			        }
			        catch
			        {
			        }
		            // For each saved document, the AT code request, electronic invoice upload and
		            // copy-count update, and the `ZENSALIAManager` send are each guarded on their
		            // own, so one failure does not stop the others.
		            for (int i = 0; i < docsSucess.Count; i++)
		            {
			            try
			            {
				            _tManager.ObtainWebserviceATCodeID(docsSucess[i], true);
			            }
			            catch
			            {
			            }
                        try
                        {
                            // An electronic invoice is uploaded only when a matching layout is
                            // found; the copy count is then updated.
                            if (EInvoicingUtils.ProcessAsElectronicInvoice(docsSucess[i]))
                            {
                                var utils = new EInvoicingUtils();
                                if (utils.FindAndLoadPrintLayout(this.GetEInvoicePrintingLayouts(), docsSucess[i].TypeEntity, out Layout cLayout))
                                {
                                    utils.UploadElectronicInvoice(docsSucess[i], cLayout);
                                    _manager.UpdateNumberCopies(docsSucess[i]);
                                }
                            }
                        }
                        catch (Exception exc)
                        {
                            Log.Write(exc.Message);
                        }
                        docsSucess[i].IsNew = false;
                        try
                        {
                            _zensaLiaManager?.SendDocument(docsSucess[i]);
                        }
                        catch (Exception exc)
                        {
                            Log.Write(exc.Message);
                        }
                    }
	            }
	            catch (Exception ex)
	            {
		            // Any exception inside the transaction undoes all saves for this source.
		            this._context.RollbackTransaction();

		            // With related documents, every row of the same insurance group goes back to a
		            // placeholder tag and the group failure text. The related document being saved
		            // gets the exception text.
		            if (baseDoc.RelatedDocuments != null && baseDoc.RelatedDocuments.Count > 0)
		            {
                        foreach (var d in _docsToProcess)
		                {
			                if (d.InsuranceGroupGuid == baseDoc.InsuranceGroupGuid)
			                {
			                	d.IsChecked = d.ShowTagLink = false;
				                d.Doc.Tag = $"{d.Doc.TypeEntity.KeyId} {d.Doc.Series}/????";
				                d.Validate = Language.Translate(41935);
                            }
                        }

                        if (lastExtraDoc != null)
                        {
                            lastExtraDoc.Validate = ex.Message;
                        }

                        baseDoc.Validate = Language.Translate(41935);
		            }
		            else
		            {
			            baseDoc.Validate = ex.Message;
		            }

		            // In both cases the main row ends unchecked, without a tag link, and with a
		            // placeholder tag.
		            baseDoc.IsChecked = baseDoc.ShowTagLink = false;
		            baseDoc.Doc.Tag = $"{baseDoc.Doc.TypeEntity.KeyId} {baseDoc.Doc.Series}/????";
	            }
            }
	        catch(Exception ex)
	        {
		        // Catches failures from the preparation before the transaction, such as
		        // direct-debit, calculation or validation errors.
		        baseDoc.IsChecked = baseDoc.ShowTagLink = false;
		        baseDoc.Validate = ex.Message;
            }
        }

        /// <summary>
        /// Loads the sales document layouts on first use and reuses them for every later electronic
        /// invoice.
        /// </summary>
        private List<Layout> GetEInvoicePrintingLayouts()
        {
            if (this._layouts == null)
            {
                LayoutProvider provider = new LayoutProvider();
                this._layouts = provider.GetLayoutsForPath(typeof(SalesDocument).GetLayoutPath(), false, true, true, true, true);
            }
            return this._layouts;
        }

        /// <summary>
        /// Moves to the print step and shows the saved results, where related documents appear as
        /// extra rows.
        /// </summary>
        private void SaveCompleted(object sender, EventArgs e)
        {
            ChangeNextStep(step.print);
            
            if (this.ProgressBar != null)
                this.ProgressBar.Invoke("WorkCompleted", null);

            DocsToGrid = new ObservableCollection<DocHeaderToConvert<T>>(_docsToProcess);
        }

        /// <summary>
        /// A running step must be cancelled first. Otherwise it clears the grid without resetting
        /// the search or form values.
        /// </summary>
        protected override void ResetBtn(CommandParameter param)
        {
            if(this._isProcessing)
                if (!CancelProcess())
                    return;
                
            this.ResetData(false, false);
        }

        /// <summary>
        /// Needs the print step. It collects the rows that are not unchecked and picks the layouts,
        /// either from the terminal's print configuration or from a dialog.
        /// </summary>
        protected override void PrintDocuments(CommandParameter obj)
        {
            if (_isProcessing)
                this.CancelProcess();
            else if (_nextstep != step.print)
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33468), Language.Translate(33494));
            else
            {
            
                this.RaiseForceCommitEditing();
                
                this._printSettings = null;
                this._docsToProcess = new List<DocHeaderToConvert<T>>();
                
                // Becomes true when any selected document's series bills through the fiscal print
                // form and the document is a fiscal sale document.
                bool hasFiscalPrint = false;
                for (int i = 0; i < _docsToGrid.Count; i++)
                {
                    if (_docsToGrid[i].IsChecked != false)
                    {
                        _docsToProcess.Add(this._docsToGrid[i]);

                        if (this._docsToGrid[i].Doc.SeriesEntity.SourceBilling == FiscalPrinter.FiscalPrintForm && this._docsToGrid[i].Doc.IsFiscalSaleDocument(true))
                            hasFiscalPrint = true;
                    }
                }

                if (_docsToProcess.Count > 0)
                {
                    PrintLayoutOptsRequestEventArgs args = null;
                    // Terminal print configurations are chosen using the first selected document's
                    // type only.
                    var printLayouts = IniFile.TerminalConfiguration.ListDocPrintConfig.ListPrintConfig.FindAll(x => x.DocId == _docsToProcess[0].Doc.TypeEntity.Id);

                    List<PrintLayoutOptFlag> flags = null;
                    // Adds option 1 (default false) and option 2 (default true) when the
                    // electronic-invoice module or fiscal printing applies. `PrintDocument` reads
                    // them by `OptionId`.
                    if (hasFiscalPrint || SolroMex.IsModuleActive(LicenseModules.ElectronicInvoiceWithCIUSPT))
                    {
                        flags = new();

                        if (SolroMex.IsModuleActive(LicenseModules.ElectronicInvoiceWithCIUSPT))
                            flags.Add(new PrintLayoutOptFlag
                            {
                                Description = "Incluir ficheiro CIUS-PT em caso de envio por email",
                                Value = false,
                                OptionId = 1
                            });    

                        if (hasFiscalPrint)
                            flags.Add(new PrintLayoutOptFlag
                            {
                                Description = "Não incluir pdf no caso de envio de fatura eletrónica",
                                Value = true,
                                OptionId = 2
                            });    

                    }

                    // Without terminal configurations, the layout dialog is opened for the first
                    // document.
                    if (printLayouts.Count == 0)
                    {
                        args = MainWindowViewModel.OnPrintLayoutOptsRequest(this.ModelType, this._docsToProcess[0].Doc, this, 0,
                                                    new PrintLayoutControls() { ShowJobHeader = false, EnableAddButton = false, EnableCloseItemButton = false, HideAddButton = true, HideCloseItemButton = true, IsFiscalPrintForm = hasFiscalPrint, AdicionalFlags = flags });
                    }
                    else
                    {
                        LayoutPresenter lp = new LayoutPresenter();
                        var printLayoutOpts = new List<PrintLayoutOpt>();
                        var printConfigFilter = new List<DocPrintConfig>();

                        // Configurations that ask for confirmation are used only when the user
                        // answers Yes. Those that show the screen go to the dialog, and the rest
                        // become layout options directly.
                        foreach (var cPrintConfig in printLayouts)
                        {
                            var valueConfirmation = true;
                            if (cPrintConfig.AsksConfirmation)
                            {
                                valueConfirmation = MessageDispatcher.Show(string.Format(this._print_message_layout, cPrintConfig.LayoutName), this._print_message_caption, MessageButton.YesNo, MessageImage.Information) == MessageResult.Yes;
                            }
                            if (valueConfirmation)
                            {
                                if (cPrintConfig.ShowScreen)
                                {
                                    printConfigFilter.Add(cPrintConfig);
                                }
                                else
                                {
                                    printLayoutOpts.Add(new PrintLayoutOpt(cPrintConfig, lp.GetLayout(cPrintConfig.LayoutId), lp.GetLayout(cPrintConfig.LayoutHTMLId)));
                                }
                            }
                        }

                        if (printConfigFilter.Count > 0)
                        {
                            args = MainWindowViewModel.OnPrintLayoutOptsRequest(this.ModelType, this, printConfigFilter, new PrintLayoutControls() { ShowJobHeader = false, EnableAddButton = false, EnableCloseItemButton = false, HideAddButton = true, HideCloseItemButton = true, AdicionalFlags = flags });
                        }

                        // Options built directly are added to the dialog's result. Without a
                        // dialog, a handled result holding only those options is created.
                        if (args != null)
                        {
                            args.PrintLayoutOpts.AddRange(printLayoutOpts);
                        }
                        else
                        {
                            args = new PrintLayoutOptsRequestEventArgs(String.Empty) { PrintLayoutOpts = printLayoutOpts, Handled = true };
                        }


                    }


                    // Stops printing when the email check fails; otherwise it returns the contact
                    // flags used by `PrintDocument`.
                    if (args != null && args.Handled)
                    {
                        if (RalnoRa.GC.Core.Utils.Extensions.VerifyEmailFieldsToSendAndEntitiesEmailFieldsFilled(args.PrintLayoutOpts, _docsToProcess.Select(x => x.Doc.Entity), out _contacts) == false)
                        {
                            return;
                        }
                        this._exportPath = String.Empty;

                        // When any option prints to PDF, a folder is requested. OK with an empty
                        // path aborts, while other answers continue with an empty export path.
                        if (args.PrintLayoutOpts.FirstOrDefault(x => x.PrintToPdf.Equals(true)) != null)
                        {
                            FolderBrowserEventArgs fargs = new FolderBrowserEventArgs() { ShowNewFolderButton = true, Description = Language.Translate(33495) };
                            FolderBrowserDialogResult fbResult = MainWindowViewModel.ShowFolderBrowserDialog(this, fargs);
                            if (fbResult.DialogResult == DialogResult.OK)
                            {
                                if (string.IsNullOrEmpty(fbResult.SelectedPath))
                                    return;

                                this._exportPath = fbResult.SelectedPath;
                            }
                        }

                        this._printSettings = args.PrintLayoutOpts;

                        // One print action per selected document. `PrintCompleted` leaves the step
                        // at print, so printing can be repeated.
                        this._worker = new BackgroundActionsWorker();
                        for (int i = 0; i < _docsToProcess.Count; i++)
                        {
                            this._worker.AddAction<T>(this.PrintDocument, _docsToProcess[i].Doc, Language.Translate(33496) + (i + 1));
                        }
                        if (_worker.ActionCount > 0)
                        {
                            this.SetIsProcessing();
                            
                            if (this.ProgressBar != null)
                                this.ProgressBar.Invoke(_worker, null);

                            this._worker.BackgroundActionStarted += this.ActionStarted;
                            this._worker.BackgroundActionCompleted += this.ActionCompleted;
                            this._worker.WorkCompleted += this.PrintCompleted;

                            this._worker.Run();
                        }
                    }
                }
                else
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33468), Language.Translate(33497));
            }
        }

        /// <summary>
        /// Runs every chosen layout option for one document: printer output, then email or PDF
        /// export with recipients from the entity.
        /// </summary>
        private void PrintDocument(T doc)
        {
            foreach (var option in this._printSettings)
            {
                var settings = option.ToSettings(false, true, true);

                bool sendPdfOnEInvoice = false;
                bool useFiscalnvoice = false;

                // Option 1 sets `sendPdfOnEInvoice` and option 2 sets `useFiscalnvoice`. Fiscal
                // use is then kept only when this document's series and type qualify.
                if(option.AdicionalFlags != null)
                {
                    foreach (var cFlag in option.AdicionalFlags)
                    {
                        if (cFlag.OptionId == 1)
                        {
                            sendPdfOnEInvoice = cFlag.Value;
                        }
                        else if (cFlag.OptionId == 2)
                        {
                            useFiscalnvoice = cFlag.Value;
                        }
                    }

                    if (useFiscalnvoice)
                    {
                        useFiscalnvoice = doc.SeriesEntity.SourceBilling == FiscalPrinter.FiscalPrintForm && doc.TypeEntity.IsFiscalSaleDocument(true);
                    }
                }


                // Layouts without content are filled by the provider before use.
                Layout layout = option.Layout;
                if (layout.Content == null)
                {
                    LayoutProvider lp = new LayoutProvider();
                    lp.FillContent(ref layout);
                }

                // Printer output uses preview mode. Print errors are logged and do not stop the
                // export below.
                if (option.PrintToPrinter)
                {
                    settings.PrintMode = PrintingMode.Preview;

                    try
                    {
                        PrintEngine.Print(doc, layout, settings);

                    }
                    catch(Exception exc)
                    {
                        Log.Write(exc.Message);
                    }
                }

                // Recipients come from the global entity matching the account key, and only the
                // addresses allowed by `_contacts` and not empty are used. With no matching
                // entity, the list stays empty.
                if (option.SendToMail || option.PrintToPdf)
                {
                    Entity entity = GlobalVars.GlobalListEntity.FirstOrDefault(x => x.KeyId == doc.Account.KeyId);

                    List<string> emails = new List<string>();
                    if (entity != null)
                    {
                        if (_contacts.HasFlag(SendEmailContacts.Account) && !string.IsNullOrEmpty(entity.ContactEmail))
                        {
                            emails.Add(entity.ContactEmail);
                        }

                        if (_contacts.HasFlag(SendEmailContacts.Email1) && !string.IsNullOrEmpty(entity.Email1))
                        {
                            emails.Add(entity.Email1);
                        }

                        if (_contacts.HasFlag(SendEmailContacts.Email2) && !string.IsNullOrEmpty(entity.Email2))
                        {
                            emails.Add(entity.Email2);
                        }
                    }

                    doc.EmailOrExportDocument(option, this, this._exportPath, emails, null, true, sendPdfOnEInvoice, useFiscalnvoice);
                }
            }
        }

        private void PrintCompleted(object sender, EventArgs e)
        {
            if (this.ProgressBar != null)
                this.ProgressBar.Invoke("WorkCompleted", null);

            ChangeNextStep(step.print);
        }

        /// <summary>
        /// Filtering is offered only when the grid exists, has rows and filters are defined.
        /// </summary>
        protected override bool CanApplyFilter(CommandParameter param)
        {
            if (this._docsToGrid != null)
            {
                return (this._docsToGrid.Count > 0 && this.Filters.Count > 0);
            }
            return false;
        }

        protected override void FilterSelected(CommandParameter param)
        {
            if (param != null)
                this.GridFilter = param.Action;
        }

        private void CloseView(CommandParameter param)
        {
            RaiseViewClosureRequest();
        }


        /// <summary>
        /// On a form reset, reapplies the saved time-item filter before clearing the grid. Because
        /// the grid is null at that point, the filter does not touch any lines.
        /// </summary>
        protected override void ResetData(bool resetSearch = false, bool resetForm = false)
        {
            base.ResetData(resetSearch, resetForm);

            if (resetForm)
            {
                ItemTimeTypeChecked = this._settings.ItemTimeTypeChecked;
            }

            this.DocsToGrid = null;
        }

        /// <summary>
        /// Asks the user; on Yes it cancels the current worker, reapplies the current step and
        /// returns true so callers can continue.
        /// </summary>
        private bool CancelProcess()
        {
            if (MessageDispatcher.Show(Language.Translate(33498), Language.Translate(33468), MessageButton.YesNo, MessageImage.Information) == MessageResult.Yes)
            {
                this._worker.CancelWorker();
                ChangeNextStep(this._nextstep);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds a one-line document for the insurance deductible amount with tax-included prices.
        /// The credit-note variant uses the credit-note type, the re-addressed entity, an emission
        /// reason and an external key pointing at the main document. The invoice variant bills the
        /// source document's entity.
        /// </summary>
        DocHeaderToConvert<T> GenerateInsuranceDeductibleInvoice(DocHeaderToConvert<T> baseDocument, DocHeaderToConvert<T> originalDocument, bool IsCreditNote)
        {
            var insuranceInvoice = new DocHeaderToConvert<T>(new T());
            insuranceInvoice.InsuranceGroupGuid = baseDocument.InsuranceGroupGuid;
            insuranceInvoice.Doc.Guid = Guid.NewGuid();
            insuranceInvoice.Doc.Series = this._selectedSerie.Id;
            insuranceInvoice.Doc.SeriesEntity = this._selectedSerie;
            insuranceInvoice.Doc.Currency = baseDocument.Doc.Currency;
            insuranceInvoice.Doc.Entity = new Entity();
            if (IsCreditNote)
            {
                insuranceInvoice.Doc.Type = this._selectedCreditNoteDocType.Id;
                insuranceInvoice.Doc.TypeEntity = this._selectedCreditNoteDocType;
            }
            else
            {
                insuranceInvoice.Doc.Type = this._selectedDocType.Id;
                insuranceInvoice.Doc.TypeEntity = this._selectedDocType;
            }
            this._manager.Init();
            this._manager.CurrentDocument = insuranceInvoice.Doc;

            // Payment is chosen before the entity is set and again after the header is filled, so
            // the second pass can use the entity's default payment type.
            this.SetPaymentFromInvoiceType(this._manager, originalDocument.Doc.PaymentMode, originalDocument.Doc.PaymentType);

            if (IsCreditNote)
            {
                this._manager.SetEntity(baseDocument.Doc.Entity);

                insuranceInvoice.Doc.EmissionReason = Language.Translate(41936);
                CommonStructures.ExternalDocumentPrimaryKey primaryKey = new CommonStructures.ExternalDocumentPrimaryKey
                {
                    Series = baseDocument.Doc.Series.ToString(),
                    KeyId = baseDocument.Doc.TypeEntity.KeyId,
                    InvoiceType = baseDocument.Doc.TypeEntity.InvoiceType,
                    Number = baseDocument.Doc.Number
                };
                insuranceInvoice.Doc.ExternalDocumentPrimaryKey = primaryKey;
                insuranceInvoice.Doc.Observation = Language.Translate(33883);
            }
            else
            {
                this._manager.SetEntity(originalDocument.Doc.Entity);
            }

            insuranceInvoice.Doc.SalesManId = baseDocument.Doc.SalesManId;
            insuranceInvoice.Doc.SalesMan = baseDocument.Doc.SalesMan;
            insuranceInvoice.Doc.CreateDate = this._dateEmission;
            insuranceInvoice.Doc.LoadPlaceDate = this._dateLoad;
            insuranceInvoice.Doc.Tag = $"{insuranceInvoice.Doc.TypeEntity.KeyId} {insuranceInvoice.Doc.Series}/?????";
            insuranceInvoice.Doc.Details = new ObservableCollection<SalesDocumentDetail>();
            insuranceInvoice.IsChecked = true;
            insuranceInvoice.Doc.NumbersCopies = 0;
            insuranceInvoice.Doc.PaymentDetails = new List<InvoicePaymentDetailsBE>();
            this.SetPaymentFromInvoiceType(this._manager, originalDocument.Doc.PaymentMode, originalDocument.Doc.PaymentType);

            this._manager.CurrentDocument.HasTaxIncludedPrices = true;
            _manager.DetailManager.Init();

            // The single line is the deductible item priced at the deductible amount.
            _manager.DetailManager.SetItem(baseDocument.Doc.ExtraInfo.InsuranceDedutibleItem);
            this._manager.DetailManager.SetPrice(baseDocument.Doc.ExtraInfo.InsuranceDeductibleAmount);

            // The line's origin warehouse is the chosen origin, or the source document's origin
            // warehouse when none is chosen.
            if (this._selectedWarehouseOrigin != null && this._selectedWarehouseOrigin.Id != 0)
            {
                this._manager.DetailManager.SetOriginWarehouseId(this._selectedWarehouseOrigin.Id);
            }
            else
            {
                var oWarehouse = originalDocument.Doc.OriginWarehouse;

                if (oWarehouse != null)
                {
                    this._manager.DetailManager.SetOriginWarehouseId(oWarehouse.Id);
                }
            }

            // The `EmissionReason` reference ties this document to the main one. `SaveDocument`
            // later fills its origin identifier with the saved main document's identifier.
            var reference = new DocumentReferenceBE
            {
                OriginDocumentGuid = baseDocument.Doc.Guid,
                RelationType = DocumentRelationType.EmissionReason,
                Quantity = 1,
                DestinationDocumentGuid = insuranceInvoice.Doc.Guid,
                DestinationBodyGuid = this._manager.DetailManager.CurrentDetail.Guid
            };

            // Copies header custom values except keys ending in ".Id" (case-insensitive) when
            // header extra tables are converted.
            if (this._convertHeaderExtraTable)
            {
                foreach (var item in ((Dictionary<string, object>)originalDocument.Doc.CustomValues))
                {
                    if (!item.Key.EndsWith(".Id", StringComparison.InvariantCultureIgnoreCase))
                    {
                        insuranceInvoice.Doc["" + item.Key] = item.Value;
                    }
                }
            }

            // A related extra-field reference is cloned and pointed at the new document guid
            // instead of being shared with the source.
            if (this._convertHeaderRelatedExtraTable && ((Dictionary<string, object>)originalDocument.Doc.CustomValues).ContainsKey("DocumentExtraFieldReference")
                && ((Dictionary<string, object>)originalDocument.Doc.CustomValues)["DocumentExtraFieldReference"] is DocumentExtraFieldReference)
            {
                var ext = (DocumentExtraFieldReference)((Dictionary<string, object>)originalDocument.Doc.CustomValues)["DocumentExtraFieldReference"];
                ext = ext.Clone();
                ext.DocGuid = insuranceInvoice.Doc.Guid.ToString();
                insuranceInvoice.Doc["DocumentExtraFieldReference"] = ext;
            }

            this._manager.CurrentDocument.DocumentReferences = new List<DocumentReferenceBE> { reference };
            this._manager.DetailManager.CurrentDetail.DetailReferences.Add(reference);
            // Commits the line into the document before calculation, so the totals include the
            // deductible line.
            this._manager.DetailManager.Commit(true, true, true);
            this._manager.Calculate();
            this._manager.Validate();
            return insuranceInvoice;
        }

        /// <summary>
        /// Terminal document defaults take priority. Otherwise "FR"/"FRF" get an immediate payment
        /// mode and a type outside the checking account, and other types get a checking-account
        /// payment type. Each choice falls back to the first entry of the global list.
        /// </summary>
        private void SetPaymentFromInvoiceType(SalesDocumentManager manager, PaymentModeBE pMode, PaymentTypeBE pType)
        {
            if (this.SetDocDefaultsConfig(manager, pMode))
                return;
     
     
			switch (manager.CurrentDocument.InvoiceType)
			{
				case "FR":
				case "FRF":
					// Example: a source mode with 30 increment days becomes the first global mode
					// with 0 days, and a 0-day source mode is kept by id.
					var pModeFR = pMode.IncrementDays == 0 ? GlobalVars.GlobalListPaymentMode.FirstOrDefault(x => x.Id == pMode.Id) : GlobalVars.GlobalListPaymentMode.FirstOrDefault(x => x.IncrementDays == 0);
					// A source type that goes to the checking account is replaced by the first
					// non-checking type with the "NU" mechanism.
					var pTypeFR = !pType.SendToCheckingAccount ? GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.Id == pType.Id) : GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.PaymentMechanism == PaymentMechanism.NU.ToString() && !x.SendToCheckingAccount);
					manager.SetPaymentMode(pModeFR ?? GlobalVars.GlobalListPaymentMode.FirstOrDefault());
					manager.SetPaymentType(pTypeFR ?? GlobalVars.GlobalListPaymentType.FirstOrDefault());
					break;
				default:
					var nPMode = GlobalVars.GlobalListPaymentMode.FirstOrDefault(x => x.Id == pMode.Id);
					// Candidate types are active checking-account types that issue no bank
					// receipt. The source type is looked up among them first, then the entity's
					// default type.
					var paymentTypes = GlobalVars.GlobalListPaymentType.Where(x => x.Inactive == false && x.SendToCheckingAccount == true && !x.IssueBankReceipt()).ToList();

                    PaymentTypeBE nPType = pType;
                    if (nPType != null)
                        nPType = paymentTypes.FirstOrDefault(x => x.Id == pType.Id);

                    if (nPType == null && manager.CurrentDocument.Entity != null && manager.CurrentDocument.Entity.DefaultPaymentType != 0)
                    {
                        nPType = paymentTypes.FirstOrDefault(y => y.Id == manager.CurrentDocument.Entity.DefaultPaymentType);
                    }

                    // The last resort is the first candidate type, and the global list is used if
                    // there are no candidates.
                    if (nPType == null || !nPType.SendToCheckingAccount)
						nPType = paymentTypes.FirstOrDefault(x => x.SendToCheckingAccount);
					
					manager.SetPaymentMode(nPMode ?? GlobalVars.GlobalListPaymentMode.FirstOrDefault());
					manager.SetPaymentType(nPType ?? GlobalVars.GlobalListPaymentType.FirstOrDefault());
					break;
            }
        }

        /// <summary>
        /// Returns true only when the terminal configures an existing payment type for this
        /// document type. That type is forced, the payment mode is kept by id, and the default
        /// business account is set.
        /// </summary>
        bool SetDocDefaultsConfig(SalesDocumentManager manager, PaymentModeBE pMode)
        {
            DocDefaultsConfig docDefaultsConfig = IniFile.TerminalConfiguration.GetDocDefaultsConfig(manager.CurrentDocument.Type);
            if (docDefaultsConfig == null || docDefaultsConfig.PaymentTypeId <= 0)
                return false;

            PaymentTypeBE cPType = GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.Id == docDefaultsConfig.PaymentTypeId);
            if (cPType == null)
                return false;

            var nPMode = GlobalVars.GlobalListPaymentMode.FirstOrDefault(x => x.Id == pMode.Id);

            manager.SetPaymentMode(nPMode ?? GlobalVars.GlobalListPaymentMode.FirstOrDefault());
            manager.SetForcePaymentType(cPType);
            this.SetDefaultAccountInPaymentDetails(manager);

            return true;
        }

        /// <summary>
        /// Only the first payment detail gets the default business account, or 0 when none is
        /// found; a document without payment details is left unchanged.
        /// </summary>
        void SetDefaultAccountInPaymentDetails(SalesDocumentManager manager)
        {
            var paymentDetails = manager.CurrentDocument.PaymentDetails;
            if (paymentDetails == null || paymentDetails.Count <= 0)
            {
                return;
            }

            DefaultBusinessAccountGetter businessAccountGetter = new DefaultBusinessAccountGetter(new BusinessAccountProvider(_context));
            DefaultBusinessAccountConfig defaultBusinessAccountConfig = new DefaultBusinessAccountConfig(GlobalVars.IsOffline)
            {
                User = SystemSettings.CurrentUser,
                Terminal = IniFile.TerminalConfiguration,
                DocumentsType = manager.CurrentDocument.TypeEntity
            };

            var businessAccount = businessAccountGetter.GetDefaultBusinessAccount(defaultBusinessAccountConfig);

            manager.CurrentDocument.PaymentDetails[0].BusinessAccountId = businessAccount?.Id ?? 0;
        }

        private void ClearB2BExtraInfo(DocHeaderToConvert<T> documentToConvert)
        {
            documentToConvert.Doc.ExtraInfo.B2BSent = false;
        }

        /// <summary>
        /// Returns the source quantity for a grid line, matched by the row and line positions
        /// shared with `_docsOriginals`. Any mismatch or exception gives -1.
        /// </summary>
        public override decimal GetQuantity(int masterIndex, DocHeaderToConvert header, int detailIndex, SalesDocumentDetail detail)
        {
            try
            {
                if (header is DocHeaderToConvert<T> && masterIndex < this._docsToGrid.Count && header == this._docsToGrid[masterIndex]
                    && detailIndex < this._docsToGrid[masterIndex].Doc.Details.Count && detail == this._docsToGrid[masterIndex].Doc.Details[detailIndex])
                {
                    return this._docsOriginals[masterIndex].Doc.Details[detailIndex].Quantity;
                }
            }
            catch { return -1; }
            return -1;
        }

        /// <summary>
        /// Quantity is locked on non-new lines that carry serial numbers or batches; every other
        /// field and case stays editable.
        /// </summary>
        public override bool CanEditField(string FieldName, SalesDocumentDetail salesDocumentDetail)
        {
            bool canEdit = true;
            if (FieldName == "Quantity" && salesDocumentDetail != null)
            {
                if (salesDocumentDetail.State != DetailStateType.New)
                {
                    if ((salesDocumentDetail.ListItemSerialNumber != null && salesDocumentDetail.ListItemSerialNumber.Count > 0)
                        || (salesDocumentDetail.Batches != null && salesDocumentDetail.Batches.Count > 0))
                        canEdit = false;
                }
            }
            return canEdit;
        }

        /// <summary>
        /// Time-item lines can always be toggled. Other lines can be toggled only when their
        /// document row is found and is not part of an insurance group.
        /// </summary>
        public override bool CanCheckUncheckLine(SalesDocumentDetail salesDocumentDetail)
        {
            bool canChanged = false;

            if (salesDocumentDetail.Item.ItemType == ItemTypes.ItemTime)
            {
                canChanged = true;
            }
            else
            {
                DocHeaderToConvert<T> docH = _docsToGrid.FirstOrDefault(x => x.Doc.Guid == salesDocumentDetail.DocumentGuid);
                if (docH != null)
                {
                    if (docH.InsuranceGroupGuid != Guid.Empty)
                    {
                        canChanged = false;
                    }
                    else
                    {
                        canChanged = true;
                    }
                }
            }
            return canChanged;
        }
    }
}
