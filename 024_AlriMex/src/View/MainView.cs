/*
 * Main window of a customer check-in screen. It has a notebook with three tabs: a customer
 * search-and-edit tab, a session card history tab and a blacklist tab. A right-hand column holds
 * the logo, the card series and status, and the action buttons. Build lays out the widgets, and
 * the constructor then translates labels, sizes the window from the controller's configuration,
 * loads data and wires handlers, in an order the later steps depend on. Typing in the customer
 * search arms a 500 ms timer; after a quiet tick or Enter it filters the global customer list on a
 * background worker and posts the rows back to the GTK thread. Selecting a customer or reading a
 * card fills the form through LoadCard and LoadCustomer, which set currentCustomer; the check-in,
 * ban and add buttons then act on that customer and on the number in txtCard.
 */
using System;
using System.IO;
using System.Threading;
using System.Timers;
using System.ComponentModel;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Gdk;
using Gtk;
using Pango;
using Mono.Unix.Native;
using FingerPrintEngine;
using RalnoRa.Utils;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Data;
using Functions = RalnoRa.Utils.Functions;
using DalnoTo;
using UIUtils = DiscoCardVerification.UIUtils;
using SkinUtilsUI = XRest.SkinUtilsUI;

namespace AlriMex.View
{
	/// <summary>
	/// Widget work runs on the GTK main thread. The Elapsed callbacks of both timers and the search
	/// worker run elsewhere and hand UI work back through Gtk.Application.Invoke.
	/// </summary>
	public class MainView : Gtk.Window
	{
		private Gtk.Fixed fixed1;
		private Gtk.EventBox eventbox1;
		private Gtk.VBox vbxMain;
		private Gtk.HBox hbox1;
		private Gtk.Notebook notebook1;
		private Gtk.HBox hbxLeft;
		private Gtk.VBox vbxLeft;
		private SearchEntryWidget srhCustomers;
		private Gtk.HBox hbox9;
		private Gtk.VBox vbxNewUser;
		private Gtk.HBox hbxNewUser;
		private Gtk.VBox vbox8;
		private Gtk.HBox hbox40;
		private Gtk.Label lblCard;
		private  EntryWidget txtCard;
		private Gtk.Label lblSerie1;
		private Gtk.ComboBox comboSerie;
		private Gtk.Fixed fixed6;
		private Gtk.HBox hbox37;
		private Gtk.Label lblId;
		private EntryWidget txtId;
		private Gtk.Button buttonRemoveBio;
		private Gtk.Fixed fixed5;
		private Gtk.HBox hbox41;
		private Gtk.Label lblName;
		private EntryWidget txtName;
		private Gtk.HBox hbox42;
		private Gtk.Label lblName1;
		private EntryWidget txtVAT;
		private Gtk.Label lblCPF;
		private EntryWidget txtCPF;
		private Gtk.HBox hbox44;
		private Gtk.Label lblDiscount1;
		private DateWidget txtBirthDate;
		private Gtk.Label lblAgeLessThan18;
		private Gtk.Label lblSex;
		private Gtk.Label lblCreditLimit;
		private EntryWidget txtCreditLimit;
		private Gtk.CheckButton rbnMale;
		private Gtk.CheckButton rbnFemale;
		private Gtk.Fixed fixed4;
		private Gtk.HBox hbox43;
		private Gtk.Label lblPhone;
		private EntryWidget txtMobile;
		private Gtk.HBox hbox45;
		private Gtk.Label lblEmail;
		private EntryWidget txtEmail;
		private Gtk.HBox hbox46;
		private Gtk.Label lblObs;
		private TextWidget txtObs;
		private Gtk.HBox hbox47;
		private Gtk.HBox hbox36;
		private Gtk.Fixed fixed2;
		private Gtk.HBox hbxUserList;
		private Gtk.Label lblClientes;
		private Gtk.VBox vbxHistory;
		private SearchEntryWidget srhHistory;
		private Gtk.Label lblHistory;
		private Gtk.VBox vbxBlacklistedCustomers;
		private SearchEntryWidget srhCustomersBlacklist;
		private Gtk.Label lblBlackList;
		private Gtk.HBox hbxRight;
		private Gtk.VBox vbxRight;
		private Gtk.Fixed fxdLogo;
		private Gtk.Fixed fixed8;
		private Gtk.Table table3;
		private Gtk.Label lblSerie;
		private EntryWidget txtSerie;
		private Gtk.VBox vbxCustomerUsageDetails;
		private Gtk.Label lblCardStatus;
		private Gtk.Label lblCardTotal;
		private Gtk.VBox vbox2;
		private Gtk.VBox vbxLocksOperations;
		private Gtk.RadioButton radiobutton5;
		private Gtk.RadioButton radiobutton6;
		private  Gtk.Button btnUnlockUser;
		private Gtk.VBox vbxHistoryOperations;
		private Gtk.RadioButton rbnCurrentSessionCards;
		private Gtk.RadioButton rbnPastSessionCards;
		private Gtk.Button btnRefreshHistory;
		private Gtk.VBox hbxUserActions;
		private Gtk.Button btnCheckInOperation;
		private Gtk.EventBox evtCheckInCustomer;
		private Gtk.VBox vbox3;
		private Gtk.Label label1;
		private Gtk.Button btnBanOperation;
		private Gtk.EventBox evtCheckInCustomer1;
		private Gtk.VBox vbox4;
		private Gtk.Label label2;
		private Gtk.Button btnCancelOperation;
		private Gtk.EventBox evtCheckInCustomer2;
		private Gtk.VBox vbox5;
		private Gtk.Label label3;
		private  Gtk.Button btnAddCustomer;
		private Gtk.EventBox evtCheckInCustomer3;
		private Gtk.VBox vbox6;
		private Gtk.Label lblButtonNewCustomer;
		private Gtk.HBox hbox39;
		private Gtk.EventBox eventbox3;
		private Gtk.Image image185;
		private Gtk.HBox hbxDemoLicensePlaceholder;
		private Gtk.Label lblBio;
		private Gtk.Fixed fixed3;
		private Gtk.Button btnUsers;
		private Gtk.Button btnConfiguration;
		private Gtk.Button btnExit;

        /// <summary>
        /// Window size in pixels. The constructor sets it from configuration with fallbacks,
        /// GetScreenInformation overwrites it, and UIInitialize then sizes every region as a
        /// fraction of it.
        /// </summary>
        private int WINDOW_WIDTH;
        private int WINDOW_HEIGHT;
        /// <summary>
        /// Result grid of the Clients tab. Its DocumentList is also the only set that
        /// FindCustomerByVat searches.
        /// </summary>
        private DataGridList<SimpleEntity> customersDGL;
        private DataGridList<SaleZoneAreaObjectBE> customersHistoryDGL;
        private DataGridList<CustomerBlacklistBE> customersBlacklistedDGL;
        /// <summary>
        /// Clones of the global customer list, rebuilt by each DataInitialize call.
        /// HandleAutomaticKeyIdGenerator checks candidate keys against it.
        /// </summary>
        private List<Entity> customers;
        private List<CustomerBlacklistBE> customersBlacklisted;
        private Gtk.Image imgCustomerPicture;
        /// <summary>
        /// Path chosen in the picture selector. It is copied into PicturePath of the next saved
        /// customer and reset to empty by DataInitialize.
        /// </summary>
        private string customerSelectedPicture;
        /// <summary>
        /// Customer shown in the form; only LoadCustomer sets it, and null means none is loaded.
        /// Check-in, ban, card reading and the history filter all read it.
        /// </summary>
        private Entity currentCustomer;
        private AlriMex.Controller.MainController controller;
        /// <summary>
        /// True between the first and second click of the add button, while the form holds a
        /// customer being created. LoadCustomer(null) leaves the form fields alone while it is set.
        /// </summary>
        private bool addNewUserEnabled;
        /// <summary>
        /// True while the search box holds non-blank text. The cancel button then clears only the
        /// search, and the add button copies the search text into the new customer.
        /// </summary>
        private bool isUserSearching;
        /// <summary>
        /// Time of the last inserted search character; HandleElapsed compares it with the clock to
        /// detect a 0.1 s pause.
        /// </summary>
        private DateTime ReleseTime;
        /// <summary>
        /// 200 ms timer for the HandleTextInserted/HandleElapsed pause detection; timerOff records
        /// whether it is stopped.
        /// </summary>
        private System.Timers.Timer tmr = new System.Timers.Timer (200);
        private bool timerOff = true;
        /// <summary>
        /// 500 ms search timer. It is created at the end of the constructor, enabled by
        /// HandleChanged and disabled after each search it starts.
        /// </summary>
        private System.Timers.Timer timerSearchCustomers;
        /// <summary>
        /// Set while a search worker runs. ExecuteSearchCustomer returns at once while it is true,
        /// so a request arriving then is dropped, not queued.
        /// </summary>
        private volatile bool searchControl;
        /// <summary>
        /// Ticks left before the search timer starts a search: HandleChanged sets it to 1 and Enter
        /// in the search box sets it to 0. Being static, it is shared by every MainView instance.
        /// </summary>
        private static volatile int timerControl = 1;

