/*
 * Maintains the currency table in a modal, undecorated dialog. A left-hand form edits one
 * currency: code, description, symbol and its position, decimal places, exchange date and rate. A
 * right-hand grid lists every currency returned by CurrencyProvider.GetAll. Activating a row
 * copies that record into the form and sets currentDocumentCurrency. Save then updates that record
 * or, while it is null, inserts a new one, and Delete removes it under guard conditions;
 * ClearWidgets returns the form to new-record mode after each of these. Closing the window by
 * either route writes the loaded list back to GlobalVars.GlobalCurrencyList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using RalnoRa.Entities;
using RalnoRa.Data;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;


namespace XRest
{
	public class XConfigCurrencyUI : Gtk.Window
	{
		#region Variables
		
		private Fixed _backFixed;

		private VBox _mainVbox;
		private VBox _mainVboxRight;
		private VBox _mainVboxLeft;

		private Entry entryCod;
		private Entry entryDescription;
		private Entry entrySymbol;
		private ComboBox comboboxSymbolPosition;
		private Entry entryDate;
		private Entry entryReferenceCurrency;
		private Entry entryExchangeValor;
		
		private XDctrDateCalendarWT calendar;
		private Label labelReference;
		
		private EntryXD entryDecimalPlaces;
		private EntryXD entryDecimalItemPlaces;

		private XDctrButtonWT keyboardButton;
		private XDctrButtonWT buttonDelete;
		private XDctrButtonWT buttonClose;
		private XDctrButtonWT buttonSave;
		
		private Gtk.Window parentWindow;
		
		private DataGridList<DocumentCurrencyBE> dataGrid;
		/// <summary>
		/// List returned by the provider at load; it is handed to the grid and written back to
		/// GlobalVars.GlobalCurrencyList on close.
		/// </summary>
		private List<DocumentCurrencyBE> documentCurrencyList;
		
		/// <summary>
		/// Selected record, or null for new-record mode; set by OnRowActivated, cleared by
		/// ClearWidgets, and both Save and Delete branch on it.
		/// </summary>
		private DocumentCurrencyBE currentDocumentCurrency;
		/// <summary>
		/// Copy of GlobalVars.GlobalCurrency taken once in FillWidgets, used as the left side of
		/// the reference label.
		/// </summary>
		private DocumentCurrencyBE actualCurrency;

		private CurrencyProvider currencyProvider;
		
		// Teclado composição de texto
		private System.Object currentFocusedObject = null;

		#endregion

		#region Constructor

		/// <summary>
		/// Gtk.Window configured as a dialog: modal, transient for and centred on the caller, with
		/// no decorations.
		/// </summary>
		public XConfigCurrencyUI (Gtk.Window parent) : base(Gtk.WindowType.Toplevel)
		{
			this.Parent = parent;
			parentWindow = parent;
			Modal = true;
			TransientFor = parent;
			this.TypeHint = Gdk.WindowTypeHint.Dialog;
			this.Decorated = false;
			this.WindowPosition = Gtk.WindowPosition.CenterOnParent;
			
			// MyBuild must run first, because FillWidgets packs the grid into _mainVboxRight and
			// its ClearWidgets call writes to the entries created there.
			this.MyBuild();
			this.FillWidgets();

			// Disabled until ActivateKeyboard sees one of the hooked entries take focus.
			keyboardButton.Sensitive = false;
			// Replaces the Clicked handler added in MyBuild, so OpenKeyboard runs once per click.
			this.keyboardButton.Clicked -= new XDctrButtonWT.XDctrButtonClickedEventHandler (OpenKeyboard);
			this.keyboardButton.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler (OpenKeyboard);
		
			// Closing through the window manager publishes the list just as the Close button does.
			this.DeleteEvent += delegate(object o, DeleteEventArgs args) { GlobalVars.GlobalCurrencyList = this.documentCurrencyList; };
			
			this.ShowAll();
		}
		
		#endregion

		#region MyBuild

		/// <summary>
		/// Builds the whole layout. Labels and entries sit in the left column and the exchange tab
		/// sits below them. The right column stays empty until FillWidgets adds the grid, and the
		/// button row sits underneath.
		/// </summary>
		private void MyBuild()
		{
			#region Labels

			Label labelCod = new Label(Language.Translate(4139)); // Código
			labelCod.WidthRequest = ViewUtils.scale(80);
			labelCod.Xalign = 0;
			SkinUtilsUI.Font.SetLabelFont(labelCod, false, SkinUtilsUI.Font.FontSize.Paragraph1);

			Label labelDescr = new Label(Language.Translate(70));
			labelDescr.WidthRequest = ViewUtils.scale(80);
			labelDescr.Xalign = 0;
			SkinUtilsUI.Font.SetLabelFont(labelDescr, false, SkinUtilsUI.Font.FontSize.Paragraph1);

			Label labelSymbol = new Label("ISO-4217"); // Símbolo
			labelSymbol.WidthRequest = ViewUtils.scale(60);
			labelSymbol.Xalign = 0;
			SkinUtilsUI.Font.SetLabelFont(labelSymbol, false, SkinUtilsUI.Font.FontSize.Paragraph1);

			Label labelCurrSymbol = new Label(Language.Translate(14005)); // Símbolo da moeda
			labelCurrSymbol.WidthRequest = ViewUtils.scale(80);
			labelCurrSymbol.Xalign = 0;
			SkinUtilsUI.Font.SetLabelFont(labelCurrSymbol, false, SkinUtilsUI.Font.FontSize.Paragraph1);

			Label labelSymbPos = new Label(Language.Translate(15032)); // Posição do símbolo monetário
			labelSymbPos.WidthRequest = ViewUtils.scale(100);
			labelSymbPos.Xalign = 1;
			SkinUtilsUI.Font.SetLabelFont(labelSymbPos, false, SkinUtilsUI.Font.FontSize.Paragraph1);

			Label labelDate = new Label(Language.Translate(10151)); // Data
			labelDate.WidthRequest = ViewUtils.scale(100);
			labelDate.Xalign = 0;
			
			Label labelReferenceCurrency = new Label(Language.Translate(15028)); // Moeda de referência
			labelReferenceCurrency.WidthRequest = ViewUtils.scale(100);
			labelReferenceCurrency.Xalign = 0;

			Label labelExchangeRate = new Label(Language.Translate(15029)); // Câmbio
			labelExchangeRate.WidthRequest = ViewUtils.scale(100);
			labelExchangeRate.Xalign = 0;

			labelReference = new Label();
			#endregion
			
			#region Left
			
			this._mainVboxLeft = new VBox();

				#region Código Linha

			HBox hboxCod = new HBox();

			hboxCod.PackStart(labelCod, false, false, 5);

			entryCod = new Entry();
			// Only the code, description, symbol, reference and rate entries report focus for the
			// on-screen keyboard; the date and decimal-place entries do not.
			entryCod.FocusInEvent += new Gtk.FocusInEventHandler(ActivateKeyboard);
			
			entryCod.WidthRequest = ViewUtils.scale(70);

			hboxCod.PackStart(entryCod, false, false, 5);

			hboxCod.PackStart(labelSymbol, true, true, 5);

			_mainVboxLeft.PackStart(hboxCod, false, false, 5);

				#endregion
				#region Descrição Linha

			HBox hboxDescrpition = new HBox();

			hboxDescrpition.PackStart(labelDescr, false, false, 5);

			entryDescription = new Entry();
			entryDescription.FocusInEvent += new Gtk.FocusInEventHandler(ActivateKeyboard);
			entryDescription.WidthRequest = ViewUtils.scale(100);
			
			hboxDescrpition.PackStart(entryDescription, false, false, 5);

			_mainVboxLeft.PackStart(hboxDescrpition, false, false, 5);

				#endregion
				#region Símbolo monetário

			HBox hboxCurrSymbol = new HBox();

			hboxCurrSymbol.PackStart(labelCurrSymbol, false, false, 5);

			entrySymbol = new Entry();
			entrySymbol.FocusInEvent += new Gtk.FocusInEventHandler(ActivateKeyboard);
			
			entrySymbol.WidthRequest = ViewUtils.scale(70);

			hboxCurrSymbol.PackStart(entrySymbol, false, false, 5);

			hboxCurrSymbol.PackStart(labelSymbPos, true, true, 5);

			// The combo's selected index (0 or 1) is stored directly as SymbolPosition on save.
			// Index 1 is the default here and in ClearWidgets.
			string[] symbolList = { Language.Translate(12310), Language.Translate(12311) }; // Anterior a Direita, Posterior a direita
			comboboxSymbolPosition = new ComboBox(symbolList);
			comboboxSymbolPosition.Active = 1;
			comboboxSymbolPosition.WidthRequest = ViewUtils.scale(80);

			hboxCurrSymbol.PackStart(comboboxSymbolPosition, false, false, 5);

			_mainVboxLeft.PackStart(hboxCurrSymbol, false, false, 5);

				#endregion
				#region N. de casas decimais

			Label nDecimalPalaces = new Label(Language.Translate(15030)); // N. de casas decimais
			nDecimalPalaces.WidthRequest = ViewUtils.scale(80);
			nDecimalPalaces.Xalign = 0;
			SkinUtilsUI.Font.SetLabelFont(nDecimalPalaces, false, SkinUtilsUI.Font.FontSize.Paragraph1);

			// Integer-formatted entry; its value is read back with GetInteger when saving.
			this.entryDecimalPlaces = new EntryXD();
			entryDecimalPlaces.HasFrame = true;
			this.entryDecimalPlaces.Format = EntryXD.FormatType.Integer;
			this.entryDecimalPlaces.WidthRequest = ViewUtils.scale(80);

			HBox hboxDecimalPlaces = new HBox();
			hboxDecimalPlaces.PackStart(nDecimalPalaces, true, true, 5);
			hboxDecimalPlaces.PackStart(entryDecimalPlaces, false, false, 5);

			_mainVboxLeft.PackStart(hboxDecimalPlaces, false, false, 5);

				#endregion
				#region N. de casas decimais do valor

			HBox hboxDecimalItemPlaces = new HBox();
			Label nDecimalItemPalaces = new Label(Language.Translate(15031)); // N. de casas decimais do valor
			nDecimalItemPalaces.WidthRequest = ViewUtils.scale(80);
			nDecimalItemPalaces.Xalign = 0;
			SkinUtilsUI.Font.SetLabelFont(nDecimalItemPalaces, false, SkinUtilsUI.Font.FontSize.Paragraph1);

			this.entryDecimalItemPlaces = new EntryXD();
			entryDecimalItemPlaces.HasFrame = true;
			this.entryDecimalItemPlaces.Format = EntryXD.FormatType.Integer;
			this.entryDecimalItemPlaces.WidthRequest = ViewUtils.scale(80);

			hboxDecimalItemPlaces.PackStart(nDecimalItemPalaces, true, true, 5);
			hboxDecimalItemPlaces.PackStart(entryDecimalItemPlaces, false, false, 5);

			_mainVboxLeft.PackStart(hboxDecimalItemPlaces, false, false, 5);

				#endregion

				#region CAMBIO

			NotebookXD newNotebook = new NotebookXD();
			newNotebook.WidthRequest = ViewUtils.scale(400);
			newNotebook.HeightRequest = ViewUtils.scaleHeight(195);
			VBox tabNewCurrencyVbox = new VBox();
			newNotebook.AddNewTab(Language.Translate(14003), (Gdk.Pixbuf)null, tabNewCurrencyVbox);

			HBox hboxDateCalendar = new HBox();
			hboxDateCalendar.PackStart(labelDate, true, true, 5);
			entryDate = new Entry();
			this.entryDate.WidthRequest = ViewUtils.scale(100);
			hboxDateCalendar.PackStart(entryDate, false, false, 5);
			// Its DateChanged handler, hooked in FillWidgets, keeps entryDate in yyyy-MM-dd form
			// so Save can parse it.
			this.calendar = new XDctrDateCalendarWT();
			this.calendar.WidthRequest =  ViewUtils.scale(160);
			this.calendar.HeightRequest = ViewUtils.scaleHeight(30);
			this.calendar.CalendarSize = XDctrDateCalendarWT.CalendarSizes.Small;
			hboxDateCalendar.PackStart(this.calendar, false, false, 5);
			tabNewCurrencyVbox.PackStart(hboxDateCalendar, false, false, 5);

			HBox hboxCurrenceyRef = new HBox();
			hboxCurrenceyRef.PackStart(labelReferenceCurrency, true, true, 5);
			entryReferenceCurrency = new Entry();
			entryReferenceCurrency.FocusInEvent += new Gtk.FocusInEventHandler(ActivateKeyboard);
			this.entryReferenceCurrency.WidthRequest = ViewUtils.scale(80);
			hboxCurrenceyRef.PackStart(entryReferenceCurrency, false, false, 5);
			tabNewCurrencyVbox.PackStart(hboxCurrenceyRef, false, false, 5);

			HBox hboxExange = new HBox();
			hboxExange.PackStart(labelExchangeRate, true, true, 5);
			entryExchangeValor = new Entry();
			entryExchangeValor.FocusInEvent += new Gtk.FocusInEventHandler(ActivateKeyboard);
			this.entryExchangeValor.WidthRequest = ViewUtils.scale(80);
			hboxExange.PackStart(entryExchangeValor, false, false, 5);
			tabNewCurrencyVbox.PackStart(hboxExange, false, false, 5);

			HBox hboxReference = new HBox();
			// Filled by OnRowActivated with a "1 X = rate Y" line and emptied by ClearWidgets.
			this.labelReference.HeightRequest = ViewUtils.scaleHeight(45);
			hboxReference.PackStart(this.labelReference, true, true, 5);
			tabNewCurrencyVbox.PackStart(hboxReference, false, false, 5);

			_mainVboxLeft.PackStart(newNotebook, false, false, 5);

				#endregion

			// An empty expanding Fixed takes the spare height so the rows above stay packed at the
			// top.
			_mainVboxLeft.PackStart(new Fixed(), true, true, 5);

			#endregion //fim Left
			#region Buttons

			HBox hboxButtons = new HBox();

			this.keyboardButton = new XDctrButtonWT(ButtonType.Keyboard);
			this.keyboardButton.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OpenKeyboard); 
			keyboardButton.HeightRequest = ViewUtils.scaleHeight(45);
			hboxButtons.PackStart(keyboardButton, false, false, 5);

			// Buttons packed with PackEnd are laid out from the right edge inward in packing
			// order, giving Save at the far right, then Close, then Delete.
			this.buttonSave = new XDctrButtonWT(ButtonType.Save);
			this.buttonSave.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonSaveClicked);
			buttonSave.HeightRequest = ViewUtils.scaleHeight(45);
			hboxButtons.PackEnd(this.buttonSave, false, false, 5);

			this.buttonClose = new XDctrButtonWT(ButtonType.Close);
			this.buttonClose.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonCloseClicked);
			buttonClose.HeightRequest = ViewUtils.scaleHeight(45);
			hboxButtons.PackEnd(this.buttonClose, false, false, 5);

			this.buttonDelete = new XDctrButtonWT(ButtonType.Remove);
			this.buttonDelete.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(this.OnButtonDeleteClicked);
			buttonDelete.HeightRequest = ViewUtils.scaleHeight(45);

			hboxButtons.PackEnd(this.buttonDelete, false, false, 5);
			#endregion //fim Buttons
			#region Main

			HBox hboxMain = new HBox();
			hboxMain.PackStart(this._mainVboxLeft, false, false, 5);
	     	
			this._mainVboxRight = new VBox();
			// Left empty here; FillWidgets adds the data grid to it.
			hboxMain.PackStart(this._mainVboxRight, false, true, 5);

			this._mainVbox = new VBox();
			this._mainVbox.BorderWidth = (uint)ViewUtils.scale(15);
			this._mainVbox.PackStart(hboxMain, true, true, 0);
			this._mainVbox.PackStart(hboxButtons, false, false, 0);

			int windowWidth = ViewUtils.scale(950);
			int windowHeight = ViewUtils.scaleHeight(500);

			this.WidthRequest = windowWidth;
			this.HeightRequest = windowHeight;
			this._mainVbox.WidthRequest = windowWidth;
			this._mainVbox.HeightRequest = windowHeight;

			this._backFixed = new Fixed();

			// The background Fixed is sized to the same scaled width and height as the window and
			// the main box placed on it.
			SkinUtilsUI.Background.SetFixedBackgroundColor(_backFixed, windowWidth, windowHeight);

			this._backFixed.Put(this._mainVbox, 0, 0);
			this.Add(this._backFixed);    //end mainFixed

			#endregion

			this.ShowAll();
		}
		
		#endregion

		#region FillWidgets

		/// <summary>
		/// Loads all currencies, wires the grid into the right column, shows the base currency as a
		/// read-only reference and resets the form. Any exception is logged, and the window stays
		/// with whatever had been built up to that point.
		/// </summary>
		private void FillWidgets()
		{
			try
			{
				currencyProvider = new CurrencyProvider();
				
				documentCurrencyList = currencyProvider.GetAll();
			
				// Each column spec is "header,PropertyName,alignment"; the grid binds to the same
				// list instance held in documentCurrencyList.
				dataGrid = new DataGridList<DocumentCurrencyBE>(documentCurrencyList,
				                                                new string[] { Language.Translate(4251)+",KeyId,left",
					                                                           Language.Translate(70)+",Description,left",
				                                                               Language.Translate(14003)+",EuroConvertionRate,right",
				                                                               Language.Translate(14005)+",Symbol,left",
				                                                               Language.Translate(14006)+",SymbolPositionHolder,left",
				                                                               Language.Translate(10151)+",DateHolder,left" });
				this.dataGrid.WidthRequest = ViewUtils.scale(500);
				// Row activation is the only way a record enters edit mode.
				this.dataGrid.RowActivated += new Gtk.RowActivatedHandler(this.OnRowActivated);

				this.dataGrid.SetDataGridLines(Gtk.TreeViewGridLines.Both);
				this.dataGrid.SetSortableAndReordenable(true, true);
				this.dataGrid.SetColumnsResizable(true);
				this.dataGrid.SetScrollBarPolicy(Gtk.PolicyType.Automatic, Gtk.PolicyType.Automatic);
				this.dataGrid.ShowAll();

				this._mainVboxRight.PackStart(this.dataGrid, true, true, 5);

				// Not focusable, so the keyboard button never targets it; its text follows
				// GlobalVars.GlobalCurrency.
				this.entryReferenceCurrency.CanFocus = false;

				this.actualCurrency = GlobalVars.GlobalCurrency;

				this.entryReferenceCurrency.Text = this.actualCurrency.Description;

				this.calendar.DateChanged += delegate(DateTime dateTime) { entryDate.Text = this.calendar.Value.ToString("yyyy-MM-dd"); };

				// Starts in new-record mode with today's date and default decimal places.
				ClearWidgets();
			}
			catch (Exception ex)
			{
				RalnoRa.Utils.Log.Write(ex);
			}
		}
		#endregion

		#region Events

		/// <summary>
		/// Invoked from the Delete button with null args. The record is deleted only when one is
		/// selected, more than one row exists, it is not GlobalVars.GlobalCurrency and it is not
		/// the terminal's default currency. In any other case nothing is deleted.
		/// </summary>
		protected void OnDeleteEvent(object o, DeleteEventArgs args)
		{
			try
			{
				if (this.currentDocumentCurrency != null && this.dataGrid.DocumentList.Count>1 && this.currentDocumentCurrency.Id != GlobalVars.GlobalCurrency.Id)
				{
					// Selecting the terminal's default currency shows message 44258 instead of
					// deleting.
					if(IniFile.TerminalConfiguration.DefaultCurrency != this.currentDocumentCurrency.Id)
					{
						// The row leaves the list only if the provider reports success; the grid
						// is refreshed in both cases.
						if (this.currencyProvider.Delete(this.currentDocumentCurrency))
						{
							this.dataGrid.DocumentList.Remove(this.currentDocumentCurrency);
						}
						this.dataGrid.ReConnectData();	
					}
					else
					{
						MessageDG.ShowInfo( this, RalnoRa.Utils.Constant.ApplicationName,Language.Translate(44258));
					}
				}
			} catch(Exception) {
				
			}
			// Runs on every path, so the selection is dropped even when nothing was deleted.
			ClearWidgets();
		}

		/// <summary>
		/// Validates the form, then either updates the selected record in place or inserts a new
		/// one. Each path saves through CurrencyProvider, refreshes the grid and clears the form.
		/// Exceptions are logged, and the form then keeps its contents.
		/// </summary>
		protected void OnButtonSaveClicked(object sender)
		{
			try
			{
				// Code and description are required; each failure shows its own message and stops
				// the save.
				if (string.IsNullOrEmpty(entryCod.Text))
				{
					MessageDG.ShowInfo( this, RalnoRa.Utils.Constant.ApplicationName,Language.Translate(14007));
					return;
				}
				
				if (string.IsNullOrEmpty(entryDescription.Text))
				{
					MessageDG.ShowInfo( this, RalnoRa.Utils.Constant.ApplicationName,Language.Translate(14008));
					return;
				}
				
				decimal exchangeValue;
				// The rate must be non-empty and its parsed value above zero, so "0" or "-3" are
				// rejected with message 14009.
				RalnoRa.Utils.StringUtils.TryGetDecimal(entryExchangeValor.Text, out exchangeValue);
				if (string.IsNullOrEmpty(entryExchangeValor.Text) || exchangeValue <= decimal.Zero)
				{
					MessageDG.ShowInfo( this, RalnoRa.Utils.Constant.ApplicationName,Language.Translate(14009));
					return;
				}

				if (currentDocumentCurrency != null)
				{
					// Looks the record up by Id in the grid's list, so the edits land on the
					// instance the grid displays.
					DocumentCurrencyBE currencyBERef = this.dataGrid.DocumentList.SingleOrDefault(c => c.Id == currentDocumentCurrency.Id);
					
					currencyBERef.KeyId = this.entryCod.Text;
					currencyBERef.Description = this.entryDescription.Text;
					currencyBERef.Symbol = this.entrySymbol.Text;
					currencyBERef.SymbolPosition = this.comboboxSymbolPosition.Active;
					// Parses the yyyy-MM-dd text kept in entryDate by the calendar handler,
					// ClearWidgets and OnRowActivated.
					currencyBERef.Date = Convert.ToDateTime(entryDate.Text);
					currencyBERef.EuroConvertionRate = RalnoRa.Utils.StringUtils.StringToDecimal(this.entryExchangeValor.Text);
					// When ClientCountryCode is 351 and the code is "EUR", DecimalPlaces is forced
					// to 2 whatever the entry holds.
					if((SolroMex.ClientCountryCode == 351) && currencyBERef.KeyId == "EUR")
					{
						currencyBERef.DecimalPlaces =2 ;
					}
					else
					{
						currencyBERef.DecimalPlaces = entryDecimalPlaces.GetInteger();
					}
					
					currencyBERef.DecimalItemPlaces = entryDecimalItemPlaces.GetInteger();
					
					// The update path passes false to Save; the insert path below passes true.
					this.currencyProvider.Save(currencyBERef, false);
					
					// If the edited record is the global base currency, the global reference and
					// the read-only reference entry are replaced with the edited object.
					if (GlobalVars.GlobalCurrency.Id == currencyBERef.Id)
					{
						GlobalVars.GlobalCurrency = currencyBERef;
						this.entryReferenceCurrency.Text = currencyBERef.Description;
						// Alterar a moeda de base
					}
					dataGrid.ReConnectData();
					// The same replacement is made for GlobalVars.GlobalActualCurrency when it is
					// the edited record.
					if (GlobalVars.GlobalActualCurrency.Id == currencyBERef.Id)
					{
						GlobalVars.GlobalActualCurrency =  currencyBERef;
					}
				}
				else
				{
					DocumentCurrencyBE documentCurrency = new DocumentCurrencyBE();
		
					// Next id is the table's maximum id plus one, or 1 when the table is empty;
					// with ids 1, 2 and 5 the new record gets 6.
					int currencyId = Convert.ToInt32(Db.CurrentDatabase.GetDataRow("Select ifnull( Max(id) + 1,1) From XConfigCurrency;")[0].ToString());
					documentCurrency.Id = currencyId;
					documentCurrency.KeyId = this.entryCod.Text;
					documentCurrency.Description = this.entryDescription.Text;
					documentCurrency.Symbol = this.entrySymbol.Text;
					documentCurrency.SymbolPosition = this.comboboxSymbolPosition.Active;
					documentCurrency.Date = Convert.ToDateTime(entryDate.Text);
					documentCurrency.EuroConvertionRate = RalnoRa.Utils.StringUtils.StringToDecimal(this.entryExchangeValor.Text);
					documentCurrency.DecimalPlaces = entryDecimalPlaces.GetInteger();
					documentCurrency.DecimalItemPlaces = entryDecimalItemPlaces.GetInteger();

					this.currencyProvider.Save(documentCurrency, true);
					
					// The new record is added to the grid's list and also to the global list, so
					// both show it before the window closes.
					this.dataGrid.DocumentList.Add(documentCurrency);
					
					RalnoRa.Utils.GlobalVars.GlobalCurrencyList.Add(documentCurrency);
					
					this.dataGrid.ReConnectData();
				}
				ClearWidgets();
			}
			catch (Exception ex)
			{
				RalnoRa.Utils.Log.Write(ex);
			}
		}

		/// <summary>
		/// Publishes the loaded list globally, then destroys the window.
		/// </summary>
		protected void OnButtonCloseClicked(object sender)
		{
			GlobalVars.GlobalCurrencyList = this.documentCurrencyList;
			this.Destroy();
		}

		/// <summary>
		/// Copies every field of the activated row into the form and enables Delete; a later Save
		/// then updates this record.
		/// </summary>
		protected void OnRowActivated(object o, Gtk.RowActivatedArgs args)
		{
			this.currentDocumentCurrency = this.dataGrid.GetSelectedDocument();
			this.buttonDelete.Sensitive = true;
			
			this.entryCod.Text = this.currentDocumentCurrency.KeyId;
			this.entryDescription.Text = this.currentDocumentCurrency.Description;
			this.entrySymbol.Text = this.currentDocumentCurrency.Symbol;
			this.comboboxSymbolPosition.Active = this.currentDocumentCurrency.SymbolPosition;
			
			this.entryDecimalPlaces.Text = this.currentDocumentCurrency.DecimalPlaces.ToString();
			this.entryDecimalItemPlaces.Text = this.currentDocumentCurrency.DecimalItemPlaces.ToString();
			
			this.entryDate.Text = this.currentDocumentCurrency.Date.ToString("yyyy-MM-dd");
			this.calendar.Value = this.currentDocumentCurrency.Date;
			// Shows at least two and at most eight decimals: 1.5 becomes "1.50" and 0.123456789
			// becomes "0.12345679".
			this.entryExchangeValor.Text = string.Format("{0:0.00######}",this.currentDocumentCurrency.EuroConvertionRate);
			// The rate entry is locked for the record with Id 1; ClearWidgets unlocks it again.
			if (this.currentDocumentCurrency.Id == 1)
			{
				this.entryExchangeValor.Sensitive = false;
			}
			else
			{
				this.entryExchangeValor.Sensitive = true;
			}
			
			// For a base description "A", a row "B" and a rate of 1.1, this reads "1 A = 1.10 B".
			this.labelReference.Text = "1 " + this.actualCurrency.Description + " = " + string.Format("{0:0.00######}", this.currentDocumentCurrency.EuroConvertionRate) + " " + this.currentDocumentCurrency.Description;
		}

		protected void OnButtonDeleteClicked(object sender)
		{
			// Passes null arguments, so the delete logic must not touch args.
			this.OnDeleteEvent(this, null);
		}
		#endregion
		
		/// <summary>
		/// Returns the form to new-record mode after load, save and delete: blank text fields,
		/// today's date, symbol position index 1, two decimal places each, no selection and Delete
		/// disabled.
		/// </summary>
		private void ClearWidgets()
		{
			this.entryCod.Text = string.Empty;
			this.entryDescription.Text = string.Empty;
			this.entrySymbol.Text = string.Empty;
			this.comboboxSymbolPosition.Active = 1;

			this.entryDate.Text = DateTime.Now.ToString("yyyy-MM-dd");
			this.calendar.Value = DateTime.Now;
			this.entryExchangeValor.Text = string.Empty;
			this.labelReference.Text = string.Empty;
			this.entryExchangeValor.Sensitive = true;
			
			this.entryDecimalPlaces.Text = "2";
			this.entryDecimalItemPlaces.Text = "2";
			
			this.currentDocumentCurrency = null;
			this.buttonDelete.Sensitive = false;
		}

		
		/// <summary>
		/// Disables the keyboard button, then re-enables it and records the sender only when its
		/// exact type is Entry, TextView or FormatedEntryWT and it holds focus. Subclasses of these
		/// types do not match.
		/// </summary>
		protected void ActivateKeyboard(object sender, Gtk.FocusInEventArgs args)
		{
			keyboardButton.Sensitive = false;
			if (sender.GetType() == typeof(Gtk.Entry) && (sender as Gtk.Entry).IsFocus)
			{
				this.currentFocusedObject = sender;
				this.keyboardButton.Sensitive = true;
			}
			if (sender.GetType() == typeof(Gtk.TextView) && (sender as Gtk.TextView).IsFocus)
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
		/// Acts on the last recorded focus target. An Entry named "XDctrNumbersEntry" gets the
		/// numeric keyboard, with its result written back as text. Other Entries and TextViews get
		/// the full KeyboardWT, which receives the widget by reference. Only exact Gtk.Entry and
		/// Gtk.TextView types are handled here.
		/// </summary>
		protected void OpenKeyboard(object sender)
		{
			if (this.currentFocusedObject != null)
			{
				if (this.currentFocusedObject.GetType() == typeof(Gtk.Entry))
				{
					Gtk.Entry currentEntry = this.currentFocusedObject as Gtk.Entry;
					if(currentEntry.Name.ToString().Equals("XDctrNumbersEntry"))
					{
						XDctrNumericKeyboardWT xdctrnumerickeyboard = new XDctrNumericKeyboardWT(this, "",false,"");
						// Run's result is cast to decimal and its string form replaces the entry's
						// text.
						decimal valueNum = (decimal)xdctrnumerickeyboard.Run();
						currentEntry.Text = valueNum.ToString();
					}
					else
					{
						Gtk.Entry currentEntry1 = this.currentFocusedObject as Gtk.Entry;
						new KeyboardWT(this, ref currentEntry1, false, true);
						this.ShowAll();
					}
				}
				else
				{
					if (this.currentFocusedObject.GetType() == typeof(Gtk.TextView))
					{
						Gtk.TextView currentEntry = this.currentFocusedObject as Gtk.TextView;
						new KeyboardWT(this, ref currentEntry, false, true).Modal = true;
					}
				}
			}
		}
	}
}
