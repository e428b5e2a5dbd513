/*
 * Shows a window that lists the Brazilian fiscal documents (SAT, NFCe, NFSe or NFe) issued between
 * two dates, with per-document actions such as printing, PDF export, XML viewing, zipping, status
 * archiving and emailing. The constructor picks the document type, Build lays out the fixed filter
 * bar, grid and empty button rows, and SelectedDocType fills those rows for the current type when
 * the window is realized. Changing the type combo re-runs SelectedDocType and RefreshDatagrid,
 * which reloads _currentList and applies the status filter. Most button handlers read the shared
 * docType field and datagrid.SelectedItems, then find each row's sale record by its AccessKey with
 * "NFe" removed, or by its Guid. The two email actions first pass through CanSendEmail, which
 * rejects a send while one is already running or when there is no internet connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Gtk;
using Ionic.Zip;
using RalnoRa;
using RalnoRa.Business;
using RalnoRa.Business.Brazil;
using RalnoRa.Business.Brazil.SAT;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil;
using RalnoRa.Framework;
using RalnoRa.GC.Widgets;
using RalnoRa.Interfaces;
using RalnoRa.Utils;
using RalnoRa.Utils.BackgroundProcess;
using static RalnoRa.Utils.Localization;
using XRest.Util;
using ViewMessageImage=RalnoRa.Framework.ViewMessageImage;

namespace XRest {
    /// <summary>
    /// Extrato de SAT
    /// </summary>
    public class BRExtractUI : CommonFormUI
    {
        /// <summary>
        /// Lista atual
        /// </summary>
        private List<BRExtractBE> _currentList = new List<BRExtractBE>();

        #region Widgets
        /// <summary>
        /// Grid bound to _currentList; its SelectedItems is the input to every per-document action,
        /// and RefreshDatagrid rebinds it through SetSource after each reload.
        /// </summary>
        private XDctrGridView<BRExtractBE> datagrid;
        /// <summary>
        /// Start of the search range; besides GetExtract it feeds the PDF export, the accounting
        /// email (widened to whole months) and the zip file name.
        /// </summary>
        private XDctrDateCalendarWT comboInitialDate;
        /// <summary>
        /// End of the search range, used in the same places as comboInitialDate.
        /// </summary>
        private XDctrDateCalendarWT comboFinalDate;
        /// <summary>
        /// Created lazily in SelectedDocType, so it is null until the window is realized;
        /// RefreshDatagrid checks for null, and PrintSummaryButtonClicked prints its text as the
        /// total.
        /// </summary>
        private Label labelTotal;
        /// <summary>
        /// Entry index maps to the document type as 0 SAT, 1 NFCe, 2 NFSe, 3 NFe; SelectedDocType
        /// and OnComboDocTypeChanged both depend on this order.
        /// </summary>
        private ComboBoxXD comboDocType;
        /// <summary>
        /// The entry index is the status filter code read by RefreshDatagrid and is cast to
        /// BRExtractDocumentStatus by the PDF export, so entries must stay in this order.
        /// </summary>
        private ComboBoxXD comboStatus;
        #endregion

        #region Variables

        /// <summary>
        /// Tipo de documento
        /// </summary>
        private BRDocumentType docType;

        /// <summary>
        /// Holds the total label; it is emptied and refilled on every document type change.
        /// </summary>
        private Gtk.HBox hboxTotal;
        /// <summary>
        /// First button row inside Content; rebuilt by SelectedDocType.
        /// </summary>
        private Gtk.HBox hboxLineButtons1;
        /// <summary>
        /// Second button row, packed into ContentButtons; also rebuilt by SelectedDocType.
        /// </summary>
        private Gtk.HBox hboxLineButtons2;
        private readonly ConfigProvider _configProvider;
        /// <summary>
        /// Providers and managers below are created once in the constructor and reused by every
        /// handler for the life of the window.
        /// </summary>
        private readonly BRExtractProvider _extractProvider;
        private readonly SalesNFCeProvider _salesNFceProvider;
        private readonly BRFiscalDocumentEmailService _brFiscalDocumentEmailService;
        private readonly NFCeManager _nfceManager;
        private readonly NFeManager _nfeManager;
        private readonly NFSeManager _nfseManager;

        #endregion Variables

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public BRExtractUI(Window parent, int docType)
            : base(parent, 1024, 768, "XRest.BRExtractUI", "Extrato SAT") {
            // Runs before Build, which packs its widgets into the base form's Content and
            // ContentButtons containers.
            Initialize(FormType.ExitOnlyForm, false);

            _extractProvider = new BRExtractProvider();
            _salesNFceProvider = new SalesNFCeProvider();
            _configProvider = new ConfigProvider();
            _nfceManager = new NFCeManager();
            _nfeManager = new NFeManager();
            _nfseManager = new NFSeManager();
            _brFiscalDocumentEmailService = new BRFiscalDocumentEmailService();
            // A value of zero or less means choose automatically: the first active fiscal manager
            // in the order SAT, NFCe, NFSe wins, otherwise NFe. For example, with SAT inactive and
            // NFCe active, the window opens on NFCe.
            if(docType <=0)
            {
                if(SatFiscalManager.IsActive) this.docType = BRDocumentType.SAT;
                else if(NFCeManager.IsActive) this.docType = BRDocumentType.NFCe;
                else if(NFSeManager.IsActive) this.docType = BRDocumentType.NFSe;
                else this.docType = BRDocumentType.NFE;
            }
            else
            {
                // A positive argument is taken as the numeric value of BRDocumentType.
                this.docType = (BRDocumentType)docType;
            }
            // Must run after this.docType is set, because Build registers a Realized handler that
            // passes docType to SelectedDocType.
            Build ();
        }
        #endregion

        #region Builds

        /// <summary>
        /// Builds the layout
        /// </summary>
        private void Build()
        {
            // Document type selector; the entries' order defines the index mapping used throughout
            // the class.
            comboDocType = new ComboBoxXD();
            comboDocType.HasEntry = false;
            comboDocType.WidthRequest = 90;
            // Entry order: index 0 SAT, 1 NFCe, 2 NFSe, 3 NFe.
            comboDocType.ModifyList(new[] { "SAT", "NFCe", "NFSe", "NFe" });
            // The handler is attached here, so when SelectedDocType later assigns Active from
            // code, Gtk can raise Changed, which rebuilds the buttons and reloads the grid.
            comboDocType.Changed += OnComboDocTypeChanged;


            // Status filter; it is only shown for NFCe, NFe and NFSe, and RefreshDatagrid ignores
            // it for SAT.
            comboStatus = new ComboBoxXD();
            comboStatus.HasEntry = false;
            comboStatus.WidthRequest = 120;
            // Entry index is the filter code: 0 all, 1 sent, 2 canceled, 3 pending, 4 archived, 5
            // not generated, 6 unknown.
            comboStatus.ModifyList(new[] {"Todas", "Enviadas", "Canceladas", "Pendentes", "Arquivadas", "Não geradas", "Desconhecido"});
            // Set before Changed is attached, so the initial selection does not trigger a reload
            // during construction.
            comboStatus.Active = 0;
            comboStatus.Changed += OnComboStatusChanged;

            Label labelInitialDate = GetNewLabel("Data Inicial:", 66);
            // Defaults to the first day of the session date's month, so the window opens on the
            // whole current session month.
            this.comboInitialDate = GetNewDateCalendar(GlobalVars.GlobalXConfigBE.SessionDate.FirstDayOfTheMonth());
            Label labelFinalDate = GetNewLabel("Data Final:", 60);
            // Defaults to the last day of the session date's month.
            this.comboFinalDate = GetNewDateCalendar(GlobalVars.GlobalXConfigBE.SessionDate.LastDayOfTheMonth());

            // The search button only reloads the grid; the type and status combos reload on their
            // own when changed.
            XDctrButtonWT buttonRefresh = GetNewButton("Pesquisar", -1, ButtonType.I4XTN); 

            XDctrButtonWT buttonAgendarEnvioMensal = GetNewButton("Agendar envio mensal", -1, ButtonType.SEND);
            // Opens the monthly-send schedule window, which shares this form's email service
            // instance.
            buttonAgendarEnvioMensal.Clicked += (a) =>
                                                {
                                                    var window = new BRExtractScheduleConfigUI(this, _brFiscalDocumentEmailService);
                                                    window.ShowAll();
                                                };
            // Any exception from RefreshDatagrid is replaced by a generic load error message; the
            // exception itself is not shown or logged.
            buttonRefresh.Clicked += delegate
                                     {
                                         try
                                         {
                                             RefreshDatagrid();
                                         }
                                         catch (Exception)
                                         {
                                             MessageDG.ShowError(this, Constant.ApplicationName, "Não foi possível carregar os dados.");
                                         }
                                     };

            // Filter bar: type, date range, status and search pack left to right.
            HBox hbox = new HBox();
            hbox.PackStart(this.comboDocType, false, false, 0);
            hbox.PackStart(labelInitialDate, false, false, 6);
            hbox.PackStart(this.comboInitialDate, false, false, 6);
            hbox.PackStart(labelFinalDate, false, false, 6);
            hbox.PackStart(comboFinalDate, false, false, 6);
            hbox.PackStart(this.comboStatus, false, false, 6);
            hbox.PackStart(buttonRefresh, false, false, 6);
            // PackEnd pins the schedule button to the right edge.
            hbox.PackEnd(buttonAgendarEnvioMensal, false, false, 0);
            // The expanding Fixed takes up the remaining width between the filters and the
            // schedule button.
            hbox.PackStart(new Fixed(), true, true, 6);
            Content.PackStart(hbox, false, false, 6);

            // Each column binds a BRExtractBE property by name, so a renamed property needs a
            // matching change here; Total uses the amount cell template.
            List<RalnoRa.Framework.Column> list = new List<RalnoRa.Framework.Column>
                                                       {
                                                           new RalnoRa.Framework.Column("DocumentId", 
                                                                                         "Documento", true),
                                                           new RalnoRa.Framework.Column("DocumentOSDate",
                                                                                         "Data de Emissão", true),
                                                           new RalnoRa.Framework.Column("DocumentCreationDate",
                                                                                         "Data de Documento", true),
                                                           new RalnoRa.Framework.Column("AccessKey", 
                                                                                         "Chave", true),
                                                           new RalnoRa.Framework.Column("CpfCnpj",
                                                                                         "CPF/CNPJ", true),
                                                           new RalnoRa.Framework.Column("StatusHolder",
                                                                                         "Situação", true),
                                                           new RalnoRa.Framework.Column("Total",
                                                                                         "Total", true,
                                                                                          new AmountCellTemplateAttribute())
                                                       };
            // The grid starts on the empty _currentList and only gets data on the first refresh.
            this.datagrid = new XDctrGridView<BRExtractBE>(_currentList, null, list);

            Content.PackStart(datagrid, true, true, 6);

            // Containers stay empty here; SelectedDocType fills them once the document type is
            // known.
            hboxTotal = new HBox();
            Content.PackStart(hboxTotal, false, false, 5);

            hboxLineButtons1 = new HBox();
            Content.PackStart(hboxLineButtons1, false, false, 0);

            hboxLineButtons2 = new HBox();
            // The second button row goes into the base form's button area, not Content.
            ContentButtons.PackStart(hboxLineButtons2, false, false, 0);

            // Deferred until the window is realized; throughCombo is false so the combo is moved
            // to match docType, and the type-specific buttons and total label are created at that
            // point.
            Realized += (a, b) => SelectedDocType(docType, false);
        }
        #endregion
        
        #region Private Methods

        #region Buttons events
        /// <summary>
        /// Sends the current type's documents for the chosen months to accounting in a background
        /// process; it is refused while a send with the same process id exists or when offline.
        /// </summary>
        private void SendEmailButtonClicked(XDctrButtonWT button)
        {
            FunctionResponse canSendEmailResponse = CanSendEmail(BRFiscalDocumentEmailService.SendDocumentsToAccoutingProcessId);
            if (!canSendEmailResponse.Success)
            {
                canSendEmailResponse.ShowErrorMessage();
                return;
            }
            try
            {
                // Only one flag is ever set, taken from the single active docType; for example
                // NFCe gives a value with just BRDocumentTypeFlags.NFCe.
                BRDocumentTypeFlags xdDocTypeFlags = 0;
                if (docType == BRDocumentType.SAT) xdDocTypeFlags |= BRDocumentTypeFlags.SAT;
                if (docType == BRDocumentType.NFCe) xdDocTypeFlags |= BRDocumentTypeFlags.NFCe;
                if (docType == BRDocumentType.NFE) xdDocTypeFlags |= BRDocumentTypeFlags.NFe;
                if (docType == BRDocumentType.NFSe) xdDocTypeFlags |= BRDocumentTypeFlags.NFSe;
                // The range is widened to whole months: an initial date on the 15th of one month
                // and a final date on the 10th of the next becomes the 1st of the first month
                // through the last day of the second.
                DateTime initialDate = comboInitialDate.Value.FirstDayOfTheMonth();
                DateTime finalDate = comboFinalDate.Value.LastDayOfTheMonth();
                // The generator for the current type is passed as a one-item list.
                var pdfGenerator = BRDocumentGeneratorFactory.Create(docType);
                this._brFiscalDocumentEmailService.SendFiscalDocumentsFilesToAccounting(xdDocTypeFlags, initialDate, finalDate, new List<IBRExtractPDFGenerator>{pdfGenerator} );
            }
            catch (System.Exception ex)
            {
                // Errors are logged and their message is shown to the user.
                Log.Write(ex);
                MessageDG.ShowError("Erro no envio", ex.Message);
            }
        }

        /// <summary>
        /// Gera novamente os XMLs dos documentos selecionados
        /// </summary>
        /// <param name="button"></param>
        private void ReGenerateXMLButtonClicked(XDctrButtonWT button)
        {
            // Regenerates the XML of each selected NFCe, NFSe or NFe sale and reports how many
            // succeeded.
            try
            {
                // SAT documents are not regenerated, and nothing is shown.
                if (docType == BRDocumentType.SAT) { return; }
                // This checks the loaded list, not the selection; an empty selection falls through
                // to the count of zero warning.
                if (this._currentList == null || this._currentList.Count <= 0)
                {
                    MessageDG.ShowInfo(this, "Gerar XML Novamente", "Por favor selecione os documentos.");
                    return;
                }
                int count = 0;
                foreach (BRExtractBE selected in this.datagrid.SelectedItems)
                {
                    if (selected != null)
                    {
                        // Sales are looked up by access key with every "NFe" substring removed,
                        // for example "NFe123" becomes "123"; if that finds nothing, the first
                        // sale stored under the row's Guid is used.
                        var sale = _salesNFceProvider.Get(selected.AccessKey.Replace("NFe", ""));
                        if (sale == null)
                        {
                            var firstOrDefault = _salesNFceProvider.Get(selected.Guid)?.FirstOrDefault();
                            sale = firstOrDefault;
                        }

                        if (sale != null)
                        {
                            // The manager is chosen from the sale's own DocumentType, not from the
                            // window's docType; a sale of any other type is skipped and not
                            // counted.
                            if (sale.DocumentType == BRDocumentType.NFCe)
                            {
                                // count only grows when ReGenerate returns true.
                                if (_nfceManager.ReGenerate(sale)) count++;
                            }
                            else if (sale.DocumentType == BRDocumentType.NFSe)
                            {
                                if (_nfseManager.ReGenerate(sale)) count++;
                            }
                            else if (sale.DocumentType == BRDocumentType.NFE)
                            {
                                if (_nfeManager.ReGenerate(sale)) count++;
                            }
                        }
                    }
                }
                // With no successful regeneration the grid is not refreshed.
                if (count == 0)
                {
                    MessageDispatcher.Show("Não foi possivel gerar os XML's novamente", "Gerar XML Novamente",
                                           MessageButton.OK, MessageImage.Warning);
                    return;
                }
                // Refresh runs before the summary so the grid already shows the new statuses.
                RefreshDatagrid();
                MessageDispatcher.Show("XML's gerados", 
                                       string.Format("{0} XML's gerados novamente.", count), MessageButton.OK,
                                       MessageImage.Information);
            }
            catch (System.Exception ex)
            {
                // An exception stops the loop; sales regenerated before it stay regenerated, and
                // their count is not reported.
                MessageDG.ShowError(this, "Erro", ex.Message);
                return;
            }
        }

        /// <summary>
        /// Carta de correção
        /// </summary>
        /// <param name="button">button</param>
        private void CorrectionLetterButtonClicked(XDctrButtonWT button)
        {
            // Only runs with exactly one selected row; any other selection count does nothing and
            // shows nothing.
            if (this._currentList != null && this._currentList.Count > 0 && this.datagrid.SelectedItems.Count == 1)
            {
                foreach (BRExtractBE selected in this.datagrid.SelectedItems)
                {
                    if (selected != null)
                    {
                        // Looked up before the confirmation, by the access key with "NFe" removed.
                        SalesNFCeBE sale = _salesNFceProvider.Get(selected.AccessKey.Replace("NFe", ""));
                        if (MessageDG.ShowQuestionYesNo(this, "Carta de correção", "Pretende gerar uma carta de correção desta nota?\n[chNFe: " + selected.AccessKey + "]") == MessageDG.MessageResponse.Yes)
                        {
                            // reason stays null unless the dialog returns Accept, so cancelling
                            // the dialog sends nothing.
                            String reason = null;
                            CorrectionLetterUI cartaCorrecao = new CorrectionLetterUI("Carta de correção - Nota nº " + selected.Number.ToString(), this);


                            if (cartaCorrecao.Run() == (int)ResponseType.Accept)
                            {
                                reason = cartaCorrecao.ReasonText;
                            }

                            // An accepted dialog with empty reason text also sends nothing.
                            if (!string.IsNullOrEmpty(reason))
                            {
                                try
                                {
                                    // true reports delivery to the tax authority, false shows a
                                    // warning, and an exception shows its message.
                                    if (_nfeManager.CorrectionLetter(sale, reason))
                                    {
                                        MessageDG.ShowSuccess(this, "Carta de correção", "A carta de correção foi entregue à fazenda com sucesso!");
                                    }
                                    else
                                    {
                                        MessageDG.ShowExclamation(this, "Carta de correção", "Não é possível entregar a carta de correção!");
                                    }
                                }
                                catch(System.Exception ex)
                                {
                                    MessageDG.ShowError(this, "Carta de correção", ex.Message);
                                }
                            }
                        }
                    }
                }
            }
        }

        private void ArchiveButtonClicked(XDctrButtonWT button)
        {
            // Only NFCe is handled; other types do nothing, not even a refresh.
            try
            {
                if (docType == BRDocumentType.NFCe)
                {
                    if (this._currentList != null && this._currentList.Count > 0)
                    {
                        // For each selected sale: Waiting becomes Archived, Archived becomes
                        // Waiting, and NotAutorized becomes Waiting with TryCount reset to 1.
                        foreach (BRExtractBE selected in this.datagrid.SelectedItems)
                        {
                            if (selected != null)
                            {
                                SalesNFCeBE sale = _salesNFceProvider.Get(selected.AccessKey.Replace("NFe", ""));
                                if (sale != null)
                                {
                                    if (sale.Status == BRFiscalDocumentStatus.Waiting)
                                    {
                                        sale.Status = BRFiscalDocumentStatus.Archived;
                                    }
                                    else if (sale.Status == BRFiscalDocumentStatus.Archived)
                                    {
                                        sale.Status = BRFiscalDocumentStatus.Waiting;
                                    }
                                    else if (sale.Status == BRFiscalDocumentStatus.NotAutorized)
                                    {
                                        sale.Status = BRFiscalDocumentStatus.Waiting;
                                        sale.TryCount = 1;
                                    }
                                    // Saved for every sale found, including those whose status
                                    // matched none of the branches and is unchanged.
                                    _salesNFceProvider.Save(sale);
                                }
                            }
                        }
                    }
                    // Reloads so the status filter is reapplied to the changed statuses.
                    RefreshDatagrid();
                }
            }
            catch (System.Exception ex)
            {
                MessageDG.ShowError(this, "Erro", ex.Message);
            }
        }

        /// <summary>
        /// Botão print 
        /// </summary>
        /// <param name="button"></param>
        private void PrintButtonClicked(XDctrButtonWT button)
        {
            // Prints only when exactly one row is selected; otherwise nothing happens.
            if (this._currentList != null && this._currentList.Count > 0 && this.datagrid.SelectedItems.Count() == 1)
            {
                DocumentHeaderProvider provider = new DocumentHeaderProvider();

                foreach (BRExtractBE selected in this.datagrid.SelectedItems)
                {

                    // The header is looked up in the active table first, then in the canceled
                    // table.
                    DocumentHeaderBE selectedDocHeader = provider.Get(selected.Guid, "documentsheaders");
                    if (selectedDocHeader == null) selectedDocHeader = provider.Get(selected.Guid, "docheaderscanceled");
                    // To print the relations order
                    var proivder = new DocumentReferenceProvider();
                    // Relations come from document references when any exist; otherwise the
                    // relations provider is queried by number, series and type.
                    List<DocumentReferenceBE> relations = proivder.GetAllForDocument(selectedDocHeader.Guid);
                    if(relations != null && relations.Count>0)
                    {
                        selectedDocHeader.RelationDocumentsList = new List<DocumentsRelationsBE>();
                        foreach (DocumentReferenceBE reference in relations)
                        {
                            DocumentsRelationsBE relation = new DocumentsRelationsBE();
                            // A reference without an origin leaves the related fields at their
                            // defaults.
                            if (reference.OriginDocIdentifier != null)
                            {
                                relation.RelatedDocumentTypeId = reference.OriginDocIdentifier.TypeEntity.Id;
                                relation.RelatedSerieId = reference.OriginDocIdentifier.Series;
                                relation.RelatedNumber = reference.OriginDocIdentifier.Number;
                                relation.RelatedKeyId = reference.OriginDocIdentifier.TypeEntity.KeyId;
                                relation.RelatedCreationDate = reference.OriginDocIdentifier.CreationDate;
                            }
                            // The destination side of each reference supplies the document's own
                            // type, series and number.
                            relation.DocumentTypeId = reference.DestinationDocIdentifier.TypeEntity.Id;
                            relation.SerieId = reference.DestinationDocIdentifier.Series;
                            relation.Number = reference.DestinationDocIdentifier.Number;
                            // Deduplicated by related type, series and number, so two references
                            // to the same origin document give one entry.
                            if (!selectedDocHeader.RelationDocumentsList.Exists(x => x.RelatedDocumentTypeId == relation.RelatedDocumentTypeId && x.RelatedSerieId == relation.RelatedSerieId && x.RelatedNumber == relation.RelatedNumber))
                                selectedDocHeader.RelationDocumentsList.Add(relation);
                        }
                    }
                    else
                        selectedDocHeader.RelationDocumentsList = new DocumentsRelationsProvider().GetAllForDocument(selectedDocHeader.Number, selectedDocHeader.SerieId, selectedDocHeader.DocumentTypeId);

                    // Bodies come from the canceled table when the header is marked Deleted,
                    // otherwise from the active table.
                    var documentBodyList = new SalesDocumentProvider().GetAllDocumentBodyOf(selectedDocHeader.DocumentTypeId, selectedDocHeader.SerieId, selectedDocHeader.Number, selectedDocHeader.Deleted ? "DocBodysCanceled" : "DocumentsBodys");
                    // Single requires exactly one configured document type with this id.
                    var currentDocumentTypeObject = GlobalVars.GlobalListXConfigDocumentsTypes.Single(d=>d.Id == selectedDocHeader.DocumentTypeId);
                    var currentDocumentSerieObject = new DocumentSeriesProvider().Get(selectedDocHeader.SerieId);
                    // Print system type 1 prints through a report; every other value goes through
                    // XCPrintSystem.PrintFunctionFCONTA.
                    if (currentDocumentTypeObject.PrintSystemType == 1)
                    {
                        try
                        {
                            var reportXdProvider = new ReportProvider();
                            // Takes the last visible report for this terminal named "FCONTA,"
                            // followed by the document type's KeyId; reportBE is null when none
                            // matches.
                            var reportBE = reportXdProvider.GetAll(IniFile.Terminal).LastOrDefault(r => r.Name.Equals("FCONTA," + currentDocumentTypeObject.KeyId) && r.Visible);
                            // NFe prints through PrintNFE with its sale record, NFSe passes its
                            // sale to Print, and every other type passes null instead of a sale.
                            if (docType == BRDocumentType.NFE)
                            {
                                var nfce = _salesNFceProvider.Get(selected.AccessKey.Replace("NFe", ""));
                                SyvoVansUtil.PrintNFE(selectedDocHeader, nfce);
                            }
                            else if (docType == BRDocumentType.NFSe)
                            {
                                var nfce = _salesNFceProvider.Get(selected.AccessKey.Replace("NFe", ""));
                                SyvoVansUtil.Print(reportBE, selectedDocHeader, documentBodyList, currentDocumentTypeObject, currentDocumentSerieObject, true, null, false, nfce, false, false);
                            }
                            else
                            {
                                SyvoVansUtil.Print(reportBE, selectedDocHeader, documentBodyList, currentDocumentTypeObject, currentDocumentSerieObject, true, null, false, null, false, false);
                            }
                        }
                        catch (Exception ex)
                        {
                            // The error is shown and then logged.
                            MessageDG.ShowError(this, "", ex.Message.ToString());
                            Log.Write(ex);
                        }
                    }
                    else
                    {
                        try
                        {
                            // Canceled documents print from the canceled tables with a translated
                            // label and the flag set to true; active ones use the normal tables
                            // with an empty label.
                            if (selectedDocHeader.Deleted)
                            {
                                XCPrintSystem.PrintFunctionFCONTA(IniFile.Terminal, 
                                                                selectedDocHeader, 
                                                                documentBodyList,
                                                                0,
                                                                0,
                                                                "DocBodysCanceled",
                                                                Language.Translate(5040), true,
                                                                "DocHeadersCanceled",
                                                                currentDocumentSerieObject,
                                                                currentDocumentTypeObject,
                                                                SaleZoneAreaObjectBO.GetInstance().DbSelect(selectedDocHeader.SaleZoneAreaObjectId),
                                                                MainWindow.GetUserOnGlobalListEmployee(GlobalVars.GlobalEmployeeNumber),
                                                                GlobalVars.GlobalListEntity.FirstOrDefault(x => (x as RalnoRa.Entities.Account).KeyId == selectedDocHeader.EntityKeyId));
                            }
                            else
                            {
                                XCPrintSystem.PrintFunctionFCONTA(IniFile.Terminal, 
                                                                    selectedDocHeader, 
                                                                    documentBodyList, 
                                                                    0, 
                                                                    0, 
                                                                    "DocumentsBodys", 
                                                                    "", false,
                                                                    "DocumentsHeaders",
                                                                    currentDocumentSerieObject,
                                                                    currentDocumentTypeObject,
                                                                    SaleZoneAreaObjectBO.GetInstance().DbSelect(selectedDocHeader.SaleZoneAreaObjectId),
                                                                    MainWindow.GetUserOnGlobalListEmployee(GlobalVars.GlobalEmployeeNumber),
                                                                    GlobalVars.GlobalListEntity.FirstOrDefault(x => (x as RalnoRa.Entities.Account).KeyId == selectedDocHeader.EntityKeyId));
                            }
                        }
                        catch (Exception ex)
                        {
                            // Errors on this branch are shown but not logged.
                            MessageDG.ShowError(this, "", ex.Message.ToString());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Imprimir resumo SAT
        /// </summary>
        /// <param name="button"></param>
        private void PrintSummaryButtonClicked(XDctrButtonWT button)
        {
            // Only SAT has a summary print; for other types the click does nothing.
            if (this.docType == BRDocumentType.SAT)
            {
                if (this._currentList != null && this._currentList.Count > 0)
                {
                    // The first table holds the loaded rows; the second has a single row with the
                    // total label's exact text, so the printed total matches what the window
                    // shows, including the note count.
                    DataTable extract = this._currentList.ToDataTable();
                    DataTable total = new DataTable("Total");
                    total.Columns.Add("Total", typeof (string));
                    DataRow totalRow = total.NewRow();
                    totalRow[0] = this.labelTotal.LabelProp;
                    total.Rows.Add(totalRow);

                    var tables = new[] { extract, total };
                    // The date range goes to the template as yyyy-MM-dd variables.
                    var printerVars = new List<PrinterVars>
                                          {
                                              new PrinterVars("INITIALDATE",
                                                              comboInitialDate.Value.ToString("yyyy-MM-dd")),
                                              new PrinterVars("FINALDATE",
                                                              comboFinalDate.Value.ToString("yyyy-MM-dd")),
                                          };
                    try
                    {
                        // The summary layout comes from the extrato_sat_resumo.dok template for
                        // this terminal.
                        XCPrintSystem.PrintFunctionPRINTDOK(IniFile.Terminal, "extrato_sat_resumo.dok", null, printerVars, tables);
                    }
                    catch (Exception ex)
                    {
                        MessageDG.ShowExclamation(this, Constant.ApplicationName, ex.Message);
                       return;
                    }
                }
                else
                {
                    // Shown when nothing is loaded, so the user knows why nothing printed.
                    MessageDG.ShowExclamation(this, Constant.ApplicationName, "Não estão disponíveis dados para imprimir.");
                }
            }
        }

        /// <summary>
        ///  Exportar para PDF
        /// </summary>
        /// <param name="button"></param>
        private void ExportToPDFButtonClicked(XDctrButtonWT button)
        {
            // Returns silently for NFSe or when nothing is loaded.
            if (_currentList == null || _currentList.Count <= 0 || docType == BRDocumentType.NFSe)
            {
                return;
            }

            try
            {
                // The suggested file name ends in the enum name, for example "Relatório NFCe".
                string name = string.Format("Relatório {0}", this.docType);
                string path = PathDialog.SaveFile(this, null, name, "pdf");
                // A null or empty path means the save dialog was cancelled.
                if (string.IsNullOrEmpty(path))
                {
                    return;
                }
                var pdfGenerator = BRDocumentGeneratorFactory.Create(docType);
                var initialDate = comboInitialDate.Value;
                var finalDate = comboFinalDate.Value;
                // The export is built by the generator from the date range and the status index,
                // not from the grid rows or the selection; the combo order must match the enum for
                // the cast to give the intended status.
                BRExtractDocumentStatus status = (BRExtractDocumentStatus) comboStatus.Active;
                pdfGenerator.ExportToPDF(initialDate, finalDate, path, status);
            
                SyvoVansUtil.PrintOrViewPdf(false, path);
                MessageDG.ShowSuccess(this, Constant.ApplicationName, "Ficheiro PDF exportado com sucesso.");
            }
            catch (Exception ex)
            {
                // The exception is logged, and the user only sees a generic failure message.
                Log.Write(ex);
                MessageDG.ShowExclamation(this, Constant.ApplicationName, "Não foi possível exportar o ficheiro PDF.");
            }
        }

        /// <summary>
        /// Botao para visualizar o XML
        /// </summary>
        /// <param name="button"></param>
        protected void OpenFolderButtonClicked(XDctrButtonWT button)
        {
            // Collects the XML files of the selected NFCe, NFSe or NFe rows and shows them in the
            // file explorer; SAT does nothing.
            try
            {
                if(docType == BRDocumentType.NFCe || docType == BRDocumentType.NFE || docType == BRDocumentType.NFSe)
                {
                    if (this._currentList != null && this._currentList.Count > 0 && this.datagrid.SelectedItems.Count > 0)
                    {
                        List<string> xmls = new List<string>();
                        DocumentHeaderProvider provider = new DocumentHeaderProvider();
                        foreach (BRExtractBE selected in this.datagrid.SelectedItems)
                        {      
                            // The header is looked up in the active table first, then in the
                            // canceled table, as in printing.
                            DocumentHeaderBE selectedDocHeader = provider.Get(selected.Guid, "documentsheaders");
                            if (selectedDocHeader == null) selectedDocHeader = provider.Get(selected.Guid, "docheaderscanceled");

                            // The sale record, which may be null, is passed along with the header
                            // to build the file name.
                            SalesNFCeBE selectedNfce = _salesNFceProvider.Get(selected.AccessKey.Replace("NFe", ""));                         

                            if (selectedDocHeader != null)
                            {
                                string path;
                                // First candidate by type: NFCe procNFe.xml under NFCePath, NFSe
                                // NFSe.xml under NFSePath, NFe procNFe.xml under NFePath.
                                if (docType == BRDocumentType.NFCe)
                                {
                                    path = System.IO.Path.Combine(SalesNFCeBE.NFCePath, SalesNFCeBE.GetFileNameBaseFrom(selectedDocHeader, selectedNfce, "procNFe.xml"));
                                }
                                else if (docType == BRDocumentType.NFSe)
                                {
                                    path = System.IO.Path.Combine(SalesNFCeBE.NFSePath, SalesNFCeBE.GetFileNameBaseFrom(selectedDocHeader, selectedNfce, "NFSe.xml"));
                                }
                                else
                                {
                                    path = System.IO.Path.Combine(SalesNFCeBE.NFePath, SalesNFCeBE.GetFileNameBaseFrom(selectedDocHeader, selectedNfce, "procNFe.xml"));
                                }
                                if (File.Exists(path))
                                {
                                    xmls.Add(path);
                                }
                                else
                                {
                                    // Fallback candidate when the first file is missing: NFe.xml
                                    // for NFCe and NFe, Consulta.xml for NFSe.
                                    if (docType == BRDocumentType.NFCe)
                                    {
                                        path = System.IO.Path.Combine(SalesNFCeBE.NFCePath, SalesNFCeBE.GetFileNameBaseFrom(selectedDocHeader, selectedNfce, "NFe.xml"));
                                    }
                                    else if (docType == BRDocumentType.NFSe)
                                    {
                                        path = System.IO.Path.Combine(SalesNFCeBE.NFSePath, SalesNFCeBE.GetFileNameBaseFrom(selectedDocHeader, selectedNfce, "Consulta.xml"));
                                    }
                                    else
                                    {
                                        path = System.IO.Path.Combine(SalesNFCeBE.NFePath, SalesNFCeBE.GetFileNameBaseFrom(selectedDocHeader, selectedNfce, "NFe.xml"));
                                    }
                                    if (File.Exists(path))
                                    {
                                        xmls.Add(path);
                                    }
                                }
                            }
                        }
                        // Only files that exist are passed on; if none exist, nothing is opened
                        // and no message is shown.
                        if(xmls.Count!=0) ShowSelectedInExplorer.FilesOrFolders(xmls.ToArray());
                    }
                    else
                    {
                        MessageDG.ShowInfo(this, "Ver XML", "Por favor selecione um ou mais documentos.");
                    }
                }
            }
            catch(System.Exception ex)
            {
                MessageDG.ShowError(this, "Erro", ex.Message);
            }
        }
        /// <summary>
        /// Botao para consulta online
        /// </summary>
        /// <param name="button"></param>
        protected void ViewOnlineButtonClicked(XDctrButtonWT button)
        {
            try
            {
                // Opens the online lookup page for exactly one selected NFCe, NFSe or NFe row.
                if (docType == BRDocumentType.NFCe || docType == BRDocumentType.NFSe || docType == BRDocumentType.NFE)
                {
                    if (this._currentList != null && this._currentList.Count > 0 && this.datagrid.SelectedItems.Count == 1)
                    {
                        foreach (BRExtractBE selected in this.datagrid.SelectedItems)
                        {
                            if (selected != null)
                            {
                                if (docType == BRDocumentType.NFCe)
                                {
                                    SalesNFCeBE selectedNfce = _salesNFceProvider.Get(selected.AccessKey.Replace("NFe", ""));
                                    if (selectedNfce != null && !string.IsNullOrEmpty(selectedNfce.QRCode))
                                    {
                                        // For NFCe, the stored QR code content is passed directly
                                        // to Process.Start, which opens it in the default handler.
                                        Process.Start(selectedNfce.QRCode);
                                    }
                                    else
                                    {
                                        MessageDG.ShowError("Erro", "Nota fiscal não encontrada na base de dados.");
                                    }
                                }
                                else if (docType == BRDocumentType.NFSe)
                                {
                                    SalesNFCeBE selectedNfce = _salesNFceProvider.Get(selected.AccessKey.Replace("NFe", ""));
                                    if (selectedNfce != null && !string.IsNullOrEmpty(selectedNfce.AccessKey))
                                    {
                                        // The NFSe access key is split on '-': element 1 is the
                                        // note number and element 2 the verification code, so
                                        // "a-123-XY" gives number 123 and code XY; a key without
                                        // '-' raises an exception whose text the outer catch
                                        // shows.
                                        var services = selectedNfce.AccessKey.Split('-');
                                        if (services.Count() <= 1)
                                        {
                                            throw new Exception("Não tem na base de dados uma chave NFe associada a esta NFSe. É possível que esteja a utilizar o servidor de homologação.");
                                        }
                                        // Opens the municipal lookup page with the number, the
                                        // configured CPF/CNPJ and the code, then shows the same
                                        // values in case the page asks for them.
                                        Process.Start("https://nfe.prefeitura.sp.gov.br/contribuinte/notaprint.aspx?nf=" + services[1] + "&inscricao=" + GlobalVars.GlobalBrazilFiscalConfig.CPFOrCNPJ + "&verificacao=" + services[2]);
                                        MessageDG.ShowInfo(this, "Consulta online", "Se lhe for solicitado, introduza os seguintes dados:\n\nCPF/CNPJ: " 
                                                                        + GlobalVars.GlobalBrazilFiscalConfig.CPFOrCNPJ 
                                                                        +"\nNúmero da nota: " + services[1] 
                                                                        + "\nCódigo de verificação: " + services[2] + "\n");

                                    }
                                    else
                                    {
                                        MessageDG.ShowError("Erro", "Nota fiscal não encontrada na base de dados.");
                                    }
                                }
                                else if (docType == BRDocumentType.NFE)
                                {                                    
                                    SalesNFCeBE selectedNfce = _salesNFceProvider.Get(selected.AccessKey.Replace("NFe", ""));
                                    if (selectedNfce != null && !string.IsNullOrEmpty(selectedNfce.AccessKey))
                                    {
                                        // For NFe, the stored access key is appended to the
                                        // national query page address.
                                        Process.Start("http://www.nfe.fazenda.gov.br/portal/consultaRecaptcha.aspx?tipoConsulta=completa&tipoConteudo=XbSeqxE8pl8=&nfe=" 
                                            + selectedNfce.AccessKey);  
                                    }
                                    else
                                    {
                                        MessageDG.ShowError("Erro", "Nota fiscal não encontrada na base de dados.");
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Shown for any selection other than exactly one row.
                        MessageDG.ShowInfo(this, "Ver XML", "Por favor selecione um documento.");
                    }
                }
            }
            catch (System.Exception ex)
            {
                MessageDG.ShowError(this, "Erro", ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// Returns SAT XML for a row: the sale XML built from its header and bodies, or the
        /// cancellation data fetched by access key when the row is Canceled. isSale is false only
        /// in that canceled case; non-SAT types and any logged exception give an empty string with
        /// isSale true.
        /// </summary>
        private string GetSATXml(BRExtractBE selected, out bool isSale)
        {
            if(docType == BRDocumentType.SAT)
            {
                try
                {
                    DocumentHeaderProvider provider = new DocumentHeaderProvider();
                    // The header is found by number, series and type in the active headers table
                    // only.
                    DocumentHeaderBE selectedDocHeader = provider.Get(selected.Number, selected.SerieId, selected.DocumentTypeId, "DocumentsHeaders");

                    var documentBodyList = new SalesDocumentProvider().GetAllDocumentBodyOf(selectedDocHeader.DocumentTypeId, selectedDocHeader.SerieId, selectedDocHeader.Number, "DocumentsBodys");
                    SatFiscalManager satManager = new SatFiscalManager();
                    string xml;
                    // Every status except Canceled is treated as a sale.
                    isSale = !(selected.Status == BRFiscalDocumentStatus.Canceled);
                    if(isSale)
                    {
                        xml = satManager.GetXML(selectedDocHeader, documentBodyList);
                    }
                    else
                    {
                        xml = satManager.GetCancellationData(selected.AccessKey);
                    }
                    return xml;
                }
                catch(Exception ex)
                {
                    Log.Write(ex);
                }
            }
            isSale = true;
            return string.Empty;
        }

        #endregion

        /// <summary>
        /// Rebuilds the title and both button rows for a document type. throughCombo false moves
        /// the combo to match the type; true means the combo already holds the user's choice.
        /// Callers pass this.docType, so the parameter and the field agree, and the code reads
        /// both.
        /// </summary>
        private void SelectedDocType(BRDocumentType documentType, bool throughCombo)
        {
            if(!throughCombo)
            {
                // Uses the same index mapping as OnComboDocTypeChanged; assigning Active can raise
                // Changed and re-enter through that handler.
                if(documentType == BRDocumentType.SAT) comboDocType.Active = 0;
                else if(documentType == BRDocumentType.NFCe) comboDocType.Active = 1;
                else if(documentType == BRDocumentType.NFSe) comboDocType.Active = 2;
                else if(documentType == BRDocumentType.NFE) comboDocType.Active = 3;
            }
            // The title follows the combo index; an index outside 0 to 3 leaves the title
            // unchanged.
            switch (comboDocType.Active)
            {
                case 0:
                    FormLabelTitle.Text = "Extrato SAT";
                    break;
                case 1:
                    FormLabelTitle.Text = "Extrato NFCe";
                    break;
                case 2:
                    FormLabelTitle.Text = "Extrato NFSe";
                    break;
                case 3:
                    FormLabelTitle.Text = "Extrato NFe";
                    break;
            }

            
           // Every child is removed from the three rows, so each call starts empty and old buttons
           // and their handlers are dropped before new ones are added.
           hboxLineButtons1.Foreach((c) => hboxLineButtons1.Remove(c));
           hboxTotal.Foreach((c) => hboxTotal.Remove(c));
           hboxLineButtons2.Foreach((c) => hboxLineButtons2.Remove(c));
           

            
            XDctrButtonWT buttonSelectAll = GetNewButton("Selecionar todos", -1, ButtonType.SELECT_ALL);
            // Selects every row in the grid.
            buttonSelectAll.Clicked += (a) => this.datagrid.MultiSelectionSelectAllItems(true);

            hboxLineButtons1.PackStart(buttonSelectAll, false, false, 3);
            
            
            // Archive / unarchive is only offered for NFCe, matching ArchiveButtonClicked's own
            // NFCe check.
            if (docType == BRDocumentType.NFCe)
            {
                
                XDctrButtonWT buttonArchive = GetNewButton("Arquivar / Desarquivar", -1, ButtonType.ARCHIVE);
                buttonArchive.Clicked += ArchiveButtonClicked;
                hboxLineButtons1.PackStart(buttonArchive, false, false, 3);
            }

            // The correction letter is only offered for NFe and goes through the NFe manager.
            if (docType == BRDocumentType.NFE)
            {
                XDctrButtonWT buttonCorRecLetter = GetNewButton("Carta de correção", -1, ButtonType.ARCHIVE);
                buttonCorRecLetter.Clicked += CorrectionLetterButtonClicked;
                buttonCorRecLetter.SetSizeRequest(180, 45);
                hboxLineButtons1.PackStart(buttonCorRecLetter, false, false, 3);
            }



            // The label is created once and kept; the clearing above only detaches it, so it is
            // re-packed on every call.
            if(this.labelTotal == null)
            {
                this.labelTotal = GetNewLabel("Total: R$ 0.00", 300, 0f, true, SkinUtilsUI.Font.FontSize.H2);
                this.labelTotal.Xalign = 1;
            }
            hboxTotal.PackEnd(this.labelTotal, false, false, 0);
            this.labelTotal.Show();
            
            // All buttons are created on every call, but some are only packed for certain types
            // below; unpacked ones are never shown.
            XDctrButtonWT buttonPrint = GetNewButton("Imprimir", -1, ButtonType.PRINT); 
            buttonPrint.Clicked += PrintButtonClicked;
            buttonPrint.SetSizeRequest(157, 45);

            XDctrButtonWT buttonPrintSummary = GetNewButton("Imprimir Resumo", -1, ButtonType.PRINT);
            buttonPrintSummary.Clicked += PrintSummaryButtonClicked;

            XDctrButtonWT buttonEmail = GetNewButton("Enviar ao cliente", -1, ButtonType.SEND);
            buttonEmail.Clicked += this.ButtonEmailCustomer_Clicked;

            XDctrButtonWT buttonExportToPDF = GetNewButton("Exportar PDF", -1, ButtonType.PDF);
            buttonExportToPDF.Clicked += ExportToPDFButtonClicked;
            buttonExportToPDF.SetSizeRequest(180, 45);
            XDctrButtonWT buttonSendToAccounter = GetNewButton("Enviar ao contador", -1, ButtonType.SEND);
            buttonSendToAccounter.Clicked += SendEmailButtonClicked;

            XDctrButtonWT buttonReGenerateXML = GetNewButton("Gerar XML novamente", -1, ButtonType.STAR);
            buttonReGenerateXML.Clicked += ReGenerateXMLButtonClicked;
            buttonReGenerateXML.SetSizeRequest(198, 45);

            XDctrButtonWT buttonViewXML = GetNewButton("Ver XML", -1, ButtonType.I4XTN);
            buttonViewXML.Clicked += OpenFolderButtonClicked;

            XDctrButtonWT buttonZipXML = GetNewButton("Zipar XML's", -1, ButtonType.PDF);
            buttonZipXML.Clicked += OnGenerateZipFilesButtonClicked;
            buttonZipXML.SetSizeRequest(150, 45);

            XDctrButtonWT buttonViewOnline = GetNewButton("", -1, ButtonType.WEB);
            buttonViewOnline.Clicked += ViewOnlineButtonClicked;

            // Print and PDF export go in the second row for every type; ExportToPDFButtonClicked
            // itself ignores NFSe.
            hboxLineButtons2.PackStart(buttonPrint, false, false, 3);
            if (docType == BRDocumentType.SAT)
            {
                // The summary print is only packed for SAT, the one type its handler handles.
                hboxLineButtons2.PackStart(buttonPrintSummary, false, false, 3);
            }
            hboxLineButtons2.PackStart(buttonExportToPDF, false, false, 3);
            // Email to the customer is offered for every type except NFSe.
            if (documentType != BRDocumentType.NFSe)
            {
                hboxLineButtons1.PackStart(buttonEmail, false, false, 3);
            }
            // Send to accounting is offered for every type.
            hboxLineButtons1.PackStart(buttonSendToAccounter, false, false, 3);

            // More options opens a window for the current type and is offered only for NFCe and
            // NFe.
            if(docType == BRDocumentType.NFCe || docType == BRDocumentType.NFE)
            {                
                // nova opcao mais
                XDctrButtonWT buttonMore = GetNewButton("Mais opções", -1, ButtonType.AFFECT);
                buttonMore.SetSizeRequest(112, 45);
                buttonMore.Clicked += (a) =>
                {
                    CommonFormUI moreUi = new BRExtractMoreUI(this, docType);
                    moreUi.ShowAll();
                };
                hboxLineButtons1.PackStart(buttonMore, false, false, 3);
            }
            
            // NFCe and NFe get regenerate, view XML, zip and online lookup; NFSe gets the same
            // without zip; only these types show the status combo.
            if(documentType == BRDocumentType.NFCe ||
                documentType == BRDocumentType.NFE)
            {
                hboxLineButtons2.PackStart(buttonReGenerateXML, false, false, 3);
                hboxLineButtons2.PackStart(buttonViewXML, false, false, 3);
                hboxLineButtons2.PackStart(buttonZipXML, false, false, 3);
                hboxLineButtons2.PackStart(buttonViewOnline, false, false, 3);
                this.comboStatus.Show();
            }
            else if(documentType == BRDocumentType.NFSe)
            {
                hboxLineButtons2.PackStart(buttonReGenerateXML, false, false, 3);
                hboxLineButtons2.PackStart(buttonViewXML, false, false, 3);
                hboxLineButtons2.PackStart(buttonViewOnline, false, false, 3);
                this.comboStatus.Show();
            }
            else
            {
                // SAT hides the status filter, matching RefreshDatagrid, which ignores it for SAT.
                this.comboStatus.Hide();
            }
        }


        #region Email To Customer
        /// <summary>
        /// Envia email ao cliente.
        /// </summary>
        /// <param name="button"></param>
        private void ButtonEmailCustomer_Clicked(XDctrButtonWT button)
        {
            // Builds a zip of XMLs and PDFs for the selected rows and opens the send window.
            // Steps: check for a running send and internet access, check email settings, check the
            // selection, resolve a save folder, find each XML, generate a PDF per found XML,
            // report failures, zip, send.
            var canSendEmailResponse = this.CanSendEmail(BRFiscalDocumentEmailService.SendFiscalDocumentsFilesToCustomersProcessId);
            if (!canSendEmailResponse.Success)
            {
                canSendEmailResponse.ShowErrorMessage();
                return;
            }
            try
            {
                //Busca selecionados na lista.
                BRExtractXMLPathFinder finder = new BRExtractXMLPathFinder();
                var selectedList = this.datagrid.SelectedItems;
                // Stops early when the email settings for sending fiscal documents to customers
                // are missing.
                if (!new HtmlMailingEngine(FunctionsMailling.FiscalDocumentsToCustomers, null).IsEmailConfigured())
                {
                    MessageDG.ShowError(Language.Translate(65), "Configuração de email não encontrada, verifique se as configurações de email para envio de arquivos ao cliente estão configuradas.");
                    return;
                }

                // Stops when nothing is selected.
                if (!this.datagrid.SelectedItems.Any() || datagrid == null)
                {
                    MessageDG.ShowExclamation(this, Language.Translate(63),
                        "Nenhum documento foi selecionado, selecione o(s) documento(s) que deseja enviar.");
                    return;
                }
                // The save folder depends on the document type; on failure its first error is
                // shown.
                var savePathFinderResponse = finder.GetXmlSaveLocationPath(docType);
                if (!savePathFinderResponse.Success)
                {
                    MessageDispatcher.ViewMessage(savePathFinderResponse.MessageType, Language.Translate(63),
                                                  savePathFinderResponse.ErrorList.FirstOrDefault());
                    return;
                }
                string saveLocationPath = savePathFinderResponse.ResponseData;

                // ZipFiles joins folder and file name with no separator, so the folder must end in
                // a backslash, for example "C:\out" becomes "C:\out\".
                if (!saveLocationPath.EndsWith(@"\"))
                {
                    saveLocationPath += @"\";
                }

                // One response per selected row; only successful ones go on to PDF generation.
                List<FunctionResponseExtension<string>> xmlPathFinalResponses = new BRResponseManager().GetXmlResponses(selectedList, docType);
                List<FunctionResponseExtension<string>> xmlPathReponsesWithSuccess = xmlPathFinalResponses.Where(x => x.Success).ToList();


                var  pdfGenerator = BRDocumentGeneratorFactory.Create(docType);

                List<BRExtractXMLPathFinderResponse> pdfGenerateResults = new List<BRExtractXMLPathFinderResponse>();

                foreach (var pdfPathResponse in xmlPathReponsesWithSuccess)
                {
                    var response =
                        pdfGenerator.Generate(pdfPathResponse.Document, pdfPathResponse.ResponseData, saveLocationPath);
                    pdfGenerateResults.Add(response);
                }

                var successfulGeneratedPdfs = pdfGenerateResults.Where(response => response.Success).ToList();

                List<string> pdfFilePaths = successfulGeneratedPdfs.Select(pdfResponse => pdfResponse.ResponseData).ToList();

                // XML and PDF responses are combined so one message covers failures from both
                // steps.
                List<FunctionResponseExtension<string>> allRepsonses = new List<FunctionResponseExtension<string>>();
                allRepsonses.AddRange(xmlPathFinalResponses);
                allRepsonses.AddRange(pdfGenerateResults);

                string errormessages = new BRResponseManager().GetErrorResponsesMessage(allRepsonses);

                List<string> xmlFilePaths = new List<string>();
                // The XML list is built from the successful PDFs only, matching each back to its
                // row by reference, so every zipped XML has its PDF. For example, with 3 rows, 1
                // missing XML and 1 failed PDF, one XML and one PDF are zipped and both failures
                // feed the message.
                foreach (var pdfresponse in successfulGeneratedPdfs)
                {
                    var relatedData = xmlPathReponsesWithSuccess.Where(response => response.Document == pdfresponse.Document).Select(r => r.ResponseData).FirstOrDefault();
                    xmlFilePaths.Add(relatedData);
                }

                // If nothing survived both steps, the errors are shown and nothing is zipped.
                if (!xmlFilePaths.Any())
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Exclamation, Language.Translate(65), "Os arquivos selecionados encontraram problemas." + "\n" + " " + "\n" + errormessages);
                    return;
                }

                // Partial success asks whether to continue; No stops before zipping.
                if (!string.IsNullOrEmpty(errormessages))
                {
                    MessageResult messageResult = MessageDispatcher.Show("Alguns arquivos encontraram problemas:" + "\n" + " " + "\n" + errormessages + "\n" + " " + "\n" + "Deseja continuar?"
                                                                    , "Aviso", MessageButton.YesNo);
                    if (messageResult == MessageResult.No)
                        return;
                }
                
                // ZipFiles deletes the generated PDFs afterwards, whether or not zipping succeeds.
                string zippedFilePath = this.ZipFiles(saveLocationPath, xmlFilePaths, pdfFilePaths);

                BRExtractSendEmailUI BRSendEmailUI = new BRExtractSendEmailUI(this, zippedFilePath, _brFiscalDocumentEmailService);
                // The zip file is deleted once the send window reports the email as sent.
                BRSendEmailUI.EmailSent += this.BrSendEmailUI_EmailSent;
                BRSendEmailUI.ShowAll();
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                // Errors here, including a rethrow from ZipFiles after its own message, are logged
                // and reported with a generic message.
                MessageDG.ShowError(Language.Translate(65), "Erro ao realizar operação.");
            }
        }

        private void BrSendEmailUI_EmailSent(object sender, EmailSentEventArgs events)
        {
            // Removes the temporary zip after sending; an empty path is skipped.
            if (!string.IsNullOrEmpty(events.ZippedFilePath))
            {
                File.Delete(events.ZippedFilePath);
            }
        }

        private string ZipFiles(string saveLocationPath, List<string> XmlPaths, List<string> pdfFilePaths)
        {
            try
            {
                // The timestamp makes the name differ between runs; the result has the form folder
                // + initialMonth.initialYear-finalMonth.finalYear_yyyyMMdd_HHmmss.zip, with months
                // unpadded.
                string strDate = DateTime.Now.ToString("yyyyMMdd_HHmmss");
                string zippedFilePath =
                   string.Format("{0}{1}.{2}-{3}.{4}_{5}.zip", saveLocationPath, comboInitialDate.Value.Month, comboInitialDate.Value.Year, comboFinalDate.Value.Month, comboFinalDate.Value.Year, strDate);

                using (var zip = new ZipFile())
                {
                    // UTF-8 is used for entry names and comments that need more than the default
                    // encoding, such as accented file names.
                    zip.AlternateEncoding = System.Text.Encoding.UTF8;
                    // With directory hierarchy off, XMLs go flat into an "Extrato-XMLs" folder and
                    // PDFs into "Arquivos PDF" inside the archive.
                    zip.AddFiles(XmlPaths, false, "Extrato-XMLs");
                    zip.AddFiles(pdfFilePaths, false, "Arquivos PDF");
                    zip.Comment = "Gerado em " + System.DateTime.Now.ToString("G");
                    zip.Save(zippedFilePath);
                }

                return zippedFilePath;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                MessageDG.ShowError(Language.Translate(65), "Não foi possivel comprimir os ficheiros.");
                // Rethrown after the message, so the caller stops before opening the send window.
                throw;
            }
            finally
            {
                // The PDFs are only zip inputs, so they are deleted on success and failure alike;
                // the XML files are left in place.
                pdfFilePaths.ForEach((string path) =>
                {
                    if (File.Exists(path))
                        File.Delete(path);
                });
            }
        }

        #endregion


        #region Add Callbacks
        /// <summary>
        /// Occurs when the selected document type has changed
        /// </summary>
        private void OnComboDocTypeChanged(object sender, EventArgs e)
        {
            // Maps the combo index to the type with the same order as SelectedDocType; any other
            // index, such as -1, leaves docType unchanged.
            switch (comboDocType.Active)
            {
                case 0:
                    docType = BRDocumentType.SAT;
                    break;
                case 1:
                    docType = BRDocumentType.NFCe;
                    break;
                case 2:
                    docType = BRDocumentType.NFSe;
                    break;
                case 3:
                    docType = BRDocumentType.NFE;
                    break;
            }
            // throughCombo is true because the combo already shows the chosen type.
            SelectedDocType(this.docType, true);
            try
            {
                // Load errors show a generic message, as with the search button.
                RefreshDatagrid();
            }
            catch (Exception)
            {
                MessageDG.ShowError(this, Constant.ApplicationName, "Não foi possível carregar os dados.");
            }   
        }
        #endregion

        #region Status Callbacks
        /// <summary>
        /// Occurs when the selected item has changed
        /// </summary>
        private void OnComboStatusChanged(object sender, EventArgs e)
        {
            // Any status change reloads from the provider and reapplies the filter.
            this.RefreshDatagrid();
        }

        #endregion
        #region Private methods
        /// <summary>
        /// Refreshes the datagrid
        /// </summary>
        private void RefreshDatagrid()
        {
            // Reloads the rows and total for the date range and type, applies the status filter
            // for types other than SAT, rebinds the grid and updates the total label.
            decimal total = 0;
            // The provider returns the rows and their total through the out parameter.
            _currentList = this._extractProvider.GetExtract(this.comboInitialDate.Value, this.comboFinalDate.Value, out total, this.docType);
            if (docType != BRDocumentType.SAT && comboStatus.Active != 0)
            {
                // Iterates backwards so RemoveAt does not shift rows that have not been checked
                // yet.
                for (int i = _currentList.Count - 1; i >= 0; i--)
                {
                    // Filter 1 keeps Autorized and Canceled rows.
                    if (comboStatus.Active == 1 && (_currentList[i].Status != BRFiscalDocumentStatus.Autorized && _currentList[i].Status != BRFiscalDocumentStatus.Canceled))
                    {
                        _currentList.RemoveAt(i);
                    }
                    else if (comboStatus.Active == 2 && _currentList[i].Status != BRFiscalDocumentStatus.Canceled)
                    {
                        _currentList.RemoveAt(i);
                    }
                    else if (comboStatus.Active == 3 && (_currentList[i].Status != BRFiscalDocumentStatus.Waiting && _currentList[i].Status != BRFiscalDocumentStatus.NotAutorized))
                    {
                        _currentList.RemoveAt(i);
                    }
                    else if (comboStatus.Active == 4 && (_currentList[i].Status != BRFiscalDocumentStatus.Archived && _currentList[i].Status != BRFiscalDocumentStatus.NotAutorized))
                    {
                        _currentList.RemoveAt(i);
                    }
                    else if (comboStatus.Active == 5 && _currentList[i].Status != BRFiscalDocumentStatus.NotMade)
                    {
                        _currentList.RemoveAt(i);
                    }
                    else if (comboStatus.Active == 6 && _currentList[i].Status != BRFiscalDocumentStatus.Unknown)
                    {
                        _currentList.RemoveAt(i);
                    }
                }

                // The provider's total covered the unfiltered rows, so it is recomputed from what
                // remains: rows of 10, 20 and 30 filtered down to 10 and 30 give 40.
                total = 0;
                foreach (BRExtractBE entity in _currentList)
                {
                    total += entity.Total;
                }
            }
            
            // The grid is rebound to the new list instance returned by the provider.
            this.datagrid.SetSource(_currentList);
            if(this.labelTotal != null)
            {
                // Produces text such as "Total: R$ 40.00 - 2 notas", with "nota" for a count of
                // one; "0.00" uses the current culture's decimal separator.
                this.labelTotal.LabelProp = "Total: R$ " 
                    + 
                    total.ToString("0.00")
                    + 
                    " - "
                    +
                    this._currentList.Count()
                    +
                    (this._currentList.Count() == 1
                    ? 
                    " nota"
                    : 
                    " notas");
            }
        }
        #endregion

        /// <summary>
        /// Zips the sale and event XMLs of the selected NFCe or NFe rows into a Lote.zip file and
        /// shows it in the file explorer; other types do nothing.
        /// </summary>
        protected void OnGenerateZipFilesButtonClicked(XDctrButtonWT button)
        {
            try
            {
                if(docType == BRDocumentType.NFCe || docType == BRDocumentType.NFE)
                {
                    var xmls = new List<string>();
                    if (this._currentList != null && this._currentList.Count > 0 && this.datagrid.SelectedItems.Count() > 0)
                    {
                        DocumentHeaderProvider provider = new DocumentHeaderProvider();
                        foreach (BRExtractBE selected in this.datagrid.SelectedItems)
                        {
                            // The header is looked up in the active table first, then in the
                            // canceled table.
                            DocumentHeaderBE selectedDocHeader = provider.Get(selected.Guid, "documentsheaders");
                            if (selectedDocHeader == null) selectedDocHeader = provider.Get(selected.Guid, "docheaderscanceled");

                            // Every sale stored under the row's Guid is included, not just the
                            // first.
                            var selectedList = _salesNFceProvider.Get(selected.Guid);
                            if(selectedList!=null)
                            {
                                // For each sale, two candidates are built under NFCePath: the
                                // procNFe.xml file and the procEventoNFe.xml event file.
                                foreach (var selectedNfce in selectedList)
                                {
                                    // Sales
                                    string path = System.IO.Path.Combine(SalesNFCeBE.NFCePath, SalesNFCeBE.GetFileNameBaseFrom(selectedDocHeader, selectedNfce, "procNFe.xml"));
                                    // add is true when the path is already in xmls, so a file
                                    // shared by several sales or rows is zipped once.
                                    bool add = false;
                                    foreach(var xml in xmls)
                                    {
                                        if (xml == path)
                                            add = true;
                                    }
                                    // Missing files are skipped without notice.
                                    if(File.Exists(path) && !add)
                                    {
                                        xmls.Add(path);
                                    }

                                    // Cancellation
                                    path = System.IO.Path.Combine(SalesNFCeBE.NFCePath, SalesNFCeBE.GetFileNameBaseFrom(selectedDocHeader, selectedNfce, "procEventoNFe.xml"));
                                    add = false;
                                    foreach (var xml in xmls)
                                    {
                                        if (xml == path)
                                            add = true;
                                    }
                                    if (File.Exists(path) && !add)
                                    {
                                        xmls.Add(path);
                                    }
                                }
                            }
                        }
                        ZipUtils zp = new ZipUtils();
                        string pathZip;
                        // The zip has a fixed name, in the NFCe folder for NFCe and the NFe folder
                        // for NFe, so each run writes to the same file name.
                        if (docType == BRDocumentType.NFCe)
                        {
                            pathZip = System.IO.Path.Combine(SalesNFCeBE.NFCePath, "Lote.zip");
                        }
                        else
                        {
                            pathZip = System.IO.Path.Combine(SalesNFCeBE.NFePath, "Lote.zip");
                        }
                        // Creates the target folder when it does not exist.
                        if (!Directory.Exists(System.IO.Path.GetDirectoryName(pathZip)))
                            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(pathZip));
                        zp.ZipFiles(xmls.ToArray(), pathZip, ".");

                        // The message gives the full path of the package.
                        MessageDG.ShowInfo(this, "", "Pacote gerado com sucesso.\n\nPoderá encontrá-lo em:\n" + pathZip);

                        //Show file in explorer selected
                        string argument = "/select, \"" + pathZip + "\"";
                        // The /select argument makes Windows Explorer open the folder with the
                        // package highlighted.
                        System.Diagnostics.Process.Start("explorer.exe", argument);
                    }
                    else
                    {
                        // Shown when nothing is selected or nothing is loaded.
                        MessageDG.ShowInfo(this, "Ver XML", "Por favor selecione um ou mais documentos.");
                    }
                }
            }
            catch(System.Exception ex)
            {
                MessageDG.ShowError(this, "Erro", ex.Message);
            }
        }

        /// <summary>
        /// Checks whether an email send with the given process id may start. The response starts
        /// successful with error display enabled, and the first failing check appends its message
        /// and returns at once: first a running background process with the same id, then a failed
        /// internet connection check. Callers read Success and show the message themselves.
        /// </summary>
        private FunctionResponse CanSendEmail(Guid processId)
        {
            var response = new FunctionResponse(true) { CanShowErrorMessage = true };

            if (BackgroundProcessManager.Exists(processId))
            {
                response.AppendError("Um processo de envio de e-mail já está em execução.");
                return response;
            }

            if (!NetworkUtils.CheckForInternetConnection(true))
            {
                response.AppendError("Sem conexão com a internet.");
                return response;
            }

            return response;
        }



    }
}
