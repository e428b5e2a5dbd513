/*
 * Edits a terminal's serial-port payment-terminal settings in a GTK dialog, tests the link and
 * saves the result with the terminal. The constructor fills the option lists first, takes the
 * config from the terminal's misc data (or a new one), builds the widgets with MyBuild, then
 * copies config values into the combos by index. FillTPAObject does the reverse, turning combo
 * indices back into list entries or enum values, so list and combo order must match in both
 * directions. _connectionOk is set only by the status callback and cleared when a connection combo
 * changes; OK will not save an enabled config while it is false.
 */
using System;
using System.Collections.Generic;
using Gtk;
using RalnoRa.Entities;
using RalnoRa.PosDevices;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Business;
using RalnoRa.Data;
using System.Linq;
using RalnoRa.GC.Reports;

namespace XRest
{
	public class TPAIngenicoConfigUI : CommonFormUI
	{

		/// <summary>
		/// Combo index i stands for _listBaud[i], both when loading and saving, so the list order
		/// is the combo order.
		/// </summary>
		private List<int> _listBaud;
		private List<int> _listDataBits;
		private List<PaymentTypeBE> _paymentTypes;
		private List<string> _paymentTypesString;
		private List<string> _listCouponPrinter;
		private CheckButton checkBoxUse;
		private ComboBoxEntry comboPort;
		private ComboBox comboBaud;
		private ComboBox comboDataBits;
		private ComboBox comboParity;
		private ComboBox comboStopBits;
		private ComboBox comboPrintOption;
		private ComboBox comboCouponPrinter;
		private ComboBox comboPrintMerchantReceiptOption;
		private ComboBox comboPaymentType;
		private XDctrButtonWT buttonKeyboard;
		private XDctrButtonWT buttonTestConnection;
		private XDctrButtonWT buttonOk;
		private XDctrButtonWT buttonCancel;
		/// <summary>
		/// This variable will be shared throw all form
		/// </summary>
		/// <value>The current terminal.</value>
		private TerminalBE _currentTerminal = null;
		/// <summary>
		/// Stays null when the terminal has no TerminalMisc; FillTPAObject then creates one.
		/// </summary>
		private TPAIngenicoConfig _tpaConfig;
		/// <summary>
		/// Starts false and becomes true only in ing_RequestFinalCommunication after a successful
		/// status reply.
		/// </summary>
		private bool _connectionOk;
		/// <summary>
		/// Holds the text of the last failed test and is cleared on success.
		/// </summary>
		private string _connectionMessage;
		private DokPrinterProvider _dokPrinterProvider = new DokPrinterProvider(null);


		/// <summary>
		/// The base call fixes the dialog at 450 by 500.
		/// </summary>
		public TPAIngenicoConfigUI (Gtk.Window parentWindow, TerminalBE terminal) :
			base (parentWindow, 450, 500, "TPAIngenicoConfigUI", "TPA Ingenico") 
		{
			_currentTerminal = terminal;
			/// Setup variables
			FillListBaud ();
			// The lists must be filled before MyBuild, which appends their entries to the combos.
			FillDataBits ();
			FillPaymentTypes ();
			FillCouponPrinters ();

			// Get TPA existe config
			if (null != _currentTerminal.TerminalMisc) {
				// When TerminalMisc is null, _tpaConfig stays null and the UI keeps its defaults;
				// FillTPAObject then creates a new config.
				if (null != _currentTerminal.TerminalMisc.TPAIngenicoConfig)
					_tpaConfig = _currentTerminal.TerminalMisc.TPAIngenicoConfig;
				else {
					_tpaConfig = new TPAIngenicoConfig ();
				}
			}
			// BUtton Form
			Initialize (FormType.OkCancelForm, true);
			// Creates every combo; the block below writes their Active values, so it must come
			// first.
			MyBuild ();
			// Set initial values in UI
			if (null != _tpaConfig) {
				//CheckBox use config
				checkBoxUse.Active = _tpaConfig.UseTPAConfiguration;
				//set PORT
				comboPort.Entry.Text = _tpaConfig.Port;
				//Set BAUD
				int indexBaud = _listBaud.IndexOf (_tpaConfig.Baud);
				// IndexOf gives -1 for a stored rate not in the list, e.g. 4800, leaving no
				// selection; FillTPAObject skips -1, so the stored rate survives a save.
				comboBaud.Active = indexBaud;
				//Set Data BITS
				int indexDataBits = _listDataBits.IndexOf (_tpaConfig.DataBits);
				// Same rule as baud: a stored value outside 5–8 gives -1 and is kept unchanged on
				// save.
				comboDataBits.Active = indexDataBits;
				//Set PARITY
				comboParity.Active = _tpaConfig.Parity;
				//Set STOP BITS
				comboStopBits.Active = _tpaConfig.StopBits;
				//Set PRINT OPTION
				comboPrintOption.Active = (int)_tpaConfig.PrintMode;
				// Enum values are used directly as combo indices, which line up only while the
				// enum values run 0, 1, 2… in the order they were appended.
				comboPrintMerchantReceiptOption.Active = (int)_tpaConfig.PrintMerchantReceiptOption;
				// The coupon printer combo has one entry, so index 0 is its only choice.
				comboCouponPrinter.Active = 0;
				// Tipo de Pagamento
				int indexPaymentType = _paymentTypes.IndexOf (_paymentTypes.FirstOrDefault (x => x.Id == _tpaConfig.PaymentTypeId));
				// When no listed type has the stored Id (for instance a type that is not "CC" or
				// "CD"), FirstOrDefault gives null, IndexOf gives -1 and nothing is selected.
				comboPaymentType.Active = indexPaymentType;

			}
			//Set changes that affect connections
			SetChangesSetConnection ();
			// Setting Active above has already fired the print-option handler from MyBuild, so the
			// sensitivity of the dependent combos matches the loaded mode.
			this.ShowAll ();
		}

