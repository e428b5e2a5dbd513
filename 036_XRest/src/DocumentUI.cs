/*
 * A modal GTK window for issuing, looking up, reprinting and cancelling receipts that settle a
 * customer's pending documents. Each constructor runs LoadVars, then MyBuild, then LoadEvents.
 * LoadVars picks the document type, the series and the next number that MyBuild shows, and
 * LoadEvents wires handlers onto the widgets MyBuild created. Picking a customer fills the grid
 * with pending documents. Edits to the grid, discount, total and other-values fields update shared
 * decimal fields, which RaiseTotals writes back to the screen. Saving runs Validate, a payment
 * dialog and Save, which builds the receipt with its tax lines, runs the TPA, cash machine,
 * cashier and TEF steps, persists it and may send it to AGT.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Gtk;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Business;
using RalnoRa.Utils;
using RalnoRa.BusinessAccountFlow.Utils;
using RalnoRa.BusinessAccountFlow.Authorization;
using RalnoRa.BusinessAccountFlow.CashierSession;
using static RalnoRa.Utils.Localization;
using RalnoRa.Entities.Brazil.Tef;
using RalnoRa.Business.Brazil.Tef;
using RalnoRa.Framework.ParallelWaiting;
using XRest.LR_Business.Tef;
using System.IO;
using System.Text;
using XRest.Util;
using RalnoRa.PosDevices;

namespace XRest
{
	//*********************************************************

	public class DocumentUI : Window
	{
		//*********************************************************
		// Variaveis locais correspondentes apenas a informacoes de apresentacao
		//*********************************************************
		private Dialog dialog;
		/// <summary>
		/// The getter reports whether the balance entry sits inside hbCustomerVAT. MyBuild creates
		/// lbCustomerBalance and txtCustomerBalance without packing them, so they stay off screen
		/// until this property is assigned.
		/// </summary>
		public bool ShowCustomerBalance
		{
			get
			{
				return hbCustomerVAT.Children.Contains(txtCustomerBalance);
			}
			// Each assignment flips the packing: if the balance entry is present, both widgets are
			// removed; otherwise the label and then the entry are appended after the VAT entry,
			// whatever value was assigned.
			set
			{
				if (hbCustomerVAT.Children.Contains(txtCustomerBalance))
				{
					hbCustomerVAT.Remove(txtCustomerBalance);
					hbCustomerVAT.Remove(lbCustomerBalance);
				}
				else
				{
					hbCustomerVAT.PackStart(lbCustomerBalance, false, false, 0);
					hbCustomerVAT.PackStart(txtCustomerBalance, true, true, 0);
				}
			}
		}
		/// <summary>
		/// The getter is true when vbObservation is a child of mainVbox. MyBuild builds
		/// vbObservation but does not pack it, so the observation box appears only through this
		/// setter.
		/// </summary>
		public bool ShowObservation
		{
			get
			{
				return mainVbox.Children.Contains(vbObservation);
			}
			// The box is removed only when present and value is false, and added only when absent
			// and value is true, so repeated assignments of the same value change nothing in the
			// layout.
			set
			{
				if (mainVbox.Children.Contains(vbObservation) && !value)
				{
					mainVbox.Remove(vbObservation);
				}
				else if (!mainVbox.Children.Contains(vbObservation) & value)
				{
					mainVbox.PackStart(vbObservation, false, false, 0);
					vbObservation.HeightRequest = ViewUtils.scaleHeight(60);
					// At the end of MyBuild, mainVbox has 10 children. After the pack there are
					// 11, and index 11 - 3 = 8 places the box after the paid-amount row, ahead of
					// the last separator and the button row.
					mainVbox.ReorderChild(vbObservation, mainVbox.Children.Length - 3);
				}
				// ShowAll runs on every assignment so that widgets just packed become visible.
				this.ShowAll();
			}
		}

		/// <summary>
		/// Window size is scaled once and reused for the window, the background Fixed and mainVbox,
		/// so all three keep the same dimensions.
		/// </summary>
		private int _WinWidth = ViewUtils.scale(1024);
		private int _WinHeight = ViewUtils.scaleHeight(768);
		/// <summary>
		/// Each entry is "header,PropertyName" for the invoice grid. The property part names the
		/// ReceiptBodyBE member that a column shows, and the same names come back as propName in
		/// OnInvoiceLIstObjectChange. The first column (SignedToPayHolder) has a blank header and
		/// holds the tick.
		/// </summary>
		private string[] tmpColumns = {
			"  ,SignedToPayHolder",
			$"{Language.Translate(102)},Number",
			$"{Language.Translate(10449)},SerieId",
			$"{Language.Translate(14263)},DocumentTypeDescription",
			$"{Language.Translate(8656)},CreationDate",
			$"{Language.Translate(14340)},AgeTradingHolder",
			$"{Language.Translate(5048)},DueDate",
			$"{Language.Translate(14239)},Total",
			$"{Language.Translate(14013)},OriginalCurrencyKeyId",
			$"{Language.Translate(14341)},DueValue",
			$"{Language.Translate(14342)},ToPayValueHolder"
		};

		
		VBox mainVbox;
		VBox leftVBox;
		VBox vbObservation;
		HBox hboxBasicData;
		HBox UpHBox;
		HBox DownHBox;
		HBox buttonHBox;
		/// <summary>
		/// hbCustomerVAT also hosts the balance label and entry when ShowCustomerBalance toggles
		/// them in.
		/// </summary>
		HBox hbCustomerVAT, hbStockDate, hbTotaValues;

		XDctrDateCalendarWT calDocDate;
		XDctrDateCalendarWT calStockDate, calLoadDate, calUnloadDate;

		XDctrButtonWT btAddCustomer,
		btCustomerSearch,
		btEmployeeSearch,
		btZoneSearch,
		btReceiptSearch,
		btSave,
		btExis,
		btKeyboard,
		btPrint,
		btDelete,
		btNew,
		btExtract,
		btAnaliticExtract;

		ComboBox cmbSerie, cmbDocumetType;
		/// <summary>
		/// Rows are ReceiptBodyBE objects, either pending documents of the selected customer or the
		/// body lines of a loaded receipt. Column order follows tmpColumns.
		/// </summary>
		XDctrListView<ReceiptBodyBE> InvoiceGridList;

		TextView txvObservation;
		EntryXD txtDocumentNumber,
		txtCustomerNumber,
		txtCustomerName,
		txtCustomerAddress,
		txtCustomerPostalCode,
		txtCustomerCity,
		txtCustomerVAT,
		txtCustomerBalance;
		EntryXD txtEmployeeNumber,
		txtEmployeeName;
		EntryXD txtZoneId,
		txtZoneDescription;
		EntryXD txtYourReference, txtMatricula, txtLoadPlace, txtUnloadPlace;
		EntryXD txtRetainedIRS,
		txtDiscountPercentage,
		txtDiscountValue;
		/// <summary>
		/// Shows _reciptTotal + _otherValues with the currency symbol. RaiseTotals is its only
		/// writer.
		/// </summary>
		Label lbPaidAmount;
		EntryXD txtChangeDiference,
		txtOtherValues,
		txtTotal;
		Label lbCustomerBalance;


		/// <summary>
		/// _receiptTotalwithoutDiscounts is the sum of rounded ToPayValueHolder values,
		/// _reciptDiscount a percentage and _reciptDiscountValue its amount. _reciptTotal is the
		/// base minus the discount value, and _receiptTotalHoldindTaxes sums PaidHoldingTaxesAmount
		/// of ticked rows. Handlers keep these in step before calling RaiseTotals.
		/// </summary>
		decimal _reciptTotal,
		_receiptTotalwithoutDiscounts,
		_receiptTotalHoldindTaxes,
		_reciptDiscount,
		_reciptDiscountValue;
		/// <summary>
		/// Amount charged on top of _reciptTotal. The payment dialog receives their sum. Grid edits
		/// reset it to zero; OnTotalToPay_RaiseEvent sets it when the typed total exceeds what the
		/// rows can absorb.
		/// </summary>
		decimal _otherValues;

		/// <summary>
		/// Para se detetar quando a informação do cliente foi
		/// carregada de um documento gravado.
		/// Esta variavel tem de ser posta a true ANTES de qualquer
		/// alteração dos campos.
		/// </summary>
		bool _loaded,
		_signChange,
		_forceDocumentType;

		bool _showPrintButton = false;

		/// <summary>
		/// Variavel declarada instantaneamente na execução da classe 
		/// que identifica se foram usados documentos de recibos na utilização da ui.
		/// 
		/// Esta variavel foi implementada de forma a definir a origem de onde os 
		/// valores utilizados no totais vem, de forma a colocar sincronia nos valores.
		/// 
		/// Para dentro programaticamente a varavel será setada para true quando é selecionado 
		/// um cliente da lista de pesquisa e false quando este cliende é gravado, e portanto
		/// será usado outra fonte de valores
		/// </summary>
		bool _usingReceipts = false;

		/// <summary>
		/// Series offered in cmbSerie, in the same order as its entries, so a combo index is also
		/// an index into this list.
		/// </summary>
		List<XConfigDocumentsSeriesBE> listDocSerie;
		/// <summary>
		/// Combo labels "KeyId - Description" built from the same filter and order as
		/// GlobalReceiptDocuments, so both share indices.
		/// </summary>
		string[] arrayDocTypes;
		/// <summary>
		/// Initial combo indices chosen in LoadVars. -1 means no match, leaving the combo without a
		/// selection.
		/// </summary>
		int tempSelectedSerie, tempSelectedDocType;
		/// <summary>
		/// Last counter number plus one for the current type and series. Zero or less is shown as
		/// "1" by MyBuild and ClearCustomer.
		/// </summary>
		int _numberSugestion = 0;
		//*********************************************************
		// Classes globais da UI instanciadas localmente
		//*********************************************************
		EntityProvider _entityProvider;
		UserBE currentUser;
		/// <summary>
		/// Customer whose data fills the form. Changed handlers and ClearCustomer set it to null,
		/// and Save and the delete handler replace it with a refreshed entity.
		/// </summary>
		Entity currentCustomer;

		/// <summary>
		/// Database object cloned in LoadVars and shared by receiptDocumentProvider,
		/// _entityProvider, the counter provider in Save and the header provider in
		/// ReprintInvoices.
		/// </summary>
		DbUniversal _context;
		/// <summary>
		/// Used only to read the last counter number for the suggestion. Save creates its own
		/// counter provider on _context to allocate and lock numbers.
		/// </summary>
		DocumentCounterProvider counterControler;
		ReceiptDocumentProvider receiptDocumentProvider;
		/// <summary>
		/// Saved receipt currently displayed, or null while composing a new one. It decides what
		/// the print and delete buttons act on, and Save reuses its identity when _usingReceipts is
		/// true.
		/// </summary>
		ReceiptHeaderBE currentReceipt;

		XConfigDocumentsTypesBE currentDocumentType;
		XConfigDocumentsSeriesBE currentDocumentSerie;
		/// <summary>
		/// Document types whose InvoiceType is "RE", indexed exactly like arrayDocTypes and
		/// cmbDocumetType.
		/// </summary>
		List<XConfigDocumentsTypesBE> GlobalReceiptDocuments;

		//*********************************************************

		public DocumentUI(Window parentWin)
		: base(WindowType.Toplevel)
		{
			this.Decorated = false;
			this.Title = "Dados do Documento";
			this.WidthRequest = _WinWidth;
			this.HeightRequest = _WinHeight;
			this.TransientFor = parentWin;

			this.WindowPosition = WindowPosition.CenterAlways;
			this.TypeHint = Gdk.WindowTypeHint.Dialog;
			this.Modal = true;

			// Order matters: MyBuild reads arrayDocTypes, listDocSerie, the temp indices,
			// currentUser and _numberSugestion set by LoadVars, and LoadEvents subscribes to
			// widgets that MyBuild creates.
			this.LoadVars(null, null);
			this.MyBuild();
			this.LoadEvents();

			// The terminal's ini setting switches the window to full screen when it reads
			// FULLSCREEN, in any case and with surrounding spaces trimmed.
			if (IniFile.ScreenMode.Trim().ToUpper() == "FULLSCREEN")
				Fullscreen();
		}

		/// <summary>
		/// Same setup as the other constructors. The given type is preferred only when no global
		/// type is selected, or when it is absent from the receipt types it falls back.
		/// </summary>
		public DocumentUI(Window parentWin, XConfigDocumentsTypesBE documentType)
		: base(WindowType.Toplevel)
		{
			this.Decorated = false;
			this.Title = Language.Translate(43560);
			this.WidthRequest = _WinWidth;
			this.HeightRequest = _WinHeight;

			this.TransientFor = parentWin;
			this.WindowPosition = WindowPosition.CenterAlways;
			this.TypeHint = Gdk.WindowTypeHint.Dialog;
			this.Modal = true;

			this.LoadVars(documentType, null);
			this.MyBuild();
			this.LoadEvents();

			if (IniFile.ScreenMode.Trim().ToUpper() == "FULLSCREEN")
				Fullscreen();
		}

		/// <summary>
		/// Passes only a series hint. LoadVars still picks the type from global or terminal
		/// defaults.
		/// </summary>
		public DocumentUI(Window parentWin, XConfigDocumentsSeriesBE documentSerie)
		: base(WindowType.Toplevel)
		{
			this.Decorated = false;
			this.Title = Language.Translate(43560);
			this.WidthRequest = _WinWidth;
			this.HeightRequest = _WinHeight;

			this.TransientFor = parentWin;
			this.WindowPosition = WindowPosition.CenterAlways;
			this.TypeHint = Gdk.WindowTypeHint.Dialog;
			this.Modal = true;

			this.LoadVars(null, documentSerie);
			this.MyBuild();
			this.LoadEvents();
			if (IniFile.ScreenMode.Trim().ToUpper() == "FULLSCREEN")
				Fullscreen();
		}

		/// <summary>
		/// Passes both hints. LoadVars applies its priority rules to each independently.
		/// </summary>
		public DocumentUI(Window parentWin, XConfigDocumentsTypesBE documentType, XConfigDocumentsSeriesBE documentSerie)
		: base(WindowType.Toplevel)
		{
			this.Decorated = false;
			this.Title = Language.Translate(43560);
			this.WidthRequest = _WinWidth;
			this.HeightRequest = _WinHeight;

			this.TransientFor = parentWin;
			this.WindowPosition = WindowPosition.CenterAlways;
			this.TypeHint = Gdk.WindowTypeHint.Dialog;
			this.Modal = true;

			this.LoadVars(documentType, documentSerie);
			this.MyBuild();
			this.LoadEvents();

			if (IniFile.ScreenMode.Trim().ToUpper() == "FULLSCREEN")
				Fullscreen();
		}

		//*********************************************************
		// Metodos privados da classe
		//*********************************************************

		private void MyBuild()
		{
			// The Fixed carries the skin background and holds mainVbox at the origin. mainVbox is
			// sized to the whole window and holds every other row.
			Fixed fWin = new Fixed();
			SkinUtilsUI.Background.SetFixedBackgroundColor(fWin, _WinWidth, _WinHeight);
			this.Add(fWin);

			mainVbox = new VBox(false, 6);
			mainVbox.BorderWidth = (uint)ViewUtils.scaleHeight(15);
			mainVbox.WidthRequest = _WinWidth;
			mainVbox.HeightRequest = _WinHeight;
			fWin.Put(mainVbox, 0, 0);

			hboxBasicData = new HBox(false, 6);
			mainVbox.PackStart(hboxBasicData, false, false, 0);

			// Active starts at the index chosen in LoadVars. The combo is disabled only when
			// _forceDocumentType is true, which keeps the type fixed.
			cmbDocumetType = new ComboBox(arrayDocTypes);
			cmbDocumetType.Active = tempSelectedDocType;
			cmbDocumetType.WidthRequest = ViewUtils.scale(75);
			cmbDocumetType.HeightRequest = ViewUtils.scaleHeight(30);
			cmbDocumetType.Sensitive = !_forceDocumentType;
			hboxBasicData.PackStart(cmbDocumetType, true, true, 0);

			Label label = new Label(Language.Translate(31663) + ":");
			SkinUtilsUI.Font.SetLabelFont(label);
			hboxBasicData.PackStart(label, false, false, 0);

			txtDocumentNumber = new EntryXD();
			txtDocumentNumber.Name = "txtDocumentNumber";
			// Pre-fills the next receipt number. Pressing Enter here instead loads an existing
			// receipt with this number.
			txtDocumentNumber.Text = _numberSugestion <= 0 ? "1" : _numberSugestion.ToString();
			txtDocumentNumber.WidthRequest = ViewUtils.scale(40);
			txtDocumentNumber.HeightRequest = ViewUtils.scaleHeight(30);
			txtDocumentNumber.Format = EntryXD.FormatType.Integer;
			hboxBasicData.PackStart(txtDocumentNumber, true, true, 0);

			btReceiptSearch = new XDctrButtonWT(ButtonType.Search);
			btReceiptSearch.HeightRequest = ViewUtils.scaleHeight(30);
			hboxBasicData.PackStart(btReceiptSearch, false, false, 0);

			// Labels read "Id - Description". tempSelectedSerie may be -1, in which case no series
			// is selected until the user picks one.
			cmbSerie = new ComboBox(listDocSerie.Select(s => s.Id + " - " + s.Description).ToArray());
			cmbSerie.Active = tempSelectedSerie;
			cmbSerie.WidthRequest = ViewUtils.scale(60);
			cmbSerie.HeightRequest = ViewUtils.scaleHeight(30);
			hboxBasicData.PackStart(cmbSerie, true, true, 0);


			calDocDate = new XDctrDateCalendarWT();
			// The document date starts at the session date rather than the machine clock.
			// LoadCustomer resets it to the same value.
			calDocDate.Value = Function.GetSessionDateTime();
			calDocDate.WidthRequest = ViewUtils.scale(75);
			calDocDate.HeightRequest = ViewUtils.scaleHeight(30);
			hboxBasicData.PackStart(calDocDate, true, true, 0);


			Label lbCustomerNumber = new Label(Language.Translate(10314) + ":");
			SkinUtilsUI.Font.SetLabelFont(lbCustomerNumber);
			hboxBasicData.PackStart(lbCustomerNumber, false, false, 0);

			txtCustomerNumber = new EntryXD();
			txtCustomerNumber.Name = "txtCustomerNumber";
			txtCustomerNumber.FontSize = ViewUtils.scaleHeight(12);
			txtCustomerNumber.Text = "";
			txtCustomerNumber.WidthRequest = ViewUtils.scale(80);
			txtCustomerNumber.HeightRequest = ViewUtils.scaleHeight(30);
			hboxBasicData.PackStart(txtCustomerNumber, true, true, 0);

			btCustomerSearch = new XDctrButtonWT(ButtonType.Search);
			btCustomerSearch.HeightRequest = ViewUtils.scaleHeight(30);
			hboxBasicData.PackStart(btCustomerSearch, false, false, 0);

			btAddCustomer = new XDctrButtonWT(ButtonType.Add);
			btAddCustomer.HeightRequest = ViewUtils.scaleHeight(30);

			mainVbox.PackStart(new HSeparator(), false, false, 0);

			UpHBox = new HBox(false, 6);
			mainVbox.PackStart(UpHBox, false, false, 0);

			leftVBox = new VBox(false, 6);
			UpHBox.PackStart(leftVBox, true, true, 0);

			hbStockDate = new HBox(false, 6);
			Label lbStockDate = new Label(Language.Translate(32185));
			SkinUtilsUI.Font.SetLabelFont(lbStockDate);
			lbStockDate.Xalign = 0;
			lbStockDate.WidthRequest = ViewUtils.scale(100);
			hbStockDate.PackStart(lbStockDate, false, false, 0);

			calStockDate = new XDctrDateCalendarWT();
			calStockDate.Value = DateTime.Now;
			calStockDate.HeightRequest = ViewUtils.scaleHeight(27);
			hbStockDate.PackStart(calStockDate, true, true, 0);

			HBox hbEmployee = new HBox(false, 6);
			leftVBox.PackStart(hbEmployee, true, false, 0);

			Label lbEmployee = new Label(Language.Translate(14080));
			SkinUtilsUI.Font.SetLabelFont(lbEmployee);
			lbEmployee.WidthRequest = ViewUtils.scale(100);
			lbEmployee.Xalign = 0;
			hbEmployee.PackStart(lbEmployee, false, false, 0);

			txtEmployeeNumber = new EntryXD();
			txtEmployeeNumber.Name = "txtEmployeeNumber";
			txtEmployeeNumber.Format = EntryXD.FormatType.Integer;
			txtEmployeeNumber.FontSize = ViewUtils.scaleHeight(12);
			txtEmployeeNumber.HeightRequest = ViewUtils.scaleHeight(27);
			txtEmployeeNumber.WidthRequest = ViewUtils.scale(50);
			// The employee fields default to the session employee found in LoadVars, or stay empty
			// when none was found.
			txtEmployeeNumber.Text = currentUser != null ? currentUser.Id.ToString() : "";
			hbEmployee.PackStart(txtEmployeeNumber, false, false, 0);

			txtEmployeeName = new EntryXD();
			txtEmployeeName.FontSize = ViewUtils.scaleHeight(12);
			txtEmployeeName.HeightRequest = ViewUtils.scaleHeight(27);
			txtEmployeeName.Text = currentUser != null ? currentUser.Name : "";
			hbEmployee.PackStart(txtEmployeeName, true, true, 0);

			btEmployeeSearch = new XDctrButtonWT(ButtonType.Search);
			btEmployeeSearch.HeightRequest = ViewUtils.scaleHeight(27);
			hbEmployee.PackStart(btEmployeeSearch, false, false, 0);

			HBox hbZone = new HBox(false, 6);
			leftVBox.PackStart(hbZone, true, false, 0);

			Label lbZone = new Label(Language.Translate(4224));
			SkinUtilsUI.Font.SetLabelFont(lbZone);
			lbZone.WidthRequest = ViewUtils.scale(100);
			lbZone.Xalign = 0;
			hbZone.PackStart(lbZone, false, false, 0);

			txtZoneId = new EntryXD();
			txtZoneId.Format = EntryXD.FormatType.Integer;
			txtZoneId.FontSize = ViewUtils.scaleHeight(12);
			txtZoneId.HeightRequest = ViewUtils.scaleHeight(27);
			txtZoneId.WidthRequest = ViewUtils.scale(50);
			// The zone and your-reference fields are created insensitive and are not filled
			// anywhere in the shown code.
			txtZoneId.Sensitive = false;
			hbZone.PackStart(txtZoneId, false, false, 0);

			txtZoneDescription = new EntryXD();
			txtZoneDescription.FontSize = ViewUtils.scaleHeight(12);
			txtZoneDescription.HeightRequest = ViewUtils.scaleHeight(27);
			txtZoneDescription.Sensitive = false;
			hbZone.PackStart(txtZoneDescription, true, true, 0);

			btZoneSearch = new XDctrButtonWT(ButtonType.Search);
			btZoneSearch.HeightRequest = ViewUtils.scaleHeight(27);
			btZoneSearch.Sensitive = false;
			hbZone.PackStart(btZoneSearch, false, false, 0);

			HBox hbYourReference = new HBox(false, 6);
			leftVBox.PackStart(hbYourReference, true, false, 0);

			Label lbYourReference = new Label(Language.Translate(43572));
			SkinUtilsUI.Font.SetLabelFont(lbYourReference);
			lbYourReference.WidthRequest = ViewUtils.scale(100);
			lbYourReference.Xalign = 0;
			hbYourReference.PackStart(lbYourReference, false, false, 0);

			txtYourReference = new EntryXD();
			txtYourReference.Text = "";
			txtYourReference.FontSize = ViewUtils.scaleHeight(12);
			txtYourReference.HeightRequest = ViewUtils.scaleHeight(27);
			txtYourReference.Sensitive = false;
			hbYourReference.PackStart(txtYourReference, true, true, 0);

			//***************************
			UpHBox.PackStart(new VSeparator(), false, false, 0);
			VBox rightVbox = new VBox(false, 6);
			UpHBox.PackStart(rightVbox, true, true, 0);

			HBox hbCustomerName = new HBox(false, 6);
			rightVbox.PackStart(hbCustomerName, false, false, 0);

			Label lbCustomerName = new Label(Language.Translate(103));
			SkinUtilsUI.Font.SetLabelFont(lbCustomerName);
			lbCustomerName.Xalign = 0;
			lbCustomerName.WidthRequest = ViewUtils.scale(80);
			hbCustomerName.PackStart(lbCustomerName, false, false, 0);

			txtCustomerName = new EntryXD();
			txtCustomerName.FontSize = ViewUtils.scaleHeight(12);
			txtCustomerName.HeightRequest = ViewUtils.scaleHeight(27);
			txtCustomerName.Text = "";
			hbCustomerName.PackStart(txtCustomerName, true, true, 0);

			HBox hbCustomerAddress = new HBox(false, 6);
			rightVbox.PackStart(hbCustomerAddress, false, false, 0);

			Label lbCustomerAddress = new Label(Language.Translate(2504));
			SkinUtilsUI.Font.SetLabelFont(lbCustomerAddress);
			lbCustomerAddress.Xalign = 0;
			lbCustomerAddress.WidthRequest = ViewUtils.scale(80);
			hbCustomerAddress.PackStart(lbCustomerAddress, false, false, 0);

			txtCustomerAddress = new EntryXD();
			txtCustomerAddress.FontSize = ViewUtils.scaleHeight(12);
			txtCustomerAddress.HeightRequest = ViewUtils.scaleHeight(27);
			txtCustomerAddress.Text = "";
			hbCustomerAddress.PackStart(txtCustomerAddress, true, true, 0);

			HBox hbCustomerPostalCode = new HBox(false, 6);
			rightVbox.PackStart(hbCustomerPostalCode, false, false, 0);

			Label lbCustomerPostalCode = new Label(Language.Translate(2506));
			SkinUtilsUI.Font.SetLabelFont(lbCustomerPostalCode);
			lbCustomerPostalCode.Xalign = 0;
			lbCustomerPostalCode.WidthRequest = ViewUtils.scale(80);
			hbCustomerPostalCode.PackStart(lbCustomerPostalCode, false, false, 0);

			txtCustomerPostalCode = new EntryXD();
			txtCustomerPostalCode.FontSize = ViewUtils.scaleHeight(12);
			txtCustomerPostalCode.HeightRequest = ViewUtils.scaleHeight(27);
			txtCustomerPostalCode.WidthRequest = ViewUtils.scale(100);
			txtCustomerPostalCode.Text = "";
			hbCustomerPostalCode.PackStart(txtCustomerPostalCode, false, false, 0);

			txtCustomerCity = new EntryXD();
			txtCustomerCity.FontSize = ViewUtils.scaleHeight(12);
			txtCustomerCity.HeightRequest = ViewUtils.scaleHeight(27);
			txtCustomerCity.Text = "";
			hbCustomerPostalCode.PackStart(txtCustomerCity, true, true, 0);

			hbCustomerVAT = new HBox(false, 6);
			rightVbox.PackStart(hbCustomerVAT, false, false, 0);

			Label lbCustomerVAT = new Label(Language.Translate(2513));
			SkinUtilsUI.Font.SetLabelFont(lbCustomerVAT);
			lbCustomerVAT.Xalign = 0;
			lbCustomerVAT.WidthRequest = ViewUtils.scale(80);
			hbCustomerVAT.PackStart(lbCustomerVAT, false, false, 0);

			txtCustomerVAT = new EntryXD();
			txtCustomerVAT.FontSize = ViewUtils.scaleHeight(12);
			txtCustomerVAT.HeightRequest = ViewUtils.scaleHeight(27);
			txtCustomerVAT.Text = "";
			hbCustomerVAT.PackStart(txtCustomerVAT, true, true, 0);

			lbCustomerBalance = new Label(Language.Translate(4271));
			SkinUtilsUI.Font.SetLabelFont(lbCustomerBalance);
			
			// The balance entry is read-only and right aligned. Its insensitive foreground is set
			// to white. LoadCustomer writes the balance with a D or C suffix.
			txtCustomerBalance = new EntryXD();
			txtCustomerBalance.FontSize = ViewUtils.scaleHeight(12);
			txtCustomerBalance.HeightRequest = ViewUtils.scaleHeight(27);
			txtCustomerBalance.WidthRequest = ViewUtils.scale(55);
			txtCustomerBalance.Xalign = 1;
			txtCustomerBalance.Sensitive = false;
			txtCustomerBalance.ModifyFg(StateType.Insensitive, new Gdk.Color(0xff, 0xff, 0xff));
			txtCustomerBalance.Text = "";

			//*****************
			// UI Intermedia

			mainVbox.PackStart(new HSeparator(), false, false, 0);

			//*****************
			// Lista de Documentos

			InvoiceGridList = new XDctrListView<ReceiptBodyBE>(new List<ReceiptBodyBE>(), tmpColumns);
			// Eleven flags, one per tmpColumns entry: only the tick column and the last column
			// (ToPayValueHolder) can be edited in the grid.
			InvoiceGridList.EditableColumns = new bool[] { true, false, false, false, false, false, false, false, false, false, true };
			InvoiceGridList.Sortable = true;
			InvoiceGridList.FontSize = ViewUtils.scaleHeight(12);
			InvoiceGridList.ShowLineColor = true;
			InvoiceGridList.GrideLines = TreeViewGridLines.None;
			InvoiceGridList.SetScrollBarPolicy(PolicyType.Automatic, PolicyType.Automatic);
			mainVbox.PackStart(InvoiceGridList, true, true, 0);

			DownHBox = new HBox(false, 6);

			VBox rightDownVbox = new VBox(false, 6);
			DownHBox.PackStart(rightDownVbox, true, true, 0);

			Label lbStock = new Label(Language.Translate(14344));
			SkinUtilsUI.Font.SetLabelFont(lbStock);
			lbStock.Xalign = 0;
			rightDownVbox.PackStart(lbStock, false, false, 0);

			HBox hbMatricula = new HBox(false, 6);
			rightDownVbox.PackStart(hbMatricula, false, false, 0);

			Label lbMatricula = new Label(Language.Translate(14345));
			SkinUtilsUI.Font.SetLabelFont(lbMatricula);
			lbMatricula.Xalign = 0;
			lbMatricula.WidthRequest = ViewUtils.scale(100);
			hbMatricula.PackStart(lbMatricula, false, false, 0);

			txtMatricula = new EntryXD();
			txtMatricula.HeightRequest = ViewUtils.scaleHeight(27);
			txtMatricula.FontSize = ViewUtils.scaleHeight(12);
			hbMatricula.PackStart(txtMatricula, true, true, 0);





			HBox hbLoad = new HBox(false, 6);
			rightDownVbox.PackStart(hbLoad, false, false, 0);

			Label lbLoad = new Label(Language.Translate(14346));
			SkinUtilsUI.Font.SetLabelFont(lbLoad);
			lbLoad.Xalign = 0;
			lbLoad.WidthRequest = ViewUtils.scale(100);
			hbLoad.PackStart(lbLoad, false, false, 0);

			txtLoadPlace = new EntryXD();
			txtLoadPlace.HeightRequest = ViewUtils.scaleHeight(27);
			txtLoadPlace.FontSize = ViewUtils.scaleHeight(12);
			hbLoad.PackStart(txtLoadPlace, true, true, 0);





			HBox hbLoadDate = new HBox(false, 6);
			rightDownVbox.PackStart(hbLoadDate, false, false, 0);

			Label lbLoadDate = new Label(Language.Translate(14347));
			SkinUtilsUI.Font.SetLabelFont(lbLoadDate);
			lbLoadDate.Xalign = 0;
			lbLoadDate.WidthRequest = ViewUtils.scale(100);
			hbLoadDate.PackStart(lbLoadDate, false, false, 0);

			calLoadDate = new XDctrDateCalendarWT();
			calLoadDate.Value = DateTime.Now;
			calLoadDate.HeightRequest = ViewUtils.scaleHeight(27);
			hbLoadDate.PackStart(calLoadDate, true, true, 0);





			HBox hbUnload = new HBox(false, 6);
			rightDownVbox.PackStart(hbUnload, false, false, 0);

			Label lbUnload = new Label(Language.Translate(14348));
			SkinUtilsUI.Font.SetLabelFont(lbUnload);
			lbUnload.Xalign = 0;
			lbUnload.WidthRequest = ViewUtils.scale(100);
			hbUnload.PackStart(lbUnload, false, false, 0);

			txtUnloadPlace = new EntryXD();
			txtUnloadPlace.HeightRequest = ViewUtils.scaleHeight(27);
			txtUnloadPlace.FontSize = ViewUtils.scaleHeight(12);
			hbUnload.PackStart(txtUnloadPlace, true, true, 0);





			HBox hbUnloadDate = new HBox(false, 6);
			rightDownVbox.PackStart(hbUnloadDate, false, false, 0);

			Label lbUnloadDate = new Label(Language.Translate(14349));
			SkinUtilsUI.Font.SetLabelFont(lbUnloadDate);
			lbUnloadDate.Xalign = 0;
			lbUnloadDate.WidthRequest = ViewUtils.scale(100);
			hbUnloadDate.PackStart(lbUnloadDate, false, false, 0);

			calUnloadDate = new XDctrDateCalendarWT();
			calUnloadDate.Value = DateTime.Now;
			calUnloadDate.HeightRequest = ViewUtils.scaleHeight(27);
			hbUnloadDate.PackStart(calUnloadDate, true, true, 0);

			rightDownVbox.PackStart(new Fixed(), true, true, 0);
			DownHBox.PackStart(new VSeparator(), false, false, 0);

			// Built with a label and a text view. It reaches the screen only through
			// ShowObservation, while Save and LoadRecipt still read and write txvObservation's
			// buffer.
			vbObservation = new VBox(false, 0);
			Label lbObservation = new Label(Language.Translate(827));
			lbObservation.Xalign = 0;
			SkinUtilsUI.Font.SetLabelFont(lbObservation);
			vbObservation.PackStart(lbObservation, false, false, 0);

			txvObservation = new TextView();
			txvObservation.WidthRequest = ViewUtils.scale(480);
			txvObservation.HeightRequest = ViewUtils.scaleHeight(160);
			vbObservation.PackStart(txvObservation, true, true, 0);

			mainVbox.PackStart(new HSeparator(), false, false, 0);

			//************
			// Totais

			hbTotaValues = new HBox(false, 1);
			mainVbox.PackStart(hbTotaValues, false, false, 0);

			// Valor Retido
			VBox vbTaxes = new VBox(false, 1);
			Label lbRetainedIRS = new Label(Language.Translate(14350) + ":");
			lbRetainedIRS.Xalign = 0;
			SkinUtilsUI.Font.SetLabelFont(lbRetainedIRS);
			vbTaxes.PackStart(lbRetainedIRS, false, false, 0);
			// Read-only display of _receiptTotalHoldindTaxes, written by RaiseTotals.
			txtRetainedIRS = new EntryXD();
			txtRetainedIRS.Sensitive = false;
			txtRetainedIRS.Text = "0.00";
			txtRetainedIRS.Format = EntryXD.FormatType.Decimal;
			vbTaxes.PackStart(txtRetainedIRS, true, true, 0);
			hbTotaValues.PackStart(vbTaxes, true, true, 0);

			// Desconto do c0liente
			VBox vbDiscNum = new VBox(false, 1);
			Label lbDiscountPercentage = new Label(Language.Translate(14351) + ":");
			lbDiscountPercentage.Xalign = 0;
			SkinUtilsUI.Font.SetLabelFont(lbDiscountPercentage);
			vbDiscNum.PackStart(lbDiscountPercentage, false, false, 0);
			txtDiscountPercentage = new EntryXD();
			txtDiscountPercentage.Text = "0.00";
			// Both Enter on key release and leaving the field call SetDiscountPercentage.
			// RaiseTotals setting the text does not raise either event.
			txtDiscountPercentage.KeyReleaseEvent += HandleDiscountPercentageChanged;
			txtDiscountPercentage.FocusOutEvent += HandleDiscountPercentageFocusOut;
			txtDiscountPercentage.Format = EntryXD.FormatType.Decimal;
			txtDiscountPercentage.Name = "txtDiscountPercentage";
			vbDiscNum.PackStart(txtDiscountPercentage, true, true, 0);
			hbTotaValues.PackStart(vbDiscNum, true, true, 0);

			VBox vbDiscValue = new VBox(false, 1);
			Label lbDiscountValue = new Label(Language.Translate(4287) + ":");
			lbDiscountValue.Xalign = 0;
			SkinUtilsUI.Font.SetLabelFont(lbDiscountValue);
			vbDiscValue.PackStart(lbDiscountValue, false, false, 0);
			txtDiscountValue = new EntryXD();
			txtDiscountValue.Text = "0.00";
			// Same pattern as the percentage entry, but SetDiscountValue derives the percentage
			// from the typed amount.
			txtDiscountValue.KeyReleaseEvent += HandleDiscountValueChanged;
			txtDiscountValue.FocusOutEvent += HandleDiscountValueFocusOut;
			txtDiscountValue.Format = EntryXD.FormatType.Decimal;
			txtDiscountValue.Name = "txtDiscountValue";
			vbDiscValue.PackStart(txtDiscountValue, true, true, 0);
			hbTotaValues.PackStart(vbDiscValue, true, true, 0);

			// Troco
			VBox vbChangeValue = new VBox(false, 1);
			Label lbChange = new Label(Language.Translate(14353) + ":");
			lbChange.Xalign = 0;
			SkinUtilsUI.Font.SetLabelFont(lbChange);
			vbChangeValue.PackStart(lbChange, false, false, 0);
			txtChangeDiference = new EntryXD();
			txtChangeDiference.Sensitive = false;
			txtChangeDiference.Text = "0.00";
			txtChangeDiference.Format = EntryXD.FormatType.Decimal;
			vbChangeValue.PackStart(txtChangeDiference, true, true, 0);
			hbTotaValues.PackStart(vbChangeValue, true, true, 0);

			VBox vbOther = new VBox(false, 1);
			Label lbOtherValues = new Label(Language.Translate(14354) + ":");
			lbOtherValues.Xalign = 0;
			SkinUtilsUI.Font.SetLabelFont(lbOtherValues);
			vbOther.PackStart(lbOtherValues, false, false, 0);
			txtOtherValues = new EntryXD();
			txtOtherValues.Name = "txtOtherValues";
			txtOtherValues.Text = "0.00";
			txtOtherValues.Format = EntryXD.FormatType.Decimal;
			vbOther.PackStart(txtOtherValues, true, true, 0);
			hbTotaValues.PackStart(vbOther, true, true, 0);

			VBox vbTotal = new VBox(false, 1);
			Label lbTotal = new Label(Language.Translate(10202) + ":");
			lbTotal.Xalign = 0;
			SkinUtilsUI.Font.SetLabelFont(lbTotal);
			vbTotal.PackStart(lbTotal, false, false, 0);
			// Editable: a new total typed here is spread over the grid rows by
			// OnTotalToPay_RaiseEvent. The Name lets the on-screen keyboard route to that handler.
			txtTotal = new EntryXD();
			txtTotal.Name = "txtTotal";
			txtTotal.Format = EntryXD.FormatType.Decimal;
			txtTotal.Text = "0.00";
			vbTotal.PackStart(txtTotal, true, true, 0);
			hbTotaValues.PackStart(vbTotal, true, true, 0);

			Label lbPaidValue = new Label(Language.Translate(35027) + ":");
			lbPaidValue.Xalign = 0;
			SkinUtilsUI.Font.SetLabelFont(lbPaidValue, true, SkinUtilsUI.Font.FontSize.H2);

			// Large right-aligned amount packed at the end of its row; RaiseTotals writes it with
			// the currency symbol.
			lbPaidAmount = new Label();
			lbPaidAmount.Xalign = 1;
			SkinUtilsUI.Font.SetLabelFont(lbPaidAmount, true, SkinUtilsUI.Font.FontSize.H1);
			lbPaidAmount.Text = "0.00";

			HBox hbPaidValue = new HBox();
			hbPaidValue.PackEnd(lbPaidAmount, false, false, 0);
			hbPaidValue.PackEnd(lbPaidValue, false, false, 5);

			mainVbox.PackStart(hbPaidValue, false, false, 0);

			mainVbox.PackStart(new HSeparator(), false, false, 0);

			//************
			// Botoes

			buttonHBox = new HBox(false, 6);
			mainVbox.PackStart(buttonHBox, false, false, 0);

			btKeyboard = new XDctrButtonWT(ButtonType.Keyboard);
			btKeyboard.CanFocus = false;
			buttonHBox.PackStart(btKeyboard, false, false, 0);

			btPrint = new XDctrButtonWT(ButtonType.Print);
			// Print, delete and save start disabled. LoadRecipt, LoadCustomer, ClearCustomer and
			// RefreshPrintButtonState enable or disable them as the form changes.
			btPrint.Sensitive = false;
			buttonHBox.PackStart(btPrint, false, false, 0);

			btNew = new XDctrButtonWT(ButtonType.New);
			buttonHBox.PackStart(btNew, false, false, 0);

			buttonHBox.PackStart(new Fixed(), true, true, 0);

			btExtract = new XDctrButtonWT();
			btExtract.Text = Language.Translate(43574);
			buttonHBox.PackStart(btExtract, false, false, 0);

			btAnaliticExtract = new XDctrButtonWT();
			btAnaliticExtract.Text = Language.Translate(43575);
			buttonHBox.PackStart(btAnaliticExtract, false, false, 0);

			buttonHBox.PackStart(new Fixed(), true, true, 0);

			btDelete = new XDctrButtonWT(ButtonType.Delete);
			btDelete.Sensitive = false;
			buttonHBox.PackStart(btDelete, false, false, 0);

			btExis = new XDctrButtonWT(ButtonType.Close);
			buttonHBox.PackStart(btExis, false, false, 0);

			btSave = new XDctrButtonWT(ButtonType.Save);
			btSave.Sensitive = false;
			buttonHBox.PackStart(btSave, false, false, 0);

			//******
			if (txtCustomerNumber.CanFocus)
				txtCustomerNumber.GrabFocus();

			this.ShowAll();
		}

		/// <summary>
		/// Chooses the document type, the series, the employee and the starting number, and builds
		/// the providers. Any exception is only logged, so fields not reached keep their defaults:
		/// null references and index 0.
		/// </summary>
		private void LoadVars(XConfigDocumentsTypesBE docType, XConfigDocumentsSeriesBE docSerie)
		{
			try
			{
				// The providers below share this clone instead of Db.CurrentDatabase itself.
				_context = Db.CurrentDatabase.Clone();
				receiptDocumentProvider = new ReceiptDocumentProvider(_context);
				_entityProvider = new EntityProvider(_context);

				// Both lists come from the same filter over the same global list, so position i in
				// the combo labels matches position i in GlobalReceiptDocuments.
				arrayDocTypes = GlobalVars.GlobalListXConfigDocumentsTypes.Where(d => d.InvoiceType == "RE").Select(t => (t.KeyId + " - " + t.Description).ToString()).ToArray();
				GlobalReceiptDocuments = GlobalVars.GlobalListXConfigDocumentsTypes.Where(d => d.InvoiceType == "RE").ToList();
				// Type priority: a globally selected type wins unless a given docType is found.
				// With no global type, the given docType is used, then the terminal default, then
				// Id 1. Example: global 0, docType null and terminal default 0 select the RE type
				// with Id 1.
				if (GlobalVars.GlobalSelectedDocumentTypeId > 0) {
					if (docType != null) {
						tempSelectedDocType = GlobalReceiptDocuments.FindIndex(o => o.Id == docType.Id);
						if (tempSelectedDocType < 0) {
							tempSelectedDocType = GlobalReceiptDocuments.FindIndex(o => o.Id == GlobalVars.GlobalSelectedDocumentTypeId);
						}
					} else {
						tempSelectedDocType = GlobalReceiptDocuments.FindIndex(o => o.Id == GlobalVars.GlobalSelectedDocumentTypeId);
					}
				} else if (docType != null) {
					tempSelectedDocType = GlobalReceiptDocuments.FindIndex(o => o.Id == docType.Id);
					if (tempSelectedDocType < 0) {
						tempSelectedDocType = GlobalReceiptDocuments.FindIndex(o => o.Id == (IniFile.TerminalConfiguration.DefaultDocumentTypeId > 0 ? IniFile.TerminalConfiguration.DefaultDocumentTypeId : 1));
					}
				} else {
					tempSelectedDocType = GlobalReceiptDocuments.FindIndex(o => o.Id == (IniFile.TerminalConfiguration.DefaultDocumentTypeId > 0 ? IniFile.TerminalConfiguration.DefaultDocumentTypeId : 1));
				}
				
				// When no rule found a type, the index is -1 and this indexing throws. The catch
				// below logs it, and the series, user and number below stay unassigned.
				currentDocumentType = GlobalReceiptDocuments[tempSelectedDocType];

				listDocSerie = GlobalVars.GlobalListXConfigDocumentsSeries.Where(s => !s.Inactive && s.Offline == GlobalVars.IsOffline && (GlobalVars.IsOffline ? IniFile.TerminalConfiguration.TerminalMisc.ListOfflineSeries.Contains(s.Id) : true) && s.SourceBilling != (int)SourceBilling.I && s.SourceBilling != (int)SourceBilling.Z).ToList();
				// Series priority: the global selection, then this type's entry in
				// DicDocDefaultsConfig (given series first, then its SerieId), then the given
				// series with the terminal default or 1 as fallback, then the terminal default,
				// else -1.
				if (GlobalVars.GlobalSelectedSerieId > 0) {
					if (docSerie != null) {
						tempSelectedSerie = listDocSerie.FindIndex(o => o.Id == docSerie.Id);
						if (tempSelectedSerie < 0) {
							tempSelectedSerie = listDocSerie.FindIndex(o => o.Id == GlobalVars.GlobalSelectedSerieId);
						}
					} else {
						tempSelectedSerie = listDocSerie.FindIndex(o => o.Id == GlobalVars.GlobalSelectedSerieId);
					}
                } else if (IniFile.TerminalConfiguration.DicDocDefaultsConfig.ContainsKey(currentDocumentType.Id)) {
                    var docDefaultConfig = IniFile.TerminalConfiguration.DicDocDefaultsConfig[currentDocumentType.Id];
                    if (docSerie != null) {
                        tempSelectedSerie = listDocSerie.FindIndex(o => o.Id == docSerie.Id);
                        if (tempSelectedSerie < 0) {
                            tempSelectedSerie = listDocSerie.FindIndex(o => o.Id == (docDefaultConfig.SerieId > 0 ? docDefaultConfig.SerieId : 1));
                        }
                    } else if (docDefaultConfig.SerieId > 0) {
                        tempSelectedSerie = listDocSerie.FindIndex(o => o.Id == docDefaultConfig.SerieId);
					}else {
						tempSelectedSerie = -1;
					}
                } else if (docSerie != null) {
					tempSelectedSerie = listDocSerie.FindIndex(o => o.Id == docSerie.Id);
					if (tempSelectedSerie < 0) {
						tempSelectedSerie = listDocSerie.FindIndex(o => o.Id == (IniFile.TerminalConfiguration.DefaultSerieId > 0 ? IniFile.TerminalConfiguration.DefaultSerieId : 1));
					}
				}
				else if (IniFile.TerminalConfiguration.DefaultSerieId > 0) {
					tempSelectedSerie = listDocSerie.FindIndex(o => o.Id == IniFile.TerminalConfiguration.DefaultSerieId);
				} else {
					tempSelectedSerie = -1;
				}
				// Only a non-negative index assigns currentDocumentSerie. With -1 it stays null
				// and Validate later refuses to save.
				try {
					if (tempSelectedSerie >= 0) {
						currentDocumentSerie = listDocSerie[tempSelectedSerie];
					}
				} catch { }
				
				// SingleOrDefault yields null when the session employee is missing and throws when
				// two employees share the Id; the outer catch logs that case.
				currentUser = GlobalVars.GlobalListEmployee.SingleOrDefault(e => e.Id == GlobalVars.GlobalEmployeeNumber);
				currentCustomer = GlobalVars.GlobalCustomer;

				counterControler = new DocumentCounterProvider();
				if (currentDocumentSerie != null) {
					// Suggestion is the last stored number plus one. With no series it stays 0,
					// which MyBuild shows as "1".
					_numberSugestion = counterControler.GetLastNumber(currentDocumentType.Id, currentDocumentSerie.Id) + 1;
				}
			}
			catch (Exception ex)
			{
				Log.Write(ex);
			}
		}

		/// <summary>
		/// Every handler here refers to widgets created by MyBuild, so this must run after it.
		/// </summary>
		private void LoadEvents()
		{
			btExis.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonExistClicked);
			btSave.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonSaveClicked);
			btZoneSearch.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonZoneSearch);
			btReceiptSearch.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonReceiptClicked);
			btEmployeeSearch.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonEmployeeSearch);
			btAddCustomer.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonAddCustomerClicked);
			btCustomerSearch.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonClustomerSearchClicked);
			btKeyboard.Clicked += OnButtonKeyboardClicked;
			btPrint.Clicked += OnButtonPrintClicked;
			btDelete.Clicked += OnButtonDeleteClicked;
			btNew.Clicked += OnButtonNewClicked;
			btExtract.Clicked += OnButtonExtractClicked;
			btAnaliticExtract.Clicked += OnButtonAnaliticExtractClicked;

			// Enter in the customer number looks the customer up. Any other text change drops a
			// loaded customer unless _loaded marks the change as programmatic.
			txtCustomerNumber.KeyReleaseEvent += OnEntryCustomerNumberKeyRelease;
			txtCustomerNumber.Changed += OnEntryCustomerNumberChange;

			txtEmployeeNumber.KeyReleaseEvent += OnEntryEmployeeNumberKeyRelease;
			txtEmployeeNumber.Changed += OnEntryEmployeeNumberChange;

			txtDocumentNumber.KeyReleaseEvent += OnEntryReceiptKeyRelease;
			txtDocumentNumber.Changed += OnEntryReceiptNumberChange;

			cmbDocumetType.Changed += OnComboBoxDocumentTypeChange;
			cmbSerie.Changed += OnComboBoxDocumentSerieChange;

			InvoiceGridList.ObjectChange += OnInvoiceLIstObjectChange;
			InvoiceGridList.KeyReleaseEvent += OnInvoiceGridListKeyRelease;

			// Total a Pagar
			txtOtherValues.KeyReleaseEvent += OntxtOtherValues_RaiseEvent;
			// The same handler serves key release and focus-out. The handlers below test the
			// event-args type to react only to Enter keys or to leaving the field.
			txtOtherValues.FocusOutEvent += OntxtOtherValues_RaiseEvent;

			txtCustomerVAT.FocusOutEvent += OnTxtCustomerVAT_RaiseEvent;
			txtCustomerVAT.KeyReleaseEvent += OnTxtCustomerVAT_RaiseEvent;

			txtTotal.FocusOutEvent += OnTotalToPay_RaiseEvent;
			txtTotal.KeyReleaseEvent += OnTotalToPay_RaiseEvent;
		}

		/// <summary>
		/// Looks up the receipt by number, series and type. currentReceipt is replaced only when
		/// one is found, but the result is passed on even when null, and then the other overload
		/// clears the form.
		/// </summary>
		private void LoadRecipt(int number, int serie, int documentTypeId)
		{
			ReceiptHeaderBE recipt = receiptDocumentProvider.ReceiptHeaderSelect(number, serie, documentTypeId);
			if (recipt != null) {
				currentReceipt = recipt;
			}
			LoadRecipt(recipt);
		}

		private void LoadRecipt(ReceiptHeaderBE receipt)
		{
			try
			{
				if (receipt != null)
				{
					// Assigning Active raises the combo Changed handlers when the index differs,
					// and the type handler runs ClearCustomer. The fields below are filled after
					// those handlers have run.
					cmbDocumetType.Active = GlobalReceiptDocuments.FindIndex(o => o.Id == receipt.DocumentTypeId);
					cmbSerie.Active = listDocSerie.FindIndex(o => o.Id == receipt.SerieId);

					// Writing the number raises OnEntryReceiptNumberChange. When a caller raised
					// _loaded first, that handler only consumes the flag instead of clearing the
					// form.
					txtDocumentNumber.Text = receipt.Number.ToString();
					calDocDate.Value = receipt.CreationDate;

					// Raised again because LoadCustomer writes txtCustomerNumber, whose Changed
					// handler would otherwise clear the customer just loaded.
					_loaded = true;
					LoadCustomer(receipt.EntityKeyId, true, false);

					// Every stored body line is shown ticked, with its paid NetAmount as the
					// to-pay value, so the grid mirrors what the receipt settled.
					for (int i = 0; i < receipt.ReceiptBodyList.Count; i++)
					{
						receipt.ReceiptBodyList[i].SignedToPayHolder = true;
						receipt.ReceiptBodyList[i].ToPayValueHolder = receipt.ReceiptBodyList[i].NetAmount;
					}

					// Lines are shown in creation-date order of the settled documents.
					receipt.ReceiptBodyList = receipt.ReceiptBodyList.OrderBy(x => x.CreationDate).ToList();
					InvoiceGridList.ModifyList(receipt.ReceiptBodyList);

					// An active receipt can be deleted but not saved again. _usingReceipts tells
					// Validate and Save that values come from a stored receipt. A deleted receipt
					// enables neither button and triggers the warning below.
					if (!receipt.Deleted)
					{
						btDelete.Sensitive = true;
						btSave.Sensitive = false;
						_usingReceipts = true;
						System.Console.WriteLine(" _usingReceipt = TRUE ");
					}
					else
					{
						btDelete.Sensitive = false;
						btSave.Sensitive = false;
						_usingReceipts = false;
						System.Console.WriteLine(" _usingReceipt = FALSE ");
					}

					RefreshPrintButtonState();

					_reciptDiscount = receipt.DiscountPercentage;
					_reciptDiscountValue = receipt.DiscountValue;
					_reciptTotal = receipt.Total;
					// Rebuilds the pre-discount base from the stored values. Example: Total 90
					// with DiscountValue 10 gives 100.
					_receiptTotalwithoutDiscounts = receipt.Total + receipt.DiscountValue;
					_otherValues = receipt.OtherValues;

					//Get sum of all the retentions
                    if (receipt.ReceiptBodyList != null)
					    _receiptTotalHoldindTaxes = receipt.ReceiptBodyList.Sum(x => x.TotalHoldingTaxes);
					
					txvObservation.Buffer.Text = receipt.Obs;

					// Pushes the restored totals into the entries and the paid label.
					RaiseTotals();
					if (receipt.Deleted) {
						MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(14453));
					}
				}
				else
				{
					// No receipt found: clears customer, grid and totals and shows a fresh number
					// suggestion.
					ClearCustomer(true);
				}
			}
			catch (Exception ex)
			{
				Log.Write(ex);
			}
		}

		/// <summary>
		/// Fills the employee name. The number is rewritten only when loadId is true; SetUser
		/// passes false because the user has just typed that number.
		/// </summary>
		private void LoadUser(UserBE user, bool loadId)
		{
			txtEmployeeName.Text = string.IsNullOrEmpty(user.Name) ? "" : user.Name;
			if (loadId)
				txtEmployeeNumber.Text = user.Id.ToString();
		}

		/// <summary>
		/// Fetches the customer by key. If none is found, currentCustomer becomes an empty Entity
		/// and the form fields keep their current text.
		/// </summary>
		private void LoadCustomer(string KeyId, bool loadId, bool loadList)
		{
			currentCustomer = _entityProvider.Get(KeyId);
			if (currentCustomer != null)
				LoadCustomer(currentCustomer, loadId, loadList);
			else
				currentCustomer = new Entity();
		}

		/// <summary>
		/// Copies customer data into the form, refreshes the balance and, when loadList is true,
		/// loads the pending documents into the grid. Errors are logged and leave the form partly
		/// filled.
		/// </summary>
		private void LoadCustomer(Entity customer, bool loadId, bool loadList)
		{
			try
			{
				// Only non-empty values overwrite a field, so callers that want blanks for missing
				// data run ClearCustomer first.
				if (!string.IsNullOrEmpty(customer.Address))
					txtCustomerAddress.Text = customer.Address;

				if (!string.IsNullOrEmpty(customer.City))
					txtCustomerCity.Text = customer.City;

				if (!string.IsNullOrEmpty(customer.Name))
					txtCustomerName.Text = customer.Name;

				if (!string.IsNullOrEmpty(customer.PostalCode))
					txtCustomerPostalCode.Text = customer.PostalCode;

				if (!string.IsNullOrEmpty(customer.Vat))
					txtCustomerVAT.Text = customer.Vat;

				// Balance is reread from the provider each time rather than taken from the cached
				// entity.
				customer.Balance = _entityProvider.GetCustomerBalance(customer.KeyId);
				calDocDate.Value = Function.GetSessionDateTime();

				// Negative balances show as debit and positive as credit, with the absolute value.
				// Example: -12.5 shows "12.50 D", 30 shows "30.00 C" and 0 shows "0.00".
				if (customer.Balance < 0)
					txtCustomerBalance.Text = String.Format("{0}", Math.Abs(customer.Balance).ToString("0.00") + " D");
				else if (customer.Balance > 0)
					txtCustomerBalance.Text = String.Format("{0}", Math.Abs(customer.Balance).ToString("0.00") + " C");
				else
					txtCustomerBalance.Text = "0.00";

				currentCustomer = customer;
				if (loadId)
					txtCustomerNumber.Text = string.IsNullOrEmpty(customer.KeyId) ? "" : customer.KeyId;

				// Pending documents are fetched for the customer and the current document type
				// through a provider built without _context. A null result becomes an empty list,
				// and save is enabled only when at least one document is pending.
				if (loadList)
				{
					List<ReceiptBodyBE> receiptBody = new ReceiptDocumentProvider().GetAllPendingDocuments(currentCustomer.KeyId, currentDocumentType);
					if (receiptBody == null)
						receiptBody = new List<ReceiptBodyBE>();

					InvoiceGridList.ModifyList(receiptBody);

					// A freshly loaded pending list is a new receipt, so Save allocates a new
					// number instead of reusing currentReceipt.
					_usingReceipts = false;
					System.Console.WriteLine(" _usingReceipt = FALSE");
					if (receiptBody.Count > 0)
						btSave.Sensitive = true;
					else
						btSave.Sensitive = false;

					RefreshPrintButtonState();
				}
			}
			catch (Exception ex)
			{
				Log.Write(ex);
			}
		}

		/// <summary>
		/// Clears the user and both employee fields; Validate then refuses to save until an
		/// employee is chosen again.
		/// </summary>
		private void ClearUser()
		{
			currentUser = null;
			txtEmployeeName.Text = "";
			txtEmployeeNumber.Text = "";
		}
		
		/// <summary>
		/// Resets the form to an empty new receipt and recomputes the number suggestion.
		/// clearNumber also empties the customer number and disables save.
		/// </summary>
		private void ClearCustomer(bool clearNumber)
		{
			currentReceipt = null;
			// Nulling currentCustomer before the texts change keeps OnEntryCustomerNumberChange
			// from calling ClearCustomer again when txtCustomerNumber is emptied.
			currentCustomer = null;
			txtCustomerAddress.Text = "";
			txtCustomerCity.Text = "";
			txtCustomerName.Text = "";
			txtCustomerPostalCode.Text = "";
			txtCustomerVAT.Text = "";
			txtCustomerBalance.Text = "";
			InvoiceGridList.ModifyList(new List<ReceiptBodyBE>());
			btDelete.Sensitive = false;

			RefreshPrintButtonState();

			_reciptTotal = 0;
			_receiptTotalwithoutDiscounts = 0;
			_reciptDiscount = 0;
			_reciptDiscountValue = 0;
			_otherValues = 0;
			// Discount, totals and other values are zeroed and redrawn. _receiptTotalHoldindTaxes
			// is not reset here.
			RaiseTotals();

			if (clearNumber)
			{
				txtCustomerNumber.Text = "";
				btSave.Sensitive = false;
			}

			// Counter lookup failures are ignored, leaving the previous suggestion in place.
			try {
				if (currentDocumentSerie != null) {
					_numberSugestion = counterControler.GetLastNumber(currentDocumentType.Id, currentDocumentSerie.Id) + 1;
				}
			} catch { }
			// Writing this text raises OnEntryReceiptNumberChange. With currentReceipt already
			// null, that handler only resets _loaded.
			txtDocumentNumber.Text = _numberSugestion <= 0 ? "1" : _numberSugestion.ToString();
		}
				
		/// <summary>
		/// Builds an analytic statement of pending documents and shows it through ReportPrintUI. It
		/// throws NullReferenceException when no customer is given and IndexOutOfRangeException
		/// when nothing is pending. OnButtonAnaliticExtractClicked turns these into dialogs.
		/// </summary>
		void PrintAnaliticExtract(Entity customer)
		{
			if (customer == null)
				throw new NullReferenceException(Language.Translate(14143));

			// Pending documents are fetched for currentCustomer and the current type. The only
			// caller passes currentCustomer, so this matches the customer whose data fills
			// ReportVars.
			List<ReceiptBodyBE> receipts = new ReceiptDocumentProvider().GetAllPendingDocuments(currentCustomer.KeyId,currentDocumentType);

			DataTable dtBody;
			if (receipts != null && receipts.Count > 0)
				dtBody = Collections.ToDataTable(receipts);
			else
				throw new IndexOutOfRangeException(Language.Translate(43577));
			if (dtBody != null && dtBody.Rows.Count > 0){
				ReportBE _a4Report = new ReportBE();
				_a4Report.Id = 0;
				_a4Report.Name = "Extrato Analitico";
				_a4Report.Parameters = "SQL";
				_a4Report.ReportURI = Constant.PathReportA4("ANALYTICEXTRACT.xdr") + "ANALYTICEXTRACT.xdr";
				_a4Report.TerminalId = IniFile.Terminal;
				_a4Report.Visible = false;

				ReportPrintUI.DinamicReport obj = new ReportPrintUI.DinamicReport()
				{
					A4Rep = _a4Report,
					DataTable = dtBody,
					DataTable2 = null,
					DokName = "AnalitycExtract",
					ActionDate = "",
					DokFileName = Constant.DOKCustomerExtractAnalytic,
					GenericObj = customer,
					ReportVars = new Dictionary<string, string>
				{
					{"CUSTOMERKEYID",customer.KeyId},
					{"CUSTOMERVAT",customer.Vat},
					{"CUSTOMERNAME",customer.Name},
					{"CUSTOMERBALANCE",customer.Balance.ToString("N2")},
					{"CUSTOMERPOSTALCODE",customer.PostalCode},
					{"CUSTOMERADDRESS",customer.Address},
					{"CUSTOMERCOUNTRY",customer.Country},
					{"CUSTOMERCITY",customer.City},
					{"CUSTOMEREMAIL1",customer.Email1},
					{"CUSTOMEREMAIL2",customer.Email2},
				}
				};
				try {
					// Sums are computed over the DataTable columns. Example: Total 100 and 50,
					// DueValue 30 and 50 give TOTALSUM 150, DUEVALUESUM 80 and SOLDOUTSUM 70. A
					// failure here is logged, and the report still prints without these variables.
					obj.ReportVars.Add("TOTALSUM", dtBody.Compute($"SUM(Total)", "").ToString());
					obj.ReportVars.Add("DUEVALUESUM", dtBody.Compute($"SUM(DueValue)", "").ToString());
					obj.ReportVars.Add("SOLDOUTSUM", (StringUtils.StringToDecimal(dtBody.Compute($"SUM(Total)", "")) - StringUtils.StringToDecimal(dtBody.Compute($"SUM(DueValue)", ""))).ToString());
				} catch (Exception ex) {
					Log.Write(ex);
				}
				 
				// Shown without threading. The boolean flags are passed straight to ReportPrintUI.
				new ReportPrintUI(this, obj, true, true, true) { IsInThread = false }.ShowAll();
			}
			else
				throw new IndexOutOfRangeException(Language.Translate(43577));
		}

		/// <summary>
		/// Maps the exceptions of PrintAnaliticExtract to dialogs: an empty list gives an
		/// information message, and the missing-customer case gives an error. Any other failure
		/// shows a generic translated error and is logged.
		/// </summary>
		protected void OnButtonAnaliticExtractClicked(XDctrButtonWT button)
		{
			try
			{
				PrintAnaliticExtract(currentCustomer);
			}
			catch (IndexOutOfRangeException ex)
			{
				MessageDG.ShowInfo(this, Constant.ApplicationName, ex.Message);
			}
			catch (NullReferenceException ex)
			{
				// A message of the form "ERROR&text" shows only the part after the first '&'. Any
				// other NullReferenceException gets the generic message and is logged.
				if (ex.Message.StartsWith("ERROR&"))
					MessageDG.ShowError(this, Constant.ApplicationName, ex.Message.Split('&')[1]);
				else
				{
					MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(43578));
					Log.Write(ex);
				}
			}
			catch (Exception ex)
			{
				MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(43578));
				Log.Write(ex);
			}
		}


		/// <summary>
		/// Asks for a period, defaulting from 1 January of the session year to the session date.
		/// Then it prints the current customer's statement into a PDF named after the customer key.
		/// Nothing happens when no customer is loaded, and print errors are swallowed.
		/// </summary>
		protected void OnButtonExtractClicked(XDctrButtonWT button)
		{
			DateTime todayDate = Function.GetSessionDateTime().Date;
			System.DateTime firstDayOfYear = new DateTime(todayDate.Year, 1, 1);

			// The extract runs only when the dialog raises Executed with the chosen dates. Closing
			// it without executing does nothing.
			DateRequestUI dateReqw = new DateRequestUI(this, firstDayOfYear, todayDate, false);
			dateReqw.Executed += delegate (DateTime InicialDate, DateTime FinalDate)
			{
				if (currentCustomer != null)
				{
					string dok = "Extrato-Cliente-N-" + currentCustomer.KeyId + ".pdf";
				try {
					ManualCACustomerUI.PrintExtract(InicialDate, FinalDate, currentCustomer, false, true, dok, false);
				} catch (Exception) {
				}
			}
			};
		}


		/// <summary>
		/// Runs after a grid cell changes. It reconciles the tick and the to-pay amount of the row,
		/// then recomputes every total from all rows. propName says which column changed, and
		/// _signChange forces the tick branch on the following call.
		/// </summary>
		protected void OnInvoiceLIstObjectChange(int line, string propName, ReceiptBodyBE obj)
		{
			var decimalPlaces = GlobalVars.GlobalActualCurrency.DecimalPlaces;
			// The to-pay branch applies the first matching rule: tick an unticked row above its
			// due, clamp to the due, untick on zero, or tick and clamp by magnitude. Example: due
			// 50, typed 80 on a ticked row becomes 50.
			if (propName == "ToPayValueHolder" && !_signChange) {
				// An unticked row given a positive amount above its due is ticked without clamping
				// the amount.
				if (!obj.SignedToPayHolder && obj.ToPayValueHolder > 0 && obj.DueValue < obj.ToPayValueHolder) {
					obj.SignedToPayHolder = true;
					obj.PaidHoldingTaxesAmount = obj.TotalHoldingTaxes;
					InvoiceGridList.UpdateRow(line, obj);
				} else if (obj.ToPayValueHolder > obj.DueValue) {
					if (obj.DueValue < 0 && Math.Abs(obj.ToPayValueHolder) <= Math.Abs(obj.DueValue)) {
						obj.SignedToPayHolder = true;
						obj.PaidHoldingTaxesAmount = obj.TotalHoldingTaxes;
						InvoiceGridList.ModifyList(InvoiceGridList.ObjectList);
					} else {
						obj.ToPayValueHolder = obj.DueValue;
						obj.PaidHoldingTaxesAmount = obj.TotalHoldingTaxes;
						InvoiceGridList.UpdateRow(line, obj);
					}
				} else if (obj.ToPayValueHolder == 0) {
					obj.SignedToPayHolder = false;
					obj.PaidHoldingTaxesAmount = obj.TotalHoldingTaxes;
					_signChange = true;
					InvoiceGridList.UpdateRow(line, obj);
				} else if (!obj.SignedToPayHolder && obj.ToPayValueHolder < obj.DueValue && obj.ToPayValueHolder != 0) {
					if (Math.Abs(obj.ToPayValueHolder) > Math.Abs(obj.DueValue)) {
						obj.ToPayValueHolder = obj.DueValue;
					}
					obj.SignedToPayHolder = true;
					if (obj.DueValue == obj.ToPayValueHolder) {
						obj.PaidHoldingTaxesAmount = obj.TotalHoldingTaxes;
					} else {
						obj.PaidHoldingTaxesAmount = obj.TotalHoldingTaxes;
					}
					InvoiceGridList.UpdateRow(line, obj);
				} else if (obj.SignedToPayHolder && obj.ToPayValueHolder <= obj.DueValue && obj.ToPayValueHolder != 0) {
					if (Math.Abs(obj.ToPayValueHolder) > Math.Abs(obj.DueValue)) {
						obj.ToPayValueHolder = obj.DueValue;
					}
					if (obj.DueValue == obj.ToPayValueHolder) {
						obj.PaidHoldingTaxesAmount = obj.TotalHoldingTaxes;
					} else {
						obj.PaidHoldingTaxesAmount = obj.TotalHoldingTaxes;
					}
				}
			} else if (propName == "SignedToPayHolder" || _signChange) {
				_signChange = false;
				if (obj.SignedToPayHolder && obj.ToPayValueHolder == 0) {
					obj.ToPayValueHolder = obj.DueValue;
					obj.PaidHoldingTaxesAmount = obj.TotalHoldingTaxes;
					InvoiceGridList.UpdateRow(line, obj);
				} else if (!obj.SignedToPayHolder) {
					if (obj.ToPayValueHolder > 0 || obj.ToPayValueHolder < 0) {
						obj.ToPayValueHolder = 0;
						obj.PaidHoldingTaxesAmount = obj.TotalHoldingTaxes;
						InvoiceGridList.UpdateRow(line, obj);
					}
				}
			}
			// Amounts are rounded away from zero to the currency's decimals before summing.
			// Example with 2 decimals: 40.005 and 59.995 give 40.01 + 60.00 = 100.01; at 10% the
			// discount is 10.001 and the total 90.009, shown as 10.00 and 90.01.
			_receiptTotalwithoutDiscounts = InvoiceGridList.ObjectList.Sum(o => Math.Round(o.ToPayValueHolder, decimalPlaces, MidpointRounding.AwayFromZero));
			_receiptTotalHoldindTaxes = InvoiceGridList.ObjectList.Where(o => o.SignedToPayHolder).Sum(o => Math.Round(o.PaidHoldingTaxesAmount, decimalPlaces, MidpointRounding.AwayFromZero));
			// The current percentage is reapplied to the new base, and _otherValues is cleared, so
			// any extra amount must be entered again.
			_reciptDiscountValue = _receiptTotalwithoutDiscounts * (_reciptDiscount / 100);
			_reciptTotal = _receiptTotalwithoutDiscounts - _reciptDiscountValue;
			_otherValues = 0;
			RaiseTotals ();
		}

		/// <summary>
		/// Clears the form, then offers active entities that are customers. Entities with a Types
		/// dictionary are tested by key, the others by EntityType. The chosen one is loaded with
		/// its pending documents.
		/// </summary>
		protected void OnButtonClustomerSearchClicked(XDctrButtonWT button)
		{
			ClearCustomer(true);
			List<Entity> entityList = GlobalVars.GlobalListEntity.Where(x => ((x.Types != null && x.Types.Count != 0) ? x.Types.ContainsKey(EntityTypes.CUSTOMER) : x.EntityType == EntityTypes.CUSTOMER) && !x.Inactive).ToList();

            QuickListSearchUI<Entity> entitySearch = new QuickListSearchUI<Entity>(
				this, entityList ?? new List<Entity>(), QuickSearchTypes.Customers,
				800, 600
			);
			currentCustomer = entitySearch.GetSelectedItem();

			if (currentCustomer != null)
			{
				// Raised before LoadCustomer writes the number, so the Changed handler does not
				// clear the customer just chosen.
				_loaded = true;
				LoadCustomer(currentCustomer, true, true);
			}
		}

		/// <summary>
		/// Offers active employees except those with the ATDeveloper profile. Cancelling the search
		/// sets currentUser to null and leaves the employee fields unchanged.
		/// </summary>
		protected void OnButtonEmployeeSearch(XDctrButtonWT button)
		{
			QuickListSearchUI<UserBE> gbsearch = new QuickListSearchUI<UserBE>(
				this, GlobalVars.GlobalListEmployee.Where(x=>!x.Inactive && x.Profile != UserProfile.ATDeveloper).ToList(), QuickSearchTypes.Users,
				800, 600
			);
			currentUser = gbsearch.GetSelectedItem();

			if (currentUser != null)
			{
				// Raised before LoadUser writes the employee number, so
				// OnEntryEmployeeNumberChange keeps the chosen user.
				_loaded = true;
				LoadUser(currentUser, true);
			}
		}

		protected void OnButtonZoneSearch(XDctrButtonWT button)
		{
			Console.WriteLine("zone Search");
		}

		/// <summary>
		/// Closes the window. Open dialogs and the cloned context are not handled here.
		/// </summary>
		protected void OnButtonExistClicked(XDctrButtonWT button)
		{
			this.Destroy();
			this.Dispose();
		}

		/// <summary>
		/// Validates, collects payment, saves and prints the receipt, optionally e-mails a copy,
		/// then resets the form. Any exception, including the validation messages, is logged and
		/// shown as an information dialog.
		/// </summary>
		protected void OnButtonSaveClicked(XDctrButtonWT button)
        {
			try {
				// Moving focus raises focus-out on whichever totals entry had it, so its handler
				// folds any typed value into the totals before they are read below.
				if (txtCustomerNumber.CanFocus)
					txtCustomerNumber.GrabFocus();

				if (Validate()) {
					// The payment dialog is asked for the receipt total plus the other values.
					// Only an Accept response continues to Save.
					PaymentWT payment = new PaymentWT(this, 0, _reciptTotal + _otherValues, true, null, false);
					payment.CurrentEntity = currentCustomer;
					if (payment.Run() == (int)ResponseType.Accept) {
						if (Save(payment.ListInvoiceDetails, payment.CashierAccount)) {
							// PrintSystemType 0 prints on the thermal printer. Any other value
							// uses the last visible terminal report named "FCONTA,<type KeyId>".
							if (currentDocumentType.PrintSystemType == 0) {
								XCPrintSystem.PrintFunctionRECEIPT(IniFile.Terminal, currentReceipt, currentReceipt.ReceiptPaymentDetailList, "",
									currentDocumentType, currentCustomer.Balance, currentDocumentSerie, currentCustomer);
							} else {
								bool sendCopyToEmail = false;
								// A fifth comma-separated report parameter containing TRUE, in any
								// case, turns on the e-mail copy to the customer's ContactEmail.
								ReportBE rep = new ReportProvider().GetAll(IniFile.Terminal).LastOrDefault(o => o.Name.Equals("FCONTA," + currentDocumentType.KeyId) && o.Visible);
								if (rep != null) {
									var pars = rep.Parameters.Split(',');
									if (pars != null && pars.Length >= 5 && pars.Length >= 5) {
										if (pars[4].ToUpper().Contains("TRUE")) {
											sendCopyToEmail = true;
										} else {
											sendCopyToEmail = false;
										}
									}

									SyvoVansUtil.PrintRecipe(rep, currentReceipt, currentReceipt.ReceiptBodyList, currentReceipt.ReceiptPaymentDetailList, currentDocumentType, currentDocumentSerie);
								} else {
									MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(43579));
								}
								if (sendCopyToEmail) {
									SendRecipeViaEmail(currentDocumentType, currentReceipt.Number, currentCustomer.ContactEmail);
								}
							}

							// The saved receipt is not kept on screen: the form is cleared, focus
							// returns to the customer number, and _loaded is reset before the
							// Drawer call.
							ClearCustomer(true);
							if (txtCustomerNumber.CanFocus)
								txtCustomerNumber.GrabFocus();

							_loaded = false;
							new Drawer(currentUser.Id);
						}
					}
				}
			} catch (Exception ex) {
				Log.Write(ex);
				MessageDG.ShowInfo(this, Constant.ApplicationName, ex.Message);
			}
		}

		/// <summary>
		/// Runs the checks in order and throws an exception whose message explains the first
		/// failure. It returns false only when the AGT check declines. Type, series, customer and
		/// employee must be set before the series, protection and cash-regime checks.
		/// </summary>
		private bool Validate()
		{
			if (currentDocumentType == null) {
				throw new Exception(Language.Translate(43580));
			}
			if (currentDocumentSerie == null) {
				throw new Exception(Language.Translate(43581));
			}
			if (currentCustomer == null) {
				throw new Exception(Language.Translate(43509));
			}
			if (currentUser == null) {
				throw new Exception(Language.Translate(43510));
			}
			new DocumentSeriesProvider().VerifySerieUse(currentDocumentType, currentDocumentSerie, currentUser, currentCustomer);
			if (!FunctionValidation.ValidateFunctionActiveProtection()) {
				throw new Exception(SolroMex.GetActiveProtectionRestrictionMessage());
			}
			if (!Function.VerifyReceiptCashRegime(currentDocumentType, currentDocumentSerie, InvoiceGridList.ObjectList.Where(v => v.SignedToPayHolder).ToList(), currentCustomer)) {
				throw new Exception("Se o cliente ou o documento está em regime de IVA de caixa, verifique se a serie está configurada para o mesmo regime.");
			}
			// A negative total with ticked rows is refused here. Without ticked rows, the next
			// check refuses it anyway.
			if (_reciptTotal < 0) {
				if (InvoiceGridList.ObjectList.Any(v => v.SignedToPayHolder)) {
					throw new Exception(Language.Translate(43587));
				}
			}
			// At least one ticked row is required.
			if (!InvoiceGridList.ObjectList.Any(v => v.SignedToPayHolder)) {
                throw new Exception(Language.Translate(43588));
			}
			// When the values came from a stored receipt, that receipt must still be loaded.
			if (_usingReceipts && currentReceipt == null) {
				throw new Exception(Language.Translate(43589));
			}


			//verify if the CUD and application is valid

			if(GlobalVars.IsElectronicInvoiceAOConfigured){

				// With AGT electronic invoicing configured, the user must confirm settling
				// documents that AGT has not validated.
				if (!CheckInvoicesAgtStatus()){
					return false;
				}
			}

			return true;
		}

        /// <summary>
        /// Builds the receipt header and its lines from ticked rows and runs the payment-device and
        /// cashier steps. It then persists the receipt and refreshes the customer balance. A false
        /// result stops the save; exceptions refund the TPA, undo the counter work and are
        /// rethrown.
        /// </summary>
        private bool Save(List<InvoicePaymentDetailsBE> paymentList, BusinessAccount operationCashierAccount)
		{
			XConfigDocumentsCountersBE newCounter = new XConfigDocumentsCountersBE();
			DocumentCounterProvider providerCounter = new DocumentCounterProvider(_context);
			var decimalPlaces = GlobalVars.GlobalActualCurrency.DecimalPlaces;
			ReceiptHeaderBE receiptHeader =	new ReceiptHeaderBE();

			decimal invoiceCash;
			try {
				receiptHeader.DocumentTypeShortDescriptionHolder = currentDocumentType.KeyId;
				receiptHeader.OtherValues = _otherValues;
				// A new receipt gets a new Guid, the next counter number and the config's shift,
				// and its counter is locked. A stored receipt reuses its Guid, Id, number, series,
				// type and shift.
				if (!_usingReceipts) {
					receiptHeader.Guid = Guid.NewGuid();
					receiptHeader.DocumentTypeId = currentDocumentType.Id;
					receiptHeader.SerieId = currentDocumentSerie.Id;
					var xConfigurationProviderDAO = new RalnoRa.Data.XConfigMemoryHelper();
					var config = xConfigurationProviderDAO.Get(IniFile.ConfigID);
					newCounter = providerCounter.GetDocumentCounter(currentDocumentType.Id, currentDocumentSerie.Id, config);
					receiptHeader.Number = newCounter.Counter;
					providerCounter.VerifyAndLockCounter(currentDocumentType.Id, currentDocumentSerie.Id);
					receiptHeader.Shift = config.Shift;
				} else {
					receiptHeader.Guid = currentReceipt.Guid;
					receiptHeader.Id = currentReceipt.Id;
					receiptHeader.Number = currentReceipt.Number;
					receiptHeader.SerieId = currentReceipt.SerieId;
					receiptHeader.DocumentTypeId = currentReceipt.DocumentTypeId;
					receiptHeader.Shift = currentReceipt.Shift;
				}

				var currentDocumentTypeClone = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.Id == receiptHeader.DocumentTypeId);
				var currentDocumentSerieClone = GlobalVars.GlobalListXConfigDocumentsSeries.FirstOrDefault(x => x.Id == receiptHeader.SerieId);

				// When ATCUD validation applies to an RE type with DocumentType 2 whose series is
				// not SourceBilling Z, a counter not in Ativa state or without a DocumentSeriesId
				// blocks the save once ATCUD_DATE has passed.
				if (RalnoRa.Utils.Utils.NeedATCUDValidation()
						&& currentDocumentTypeClone != null
						&& "RE".Equals(currentDocumentTypeClone.InvoiceType, StringComparison.InvariantCultureIgnoreCase)
						&& currentDocumentTypeClone.DocumentType == 2
						&& currentDocumentSerieClone != null
						&& currentDocumentSerieClone.SourceBilling != (int)SourceBilling.Z) {

					if (newCounter.ATSeriesState != SeriesCommunicationState.Ativa
						|| string.IsNullOrEmpty(newCounter.DocumentSeriesId)) {

						if (DateTime.Now > RalnoRa.Utils.Constant.ATCUD_DATE) {

							// A counter just created (number 1, no series id) is removed before
							// throwing, so the blocked attempt leaves no counter behind.
							if (newCounter.Counter == 1 && string.IsNullOrEmpty(newCounter.DocumentSeriesId)) {
								//So deleta o numerador criado anteriormente. 
								providerCounter.Delete(newCounter);
							}	
							
							if (GlobalVars.IsElectronicInvoiceAOConfigured) {
								throw new DocumentValidationException("Para criar documentos, a série que está a usar tem de estar comunicada à AGT");
							} else {
								throw new DocumentValidationException("Para criar documentos, a série que está a usar tem de estar comunicada à AT, como ativa e código de validação atribuido.");
							}
						}
					}
				}

				// Taken from the counter. When reusing a stored receipt, newCounter is the blank
				// object created at the top.
				receiptHeader.DocumentSeriesId = newCounter.DocumentSeriesId;
				// Parsing a time-only string gives today's date with the current clock time.
				receiptHeader.OsDate = Convert.ToDateTime(DateTime.Now.ToString("HH:mm:ss"));
				// The date comes from the date picker and the time from the clock. Example: picker
				// 2 March and clock 14:05:09 give that day at 14:05:09.
				receiptHeader.CreationDate = Convert.ToDateTime(calDocDate.Value.ToString("yyyy-MM-dd") + " " + DateTime.Now.ToString("HH:mm:ss"));
				// Identifier is "KeyId Serie/Number". Example: KeyId R, series 3 and number 25
				// give "R 3/25".
				receiptHeader.DocumentIdentifier = currentDocumentType.KeyId + " " + receiptHeader.SerieId.ToString() + "/" + receiptHeader.Number.ToString();
				receiptHeader.CreationUserId = currentUser.Id;
				receiptHeader.EntityKeyId = currentCustomer.KeyId;
				receiptHeader.EntityAddress = currentCustomer.Address == null ? string.Empty : currentCustomer.Address;
				receiptHeader.EntityCity = currentCustomer.City == null ? string.Empty : currentCustomer.City;
				receiptHeader.EntityDescription = currentCustomer.Name == null ? string.Empty : currentCustomer.Name;
				receiptHeader.EntityPostalCode = currentCustomer.PostalCode == null ? string.Empty : currentCustomer.PostalCode;
				receiptHeader.EntityState = currentCustomer.State == null ? string.Empty : currentCustomer.State;
				receiptHeader.EntityVat = currentCustomer.Vat;
				receiptHeader.DiscountPercentage = _reciptDiscount;
				receiptHeader.DiscountValue = _reciptDiscountValue;
				receiptHeader.CurrencyId = GlobalVars.GlobalActualCurrency.Id;
				receiptHeader.CurrencyRate = GlobalVars.GlobalActualCurrency.EuroConvertionRate;
				receiptHeader.Obs = txvObservation.Buffer.Text;
				receiptHeader.Terminal = IniFile.Terminal;
				receiptHeader.NumDocCx = IniFile.TerminalConfiguration.NumDocCX;

				var taxProvider = new ReceiptTaxDetailProvider();

				// Each ticked row becomes a body line. Its rounded to-pay amount is spread over
				// the tax details still due on the original document, and each line gets a new
				// Guid linked to the header.
				foreach (var invoice in InvoiceGridList.ObjectList.Where(s => s.SignedToPayHolder).ToList()) {
					invoice.ToPayValueHolder = Math.Round(invoice.ToPayValueHolder, decimalPlaces, MidpointRounding.AwayFromZero);
					// Previous tax details of the settled document are fetched with the type's
					// CheckingAccountFlow. Details whose rounded DueValue is zero are skipped
					// below.
					var details = taxProvider.GetDocumentTaxPreviousDetailsList(invoice.Number, invoice.SerieId, invoice.DocumentTypeId, currentDocumentType.CheckingAccountFlow);
					invoice.Guid = Guid.NewGuid();

					invoice.DocumentGuid = receiptHeader.Guid;
					decimal holder = (decimal)0.0;
					// holder tracks how much of the row's payment has been assigned. A detail that
					// fits wholly is fully paid; the first that does not fit takes only the
					// remainder. Example: pay 100, details due 61.50 and 50 (Total equal to due):
					// 61.50 in full, then 38.50 with 11.50 left due.
					foreach (var detail in details) {
						if (Math.Round(detail.DueValue, decimalPlaces, MidpointRounding.AwayFromZero) != 0) {
							ReceiptTaxDetailBE receiptTaxDetail = new ReceiptTaxDetailBE();
							receiptTaxDetail.Guid = System.Guid.NewGuid();
							receiptTaxDetail.BodyGuid = invoice.Guid;

							if (Math.Abs(holder + detail.DueValue) <= Math.Abs(invoice.ToPayValueHolder)) {
								receiptTaxDetail.CurrencyId = detail.CurrencyId;
								receiptTaxDetail.CurrencyRate = detail.CurrencyRate;
								receiptTaxDetail.TaxId = detail.TaxId;
								receiptTaxDetail.TaxValue = detail.TaxValue;
								receiptTaxDetail.Total = detail.Total;
								receiptTaxDetail.NetAmount = detail.DueValue;
								receiptTaxDetail.DueValue = 0;
								// Income is the paid amount without tax. Example: 61.50 at 23%
								// gives 61.50 / 1.23 = 50 income and 11.50 tax.
								receiptTaxDetail.TotalIncome = receiptTaxDetail.NetAmount / (1 + (receiptTaxDetail.TaxValue / 100));
								receiptTaxDetail.TotalTaxes = receiptTaxDetail.NetAmount - receiptTaxDetail.TotalIncome;
								// Zero-rate details carry the tax configuration's
								// DocumentDescription as exemption reason when one is set.
								if (detail.TaxValue == 0) {
									var xConfigTaxes = GlobalVars.GlobalListTaxes.FirstOrDefault(o => o.Id == receiptTaxDetail.TaxId);
									if (xConfigTaxes != null && !string.IsNullOrEmpty(xConfigTaxes.DocumentDescription)) {
										receiptTaxDetail.TaxExemptionReasonHolder = xConfigTaxes.DocumentDescription;
									}
								}
								holder = holder + detail.Total;
								invoice.ReceiptTaxDetailList.Add(receiptTaxDetail);
							} else if (Math.Abs(holder) < Math.Abs(invoice.ToPayValueHolder)) {
								// Partial case: NetAmount is the rounded remainder, DueValue what
								// is left of the detail's Total, and income and tax are split as
								// in the full case.
								receiptTaxDetail.CurrencyId = detail.CurrencyId;
								receiptTaxDetail.CurrencyRate = detail.CurrencyRate;
								receiptTaxDetail.TaxId = detail.TaxId;
								receiptTaxDetail.TaxValue = detail.TaxValue;
								receiptTaxDetail.Total = detail.Total;
								receiptTaxDetail.NetAmount = Math.Round(invoice.ToPayValueHolder - holder, decimalPlaces, MidpointRounding.AwayFromZero);
								receiptTaxDetail.DueValue = Math.Round((receiptTaxDetail.Total - receiptTaxDetail.NetAmount), decimalPlaces, MidpointRounding.AwayFromZero);
								receiptTaxDetail.TotalIncome = receiptTaxDetail.NetAmount / (1 + (receiptTaxDetail.TaxValue / 100));
								receiptTaxDetail.TotalTaxes = receiptTaxDetail.NetAmount - receiptTaxDetail.TotalIncome;
								if (detail.TaxValue == 0) {
									var xConfigTaxes = GlobalVars.GlobalListTaxes.FirstOrDefault(o => o.Id == receiptTaxDetail.TaxId);
									if (xConfigTaxes != null && !string.IsNullOrEmpty(xConfigTaxes.DocumentDescription)) {
										receiptTaxDetail.TaxExemptionReasonHolder = xConfigTaxes.DocumentDescription;
									}
								}
								holder = holder + receiptTaxDetail.NetAmount;
								invoice.ReceiptTaxDetailList.Add(receiptTaxDetail);
							}
						}
					}

					// Line totals come from the row amount and the summed tax details. A row
					// without qualifying details gets zero income and tax.
					invoice.NetAmount = invoice.ToPayValueHolder;
					invoice.TotalIncome = invoice.ReceiptTaxDetailList.Sum(x => x.TotalIncome);
					invoice.TotalTaxes = invoice.ReceiptTaxDetailList.Sum(x => x.TotalTaxes);
					receiptHeader.ReceiptBodyList.Add(invoice);
				}

				receiptHeader.BusinessAccountId = operationCashierAccount.Id;
				// Header total is the lines' net sum minus the discount value, rounded away from
				// zero to the currency's decimals.
				receiptHeader.Total = Math.Round(receiptHeader.ReceiptBodyList.Sum(x => x.NetAmount) - _reciptDiscountValue, decimalPlaces, MidpointRounding.AwayFromZero);
				receiptHeader.TotalIncome = receiptHeader.ReceiptBodyList.Sum(x => x.TotalIncome);
				receiptHeader.TotalTaxes = receiptHeader.ReceiptBodyList.Sum(x => x.TotalTaxes);
				receiptHeader.ReceiptPaymentDetailList = receiptDocumentProvider.BuilFromInvoicePaymentDetails(paymentList, receiptHeader.Guid);
                
				// Cash is the sum of payment details whose mechanism is NU; only that amount goes
				// to the cash machine.
				invoiceCash = receiptHeader.ReceiptPaymentDetailList.Where(d => d.PaymentMechanism == PaymentMechanism.NU.ToString()).Sum(d => d.NetAmount);
				// The device steps run in order (TPA purchase, cash machine, cashier
				// authorization, TEF) before anything is persisted, and each failure returns
				// false.
				if (!TpaMachineTransactionHelpers.Purchase(true, false, receiptHeader, false, false, null)) {
					return false;
				}
                if (!CallCashMachine(invoiceCash)) {
                    return false;
                }
                var cashierSalesDocumentHelper = AuthorizeAndInitiateCashierSession(receiptHeader, operationCashierAccount);
                if (cashierSalesDocumentHelper != null && !cashierSalesDocumentHelper.Success) {
                    cashierSalesDocumentHelper.ShowErrorMessage(false);
                    return false;
                }
                var tefResponse = ProcessTefTransaction(receiptHeader);
				if (tefResponse != null && !tefResponse.Success) {
                    tefResponse.ShowErrorMessage(true);
					return false;
				}

				// A reused receipt is saved with false as the second argument and gets no new
				// counter. A failed save throws and goes through the catch below.
				if (_usingReceipts) {
					if (currentReceipt == null) {
						return false;
					}

					if (!receiptDocumentProvider.Save(receiptHeader, false)) {
						throw new Exception(Language.Translate(37243));
					}

				} else {
					receiptHeader.ClientVat = SolroMex.ClientVat;
					
					var dataToHash = receiptHeader.DocumentTypeId.ToString() + receiptHeader.Number.ToString() + receiptHeader.SerieId.ToString() + SolroMex.ClientVat;

					// Checksum is SHA-256 over type id, number, series id and ClientVat
					// concatenated as text. Example: type 4, number 25, series 3 hash "4253"
					// followed by the VAT.
					receiptHeader.CheckSum = Hash.GetHash(dataToHash, Hash.HashType.SHA256, Encoding.UTF8);

					// Only after the receipt is stored are the counter saved and unlocked. The TPA
					// payment detail is stored next; its failure is logged without undoing the
					// receipt.
					if (receiptDocumentProvider.Save(receiptHeader, true)) {
						providerCounter.Save(newCounter, false);
						providerCounter.UnlockCounter(currentDocumentType.Id, currentDocumentSerie.Id);

						var tpaPaymentDetail = receiptHeader.ReceiptPaymentDetailList.FirstOrDefault(x => x.TPAPaymentDetail != null);
						if (tpaPaymentDetail != null) {
							try {
								new TPAPaymentDetailProvider().Save(tpaPaymentDetail.TPAPaymentDetail, true);
							} catch (Exception ex) {
								LogTPAOperation.Write(tpaPaymentDetail.TPAPaymentDetail, "");
								Log.Write(ex);
							}
						}
					} else {
						throw new Exception(Language.Translate(37243));
					}
				}

				// Update active customer balance
				if (GlobalVars.GlobalDictionaryEntities.ContainsKey(currentCustomer.KeyId))
					currentCustomer = GlobalVars.GlobalDictionaryEntities[currentCustomer.KeyId];
				else
					currentCustomer = _entityProvider.Get(currentCustomer.KeyId);

                // The balance is taken from the global dictionary when present, otherwise
                // reloaded. The session customer's balance is updated only when it is the same
                // entity.
                if (GlobalVars.GlobalCustomer.KeyId == currentCustomer.KeyId)
					GlobalVars.GlobalCustomer.Balance = currentCustomer.Balance;

				GlobalVars.AddEntityToMemory(currentCustomer);
				
				currentReceipt = receiptHeader;
				// The saved header becomes currentReceipt, so the print and e-mail steps in the
				// caller use it, and is sent to AGT as a normal document.
				SendReceiptDocumentAgt (currentReceipt, AgtDocumentType.Normal);

				return true;

			} catch (Exception ex) {
				//vai se fazer o refund ao processamento TPA se algo der errado ao guardar o documento
				TpaMachineTransactionHelpers.Refund(receiptHeader, true);
                // Failure path: after the TPA refund, a counter just created is deleted and the
                // lock released. The exception is rethrown for the caller to show.
                if (newCounter != null && newCounter.Counter == 1 && string.IsNullOrEmpty(newCounter.DocumentSeriesId)) {
                    //So deleta o numerador criado anteriormente. 
                    providerCounter.Delete(newCounter);
                }
                providerCounter.UnlockCounter(currentDocumentType.Id, currentDocumentSerie.Id);
				Log.Write(ex);
				throw;
			}
		}

		/// <summary>
		/// Verifica se os documentos assinalados foram validados pela AGT e, caso contrário, pergunta ao utilizador se deseja continuar.
		/// </summary>
		/// <returns><c>true</c>, if invoices agt status was checked, <c>false</c> otherwise.</returns>
		private bool CheckInvoicesAgtStatus(){

			// Builds a list of ticked documents that AGT has not validated: those whose history
			// status is A or H, and those with no history, marked as such. Documents whose header
			// is not found are skipped. With no ticked rows the result is false.
			try{
				var agtHistoryProvider = new AgtTransactionHistoryProvider();
				var documentHeaderProvider = new DocumentHeaderProvider();

				var agtAproved = new StringBuilder();
				var receiptWithoutDocument = InvoiceGridList.ObjectList.Where(s => s.SignedToPayHolder).ToList();

				if (receiptWithoutDocument.Count == 0) {
					return false;
				}

				foreach (var invoice in receiptWithoutDocument){

					// Original documents are looked up by number, series and type. A missing
					// header or an empty Guid means the document is not checked.
					DocumentHeaderBE documentHeader = documentHeaderProvider.Get(invoice.Number, invoice.SerieId, invoice.DocumentTypeId, DocumentHeaderProvider.DocumentsHeaders);

					if(documentHeader != null && documentHeader.Guid != Guid.Empty){
						
						var agtHistoryTransaction = agtHistoryProvider.GetDocumentGuid(documentHeader.Guid);

						if(agtHistoryTransaction != null){
							
							if (agtHistoryTransaction.DocStatus == RalnoRa.Entities.FiscalDocumentStatus.A || agtHistoryTransaction.DocStatus == RalnoRa.Entities.FiscalDocumentStatus.H)
							{

								string docIdentifier = new DocumentIdentifier(invoice.DocumentTypeId, invoice.SerieId, invoice.Number).ToString();

								if (agtAproved.Length > 0)
								{
									agtAproved.Append(", ");
								}
								agtAproved.Append(docIdentifier);
							}
						}
						else
						{
							string docIdentifier = new DocumentIdentifier(invoice.DocumentTypeId, invoice.SerieId, invoice.Number).ToString();

							if (agtAproved.Length > 0)
							{
								agtAproved.Append(", ");
							}
							agtAproved.Append(docIdentifier + " (sem registo na AGT)");
						}
					}
				}

				// With a non-empty list, the user is asked to continue, with No as default, and
				// only Yes passes. An empty list passes without asking.
				if (agtAproved.Length > 0 && MessageDispatcher.Show(string.Format("O documento selecionado {0}, não foi validado pela AGT.\n", agtAproved) + "Deseja continuar?", Language.Translate(43610), MessageButton.YesNo, MessageImage.Alert, MessageResult.No) != MessageResult.Yes)
				{
					return false;
				}else{
					return true;
				}
				
			}catch(Exception ex){
				
				// Any error refuses the save, logging only the message.
				Log.Write(ex.Message);
				return false;
			}

		}

        /// <summary>
        /// Builds the helper with UI requesters for the business-account password and cashier
        /// opening, then authorizes against the chosen cashier account and current user. Save
        /// treats a null response as success.
        /// </summary>
        private FunctionResponse AuthorizeAndInitiateCashierSession(ReceiptHeaderBE receiptHeader, BusinessAccount selectedCashier)
        {
            return new CashierSalesDocumentHelper(null) {
                BusinessAccountPasswordRequester = new BusinessAccountPasswordUIRequester(),
                CashierOpeningRequester = new CashierOpeningRequester()
            }.AuthorizeAndInitiateCashiersFrom(receiptHeader, selectedCashier, currentUser);
        }

		/// <summary>
		/// Returns a default-constructed response without contacting the gateway when the receipt
		/// needs no TEF processing. Otherwise it authorizes, confirms and prints coupons, returning
		/// the first failing response.
		/// </summary>
		private static TefAuthorizationResponse ProcessTefTransaction(ReceiptHeaderBE receiptHeader)
		{
			if (!TefTransactionManager.ReceiptRequestsTefProcessing(receiptHeader))
			{
				return new TefAuthorizationResponse();
			}

			var gateway = new TefGateway();
			// The async authorization is awaited through MessagePumpParallelWaiter before its
			// result is examined.
			TefAuthorizationResponse authorizationFlow = MessagePumpParallelWaiter.WaitFor(gateway.AuthorizeReceiptAsync(receiptHeader));
			if (!authorizationFlow.Success)
			{
				return authorizationFlow;
			}

			TefFunctionResponse response = authorizationFlow.AuthorizationFlow.Confirm();
			if (!response.Success)
			{
				return new TefAuthorizationResponse(response);
			}

			TefCouponPrintManager.PrintCouponsIfNeeded(authorizationFlow.AuthorizedTransactions);
			return new TefAuthorizationResponse(true);
		}

        /// <summary>
        /// Skips the machine when none is configured or the cash amount is zero. Otherwise it
        /// starts a sale and blocks until WaitForCompletion reports the outcome.
        /// </summary>
        private bool CallCashMachine(decimal value)
        {
            if(!CashMachine.HasConfiguredMachine || value == 0.00m) {
                return true;
            }

            CashMachineTransactionManager manager = new CashMachineTransactionManager();
            manager.Sale(value);
            return manager.WaitForCompletion();
        }

		/// <summary>
		/// Sends the printed PDF to the customer on a background thread. An empty address does
		/// nothing. The message template is filled with the document description and the session
		/// customer's name.
		/// </summary>
		void SendRecipeViaEmail(XConfigDocumentsTypesBE currentDocumentTypeObject, int number, string customerEmail)
		{
			if (string.IsNullOrEmpty(customerEmail))
				return;

			HtmlMailingEngine engine = new HtmlMailingEngine(FunctionsMailling.Invoice);

			engine.AddMessageParameter("[DOCUMENT_DESCRIPTION]", currentDocumentTypeObject.Description);
			engine.AddMessageParameter("[CUSTOMER_NAME]", GlobalVars.GlobalCustomer.Name);

			// File name is KeyId-series-number, with the terminal's DefaultSerieId as the series
			// part, and matches the PDF the worker waits for.
			string filename = currentDocumentTypeObject.KeyId + "-" + IniFile.TerminalConfiguration.DefaultSerieId + "-" + number;
			System.Threading.Thread th = new System.Threading.Thread(SendRecipeViaEmailWorker);
			th.Start(new object[] { customerEmail, filename, engine });
		}

		/// <summary>
		/// Worker thread body: it unpacks the three parameters and silently returns if any is
		/// missing or of the wrong type. It sends only once the PDF exists, and errors are logged
		/// and printed to the console.
		/// </summary>
		void SendRecipeViaEmailWorker(object obj)
		{
			try
			{
				var parameters = obj as object[];
				if (parameters == null) return;

				string customerEmail = parameters[0] as string;
				if (customerEmail == null) return;
				string filename = parameters[1] as string;
				if (filename == null) return;
				HtmlMailingEngine engine = parameters[2] as HtmlMailingEngine;
				if (engine == null) return;

				string filepath = System.IO.Path.Combine(Constant.GlobalApplicationBinaryFolder, "documents", filename + "-original.pdf");

				// Polls every 500 ms for up to 20 tries, about 10 seconds. If the file is still
				// not ready, no mail is sent.
				int retries = 0;
				while (!RalnoRa.Utils.Utils.IsFileReady(filepath) && retries < 20)
				{
					System.Threading.Thread.Sleep(500);
					retries++;
				}
				if (retries == 20) return;

				// Subject and content are decorated with the global user variables, and the PDF is
				// attached before sending to the single recipient.
				MessageEntity message = new MessageEntity(engine.GetCurrentConfigUsage(null), RecipientType.Recipients);
				message.Layout.Subject = engine.DecorateMessage(message.Layout.Subject, GlobalVars.GlobalDicUserVars);
				message.Layout.Content = engine.DecorateMessage(message.Layout.Content, GlobalVars.GlobalDicUserVars);
				message.AddFileAttachment(filepath);
				message.AddRecipient(customerEmail, RecipientType.Recipients);
				engine.Send(message);
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				Console.WriteLine(ex.Message);
			}
		}

		/// <summary>
		/// Opens the customer editor, either on the current customer if the user agrees or empty
		/// for a new one. When it closes, the session customer is loaded with its pending
		/// documents.
		/// </summary>
		protected void OnButtonAddCustomerClicked(XDctrButtonWT button)
		{
			CustomerTempUI customerAddUI;
			// The question is asked only when a customer is loaded and its VAT differs from that
			// literal; otherwise a blank editor opens directly.
			if (currentCustomer != null && currentCustomer.Vat != "999999990" && MessageDG.ShowQuestionYesNo(this, Language.Translate(39924), Language.Translate(39925)) == MessageDG.MessageResponse.Yes) {
				customerAddUI = new CustomerTempUI(this, false, currentCustomer, "", false);
			} else {
				customerAddUI = new CustomerTempUI(this, false);
			}

			customerAddUI.ShowAll();

			// The editor's result is read from GlobalVars.GlobalCustomer after the window is
			// destroyed, and _loaded protects the number write that follows.
			customerAddUI.Destroyed += delegate {
				currentCustomer = GlobalVars.GlobalCustomer;
				if (currentCustomer != null)
				{
					_loaded = true;
					LoadCustomer(currentCustomer, true, true);
				}
			};
		}


		/// <summary>
		/// Only Return and keypad Enter trigger the lookup; other keys are left to the Changed
		/// handler.
		/// </summary>
		protected void OnEntryCustomerNumberKeyRelease(object o, Gtk.KeyReleaseEventArgs args)
		{
			if (args.Event.Key == Gdk.Key.Return || args.Event.Key == Gdk.Key.KP_Enter)
			{
				SetCustomer();
			}
		}

		/// <summary>
		/// Finds the customer by key and, failing that, by card number, compared trimmed and
		/// case-insensitive. It then clears the form and loads the customer with pending documents,
		/// keeping the typed number.
		/// </summary>
		private void SetCustomer()
		{
			Entity customer = _entityProvider.Get(txtCustomerNumber.Text.Trim());
			if (customer == null) {
				// A match by card replaces the entry text with the customer key, so the entry
				// always ends up holding the key.
				customer = GlobalVars.GlobalListEntity.FirstOrDefault(o => o.CustomerCard.Trim().ToUpper() == txtCustomerNumber.Text.Trim().ToUpper());
				if (customer != null) {
					txtCustomerNumber.Text = customer.KeyId;
				}
			}
			

			if (customer != null)
			{
				// ClearCustomer(false) keeps the number entry. LoadCustomer is told not to rewrite
				// it either.
				ClearCustomer(false);
				LoadCustomer(customer, false, true);
			}
		}

		protected void OnEntryEmployeeNumberKeyRelease(object o, Gtk.KeyReleaseEventArgs args)
		{
			// By operator precedence, Return always calls SetUser, while keypad Enter calls it
			// only when the entry holds an integer (GetInteger not -1).
			if (args.Event.Key == Gdk.Key.Return || (args.Event.Key == Gdk.Key.KP_Enter) && txtEmployeeNumber.GetInteger() != -1)
				SetUser();
		}

		/// <summary>
		/// Looks the employee up by the typed number. When none matches, currentUser becomes null
		/// and the name field keeps its text.
		/// </summary>
		private void SetUser()
		{
			currentUser = GlobalVars.GlobalListEmployee.SingleOrDefault(e => e.Id == txtEmployeeNumber.GetInteger());
			if (currentUser != null)
				LoadUser(currentUser, false);
		}

		/// <summary>
		/// User typing drops a selected employee. When _loaded was raised before a programmatic
		/// write, the flag is consumed instead.
		/// </summary>
		protected void OnEntryEmployeeNumberChange(object sender, EventArgs e)
		{
			if (currentUser != null)
			{
				if (!_loaded)
					ClearUser();
				else
					_loaded = false;
			}
		}

		/// <summary>
		/// Same rule for customers: typed changes clear the loaded customer but keep the number
		/// entry, and programmatic writes only consume _loaded.
		/// </summary>
		protected void OnEntryCustomerNumberChange(object sender, EventArgs e)
		{
			if (currentCustomer != null)
			{
				if (!_loaded)
					ClearCustomer(false);
				else
					_loaded = false;
			}
		}
		
		/// <summary>
		/// Selects the series by combo index and shows last number plus one for the current type.
		/// </summary>
		protected void OnComboBoxDocumentSerieChange(object sender, EventArgs e)
		{
			currentDocumentSerie = listDocSerie[cmbSerie.Active];
			_numberSugestion = counterControler.GetLastNumber(currentDocumentType.Id, currentDocumentSerie.Id) + 1;
			txtDocumentNumber.Text = _numberSugestion.ToString();
		}

		/// <summary>
		/// Switches the type and, when the terminal defines a default series for it, selects that
		/// series, which also raises the series handler. It then refreshes the suggested number and
		/// clears the customer.
		/// </summary>
		protected void OnComboBoxDocumentTypeChange(object sender, EventArgs e)
		{
			currentDocumentType = GlobalReceiptDocuments[cmbDocumetType.Active];
            if (IniFile.TerminalConfiguration.DicDocDefaultsConfig.ContainsKey(currentDocumentType.Id)) {
                var docDefaultConfig = IniFile.TerminalConfiguration.DicDocDefaultsConfig[currentDocumentType.Id];

                if (docDefaultConfig.SerieId != 0 && listDocSerie.Any(s => s.Id == docDefaultConfig.SerieId)) {
                    currentDocumentSerie = listDocSerie.FirstOrDefault(s => s.Id == docDefaultConfig.SerieId);
                    cmbSerie.Active = listDocSerie.FindIndex(s => s.Id == docDefaultConfig.SerieId);
                }
            }
            // Uses the current series, which may have been replaced just above by the type's
            // default.
            _numberSugestion = counterControler.GetLastNumber(currentDocumentType.Id, currentDocumentSerie.Id) + 1;
			txtDocumentNumber.Text = _numberSugestion.ToString();
			ClearCustomer(true);
			if (txtCustomerNumber.CanFocus)
				txtCustomerNumber.GrabFocus();

			_loaded = false;
		}
		
		/// <summary>
		/// Enter with a non-empty number loads the stored receipt with that number.
		/// </summary>
		protected void OnEntryReceiptKeyRelease(object o, Gtk.KeyReleaseEventArgs args)
		{
			if (args.Event.Key == Gdk.Key.Return || args.Event.Key == Gdk.Key.KP_Enter)
			{
				if (txtDocumentNumber.Text.Length > 0)
				{
					SetReceipts();
				}
			}
		}

		/// <summary>
		/// Needs both series and type; a missing one shows a warning. Non-numeric text is ignored.
		/// </summary>
		private void SetReceipts()
		{
			if (currentDocumentSerie == null) {
				MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(36280));
				return;
			}
			if (currentDocumentType == null) {
				MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(36281));
				return;
			}
			int number = 0;
			if (int.TryParse(txtDocumentNumber.Text, out number))
			{
				LoadRecipt(number, currentDocumentSerie.Id, currentDocumentType.Id);
			}
		}

		/// <summary>
		/// User typing over a displayed receipt's number clears the form. Programmatic writes and
		/// edits without a displayed receipt only reset _loaded.
		/// </summary>
		protected void OnEntryReceiptNumberChange(object sender, EventArgs e)
		{
            if (currentReceipt != null && !_loaded) {
                ClearCustomer(true);
                currentReceipt = null;
                this.ShowAll();
            } else
                _loaded = false;
		}

		/// <summary>
		/// Lists every receipt using an empty selection criteria. A null result shows an error and
		/// an empty list an information message. The pick is reloaded by Id and displayed.
		/// </summary>
		protected void OnButtonReceiptClicked(XDctrButtonWT button)
		{
			
			DocumentSelectionCriteria filter = new DocumentSelectionCriteria();

			// Each receipt gets an identifier "type KeyId series/number" for the search list.
			List<ReceiptHeaderBE> receipts = receiptDocumentProvider.GetAll(filter, false);

			if (receipts != null)
			{
				if (receipts.Count > 0) {
					receipts = receipts.Select(o => {
						o.DocumentIdentifier = GlobalVars.GlobalListXConfigDocumentsTypes.SingleOrDefault(x => x.Id == o.DocumentTypeId).KeyId + " " + o.SerieId.ToString() + "/" + o.Number.ToString();
						return o;
					}).ToList();
					QuickListSearchUI<ReceiptHeaderBE> qsearch = new QuickListSearchUI<ReceiptHeaderBE>(
						this, receipts, QuickSearchTypes.Receipt,
						800, 600
					);

					currentReceipt = qsearch.GetSelectedItem();

					if (currentReceipt != null)
					{
						// The search item is replaced by a fresh read by Id before display;
						// _loaded protects the field writes LoadRecipt makes.
						currentReceipt = receiptDocumentProvider.ReceiptHeaderSelect(currentReceipt.Id);
						_loaded = true;
						LoadRecipt(currentReceipt);
					}
				} else {
					MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(14448));
				}
			} else
			{
				MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(14450));
			}

		}

		/// <summary>
		/// With a receipt shown, prints it and clears the form. Otherwise it reprints the original
		/// documents ticked in the grid.
		/// </summary>
		protected void OnButtonPrintClicked(XDctrButtonWT button)
		{
            if (currentReceipt != null) {
                PrintCurrentReceipt();
				ClearCustomer(true);
			} else {
				ReprintInvoices(GetInvoicesMarkedForPayment());
            }
        }

        /// <summary>
        /// Chooses thermal or A4 output from the current type's PrintSystemType; nothing happens
        /// without a receipt.
        /// </summary>
        private void PrintCurrentReceipt()
        {
			if (currentReceipt != null) {
                if (currentDocumentType.PrintSystemType == 0) {


					PrintReceiptThermal();

				} else {
					PrintReceiptA4();
				}
			}
        }

		/// <summary>
		/// Thermal reprint passes a translated copy label. Any print error is shown to the user
		/// instead of propagating.
		/// </summary>
		private void PrintReceiptThermal() {
			try {
				XCPrintSystem.PrintFunctionRECEIPT(IniFile.Terminal, currentReceipt, currentReceipt.ReceiptPaymentDetailList, Language.Translate(10551),
					currentDocumentType, currentCustomer.Balance, currentDocumentSerie, currentCustomer);
			} catch (Exception ex) {
				MessageDG.ShowError(this, Constant.ApplicationName, ex.Message);
			}
		}

		/// <summary>
		/// Uses the last visible terminal report named "FCONTA,&lt;KeyId&gt;". Without one, an
		/// error is shown and nothing prints.
		/// </summary>
		private void PrintReceiptA4() {
			currentReceipt.DocumentTypeShortDescriptionHolder = currentDocumentType.KeyId;
			ReportBE rep = new ReportProvider().GetAll(IniFile.Terminal).LastOrDefault(o => o.Name.Equals("FCONTA," + currentDocumentType.KeyId) && o.Visible);
			if (rep == null) {
				MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(14451));
				return;
			}

			SyvoVansUtil.PrintRecipe(rep, currentReceipt, currentReceipt.ReceiptBodyList, currentReceipt.ReceiptPaymentDetailList, currentDocumentType, currentDocumentSerie);
		}

		/// <summary>
		/// Ticked rows in grid order; this is the selection ReprintInvoices works on.
		/// </summary>
		private List<ReceiptBodyBE> GetInvoicesMarkedForPayment() {
			return InvoiceGridList.ObjectList.Where(invoice => invoice.SignedToPayHolder).ToList();
		}

		/// <summary>
		/// Reprints each listed source document. A missing header or type shows a warning and moves
		/// on, and other errors are logged and shown per document. An empty list shows one warning.
		/// </summary>
		private void ReprintInvoices(List<ReceiptBodyBE> receipts)
		{
			if (receipts == null || receipts.Count == 0) {
				MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(47489));
				return;
			}
			// Only a single-document reprint is interactive; for several, the flag is false for
			// each.
			bool interactive = receipts.Count == 1;
			var docProvider = new DocumentHeaderProvider(_context);
			var docTypeProvider = new DocumentTypeProvider();
			var docSerieProvider = new DocumentSeriesProvider();
			var payTypeProvider = new PaymentTypeProvider();
			var salesProvider = new SalesDocumentProvider();
			foreach (var invoice in receipts) {
				// The original document is found through the row's InvoiceGuid and then enriched
				// with type data, payment type and details, relations and body lines before
				// printing.
				var documentHeader = docProvider.Get(invoice.InvoiceGuid, DocumentHeaderProvider.DocumentsHeaders);
				if (documentHeader == null) {
					MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(14361));
				} else {
					try {
						var docType = docTypeProvider.Get(documentHeader.DocumentTypeId);
						if (docType == null) {
							MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(5014));
							continue;
						}
						var docSerie = docSerieProvider.Get(documentHeader.SerieId);
						documentHeader.DocumentTypeDescriptionHolder = docType?.Description ?? "";
						documentHeader.DocumentKeyId = docType?.KeyId ?? "";
						documentHeader.InvoiceType = docType?.InvoiceType ?? "";
						documentHeader.Obs = documentHeader.Obs ?? string.Empty;
						documentHeader.PaymentTypeEntity = payTypeProvider.Get(documentHeader.PaymentType);
						documentHeader.InvoicePaymentDetailsList = DocumentHeaderBO.GetInstance().SelectInvoicePaymentDetailsHeaderList(documentHeader.Number, documentHeader.SerieId, documentHeader.DocumentTypeId);
						LoadRelations(documentHeader);
						var docBodyList = salesProvider.GetAllDocumentBodyOf(documentHeader.DocumentTypeId, documentHeader.SerieId, documentHeader.Number, DocumentHeaderProvider.DocumentsBodys);
						// PrintSystemType 1 uses a report; any other value prints on the thermal
						// printer.
						if (docType.PrintSystemType == 1)
							PrintReport(documentHeader, docBodyList, docType, docSerie, interactive);
						else {
							PrintThermal(documentHeader, docType, docSerie);
						}
					} catch (Exception ex) {
						Log.Write(ex);
						MessageDG.ShowError(this, Constant.ApplicationName, "Erro ao reimprimir documento.");
					}
				}
			}
		}

		/// <summary>
		/// Fills RelationDocumentsList from references and rectifications of the document's Guid.
		/// Entries lacking a type on either end are skipped, and duplicates of the same related
		/// type, series and number are dropped. With none found, relations are read by number,
		/// series and type.
		/// </summary>
		private static void LoadRelations(DocumentHeaderBE docHeader)
		{
			var drp = new DocumentReferenceProvider();
			var drelp = new DocumentsRelationsProvider();
			var drelList = drp.GetAllForDocument(docHeader.Guid, new List<DocumentRelationType>(){
				DocumentRelationType.Reference,
				DocumentRelationType.Retification
			});

			if (drelList != null && drelList.Count > 0) {
				docHeader.RelationDocumentsList = new List<DocumentsRelationsBE>();
				foreach (var rel in drelList) {
					if (rel?.OriginDocIdentifier?.TypeEntity != null) {
						if (rel?.DestinationDocIdentifier?.TypeEntity != null) {
							var relation = new DocumentsRelationsBE() {
								RelatedDocumentTypeId = rel.OriginDocIdentifier.TypeEntity.Id,
								RelatedSerieId = rel.OriginDocIdentifier.Series,
								RelatedNumber = rel.OriginDocIdentifier.Number,
								RelatedKeyId = rel.OriginDocIdentifier.TypeEntity.KeyId,
								RelatedCreationDate = rel.OriginDocIdentifier.CreationDate,
								DocumentTypeId = rel.DestinationDocIdentifier.TypeEntity.Id,
								SerieId = rel.DestinationDocIdentifier.Series,
								Number = rel.DestinationDocIdentifier.Number
							};

							// Example: two references to type 5, series 1, number 9 produce a
							// single relation.
							if (!docHeader.RelationDocumentsList.Exists(x => x.RelatedDocumentTypeId == relation.RelatedDocumentTypeId
								&& x.RelatedSerieId == relation.RelatedSerieId
								&& x.RelatedNumber == relation.RelatedNumber)) {
								docHeader.RelationDocumentsList.Add(relation);
							}

						}
					}
				}
			} else {
				docHeader.RelationDocumentsList = drelp.GetAllForDocument(docHeader.Number, docHeader.SerieId, docHeader.DocumentTypeId);
			}
		}

		/// <summary>
		/// Looks the report up in the global dictionary by "FCONTA,&lt;KeyId&gt;,&lt;terminal&gt;".
		/// When none is found, an information message is shown instead of printing.
		/// </summary>
		private void PrintReport(DocumentHeaderBE docHeader, List<DocumentBodyBE> docBodyList, XConfigDocumentsTypesBE docType, XConfigDocumentsSeriesBE docSerie, bool interactive)
		{
			ReportBE rep = null;
			string repName = string.Format("FCONTA,{0},{1}", docType.KeyId, IniFile.Terminal);
			if (GlobalVars.GlobalDicReportsBE != null && GlobalVars.GlobalDicReportsBE.ContainsKey(repName)) {
				rep = GlobalVars.GlobalDicReportsBE[repName];
			}
			if (rep != null) {
				SyvoVansUtil.Print(rep, docHeader, docBodyList, docType, docSerie, interactive);
				return;
			}
			MessageDG.ShowInfo(this, Language.Translate(818), Language.Translate(42464));
		}

		/// <summary>
		/// Gathers the sale zone, the session employee and the customer from the global list, then
		/// prints the thermal copy. The amount handed over is PaidAmount plus Change.
		/// </summary>
		private static void PrintThermal(DocumentHeaderBE docHeader, XConfigDocumentsTypesBE docType, XConfigDocumentsSeriesBE docSerie)
		{
			var saleZone = SaleZoneAreaObjectBO.GetInstance().DbSelect(docHeader.SaleZoneAreaObjectId);
			var employee = MainWindow.GetUserOnGlobalListEmployee(GlobalVars.GlobalEmployeeNumber);
			var customer = GlobalVars.GlobalListEntity.Find(x => x.KeyId == docHeader.EntityKeyId);

			XCPrintSystem.PrintFunctionFCONTA(IniFile.Terminal, docHeader, null, docHeader.PaidAmount + docHeader.Change, docHeader.Change, DocumentHeaderProvider.DocumentsBodys, Language.Translate(10551), false, DocumentHeaderProvider.DocumentsHeaders, docSerie, docType, saleZone, employee, customer);
		}

		/// <summary>
		/// Space toggles the tick of the selected row when a column other than the tick column is
		/// selected, runs the usual reconciliation, then moves selection down one row.
		/// </summary>
		protected void OnInvoiceGridListKeyRelease(object o, Gtk.KeyReleaseEventArgs args)
		{
			if (args.Event.Key == Gdk.Key.space)
			{
				if (InvoiceGridList.SelectedColumn != 0)
				{
					InvoiceGridList.ObjectList[InvoiceGridList.SelectedRow].SignedToPayHolder = !InvoiceGridList.ObjectList[InvoiceGridList.SelectedRow].SignedToPayHolder;
					OnInvoiceLIstObjectChange(InvoiceGridList.SelectedRow, "SignedToPayHolder", InvoiceGridList.ObjectList[InvoiceGridList.SelectedRow]);
				}
				InvoiceGridList.SelectedRow = InvoiceGridList.SelectedRow + 1;
			}
		}

		/// <summary>
		/// Applies the percentage only on Return or keypad Enter.
		/// </summary>
		protected void HandleDiscountPercentageChanged(object sender, Gtk.KeyReleaseEventArgs args)
		{
			if (args.Event.Key == Gdk.Key.Return || args.Event.Key == Gdk.Key.KP_Enter)
			{
				SetDiscountPercentage();
			}
		}

		/// <summary>
		/// Leaving the field always applies the percentage.
		/// </summary>
		protected void HandleDiscountPercentageFocusOut(object sender, Gtk.FocusOutEventArgs args)
		{
			SetDiscountPercentage();
		}

		/// <summary>
		/// Reads the percentage and derives amount and total. Example: base 200 at 5% gives
		/// discount 10 and total 190.
		/// </summary>
		private void SetDiscountPercentage()
		{
			_reciptDiscount = txtDiscountPercentage.GetDecimal();
			_reciptDiscountValue = _receiptTotalwithoutDiscounts * (_reciptDiscount / 100);
			_reciptTotal = _receiptTotalwithoutDiscounts - _reciptDiscountValue;
			RaiseTotals();
		}

		/// <summary>
		/// Applies the discount amount only on Return or keypad Enter.
		/// </summary>
		protected void HandleDiscountValueChanged(object sender, Gtk.KeyReleaseEventArgs args)
		{
			if (args.Event.Key == Gdk.Key.Return || args.Event.Key == Gdk.Key.KP_Enter)
			{
				SetDiscountValue();
			}
		}

		/// <summary>
		/// Leaving the field always applies the discount amount.
		/// </summary>
		protected void HandleDiscountValueFocusOut(object sender, Gtk.FocusOutEventArgs args)
		{
			SetDiscountValue();
		}

		/// <summary>
		/// Reads the amount and derives the percentage from the base. Example: base 200, amount 15
		/// gives 7.5% and total 185.
		/// </summary>
		private void SetDiscountValue()
		{
			_reciptDiscountValue = txtDiscountValue.GetDecimal();
			// A base of zero or less forces 0%, avoiding division by zero, while the amount still
			// reduces the total.
			if (_receiptTotalwithoutDiscounts <= 0)
				_reciptDiscount = 0;
			else
				_reciptDiscount = _reciptDiscountValue * 100 / _receiptTotalwithoutDiscounts;
			_reciptTotal = _receiptTotalwithoutDiscounts - _reciptDiscountValue;
			RaiseTotals();
		}

		/// <summary>
		/// Cancels the displayed receipt after confirmation. It refunds TPA, TEF and cash, reports
		/// the cancellation to AGT, deletes it and refreshes the customer balance. Any exception is
		/// logged and shown.
		/// </summary>
		protected void OnButtonDeleteClicked(XDctrButtonWT button)
		{
			try
			{
				if (currentReceipt == null)
					return;

				if (MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, Language.Translate(43590) + " " + currentDocumentType.Description + " - " + currentReceipt.SerieId.ToString() + "/" + currentReceipt.Number.ToString() + " ?") == MessageDG.MessageResponse.No)
					return;

                // For these two client country codes a reason is requested. Cancelling the reason
                // dialog leaves StatusReason as it was and the deletion goes on.
                if (SolroMex.ClientCountryCode == 351
                    || SolroMex.ClientCountryCode == 244) {
                    var reasonUi = new ReasonUI(Language.Translate(12286), this);
                    if (reasonUi.Run() == (int)ResponseType.Accept) {
                        currentReceipt.StatusReason = reasonUi.ReasonText;
                    }
                }

                TpaMachineTransactionHelpers.Refund(currentReceipt, allowCancel:false);

				// A failed TEF refund stops here, after the TPA refund above has already run.
				var response = RefundTef(currentReceipt);
				if (response != null && !response.Success)
				{
					return;
				}

                // Cash paid with mechanism NU is paid back through the cash machine when one is
                // configured. A failed payout stops before deletion.
                decimal invoiceCash = 0;
                if (currentReceipt.ReceiptPaymentDetailList != null && currentReceipt.ReceiptPaymentDetailList.Count > 0){                 
                    foreach (var payment in currentReceipt.ReceiptPaymentDetailList) {
                        if (payment.PaymentMechanism == PaymentMechanism.NU.ToString()) {
                            invoiceCash = invoiceCash + payment.NetAmount;
                        }
                    }
                }
                if (invoiceCash > 0 && CashMachine.HasConfiguredMachine) {
                    var cashMachine = new CashMachineTransactionManager();
                    cashMachine.Payment(invoiceCash);
                    if (!cashMachine.WaitForCompletion()) {
                        return;
                    }
                }

                // AGT is told of the cancellation before the receipt is deleted; a failure there
                // is only logged.
                SendReceiptDocumentAgt(currentReceipt, AgtDocumentType.Cancelled);
                receiptDocumentProvider.Delete(currentReceipt);
				// Update active customer balance
				if (GlobalVars.GlobalDictionaryEntities.ContainsKey(currentCustomer.KeyId))
					currentCustomer = GlobalVars.GlobalDictionaryEntities[currentCustomer.KeyId];
				else
					currentCustomer = _entityProvider.Get(currentCustomer.KeyId);

                if (GlobalVars.GlobalCustomer.KeyId == currentCustomer.KeyId)
					GlobalVars.GlobalCustomer.Balance = currentCustomer.Balance;

				GlobalVars.AddEntityToMemory(currentCustomer);

				ClearCustomer(true);
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				MessageDG.ShowError(this, "", ex.Message);
			}
		}

		/// <summary>
		/// Does nothing unless AGT electronic invoicing is configured. It sends the receipt with
		/// one source line per body line, and errors are logged, never rethrown.
		/// </summary>
		private void SendReceiptDocumentAgt(ReceiptHeaderBE receiptHeader, AgtDocumentType agtDocumentStatus)
		{
			if (!RalnoRa.Utils.GlobalVars.IsElectronicInvoiceAOConfigured)
				return;

			try {
				var listSource = new List<SourceDocument>();
				if (receiptHeader.ReceiptBodyList != null && receiptHeader.ReceiptBodyList.Count > 0) {
					// Lines are numbered from 1 in body order and carry TotalIncome, the settled
					// document's identifier and its date as yyyy-MM-dd.
					int lineNumber = 1;
					foreach (var inodeBody in receiptHeader.ReceiptBodyList) {
                        listSource.Add(new SourceDocument(lineNumber++, 0, inodeBody.TotalIncome, new DocumentIdentifier(inodeBody.DocumentTypeId, inodeBody.SerieId, inodeBody.Number).ToString(), inodeBody.CreationDate.ToString("yyyy-MM-dd")));
					}
				}
				new AgtDocumentManager().SendReceiptDocument(receiptHeader, listSource, agtDocumentStatus);

			} catch (Exception e) {
				Log.Write(string.Format("Erro ao enviar recibo para facturação eletrónica AGT: {0}", e));
			}
		}

		/// <summary>
		/// Starts a fresh receipt: clears everything including the number and returns focus to the
		/// customer number.
		/// </summary>
		protected void OnButtonNewClicked(XDctrButtonWT button)
		{
			ClearCustomer(true);
			if (txtCustomerNumber.CanFocus)
				txtCustomerNumber.GrabFocus();
		}

		/// <summary>
		/// On Enter or leaving the field, finds the first global entity whose VAT matches the text
		/// exactly. It writes its key into the number entry and loads its pending documents. Errors
		/// are logged.
		/// </summary>
		protected void OnTxtCustomerVAT_RaiseEvent(object o, EventArgs args)
		{
			try {
				bool activeEvent = false;

				if (args.GetType() == typeof(Gtk.KeyReleaseEventArgs)) {
					if ((args as Gtk.KeyReleaseEventArgs).Event.Key == Gdk.Key.Return || (args as Gtk.KeyReleaseEventArgs).Event.Key == Gdk.Key.KP_Enter) {
						activeEvent = true;
					}
				} else if (args.GetType() == typeof(Gtk.FocusOutEventArgs)) {
					activeEvent = true;
				}


				if (activeEvent) {

					// The number write raises OnEntryCustomerNumberChange without _loaded being
					// raised, so a previous customer is cleared before LoadCustomer runs.
					Entity customer = GlobalVars.GlobalListEntity.FirstOrDefault(x => x.Vat.Equals(txtCustomerVAT.Text));
					if (customer != null) {
						txtCustomerNumber.Text = customer.KeyId;
						LoadCustomer(customer, false, true);
					}
				}
			} catch (Exception ex) {
				Log.Write(ex);
			}
		}

		/// <summary>
		/// On Enter or leaving the field, reads the extra amount and redraws totals when it
		/// changed.
		/// </summary>
		protected void OntxtOtherValues_RaiseEvent(object o, EventArgs args)
		{
			bool activeEvent = false;

			if (args.GetType() == typeof(Gtk.KeyReleaseEventArgs)) {
				if ((args as Gtk.KeyReleaseEventArgs).Event.Key == Gdk.Key.Return || (args as Gtk.KeyReleaseEventArgs).Event.Key == Gdk.Key.KP_Enter) {
					activeEvent = true;
				}
			} else if (args.GetType() == typeof(Gtk.FocusOutEventArgs)) {
				activeEvent = true;
			}

			if (activeEvent) {
				StringUtils.TryGetDecimal(txtOtherValues.Text, out decimal paidValue);

				// Skipping equal values avoids redrawing totals on every focus change.
				if (paidValue != _otherValues) {    // Only recalculates if remaining value be changed
					_otherValues = paidValue;
					RaiseTotals();
				}
			}
		}

		/// <summary>
		/// On Enter or leaving the field, a typed total that differs from _reciptTotal is spread
		/// over the grid rows in order. Anything the rows cannot absorb becomes other values.
		/// Errors are logged.
		/// </summary>
		protected void OnTotalToPay_RaiseEvent(object org, EventArgs args)
		{
			var decimalPlaces = GlobalVars.GlobalActualCurrency.DecimalPlaces;
			try {
				bool activeEvent = false;

				if (args.GetType() == typeof(Gtk.KeyReleaseEventArgs)) {
					if ((args as Gtk.KeyReleaseEventArgs).Event.Key == Gdk.Key.Return || (args as Gtk.KeyReleaseEventArgs).Event.Key == Gdk.Key.KP_Enter) {
						activeEvent = true;
					}
				} else if (args.GetType() == typeof(Gtk.FocusOutEventArgs)) {
					activeEvent = true;
				}

				if (activeEvent) {
					StringUtils.TryGetDecimal(txtTotal.Text, out decimal remaining);
					decimal paidValue = remaining;

					if (remaining != _reciptTotal) {
						// The Select mutates the grid's own row objects: every row is unticked and
						// zeroed before the new allocation.
						List<ReceiptBodyBE> invoices = InvoiceGridList.ObjectList.Select(x => {
							x.SignedToPayHolder = false;
							x.ToPayValueHolder = 0;
							return x;
						}).ToList();

						// Rows take their full due while it is below what remains; the first row
						// that cannot take its full due gets the rest and the loop stops. Example:
						// dues 30, 50, 40 and total 70 give 30, 40, 0.
						foreach (ReceiptBodyBE invoice in invoices) {
							if (invoice.DueValue < paidValue) {
								invoice.ToPayValueHolder = invoice.DueValue;
								invoice.SignedToPayHolder = true;
								paidValue -= invoice.DueValue;
							} else {
								invoice.ToPayValueHolder = paidValue;
								invoice.SignedToPayHolder = true;
								paidValue = 0;
								break;
							}
						}
						_receiptTotalwithoutDiscounts = InvoiceGridList.ObjectList.Sum(o => Math.Round(o.ToPayValueHolder, decimalPlaces, MidpointRounding.AwayFromZero));
						_receiptTotalHoldindTaxes = InvoiceGridList.ObjectList.Where(o => o.SignedToPayHolder).Sum(o => Math.Round(o.PaidHoldingTaxesAmount, decimalPlaces, MidpointRounding.AwayFromZero));
						_reciptDiscountValue = _receiptTotalwithoutDiscounts * (_reciptDiscount / 100);
						_reciptTotal = _receiptTotalwithoutDiscounts - _reciptDiscountValue;

						// After reapplying the discount, any excess becomes other values. Example:
						// dues 30 and 50, total 100 give rows 30 and 50, total 80 and other values
						// 20.
						if (remaining > _reciptTotal) {
							_otherValues = remaining - _reciptTotal;
						} else {
							_otherValues = 0;
						}
						InvoiceGridList.ModifyList(invoices);
						RaiseTotals();
					}
				}
			} catch (Exception ex) {
				Log.Write(ex);
			}
		}

		/// <summary>
		/// Opens an on-screen keyboard for the focused widget. Numeric entries get the numeric pad
		/// and then their own update routine by Name. Other entries get the text keyboard, text
		/// views a text keyboard, and grid cells the numeric pad.
		/// </summary>
		protected void OnButtonKeyboardClicked(XDctrButtonWT sender)
		{
			if (this.Focus != null) {
				if (this.Focus.GetType() == typeof(EntryXD))
				{
					EntryXD entryFocused = (EntryXD)this.Focus;
					// The pad result is cast to decimal and written as text; the Name then picks
					// the same update the entry's Enter or focus-out would run.
					if (entryFocused.Format == EntryXD.FormatType.Decimal || entryFocused.Format == EntryXD.FormatType.Integer)
					{
						XDctrNumericKeyboardWT numKeyboard = new XDctrNumericKeyboardWT(this, "", false, "");
						var keyboardResult = (decimal)numKeyboard.Run();
						entryFocused.Text = keyboardResult.ToString();

						if (entryFocused.Name.Equals("txtOtherValues"))
						{
							OntxtOtherValues_RaiseEvent(this.Focus, new Gtk.FocusOutEventArgs());
						}
						else if (entryFocused.Name.Equals("txtTotal"))
						{
							OnTotalToPay_RaiseEvent(this.Focus, new Gtk.FocusOutEventArgs());
						}
						else if (entryFocused.Name.Equals("txtDiscountValue"))
						{
							SetDiscountValue();
						}
						else if (entryFocused.Name.Equals("txtDiscountPercentage"))
						{
							SetDiscountPercentage();
						}
						else if (entryFocused.Name.Equals("txtEmployeeNumber"))
						{
							SetUser();
						}
						else if (entryFocused.Name.Equals("txtDocumentNumber"))
						{
							SetReceipts();
						}
					}
					else
					{
						// Text entries get the full keyboard. Its Enter callback looks up the
						// customer only when the customer number entry was focused.
						KeyboardWT keyboard = new KeyboardWT(this, ref entryFocused, true);
						keyboard.OnEnterKeyPress += () =>
						{
							if (entryFocused.Name.Equals("txtCustomerNumber"))
							{
								SetCustomer();
							}
						};
					}
				}
				else if (this.Focus.GetType() == typeof(TextView))
				{
					TextView textView = (TextView)this.Focus;
					new KeyboardWT(this, ref textView, true, true);
				}
				else if (this.Focus.GetType() == typeof(Entry))
				{
					// An Entry whose parent is a TreeView is a grid cell being edited. The value
					// goes to the selected column, and the tick column is set to whether it is
					// positive, except when the tick column itself is selected.
					Entry entryTvCell = (Entry)this.Focus;
					if (entryTvCell.Parent != null && (entryTvCell.Parent.GetType() == typeof(TreeView)))
					{
						XDctrNumericKeyboardWT numKeyboard = new XDctrNumericKeyboardWT(this, string.Empty, false, "");
						var keyboardResult = (decimal)numKeyboard.Run();
						if (InvoiceGridList.SelectedColumn != 0)
						{
							InvoiceGridList.SetValue(InvoiceGridList.SelectedRow, InvoiceGridList.SelectedColumn, keyboardResult);
							InvoiceGridList.SetValue(InvoiceGridList.SelectedRow, 0, keyboardResult > 0);
						}
					}
				}
			}
		}

		/// <summary>
		/// Single writer of the totals widgets and the paid label. It only formats the current
		/// fields and computes nothing except their sum. Writing text does not raise the
		/// key-release or focus-out handlers.
		/// </summary>
		private void RaiseTotals()
		{
			// Values
			txtDiscountPercentage.Text = string.Format("{0:0.00######}", _reciptDiscount);
			txtDiscountValue.Text = _reciptDiscountValue.ToString("0.00");
			txtTotal.Text = _reciptTotal.ToString("0.00");
			txtOtherValues.Text = _otherValues.ToString("0.00");

			// The percentage keeps up to 8 decimals (7.5 shows "7.50"), the others two.
			// SymbolPosition 0 puts the symbol before the amount, any other value after it.
			if (GlobalVars.GlobalActualCurrency.SymbolPosition == 0) {
				lbPaidAmount.Text = GlobalVars.GlobalActualCurrency.Symbol + (_reciptTotal + _otherValues).ToString("0.00");
			} else {
				lbPaidAmount.Text =	(_reciptTotal + _otherValues).ToString("0.00") + GlobalVars.GlobalActualCurrency.Symbol;
			}

			txtRetainedIRS.Text = _receiptTotalHoldindTaxes.ToString("0.00");
		}
        /// <summary>
        /// With a receipt shown, print is allowed unless it is deleted. Otherwise it is allowed
        /// when the grid has any row, ticked or not.
        /// </summary>
        private void RefreshPrintButtonState()
        {
			if (currentReceipt != null) {
                btPrint.Sensitive = !currentReceipt.Deleted;
			} else {
				btPrint.Sensitive = InvoiceGridList?.ObjectList?.Count > 0;
            }
        }

		/// <summary>
		/// Returns success at once when the receipt needs no TEF processing. Otherwise it requests
		/// a refund by the receipt Guid, prints any coupons returned and hands back the gateway
		/// response.
		/// </summary>
		private static FunctionResponse RefundTef(ReceiptHeaderBE receiptHeader)
		{
			if (!TefTransactionManager.ReceiptRequestsTefProcessing(receiptHeader))
			{
				return new FunctionResponse(true);
			}

			var gateway = new TefGateway();
			var response = MessagePumpParallelWaiter.WaitFor(gateway.RefundWithFeedbackAsync(receiptHeader.Guid));
			TefCouponPrintManager.PrintCouponsIfNeeded(response.ResponseData);
			return response;
		}
	}
}
