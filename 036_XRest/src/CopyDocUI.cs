/*
 * A dialog that finds an earlier sales document and copies the lines the user checks onto the
 * order of the current table. The user either types a number under the selected document type and
 * series, or picks a header from a date-range search window. LoadDocument turns the type, series
 * and number into _currentDocumentHeader and the grid rows. HandleClicked needs that header and at
 * least one checked row. It then stamps each checked row as a new line, adds it to the
 * ItemsSelectionWT document controller and saves the table record with the new total and the notes
 * text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gdk;
using Gtk;
using RalnoRa;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Window = Gtk.Window;

namespace XRest
{
	/// <summary>
	/// Top-level, non-modal window. It reads the shared global lists for customers, document types
	/// and series, and writes to the main window's customer and to ItemsSelectionWT.
	/// </summary>
	public class CopyDocUI : Window
	{
		private Fixed _mainFixed;
		private Entry _numEntry;
		private ComboBox _cbDocumentType;
		private ComboBox _cbDocumentSeries;
		private Entry _entryCustomerName;
		/// <summary>
		/// Customer used as a filter by the header search. It is set from the global customer, the
		/// customer entry or search, or the loaded document's EntityKeyId.
		/// </summary>
		private Entity _currentEntity;
		/// <summary>
		/// Must stay an element of GlobalListXConfigDocumentsTypes, because the combo's Active
		/// index is used as an index into that list.
		/// </summary>
		private XConfigDocumentsTypesBE _currentDocumentType;
		/// <summary>
		/// Element of _listDocSeries, the filtered series list, not of the global series list, so
		/// combo indexes map into the filtered list.
		/// </summary>
		private XConfigDocumentsSeriesBE _currentDocumentSerie;
		private Entry _customerEntry;
		private CheckButton _ckDocumentDiscount;
		private TextView tv;
		private CheckButton _chSelectAll;
		private XDctrButtonWT cancelButton;
		private XDctrButtonWT okButton;
		private XDctrButtonWT keyboardButton;
		/// <summary>
		/// Table record that receives the copied lines. It is loaded or created in HandleClicked.
		/// </summary>
		private SaleZoneAreaObjectBE board;
		/// <summary>
		/// Header of the loaded document, or null when none is loaded. HandleClicked refuses to
		/// copy while it is null.
		/// </summary>
		private DocumentHeaderBE _currentDocumentHeader;
		/// <summary>
		/// Lines of the loaded document. Each row's Signed flag drives its check column and decides
		/// whether HandleClicked copies it.
		/// </summary>
		private XDctrListView<DocumentBodyBE> InvoiceGridList;
		/// <summary>
		/// Series offered in the series combo, built once in MyBuild by the offline, terminal and
		/// SourceBilling filter.
		/// </summary>
		private List<RalnoRa.Entities.XConfigDocumentsSeriesBE> _listDocSeries;
		/// <summary>
		/// One provider instance shared by both table saves in HandleClicked.
		/// </summary>
		private readonly SaleZoneAreaObjectProvider _szaoProvider = new SaleZoneAreaObjectProvider();
		
		/// <summary>
		/// The window has no decorations, so Escape and the Cancel button are its ways to close.
		/// Being non-modal, it leaves the parent usable while open.
		/// </summary>
		public CopyDocUI(Window parentWindow) : base(Gtk.WindowType.Toplevel)
		{
			Modal = false;
			TransientFor = parentWindow;
			TypeHint = Gdk.WindowTypeHint.Dialog;
			Decorated = false;
			WindowPosition = Gtk.WindowPosition.CenterOnParent;
			
			MyBuild();
			
			KeyReleaseEvent += delegate(object o, KeyReleaseEventArgs args) {
				Gdk.EventKey evnt = args.Event;
				if (evnt.Key == Gdk.Key.Escape) {
					Destroy();
				}
			};
			
		}
		
		/// <summary>
		/// Builds the widget tree top to bottom in a fixed 800x600 scaled area: customer row, name
		/// row, type/series/number row, select-all, lines grid, discount option, notes, then
		/// buttons. It ends by showing everything and focusing the number entry.
		/// </summary>
		private void MyBuild()
		{
			SetSizeRequest(ViewUtils.scale(800), ViewUtils.scaleHeight(600));
			
			_mainFixed = new Gtk.Fixed();
			SkinUtilsUI.Background.SetFixedBackgroundColor(_mainFixed, ViewUtils.scale(800), ViewUtils.scaleHeight(600));
			
			Gtk.VBox mainBox = new Gtk.VBox();
			mainBox.BorderWidth = (uint)ViewUtils.scaleHeight(10);
			mainBox.SetSizeRequest(ViewUtils.scale(800), ViewUtils.scaleHeight(600));
			Label titleLabel = new Label(RalnoRa.Utils.Localization.Language.Translate(14328));
			SkinUtilsUI.Font.SetLabelFont(titleLabel, true, SkinUtilsUI.Font.FontSize.H1);
			titleLabel.Justify = Gtk.Justification.Center;
			
			mainBox.PackStart(titleLabel, false, false, 5);
			
			Gtk.HBox topBox = new Gtk.HBox();
			
			titleLabel = new Gtk.Label(RalnoRa.Utils.Localization.Language.Translate(4235));
			SkinUtilsUI.Font.SetLabelFont(titleLabel, false, SkinUtilsUI.Font.FontSize.Paragraph1);
			
			titleLabel.WidthRequest = ViewUtils.scale(100);
			titleLabel.Xalign = 0;
			
			topBox = new Gtk.HBox();
			topBox.PackStart(titleLabel, false, false, 5);
			
			_customerEntry = new Gtk.Entry();
			_customerEntry.Name = "Customer";
			_customerEntry.WidthRequest = ViewUtils.scale(50);
			_customerEntry.KeyReleaseEvent += HandleKeyReleaseEventCustomer;
			topBox.PackStart(_customerEntry, false, false, 5);
			
			XDctrButtonWT findClientButton = new XDctrButtonWT(ButtonType.Search);
			findClientButton.Text = "";
			findClientButton.HeightRequest = ViewUtils.scaleHeight(25);
			findClientButton.Clicked += HandleSearchBtCustomerClicked;
			
			topBox.PackStart(findClientButton, false, false, 5);
			
			mainBox.PackStart(topBox, false, false, 5);
			
			topBox = new Gtk.HBox();
			
			Gtk.Label labelName = new Gtk.Label("Nome");
			labelName.Xalign = 0;
			labelName.WidthRequest = ViewUtils.scale(100);
			SkinUtilsUI.Font.SetLabelFont(labelName, false, SkinUtilsUI.Font.FontSize.Paragraph1);
			_entryCustomerName = new Gtk.Entry();
			_entryCustomerName.Sensitive = false;
			// para meter o nome
			if (GlobalVars.GlobalCustomer != null && GlobalVars.GlobalCustomer.KeyId != "0" && GlobalVars.GlobalCustomer.Vat != "999999990")
			{
				// A global customer is preselected unless its KeyId is "0" or its Vat equals the
				// fixed value tested above. The name entry stays insensitive, so names only change
				// through code.
				_customerEntry.Text = GlobalVars.GlobalCustomer.KeyId;
				_entryCustomerName.Text = GlobalVars.GlobalCustomer.Name;
				_currentEntity = GlobalVars.GlobalCustomer;
			}
			topBox.PackStart(labelName, false, false, 5);
			topBox.PackStart(_entryCustomerName, false, false, 5);
			mainBox.PackStart(topBox, false, false, 5);
			
			topBox = new Gtk.HBox();
			
			titleLabel = new Gtk.Label(RalnoRa.Utils.Localization.Language.Translate(4039));
			SkinUtilsUI.Font.SetLabelFont(titleLabel, false, SkinUtilsUI.Font.FontSize.Paragraph1);
			
			titleLabel.WidthRequest = ViewUtils.scale(100);
			titleLabel.Xalign = 0;
			
			topBox.PackStart(titleLabel, false, false, 5);
			
			// Items are filled in the same order as GlobalListXConfigDocumentsTypes, so combo
			// index i means list element i.
			string[] comboBoxItems = new string[GlobalVars.GlobalListXConfigDocumentsTypes.Count];
			
			for (int i = 0; i < GlobalVars.GlobalListXConfigDocumentsTypes.Count; i++)
			{
				comboBoxItems[i] = GlobalVars.GlobalListXConfigDocumentsTypes[i].Description;
			}
			
			_cbDocumentType = new ComboBox(comboBoxItems);
			_cbDocumentType.WidthRequest = ViewUtils.scale(150);
			// Requires at least one configured document type, since element 0 is read without a
			// check.
			_cbDocumentType.Active = 0;
			_currentDocumentType = GlobalVars.GlobalListXConfigDocumentsTypes[0];
			
			// If the configured default id matches no type, FirstOrDefault gives null and IndexOf
			// gives -1. The combo then has no active item and _currentDocumentType is null, so
			// loading and copying do nothing until the user picks a type.
			if (IniFile.TerminalConfiguration.DefaultDocumentTypeId > 0)
			{
				_currentDocumentType = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.Id == IniFile.TerminalConfiguration.DefaultDocumentTypeId);
				_cbDocumentType.Active = GlobalVars.GlobalListXConfigDocumentsTypes.IndexOf(_currentDocumentType);
			}
			
			// Attached after the initial Active assignments, so building the window does not
			// trigger a load. Later changes re-run LoadDocument with the number already in the
			// entry.
			_cbDocumentType.Changed += delegate
			{
				_currentDocumentType = GlobalVars.GlobalListXConfigDocumentsTypes[_cbDocumentType.Active];
				LoadDocument();
			};
			
			topBox.PackStart(_cbDocumentType, false, false, 5);
			_listDocSeries = GlobalVars.GlobalListXConfigDocumentsSeries.Where(s => s.Offline == GlobalVars.IsOffline
			                                                                   && (GlobalVars.IsOffline ? IniFile.TerminalConfiguration.TerminalMisc.
			                                                                       ListOfflineSeries.Contains(s.Id) : true)
			                                                                   && s.SourceBilling != (int)SourceBilling.I
			                                                                   && s.SourceBilling != (int)SourceBilling.Z).ToList();
			
			string[] comboBoxSerieItems = new string[_listDocSeries.Count];
			
			for (int i = 0; i < _listDocSeries.Count; i++)
			{
				comboBoxSerieItems[i] = _listDocSeries[i].Description;
			}
			
			_cbDocumentSeries = new ComboBox(comboBoxSerieItems);
			_cbDocumentSeries.WidthRequest = ViewUtils.scale(150);
			_cbDocumentSeries.Active = 0;
			// Requires at least one series to pass the filter above. An unmatched default series
			// id leaves Active at -1 and _currentDocumentSerie null, as with types.
			_currentDocumentSerie = _listDocSeries[0];
			
			if (IniFile.TerminalConfiguration.DefaultSerieId > 0)
			{
				_currentDocumentSerie = _listDocSeries.FirstOrDefault(x => x.Id == IniFile.TerminalConfiguration.DefaultSerieId);
				_cbDocumentSeries.Active = _listDocSeries.IndexOf(_currentDocumentSerie);
			}
			
			_cbDocumentSeries.Changed += delegate
			{
				_currentDocumentSerie = _listDocSeries[_cbDocumentSeries.Active];
				LoadDocument();
			};
			
			topBox.PackStart(_cbDocumentSeries, false, false, 5);
			
			_numEntry = new Gtk.Entry();
			_numEntry.Name = "Num";
			// After any insertion, if the text contains a letter the final character is removed.
			// For example, typing "a" after "12" gives "12a", which becomes "12" again.
			_numEntry.TextInserted += delegate (object a, TextInsertedArgs b) {
				if (Function.ContainsLetter(_numEntry.Text)) {
					_numEntry.Text = _numEntry.Text.Substring(0, _numEntry.Text.Length - 1);
				}
			};
			// Return loads the document. Leaving the field loads it and also adopts the document's
			// customer.
			_numEntry.KeyReleaseEvent += HandleKeyReleaseEvent;
			_numEntry.FocusOutEvent += HandleFocusOutEvent;
			_numEntry.WidthRequest = ViewUtils.scale(50);
			_numEntry.Xalign = 0;
			topBox.PackStart(_numEntry, false, false, 2);
			
			XDctrButtonWT findDocButton = new XDctrButtonWT(ButtonType.Search);
			findDocButton.Text = "";
			findDocButton.HeightRequest = ViewUtils.scaleHeight(25);
			findDocButton.Clicked += this.OnSearchBtClicked;
			topBox.PackStart(findDocButton, false, false, 5);
			
			mainBox.PackStart(topBox, false, false, 5);
			
			topBox = new Gtk.HBox();
			_chSelectAll = new Gtk.CheckButton("Selecionar Tudo");
			_chSelectAll.Active = true;
			
			// Sets Signed on every loaded row to the new state of the box and refreshes the grid.
			// The Select lambda changes the row objects in place before the list is handed back.
			_chSelectAll.Toggled += delegate {
				List<DocumentBodyBE> listDocumentBody = null;
				if (_chSelectAll.Active) {
					if (InvoiceGridList.ObjectList != null) {
						listDocumentBody = InvoiceGridList.ObjectList.Select(o => { o.Signed = true; return o; }).ToList();
					}
				} else {
					if (InvoiceGridList.ObjectList != null) {
						listDocumentBody = InvoiceGridList.ObjectList.Select(o => { o.Signed = false; return o; }).ToList();
					}
				}
				
				if (listDocumentBody != null) {
					InvoiceGridList.ModifyList(listDocumentBody);
				}
			};
			
			topBox.PackStart(_chSelectAll, false, false, 5);
			
			mainBox.PackStart(topBox, false, false, 5);
			
			topBox = new Gtk.HBox();
			
			// Each column spec joins, with commas, a header text, the DocumentBodyBE property it
			// shows and its alignment. The first column binds Signed.
			InvoiceGridList = new XDctrListView<DocumentBodyBE>(new List<DocumentBodyBE>(), new string[] {
				" " + ",Signed" + ",left",
				"Data" + ",ClosedDate" + ",left",
				"Artigo" + ",ItemKeyId" + ",left",
				Language.Translate(70) + ",ItemDescription" + ",left",
				"QNT" + ",Quantity" + ",right",
				"PUnit" + ",RetailPrice" + ",right",
				"Desc.Linha" + ",Discount" + ",right",
				"Total" + ",Total" + ",right"
			});
			// Only the Signed column can be edited, so the user can change which lines are copied
			// but not their values.
			InvoiceGridList.EditableColumns = new bool[] { true, false, false, false, false, false, false, false };
			InvoiceGridList.Sortable = true;
			InvoiceGridList.GrideLines = TreeViewGridLines.None;
			InvoiceGridList.SetScrollBarPolicy(PolicyType.Automatic, PolicyType.Automatic);
			
			topBox.PackStart(InvoiceGridList, true, true, 5);
			
			mainBox.PackStart(topBox, true, true, 5);
			
			topBox = new Gtk.HBox();
			
			_ckDocumentDiscount = new CheckButton();
			_ckDocumentDiscount.Label = RalnoRa.Utils.Localization.Language.Translate(43741);
			// Starts checked, meaning lines keep the discounts stored with the document. Toggling
			// runs CalculateList.
			_ckDocumentDiscount.Active = true;
			SkinUtilsUI.Font.SetLabelFont((_ckDocumentDiscount.Children[0] as Gtk.Label), false, SkinUtilsUI.Font.FontSize.Paragraph1);
			
			// Return or space flips the box by hand, which fires Toggled and so CalculateList.
			// Focus then moves to the notes view.
			_ckDocumentDiscount.KeyReleaseEvent += delegate(object o, KeyReleaseEventArgs args) {
				if (args.Event.Key == Gdk.Key.Return || args.Event.Key == Gdk.Key.space)
				{
					if (!_ckDocumentDiscount.Active)
					{
						_ckDocumentDiscount.Active = true;
					}
					else
					{
						_ckDocumentDiscount.Active = false;
					}
					this.Focus = tv;
					tv.GrabFocus();
				}
				
			};
			
			_ckDocumentDiscount.Toggled += delegate(object sender, EventArgs e)
			{
				CalculateList();
			};
			
			topBox.PackStart(_ckDocumentDiscount, false, false, 5);
			mainBox.PackStart(topBox, false, false, 5);
			
			topBox = new Gtk.HBox();
			
			titleLabel = new Gtk.Label(RalnoRa.Utils.Localization.Language.Translate(827));
			SkinUtilsUI.Font.SetLabelFont(titleLabel, false, SkinUtilsUI.Font.FontSize.Paragraph1);
			titleLabel.Xalign = 0;
			mainBox.PackStart(titleLabel, false, false, 5);
			// Notes text. It is filled from the loaded header's Obs and saved as the table's
			// InvoiceObs on copy.
			tv = new TextView();
			mainBox.PackStart(tv, true, true, 5);
			
			topBox = new Gtk.HBox();
			keyboardButton = new XDctrButtonWT();
			keyboardButton.Image = new Pixbuf(Constant.PathImageControls + "keyboard.png", ViewUtils.scale(35), ViewUtils.scaleHeight(35), false);
			keyboardButton.Text = "";
			keyboardButton.SetSizeRequest(ViewUtils.scale(45), ViewUtils.scaleHeight(45));
			keyboardButton.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OpenKeyboard);
			topBox.PackStart(keyboardButton, false, false, 5);
			
			okButton = new XDctrButtonWT(ButtonType.Ok);
			okButton.WidthRequest = ViewUtils.scale(120);
			okButton.HeightRequest = ViewUtils.scaleHeight(45);
			okButton.Clicked += HandleClicked;
			topBox.PackEnd(okButton, false, false, 5);
			
			cancelButton = new XDctrButtonWT(ButtonType.Cancel);
			cancelButton.WidthRequest = ViewUtils.scale(120);
			cancelButton.HeightRequest = ViewUtils.scaleHeight(45);
			cancelButton.Clicked += delegate
			{
				Destroy();
			};
			topBox.PackEnd(cancelButton, false, false, 5);
			
			mainBox.PackEnd(topBox, false, false, 5);
			
			_mainFixed.Put(mainBox, 0, 0);
			
			Add(_mainFixed);
			
			ShowAll();
			
			// Focus starts on the number entry, which is also what OpenKeyboard checks for when
			// choosing an entry.
			Focus = _numEntry;
			_numEntry.GrabFocus();
			
		}
		
		/// <summary>
		/// When checked, the lines are reloaded from the database to restore their stored
		/// discounts. When unchecked, all discount fields on every row are zeroed and each row is
		/// recalculated. For example, a 10.00 line with a 10% discount returns to 10.00.
		/// </summary>
		void CalculateList()
		{
			if (_ckDocumentDiscount.Active)
			{
				// LoadDocument sets the box to checked again, but it already is here, so Toggled
				// does not fire a second time.
				LoadDocument();
				return;
			}
			
			if (InvoiceGridList.ObjectList != null)
			{
				foreach (DocumentBodyBE doc in InvoiceGridList.ObjectList)
				{
					doc.Discount = "0";
					doc.DiscountValue = decimal.Zero;
					doc.DiscountPercent1 = decimal.Zero;
					doc.DiscountPercent2 = decimal.Zero;
					doc.DiscountPercent3 = decimal.Zero;
					
					DocumentBodyBO.GetInstance().CalculateBody(doc);
				}
				
				InvoiceGridList.ModifyList(InvoiceGridList.ObjectList);
			}
		}
		
		/// <summary>
		/// Runs only when type, series and a number are all present. It loads the document, copies
		/// its notes and looks up its customer. Besides focus-out, it is also called with null args
		/// from the search window's OK handler, so args must not be used.
		/// </summary>
		void HandleFocusOutEvent(object o, FocusOutEventArgs args)
		{
			if (_currentDocumentType != null && _currentDocumentSerie != null && !string.IsNullOrEmpty(_numEntry.Text))
			{
				LoadDocument();
				
				if (_currentDocumentHeader != null)
				{
					if (!string.IsNullOrEmpty(_currentDocumentHeader.Obs))
					{
						tv.Buffer.Text = _currentDocumentHeader.Obs;
					}
					
					// A document with no EntityKeyId keeps whichever customer is already selected.
					if (string.IsNullOrEmpty(_currentDocumentHeader.EntityKeyId))
					{
						return;
					}
					
					// Find returns null when no customer matches the document's EntityKeyId; the
					// current customer is then left as it is.
					Entity foundEntity = GlobalVars.GlobalListEntity.Find(n => string.Equals(n.KeyId.Trim(), _currentDocumentHeader.EntityKeyId.Trim(),
					                                                                     StringComparison.OrdinalIgnoreCase));
					if (foundEntity == null)
					{
						return;
					}
					// A clone is kept, so later changes to _currentEntity do not reach the shared
					// global customer list.
					_currentEntity = foundEntity.Clone();
					_customerEntry.Text = _currentEntity.KeyId;
					_entryCustomerName.Text = _currentEntity.Name;
					return;
				}
				
				// The header is null here because LoadDocument found no document. The number is
				// cleared before the message is shown.
				_numEntry.Text = string.Empty;
				MessageDG.ShowInfo(this, Constant.ApplicationName, RalnoRa.Utils.Localization.Language.Translate(43742));
			}
		}
		/// <summary>
		/// Handles Return only. Unlike the focus-out path it does not check the selections first,
		/// because LoadDocument does that, and it never changes the customer.
		/// </summary>
		void HandleKeyReleaseEvent(object o, KeyReleaseEventArgs args)
		{
			if (args.Event.Key == Gdk.Key.Return)
			{
				LoadDocument();
				
				if (_currentDocumentHeader != null)
				{
					if (!string.IsNullOrEmpty(_currentDocumentHeader.Obs))
					{
						tv.Buffer.Text = _currentDocumentHeader.Obs;
					}
				}
				else {
					_numEntry.Text = string.Empty;
					MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(43742));
				}
			}
		}
		
		/// <summary>
		/// Opens the customer quick search. Closing it without a choice returns null, which clears
		/// the customer and both entries. Any exception is only logged.
		/// </summary>
		void HandleSearchBtCustomerClicked(object sender)
		{
			try {
				
				QuickListSearchUI<Entity> listdocsUI = new QuickListSearchUI<Entity>(this, GlobalVars.GlobalListEntity, QuickSearchTypes.Customers);
				
				Entity selectedDoc = listdocsUI.GetSelectedItem();
				
				if (selectedDoc != null)
				{
					_currentEntity = selectedDoc;
					_entryCustomerName.Text = _currentEntity.Name;
					_customerEntry.Text = _currentEntity.KeyId;
				}
				else
				{
					_currentEntity = null;
					_entryCustomerName.Text = "";
					_customerEntry.Text = "";
				}
			}
			catch (Exception ex) {
				Log.Write(ex);
			}
		}
		
		/// <summary>
		/// On Return, finds the customer whose KeyId equals the entry text exactly, with no
		/// trimming or case folding. More than one match makes SingleOrDefault throw. An empty
		/// entry leaves the previous _currentEntity in place. A found customer is also pushed to
		/// the main window.
		/// </summary>
		void HandleKeyReleaseEventCustomer(object o, KeyReleaseEventArgs args)
		{
			if (args.Event.Key == Gdk.Key.Return)
			{
				
				if (!string.IsNullOrEmpty(_customerEntry.Text))
				{
					_currentEntity = GlobalVars.GlobalListEntity.SingleOrDefault(c => c.KeyId == _customerEntry.Text);
				}
				
				if (_currentEntity != null)
				{
					_entryCustomerName.Text = _currentEntity.Name;
					
					MainWindow.SetCustomer(_currentEntity);
					
					_cbDocumentType.GrabFocus();
				}
				else
				{
					_entryCustomerName.Text = string.Empty;
					MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(10423));
				}
				
			}
		}
		
		/// <summary>
		/// First re-checks the discount box. If it had been unchecked, its Toggled handler runs a
		/// nested load before this one goes on. The number must parse as an int, so "0012" loads
		/// document 12. A missing type, series or number, an unknown document, or any exception all
		/// clear the grid, the header and the number entry.
		/// </summary>
		private void LoadDocument()
		{
			try {
				
				_ckDocumentDiscount.Active = true;
				
				int number = 0;
				
				if (_currentDocumentType != null && _currentDocumentSerie != null && int.TryParse(_numEntry.Text, out number))
				{
					
					// The header is looked up by number, series id and type id. The line query
					// below uses the same three values.
					_currentDocumentHeader = new DocumentHeaderProvider().Get(number, _currentDocumentSerie.Id, _currentDocumentType.Id, "DocumentsHeaders");
					if (_currentDocumentHeader != null)
					{
						
						List<DocumentBodyBE> documentItemsList = new SalesDocumentProvider().GetAllDocumentBodyOf(_currentDocumentType.Id, _currentDocumentSerie.Id, Convert.ToInt32(_numEntry.Text), "DocumentsBodys");
						
						if (documentItemsList != null)
						{
							// New rows take the current select-all state, so unchecking it before
							// loading gives rows that start unselected.
							documentItemsList = documentItemsList.Select(o => { o.Signed = _chSelectAll.Active; return o; }).ToList();
							InvoiceGridList.ModifyList(documentItemsList);
						}
					}
					else
					{
						InvoiceGridList.ModifyList(new List<DocumentBodyBE>());
						_currentDocumentHeader = null;
						_numEntry.Text = string.Empty;
					}
				}
				else
				{
					InvoiceGridList.ModifyList(new List<DocumentBodyBE>());
					_currentDocumentHeader = null;
					_numEntry.Text = string.Empty;
				}
				
			} catch (Exception) {
				InvoiceGridList.ModifyList(new List<DocumentBodyBE>());
				_numEntry.Text = string.Empty;
				_currentDocumentHeader = null;
			}
		}
		/// <summary>
		/// Does nothing when no type or series is selected. It asks for a document when none is
		/// loaded and shows message 43744 when no row is checked. Otherwise it copies the checked
		/// rows to the current table and closes the window.
		/// </summary>
		void HandleClicked(object sender)
		{
			if (_currentDocumentType == null)
			{
				return;
			}
			
			if (_currentDocumentSerie == null)
			{
				return;
			}
			
			if (_currentDocumentHeader == null)
			{
				MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(43742));
				return;
			}
			
			if (InvoiceGridList.ObjectList != null)
			{
				if (InvoiceGridList.ObjectList
				    .Exists(x => x.Signed == true))
				{
					
					// The copied lines are attached to the current table identified by
					// GlobalVars.GlobalBoardNumber; when no such row exists, a new one is
					// created and saved first so that the later Save at the end has a persisted
					// row to update.
					board = SaleZoneAreaObjectBO.GetInstance().DbSelect(GlobalVars.GlobalBoardNumber);
					
					// The new table gets its number as its Description and the current notes, and
					// is saved before the lines are attached.
					if (board == null)
					{
						board = new SaleZoneAreaObjectBE();
						board.Description = GlobalVars.GlobalBoardNumber.ToString();
						board.InvoiceObs = tv.Buffer.Text;
						
						DataOperationsManager.Save(_szaoProvider, board, true);
					}
					
					// Each checked row becomes a new line: a fresh Guid, the session date and
					// time, document type, series and number set to 0, and the current table id.
					// DiscountValue and discount percents 2 and 3 are cleared. Discount and
					// DiscountPercent1 are kept, so line discounts survive unless the discount box
					// was unchecked.
					foreach (DocumentBodyBE item in InvoiceGridList.ObjectList)
					{
						if (item.Signed)
						{
							item.Guid = Guid.NewGuid();
							DateTime dt = Function.GetSessionDateTime();
							item.SessionDate = dt;
							item.CreationDate = dt;
							item.DocumentTypeId = 0;
							item.SerieId = 0;
							item.Number = 0;
							item.DiscountValue = decimal.Zero;
							item.DiscountPercent2 = decimal.Zero;
							item.DiscountPercent3 = decimal.Zero;
							item.SaleZoneAreaObjectId = GlobalVars.GlobalBoardNumber;
							// Recalculated after the discount fields change, so its totals match
							// what is left.
							DocumentBodyBO.GetInstance().CalculateBody(item);
							
							Console.WriteLine("Artigo: {0} Desconto: {1} DescontoGlobal: {2}", item.ItemKeyId, item.Discount.ToString(), item.DiscountValue.ToString());
							
							ItemsSelectionWT.GetInstance().documentController.AddDocumentBody(item);
						}
					}
					
					// Shows the controller's full list, old lines plus the copied ones, in the
					// main items grid.
					ItemsSelectionWT.GetInstance().dataGridListView.ModifyList(ItemsSelectionWT.GetInstance().documentController.GetList());
					ItemsSelectionWT.GetInstance().dataGridListView.ReConnectData();
					
					// The table is marked occupied and takes the controller's total, which
					// includes any lines it already held.
					board.Status = Convert.ToInt32(BoardStatus.Occupied);
					board.Total = ItemsSelectionWT.GetInstance().documentController.Total;
					board.InvoiceObs = tv.Buffer.Text;
					DataOperationsManager.Save(_szaoProvider, board);
					
					// The total is also passed by ref to SetExtraInformation below, together with
					// the tax total.
					decimal total = ItemsSelectionWT.GetInstance().documentController.Total;
					decimal totalTax =  ItemsSelectionWT.GetInstance().documentController.TotalTaxes;
					ItemsSelectionWT.GetInstance().totalPriceValue = total;
					ItemsSelectionWT.GetInstance().SetTotalValue(total);
					
					Function.SetExtraInformation(ItemsSelectionWT.GetInstance().documentController.GetList(), GlobalVars.GlobalBoardNumber, ref total, ref totalTax);
					
					// The window is destroyed only after a copy. Every other path leaves it open.
					Destroy();
					
					return;
				}
			}
			
			MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(43744));
		}
		
		/// <summary>
		/// If a number is already typed, this only moves focus to the notes. Otherwise it opens a
		/// modal window listing document headers between two dates, both starting at the session
		/// date. The list is filtered by the current type, series and customer, using 0 or an empty
		/// key when one is unset.
		/// </summary>
		protected void OnSearchBtClicked(object sender)
		{
			
			if (!string.IsNullOrEmpty(_numEntry.Text))
			{
				tv.GrabFocus();
				return;
			}
			
			Window win = new Window(Language.Translate(43743));
			win.Decorated = false;
			win.TransientFor = this;
			win.WindowPosition = Gtk.WindowPosition.CenterAlways;
			win.TypeHint = WindowTypeHint.Dialog;
			win.Modal = true;
			
			Fixed mainFixed = new Fixed();
			SkinUtilsUI.Background.SetFixedBackgroundColor(mainFixed, ViewUtils.scale(680), ViewUtils.scaleHeight(500));
			
			Gtk.VBox mainBox = new Gtk.VBox();
			
			List<DocumentHeaderBE> listGridHeaders = new List<DocumentHeaderBE>();
			
			Gtk.HBox datesBox = new Gtk.HBox();
			
			XDctrDateCalendarWT iniDate = new XDctrDateCalendarWT();
			iniDate.Value = GlobalVars.GlobalXConfigBE.SessionDate;
			
			XDctrDateCalendarWT finalDate = new XDctrDateCalendarWT();
			finalDate.Value = GlobalVars.GlobalXConfigBE.SessionDate;
			
			datesBox.PackStart(iniDate, false, false, (uint)10);
			datesBox.PackStart(finalDate, false, false, (uint)10);
			mainBox.PackStart(datesBox, false, false, (uint)10);
			
			DocumentHeaderProvider headerProvider = new DocumentHeaderProvider();
			listGridHeaders = headerProvider.GetAllHeaders(iniDate.Value, finalDate.Value, _currentDocumentType != null ? _currentDocumentType.Id : 0,
			                                               _currentDocumentSerie != null ? _currentDocumentSerie.Id : 0,
			                                               _currentEntity != null ? _currentEntity.KeyId : string.Empty);
			
			DataGridList<DocumentHeaderBE> dataGrid = new DataGridList<DocumentHeaderBE>(new List<DocumentHeaderBE>(), new string[] {
				RalnoRa.Utils.Localization.Language.Translate(10412) + ",DocumentKeyId" + ",left",
				RalnoRa.Utils.Localization.Language.Translate(8655) + ",Number" + ",right",
				RalnoRa.Utils.Localization.Language.Translate(1004) + ",SerieId" + ",right",
				RalnoRa.Utils.Localization.Language.Translate(10502) + ",CreationUserId" + ",right",
				RalnoRa.Utils.Localization.Language.Translate(8656) + ",CreationDate" + ",right",
				RalnoRa.Utils.Localization.Language.Translate(8657) + ",Total" + ",right"
			});
			
			dataGrid.WidthRequest = ViewUtils.scale(650);
			dataGrid.HeightRequest = ViewUtils.scaleHeight(350);
			dataGrid.HeadersClickable = false;
			dataGrid.SetSortableAndReordenable(true, true);
			dataGrid.SetColumnsResizable(true);
			dataGrid.SetTextMargin(40);
			dataGrid.SetScrollBarPolicy(PolicyType.Never, PolicyType.Always);
			
			if (listGridHeaders != null)
			{
				dataGrid.ModifyList(listGridHeaders);
			}
			
			mainBox.Add(dataGrid);
			
			// Either date change reruns the same query. A null result keeps the rows already
			// shown.
			iniDate.DateChanged += delegate(DateTime a) {
				
				listGridHeaders = headerProvider.GetAllHeaders(iniDate.Value, finalDate.Value, _currentDocumentType != null ? _currentDocumentType.Id : 0,
				                                               _currentDocumentSerie != null ? _currentDocumentSerie.Id : 0,
				                                               _currentEntity != null ? _currentEntity.KeyId : string.Empty);
				
				if (listGridHeaders != null)
				{
					dataGrid.ModifyList(listGridHeaders);
				}
			};
			
			finalDate.DateChanged += delegate(DateTime a) {
				
				listGridHeaders = headerProvider.GetAllHeaders(iniDate.Value, finalDate.Value, _currentDocumentType != null ? _currentDocumentType.Id : 0,
				                                               _currentDocumentSerie != null ? _currentDocumentSerie.Id : 0,
				                                               _currentEntity != null ? _currentEntity.KeyId : string.Empty);
				
				if (listGridHeaders != null)
				{
					dataGrid.ModifyList(listGridHeaders);
				}
			};
			
			XDctrButtonWT okButton = new XDctrButtonWT(ButtonType.Ok);
			okButton.SetSizeRequest(ViewUtils.scale(120), ViewUtils.scaleHeight(45));
			// Fills the number before changing the combos, so the loads their Changed handlers
			// trigger use this document's number. It then copies the notes, closes the search
			// window and runs the focus-out path to load the document and adopt its customer.
			okButton.Clicked += delegate(XDctrButtonWT a) {
				
				DocumentHeaderBE header = dataGrid.GetSelectedDocument();
				
				if (header != null)
				{
					_numEntry.Text = header.Number.ToString();
					_cbDocumentType.Active = GlobalVars.GlobalListXConfigDocumentsTypes
						.FindIndex(x => x.Id == header.DocumentTypeId);
					
					_cbDocumentSeries.Active = _listDocSeries
						.FindIndex(x => x.Id == header.SerieId);
					
					// Set here because LoadDocument never writes the notes view.
					tv.Buffer.Text = header.Obs;
					
					win.Destroy();
					
					HandleFocusOutEvent(_numEntry, null);
				}
			};
			
			XDctrButtonWT cancelButton = new XDctrButtonWT(ButtonType.Cancel);
			cancelButton.SetSizeRequest(ViewUtils.scale(120), ViewUtils.scaleHeight(45));
			cancelButton.Clicked += delegate(XDctrButtonWT a) {
				
				win.Destroy();
			};
			
			datesBox = new Gtk.HBox();
			datesBox.PackEnd(okButton, false, false, (uint)2);
			datesBox.PackEnd(cancelButton, false, false, (uint)2);
			mainBox.PackStart(datesBox, false, false, (uint)2);
			
			mainFixed.Put(mainBox, 10, 10);
			
			win.Add(mainFixed);
			win.ShowAll();
		}
		
		/// <summary>
		/// Opens the on-screen keyboard for the focused widget, but only when its exact type is
		/// Entry or TextView. For entries, Enter repeats the Return logic of the entry named "Num"
		/// or "Customer". On a failed load, the "Num" path shows the message but does not clear the
		/// number.
		/// </summary>
		protected void OpenKeyboard(object sender)
		{
			if(this.Focus.GetType() == typeof(Entry))
			{
				Entry entry = (Entry)this.Focus;
				
				KeyboardWT keyboard = new KeyboardWT(this, ref entry, false, true);
				
				keyboard.OnEnterKeyPress += new KeyboardWT.EnterKeyPressHandler(
					delegate()
					{
						if (entry.Name == "Num")
						{
							// The document is loaded from the selected type, series and number,
							// and its notes are shown.
							LoadDocument();
							
							if (_currentDocumentHeader != null)
							{
								if (!string.IsNullOrEmpty(_currentDocumentHeader.Obs))
								{
									tv.Buffer.Text = _currentDocumentHeader.Obs;
								}
								
								// After a successful load, focus moves on to the customer entry.
								_customerEntry.GrabFocus();
							}
							else
							{
								MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(43742));
							}
						}
						else if (entry.Name == "Customer")
						{
							
							if (!string.IsNullOrEmpty(_customerEntry.Text))
							{
								// Uses the same exact KeyId match as
								// HandleKeyReleaseEventCustomer, with the same outcome on
								// duplicates or empty text.
								_currentEntity = GlobalVars.GlobalListEntity.SingleOrDefault(c => c.KeyId == _customerEntry.Text);
							}
							
							if (_currentEntity != null)
							{
								_entryCustomerName.Text = _currentEntity.Name;
								
								MainWindow.SetCustomer(_currentEntity);
								
								_cbDocumentType.GrabFocus();
							}
							else
							{
								MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(10423));
							}
						}
					}
				);
			}
			else if(this.Focus.GetType() == typeof(TextView))
			{
				// This local shadows the tv field. It holds the focused TextView, which is passed
				// by ref to the keyboard.
				TextView tv = (TextView)this.Focus;
				
				KeyboardWT keyboard = new KeyboardWT(this, ref tv, false, true);
			}
		}
	}
}