        /// <summary>
        /// Creates and nests every widget in code and sets each child's packing. It then shows the
        /// tree and connects the handlers needed at build time. Texts set here are replaced by
        /// Translate, and most sizes are replaced by UIInitialize.
        /// </summary>
        protected virtual void Build ()
		{
			this.WidthRequest = 1024;
			this.Name = "AlriMex.View.MainView";
			this.Title = Mono.Unix.Catalog.GetString ("AlriMex");
			this.WindowPosition = Gtk.WindowPosition.CenterAlways;
			// Fixed-size and undecorated: position and size come from the constructor, not from
			// the user.
			this.Resizable = false;
			this.Decorated = false;
			this.fixed1 = new Gtk.Fixed ();
			this.fixed1.Name = "fixed1";
			this.fixed1.HasWindow = false;
			this.eventbox1 = new Gtk.EventBox ();
			this.eventbox1.Name = "eventbox1";
			this.vbxMain = new Gtk.VBox ();
			this.vbxMain.WidthRequest = 1024;
			this.vbxMain.HeightRequest = 768;
			this.vbxMain.Name = "vbxMain";
			this.vbxMain.Spacing = 6;
			this.vbxMain.BorderWidth = ((uint)(20));
			// Container child vbxMain.Gtk.Box+BoxChild
			this.hbox1 = new Gtk.HBox ();
			this.hbox1.Name = "hbox1";
			this.hbox1.Spacing = 6;
			// Container child hbox1.Gtk.Box+BoxChild
			this.notebook1 = new Gtk.Notebook ();
			// Page order matters: 0 is the customer page (hbxLeft), 1 the history and 2 the
			// blacklist; OnNotebook1SwitchPage switches on these indexes.
			this.notebook1.HeightRequest = 700;
			this.notebook1.CanFocus = true;
			this.notebook1.Name = "notebook1";
			this.notebook1.CurrentPage = 0;
			this.notebook1.TabPos = Gtk.PositionType.Bottom;
			// Container child notebook1.Notebook+NotebookChild
			this.hbxLeft = new Gtk.HBox ();
			this.hbxLeft.HeightRequest = 700;
			this.hbxLeft.Name = "hbxLeft";
			this.hbxLeft.Spacing = 6;
			// Container child hbxLeft.Gtk.Box+BoxChild
			this.vbxLeft = new Gtk.VBox ();
			this.vbxLeft.Name = "vbxLeft";
			this.vbxLeft.Spacing = 6;
			this.vbxLeft.BorderWidth = ((uint)(10));
			// Container child vbxLeft.Gtk.Box+BoxChild
			this.srhCustomers = new SearchEntryWidget ();
			// Its inner entry's Changed event is where the customer search begins, through
			// HandleChanged.
			this.srhCustomers.Events = Gdk.EventMask.ButtonPressMask;
			this.srhCustomers.Name = "srhCustomers";
			this.srhCustomers.KeyboardEnabled = true;
			this.vbxLeft.Add (this.srhCustomers);
			// Each child's BoxChild is fetched right after Add to set its slot; Expand and Fill
			// false keep the widget at its requested size.
			Gtk.Box.BoxChild w2 = ((Gtk.Box.BoxChild)(this.vbxLeft [this.srhCustomers]));
			w2.Position = 0;
			w2.Expand = false;
			w2.Fill = false;
			// Container child vbxLeft.Gtk.Box+BoxChild
			this.hbox9 = new Gtk.HBox ();
			this.hbox9.Name = "hbox9";
			this.hbox9.Spacing = 6;
			// Container child hbox9.Gtk.Box+BoxChild
			this.vbxNewUser = new Gtk.VBox ();
			this.vbxNewUser.Name = "vbxNewUser";
			this.vbxNewUser.Spacing = 6;
			// Container child vbxNewUser.Gtk.Box+BoxChild
			this.hbxNewUser = new Gtk.HBox ();
			this.hbxNewUser.Name = "hbxNewUser";
			this.hbxNewUser.Spacing = 6;
			// Container child hbxNewUser.Gtk.Box+BoxChild
			this.vbox8 = new Gtk.VBox ();
			this.vbox8.Name = "vbox8";
			this.vbox8.Spacing = 6;
			// Container child vbox8.Gtk.Box+BoxChild
			this.hbox40 = new Gtk.HBox ();
			this.hbox40.Name = "hbox40";
			this.hbox40.Spacing = 6;
			// Container child hbox40.Gtk.Box+BoxChild
			this.lblCard = new Gtk.Label ();
			this.lblCard.WidthRequest = 60;
			this.lblCard.Name = "lblCard";
			this.lblCard.Xalign = 0F;
			this.lblCard.LabelProp = Mono.Unix.Catalog.GetString ("<big><b>CARTÃO</b></big>");
			this.lblCard.UseMarkup = true;
			this.hbox40.Add (this.lblCard);
			Gtk.Box.BoxChild w3 = ((Gtk.Box.BoxChild)(this.hbox40 [this.lblCard]));
			w3.Position = 0;
			w3.Expand = false;
			w3.Fill = false;
			// Container child hbox40.Gtk.Box+BoxChild
			this.txtCard = new EntryWidget ();
			this.txtCard.WidthRequest = 250;
			this.txtCard.Events = Gdk.EventMask.ButtonPressMask;
			this.txtCard.Name = "txtCard";
			this.txtCard.HorizontalAlign = 1F;
			this.txtCard.KeyboardEnabled = false;
			this.hbox40.Add (this.txtCard);
			Gtk.Box.BoxChild w4 = ((Gtk.Box.BoxChild)(this.hbox40 [this.txtCard]));
			w4.Position = 1;
			w4.Expand = false;
			// Container child hbox40.Gtk.Box+BoxChild
			this.lblSerie1 = new Gtk.Label ();
			this.lblSerie1.WidthRequest = 60;
			this.lblSerie1.Name = "lblSerie1";
			this.lblSerie1.LabelProp = Mono.Unix.Catalog.GetString ("<big><b>SERIE</b></big>");
			this.lblSerie1.UseMarkup = true;
			this.hbox40.Add (this.lblSerie1);
			Gtk.Box.BoxChild w5 = ((Gtk.Box.BoxChild)(this.hbox40 [this.lblSerie1]));
			w5.Position = 2;
			w5.Expand = false;
			w5.Fill = false;
			// Container child hbox40.Gtk.Box+BoxChild
			this.comboSerie = Gtk.ComboBox.NewText ();
			this.comboSerie.WidthRequest = 250;
			this.comboSerie.Name = "comboSerie";
			this.hbox40.Add (this.comboSerie);
			Gtk.Box.BoxChild w6 = ((Gtk.Box.BoxChild)(this.hbox40 [this.comboSerie]));
			w6.Position = 3;
			w6.Expand = false;
			w6.Fill = false;
			this.vbox8.Add (this.hbox40);
			Gtk.Box.BoxChild w7 = ((Gtk.Box.BoxChild)(this.vbox8 [this.hbox40]));
			w7.Position = 0;
			w7.Expand = false;
			w7.Fill = false;
			// Container child vbox8.Gtk.Box+BoxChild
			this.fixed6 = new Gtk.Fixed ();
			this.fixed6.HeightRequest = 20;
			this.fixed6.Name = "fixed6";
			this.fixed6.HasWindow = false;
			this.vbox8.Add (this.fixed6);
			Gtk.Box.BoxChild w8 = ((Gtk.Box.BoxChild)(this.vbox8 [this.fixed6]));
			w8.Position = 1;
			w8.Expand = false;
			w8.Fill = false;
			// Container child vbox8.Gtk.Box+BoxChild
			this.hbox37 = new Gtk.HBox ();
			this.hbox37.Name = "hbox37";
			this.hbox37.Spacing = 6;
			// Container child hbox37.Gtk.Box+BoxChild
			this.lblId = new Gtk.Label ();
			this.lblId.WidthRequest = 60;
			this.lblId.Name = "lblId";
			this.lblId.Xalign = 0F;
			this.lblId.LabelProp = Mono.Unix.Catalog.GetString ("<big><b>ID</b></big>");
			this.lblId.UseMarkup = true;
			this.hbox37.Add (this.lblId);
			Gtk.Box.BoxChild w9 = ((Gtk.Box.BoxChild)(this.hbox37 [this.lblId]));
			w9.Position = 0;
			w9.Expand = false;
			w9.Fill = false;
			// Container child hbox37.Gtk.Box+BoxChild
			this.txtId = new EntryWidget ();
			this.txtId.WidthRequest = 120;
			this.txtId.Events = Gdk.EventMask.ButtonPressMask;
			this.txtId.Name = "txtId";
			this.txtId.HorizontalAlign = 0F;
			this.txtId.KeyboardEnabled = true;
			this.hbox37.Add (this.txtId);
			Gtk.Box.BoxChild w10 = ((Gtk.Box.BoxChild)(this.hbox37 [this.txtId]));
			w10.Position = 1;
			w10.Expand = false;
			w10.Fill = false;
			// Container child hbox37.Gtk.Box+BoxChild
			this.buttonRemoveBio = new Gtk.Button ();
			// Disabled by default; LoadCustomer enables it only for a customer whose BioGuid is
			// not empty.
			this.buttonRemoveBio.Sensitive = false;
			this.buttonRemoveBio.CanFocus = true;
			this.buttonRemoveBio.Name = "buttonRemoveBio";
			this.buttonRemoveBio.UseUnderline = true;
			this.buttonRemoveBio.Label = Mono.Unix.Catalog.GetString ("Remover BIO");
			this.hbox37.Add (this.buttonRemoveBio);
			Gtk.Box.BoxChild w11 = ((Gtk.Box.BoxChild)(this.hbox37 [this.buttonRemoveBio]));
			w11.Position = 2;
			w11.Expand = false;
			w11.Fill = false;
			// Container child hbox37.Gtk.Box+BoxChild
			this.fixed5 = new Gtk.Fixed ();
			this.fixed5.Name = "fixed5";
			this.fixed5.HasWindow = false;
			this.hbox37.Add (this.fixed5);
			Gtk.Box.BoxChild w12 = ((Gtk.Box.BoxChild)(this.hbox37 [this.fixed5]));
			w12.Position = 3;
			this.vbox8.Add (this.hbox37);
			Gtk.Box.BoxChild w13 = ((Gtk.Box.BoxChild)(this.vbox8 [this.hbox37]));
			w13.Position = 2;
			w13.Expand = false;
			w13.Fill = false;
			// Container child vbox8.Gtk.Box+BoxChild
			this.hbox41 = new Gtk.HBox ();
			this.hbox41.Name = "hbox41";
			this.hbox41.Spacing = 6;
			// Container child hbox41.Gtk.Box+BoxChild
			this.lblName = new Gtk.Label ();
			this.lblName.WidthRequest = 60;
			this.lblName.Name = "lblName";
			this.lblName.Xalign = 0F;
			this.lblName.LabelProp = Mono.Unix.Catalog.GetString ("<big><b>NOME</b></big>");
			this.lblName.UseMarkup = true;
			this.hbox41.Add (this.lblName);
			Gtk.Box.BoxChild w14 = ((Gtk.Box.BoxChild)(this.hbox41 [this.lblName]));
			w14.Position = 0;
			w14.Expand = false;
			w14.Fill = false;
			// Container child hbox41.Gtk.Box+BoxChild
			this.txtName = new EntryWidget ();
			this.txtName.WidthRequest = 550;
			this.txtName.Events = Gdk.EventMask.ButtonPressMask;
			this.txtName.Name = "txtName";
			this.txtName.HorizontalAlign = 0F;
			this.txtName.KeyboardEnabled = true;
			this.hbox41.Add (this.txtName);
			Gtk.Box.BoxChild w15 = ((Gtk.Box.BoxChild)(this.hbox41 [this.txtName]));
			w15.Position = 1;
			this.vbox8.Add (this.hbox41);
			Gtk.Box.BoxChild w16 = ((Gtk.Box.BoxChild)(this.vbox8 [this.hbox41]));
			w16.Position = 3;
			w16.Expand = false;
			w16.Fill = false;
			// Container child vbox8.Gtk.Box+BoxChild
			this.hbox42 = new Gtk.HBox ();
			this.hbox42.Name = "hbox42";
			this.hbox42.Spacing = 6;
			// Container child hbox42.Gtk.Box+BoxChild
			this.lblName1 = new Gtk.Label ();
			this.lblName1.WidthRequest = 60;
			this.lblName1.Name = "lblName1";
			this.lblName1.Xalign = 0F;
			this.lblName1.LabelProp = Mono.Unix.Catalog.GetString ("<big><b>RG</b></big>");
			this.lblName1.UseMarkup = true;
			this.hbox42.Add (this.lblName1);
			Gtk.Box.BoxChild w17 = ((Gtk.Box.BoxChild)(this.hbox42 [this.lblName1]));
			w17.Position = 0;
			w17.Expand = false;
			w17.Fill = false;
			// Container child hbox42.Gtk.Box+BoxChild
			this.txtVAT = new EntryWidget ();
			this.txtVAT.WidthRequest = 250;
			this.txtVAT.Events = Gdk.EventMask.ButtonPressMask;
			this.txtVAT.Name = "txtVAT";
			this.txtVAT.HorizontalAlign = 1F;
			this.txtVAT.KeyboardEnabled = false;
			this.hbox42.Add (this.txtVAT);
			Gtk.Box.BoxChild w18 = ((Gtk.Box.BoxChild)(this.hbox42 [this.txtVAT]));
			w18.Position = 1;
			w18.Expand = false;
			// Container child hbox42.Gtk.Box+BoxChild
			this.lblCPF = new Gtk.Label ();
			this.lblCPF.WidthRequest = 40;
			this.lblCPF.Name = "lblCPF";
			this.lblCPF.LabelProp = Mono.Unix.Catalog.GetString ("<big><b>CPF</b></big>");
			this.lblCPF.UseMarkup = true;
			this.hbox42.Add (this.lblCPF);
			Gtk.Box.BoxChild w19 = ((Gtk.Box.BoxChild)(this.hbox42 [this.lblCPF]));
			w19.Position = 2;
			w19.Expand = false;
			w19.Fill = false;
			// Container child hbox42.Gtk.Box+BoxChild
			this.txtCPF = new EntryWidget ();
			this.txtCPF.WidthRequest = 250;
			this.txtCPF.Events = Gdk.EventMask.ButtonPressMask;
			this.txtCPF.Name = "txtCPF";
			this.txtCPF.HorizontalAlign = 1F;
			this.txtCPF.KeyboardEnabled = false;
			this.hbox42.Add (this.txtCPF);
			Gtk.Box.BoxChild w20 = ((Gtk.Box.BoxChild)(this.hbox42 [this.txtCPF]));
			w20.Position = 3;
			this.vbox8.Add (this.hbox42);
			Gtk.Box.BoxChild w21 = ((Gtk.Box.BoxChild)(this.vbox8 [this.hbox42]));
			w21.Position = 4;
			w21.Expand = false;
			w21.Fill = false;
			// Container child vbox8.Gtk.Box+BoxChild
			this.hbox44 = new Gtk.HBox ();
			this.hbox44.Name = "hbox44";
			this.hbox44.Spacing = 6;
			// Container child hbox44.Gtk.Box+BoxChild
			this.lblDiscount1 = new Gtk.Label ();
			this.lblDiscount1.WidthRequest = 60;
			this.lblDiscount1.Name = "lblDiscount1";
			this.lblDiscount1.Xalign = 0F;
			this.lblDiscount1.LabelProp = Mono.Unix.Catalog.GetString ("<big><b>DATA N.</b></big>");
			this.lblDiscount1.UseMarkup = true;
			this.hbox44.Add (this.lblDiscount1);
			Gtk.Box.BoxChild w22 = ((Gtk.Box.BoxChild)(this.hbox44 [this.lblDiscount1]));
			w22.Position = 0;
			w22.Expand = false;
			w22.Fill = false;
			// Container child hbox44.Gtk.Box+BoxChild
			this.txtBirthDate = new DateWidget ();
			this.txtBirthDate.Events = Gdk.EventMask.ButtonPressMask;
			this.txtBirthDate.Name = "txtBirthDate";
			// Tick 0 is the smallest DateTime. ShowCustomerAgeYears ignores it because its year is
			// not above 1000, so an empty form shows no age.
			this.txtBirthDate.Date = new System.DateTime (0);
			this.hbox44.Add (this.txtBirthDate);
			Gtk.Box.BoxChild w23 = ((Gtk.Box.BoxChild)(this.hbox44 [this.txtBirthDate]));
			w23.Position = 1;
			w23.Expand = false;
			// Container child hbox44.Gtk.Box+BoxChild
			this.lblAgeLessThan18 = new Gtk.Label ();
			this.lblAgeLessThan18.WidthRequest = 80;
			this.lblAgeLessThan18.Name = "lblAgeLessThan18";
			this.hbox44.Add (this.lblAgeLessThan18);
			Gtk.Box.BoxChild w24 = ((Gtk.Box.BoxChild)(this.hbox44 [this.lblAgeLessThan18]));
			w24.Position = 2;
			w24.Expand = false;
			// Container child hbox44.Gtk.Box+BoxChild
			this.lblSex = new Gtk.Label ();
			this.lblSex.WidthRequest = 40;
			this.lblSex.Name = "lblSex";
			this.lblSex.Xalign = 0F;
			this.lblSex.LabelProp = Mono.Unix.Catalog.GetString ("<big><b>SEXO</b></big>:");
			this.lblSex.UseMarkup = true;
			this.hbox44.Add (this.lblSex);
			Gtk.Box.BoxChild w25 = ((Gtk.Box.BoxChild)(this.hbox44 [this.lblSex]));
			w25.Position = 3;
			w25.Expand = false;
			// Container child hbox44.Gtk.Box+BoxChild
			this.rbnMale = new Gtk.CheckButton ();
			this.rbnMale.CanFocus = true;
			this.rbnMale.Name = "rbnMale";
			this.rbnMale.Label = Mono.Unix.Catalog.GetString ("M");
			this.rbnMale.DrawIndicator = true;
			this.rbnMale.UseUnderline = true;
			this.hbox44.Add (this.rbnMale);
			Gtk.Box.BoxChild w26 = ((Gtk.Box.BoxChild)(this.hbox44 [this.rbnMale]));
			w26.Position = 4;
			w26.Expand = false;
			// Container child hbox44.Gtk.Box+BoxChild
			this.rbnFemale = new Gtk.CheckButton ();
			this.rbnFemale.CanFocus = true;
			this.rbnFemale.Name = "rbnFemale";
			this.rbnFemale.Label = Mono.Unix.Catalog.GetString ("F");
			this.rbnFemale.DrawIndicator = true;
			this.rbnFemale.UseUnderline = true;
			this.hbox44.Add (this.rbnFemale);
			Gtk.Box.BoxChild w27 = ((Gtk.Box.BoxChild)(this.hbox44 [this.rbnFemale]));
			w27.Position = 5;
			w27.Expand = false;
			// Container child hbox44.Gtk.Box+BoxChild
			this.fixed4 = new Gtk.Fixed ();
			this.fixed4.Name = "fixed4";
			this.fixed4.HasWindow = false;
			this.hbox44.Add (this.fixed4);
			Gtk.Box.BoxChild w28 = ((Gtk.Box.BoxChild)(this.hbox44 [this.fixed4]));
			w28.Position = 6;
			this.vbox8.Add (this.hbox44);
			Gtk.Box.BoxChild w29 = ((Gtk.Box.BoxChild)(this.vbox8 [this.hbox44]));
			w29.Position = 5;
			w29.Expand = false;
			w29.Fill = false;
			// Container child vbox8.Gtk.Box+BoxChild
			this.hbox43 = new Gtk.HBox ();
			this.hbox43.Name = "hbox43";
			this.hbox43.Spacing = 6;
			// Container child hbox43.Gtk.Box+BoxChild
			this.lblPhone = new Gtk.Label ();
			this.lblPhone.WidthRequest = 60;
			this.lblPhone.Name = "lblPhone";
			this.lblPhone.Xalign = 0F;
			this.lblPhone.LabelProp = Mono.Unix.Catalog.GetString ("<big><b>TEL.</b></big>");
			this.lblPhone.UseMarkup = true;
			this.hbox43.Add (this.lblPhone);
			Gtk.Box.BoxChild w30 = ((Gtk.Box.BoxChild)(this.hbox43 [this.lblPhone]));
			w30.Position = 0;
			w30.Expand = false;
			w30.Fill = false;
			// Container child hbox43.Gtk.Box+BoxChild
			this.txtMobile = new EntryWidget ();
			this.txtMobile.WidthRequest = 250;
			this.txtMobile.Events = Gdk.EventMask.ButtonPressMask;
			this.txtMobile.Name = "txtMobile";
			this.txtMobile.HorizontalAlign = 1F;
			this.txtMobile.KeyboardEnabled = true;
			this.hbox43.Add (this.txtMobile);
			Gtk.Box.BoxChild w31 = ((Gtk.Box.BoxChild)(this.hbox43 [this.txtMobile]));
			w31.Position = 1;
			w31.Expand = false;
			// Container child hbox43.Gtk.Box+BoxChild
			this.lblCreditLimit = new Gtk.Label ();
			this.lblCreditLimit.WidthRequest = 130;
			this.lblCreditLimit.Name = "lblCreditLimit";
			this.lblCreditLimit.Xalign = 1F;
			this.lblCreditLimit.LabelProp = Mono.Unix.Catalog.GetString ("<big><b>Limite de crédito</b></big>");
			this.lblCreditLimit.UseMarkup = true;
			this.hbox43.Add (this.lblCreditLimit);
			Gtk.Box.BoxChild w32 = ((Gtk.Box.BoxChild)(this.hbox43 [this.lblCreditLimit]));
			w32.Position = 2;
			w32.Expand = false;
			w32.Fill = false;
			// Container child hbox43.Gtk.Box+BoxChild
			this.txtCreditLimit = new EntryWidget ();
			this.txtCreditLimit.WidthRequest = 150;
			this.txtCreditLimit.Events = Gdk.EventMask.ButtonPressMask;
			this.txtCreditLimit.Name = "txtCreditLimit";
			this.txtCreditLimit.HorizontalAlign = 1F;
			this.txtCreditLimit.KeyboardEnabled = true;
			this.hbox43.Add (this.txtCreditLimit);
			Gtk.Box.BoxChild w33 = ((Gtk.Box.BoxChild)(this.hbox43 [this.txtCreditLimit]));
			w33.Position = 3;
			w33.Expand = false;
			this.vbox8.Add (this.hbox43);
			Gtk.Box.BoxChild w34 = ((Gtk.Box.BoxChild)(this.vbox8 [this.hbox43]));
			w34.Position = 6;
			w34.Expand = false;
			w34.Fill = false;
			// Container child vbox8.Gtk.Box+BoxChild
			this.hbox45 = new Gtk.HBox ();
			this.hbox45.Name = "hbox45";
			this.hbox45.Spacing = 6;
			// Container child hbox45.Gtk.Box+BoxChild
			this.lblEmail = new Gtk.Label ();
			this.lblEmail.WidthRequest = 60;
			this.lblEmail.Name = "lblEmail";
			this.lblEmail.Xalign = 0F;
			this.lblEmail.LabelProp = Mono.Unix.Catalog.GetString ("<big><b>E-MAIL</b></big>");
			this.lblEmail.UseMarkup = true;
			this.hbox45.Add (this.lblEmail);
			Gtk.Box.BoxChild w35 = ((Gtk.Box.BoxChild)(this.hbox45 [this.lblEmail]));
			w35.Position = 0;
			w35.Expand = false;
			w35.Fill = false;
			// Container child hbox45.Gtk.Box+BoxChild
			this.txtEmail = new EntryWidget ();
			this.txtEmail.Events = Gdk.EventMask.ButtonPressMask;
			this.txtEmail.Name = "txtEmail";
			this.txtEmail.HorizontalAlign = 0F;
			this.txtEmail.KeyboardEnabled = true;
			this.hbox45.Add (this.txtEmail);
			Gtk.Box.BoxChild w36 = ((Gtk.Box.BoxChild)(this.hbox45 [this.txtEmail]));
			w36.Position = 1;
			this.vbox8.Add (this.hbox45);
			Gtk.Box.BoxChild w37 = ((Gtk.Box.BoxChild)(this.vbox8 [this.hbox45]));
			w37.Position = 7;
			w37.Expand = false;
			w37.Fill = false;
			// Container child vbox8.Gtk.Box+BoxChild
			this.hbox46 = new Gtk.HBox ();
			this.hbox46.Name = "hbox46";
			this.hbox46.Spacing = 6;
			// Container child hbox46.Gtk.Box+BoxChild
			this.lblObs = new Gtk.Label ();
			this.lblObs.WidthRequest = 60;
			this.lblObs.Name = "lblObs";
			this.lblObs.Xalign = 0F;
			this.lblObs.Yalign = 0F;
			this.lblObs.LabelProp = Mono.Unix.Catalog.GetString ("<big><b>OBS</b></big>");
			this.lblObs.UseMarkup = true;
			this.hbox46.Add (this.lblObs);
			Gtk.Box.BoxChild w38 = ((Gtk.Box.BoxChild)(this.hbox46 [this.lblObs]));
			w38.Position = 0;
			w38.Expand = false;
			w38.Fill = false;
			// Container child hbox46.Gtk.Box+BoxChild
			this.txtObs = new TextWidget ();
			this.txtObs.HeightRequest = 150;
			this.txtObs.Events = Gdk.EventMask.ButtonPressMask;
			this.txtObs.Name = "txtObs";
			this.txtObs.KeyboardEnabled = true;
			this.hbox46.Add (this.txtObs);
			Gtk.Box.BoxChild w39 = ((Gtk.Box.BoxChild)(this.hbox46 [this.txtObs]));
			w39.Position = 1;
			this.vbox8.Add (this.hbox46);
			Gtk.Box.BoxChild w40 = ((Gtk.Box.BoxChild)(this.vbox8 [this.hbox46]));
			w40.Position = 8;
			w40.Expand = false;
			w40.Fill = false;
			// Container child vbox8.Gtk.Box+BoxChild
			this.hbox47 = new Gtk.HBox ();
			this.hbox47.Name = "hbox47";
			this.hbox47.Spacing = 6;
			this.vbox8.Add (this.hbox47);
			Gtk.Box.BoxChild w41 = ((Gtk.Box.BoxChild)(this.vbox8 [this.hbox47]));
			w41.Position = 9;
			this.hbxNewUser.Add (this.vbox8);
			Gtk.Box.BoxChild w42 = ((Gtk.Box.BoxChild)(this.hbxNewUser [this.vbox8]));
			w42.Position = 0;
			this.vbxNewUser.Add (this.hbxNewUser);
			Gtk.Box.BoxChild w43 = ((Gtk.Box.BoxChild)(this.vbxNewUser [this.hbxNewUser]));
			w43.Position = 0;
			w43.Expand = false;
			w43.Fill = false;
			// Container child vbxNewUser.Gtk.Box+BoxChild
			this.hbox36 = new Gtk.HBox ();
			this.hbox36.Name = "hbox36";
			this.hbox36.Spacing = 6;
			// Container child hbox36.Gtk.Box+BoxChild
			this.fixed2 = new Gtk.Fixed ();
			this.fixed2.WidthRequest = 63;
			this.fixed2.Name = "fixed2";
			this.fixed2.HasWindow = false;
			this.hbox36.Add (this.fixed2);
			Gtk.Box.BoxChild w44 = ((Gtk.Box.BoxChild)(this.hbox36 [this.fixed2]));
			w44.Position = 0;
			w44.Expand = false;
			w44.Fill = false;
			this.vbxNewUser.Add (this.hbox36);
			Gtk.Box.BoxChild w45 = ((Gtk.Box.BoxChild)(this.vbxNewUser [this.hbox36]));
			w45.Position = 1;
			w45.Expand = false;
			w45.Fill = false;
			this.hbox9.Add (this.vbxNewUser);
			Gtk.Box.BoxChild w46 = ((Gtk.Box.BoxChild)(this.hbox9 [this.vbxNewUser]));
			w46.Position = 0;
			// Container child hbox9.Gtk.Box+BoxChild
			this.hbxUserList = new Gtk.HBox ();
			this.hbxUserList.Name = "hbxUserList";
			this.hbxUserList.Spacing = 6;
			this.hbox9.Add (this.hbxUserList);
			Gtk.Box.BoxChild w47 = ((Gtk.Box.BoxChild)(this.hbox9 [this.hbxUserList]));
			w47.Position = 1;
			this.vbxLeft.Add (this.hbox9);
			Gtk.Box.BoxChild w48 = ((Gtk.Box.BoxChild)(this.vbxLeft [this.hbox9]));
			w48.Position = 1;
			this.hbxLeft.Add (this.vbxLeft);
			Gtk.Box.BoxChild w49 = ((Gtk.Box.BoxChild)(this.hbxLeft [this.vbxLeft]));
			w49.Position = 0;
			this.notebook1.Add (this.hbxLeft);
			this.lblClientes = new Gtk.Label ();
			this.lblClientes.WidthRequest = 200;
			this.lblClientes.HeightRequest = 40;
			this.lblClientes.Name = "lblClientes";
			this.lblClientes.LabelProp = Mono.Unix.Catalog.GetString ("Clientes");
			// The Clients tab label; UIInitialize gives all three tab labels a third of the left
			// width.
			this.notebook1.SetTabLabel (this.hbxLeft, this.lblClientes);
			this.lblClientes.ShowAll ();
			// Container child notebook1.Notebook+NotebookChild
			this.vbxHistory = new Gtk.VBox ();
			this.vbxHistory.Name = "vbxHistory";
			this.vbxHistory.Spacing = 6;
			this.vbxHistory.BorderWidth = ((uint)(10));
			// Container child vbxHistory.Gtk.Box+BoxChild
			this.srhHistory = new SearchEntryWidget ();
			this.srhHistory.Events = Gdk.EventMask.ButtonPressMask;
			this.srhHistory.Name = "srhHistory";
			this.srhHistory.KeyboardEnabled = true;
			this.vbxHistory.Add (this.srhHistory);
			Gtk.Box.BoxChild w50 = ((Gtk.Box.BoxChild)(this.vbxHistory [this.srhHistory]));
			w50.Position = 0;
			w50.Expand = false;
			w50.Fill = false;
			this.notebook1.Add (this.vbxHistory);
			Gtk.Notebook.NotebookChild w51 = ((Gtk.Notebook.NotebookChild)(this.notebook1 [this.vbxHistory]));
			w51.Position = 1;
			this.lblHistory = new Gtk.Label ();
			this.lblHistory.WidthRequest = 200;
			this.lblHistory.Name = "lblHistory";
			this.lblHistory.LabelProp = Mono.Unix.Catalog.GetString ("Histórico");
			this.notebook1.SetTabLabel (this.vbxHistory, this.lblHistory);
			this.lblHistory.ShowAll ();
			// Container child notebook1.Notebook+NotebookChild
			this.vbxBlacklistedCustomers = new Gtk.VBox ();
			this.vbxBlacklistedCustomers.Name = "vbxBlacklistedCustomers";
			this.vbxBlacklistedCustomers.Spacing = 6;
			this.vbxBlacklistedCustomers.BorderWidth = ((uint)(10));
			// Container child vbxBlacklistedCustomers.Gtk.Box+BoxChild
			this.srhCustomersBlacklist = new SearchEntryWidget ();
			this.srhCustomersBlacklist.Events = Gdk.EventMask.ButtonPressMask;
			this.srhCustomersBlacklist.Name = "srhCustomersBlacklist";
			this.srhCustomersBlacklist.KeyboardEnabled = true;
			this.vbxBlacklistedCustomers.Add (this.srhCustomersBlacklist);
			Gtk.Box.BoxChild w52 = ((Gtk.Box.BoxChild)(this.vbxBlacklistedCustomers [this.srhCustomersBlacklist]));
			w52.Position = 0;
			w52.Expand = false;
			w52.Fill = false;
			this.notebook1.Add (this.vbxBlacklistedCustomers);
			Gtk.Notebook.NotebookChild w53 = ((Gtk.Notebook.NotebookChild)(this.notebook1 [this.vbxBlacklistedCustomers]));
			w53.Position = 2;
			this.lblBlackList = new Gtk.Label ();
			this.lblBlackList.WidthRequest = 200;
			this.lblBlackList.Name = "lblBlackList";
			this.lblBlackList.LabelProp = Mono.Unix.Catalog.GetString ("Blacklist");
			this.notebook1.SetTabLabel (this.vbxBlacklistedCustomers, this.lblBlackList);
			this.lblBlackList.ShowAll ();
			this.hbox1.Add (this.notebook1);
			Gtk.Box.BoxChild w54 = ((Gtk.Box.BoxChild)(this.hbox1 [this.notebook1]));
			w54.Position = 0;
			// Container child hbox1.Gtk.Box+BoxChild
			this.hbxRight = new Gtk.HBox ();
			this.hbxRight.Name = "hbxRight";
			this.hbxRight.Spacing = 6;
			// Container child hbxRight.Gtk.Box+BoxChild
			this.vbxRight = new Gtk.VBox ();
			this.vbxRight.Name = "vbxRight";
			// Container child vbxRight.Gtk.Box+BoxChild
			this.fxdLogo = new Gtk.Fixed ();
			this.fxdLogo.Name = "fxdLogo";
			this.fxdLogo.HasWindow = false;
			this.vbxRight.Add (this.fxdLogo);
			Gtk.Box.BoxChild w55 = ((Gtk.Box.BoxChild)(this.vbxRight [this.fxdLogo]));
			w55.Position = 0;
			w55.Expand = false;
			w55.Fill = false;
			// Container child vbxRight.Gtk.Box+BoxChild
			this.fixed8 = new Gtk.Fixed ();
			this.fixed8.HeightRequest = 30;
			this.fixed8.Name = "fixed8";
			this.fixed8.HasWindow = false;
			this.vbxRight.Add (this.fixed8);
			Gtk.Box.BoxChild w56 = ((Gtk.Box.BoxChild)(this.vbxRight [this.fixed8]));
			w56.Position = 1;
			w56.Expand = false;
			w56.Fill = false;
			// Container child vbxRight.Gtk.Box+BoxChild
			this.table3 = new Gtk.Table (((uint)(3)), ((uint)(1)), false);
			this.table3.Name = "table3";
			this.table3.RowSpacing = ((uint)(6));
			this.table3.ColumnSpacing = ((uint)(6));
			// Container child table3.Gtk.Table+TableChild
			this.lblSerie = new Gtk.Label ();
			this.lblSerie.Name = "lblSerie";
			this.lblSerie.Xalign = 1F;
			this.lblSerie.LabelProp = Mono.Unix.Catalog.GetString ("<big><b>SÉRIE</b></big>");
			this.lblSerie.UseMarkup = true;
			this.table3.Add (this.lblSerie);
			Gtk.Table.TableChild w57 = ((Gtk.Table.TableChild)(this.table3 [this.lblSerie]));
			w57.XOptions = Gtk.AttachOptions.Fill;
			w57.YOptions = Gtk.AttachOptions.Fill;
			// Container child table3.Gtk.Table+TableChild
			this.txtSerie = new EntryWidget ();
			// Read-only display of the series name, which ShowSerieForCardNumber fills.
			this.txtSerie.Sensitive = false;
			this.txtSerie.Events = Gdk.EventMask.ButtonPressMask;
			this.txtSerie.Name = "txtSerie";
			this.txtSerie.HorizontalAlign = 0F;
			this.txtSerie.KeyboardEnabled = false;
			this.table3.Add (this.txtSerie);
			Gtk.Table.TableChild w58 = ((Gtk.Table.TableChild)(this.table3 [this.txtSerie]));
			w58.TopAttach = ((uint)(1));
			w58.BottomAttach = ((uint)(2));
			w58.XOptions = Gtk.AttachOptions.Expand | Gtk.AttachOptions.Shrink | Gtk.AttachOptions.Fill;
			// Container child table3.Gtk.Table+TableChild
			this.vbxCustomerUsageDetails = new Gtk.VBox ();
			this.vbxCustomerUsageDetails.Name = "vbxCustomerUsageDetails";
			this.vbxCustomerUsageDetails.Spacing = 6;
			// Container child vbxCustomerUsageDetails.Gtk.Box+BoxChild
			this.lblCardStatus = new Gtk.Label ();
			this.lblCardStatus.Name = "lblCardStatus";
			this.lblCardStatus.Xpad = 5;
			// Placeholder texts; FillCustomerUsageLabels replaces them, and the constructor hides
			// both labels at first.
			this.lblCardStatus.LabelProp = Mono.Unix.Catalog.GetString ("<big><b>NÃO PAGO</b></big>");
			this.lblCardStatus.UseMarkup = true;
			this.lblCardStatus.Justify = Gtk.Justification.Center;
			this.vbxCustomerUsageDetails.Add (this.lblCardStatus);
			Gtk.Box.BoxChild w59 = ((Gtk.Box.BoxChild)(this.vbxCustomerUsageDetails [this.lblCardStatus]));
			w59.Position = 0;
			w59.Expand = false;
			w59.Fill = false;
			w59.Padding = ((uint)(4));
			// Container child vbxCustomerUsageDetails.Gtk.Box+BoxChild
			this.lblCardTotal = new Gtk.Label ();
			this.lblCardTotal.Name = "lblCardTotal";
			this.lblCardTotal.Xpad = 5;
			this.lblCardTotal.LabelProp = Mono.Unix.Catalog.GetString ("<big><b>TOTAL</b></big>");
			this.lblCardTotal.UseMarkup = true;
			this.vbxCustomerUsageDetails.Add (this.lblCardTotal);
			Gtk.Box.BoxChild w60 = ((Gtk.Box.BoxChild)(this.vbxCustomerUsageDetails [this.lblCardTotal]));
			w60.Position = 1;
			w60.Expand = false;
			w60.Fill = false;
			w60.Padding = ((uint)(4));
			this.table3.Add (this.vbxCustomerUsageDetails);
			Gtk.Table.TableChild w61 = ((Gtk.Table.TableChild)(this.table3 [this.vbxCustomerUsageDetails]));
			w61.TopAttach = ((uint)(2));
			w61.BottomAttach = ((uint)(3));
			w61.XOptions = Gtk.AttachOptions.Fill;
			w61.YOptions = Gtk.AttachOptions.Fill;
			this.vbxRight.Add (this.table3);
			Gtk.Box.BoxChild w62 = ((Gtk.Box.BoxChild)(this.vbxRight [this.table3]));
			w62.Position = 2;
			w62.Expand = false;
			w62.Fill = false;
			// Container child vbxRight.Gtk.Box+BoxChild
			this.vbox2 = new Gtk.VBox ();
			this.vbox2.Name = "vbox2";
			this.vbox2.Spacing = 6;
			// Container child vbox2.Gtk.Box+BoxChild
			this.vbxLocksOperations = new Gtk.VBox ();
			this.vbxLocksOperations.Name = "vbxLocksOperations";
			this.vbxLocksOperations.Spacing = 6;
			// Container child vbxLocksOperations.Gtk.Box+BoxChild
			this.radiobutton5 = new Gtk.RadioButton (Mono.Unix.Catalog.GetString ("Ainda banidos"));
			this.radiobutton5.CanFocus = true;
			this.radiobutton5.Name = "radiobutton5";
			this.radiobutton5.DrawIndicator = true;
			this.radiobutton5.UseUnderline = true;
			this.radiobutton5.Xalign = 1F;
			this.radiobutton5.BorderWidth = ((uint)(10));
			// An empty SList starts a new radio group, which the other three radio buttons join.
			this.radiobutton5.Group = new GLib.SList (System.IntPtr.Zero);
			this.vbxLocksOperations.Add (this.radiobutton5);
			Gtk.Box.BoxChild w63 = ((Gtk.Box.BoxChild)(this.vbxLocksOperations [this.radiobutton5]));
			w63.Position = 0;
			w63.Expand = false;
			w63.Fill = false;
			// Container child vbxLocksOperations.Gtk.Box+BoxChild
			this.radiobutton6 = new Gtk.RadioButton (Mono.Unix.Catalog.GetString ("Histórico"));
			this.radiobutton6.CanFocus = true;
			this.radiobutton6.Name = "radiobutton6";
			this.radiobutton6.DrawIndicator = true;
			this.radiobutton6.UseUnderline = true;
			this.radiobutton6.BorderWidth = ((uint)(10));
			// Joins radiobutton5's group, so the two blacklist views are exclusive.
			this.radiobutton6.Group = this.radiobutton5.Group;
			this.vbxLocksOperations.Add (this.radiobutton6);
			Gtk.Box.BoxChild w64 = ((Gtk.Box.BoxChild)(this.vbxLocksOperations [this.radiobutton6]));
			w64.Position = 1;
			w64.Expand = false;
			w64.Fill = false;
			// Container child vbxLocksOperations.Gtk.Box+BoxChild
			this.btnUnlockUser = new Gtk.Button ();
			this.btnUnlockUser.HeightRequest = 50;
			this.btnUnlockUser.CanFocus = true;
			this.btnUnlockUser.Name = "btnUnlockUser";
			this.btnUnlockUser.UseUnderline = true;
			this.btnUnlockUser.Label = Mono.Unix.Catalog.GetString ("Desbloquear");
			this.vbxLocksOperations.Add (this.btnUnlockUser);
			Gtk.Box.BoxChild w65 = ((Gtk.Box.BoxChild)(this.vbxLocksOperations [this.btnUnlockUser]));
			// Packed from the end, so the unlock button sits below the two radio buttons.
			w65.PackType = Gtk.PackType.End;
			w65.Position = 2;
			w65.Expand = false;
			w65.Fill = false;
			this.vbox2.Add (this.vbxLocksOperations);
			Gtk.Box.BoxChild w66 = ((Gtk.Box.BoxChild)(this.vbox2 [this.vbxLocksOperations]));
			w66.Position = 0;
			w66.Expand = false;
			w66.Fill = false;
			// Container child vbox2.Gtk.Box+BoxChild
			this.vbxHistoryOperations = new Gtk.VBox ();
			this.vbxHistoryOperations.Name = "vbxHistoryOperations";
			this.vbxHistoryOperations.Spacing = 6;
			// Container child vbxHistoryOperations.Gtk.Box+BoxChild
			this.rbnCurrentSessionCards = new Gtk.RadioButton (Mono.Unix.Catalog.GetString ("Sessão atual"));
			this.rbnCurrentSessionCards.CanFocus = true;
			this.rbnCurrentSessionCards.Name = "rbnCurrentSessionCards";
			this.rbnCurrentSessionCards.DrawIndicator = true;
			this.rbnCurrentSessionCards.UseUnderline = true;
			this.rbnCurrentSessionCards.Xalign = 1F;
			this.rbnCurrentSessionCards.BorderWidth = ((uint)(10));
			// The history radio buttons join the blacklist group, so all four are mutually
			// exclusive even though they sit in different panels and only one panel is visible at
			// a time.
			this.rbnCurrentSessionCards.Group = this.radiobutton5.Group;
			this.vbxHistoryOperations.Add (this.rbnCurrentSessionCards);
			Gtk.Box.BoxChild w67 = ((Gtk.Box.BoxChild)(this.vbxHistoryOperations [this.rbnCurrentSessionCards]));
			w67.Position = 0;
			w67.Expand = false;
			w67.Fill = false;
			// Container child vbxHistoryOperations.Gtk.Box+BoxChild
			this.rbnPastSessionCards = new Gtk.RadioButton (Mono.Unix.Catalog.GetString ("Histórico"));
			this.rbnPastSessionCards.CanFocus = true;
			this.rbnPastSessionCards.Name = "rbnPastSessionCards";
			this.rbnPastSessionCards.DrawIndicator = true;
			this.rbnPastSessionCards.UseUnderline = true;
			this.rbnPastSessionCards.BorderWidth = ((uint)(10));
			this.rbnPastSessionCards.Group = this.radiobutton5.Group;
			this.vbxHistoryOperations.Add (this.rbnPastSessionCards);
			Gtk.Box.BoxChild w68 = ((Gtk.Box.BoxChild)(this.vbxHistoryOperations [this.rbnPastSessionCards]));
			w68.Position = 1;
			w68.Expand = false;
			w68.Fill = false;
			// Container child vbxHistoryOperations.Gtk.Box+BoxChild
			this.btnRefreshHistory = new Gtk.Button ();
			this.btnRefreshHistory.WidthRequest = 130;
			this.btnRefreshHistory.HeightRequest = 50;
			this.btnRefreshHistory.CanFocus = true;
			this.btnRefreshHistory.Name = "btnRefreshHistory";
			this.btnRefreshHistory.UseUnderline = true;
			this.btnRefreshHistory.Label = Mono.Unix.Catalog.GetString ("Atualizar");
			this.vbxHistoryOperations.Add (this.btnRefreshHistory);
			Gtk.Box.BoxChild w69 = ((Gtk.Box.BoxChild)(this.vbxHistoryOperations [this.btnRefreshHistory]));
			w69.PackType = Gtk.PackType.End;
			w69.Position = 2;
			w69.Expand = false;
			w69.Fill = false;
			this.vbox2.Add (this.vbxHistoryOperations);
			Gtk.Box.BoxChild w70 = ((Gtk.Box.BoxChild)(this.vbox2 [this.vbxHistoryOperations]));
			w70.Position = 1;
			w70.Expand = false;
			w70.Fill = false;
			this.vbxRight.Add (this.vbox2);
			Gtk.Box.BoxChild w71 = ((Gtk.Box.BoxChild)(this.vbxRight [this.vbox2]));
			w71.Position = 3;
			w71.Expand = false;
			w71.Fill = false;
			// Container child vbxRight.Gtk.Box+BoxChild
			this.hbxUserActions = new Gtk.VBox ();
			this.hbxUserActions.Name = "hbxUserActions";
			this.hbxUserActions.Spacing = 6;
			// Container child hbxUserActions.Gtk.Box+BoxChild
			this.btnCheckInOperation = new Gtk.Button ();
			this.btnCheckInOperation.WidthRequest = 130;
			this.btnCheckInOperation.HeightRequest = 50;
			this.btnCheckInOperation.CanFocus = true;
			this.btnCheckInOperation.Name = "btnCheckInOperation";
			// Container child btnCheckInOperation.Gtk.Container+ContainerChild
			this.evtCheckInCustomer = new Gtk.EventBox ();
			this.evtCheckInCustomer.Name = "evtCheckInCustomer";
			// Container child evtCheckInCustomer.Gtk.Container+ContainerChild
			this.vbox3 = new Gtk.VBox ();
			this.vbox3.Name = "vbox3";
			this.vbox3.Spacing = 6;
			// Container child vbox3.Gtk.Box+BoxChild
			this.label1 = new Gtk.Label ();
			this.label1.Name = "label1";
			this.label1.LabelProp = Mono.Unix.Catalog.GetString ("Registrar Entrada");
			this.vbox3.Add (this.label1);
			Gtk.Box.BoxChild w73 = ((Gtk.Box.BoxChild)(this.vbox3 [this.label1]));
			w73.Position = 0;
			w73.Fill = false;
			this.evtCheckInCustomer.Add (this.vbox3);
			this.btnCheckInOperation.Add (this.evtCheckInCustomer);
			this.hbxUserActions.Add (this.btnCheckInOperation);
			Gtk.Box.BoxChild w76 = ((Gtk.Box.BoxChild)(this.hbxUserActions [this.btnCheckInOperation]));
			w76.Position = 0;
			w76.Expand = false;
			w76.Fill = false;
			// Container child hbxUserActions.Gtk.Box+BoxChild
			this.btnBanOperation = new Gtk.Button ();
			this.btnBanOperation.WidthRequest = 130;
			this.btnBanOperation.HeightRequest = 50;
			this.btnBanOperation.CanFocus = true;
			this.btnBanOperation.Name = "btnBanOperation";
			// Container child btnBanOperation.Gtk.Container+ContainerChild
			this.evtCheckInCustomer1 = new Gtk.EventBox ();
			this.evtCheckInCustomer1.Name = "evtCheckInCustomer1";
			// Container child evtCheckInCustomer1.Gtk.Container+ContainerChild
			this.vbox4 = new Gtk.VBox ();
			this.vbox4.Name = "vbox4";
			this.vbox4.Spacing = 6;
			// Container child vbox4.Gtk.Box+BoxChild
			this.label2 = new Gtk.Label ();
			this.label2.Name = "label2";
			this.label2.LabelProp = Mono.Unix.Catalog.GetString ("Bloquear Cliente");
			this.vbox4.Add (this.label2);
			Gtk.Box.BoxChild w78 = ((Gtk.Box.BoxChild)(this.vbox4 [this.label2]));
			w78.Position = 0;
			w78.Fill = false;
			this.evtCheckInCustomer1.Add (this.vbox4);
			this.btnBanOperation.Add (this.evtCheckInCustomer1);
			this.hbxUserActions.Add (this.btnBanOperation);
			Gtk.Box.BoxChild w81 = ((Gtk.Box.BoxChild)(this.hbxUserActions [this.btnBanOperation]));
			w81.Position = 1;
			w81.Expand = false;
			w81.Fill = false;
			this.vbxRight.Add (this.hbxUserActions);
			Gtk.Box.BoxChild w82 = ((Gtk.Box.BoxChild)(this.vbxRight [this.hbxUserActions]));
			w82.Position = 5;
			w82.Expand = false;
			w82.Fill = false;
			// Container child vbxRight.Gtk.Box+BoxChild
			this.btnCancelOperation = new Gtk.Button ();
			this.btnCancelOperation.WidthRequest = 130;
			this.btnCancelOperation.HeightRequest = 50;
			this.btnCancelOperation.CanFocus = true;
			this.btnCancelOperation.Name = "btnCancelOperation";
			// Container child btnCancelOperation.Gtk.Container+ContainerChild
			this.evtCheckInCustomer2 = new Gtk.EventBox ();
			this.evtCheckInCustomer2.Name = "evtCheckInCustomer2";
			// Container child evtCheckInCustomer2.Gtk.Container+ContainerChild
			this.vbox5 = new Gtk.VBox ();
			this.vbox5.Name = "vbox5";
			this.vbox5.Spacing = 6;
			// Container child vbox5.Gtk.Box+BoxChild
			this.label3 = new Gtk.Label ();
			this.label3.Name = "label3";
			this.label3.LabelProp = Mono.Unix.Catalog.GetString ("Cancelar");
			this.vbox5.Add (this.label3);
			Gtk.Box.BoxChild w84 = ((Gtk.Box.BoxChild)(this.vbox5 [this.label3]));
			w84.Position = 0;
			w84.Fill = false;
			this.evtCheckInCustomer2.Add (this.vbox5);
			this.btnCancelOperation.Add (this.evtCheckInCustomer2);
			this.vbxRight.Add (this.btnCancelOperation);
			Gtk.Box.BoxChild w87 = ((Gtk.Box.BoxChild)(this.vbxRight [this.btnCancelOperation]));
			w87.Position = 6;
			w87.Expand = false;
			w87.Fill = false;
			w87.Padding = ((uint)(5));
			// Container child vbxRight.Gtk.Box+BoxChild
			this.btnAddCustomer = new Gtk.Button ();
			this.btnAddCustomer.WidthRequest = 130;
			this.btnAddCustomer.HeightRequest = 50;
			this.btnAddCustomer.CanFocus = true;
			this.btnAddCustomer.Name = "btnAddCustomer";
			// Container child btnAddCustomer.Gtk.Container+ContainerChild
			this.evtCheckInCustomer3 = new Gtk.EventBox ();
			this.evtCheckInCustomer3.Name = "evtCheckInCustomer3";
			// Container child evtCheckInCustomer3.Gtk.Container+ContainerChild
			this.vbox6 = new Gtk.VBox ();
			this.vbox6.Name = "vbox6";
			this.vbox6.Spacing = 6;
			// Container child vbox6.Gtk.Box+BoxChild
			this.lblButtonNewCustomer = new Gtk.Label ();
			this.lblButtonNewCustomer.Name = "lblButtonNewCustomer";
			this.lblButtonNewCustomer.LabelProp = Mono.Unix.Catalog.GetString ("Incluir Cliente");
			this.vbox6.Add (this.lblButtonNewCustomer);
			Gtk.Box.BoxChild w89 = ((Gtk.Box.BoxChild)(this.vbox6 [this.lblButtonNewCustomer]));
			w89.Position = 0;
			w89.Fill = false;
			this.evtCheckInCustomer3.Add (this.vbox6);
			this.btnAddCustomer.Add (this.evtCheckInCustomer3);
			this.vbxRight.Add (this.btnAddCustomer);
			Gtk.Box.BoxChild w92 = ((Gtk.Box.BoxChild)(this.vbxRight [this.btnAddCustomer]));
			w92.Position = 7;
			w92.Expand = false;
			w92.Fill = false;
			this.hbxRight.Add (this.vbxRight);
			Gtk.Box.BoxChild w93 = ((Gtk.Box.BoxChild)(this.hbxRight [this.vbxRight]));
			w93.Position = 0;
			w93.Expand = false;
			w93.Fill = false;
			this.hbox1.Add (this.hbxRight);
			Gtk.Box.BoxChild w94 = ((Gtk.Box.BoxChild)(this.hbox1 [this.hbxRight]));
			w94.Position = 1;
			w94.Expand = false;
			w94.Fill = false;
			this.vbxMain.Add (this.hbox1);
			Gtk.Box.BoxChild w95 = ((Gtk.Box.BoxChild)(this.vbxMain [this.hbox1]));
			w95.Position = 0;
			// Container child vbxMain.Gtk.Box+BoxChild
			this.hbox39 = new Gtk.HBox ();
			this.hbox39.Name = "hbox39";
			this.hbox39.Spacing = 6;
			// Container child hbox39.Gtk.Box+BoxChild
			this.eventbox3 = new Gtk.EventBox ();
			this.eventbox3.Name = "eventbox3";
			// Container child eventbox3.Gtk.Container+ContainerChild
			this.image185 = new Gtk.Image ();
			this.image185.Name = "image185";
			// Image loaded from a resource embedded in the running assembly, by its manifest name.
			this.image185.Pixbuf = new Gdk.Pixbuf(System.Reflection.Assembly.GetExecutingAssembly (), "AlriMex.resources.images.logo-disco-checkin.png");
			this.eventbox3.Add (this.image185);
			this.hbox39.Add (this.eventbox3);
			Gtk.Box.BoxChild w97 = ((Gtk.Box.BoxChild)(this.hbox39 [this.eventbox3]));
			w97.Position = 0;
			w97.Expand = false;
			w97.Fill = false;
			// Container child hbox39.Gtk.Box+BoxChild
			this.hbxDemoLicensePlaceholder = new Gtk.HBox ();
			this.hbxDemoLicensePlaceholder.Name = "hbxDemoLicensePlaceholder";
			this.hbxDemoLicensePlaceholder.Spacing = 6;
			// Container child hbxDemoLicensePlaceholder.Gtk.Box+BoxChild
			this.lblBio = new Gtk.Label ();
			this.lblBio.WidthRequest = 60;
			this.lblBio.Name = "lblBio";
			this.lblBio.Xalign = 0F;
			this.lblBio.UseMarkup = true;
			this.hbxDemoLicensePlaceholder.Add (this.lblBio);
			Gtk.Box.BoxChild w98 = ((Gtk.Box.BoxChild)(this.hbxDemoLicensePlaceholder [this.lblBio]));
			w98.Position = 0;
			// Container child hbxDemoLicensePlaceholder.Gtk.Box+BoxChild
			this.fixed3 = new Gtk.Fixed ();
			this.fixed3.Name = "fixed3";
			this.fixed3.HasWindow = false;
			this.hbxDemoLicensePlaceholder.Add (this.fixed3);
			Gtk.Box.BoxChild w99 = ((Gtk.Box.BoxChild)(this.hbxDemoLicensePlaceholder [this.fixed3]));
			w99.Position = 1;
			this.hbox39.Add (this.hbxDemoLicensePlaceholder);
			Gtk.Box.BoxChild w100 = ((Gtk.Box.BoxChild)(this.hbox39 [this.hbxDemoLicensePlaceholder]));
			w100.Position = 1;
			// Container child hbox39.Gtk.Box+BoxChild
			this.btnUsers = new Gtk.Button ();
			this.btnUsers.CanFocus = true;
			this.btnUsers.Name = "btnUsers";
			this.btnUsers.UseUnderline = true;
			this.btnUsers.Label = Mono.Unix.Catalog.GetString ("Utilizador");
			Gtk.Image w101 = new Gtk.Image ();
			w101.Pixbuf = new Gdk.Pixbuf(System.Reflection.Assembly.GetExecutingAssembly (), "AlriMex.resources.images.config_btn.png");
			this.btnUsers.Image = w101;
			this.hbox39.Add (this.btnUsers);
			Gtk.Box.BoxChild w102 = ((Gtk.Box.BoxChild)(this.hbox39 [this.btnUsers]));
			w102.Position = 2;
			w102.Expand = false;
			w102.Fill = false;
			// Container child hbox39.Gtk.Box+BoxChild
			this.btnConfiguration = new Gtk.Button ();
			this.btnConfiguration.CanFocus = true;
			this.btnConfiguration.Name = "btnConfiguration";
			this.btnConfiguration.UseUnderline = true;
			this.btnConfiguration.Label = Mono.Unix.Catalog.GetString ("Configurações");
			Gtk.Image w103 = new Gtk.Image ();
			w103.Pixbuf = new Gdk.Pixbuf(System.Reflection.Assembly.GetExecutingAssembly (), "AlriMex.resources.images.config_btn.png");
			this.btnConfiguration.Image = w103;
			this.hbox39.Add (this.btnConfiguration);
			Gtk.Box.BoxChild w104 = ((Gtk.Box.BoxChild)(this.hbox39 [this.btnConfiguration]));
			w104.Position = 3;
			w104.Expand = false;
			w104.Fill = false;
			// Container child hbox39.Gtk.Box+BoxChild
			this.btnExit = new Gtk.Button ();
			this.btnExit.CanFocus = true;
			this.btnExit.Name = "btnExit";
			this.btnExit.UseUnderline = true;
			this.btnExit.Label = Mono.Unix.Catalog.GetString ("Sair");
			Gtk.Image w105 = new Gtk.Image ();
			w105.Pixbuf = new Gdk.Pixbuf(System.Reflection.Assembly.GetExecutingAssembly (), "AlriMex.resources.images.exit_btn.png");
			this.btnExit.Image = w105;
			this.hbox39.Add (this.btnExit);
			Gtk.Box.BoxChild w106 = ((Gtk.Box.BoxChild)(this.hbox39 [this.btnExit]));
			w106.Position = 4;
			w106.Expand = false;
			w106.Fill = false;
			this.vbxMain.Add (this.hbox39);
			Gtk.Box.BoxChild w107 = ((Gtk.Box.BoxChild)(this.vbxMain [this.hbox39]));
			w107.Position = 1;
			w107.Expand = false;
			w107.Fill = false;
			this.eventbox1.Add (this.vbxMain);
			this.fixed1.Add (this.eventbox1);
			this.Add (this.fixed1);
			// The whole tree is made visible first; UIInitialize and the constructor later hide
			// the parts that start hidden.
			if ((this.Child != null)) {
				this.Child.ShowAll ();
			}
			this.DefaultWidth = 1024;
			this.DefaultHeight = 790;
			this.Show ();
			// Only these handlers are connected here. The rest are connected in UIBehavior and
			// UIInitialize, after the data grids exist.
			this.DeleteEvent += new Gtk.DeleteEventHandler (this.OnDeleteEvent);
			this.buttonRemoveBio.Clicked += new System.EventHandler (this.OnButtonRemoveBioClicked);
			this.radiobutton5.Toggled += new System.EventHandler (this.OnRadiobutton5Toggled);
			this.radiobutton6.Toggled += new System.EventHandler (this.OnRadiobutton6Toggled);
			// The handler names do not match the widget names: the current-session button uses
			// OnRadiobutton3Toggled and the past-session button uses OnRadiobutton4Toggled.
			this.rbnCurrentSessionCards.Toggled += new System.EventHandler (this.OnRadiobutton3Toggled);
			this.rbnPastSessionCards.Toggled += new System.EventHandler (this.OnRadiobutton4Toggled);
			this.btnUsers.Clicked += new System.EventHandler (this.OnBtnUsersClicked);
			this.btnConfiguration.Clicked += new System.EventHandler (this.OnBtnConfigurationClicked);
			this.btnExit.Clicked += new System.EventHandler (this.OnBtnExitClicked);
		}

