/*
 * Lists the transport documents dated within a date range and lets the user mark rows, export them
 * to SAF-T, request AT codes from the webservice, type a code by hand and import a compressed AT
 * response file. The constructor sets the range to the current calendar month, loads the list
 * through the presenter and builds the grid columns. LoadCurrentTransportDocuments keeps the rows
 * read from the database apart from the filtered list the grid binds to. Each row's
 * SignedToPayHolder flag is the shared selection state that the export, webservice and manual-code
 * actions read. The menu is built on first access and then cached.
 */
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Framework;
using static RalnoRa.Framework.Services;
using RalnoRa.Entities;
using RalnoRa.GC.Core.Presenter;
using System.Collections.ObjectModel;
using System;
using System.Globalization;
using System.IO;
using RalnoRa.Business;
using RalnoRa.Data;
using System.Resources;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.GC.Core.Model;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// Its Model is the document selected in the grid rather than a loaded entity, while ModelType
    /// reports SalesDocument.
    /// </summary>
    public class TransportDocumentsViewModel : ViewModelBase<DocumentHeaderBE>
    {
        #region Private attributes

        private ObservableCollection<Column> _tableViewColumns;
        /// <summary>
        /// Rows last read from the database for the current range; kept so the filter flags can be
        /// reapplied without a new query when LoadCurrentTransportDocuments is called with false.
        /// </summary>
        private List<DocumentHeaderBE> _transportDocumentList;
        /// <summary>
        /// The list the grid shows and every action reads; with no filter flag set it is the same
        /// instance as _transportDocumentList, so edits to its items show in both.
        /// </summary>
        private List<DocumentHeaderBE> filterTransportDocumentList;
        private MenuGroups _menu;

        private DateTime _initialDate;
        private DateTime _finalDate;
        /// <summary>
        /// WithCode wins over WithOutCode when both are set; with neither set no filter is applied.
        /// </summary>
        private bool _withCode;
        private bool _withOutCode;
        private DocumentHeaderBE _selectedDocument;
        #endregion

        #region Private attributes

        private TransportDocumentsPresenter _presenter = new TransportDocumentsPresenter();

        /// <summary>
        /// Passed to the missing-credentials warning so the user can open the webservice
        /// configuration from that message.
        /// </summary>
        private DelegateCommand<CommandParameter> delegateWebServiceConfiguration = new DelegateCommand<CommandParameter>("WebServiceConfiguration", WebServiceConfiguration);
        /// <summary>
        /// Static, so one handler is shared by every instance of this view model; it is raised with
        /// a null sender.
        /// </summary>
        public static EventHandler<RalnoRa.Utils.RequestEventArgsViewModel> RequestWebServicesAT = null;
        #endregion

        #region Commands methods

        /// <summary>
        /// Does nothing when no handler is subscribed; otherwise hands the handler a new
        /// XConfigViewModel to open.
        /// </summary>
        private static void WebServiceConfiguration(CommandParameter obj)
        {
            if (RequestWebServicesAT != null)
            {
                RalnoRa.Utils.RequestEventArgsViewModel argsView = new RalnoRa.Utils.RequestEventArgsViewModel(new XConfigViewModel());
                RequestWebServicesAT(null, argsView);
            }
        }
        #endregion
        #region Properties
        public DocumentHeaderBE SelectedDocument
        {
            get
            {
                return _selectedDocument;
            }
            set
            {
                _selectedDocument = value;
                RaisePropertyChanged("SelectedDocument");
                // ATCodeEditEnable depends on the selected document, so its binding must be
                // refreshed with every selection change.
                RaisePropertyChanged("ATCodeEditEnable");
                RaisePropertyChanged("FilterTransportDocumentList");
            }
        }
        public ObservableCollection<Column> ColumnList { get { return _tableViewColumns; } }
        public List<DocumentHeaderBE> FilterTransportDocumentList { get { return filterTransportDocumentList; } }
        /// <summary>
        /// The date and filter setters raise no change notification; a new range or filter takes
        /// effect only when the list is reloaded, for example through the execute menu action.
        /// </summary>
        public DateTime InitialDate
        {
            get { return _initialDate; }
            set { _initialDate = value; }
        }

        public DateTime FinalDate
        {
            get { return _finalDate; }
            set { _finalDate = value; }
        }

        public bool WithCode
        {
            get { return _withCode; }
            set { _withCode = value; }
        }
        public bool WithOutCode
        {
            get { return _withOutCode; }
            set { _withOutCode = value; }
        }
        #endregion

        #region Constructors
        public TransportDocumentsViewModel()
        {
            // Loads the rows first, then builds the columns, so the grid has both its data and its
            // layout ready when it first binds.
            InitializeTransportDocuments();
            FillColumnList();
            AllowMultipleInstances = false;
        }
        public void InitializeTransportDocuments()
        {
            DateTime dateNow = DateTime.Today;
            // Builds the first and last day of the current month as text and parses it with the
            // invariant culture; in a leap-year February the last day is 29, so the end string
            // ends in "-29". Both dates come out at midnight.
            string dtmInitial = dateNow.Year.ToString() + "-" + dateNow.Month.ToString() + "-01";
            InitialDate = DateTime.Parse(dtmInitial, CultureInfo.InvariantCulture);
            string dtmFinal = dateNow.Year.ToString() + "-" + dateNow.Month.ToString() + "-" + DateTime.DaysInMonth(dateNow.Year, dateNow.Month).ToString();
            FinalDate = DateTime.Parse(dtmFinal, CultureInfo.InvariantCulture);
            // WithCode and WithOutCode are still false here, so the first load shows every row in
            // the range.
            LoadCurrentTransportDocuments(true);
        }
        #endregion

        #region Implemented overrides
        public override DocumentHeaderBE Model { get { return _selectedDocument; } }

        public override PresenterBase<DocumentHeaderBE> Presenter
        {
            get { return _presenter; }
        }

        public override Type ModelType
        {
            get { return typeof(SalesDocument); }
        }

        public override string Title
        {
            get { return Language.Translate(31120); }
        }

        public override MenuGroups Menu
        {
            get
            {
                // Built once; later changes to the protection state do not add or remove buttons
                // until a new instance is created.
                if (_menu == null)
                    CreateMenu();

                return _menu;
            }
        }

        protected override bool CanExecute(CommandParameter param)
        {
            return true;
        }

        public override PresenterBase BasePresenter
        {
            get { return _presenter; }
        }

        public override object BaseModel { get { return Model; } }
        #endregion
        #region override methods
        /// <summary>
        /// True only when a document is selected and it has no AT code yet, which is the only case
        /// in which a code may be typed by hand.
        /// </summary>
        public bool ATCodeEditEnable
        {
            get
            {
                if(_selectedDocument != null && string.IsNullOrEmpty(_selectedDocument.ATDocCodeId))
                    return true;

                return false;
            }
        }

        /// <summary>
        /// With loadFromDataBase false, only the filter is reapplied to the rows already held in
        /// _transportDocumentList.
        /// </summary>
        public void LoadCurrentTransportDocuments(bool loadFromDataBase)
        {
            if (loadFromDataBase)
            {
                _transportDocumentList = _presenter.GetTransportDocumentByDate(InitialDate, FinalDate);
            }
            if (WithCode)
            {
                // The presenter receives true for WithCode and false for WithOutCode.
                filterTransportDocumentList = _presenter.GetTransportDocumentListFilter(_transportDocumentList, true);
            }
            else if (WithOutCode)
            {
                filterTransportDocumentList = _presenter.GetTransportDocumentListFilter(_transportDocumentList, false);
            }
            else
            {
                filterTransportDocumentList = _transportDocumentList;
            }
            // Raised on every call because the filtered list may be a new instance even when no
            // query was made.
            RaisePropertyChanged("FilterTransportDocumentList");
        }
        #endregion

        #region Private functions
        private void FillColumnList()
        {
            _tableViewColumns = new ObservableCollection<Column>();
            // The first column binds SignedToPayHolder, the per-row mark read by the export,
            // print, webservice and manual-code actions; it has no caption.
            _tableViewColumns.Add(new Column("SignedToPayHolder", "", false, null, 0, true, true) { Width = 50 });
            _tableViewColumns.Add(new Column("DocumentTypeDescriptionHolder", Language.Translate(35864), true, null, 0, true) { Width = 100 });
            _tableViewColumns.Add(new Column("DocumentIdentifier", Language.Translate(35865), true, null, 0, true) { Width = 100 });
            _tableViewColumns.Add(new Column("InvoiceStatus", Language.Translate(35866), true, null, 0, true) { Width = 50 });
            _tableViewColumns.Add(new Column("EntityDescription", Language.Translate(35867), true, null, 0, true) { Width = 80 });
            _tableViewColumns.Add(new Column("CreationDate", Language.Translate(35868), true, null, 0, true) { Width = 80 });
            _tableViewColumns.Add(new Column("ATDocCodeId", Language.Translate(35869), true, null, 0, true) { Width = 80 });
        }

        private void CreateMenu()
        {
            _menu = new MenuGroups();
            _menu.Caption = Language.Translate(35870);
            MenuGroup generalGroup = new MenuGroup("General", Language.Translate(35870));
            MenuGroup comunicationSubGroup = new MenuGroup("Comunication", Language.Translate(35871));

            comunicationSubGroup.Items.Add(CreateMenuButton("saft",
                Language.Translate(35872),
                "saft",
                "16x16/saft.png",
                "32x32/saft.png",
                SaftExport));

            // The webservice button is added only while active protection has not expired;
            // ObtainAtCodeIDWebservice checks again because the menu is cached.
            if (!SolroMex.IsActiveProtectionExpired)
            {
                comunicationSubGroup.Items.Add(CreateMenuButton("webservice",
                    Language.Translate(35873),
                    "webservice",
                    "16x16/database-internet.png",
                    "32x32/database-internet.png",
                    ObtainAtCodeIDWebservice));
            }

            MenuGroup optionsSubGroup = new MenuGroup("Options", Language.Translate(35874));

            optionsSubGroup.Items.Add(CreateMenuButton("printATCodes",
                Language.Translate(35875),
                "printATCodes",
                "16x16/print.png",
                "32x32/print.png",
                PrintCodes));
            MenuGroup othersSubGroup = new MenuGroup("Others", Language.Translate(35876));
            othersSubGroup.Items.Add(CreateMenuButton("execute",
                Language.Translate(35877),
                "execute",
                "16x16/refresh_update.png",
                "32x32/refresh_update.png",
                Execute));
            othersSubGroup.Items.Add(CreateMenuButton("close",
               Language.Translate(35878),
               "close",
               "16x16/close_window.png",
               "32x32/close_window.png",
               exit));
            generalGroup.Items.Add(comunicationSubGroup);
            generalGroup.Items.Add(optionsSubGroup);
            generalGroup.Items.Add(othersSubGroup);
            _menu.Items.Add(generalGroup);
        }
        /// <summary>
        /// Sets or clears the mark on every row in the filtered list only; rows hidden by the
        /// current filter keep their previous mark.
        /// </summary>
        public void SelectedAllDocuments(bool signedAll)
        {
            for (int i = 0; i < filterTransportDocumentList.Count; i++)
            {
                filterTransportDocumentList[i].SignedToPayHolder = signedAll;
            }
            RaisePropertyChanged("FilterTransportDocumentList");
        }
        private void SaftExport(CommandParameter param)
        {
            // Nothing happens when the SAF-T view service is unavailable or no row is marked.
            var view = ViewFactoryService.GetService<SaftViewModel>();
            if (view != null)
            {
                List<DocumentHeaderBE> list = filterTransportDocumentList.Where(x => x.SignedToPayHolder).ToList(); 
                if (list.Count > 0)
                {
                    SaftViewModel model = new SaftViewModel(false, true, false);
                    // The export receives only the marked rows, together with this screen's
                    // current date range.
                    model.MovementOfGoodsList = list;
                    model.InitialDate = this._initialDate;
                    model.FinalDate = this._finalDate;
                    // When the model allows several instances, or no view with its ViewId exists,
                    // a new view is created for it; otherwise the existing view with that ViewId
                    // is brought forward instead.
                    if (model.AllowMultipleInstances || !view.ViewManager.ViewExists(model.ViewId))
                        view.CreateOrAppendView(model).Show();
                    else
                        view.ViewManager.ShowView(model.ViewId);
                }
            }
        }
        private void PrintCodes(CommandParameter param)
        {
            try
            {
                // Only marked rows that still lack an AT code are loaded in full, each fetched by
                // document type, series and number.
                List<DocumentHeaderBE> list = filterTransportDocumentList.Where(x => x.SignedToPayHolder && string.IsNullOrEmpty(x.ATDocCodeId)).ToList();
                List<SalesDocument> documents = new List<SalesDocument>();
                if (list.Count > 0)
                {
                    SalesDocumentProvider prov = new SalesDocumentProvider();
                    SalesDocument doc;
                    foreach (var bedoc in list)
                    {
                        doc = prov.Get<SalesDocument>(bedoc.DocumentTypeId, bedoc.SerieId, bedoc.Number);
                        documents.Add(doc);
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure while loading shows an error message with the exception text.
                MessageDispatcher.Dispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(35879), e.Message.ToString());
            }
        }
        private void ObtainAtCodeIDWebservice(CommandParameter param)
        {
            // Checked again here because the cached menu may still hold the button after
            // protection has expired.
            if(SolroMex.IsActiveProtectionExpired)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32290), SolroMex.GetActiveProtectionRestrictionMessage());
                return;
            }
            //se não tive palavra pass e user definidos, não deixa prosseguir, mostrando a janela de configuração
            if (string.IsNullOrEmpty(GlobalVars.GlobalXConfigBE.UsernameAT) || string.IsNullOrEmpty(GlobalVars.GlobalXConfigBE.PasswordAT))
            {
                MessageDispatcher.ViewMessage(Language.Translate(32290), Language.Translate(42794), Language.Translate(42795), delegateWebServiceConfiguration, ViewMessageImage.Warning);
                return;
            }
            try
            {
                // Same selection as in PrintCodes: marked rows without an AT code.
                List<DocumentHeaderBE> list = filterTransportDocumentList.Where(x => x.SignedToPayHolder && string.IsNullOrEmpty(x.ATDocCodeId)).ToList();
                if (list.Count > 0)
                {
                    SalesDocumentProvider prov = new SalesDocumentProvider();
                    SalesDocument doc;
                    TransportationDocumentManager atmgr = new TransportationDocumentManager();
                    foreach (var bedoc in list)
                    {
                        doc = prov.Get<SalesDocument>(bedoc.DocumentTypeId, bedoc.SerieId, bedoc.Number);
                        // Only documents whose entity type counts as a shipment document are sent;
                        // the others are skipped without a message.
                        if (doc.TypeEntity.IsShipmentDocument())
                        {
                            if (atmgr.ObtainWebserviceATCodeID(doc))
                            {
                                // When the request succeeds, the new code is copied from the
                                // loaded SalesDocument back onto the matching grid row, so the row
                                // shows it without a reload.
                                filterTransportDocumentList.Find(x => x.Equals(bedoc)).ATDocCodeId = doc.ATDocCodeId;
                            }
                        }
                    }
                    // Notifications are raised once after the loop, whether or not any code was
                    // obtained.
                    RaisePropertyChanged("ATCodeEditEnable");
                    RaiseRefreshData();
                }
            }
            catch(Exception e)
            {
                // An exception stops the loop; codes already copied onto rows stay there.
                MessageDispatcher.Dispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(35879), e.Message.ToString());
            }
        }
        
        private void Execute(CommandParameter param)
        {
            LoadCurrentTransportDocuments(true);
        }
        private void exit(CommandParameter param)
        {
            CloseView(null);
        }
        /// <summary>
        /// Asks the host to close this view, passing false to the closure request.
        /// </summary>
        private void CloseView(CommandParameter param)
        {
            RaiseViewClosureRequest(false);
        }
        /// <summary>
        /// Returns false when no document is selected, when the selected one is not marked, when
        /// the database update fails, or on an exception. The code is set on the row before the
        /// update, so after a failed update the row holds the new value until the list is reloaded.
        /// </summary>
        public bool ManualAttribution(string atCode)
        {
            try
            {
                if (_selectedDocument != null && _selectedDocument.SignedToPayHolder)
                {
                    _selectedDocument.ATDocCodeId = atCode;
                    if (!_presenter.Manager.Provider.UpdateATDocCodeID(_selectedDocument.Number, _selectedDocument.SerieId, _selectedDocument.DocumentTypeId, atCode))
                    {
                        // The warning identifies the document by key, then series/number.
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(35879), Language.Translate(35880) + _selectedDocument.DocumentKeyId + " " + _selectedDocument.SerieId.ToString() + "/" + _selectedDocument.Number.ToString());
                        return false;
                    }
                    RaisePropertyChanged("SelectedDocument");
                    RaisePropertyChanged("ATCodeEditEnable");
                    RaisePropertyChanged("FilterTransportDocumentList");
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                Log.Write(e);
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, string.Empty, e.Message);
                return false;
            }

        }
        /// <summary>
        /// A null or empty path does nothing.
        /// </summary>
        public void ProcessResponseFile(string fileToDecompress)
        {
            if (!string.IsNullOrEmpty(fileToDecompress))
            {
                FileInfo fileInfoMask = new FileInfo(fileToDecompress);
                string tempPath = Path.GetTempPath();
                String pathExtracted;
                TransportationDocumentManager mgrAT = new TransportationDocumentManager();
                // Extracts into the system temp folder; if extraction fails, only a warning is
                // shown and the list is not reloaded.
                if (mgrAT.ExtractFile(fileToDecompress, tempPath, out pathExtracted))
                {
                    if (File.Exists(pathExtracted))
                    {
                        FileProcResult resultReceived = mgrAT.ProcessATResponseFile(pathExtracted);
                        // A non-empty message from ValidateResponse is shown as information and
                        // does not stop the steps that follow.
                        string erroMsg = mgrAT.ValidateResponse(resultReceived);
                        if (!string.IsNullOrEmpty(erroMsg))
                        {
                            MessageDispatcher.ViewMessage(ViewMessageImage.Information, Language.Translate(35881), erroMsg);
                        }
                        // Only the extracted copy is deleted; the compressed input file is left in
                        // place.
                        File.Delete(pathExtracted);
                    }
                    // Reloads from the database even when the extracted file was not found, so the
                    // grid reflects whatever processing stored.
                    LoadCurrentTransportDocuments(true);
                    RaisePropertyChanged("SelectedDocument");
                    RaisePropertyChanged("ATCodeEditEnable");
                    RaisePropertyChanged("FilterTransportDocumentList");
                }
                else
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(35879), Language.Translate(35882));
                }
            }

        }
        #endregion

    }
}