		#region Events
		///<summary> Reset OK CONNECTION if port, baud, databits, parity, stopbits or print option change </summary> 
		private void SetChangesSetConnection ()
		{
			// A changed connection setting makes any earlier successful test stale, so OK asks for
			// a new test; the checkbox, coupon printer, merchant receipt and payment type do not
			// reset it.
			comboPort.Changed += delegate {
				_connectionOk = false;
			};
			comboBaud.Changed += delegate {
				_connectionOk = false;
			};
			comboDataBits.Changed += delegate {
				_connectionOk = false;
			};
			comboParity.Changed += delegate {
				_connectionOk = false;
			};
			comboStopBits.Changed += delegate {
				_connectionOk = false;
			};
			comboPrintOption.Changed += delegate {
				_connectionOk = false;
			};
		}
		#endregion
		#region Lists
		private void FillListBaud ()
		{
			// Eight rates; adding or reordering entries shifts the meaning of stored combo indices
			// only through this list.
			_listBaud = new List<int> (8);
			_listBaud.Add (2400);
			_listBaud.Add (9600);
			_listBaud.Add (14400);
			_listBaud.Add (19200);
			_listBaud.Add (28800);
			_listBaud.Add (38400);
			_listBaud.Add (57600);
			_listBaud.Add (115200);
		}

		private void FillDataBits ()
		{
			_listDataBits = new List<int> (4);
			_listDataBits.Add (5);
			_listDataBits.Add (6);
			_listDataBits.Add (7);
			_listDataBits.Add (8);
		}

		private void FillPaymentTypes ()
		{
			// Both lists grow together, so index i in the combo, _paymentTypes and
			// _paymentTypesString refers to the same payment type.
			this._paymentTypes = new List<PaymentTypeBE> ();
			this._paymentTypesString = new List<string> ();
			// A null or empty global list leaves the combo empty, so a connection test always
			// stops at the payment-type check.
			if (null != GlobalVars.GlobalListPaymentType && GlobalVars.GlobalListPaymentType.Count > 0) {
				// Create and add an PaymentType like in POS
				foreach (PaymentTypeBE pay in GlobalVars.GlobalListPaymentType) {
					// Only types whose mechanism is "CC" or "CD" are offered.
					if (pay.PaymentMechanism == "CC" || pay.PaymentMechanism == "CD") {
						this._paymentTypes.Add (pay);
						this._paymentTypesString.Add (pay.Description);
					}
				}
			}
		}

		private void FillCouponPrinters ()
		{
			this._listCouponPrinter = new List<string> ();
			// Its selection is never written back to the config in FillTPAObject.
			this._listCouponPrinter.Add ("Impressora de Fechos");
		}
		#endregion