        /// <summary>
        /// Builds the window, then prepares the fingerprint engine, screen placement, data, layout
        /// and handlers in that order. It ends by hiding the action area, asking for a user login
        /// and creating the search timer.
        /// </summary>
        public MainView(Controller.MainController controller)
            : base(Gtk.WindowType.Toplevel)
        {
            // Build must run first because every later step reads or changes its widgets.
            this.Build();
            // Replaces Build's fixed texts with translated ones before any data is shown.
            this.Translate();
            this.controller = controller;
            if (controller.captureEngine == null)
            {
                // The engine is kept on the controller, so it is initialized only when the
                // controller does not already hold one.
                controller.InitializeBio();
            }

            if (controller.captureEngine != null)
            {
                System.Console.WriteLine();
            }

            WINDOW_WIDTH = this.controller.Configuration.ScreenWidth;
            WINDOW_HEIGHT = this.controller.Configuration.ScreenHeight;
            // A configured size below 320 by 200 counts as unset: for example, a width of 0
            // becomes 1024 and a height of 150 becomes 768.
            if (WINDOW_WIDTH < 320)
            {
                WINDOW_WIDTH = 1024;
            }
            if (WINDOW_HEIGHT < 200)
            {
                WINDOW_HEIGHT = 768;
            }
            int startX = 0;
            int startY = 0;
            bool isFullScreen = false;
            // Sets WINDOW_WIDTH and WINDOW_HEIGHT again and returns the origin that centres the
            // window on the configured monitor.
            GetScreenInformation(out isFullScreen, out startX, out startY);
            this.WidthRequest = WINDOW_WIDTH;
            this.HeightRequest = WINDOW_HEIGHT;
            // Clears Build's CenterAlways so that the following Move keeps the computed
            // coordinates.
            SetPosition(WindowPosition.None);
            Move(startX, startY);
            if (isFullScreen)
            {
                Fullscreen();
            }
            // DataInitialize must come before UIInitialize, which hands customersBlacklisted to
            // the blacklist grid. UIBehavior must follow UIInitialize because it subscribes to
            // events of customersDGL, which is created there.
            DataInitialize();
            UIInitialize();
            UIBehavior();
            // Starts with the edit form visible and the search result list hidden; HandleChanged
            // swaps the two as the search text changes.
            hbxUserList.HideAll();
            // The configured background replaces the white that UIInitialize set on the same event
            // box.
            this.eventbox1.ModifyBg(Gtk.StateType.Normal, this.controller.Configuration.BackgroundColor);
            CustomerActions(false);
            lblCardTotal.Hide();
            lblCardStatus.Hide();
            this.Show();
            // Login comes after the window is shown so that the login window can be transient for
            // it.
            this.ShowUserLogin();
            // The search timer is created only here, after the handlers that enable it have
            // already been connected.
            this.timerSearchCustomers = new System.Timers.Timer(500);
            this.timerSearchCustomers.Elapsed += TimerSearchCustomers_Elapsed;
            
        }

