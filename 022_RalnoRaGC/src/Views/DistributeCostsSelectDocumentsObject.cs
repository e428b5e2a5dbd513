/*
 * Holds the state behind the document selection slide: the search filters (invoice types, series,
 * entity range and issue dates), the grid columns, and the documents picked for cost distribution.
 * The constructor sets defaults: all six invoice types, every online series that is active or
 * allowed by the user's inactive-series preference, entities "0" to "999999", and the last month.
 * AddDocumentsToDistribute turns the filters into selection criteria and fetches matching headers.
 * It drops the origin document, verifies each remaining header and appends the accepted ones to
 * SelectedDocuments, with AddedDocuments preventing duplicates. The slide created by CreateNew
 * shares this instance, returns SelectedDocuments as its result and calls IsValid before moving
 * on.
 */
namespace RalnoRa.GC.Views {
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using RalnoRa.Business;
    using RalnoRa.Data;
    using RalnoRa.Data.Providers;
    using RalnoRa.Entities;
    using RalnoRa.Framework;
    using RalnoRa.GC.Core.Presenter;
    using RalnoRa.GC.Core.Utils;
    using RalnoRa.GC.Views.Wizard;
    using RalnoRa.Utils;
    using static RalnoRa.Utils.ColumnCustomSort;
    using static RalnoRa.Utils.Localization;

    public class DistributeCostsSelectDocumentsObject : IWizardObject, INotifyPropertyChanged {
        /// <summary>
        /// Used only to verify each candidate document before it is accepted for distribution.
        /// </summary>
        private SalesDocumentProvider _salesDocProvider = new SalesDocumentProvider();

        private EntityPresenter _entityPresenter;
        private string _keyId;
        private ObservableCollection<Column> _columns;
        /// <summary>
        /// Bound to the grid and returned as the slide result. Entries are appended in
        /// AddDocumentsToDistribute and removed by the slide's delete button.
        /// </summary>
        private ObservableCollection<DocumentHeaderBE> _selectedDocuments = new ObservableCollection<DocumentHeaderBE>();
        private DocumentHeaderBE _selectedDocument;
        /// <summary>
        /// Guids of the documents in _selectedDocuments. Both must change together, or a repeated
        /// search could add a document twice or refuse to add one that was removed.
        /// </summary>
        private HashSet<Guid> _addedDocuments = new HashSet<Guid>();

        /// <summary>
        /// Each entry has the form "code - translated description"; only the code before the first
        /// '-' is sent to the search.
        /// </summary>
        private List<string> _invoiceTypesAllowed;
        private List<XConfigDocumentsSeriesBE> _originSeries;

        private List<object> _selectedSeries;
        private List<object> _selectedInvoiceTypes;
        /// <summary>
        /// Derived lists rebuilt by the SelectedSeries and SelectedInvoiceTypes setters; these are
        /// what AddDocumentsToDistribute actually searches with.
        /// </summary>
        private List<int> _seriesToSearch;
        private List<string> _invoiceTypesToSearch;

        /// <summary>
        /// The pair "0" and "999999" means no entity filter: when both keep those exact strings, no
        /// entity bounds are put on the criteria.
        /// </summary>
        private string _entityInitial;
        private string _entityFinal;

        private DateTime _dateEmInitial;
        private DateTime _dateEmFinal;

        public DistributeCostsSelectDocumentsObject(WizardBarItem barItem) {
            _keyId = barItem.KeyId;
            this.BarItem = barItem;

            this.FillColumns();
            _entityPresenter = new EntityPresenter(1);

            _invoiceTypesAllowed = new List<string>();
            _invoiceTypesAllowed.Add("FTF - " + Language.Translate(31915));
            _invoiceTypesAllowed.Add("FSF - " + Language.Translate(31916));
            _invoiceTypesAllowed.Add("FRF - " + Language.Translate(31917));
            _invoiceTypesAllowed.Add("NCF - " + Language.Translate(31919));
            _invoiceTypesAllowed.Add("NDF - " + Language.Translate(31918));
            _invoiceTypesAllowed.Add("VDF - " + Language.Translate(40468));

            // Offline series are always excluded. Inactive series are kept only when the current
            // user's preferences show them in documents.
            _originSeries = GlobalVars.GlobalListXConfigDocumentsSeries.Where(x => !x.Offline && (!x.Inactive || SystemSettings.CurrentUser.Preferences.ShowInactiveSeriesInDocuments)).ToList();

            // Assigning through the setters also fills _invoiceTypesToSearch and _seriesToSearch.
            // Series Ids are boxed as objects here and cast back to int in the setter.
            this.SelectedInvoiceTypes = _invoiceTypesAllowed.Cast<object>().ToList();

            this.SelectedSeries = _originSeries.Select(x => x.Id).Cast<object>().ToList();

            _entityInitial = "0";
            _entityFinal = "999999";
            // Both ends keep the current time of day, so the default range runs from this moment
            // one month ago to now.
            _dateEmInitial = DateTime.Now.AddMonths(-1);
            _dateEmFinal = DateTime.Now;
        }

