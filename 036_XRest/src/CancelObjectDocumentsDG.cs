/*
 * Shows a modal list of closed sales documents, lets the operator narrow it by terminal, by user
 * and by a card number, and cancels the chosen document. The constructor loads a first list and
 * lays out the grid and controls on a fixed canvas. The two check boxes, the find button and the
 * Enter key each call ReloadList, which queries CancelObjectBO again with the current filter
 * state. OnButtonOKClicked checks the selection and permissions, asks for confirmation, reverses
 * payments, calls CancelPayment, restores stock, prints and refreshes the main screen. The
 * _cancelObject field carries the selected row through those steps, and currentFocusedObject links
 * the focus handler to the on-screen keyboard button.
 */
namespace XRest
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Gtk;
	using RalnoRa.Business;
	using RalnoRa.Business.Brazil;
	using RalnoRa.Business.Brazil.Tef;
	using RalnoRa.Data;
	using RalnoRa.Data.Providers;
	using RalnoRa.Entities;
	using RalnoRa.Entities.Brazil.Tef;
	using RalnoRa.Framework.ParallelWaiting;
	using RalnoRa.License;
	using RalnoRa.Loyalty_Processor;
	using RalnoRa.Utils;
	using static RalnoRa.Utils.Localization;
	using XRest.LR_Business.Tef;
	using XRest.Util;

	public class CancelObjectDocumentsDG : Window
	{
		private Label labelTitle;

		private Fixed fix;

		/// <summary>
		/// Owner window, set as TransientFor so this modal dialog stays above it.
		/// </summary>
		private Window parentWindow;

		private Entry entryCardNumber;

		private Button buttonFind;

		private XDctrButtonWT buttonOK;

		private XDctrButtonWT buttonClose;

		private Label labelUserOnly;

		private Label labelTerminalOnly;

		private XDctrCheckBox chkUserOnly;

		private XDctrCheckBox chkTerminalOnly;

		/// <summary>
		/// Grid bound to the current result list; each column is bound by property name to a
		/// CancelObjectBE member.
		/// </summary>
		private DataGridList<CancelObjectBE> grid;

		/// <summary>
		/// Current query result, replaced by ReloadList and handed to the grid through ModifyList.
		/// </summary>
		private List<CancelObjectBE> list;

		/// <summary>
		/// Row being cancelled. It is overwritten from the grid selection on OK, even with null,
		/// and later gets NumberPersons and DocumentGuid copied from the loaded header before
		/// CancelPayment uses it.
		/// </summary>
		private CancelObjectBE _cancelObject;

		/// <summary>
		/// One provider instance serves both the list queries and the CancelPayment call.
		/// </summary>
		private CancelObjectBO _cancelObjectProvider;

		private XDctrButtonWT keyboardButton;

		/// <summary>
		/// Last editable widget that gained focus, recorded by ActivateKeyboard and written to by
		/// OpenKeyboard.
		/// </summary>
		private object currentFocusedObject;

		public Dialog dgCashDro;

		public CancelObjectDocumentsDG(Window parent) :
				base(WindowType.Toplevel)
		{
			this.HeightRequest = ViewUtils.scaleHeight(500);
			this.WidthRequest = ViewUtils.scale(500);
			this.parentWindow = parent;
			this.TypeHint = Gdk.WindowTypeHint.Utility;
			this.Resizable = false;
			this.Decorated = false;
			this.AllowGrow = false;
			this.WindowPosition = WindowPosition.CenterAlways;
			this._cancelObject = new CancelObjectBE();
			this._cancelObjectProvider = new CancelObjectBO();
			// The first load passes false for both filters and 0 for the card number, although
			// both check boxes are set ticked further down; the filters first take effect on the
			// first ReloadList.
			this.list = this._cancelObjectProvider.GetList(
					false,
					false,
					0);
			this.fix = new Fixed();
			this.fix.HeightRequest = ViewUtils.scaleHeight(500);
			this.fix.WidthRequest = ViewUtils.scale(500);
			XRest.SkinUtilsUI.Background.SetFixedBackgroundColor(
					this.fix,
					ViewUtils.scale(500),
					ViewUtils.scaleHeight(500));
			this.labelTitle = new Label();
			this.labelTitle.LabelProp = Language.Translate(338, new string[0]);
			XRest.SkinUtilsUI.Font.SetLabelFont(this.labelTitle);
			this.fix.Put(
					this.labelTitle,
					ViewUtils.scale(10),
					ViewUtils.scaleHeight(10));
			// Each column spec is "header,PropertyName,alignment", with the header text taken from
			// the translation tables.
			this.grid = new DataGridList<CancelObjectBE>(
					this.list,
					new string[]
					{
						GlobalVars.GlobalTranslateConfigLangBE.Translate() + ",TableNumber,left",
						Language.Translate(10412, new string[0])
								+ ",DocumentTypeDescription,center",
						Language.Translate(10449, new string[0])
								+ ",DocumentSerie,center",
						Language.Translate(102, new string[0])
								+ ",DocumentNumber,right",
						Language.Translate(10202, new string[0])
								+ ",DocumentTotalHolder,right",
						Language.Translate(339, new string[0])
								+ ",DocumentCloseTimeHolder,center",
						Language.Translate(4029, new string[0])
								+ ",TerminalId,right",
						Language.Translate(10325, new string[0])
								+ ",CloseUserId,right"
					});
			this.grid.HeightRequest = ViewUtils.scaleHeight(300);
			this.grid.WidthRequest = ViewUtils.scale(480);
			this.grid.SetDataGridLines(TreeViewGridLines.Both);
			this.fix.Put(this.grid, ViewUtils.scale(10), ViewUtils.scaleHeight(30));
			this.entryCardNumber = new Entry();
			this.entryCardNumber.HeightRequest = ViewUtils.scaleHeight(30);
			this.entryCardNumber.WidthRequest = ViewUtils.scale(370);
			// Enter in this field reloads the list and may confirm a single match directly (see
			// OnEntryCardNumberKeyRelease).
			this.entryCardNumber.KeyReleaseEvent +=
					new KeyReleaseEventHandler(this.OnEntryCardNumberKeyRelease);
			// Gaining focus enables the keyboard button and records this entry as its target.
			this.entryCardNumber.FocusInEvent +=
					new FocusInEventHandler(this.ActivateKeyboard);
			this.fix.Put(
					this.entryCardNumber,
					ViewUtils.scale(10),
					ViewUtils.scaleHeight(340));
			this.buttonFind = new Button(
					new Image(this.RenderIcon(Stock.Find, IconSize.Menu, "")));
			this.buttonFind.HeightRequest = ViewUtils.scaleHeight(30);
			this.buttonFind.WidthRequest = ViewUtils.scale(50);
			this.buttonFind.Clicked += new EventHandler(this.OnButtonFindClicked);
			this.fix.Put(
					this.buttonFind,
					ViewUtils.scale(380),
					ViewUtils.scaleHeight(340));
			this.chkUserOnly = new XDctrCheckBox();
			// Value is set before ValueChange is subscribed, so building the dialog does not
			// trigger a reload.
			this.chkUserOnly.Value = true;
			this.chkUserOnly.ValueChange +=
					new XDctrCheckBox.ValueChangeEvent(this.OnCheckUserOnlyValueChanged);
			this.fix.Put(
					this.chkUserOnly,
					ViewUtils.scale(10),
					ViewUtils.scaleHeight(375));
			this.labelUserOnly = new Label(Language.Translate(340, new string[0]));
			XRest.SkinUtilsUI.Font.SetLabelFont(this.labelUserOnly);
			this.fix.Put(
					this.labelUserOnly,
					ViewUtils.scale(85),
					ViewUtils.scaleHeight(385));
			this.chkTerminalOnly = new XDctrCheckBox();
			this.chkTerminalOnly.Value = true;
			this.chkTerminalOnly.ValueChange +=
					new XDctrCheckBox.ValueChangeEvent(this.OnCheckTerminalOnlyValueChanged);
			this.fix.Put(
					this.chkTerminalOnly,
					ViewUtils.scale(10),
					ViewUtils.scaleHeight(410));
			this.labelTerminalOnly = new Label(Language.Translate(341, new string[0]));
			XRest.SkinUtilsUI.Font.SetLabelFont(this.labelTerminalOnly);
			this.fix.Put(
					this.labelTerminalOnly,
					ViewUtils.scale(85),
					ViewUtils.scaleHeight(420));
			this.keyboardButton = new XDctrButtonWT(ButtonType.KeyBoard);
			this.keyboardButton.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(
					this.OpenKeyboard);
			this.fix.Put(
					this.keyboardButton,
					ViewUtils.scale(10),
					ViewUtils.scaleHeight(445));
			this.buttonClose = new XDctrButtonWT(ButtonType.Close);
			this.buttonClose.HeightRequest = ViewUtils.scaleHeight(50);
			this.buttonClose.WidthRequest = ViewUtils.scale(120);
			this.buttonClose.Clicked +=
					new XDctrButtonWT.XDctrButtonClickedEventHandler(
							this.OnButtonCloseClicked);
			this.fix.Put(
					this.buttonClose,
					ViewUtils.scale(120),
					ViewUtils.scaleHeight(440));
			this.buttonOK = new XDctrButtonWT(ButtonType.Ok);
			this.buttonOK.HeightRequest = ViewUtils.scaleHeight(50);
			this.buttonOK.WidthRequest = ViewUtils.scale(120);
			this.buttonOK.Text = Language.Translate(31103, new string[0]);
			this.buttonOK.Clicked +=
					new XDctrButtonWT.XDctrButtonClickedEventHandler(this.OnButtonOKClicked);
			this.fix.Put(
					this.buttonOK,
					ViewUtils.scale(260),
					ViewUtils.scaleHeight(440));
			this.Add(this.fix);
			// Modal together with TransientFor keeps input on this dialog until it is destroyed.
			this.Modal = true;
			this.TransientFor = this.parentWindow;
			// Focus starts in the card number field so typed input goes there without a click.
			if (this.entryCardNumber.CanFocus)
			{
				this.entryCardNumber.GrabFocus();
			}
		}

		private void OnCheckUserOnlyValueChanged(bool NewValue)
		{
			this.ReloadList();
		}

		private void OnCheckTerminalOnlyValueChanged(bool NewValue)
		{
			this.ReloadList();
		}

		/// <summary>
		/// Runs the full cancellation. Any early return before the try block leaves the window open
		/// and nothing cancelled. Returns inside the try block also leave the window open, but
		/// refunds done before them have already run.
		/// </summary>
		private void OnButtonOKClicked(object sender)
		{
			// GetSelectedDocument yields null when no row is selected; the check below stops there
			// with a message.
			CancelObjectBE selectedDocument = this.grid.GetSelectedDocument();
			this._cancelObject = selectedDocument;
			if (selectedDocument == null)
			{
				MessageDG.ShowExclamation(
						this,
						Constant.ApplicationName,
						Language.Translate(42437, new string[0]));
				return;
			}
			// Type and series are looked up in the global cached lists by id. Either may be null,
			// and the checks that use them are then skipped.
			XConfigDocumentsTypesBE xconfigDocumentsTypesBE = (from x in
							 GlobalVars.GlobalListXConfigDocumentsTypes
					 where x.Id == this._cancelObject.DocumentType
					 select x).FirstOrDefault<XConfigDocumentsTypesBE>();
			XConfigDocumentsSeriesBE xconfigDocumentsSeriesBE = (from x in
							 GlobalVars.GlobalListXConfigDocumentsSeries
					 where x.Id == this._cancelObject.DocumentSerie
					 select x).FirstOrDefault<XConfigDocumentsSeriesBE>();
			// Documents whose series has SourceBilling 5 are refused here.
			if (xconfigDocumentsSeriesBE != null
					&& xconfigDocumentsSeriesBE.SourceBilling == 5u)
			{
				MessageDG.ShowExclamation(
						this,
						Language.Translate(63, new string[0]),
						Language.Translate(40144, new string[0]));
				return;
			}
			UserBE userOnGlobalListEmployee = MainWindow.GetUserOnGlobalListEmployee(
						GlobalVars.GlobalEmployeeNumber);
			// The permission check runs only when both the document type and the current employee
			// were found; if either is missing the cancellation goes ahead.
			if (xconfigDocumentsTypesBE != null
					&& userOnGlobalListEmployee != null
					&& !userOnGlobalListEmployee.CheckActionPermission(xconfigDocumentsTypesBE, DocAction.Cancel))
			{
				MessageDG.ShowExclamation(
						this,
						Language.Translate(63, new string[0]),
						Language.Translate(39165, new string[0]));
				return;
			}
			// Defaults to the document's own table; it is replaced below when tables are limited.
			int tableNumber = this._cancelObject.TableNumber;
			string text = Language.Translate(42438, new string[0])
					+ " "
					+ this._cancelObject.TableNumber.ToString()
					+ " ?";
			// With limited tables the prompt names the document as "[type] serie/number" instead
			// of the table.
			if (!IniFile.TerminalConfiguration.UnlimitedNumberTables)
			{
				text = Language.Translate(30406, new string[0])
						+ " ["
						+ this._cancelObject.DocumentTypeDescription
						+ "] "
						+ this._cancelObject.DocumentSerie.ToString()
						+ "/"
						+ this._cancelObject.DocumentNumber.ToString();
			}
			if (MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, text)
					== MessageDG.MessageResponse.Yes)
			{
				// With limited tables a target table is chosen: the terminal number in the Basic
				// program, otherwise a value typed on the numeric keypad. A result of 0 or less
				// aborts silently. Outside Basic, a value above GlobalMaxBoardNumber is refused
				// (e.g. 120 with a maximum of 100 shows the info message and returns).
				if (!IniFile.TerminalConfiguration.UnlimitedNumberTables)
				{
					tableNumber = 0;
					if (SolroMex.XDProgram == XDProg.Basic)
					{
						tableNumber = IniFile.Terminal;
					}
					else
					{
						XDctrNumericKeyboardWT xdctrNumericKeyboardWT = new XDctrNumericKeyboardWT(
								this,
								"MESA",
								false,
								"");
						tableNumber = (int)xdctrNumericKeyboardWT.Run();
					}
					if (tableNumber <= 0)
					{
						return;
					}
					if (tableNumber > GlobalVars.GlobalMaxBoardNumber
							&& SolroMex.XDProgram != XDProg.Basic)
					{
						MessageDG.ShowInfo(
								this,
								Constant.ApplicationName,
								string.Format(
										Language.Translate(12113, new string[0]),
										GlobalVars.GlobalMaxBoardNumber));
						return;
					}
				}
				object obj = new DocumentHeaderProvider();
				SalesDocumentProvider salesDocumentProvider = new SalesDocumentProvider();
				// This local list shadows the field; every later use of list in this method means
				// these body lines, which are used for printing and the loyalty refund.
				List<DocumentBodyBE> list = salesDocumentProvider.GetAllDocumentBodyOf(
							this._cancelObject.DocumentType,
							this._cancelObject.DocumentSerie,
							this._cancelObject.DocumentNumber,
							"DocumentsBodys");
				// Note the argument order here is number, serie, type, unlike the body query
				// above.
				DocumentHeaderBE documentHeaderBE = ((DocumentHeaderProvider)obj).Get(
							this._cancelObject.DocumentNumber,
							this._cancelObject.DocumentSerie,
							this._cancelObject.DocumentType,
							"DocumentsHeaders");
				// A cancellation reason is required when the client country code equals either
				// listed value, or when any of the NFCe, NFe or NFSe managers is active and the
				// header has at least one SalesNFCeProvider record.
				bool flag = SolroMex.ClientCountryCode == 351 || SolroMex.ClientCountryCode == 244
						|| ((RalnoRa.Business.Brazil.NFCeManager.IsActive
						|| NFeManager.IsActive
						|| NFSeManager.IsActive)
						&& new SalesNFCeProvider().Get(documentHeaderBE.Guid).Count > 0);
				if (flag)
				{
					ReasonUI reasonUI = new ReasonUI(
							Language.Translate(12286, new string[0]),
							this);
					// Only a Run result of -3 continues; any other response aborts before anything
					// is changed. The reason is stored on the header and travels with it into the
					// calls below.
					if (reasonUI.Run() != -3)
					{
						return;
					}
					documentHeaderBE.StatusReason = reasonUI.ReasonText;
				}
				// The series is read from the database by the header's SerieId, while the type
				// comes from the cached global list. Both feed the invoice check and the printing.
				XConfigDocumentsSeriesBE xconfigDocumentsSeriesBE2 = new
							DocumentSeriesProvider().Get(
								documentHeaderBE.SerieId);
				XConfigDocumentsTypesBE xconfigDocumentsTypesBE2 = (
						from o in GlobalVars.GlobalListXConfigDocumentsTypes
						where o.Id == documentHeaderBE.DocumentTypeId
						select o).FirstOrDefault<XConfigDocumentsTypesBE>();
				// Payment lines loaded onto the header are used for the amount summed below, for
				// the voucher reversal loop and by the refund helpers.
				documentHeaderBE.InvoicePaymentDetailsList = DocumentHeaderBO.GetInstance().SelectInvoicePaymentDetailsHeaderList(
							documentHeaderBE.Number,
							documentHeaderBE.SerieId,
							documentHeaderBE.DocumentTypeId);
				// Sums the Total of every payment line whose mechanism is "NU". For example, lines
				// NU 10.00, NU 5.50 and CC 20.00 give 15.50.
				decimal num = (from o in
								   documentHeaderBE.InvoicePaymentDetailsList
						   where o.PaymentMechanism == "NU"
						   select o).Sum((InvoicePaymentDetailsBE o) => o.Total);
				(from o in
								documentHeaderBE.InvoicePaymentDetailsList
						where o.PaymentMechanism == "CC"
						select o).Sum((InvoicePaymentDetailsBE o) => o.Total);
				(from o in
								documentHeaderBE.InvoicePaymentDetailsList
						where o.PaymentMechanism == "CD"
						select o).Sum((InvoicePaymentDetailsBE o) => o.Total);
				// Money refunds run only for a non-zero document total on a document type that
				// IsInvoice reports true for.
				if (this._cancelObject.DocumentTotal != decimal.Zero && xconfigDocumentsTypesBE2 != null
						&& xconfigDocumentsTypesBE2.IsInvoice())
				{
					// A configured cash machine pays out the summed amount first. If
					// WaitForCompletion fails, the flow stops with the machine's error before any
					// cancellation.
					if (num > decimal.Zero && CashMachine.HasConfiguredMachine)
					{
						CashMachineTransactionManager cashMachineTransactionManager = new CashMachineTransactionManager();
						cashMachineTransactionManager.Payment(num);
						if (!cashMachineTransactionManager.WaitForCompletion())
						{
							MessageDG.ShowExclamation(
									this,
									Constant.ApplicationName,
									GlobalVars.GlobalCashMachineError);
							return;
						}
					}
					// The card terminal refund runs before the TEF refund. Only the TEF response
					// can stop the flow here; a null response lets it continue.
					TpaMachineTransactionHelpers.Refund(documentHeaderBE, false, null);
					global::RalnoRa.Entities.FunctionResponse functionResponse = RefundTef(
								documentHeaderBE);
					if (functionResponse != null && !functionResponse.Success)
					{
						return;
					}
				}
				// An exception in any step below is logged and shown as a generic message, and the
				// window is still destroyed afterwards.
				try
				{
					VoucherProvider voucherProvider = new VoucherProvider();
					global::RalnoRa.Entities.Voucher voucher = voucherProvider.GetForDocument(
								documentHeaderBE.Guid);
					// When a voucher issued by this document has already been partly spent, the
					// operator sees its total and spent value, formatted with the voucher currency
					// mask, and may answer No to stop.
					if (voucher != null && voucher.SpentValue > decimal.Zero
						&& MessageDG.ShowQuestionYesNo(
								this,
								Constant.ApplicationName,
								Language.Translate(
										46925,
										new string[]
										{
											voucher.TotalValue.ToString(
														voucher.Currency.MaskCurrency(false, true)),
											voucher.SpentValue.ToString(
														voucher.Currency.MaskCurrency(false, true))
										})) == MessageDG.MessageResponse.No)
					{
						return;
					}
					// This lookup uses the document's SaleZoneAreaObjectId. For a prepaid-card
					// series that is not yearly, the document total is credited back to that card
					// as a prepayment with zero bonus.
					SeriesDiscountBE seriesDiscountForTable = TableManager.GetInstance()
								.GetSeriesDiscountForTable(
										documentHeaderBE.SaleZoneAreaObjectId);
					if (documentHeaderBE.Total > decimal.Zero
							&& seriesDiscountForTable != null
							&& seriesDiscountForTable.PrepaidCards
							&& seriesDiscountForTable.SerieType != SeriesDiscountType.Year)
					{
						PaymentTypeBE paymentTypeBE = GlobalVars.GlobalListPaymentType.Find(
									(PaymentTypeBE o) =>
										o.Id == documentHeaderBE.PaymentType);
						// An unknown payment type falls back to the first entry of the global
						// payment type list.
						if (paymentTypeBE == null)
						{
							paymentTypeBE = GlobalVars.GlobalListPaymentType[0];
						}
						PrePaymentInfo prePaymentInfo = new PrePaymentInfo
								{
										XConf = GlobalVars.GlobalXConfigBE,
										CardNumber = documentHeaderBE.SaleZoneAreaObjectId,
										Amount = documentHeaderBE.Total,
										Bonus = decimal.Zero,
										Description = Language.Translate(42439, new string[0]),
										PaymentType = paymentTypeBE,
										FromExternalDevice = false,
										EmployeeNumber = GlobalVars.GlobalEmployeeNumber,
										Customer = GlobalVars.GlobalCustomer
								};
						// The prepayment is registered on a cloned database connection.
						new CheckingAccountCardsBO(
								Db.CurrentDatabase.Clone())
								.RegisterPrePayment(
										prePaymentInfo,
										true);
					}
					// Copied so that CancelPayment and the guid-based ledger and voucher deletions
					// below can find the document.
					this._cancelObject.NumberPersons = documentHeaderBE.NumberPersons;
					this._cancelObject.DocumentGuid = documentHeaderBE.Guid;
					BusinessAccountLedgerProvider
							businessAccountLedgerProvider =
							new BusinessAccountLedgerProvider();
					// This second lookup uses the chosen table number, not the sale zone id. A
					// prepaid non-yearly series takes the short branch: set the board, cancel,
					// delete ledger entries, void vouchers and reload. No stock change and no
					// printing happen there.
					SeriesDiscountBE seriesDiscountForTable2 =
							TableManager.GetInstance().GetSeriesDiscountForTable(
									tableNumber);
					if (seriesDiscountForTable2 != null
							&& seriesDiscountForTable2.PrepaidCards
							&& seriesDiscountForTable2.SerieType != SeriesDiscountType.Year)
					{
						ItemsSelectionWT.GetInstance().mainWindow.SetBoardNumber(
								tableNumber,
								false,
								true,
								null);
						this._cancelObjectProvider.CancelPayment(
								this._cancelObject,
								tableNumber,
								true);
						businessAccountLedgerProvider.DeleteByDocumentGuid(
								this._cancelObject.DocumentGuid);
						voucherProvider.SetVoidFromDocGuid(
								this._cancelObject.DocumentGuid);
						ItemsSelectionWT.GetInstance().ReloadRequest();
					}
					else
					{
						// The regular branch cancels with false, then removes ledger entries and
						// vouchers, puts item stock back from the document and deletes its stock
						// orders.
						this._cancelObjectProvider.CancelPayment(
								this._cancelObject,
								tableNumber,
								false);
						businessAccountLedgerProvider.DeleteByDocumentGuid(
								this._cancelObject.DocumentGuid);
						voucherProvider.SetVoidFromDocGuid(
								this._cancelObject.DocumentGuid);
						ItemStockProvider itemStockProvider = new ItemStockProvider();
						itemStockProvider.UpdateItemStockFromDocument(
								documentHeaderBE.Guid,
								true);
						itemStockProvider.DeleteStockOrders(
								documentHeaderBE.Guid);
						// Batch stock is updated and its orders deleted only on a MySQL database.
						if (Db.CurrentDatabase.DbType == DbTypes.MYSQL)
						{
							ItemBatchStockOrdersProvider
										   itemBatchStockOrdersProvider =
										   new ItemBatchStockOrdersProvider();
							itemBatchStockOrdersProvider.UpdateItemBatchStockFromDocument(
									documentHeaderBE.Guid,
									true);
							itemBatchStockOrdersProvider.UpdateItemBatchStockDatesFromDocument(
									documentHeaderBE.Guid);
							itemBatchStockOrdersProvider.DeleteBatchStockOrders(
									documentHeaderBE.Guid);
						}
						// A cancellation slip is printed only when both the body lines and the
						// header were loaded.
						if (list != null && documentHeaderBE != null)
						{
							if (GlobalVars.GlobalIsBrazil)
							{
								XCPrintSystem.PrintFunctionSCONTA(
										IniFile.Terminal,
										documentHeaderBE,
										list,
										xconfigDocumentsSeriesBE2,
										xconfigDocumentsTypesBE2,
										SaleZoneAreaObjectBO.GetInstance().DbSelect(
												documentHeaderBE.SaleZoneAreaObjectId),
										MainWindow.GetUserOnGlobalListEmployee(
												GlobalVars.GlobalEmployeeNumber),
										null,
										null,
										null);
							}
							else
							{
								// A customer missing from the cache is replaced by an empty
								// Entity. A null EntityKeyId is passed to the balance query as "".
								Entity entity = (from x in GlobalVars.GlobalListEntity
										where x.KeyId == documentHeaderBE.EntityKeyId
										select x).FirstOrDefault<Entity>() ?? new Entity();
								entity.Balance = new CheckingAccountCustomerProvider()
										.GetCustomerBalance(
												documentHeaderBE.EntityKeyId ?? "");
								// The amount tendered is passed as Total plus Change, with Change
								// on its own (e.g. total 18.00 and change 2.00 pass 20.00 and
								// 2.00).
								XCPrintSystem.PrintFunctionFCONTA(
										IniFile.Terminal,
										documentHeaderBE,
										list,
										documentHeaderBE.Total + documentHeaderBE.Change,
										documentHeaderBE.Change,
										"DocBodysCanceled",
										Language.Translate(5040, new string[0]),
										true,
										"DocHeadersCanceled",
										xconfigDocumentsSeriesBE2,
										xconfigDocumentsTypesBE2,
										SaleZoneAreaObjectBO.GetInstance().DbSelect(
												documentHeaderBE.SaleZoneAreaObjectId),
										MainWindow.GetUserOnGlobalListEmployee(
												GlobalVars.GlobalEmployeeNumber),
										entity,
										null,
										null,
										false,
										null);
							}
							// Basic reloads the whole item screen. Other programs refresh only
							// when the open board is the cancelled table.
							if (SolroMex.XDProgram == XDProg.Basic)
							{
								ItemsSelectionWT.GetInstance().ReloadRequest();
							}
							else if (GlobalVars.GlobalBoardNumber == tableNumber)
							{
								ItemsSelectionWT.GetInstance().ReloadAirMenuRequest(
										tableNumber,
										null);
							}
						}
					}
					// When a fiscal document generator is active the document is voided there too.
					// A failure shows the error and returns without destroying the window, after
					// the cancellation above has already been made.
					if (BRFiscalDocumentManager.HasActiveDocumentGenerator)
					{
						global::RalnoRa.Entities.FunctionResponse functionResponse2 =
								new BRFiscalDocumentManager(Db.CurrentDatabase.Clone())
								.VoidDocument(
										documentHeaderBE);
						if (!functionResponse2.Success)
						{
							MessageDG.ShowError(
									this,
									"Cancelamento",
									functionResponse2.GetErrorMessage());
							return;
						}
					}
					VoucherPaymentDetailProvider
							voucherPaymentDetailProvider =
							new VoucherPaymentDetailProvider();
					// Each VT payment line that has a ChildGuid has its voucher payment detail
					// deleted and the line total taken off the voucher's SpentValue (e.g. spent
					// 30.00 minus a 12.00 line leaves 18.00).
					foreach (InvoicePaymentDetailsBE invoicePaymentDetailsBE in
							documentHeaderBE.InvoicePaymentDetailsList)
					{
						if (invoicePaymentDetailsBE.PaymentMechanism
								== RalnoRa.Utils.PaymentMechanism.VT.ToString()
								&& invoicePaymentDetailsBE.ChildGuid != Guid.Empty)
						{
							VoucherPaymentDetail voucherPaymentDetail =
									voucherPaymentDetailProvider.Get(
											invoicePaymentDetailsBE.ChildGuid);
							if (voucherPaymentDetail != null)
							{
								voucherPaymentDetailProvider.Delete(voucherPaymentDetail);
								if (voucherPaymentDetail.Voucher != null)
								{
									voucherPaymentDetail
													.Voucher
													.SpentValue -= invoicePaymentDetailsBE.Total;
									new VoucherProvider().VoucherUpdate(voucherPaymentDetail.Voucher);
								}
							}
						}
					}
					// For a customer held in the global dictionary with an empty or "0" KeyId, a
					// loyalty identifier stored in the document's extra info turns the entity into
					// a subscriber with that identifier as mobile phone. These changes are made on
					// the object in GlobalDictionaryEntities.
					if (GlobalVars.GlobalDictionaryEntities.ContainsKey(
							documentHeaderBE.EntityKeyId))
					{
						Entity entity2 = GlobalVars.GlobalDictionaryEntities[
								documentHeaderBE.EntityKeyId];
						if (string.IsNullOrEmpty(entity2.KeyId) || entity2.KeyId == "0")
						{
							SalesDocumentExtraInfo extraInfo = salesDocumentProvider.GetExtraInfo(
									documentHeaderBE.Guid);
							if (extraInfo != null
									&& !string.IsNullOrEmpty(
											extraInfo.LoyaltyCustomerIdentifier))
							{
								entity2.QeroSubscriber = true;
								entity2.QeroSubscriptionDate = DateTime.MinValue;
								entity2.MobilePhone1 = extraInfo.LoyaltyCustomerIdentifier;
							}
						}
						// Loyalty points are refunded only for invoices of validated subscribers,
						// passing the points-used references of the document.
						if (LoyaltyProcessor.Current.ValidateSubscriber(entity2)
								&& xconfigDocumentsTypesBE2.IsInvoice())
						{
							List<DocumentReferenceBE> allForDocument =
									new DocumentReferenceProvider().GetAllForDocument(
											documentHeaderBE.Guid,
											DocumentRelationType.PointsUsed);
							LoyaltyProcessor.Current.RefundDocument(
									new List<LoyaltyProcessorReturnObject>(1)
									{
										new LoyaltyProcessorReturnObject(
												entity2,
												documentHeaderBE,
												list,
												allForDocument,
												true,
												"")
									});
						}
					}
					// With customer bar discount in use, a customer with a stored card has the
					// discount annulled through CasinoAPI, using the decrypted card, the document
					// identifier and a fresh request guid.
					if (GlobalVars.GlobalUsingCustomerBarDiscount
							&& this._cancelObject.EntityKeyId != "0"
							&& GlobalVars.GlobalDictionaryEntities.ContainsKey(
									this._cancelObject.EntityKeyId))
					{
						CasinoAPI casinoAPI = new CasinoAPI();
						Entity entity3 = GlobalVars.GlobalDictionaryEntities[
								this._cancelObject.EntityKeyId];
						if (!string.IsNullOrWhiteSpace(entity3.CustomerCard))
						{
							casinoAPI.RequestDiscountAnnulment(
									SimpleCrypt.Decrypt(
											entity3.CustomerCard,
											"CARD_ENCRYPTION_KEY_PLACEHOLDER"),
									documentHeaderBE.DocumentIdentifier,
									Guid.NewGuid().ToString());
						}
					}
				}
				catch (Exception exception)
				{
					RalnoRa.Utils.Log.Write(exception);
					MessageDG.ShowExclamation(
							this,
							Constant.ApplicationName,
							Language.Translate(2083, new string[0]));
				}
				// Reached after success and after a caught exception, but not after the returns
				// inside the try block.
				this.Destroy();
			}
		}

		private void OnButtonCloseClicked(object sender)
		{
			this.Destroy();
		}

		private void OnButtonFindClicked(object sender, EventArgs e)
		{
			this.ReloadList();
		}

		/// <summary>
		/// Enter reloads the list; when exactly one row is found it is selected and the OK handler
		/// runs with a null sender, which still shows the confirmation prompt.
		/// </summary>
		private void OnEntryCardNumberKeyRelease(
				object o,
				KeyReleaseEventArgs args)
		{
			if (args.Event.Key == Gdk.Key.Return)
			{
				this.ReloadList();
				if (this.grid.RowsCount == 1)
				{
					this.grid.SelectedRow = 0;
					this.OnButtonOKClicked(null);
				}
			}
		}

		/// <summary>
		/// Re-queries with the current filters. Blank text sends card number 0, the same value the
		/// first load uses. A negative GetCardNumber result shows a message and leaves the grid
		/// unchanged.
		/// </summary>
		public void ReloadList()
		{
			int cardNumber = 0;
			if (this.entryCardNumber.Text.Trim() != "")
			{
				cardNumber = Function.GetCardNumber(this.entryCardNumber.Text);
				if (cardNumber < 0)
				{
					MessageDG.ShowExclamation(
							this,
							Constant.ApplicationName,
							RalnoRa.Utils.Localization.Language.Translate(
									40784,
									new string[0]));
					return;
				}
			}
			// Argument order is terminal-only first, then user-only, then card number.
			this.list = this._cancelObjectProvider.GetList(
					this.chkTerminalOnly.Value,
					this.chkUserOnly.Value,
					cardNumber);
			// ReConnectData is called after ModifyList so the grid shows the new list.
			this.grid.ModifyList(this.list);
			this.grid.ReConnectData();
			if (this.entryCardNumber.CanFocus)
			{
				this.entryCardNumber.GrabFocus();
			}
		}

		/// <summary>
		/// The keyboard button is disabled first and enabled again only when the sender is focused
		/// and its exact runtime type is Entry, TextView or FormatedEntryWT; subclasses of these do
		/// not count. For any other sender currentFocusedObject keeps its previous value.
		/// </summary>
		protected void ActivateKeyboard(object sender, FocusInEventArgs args)
		{
			this.keyboardButton.Sensitive = false;
			if (sender.GetType() == typeof(Entry) && (sender as Entry).IsFocus)
			{
				this.currentFocusedObject = sender;
				this.keyboardButton.Sensitive = true;
			}
			if (sender.GetType() == typeof(TextView) && (sender as TextView).IsFocus)
			{
				this.currentFocusedObject = sender;
				this.keyboardButton.Sensitive = true;
			}
			if (sender.GetType() == typeof(FormatedEntryWT) && (sender as FormatedEntryWT).IsFocus)
			{
				this.currentFocusedObject = sender;
				this.keyboardButton.Sensitive = true;
			}
		}

		/// <summary>
		/// Writes the keypad result into the recorded widget as a decimal string (e.g. 1234 becomes
		/// "1234"). The recorded object is treated as an Entry.
		/// </summary>
		protected void OpenKeyboard(XDctrButtonWT sender)
		{
			if (this.currentFocusedObject != null)
			{
				Entry entry = this.currentFocusedObject as Entry;
				XDctrNumericKeyboardWT xdctrNumericKeyboardWT = new XDctrNumericKeyboardWT(this, "", false, "");
				entry.Text = ((decimal)xdctrNumericKeyboardWT.Run()).ToString();
			}
		}

		/// <summary>
		/// Returns a successful response when the sale needs no TEF processing. Otherwise it blocks
		/// on the asynchronous refund for the document guid through MessagePumpParallelWaiter,
		/// prints any coupons in the response data and returns that response, whose Success decides
		/// whether cancellation goes on.
		/// </summary>
		private static RalnoRa.Entities.FunctionResponse RefundTef(
				DocumentHeaderBE documentHeader)
		{
			if (!TefTransactionManager.SaleRequestsTefProcessing(documentHeader))
			{
				return new global::RalnoRa.Entities.FunctionResponse(true);
			}
			TefGateway tefGateway = new TefGateway();
			TefFunctionResponse<List<TefTransactionDetail>> tefFunctionResponse =
					MessagePumpParallelWaiter.WaitFor<TefFunctionResponse<List<TefTransactionDetail>>>(
							tefGateway.RefundWithFeedbackAsync(documentHeader.Guid));
			TefCouponPrintManager.PrintCouponsIfNeeded(
					tefFunctionResponse.ResponseData,
					null);
			return tefFunctionResponse;
		}
	}
}
