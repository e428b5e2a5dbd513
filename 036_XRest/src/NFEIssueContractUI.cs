/*
 * Lets an operator pick a customer and a date range, lists that customer's electronic sales
 * documents, and combines the chosen ones into a single new sales document that is sent as an
 * NF-e, saved, linked to its sources and printed. The constructor runs LoadVars and then MyBuild,
 * so the current customer exists before the widgets are filled. RefreshList loads documents into
 * invoiceAvailableList. The arrow buttons move entries between that list and invoiceSelectedList
 * and push both lists back to their grids. BtGenerate_Clicked reads the selected list, the
 * customer, the CFOP text and several GlobalVars, and reports every failure in one error dialog.
 */
namespace XRest
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using RalnoRa.Entities;
	using RalnoRa.Utils;
	using static RalnoRa.Utils.Localization;

	/// <summary>
	/// Modal, undecorated dialog; all state lives in the fields below and in GlobalVars, which this
	/// class both reads and writes.
	/// </summary>
	public class NFEIssueContractUI : Gtk.Dialog
	{
		private Gtk.VBox mainVbox;
		private Gtk.HBox hboxBasicData;
		private EntryXD txtCustomerNumber;
		private XDctrButtonWT btCustomerSearch;
		private EntryXD txtCustomerName;
		private EntryXD txtCustomerVAT;
		private EntryXD txtCFOP;
		public Gtk.HBox UpHBox;
		public Gtk.HBox DownHBox;
		private XDctrListView<DocumentHeaderBE> InvoiceAvailableGridList;
		private XDctrListView<DocumentHeaderBE> InvoiceSelectedGridList;
		private Gtk.HBox buttonHBox;
		private XDctrButtonWT btKeyboard;
		private XDctrButtonWT btExis;
		private XDctrButtonWT btSave;
		private XDctrDateCalendarWT initialCalendar;
		private XDctrDateCalendarWT finalCalendar;
		private XDctrButtonWT refreshBt;
		/// <summary>
		/// Window size is scaled from a 1024x768 design size, and every layout size below uses the
		/// same scaling helpers.
		/// </summary>
		private int _WinWidth = ViewUtils.scale(1024);
		private int _WinHeight = ViewUtils.scaleHeight(768);
		/// <summary>
		/// Customer whose documents are listed and who becomes the entity and account of the
		/// generated document; replaced by a search selection.
		/// </summary>
		private Entity currentCustomer;
		private SaleZoneAreaObjectBE saleZoneAreaObject;

		/// <summary>
		/// Source list of the left grid; RefreshList rebuilds it and the arrow handlers add to it
		/// or remove from it before calling ModifyList.
		/// </summary>
		private List<DocumentHeaderBE> invoiceAvailableList;
		/// <summary>
		/// Source list of the right grid and the input of BtGenerate_Clicked; every RefreshList
		/// resets it to empty.
		/// </summary>
		private List<DocumentHeaderBE> invoiceSelectedList;
		/// <summary>
		/// Last focused text widget accepted by ActivateKeyboard; OpenKeyboard reads it to decide
		/// what kind of keyboard to open.
		/// </summary>
		private object currentFocusedObject;
		private KeyboardWT keyboard;

		public NFEIssueContractUI(Gtk.Window parent)
		{
			this.Title = "Emissão Contratos NFE";
			this.Decorated = false;
			this.WindowPosition = Gtk.WindowPosition.CenterAlways;
			this.Modal = true;
			this.TransientFor = parent;
			this.TypeHint = Gdk.WindowTypeHint.Dialog;
			// LoadVars must run first, because MyBuild fills the customer fields from
			// currentCustomer.
			this.LoadVars();
			this.MyBuild();
		}

		/// <summary>
		/// Uses the global customer when one is set; otherwise loads the entity with key "0" and
		/// stores a clone of it as the global customer, so later dialogs start from the same
		/// default. Also loads the sale zone area object for the current board number.
		/// </summary>
		private void LoadVars()
		{
			if (GlobalVars.GlobalCustomer != null)
			{
				currentCustomer = GlobalVars.GlobalCustomer;
			}
			else
			{
				currentCustomer = new Entity();
				currentCustomer = new RalnoRa.Data.EntityProvider().Get("0");
				GlobalVars.GlobalCustomer = currentCustomer.Clone();
			}

			int boardNumber = GlobalVars.GlobalBoardNumber;
			saleZoneAreaObject = RalnoRa.Business.SaleZoneAreaObjectBO.GetInstance().DbSelect(boardNumber);
		}

		/// <summary>
		/// Builds the layout top to bottom: a customer row, a row with the date range and customer
		/// details, the two document grids with the arrow buttons between them, and the bottom
		/// buttons. It also loads the first document list.
		/// </summary>
		private void MyBuild()
		{
			// Dialog settings
			this.SetSizeRequest(_WinWidth, _WinHeight);

			Gtk.Fixed backgroundFix = new Gtk.Fixed();
			SkinUtilsUI.Background.SetFixedBackgroundColor(backgroundFix, _WinWidth, _WinHeight);
			this.Add(backgroundFix);

			// Main VBox
			this.mainVbox = new Gtk.VBox(false, 6);
			this.mainVbox.BorderWidth = (uint)ViewUtils.scaleHeight(15);
			this.mainVbox.WidthRequest = _WinWidth;
			this.mainVbox.HeightRequest = _WinHeight;
			backgroundFix.Put(this.mainVbox, 0, 0);

			// Hbox BasicData
			this.hboxBasicData = new Gtk.HBox(false, 6);
			this.mainVbox.PackStart(this.hboxBasicData, false, false, 0);
			this.hboxBasicData.PackStart(new Gtk.HBox(), true, true, 0);

			Gtk.Label lbCustomerNumber = new Gtk.Label(Language.Translate(10314));
			SkinUtilsUI.Font.SetLabelFont(lbCustomerNumber);
			this.hboxBasicData.PackStart(lbCustomerNumber, false, false, 0);

			txtCustomerNumber = new EntryXD();
			txtCustomerNumber.Name = "CustomerNumber";
			txtCustomerNumber.FontSize = ViewUtils.scaleHeight(15);
			txtCustomerNumber.Text = currentCustomer != null ? currentCustomer.KeyId : "";
			txtCustomerNumber.WidthRequest = ViewUtils.scale(80);
			this.hboxBasicData.PackStart(txtCustomerNumber, true, true, 0);
			// Each text field registers ActivateKeyboard on focus, so the keyboard button follows
			// whichever field was focused last.
			txtCustomerNumber.FocusInEvent += new Gtk.FocusInEventHandler(ActivateKeyboard);

			this.btCustomerSearch = new XDctrButtonWT(ButtonType.Search);
			this.hboxBasicData.PackStart(this.btCustomerSearch, false, false, 0);
			this.btCustomerSearch.Clicked += OnButtonCustomerSearchClicked;

			this.mainVbox.PackStart(new Gtk.HSeparator(), false, false, 0);

			UpHBox = new Gtk.HBox(false, 6);
			this.mainVbox.PackStart(UpHBox, false, false, 0);
			initialCalendar = new XDctrDateCalendarWT();
			var noTimeInitialDate = DateTime.Now;
			// Drops the time of day, so the range starts at midnight today; the final date is
			// built the same way, which means both ends default to today.
			noTimeInitialDate = new DateTime(noTimeInitialDate.Year, noTimeInitialDate.Month, noTimeInitialDate.Day);
			initialCalendar.Value = noTimeInitialDate;
			finalCalendar = new XDctrDateCalendarWT();
			var noTimeFinalDate = DateTime.Now;
			noTimeFinalDate = new DateTime(noTimeFinalDate.Year, noTimeFinalDate.Month, noTimeFinalDate.Day);
			finalCalendar.Value = noTimeFinalDate;
			refreshBt = new XDctrButtonWT(ButtonType.Search);
			refreshBt.Clicked += OnRefreshBtClickedHandler;
			Gtk.VBox calendarVBox = new Gtk.VBox();
			Gtk.HBox calendarHBox = new Gtk.HBox();
			calendarHBox.PackStart(initialCalendar, false, false, 0);
			calendarHBox.PackStart(finalCalendar, false, false, 10);
			calendarHBox.PackStart(refreshBt, false, false, 10);
			calendarVBox.PackStart(calendarHBox, false, false, 0);
			calendarVBox.PackStart(new Gtk.HBox(), true, true, 0);
			UpHBox.PackStart(calendarVBox, true, true, 0);
			UpHBox.PackStart(new Gtk.VSeparator(), false, false, 0);

			//VBox direita
			Gtk.VBox contractInfoVBox = new Gtk.VBox(false, 6);
			UpHBox.PackStart(contractInfoVBox, true, true, 0);

			Gtk.HBox customerHBox = new Gtk.HBox(false, 6);
			contractInfoVBox.PackStart(customerHBox, false, false, 0);
			Gtk.Label lbCustomer = new Gtk.Label(Language.Translate(103));
			SkinUtilsUI.Font.SetLabelFont(lbCustomer);
			lbCustomer.Xalign = 0;
			lbCustomer.WidthRequest = ViewUtils.scale(80);
			customerHBox.PackStart(lbCustomer, false, false, 0);
			txtCustomerName = new EntryXD();
			txtCustomerName.FontSize = ViewUtils.scaleHeight(15);
			txtCustomerName.HeightRequest = ViewUtils.scaleHeight(35);
			// Name and VAT fields are read-only; they change only when a customer is picked
			// through the search button.
			txtCustomerName.Text = currentCustomer != null ? currentCustomer.Name : "";
			txtCustomerName.IsEditable = false;
			customerHBox.PackStart(txtCustomerName, true, true, 0);
			txtCustomerName.FocusInEvent += new Gtk.FocusInEventHandler(ActivateKeyboard);

			Gtk.HBox vatHBox = new Gtk.HBox(false, 6);
			contractInfoVBox.PackStart(vatHBox, false, false, 0);
			Gtk.HBox cfopHBox = new Gtk.HBox(false, 6);
			contractInfoVBox.PackStart(cfopHBox, false, false, 0);
			Gtk.Label lbCustomerVAT = new Gtk.Label(Language.Translate(4262));
			SkinUtilsUI.Font.SetLabelFont(lbCustomerVAT);
			lbCustomerVAT.Xalign = 0;
			lbCustomerVAT.WidthRequest = ViewUtils.scale(80);
			cfopHBox.PackStart(lbCustomerVAT, false, false, 0);
			txtCustomerVAT = new EntryXD();
			txtCustomerVAT.FontSize = ViewUtils.scaleHeight(15);
			txtCustomerVAT.HeightRequest = ViewUtils.scaleHeight(35);
			txtCustomerVAT.Text = currentCustomer != null ? currentCustomer.Vat : "";
			txtCustomerVAT.IsEditable = false;
			cfopHBox.PackStart(txtCustomerVAT, true, true, 0);
			txtCustomerVAT.FocusInEvent += new Gtk.FocusInEventHandler(ActivateKeyboard);

			Gtk.HBox cfopText = new Gtk.HBox(false, 6);
			contractInfoVBox.PackStart(cfopText, false, false, 0);
			Gtk.Label lbCFOP = new Gtk.Label("CFOP");
			SkinUtilsUI.Font.SetLabelFont(lbCFOP);
			lbCFOP.Xalign = 0;
			lbCFOP.WidthRequest = ViewUtils.scale(80);
			cfopText.PackStart(lbCFOP, false, false, 0);
			txtCFOP = new EntryXD();
			txtCFOP.FontSize = ViewUtils.scaleHeight(15);
			txtCFOP.HeightRequest = ViewUtils.scaleHeight(35);
			// Default CFOP text; BtGenerate_Clicked parses whatever this field holds when Generate
			// is pressed.
			txtCFOP.Text = "5929";
			cfopText.PackStart(txtCFOP, true, true, 0);
			txtCFOP.FocusInEvent += new Gtk.FocusInEventHandler(ActivateKeyboard);

			this.mainVbox.PackStart(new Gtk.HSeparator(), false, false, 0);

			// Hbox down com duas listas de documentos
			DownHBox = new Gtk.HBox(false, 6);
			this.mainVbox.PackStart(DownHBox, true, true, 0);
			// Called before the grids exist, which is why RefreshList checks both grid fields for
			// null. It needs the calendars, which are created above.
			RefreshList();
			Gtk.VBox leftGridVbox = new Gtk.VBox();
			Gtk.VBox rightGridVbox = new Gtk.VBox();
			Gtk.VBox buttonsVbox = new Gtk.VBox();
			DownHBox.PackStart(leftGridVbox, true, true, 0);
			DownHBox.PackStart(buttonsVbox, false, false, 0);
			DownHBox.PackStart(rightGridVbox, true, true, 0);

			// Each column string reads header, property and alignment. The blank-header column is
			// bound to Signed, the flag the single-arrow buttons use to decide which rows to move.
			InvoiceAvailableGridList = new XDctrListView<DocumentHeaderBE>(invoiceAvailableList,
				new string[] {
					" ,Signed,left",
					"Documento,DocumentIdentifier,left",
					"Entidade,EntityDescription,left",
					"Data,CloseDate,left",
					"Estado,NFCeStatusStringHolder,left"
				}
			);
			InvoiceAvailableGridList.Sortable = true;
			InvoiceAvailableGridList.FontSize = ViewUtils.scaleHeight(12);
			InvoiceAvailableGridList.ShowLineColor = true;
			InvoiceAvailableGridList.GrideLines = Gtk.TreeViewGridLines.None;
			InvoiceAvailableGridList.SetScrollBarPolicy(Gtk.PolicyType.Automatic, Gtk.PolicyType.Automatic);
			InvoiceAvailableGridList.SetSizeRequest(ViewUtils.scale(680), ViewUtils.scaleHeight(600));
			leftGridVbox.PackStart(InvoiceAvailableGridList, true, true, 10);

			InvoiceSelectedGridList = new XDctrListView<DocumentHeaderBE>(invoiceSelectedList,
				new string[] {
					" ,Signed,left",
					"Documento,DocumentIdentifier,left",
					"Entidade,EntityDescription,left",
					"Data,CloseDate,left",
					"Estado,NFCeStatusStringHolder,left"
				}
			);
			InvoiceSelectedGridList.Sortable = true;
			InvoiceSelectedGridList.FontSize = ViewUtils.scaleHeight(12);
			InvoiceSelectedGridList.ShowLineColor = true;
			InvoiceSelectedGridList.GrideLines = Gtk.TreeViewGridLines.None;
			InvoiceSelectedGridList.SetScrollBarPolicy(Gtk.PolicyType.Automatic, Gtk.PolicyType.Automatic);
			InvoiceSelectedGridList.SetSizeRequest(ViewUtils.scale(680), ViewUtils.scaleHeight(600));
			rightGridVbox.PackStart(InvoiceSelectedGridList, true, true, 10);

			// Single arrows move only the rows whose Signed flag is true; double arrows move every
			// row regardless of that flag.
			Gtk.Button rightButton = new Gtk.Button(ResourceManagerUtil.GetImage("16x16.blue_arrow_right.png"));
			rightButton.Clicked += RightButton_Clicked;
			rightButton.BorderWidth = 0;
			rightButton.Xalign = 0.5f;
			rightButton.Yalign = 0.5f;
			rightButton.Relief = Gtk.ReliefStyle.None;
			rightButton.HeightRequest = 42;
			rightButton.WidthRequest = 45;
			rightButton.CanFocus = false;

			Gtk.Button fastRightButton = new Gtk.Button(ResourceManagerUtil.GetImage("16x16.blue_arrow_fast_right.png"));
			fastRightButton.Clicked += FastRightButton_Clicked;
			fastRightButton.BorderWidth = 0;
			fastRightButton.Xalign = 0.5f;
			fastRightButton.Yalign = 0.5f;
			fastRightButton.Relief = Gtk.ReliefStyle.None;
			fastRightButton.HeightRequest = 42;
			fastRightButton.WidthRequest = 45;
			fastRightButton.CanFocus = false;

			Gtk.Button leftButton = new Gtk.Button(ResourceManagerUtil.GetImage("16x16.blue_arrow_left.png"));
			leftButton.Clicked += LeftButton_Clicked;
			leftButton.BorderWidth = 0;
			leftButton.Xalign = 0.5f;
			leftButton.Yalign = 0.5f;
			leftButton.Relief = Gtk.ReliefStyle.None;
			leftButton.HeightRequest = 42;
			leftButton.WidthRequest = 45;
			leftButton.CanFocus = false;

			Gtk.Button fastLeftButton = new Gtk.Button(ResourceManagerUtil.GetImage("16x16.blue_arrow_fast_left.png"));
			fastLeftButton.Clicked += FastLeftButton_Clicked;
			fastLeftButton.BorderWidth = 0;
			fastLeftButton.Xalign = 0.5f;
			fastLeftButton.Yalign = 0.5f;
			fastLeftButton.Relief = Gtk.ReliefStyle.None;
			fastLeftButton.HeightRequest = 42;
			fastLeftButton.WidthRequest = 45;
			fastLeftButton.CanFocus = false;

			buttonsVbox.PackStart(new Gtk.HBox() { HeightRequest = ViewUtils.scale(100) }, false, false, 0);
			buttonsVbox.PackStart(rightButton, false, false, 3);
			buttonsVbox.PackStart(fastRightButton, false, false, 3);
			buttonsVbox.PackStart(leftButton, false, false, 3);
			buttonsVbox.PackStart(fastLeftButton, false, false, 3);

			// Down buttonHBox
			this.buttonHBox = new Gtk.HBox(false, 6);
			this.mainVbox.PackStart(this.buttonHBox, false, false, 0);

			// The keyboard button
			this.btKeyboard = new XDctrButtonWT(ButtonType.Keyboard);
			// Stays disabled until ActivateKeyboard sees a supported text widget gain focus.
			this.btKeyboard.Sensitive = false;
			this.buttonHBox.PackStart(this.btKeyboard, false, false, 0);
			this.btKeyboard.Clicked += OpenKeyboard;

			// The close button
			this.btExis = new XDctrButtonWT(ButtonType.Exit);
			this.buttonHBox.PackEnd(this.btExis, false, false, 0);
			this.btExis.Clicked += BtExis_Clicked;

			// The save button
			this.btSave = new XDctrButtonWT(ButtonType.Save);
			// Save button relabelled as Generate; it runs the NF-e generation.
			this.btSave.Text = "Gerar";
			this.buttonHBox.PackEnd(this.btSave, false, false, 0);
			this.btSave.Clicked += BtGenerate_Clicked;

			// Dialog
			((Gtk.Box)(this.VBox)).Add(backgroundFix);
			this.ShowAll();
		}

		/// <summary>
		/// Disables the keyboard button first, then enables it and records the sender only when the
		/// sender's exact runtime type is one of the four listed. Subclasses of those types do not
		/// match, because GetType() is compared for equality.
		/// </summary>
		private void ActivateKeyboard(object sender, Gtk.FocusInEventArgs args)
		{
			btKeyboard.Sensitive = false;
			// EntryView
			if (sender.GetType() == typeof(Gtk.Entry) && (sender as Gtk.Entry).IsFocus)
			{
				this.currentFocusedObject = sender;
				this.btKeyboard.Sensitive = true;
			}
			// TextView
			if (sender.GetType() == typeof(Gtk.TextView) && (sender as Gtk.TextView).IsFocus)
			{
				this.currentFocusedObject = sender;
				this.btKeyboard.Sensitive = true;
			}
			// FormatedEntry
			if (sender.GetType() == typeof(FormatedEntryWT) && (sender as FormatedEntryWT).IsFocus)
			{
				this.currentFocusedObject = sender;
				this.btKeyboard.Sensitive = true;
			}
			// EntryXD
			if (sender.GetType() == typeof(EntryXD) && (sender as EntryXD).IsFocus)
			{
				this.currentFocusedObject = sender;
				this.btKeyboard.Sensitive = true;
			}
		}

		private void OnButtonCustomerSearchClicked(XDctrButtonWT button)
		{
			// When the global entity list is null, null is passed on unchanged; otherwise only
			// active customers are offered.
			List<Entity> entities = GlobalVars.GlobalListEntity;
			if (GlobalVars.GlobalListEntity != null)
			{
				entities = GlobalVars.GlobalListEntity.Where(x => x.Inactive == false && x.EntityType == EntityTypes.CUSTOMER).ToList();
			}

			QuickListSearchUI<RalnoRa.Entities.Entity> quickListSearchUI = new QuickListSearchUI<Entity>(this, entities, QuickSearchTypes.Customers, 800, 600);
			Entity selectedEntity = quickListSearchUI.GetSelectedItem();
			if (selectedEntity != null)
			{
				this.currentCustomer = selectedEntity;
				this.txtCustomerNumber.Text = this.currentCustomer.KeyId;
				this.txtCustomerName.Text = this.currentCustomer.Name;
				this.txtCustomerVAT.Text = this.currentCustomer.Vat;
				// Reloading also empties the selected list, so documents moved right for the
				// previous customer are dropped.
				RefreshList();
			}
		}

		/// <summary>
		/// Moves every selected document back to the available list; each document keeps its
		/// current Signed value.
		/// </summary>
		private void FastLeftButton_Clicked(object sender, EventArgs e)
		{
			invoiceAvailableList.AddRange(invoiceSelectedList);
			invoiceSelectedList.Clear();
			InvoiceAvailableGridList.ModifyList(invoiceAvailableList);
			InvoiceSelectedGridList.ModifyList(invoiceSelectedList);
		}

		/// <summary>
		/// Matches are collected into a separate list first, because removing from
		/// invoiceSelectedList while the Where query is still enumerating it would throw. Unchecked
		/// rows stay where they are.
		/// </summary>
		private void LeftButton_Clicked(object sender, EventArgs e)
		{
			List<DocumentHeaderBE> documents = new List<DocumentHeaderBE>();
			foreach (DocumentHeaderBE doc in invoiceSelectedList.Where(x => x.Signed == true))
			{
				invoiceAvailableList.Add(doc);
				documents.Add(doc);
			}
			foreach (DocumentHeaderBE doc in documents)
			{
				invoiceSelectedList.Remove(doc);
			}
			InvoiceAvailableGridList.ModifyList(invoiceAvailableList);
			InvoiceSelectedGridList.ModifyList(invoiceSelectedList);
		}

		private void FastRightButton_Clicked(object sender, EventArgs e)
		{
			// Appends the whole available list to the selected list, then empties the available
			// list, so the right grid keeps its existing entries followed by the moved ones.
			invoiceSelectedList.AddRange(invoiceAvailableList);
			invoiceAvailableList.Clear();
			InvoiceAvailableGridList.ModifyList(invoiceAvailableList);
			InvoiceSelectedGridList.ModifyList(invoiceSelectedList);
		}

		/// <summary>
		/// Same two-pass move as LeftButton_Clicked, from the available list to the selected list,
		/// limited to rows with Signed set.
		/// </summary>
		private void RightButton_Clicked(object sender, EventArgs e)
		{
			List<DocumentHeaderBE> documents = new List<DocumentHeaderBE>();
			foreach (DocumentHeaderBE doc in invoiceAvailableList.Where(x => x.Signed == true))
			{
				invoiceSelectedList.Add(doc);
				documents.Add(doc);
			}
			foreach (DocumentHeaderBE doc in documents)
			{
				invoiceAvailableList.Remove(doc);
			}
			InvoiceAvailableGridList.ModifyList(invoiceAvailableList);
			InvoiceSelectedGridList.ModifyList(invoiceSelectedList);
		}

		/// <summary>
		/// Does nothing when no widget has been recorded. It opens a keyboard only when the
		/// recorded widget is exactly an EntryXD or a Gtk.TextView. The TextView keyboard is made
		/// modal, while the EntryXD keyboard triggers ShowAll on the dialog.
		/// </summary>
		private void OpenKeyboard(XDctrButtonWT button)
		{
			// Teclado
			if (this.currentFocusedObject != null)
			{
				this.keyboard = null;
				if (this.currentFocusedObject.GetType() == typeof(EntryXD))
				{
					EntryXD entryView = this.currentFocusedObject as EntryXD;
					this.keyboard = new KeyboardWT(this, ref entryView, false);
					this.ShowAll();
				}
				if (this.currentFocusedObject.GetType() == typeof(Gtk.TextView))
				{
					Gtk.TextView textView = this.currentFocusedObject as Gtk.TextView;
					this.keyboard = new KeyboardWT(this, ref textView, false, true);
					this.keyboard.Modal = true;
				}
			}
		}

		private void OnRefreshBtClickedHandler(XDctrButtonWT button)
		{
			// Reloads from the database for the current customer and dates, which also clears the
			// selected list.
			RefreshList();
		}

		private void BtExis_Clicked(XDctrButtonWT button)
		{
			// Sends the Cancel response before Destroy, so a caller waiting on Run receives
			// Cancel.
			this.Respond(Gtk.ResponseType.Cancel);
			this.Destroy();
		}

		/// <summary>
		/// Sends the selected sales to api and generates NFE
		/// </summary>
		/// <param name="button">button</param>
		private void BtGenerate_Clicked(XDctrButtonWT button)
		{
			// All providers and managers below share one cloned database object, so their reads
			// and writes go through the same connection state.
			RalnoRa.Data.DbUniversal db = RalnoRa.Data.Db.CurrentDatabase.Clone();
			RalnoRa.Data.DocumentsRelationsProvider docRelProvider = new RalnoRa.Data.DocumentsRelationsProvider(db);
			RalnoRa.Data.SalesDocumentProvider provider = new RalnoRa.Data.SalesDocumentProvider(db);
			RalnoRa.Business.SalesDocumentManager documentManager = new RalnoRa.Business.SalesDocumentManager(db, RalnoRa.Entities.EDocumentType.SalesDocument);
			RalnoRa.Business.SalesDocumentDetailManager lineManager = new RalnoRa.Business.SalesDocumentDetailManager(documentManager, true, db);
			try
			{
				// Checks run in this order: both document types exist, the NFe service is active,
				// a customer is set, a user is logged in, and at least one document is selected.
				// Each throw ends in the catch block as an error dialog.
				RalnoRa.Entities.XConfigDocumentsTypesBE fteDocType = GlobalVars.GlobalListXConfigDocumentsTypes.Find(x => x.KeyId == "NFV");
				if (fteDocType == null)
				{
					throw new Exception("Tem de criar o tipo de documento com o id \"NFV\". Poderá usar a base demonstrativa ou o manual de NF-e como exemplo.");
				}

				RalnoRa.Entities.XConfigDocumentsTypesBE nfeDocType = GlobalVars.GlobalListXConfigDocumentsTypes.Find(x => x.KeyId == "NFE");
				if (nfeDocType == null)
				{
					throw new Exception("Tem de criar o tipo de documento com o id \"NFE\". Poderá usar a base demonstrativa ou o manual de NF-e como exemplo.");
				}

				// Checks if NFE service is active
				if (!RalnoRa.Business.Brazil.NFeBO.IsActive)
				{
					throw new Exception("O serviço NFe não está ativo.");
				}

				// Rejects a customer with an empty VAT, and the key "0" customer when its VAT is
				// the literal shown. Key "0" is the same default customer LoadVars loads when no
				// global customer is set.
				if (this.currentCustomer.Vat == "" || (this.currentCustomer.Vat.Equals("999999990") && this.currentCustomer.KeyId.Equals("0")))
				{
					throw new Exception("É necessário que declare um cliente.");
				}

				// Checks if a user is logged in
				if (GlobalVars.GlobalEmployeeNumber == 0)
				{
					throw new Exception("Inicie sessão com um utilizador primeiro.");
				}

				if (this.invoiceSelectedList == null || this.invoiceSelectedList.Count == 0)
				{
					throw new Exception("Não foi selecionado nenhum documento.");
				}

				// Single throws unless exactly one employee has the logged-in id, and that
				// exception is also shown by the catch block.
				RalnoRa.Entities.UserBE salesMan = GlobalVars.GlobalListEmployee.Single(l => l.Id == GlobalVars.GlobalEmployeeNumber);

				// Series is the first positive value among the global selection, the salesman
				// default and the terminal default, and 1 otherwise. For example, global 0,
				// salesman 3 and terminal 5 give series 3.
				int serie = 0;
				if (GlobalVars.GlobalSelectedSerieId > 0)
				{
					serie = GlobalVars.GlobalSelectedSerieId;
				}
				else if (salesMan.DefaultSerieId > 0)
				{
					serie = salesMan.DefaultSerieId;
				}
				else if (IniFile.TerminalConfiguration.DefaultSerieId > 0)
				{
					serie = IniFile.TerminalConfiguration.DefaultSerieId;
				}
				else
				{
					serie = 1;
				}

				RalnoRa.Data.DocumentCounterProvider counterProvider = new RalnoRa.Data.DocumentCounterProvider(db);

				RalnoRa.Entities.XConfigDocumentsCountersBE nfeCounter = counterProvider.Get(nfeDocType.Id, serie);
				RalnoRa.Entities.XConfigDocumentsCountersBE fteCounter = counterProvider.Get(fteDocType.Id, serie);

				// A missing counter is created at 1 for this series. The NFV counter is then
				// created or overwritten with the NFE counter's value, so the document about to be
				// numbered starts from the NFE sequence.
				if (nfeCounter == null)
				{
					nfeCounter = new RalnoRa.Entities.XConfigDocumentsCountersBE();
					nfeCounter.Counter = 1;
					nfeCounter.SerieId = serie;
					nfeCounter.DocumentId = nfeDocType.Id;
					counterProvider.Save(nfeCounter, true);
				}
				if (fteCounter == null)
				{
					fteCounter = new RalnoRa.Entities.XConfigDocumentsCountersBE();
					fteCounter.Counter = nfeCounter.Counter;
					fteCounter.SerieId = serie;
					fteCounter.DocumentId = fteDocType.Id;
					counterProvider.Save(fteCounter, true);
				}
				else
				{
					fteCounter.Counter = nfeCounter.Counter;
					counterProvider.Save(fteCounter, false);
				}

				documentManager.UsePosMode = true;
				// The new document is created with the NFV type, not the NFE type; the NFE counter
				// is only kept in step with it.
				documentManager.Init(fteDocType.Id, serie);
				documentManager.CurrentDocument.HasTaxIncludedPrices = true;
				documentManager.CurrentDocument.Table = 1;
				documentManager.DefaultWarehouseId = IniFile.TerminalConfiguration.DefaultWarehouseId;
				documentManager.CurrentDocument.CreateDate = Function.GetSessionDateTime(GlobalVars.GlobalXConfigBE);
				documentManager.SetSalesmanId(salesMan.Id);
				RalnoRa.Entities.Account account = new RalnoRa.Entities.Account();
				account.KeyId = this.currentCustomer.KeyId;
				account.Name = this.currentCustomer.Name;
				documentManager.SetAccount(account);
				documentManager.CurrentDocument.Entity = this.currentCustomer;
				// Payment type is taken from the first selected document and applied to the whole
				// combined document.
				documentManager.SetPaymentType(GlobalVars.GlobalListPaymentType.Find(o => o.Id == this.invoiceSelectedList[0].PaymentType));

				foreach (RalnoRa.Entities.DocumentHeaderBE invoice in this.invoiceSelectedList)
				{
					// Lines of deleted source documents are read from the cancelled-bodies table
					// and lines of the others from the normal table. Every line of every selected
					// document becomes one line of the new document, in list order.
					foreach (RalnoRa.Entities.DocumentBodyBE line in provider.GetAllDocumentBodyOf(invoice.DocumentTypeId, invoice.SerieId, invoice.Number, invoice.Deleted ? "DocBodysCanceled" : "DocumentsBodys"))
					{
						// New detail
						lineManager.Init(false, true);
						lineManager.SetItem(GlobalVars.GlobalDictionaryItems[line.ItemKeyId], false, false, false, false, true, "", true);
						lineManager.SetQuantity(line.Quantity, true, true);
						// HasTaxIncludedPrices was set to true above, so the retail price branch
						// is the one taken here.
						if (documentManager.CurrentDocument.HasTaxIncludedPrices)
						{
							lineManager.SetPrice(line.RetailPrice);
						}
						else
						{
							lineManager.SetPrice(line.NetPrice);
						}

						// Creation date, tax point date and sort position are copied from the
						// source line, so the combined lines keep their original dates and order.
						lineManager.CurrentDetail.SystemEntryDate = line.CreationDate;
						lineManager.CurrentDetail.TaxPointDate = line.CreationDate;
						lineManager.CurrentDetail.SortLevel = line.SortLevel;
						lineManager.CurrentDetail.SortKey = line.SortKey;

						lineManager.Commit(false, true, true);
					}
				}

				// Totals are calculated before validation. If Validate returns false, the method
				// ends without sending, saving or showing any message.
				documentManager.Calculate();
				// Check document validation process
				if (documentManager.Validate(false, false, true, true, false, false, false, true, true))
				{
					// Publishes the selected list itself, not a copy, as the global document
					// relations before the NF-e is built and sent.
					GlobalVars.GlobalListDocRelations = this.invoiceSelectedList;

					// Get the NFE elements
					RalnoRa.Entities.Brazil.NFCe.Elements.NFeElementFactory nfeElementFactory = new RalnoRa.Entities.Brazil.NFCe.Elements.NFeElementFactory(GlobalVars.GlobalBrazilFiscalConfig, GlobalVars.GlobalNfeConfig);

					int CFOP = 0;
					try
					{
						// Dots are removed before parsing, so "5.929" parses as 5929. Any other
						// non-digit text raises the format error below.
						CFOP = Int32.Parse(txtCFOP.Text.Replace(".", ""));
					}
					catch (Exception)
					{
						throw new Exception("O CFOP introduzido não está num formato correto.");
					}
					// Send is called before the local save. If the save then returns false, no
					// relations are written, nothing is printed and the counters are not
					// resynchronised, and an error message is shown.
					RalnoRa.Entities.Brazil.NFe.Messages.NFeDelivery4 result = RalnoRa.Business.Brazil.NFeBO.Send((SalesDocument)documentManager.CurrentDocument, CFOP);

					RalnoRa.Data.Providers.DocumentHeaderProvider docHeaderProvider = new RalnoRa.Data.Providers.DocumentHeaderProvider(db);
					if (documentManager.Save(false, false))
					{
						//Print nfe
						RalnoRa.Entities.DocumentHeaderBE document = docHeaderProvider.Get(documentManager.CurrentDocument.Guid, "DocumentsHeaders");
						document.PaymentTypeEntity = documentManager.CurrentDocument.PaymentType;
						provider.GetAllDocumentBodyOf(documentManager.CurrentDocument.Guid, "DocumentsBodys");
						// One relation row per source document, linking the new document's type,
						// series and number to that document's type, series, number, key and
						// creation date. A null or empty key is stored as "".
						foreach (RalnoRa.Entities.DocumentHeaderBE header in this.invoiceSelectedList)
						{
							RalnoRa.Entities.DocumentsRelationsBE documentsRelationsBE = new RalnoRa.Entities.DocumentsRelationsBE()
							{
								DocumentTypeId = documentManager.CurrentDocument.Type,
								SerieId = documentManager.CurrentDocument.Series,
								Number = documentManager.CurrentDocument.Number,
								RelatedDocumentTypeId = header.DocumentTypeId,
								RelatedSerieId = header.SerieId,
								RelatedNumber = header.Number,
								RelatedKeyId = string.IsNullOrEmpty(header.DocumentKeyId) ? "" : header.DocumentKeyId,
								RelatedCreationDate = header.CreationDate,
							};
							docRelProvider.Save(documentsRelationsBE, true);
						}

						var reportFcontaFTE = new RalnoRa.Data.Providers.ReportProvider(db).GetAll(IniFile.Terminal).LastOrDefault(r => r.Name.Equals("FCONTA," + documentManager.CurrentDocument.TypeEntity.KeyId) && r.Visible);
						// The flag is true only around the print call, and the catch block also
						// clears it, so an exception while printing does not leave it set.
						MainWindow.FCONTA_FLAG = true;
						SyvoVansUtil.PrintNFE(document, result.Documents[0].SalesNFCe);
						MainWindow.FCONTA_FLAG = false;

						//Alterar o contador para o número da FTE
						nfeCounter = counterProvider.Get(nfeDocType.Id, serie);
						fteCounter = counterProvider.Get(fteDocType.Id, serie);
						nfeCounter.Counter = fteCounter.Counter;
						counterProvider.Save(nfeCounter, false);

						MessageDG.ShowSuccess(this, "Sucesso", "Documento NFe gerado.");
					}
					else
					{
						throw new Exception("O documento NFe foi enviado mas não foi possível gravá-lo localmente.");
					}
				}
			}
			catch (Exception ex)
			{
				// Every failure in this method, including a failed parse, a lookup or an error
				// thrown by Send, ends here as an error dialog.
				MainWindow.FCONTA_FLAG = false;
				MessageDG.ShowError("Erro", ex.Message);
			}
		}

		private void RefreshView()
		{
			int countHeaders = InvoiceAvailableGridList.ObjectList == null ? 0 : InvoiceAvailableGridList.ObjectList.Count(header => header.Signed);

			var invoices = RalnoRa.Business.Brazil.SalesNFCeBO.GetInstance().GetAll(0);
			int count = invoices == null ? 0 : invoices.Count;
		}

		/// <summary>
		/// Loads NFC-e documents and SAT documents for the date range and customer, keeps only
		/// those whose status is Sent, Canceled or Denied, clears their Signed flag, and resets the
		/// selected list. Any exception is logged rather than shown.
		/// </summary>
		private void RefreshList()
		{
			try
			{
				RalnoRa.Business.Brazil.SalesNFCeBO invoiceBO = new RalnoRa.Business.Brazil.SalesNFCeBO();
				RalnoRa.Data.Providers.SalesSatProvider satProvider = new RalnoRa.Data.Providers.SalesSatProvider();
				RalnoRa.Entities.DocumentSelectionCriteria documentSelectionCriteria = new RalnoRa.Entities.DocumentSelectionCriteria();
				documentSelectionCriteria.InitialDate = initialCalendar.Value;
				documentSelectionCriteria.FinalDate = finalCalendar.Value;
				documentSelectionCriteria.InvoiceTypes = new string[] { "FT", "FR", "FS" }.ToList();
				// A null customer key is passed when no customer is set.
				invoiceAvailableList = invoiceBO.GetAll(documentSelectionCriteria, RalnoRa.Entities.Brazil.BRDocumentType.NFCe, this.currentCustomer != null ? currentCustomer.KeyId : null);
				// A null from GetAll is replaced by an empty list before AddRange is called.
				if (invoiceAvailableList == null)
				{
					invoiceAvailableList = new List<DocumentHeaderBE>();
				}

				// SAT documents are appended before the status filter, so the same status rule
				// applies to both sources.
				invoiceAvailableList.AddRange(satProvider.GetAll(documentSelectionCriteria, this.currentCustomer != null ? currentCustomer.KeyId : null));
				invoiceSelectedList = new List<DocumentHeaderBE>();

				List<DocumentHeaderBE> results = invoiceAvailableList
					.Where(header => header.NFCeStatusHolder == NFCeStatus.Sent || header.NFCeStatusHolder == NFCeStatus.Canceled || header.NFCeStatusHolder == NFCeStatus.Denied)
					.Select(header =>
					{
						// Clearing Signed on each reload means no row starts checked, so the
						// single arrows move nothing until rows are ticked.
						header.Signed = false; // Define Signed como false
						return header;         // Retorna o objeto modificado
					})
					.ToList();
				invoiceAvailableList = results;

				// Grids are null during the first call from MyBuild; later calls push the new
				// lists into the existing grids.
				if (InvoiceAvailableGridList != null)
				{
					InvoiceAvailableGridList.ModifyList(invoiceAvailableList);
				}

				if (InvoiceSelectedGridList != null)
				{
					InvoiceSelectedGridList.ModifyList(invoiceSelectedList);
				}
			}
			catch (Exception e)
			{
				RalnoRa.Utils.Log.Write(e);
			}
		}
	}
}