        public Guid OriginDocumentGuid { get; set; }

        public EntityPresenter EntityPresenter {
            get {
                return _entityPresenter;
            }
        }

        public ObservableCollection<Column> Columns {
            get {
                return _columns;
            }
        }
        public ObservableCollection<DocumentHeaderBE> SelectedDocuments {
            get {
                return _selectedDocuments;
            }
            set {
                _selectedDocuments = value;
            }
        }
        public HashSet<Guid> AddedDocuments {
            get {
                return _addedDocuments;
            }
            set {
                _addedDocuments = value;
            }
        }

        public DocumentHeaderBE SelectedDocument {
            get {
                return _selectedDocument;
            }
            set {
                _selectedDocument = value;
            }
        }

        public string EntityInitial {
            get {
                return _entityInitial;
            }
            set {
                _entityInitial = value;
                // Clearing the initial entity resets it to "0". EntityFinal has no such reset.
                if (string.IsNullOrEmpty(_entityInitial)) {
                    _entityInitial = "0";
                }
                this.RaisePropertyChanged("EntityInitial");
            }
        }

        public string EntityFinal {
            get {
                return _entityFinal;
            }
            set {
                _entityFinal = value;
                this.RaisePropertyChanged("EntityFinal");
            }
        }

        public DateTime DateEmInitial {
            get {
                return _dateEmInitial;
            }
            set {
                _dateEmInitial = value;
                this.RaisePropertyChanged("DateEmInitial");
            }
        }

        public DateTime DateEmFinal {
            get {
                return _dateEmFinal;
            }
            set {
                _dateEmFinal = value;
                RaisePropertyChanged("DateEmFinal");
            }
        }

        public List<string> InvoiceTypesAllowed {
            get {
                return _invoiceTypesAllowed;
            }
            set {
                // An equal list (compared item by item through ToString) is ignored. A different
                // list replaces the allowed types and selects all of them, which also rebuilds the
                // search list.
                if (!AreListsEquals(value, _invoiceTypesAllowed)) {
                    _invoiceTypesAllowed = value;
                    this.SelectedInvoiceTypes = _invoiceTypesAllowed.Cast<object>().ToList();
                    this.RaisePropertyChanged("InvoiceTypesAllowed");
                }
            }
        }

