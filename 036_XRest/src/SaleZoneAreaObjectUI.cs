/*
 * Edits one table record and its printing setup in a fixed 800x600 GTK window. Typing an id in
 * txtId fires OnTxtIdChanged, which clears the form with CleanUp and then loads the object, its
 * config and its two account printer records into the widgets, or starts a blank object with a
 * suggested description. Save writes the object, the config and both printer records; Copy passes
 * the current widget values to a copy dialog; Close refreshes global caches and notifies terminals
 * before destroying the window. All handlers share the loaded _sz and _szConfig, and the two
 * document combos are read through _listDocType and _listDocSeries, which sit one index below the
 * combo positions because of a placeholder entry. MyBuild must run before any method that touches
 * widgets.
 */
using System;
using System.IO.Ports;
using System.Linq;
using Gdk;
using Gtk;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
	/// <summary>
	/// Undecorated top-level window that runs as a dialog over its parent; every widget is built in
	/// code by MyBuild rather than from a designer file.
	/// </summary>
	public class SaleZoneAreaObjectUI : Gtk.Window
	{
		#region Widgets
		private VBox vbox2;
		private VBox vbox3;
		private HBox hbox2;
		private NotebookXD notebook1;
		private VBox vbox4;
		private HBox hbox3;
		private Label labelTableNumber;
		private XDctrNumbersWT txtId;
		private HBox hbox4;
		private Label labelDescription;
		private Entry txtDescription;
		private Fixed fixed2;
		private HBox hbox5;
		private Label labelDefaultDocument;
		private ComboBox cmbDocumentTypes;
		private Fixed fixed3;
		private HBox hbox6;
		private Label labelDefaultSerie;
		private ComboBox cmbDocumentSeries;
		private Fixed fixed4;
		private NotebookXD notebook2;
		private VBox vbox5;
		private CheckButton chkServiceTxCanceled;
		private CheckButton chkInactive;
		private CheckButton chkBlockTransferTo;
		private CheckButton chkBlockTransferFrom;
		private CheckButton chkInitialUserOnly;
		private CheckButton chkIsResource;
		private CheckButton chkPrintOrderOnCloseAccount;
		private NotebookXD notebook5;
		private Table table4;
		private ComboBox cmbSubTotalDriver;
		private ComboBoxEntry cmbSubTotalPort;
		private ComboBox cmbTotalDriver;
		private ComboBoxEntry cmbTotalPort;
		private XDctrNumbersWT entrySubTotalTerminal;
		private XDctrNumbersWT entryTotalTerminal;
		private Label labelDriver;
		private Label labelNCopies;
		private Label labelPort;
		private Label labelReport;
		private Label labelSubtotal;
		private Label labelTerminal;
		private Label labelTotal;
		private Entry txtSubTotalMap;
		private XDctrNumbersWT txtSubTotalPrintCopies;
		private Entry txtTotalMap;
		private XDctrNumbersWT txtTotalPrintCopies;
		private NotebookXD notebook4;
		private VBox vbox12;
		private Table table2;
		private CheckButton checkbutton1;
		private CheckButton checkbutton10;
		private CheckButton checkbutton11;
		private CheckButton checkbutton12;
		private CheckButton checkbutton13;
		private CheckButton checkbutton14;
		private CheckButton checkbutton15;
		private CheckButton checkbutton16;
		private CheckButton checkbutton17;
		private CheckButton checkbutton18;
		private CheckButton checkbutton19;
		private CheckButton checkbutton2;
		private CheckButton checkbutton20;
		private CheckButton checkbutton3;
		private CheckButton checkbutton4;
		private CheckButton checkbutton5;
		private CheckButton checkbutton6;
		private CheckButton checkbutton7;
		private CheckButton checkbutton8;
		private CheckButton checkbutton9;
		private HBox hbox1;
		private XDctrButtonWT keyboardButton;
		private XDctrButtonWT buttonNew;
		private Fixed fixed1;
		private XDctrButtonWT buttonCopy;
		private XDctrButtonWT buttonDelete;
		private XDctrButtonWT buttonClose;
		private XDctrButtonWT buttonSave;
		#endregion

		#region Defintion Variables
		/// <summary>
		/// Provider passed to DataOperationsManager.Save each time the object is written, by Save
		/// and by Copy.
		/// </summary>
		private readonly SaleZoneAreaObjectProvider _szaoProvider = new SaleZoneAreaObjectProvider();
		/// <summary>
		/// Looked up on load to set chkIsResource and updated on save with the object's scheduler
		/// GUID.
		/// </summary>
		private RalnoRa.Data.SchedulerResourceProvider schedulerProvider = new RalnoRa.Data.SchedulerResourceProvider ();

		/// <summary>
		/// Serial port names read once in InitializePrinters and offered in both port combos.
		/// </summary>
		string[] listComPorts;
		/// <summary>
		/// Scratch record that SavePrinters rebuilds for each of the two printer slots in turn.
		/// </summary>
		PrinterFixedBE printer;
		PrinterFixedBO _printerControl;
		DocumentTypeProvider _docTypesControl;
		DocumentSeriesProvider _docSeriesControl;
		/// <summary>
		/// Document types in the order they were appended, so item i appears at combo index i + 1.
		/// </summary>
		System.Collections.Generic.List<XConfigDocumentsTypesBE> _listDocType;
		/// <summary>
		/// Filtered document series, with the same index-plus-one mapping to cmbDocumentSeries.
		/// </summary>
		System.Collections.Generic.List<XConfigDocumentsSeriesBE> _listDocSeries;

		/// <summary>
		/// Parent passed to the constructor, also set as TransientFor.
		/// </summary>
		Gtk.Window parentWindow;

		/// <summary>
		/// Object currently shown; replaced by CleanUp and by each load, and reloaded from the
		/// database on save.
		/// </summary>
		SaleZoneAreaObjectBE _sz;
		SaleZoneAreaObjectBO _szControl;
		/// <summary>
		/// Config row for the same id that holds the two account printer ids and the twenty kitchen
		/// printer flags.
		/// </summary>
		SaleZoneAreaObjectConfigBE _szConfig;
		SaleZoneAreaObjectConfigProvider _szConfigControl;

		/// <summary>
		/// Last focused text widget recorded by ActivateKeyboard and read by OpenKeyboard to know
		/// where keyboard input goes.
		/// </summary>
		object currentFocusedObject;
		#endregion
		#region Constructors and Destructors

		/// <summary>
		/// The order matters: MyBuild creates the widgets that every later call touches, and the
		/// providers must exist before InitializeCombos reads document types and series.
		/// </summary>
		public SaleZoneAreaObjectUI (Gtk.Window parent):base (Gtk.WindowType.Toplevel)
		{
			parentWindow = parent;
			this.TransientFor = parent;
			this.TypeHint = WindowTypeHint.Dialog;
			// MyBuild sets TypeHint to Utility, which replaces the Dialog hint set just above.
			MyBuild ();
			this.Decorated = false;

			this.DeleteEvent += OnDeleteEvent;

			_szControl = new SaleZoneAreaObjectBO();
			_szConfigControl = new SaleZoneAreaObjectConfigProvider();
			_printerControl = new PrinterFixedBO();
			_docTypesControl = new DocumentTypeProvider ();
			_docSeriesControl = new DocumentSeriesProvider ();

			// Resets every field to its default and gives _sz a fresh object before any id has
			// been typed.
			CleanUp();

			InitializePrinters ();

			// Must run after MyBuild because it relabels the twenty kitchen check buttons created
			// there.
			UpdatePrinterNames ();

			InitializeCombos ();

			// The keyboard button stays off until ActivateKeyboard sees one of the widgets below
			// take focus.
			keyboardButton.Sensitive = false;


			keyboardButton.Clicked += OpenKeyboard;

			// Only the widgets hooked here can enable the on-screen keyboard; the combos and check
			// buttons never do.
			txtId.CurrentEntry.FocusInEvent += ActivateKeyboard;
			txtDescription.FocusInEvent += ActivateKeyboard;

			entrySubTotalTerminal.FocusInEvent += ActivateKeyboard;
			entryTotalTerminal.FocusInEvent += ActivateKeyboard;

			cmbSubTotalPort.Entry.FocusInEvent += ActivateKeyboard;
			cmbTotalPort.Entry.FocusInEvent += ActivateKeyboard;

			txtSubTotalMap.FocusInEvent += ActivateKeyboard;
			txtTotalMap.FocusInEvent += ActivateKeyboard;

			txtSubTotalPrintCopies.FocusInEvent += ActivateKeyboard;
			txtTotalPrintCopies.FocusInEvent += ActivateKeyboard;


			// Changed fires on every keystroke, so typing 12 loads id 1 and then id 12, and each
			// pass clears the form first.
			this.txtId.CurrentEntry.Changed += OnTxtIdChanged;
		}
		#endregion

		#region Layout
		/// <summary>
		/// Builds the widget tree: two side-by-side notebooks (general fields and options), the
		/// account printers table, the kitchen printers table, and a row of buttons, all placed at
		/// the origin of an 800x600 background Fixed.
		/// </summary>
		void MyBuild()
		{
			Name = "XRest.SaleZoneAreaObjectDG";
			Title = Language.Translate(4122);
			TypeHint = WindowTypeHint.Utility;
			WindowPosition = WindowPosition.CenterOnParent;
			Resizable = false;
			AllowGrow = false;
			Decorated = false;

			vbox2 = new VBox();
			vbox2.Name = "vbox2";

			vbox3 = new VBox();
			vbox3.Name = "vbox3";
			vbox3.Spacing = 6;

			hbox2 = new HBox();
			hbox2.Name = "hbox2";
			hbox2.Spacing = 6;

			// general tab
			notebook1 = new NotebookXD();
			notebook1.CanFocus = true;
			notebook1.Name = "notebook1";

			vbox4 = new VBox();
			vbox4.Name = "vbox4";
			vbox4.Spacing = 5;

			hbox3 = new HBox();
			hbox3.Name = "hbox3";
			hbox3.Spacing = 6;

			labelTableNumber = NewLabel("labelTableNumber", 4124);
			labelTableNumber.WidthRequest = 85;
			labelTableNumber.Xalign = 0f;
			// Fixed 85-pixel, left-aligned labels keep the entry column lined up across the
			// general tab rows.
			PackInBox(hbox3, labelTableNumber, 0, false, false);

			txtId = new XDctrNumbersWT();
			SetUpNumbersEntry(txtId, "txtId", 75);
			PackInBox(hbox3, txtId, 1, false, false);

			PackInBox(vbox4, hbox3, 0, false, false);

			hbox4 = new HBox();
			hbox4.Name = "hbox4";
			hbox4.Spacing = 6;

			labelDescription = NewLabel("labelDescription", 4125);
			labelDescription.WidthRequest = 85;
			labelDescription.Xalign = 0f;
			PackInBox(hbox4, labelDescription, 0, false, false);

			txtDescription = new Entry();
			txtDescription.WidthRequest = 200;
			txtDescription.CanFocus = true;
			txtDescription.Name = "txtDescription";
			txtDescription.IsEditable = true;
			txtDescription.InvisibleChar = '●';
			PackInBox(hbox4, txtDescription, 1, false, false);

			fixed2 = new Fixed();
			fixed2.Name = "fixed2";
			fixed2.HasWindow = false;
			// The expanding empty Fixed takes up the spare width so the entry keeps its requested
			// size and stays on the left.
			PackInBox(hbox4, fixed2, 2, true, true);

			PackInBox(vbox4, hbox4, 1, false, false);

			hbox5 = new HBox();
			hbox5.Name = "hbox5";
			hbox5.Spacing = 6;

			labelDefaultDocument = NewLabel("labelDefaultDocument", 4126);
			labelDefaultDocument.WidthRequest = 85;
			labelDefaultDocument.Xalign = 0f;
			PackInBox(hbox5, labelDefaultDocument, 0, false, false);

			// Text combos are required because InitializeCombos fills them with AppendText and
			// Save reads them by Active index.
			cmbDocumentTypes = ComboBox.NewText();
			cmbDocumentTypes.WidthRequest = 120;
			cmbDocumentTypes.Name = "cmbDocumentTypes";
			PackInBox(hbox5, cmbDocumentTypes, 1, false, true);

			fixed3 = new Fixed();
			fixed3.Name = "fixed3";
			fixed3.HasWindow = false;
			PackInBox(hbox5, fixed3, 2, true, true);

			PackInBox(vbox4, hbox5, 2, false, false);

			hbox6 = new HBox();
			hbox6.Name = "hbox6";
			hbox6.Spacing = 6;

			labelDefaultSerie = NewLabel("labelDefaultSerie", 4071);
			labelDefaultSerie.WidthRequest = 85;
			labelDefaultSerie.Xalign = 0f;
			PackInBox(hbox6, labelDefaultSerie, 0, false, false);

			cmbDocumentSeries = ComboBox.NewText();
			cmbDocumentSeries.WidthRequest = 120;
			cmbDocumentSeries.Name = "cmbDocumentSeries";
			PackInBox(hbox6, cmbDocumentSeries, 1, false, true);

			fixed4 = new Fixed();
			fixed4.Name = "fixed4";
			fixed4.HasWindow = false;
			PackInBox(hbox6, fixed4, 2, true, true);

			PackInBox(vbox4, hbox6, 3, false, false);

			notebook1.AddNewTab(Language.Translate(4123), null, vbox4);
			hbox2.PackStart(notebook1, true, true, 1);

			// options tab
			notebook2 = new NotebookXD();
			notebook2.CanFocus = true;
			notebook2.Name = "notebook2";

			vbox5 = new VBox();
			vbox5.Name = "vbox5";

			// Only this option starts checked when built, but the constructor's CleanUp call
			// clears it straight away.
			chkServiceTxCanceled = CreateOptionCheckButton("chkServiceTxCanceled", 13014, true);
			chkInactive = CreateOptionCheckButton("chkInactive", 10447, false);
			chkBlockTransferTo = CreateOptionCheckButton("chkBlockTransferTo", 20336, false);
			chkBlockTransferFrom = CreateOptionCheckButton("chkBlockTransferFrom", 20337, false);
			chkInitialUserOnly = CreateOptionCheckButton("chkInitialUserOnly", 20338, false);
			chkIsResource = CreateOptionCheckButton("chkIsResource", 20439, false);
			chkPrintOrderOnCloseAccount = CreateOptionCheckButton("chkPrintOrderOnCloseAccount", 40131, false);

			notebook2.AddNewTab(Language.Translate(13013), null, vbox5);
			hbox2.PackStart(notebook2, true, true, 1);

			vbox3.PackStart(hbox2, false, false, 1);

			// account printers tab
			notebook5 = new NotebookXD();
			notebook5.CanFocus = true;
			notebook5.Name = "notebook5";

			// Three rows by six columns: row 0 holds the column headings, row 1 the subtotal
			// printer and row 2 the total printer; columns 1 to 5 are terminal, driver, port,
			// report map and copies.
			table4 = new Table(3, 6, false);
			table4.Name = "table4";
			table4.RowSpacing = 2;
			table4.ColumnSpacing = 2;

			cmbSubTotalDriver = ComboBox.NewText();
			cmbSubTotalDriver.WidthRequest = 130;
			cmbSubTotalDriver.Name = "cmbSubTotalDriver";
			AttachToTable(table4, cmbSubTotalDriver, 1, 2, AttachOptions.Fill);

			// An entry combo lets the user type any port name besides the suggested ones; the
			// value is read through ActiveText or Entry.Text.
			cmbSubTotalPort = ComboBoxEntry.NewText();
			cmbSubTotalPort.WidthRequest = 150;
			cmbSubTotalPort.Name = "cmbSubTotalPort";
			AttachToTable(table4, cmbSubTotalPort, 1, 3, AttachOptions.Fill);

			cmbTotalDriver = ComboBox.NewText();
			cmbTotalDriver.WidthRequest = 130;
			cmbTotalDriver.Name = "cmbTotalDriver";
			AttachToTable(table4, cmbTotalDriver, 2, 2, AttachOptions.Fill);

			cmbTotalPort = ComboBoxEntry.NewText();
			cmbTotalPort.WidthRequest = 150;
			cmbTotalPort.Name = "cmbTotalPort";
			AttachToTable(table4, cmbTotalPort, 2, 3, AttachOptions.Fill);

			entrySubTotalTerminal = new XDctrNumbersWT();
			SetUpNumbersEntry(entrySubTotalTerminal, "entrySubTotalTerminal", 70);
			AttachToTable(table4, entrySubTotalTerminal, 1, 1, AttachOptions.Fill);

			entryTotalTerminal = new XDctrNumbersWT();
			SetUpNumbersEntry(entryTotalTerminal, "entryTotalTerminal", 70);
			AttachToTable(table4, entryTotalTerminal, 2, 1, AttachOptions.Fill);

			labelDriver = NewLabel("labelDriver", 4130);
			labelDriver.WidthRequest = 130;
			AttachToTable(table4, labelDriver, 0, 2, AttachOptions.Fill);

			labelNCopies = NewLabel("labelNCopies", 4133);
			labelNCopies.WidthRequest = 75;
			AttachToTable(table4, labelNCopies, 0, 5, AttachOptions.Fill);

			labelPort = NewLabel("labelPort", 4131);
			labelPort.WidthRequest = 50;
			AttachToTable(table4, labelPort, 0, 3, AttachOptions.Fill);

			labelReport = NewLabel("labelReport", 4132);
			labelReport.WidthRequest = 150;
			AttachToTable(table4, labelReport, 0, 4, AttachOptions.Fill);

			labelSubtotal = NewLabel("labelSubtotal", 4135);
			labelSubtotal.Xalign = 0f;
			AttachToTable(table4, labelSubtotal, 1, 0, AttachOptions.Fill);

			labelTerminal = NewLabel("labelTerminal", 4129);
			labelTerminal.WidthRequest = 70;
			AttachToTable(table4, labelTerminal, 0, 1, AttachOptions.Fill);

			labelTotal = NewLabel("labelTotal", 4136);
			labelTotal.Xalign = 0f;
			AttachToTable(table4, labelTotal, 2, 0, AttachOptions.Fill);

			txtSubTotalMap = new Entry();
			txtSubTotalMap.CanFocus = true;
			txtSubTotalMap.Name = "txtSubTotalMap";
			// Default report map names; CleanUp and the load code set the same values when no
			// printer is stored.
			txtSubTotalMap.Text = Constant.DOKSubtotal;
			txtSubTotalMap.IsEditable = true;
			txtSubTotalMap.InvisibleChar = '●';
			AttachToTable(table4, txtSubTotalMap, 1, 4, AttachOptions.Fill);

			txtSubTotalPrintCopies = new XDctrNumbersWT();
			SetUpNumbersEntry(txtSubTotalPrintCopies, "txtSubTotalPrintCopies", 75);
			AttachToTable(table4, txtSubTotalPrintCopies, 1, 5, AttachOptions.Fill);

			txtTotalMap = new Entry();
			txtTotalMap.CanFocus = true;
			txtTotalMap.Name = "txtTotalMap";
			txtTotalMap.Text = Constant.DOKInvoice;
			txtTotalMap.IsEditable = true;
			txtTotalMap.InvisibleChar = '●';
			AttachToTable(table4, txtTotalMap, 2, 4, AttachOptions.Fill);

			txtTotalPrintCopies = new XDctrNumbersWT();
			SetUpNumbersEntry(txtTotalPrintCopies, "txtTotalPrintCopies", 75);
			AttachToTable(table4, txtTotalPrintCopies, 2, 5, AttachOptions.Fill);

			notebook5.AddNewTab(Language.Translate(4128), null, table4);
			vbox3.PackStart(notebook5, false, false, 1);

			// kitchen printers tab
			notebook4 = new NotebookXD();
			notebook4.CanFocus = true;
			notebook4.Name = "notebook4";

			vbox12 = new VBox();
			vbox12.Name = "vbox12";

			// Five rows by four columns; the buttons are numbered down each column, so button 13
			// goes to row 2, column 2 and button 6 to row 0, column 1.
			table2 = new Table(5, 4, false);
			table2.Name = "table2";
			table2.RowSpacing = 2;
			table2.ColumnSpacing = 2;

			checkbutton1 = CreatePrinterCheckButton(1, 0, 0);
			checkbutton10 = CreatePrinterCheckButton(10, 4, 1);
			checkbutton11 = CreatePrinterCheckButton(11, 0, 2);
			checkbutton12 = CreatePrinterCheckButton(12, 1, 2);
			checkbutton13 = CreatePrinterCheckButton(13, 2, 2);
			checkbutton14 = CreatePrinterCheckButton(14, 3, 2);
			checkbutton15 = CreatePrinterCheckButton(15, 4, 2);
			checkbutton16 = CreatePrinterCheckButton(16, 0, 3);
			checkbutton17 = CreatePrinterCheckButton(17, 1, 3);
			checkbutton18 = CreatePrinterCheckButton(18, 2, 3);
			checkbutton19 = CreatePrinterCheckButton(19, 3, 3);
			checkbutton2 = CreatePrinterCheckButton(2, 1, 0);
			checkbutton20 = CreatePrinterCheckButton(20, 4, 3);
			checkbutton3 = CreatePrinterCheckButton(3, 2, 0);
			checkbutton4 = CreatePrinterCheckButton(4, 3, 0);
			checkbutton5 = CreatePrinterCheckButton(5, 4, 0);
			checkbutton6 = CreatePrinterCheckButton(6, 0, 1);
			checkbutton7 = CreatePrinterCheckButton(7, 1, 1);
			checkbutton8 = CreatePrinterCheckButton(8, 2, 1);
			checkbutton9 = CreatePrinterCheckButton(9, 3, 1);

			vbox12.PackStart(table2, false, false, 0);

			// The kitchen printers tab is shown only under this license condition, but its twenty
			// check buttons are still created, loaded and saved either way.
			if (SolroMex.XDProgramLine != (RalnoRa.License.XDProgLine)1 || SolroMex.XDProduct == (RalnoRa.License.XDProducts)23)
			{
				notebook4.AddNewTab(Language.Translate(4134), null, vbox12);
				vbox3.PackStart(notebook4, false, false, 1);
			}

			vbox2.PackStart(vbox3, false, false, 1);

			// buttons
			hbox1 = new HBox();
			hbox1.Name = "hbox1";

			// Starts enabled here; the constructor disables it again until a tracked field gets
			// focus.
			keyboardButton = new XDctrButtonWT(ButtonType.Keyboard);
			keyboardButton.CanFocus = true;
			keyboardButton.Name = "keyboardButton";
			hbox1.PackStart(keyboardButton, false, false, 5);

			buttonNew = new XDctrButtonWT(ButtonType.New);
			buttonNew.HeightRequest = 40;
			buttonNew.CanFocus = true;
			buttonNew.Name = "buttonNew";
			hbox1.PackStart(buttonNew, false, false, 5);

			buttonCopy = new XDctrButtonWT(ButtonType.Copy);
			buttonCopy.CanFocus = true;
			buttonCopy.Name = "buttonCopy";
			hbox1.PackStart(buttonCopy, false, false, 5);

			buttonSave = new XDctrButtonWT(ButtonType.Save);
			buttonSave.HeightRequest = 40;
			buttonSave.CanFocus = true;
			buttonSave.Name = "buttonSave";
			// PackEnd places widgets from the right edge, so Save ends up rightmost, then Close,
			// then Delete to its left.
			hbox1.PackEnd(buttonSave, false, false, 5);

			buttonClose = new XDctrButtonWT(ButtonType.Close);
			buttonClose.HeightRequest = 40;
			buttonClose.CanFocus = true;
			buttonClose.Name = "buttonClose";
			hbox1.PackEnd(buttonClose, false, false, 5);

			buttonDelete = new XDctrButtonWT(ButtonType.Delete);
			buttonDelete.HeightRequest = 40;
			// Delete starts insensitive.
			buttonDelete.Sensitive = false;
			buttonDelete.CanFocus = true;
			buttonDelete.Name = "buttonDelete";
			hbox1.PackEnd(buttonDelete, false, false, 5);

			vbox2.PackEnd(hbox1, false, false, 1);

			vbox2.WidthRequest = 800;
			vbox2.HeightRequest = 600;
			vbox2.BorderWidth = 10;

			WidthRequest = 800;
			HeightRequest = 600;

			// The background Fixed is sized by the skin helper and vbox2 is placed at its origin,
			// so the layout does not reflow when the window size changes.
			Fixed background = new Fixed();
			SkinUtilsUI.Background.SetFixedBackgroundColor(background, 800, 600);
			background.Put(vbox2, 0, 0);
			Add(background);

			// Wired last, after every widget the handlers read has been created.
			buttonClose.Clicked += OnButtonCloseClicked;
			buttonSave.Clicked += OnButtonSaveClicked;
			buttonCopy.Clicked += OnButtonCopyClicked;
		}

		/// <summary>
		/// Makes a named label with translated text; callers set width and alignment afterwards.
		/// </summary>
		static Label NewLabel(string name, int textId)
		{
			Label label = new Label();
			label.Name = name;
			label.LabelProp = Language.Translate(textId);
			return label;
		}

		/// <summary>
		/// Shared settings for the numeric entries: null and negative input are not accepted, and
		/// the entry reacts to button presses.
		/// </summary>
		static void SetUpNumbersEntry(XDctrNumbersWT entry, string name, int widthRequest)
		{
			entry.WidthRequest = widthRequest;
			entry.Events = EventMask.ButtonPressMask;
			entry.Name = name;
			entry.MaxCharacters = 0;
			entry.ShowValidationsIcon = false;
			entry.FontSize = 0;
			entry.Desabled = false;
			entry.AceptNull = false;
			entry.AceptNegativeSignal = false;
			entry.Height = 0;
			entry.Width = 0;
		}

		/// <summary>
		/// Adds the child and then changes its packing through the BoxChild wrapper; setting
		/// Position reorders it within the box.
		/// </summary>
		static void PackInBox(Box box, Gtk.Widget child, int position, bool expand, bool fill)
		{
			box.Add(child);
			Box.BoxChild boxChild = (Box.BoxChild)box[child];
			boxChild.Position = position;
			boxChild.Expand = expand;
			boxChild.Fill = fill;
		}

		/// <summary>
		/// Makes the child fill exactly one cell; top is the row and left is the column, so (2, 4)
		/// is row 2, column 4.
		/// </summary>
		static void AttachToTable(Table table, Gtk.Widget child, uint top, uint left, AttachOptions xOptions)
		{
			table.Add(child);
			Table.TableChild tableChild = (Table.TableChild)table[child];
			tableChild.TopAttach = top;
			tableChild.BottomAttach = top + 1;
			tableChild.LeftAttach = left;
			tableChild.RightAttach = left + 1;
			tableChild.XOptions = xOptions;
			tableChild.YOptions = AttachOptions.Fill;
		}

		/// <summary>
		/// Packs into vbox5, so vbox5 must exist before the first call; options are stacked in the
		/// order of the calls.
		/// </summary>
		CheckButton CreateOptionCheckButton(string name, int textId, bool active)
		{
			CheckButton check = new CheckButton();
			check.CanFocus = true;
			check.Name = name;
			check.Label = Language.Translate(textId);
			check.Active = active;
			check.DrawIndicator = true;
			check.UseUnderline = true;
			vbox5.PackStart(check, false, false, 2);
			return check;
		}

		/// <summary>
		/// The default label is the translated word followed by the number, for example "… 7";
		/// UpdatePrinterNames later replaces it with the configured printer name when there is one.
		/// table2 must exist before the first call.
		/// </summary>
		CheckButton CreatePrinterCheckButton(int number, uint top, uint left)
		{
			CheckButton check = new CheckButton();
			check.CanFocus = true;
			check.Name = "checkbutton" + number;
			check.Label = Language.Translate(4238) + " " + number;
			check.DrawIndicator = true;
			check.UseUnderline = true;
			AttachToTable(table2, check, top, left, AttachOptions.Expand | AttachOptions.Fill);
			return check;
		}
		#endregion

		#region Events
		/// <summary>
		/// Close also calls this with null args, which works because args is never read; the print
		/// system is reinitialized before the window is destroyed.
		/// </summary>
		protected void OnDeleteEvent (object o, DeleteEventArgs args)
		{
			MainWindow.InitializePrintSystem(null);
			Destroy();
		}

		protected void OnTxtIdChanged(object sender,EventArgs e)
		{
			// Clearing first makes sure nothing from the previous id stays on screen, whether the
			// new text is empty, invalid or unknown.
			CleanUp();

			int id = 0;
			// Empty or whitespace-only text leaves the form cleared with nothing loaded.
			if(txtId.Text.Trim() != "")
			{
				if(int.TryParse(txtId.Text, out id))
				{
					// DbSelect returns null for an unknown id, and that case is handled by the
					// else branch below.
					_sz = _szControl.DbSelect(id);

					//because id is in fact int, we can use SaleZoneAreaObjectConfigProvider
					_szConfig = _szConfigControl.Get(id);
					// A missing config is replaced in memory by one that carries the id; Save
					// inserts it if it is still missing then.
					if(_szConfig == null)
					{
						_szConfig = new SaleZoneAreaObjectConfigBE();
						_szConfig.Id = id;
					}

					if(_sz != null)
					{
						txtDescription.Text = _sz.Description;

						// The subtotal printer is found through the config's SContaPrinterId; when
						// no row exists, LoadPrintingInformation returns TerminalId 0, which is
						// treated here as "no printer" and shown with this terminal's number and
						// default values.
						PrinterFixedBE printer = LoadPrintingInformation(_szConfig.SContaPrinterId);

						if(printer.TerminalId == 0)
						{
							entrySubTotalTerminal.Text = IniFile.Terminal.ToString();
							cmbSubTotalPort.Entry.Text = "";
							txtSubTotalMap.Text = Constant.DOKSubtotal;
							cmbSubTotalDriver.Active = 0;
							txtSubTotalPrintCopies.Text = "1";
						}
						else
						{
							entrySubTotalTerminal.Text = printer.TerminalId.ToString();
							cmbSubTotalPort.Entry.Text = printer.Port;
							// The stored DriverId is used directly as the combo index; Save stores
							// the combo index as DriverId, so the two stay in step only while the
							// driver list order is unchanged.
							cmbSubTotalDriver.Active = printer.DriverId;
							txtSubTotalMap.Text = printer.PrinterMap;
							txtSubTotalPrintCopies.Text = printer.NumberCopies.ToString();
						}
						
						printer = new PrinterFixedBE();
						printer = LoadPrintingInformation(_szConfig.FContaPrinterId);

						if(printer.TerminalId == 0 )
						{
							entryTotalTerminal.Text = IniFile.Terminal.ToString();
							cmbTotalPort.Entry.Text = "";
							txtTotalMap.Text = Constant.DOKInvoice;
							cmbTotalDriver.Active = 0;
							txtTotalPrintCopies.Text = "1";
						}
						else
						{
							entryTotalTerminal.Text = printer.TerminalId.ToString();
							txtTotalMap.Text = printer.PrinterMap;
							cmbTotalPort.Entry.Text = printer.Port;
							cmbTotalDriver.Active = printer.DriverId;
							txtTotalPrintCopies.Text = printer.NumberCopies.ToString();
						}

						chkServiceTxCanceled.Active = _sz.ServiceTxCanceled;
						chkInactive.Active = _sz.Inactive;
						chkBlockTransferTo.Active = _sz.BlockTransferTo;
						chkBlockTransferFrom.Active = _sz.BlockTransferFrom ;
						chkInitialUserOnly.Active = _sz.InitialUserOnly;
						// The check reflects whether a scheduler record exists for the object's
						// GUID, not the object's own IsSchedulerResource flag.
						if (schedulerProvider.Get (_sz.SchedulerResource.ToString ()) == null)
							chkIsResource.Active = false;
						else
							chkIsResource.Active = true;

						chkPrintOrderOnCloseAccount.Active = _sz.PrintOrderOnCloseAccount;
						
						checkbutton1.Active = _szConfig.XPrinter1;
						checkbutton2.Active = _szConfig.XPrinter2;	
						checkbutton3.Active = _szConfig.XPrinter3;	
						checkbutton4.Active = _szConfig.XPrinter4;
						checkbutton5.Active = _szConfig.XPrinter5;	
						checkbutton6.Active = _szConfig.XPrinter6;
						checkbutton7.Active = _szConfig.XPrinter7;	
						checkbutton8.Active = _szConfig.XPrinter8;
						checkbutton9.Active = _szConfig.XPrinter9;
						checkbutton10.Active = _szConfig.XPrinter10;
						checkbutton11.Active = _szConfig.XPrinter11;	
						checkbutton12.Active = _szConfig.XPrinter12;	
						checkbutton13.Active = _szConfig.XPrinter13;	
						checkbutton14.Active = _szConfig.XPrinter14;
						checkbutton15.Active = _szConfig.XPrinter15;	
						checkbutton16.Active = _szConfig.XPrinter16;
						checkbutton17.Active = _szConfig.XPrinter17;	
						checkbutton18.Active = _szConfig.XPrinter18;
						checkbutton19.Active = _szConfig.XPrinter19;
						checkbutton20.Active = _szConfig.XPrinter20;

						// The lookups return -1 when the id is missing, and the +1 turns that into
						// the placeholder at index 0; a series at list index 2 shows at combo
						// index 3.
						cmbDocumentSeries.Active = GetSerieComboIndex(_sz.DefaultSerieId) + 1;
						cmbDocumentTypes.Active = GetDocTypeComboIndex(_sz.DefaultDocumentTypeId) + 1;

						// Copy is enabled only once an existing object has been loaded; CleanUp
						// turns it off again.
						buttonCopy.Sensitive = true;
					}
					else //_szControl._sz == null
					{
						// For an unknown id the form stays at its defaults apart from a suggested
						// description, and the blank config here has no id set; Save looks up or
						// inserts the config by id anyway.
						_sz = new SaleZoneAreaObjectBE();
						_szConfig = new SaleZoneAreaObjectConfigBE();
						_sz.Id = id;

						txtDescription.Text = GenerateSuggestedTableDescription(id);
					}
				}
				else
				{
					// Shown when the text is not empty but does not parse as an int, for example
					// "12a".
					MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(43502));
					CleanUp();
				}
			}
		}	
		
		/// <summary>
		/// Opens a keyboard for the widget recorded by ActivateKeyboard. Types are compared
		/// exactly, not with is, so only plain Entry and TextView instances reach a keyboard.
		/// </summary>
		protected void OpenKeyboard(XDctrButtonWT sender)
		{
			//abrir teclado, caso exista elemento focado...
			if(currentFocusedObject != null)
			{
				//se for textbox e caso contrario, se for numbers
				if(currentFocusedObject.GetType() == typeof(Entry))
				{
					Entry txt = (currentFocusedObject as Entry);

					// Numeric fields are recognised by the entry's widget name; their value comes
					// from the numeric keyboard's Run result, cast to decimal and written back as
					// text.
					if(txt.Name.ToString().Equals("XDctrNumbersEntry"))
					{
						XDctrNumericKeyboardWT xdctrkeyboard = new XDctrNumericKeyboardWT(this, Language.Translate(10153), false, "");

						decimal val = (decimal)xdctrkeyboard.Run();

						txt.Text = val.ToString();
					}
					else
					{
						Entry obj = (currentFocusedObject as Entry);

						// The text keyboard is given the entry by ref and edits it directly;
						// ShowAll is then called on this window.
						KeyboardWT keyboard = new KeyboardWT (this, ref obj, false, true);

						ShowAll();
					}
				}
				else if(currentFocusedObject.GetType() == typeof(TextView))
				{
					TextView obj = (currentFocusedObject as TextView);

					KeyboardWT keyboard = new KeyboardWT (this, ref obj, false, true) { Modal = true };
				}
			}
		}

		/// <summary>
		/// Turns the keyboard button off first, then back on only if the sender is exactly an
		/// Entry, TextView or FormatedEntryWT that really has focus, recording it as the input
		/// target.
		/// </summary>
		protected void ActivateKeyboard(object sender, FocusInEventArgs args)
		{
			keyboardButton.Sensitive = false;

			if(sender.GetType() == typeof(Entry))
			{
				if((sender as Entry).IsFocus)
				{
					currentFocusedObject = sender;
					keyboardButton.Sensitive = true;
				}
			}
			
			if(sender.GetType() == typeof(TextView))
			{
				if((sender as TextView).IsFocus)
				{
					currentFocusedObject = sender;
					keyboardButton.Sensitive = true;
				}
			}

			if(sender.GetType() == typeof(FormatedEntryWT))
			{
				if((sender as FormatedEntryWT).IsFocus)
				{
					currentFocusedObject = sender;
					keyboardButton.Sensitive = true;
				}
			}
		}
		#endregion

		#region Functions

		/// <summary>
		/// Each combo gets a placeholder at index 0 and then one item per list entry, which is
		/// where the index-plus-one mapping used by load and save comes from.
		/// </summary>
		void InitializeCombos()
		{
			_listDocType = _docTypesControl.GetAll();
			_listDocSeries = _docSeriesControl.GetAll().Where (s => s.Inactive == false && s.Offline == false && s.SourceBilling != (int)SourceBilling.I && s.SourceBilling != (int)SourceBilling.Z).ToList();

			cmbDocumentTypes.AppendText("(nenhum)");

			for (int i = 0; i < _listDocType.Count; i++)
			{
				cmbDocumentTypes.AppendText(_listDocType[i].Description);
			}

			cmbDocumentSeries.AppendText("(nenhuma)");

			for (int i = 0; i < _listDocSeries.Count; i++)
			{
				cmbDocumentSeries.AppendText(_listDocSeries[i].Description);
			}
		}

		/// <summary>
		/// Both driver combos get the same list in the same order, so a driver's combo index equals
		/// its position in KitchenPrintersDriversList and is stored as DriverId.
		/// </summary>
		void InitializePrinters()
		{
			listComPorts = SerialPort.GetPortNames();

			for(int i = 0; i < GlobalVars.KitchenPrintersDriversList.Length; i++)
			{
				cmbSubTotalDriver.AppendText(GlobalVars.KitchenPrintersDriversList[i]);
			}

			for(int i = 0; i < GlobalVars.KitchenPrintersDriversList.Length; i++)
			{
				cmbTotalDriver.AppendText(GlobalVars.KitchenPrintersDriversList[i]);
			}

			// Port suggestions are appended in this order: installed printers, then serial ports,
			// then device names that depend on the platform.
			for (int i = 0; i < System.Drawing.Printing.PrinterSettings.InstalledPrinters.Count; i++)
			{
				cmbSubTotalPort.AppendText(System.Drawing.Printing.PrinterSettings.InstalledPrinters[i]);
			}

			for (int i = 0; i < System.Drawing.Printing.PrinterSettings.InstalledPrinters.Count; i++)
			{
                cmbTotalPort.AppendText(System.Drawing.Printing.PrinterSettings.InstalledPrinters[i]);
			}

			for(int i = 0; i < listComPorts.Length; i++)
			{
				cmbSubTotalPort.AppendText(listComPorts[i]);
			}
			
			for(int i = 0; i < listComPorts.Length; i++)
			{
				cmbTotalPort.AppendText(listComPorts[i]);
			}

			// On Windows the names are LPT1 to LPT5 and USB001 to USB005 (i = 0 gives "LPT1"); on
			// other platforms they are /dev/usb/lp0 to 4, /dev/usb0 to 4 and /dev/lp0 to 4.
			if(Environment.OSVersion.Platform == PlatformID.Win32NT || Environment.OSVersion.Platform == PlatformID.Win32S || Environment.OSVersion.Platform == PlatformID.Win32Windows || Environment.OSVersion.Platform == PlatformID.WinCE)
			{
				for(int i = 0; i < 5; i++)
				{
					cmbSubTotalPort.AppendText("LPT" + (i+1).ToString());
				}

				for(int i = 0; i < 5; i++)
				{
					cmbSubTotalPort.AppendText("USB00" + (i+1).ToString());
				}

				for(int i = 0; i < 5; i++)
				{
					cmbTotalPort.AppendText("LPT" + (i+1).ToString());
				}
				
				for(int i = 0; i < 5; i++)
				{
					cmbTotalPort.AppendText("USB00" + (i+1).ToString());
				}
			}
			else
			{
				for(int i = 0; i < 5; i++)
				{
					cmbSubTotalPort.AppendText("/dev/usb/lp" + i.ToString());
				}
				
				for(int i = 0; i < 5; i++)
				{
					cmbSubTotalPort.AppendText("/dev/usb" + i.ToString());
				}
				
				for(int i = 0; i < 5; i++)
				{
					cmbSubTotalPort.AppendText("/dev/lp" + i.ToString());
				}
				
				for(int i = 0; i < 5; i++)
				{
					cmbTotalPort.AppendText("/dev/usb/lp" + i.ToString());
				}

				for(int i = 0; i < 5; i++)
				{
					cmbTotalPort.AppendText("/dev/usb" + i.ToString());
				}
				
				for(int i = 0; i < 5; i++)
				{
					cmbTotalPort.AppendText("/dev/lp" + i.ToString());
				}
			}
		}

		/// <summary>
		/// Replaces the default kitchen button labels with the printer names in the current config;
		/// a null config or a null name keeps the default, and an empty name gives an empty label.
		/// </summary>
		void UpdatePrinterNames()
		{
			XConfigMemoryHelper printersHelper = new XConfigMemoryHelper();
			XConfigBE printers = new XConfigBE();
			
			printers = printersHelper.Get(IniFile.ConfigID);
			
			if(printers != null)
			{
				if(printers.Printer1 != null)
				{
					checkbutton1.Label = printers.Printer1;
				}
				if(printers.Printer2 != null)
				{
					checkbutton2.Label = printers.Printer2;
				}
				if(printers.Printer3 != null)
				{
					checkbutton3.Label = printers.Printer3;
				}
				if(printers.Printer4 != null)
				{
					checkbutton4.Label = printers.Printer4;
				}
				if(printers.Printer5 != null)
				{
					checkbutton5.Label = printers.Printer5;
				}
				if(printers.Printer6 != null)
				{
					checkbutton6.Label = printers.Printer6;
				}
				if(printers.Printer7 != null)
				{
					checkbutton7.Label = printers.Printer7;
				}
				if(printers.Printer8 != null)
				{
					checkbutton8.Label = printers.Printer8;
				}
				if(printers.Printer9 != null)
				{
					checkbutton9.Label = printers.Printer9;
				}
				if(printers.Printer10 != null)
				{
					checkbutton10.Label = printers.Printer10;
				}
				if(printers.Printer11 != null)
				{
					checkbutton11.Label = printers.Printer11;
				}
				if(printers.Printer12 != null)
				{
					checkbutton12.Label = printers.Printer12;
				}
				if(printers.Printer13 != null)
				{
					checkbutton13.Label = printers.Printer13;
				}
				if(printers.Printer14 != null)
				{
					checkbutton14.Label = printers.Printer14;
				}
				if(printers.Printer15 != null)
				{
					checkbutton15.Label = printers.Printer15;
				}
				if(printers.Printer16 != null)
				{
					checkbutton16.Label = printers.Printer16;
				}
				if(printers.Printer17 != null)
				{
					checkbutton17.Label = printers.Printer17;
				}
				if(printers.Printer18 != null)
				{
					checkbutton18.Label = printers.Printer18;
				}
				if(printers.Printer19 != null)
				{
					checkbutton19.Label = printers.Printer19;
				}
				if(printers.Printer20 != null)
				{
					checkbutton20.Label = printers.Printer20;
				}
			}
		}

		/// <summary>
		/// Resets the widgets to defaults and gives _sz a fresh object; _szConfig is left as it
		/// was. Both load and save depend on this to start from a known state.
		/// </summary>
		void CleanUp()
		{
			_sz = new SaleZoneAreaObjectBE();

			txtDescription.Text = "";
			
			checkbutton1.Active = false;
			checkbutton2.Active = false;
			checkbutton3.Active = false;
			checkbutton4.Active = false;
			checkbutton5.Active = false;
			checkbutton6.Active = false;
			checkbutton7.Active = false;
			checkbutton8.Active = false;
			checkbutton9.Active = false;
			checkbutton10.Active = false;
			checkbutton11.Active = false;
			checkbutton12.Active = false;
			checkbutton13.Active = false;
			checkbutton14.Active = false;
			checkbutton15.Active = false;
			checkbutton16.Active = false;
			checkbutton17.Active = false;
			checkbutton18.Active = false;
			checkbutton19.Active = false;
			checkbutton20.Active = false;

			entryTotalTerminal.Text = "";
			entrySubTotalTerminal.Text = "";
			cmbTotalDriver.Active = 0;
			cmbSubTotalDriver.Active = 0;
			// Active -1 clears the list selection, and the entry text is cleared as well so
			// nothing typed earlier remains.
			cmbSubTotalPort.Active = -1;
			cmbSubTotalPort.Entry.Text = "";
			cmbTotalPort.Active = -1;
			cmbTotalPort.Entry.Text = "";
			txtSubTotalMap.Text = Constant.DOKSubtotal;
			txtTotalMap.Text = Constant.DOKInvoice;

			txtSubTotalPrintCopies.Text = "1";
			txtTotalPrintCopies.Text = "1";

			// Index 0 is the placeholder entry, which Save turns into id 0.
			cmbDocumentTypes.Active = 0;
			cmbDocumentSeries.Active = 0;

			chkServiceTxCanceled.Active = false;
			chkInactive.Active = false;
			chkBlockTransferTo.Active = false;
			chkBlockTransferFrom.Active = false;
			chkInitialUserOnly.Active = false;
			chkIsResource.Active = false;
			buttonCopy.Sensitive = false;

			chkPrintOrderOnCloseAccount.Active = false;
		}

		/// <summary>
		/// Saves or removes the two account printer records for the table: slot 1 is the subtotal
		/// printer and slot 2 the total printer, as passed to GetTablePrinterId and
		/// SavePrintingInformation. A slot is saved when its terminal text parses as an int;
		/// otherwise its stored rows are deleted.
		/// </summary>
		void SavePrinters(int currentSZ, out int scontaPrinterId, out int fcontaPrinterId)
		{
			int termId = 0;
			scontaPrinterId = 0;
			fcontaPrinterId = 0;

			// Read once, before either slot is saved, and used for both delete branches.
			SaleZoneAreaObjectConfigBE currrentScontaConfig = _szConfigControl.Get(currentSZ);
			
			if(int.TryParse(entrySubTotalTerminal.Text, out termId))
			{
				printer = new PrinterFixedBE();
				
				// The record id comes from the table id and the slot, so saving again updates the
				// same printer record.
				printer.Id = PrinterFixedBO.GetInstance().GetTablePrinterId(0, 1, currentSZ);
				
				try
				{
					printer.TerminalId = Convert.ToInt32(entrySubTotalTerminal.Text.Trim());
				}
				catch(System.Exception)
				{
					printer.TerminalId = IniFile.Terminal;
				}

				// With the driver combo at index 0 or unset, the record is still saved but with
				// TerminalId 0, which the load code treats as "no printer"; for example terminal
				// "3" with driver index 0 saves TerminalId 0.
				if(cmbSubTotalDriver.Active <= 0)
				{
					printer.TerminalId = 0;
				}
				else
				{
					printer.Port = cmbSubTotalPort.ActiveText;
					printer.PrinterMap = txtSubTotalMap.Text.Trim();
					printer.Driver = PrinterFixedBO.GetInstance().GetPrinterDriverString(cmbSubTotalDriver.Active);
					printer.DriverId = cmbSubTotalDriver.Active;

					// A driver index that GetPrinterDriverString maps to an empty string is also
					// stored as "no printer".
					if(printer.Driver == "")
					{
						printer.TerminalId = 0;
					}
				}

				// Invalid copy counts fall back to 1, and the widget is updated too so the
				// conversion below sees a number.
				if(!txtSubTotalPrintCopies.IsValid)
				{
					txtSubTotalPrintCopies.Text = "1";
				}
				printer.NumberCopies = Convert.ToInt32(txtSubTotalPrintCopies.Text);
				
				_printerControl.SavePrintingInformation(printer, 1);
				// The id is returned even when TerminalId is 0; the save handler decides whether
				// to link it to the config.
				scontaPrinterId = printer.Id;
			}
			else //ID INVALIDO
			{
				termId = IniFile.Terminal;
				string sql = string.Empty;

				// The delete uses the printer id already stored in the config when there is one,
				// otherwise the id derived from the table and slot, and it covers both the
				// document link rows and the printer row for this ConfigId.
				if (currrentScontaConfig != null && currrentScontaConfig.SContaPrinterId > 0)
				{
					sql = @"delete from XConfigDocumentsPrinters where printerId = " + currrentScontaConfig.SContaPrinterId + @"; delete from XConfigPrinters where Id = " + currrentScontaConfig.SContaPrinterId + @" and ConfigId = " + IniFile.ConfigID+";";
				}
				else
				{
					sql = @"delete from XConfigDocumentsPrinters where printerId = " + PrinterFixedBO.GetInstance().GetTablePrinterId(0, 1, currentSZ) + @"; delete from XConfigPrinters where Id = " + PrinterFixedBO.GetInstance().GetTablePrinterId(0, 1, currentSZ) + @" and ConfigId = " + IniFile.ConfigID+";";
				}
				
				Db.CurrentDatabase.ExecuteCommand(sql);
			}

			termId = 0;
			
			// The total printer follows the same rules as the subtotal printer, using slot 2 and
			// the total widgets.
			if( int.TryParse(entryTotalTerminal.Text, out termId) )
			{
				printer = new PrinterFixedBE();
				
				printer.Id = PrinterFixedBO.GetInstance().GetTablePrinterId(0, 2, currentSZ);
				
				try
				{
					printer.TerminalId = Convert.ToInt32(entryTotalTerminal.Text.Trim());
				}
				catch(System.Exception)
				{
					printer.TerminalId = IniFile.Terminal;
				}
				
				if(cmbTotalDriver.Active <= 0)
				{
					printer.TerminalId = 0;
				}
				else
				{
					printer.Port = cmbTotalPort.ActiveText;
					printer.PrinterMap = txtTotalMap.Text.Trim();
					printer.DriverId = cmbTotalDriver.Active;
					printer.Driver = PrinterFixedBO.GetInstance().GetPrinterDriverString(cmbTotalDriver.Active);

					if(printer.Driver == "")
					{
						printer.TerminalId = 0;
					}
				}
				
				if(!txtTotalPrintCopies.IsValid)
				{
					txtTotalPrintCopies.Text = "1";
				}
				printer.NumberCopies = Convert.ToInt32(txtTotalPrintCopies.Text);
				
				_printerControl.SavePrintingInformation(printer, 2);
				fcontaPrinterId = printer.Id;
			}
			else //ID INVALIDO
			{
				termId = IniFile.Terminal;
				string sql = string.Empty;
				
				if (currrentScontaConfig != null && currrentScontaConfig.FContaPrinterId > 0)
				{
					sql = @"delete from XConfigDocumentsPrinters where printerId = " + currrentScontaConfig.FContaPrinterId + @"; delete from XConfigPrinters where Id = " + currrentScontaConfig.FContaPrinterId + @" and ConfigId = " + IniFile.ConfigID+";";
				}
				else
				{
					sql = @"delete from XConfigDocumentsPrinters where printerId = " + PrinterFixedBO.GetInstance().GetTablePrinterId(0, 2, currentSZ) + @"; delete from XConfigPrinters where Id = " + PrinterFixedBO.GetInstance().GetTablePrinterId(0, 2, currentSZ) + @" and ConfigId = " + IniFile.ConfigID+";";
				}
				
				Db.CurrentDatabase.ExecuteCommand(sql);
			}
		}

		/// <summary>
		/// Returns a record filled with defaults (TerminalId 0, one copy) when no row matches the
		/// id in the current ConfigId, so callers can test TerminalId == 0 instead of checking for
		/// null. The SQL turns a null DriverId into 0 and a null NumberCopies into 1.
		/// </summary>
		public PrinterFixedBE LoadPrintingInformation(int printId)
		{
			PrinterFixedBE printer = new PrinterFixedBE();
			
			printer.Id = printId;
			printer.TerminalId = 0;
			printer.Port = "";
			printer.Driver = "";
			printer.DriverId = 0;
			printer.PrinterMap = "";
			printer.NumberCopies = 1;
			
			string sql = @"select 
						Port, ReportConfiguration, Terminal, Driver, ifnull(DriverId,0) as DriverId, ifnull(NumberCopies,1) as NumberCopies 
						from XConfigPrinters 
						where 
							Id = <<PRINTERID>> and 
							ConfigId = <<CONFIGID>>; ";
			
			sql = sql.Replace("<<PRINTERID>>", printId.ToString());
			sql = sql.Replace("<<CONFIGID>>", IniFile.ConfigID.ToString());
			System.Data.DataRow row = Db.CurrentDatabase.GetDataRow(sql);
			
			if(row != null)
			{
				printer.TerminalId = System.Convert.ToInt32(row["Terminal"].ToString());
				printer.Port = row["Port"].ToString();
				printer.Driver = row["Driver"].ToString();
				printer.DriverId = System.Convert.ToInt32(row["DriverId"].ToString());
				printer.PrinterMap = row["ReportConfiguration"].ToString();
				printer.NumberCopies = System.Convert.ToInt32(row["NumberCopies"].ToString());
			}

			return printer;
		}

		/// <summary>
		/// Linear search that returns the first list index with a matching id, or -1 when none
		/// matches, for example for id 0.
		/// </summary>
		int GetSerieComboIndex(int id)
		{
			for (int i = 0; i < _listDocSeries.Count; i++)
			{
				if(_listDocSeries[i].Id == id)
				{
					return i;
				}
			}
			return -1; //caso contrario Ã© igual.. (nenhum)
		}

		/// <summary>
		/// Same search over the document types, with -1 mapping to the placeholder after the caller
		/// adds 1.
		/// </summary>
		int GetDocTypeComboIndex(int id)
		{
			for (int i = 0; i < _listDocType.Count; i++)
			{
				if(_listDocType[i].Id == id)
				{
					return i;
				}
			}
			return -1;//caso contrario Ã© igual.. (nenhum)
		}

		/// <summary>
		/// Joins the translated table label and the id with a space, for example id 7 gives the
		/// label followed by " 7".
		/// </summary>
		private static string GenerateSuggestedTableDescription(int tempTableId)
		{
			return string.Format("{0} {1}", Language.Translate(4124), tempTableId);
		}
		#endregion

		#region Handlers
		/// <summary>
		/// Writes everything for the typed id. The object and its config are first loaded or
		/// created so they have database rows, then the printers are saved, the widget values are
		/// copied in, both records are updated, and the id field is cleared.
		/// </summary>
		protected void OnButtonSaveClicked(XDctrButtonWT sender)
		{
			int id;
			int termId = 0;
			int termId2 = 0;

			// A non-numeric or empty id stops the save with a warning and changes nothing.
			if(!int.TryParse(txtId.Text, out id))
			{
                MessageDG.ShowExclamation(this, Constant.ApplicationName, "Indique a mesa.");
				return;
			}

			// Reloading from the database throws away the in-memory _sz, including a new object
			// prepared by the load handler.
			_sz = _szControl.DbSelect(id);

			if(_sz == null)
			{
				_sz = new SaleZoneAreaObjectBE();
				_sz.Id = id;
				// A new object is created with SaleZoneAreaId 1 and saved at once, so the update
				// at the end of this method works on an existing row.
				_sz.SaleZoneAreaId = 1;
				DataOperationsManager.Save(_szaoProvider, _sz, true);
			}

			_szConfig = _szConfigControl.Get(id);

			if(_szConfig == null)
			{
				_szConfig = new SaleZoneAreaObjectConfigBE();
				_szConfig.Id = id;
				_szConfigControl.Insert(_szConfig);
			}

			//guarda impressoras, no _szconfig esta a queeee.. jÃ¡ apareÃ§e o id da tabela
			int fContaPrinterId = 0;
			int sContaPrinterId = 0;
			// Must run before the config ids are set below, because it returns the printer ids
			// that get stored.
			SavePrinters(_sz.Id, out sContaPrinterId, out fContaPrinterId);
			// A terminal that does not parse leaves the value at 0, which unlinks that printer
			// below.
			int.TryParse(entrySubTotalTerminal.Text,out termId);
			int.TryParse(entryTotalTerminal.Text,out termId2);

			_sz.ServiceTxCanceled = chkServiceTxCanceled.Active;
			_sz.Inactive = chkInactive.Active;
			_sz.BlockTransferTo = chkBlockTransferTo.Active;
			_sz.BlockTransferFrom = chkBlockTransferFrom.Active;
			_sz.InitialUserOnly = chkInitialUserOnly.Active;
			_sz.IsSchedulerResource = chkIsResource.Active;
			_sz.PrintOrderOnCloseAccount = chkPrintOrderOnCloseAccount.Active;

			// Makes sure the scheduler record always has a non-empty key; the GUID is stored when
			// the object is saved below.
			if (_sz.SchedulerResource == System.Guid.Empty ) {
				_sz.SchedulerResource = System.Guid.NewGuid ();
			}

			// Basta guardar os que o user quer que aparecam, ao entrar no popup sÃ³ os interessantes aparecem ...
			schedulerProvider.UpdateSchedulerResource (_sz.IsSchedulerResource, _sz.SchedulerResource, _sz.Description, System.Guid.Empty, typeof (SaleZoneAreaObjectBE), false);

			_sz.Description = txtDescription.Text;
			
			_szConfig.XPrinter1 = checkbutton1.Active;
			_szConfig.XPrinter2 = checkbutton2.Active;
			_szConfig.XPrinter3 = checkbutton3.Active;
			_szConfig.XPrinter4 = checkbutton4.Active;
			_szConfig.XPrinter5 = checkbutton5.Active;
			_szConfig.XPrinter6 = checkbutton6.Active;
			_szConfig.XPrinter7 = checkbutton7.Active;
			_szConfig.XPrinter8 = checkbutton8.Active;
			_szConfig.XPrinter9 = checkbutton9.Active;
			_szConfig.XPrinter10 = checkbutton10.Active;
			_szConfig.XPrinter11 = checkbutton11.Active;
			_szConfig.XPrinter12 = checkbutton12.Active;
			_szConfig.XPrinter13 = checkbutton13.Active;
			_szConfig.XPrinter14 = checkbutton14.Active;
			_szConfig.XPrinter15 = checkbutton15.Active;
			_szConfig.XPrinter16 = checkbutton16.Active;
			_szConfig.XPrinter17 = checkbutton17.Active;
			_szConfig.XPrinter18 = checkbutton18.Active;
			_szConfig.XPrinter19 = checkbutton19.Active;
			_szConfig.XPrinter20 = checkbutton20.Active;

			// A printer id is linked only when the terminal is above 0; terminal "0" still saves a
			// printer record in SavePrinters, but the config stores 0.
			if(termId > 0)
			{
			    _szConfig.SContaPrinterId = sContaPrinterId;
			}
			else
			{
				_szConfig.SContaPrinterId = 0;
			}
			
			if(termId2 > 0)
			{
				_szConfig.FContaPrinterId = fContaPrinterId;
			}
			else
			{
				_szConfig.FContaPrinterId = 0;
			}

			// Combo index 0 (the placeholder) or -1 stores 0; any other index n maps back to list
			// item n - 1.
			if (cmbDocumentSeries.Active <= 0)
				_sz.DefaultSerieId = 0;
			else
				_sz.DefaultSerieId = _listDocSeries[cmbDocumentSeries.Active - 1].Id;

			if (cmbDocumentTypes.Active <= 0)
				_sz.DefaultDocumentTypeId = 0;
			else
				_sz.DefaultDocumentTypeId = _listDocType[cmbDocumentTypes.Active - 1].Id;

			DataOperationsManager.Save(_szaoProvider, _sz, false);
			_szConfigControl.Update(_szConfig);

			// Clearing the id fires OnTxtIdChanged with empty text, which resets the form for the
			// next table.
			txtId.Text = "";
			
			if(txtId.CanFocus)
			{
				txtId.GrabFocus();
			}
		}

		/// <summary>
		/// Reloads the global table and config lists so other screens see the edits, notifies the
		/// other terminals, then closes through the delete handler.
		/// </summary>
		protected void OnButtonCloseClicked (XDctrButtonWT sender)
		{
			GlobalVars.GlobalListBoardsBD = SaleZoneAreaObjectBO.GetInstance().GetAllSaleZoneAreaObjectFaster();
			GlobalVars.GlobalListBoardsConfig = _szConfigControl.GetAll();

			TerminalProvider terminalProv = new TerminalProvider ();
			terminalProv.NotifyTerminals_Configuration ();

			OnDeleteEvent(this,null);
		}

		/// <summary>
		/// Gathers the printer settings shown on screen under the same rules as SavePrinters,
		/// without writing any printer rows, and opens a modal copy dialog with them.
		/// </summary>
		protected void OnButtonCopyClicked(XDctrButtonWT sender)
		{
			// Needs a loaded table with a positive id; the form's default _sz from CleanUp has no
			// id set here.
			if(_sz == null) return;
			if(_sz.Id <= 0) return;

			PrinterFixedBE subp = new PrinterFixedBE();
			try { subp.TerminalId = Convert.ToInt32(entrySubTotalTerminal.Text.Trim()); }
			catch(System.Exception) { subp.TerminalId = RalnoRa.Utils.IniFile.Terminal; }
			// Index 0 of the driver combo, or an empty driver string, gives TerminalId 0 and means
			// "no printer", as in SavePrinters.
			if(cmbSubTotalDriver.Active <= 0) { subp.TerminalId = 0; }
			else
			{
				subp.Port = cmbSubTotalPort.ActiveText;
				subp.PrinterMap = txtSubTotalMap.Text.Trim();
				subp.Driver = RalnoRa.Business.PrinterFixedBO.GetInstance().GetPrinterDriverString(cmbSubTotalDriver.Active);
				subp.DriverId = cmbSubTotalDriver.Active;

				if(subp.Driver == "") { subp.TerminalId = 0; }
			}
			// Same copy-count fallback as in SavePrinters, which also writes "1" back into the
			// widget.
			if (!txtSubTotalPrintCopies.IsValid) { txtSubTotalPrintCopies.Text = "1"; }
			subp.NumberCopies = Convert.ToInt32(txtSubTotalPrintCopies.Text);

			PrinterFixedBE totalp = new PrinterFixedBE();
			try { totalp.TerminalId = Convert.ToInt32(entryTotalTerminal.Text.Trim()); }
			catch(System.Exception) { totalp.TerminalId = RalnoRa.Utils.IniFile.Terminal; }
			if(cmbTotalDriver.Active <= 0) { totalp.TerminalId = 0; }
			else
			{
				totalp.Port = cmbTotalPort.ActiveText;
				totalp.PrinterMap = txtTotalMap.Text.Trim();
				totalp.Driver = RalnoRa.Business.PrinterFixedBO.GetInstance().GetPrinterDriverString(cmbTotalDriver.Active);
				totalp.DriverId = cmbTotalDriver.Active;

				if(totalp.Driver == "") { totalp.TerminalId = 0; }
			}
			if (!txtTotalPrintCopies.IsValid) { txtTotalPrintCopies.Text = "1"; }
			totalp.NumberCopies = Convert.ToInt32(txtTotalPrintCopies.Text);

			// Saves _sz as it is held in memory; description and option edits on screen are not
			// copied into it here.
			DataOperationsManager.Save(_szaoProvider, _sz, false);

			// The copy dialog receives the object and both printers' terminal, driver index, port,
			// map and copy count as plain values.
			SaleZoneAreaObjectCopyUI fc = new SaleZoneAreaObjectCopyUI(this, _sz, subp.TerminalId, subp.DriverId, subp.Port, subp.PrinterMap, subp.NumberCopies,
			                                                           totalp.TerminalId, totalp.DriverId, totalp.Port, totalp.PrinterMap, totalp.NumberCopies) { Modal = true };
			fc.ShowAll();
		}
		#endregion
	}
}