        /// <summary>
        /// Opens the login window over this one. When the login window closes, the series combo's
        /// sensitivity is computed again for the user who logged in.
        /// </summary>
        private void ShowUserLogin()
        {
            UserLoginWT login = new UserLoginWT(this, this, 0, EmployeMovementType.NotMovement);
            login.Destroyed += (object sender, EventArgs e) =>
            {
                // Reads MainController.GlobalUser at close time, so the permission check uses
                // whoever is logged in then.
                this.SetComboSeriesSensitive();
            };
            // The login window is shown only when the global employee list has entries. Otherwise
            // it is created but never shown, and the series permission is not computed again from
            // here.
            if ((login != null) && (GlobalVars.GlobalListEmployee != null) && (GlobalVars.GlobalListEmployee.Count > 0))
            {
                login.TransientFor = this;
                login.ShowAll();
                login.GrabFocus();
            }
        }

        /// <summary>
        /// Enables series editing when permission groups are off or when the logged-in user holds
        /// either of the two series permissions; otherwise it disables the combo.
        /// </summary>
        private void SetComboSeriesSensitive()
        {
            RalnoRa.Entities.UserBE loggedUser = AlriMex.Controller.MainController.GlobalUser;
            bool canModify = false;
            if (!RalnoRa.Utils.GlobalVars.GlobalXConfigBE.OtherConfigurations.PosUsesPermissionGroups)
            {
                // With permission groups off, every user may change the series.
                canModify = true;
            }
            if (Functions.ValidatePermission(loggedUser, RalnoRa.Utils.Permission.EnableEditCardSeries)
                || Functions.ValidatePermission(loggedUser, "xdpos_chekin_modifyseries")
                || canModify)
            {
                this.comboSerie.Sensitive = true;
            }
            else
            {
                this.comboSerie.Sensitive = false;
            }
        }