        public List<object> SelectedInvoiceTypes {
            get {
                return _selectedInvoiceTypes;
            }
            set {
                // A null or empty selection is refused with a warning, and the previous selection
                // and search list stay in place, so at least one type remains selected.
                if (value != null && value.Count > 0) {
                    _selectedInvoiceTypes = value;
                    _invoiceTypesToSearch = _selectedInvoiceTypes.Cast<string>().ToList();

                    this.RaisePropertyChanged("SelectedInvoiceTypes");
                }
                else {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33468), Language.Translate(33469));
                }
            }
        }

        public List<XConfigDocumentsSeriesBE> OriginSeries {
            get {
                return _originSeries;
            }
        }

        public List<object> SelectedSeries {
            get {
                return _selectedSeries;
            }
            set {
                if (value != null && value.Count > 0) {
                    _selectedSeries = value;
                    // The cast to int requires the selected values to be boxed ints, as the series
                    // Ids from OriginSeries are.
                    _seriesToSearch = _selectedSeries.Cast<int>().ToList();

                    this.RaisePropertyChanged("SelectedSeries");
                }
                else {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33468), Language.Translate(33470));
                }
            }
        }

        private void FillColumns() {
            _columns = new ObservableCollection<Column>() {
                new Column("DocumentIdentifier", Language.Translate(10412), false, null, 0, true, true) { Width = 120, Editable = false },
                new Column("EntityKeyId", Language.Translate(33503), false, null, 0, true, true) { Width = 80, CustomSortMode = ColumnCustomSortMode.StringToIntSort, Editable = false },
                new Column("EntityDescription", Language.Translate(33457), false, null, 0, true, true) { Width = 150, Editable = false },
                new Column("CreationDate", Language.Translate(33460), false, null, 0, true, true) { Width = 100, Editable = false },
                new Column("TotalNetAmount", Language.Translate(40044), true, new AmountCellTemplateAttribute(), 0, true, true){ Width = 100, Editable = false, HorizontalContentAlignment = ColumnHorizontalContentAlignment.Right }
            };
        }

        /// <summary>
        /// Lists match when they have the same count and equal ToString values at each position, so
        /// ["1","2"] and [1,2] are equal. Two lists that are each null or empty also match, while
        /// one empty and one non-empty list do not.
        /// </summary>
        private bool AreListsEquals<T, K>(List<T> a, List<K> b) {
            bool result = false;

            if (a != null && a.Count > 0 && b != null && b.Count > 0 && a.Count == b.Count) {
                result = true;
                for (int i = 0; i < b.Count; ++i) {
                    if (a[i].ToString() != b[i].ToString()) {
                        result = false;
                        break;
                    }
                }
            }
            else if (!((a != null && a.Count > 0) || (b != null && b.Count > 0))) {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Returns a translated message when no document is selected and an empty string otherwise;
        /// the slide treats any non-empty text as a failure.
        /// </summary>
        public string IsValid() {
            if (_selectedDocuments.Count == 0) {
                return Language.Translate(40453);
            }
            return "";
        }

        public void AddDocumentsToDistribute() {
            List<string> invoiceTypes = new List<string>();

            // Strips the description, e.g. "NCF - description" becomes "NCF" in the criteria.
            foreach (string type in _invoiceTypesToSearch) {
                string[] typeAndDescription = type.Split('-');
                invoiceTypes.Add(typeAndDescription[0].Trim());
            }

            DocumentSelectionCriteria selectionCriteria = new DocumentSelectionCriteria {
                InitialDate = _dateEmInitial,
                FinalDate = _dateEmFinal,
                InvoiceTypes = invoiceTypes,
                SeriesIds = _seriesToSearch
            };

            // Se for nulo há de encontrar-se entre 0 e 999999
            // Se for diferente de nulo, terá de ser entre os dois números que se passar na caixa de pesquisa
            if(!((_entityInitial == "0") && (_entityFinal == "999999"))) {
                selectionCriteria.InitialEntity = _entityInitial;
                selectionCriteria.FinalEntity = _entityFinal;
            }

            DocumentHeaderProvider headerProvider = new DocumentHeaderProvider();
            List<DocumentHeaderBE> allHeaders = headerProvider.GetAllHeaders(selectionCriteria, null);            

            if (allHeaders != null && allHeaders.Count > 0) {
                // The document identified by OriginDocumentGuid is taken out of the candidates so
                // it cannot be selected as a target.
                DocumentHeaderBE documentToRemove = allHeaders.FirstOrDefault(x => x.Guid == this.OriginDocumentGuid);
                if (documentToRemove != null) {
                    allHeaders.Remove(documentToRemove);
                }

                // The search result is cast to ObservableCollection<object>, and its items are
                // then read as DocumentHeaderBE in the loop.
                ObservableCollection<object> filter = (ObservableCollection<object>)Search.FindMultiple<DocumentHeaderBE>(allHeaders, "", false, null);

                if (filter != null && filter.Count > 0) {
                    FunctionResponse response;
                    List<string> notAddedDocuments = new List<string>();
                    foreach (DocumentHeaderBE header in filter) {
                        // Headers with a net amount of zero or less are rejected with a translated
                        // reason. Positive ones go to the provider check, whose error list is
                        // collected when it fails.
                        if (header.TotalNetAmount > 0) {
                            response = _salesDocProvider.VerifyDistributeCostsToDocument(header.DocumentIdentifier, header.Guid, false);
                            if (response.Success) {
                                // A document that passes the check but is already in the list is
                                // skipped without a message.
                                if (!_addedDocuments.Contains(header.Guid)) {
                                    _selectedDocuments.Add(header);
                                    _addedDocuments.Add(header.Guid);
                                }
                            }
                            else {
                                notAddedDocuments.AddRange(response.ErrorList);
                            }

                        }
                        else {
                            notAddedDocuments.Add(header.DocumentIdentifier + " - " + Language.Translate(40454));
                        }

                    }
                    // Raised whenever the filtered list had items, even if no new document was
                    // added.
                    this.RaisePropertyChanged("SelectedDocuments");
                    if (notAddedDocuments.Count > 0) {
                        // All rejection reasons from the loop are shown together in one message
                        // list.
                        MessageDispatcher.ShowMessageList(Language.Translate(40456), Language.Translate(40448), notAddedDocuments);
                    }
                }
            }
            else {
                // The warning appears only when the provider returns null or no headers; an empty
                // filtered list shows nothing.
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33483), Language.Translate(33484));
            }
        }

        #region Wizard Object Methods

        public string KeyId {
            get { return this._keyId; }
            set { this._keyId = value; }
        }

        public WizardBarItem BarItem {
            get;
            set;
        }

        /// <summary>
        /// Each call builds a new slide bound to this same object, so selections and filters
        /// persist when the slide is recreated.
        /// </summary>
        public IWizardSlide CreateNew() {
            return new DistributeCostsSelectDocuments(this.KeyId, this);
        }

        public Type GetSlideType() {
            return typeof(DistributeCostsSelectDocuments);
        }

        #endregion

        #region INotifyPropertyChanged Methods

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Notifies listeners only when at least one is subscribed; the name is passed on
        /// unchecked.
        /// </summary>
        public void RaisePropertyChanged(string propertyName) {
            if (this.PropertyChanged != null) {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