		#region Private Methods
		public void MyBuild ()
		{
			Gtk.VBox vbox1 = new Gtk.VBox ();
			Gtk.HBox checkBoxHBox = new Gtk.HBox ();
			checkBoxUse = new Gtk.CheckButton ("Usar TPA Ingenico");
			// Child 0 of the check button is its label, which receives the skin font and colour.
			SkinUtilsUI.Font.SetLabelFont (checkBoxUse.Children [0] as Gtk.Label);
			SkinUtilsUI.Font.SetLabelFontColor (checkBoxUse.Children [0] as Gtk.Label, "");
			checkBoxHBox.PackStart (checkBoxUse, false, false, 6);
			vbox1.PackStart (checkBoxHBox, false, false, 6);
			// COMBO PORT
			Gtk.HBox comboPortHbox = new Gtk.HBox ();
			Gtk.Label portLbl = new Gtk.Label (Language.Translate (12220)); //"Porta:");
			portLbl.WidthRequest = ViewUtils.scale (150);
			portLbl.Xalign = 0;
			SkinUtilsUI.Font.SetLabelFont (portLbl);
			SkinUtilsUI.Font.SetLabelFontColor (portLbl, "");
			comboPortHbox.PackStart (portLbl, false, false, 6);

			string[] ArrayNamePort = null;

			// Listing ports can throw; the error is logged and the combo is left without entries.
			try {
				ArrayNamePort = System.IO.Ports.SerialPort.GetPortNames ();
			} catch (Exception e) {
				Log.Write (e);
			}

			// An entry combo lets a port that was not listed be typed in by hand.
			comboPort = ComboBoxEntry.NewText ();
			comboPort.WidthRequest = ViewUtils.scale (200);

			if (null != ArrayNamePort)  {

				for (int i = 0; i < ArrayNamePort.Length; i++) {
					comboPort.AppendText (ArrayNamePort [i]);
				}

			}

			comboPortHbox.PackStart (comboPort, false, false, 6);
			vbox1.PackStart (comboPortHbox, false, false, 6);
			// COMBO BAUD
			Gtk.HBox comboBaudHbox = new Gtk.HBox ();
			Gtk.Label comboBaudLbl = new Gtk.Label ("Baud:");
			comboBaudLbl.WidthRequest = ViewUtils.scale (150);
			comboBaudLbl.Xalign = 0;
			SkinUtilsUI.Font.SetLabelFont (comboBaudLbl);
			SkinUtilsUI.Font.SetLabelFontColor (comboBaudLbl, "");
			comboBaudHbox.PackStart (comboBaudLbl, false, false, 6);
			comboBaud = ComboBox.NewText ();
			comboBaud.WidthRequest = ViewUtils.scale (200);
			for (int i = 0; i < _listBaud.Count; i++) {
				comboBaud.AppendText (_listBaud [i].ToString ());
			}
			comboBaudHbox.PackStart (comboBaud, false, false, 6);
			vbox1.PackStart (comboBaudHbox, false, true, 6);
			// COMBO DATA BITS
			Gtk.HBox comboDataBitsHbox = new Gtk.HBox ();
			Gtk.Label comboDataBitsLbl = new Gtk.Label ("Data Bits:");
			comboDataBitsLbl.WidthRequest = ViewUtils.scale (150);
			comboDataBitsLbl.Xalign = 0;
			SkinUtilsUI.Font.SetLabelFont (comboDataBitsLbl);
			SkinUtilsUI.Font.SetLabelFontColor (comboDataBitsLbl, "");
			comboDataBitsHbox.PackStart (comboDataBitsLbl, false, false, 6);
			comboDataBits = ComboBox.NewText ();
			comboDataBits.WidthRequest = ViewUtils.scale (200);
			for (int i = 0; i < _listDataBits.Count; i++) {
				comboDataBits.AppendText (_listDataBits [i].ToString ());
			}
			comboDataBitsHbox.PackStart (comboDataBits, false, false, 6);
			vbox1.PackStart (comboDataBitsHbox, false, true, 6);
			// COMBO PARITY
			Gtk.HBox comboParityHbox = new Gtk.HBox ();
			Gtk.Label comboParityLbl = new Gtk.Label ("Parity:");
			comboParityLbl.WidthRequest = ViewUtils.scale (150);
			comboParityLbl.Xalign = 0;
			SkinUtilsUI.Font.SetLabelFont (comboParityLbl);
			SkinUtilsUI.Font.SetLabelFontColor (comboParityLbl, "");
			comboParityHbox.PackStart (comboParityLbl, false, false, 6);
			comboParity = ComboBox.NewText ();
			comboParity.WidthRequest = ViewUtils.scale (200);
			// The index is stored as Parity, so 0 is None, 1 Odd and 2 Even.
			comboParity.AppendText ("None");
			comboParity.AppendText ("Odd");
			comboParity.AppendText ("Even");
			comboParityHbox.PackStart (comboParity, false, false, 6);
			vbox1.PackStart (comboParityHbox, false, true, 6);
			// COMBO STOPBITS
			Gtk.HBox comboStopBitsHbox = new Gtk.HBox ();
			Gtk.Label comboStopBitsLbl = new Gtk.Label ("Stop Bits:");
			comboStopBitsLbl.WidthRequest = ViewUtils.scale (150);
			comboStopBitsLbl.Xalign = 0;
			SkinUtilsUI.Font.SetLabelFont (comboStopBitsLbl);
			SkinUtilsUI.Font.SetLabelFontColor (comboStopBitsLbl, "");
			comboStopBitsHbox.PackStart (comboStopBitsLbl, false, false, 6);
			comboStopBits = ComboBox.NewText ();
			comboStopBits.WidthRequest = ViewUtils.scale (200);
			// The index is stored as StopBits; this order gives None 0, One 1, Two 2 and
			// OnePointFive 3, the same numbers as System.IO.Ports.StopBits.
			comboStopBits.AppendText ("None");
			comboStopBits.AppendText ("One");
			comboStopBits.AppendText ("Two");
			comboStopBits.AppendText ("OnePointFive");
			comboStopBitsHbox.PackStart (comboStopBits, false, false, 6);
			vbox1.PackStart (comboStopBitsHbox, false, true, 6);
			// COMBO PRINT OPTION
			Gtk.HBox combPrintOptionHbox = new Gtk.HBox ();
			Gtk.Label combPrintOptionLbl = new Gtk.Label ("Impressão:");
			combPrintOptionLbl.WidthRequest = ViewUtils.scale (150);
			combPrintOptionLbl.Xalign = 0;
			SkinUtilsUI.Font.SetLabelFont (combPrintOptionLbl);
			SkinUtilsUI.Font.SetLabelFontColor (combPrintOptionLbl, "");
			combPrintOptionHbox.PackStart (combPrintOptionLbl, false, false, 6);
			comboPrintOption = ComboBox.NewText ();
			comboPrintOption.WidthRequest = ViewUtils.scale (200);

			// Display names are appended in Enum.GetValues order, that is, by ascending enum
			// value, and the combo index is cast back to the enum on save.
			EnumTypeConverter enumConverter = new EnumTypeConverter (typeof(TPAPrintOption));
			foreach(TPAPrintOption optionKey in  Enum.GetValues(typeof(TPAPrintOption)))
				comboPrintOption.AppendText(enumConverter.GetDisplayName (optionKey));

			combPrintOptionHbox.PackStart (comboPrintOption, false, false, 6);
			vbox1.PackStart (combPrintOptionHbox, false, true, 6);
			// COMBO COUPON PRINTER
			Gtk.HBox combCouponPrinterHbox = new Gtk.HBox ();
			Gtk.Label combCouponPrinterLabel = new Gtk.Label ("Impressora Talões:");
			combCouponPrinterLabel.WidthRequest = ViewUtils.scale (150);
			combCouponPrinterLabel.Xalign = 0;
			SkinUtilsUI.Font.SetLabelFont (combCouponPrinterLabel);
			SkinUtilsUI.Font.SetLabelFontColor (combCouponPrinterLabel, "");
			combCouponPrinterHbox.PackStart (combCouponPrinterLabel, false, false, 6);
			comboCouponPrinter = ComboBox.NewText ();
			comboCouponPrinter.WidthRequest = ViewUtils.scale (200);
			for (int i = 0; i < _listCouponPrinter.Count; i++) {
				comboCouponPrinter.AppendText (_listCouponPrinter [i]);
			}
			combCouponPrinterHbox.PackStart (comboCouponPrinter, false, false, 6);
			vbox1.PackStart (combCouponPrinterHbox, false, true, 6);
			#region Handle interactions
			// Only index 0 disables the coupon printer and merchant receipt combos; the merchant
			// combo is created below, which works because the handler runs only on later changes.
			// With no config loaded the print option is never set and both combos stay enabled.
			comboPrintOption.Changed += delegate(object sender, EventArgs e) {
				comboCouponPrinter.Sensitive = comboPrintOption.Active > 0;
				comboPrintMerchantReceiptOption.Sensitive = comboPrintOption.Active > 0;
			};
			#endregion

			// COMBO PRINT MERCHANT RECEIPT OPTION
			Gtk.HBox combPrintMerchantReceiptOptionHbox = new Gtk.HBox ();
			Gtk.Label combPrintMerchantReceiptOptionLbl = new Gtk.Label ("Talão de Comerciante:");
			combPrintMerchantReceiptOptionLbl.WidthRequest = ViewUtils.scale (150);
			combPrintMerchantReceiptOptionLbl.Xalign = 0;
			SkinUtilsUI.Font.SetLabelFont (combPrintMerchantReceiptOptionLbl);
			SkinUtilsUI.Font.SetLabelFontColor (combPrintMerchantReceiptOptionLbl, "");
			combPrintMerchantReceiptOptionHbox.PackStart (combPrintMerchantReceiptOptionLbl, false, false, 6);
			comboPrintMerchantReceiptOption = ComboBox.NewText ();
			comboPrintMerchantReceiptOption.WidthRequest = ViewUtils.scale (200);

			enumConverter = new EnumTypeConverter (typeof(TPAPrintMerchantReceiptOption));
			foreach(TPAPrintMerchantReceiptOption optionKey in  Enum.GetValues(typeof(TPAPrintMerchantReceiptOption)))
				comboPrintMerchantReceiptOption.AppendText(enumConverter.GetDisplayName (optionKey));

			combPrintMerchantReceiptOptionHbox.PackStart (comboPrintMerchantReceiptOption, false, false, 6);
			vbox1.PackStart (combPrintMerchantReceiptOptionHbox, false, true, 6);




			// COMBO PAYMENT TYPE
			Gtk.HBox combPaymentTypeHbox = new Gtk.HBox ();
			Gtk.Label combPaymentTypeLbl = new Gtk.Label ("Tipo Pagamento:");
			combPaymentTypeLbl.WidthRequest = ViewUtils.scale (150);
			combPaymentTypeLbl.Xalign = 0;
			SkinUtilsUI.Font.SetLabelFont (combPaymentTypeLbl);
			SkinUtilsUI.Font.SetLabelFontColor (combPaymentTypeLbl, "");
			combPaymentTypeHbox.PackStart (combPaymentTypeLbl, false, false, 6);
			comboPaymentType = ComboBox.NewText ();
			comboPaymentType.WidthRequest = ViewUtils.scale (200);
			for (int i = 0; i < _paymentTypesString.Count; i++) {
				comboPaymentType.AppendText (_paymentTypesString [i]);
			}
			combPaymentTypeHbox.PackStart (comboPaymentType, false, false, 6);
			vbox1.PackStart (combPaymentTypeHbox, false, true, 6);
			// Test BUTTON
			buttonTestConnection = new XDctrButtonWT (ButtonType.Button);
			this.buttonTestConnection.Text = "Testar Ligação";
			this.buttonTestConnection.HeightRequest = 45;
			this.buttonTestConnection.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler (TestTPAConnection);
			this.FormHBoxButtons.PackStart (buttonTestConnection, false, false, 6);
			// Puts the test button at position 1 in the form's button row.
			this.FormHBoxButtons.ReorderChild (buttonTestConnection, 1);

			this.Content.Add (vbox1);
		}
		#endregion