        /// <summary>
        /// Runs every 500 ms on a thread-pool thread while enabled. After a keystroke timerControl
        /// is 1: the first tick only lowers it to 0 and the next one starts the search. So a search
        /// begins one to two ticks after the last change, and after Enter it begins on the next
        /// tick.
        /// </summary>
        private void TimerSearchCustomers_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (timerControl <= 0)
            {
                System.Console.WriteLine("TimerSearch is going to search!");
                // The search reads the entry text and updates widgets, so it is queued onto the
                // GTK thread instead of running on the timer thread.
                Gtk.Application.Invoke(delegate {
                    ExecuteSearchCustomer();
                });
                // Stops ticking until HandleChanged enables the timer again, and resets the
                // counter for the next round.
                timerSearchCustomers.Enabled = false;
                timerControl = 1;
            }
            else
            {
                timerControl--;
                System.Console.WriteLine("TimerControl is now: " + timerControl);
            }            
        }

        protected void OnBioProvidedEvent(System.Drawing.Bitmap result)
        {
        }

        /// <summary>
        /// Fills the three out values and, as a side effect, WINDOW_WIDTH and WINDOW_HEIGHT. In
        /// fullscreen mode the monitor's own size replaces the configured one.
        /// </summary>
        public void GetScreenInformation(out bool isFullScreen, out int startX, out int startY)
        {
            isFullScreen = controller.Configuration.UseFullScreen;
            WINDOW_WIDTH = controller.Configuration.ScreenWidth;
            WINDOW_HEIGHT = controller.Configuration.ScreenHeight;
            if (WINDOW_WIDTH < 320)
            {
                WINDOW_WIDTH = 1024;
            }
            if (WINDOW_HEIGHT < 200)
            {
                WINDOW_HEIGHT = 768;
            }
            try
            {
                // ScreenToAppear selects the monitor on the default screen. Its geometry gives
                // both the fullscreen size and the offset of that monitor within the desktop.
                Gdk.Rectangle geom = Gdk.Screen.Default.GetMonitorGeometry(controller.Configuration.ScreenToAppear);
                if (isFullScreen)
                {
                    WINDOW_WIDTH = geom.Width;
                    WINDOW_HEIGHT = geom.Height;
                }
                // Centres the window on that monitor. For example, a 1920 by 1080 monitor at left
                // 0 with a 1024 by 768 window gives startX 448 and startY 156; in fullscreen both
                // offsets are 0 plus the monitor's Left and Top.
                startX = ((geom.Width - WINDOW_WIDTH) / 2) + geom.Left;
                startY = ((geom.Height - WINDOW_HEIGHT) / 2) + geom.Top;
            }
            catch (Exception ex)
            {
                // Any failure, such as an invalid monitor index, is logged and falls back to 1024
                // by 768 at the desktop origin.
                Functions.Log(ex);
                WINDOW_WIDTH = 1024;
                WINDOW_HEIGHT = 768;
                startX = 0;
                startY = 0;
            }
        }

        /// <summary>
        /// The customer a fingerprint identified: the person's ID is the customer's number
        /// (Entity.Id); null when there is no person or no such customer.
        /// </summary>
        public Entity LoadCustomerFromMyPerson(MyPerson person)
        {
            if (person == null || GlobalVars.GlobalListEntity == null)
                return null;
            // With duplicate IDs, the entry that comes last in the global list wins.
            return GlobalVars.GlobalListEntity.LastOrDefault(customer => customer.Id == person.ID);
        }

        /// <summary>
        /// Sets every caption from the language table, looked up by numeric key. Field captions get
        /// big bold markup, while tab and button captions are plain text; lblSerie and lblSerie1
        /// share one key.
        /// </summary>
        public void Translate()
        {
            lblCard.LabelProp = "<big><b>" + Functions.Lang.Translate(13015) + "</b></big>";
            lblSerie.LabelProp = "<big><b>" + Functions.Lang.Translate(10449) + "</b></big>";
            lblSerie1.LabelProp = "<big><b>" + Functions.Lang.Translate(10449) + "</b></big>";
            lblName.LabelProp = "<big><b>" + Functions.Lang.Translate(10012) + "</b></big>";
            lblName1.LabelProp = "<big><b>" + Functions.Lang.Translate(14298) + "</b></big>";
            lblCPF.LabelProp = "<big><b>" + Functions.Lang.Translate(4308) + "</b></big>";
            lblDiscount1.LabelProp = "<big><b>" + Functions.Lang.Translate(10151) + "</b></big>";
            lblSex.LabelProp = "<big><b>" + Functions.Lang.Translate(14130) + "</b></big>";
            lblPhone.LabelProp = "<big><b>" + Functions.Lang.Translate(14522) + "</b></big>";
            lblEmail.LabelProp = "<big><b>" + Functions.Lang.Translate(14523) + "</b></big>";

            lblClientes.LabelProp = Functions.Lang.Translate(100);
            lblHistory.LabelProp = Functions.Lang.Translate(10433);
            lblCardStatus.LabelProp = "<big><b>" + Functions.Lang.Translate(14474) + "</b></big>";
            lblCardTotal.LabelProp = "<big><b>" + Functions.Lang.Translate(12252) + "</b></big>";
            radiobutton5.Label = Functions.Lang.Translate(14524);
            radiobutton6.Label = Functions.Lang.Translate(10433);
            btnUnlockUser.Label = Functions.Lang.Translate(12268);
            rbnCurrentSessionCards.Label = Functions.Lang.Translate(14525);
            rbnPastSessionCards.Label = Functions.Lang.Translate(10433);
            btnRefreshHistory.Label = Functions.Lang.Translate(27);
            label1.LabelProp = Functions.Lang.Translate(14526);
            label2.LabelProp = Functions.Lang.Translate(14527);
            label3.LabelProp = Functions.Lang.Translate(21);
            lblButtonNewCustomer.LabelProp = Functions.Lang.Translate(14528);
            btnUsers.Label = Functions.Lang.Translate(6006);
            btnConfiguration.Label = Functions.Lang.Translate(8501);
            btnExit.Label = Functions.Lang.Translate(37);
        }

