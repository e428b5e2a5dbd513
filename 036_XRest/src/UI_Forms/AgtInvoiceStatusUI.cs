/*
 * Builds a modal dialog that lists invoice status records and runs actions on them. Filter widgets
 * (date range, series, document type, category and a checkbox) feed GetDocumentsAnnouncements,
 * which queries AgtTransactionHistoryProvider, copies the rows into the grid and resets the row
 * selection. Row changes in the grid toggle membership in _selectLine. The verify and register
 * actions send either that selection or, when it is empty, every grid row to AgtDocumentManager.
 * The rectify action loads exactly one selected document's lines into the main window's temporary
 * board tables and then closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Gtk;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest.UI_Forms
{
    /// <summary>
    /// Dialog whose layout is built once in the constructor; all later behaviour is driven by the
    /// button, combo and grid event handlers.
    /// </summary>
    public class AgtInvoiceStatusUI: Dialog
    {
        private XDctrDateCalendarWT _initialCalendar;
        private XDctrDateCalendarWT _finalCalendar;
        private XDctrButtonWT _btnRefresh;
        /// <summary>
        /// Rows toggled through the grid's ObjectChange event. It is replaced by a new empty list
        /// on every refresh; when empty, verify and register act on the whole grid instead.
        /// </summary>
        private List<InvoiceStatusData> _selectLine = new List<InvoiceStatusData>();
        private XDctrButtonWT _btnVerifyStatus;
        private XDctrButtonWT _btnRegister;
        private XDctrButtonWT _btnRectify;
        private ComboBoxXD _cmbSeries;
        private ComboBoxXD _cmbDocumentType;
        private ComboBoxXD _cmbCategory;
        /// <summary>
        /// Filled once in MyBuild. Document type combo index i (i &gt; 0) maps to element i - 1,
        /// because index 0 is the leading "all" entry.
        /// </summary>
        private readonly List<RalnoRa.Entities.XConfigDocumentsTypesBE> _docTypesFE = new List<RalnoRa.Entities.XConfigDocumentsTypesBE>();
        private List<InvoiceStatusData> _invoiceStatusList;
        private XDctrListView<InvoiceStatusData> _invoiceStatusGridList;
        /// <summary>
        /// Series shown in the series combo, with the same index offset of one as _docTypesFE.
        /// </summary>
        private List<RalnoRa.Entities.XConfigDocumentsSeriesBE> _seriesFE;
        private XDctrButtonWT _btnClose;
        /// <summary>
        /// Created by each async action when it opens the waiting dialog, and cancelled in that
        /// action's finally block once the call has ended.
        /// </summary>
        private CancellationTokenSource _watingDialogCancelationToken;
        private readonly RalnoRa.Business.AgtDocumentManager _agtInvoiceDocumentManager = new RalnoRa.Business.AgtDocumentManager();
        private readonly MainWindow _mainWindow;
        private CheckButton _chkShowCanceled;
        /// <summary>
        /// Raw result of the last query. Only its Count is read, to decide whether register stays
        /// enabled.
        /// </summary>
        private List<InvoiceStatusData> _statusInfoList = new List<InvoiceStatusData>();
        /// <summary>
        /// The parent must be a MainWindow, since the cast throws InvalidCastException otherwise.
        /// The rectify flow later writes board, customer and item state into that window.
        /// </summary>
        public AgtInvoiceStatusUI(Window parent)
        {
            _mainWindow = (MainWindow) parent;
            Decorated = false;
            TransientFor = parent;
            WindowPosition = WindowPosition.CenterAlways;
            Modal = true;

            // The widget tree has to exist before ShowAll, which realizes it; the filter strip's
            // Realized handler runs at that point.
            MyBuild();
            ShowAll();
        }

        private void MyBuild()
        {
            Label pageTitleLabel = CreateWhiteLabel("Consultar Estado das Faturas", 0.5f, "#FFFFFF");
            Label initialDateLabel = CreateWhiteLabel(RalnoRa.Utils.Localization.Language.Translate(33568), 0, "#000000");
            Label finalDateLabel = CreateWhiteLabel(RalnoRa.Utils.Localization.Language.Translate(33569), 0, "#000000");
            Label seriesLabel = CreateWhiteLabel(RalnoRa.Utils.Localization.Language.Translate(33514), 0, "#000000");
            Label documentTypeLabel = CreateWhiteLabel(RalnoRa.Utils.Localization.Language.Translate(31021), 0, "#000000");
            Label categoryLabel = CreateWhiteLabel(RalnoRa.Utils.Localization.Language.Translate(39088), 0, "#000000");
            initialDateLabel.Xalign = 0.0f;
            finalDateLabel.Xalign = 0.0f;
            seriesLabel.Xalign = 0.0f;
            documentTypeLabel.Xalign = 0.0f;
            categoryLabel.Xalign = 0.0f;

            VBox mainVBox = new VBox(false, 5);
            VBox topVBox = new VBox(false, 10);
            VBox mainView = new VBox(false, 10);
            HBox mainHBox = new HBox(false, 10);
            Fixed fixedWindow = new Fixed();

            if (IniFile.ScreenMode.ToUpper() == "FULLSCREEN")
                Fullscreen();

            SetSizeRequest(ViewUtils.scale(1024), ViewUtils.scaleHeight(768));
            SkinUtilsUI.Background.SetFixedBackgroundColor(fixedWindow, ViewUtils.scale(1024),
                ViewUtils.scaleHeight(768));
            SkinUtilsUI.Font.SetLabelFont(pageTitleLabel, false, SkinUtilsUI.Font.FontSize.H1);
            pageTitleLabel.Xalign = 0.5f;

            mainVBox.PackStart(pageTitleLabel, false, false, 5);
            mainVBox.PackStart(new HSeparator(), false, false, 5);
            mainView.PackStart(mainVBox, false, false, 5);

            _initialCalendar = new XDctrDateCalendarWT();
            // The default range covers the whole current month: day 1 up to DaysInMonth, for
            // example day 29 when the current month is February of a leap year.
            _initialCalendar.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            _finalCalendar = new XDctrDateCalendarWT();
            _finalCalendar.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month));

            _btnRefresh = new XDctrButtonWT(ButtonType.Find);
            _btnRefresh.SetSizeRequest(40, 40);
            _btnRefresh.Clicked += OnRefreshBtnClicked;

            _btnVerifyStatus = new XDctrButtonWT(ButtonType.Default);
            _btnVerifyStatus.Text = "Obter estado das facturas";
            _btnVerifyStatus.SetSizeRequest(250, 45);
            _btnVerifyStatus.Clicked += OnVerifyStatusBtClickedHandler;
            // Verify and register start disabled; the first refresh re-enables them through
            // UpdateButtonsByStatus, depending on the chosen category.
            _btnVerifyStatus.Sensitive = false;

            _btnRegister = new XDctrButtonWT(ButtonType.Alert);
            _btnRegister.Text = "Registar facturas";
            _btnRegister.SetSizeRequest(250, 45);
            _btnRegister.Clicked += OnRegisterBtClickedHandler;
            _btnRegister.Sensitive = false;

            _btnRectify = new XDctrButtonWT(ButtonType.Undo);
            _btnRectify.Text = "Retificar";
            _btnRectify.SetSizeRequest(250, 45);
            _btnRectify.Clicked += OnRectifyBtClickedHandler;
            // Unlike the other two actions, rectify is available before any query has run.
            _btnRectify.Sensitive = true;

            _btnClose = new XDctrButtonWT(ButtonType.Close);
            _btnClose.Clicked += (sender) => Destroy();

            var filterControlWidth = 204;
            const int filterControlHeight = 30;

            // Series
            _seriesFE = GlobalVars.GlobalListXConfigDocumentsSeries?.Where(s => s.ContingencyIndicator > 0).ToList() ?? new List<RalnoRa.Entities.XConfigDocumentsSeriesBE>();
            if (_seriesFE.Count > 0)
            {
                // Slot 0 holds the "all" text and descriptions are copied from slot 1. For
                // example, three series give a four-entry array in which index 2 is _seriesFE[1].
                string[] vendedorStr = new string[_seriesFE.Count + 1];
                vendedorStr[0] = Language.Translate(12115);
                Array.Copy(_seriesFE.Select(s => s.Description).ToArray(), 0, vendedorStr, 1, _seriesFE.Count);
                _cmbSeries = new ComboBoxXD(vendedorStr);
            }
            else
            {
                _cmbSeries = new ComboBoxXD(new[] { Language.Translate(12115) });
            }
            _cmbSeries.SetSizeRequest(filterControlWidth, filterControlHeight);
            _cmbSeries.Active = 0;

            // Document types
            var validInvoiceTypes = DocumentNature.GetAGTDocumentNatureList();
            // A document type is kept when its InvoiceType equals the ATKeyId of any entry
            // returned by GetAGTDocumentNatureList.
            _docTypesFE.AddRange(
                GlobalVars.GlobalListXConfigDocumentsTypes
                    .Where(d => validInvoiceTypes.Any(v => v.ATKeyId == d.InvoiceType))
            );
            if (_docTypesFE.Count > 0)
            {
                string[] documentTypes = new string[_docTypesFE.Count + 1];
                documentTypes[0] = Language.Translate(44459);
                Array.Copy(_docTypesFE.Select(d => d.Description).ToArray(), 0, documentTypes, 1, _docTypesFE.Count);
                _cmbDocumentType = new ComboBoxXD(documentTypes);
            }
            else
            {
                _cmbDocumentType = new ComboBoxXD(new[] { Language.Translate(44459) });
            }
            _cmbDocumentType.SetSizeRequest(filterControlWidth, filterControlHeight);
            _cmbDocumentType.Active = 0;

            // Category 
            var statuses = new[] { "Todos", "Comunicados", "Não Comunicados" };
            _cmbCategory = new ComboBoxXD(statuses);
            _cmbCategory.SetSizeRequest(filterControlWidth, filterControlHeight);
            _cmbCategory.Active = 0;
            // Changing the category only disables actions; the grid is not re-queried until
            // Refresh is pressed.
            _cmbCategory.Changed += OnCategoryChanged;

            _initialCalendar.SetSizeRequest(filterControlWidth, filterControlHeight);
            _finalCalendar.SetSizeRequest(filterControlWidth, filterControlHeight);

            _chkShowCanceled = new CheckButton("Incluir documentos de Anulação");
            _chkShowCanceled.Active = false;

            HBox filterContentBox = new HBox(false, 15);
            filterContentBox.BorderWidth = 5;
            // The checkbox has no caption label, so CreateFilterItem adds a blank one to keep it
            // aligned with the labelled controls.
            filterContentBox.PackStart(CreateFilterItem(null, _chkShowCanceled), false, false, 0);
            filterContentBox.PackStart(CreateFilterItem(documentTypeLabel, _cmbDocumentType), false, false, 0);
            filterContentBox.PackStart(CreateFilterItem(initialDateLabel, _initialCalendar), false, false, 0);
            filterContentBox.PackStart(CreateFilterItem(finalDateLabel, _finalCalendar), false, false, 0);
            filterContentBox.PackStart(CreateFilterItem(seriesLabel, _cmbSeries), false, false, 0);
            filterContentBox.PackStart(CreateFilterItem(categoryLabel, _cmbCategory), false, false, 0);
            filterContentBox.PackStart(_btnRefresh, false, false, 10);
            var filtersScroll = new ScrolledWindow();
            filtersScroll.SetPolicy(PolicyType.Automatic, PolicyType.Never);
            filtersScroll.ShadowType = ShadowType.None;
            filtersScroll.AddWithViewport(filterContentBox);
            filtersScroll.SetSizeRequest(ViewUtils.scale(980), ViewUtils.scaleHeight(85));

            // On realize, an idle callback scrolls the filter strip fully to the right. Returning
            // false removes the idle source, so this runs once. Deferring to idle lets the
            // adjustment carry the allocated sizes first.
            filtersScroll.Realized += (sender, e) =>
            {
                GLib.Idle.Add(() =>
                {
                    if (filtersScroll.Hadjustment != null)
                    {
                        // Upper - PageSize is the largest scroll offset. For example, Upper 1200
                        // and PageSize 980 give 220, so the Refresh button at the strip's end is
                        // visible.
                        filtersScroll.Hadjustment.Value = filtersScroll.Hadjustment.Upper - filtersScroll.Hadjustment.PageSize;
                    }

                    return false;
                });
            };

            topVBox.PackStart(filtersScroll, false, false, 5);
            mainView.PackStart(topVBox,false,false,10);

            _invoiceStatusList = new List<InvoiceStatusData>();
            // Each column spec is "header,property,alignment", and the first column has a blank
            // header. The grid starts on an empty list; refreshes swap its contents through
            // ModifyList.
            _invoiceStatusGridList = new XDctrListView<InvoiceStatusData>(_invoiceStatusList,
                new[]
                {
                " ,Signed,left",
                "Documento,Document,left",
                "Nº DOC,Number,left",
                "Tipo Doc,DocumentType,left",
                "Sigla Doc,DocumentKeyId,left",
                "Série Doc,Serie,left",
                "RequestID,RequestId,left",
                "Estado,Status,left",
                "Mensagem,Message,left"
                })
            {
                FontSize = ViewUtils.scaleHeight(12),
                ShowLineColor = true,
                GrideLines = Gtk.TreeViewGridLines.None
            };
            // Every change event from a row toggles that row in _selectLine; the line number and
            // property name are not used.
            _invoiceStatusGridList.ObjectChange += HandlerInvoiceStatusGridObjectChanged;

            var invoiceStatusListScrool = new ScrolledWindow();
            invoiceStatusListScrool.SetPolicy(PolicyType.Automatic, PolicyType.Automatic);
            invoiceStatusListScrool.SetSizeRequest(ViewUtils.scale(980), ViewUtils.scaleHeight(450));
            invoiceStatusListScrool.Add(_invoiceStatusGridList);
            mainView.PackStart(invoiceStatusListScrool, true, true, 10);

            var buttonBox = new HBox(false, 10);
            buttonBox.BorderWidth = 5;
            buttonBox.SetSizeRequest(ViewUtils.scale(980), -1);

            // The expanding empty label pushes the buttons to the right. Because of the PackEnd
            // order, Close sits rightmost, followed leftward by verify, register and rectify.
            buttonBox.PackStart(new Label(), true, true, 0);
            buttonBox.PackEnd(_btnClose, false, false, 5);
            buttonBox.PackEnd(_btnVerifyStatus, false, false, 5);
            buttonBox.PackEnd(_btnRegister, false, false, 5);
            buttonBox.PackEnd(_btnRectify, false, false, 5);
            mainView.PackStart(buttonBox, false, false, 5);
            
            //Build
            mainHBox.PackStart(mainView, true, true, 10);

            fixedWindow.Put(mainHBox, 0, 0);
            
            // VBox here is the Dialog's own content area, so the whole layout hangs off
            // fixedWindow.
            VBox.Add(fixedWindow);
        }
        /// <summary>
        /// Stacks a caption above a control. A null caption is replaced by a blank label so that
        /// every control sits at the same height in the filter row.
        /// </summary>
        private VBox CreateFilterItem(Gtk.Widget label, Gtk.Widget control)
        {
            var vbox = new VBox(false, 4);
            if (label != null)
            {
                vbox.PackStart(label, false, false, 0);
            }
            else
            {
                vbox.PackStart(new Label(" "), false, false, 0);
            }
            vbox.PackStart(control, false, false, 0);
            return vbox;
        }
        /// <summary>
        /// Despite its name, the text colour comes from the color argument. The text is escaped so
        /// characters such as &amp; or &lt; appear literally in the Pango markup, and null becomes
        /// an empty string.
        /// </summary>
        private Label CreateWhiteLabel(
            string text,
            float xAlign = 0.0f,
            string color = "#000000")      
        {
            var label = new Label();
            label.Markup = $"<span foreground=\"{color}\">{GLib.Markup.EscapeText(text ?? string.Empty)}</span>";
            label.Xalign = xAlign;
            return label;
        }
        // --------------
        // Handlers
        // --------------

        protected void OnRefreshBtnClicked(XDctrButtonWT sender)
        {
            GetDocumentsAnnouncements();
        }

        /// <summary>
        /// Register and verify stay disabled until the next refresh recomputes them; rectify is
        /// left as it was.
        /// </summary>
        protected void OnCategoryChanged(object sender, EventArgs e)
        {
            try
            {
                _btnRegister.Sensitive = false;
                _btnVerifyStatus.Sensitive = false;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Membership is a toggle, so a second change on the same row removes it again. Contains
        /// and Remove use InvoiceStatusData's equality, and the list is discarded on refresh
        /// together with the row objects it refers to.
        /// </summary>
        protected void HandlerInvoiceStatusGridObjectChanged(
            int line,
            string propName,
            InvoiceStatusData obj)
        {
            try
            {
                if (_selectLine.Contains(obj))
                {
                    _selectLine.Remove(obj);
                }
                else
                {
                    _selectLine.Add(obj);
                }
            }
            catch (Exception e)
            {
                Log.Write(e);
            }
        }
        /// <summary>
        /// Copies one communicated document's lines into the temporary board table as new lines
        /// that reference the original, sets up the main window for editing them, and closes this
        /// dialog.
        /// </summary>
        protected void OnRectifyBtClickedHandler(XDctrButtonWT button)
        {
            try
            {
                // Exactly one row must be selected; zero or several rows stop the action with a
                // message.
                if (_selectLine == null || _selectLine.Count != 1)
                {
                    MessageDG.ShowExclamation(this, Language.Translate(41021),
                        "Selecione apenas um documento para retificar.");
                    return;
                }

                // Outside the FRONNTOFFICE program, a board must already be chosen in the main
                // window, because its number is parsed below.
                if (string.IsNullOrEmpty(_mainWindow.labelBoardNumber.Text) && SolroMex.XDProgram != RalnoRa.License.XDProg.FRONNTOFFICE)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(63),
                        "Deve selecionar uma mesa para prosseguir com a retificação do documento");
                    return;
                }

                var docRectification = _selectLine[0];
                var salesDocumentProvider = new SalesDocumentProvider();
                // Guid.Parse throws on a missing or malformed DocumentGuid; the outer catch logs
                // it and the dialog stays open.
                var headerGuid = Guid.Parse(docRectification.DocumentGuid);
                var originalHeader = new DocumentHeaderProvider().Get(headerGuid, "DocumentsHeaders");
                
                // In FRONNTOFFICE the terminal number serves as the board number; otherwise the
                // main window's board label is parsed.
                var boardNumber = SolroMex.XDProgram == RalnoRa.License.XDProg.FRONNTOFFICE
                    ? IniFile.Terminal
                    : Int32.Parse(_mainWindow.labelBoardNumber.Text);
                
                // If no header is found for the Guid, nothing happens and the dialog stays open.
                if (originalHeader != null)
                {
                    // The validator may refuse the rectification for this header and board; its
                    // error message is shown and no state is changed.
                    var validInvoiceToRectify = AgtDocumentValidator.ValidateDocumentCanBeRectified(originalHeader.Guid,
                        originalHeader.DocumentTypeId,
                        originalHeader.SerieId, 
                        originalHeader.Number, 
                        originalHeader.InvoiceType,
                        boardNumber);
                    
                    if (!validInvoiceToRectify.Success)
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning,
                            Language.Translate(63),
                            validInvoiceToRectify.GetErrorMessage());
                        return;
                    }
                    
                    // Board, customer and document type are set before the lines are loaded, so
                    // the main window is showing the board that receives them.
                    _mainWindow.SetBoardNumber(boardNumber, false, true, Db.CurrentDatabase.Clone());

                    MainWindow.SetCustomer(originalHeader.EntityKeyId, Db.CurrentDatabase.Clone());
                    GlobalVars.GlobalSelectedDocumentTypeId = originalHeader.DocumentTypeId;

                    var zoneArea = SaleZoneAreaObjectBO.GetInstance()
                        .DbSelect(originalHeader.SaleZoneAreaObjectId);
                    ItemsSelectionWT.GetInstance().SetDisplayTypeSerie(zoneArea, SystemSettings.CurrentUser);

                    // Existing temporary lines for this board are deleted first, so the draft
                    // holds only the original document's lines.
                    DocumentBodyBO.GetInstance().DeleteAllTableDocuments("TmpDocumentsTables", boardNumber);

                    var originalBody = salesDocumentProvider.GetAllDocumentBodyOf(originalHeader.DocumentTypeId, originalHeader.SerieId, originalHeader.Number, "DocumentsBodys");

                    // The global relation list is replaced with the original header alone, and the
                    // reference dictionary is emptied so it only ever holds this rectification's
                    // entries.
                    GlobalVars.GlobalListDocRelations = new List<DocumentHeaderBE>(1) { originalHeader };

                    if (GlobalVars.GlobalDictionaryDocumentReferences == null)
                        GlobalVars.GlobalDictionaryDocumentReferences = new Dictionary<Guid, DocumentReferenceBE>();

                    GlobalVars.GlobalDictionaryDocumentReferences.Clear();

                    var toDisplay = new List<DocumentBodyBE>();

                    // Each original line is cloned with a new Guid and moved to this board,
                    // terminal and current user (user id 0 when nobody is logged in). A reference
                    // keyed by the clone's Guid records the origin document, origin line and
                    // quantity.
                    foreach (var rebate in originalBody)
                    {
                        var toModify = rebate.Clone(generateNewGuid: true);
                        toModify.SaleZoneAreaObjectId = boardNumber;
                        toModify.Terminal = IniFile.Terminal;
                        toModify.CreationUserId = SystemSettings.CurrentUser?.Id ?? 0;

                        var documentReferenceBE = new DocumentReferenceBE()
                        {
                            OriginDocumentGuid = originalHeader.Guid,
                            OriginBodyGuid = rebate.Guid,
                            Quantity = rebate.Quantity,
                            DestinationBodyGuid = toModify.Guid
                        };

                        GlobalVars.GlobalDictionaryDocumentReferences[toModify.Guid] = documentReferenceBE;
                        salesDocumentProvider.DocumentBodyInsert(toModify, "TmpDocumentsTables");
                        toDisplay.Add(toModify);
                    }

                    // Rows are re-read from the temporary table after the inserts, so the header
                    // totals and the items grid reflect exactly what was stored.
                    var documentsOfSpecifiedPcBoardTable = salesDocumentProvider.GetAllTableDocuments(
                        "TmpDocumentsTables", boardNumber, false);

                    new DocumentHeaderBO(null).CalculateHeader(originalHeader, documentsOfSpecifiedPcBoardTable, false);

                    ItemsSelectionWT.GetInstance().dataGridListView.ModifyList(documentsOfSpecifiedPcBoardTable);

                    // The original header is handed to the correction processor before the dialog
                    // is destroyed.
                    new AgtCorrectionProcessor().GetOriginalHeader(originalHeader.Guid);
                    Destroy();
                }
            }
            catch (Exception exception)
            {
                RalnoRa.Utils.Log.Write(exception);
            }
        }

        /// <summary>
        /// async void, so every failure has to be caught here. A failed result shows a warning and
        /// skips the refresh, and the finally block always cancels the waiting dialog.
        /// </summary>
        private async void OnVerifyStatusBtClickedHandler(XDctrButtonWT button)
        {
            _watingDialogCancelationToken = MessageDispatcher.ShowWaitingDialog("Processando...", true);
            try
            {
                // With nothing selected, every row currently in the grid is checked.
                var lines = _selectLine.Count > 0 ? _selectLine : _invoiceStatusGridList.ObjectList;
                var result = await _agtInvoiceDocumentManager.ChecksInvoicetatusAsync(lines);
                if (!result.Success)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, "AGT",
                        result.GetErrorMessage());
                    return;
                }

                // Application.Invoke rebuilds the grid on the GTK main loop thread, whatever
                // thread the await resumed on; the rebuild also clears the selection.
                Application.Invoke((sender, args) =>
                {
                    GetDocumentsAnnouncements();
                });
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
            }
            finally
            {
                _watingDialogCancelationToken?.Cancel();
            }
        }

        /// <summary>
        /// Sends the selected or all rows along with the initial calendar date. Instead of
        /// re-querying, it merges the returned line objects back into the grid by DocumentGuid, so
        /// the filters and other rows are kept.
        /// </summary>
        private async void OnRegisterBtClickedHandler(XDctrButtonWT button)
        {
            _watingDialogCancelationToken = MessageDispatcher.ShowWaitingDialog("Processando...", true);
            try
            {
                List<InvoiceStatusData> lines = _selectLine.Count > 0 ? _selectLine : _invoiceStatusGridList.ObjectList;
                var result = await _agtInvoiceDocumentManager.SendDocumentWithoutRequestID(lines, _initialCalendar.Value);
                Application.Invoke((sender, args) =>
                {
                    try
                    {
                        // Even on failure the grid is still merged, so rows the call updated
                        // before failing are displayed.
                        if(!result.Success)
                        {
                            MessageDG.ShowExclamation(null, Language.Translate(41021),
                                result.GetErrorMessage());
                        }

                        _invoiceStatusGridList?.ModifyList(UpdateDataInGrid(_invoiceStatusGridList.ObjectList,
                            lines));
                    }
                    catch (Exception ex)
                    {
                        Log.Write(ex);
                    }
                });
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
            finally
            {
                _watingDialogCancelationToken.Cancel();
            }
        }

        /// <summary>
        /// For each selected line with a non-blank DocumentGuid, replaces the first grid entry that
        /// has the same Guid; lines with no match are ignored. For example, grid [A, B, C] and
        /// selection [B2] sharing B's Guid give [A, B2, C]. The list is changed in place and
        /// returned, and a null list comes back as a new empty one.
        /// </summary>
        private List<InvoiceStatusData> UpdateDataInGrid(List<InvoiceStatusData> databasedata, List<InvoiceStatusData> selectedLines)
        {
            if (databasedata == null)
            {
                databasedata = new List<InvoiceStatusData>();
            }

            if (selectedLines != null && selectedLines.Any())
            {
                for (var i = 0; i < selectedLines.Count; i++)
                {
                    var current = selectedLines[i];
                    if (current == null || string.IsNullOrWhiteSpace(current.DocumentGuid))
                    {
                        continue;
                    }

                    var index = databasedata
                        .Select((item, idx) => new { item, idx })
                        .FirstOrDefault(x => x.item?.DocumentGuid == current.DocumentGuid)
                        ?.idx;

                    if (index != null)
                    {
                        databasedata[index.Value] = current;
                    }
                }
            }
            return databasedata;
        }

        /// <summary>
        /// Turns the combo positions into query arguments, sets the buttons, runs the query, and
        /// replaces the grid rows and selection. Index 0 leaves an id null; for example, series
        /// index 2 yields _seriesFE[1].Id.
        /// </summary>
        private void GetDocumentsAnnouncements()
        {
            try
            {
                int? seriesId = null;
                // The bounds check covers a combo index beyond the backing list, which then leaves
                // the id null.
                if (_cmbSeries != null && _cmbSeries.Active > 0 &&
                    _seriesFE != null && _cmbSeries.Active - 1 < _seriesFE.Count)
                {
                    seriesId = _seriesFE[_cmbSeries.Active - 1].Id;
                }

                int? docTypeId = null;
                if (_cmbDocumentType != null && _cmbDocumentType.Active > 0 &&
                    _docTypesFE != null && _cmbDocumentType.Active - 1 < _docTypesFE.Count)
                {
                    docTypeId = _docTypesFE[_cmbDocumentType.Active - 1].Id;
                }

                int? category = null;

                if (_cmbCategory != null && _cmbCategory.Active > 0)
                {
                    category = _cmbCategory.Active;
                }

                // Buttons are set from the category before the query, so they stay set even if the
                // query throws.
                UpdateButtonsByStatus(category);

                var found = new AgtTransactionHistoryProvider().GetInvoiceStatusList(
                    _initialCalendar.Value,
                    _finalCalendar.Value,
                    seriesId,
                    docTypeId,
                    category,
                    _chkShowCanceled.Active);

                // A null result is treated as no rows.
                _statusInfoList = found ?? new List<InvoiceStatusData>();
                // The selection is reset because the grid is about to hold new row objects, which
                // the old entries would not match.
                _selectLine = new List<InvoiceStatusData>();
                // Text fields are copied with null replaced by an empty string; DocumentGuid is
                // copied as is and can stay null.
                _invoiceStatusList = _statusInfoList
                    .Select(info => new InvoiceStatusData
                    {
                        Document = info.Document ?? string.Empty,
                        Number = info.Number ?? string.Empty,
                        DocumentType = info.DocumentType ?? string.Empty,
                        DocumentKeyId = info.DocumentKeyId ?? string.Empty,
                        Serie = info.Serie ?? string.Empty,
                        RequestId = info.RequestId ?? string.Empty,
                        Status = info.Status ?? string.Empty,
                        Message = info.Message ?? string.Empty,
                        DocumentGuid = info.DocumentGuid
                    })
                    .ToList();

                // With no rows, register is disabled whatever UpdateButtonsByStatus decided.
                if (_statusInfoList.Count == 0)
                {
                    _btnRegister.Sensitive = false;
                }

                _invoiceStatusGridList?.ModifyList(_invoiceStatusList);
            }
            catch (Exception e)
            {
                RalnoRa.Utils.Log.Write(e);
            }
        }

        /// <summary>
        /// A null category, or any value other than 1 or 2, enables all three actions. Category 1
        /// disables only register, and category 2 disables verify and rectify.
        /// </summary>
        private void UpdateButtonsByStatus(int? selectedStatus)
        {
            bool allowRegister = true;
            bool allowVerify = true;
            bool allowRectification = true;

            if (selectedStatus.HasValue)
            {
                switch (selectedStatus.Value)
                {
                    case 1: 
                        allowRegister = false;
                        break;
                    case 2: 
                        allowVerify = false;
                        allowRectification = false;
                        break;
                }
            }
            
            _btnRegister.Sensitive = allowRegister;
            _btnVerifyStatus.Sensitive = allowVerify;
            _btnRectify.Sensitive = allowRectification;
        }
    }
}