		#region Methods
		public override void FormButtonOK_Clicked (XDctrButtonWT button)
		{
			// The test is required only while the checkbox is ticked; an unticked config is saved
			// untested.
			if (!_connectionOk && checkBoxUse.Active) {
				MessageDG.ShowExclamation (this, Constant.ApplicationName, "Antes de guardar, certifique se que a ligação foi estabelecida.");
				return;
			}
			// Called without validation here, so an empty port is saved as is. A combo left at -1
			// keeps the config's current value for that field.
			if (FillTPAObject ()) {
				// The provider gets a clone of the current database.
				TerminalProvider provider = new TerminalProvider (RalnoRa.Data.Db.CurrentDatabase.Clone ());
				try {
					_currentTerminal.TerminalMisc.TPAIngenicoConfig = _tpaConfig;
					provider.Save (_currentTerminal, false);
					// The dialog closes only after a successful save; on an exception it stays
					// open with an error message.
					Destroy ();
				} catch (Exception ex) {
					Log.Write (ex);
					MessageDG.ShowError (this, Constant.ApplicationName, Language.Translate (1106));
				}
			}

		}

		/// <summary>
		/// validate is true only for the connection test, which needs a port and a payment type.
		/// </summary>
		private bool FillTPAObject (bool validate = false)
		{
			// For an entry combo ActiveText is the typed text, so a hand-typed port counts here.
			if (validate && string.IsNullOrEmpty (comboPort.ActiveText)) {
				MessageDG.ShowExclamation (this, Constant.ApplicationName, Language.Translate (38334)); //"Por favor associe uma porta ao POS");
				return false;
			}
			if (validate && comboPaymentType.Active < 0) {
				MessageDG.ShowExclamation (this, Constant.ApplicationName, "É necessário indicar um tipo de pagamento.");
				return false;
			}
			if (null == _tpaConfig)
				_tpaConfig = new TPAIngenicoConfig ();
			_tpaConfig.UseTPAConfiguration = checkBoxUse.Active;
			_tpaConfig.Port = comboPort.ActiveText;
			// -1 means no selection, and the previous baud is then kept.
			if (comboBaud.Active >= 0)
				_tpaConfig.Baud = _listBaud [comboBaud.Active];
			if (comboDataBits.Active >= 0)
				_tpaConfig.DataBits = _listDataBits [comboDataBits.Active];
			// Parity, stop bits and the two print options are written as is, so a combo with no
			// selection stores -1 or an enum with value -1.
			_tpaConfig.Parity = comboParity.Active;
			_tpaConfig.StopBits = comboStopBits.Active;
			_tpaConfig.PrintMode = (TPAPrintOption)comboPrintOption.Active;
			_tpaConfig.PrintMerchantReceiptOption = (TPAPrintMerchantReceiptOption)comboPrintMerchantReceiptOption.Active;
			/// Tipo Pagamento
			if (comboPaymentType.Active >= 0) {
				PaymentTypeBE payment = _paymentTypes [comboPaymentType.Active];
				_tpaConfig.PaymentTypeId = payment.Id;
			}
			return true;
		}