        /// <summary>
        /// Records the time of each inserted character. It starts the 200 ms timer when it is
        /// stopped, or again when the search text has just reached one character.
        /// </summary>
        protected void HandleTextInserted(object o, TextInsertedArgs args)
        {
            try
            {
                ReleseTime = DateTime.Now;
                if (timerOff || (srhCustomers.entry.Text.Length == 1))
                {
                    tmr.Start();
                    timerOff = false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// On each 200 ms tick, it waits until more than 0.1 s has passed since the last insertion,
        /// then stops the timer and runs HandleChanged on the GTK thread. Typing every 50 ms keeps
        /// it waiting; a 150 ms pause fires on the next tick.
        /// </summary>
        protected void HandleElapsed(object sender, ElapsedEventArgs e)
        {
            if (DateTime.Now.Subtract(ReleseTime).TotalSeconds > 0.1)
            {
                tmr.Stop();
                Application.Invoke(delegate {
                    this.HandleChanged(null, null);   
                });                
                timerOff = true;
            }
        }

        /// <summary>
        /// Connects the search, grid, card, RG, sex and button handlers. customersDGL must already
        /// exist, so this runs after UIInitialize.
        /// </summary>
        void UIBehavior()
        {
            srhCustomers.entry.Changed += HandleChanged;
            srhCustomers.entry.KeyPressEvent += HandleKeyPressEvent;
            srhCustomersBlacklist.entry.Changed += HandleChanged2;
            customersDGL.TreeView.CursorChanged += HandleCursorChanged;
            srhHistory.entry.Changed += HandleChanged1;
            btnUnlockUser.Clicked += HandleUnlockBlockedUser;
            btnRefreshHistory.Clicked += HandleButtonRefreshHistoryClicked;
            txtBirthDate.DateChanged += HandleDateChanged;
            btnBanOperation.Clicked += OnBtnBanOperation;
            btnCheckInOperation.Clicked += OnBtnCheckInOperationClicked;
            txtCard.KeyReleaseEvent += OnTxtCardKeyReleaseEvent;
            txtCard.KeyPressEvent += OnTxtCardKeyPressEvent;
            btnCancelOperation.Clicked += OnBtnCancelSelectionClicked;
            notebook1.SwitchPage += OnNotebook1SwitchPage;
            txtVAT.KeyReleaseEvent += HandleTxtVatKeyReleaseEvent;
            txtVAT.FocusOutEvent += HandleTxtVatFocusOutEvent;
            rbnMale.Toggled += HandleToggled;
            rbnFemale.Toggled += HandleToggled1;
            btnAddCustomer.Clicked += OnBtnAddCustomerClicked;
            rbnMale.FocusInEvent += HandleChkMaleFocusIn;
            rbnFemale.FocusInEvent += HandleChkFemaleFocusIn;
            // Male is checked by default; its toggle handler unchecks Female.
            rbnMale.Active = true;
        }

        void HandleChkFemaleFocusIn(object o, Gtk.FocusInEventArgs args)
        {
        }

        void HandleChkMaleFocusIn(object o, Gtk.FocusInEventArgs args)
        {
        }

        /// <summary>
        /// Runs ReadCard on Tab key presses. The release handler also matches Tab, so a single Tab
        /// keystroke reaches ReadCard on both press and release.
        /// </summary>
        protected void OnTxtCardKeyPressEvent(object o, KeyPressEventArgs args)
        {
            if ((args.Event.Key == Gdk.Key.Tab) || (args.Event.Key == Gdk.Key.KP_Tab) || (args.Event.Key == Gdk.Key.Key_3270_BackTab))
            {
                ReadCard();
            }
        }

        void HandleKeyPressEvent(object o, KeyPressEventArgs args)
        {
            if (args.Event.Key == Gdk.Key.Escape)
            {
                // Escape empties the customer search box.
                srhCustomers.Value = "";
            }
        }

        void HandleFocusInEvent(object o, Gtk.FocusInEventArgs args)
        {
        }

        /// <summary>
        /// Checking Female unchecks Male. Unchecking Female does nothing, so both boxes can end up
        /// off.
        /// </summary>
        void HandleToggled1(object sender, EventArgs e)
        {
            if (rbnFemale.Active)
            {
                rbnMale.Active = false;
            }
        }

        /// <summary>
        /// Checking Male unchecks Female, the mirror of HandleToggled1.
        /// </summary>
        void HandleToggled(object sender, EventArgs e)
        {
            if (rbnMale.Active)
            {
                rbnFemale.Active = false;
            }
        }

        void HandleTxtVatFocusOutEvent(object o, Gtk.FocusOutEventArgs args)
        {
            // Leaving the RG field warns if another customer already has that RG.
            VerifyRG();
        }

        /// <summary>
        /// Compares rg by exact, case-sensitive equality against IdentificationNumber and returns
        /// the last match, or null. Only rows in the current search grid are checked, so an RG held
        /// by a customer absent from the latest search result is not found.
        /// </summary>
        Entity FindCustomerByVat(string rg)
        {
            SimpleEntity simple = customersDGL.DocumentList.Where(o => string.Equals(o.IdentificationNumber, rg)).LastOrDefault();
            if(simple != null)
            {
                return simple.Entity;
            }
            return null;
        }

        /// <summary>
        /// Only warns, naming the customer that holds the same RG; it does not clear the field or
        /// block a save.
        /// </summary>
        public void VerifyRG()
        {
            Entity rgUser = FindCustomerByVat(txtVAT.Value);
            if (rgUser != null)
            {
                UIUtils.ShowMessageDialog(this, Functions.Lang.Translate(14516) + rgUser.Name);
            }
        }

        void HandleTxtVatKeyReleaseEvent(object o, KeyReleaseEventArgs args)
        {
            // Accepts the Return, ISO, keypad and 3270 Enter keys, so any Enter key variant
            // triggers the check.
            if ((args.Event.Key == Gdk.Key.Key_3270_Enter) || (args.Event.Key == Gdk.Key.Return) || (args.Event.Key == Gdk.Key.ISO_Enter) || (args.Event.Key == Gdk.Key.KP_Enter))
            {
                VerifyRG();
            }
        }

        void HandleDateChanged(DateTime date)
        {
            ShowCustomerAgeYears(date);
        }

        /// <summary>
        /// Shows the age next to the birth date, in bold red below 18 and in normal black
        /// otherwise. Placeholder dates with year 1000 or lower are skipped, and then the label
        /// keeps its previous text.
        /// </summary>
        private void ShowCustomerAgeYears(DateTime date)
        {
            int age = GetYearsByDate(date);
            if (date.Year > 1000 && age >= 0)
            {
                lblAgeLessThan18.Text = "(" + age + " " + Functions.Lang.Translate(14517) + ")";
                if (age < 18)
                {
                    lblAgeLessThan18.ModifyFont(Pango.FontDescription.FromString("Bold 13"));
                    lblAgeLessThan18.ModifyFg(Gtk.StateType.Normal, new Gdk.Color (255, 0, 0));
                }
                else
                {
                    lblAgeLessThan18.ModifyFont(Pango.FontDescription.FromString("13"));
                    lblAgeLessThan18.ModifyFg(Gtk.StateType.Normal, new Gdk.Color(0, 0, 0));
                }
                lblAgeLessThan18.ShowAll();
            }
        }

        /// <summary>
        /// Counts whole years by adding the elapsed span to the first day of year 1 and taking that
        /// year minus one. For example, a date ten days ago lands in year 1 and gives 0, while a
        /// date just over eighteen years ago lands in year 19 and gives 18. Present or future dates
        /// give 0.
        /// </summary>
        private int GetYearsByDate(DateTime date)
        {
            int age = 0;
            if (DateTime.Now > date)
            {
                DateTime age1 = new DateTime(1, 1, 1);
                DateTime age2 = age1 + (DateTime.Now - date);
                age = age2.Year - 1;
            }
            return age;
        }

        void HandleButtonRefreshHistoryClicked(object sender, EventArgs e)
        {
            // Selecting current-session may first load the cached list through
            // OnRadiobutton3Toggled; the next line then reloads with viaCache false.
            rbnCurrentSessionCards.Active = true;
            customersHistoryDGL.ModifyList(RetrieveCardHistories(false));
        }

        void HandleChangeCardClicked(object sender, EventArgs e)
        {
            // SelectedRow is negative when no history row is selected; the handler then shows a
            // message and stops.
            if (customersHistoryDGL.SelectedRow < 0)
            {
                UIUtils.ShowMessageDialog(this, Functions.Lang.Translate(14519));
                return;
            }
        }

        /// <summary>
        /// Ends the selected ban, but only when radiobutton6 (the past-ban history) is not selected
        /// and a row is selected. The ban's EndDate is set to now before UnBanCustomer, then the
        /// grid reloads the current bans and rebinds.
        /// </summary>
        void HandleUnlockBlockedUser(object sender, EventArgs e)
        {
            if (!radiobutton6.Active)
            {
                if (customersBlacklistedDGL.SelectedRow >= 0)
                {
                    try
                    {
                        CustomerBlacklistBE selectedBlacklistObject = customersBlacklistedDGL.GetSelectedDocument();
                        selectedBlacklistObject.EndDate = DateTime.Now;
                        controller.Database.CustomersBlacklistModel.UnBanCustomer(selectedBlacklistObject);
                        customersBlacklistedDGL.ModifyList(RetrieveBlacklistedCustomers(false));
                        customersBlacklistedDGL.ReConnectData();
                    }
                    catch (InvalidCustomerKeyIdException)
                    {
                        // Each model failure maps to its own translated message; the grid is not
                        // reloaded in that case.
                        UIUtils.ShowMessageDialog(this, Functions.Lang.Translate(14510));
                    }
                    catch (CustomerBlacklistOperationException)
                    {
                        UIUtils.ShowMessageDialog(this, Functions.Lang.Translate(14520));
                    }
                }
                else
                {
                    UIUtils.ShowMessageDialog(this, "Por favor selecione um registo na tabela de bloqueios.");
                }
            }
        }

        /// <summary>
        /// Builds a key from the first half of each word of the name, and appends the lowest free
        /// number when the result is already taken. "Maria Silva" gives "Ma" plus "Si", so "MaSi";
        /// if that exists, "MaSi1" and then "MaSi2" are tried.
        /// </summary>
        void HandleAutomaticKeyIdGenerator(object sender, EventArgs e)
        {
            txtId.entry.Text = "";
            string keyId = txtName.entry.Text;
            string currentName = "";
            if (!keyId.Contains(" "))
            {
                // A single word yields half its characters without a uniqueness check: "Pedro"
                // (length 5, half 2) gives "Pe".
                txtId.entry.Text = keyId.Substring(0, keyId.Length / 2);
                return;
            }
            foreach (string uniqueName in keyId.Split(' '))
            {
                currentName += uniqueName.Substring(0, uniqueName.Length / 2);
            }

            // Uniqueness is checked against the cloned customers list that DataInitialize builds.
            if (customers.Where(o => o.KeyId.Equals(currentName)).LastOrDefault() != null)
            {
                int equalKeyIdIndicator = 1;
                while (customers.Where(o => o.KeyId.Equals(currentName + equalKeyIdIndicator)).LastOrDefault() != null)
                {
                    equalKeyIdIndicator++;
                }
                currentName += equalKeyIdIndicator;
            }
            txtId.entry.Text = currentName;
        }

        /// <summary>
        /// Filters the current bans by customer-name prefix, ignoring case through ToUpper. The
        /// list is fetched again on every keystroke.
        /// </summary>
        void HandleChanged2(object sender, EventArgs e)
        {
            string currentSearchText = srhCustomersBlacklist.entry.Text.ToUpper();

            customersBlacklistedDGL.ModifyList(RetrieveBlacklistedCustomers(false).Where(obj => obj.CustomerName.ToUpper().StartsWith(currentSearchText)).ToList());
        }

        /// <summary>
        /// Same prefix filter for the history grid, fetched with viaCache true and narrowed by
        /// RetrieveCardHistories to the loaded customer if there is one.
        /// </summary>
        void HandleChanged1(object sender, EventArgs e)
        {
            customersHistoryDGL.ModifyList(RetrieveCardHistories(true).Where(obj => obj.CustomerName.ToString().ToUpper().StartsWith(srhHistory.entry.Text.ToUpper())).ToList());
        }

        /// <summary>
        /// Runs when a search result row is selected. It switches back to the form, loads the
        /// customer's cards through LoadCard, and shows all of their numbers in txtCard.
        /// </summary>
        void HandleCursorChanged(object sender, EventArgs e)
        {
            vbxNewUser.ShowAll();
            hbxUserList.HideAll();
            if (addNewUserEnabled)
            {
                addNewUserEnabled = false;
                // Leaves new-customer mode and restores the add button's fixed label.
                lblButtonNewCustomer.Text = "Incluir Cliente";
            }
            // Takes the grid's selected row as the customer; the cards are looked up by its KeyId.
            Entity selectedCustomer = customersDGL.GetSelectedDocument().Entity;
            try
            {
                int[] cardsNumbers = controller.Database.CardsModel.GetCustomerCardNumber(selectedCustomer.KeyId);

                // Each LoadCard call fills the form from that card, so with several cards the last
                // one's owner, series and status stay on screen.
                for (int i = 0; i < cardsNumbers.Length; i++)
                {
                    LoadCard(cardsNumbers[i]);
                }

                // With no cards nothing is loaded into the form here; only the exception path
                // below calls LoadCustomer directly.
                if (cardsNumbers.Length != 0)
                {
                    if (cardsNumbers.Length > 1)
                    {
                        txtCard.Value = "";
                        for (int i = 0; i < cardsNumbers.Length; i++)
                        {
                            txtCard.Value += cardsNumbers[i] + "->";
                        }

                        // For cards 12 and 34 the loop builds "12->34->" and the trailing arrow is
                        // cut, leaving "12->34".
                        txtCard.Value = txtCard.Value.Remove(txtCard.Value.Length - 2, 2);
                    }
                    else
                    {
                        txtCard.Value = cardsNumbers[0].ToString();
                    }
                    // Check-in is disabled because this customer already holds a card.
                    btnCheckInOperation.Sensitive = false;
                }
            }
            catch (Exception)
            {
                // Any failure in the card lookup still shows the customer, with the card fields
                // cleared by LoadCard(-1).
                LoadCustomer(selectedCustomer);
                LoadCard(-1);
            }
            srhCustomers.Value = "";
            CustomerActions(true);
            addNewUserEnabled = false;
            // Focus moves to the card entry so that a card can be read next.
            this.Focus = txtCard.entry;
        }

        /// <summary>
        /// Swaps between the form and the result list as the search text changes. Blank text stops
        /// the search timer and shows the form. Any other text resets the tick count and enables
        /// the timer, so the actual search runs later from TimerSearchCustomers_Elapsed.
        /// </summary>
        void HandleChanged(object sender, EventArgs e)
        {
            btnAddCustomer.HideAll();
            if (string.IsNullOrWhiteSpace(srhCustomers.entry.Text))
            {
                isUserSearching = false;
                this.timerSearchCustomers.Enabled = false;
                timerControl = 1;

				vbxNewUser.ShowAll();
				hbxUserList.HideAll();
                btnCancelOperation.HideAll();
                btnAddCustomer.ShowAll();
            }
            else
            {
                isUserSearching = true;
                timerControl = 1;
                this.timerSearchCustomers.Enabled = true;


				vbxNewUser.HideAll();
				hbxUserList.ShowAll();
                btnCancelOperation.ShowAll();
                
            }
        }

        /// <summary>
        /// Filters the global customer list on a BackgroundWorker and posts the matching rows to
        /// customersDGL on the GTK thread. searchControl keeps at most one worker running at a
        /// time.
        /// </summary>
        private void ExecuteSearchCustomer()
        {
            if(searchControl)
            {
                return;
            }

            searchControl = true;
            if ((GlobalVars.GlobalListEntity != null) && (GlobalVars.GlobalListEntity.Count > 0))
            {
                // The search text is read here on the GTK thread and captured, because the worker
                // must not touch widgets.
                string currentSearchText = srhCustomers.entry.Text.ToUpper();

                BackgroundWorker bw = new BackgroundWorker();
                bw.DoWork += delegate (object sender, DoWorkEventArgs args)
                {
                    // A row matches when any test passes: the name contains the text (if
                    // SearchByName), the mobile phone starts with it (if SearchByTelephone), or
                    // the RG starts with it (if SearchByVat). The card number containing it or Vat
                    // starting with it always count. Inactive customers are excluded. For example,
                    // "12" matches card 312 and a Vat starting with "12".
                    List<SimpleEntity> tmpList = GlobalVars.GlobalListEntity.Where(obj => ((controller.Configuration.SearchByName ? RalnoRa.Utils.StringUtils.Contains(obj.Name, currentSearchText, StringComparison.OrdinalIgnoreCase)
                                                                                                    : false) ||
                                                                                                (controller.Configuration.SearchByTelephone ? (obj.MobilePhone1 != null) && obj.MobilePhone1.StartsWith(currentSearchText, StringComparison.OrdinalIgnoreCase)
                                                                                                    : false) ||
                                                                                                (controller.Configuration.SearchByVat ? (obj.IdentificationNumber != null) && obj.IdentificationNumber.StartsWith(currentSearchText, StringComparison.OrdinalIgnoreCase)
                                                                                                    : false) ||
                                                                                                obj.CustomerCardNumber.ToString().Contains(currentSearchText) ||
                                                                                                obj.Vat.StartsWith(currentSearchText, StringComparison.OrdinalIgnoreCase)) && !obj.Inactive)
                                                                                .Select(x => new SimpleEntity()
                                                                                {
                                                                                    KeyId = x.KeyId,
                                                                                    Name = x.Name,
                                                                                    Vat = x.Vat,
                                                                                    IdentificationNumber = x.IdentificationNumber,
                                                                                    Entity = x
                                                                                }).ToList();

                    // Grid updates go back to the GTK thread. An empty result shows the add
                    // button, so the search text can become a new customer.
                    Gtk.Application.Invoke(delegate
                    {
                        customersDGL.ModifyList(tmpList);
                        if (customersDGL.DocumentList.Count == 0)
                        {
                            btnAddCustomer.ShowAll();
                        }
                        else
                        {
                            btnAddCustomer.HideAll();
                        }
                    });
                };

                bw.RunWorkerCompleted += delegate (object sender, RunWorkerCompletedEventArgs args)
                {
                    // The flag is cleared when the worker finishes, which allows the next
                    // timer-driven search.
                    searchControl = false;
                };

                bw.RunWorkerAsync();
            }
            else
            {
                // With no customers in memory there is nothing to search, and the flag is released
                // at once.
                searchControl = false;
            }
        }

        /// <summary>
        /// Sizes every region from WINDOW_WIDTH and WINDOW_HEIGHT, creates the three data grids,
        /// applies colours and fonts, and hides the panels that start hidden. It needs
        /// customersBlacklisted from DataInitialize and the series list on the controller.
        /// </summary>
        void UIInitialize()
        {
            this.eventbox1.WidthRequest = WINDOW_WIDTH;
            this.eventbox1.HeightRequest = WINDOW_HEIGHT;
            this.eventbox1.ModifyBg(Gtk.StateType.Normal, new Gdk.Color(255, 255, 255));
            this.vbxMain.WidthRequest = WINDOW_WIDTH;
            this.vbxMain.HeightRequest = WINDOW_HEIGHT;
            this.Decorated = false;
            // Proportions at 1024 by 768: the left area is 768 wide and the right column 215, the
            // logo is 210 by 115, and each grid is 568 tall.
            int boxWidth = (int)(WINDOW_WIDTH * 0.75);
            this.hbxLeft.WidthRequest = boxWidth;
            this.hbxRight.WidthRequest = (int)(WINDOW_WIDTH * 0.21);
            this.txtCard.WidthRequest = (int)(WINDOW_WIDTH * 0.21);
            int defaultPictureWidth = (int)(WINDOW_WIDTH * 0.21) - 5;
            int defaultPictureHeight = (int)(WINDOW_HEIGHT * 0.15);
            this.table3.WidthRequest = (int)(WINDOW_WIDTH * 0.21) + 13;
            this.fxdLogo.WidthRequest = defaultPictureWidth;
            this.fxdLogo.HeightRequest = defaultPictureHeight;
            this.eventbox3.ModifyBg(Gtk.StateType.Normal, new Gdk.Color(255, 255, 255));
            // Fills the logo box with the configured boxes colour before the picture is placed on
            // it.
            SkinUtilsUI.Background.SetFixedBackgroundColor(this.fxdLogo, defaultPictureWidth, defaultPictureHeight, controller.Configuration.BoxesColor);
            string pictureFile = "";
            // Uses the configured logo file when it exists and the embedded no-picture image
            // otherwise.
            if (File.Exists(controller.Configuration.LogoURI))
            {
                pictureFile = controller.Configuration.LogoURI;
            }
            else
            {
                pictureFile = "AlriMex.resources.images.no_picture.gif";
            }
            // Placed 20 pixels from the left and scaled to the remaining width.
            this.fxdLogo.Put(UIUtils.GenerateImage(pictureFile, (defaultPictureWidth - 20), defaultPictureHeight), 20, 0);

            // At 1024 by 768, the customer picture is 222 by 360; LoadCustomerPicture and
            // ClearCustomerPicture later scale every picture to this size.
            int defaultImageCustomerWidth = (int)(boxWidth * 0.29);
            int defaultImageCustomerHeight = (int)(WINDOW_HEIGHT * 0.47);
            this.hbxNewUser.HeightRequest = (int)(WINDOW_HEIGHT * 0.47) + 10;
            // Each of the three tab labels gets a third of the left area less 13, which is 243 at
            // width 1024.
            int optionWidth = (boxWidth / 3) - 13;
            this.lblHistory.WidthRequest = optionWidth;
            this.lblClientes.WidthRequest = optionWidth;
            this.lblBlackList.WidthRequest = optionWidth;

            this.imgCustomerPicture = new Gtk.Image();
            this.imgCustomerPicture.HeightRequest = defaultImageCustomerHeight;
            // The no-picture image is the starting picture; its scaled size fixes the size of
            // every later customer picture.
            Pixbuf picture = new Pixbuf(System.Reflection.Assembly.GetExecutingAssembly(), @"AlriMex.resources.images.no_picture.gif");
            this.imgCustomerPicture.Pixbuf = picture.ScaleSimple(defaultImageCustomerWidth, defaultImageCustomerHeight, InterpType.Bilinear);
            Gtk.EventBox evtCustomerPicture = new Gtk.EventBox();
            evtCustomerPicture.WidthRequest = defaultImageCustomerWidth;
            evtCustomerPicture.HeightRequest = defaultImageCustomerHeight;
            // VisibleWindow false lets the event box catch clicks for the picture selector without
            // painting a background of its own.
            evtCustomerPicture.VisibleWindow = false;
            (evtCustomerPicture).ButtonPressEvent += HandleButtonSelectPicturePressEvent;
            
            // Registers a GTK rc style with wide scrollbar sliders for every widget whose path
            // matches the name ScroolBarLarge, which the three grids take below.
            Gtk.Rc.ParseString("style 'ScroolBarLarge' = 'default' {GtkScrollbar   ::trough_border     = 0 GtkScrollbar   ::min_slider_length = 24 GtkScrollbar   ::slider_width  = 30 GtkScrollbar   ::stepper_size = 0 } widget  '*ScroolBarLarge*' style 'ScroolBarLarge');");
            // Each column spec is a comma-separated header, bound property, alignment and width;
            // KeyId and Name are the SimpleEntity fields that ExecuteSearchCustomer fills.
            customersDGL = new DataGridList<SimpleEntity>(new List<SimpleEntity>(), new string[] {"ID,KeyId,right,100", "Nome,Name,left,400"});
            customersDGL.Name = "ScroolBarLarge";
            customersDGL.WidthRequest = boxWidth;
            customersDGL.HeightRequest = WINDOW_HEIGHT - 200;
            customersDGL.SetBackgroundColor(new Gdk.Color(255, 255, 255));
            customersDGL.SetScrollBarPolicy(PolicyType.Automatic, PolicyType.Automatic);
            customersDGL.SetTextFont("Bold 13");
            customersDGL.SetTextMargin(40);
            this.hbxUserList.PackStart(customersDGL);
            // The history grid starts with the uncached session card list, narrowed by the current
            // customer.
            customersHistoryDGL = new DataGridList<SaleZoneAreaObjectBE>(RetrieveCardHistories(false), new string[] {Functions.Lang.Translate(12271) + ",Id,right, 50", Functions.Lang.Translate(14408) + ",LoginDateTimeString, right, 55", "Id,CustomerKeyId,right, 100", Functions.Lang.Translate(103) + ",CustomerName,left, 180", Functions.Lang.Translate(14239) + ",TotalString,right, 100", Functions.Lang.Translate(14407) + ",LoginDateDateString, right, 125", Functions.Lang.Translate(14544) + ",StatusReference,left,50"});
            customersHistoryDGL.Name = "ScroolBarLarge";
            customersHistoryDGL.WidthRequest = boxWidth;
            customersHistoryDGL.HeightRequest = WINDOW_HEIGHT - 200;
            customersHistoryDGL.SetTextFont("Bold 13");
            customersHistoryDGL.SetTextMargin(40);
            customersHistoryDGL.SetBackgroundColor(new Gdk.Color(255, 255, 255));
            customersHistoryDGL.SetScrollBarPolicy(PolicyType.Automatic, PolicyType.Automatic);
            this.vbxHistory.PackStart(customersHistoryDGL);
            // Built from customersBlacklisted, which DataInitialize filled before this method ran.
            customersBlacklistedDGL = new DataGridList<CustomerBlacklistBE>(customersBlacklisted, new string[] {"ID,CustomerKeyId,left, 100", Functions.Lang.Translate(103) + ",CustomerName,left, 300", Functions.Lang.Translate(14529) + ",StartDateString, right, 170", Functions.Lang.Translate(14529) + ",EndDateString, right, 150", Functions.Lang.Translate(14530) + ",Reason,left,600"});
            customersBlacklistedDGL.Name = "ScroolBarLarge";
            customersBlacklistedDGL.WidthRequest = boxWidth;
            customersBlacklistedDGL.HeightRequest = WINDOW_HEIGHT - 200;
            customersBlacklistedDGL.SetScrollBarPolicy(PolicyType.Automatic, PolicyType.Automatic);
            customersBlacklistedDGL.SetTextFont("Bold 13");
            customersBlacklistedDGL.SetTextMargin(40);
            customersBlacklistedDGL.SetBackgroundColor(new Gdk.Color(255, 255, 255));
            this.vbxBlacklistedCustomers.PackStart(customersBlacklistedDGL);
            Gtk.Rc.ParseString("style 'ScroolBarLarge' = 'default' {GtkScrollbar   ::trough_border     = 0 GtkScrollbar   ::min_slider_length = 24 GtkScrollbar   ::slider_width  = 30 GtkScrollbar   ::stepper_size = 0 }  widget  '*ScroolBarLarge*' style 'ScroolBarLarge');");
            ChangeLabelColor(lblCard);
            ChangeLabelColor(lblId);
            ChangeLabelColor(lblName);
            ChangeLabelColor(lblObs);
            ChangeLabelColor(lblPhone);
            ChangeLabelColor(lblSerie);
            ChangeLabelColor(lblDiscount1);
            ChangeLabelColor(lblEmail);
            lblCardStatus.ModifyFont(Pango.FontDescription.FromString("Bold 25"));
            lblCardTotal.ModifyFont(Pango.FontDescription.FromString("Bold 15"));
            // With the on-screen keyboard turned off in configuration, every text field and all
            // three search boxes lose it.
            if (!controller.Configuration.KeyboardEnabled)
            {
                txtId.KeyboardEnabled = false;
                txtMobile.KeyboardEnabled = false;
                txtCreditLimit.KeyboardEnabled = false;
                txtObs.KeyboardEnabled = false;
                txtName.KeyboardEnabled = false;
                txtEmail.KeyboardEnabled = false;
                txtVAT.KeyboardEnabled = false;
                this.srhCustomers.KeyboardEnabled = false;
                this.srhHistory.KeyboardEnabled = false;
                this.srhCustomersBlacklist.KeyboardEnabled = false;
            }

            Gdk.Colormap colormap = this.btnAddCustomer.Colormap;      //Get Colormap
            Gdk.Color backColor = new Gdk.Color(0, 0, 0);             //New GDK color
            colormap.AllocColor(ref backColor, true, true);                 //Allocate color
            Gtk.Style style = this.btnAddCustomer.Style.Copy();       //Copy current style
            this.btnAddCustomer.Style = style;
            // The key field is never edited by hand; the add and load paths fill it.
            txtId.Sensitive = false;
            // In demo mode a translated tag is appended next to lblBio.
            if (SolroMex.IsDemo)
            {
                hbxDemoLicensePlaceholder.PackStart(new Gtk.Label("[" + Functions.Lang.Translate(14470) + "]") { Xalign = 0.0f });
            }
            // ShowAll comes before the hides that follow; in the opposite order it would show
            // those panels again.
            ShowAll();
            vbxLocksOperations.HideAll();
            SetCustomersHistoryOperationsVisibility(false);
            evtCheckInCustomer.ModifyBg(Gtk.StateType.Normal, new Gdk.Color(0, 255, 0));
            evtCheckInCustomer1.ModifyBg(Gtk.StateType.Normal, new Gdk.Color(0, 255, 0));
            evtCheckInCustomer2.ModifyBg(Gtk.StateType.Normal, new Gdk.Color(0, 255, 0));
            evtCheckInCustomer3.ModifyBg(Gtk.StateType.Normal, new Gdk.Color(0, 0, 255));
            lblButtonNewCustomer.ModifyFg(Gtk.StateType.Normal, new Gdk.Color(255, 255, 255));
            lblButtonNewCustomer.ModifyFont(Pango.FontDescription.FromString("Bold"));
            srhCustomers.entry.HasFocus = true;
            // Enter in the search box sets the tick count to 0, so the next search-timer tick runs
            // the search without waiting for a quiet tick.
            srhCustomers.KeyReleaseEvent += delegate (object o, KeyReleaseEventArgs args) {
                if ((args.Event.Key == Gdk.Key.KP_Enter) || (args.Event.Key == Gdk.Key.Return))
                {
                    timerControl = 0;
                }
            };
            btnCancelOperation.HideAll();
            lblAgeLessThan18.ModifyFont(Pango.FontDescription.FromString("Bold 12"));
            // The series list is loaded, then the placeholder row is selected.
            LoadComboSerie();
            this.comboSerie.Active = 0;
        }

        /// <summary>
        /// Opens the image selector; the chosen path is kept for the next save and shown at once in
        /// the picture box.
        /// </summary>
        private void HandleButtonSelectPicturePressEvent(object o, ButtonPressEventArgs args)
        {
            AlriMex.ImageSelectorDG evt = new AlriMex.ImageSelectorDG(this);
            evt.SelectButtonClicked += delegate (object sender, EventArgs e)
            {
                customerSelectedPicture = evt.GetImagePath();
                this.LoadCustomerPicture(customerSelectedPicture);
            };
            evt.ShowAll();
        }

        

        public void SetCustomersHistoryOperationsVisibility(bool visible)
        {
            if (visible)
            {
                vbxHistoryOperations.ShowAll();
            }
            else
            {
                vbxHistoryOperations.HideAll();
            }
        }

        /// <summary>
        /// The colour comes from the controller singleton's configuration rather than from the
        /// controller field.
        /// </summary>
        void ChangeLabelColor(Gtk.Label label)
        {
            label.ModifyFg(Gtk.StateType.Normal, AlriMex.Controller.MainController.Singleton.Configuration.BoxesColor);
        }

        /// <summary>
        /// Rebuilds the cloned customer list from global memory and reloads the current bans. The
        /// add path calls it again after every click, so new customers are picked up.
        /// </summary>
        public void DataInitialize()
        {
            customers = new List<Entity>();
            if ((GlobalVars.GlobalListEntity != null) && (GlobalVars.GlobalListEntity.Count > 0))
            {
                for (int i = 0; i < GlobalVars.GlobalListEntity.Count; i++)
                {
                    customers.Add(GlobalVars.GlobalListEntity[i].Clone());
                }
            }

            customersBlacklisted = RetrieveBlacklistedCustomers(false);
            customerSelectedPicture = "";
        }

        /// <summary>
        /// With all true it returns every blacklist record. Otherwise it returns only those whose
        /// EndDate formats to the fixed sentinel date in the comparison, meaning the ban has not
        /// been ended.
        /// </summary>
        public List<CustomerBlacklistBE> RetrieveBlacklistedCustomers(bool all)
        {
            List<CustomerBlacklistBE> list;
            if (all)
            {
                list = controller.Database.CustomersBlacklistModel.GetAllBlacklistedCustomers(true).ToList();
            }
            else
            {
                list = controller.Database.CustomersBlacklistModel.GetAllBlacklistedCustomers(true).Where(o => o.EndDate.ToString("yyyy-MM-dd").Equals("1900-01-01")).ToList();
            }
            if (list == null)
            {
                list = new List<CustomerBlacklistBE>();
                btnUnlockUser.Hide();
            }
            return list;
        }

        /// <summary>
        /// Returns the present-session cards, narrowed to the loaded customer's cards or, with no
        /// customer, to cards that have a non-blank owner key.
        /// </summary>
        private List<SaleZoneAreaObjectBE> RetrieveCardHistories(bool viaCache)
        {
            List<SaleZoneAreaObjectBE> list = controller.Database.CardsModel.GetPresentSessionCards(viaCache);
            if (currentCustomer != null)
            {
                list = list.Where(o => o.CustomerKeyId == currentCustomer.KeyId).ToList();
            }
            else
            {
                list = list.Where(o => o.CustomerKeyId != null && !o.CustomerKeyId.Trim().Equals("")).ToList();
            }
            if (list == null)
            {
                list = new List<SaleZoneAreaObjectBE>();
                SetCustomersHistoryOperationsVisibility(false);
            }
            return list;
        }

        /// <summary>
        /// Sets currentCustomer and copies its fields into the form. With null it clears the form,
        /// but only outside new-customer mode, so a half-filled new customer survives card reads
        /// and resets.
        /// </summary>
        private void LoadCustomer(Entity customer)
        {
            currentCustomer = customer;
            if (customer != null)
            {
                txtName.Value = customer.Name;
                txtEmail.Value = customer.ContactEmail;
                txtObs.Value = customer.Obs;
                txtMobile.Value = customer.MobilePhone1;
                txtId.Value = customer.KeyId;
                // Gender true means female; the save path writes rbnFemale.Active into it.
                if (customer.Gender)
                {
                    rbnFemale.Active = true;
                }
                else
                {
                    rbnMale.Active = true;
                }
                txtBirthDate.Date = customer.DateOfBirth;
                txtVAT.Value = customer.IdentificationNumber;
                txtCPF.Value = customer.Vat;
                txtCreditLimit.Value = customer.LimitCredit.ToString();
                ShowCustomerAgeYears(customer.DateOfBirth);
                // The picture is used only when the path is set and the file exists; otherwise the
                // placeholder is shown.
                if (customer.PicturePath != null && !customer.PicturePath.Equals("") && File.Exists(customer.PicturePath))
                {
                    this.LoadCustomerPicture(customer.PicturePath);
                }
                else
                {
                    ClearCustomerPicture();
                }
                if (!string.IsNullOrEmpty(customer.BioGuid))
                {
                    buttonRemoveBio.Sensitive = true;
                }
                else
                {
                    buttonRemoveBio.Sensitive = false;
                }
                ShowUserOperationsButtons(true);
                // While a customer is loaded the add button stays disabled until the form is
                // reset.
                btnAddCustomer.Sensitive = false;
            }
            else
            {
                if (!addNewUserEnabled)
                {
                    ShowUserOperationsButtons(false);
                    txtId.Value = "";
                    txtName.Value = "";
                    txtEmail.Value = "";
                    txtObs.Value = "";
                    txtMobile.Value = "";
                    txtVAT.Value = "";
                    txtCPF.Value = "";
                    rbnMale.Active = false;
                    rbnFemale.Active = false;
                    // Decimal zero with scale 2, so the field shows two decimal places of zero in
                    // the current culture's format.
                    txtCreditLimit.Value = new decimal(0, 0, 0, false, 2).ToString();
                    // The year-1 date counts as empty for ShowCustomerAgeYears and for the
                    // birth-date requirement.
                    txtBirthDate.Date = new DateTime(1, 1, 1);
                    ClearCustomerPicture();
                    lblAgeLessThan18.HideAll();
                    imgCustomerPicture.Pixbuf.Dispose();
                    srhCustomers.entry.Text = "";
                    btnAddCustomer.Sensitive = true;
                    ShowUserOperationsButtons(false);
                    buttonRemoveBio.Sensitive = false;
                    vbxCustomerUsageDetails.HideAll();
                }
            }
        }

        /// <summary>
        /// Scales the image file to the picture box's current pixbuf size, then frees the old
        /// pixbuf before replacing it.
        /// </summary>
        private void LoadCustomerPicture(string picturePath)
        {
            Pixbuf tmpPic = new Pixbuf(picturePath);
            Pixbuf myPicture = tmpPic.ScaleSimple(imgCustomerPicture.Pixbuf.Width, imgCustomerPicture.Pixbuf.Height, InterpType.Bilinear);
            imgCustomerPicture.Pixbuf.Dispose();
            imgCustomerPicture.Pixbuf = myPicture;
        }

        /// <summary>
        /// Rebuilds the combo's text renderer and model. Row 0 is a translated placeholder and each
        /// series follows as "Id-Name": series Id 3 named VIP becomes row 1, "3-VIP". Clear removes
        /// the renderer the text combo was built with, so the text is drawn only once.
        /// </summary>
        private void LoadComboSerie()
        {
            comboSerie.Clear();
            Gtk.CellRendererText cell;
            cell = new CellRendererText();
            comboSerie.PackStart(cell, false);
            comboSerie.AddAttribute(cell, "text", 0);
            ListStore liststore = new ListStore(typeof(string));
            liststore.AppendValues(Functions.Lang.Translate(12333));
            for (int i = 0; i < controller.Series.Count; i++)
            {
                liststore.AppendValues(controller.Series[i].Id.ToString() + "-" + controller.Series[i].Name);
            }
            comboSerie.Model = liststore;
        }

        /// <summary>
        /// Shuts the application down. RetVal true tells GTK the delete event was handled, so GTK
        /// does not destroy the window itself.
        /// </summary>
        protected void OnDeleteEvent(object sender, Gtk.DeleteEventArgs a)
        {
            RalnoRa.Utils.Shutdown.Now(false);
            Gtk.Application.Quit();
            a.RetVal = true;
        }

        protected void OnBtnExitClicked(object sender, EventArgs zze)
        {
            // Exit reuses the window-close path with a fresh event argument object.
            OnDeleteEvent(null, new DeleteEventArgs());
        }

        protected void OnBtnConfigurationClicked(object sender, EventArgs e)
        {
            ConfigurationView view = new ConfigurationView(this, controller);
            view.ShowAll();
        }

        /// <summary>
        /// While a search is active it only clears the search. Otherwise it resets the form, the
        /// card and series fields, and the usage labels.
        /// </summary>
        protected void OnBtnCancelSelectionClicked(object sender, EventArgs e)
        {
            if (isUserSearching)
            {
                this.srhCustomers.Value = "";
                btnCancelOperation.HideAll();
                return;
            }
            LoadCustomer(null);
            CustomerActions(false);
            FillCustomerUsageLabels();
            txtCard.Value = "";
            this.txtSerie.Value = "";
        }

        /// <summary>
        /// Shows or hides the check-in/ban group and the cancel button; the add button stays
        /// sensitive only while they are hidden.
        /// </summary>
        public void CustomerActions(bool enable)
        {
            if (enable)
            {
                hbxUserActions.Show();
                btnCancelOperation.ShowAll();
            }
            else
            {
                hbxUserActions.Hide();
                btnCancelOperation.HideAll();
            }
            btnAddCustomer.Sensitive = !enable;
        }

        /// <summary>
        /// The first click prepares a new-customer form, and the second validates and saves it.
        /// Both end by clearing lblBio and rebuilding the local data with DataInitialize.
        /// </summary>
        protected void OnBtnAddCustomerClicked(object sender, EventArgs e)
        {
            if (addNewUserEnabled)
            {
                // Each configured required field is checked in order, and the first empty one
                // stops the save with its own message.
                if (controller.Configuration.RequiresName && string.IsNullOrEmpty(txtName.Value))
                {
                    UIUtils.ShowMessageDialog(this, "O Campo NOME é obrigatório.");
                    return;
                }
                if (controller.Configuration.RequiresRG && string.IsNullOrEmpty(txtVAT.Value))
                {
                    UIUtils.ShowMessageDialog(this, "O Campo do Registo Geral (RG) é obrigatório.");
                    return;
                }
                if (controller.Configuration.RequiresCPF && string.IsNullOrEmpty(txtCPF.Value))
                {
                    UIUtils.ShowMessageDialog(this, "O Campo CPF é obrigatório.");
                    return;
                }
                if (controller.Configuration.RequiresBirthDate)
                {
                    DateTime birthDateAux = txtBirthDate.Date;
                    // A birth date on or before the cutoff in the comparison counts as missing;
                    // this includes the year-1 placeholder.
                    if (birthDateAux.CompareTo(new DateTime(1900, 1, 1)) <= 0)
                    {
                        UIUtils.ShowMessageDialog(this, "O Campo DATA NASCIMENTO é obrigatório.");
                        return;
                    }
                }
                if (controller.Configuration.RequiresGender && (!rbnMale.Active && !rbnFemale.Active))
                {
                    UIUtils.ShowMessageDialog(this, "O Campo SEXO é obrigatório.");
                    return;
                }
                if (controller.Configuration.RequiresPhone && string.IsNullOrEmpty(txtMobile.Value))
                {
                    UIUtils.ShowMessageDialog(this, "O Campo TELEFONE é obrigatório.");
                    return;
                }
                if (controller.Configuration.RequiresEmail && string.IsNullOrEmpty(txtEmail.Value))
                {
                    UIUtils.ShowMessageDialog(this, "O Campo EMAIL é obrigatório.");
                    return;
                }
                if (controller.Configuration.RequiresObs && string.IsNullOrEmpty(txtObs.Value))
                {
                    UIUtils.ShowMessageDialog(this, "O Campo OBSERVAÇÕES é obrigatório.");
                    return;
                }
                // An RG that fails validation only asks for confirmation; answering no cancels the
                // save.
                if (!string.IsNullOrEmpty(txtVAT.Value) && !FunctionValidation.ValidateRG(txtVAT.Value) && !UIUtils.ShowQuestionYesNo(this, "O campo RG não parece ser válido. Pretende continuar?"))
                {
                    return;
                }
                // The CPF field also accepts a valid CNPJ; only when both checks fail does it ask
                // for confirmation.
                if (!string.IsNullOrEmpty(txtCPF.Value) && !FunctionValidation.ValidateCPF(txtCPF.Value) && !FunctionValidation.ValidateCNPJ(txtCPF.Value) && !UIUtils.ShowQuestionYesNo(this, "O campo CPF não parece ser válido. Pretende continuar?"))
                {
                    return;
                }
                Entity rgUser = null;
                // The duplicate RG check runs only when RG is required, and it searches only the
                // rows in the search grid.
                if (controller.Configuration.RequiresRG)
                {
                    if ((rgUser = FindCustomerByVat(txtVAT.Value)) != null)
                    {
                        UIUtils.ShowMessageDialog(this, Functions.Lang.Translate(14516) + rgUser.Name);
                        lblBio.LabelProp = "";
                        DataInitialize();
                        return;
                    }
                }
                
                Entity newCustomer = new Entity();
                newCustomer.Name = txtName.Value;
                newCustomer.PicturePath = customerSelectedPicture;
                // With neither box checked, the customer is saved with Gender true, which
                // LoadCustomer shows as female.
                if (!rbnFemale.Active && !rbnMale.Active)
                {
                    newCustomer.Gender = true;
                }
                else
                {
                    newCustomer.Gender = rbnFemale.Active;
                }
                newCustomer.DateOfBirth = txtBirthDate.Date;
                newCustomer.IdentificationNumber = txtVAT.Value;
                newCustomer.Vat = txtCPF.Value;
                bool nonNegativeValueInserted = false;
                // An unparsable credit limit does not stop the save; the flag set here leads to a
                // message and an emptied field after saving.
                if (!string.IsNullOrEmpty(txtCreditLimit.Value))
                {
                    try
                    {
                        decimal limitCredit;
                        if (decimal.TryParse(txtCreditLimit.Value, out limitCredit))
                        {
                            newCustomer.LimitCredit = limitCredit;
                            txtCreditLimit.Value = limitCredit.ToString();
                        }
                        else
                        {
                            nonNegativeValueInserted = true;
                        }
                    }
                    catch
                    {
                        nonNegativeValueInserted = true;
                    }
                }
                newCustomer.Obs = txtObs.Value;
                newCustomer.MobilePhone1 = txtMobile.Value;
                newCustomer.ContactEmail = txtEmail.Value;
                EntityProvider ep = new EntityProvider();
                try
                {
                    // The key is fetched again at save time, so the saved KeyId is whatever is
                    // free now, not necessarily the value shown since the first click.
                    newCustomer.KeyId = ep.GetNextFreeCustomerId();

                    if (ep.Save(newCustomer, true))
                    {
                        // After a successful save the customer is added to global memory,
                        // announced through OnCreate, and loaded into the form.
                        GlobalVars.AddEntityToMemory(newCustomer);
                        RalnoRa.Framework.DataOperationsManager.OnCreate(newCustomer);
                        LoadCustomer(newCustomer);
                    }
                    else
                    {
                        UIUtils.ShowMessageDialog(this, Functions.Lang.Translate(14511));
                    }
                    // New-customer mode ends and the button label is restored whether or not the
                    // save succeeded.
                    addNewUserEnabled = false;
                    lblButtonNewCustomer.Text = Functions.Lang.Translate(14528);
                    btnCheckInOperation.Sensitive = true;
                    if (nonNegativeValueInserted)
                    {
                        txtCreditLimit.Value = "";
                        UIUtils.ShowMessageDialog(this, "Não foi possível guardar o Limite de crédito.");
                    }
                }
                catch (Exception ex)
                {
                    // Save errors are logged and shown; new-customer mode stays on, so the user
                    // can fix the form and press again.
                    RalnoRa.Utils.Log.Write(ex);
                    UIUtils.ShowMessageDialog(this, Functions.Lang.Translate(14511) + "\n" + ex.Message);
                }
            }
            else
            {
                try
                {
                    // Shows the next free key and puts a translated placeholder in the card field,
                    // leaving the card to be read next.
                    txtId.Value = (new EntityProvider()).GetNextFreeCustomerId();
                    txtCard.Value = "(...) " + Functions.Lang.Translate(32);
                    txtBirthDate.Date = new DateTime(1, 1, 1);
                    rbnMale.Active = true;
                    rbnFemale.Active = false;
                    lblButtonNewCustomer.Text = Functions.Lang.Translate(32);
                    ClearCustomerPicture();
                    txtCard.entry.HasFocus = true;
                    addNewUserEnabled = true;

                    // Pre-fills from the search text: a whole number goes to the RG field,
                    // anything else to the name. "0123" becomes RG "123" and "Ana" becomes the
                    // name; the search box is then cleared.
                    if (isUserSearching)
                    {
                        int rg = 0;
                        if(Int32.TryParse(srhCustomers.Value, out rg))
                        {
                            txtVAT.Value = rg.ToString();
                        }
                        else
                        {
                            txtName.Value = srhCustomers.Value;
                        }
                        srhCustomers.Value = "";
                    }
                }
                catch (LastCustomerIdNotFoundException)
                {
                }
            }
            lblBio.LabelProp = "";
            DataInitialize();
        }

        /// <summary>
        /// Shows the card's series name. It prefers the series recorded on the session card and
        /// otherwise uses the series whose number range contains the card; when ranges overlap the
        /// last match wins. With ranges 1–100 and 50–150, card 75 shows the second.
        /// </summary>
        void ShowSerieForCardNumber(int cardNumber)
        {
            List<SaleZoneAreaObjectBE> allNotArchivedCards = controller.Database.CardsModel.GetPresentSessionCards(false);
            SaleZoneAreaObjectBE card = allNotArchivedCards.Where(obj => obj.Id.Equals(cardNumber)).LastOrDefault();
            SeriesDiscountBE serie = null;
            if (card != null && card.CardSerieId > 0)
            {
                serie = controller.Series.Where(o => o.Id == card.CardSerieId).LastOrDefault();
            }
            else
            {
                serie = controller.Series.Where(o => cardNumber >= o.StartSerie && cardNumber <= o.EndSerie).LastOrDefault();
            }
            if (serie != null)
            {
                txtSerie.Value = serie.Name;
            }
            else
            {
                // No matching series shows a translated fallback text.
                txtSerie.Value = Functions.Lang.Translate(14533);
            }
        }

        /// <summary>
        /// Puts back the embedded placeholder, scaled to the picture box's current size.
        /// </summary>
        void ClearCustomerPicture()
        {
            Pixbuf myPicture = Pixbuf.LoadFromResource("AlriMex.resources.images.no_picture.gif").ScaleSimple(imgCustomerPicture.Pixbuf.Width, imgCustomerPicture.Pixbuf.Height, InterpType.Bilinear);
            imgCustomerPicture.Pixbuf.Dispose();
            imgCustomerPicture.Pixbuf = myPicture;
        }

        /// <summary>
        /// Assigns the number in txtCard to the loaded customer. It checks, in order: card lock,
        /// series, blacklist, card ownership and the under-18 rule. After an attempt to activate,
        /// the form resets for the next customer.
        /// </summary>
        protected void OnBtnCheckInOperationClicked(object sender, EventArgs e)
        {
            int card = 0;
            if (Int32.TryParse(txtCard.Value, out card))
            {
                LockedCardsBE lockedCard = controller.Database.LockedCardModel.IsCardLocked(card);
                if (lockedCard != null)
                {
                    UIUtils.ShowMessageDialog(this, Functions.Lang.Translate(14534).Replace("|NUMBER|", card.ToString()) + "\n" + lockedCard.Description);

                    txtCard.Value = "";
                    txtCard.entry.HasFocus = true;
                    return;
                }
                SeriesDiscountBE serie = null;
                // A chosen combo row maps to Series[Active - 1] because of the placeholder in row
                // 0. Otherwise the series is found by the card's number range, and the last match
                // wins.
                if (comboSerie.Active > 0)
                {
                    serie = controller.Series[comboSerie.Active - 1];
                }
                else
                {
                    serie = controller.Series.Where(o => card >= o.StartSerie && card <= o.EndSerie).LastOrDefault();
                }
                if (serie != null)
                {
                    //Verificar se a chave de identificação, que se encontra na caixa de texto de texto de identificação, encontra-se na lista negra.
                    if (currentCustomer == null || RetrieveBlacklistedCustomers(false).Where(o => o.CustomerKeyId.Equals(currentCustomer.KeyId)).LastOrDefault() == null)
                    {
                        // With no customer loaded, the blacklist test above passes, and this
                        // branch reports that a customer is missing.
                        if (currentCustomer != null)
                        {
                            if (IsCardInUseByAnotherCustomer(card, currentCustomer.KeyId))
                            {
                                UIUtils.ShowMessageDialog(this, Functions.Lang.Translate(14537));
                                txtCard.Value = "";
                                return;
                            }
                            // The age block applies only when configured; it uses the same year
                            // count as the age label.
                            if (controller.Configuration.IsBlockingCustomersLessThan18 && GetYearsByDate(currentCustomer.DateOfBirth) < 18)
                            {
                                UIUtils.ShowMessageDialog(this, Functions.Lang.Translate(14535));
                                return;
                            }
                            try
                            {
                                controller.Database.CardsModel.ActivateCard(card, currentCustomer.KeyId, serie.Id);
                            }
                            catch (CustomerAlreadyRegisteredException)
                            {
                                UIUtils.ShowMessageDialog(this, Functions.Lang.Translate(14536));
                            }
                            catch (CardsModelOperationException)
                            {
                                UIUtils.ShowMessageDialog(this, Functions.Lang.Translate(14537));
                            }
                            // The form is reset even after a caught activation error, so the card
                            // must be entered again.
                            LoadCustomer(null);
                            LoadCard(-1);
                            btnAddCustomer.Sensitive = true;
                            customersHistoryDGL.ModifyList(RetrieveCardHistories(false));
                            this.Focus = srhCustomers.entry;
                        }
                        else
                        {
                            UIUtils.ShowMessageDialog(this, Functions.Lang.Translate(14409));
                            this.srhCustomers.entry.HasFocus = true;
                        }
                    }
                    else
                    {
                        UIUtils.ShowMessageDialog(this, Functions.Lang.Translate(14538));
                    }
                }
                else
                {
                    UIUtils.ShowMessageDialog(this, Functions.Lang.Translate(14539));
                }
            }
            else
            {
                UIUtils.ShowMessageDialog(this, Functions.Lang.Translate(14540));
                txtCard.Value = "";
                txtCard.entry.HasFocus = true;
            }
        }

        /// <summary>
        /// Opens the ban dialog for the loaded customer and card. A banned record is added to the
        /// blacklist cache and the grid is refreshed; the form resets after every callback.
        /// </summary>
        protected void OnBtnBanOperation(object sender, EventArgs e)
        {
            if (currentCustomer != null)
            {
                BanCustomerView view = new BanCustomerView(this, controller, currentCustomer, txtCard.Value);
                view.UserBanned += delegate (CustomerBlacklistBE customerBanned)
                {
                    if (customerBanned != null)
                    {
                        controller.Database.CustomersBlacklistModel.GetCache().Add(customerBanned);
                        customersBlacklistedDGL.ModifyList(RetrieveBlacklistedCustomers(false));
                    }
                    LoadCustomer(null);
                    LoadCard(-1);
                };
                view.ShowAll();
            }
            else
            {
                UIUtils.ShowMessageDialog(this, Functions.Lang.Translate(14143));
            }
        }

        /// <summary>
        /// Page 2 shows the current bans and the unlock controls, page 1 the cached session history
        /// with its radio buttons, and page 0 the customer form with its buttons.
        /// </summary>
        protected void OnNotebook1SwitchPage(object o, SwitchPageArgs args)
        {
            if (args.PageNum == 2)
            {
                customersBlacklistedDGL.ModifyList(RetrieveBlacklistedCustomers(false));
                vbxLocksOperations.ShowAll();
                SetCustomersHistoryOperationsVisibility(false);
                vbxCustomerUsageDetails.HideAll();
                ShowUserOperationsButtons(false);
                btnAddCustomer.HideAll();
            }
            else if (args.PageNum == 1)
            {
                customersHistoryDGL.ModifyList(RetrieveCardHistories(true));
                SetCustomersHistoryOperationsVisibility(true);
                vbxLocksOperations.HideAll();
                vbxCustomerUsageDetails.HideAll();
                ShowUserOperationsButtons(false);
                btnAddCustomer.HideAll();
            }
            else
            {
                vbxLocksOperations.HideAll();
                SetCustomersHistoryOperationsVisibility(false);
                if (currentCustomer != null)
                {
                    // On the customer page the action buttons return only when a customer is
                    // loaded.
                    ShowUserOperationsButtons(true);
                }
                btnAddCustomer.ShowAll();
            }
        }

        /// <summary>
        /// Same as CustomerActions but with ShowAll and HideAll, and without touching the add
        /// button.
        /// </summary>
        void ShowUserOperationsButtons(bool show)
        {
            if (show)
            {
                hbxUserActions.ShowAll();
                btnCancelOperation.ShowAll();
            }
            else
            {
                hbxUserActions.HideAll();
                btnCancelOperation.HideAll();
            }
        }

        /// <summary>
        /// Turns the raw text in txtCard into a card number through CardReader, then decides
        /// whether to open the card's owner, keep the form or clear it. A zero, negative or
        /// unparsable number clears the form.
        /// </summary>
        void ReadCard()
        {
            int idCard;
            txtCard.Value = CardReader.GetCardNumber(txtCard.Value).ToString();
            if ((Int32.TryParse(txtCard.Value, out idCard)) && (idCard > 0))
            {
                // With a customer loaded or being created, a card held by someone else is rejected
                // first.
                if (addNewUserEnabled || (currentCustomer != null))
                {
                    if (currentCustomer != null && IsCardInUseByAnotherCustomer(idCard, currentCustomer.KeyId))
                    {
                        UIUtils.ShowMessageDialog(this, Functions.Lang.Translate(14537));
                        txtCard.Value = "";
                        return;
                    }
                    List<SaleZoneAreaObjectBE> allSessionCards = controller.Database.CardsModel.GetPresentSessionCards(false);
                    if (allSessionCards != null)
                    {
                        SaleZoneAreaObjectBE desiredCard = allSessionCards.Where(obj => obj.Id == idCard).LastOrDefault();
                        // True when the loaded customer already holds any present-session card.
                        bool customerHasAnyCards = currentCustomer != null && allSessionCards.Any(k => string.Equals(k.CustomerKeyId, currentCustomer.KeyId));

                        if (desiredCard != null)
                        {
                            // The condition is the same as not in new-customer mode and the
                            // customer already holding a card; only then does the form switch to
                            // the scanned card's details.
                            if (!(addNewUserEnabled || !customerHasAnyCards))
                            {
                                this.LoadCard(idCard);
                            }
                        }
                        else
                        {
                            // The card is not in the session: in that same case the form is
                            // cleared. Either way the series is shown for the new number.
                            if (!(addNewUserEnabled || !customerHasAnyCards))
                            {
                                LoadCustomer(null);
                                FillCustomerUsageLabels();
                            }
                            this.ShowSerieForCardNumber(idCard);
                        }
                    }
                }
                else
                {
                    // With no customer and no new-customer form, the card's own data decides who
                    // is shown.
                    this.LoadCard(idCard);
                    this.ShowSerieForCardNumber(idCard);
                }
            }
            else
            {
                LoadCustomer(null);
                LoadCard(-1);
            }
        }

        /// <summary>
        /// True when the card is in the present session, belongs to a different customer key, and
        /// either is unpaid or its series has OpenTablesOnce set. A paid card of another customer
        /// on an ordinary series can be taken: owner A, paid, series without OpenTablesOnce gives
        /// false for customer B.
        /// </summary>
        private bool IsCardInUseByAnotherCustomer(int cardNumber, string customerKeyId)
        {
            List<SaleZoneAreaObjectBE> allSessionCards = controller.Database.CardsModel.GetPresentSessionCards(false);
            if (allSessionCards != null)
            {
                SaleZoneAreaObjectBE desiredCard = allSessionCards.Where(c => c.Id == cardNumber).FirstOrDefault();

                if (desiredCard != null)
                {
                    SeriesDiscountBE desiredCardSerie = new SeriesDiscountProvider().Get(desiredCard.CardSerieId);
                    if (desiredCard.CustomerKeyId != customerKeyId && (desiredCard.Status != (int)CardSituation.Paid || desiredCardSerie.OpenTablesOnce))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        protected void OnTxtCardKeyReleaseEvent(object o, KeyReleaseEventArgs args)
        {
            // Enter and Tab variants, including ISO_Left_Tab, all run ReadCard.
            if ((args.Event.Key == Gdk.Key.Key_3270_Enter) || (args.Event.Key == Gdk.Key.Return) || (args.Event.Key == Gdk.Key.ISO_Enter) || (args.Event.Key == Gdk.Key.KP_Enter) || (args.Event.Key == Gdk.Key.ISO_Left_Tab) || (args.Event.Key == Gdk.Key.Tab) || (args.Event.Key == Gdk.Key.KP_Tab) || (args.Event.Key == Gdk.Key.Key_3270_BackTab))
            {
                ReadCard();
                // Showing the window is queued to run after this key handler returns.
                Gtk.Application.Invoke(delegate {
                    this.GdkWindow.Show();
                });
            }
        }

        /// <summary>
        /// A number below 1 resets the card, series, check-in button and combo. Otherwise it
        /// rejects locked cards, then loads the card's series, combo row, owner and usage labels
        /// from the present session.
        /// </summary>
        private void LoadCard(int cardNumber)
        {
            if (cardNumber < 1)
            {
                FillCustomerUsageLabels();
                txtCard.Value = "";
                this.txtSerie.Value = "";
                btnCheckInOperation.Sensitive = true;
                comboSerie.Active = 0;
            }
            else
            {
                LockedCardsBE lockedCard = controller.Database.LockedCardModel.IsCardLocked(cardNumber);
                if (lockedCard != null)
                {
                    UIUtils.ShowMessageDialog(this, Functions.Lang.Translate(14541).Replace("|NUMBER|", cardNumber.ToString()) + "\n" + lockedCard.Description);
                    txtCard.Value = "";
                    txtCard.entry.HasFocus = true;
                }
                else
                {
                    txtCard.Value = cardNumber.ToString();
                }
                this.ShowSerieForCardNumber(cardNumber);

                List<SaleZoneAreaObjectBE> allNotArchivedCards = controller.Database.CardsModel.GetPresentSessionCards(false);
                Entity customer = null;
                SaleZoneAreaObjectBE card = null;
                if (allNotArchivedCards != null)
                {
                    // The owner is looked up by card key in the global entity list; a card without
                    // an owner leaves customer null.
                    card = allNotArchivedCards.Where(obj => obj.Id.Equals(cardNumber)).LastOrDefault();
                    if ((card != null) && !string.IsNullOrEmpty(card.CustomerKeyId))
                    {
                        customer = GlobalVars.GlobalListEntity.Where(obj => obj.KeyId.Equals(card.CustomerKeyId)).LastOrDefault();
                    }
                }
                if (card != null && card.CardSerieId > 0)
                {
                    // FindIndex plus one skips the placeholder row; a series id not in the list
                    // gives -1 + 1, which selects the placeholder.
                    comboSerie.Active = controller.Series.FindIndex(o => o.Id == card.CardSerieId) + 1;
                }
                else
                {
                    comboSerie.Active = 0;
                }
                // A card with no owner passes null, which clears the form only outside
                // new-customer mode.
                LoadCustomer(customer);

                if (customer != null)
                {
                    // customer is non-null only when card is non-null, so card.Total and
                    // card.Status are present here.
                    FillCustomerUsageLabels(card.Total, card.Status == (int)CardSituation.Paid, (lockedCard != null));
                    vbxCustomerUsageDetails.ShowAll();
                    btnCheckInOperation.Sensitive = false;
                }
                else
                {
                    vbxCustomerUsageDetails.HideAll();
                    btnAddCustomer.Sensitive = true;
                }
            }
        }

        /// <summary>
        /// Total -1 means no card and blanks both labels. A total of 0 blanks only the amount and
        /// still shows the status. Example: 12.5 shows as 12.50 in the current culture's format.
        /// Paid and unlocked gives the green status; otherwise red with the locked or unpaid text.
        /// </summary>
        private void FillCustomerUsageLabels(decimal total = -1, bool payed = false, bool locked = false)
        {
            
            if (total > 0)
            {
                lblCardTotal.Text = total.ToString("N2");
            }
            else {
                lblCardTotal.Text = "";
            }
                
            if (total > -1)
            {
                if (payed && !locked)
                {
                    lblCardStatus.Text = Functions.Lang.Translate(14542);
                    lblCardStatus.ModifyFg(Gtk.StateType.Normal, new Gdk.Color(0, 255, 0));
                }
                else
                {
                    if (!locked)
                    {
                        lblCardStatus.Text = Functions.Lang.Translate(14543);
                    }
                    else
                    {
                        lblCardStatus.Text = Functions.Lang.Translate(14471);
                    }
                    lblCardStatus.ModifyFg(Gtk.StateType.Normal, new Gdk.Color(255, 0, 0));
                }
            }
            else
            {
                lblCardStatus.Text ="";
            }
        }

        /// <summary>
        /// Fires when either history button toggles; it loads past sessions only when the
        /// past-session button is now active.
        /// </summary>
        protected void OnRadiobutton4Toggled(object sender, EventArgs e)
        {
            if (rbnPastSessionCards.Active)
            {
                customersHistoryDGL.ModifyList(controller.Database.CardsModel.GetPastSessionCards());
            }
        }

        /// <summary>
        /// Loads the cached current-session list, narrowed by the loaded customer, when this button
        /// becomes active.
        /// </summary>
        protected void OnRadiobutton3Toggled(object sender, EventArgs e)
        {
            if (rbnCurrentSessionCards.Active)
            {
                customersHistoryDGL.ModifyList(RetrieveCardHistories(true));
            }
        }

        /// <summary>
        /// Runs on every toggle of radiobutton6, on or off, and reloads only current bans, and only
        /// when radiobutton5 is the active one.
        /// </summary>
        protected void OnRadiobutton6Toggled(object sender, EventArgs e)
        {
            if (this.radiobutton5.Active)
            {
                this.customersBlacklistedDGL.ModifyList(RetrieveBlacklistedCustomers(false));
            }
        }

        /// <summary>
        /// Runs on every toggle of radiobutton5 and loads all blacklist records, ended bans
        /// included, only when radiobutton6 is active.
        /// </summary>
        protected void OnRadiobutton5Toggled(object sender, EventArgs e)
        {
            if (radiobutton6.Active)
            {

                customersBlacklistedDGL.ModifyList(RetrieveBlacklistedCustomers(true));
            }
        }

        protected void OnBtnUsersClicked(object sender, EventArgs e)
        {
            // Switching user reuses the startup login window, which computes the series permission
            // again when it closes.
            this.ShowUserLogin();
        }

        protected void OnButtonRemoveBioClicked(object sender, EventArgs e)
        {
        }
    }
}
