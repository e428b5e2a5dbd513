/*
 * Runs a modal GTK dialog that splits a sale total across payment types and records change, tip
 * and the cashier account that receives the payment. The constructor rounds the total, builds the
 * cashier account list and filters the payment types. BuilPaymentWT then lays out the header, the
 * keypad or coin panel, paged payment-type buttons and a column of function buttons. Amounts typed
 * or picked accumulate in _currentDelivered. Pressing a payment button commits them to that
 * button's Value and to _delivered in base currency, and UpdateExchangeAndTipAmounts followed by
 * RaiseProperties recomputes change and tip and refreshes the labels. The pay button validates,
 * turns button values into InvoicePaymentDetailsBE rows plus a change row, sets CashierAccount,
 * responds Accept, raises PaymentSelected and destroys the dialog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Gdk;
using Gtk;
using RalnoRa.Business;
using RalnoRa.BusinessAccountFlow.Utils;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Widget = Gtk.Widget;

namespace XRest
{
	/// <summary>
	/// Callers run it as a modal dialog, then read the result through its properties or through
	/// PaymentSelected once the dialog has responded Accept.
	/// </summary>
	public class PaymentWT : Dialog
	{
		public delegate void EventHandlerMultiPaymentListChanged (List<DocumentBodyBE> list, decimal total);

		/// <summary>
		/// Static, so a handler attached here receives calls from any caller of
		/// OnMultiPaymentListChanged, whichever dialog instance exists.
		/// </summary>
		public static event EventHandlerMultiPaymentListChanged MultiPaymentListChanged;

		public static void OnMultiPaymentListChanged (List<DocumentBodyBE> list, decimal total)
		{
			// The null check means that raising with no subscriber does nothing instead of
			// throwing.
			if (MultiPaymentListChanged != null)
				MultiPaymentListChanged (list, total);
		}

		/// <summary>
		/// Raised by FinalizePayment after Respond (Accept) and before the dialog destroys itself,
		/// so handlers run while the widgets still exist.
		/// </summary>
		public event OnPaymentClick PaymentSelected;

		public delegate void OnPaymentClick (List<InvoicePaymentDetailsBE> invoicePaymentDetails, int PaymentModeId, decimal change, decimal delivered, DocumentCurrencyBE selectedCurrency, BusinessAccount cashierAccount);

		/// <summary>
		/// Only passed to the observations dialog opened from the note button.
		/// </summary>
		int _boardNumber;
		/// <summary>
		/// Rounded to the actual currency's decimal places in the constructor; a checking-account
		/// payment can later replace it with the document controller's total, which is not rounded
		/// again.
		/// </summary>
		decimal _total;
		/// <summary>
		/// Running sum, in base currency, of the amounts committed to payment buttons, including
		/// preset amounts from the fixed detail list.
		/// </summary>
		decimal _delivered;
		/// <summary>
		/// Amount being entered with the keypad, the physical keyboard or coin images and not yet
		/// assigned to a button; cleared after every payment-button press.
		/// </summary>
		decimal _currentDelivered;
		/// <summary>
		/// _currentDelivered converted to base currency with the pressed button's currency.
		/// </summary>
		decimal _convertedDelivery;
		/// <summary>
		/// Surplus of _delivered plus _currentDelivered over _total, or 0 when short; it includes
		/// the tip.
		/// </summary>
		decimal _exchange;
		/// <summary>
		/// Text buffer of typed characters, shared by the on-screen keypad and the physical
		/// keyboard handler.
		/// </summary>
		string _tmpDelivered;
		/// <summary>
		/// Set only by FinalizePayment; afterwards payment buttons, keypad, clear and pay do
		/// nothing.
		/// </summary>
		bool _ispayed;
		/// <summary>
		/// True while the left panel shows coin and note images; payment buttons whose mechanism is
		/// not NU are then ignored.
		/// </summary>
		bool _isCurrencyImagePanel;
		decimal _tipValue;
		/// <summary>
		/// Suggested tip from the configured percent; UpdateExchangeAndTipAmounts re-applies it as
		/// _tipValue until the user chooses a different tip.
		/// </summary>
		decimal _defaultTipValue;
		/// <summary>
		/// Stays 1 unless a checking-account payment type runs PaymentModeDG.
		/// </summary>
		int _paymentModeId = 1;
		/// <summary>
		/// Per-person share shown on btnTotalPerson; 0 until a number of people is entered.
		/// </summary>
		decimal divValue;
		readonly TerminalProvider _terminalProvider = new TerminalProvider ();
		List<InvoicePaymentDetailsBE> _listInvoiceDetails;
		/// <summary>
		/// Preset amounts passed by the caller: they prefill button values, act as minimums for
		/// their buttons, and disable buttons whose checking-account flag differs from theirs.
		/// </summary>
		List<InvoicePaymentDetailsBE> _listFixedInvoiceDetails;
		/// <summary>
		/// One payment button is created per entry, in SortOrder, so button order in
		/// widgetPaymentList matches this list.
		/// </summary>
		List<PaymentTypeBE> _paymentTypeList;
		/// <summary>
		/// Index 0 is a placeholder with Id 0, so a combo box index maps directly to an element of
		/// this list.
		/// </summary>
		List<BusinessAccount> _onlineCashierAccounts;
		/// <summary>
		/// Set only when offline; the constructor stops early if it cannot be resolved.
		/// </summary>
		BusinessAccount _offlineDefaultAccount;
		/// <summary>
		/// Display currency for amounts; starts as the actual currency and follows the currency
		/// combo.
		/// </summary>
		DocumentCurrencyBE _selectedCurrency;

		Fixed _backgroudFixed;
		VBox _vboxLeftMain;
		VBox _vboxRightMain;
		VBox _vboxMiddle;
		VBox _vboxExchange;
		/// <summary>
		/// Holds up to five payment buttons in rows 0 to 4 and the navigation row at row 5; it is
		/// created once and refilled on paging.
		/// </summary>
		Table _tablePayment;
		Label _labelTotal;
		XDctrButtonWT btnTotalPerson;
		XDctrButtonWT btnNumberPeoples;
		/// <summary>
		/// LabelText shows the total in the selected currency and LabelValue the total in the
		/// second default currency.
		/// </summary>
		XDButton totalButton;

		/// <summary>
		/// Created again by every BuildPaymentType call; its index maps directly into
		/// GlobalCurrencyList.
		/// </summary>
		ComboBoxXD cbCurrency;

		/// <summary>
		/// Items mirror _onlineCashierAccounts when online, or hold the single offline account
		/// name.
		/// </summary>
		private ComboBoxXD _destinationCashierComboBox;

		/// <summary>
		/// HandleBtPayButtonReleaseEvent assigns a new list on every pay press, so a reference read
		/// earlier does not see the final rows.
		/// </summary>
		public List<InvoicePaymentDetailsBE> ListInvoiceDetails { get { return _listInvoiceDetails; } set { _listInvoiceDetails = value; } }

		public BusinessAccount CashierAccount { get; private set; }

		/// <summary>
		/// Resolved in the constructor and left null if the lookup fails or throws; it is read by
		/// the voucher check.
		/// </summary>
		XConfigDocumentsTypesBE _currentDocumentTypeObject;

		public decimal Exchange { get { return _exchange; } }

		public decimal Delivered { get { return _delivered; } }

		public int PaymentModeId { get { return _paymentModeId; } }

		public DocumentCurrencyBE SelectedCurrency { get { return _selectedCurrency; } }

		/// <summary>
		/// Falls back to GlobalVars.GlobalCustomer when no entity has been set; the voucher dialog
		/// receives this value.
		/// </summary>
		public Entity CurrentEntity {
			get {
				if (_currentEntity != null)
					return _currentEntity;
				return GlobalVars.GlobalCustomer;
			}
			set { _currentEntity = value; }
		}

		Label _exchangeLabel;
		Label _deliveredLabel;
		Label _secondExchangeLabel;
		Label _changeMissingLabel;
		Label _tipDescriptionLabel;
		Label _tipLabel;

		/// <summary>
		/// On receipts the note button gets no text or handler, and payment types exclude
		/// checking-account and NA mechanisms.
		/// </summary>
		bool _isReceipt;

		/// <summary>
		/// When true, checking-account payment buttons are created disabled.
		/// </summary>
		bool _hideSendToCheckingAccount;

		/// <summary>
		/// Every payment button in _paymentTypeList order, including disabled ones;
		/// BuildPaymentType shows five of them starting at indexControl.
		/// </summary>
		List<XDButton> widgetPaymentList;

		/// <summary>
		/// Index of the first visible payment button; paging moves it in steps of five.
		/// </summary>
		int indexControl;

		Entity _currentEntity;

		public PaymentWT (Gtk.Window parent, int boardNumber, decimal total, bool isReceipt = false, List<InvoicePaymentDetailsBE> listFixedInvoiceDetails = null, bool hideSendToCheckingAccount = false) : base ("", parent, DialogFlags.DestroyWithParent)
		{
			_isReceipt = isReceipt;
			_hideSendToCheckingAccount = hideSendToCheckingAccount;
			// Modal, attached to the parent, undecorated and kept centered, so the dialog reads as
			// an overlay on the parent window.
			Modal = true;
			TransientFor = parent;
			TypeHint = WindowTypeHint.Dialog;
			Decorated = false;
			WindowPosition = WindowPosition.CenterAlways;
			_boardNumber = boardNumber;
			// Midpoint values round away from zero, e.g. 10.005 with 2 decimal places becomes
			// 10.01.
			_total = Math.Round (total, GlobalVars.GlobalActualCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);
			_listInvoiceDetails = new List<InvoicePaymentDetailsBE> ();
			_listFixedInvoiceDetails = listFixedInvoiceDetails;

			// A null result from GetAll is treated as an empty list, so the combo then holds only
			// the placeholder.
			var businessAccountProvider = new BusinessAccountProvider ();
			var onlineCashierAccounts = businessAccountProvider.GetAll () ?? new List<BusinessAccount> ();
			// The placeholder goes first so that online payment validation can reject index 0 as
			// "no cashier chosen".
			_onlineCashierAccounts = new List<BusinessAccount> { new BusinessAccount { Id = 0, Name = Language.Translate (10493) } };
			_onlineCashierAccounts.AddRange (onlineCashierAccounts.FindAll (b => b.IsOnlineCashier ()));

			// When offline, a terminal without OfflineDefaultAccountId, or one whose account
			// cannot be loaded, gets a message; the dialog is disposed and the constructor returns
			// before any widget is built or shown.
			if (GlobalVars.IsOffline) {
				var offlineDefaultAccountId = new TerminalProvider ().Get (IniFile.Terminal).OfflineDefaultAccountId;
				if (!offlineDefaultAccountId.HasValue) {
					MessageDispatcher.ViewMessage (ViewMessageImage.Warning, Language.Translate (63), Language.Translate (46293) + ".");
					Dispose ();
					return;
				}
				var offlineDefaultAccount = businessAccountProvider.Get (Convert.ToInt32 (offlineDefaultAccountId));
				if (offlineDefaultAccount == null) {
					MessageDispatcher.ViewMessage (ViewMessageImage.Error, Language.Translate (65), Language.Translate (46282) + ".");
					Dispose ();
					return;
				}
				_offlineDefaultAccount = offlineDefaultAccount;
			}

			// Receipts drop inactive, checking-account and NA-mechanism types; other documents
			// drop inactive and CA-mechanism types; both keep SortOrder.
			if (isReceipt)
				_paymentTypeList = GlobalVars.GlobalListPaymentType.Where (o => !o.Inactive && !o.SendToCheckingAccount && !o.PaymentMechanism.Equals (PaymentMechanism.NA.ToString ())).OrderBy (x => x.SortOrder).ToList ();
			else
				_paymentTypeList = GlobalVars.GlobalListPaymentType.Where (o => !o.Inactive && !o.PaymentMechanism.Equals (PaymentMechanism.CA.ToString ())).OrderBy (x => x.SortOrder).ToList ();

			_selectedCurrency = GlobalVars.GlobalActualCurrency;

			// Any exception in the document-type lookup is swallowed, leaving the payment list
			// filtered as above and _currentDocumentTypeObject possibly null.
			try {
				SaleZoneAreaObjectBE currentSaleAreaZone = new SaleZoneAreaObjectBE ();

				// Single throws when the logged-in employee is missing or duplicated, which jumps
				// to the empty catch.
				UserBE currentUser = GlobalVars.GlobalListEmployee.Single (l => l.Id == GlobalVars.GlobalEmployeeNumber);

				int defaultDocumentTypeId = 0;

				// The first positive id wins, in this priority: selected document type, sale zone,
				// user, terminal configuration, then 1.
				if (GlobalVars.GlobalSelectedDocumentTypeId > 0) {
					defaultDocumentTypeId = GlobalVars.GlobalSelectedDocumentTypeId;
				} else if (currentSaleAreaZone.DefaultDocumentTypeId > 0) {
					defaultDocumentTypeId = currentSaleAreaZone.DefaultDocumentTypeId;
				} else if (currentUser.DefaultDocumentTypeId > 0) {
					defaultDocumentTypeId = currentUser.DefaultDocumentTypeId;
				} else if (IniFile.TerminalConfiguration.DefaultDocumentTypeId > 0) {
					defaultDocumentTypeId = IniFile.TerminalConfiguration.DefaultDocumentTypeId;
				} else {
					defaultDocumentTypeId = 1;
				}

				_currentDocumentTypeObject = Function.GetDocumentTypeById (defaultDocumentTypeId);

				if (_currentDocumentTypeObject != null) {
					// For these client country codes with an "FR" invoice type, the list is
					// rebuilt excluding only checking-account and inactive types, so the receipt
					// and CA/NA mechanism filters above no longer apply.
					if (SolroMex.ClientCountryCode == 351 || SolroMex.ClientCountryCode == 244) {
						if (_currentDocumentTypeObject.InvoiceType.Equals ("FR")) {
							_paymentTypeList = GlobalVars.GlobalListPaymentType.Where (x => !x.SendToCheckingAccount && !x.Inactive).OrderBy (x => x.SortOrder).ToList ();
						}
					}
				}
			} catch (Exception) {
			}
			// Must run after _paymentTypeList and _selectedCurrency are set, because the payment
			// buttons and labels are built from them.
			this.BuilPaymentWT ();
			ShowAll ();
		}

		void BuilPaymentWT ()
		{
			try {
				// All sizes pass through ViewUtils scaling so the layout follows the screen
				// resolution; a few heights below are fixed pixels.
				this.WidthRequest = ViewUtils.scale (650);
				this.HeightRequest = ViewUtils.scaleHeight (670);

				_backgroudFixed = new Fixed ();

				SkinUtilsUI.Background.SetFixedBackgroundColor (_backgroudFixed, ViewUtils.scale (650), ViewUtils.scaleHeight (670));

				VBox boxMain = new VBox ();
				boxMain.BorderWidth = (uint)ViewUtils.scale (15);
				boxMain.WidthRequest = ViewUtils.scale (650);
				boxMain.HeightRequest = ViewUtils.scaleHeight (670);

				HBox centerHBox = new HBox ();

				// LEFT
				_vboxLeftMain = new VBox ();
				_vboxLeftMain.WidthRequest = ViewUtils.scale (275);
				_vboxLeftMain.HeightRequest = ViewUtils.scaleHeight (380);

				//RIGHT
				_vboxRightMain = new VBox ();
				_vboxRightMain.WidthRequest = ViewUtils.scale (275);
				_vboxRightMain.HeightRequest = ViewUtils.scaleHeight (380);

				//CENTER
				_vboxMiddle = new VBox ();
				_vboxMiddle.WidthRequest = ViewUtils.scale (60);
				_vboxMiddle.HeightRequest = ViewUtils.scaleHeight (380);

				// Create exchange panel (hidden until payment is done)
				_vboxExchange = new VBox ();

				// Observations, Nº of persons & Select currency
				HBox hboxHeader = new HBox ();

				_labelTotal = new Label ();

				string noteButtonFileName = string.Empty;

				// The icon is used only if the file exists and the document is not a receipt; on
				// receipts the button keeps no caption and no handler.
				if (File.Exists (Constant.PathImageControls + "edit_notes.png") && !_isReceipt)
					noteButtonFileName = Constant.PathImageControls + "edit_notes.png";

				var noteButton = new XDButton (noteButtonFileName, ViewUtils.scale (610) / 2, ViewUtils.scaleHeight (50), Position.Top, false);
				if (!_isReceipt) {
					noteButton.LabelText.Text = Language.Translate (827).ToUpper ();
					// The caption is replaced by the observation only when the dialog returns
					// Accept and the static Observation text is not empty.
					noteButton.ButtonReleaseEvent += delegate {
						DocumentsHeadersObsDG diag = new DocumentsHeadersObsDG (this, _boardNumber, "");
						var response = diag.Run ();

						if (response == (int)ResponseType.Accept && !string.IsNullOrEmpty (DocumentsHeadersObsDG.Observation)) {
							noteButton.LabelText.Text = DocumentsHeadersObsDG.Observation;
							SkinUtilsUI.Font.SetLabelFont (noteButton.LabelText, false, SkinUtilsUI.Font.FontSize.Paragraph1);
						}
					};
				}

				SkinUtilsUI.Font.SetLabelFont (noteButton.LabelText, true, SkinUtilsUI.Font.FontSize.H1);

				noteButton.LabelText.Xalign = 0.5f;
				totalButton = new XDButton ("", ViewUtils.scale (610) / 2, ViewUtils.scaleHeight (50), Position.Top, false);

				SkinUtilsUI.Font.SetLabelFont (totalButton.LabelText, true, SkinUtilsUI.Font.FontSize.H1);

				totalButton.LabelText.Xalign = 0.5f;

				// When a second default currency is configured and differs from the selected one,
				// the total is also shown converted into it.
				if (GlobalVars.GlobalCurrencyList.Count > 0) {
					var currency = GlobalVars.GlobalCurrencyList.FirstOrDefault (x => x.Id == GlobalVars.GlobalXConfigBE.SecoundDefaultCurrency);
					if (currency != null && currency.Id != _selectedCurrency.Id) {
						totalButton.LabelValue.Text = ConvertCurrencyToString (_selectedCurrency, _total, currency);
						totalButton.LabelValue.Xalign = 0.5f;
					}
				}

				btnNumberPeoples = new XDctrButtonWT (ButtonType.LabelButton);
				btnNumberPeoples.Text = Language.Translate (4349);
				btnNumberPeoples.Clicked += OnBtnNumberPeoplesClicked;

				btnTotalPerson = new XDctrButtonWT ();
				// Fixed, unscaled height.
				btnTotalPerson.HeightRequest = 40;
				var vboxTotal = new VBox ();
				vboxTotal.PackStart (totalButton, false, false, 2u);
				vboxTotal.PackStart (btnTotalPerson, false, false, 3u);

				var vboxObservation = new VBox ();
				vboxObservation.PackStart (noteButton, false, false, 2u);
				vboxObservation.PackStart (btnNumberPeoples, false, false, 3u);

				hboxHeader.PackStart (vboxObservation, true, true, 5u);
				hboxHeader.PackStart (vboxTotal, true, true, 5u);

				HBox hboxExchanges = new HBox (false, 5);

				var hboxExchange1 = new HBox ();
				// Caption switches between the change text and the missing-amount text in
				// RaiseProperties.
				_changeMissingLabel = new Label ();
				SkinUtilsUI.Font.SetLabelFont (_changeMissingLabel, true, SkinUtilsUI.Font.FontSize.H2);

				hboxExchange1.PackStart (_changeMissingLabel, false, false, 0);

				_exchangeLabel = new Label ();
				SkinUtilsUI.Font.SetLabelFont (_exchangeLabel, true, SkinUtilsUI.Font.FontSize.H2);

				hboxExchange1.PackEnd (_exchangeLabel, false, false, 0);

				var hboxExchange2 = new HBox ();
				_secondExchangeLabel = new Label ();
				_secondExchangeLabel.Xalign = 1;

				SkinUtilsUI.Font.SetLabelFont (_secondExchangeLabel, true, SkinUtilsUI.Font.FontSize.H3);

				hboxExchange2.PackEnd (_secondExchangeLabel, true, true, 0);

				var VboxExchange = new VBox ();

				VboxExchange.PackStart (hboxExchange1, false, false, 0);
				VboxExchange.PackStart (hboxExchange2, false, false, 0);

				var tipBox = new HBox ();
				_tipDescriptionLabel = new Label ();
				SkinUtilsUI.Font.SetLabelFont (_tipDescriptionLabel, true, SkinUtilsUI.Font.FontSize.H3);

				tipBox.PackStart (_tipDescriptionLabel, false, false, 0);

				_tipLabel = new Label ();
				SkinUtilsUI.Font.SetLabelFont (_tipLabel, true, SkinUtilsUI.Font.FontSize.H3);

				tipBox.PackEnd (_tipLabel, false, false, 0);

				//Seleção de Caixa para onde os dados devem ser enviados
				var cashierHbox = new HBox (false, ViewUtils.scale (5));
				var cashierLabel = new Label (Language.Translate (41148));
				SkinUtilsUI.Font.SetLabelFont (cashierLabel, true, SkinUtilsUI.Font.FontSize.H3);
				cashierHbox.PackStart (cashierLabel, false, false, 0);
				// Active = 0 selects the placeholder when online or the offline account name;
				// ManageComboBoxConfiguration may then move and lock the selection.
				_destinationCashierComboBox = new ComboBoxXD (ConstructDestinationCashierComboboxContent ()) {
					Active = 0,
					HasEntry = false
				};
				cashierHbox.PackEnd (_destinationCashierComboBox, true, true, 0);
				ManageComboBoxConfiguration ();

				var vBoxLeft = new VBox ();
				vBoxLeft.WidthRequest = ViewUtils.scale (270);
				vBoxLeft.PackStart (VboxExchange, false, false, 0);
				vBoxLeft.PackStart (tipBox, false, false, 10);
				vBoxLeft.PackEnd (cashierHbox, false, false, 0);
				hboxExchanges.PackStart (vBoxLeft, false, false, (uint)ViewUtils.scale (5));

				Fixed fixedSpaceBetweenDeliveryAndExchanges = new Fixed ();
				fixedSpaceBetweenDeliveryAndExchanges.WidthRequest = ViewUtils.scale (50);
				hboxExchanges.PackStart (fixedSpaceBetweenDeliveryAndExchanges, false, false, 5);

				_deliveredLabel = new Label ();
				_deliveredLabel.WidthRequest = ViewUtils.scale (200);

				SkinUtilsUI.Font.SetLabelFont (_deliveredLabel, true, SkinUtilsUI.Font.FontSize.H2);

				// Shows 0 at this point, because LoadPaymentWidgetList has not yet added the fixed
				// amounts; RaiseProperties later overwrites it.
				_deliveredLabel.Text = Language.Translate (4350).ToUpper () + " " + string.Format ("{0:" + SelectedCurrency.MaskCurrency (false, false) + "}", _delivered);

				var vBoxRight = new VBox ();
				vBoxRight.PackStart (_deliveredLabel, false, false, 0);
				hboxExchanges.PackStart (vBoxRight, true, true, 0);

				// Order matters: the keypad fills the left panel, LoadPaymentWidgetList creates
				// the buttons and sums the fixed amounts, and only then can BuildPaymentType index
				// widgetPaymentList.
				BuildKeyboard ();

				LoadPaymentWidgetList ();

				BuildPaymentType ();

				//Build buttons options 
				BuildMiddleButtons ();

				// Attached once here; later BuildPaymentType calls refill this same table in
				// place.
				_vboxRightMain.PackStart (_tablePayment, true, true, 0);

				boxMain.PackStart (hboxHeader, false, false, 0);

				// The payment-button column is packed first, so it sits at the start of the row,
				// the function buttons in the middle and the keypad at the end.
				centerHBox.PackStart (_vboxRightMain, false, false, 5);
				centerHBox.PackStart (_vboxMiddle, false, false, 0);
				centerHBox.PackStart (_vboxLeftMain, false, false, 5);

				boxMain.PackStart (centerHBox, true, true, 5);

				boxMain.PackStart (hboxExchanges, true, true, 5);

				_backgroudFixed.Put (boxMain, 0, 0);

				VBox.Add (_backgroudFixed);

				ShowAll ();

				UpdateExchangeAndTipAmounts ();
				RaiseProperties ();

				// Lets a physical keyboard enter amounts through HandleKeyReleaseEvent.
				KeyReleaseEvent += HandleKeyReleaseEvent;
			} catch (Exception ex) {
				// An exception anywhere above is logged and the dialog keeps whatever widgets were
				// already built.
				Log.Write (ex);
			}
		}

		/// <summary>
		/// Item order equals list order, so GetSelectedBusinessAccount can use the combo index
		/// directly; offline there is exactly one item.
		/// </summary>
		string[] ConstructDestinationCashierComboboxContent ()
		{
			if (GlobalVars.IsOffline)
				return new[] { _offlineDefaultAccount.Name };

			return (from businessAccount in _onlineCashierAccounts select businessAccount.Name).ToArray ();
		}

		void ManageComboBoxConfiguration ()
		{
			// Resolves the configured default cashier account for the current user and terminal.
			var businessAccountConfig = new DefaultBusinessAccountConfig (GlobalVars.IsOffline) {
				User = SystemSettings.CurrentUser,
				Terminal = _terminalProvider.Get (IniFile.Terminal)
			};
			var defaultBusinessAccountGetter = new DefaultBusinessAccountGetter (new BusinessAccountProvider ());
			var defaultCashierAccount = defaultBusinessAccountGetter.GetDefaultBusinessAccount (businessAccountConfig);

			// An offline default account disables the combo at its current entry, which is index 0
			// from construction.
			if (defaultCashierAccount != null && defaultCashierAccount.Offline) {
				_destinationCashierComboBox.Sensitive = false;
				return;
			}

			// An online default is selected and locked. If it is not in the list, FindIndex gives
			// -1, nothing is selected, and ValidatePaymentConditions refuses payment. Without a
			// default, the user picks freely.
			if (defaultCashierAccount != null) {
				_destinationCashierComboBox.Active = _onlineCashierAccounts.FindIndex (x => x.Id == defaultCashierAccount.Id);
				_destinationCashierComboBox.Sensitive = false;
			}
		}

		/// <summary>
		/// Creates one button per payment type, sums preset amounts into _delivered, and sets the
		/// initial change and suggested tip.
		/// </summary>
		void LoadPaymentWidgetList ()
		{
			try {
				widgetPaymentList = new List<XDButton> ();
				string imagePath = string.Empty;

				// Each type uses its own image when present and otherwise the 0.png path. The
				// fallback path is assigned inside the condition, so the button receives it even
				// when that file is absent.
				foreach (var item in _paymentTypeList) {
					if (File.Exists (Constant.PathImagePaymentTypes + item.Id.ToString () + ".png"))
						imagePath = Constant.PathImagePaymentTypes + item.Id.ToString () + ".png";
					else if (File.Exists (imagePath = Constant.PathImagePaymentTypes + "0.png"))
						imagePath = Constant.PathImagePaymentTypes + "0.png";

					// Integer arithmetic: if scaleHeight(388) is 388, the height is 388/7 = 55
					// plus 388%7 = 3, giving 58.
					var payButton = new XDButton (imagePath, ViewUtils.scale (270), ViewUtils.scaleHeight (388) / 7 + ViewUtils.scaleHeight (388) % 7, Position.Top, false);
					payButton.LabelText.Text = item.Description;
					payButton.Name = item.Id.ToString ();
					payButton.PaymentType = item;
					payButton.LabelConvertion.Text = item.Currency ().Symbol;

					// All fixed rows of this type are summed, e.g. rows of 5 and 3 give Value 8;
					// the last matching row's voucher detail wins.
					if (_listFixedInvoiceDetails != null && _listFixedInvoiceDetails.Count > 0) {
						for (int i = 0; i < _listFixedInvoiceDetails.Count; i++) {
							if (item.Id == _listFixedInvoiceDetails [i].PaymentTypeId) {
								payButton.Value += _listFixedInvoiceDetails [i].Total;
								payButton.VoucherPaymentDetail = _listFixedInvoiceDetails [i].VoucherPaymentDetail;
							}
						}
					}

					SetButtonProperties (payButton, item);
				}

				// For example, a total of 20 with 25 preset gives change 5.
				if (_total < _delivered)
					_exchange = _delivered - _total;
				else
					_exchange = 0;

				// Math.Round without a midpoint mode rounds to even, unlike the total: 10% of
				// 47.25 is 4.725, which becomes 4.72.
				var suggestedTipPercent = GlobalVars.GlobalXConfigBE.OtherConfigurations.SuggestedTipPercent;
				if (GlobalVars.CanUseSuggestedTip && suggestedTipPercent > 0) {
					var suggestedTipValue = Math.Round (_total * suggestedTipPercent / 100, GlobalVars.GlobalActualCurrency.DecimalPlaces);
					_defaultTipValue = suggestedTipValue;
				}

				UpdateExchangeAndTipAmounts ();
				RaiseProperties ();

			} catch (Exception ex) {
				Log.Write (ex);
			}
		}

		/// <summary>
		/// Shows the button's value, adds it to _delivered, decides whether the button reacts to
		/// presses, and appends it to widgetPaymentList.
		/// </summary>
		void SetButtonProperties (XDButton payButton, PaymentTypeBE paymentType)
		{
			// A zero value leaves the label blank; the blank label is what ForceSelectPaymentType
			// checks and what payment presses parse as 0.
			if (payButton.Value == 0)
				payButton.LabelValue.Text = "";
			else
				payButton.LabelValue.Text = string.Format ("{0:" + payButton.PaymentType.Currency ().MaskCurrency (false, false) + "}", Math.Round (payButton.Value, payButton.PaymentType.Currency ().DecimalPlaces, MidpointRounding.AwayFromZero));

			// Each button's value is added in base currency, so _delivered is comparable with
			// _total whatever the type's currency.
			_delivered += payButton.PaymentType.Currency ().ToBaseCurrency (payButton.Value, GlobalVars.GlobalActualCurrency.EuroConvertionRate);

			// Disabled buttons get no release handler but still occupy paging slots and still
			// count toward _delivered. The second rule keeps checking-account and ordinary
			// payments from mixing with the preset ones.
			if (paymentType.SendToCheckingAccount && _hideSendToCheckingAccount) {
				payButton.Sensitive = false;
			} else if (_listFixedInvoiceDetails?.Any (i => i.PaymentType ().SendToCheckingAccount != paymentType.SendToCheckingAccount) == true) {
				payButton.Sensitive = false;
			} else {
				payButton.ButtonReleaseEvent += OnPaymentButtonRelease;
			}

			widgetPaymentList.Add (payButton);
		}

		/// <summary>
		/// Shows the page of payment buttons that starts at indexControl, with arrows and a
		/// currency selector underneath; the arrows call this method again to page.
		/// </summary>
		void BuildPaymentType ()
		{
			try {
				uint columnLeftAttach = 0, columnRightAttach = 1, rowTopAttach = 0, rowBottomAttach = 1;

				// Only exact XDButton children are removed; the navigation row is an HBox, so it
				// stays and a new one is attached at row 5 on each call.
				if (_tablePayment != null) {
					foreach (Widget item in _tablePayment.Children) {
						if (item.GetType () == typeof(XDButton)) {
							_tablePayment.Remove (item);
						}
					}
				}

				// A 1x1 homogeneous table that Attach grows as rows are added.
				if (_tablePayment == null)
					_tablePayment = new Table (1, 1, true);

				// Shows five buttons when five remain, otherwise Count % 5. With 12 buttons and
				// indexControl 10, the bound is 10 + 2 = 12, so buttons 10 and 11 are shown.
				for (int i = indexControl; i < (indexControl + 5 <= widgetPaymentList.Count ? indexControl + 5 : indexControl + widgetPaymentList.Count % 5); i++) {
					// Add buttons
					_tablePayment.Attach (widgetPaymentList [i], columnLeftAttach, columnRightAttach, rowTopAttach, rowBottomAttach, AttachOptions.Expand, AttachOptions.Expand, 0, 1);

					rowTopAttach++;
					rowBottomAttach++;
				}

				var imageLeft = new Gtk.Image ();
				if (File.Exists (Constant.PathImageExchangeTable + "arrow_left.png"))
					imageLeft.Pixbuf = new Pixbuf (Constant.PathImageExchangeTable + "arrow_left.png", ViewUtils.scale (60), ViewUtils.scaleHeight (60));

				var imageRight = new Gtk.Image ();
				if (File.Exists (Constant.PathImageExchangeTable + "arrow_right.png"))
					imageRight.Pixbuf = new Pixbuf (Constant.PathImageExchangeTable + "arrow_right.png", ViewUtils.scale (60), ViewUtils.scaleHeight (60));

				var buttonArrowLeft = new EventBox ();
				buttonArrowLeft.VisibleWindow = false;
				buttonArrowLeft.Add (imageLeft);

				buttonArrowLeft.ButtonReleaseEvent += delegate(object sender, ButtonReleaseEventArgs e) {
					// Steps back five and clamps at 0.
					indexControl = indexControl - 5 > 0 ? indexControl - 5 : 0;
					BuildPaymentType ();
				};

				var buttonArrowRight = new EventBox ();
				buttonArrowRight.VisibleWindow = false;
				buttonArrowRight.Add (imageRight);

				buttonArrowRight.ButtonReleaseEvent += delegate(object sender, ButtonReleaseEventArgs e) {
					// Advances only when another page exists. With 12 buttons the index goes 0, 5,
					// 10 and then stays at 10.
					indexControl = indexControl + 5 >= widgetPaymentList.Count ? indexControl : indexControl + 5;
					BuildPaymentType ();
				};

				// If the global list is null, the combo gets a single null entry.
				var currenciesNames = new string[1];

				if (GlobalVars.GlobalCurrencyList != null)
					currenciesNames = (from DocumentCurrencyBE x in GlobalVars.GlobalCurrencyList select x.Description).ToArray ();

				cbCurrency = new ComboBoxXD (currenciesNames) { HasEntry = false };

				// Digs into the combo's child widgets to set the font; a different structure
				// throws and is ignored.
				try {
					((Label)(((HBox)((EventBox)cbCurrency.Children [0]).Child).Children [0])).ModifyFont (Pango.FontDescription.FromString ("sans " + ViewUtils.scale (12).ToString ()));
				} catch {
				}

				cbCurrency.HeightRequest = 50;
				cbCurrency.WidthRequest = ViewUtils.scale (100);
				// A negative Active means nothing is selected, so the currency stays as it was.
				cbCurrency.Changed += delegate {
					if (cbCurrency.Active >= 0) {
						_selectedCurrency = GlobalVars.GlobalCurrencyList [cbCurrency.Active];
						UpdateExchangeAndTipAmounts ();
						RaiseProperties ();
					}
				};

				// Preselects the actual currency, or the first currency if the actual one is not
				// in the list.
				if (GlobalVars.GlobalActualCurrency != null && GlobalVars.GlobalCurrencyList != null) {
					var cur = GlobalVars.GlobalCurrencyList.FirstOrDefault (x => x.Id == GlobalVars.GlobalActualCurrency.Id);

					if (cur != null) {
						cbCurrency.Active = GlobalVars.GlobalCurrencyList.IndexOf (cur);
					} else {
						cbCurrency.Active = 0;
					}
				}

				var hboxTable = new HBox (true, 1);

				hboxTable.PackStart (buttonArrowLeft, false, false, 1);

				hboxTable.PackStart (cbCurrency, false, false, 1);

				// The currency selector is visible only when there is more than one currency.
				cbCurrency.ChildVisible = GlobalVars.GlobalCurrencyList != null && GlobalVars.GlobalCurrencyList.Count > 1;

				hboxTable.PackStart (buttonArrowRight, false, false, 1);

				// Row 5 sits below the five button rows filled above.
				_tablePayment.Attach (hboxTable, columnLeftAttach, columnRightAttach, 5, 6, AttachOptions.Expand, AttachOptions.Expand, 0, 1);

				_vboxRightMain.ShowAll ();
			} catch (Exception ex) {
				Log.Write (ex);
			}
		}

		/// <summary>
		/// Commits the pending amount to the pressed payment button, after type-specific dialogs,
		/// and updates _delivered. A press that is ignored still clears the pending amount at the
		/// end.
		/// </summary>
		protected void OnPaymentButtonRelease (object sender, ButtonReleaseEventArgs args)
		{
			try {
				if (!_ispayed) {

					// tmpPrice is the button's current value, parsed from its label, in base
					// currency.
					decimal tmpPrice = new decimal ();
					StringUtils.TryGetDecimal (((XDButton)sender).LabelValue.Text, out tmpPrice);
					tmpPrice = ((XDButton)sender).PaymentType.Currency ().ToBaseCurrency (tmpPrice, GlobalVars.GlobalActualCurrency.EuroConvertionRate);

					// Proceeds only while still short, or when this button alone already covers
					// the total. For example, with a total of 30 already delivered elsewhere and
					// this button blank, the press does nothing but clear the pending amount.
					if (_delivered < _total || tmpPrice >= _total) {
						int intTmpPaymentId;

						// Button names hold the payment type id.
						if (Int32.TryParse (((XDButton)sender).Name, out intTmpPaymentId)) {
							var paymentType = _paymentTypeList.SingleOrDefault (p => p.Id == intTmpPaymentId);

							// An empty mechanism is treated as NU.
							string paymentMechanism = String.IsNullOrEmpty (paymentType.PaymentMechanism) ? "" + PaymentMechanism.NU.ToString () : paymentType.PaymentMechanism;

							if (paymentType != null && _isCurrencyImagePanel && !paymentMechanism.Contains (PaymentMechanism.NU.ToString ())) {
								// Só se aceitam valores numa das duas formas: (1) Por ecrã dos valores pre-definidos
								// ou por ecrã de moeda (px: 10€, 20€, ...)
								return;
							}

							// The voucher dialog is offered the remaining amount, _total -
							// _delivered. It opens only when the button has no voucher yet, so a
							// second press reuses the stored voucher. The voucher's TotalToSpend
							// then replaces whatever amount was typed.
							if (paymentType != null && paymentType.PaymentMechanism == PaymentMechanism.VO.ToString () && !_currentDocumentTypeObject.InvoiceType.Equals ("NC") && ((XDButton)sender).VoucherPaymentDetail == null) {
								// Vouchers operations can't take place in Credit Notes..
								// Call the Voucher dialog if necessary..
								VoucherUI voucherUI = new VoucherUI (this, CurrentEntity, _total - _delivered);
								ResponseType response = (ResponseType)voucherUI.Run ();
								if (response == ResponseType.Accept) {
									Voucher vou = voucherUI.Voucher;
									VoucherPaymentDetail vpd = new VoucherPaymentDetail ();
									vpd.Amount = vou.TotalToSpend;
									vpd.Guid = Guid.NewGuid ();
									vpd.VoucherGuid = vou.Guid;
									// Post properties, but not save in the database
									vpd.Voucher = vou;

									((XDButton)sender).VoucherPaymentDetail = vpd;
									_currentDelivered = vpd.Amount;
								} else {
									((XDButton)sender).VoucherPaymentDetail = null;
									return;
								}
							}

							// Checking-account types need a customer whose KeyId is not "0". The
							// chooser is offered, and the press is abandoned if none is picked;
							// picking one reloads _total from the document controller.
							if (paymentType != null && paymentType.SendToCheckingAccount) {
								PaymentModeDG diag;

								if (GlobalVars.GlobalCustomer.KeyId.Equals ("0")) {
									var customerChooser = new CustomerChooserUI ("", this, true, DialogFlags.Modal);
									customerChooser.Run ();
									if (GlobalVars.GlobalCustomer.KeyId.Equals ("0")) {
										return;
									}
									var instance = DocumentControllerBO.GetInstance ();
									_total = instance.Total;
								}

								diag = new PaymentModeDG (this);

								// Only -3, GTK's Accept response value, continues; then every
								// other payment button is disabled so the checking-account payment
								// stands alone.
								if (diag.Run () != -3)
									return;

								_paymentModeId = diag.PaymentModeId;

								foreach (var item in widgetPaymentList) {
									if (item.GetType () == typeof(XDButton) && ((Widget)item).Name != ((Widget)sender).Name) {
										((Widget)item).Sensitive = false;
									}
								}

							} else {
								// An ordinary type disables every other checking-account button,
								// the mirror of the rule above.
								PaymentTypeBE auxPaymentType;
								//verify if any button to checks is diferent to sendersender
								foreach (var item in widgetPaymentList) {
									if (item.GetType () == typeof(XDButton) && Int32.TryParse (((Widget)item).Name, out intTmpPaymentId)) {
										auxPaymentType = _paymentTypeList.SingleOrDefault (p => p.Id == intTmpPaymentId);
										if (auxPaymentType != null && auxPaymentType.SendToCheckingAccount && ((Widget)item).Name != ((Widget)sender).Name) {
											((Widget)item).Sensitive = false;
										}
									}
								}
							}
						}

						// Parsed again because the dialogs above may have run; this is the
						// button's existing value in base currency.
						decimal tmpPrice1 = new decimal ();
						StringUtils.TryGetDecimal (((XDButton)sender).LabelValue.Text, out tmpPrice1);

						decimal finalResult = new decimal ();

						tmpPrice1 = ((XDButton)sender).PaymentType.Currency ().ToBaseCurrency (tmpPrice1, GlobalVars.GlobalActualCurrency.EuroConvertionRate);
						_convertedDelivery = ((XDButton)sender).PaymentType.Currency ().ToBaseCurrency (_currentDelivered, GlobalVars.GlobalActualCurrency.EuroConvertionRate);

						decimal minTipPayment = new decimal ();

						//Minimo que tem que ser entregue com a ressalte do colaborador
						if (_listFixedInvoiceDetails != null && _listFixedInvoiceDetails.Count > 0) {
							for (int i = 0; i < _listFixedInvoiceDetails.Count; i++) {
								if (Convert.ToInt32 (((Widget)sender).Name) == _listFixedInvoiceDetails [i].PaymentTypeId) {
									minTipPayment += _listFixedInvoiceDetails [i].PaymentType ().Currency ().ToBaseCurrency (_listFixedInvoiceDetails [i].Total, GlobalVars.GlobalActualCurrency.EuroConvertionRate);
								}
							}
						}

						// With nothing pending, only an empty button accepts: it is filled with
						// what remains. With a total of 50 and 20 delivered, the button receives
						// 30 in its own currency. A button that already holds a value aborts the
						// press.
						if (_currentDelivered == 0) {
							if (tmpPrice1 <= 0) {

								/* 
                                    O valor ja foi entregue em algum outro tipo de pagamento
                                    então subtrair ao valor total a quantidade ja entregue
                                    para no final se obter o montante para entrega em numerário 
                                    sem se tornar valor de troco.
                               */
								_delivered -= tmpPrice1;

								_currentDelivered = ((XDButton)sender).PaymentType.Currency ().FromBaseCurrency (_total - _delivered, GlobalVars.GlobalActualCurrency.EuroConvertionRate);
								_convertedDelivery = ((XDButton)sender).PaymentType.Currency ().ToBaseCurrency (_currentDelivered, GlobalVars.GlobalActualCurrency.EuroConvertionRate);

								// finalResult is only compared with the fixed minimum below; the
								// amounts actually committed are _convertedDelivery and
								// _currentDelivered.
								finalResult = _delivered + _convertedDelivery > _total ? _total - _delivered : _convertedDelivery;

							} else { // não deixar fazer
								return;
							}
						} else if (GlobalVars.GlobalPaymentConfigBE.AccumulateValue) {

							// Accumulate mode removes the old value and adds it back onto the
							// pending amount: a button at 10 with 5 typed ends at 15.
							_delivered -= tmpPrice1;

							_currentDelivered += ((XDButton)sender).PaymentType.Currency ().FromBaseCurrency (tmpPrice1, GlobalVars.GlobalActualCurrency.EuroConvertionRate);
							_convertedDelivery += tmpPrice1;

							finalResult = _delivered + _convertedDelivery > _total ? _total - _delivered : _convertedDelivery;

						} else {
							// Replace mode: a button at 10 with 5 typed ends at 5, and _delivered
							// drops by 10 and rises by 5.
							_delivered -= tmpPrice1;
							finalResult = _delivered + _convertedDelivery > _total ? _total - _delivered : _convertedDelivery;

						}

						// Se total for <= 0 e por exemplo, assumindo que ja foi entregue algum valor anteriormente,
						// podemos entregar mais algum valor, se o valor a ser entregue for menor que o já entregue
						// nao aceita. E deixa entregar o valor se for igual ao ja entregue ou superior.
						if (finalResult < minTipPayment) {
							finalResult = minTipPayment;
							_currentDelivered = finalResult;
							_convertedDelivery = finalResult;
						}

						// Commits the pending amount; its base-currency form keeps _delivered
						// consistent.
						_delivered += _convertedDelivery;

						((XDButton)sender).Value = _currentDelivered;
						((XDButton)sender).LabelValue.Text = string.Format ("{0:" + SelectedCurrency.MaskCurrency (false, false) + "}", _currentDelivered);
					}

					// Runs whether or not the press was accepted, so a typed amount is consumed by
					// any press.
					_currentDelivered = 0;
					_convertedDelivery = 0;
					_tmpDelivered = string.Empty;
					UpdateExchangeAndTipAmounts ();
					RaiseProperties ();
				}
			} catch (Exception ex) {
				Log.Write (ex);
			}
		}

		/// <summary>
		/// Calls originalCurrency.ToBaseCurrency with the target currency's rate, rounds to the
		/// target's decimal places with midpoints away from zero, and formats with the target's
		/// mask; callers pass the actual currency as original and the display currency as target.
		/// </summary>
		string ConvertCurrencyToString (DocumentCurrencyBE originalCurrency, decimal value, DocumentCurrencyBE actualCurrency)
		{
			return string.Format ("{0:" + actualCurrency.MaskCurrency (false, false) + "}",
				Math.Round (originalCurrency.ToBaseCurrency (value, actualCurrency.EuroConvertionRate), actualCurrency.DecimalPlaces, MidpointRounding.AwayFromZero));
		}

		/// <summary>
		/// Divides by the original rate and multiplies by the target rate, then rounds: 10 with
		/// rates 1 and 1.1 gives 11.00 at two decimals.
		/// </summary>
		decimal ConvertCurrencyValue (DocumentCurrencyBE originalCurrency, decimal value, DocumentCurrencyBE actualCurrency)
		{
			decimal finalValue = new decimal ();

			if (actualCurrency.SymbolPosition == 0) {
				finalValue = Math.Round (value / originalCurrency.EuroConvertionRate * actualCurrency.EuroConvertionRate, actualCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);
			} else {
				finalValue = Math.Round (value / originalCurrency.EuroConvertionRate * actualCurrency.EuroConvertionRate, actualCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);
			}
			return finalValue;
		}

		//Botões de funções
		void BuildMiddleButtons ()
		{
			// Five stacked buttons follow: exit, keypad/coin toggle, clear, tip and pay.
			XDctrButtonWT btExit = new XDctrButtonWT ();
			if (File.Exists (Constant.PathImageControls + "exit.png"))
				btExit.Image = new Pixbuf (Constant.PathImageControls + "exit.png", ViewUtils.scale (35), ViewUtils.scaleHeight (35), false);
			btExit.Text = "";
			btExit.SetSizeRequest (ViewUtils.scale (50), ViewUtils.scaleHeight (50));
			// Closes without Respond or PaymentSelected, so no payment result is produced.
			btExit.ButtonReleaseEvent += delegate (object sender, ButtonReleaseEventArgs e) {
				OnDeleteEvent (null, null);
			};

			XDctrButtonWT btSelectCoins = new XDctrButtonWT ();
			if (File.Exists (Constant.PathImageControls + "money.png"))
				btSelectCoins.Image = new Pixbuf (Constant.PathImageControls + "money.png", ViewUtils.scale (35), ViewUtils.scaleHeight (35), false);
			btSelectCoins.Text = "";
			btSelectCoins.SetSizeRequest (ViewUtils.scale (50), ViewUtils.scaleHeight (50));
			// Swaps the left panel between the keypad and the coin images; the flag flips even if
			// the coin folder is missing and the panel stays unchanged.
			btSelectCoins.ButtonReleaseEvent += delegate (object sender, ButtonReleaseEventArgs e) {

				if (_isCurrencyImagePanel) {
					BuildKeyboard ();
					_isCurrencyImagePanel = false;
				} else {
					BuildCurrencyButtons ();
					_isCurrencyImagePanel = true;
				}
			};

			XDctrButtonWT btClear = new XDctrButtonWT (ButtonType.Delete);
			if (File.Exists (Constant.PathImageControls + "delete.png"))
				btClear.Image = new Pixbuf (Constant.PathImageControls + "delete.png", ViewUtils.scale (35), ViewUtils.scaleHeight (35), false);
			btClear.Text = "";
			btClear.SetSizeRequest (ViewUtils.scale (50), ViewUtils.scaleHeight (50));
			// Resets every amount and reloads only the fixed preset amounts. It marks every
			// payment button sensitive, including those locked earlier, and recomputes the
			// suggested tip.
			btClear.ButtonReleaseEvent += delegate (object sender, ButtonReleaseEventArgs e) {
				if (!_ispayed) {
					_currentDelivered = 0;
					_convertedDelivery = 0;
					_delivered = 0;
					_exchange = 0;
					_tmpDelivered = string.Empty;

					var suggestedTipPercent = GlobalVars.GlobalXConfigBE.OtherConfigurations.SuggestedTipPercent;
					if (GlobalVars.CanUseSuggestedTip && suggestedTipPercent > 0) {
						var suggestedTipValue = Math.Round (_total * suggestedTipPercent / 100, GlobalVars.GlobalActualCurrency.DecimalPlaces);
						_defaultTipValue = suggestedTipValue;
					}

					foreach (var item in widgetPaymentList) {
						int paymentTypeId;
						if (item.GetType () == typeof(XDButton) && Int32.TryParse (((Widget)item).Name, out paymentTypeId)) {
							item.LabelValue.Text = "";
							((Widget)item).Sensitive = true;
							item.Value = 0;
							item.VoucherPaymentDetail = null;

							if (_listFixedInvoiceDetails != null && _listFixedInvoiceDetails.Count > 0) {
								for (int i = 0; i < _listFixedInvoiceDetails.Count; i++) {
									if (_listFixedInvoiceDetails [i].PaymentTypeId == paymentTypeId) {
										item.Value += _listFixedInvoiceDetails [i].Total;
										_delivered += _listFixedInvoiceDetails [i].PaymentType ().Currency ().ToBaseCurrency (_listFixedInvoiceDetails [i].Total, GlobalVars.GlobalActualCurrency.EuroConvertionRate);
										item.LabelValue.Text = string.Format ("{0:" + item.PaymentType.Currency ().MaskCurrency (false, false) + "}", Math.Round (item.Value, item.PaymentType.Currency ().DecimalPlaces, MidpointRounding.AwayFromZero));
									}
								}
							}
						}
					}
					// _exchange is already 0 from the reset, so only a preset surplus needs
					// setting here.
					if (_total < _delivered)
						_exchange = _delivered - _total;
					_currentDelivered = 0;
					_convertedDelivery = 0;

					UpdateExchangeAndTipAmounts ();
					RaiseProperties ();
					_tablePayment.ShowAll ();
				}
			};

			XDctrButtonWT btTip = new XDctrButtonWT ();
			if (File.Exists (Constant.PathImageControls + "employee.png"))
				btTip.Image = new Pixbuf (Constant.PathImageControls + "employee.png", ViewUtils.scale (35), ViewUtils.scaleHeight (35), false);
			btTip.Text = "";
			btTip.SetSizeRequest (ViewUtils.scale (50), ViewUtils.scaleHeight (50));
			btTip.TooltipMarkup = "Gorjeta";
			btTip.HasTooltip = true;

			btTip.Clicked += BtTip_Clicked;

			XDctrButtonWT btPay = new XDctrButtonWT ();
			if (File.Exists (Constant.PathImageControls + "ok.png"))
				btPay.Image = new Pixbuf (Constant.PathImageControls + "ok.png", ViewUtils.scale (35), ViewUtils.scaleHeight (35), false);
			btPay.Text = "";
			btPay.SetSizeRequest (ViewUtils.scale (50), ViewUtils.scaleHeight (90));
			btPay.ButtonReleaseEvent += HandleBtPayButtonReleaseEvent;

			_vboxMiddle.PackStart (btExit, true, true, (uint)ViewUtils.scaleHeight (2));
			_vboxMiddle.PackStart (btSelectCoins, true, true, (uint)ViewUtils.scaleHeight (2));
			_vboxMiddle.PackStart (btClear, true, true, (uint)ViewUtils.scaleHeight (2));
			_vboxMiddle.PackStart (btTip, true, true, (uint)ViewUtils.scaleHeight (2));
			_vboxMiddle.PackStart (btPay, true, true, (uint)ViewUtils.scaleHeight (2));

			_vboxMiddle.ShowAll ();
		}

		/// <summary>
		/// Lets the user set a tip out of the current change; nothing happens when there is no
		/// change.
		/// </summary>
		void BtTip_Clicked (XDctrButtonWT button)
		{
			UpdateExchangeAndTipAmounts ();

			if (_exchange > 0) {
				decimal valueToShow = _exchange;
				// The dialog is prefilled with the current tip when it fits within the change,
				// otherwise with the whole change.
				if (_tipValue != 0 && _tipValue <= _exchange)
					valueToShow = _tipValue;

				var valueRequestDialog = new ValueRequestUI (Language.Translate (14300), this, valueToShow);

				if (valueRequestDialog.Run () == (int)ResponseType.Accept) {
					// Values outside 0..change reset the tip to 0. A tip different from the
					// suggested one clears _defaultTipValue, so UpdateExchangeAndTipAmounts stops
					// re-imposing it: change 5, default 2, entered 3 gives tip 3 and default 0.
					if (valueRequestDialog.Value >= 0 && valueRequestDialog.Value <= _exchange)
						_tipValue = valueRequestDialog.Value;
					else
						_tipValue = 0;

					if (_tipValue != _defaultTipValue)
						_defaultTipValue = 0;
				}
			}

			RaiseProperties ();
		}

		/// <summary>
		/// Checks the cashier and selection rules, builds the payment rows, and finalizes; when
		/// nothing was entered, the whole total is charged to the first payment type.
		/// </summary>
		void HandleBtPayButtonReleaseEvent (object sender, ButtonReleaseEventArgs args)
		{
			if (!ValidatePaymentConditions ())
				return;

			// Rebuilt from scratch on every press, so a failed attempt leaves no rows behind.
			_listInvoiceDetails = new List<InvoicePaymentDetailsBE> ();

			// _exchange includes the pending amount, so an uncommitted amount blocks payment. With
			// a total of 20, 20 committed and 5 pending, the change is 5 and 20 >= 25 fails, so
			// the info message appears.
			if ((_delivered >= _total + Math.Abs (_exchange) && Math.Abs (_exchange) >= _tipValue) || _total == 0) {
				if (_ispayed)
					return;

				AddInvoicePaymentDetailsFromWidgets ();

				if (!ValidateInvoicePaymentDetailsList ())
					return;

				// The payment table is replaced by a large label with |total - delivered|, which
				// is the change including any tip.
				_vboxRightMain.Remove (_tablePayment);

				Pango.FontDescription fontDescription = Pango.FontDescription.FromString ("sans " + ViewUtils.scale (36).ToString ());

				Label totalValue = new Label ();
				totalValue.SetSizeRequest (ViewUtils.scale (275), ViewUtils.scaleHeight (300));
				totalValue.Text = Language.Translate (4253).ToUpper () + "\n" + string.Format ("{0:" + SelectedCurrency.MaskCurrency (false, false) + "}", Math.Abs (_total - _delivered));

				totalValue.ModifyFont (fontDescription);
				SkinUtilsUI.Font.SetLabelFontColor (totalValue, "");

				_vboxExchange.Add (totalValue);
				_vboxRightMain.PackStart (_vboxExchange, true, true, 0);
				_vboxRightMain.ShowAll ();

				FinalizePayment ();
			} else if (_delivered == 0 && _exchange == 0 && widgetPaymentList.Count > 0) {
				var paymentType = widgetPaymentList [0].PaymentType;
				decimal totalToAdd = paymentType.Currency ().FromBaseCurrency (_total, GlobalVars.GlobalActualCurrency.EuroConvertionRate);
				_listInvoiceDetails.Add (new InvoicePaymentDetailsBE (0, 0, 0, paymentType.CurrencyId, paymentType.Currency ().EuroConvertionRate, paymentType.Id, totalToAdd, paymentType.PaymentMechanism, false, paymentType.SendToCheckingAccount, 0));
				FinalizePayment ();
			} else {
				MessageDG.ShowInfo (this, Constant.ApplicationName, Language.Translate (14004) + ".");
			}
		}

		bool ValidateInvoicePaymentDetailsList ()
		{
			// Checking-account rows may not be mixed with any other row.
			if (_listInvoiceDetails.Any (i => i.PaymentType ().SendToCheckingAccount)) {
				if (_listInvoiceDetails.Any (i => !i.PaymentType ().SendToCheckingAccount)) {
					ShowExclamation (Language.Translate (63), Language.Translate (47488));
					return false;
				}
			}

			// Adds tip and change before the empty-list check, which only catches the case of no
			// rows at all.
			if (_exchange > 0 && _listInvoiceDetails.Any ())
				ProcessTipAndChange ();

			if (!_listInvoiceDetails.Any ()) {
				MessageDG.ShowInfo (this, "", Language.Translate (13516));
				Log.Write ("Error: PaymentdetailList is empty");
				return false;
			}

			return ValidateChangeAndTips ();
		}

		/// <summary>
		/// Returns false after showing the reason when a forced selection or a cashier choice is
		/// missing.
		/// </summary>
		bool ValidatePaymentConditions ()
		{
			// With ForceSelectPaymentType set, at least one button label must be non-blank.
			if (FlagSettingsManager.HasFlag (AdvancedFlags.ForceSelectPaymentType)) {
				if (widgetPaymentList.All (w => string.IsNullOrEmpty (w.LabelValue.Text))) {
					return ShowExclamation (Constant.ApplicationName, Language.Translate (13516));
				}
			}

			// -1 is always rejected; index 0 is rejected online because it is the placeholder,
			// while offline it is the only account.
			if (_destinationCashierComboBox.Active == -1 || (!GlobalVars.IsOffline && _destinationCashierComboBox.Active == 0))
				return ShowExclamation (Language.Translate (63), Language.Translate (46345));

			return true;
		}

		/// <summary>
		/// Returns false so callers can write return ShowExclamation(...).
		/// </summary>
		bool ShowExclamation (string title, string message)
		{
			MessageDG.ShowExclamation (this, title, message);
			return false;
		}

		/// <summary>
		/// Each button with a positive Value becomes one row whose amount is parsed back from its
		/// label text, so the rounded and formatted figure is what gets recorded.
		/// </summary>
		void AddInvoicePaymentDetailsFromWidgets ()
		{
			foreach (var item in widgetPaymentList) {
				if (item.GetType () == typeof (XDButton) && ((XDButton) item).Value > 0) {

					PaymentTypeBE paymentType = ((XDButton) item).PaymentType;

					InvoicePaymentDetailsBE invoicePaymentDetails = new InvoicePaymentDetailsBE (0,
						0,
						0,
						paymentType.CurrencyId,
						paymentType.Currency ().EuroConvertionRate,
						paymentType.Id,
						StringUtils.StringToDecimal (((XDButton) item).LabelValue.Text),
						paymentType.PaymentMechanism,
						false,
						paymentType.SendToCheckingAccount);

					// ChildGuid links the row to its voucher detail.
					if (((XDButton) item).VoucherPaymentDetail != null) {
						invoicePaymentDetails.VoucherPaymentDetail = ((XDButton) item).VoucherPaymentDetail;
						invoicePaymentDetails.ChildGuid = invoicePaymentDetails.VoucherPaymentDetail.Guid;
					}

					_listInvoiceDetails.Add (invoicePaymentDetails);
				}
			}

			// A zero total with no rows still gets one zero row on the first payment type, so the
			// document has a payment line.
			if (_total == 0 && _listInvoiceDetails.Count == 0) {
				_listInvoiceDetails.Add (new InvoicePaymentDetailsBE (
						0,
						0,
						0,
						GlobalVars.GlobalActualCurrency.Id,
						GlobalVars.GlobalActualCurrency.EuroConvertionRate,
						_paymentTypeList[0].Id,
						_total, 
						Function.GetPaymentMechanism (_paymentTypeList [0].Id),
						false,
						_paymentTypeList [0].SendToCheckingAccount
				));
			}
		}

		/// <summary>
		/// Stores the tip on the first row and appends a negative change row.
		/// </summary>
		void ProcessTipAndChange ()
		{
			_listInvoiceDetails [0].TipValue = _tipValue;

			int paymentTypeId = _listInvoiceDetails [0].PaymentTypeId;
			string paymentMechanism = string.IsNullOrEmpty (_listInvoiceDetails [0].PaymentMechanism) ? "NU" : _listInvoiceDetails [0].PaymentMechanism;
			bool sendToCheckingAccount = false;

			// Change goes to the first NU-mechanism type in the global list when one with a
			// positive id exists; otherwise the first row's type and mechanism are used.
			var paymentTypeNu12 = GlobalVars.GlobalListPaymentType.FirstOrDefault (o => o.PaymentMechanism == PaymentMechanism.NU.ToString ());
			if (paymentTypeNu12 != null && paymentTypeNu12.Id > 0) {
				paymentTypeId = paymentTypeNu12.Id;
				paymentMechanism = PaymentMechanism.NU.ToString ();
				sendToCheckingAccount = paymentTypeNu12.SendToCheckingAccount;
			}

			decimal exchangeValue = _exchange;

			// For client country code 55 with a non-NU first row, the tip is taken out of the
			// change: change 5.00 and tip 1.00 give a row of -4.00, otherwise -5.00.
			if (SolroMex.ClientCountryCode == 55 && _listInvoiceDetails[0].PaymentMechanism != "NU") {
				exchangeValue -= _tipValue;
			}

			// The row is converted to the selected currency, rounded away from zero, and passes
			// true where the other rows pass false.
			if (exchangeValue > 0) {
				_listInvoiceDetails.Add (new InvoicePaymentDetailsBE (
					0,
					0,
					0,
					_selectedCurrency.Id,
					_selectedCurrency.EuroConvertionRate,
					paymentTypeId,
					-1 * Math.Round (_selectedCurrency.FromBaseCurrency (exchangeValue, GlobalVars.GlobalActualCurrency.EuroConvertionRate),
						_selectedCurrency.DecimalPlaces,
						MidpointRounding.AwayFromZero),
					paymentMechanism,
					true,
					sendToCheckingAccount
				));
			}
		}

		/// <summary>
		/// When a change row exists and no suggested tip is configured, at least one other row's
		/// type must have RequiresExchange; otherwise the payment is refused.
		/// </summary>
		bool ValidateChangeAndTips ()
		{
			bool CanUseSuggestedTip = GlobalVars.CanUseSuggestedTip && GlobalVars.GlobalXConfigBE.OtherConfigurations.SuggestedTipPercent > 0;

			if (_listInvoiceDetails.Exists (x => x.IsChange) && !CanUseSuggestedTip) {
				if (!_listInvoiceDetails.Where (x => !x.IsChange).Any (x => x.PaymentType ().RequiresExchange)) {
					return ShowExclamation (Language.Translate (63), Language.Translate (40094));
				}
			}

			return true;
		}

		void FinalizePayment ()
		{
			// The order matters: the flag blocks further input, the cashier is captured before
			// Respond ends any Run loop, handlers then receive the result, and only then is the
			// dialog destroyed.
			_ispayed = true;
			CashierAccount = GetSelectedBusinessAccount ();
			Respond (ResponseType.Accept);

			// _exchange passed here still includes the tip.
			PaymentSelected?.Invoke (_listInvoiceDetails, _paymentModeId, _exchange, _delivered, _selectedCurrency, CashierAccount);

			OnDeleteEvent (null, null);
		}

		BusinessAccount GetSelectedBusinessAccount ()
		{
			if (GlobalVars.IsOffline)
				return _offlineDefaultAccount;

			// ElementAtOrDefault returns null for an out-of-range index such as -1.
			return _onlineCashierAccounts.ElementAtOrDefault (_destinationCashierComboBox.Active);
		}

		/// <summary>
		/// Builds the pending amount from physical key releases, always using '.' as the decimal
		/// separator in the buffer.
		/// </summary>
		protected void HandleKeyReleaseEvent (object o, KeyReleaseEventArgs args)
		{
			try {
				if (string.IsNullOrEmpty (_tmpDelivered))
					_tmpDelivered = string.Empty;

				var decimals = _tmpDelivered.Split ('.');

				Gdk.Key key = args.Event.Key;

				// After two decimals other than "00", only BackSpace is accepted: "12.50" blocks
				// further digits, while "12.00" still accepts them.
				if (decimals.Length > 1 && decimals [1].Length == 2 && decimals [1] != "00" && key != Gdk.Key.BackSpace)
					return;

				// BackSpace clears the whole buffer, not just the last character.
				if (key == Gdk.Key.BackSpace && !string.IsNullOrEmpty (_tmpDelivered))
					_tmpDelivered = string.Empty;
				else if (((key == Gdk.Key.period || key == Gdk.Key.KP_Decimal) || key == Gdk.Key.comma) && !_tmpDelivered.Contains ("."))
					_tmpDelivered += ".";
				else if (Regex.IsMatch (key.ToString (), "[0-9]{1}") && !Regex.IsMatch (key.ToString (), @"\bF\d{0,2}\b")) {
					if (string.IsNullOrEmpty (_tmpDelivered))
						_tmpDelivered = key.ToString ().Substring (((key.ToString ()).Length) - 1).ToUpper ();
					else
						_tmpDelivered += (key.ToString ()).Substring (((key.ToString ()).Length) - 1).ToUpper ();
				} else if (key == Gdk.Key.Escape)
					this.OnDeleteEvent (null, null);

				// The label is refreshed from the parsed buffer after every key.
				StringUtils.TryGetDecimal (_tmpDelivered, out _currentDelivered);

				_deliveredLabel.Text = Language.Translate (4350).ToUpper () + " " + string.Format ("{0:" + SelectedCurrency.MaskCurrency (false, false) + "}", _currentDelivered);

			} catch (Exception ex) {
				Log.Write (ex);
			}
		}

		void BuildKeyboard ()
		{
			try {
				string pathImageKeyboard = Constant.PathImageKeyboard;

				VBox boardBox = new VBox();

				HBox hbox1 = new HBox();
				HBox hbox2 = new HBox(); 
				HBox hbox3 = new HBox();
				HBox hbox4 = new HBox();
				HBox hbox5 = new HBox();

				// Rows from top: an empty row, 7-9, 4-6, 1-3, then 0, '.' and BackSpace; every key
				// calls OnKeyboardClickEvent.
				KeyBoardButton numbutton01 = new KeyBoardButton(30);
				numbutton01.ShowLabel = true;
				numbutton01.Path1 = pathImageKeyboard + "numbutton.png";
				numbutton01.Path2 = pathImageKeyboard + "numbutton.png";
				numbutton01.Caracter = "1";
				numbutton01.ShiftCaracter = "1";
				numbutton01.SetImage (numbutton01.Path1, ViewUtils.scale (80), ViewUtils.scaleHeight (80));
				numbutton01.StateChanged += numbutton01.changeImage;
				numbutton01.SetSizeRequest (ViewUtils.scale (80), ViewUtils.scaleHeight (80));
				hbox4.PackStart (numbutton01, false, false, (uint)ViewUtils.scale (5));
				numbutton01.Clicked += OnKeyboardClickEvent;
				KeyBoardButton numbutton02 = new KeyBoardButton (30);
				numbutton02.ShowLabel = true;
				numbutton02.Path1 = pathImageKeyboard + "numbutton.png";
				numbutton02.Path2 = pathImageKeyboard + "numbutton.png";
				numbutton02.Caracter = "2";
				numbutton02.ShiftCaracter = "2";
				numbutton02.SetImage (numbutton02.Path1, ViewUtils.scale (80), ViewUtils.scaleHeight (80));
				numbutton02.StateChanged += numbutton02.changeImage;
				numbutton02.SetSizeRequest (ViewUtils.scale (80), ViewUtils.scaleHeight (80));
				hbox4.PackStart (numbutton02, false, false, (uint)ViewUtils.scale (5));
				numbutton02.Clicked += OnKeyboardClickEvent;
				KeyBoardButton numbutton03 = new KeyBoardButton (30);
				numbutton03.ShowLabel = true;
				numbutton03.Path1 = pathImageKeyboard + "numbutton.png";
				numbutton03.Path2 = pathImageKeyboard + "numbutton.png";
				numbutton03.Caracter = "3";
				numbutton03.ShiftCaracter = "3";
				numbutton03.SetImage (numbutton03.Path1, ViewUtils.scale (80), ViewUtils.scaleHeight (80));
				numbutton03.StateChanged += numbutton03.changeImage;
				numbutton03.SetSizeRequest (ViewUtils.scale (80), ViewUtils.scaleHeight (80));
				hbox4.PackStart (numbutton03, false, false, (uint)ViewUtils.scale (5));
				numbutton03.Clicked += OnKeyboardClickEvent;
				KeyBoardButton numbutton04 = new KeyBoardButton (30);
				numbutton04.ShowLabel = true;
				numbutton04.Path1 = pathImageKeyboard + "numbutton.png";
				numbutton04.Path2 = pathImageKeyboard + "numbutton.png";
				numbutton04.Caracter = "4";
				numbutton04.ShiftCaracter = "4";
				numbutton04.SetImage (numbutton04.Path1, ViewUtils.scale (80), ViewUtils.scaleHeight (80));
				numbutton04.StateChanged += numbutton04.changeImage;
				numbutton04.SetSizeRequest (ViewUtils.scale (80), ViewUtils.scaleHeight (80));
				hbox3.PackStart (numbutton04, false, false, (uint)ViewUtils.scale (5));
				numbutton04.Clicked += OnKeyboardClickEvent;
				KeyBoardButton numbutton05 = new KeyBoardButton (30);
				numbutton05.ShowLabel = true;
				numbutton05.Path1 = pathImageKeyboard + "numbutton.png";
				numbutton05.Path2 = pathImageKeyboard + "numbutton.png";
				numbutton05.Caracter = "5";
				numbutton05.ShiftCaracter = "5";
				numbutton05.SetImage (numbutton05.Path1, ViewUtils.scale (80), ViewUtils.scaleHeight (80));
				numbutton05.StateChanged += numbutton05.changeImage;
				numbutton05.SetSizeRequest (ViewUtils.scale (80), ViewUtils.scaleHeight (80));
				hbox3.PackStart (numbutton05, false, false, (uint)ViewUtils.scale (5));
				numbutton05.Clicked += OnKeyboardClickEvent;
				KeyBoardButton numbutton06 = new KeyBoardButton (30);
				numbutton06.ShowLabel = true;
				numbutton06.Path1 = pathImageKeyboard + "numbutton.png";
				numbutton06.Path2 = pathImageKeyboard + "numbutton.png";
				numbutton06.Caracter = "6";
				numbutton06.ShiftCaracter = "6";
				numbutton06.SetImage (numbutton06.Path1, ViewUtils.scale (80), ViewUtils.scaleHeight (80));
				numbutton06.StateChanged += numbutton06.changeImage;
				numbutton06.SetSizeRequest (ViewUtils.scale (80), ViewUtils.scaleHeight (80));
				hbox3.PackStart (numbutton06, false, false, (uint)ViewUtils.scale (5));
				numbutton06.Clicked += OnKeyboardClickEvent;
				KeyBoardButton numbutton07 = new KeyBoardButton (30);
				numbutton07.ShowLabel = true;
				numbutton07.Path1 = pathImageKeyboard + "numbutton.png";
				numbutton07.Path2 = pathImageKeyboard + "numbutton.png";
				numbutton07.Caracter = "7";
				numbutton07.ShiftCaracter = "7";
				numbutton07.SetImage (numbutton07.Path1, ViewUtils.scale (80), ViewUtils.scaleHeight (80));
				numbutton07.StateChanged += numbutton07.changeImage;
				numbutton07.SetSizeRequest (ViewUtils.scale (80), ViewUtils.scaleHeight (80));
				hbox2.PackStart (numbutton07, false, false, (uint)ViewUtils.scale (5));
				numbutton07.Clicked += OnKeyboardClickEvent;
				KeyBoardButton numbutton08 = new KeyBoardButton (30);
				numbutton08.ShowLabel = true;
				numbutton08.Path1 = pathImageKeyboard + "numbutton.png";
				numbutton08.Path2 = pathImageKeyboard + "numbutton.png";
				numbutton08.Caracter = "8";
				numbutton08.ShiftCaracter = "8";
				numbutton08.SetImage (numbutton08.Path1, ViewUtils.scale (80), ViewUtils.scaleHeight (80));
				numbutton08.StateChanged += numbutton08.changeImage;
				numbutton08.SetSizeRequest (ViewUtils.scale (80), ViewUtils.scaleHeight (80));
				hbox2.PackStart (numbutton08, false, false, (uint)ViewUtils.scale (5));
				numbutton08.Clicked += OnKeyboardClickEvent;
				KeyBoardButton numbutton09 = new KeyBoardButton (30);
				numbutton09.ShowLabel = true;
				numbutton09.Path1 = pathImageKeyboard + "numbutton.png";
				numbutton09.Path2 = pathImageKeyboard + "numbutton.png";
				numbutton09.Caracter = "9";
				numbutton09.ShiftCaracter = "9";
				numbutton09.SetImage (numbutton09.Path1, ViewUtils.scale (80), ViewUtils.scaleHeight (80));
				numbutton09.StateChanged += numbutton09.changeImage;
				numbutton09.SetSizeRequest (ViewUtils.scale (80), ViewUtils.scaleHeight (80));
				hbox2.PackStart (numbutton09, false, false, (uint)ViewUtils.scale (5));
				numbutton09.Clicked += OnKeyboardClickEvent;
				KeyBoardButton numbutton0 = new KeyBoardButton (30);
				numbutton0.ShowLabel = true;
				numbutton0.Path1 = pathImageKeyboard + "numbutton.png";
				numbutton0.Path2 = pathImageKeyboard + "numbutton.png";
				numbutton0.Caracter = "0";
				numbutton0.ShiftCaracter = "0";
				numbutton0.SetImage (numbutton0.Path1, ViewUtils.scale (80), ViewUtils.scaleHeight (80));
				numbutton0.StateChanged += numbutton0.changeImage;
				numbutton0.SetSizeRequest (ViewUtils.scale (80), ViewUtils.scaleHeight (80));
				hbox5.PackStart (numbutton0, false, false, (uint)ViewUtils.scale (5));
				numbutton0.Clicked += OnKeyboardClickEvent;
				KeyBoardButton button10 = new KeyBoardButton (30);
				button10.ShowLabel = true;
				button10.Path1 = pathImageKeyboard + "numbutton.png";
				button10.Path2 = pathImageKeyboard + "numbutton.png";
				button10.Caracter = ".";
				button10.ShiftCaracter = ".";
				button10.SetImage (button10.Path1, ViewUtils.scale (80), ViewUtils.scaleHeight (80));
				button10.StateChanged += button10.changeImage;
				button10.SetSizeRequest (ViewUtils.scale (80), ViewUtils.scaleHeight (80));
				hbox5.PackStart (button10, false, false, (uint)ViewUtils.scale (5));
				button10.Clicked += OnKeyboardClickEvent;
				KeyBoardButton button11 = new KeyBoardButton (30);
				button11.ShowLabel = false;
				button11.Path1 = pathImageKeyboard + "numbackspace.png";
				button11.Path2 = pathImageKeyboard + "numbackspace.png";
				button11.Caracter = "BackSpace";
				button11.ShiftCaracter = "BackSpace";
				button11.SetImage (button11.Path1, ViewUtils.scale (80), ViewUtils.scaleHeight (80));
				button11.StateChanged += button11.changeImage;
				button11.SetSizeRequest (ViewUtils.scale (80), ViewUtils.scaleHeight (80));
				hbox5.PackStart (button11, false, false, (uint)ViewUtils.scale (5));
				button11.Clicked += OnKeyboardClickEvent;

				boardBox.PackStart (hbox1, false, false, (uint)ViewUtils.scale (3));
				boardBox.PackStart (hbox2, false, false, (uint)ViewUtils.scale (3));
				boardBox.PackStart (hbox3, false, false, (uint)ViewUtils.scale (3));
				boardBox.PackStart (hbox4, false, false, (uint)ViewUtils.scale (3));
				boardBox.PackStart (hbox5, false, false, (uint)ViewUtils.scale (3));

				// Clears the left panel, which may hold the coin table or a previous keypad.
				if (_vboxLeftMain != null) {
					foreach (Widget item in _vboxLeftMain.AllChildren) {
						_vboxLeftMain.Remove (item);
					}
				}

				_vboxLeftMain.PackStart (boardBox, false, false, 0);
				_vboxLeftMain.ShowAll ();
			} catch (Exception ex) {
				Log.Write (ex);
			}
		}

		/// <summary>
		/// Handles both keypad keys, which edit the text buffer, and coin image buttons, which add
		/// their denomination to the pending amount.
		/// </summary>
		protected void OnKeyboardClickEvent (object sender, EventArgs e)
		{
			if (!_ispayed) {
				if (sender.GetType () == typeof(KeyBoardButton)) {
					if (string.IsNullOrEmpty (_tmpDelivered))
						_tmpDelivered = string.Empty;

					// Converts the culture separator to '.' for the checks below and back before
					// parsing: with ",", "12,5" plus "0" becomes "12.50" and then "12,50", which
					// parses as 12.50.
					_tmpDelivered = _tmpDelivered.Replace (System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator, ".");

					// Test if there're more than 2 decimal on the string (because the user typed)
					var decimals = _tmpDelivered.Split ('.');

					// Clears the whole buffer and shows 0.
					if ((sender as KeyBoardButton).Caracter == "BackSpace" || (sender as KeyBoardButton).ShiftCaracter == "BackSpace") {
						_tmpDelivered = string.Empty;
						StringUtils.TryGetDecimal (_tmpDelivered, out _currentDelivered);
						_deliveredLabel.Text = Language.Translate (4350).ToUpper () + " " + string.Format ("{0:" + SelectedCurrency.MaskCurrency (false, false) + "}", _currentDelivered);
						return;
					}

					// Same two-decimal limit as HandleKeyReleaseEvent.
					if (decimals.Length > 1 && decimals [1].Length == 2 && decimals [1] != "00")
						return;

					// A '.' on an empty buffer sets "0."; the check below then returns without
					// adding a second '.', so the next digit continues after it.
					if (((KeyBoardButton)sender).Caracter == ".") {
						if (string.IsNullOrEmpty (_tmpDelivered))
							_tmpDelivered = "0.";
					}

					if (!string.IsNullOrEmpty (_tmpDelivered) && _tmpDelivered.Contains (".")) {
						if (((KeyBoardButton)sender).Caracter == ".")
							return;

						// Test if there're more than 2 decimal on the string (because the user typed)
						decimals = _tmpDelivered.Split ('.');
						// Catches buffers that already hold more than two decimals, such as
						// "1.000".
						if (decimals [1].Length > 2)
							return;
					}

					_tmpDelivered += ((KeyBoardButton)sender).Caracter;
					_tmpDelivered = _tmpDelivered.Replace (".", System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator);

					StringUtils.TryGetDecimal (_tmpDelivered, out _currentDelivered);
				} else {
					// Coin buttons carry their value in Name and add to the pending amount, so 20
					// then 5 gives 25; the text buffer is untouched, so the next keypad digit
					// re-parses it and overwrites this sum.
					decimal motanteKeyBoard;
					StringUtils.TryGetDecimal (((XDButton)sender).Name.Replace (".", System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator), out motanteKeyBoard);
					_currentDelivered = (_currentDelivered + motanteKeyBoard);
				}

				_deliveredLabel.Text = Language.Translate (4350).ToUpper () + " " + string.Format ("{0:" + SelectedCurrency.MaskCurrency (false, false) + "}", _currentDelivered);
			}
		}

		/// <summary>
		/// Recomputes change from committed plus pending amounts and re-applies the suggested tip
		/// when it fits.
		/// </summary>
		void UpdateExchangeAndTipAmounts ()
		{
			decimal totalDelivered = _delivered + _currentDelivered;

			// A total of 18.40 with 20 delivered gives change 1.60; a default tip of 2 exceeds it,
			// so the tip becomes 0, while a default of 1 gives a tip of 1.
			if ((_total - totalDelivered) <= 0) {
				_exchange = Math.Abs (_total - totalDelivered);
				if (_defaultTipValue != 0)
					_tipValue = _defaultTipValue <= _exchange ? _defaultTipValue : 0;

			} else {
				_exchange = 0;
			}
		}

		/// <summary>
		/// Refreshes the total, per-person, delivered, change-or-missing and tip labels from the
		/// current fields.
		/// </summary>
		void RaiseProperties ()
		{
			decimal totalDelivered = _delivered + _currentDelivered;

			_labelTotal.Text = Language.Translate (10202).ToUpper () + " " + ConvertCurrencyToString (GlobalVars.GlobalActualCurrency, _total, _selectedCurrency);

			totalButton.LabelText.Text = Language.Translate (10202).ToUpper () + " " + ConvertCurrencyToString (GlobalVars.GlobalActualCurrency, _total, _selectedCurrency);

			// Shows 0 per person until a number of people sets divValue.
			btnTotalPerson.Text = ConvertCurrencyToString (GlobalVars.GlobalActualCurrency, divValue, _selectedCurrency) + " por pessoa";

			_deliveredLabel.Text = Language.Translate (4350).ToUpper () + " " + string.Format ("{0:" + SelectedCurrency.MaskCurrency (false, false) + "}", totalDelivered);

			// A surplus shows change minus tip (total 30, delivered 35, tip 2 shows 3); a
			// shortfall shows the missing amount.
			if ((_total - totalDelivered) <= 0) {
				_changeMissingLabel.Text = Language.Translate (4253).ToUpper ();
				UpdateExchangeLabels (_exchange - _tipValue);
			} else {
				_changeMissingLabel.Text = Language.Translate (4351).ToUpper ();
				UpdateExchangeLabels (_total - totalDelivered);
			}

			RaiseTipProperties ();
		}

		/// <summary>
		/// Writes the amount in the selected currency and, when a different second default currency
		/// is configured, in that currency too.
		/// </summary>
		void UpdateExchangeLabels (decimal exchange)
		{
			_exchangeLabel.Text = ConvertCurrencyToString (GlobalVars.GlobalActualCurrency, exchange, _selectedCurrency);

			if (GlobalVars.GlobalXConfigBE.SecoundDefaultCurrency > 0) {
				var currency = GlobalVars.GlobalCurrencyList.Find (x => x.Id == GlobalVars.GlobalXConfigBE.SecoundDefaultCurrency);
				if (currency != null && currency.Id != _selectedCurrency.Id) {
					_secondExchangeLabel.Text = ConvertCurrencyToString (GlobalVars.GlobalActualCurrency, exchange, currency);
				} else {
					_secondExchangeLabel.Text = "";
				}
			}
			else
				_secondExchangeLabel.Text = "";
		}

		void RaiseTipProperties ()
		{
			// A tip larger than the change is dropped, e.g. when the change falls to 0 after
			// clearing.
			if (_tipValue > _exchange) {
				_tipValue = 0;
			}

			if (_tipValue > 0) {
				// Client country code 55 adds a suffix to the tip caption.
				_tipDescriptionLabel.Text = Language.Translate (14300).ToUpper () + (SolroMex.ClientCountryCode == 55 ? "/REPIQUE" : string.Empty);

				_tipLabel.Text = ConvertCurrencyToString (GlobalVars.GlobalActualCurrency, _tipValue, _selectedCurrency);
			} else {
				_tipDescriptionLabel.Text = string.Empty;
				_tipLabel.Text = string.Empty;
			}
		}

		void BuildCurrencyButtons ()
		{
			CreatDinamicCurrencyButtons ();
		}

		/// <summary>
		/// Builds a grid of coin and note images from a folder named after the selected currency,
		/// deriving each denomination from its file name.
		/// </summary>
		void CreatDinamicCurrencyButtons ()
		{
			try {
				string pathImageCurrency = Constant.PathImageCurrency + _selectedCurrency.Description.ToLower () + System.IO.Path.DirectorySeparatorChar;

				Table table = new Table (5, 2, true);
				table.BorderWidth = 5;

				table.RowSpacing = 5;
				table.ColumnSpacing = 5;

				uint columLeftAttach = 0, columnRightAttach = 1, rowTopAttach = 0, rowBottomAttach = 1;

				// Without the folder, the method returns and the left panel keeps its current
				// content.
				if (!Directory.Exists (pathImageCurrency))
					return;

				var files = Directory.GetFiles (pathImageCurrency);
				List<XDButton> widgetCurrencyList = new List<XDButton> ();

				foreach (var item in files) {
					string FileName = item.Replace (pathImageCurrency, "");

					decimal res = new decimal ();
					string tmpres = string.Empty;
					int zeroCount = 0;
					bool zeroPass = false;
					// Reads the leading digits of the file name and counts the zeros before the
					// first non-zero digit.
					for (int i = 0; i < FileName.Length; i++) {
						if (!char.IsDigit (FileName [i]))
							break;

						tmpres += FileName [i].ToString ();

						if (FileName [i] == '0' && zeroPass == false)
							zeroCount++;
						else
							zeroPass = true;
					}

					// Leading zeros set the scale: "001" gives 0.01, "05" gives 0.5, "050" and
					// "010" give 0.50 and 0.10, and "20" gives 20.
					if (zeroCount == 2)
						res = StringUtils.StringToDecimal (tmpres) / 100;
					else if (zeroCount == 1 && StringUtils.StringToDecimal (tmpres) >= 10)
						res = StringUtils.StringToDecimal (tmpres) / 100;
					else if (zeroCount == 1)
						res = StringUtils.StringToDecimal (tmpres) / 10;
					else
						res = StringUtils.StringToDecimal (tmpres);

					zeroCount = 0;

					if (!File.Exists (item)) {
						MessageDG.ShowInfo (this, "", "Image not found : " + item);
					}

					XDButton payButton = new XDButton (item, ViewUtils.scale (82), ViewUtils.scaleHeight (66), true);

					// OnKeyboardClickEvent reads the value back from Name.
					payButton.Name = res.ToString ();
					payButton.Value = res;
					payButton.ButtonReleaseEvent += OnKeyboardClickEvent;
					widgetCurrencyList.Add (payButton);
				}

				// Sorted ascending so the grid runs from the smallest denomination.
				widgetCurrencyList.Sort ((X, Y) => X.Value.CompareTo (Y.Value));

				foreach (XDButton item in widgetCurrencyList) {
					table.Attach (item, columLeftAttach, columnRightAttach, rowTopAttach, rowBottomAttach);

					// Three buttons per row: seven images fill rows 0 and 1 and put one in row 2.
					if (columnRightAttach == 3) {
						columLeftAttach = 0;
						columnRightAttach = 1;
						rowTopAttach++;
						rowBottomAttach++;
					} else {
						columLeftAttach++;
						columnRightAttach++;
					}
				}

				// Unlike BuildKeyboard, the old panel widgets are also destroyed.
				if (_vboxLeftMain != null) {
					foreach (Widget item in _vboxLeftMain.AllChildren) {
						_vboxLeftMain.Remove (item);
						item.Dispose ();
						item.Destroy ();
					}
				}

				_vboxLeftMain.PackStart (table, false, false, 0);
				_vboxLeftMain.ShowAll ();
			} catch (Exception ex) {
				Log.Write (ex);
			}
		}

		/// <summary>
		/// Asks for the number of people and shows the total split among them.
		/// </summary>
		void OnBtnNumberPeoplesClicked (XDctrButtonWT button)
		{
			MacEmployeeKeyboardWT keyboard = new MacEmployeeKeyboardWT (this, Language.Translate (337), 0);
			keyboard.OnOKClickedEvent += delegate(double Value) {
				// Non-integer input only warns; a positive integer sets the caption and the share,
				// e.g. a total of 50 for 4 people gives 12.50.
				if (StringUtils.StringToDouble (Value) > 0) {
					if (Math.Round (Value, 0, MidpointRounding.AwayFromZero) != Value) {
						MessageDG.ShowExclamation (this, Constant.ApplicationName, Language.Translate (40473));
					} else {
						btnNumberPeoples.Text = Language.Translate (4349) + " [" + Value.ToString ("0") + Language.Translate (20042) + "(s)]";
						divValue = _total / (decimal)Value;
					}
					keyboard.Destroy ();
					UpdateExchangeAndTipAmounts ();
					RaiseProperties ();
				} else {
					// Zero or less resets the caption and writes the plain total into
					// btnTotalPerson, without closing the keyboard.
					btnNumberPeoples.Text = Language.Translate (4349);
					btnTotalPerson.Text = GlobalVars.GlobalActualCurrency.Symbol + _total.ToString () + " " + Language.Translate (20042);
				}
			};
		}

		protected void OnDeleteEvent (object o, DeleteEventArgs args)
		{
			// Called directly with null arguments by exit, Escape and FinalizePayment.
			Destroy ();
		}
	}
}