		private void TestTPAConnection (XDctrButtonWT button)
		{
			// This fills _tpaConfig from the UI before any save, so the test uses the values
			// currently on screen.
			if (FillTPAObject (true)) {
				try {
					TPAIngenico tpa = new TPAIngenico (_tpaConfig);
					tpa.RequestFinalCommunication += ing_RequestFinalCommunication;
					// A reply arrives through RequestFinalCommunication; an exception thrown here
					// only records the message and clears _connectionOk, with no dialog shown.
					tpa.TerminalStatus ();
				} catch (Exception ex) {
					_connectionMessage = ex.Message;
					_connectionOk = false;
				}
			}
		}
		#endregion
		#region Events
		void ing_RequestFinalCommunication (object sender, TpaMachineFinalCommunicationEventArgs e)
		{
			// A null argument is ignored and leaves the connection state unchanged.
			if (null != e) {
				// SUCCESS
				if (e.Successfully) {
					_connectionMessage = "";
					_connectionOk = true;
					MessageDG.ShowSuccess (this, Constant.ApplicationName, "Ligação ok");
				}
				//ERROR
				else {
					_connectionMessage = e.Message;
					_connectionOk = false;
					MessageDG.ShowExclamation (this, Constant.ApplicationName, _connectionMessage);
				}
			}
		}
		#endregion

		public override void FormButtonExit_Clicked (XDctrButtonWT button)
		{
			// Closes without calling FillTPAObject or the provider.
			this.Destroy ();
		}
	}

}
