/*
 * Lets the operator pick a sales document from a date-filtered list and then, depending on the
 * DocumentEdit mode, void it, reopen it for re-editing, or change its payment method. The window
 * starts as a small date-range form; confirming it rebuilds the whole layout at full size and
 * loads the document grid, and confirming a grid row runs a chain of checks before acting on the
 * chosen document. Every provider shares one cloned database connection created in the
 * constructor. Most paths raise OperationFinished and destroy the window when done, while a failed
 * check only shows a message and leaves the window open for another choice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Data.Providers;
using RalnoRa.Business.SIBS;
using RalnoRa.Entities.Guita;
using RalnoRa.Business.Guita;
using RalnoRa.Business;
using System.Threading.Tasks;
using RalnoRa.Data;
using RalnoRa.Framework;
using XRest.LR_Business;
using RalnoRa.BusinessAccountFlow.CashierSession;
using RalnoRa.BusinessAccountFlow.Operation;
using RalnoRa.BusinessAccountFlow.Operator;
using RalnoRa.BusinessAccountFlow.Authorization;
using RalnoRa.BusinessAccountFlow.Utils;

namespace XRest
{
    /// <summary>
    /// This windows shows all documents using filter days
    /// </summary>
    public class CancelDocumentsUI : Gtk.Window
    {
        /// <summary>
        /// Signature of OperationFinished, which the cancel button and most confirm paths raise
        /// just before the window is destroyed.
        /// </summary>
        public delegate void OperationFinishedHandler();

        /// <summary>
        /// Start date picker; its value is copied into filterDateIni only when the date form is
        /// confirmed.
        /// </summary>
        private XDctrDateCalendarWT calendarIni;
        /// <summary>
        /// End date picker; its value is copied into filterDateFim only when the date form is
        /// confirmed.
        /// </summary>
        private XDctrDateCalendarWT calendarFim;

        /// <summary>
        /// Filter bounds read by LoadGrid, so reloading the grid after an error reuses the same
        /// range without the calendars.
        /// </summary>
        private DateTime filterDateIni;
        private DateTime filterDateFim;

        private VBox vboxFilter;
        /// <summary>
        /// Headers shown in the grid, replaced on each LoadGrid call.
        /// </summary>
        private List<DocumentHeaderBE> listGridHeaders;
        /// <summary>
        /// Grid built by LoadGrid; it is null until the date form is confirmed, and
        /// OnButtonOkClicked reads its selected row.
        /// </summary>
        private XDctrListFilter<DocumentHeaderBE> dataGrid;

        public Gtk.Window parentWindow;

        /// <summary>
        /// Mode chosen at construction (cancel, re-edit or change payment method); it decides both
        /// which headers LoadGrid fetches and which branch OnButtonOkClicked takes.
        /// </summary>
        private DocumentEdit _editDoc;
        /// <summary>
        /// Optional document to preselect when the grid loads, matched by Guid.
        /// </summary>
        private DocumentHeaderBE _selectedDoc;

        private VBox vbox2;
        private VBox vboxGrid;
        private HBox hbox1;
        private XDctrButtonWT buttonCancel;
        private XDctrButtonWT buttonOk;
        private Fixed fxd;
        /// <summary>
        /// Set from the selected grid row when confirm is pressed; the helper checks below read it.
        /// </summary>
        public DocumentHeaderBE DocHeader { get; set; }
        private TransactionDataResponse _transactionDataResponse;
        private readonly BusinessAccountLedgerProvider _ledgerProvider;
        private PaymentMBWayDetailsProvider _provider;
        private SIBSPaymentManager _sibsmanager;
        private ReceiptDocumentProvider _receiptDocumentProvider;
        /// <summary>
        /// Clone of the current database that every provider in this window uses.
        /// </summary>
        private readonly DbUniversal _currentDb;

        public event OperationFinishedHandler OperationFinished;

        /// <summary>
        /// Convenience entry that opens straight into cancel mode for a known document. The
        /// calendars are set one day either side of the date; for a date of the 10th the range is
        /// the 9th to the 11th, and LoadGrid queries up to the 12th.
        /// </summary>
        public CancelDocumentsUI(Gtk.Window parent, int documentNumber, int serieId, int documentTypeId, DateTime date) :
            this(Language.Translate(43440), parent,
                Gtk.DialogFlags.DestroyWithParent, DocumentEdit.CancelDocument, null)
        {
            calendarIni.Value = date.AddDays(-1);
            calendarFim.Value = date.AddDays(1);

            // Clicking runs OnButtonOkFilter synchronously, which rebuilds the layout and loads
            // the grid, so dataGrid exists afterwards and the number can be typed into its filter
            // entry.
            buttonOk.Click();
            if(dataGrid != null)
            {
                dataGrid.Entry.Text = documentNumber.ToString();
            }


        }
        private RalnoRa.Entities.PaymentMBWayDetail _paymentMBWayDetail = new RalnoRa.Entities.PaymentMBWayDetail();
        /// <summary>
        /// Main constructor: prepares the shared database clone and providers, makes the window a
        /// modal, undecorated dialog over the parent, then shows the small date-filter layout.
        /// </summary>
        public CancelDocumentsUI(string title, Gtk.Window parent, Gtk.DialogFlags flags, DocumentEdit editDoc, DocumentHeaderBE selectedDoc, params object[] button_data)
            : base(title)
        {
            // The clone is created before the providers below because each one is handed this same
            // connection.
            _currentDb = RalnoRa.Data.Db.CurrentDatabase.Clone();

            _ledgerProvider = new BusinessAccountLedgerProvider(_currentDb);
            _provider = new PaymentMBWayDetailsProvider(_currentDb);

            _sibsmanager = new SIBSPaymentManager();
            _receiptDocumentProvider = new ReceiptDocumentProvider(_currentDb);
            TransientFor = parent;
            parentWindow = parent;

            Decorated = false;
            Modal = true;
            WindowPosition = Gtk.WindowPosition.CenterAlways;
            TypeHint = Gdk.WindowTypeHint.Dialog;

            this._editDoc = editDoc;
            this._selectedDoc = selectedDoc;

            // Build must run before FilterDays, because FilterDays adds its widgets to the
            // vboxGrid that Build creates.
            Build(415, 200);
            FilterDays();
            ShowAll();
        }
        //// Show filter days
        private void FilterDays()
        {
            vboxFilter = new VBox();
            Label labelFilterIni = new Label(Language.Translate(10369));
            Label labelFilterFim = new Label(Language.Translate(10370));

            SkinUtilsUI.Font.SetLabelsFont(new Label[] { labelFilterIni, labelFilterFim }, false, SkinUtilsUI.Font.FontSize.Paragraph1, false);

            calendarIni = new XDctrDateCalendarWT();
            calendarIni.CalendarSize = XDctrDateCalendarWT.CalendarSizes.Normal;
            calendarIni.Value = DateTime.Now.Date;
            calendarIni.HeightRequest = 40.scaleHeight();
            calendarIni.WidthRequest = 375.scale();
            calendarIni.ModifyFont(Pango.FontDescription.FromString("Sans " + 14.scaleHeight()));

            calendarFim = new XDctrDateCalendarWT();
            calendarFim.CalendarSize = XDctrDateCalendarWT.CalendarSizes.Normal;
            calendarFim.Value = DateTime.Now.Date;
            calendarFim.HeightRequest = 40.scaleHeight();
            calendarFim.ModifyFont(Pango.FontDescription.FromString("Sans " + 14.scaleHeight()));

            vboxFilter.Add(labelFilterIni);
            vboxFilter.Add(calendarIni);
            vboxFilter.Add(labelFilterFim);
            vboxFilter.Add(calendarFim);
            // Placed inside vboxGrid, so it is discarded with the rest of the layout when
            // OnButtonOkFilter destroys fxd.
            vboxGrid.Add(vboxFilter);
            // Removing first keeps the button from running both handlers; this form's OK must only
            // apply the date range.
            buttonOk.Clicked -= OnButtonOkClicked;
            buttonOk.Clicked += OnButtonOkFilter;
        }

        /// <summary>
        /// Switches from the date form to the document list: rebuilds the layout at 800x600,
        /// rewires OK to act on the selected document, loads the grid and relabels the buttons.
        /// </summary>
        private void Inicialize()
        {
            Build(800, 600);
            // Build has just created a new buttonOk, so the OK handler is attached to that new
            // button here.
            this.buttonOk.Clicked -= OnButtonOkFilter;
            this.buttonOk.Clicked += OnButtonOkClicked;
            this.SetSizeRequest(800.scale(), 600.scaleHeight());

            // Hiding and showing again makes the window take the new size request.
            this.Hide();
            this.Show();
            this.LoadGrid();

            this.buttonOk.Text = Language.Translate(2211);
            this.buttonCancel.Text = Language.Translate(2212);
        }

        /// <summary>
        /// Raises OperationFinished and destroys the window without touching any document.
        /// </summary>
        protected void OnButtonCancelClicked(object sender)
        {
            // CancelDocumentsUI ended
            OperationFinished?.Invoke();
            Destroy();
        }

        /// <summary>
        /// Acts on the selected row according to _editDoc. Checks run in order: series, delete
        /// permission, signed-document date, shared payments; any that fails shows a message and
        /// returns with the window still open. With no row selected it skips straight to raising
        /// OperationFinished and closing.
        /// </summary>
        protected void OnButtonOkClicked(object sender)
        {
            try
            {
                // Created once here and used by the re-edit branch to copy document lines and by
                // the payment-method branch to post to the checking account.
                SalesDocumentProvider salesDocumentProvider = new SalesDocumentProvider(_currentDb);

                // SelectedRow is -1 when nothing is selected, which also happens when a
                // preselected document was not found in the list.
                if (dataGrid.DataGridList.SelectedRow != -1)
                {
                    this.DocHeader = dataGrid.DataGridList.GetSelectedDocument();

                    if (DocHeader != null)
                    {
                        //Verifica se o tipo de documento é de Signed e se o saft assinado já foi submetido
                        XConfigDocumentsTypesBE baseDocType = GlobalVars.GlobalListXConfigDocumentsTypes.Find(x => x.Id.Equals(DocHeader.DocumentTypeId));
                        // A series whose SourceBilling equals 5 is refused in every mode before
                        // any other check.
                        var baseDocSerie = GlobalVars.GlobalListXConfigDocumentsSeries.Find(x => x.Id.Equals(DocHeader.SerieId));
                        if (baseDocSerie != null && baseDocSerie.SourceBilling == 5)
                        {
                            MessageDG.ShowExclamation(this, Language.Translate(63), Language.Translate(40144));
                            return;
                        }

                        // The permission check only applies when both the document type and the
                        // current user are found; if either lookup returns null the check is
                        // skipped.
                        var currentUser = MainWindow.GetUserOnGlobalListEmployee(GlobalVars.GlobalEmployeeNumber);
                        if (baseDocType != null && currentUser != null
                            && !currentUser.CheckActionPermission(baseDocType, DocAction.Delete))
                        {
                            MessageDG.ShowExclamation(this, Language.Translate(63), Language.Translate(39165));
                            return;
                        }

                        // Applies only to signed document types and only while the
                        // BlockCancelBeforeSaftSubmission flag is set.
                        if (baseDocType != null && baseDocType.IsSignedDocument()
                            && FlagSettingsManager.HasFlag<AdvancedFlags>(AdvancedFlags.BlockCancelBeforeSaftSubmission))
                        {
                            // Only calendar dates are compared, so a document created on the same
                            // day as the last submission is also refused.
                            if (GlobalVars.GlobalXConfigBE.OtherConfigurations.LastSaftSubmissionDate.Date >= DocHeader.CreationDate.Date)
                            {
                                MessageDG.ShowExclamation(this, Language.Translate(63), "Está tentar anular um documento cuja data de emissão é inferior à data de submissão do último SAFT. Não é permitido anular este documento.");
                                return;
                            }
                        }

                        // A document with shared-payment references is never processed here: every
                        // mode shows a message and returns, only the text differs.
                        if (DocumentHasSharedPaymentsReferences(DocHeader))
                        {
                            if (_editDoc != DocumentEdit.CancelDocument)
                            {
                                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(47360));
                                return;
                            }

                            if (DocHeader.InvoiceType == "CAS")
                            {
                                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(14548));
                            }
                            else
                            {
                                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(47359));
                            }

                            return;
                        }

                        // Re-edit loads the document back into the main sales screen as an open
                        // order, unless a receipt already contains it.
                        if (_editDoc == DocumentEdit.ReEdit)
                        {
                            MainWindow win = (MainWindow)parentWindow;
                            if (_receiptDocumentProvider.ReceiptContainsDocument(DocHeader.DocumentTypeId, DocHeader.SerieId, DocHeader.Number))
                            {
                                MessageDG.ShowExclamation(this, string.Empty, Language.Translate(46459));
                                return;
                            }

                            // These static fields on MainWindow carry the reopened document's
                            // identity, total, customer, close date and sale zone over to the main
                            // window.
                            MainWindow.GlobalReEditDocumentTypeId = DocHeader.DocumentTypeId;
                            MainWindow.GlobalReEditDocumentSerieId = DocHeader.SerieId;
                            MainWindow.GlobalReEditDocumentNumber = DocHeader.Number;
                            MainWindow.GlobalReEditTotal = DocHeader.Total;
                            // For the RalnoRa program the sale zone is this terminal instead of
                            // the zone stored on the document; the same choice is made for
                            // SetBoardNumber and for each copied line below.
                            if (SolroMex.XDProgram == RalnoRa.License.XDProg.RalnoRa)
                            {
                                MainWindow.GlobalReEditSaleZoneAreaObjectId = IniFile.Terminal;
                            }
                            else
                            {
                                MainWindow.GlobalReEditSaleZoneAreaObjectId = DocHeader.SaleZoneAreaObjectId;
                            }
                            MainWindow.GlobalReEditCustomerKeyId = DocHeader.EntityKeyId;
                            MainWindow.GlobalReEditCloseDate = DocHeader.CloseDate;

                            if (SolroMex.XDProgram == RalnoRa.License.XDProg.RalnoRa)
                            {
                                win.SetBoardNumber(IniFile.Terminal, false, true, _currentDb);
                            }
                            else
                            {
                                win.SetBoardNumber(DocHeader.SaleZoneAreaObjectId, false, true, _currentDb);
                            }

                            MainWindow.SetCustomer(MainWindow.GlobalReEditCustomerKeyId, _currentDb);

                            ItemsSelectionWT.GetInstance().SetTotalValue(Language.Translate(13558), 12, _currentDb);
                            ItemsSelectionWT.GetInstance().SetDisplayTypeSerie(DocHeader.CloseDate, DocHeader.SerieId, DocHeader.DocumentTypeId, DocHeader.Number);

                            // Copies the document's lines into the temporary table with Id and
                            // Number set to 0, so they are no longer tied to the closed document.
                            List<DocumentBodyBE> records = salesDocumentProvider.GetAllDocumentBodyOf(DocHeader.DocumentTypeId, DocHeader.SerieId, DocHeader.Number, "DocumentsBodys"); ;
                            foreach (DocumentBodyBE record in records)
                            {
                                record.Id = 0;
                                record.Number = 0;
                                if (SolroMex.XDProgram == RalnoRa.License.XDProg.RalnoRa)
                                {
                                    record.SaleZoneAreaObjectId = IniFile.Terminal;
                                }
                                salesDocumentProvider.DocumentBodyInsert(record, "TmpDocumentsTables");
                            }
                            // Reloads from the temporary table by sale zone, so the item grid
                            // shows every line held for that zone, including the ones just copied.
                            records = salesDocumentProvider.GetAllTableDocuments("TmpDocumentsTables", MainWindow.GlobalReEditSaleZoneAreaObjectId);
                            ItemsSelectionWT.GetInstance().dataGridListView.ModifyList(records);
                            OperationFinished?.Invoke();
                            Destroy();
                        }
                        else
                        {

                            // Used only by the payment-method branch to save the updated header.
                            RalnoRa.Business.DocumentHeaderBO documentHeader = new RalnoRa.Business.DocumentHeaderBO(_currentDb);
                            // Changes the payment method of an issued document; documents already
                            // included in a receipt are refused.
                            if (this._editDoc == DocumentEdit.ChangePaymentMethod)
                            {
                                if (_receiptDocumentProvider.ReceiptContainsDocument(DocHeader.DocumentTypeId, DocHeader.SerieId, DocHeader.Number))
                                {
                                    MessageDG.ShowExclamation(this, string.Empty, Language.Translate(46459));
                                    return;
                                }

                                // Only a dialog result of -3 applies a change; any other result
                                // falls through to Destroy with nothing saved.
                                PaymentMethodsUI p = new PaymentMethodsUI(this);
                                p.Modal = true;
                                if (p.Run() == -3)
                                {

                                    // When a TPA machine is configured and the document was paid
                                    // with its payment type, a stored TPA detail with a payment
                                    // identification blocks the change.
                                    if (TpaMachine.HasConfiguredMachine && TpaMachine.Current.CurrentConfig != null
                                        && DocHeader.PaymentType == TpaMachine.Current.CurrentConfig.PaymentTypeId)
                                    {
                                        TPAPaymentDetail tpaDetail = new TPAPaymentDetailProvider(_currentDb).Get(DocHeader.DocumentTypeId, DocHeader.SerieId, DocHeader.Number);
                                        if (tpaDetail != null && !string.IsNullOrEmpty(tpaDetail.PaymentIdentification))
                                        {
                                            MessageDG.ShowExclamation(this, string.Empty, "Não pode alterar documentos que foram pagos pelo TPA");
                                            return;
                                        }

                                    }

                                    DocHeader.PaymentType = p.Return;
                                    // First throws when no payment type has the returned id; the
                                    // outer catch then shows the error and reloads the grid.
                                    DocHeader.PaymentTypeEntity = GlobalVars.GlobalListPaymentType.First(x => x.Id == p.Return);


                                    //do not get invoicePayment list because it probably doesn't have all payments

                                    DocHeader.InvoicePaymentDetailsList = null;

                                    if (DocHeader.PaymentTypeEntity == null)
                                    {
                                        DocHeader.PaymentTypeEntity = new PaymentTypeBE();
                                    }

                                    // The purchase helper receives whether the payment mode has
                                    // zero increment days and whether the new type posts to the
                                    // checking account; a false result returns with the window
                                    // open and nothing saved.
                                    if (!Util.TpaMachineTransactionHelpers.Purchase(DocHeader.PaymentModeEntity.IncrementDays == 0,
                                                                                          DocHeader.PaymentTypeEntity.SendToCheckingAccount,
                                                                                          DocHeader, false, true, _currentDb))
                                    {
                                        return;
                                    }

                                    // Any exception inside this block is caught without a message,
                                    // and the window is destroyed after it.
                                    try
                                    {
                                        // Nothing is saved unless InvoicePaymentDetailsList is
                                        // non-null after the purchase helper, since it was cleared
                                        // just before the call.
                                        if (DocHeader.InvoicePaymentDetailsList != null)
                                        {
                                            // When the cashier helper says this sale must be
                                            // received in the cashier, a cashier operation is
                                            // saved first; a failed response stops before the
                                            // document is changed.
                                            if (IsValidSalesToReceiveInCashier(DocHeader))
                                            {
                                                var cashiero = GetCashierSaleOperation(p.CashierAccount, DocHeader);
                                                var co = new CashierSalesDocumentOperator(new CashierOpeningRequester(), _currentDb);
                                                co.BusinessAccountPasswordRequester = new BusinessAccountPasswordUIRequester();
                                                var response = co.SaveBusinessAccountFlowOperation(cashiero);

                                                if (response != null && !response.Success)
                                                {
                                                    MessageDG.ShowExclamation(this, Language.Translate(63), response.GetErrorMessage() ?? Language.Translate(10161));
                                                    return;
                                                }
                                            }


                                            // Due value is the sum of the detail totals whose
                                            // payment type posts to the checking account; for
                                            // details of 10 cash and 15 on account it becomes 15.
                                            DocHeader.DueValue = DocHeader.InvoicePaymentDetailsList
                                                .Where(i => i.PaymentType().SendToCheckingAccount)
                                                .Select(i => i.Total).Sum();
                                            // The header is saved before the payment details are
                                            // replaced; old details are deleted and the new list
                                            // inserted, in that order.
                                            documentHeader.DbUpdate(DocHeader, "DocumentsHeaders");
                                            RalnoRa.Data.InvoicePaymentDetailProvider invoicePaymentDetailProvider = new RalnoRa.Data.InvoicePaymentDetailProvider(_currentDb);
                                            invoicePaymentDetailProvider.DeleteAllForDocument(DocHeader);
                                            invoicePaymentDetailProvider.InsertInvoicePaymentDetailsHeadersList(DocHeader.InvoicePaymentDetailsList);
                                            XConfigDocumentsTypesBE documentType = GlobalVars.GlobalListXConfigDocumentsTypes.Find(x => x.Id.Equals(DocHeader.DocumentTypeId));
                                            if (documentType != null)
                                            {
                                                Entity entity = GlobalVars.GlobalListEntity.Find(x => x.KeyId == DocHeader.EntityKeyId);
                                                // A CheckingAccountFlow of 2 posts a debit; any
                                                // other value posts a credit.
                                                salesDocumentProvider.SendToCheckingAccount(DocHeader, documentType.CheckingAccountFlow == 2 ? CheckingAccountType.Debit : CheckingAccountType.Credit, documentType.Description, entity, false);
                                            }

                                            // The cash machine is used only for a CH payment
                                            // mechanism, a positive total and a configured
                                            // machine; if it fails to complete, the method returns
                                            // and the window stays open.
                                            if (DocHeader.PaymentTypeEntity.PaymentMechanism == PaymentMechanism.CH.ToString() && DocHeader.Total > decimal.Zero && RalnoRa.Business.CashMachine.HasConfiguredMachine)
                                            {
                                                var transaction = new CashMachineTransactionManager(_currentDb);
                                                transaction.Sale(DocHeader.Total);
                                                if (!transaction.WaitForCompletion())
                                                {
                                                    MessageDG.ShowExclamation(this, Constant.ApplicationName, GlobalVars.GlobalCashMachineError);
                                                    return;
                                                }
                                            }

                                            // A voucher linked to the document is kept active when
                                            // the new details include a TR payment and voided
                                            // otherwise.
                                            var voucherProvider = new VoucherProvider(_currentDb);
                                            var voucher = voucherProvider.GetForDocument(DocHeader.Guid);
                                            if (voucher != null)
                                            {
                                                if (DocHeader.InvoicePaymentDetailsList.Any(x => x.PaymentMechanism == PaymentMechanism.TR.ToString()))
                                                {
                                                    voucher.Deleted = false;
                                                    voucherProvider.UpdateFromDocGuid(voucher);
                                                }
                                                else
                                                {
                                                    voucherProvider.SetVoid(voucher.Guid);
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }

                                // This path returns here, so OperationFinished is not raised after
                                // a payment-method change.
                                Destroy();
                                return;
                            }

                            // Cancel mode refuses documents that have related destination
                            // documents.
                            if (DocumentHasDestinations(DocHeader))
                            {
                                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(14548));
                                return;
                            }

                            // Voiding happens only after a yes answer; a no answer falls through
                            // to raise OperationFinished and close.
                            if (MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, Language.Translate(2085)) == MessageDG.MessageResponse.Yes)
                            {
                                // Voids the document; a failed response shows its error and
                                // returns with the window open for another choice.
                                FunctionResponse voidResponse = new SalesDocumentVoider(_currentDb).VoidTableSalesDocument(DocHeader);
                                if (!voidResponse.Success)
                                {
                                    MessageDispatcher.Show(voidResponse.GetErrorMessage(), Language.Translate(2083), MessageButton.OK, MessageImage.Warning);
                                    return;
                                }
                                else if (voidResponse != null && voidResponse.Success && GlobalVars.GlobalIsBrazil)
                                {
                                    MessageDG.ShowInfo(this, "Cancelamento", "Nota cancelada com sucesso!");
                                }
                            }
                        }
                    }
                }

                //Cancel DocumentsUI ended
                OperationFinished?.Invoke();
                // Reached after a void, a declined confirmation, or when no row was selected.
                Destroy();
            }
            catch (Exception ex)
            {
                // On any exception the error is shown and logged, and the grid is reloaded so the
                // window stays usable.
                MessageDG.ShowError(this, "", ex.Message);
                Log.Write(ex);
                LoadGrid();
            }
        }

        /// <summary>
        /// Asks the cashier helper whether this document's sale must be received through the
        /// cashier.
        /// </summary>
        private bool IsValidSalesToReceiveInCashier(DocumentHeaderBE docHeader)
        {
            var cashierHelper = new CashierSalesDocumentHelper(_currentDb);
            return cashierHelper.ShouldReceiveSaleInCashier(docHeader);
        }

        /// <summary>
        /// Builds the cashier operation for an existing document (IsNew is false), taking session
        /// date and shift from this terminal's configuration.
        /// </summary>
        private CashierSalesDocumentOperation GetCashierSaleOperation(BusinessAccount cashierAccount, DocumentHeaderBE docHeader)
        {
            var config = new XConfigMemoryHelper(_currentDb).Get(IniFile.ConfigID);

            var operation = new CashierSalesDocumentOperation
            {
                BusinessAccount = cashierAccount,
                User = SystemSettings.CurrentUser,
                Terminal = IniFile.TerminalConfiguration,
                DocumentType = new DocumentTypeProvider(_currentDb).Get(docHeader.DocumentTypeId),
                DocumentGuid = docHeader.Guid,
                DocumentNumber = docHeader.Number,
                DocumentSerieId = docHeader.SerieId,
                SaleObservation = docHeader.Obs,
                ApplicationSessionDate = config.SessionDate,
                Shift = config.Shift,
                EntityKeyId = docHeader.EntityKeyId,
                IsNew = false
            };

            // The details are mapped after the operation is created because the mapping takes the
            // operation itself as input.
            operation.SaleDetails = SaleOperationMapping.ToCashierSaleDetails(docHeader.InvoicePaymentDetailsList, operation);

            return operation;
        }

        /// <summary>
        /// Returns true when the document has a related destination document, or when any of its
        /// OrderToPurchaseInvoice references names it as the origin; a null reference list counts
        /// as no match.
        /// </summary>
        private bool DocumentHasDestinations(DocumentHeaderBE document)
        {
            var destinationsRelations = new DocumentsRelationsProvider(_currentDb);
            if (destinationsRelations.DocumentIsRelated(document.DocumentTypeId, document.SerieId, document.Number))
                return true;

            var references = new DocumentReferenceProvider(_currentDb);
            var savedReferences = references.GetAllForDocument(DocHeader.Guid, DocumentRelationType.OrderToPurchaseInvoice);

            if (savedReferences?.Any(r => r.OriginDocumentGuid == document.Guid) is true)
                return true;

            return false;
        }

        /// <summary>
        /// Stores the chosen date range, discards the small layout and switches to the document
        /// list.
        /// </summary>
        protected void OnButtonOkFilter(object sender)
        {
            this.filterDateIni = calendarIni.Value;
            this.filterDateFim = calendarFim.Value;
            // A window holds only one child, so the old fxd is removed and destroyed before
            // Inicialize adds the new one built by Build.
            if (fxd != null)
            {
                this.Remove(fxd);
                fxd.Destroy();
                fxd.Dispose();
            }
            this.Inicialize();
        }

        /// <summary>
        /// Fetches headers for the stored date range, rebuilds the grid and restores the
        /// preselection; on an error reload it replaces the previous grid.
        /// </summary>
        private void LoadGrid()
        {
            if (this.dataGrid != null)
            {
                this.vboxGrid.Remove(this.dataGrid);
            }
            listGridHeaders = new List<DocumentHeaderBE>();

            // Payment-method mode only lists the invoice types named below, with the end date
            // passed as chosen.
            if (_editDoc == DocumentEdit.ChangePaymentMethod)
            {
                var documentHeaderProvider = new DocumentHeaderProvider(_currentDb);
                var documentSelectionCriteria = new DocumentSelectionCriteria
                {
                    InitialDate = this.filterDateIni,
                    FinalDate = this.filterDateFim,
                    InvoiceTypes = new List<string> { "FT",
                                                      "FR",
                                                      "ND",
                                                      "NC",
                                                      "FS",
                                                      "FPF",
                                                      "ORC",
                                                      "VCH"
                    },
                };

                listGridHeaders = documentHeaderProvider.GetAllHeaders(documentSelectionCriteria);
            }
            else
            {
                // Other modes query up to the day after the end date; a range of the 1st to the
                // 3rd queries up to the 4th.
                listGridHeaders = new DocumentHeaderProvider(_currentDb).GetAllHeaders(this.filterDateIni, this.filterDateFim.AddDays(1));
            }

            // Each column spec is header text, property name and alignment, with optional width
            // and number format; the first column has an empty header.
            dataGrid = new XDctrListFilter<DocumentHeaderBE>(this, listGridHeaders, new string[] {
                    "," + "DocumentIdentifier" +  ",left",
                    Language.Translate(10412) + "," +"DocumentKeyId" +  ",left",
                    Language.Translate(1004) + "," +"SerieId" + ",right",
                    Language.Translate(8655)  + "," +"Number" + ",right",
                    Language.Translate(4073) + "," + "SaleZoneAreaObjectId" + ",right",
                    Language.Translate(10502) + "," +"CreationUserId" + ",right",
                    Language.Translate(8656) + "," +"CreationDateDate" + ",left",
                    Language.Translate(10152) + "," +"CreationDateHour" + ",left",
                    Language.Translate(8657) + "," +"PaidAmount" + ",right,100,N2",
                    Language.Translate(20002) + "," +"EntityVat" + ",left",
                    Language.Translate(4235) + "," +"EntityDescription" + ",left"
                }
            );

            this.dataGrid.DataGridList.SetSortableAndReordenable(true, true);
            this.dataGrid.DataGridList.SetColumnsResizable(true);
            // Selects the first row when the list is not empty, so confirm acts on it without a
            // click.
            if (listGridHeaders.Count > 0)
            {
                this.dataGrid.DataGridList.SelectedRow = 0;
            }

            // Activating a row, such as double-clicking it, runs the same path as the OK button.
            this.dataGrid.DataGridList.RowActivated += new Gtk.RowActivatedHandler(this.OnDataGridRowActivated);

            if (_selectedDoc != null)
            {
                // FindIndex gives -1 when the preselected document is not in the list, leaving no
                // row selected.
                dataGrid.DataGridList.SelectedRow = listGridHeaders.FindIndex(l => l.Guid == _selectedDoc.Guid);
                Log.Write("[Linha Selecionada]: " + dataGrid.DataGridList.SelectedRow);
            }
            this.vboxGrid.Add(this.dataGrid);
            this.vboxGrid.ShowAll();
        }

        /// <summary>
        /// Requests a refund for the parent transaction, then fetches its status from the returned
        /// location; true only when the status reports type refund and accepted. The response is
        /// kept in _transactionDataResponse, and exceptions are logged and rethrown.
        /// </summary>
        private async Task<bool> RefundTransactionProcessor(string parentTransactionId)
        {

            ApiManager _apiManager = new ApiManager();
            try
            {
                //Refund
                var generateRefund = new GenerateRefund()
                {
                    ParentTransactionId = parentTransactionId
                };
                var refundLocation = await _apiManager.GenerateRefundPayment(generateRefund);
                // Without a location there is no status to query, so the refund counts as failed.
                if (refundLocation.Location is null)
                {
                    return false;
                }

                //Refund Status
                _transactionDataResponse = await _apiManager.GetPaymentStatus(refundLocation.Location);

                if (_transactionDataResponse == null)
                {
                    return false;
                }

                if (_transactionDataResponse.Type == "refund" && _transactionDataResponse.Status == "accepted")
                {
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Sends a RefundPayment request for the document and amount through the SIBS manager with
        /// the current time as text; true only when the call succeeds, returns data and reports a
        /// Success payment status.
        /// </summary>
        private async Task<bool> ExecuteRefundMBway(string DocumentIdentifier, decimal ActualCurrencyTotal, string ActualCurrencyKeyId, string TransactionId)
        {

            // DevolverMBWay     
            var tResponse = await _sibsmanager.ExecutePaymentEndpointBackOfficeAsync("RefundPayment", DateTime.Now.ToString(), DocumentIdentifier, ActualCurrencyTotal, ActualCurrencyKeyId, TransactionId);

            if (tResponse.Success && tResponse.Data != null
                && tResponse.Data.PaymentStatus == "Success")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Row activation reuses the confirm logic with a null sender.
        /// </summary>
        protected void OnDataGridRowActivated(object o, Gtk.RowActivatedArgs args)
        {
            OnButtonOkClicked(null);
        }

        /// <summary>
        /// True when the selected header has at least one DocumentSharedPaymentToDocument
        /// reference; a null list compares as not greater than 0 and gives false.
        /// </summary>
        private bool DocumentHasSharedPaymentsReferences(DocumentHeaderBE document)
        {
            var references = new DocumentReferenceProvider(_currentDb);
            var validIdsReferences = new List<DocumentRelationType>(1) { DocumentRelationType.DocumentSharedPaymentToDocument };
            var savedReferences = references.GetAllForDocument(DocHeader.Guid, validIdsReferences);

            return savedReferences?.Count > 0;
        }


        #region Builder
        /// <summary>
        /// Creates a new vbox2, vboxGrid, button row and fxd at the given scaled size and adds fxd
        /// to the window, replacing the earlier widget fields. Only the cancel handler is attached
        /// here; the OK handler is wired by FilterDays or Inicialize depending on the stage.
        /// </summary>
        protected virtual void Build(int width, int height)
        {
            Name = "XRest.CancelDocumentssss";
            Title = string.Format("CancelDocumentsUI");

            vbox2 = new VBox();
            vbox2.SetSizeRequest(width.scale(), height.scaleHeight());
            vbox2.Name = "vbox2";
            vbox2.Spacing = 6;
            vbox2.BorderWidth = (uint)10;

            vboxGrid = new VBox();
            vboxGrid.Name = "vboxGrid";
            vboxGrid.Spacing = 6;
            vboxGrid.BorderWidth = (uint)6;
            vbox2.Add(vboxGrid);
            // Keeps the grid area as the first child, above the button row packed at the end.
            Box.BoxChild w1 = ((Box.BoxChild)(vbox2[vboxGrid]));
            w1.Position = 0;
            hbox1 = new Gtk.HBox();
            hbox1.Name = "hbox1";
            hbox1.Spacing = 6;
            buttonOk = new XDctrButtonWT(ButtonType.BlueColor);
            buttonOk.Name = "buttonOk";
            // PackEnd places the buttons from the right, so OK sits to the right of Cancel.
            hbox1.PackEnd(buttonOk, false, false, (uint)5);

            buttonCancel = new XDctrButtonWT(ButtonType.Close);
            buttonCancel.Name = "buttonCancel";
            hbox1.PackEnd(buttonCancel, false, false, (uint)5);

            vbox2.PackEnd(hbox1, false, false, (uint)5);

            fxd = new Fixed();
            // The background is drawn at the same scaled size as vbox2, which is placed at the
            // origin of fxd.
            SkinUtilsUI.Background.SetFixedBackgroundColor(fxd, width.scale(), height.scaleHeight());

            fxd.Put(vbox2, 0, 0);
            this.Add(fxd);

            this.ShowAll();

            // Attached to the newly created button, so a rebuild does not leave a duplicate cancel
            // handler.
            this.buttonCancel.Clicked += OnButtonCancelClicked;
        }
        #endregion
    }
}
