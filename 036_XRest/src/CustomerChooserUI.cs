/*
 * A modal Gtk dialog that lets the user search, page through and pick a customer from the global
 * entity list, and optionally applies the choice to the main window's open document. The
 * constructor builds the search row, the grid (through LoadGridCustomers), a paginator and the
 * action buttons, then wires the events. listAllCustomer holds every eligible customer and
 * listCustomer holds the latest filter result. The loadFromTmpList flag decides which of the two
 * LoadPage slices into pages and RefreshPaginator counts. Typing restarts a debounce that a timer
 * polls off the Gtk thread, and ExecuteFilter runs back on the main loop once typing pauses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using System.Text.RegularExpressions;
using System.Timers;

using RalnoRa.Business;
using static RalnoRa.Utils.Localization;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.Framework;
using RalnoRa.License;

namespace XRest
{
	public partial class CustomerChooserUI : Gtk.Dialog
	{
		/// <summary>
		/// Shows only the current page, so its DocumentList holds at most _pageLength rows, not the
		/// whole filtered list.
		/// </summary>
		DataGridList<Entity> gridCustomer;
		/// <summary>
		/// Filter result, read by LoadPage only while loadFromTmpList is true; ExecuteFilter
		/// refills it in place and ApplyFilter replaces it.
		/// </summary>
		List<Entity> listCustomer = new List<Entity>();
		/// <summary>
		/// Every named, active customer whose key is not "0" and whose Types are empty or include
		/// OneCustomer; rebuilt after an add or an edit.
		/// </summary>
		List<Entity> listAllCustomer;
		Entry entrySearch;

		XDctrButtonWT buttonAdd, detailsButton;
		/// <summary>
		/// Kept so the dialog can check whether it was opened from DeliveryUI, which changes the
		/// final-customer and add behaviour.
		/// </summary>
		Gtk.Window _parent;
		Gtk.Fixed _backgroudFixed;

		/// <summary>
		/// Vertical stack holding the search row, the grid, the paginator when shown, and the
		/// bottom button row.
		/// </summary>
		VBox vboxBack = new VBox(false, 5);
		HBox hboxSearch = new HBox(), _hButtonBox = new HBox();


		public Entity Entity { get; set; }

		/// <summary>
		/// True while the debounce timer is stopped, so a keystroke starts tmr once instead of
		/// restarting it on every change.
		/// </summary>
		bool timerOff = true;

		/// <summary>
		/// System.Timers.Timer ticks every 130 ms on a thread-pool thread, which is why
		/// HandleElapsed marshals the filter back through Gtk.Application.Invoke.
		/// </summary>
		Timer tmr = new Timer(130);
		/// <summary>
		/// Size of the window of numbered page buttons, and the step the arrow buttons shift it by.
		/// </summary>
		private int _pageButtonQty = 5;
		/// <summary>
		/// Rows per page; LoadPage skips Page * _pageLength rows.
		/// </summary>
		private int _pageLength = 200;

		Button LeftButton;

		Button RightButton;

		HBox PaginatorWidget;

		/// <summary>
		/// Holds the numbered page buttons, whose labels are 1-based page numbers that the arrow
		/// buttons rewrite.
		/// </summary>
		HBox hbox2;

		bool loadFromTmpList = false;

		/// <summary>
		/// Total page count from RefreshPaginator, used by RightButtonClicked to stop shifting past
		/// the last page.
		/// </summary>
		int PageNumber;

		/// <summary>
		/// Time of the last keystroke; HandleElapsed waits until half a second has passed since it.
		/// </summary>
		DateTime ReleseTime;

        /// <summary>
        /// When true, OK pushes the chosen customer to MainWindow and recalculates the document;
        /// when false only Entity and the Apply response are set.
        /// </summary>
        private bool _applyToMain = false;

		/// <summary>
		/// Dialog size and background are both scaled from 1024x768.
		/// </summary>
		public CustomerChooserUI(string title, Gtk.Window parent, bool applyToMain, Gtk.DialogFlags flags, params object[] button_data) : base(title, parent, flags, button_data) {
			_applyToMain = applyToMain;

			_parent = parent;
			this.Parent = parent;

			this._backgroudFixed = new Gtk.Fixed();
			this._backgroudFixed.BorderWidth = 15;
			SkinUtilsUI.Background.SetFixedBackgroundColor(this._backgroudFixed, ViewUtils.scale(1024), ViewUtils.scaleHeight(768));


			this.TypeHint = Gdk.WindowTypeHint.Dnd;
			this.WindowPosition = Gtk.WindowPosition.CenterAlways;
			this.Modal = true;
			this.TransientFor = parent;

			// settings
			this.SetSizeRequest(ViewUtils.scale(1024), ViewUtils.scaleHeight(768));


			this.Decorated = false;
			// ScreenMode is compared trimmed and upper-cased, so " fullscreen" also qualifies.
			if (IniFile.ScreenMode.Trim().ToUpper() == "FULLSCREEN") {
				this.Fullscreen();
			}

			// Buttons added with PackEnd stack from the right, so OK ends up rightmost, then
			// Cancel, then Return, then final customer.
			XDctrButtonWT buttonOk = new XDctrButtonWT(ButtonType.Ok);
			buttonOk.HeightRequest = ViewUtils.scaleHeight(45);
			buttonOk.Text = Language.Translate(Constant.SELECT);
			_hButtonBox.PackEnd(buttonOk, false, false, 2);

			XDctrButtonWT buttonCancel = new XDctrButtonWT(ButtonType.Cancel);
			buttonCancel.HeightRequest = ViewUtils.scaleHeight(45);
			buttonCancel.Text = Language.Translate(Constant.CANCEL);
			_hButtonBox.PackEnd(buttonCancel, false, false, 2);

			XDctrButtonWT buttonClear = new XDctrButtonWT(ButtonType.Return);
			buttonClear.HeightRequest = ViewUtils.scaleHeight(45);
			buttonClear.Text = Language.Translate(Constant.RETURN);
			_hButtonBox.PackEnd(buttonClear, false, false, 2);

			XDctrButtonWT buttonFinalCustomer = new XDctrButtonWT();
			buttonFinalCustomer.HeightRequest = ViewUtils.scaleHeight(45);
			buttonFinalCustomer.Text = Language.Translate(Constant.FINAL_CUSTOMER);

			// The final-customer shortcut is not offered when the dialog is opened from
			// DeliveryUI.
			if (!(_parent is DeliveryUI)) {
				_hButtonBox.PackEnd(buttonFinalCustomer, false, false, 2);
			}

			XDctrButtonWT buttomSmsSend = new XDctrButtonWT();
			buttomSmsSend.Image = ResourceManagerUtil.GetPixbuf("32x32.xd_sms.png");

			// Sends to the rows in gridCustomer.DocumentList, which is only the current page; it
			// does nothing when that page is empty.
			buttomSmsSend.ButtonClicked += delegate {
				
				var ListClientes = gridCustomer.DocumentList;  
				if (ListClientes != null && ListClientes.Count>0){
					new SmsSendUI<Entity>(this, gridCustomer.DocumentList);
				}
			};

			UserBE user = MainWindow.GetUserOnGlobalListEmployee(RalnoRa.Utils.GlobalVars.GlobalEmployeeNumber);
			// The SMS button is added only for Portugal and only when the current employee is
			// found in the global list.
			if (RalnoRa.Utils.SolroMex.ClientCountryCode == (int)CountryCode.Portugal && user != null) {
				_hButtonBox.PackStart(buttomSmsSend, false, false, 2);
			}

			XDctrButtonWT buttonTempCustomer = new XDctrButtonWT();
			buttonTempCustomer.HeightRequest = ViewUtils.scaleHeight(45);
			buttonTempCustomer.Text = Language.Translate(Constant.TEMP_CUSTOMER);
			
			_hButtonBox.PackStart(buttonTempCustomer, false, false, 2);

			EventBox btnFind = new EventBox();
			btnFind.VisibleWindow = false;
			btnFind.Add(ResourceManagerUtil.GetImage("32x32.find.png"));
			// The find image sits in an EventBox because an image alone receives no clicks;
			// releasing it opens the rule-based filter.
			btnFind.ButtonReleaseEvent += delegate {
				ApplyFilter();
			};
			hboxSearch.PackStart(btnFind, false, false, 2);


			entrySearch = new Entry();
			entrySearch.HeightRequest = ViewUtils.scaleHeight(45);
			entrySearch.ModifyFont(Pango.FontDescription.FromString("Bold " + ViewUtils.scale(12).ToString()));
			hboxSearch.PackStart(entrySearch, true, true, 2);


			XDctrButtonWT btnKb = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Keyboard);
			btnKb.Clicked += OnEVKeyboardClicked;
			hboxSearch.PackStart(btnKb, false, false, 2);

			UserBE user2 = MainWindow.GetUserOnGlobalListEmployee(RalnoRa.Utils.GlobalVars.GlobalEmployeeNumber);
			this.buttonAdd = new XDctrButtonWT(ButtonType.New);
			// A user who is not found gets both buttons enabled; adding a customer is also blocked
			// while offline.
			this.buttonAdd.Sensitive = !RalnoRa.Utils.GlobalVars.IsOffline && (user2 == null ? true : user2.CheckActionPermission("xdpos_config_tables_customers"));
			hboxSearch.PackStart(buttonAdd, false, false, 2);

			this.detailsButton = new XDctrButtonWT(ButtonType.Detail);
			this.detailsButton.Sensitive = user2 == null ? true : user2.CheckActionPermission("xdpos_config_tables_customers");
			this.detailsButton.Text = Language.Translate(Constant.DATA);
			hboxSearch.PackStart(detailsButton, false, false, 2);

			vboxBack.PackStart(hboxSearch, false, false, 0);

			// The grid is packed after the search row and before the button row, which fixes their
			// vertical order.
			LoadGridCustomers();
			AddButton();

			buttonOk.Clicked += OnButtonOkClicked;
			// The final-customer button picks the walk-in customer, and the temp-customer
			// button opens the temporary-customer form.
			buttonFinalCustomer.Clicked += OnButtonFinalCustomerClicked;
			buttonClear.Clicked += OnButtonClearCustomerClicked;
			buttonCancel.Clicked += OnButtonCancelClicked;
			buttonTempCustomer.Clicked += OnButtonTempCustomerClicked;
			vboxBack.PackStart(_hButtonBox, false, false, 0);

			this._backgroudFixed.Put(vboxBack, 5, 5);

			this.VBox.Add(_backgroudFixed);
			this.ShowAll();
			// Focus starts in the search entry so typing filters at once.
			this.Focus = entrySearch;
			// Hooked to KeyPressEvent despite the handler's name; ConnectBefore lets it see Enter
			// before the focused widget consumes it.
			this.KeyPressEvent += OnKeyRelease;
			entrySearch.Changed += OnEntrySearchTextChange;
			tmr.Elapsed += HandleElapsed;
		}

		/// <param name="o">A el objeto.</param>
		/// <param name="args">Argumentos.</param>
		[GLib.ConnectBefore]
		protected void OnKeyRelease(object o, KeyPressEventArgs args)
		{
			// Enter or keypad Enter acts as OK with a null sender; F2 opens the rule filter; other
			// keys pass through untouched.
			if (args.Event.Key == Gdk.Key.Return || args.Event.Key == Gdk.Key.KP_Enter) {
				OnButtonOkClicked(null);
			}else if (args.Event.Key == Gdk.Key.F2) {
				ApplyFilter();
			}
		}

		/// <param name="sender">Sender.</param>
		protected void OnButtonCancelClicked(XDctrButtonWT sender)
		{
			// Closes without setting Entity and without a response.
			this.Destroy();
		}

		/// <summary>
		/// Opens FilterRuleUI with the full list, the selected row, the property behind the
		/// selected column, and the search text. Only an Apply response with a non-null result
		/// replaces listCustomer and shows its first page.
		/// </summary>
		protected void ApplyFilter()
		{

			var Customer = new Entity();
			System.Reflection.PropertyInfo prop = null;

			// A negative column index means none is selected, so an empty Entity and a null
			// property are passed.
			int iSelectedColumn = gridCustomer.SelectedColumn;
			TableColumn col;

			if (iSelectedColumn >= 0)
			{
				col = gridCustomer.Columns[iSelectedColumn];
				// If no row is selected this becomes null and prop stays null.
				Customer = gridCustomer.GetSelectedDocument();
				if (Customer != null)
				{
					prop = Customer.GetType().GetProperty(col.SourceColumnName);
				}
			}

			var wdwFilterRule = new FilterRuleUI<Entity>(this, listAllCustomer, Customer, prop, entrySearch.Text);
			int response = wdwFilterRule.Run();

			if (response == (int)ResponseType.Apply && wdwFilterRule.FilterList != null)
			{
				loadFromTmpList = true;
				listCustomer = wdwFilterRule.FilterList;
				gridCustomer.ModifyList(LoadPage(0));
				RefreshPaginator();
			}
		}

		protected void OnButtonFinalCustomerClicked(XDctrButtonWT sender)
		{
			Entity entity = null;

			if (GlobalVars.GlobalListEntity != null)
				entity = GlobalVars.GlobalListEntity.SingleOrDefault(c => c.KeyId.Equals("0"));

			if (entity == null)
			{
				entity = new Entity();
				entity.KeyId = "0";
				entity.Name = "Consumidor Final";
				entity.Vat = "999999990";
			}

			Entity = entity;

			// Resets the main window to customer "0" whatever _applyToMain is, then recalculates,
			// answers Apply and closes.
			MainWindow.SetCustomer("0", null);
			MainWindow.labelCustomer.LabelProp = "";
			ApplyAutoRecalculateSettings();
			this.Respond(ResponseType.Apply);
			this.Destroy();
		}

		/// <summary>
		/// Runs only when auto-recalculate is on or the document's region differs. Outside XDPOS
		/// and delivery it calls ENVIA for the current board and restores the sale zone area's
		/// customer link if it was pointing at the global customer. It then reloads the document,
		/// refreshes the items grid and shows any exception in a message box.
		/// </summary>
		private void ApplyAutoRecalculateSettings ()
		{
			try
			{
				if (IniFile.TerminalConfiguration.AutoRecalculateDocument || !ItemsSelectionWT.GetInstance().documentController.SameRegion) {
					//recalculate taxes
					if (SolroMex.XDProgram != XDProg.XDPOS && !GlobalVars.GlobalIsDelivery) {
						bool updateSaleZoneArea = false;
						var dbSaleZoneArea = SaleZoneAreaObjectBO.GetInstance();
						var entSaleZoneArea = dbSaleZoneArea.DbSelect(GlobalVars.GlobalBoardNumber);
						// Records whether the board's sale zone area was linked to the current
						// customer before ENVIA, so only such a link is restored afterwards.
						if (entSaleZoneArea != null && entSaleZoneArea.CustomerKeyId == GlobalVars.GlobalCustomer.KeyId) {
							updateSaleZoneArea = true;
						}
						ItemsSelectionWT.GetInstance().ENVIA(Db.CurrentDatabase.Clone(), GlobalVars.GlobalBoardNumber, GlobalVars.GlobalEmployeeNumber, true, false, IniFile.Terminal, null);
						if (updateSaleZoneArea) {
							// Read again because ENVIA may change the stored record; it is saved
							// only if its customer key now differs.
							entSaleZoneArea = dbSaleZoneArea.DbSelect(GlobalVars.GlobalBoardNumber);
							if (entSaleZoneArea != null && entSaleZoneArea.CustomerKeyId != GlobalVars.GlobalCustomer.KeyId) {
								entSaleZoneArea.CustomerKeyId = GlobalVars.GlobalCustomer.KeyId;
								DataOperationsManager.Save(new RalnoRa.Data.SaleZoneAreaObjectProvider(), entSaleZoneArea);
							}
						}
					}

					// A full recalculation takes precedence; a region change alone recalculates
					// only taxes.
					if (IniFile.TerminalConfiguration.AutoRecalculateDocument) {
						ItemsSelectionWT.GetInstance().documentController.ReloadAndRecalculateAll();
					}
					else if (!ItemsSelectionWT.GetInstance().documentController.SameRegion) {
						ItemsSelectionWT.GetInstance().documentController.ReloadAndRecalculateTaxes();
					}

					ItemsSelectionWT.GetInstance().dataGridListView.ModifyList(ItemsSelectionWT.GetInstance().documentController.GetList());
					ItemsSelectionWT.GetInstance().UpdateGridInformation(true);
				}
				
			}
			catch (Exception e)
			{
				MessageDG.ShowExclamation(this, Constant.ApplicationName, e.Message);
			}
		}

		/// <param name="sender">Sender.</param>
		protected void OnButtonOkClicked(XDctrButtonWT sender)
		{
			// SelectedRow -1 means nothing is chosen, so the dialog just closes without a
			// response.
			if (gridCustomer.SelectedRow != -1)
			{
				this.Entity = gridCustomer.GetSelectedDocument();
				if (Entity != null)
				{
					// Reloads the customer by KeyId through EntityProvider rather than using the
					// grid's copy; a null result falls to the error message.
					Entity = new EntityProvider().Get(this.Entity.KeyId);
				}

				if (Entity != null) {

					if (IniFile.TerminalConfiguration.TerminalMisc.CustomerSelectionConfirmation)
					{
						CustomerConfirmationUI customerConfirm = new CustomerConfirmationUI(this, Entity);
						customerConfirm.Run();

						// Cancelling the confirmation returns and leaves this dialog open so
						// another customer can be picked.
						if (customerConfirm.SelectionCanceled)
						{
							return;
						}
					}
					
					if (_applyToMain)
                    {
						MainWindow.SetCustomer(Entity);
						GlobalVars.CarrierDescription = string.IsNullOrEmpty(Entity.CarrierDescription) ? string.Empty : Entity.CarrierDescription;

						Function.VerifyDefaultCustomerSalesMan(this);

						ApplyAutoRecalculateSettings();
					}
					// Respond comes before Destroy so a caller blocked in Run receives Apply.
					this.Respond(ResponseType.Apply);
				}
				else
				{
					MessageDG.ShowError(this, Language.Translate(Constant.NO_CUSTOMER_SELECTED), Language.Translate(Msg.SELECT_CUSTOMER));
				}
			}

			// Reached on every path except a cancelled confirmation, so the timer stops before the
			// dialog is destroyed.
			tmr.Stop();
			tmr.Dispose();

			this.Destroy();
		}

		/// <param name="sender">Sender.</param>
		protected void OnButtonTempCustomerClicked(XDctrButtonWT sender)
		{
			// Opens the temporary-customer form without blocking; when it finishes, only Entity is
			// set, with no response, and this dialog stays open.
			CustomerTempUI customerTmpUI = new CustomerTempUI(this, true);
			customerTmpUI.editionDoneEvent += delegate(Entity entity) {
				try
				{
					Entity = entity;
				}
				catch (Exception e)
				{
					Log.Write(e);
				}
			};
			customerTmpUI.ShowAll();
		}

		/// <param name="sender">Sender.</param>
		protected void OnButtonClearCustomerClicked(XDctrButtonWT sender)
		{
			// Resets the main window to customer "0" with an empty label and answers None; Entity
			// is left unchanged.
			MainWindow.SetCustomer("0", null);
			MainWindow.SetCustomerLabel("");
			this.Respond(ResponseType.None);
			this.Destroy();
		}

		/// <param name="sender">Sender.</param>
		protected void OnEVKeyboardClicked(XDctrButtonWT sender)
		{
			// The on-screen keyboard writes into entrySearch by reference, and its Changed event
			// then drives the same debounce as typing.
			new KeyboardWT(this, ref entrySearch, true, true);
		}

		private void LoadGridCustomers()
		{

			// Example: an active customer named "Ana", key "15", with no Types is kept; one with
			// key "0", an empty name or Inactive set is dropped.
			listAllCustomer = GlobalVars.GlobalListEntity.Where(c => c.Name != null && c.Name.Length > 0 && c.KeyId != "0" && ((c.Types == null || c.Types.Count == 0) || c.Types.ContainsKey((int)EntityType.OneCustomer)) && !c.Inactive).ToList();
			if (listAllCustomer == null)
				listAllCustomer = new List<Entity>();

			// Paginator
			RefreshPaginator();

			// Each spec is "Header,Property": a translated header followed by the Entity property
			// the column reads; rows are filled by ModifyList below.
			gridCustomer = new DataGridList<Entity>(new List<Entity>(), new string[] { Language.Translate(Constant.CODE) + ",KeyId", Language.Translate(Constant.NAME) + ",Name",
				Language.Translate(Constant.VAT) + ",Vat",
				Language.Translate(Constant.PHONE) + ",Phone1",
				Language.Translate(Constant.MOBILE) + ",MobilePhone1",

				Language.Translate(Constant.ADDRESS) + ",Address",
				Language.Translate(Constant.POSTAL_CODE) + ",PostalCode",
				Language.Translate(Constant.STATE) + ",State",
				Language.Translate(Constant.CITY) + ",City",
				Language.Translate(Constant.EMAIL) + ",ContactEmail",
				Language.Translate(Constant.CONTACT) + ",ContactName",
				Language.Translate(Constant.CONTACT_PHONE) + ",ContactPhone",
				Language.Translate(Constant.PHONE) + " 2" + ",Phone2",
				Language.Translate(Constant.MOBILE) + " 2" + ",MobilePhone2",
				Language.Translate(Constant.FAX) + ",Fax1", 
				Language.Translate(Constant.EMAIL)+ " 2" +",Email1",

				Language.Translate(Constant.CUSTOMER_CARD) + ",CustomerCard",
				Language.Translate(Constant.IDENTIFICATION_NUMBER) + ",IdentificationNumber",

				Language.Translate(Constant.BANK) + ",Obs"});

			// Users below the maximum sensitive level get a render hook on every column that
			// replaces a sensitive cell with as many asterisks as it has characters.
			if( SensitiveDataManager.CurrentUserSensitiveDataLevel != SensitiveData.MaxUserSensitiveLevel) {
            foreach ( TableColumn col in gridCustomer.Columns) {

	                col.OnCellRendererFunc += (column, cell, model, iter) => {

	                    var path = model.GetPath(iter);
	                    if(path != null && path.Indices != null) {

	                        // The row index is relative to the current page, and
	                        // GetDocumentFromIndex maps it to that page's entity.
	                        var entity = gridCustomer.GetDocumentFromIndex(path.Indices[0]); 
	                        string propertyName = col.SourceColumnName;
	                        // "holder" is removed from the property name, case-insensitively,
	                        // before the sensitivity lookup, so "CardHolderName" is checked as
	                        // "CardName".
	                        if ( StringUtils.Contains(propertyName, "holder", System.StringComparison.InvariantCultureIgnoreCase)) {
	                            propertyName = Regex.Replace(propertyName, "holder", "", RegexOptions.IgnoreCase);

	                        }
	                        if( SensitiveDataManager.IsPropertySensitiveData(typeof(Entity), propertyName, entity, true) ) {
	                            (cell as Gtk.CellRendererText).Text = new String('*', (cell as Gtk.CellRendererText).Text.Length);
	                        }
	                    }
	                };
	            }
        	}
			gridCustomer.ModifyList(LoadPage(0));
			gridCustomer.WidthRequest = ViewUtils.scale(985);
			vboxBack.HeightRequest = ViewUtils.scaleHeight(730);

			gridCustomer.SetTextFont("Bold " + ViewUtils.scale(16));
			gridCustomer.SetTextMargin(ViewUtils.scale(50));
			gridCustomer.SetSortableAndReordenable(true, true);
			gridCustomer.SetColumnsResizable(true);
			gridCustomer.SetScrollBarPolicy(PolicyType.Always, PolicyType.Always);
			// The widget name is used as a CSS selector for the scroll bar style.
			gridCustomer.Name = "ScroolBarLarge2"; // for scroll bar CSS
			vboxBack.PackStart(gridCustomer, true, true, 2);

			// The paginator was packed before the grid, so it is moved behind the grid.
			if (vboxBack.Children.Contains(PaginatorWidget))
			{
				vboxBack.ReorderChild(PaginatorWidget, 3);
			}
			vboxBack.ShowAll();
		}

		private void AddButton(){

			this.buttonAdd.Clicked += (a) =>
			{
				try
				{
					// From delivery the modal DeliveryCustomerUI is used; on Ok the eligible list
					// is rebuilt and the first page of the unfiltered list is shown.
					if (_parent is XRest.DeliveryUI)
					{
						DeliveryCustomerUI wd = new DeliveryCustomerUI(this, "", string.Empty, null, null);

						int response = wd.Run();

						if (response == (int)ResponseType.Ok)
						{
							listAllCustomer = GlobalVars.GlobalListEntity.Where(c => c.Name != null && c.Name.Length > 0 && c.KeyId != "0" && ((c.Types == null || c.Types.Count == 0) || c.Types.ContainsKey((int)EntityType.OneCustomer)) && !c.Inactive).ToList();
							loadFromTmpList = false;
							gridCustomer.ModifyList(LoadPage(0));
							listCustomer.Clear();
						}
					}
					else
					{
						Entity temp_customer = new Entity();
						// A search text that is a valid VAT for the client country pre-fills the
						// new customer's Vat. If a customer with that VAT already exists, the
						// search is cleared first, so Vat becomes empty.
						if (!string.IsNullOrEmpty(entrySearch.Text))
						{
							if (FunctionValidation.ValidateVat(entrySearch.Text, Localization.GetCountryCode(SolroMex.ClientCountryCode)))
							{
								if(GlobalVars.GlobalListEntity.FirstOrDefault(o => string.Equals(o.Vat, entrySearch.Text , StringComparison.InvariantCultureIgnoreCase) ) != null) {
									entrySearch.Text = "";
								}
								temp_customer.Vat = entrySearch.Text;
							}

						}

						CustomerTempUI form_customer = new CustomerTempUI(this, false, temp_customer, "", false);

						form_customer.ShowAll();

						// When the form finishes, the new customer goes straight to MainWindow,
						// whatever _applyToMain is, and this dialog closes without a response.
						form_customer.editionDoneEvent += delegate (Entity customer)
						{
							MainWindow.SetCustomer(customer);
							this.Destroy();
						};

					}
				}
				catch (Exception e)
				{
					MessageDG.ShowError(this, Constant.ApplicationName, e.Message);
					Log.Write(e);	
				}

			};

			// Edits the selected customer or opens a blank form. After saving, the eligible list
			// is rebuilt and the grid drops any filter and returns to the unfiltered first page.
			this.detailsButton.Clicked += (a) =>
			{
				try
				{

					CustomerUI form_customer;

					if (this.gridCustomer.GetSelectedDocument() != null)
						form_customer = new CustomerUI(this, this.gridCustomer.GetSelectedDocument().KeyId);
					else
						form_customer = new CustomerUI(this);

					form_customer.editionDoneEvent += delegate (Entity customer)
					{
						listAllCustomer = GlobalVars.GlobalListEntity.Where(c => c.Name != null && c.Name.Length > 0 && c.KeyId != "0" && ((c.Types == null || c.Types.Count == 0) || c.Types.ContainsKey((int)EntityType.OneCustomer)) && !c.Inactive).ToList();

						loadFromTmpList = false;
						gridCustomer.ModifyList(LoadPage(0));
						listCustomer.Clear();
					};

				}
				catch (Exception e)
				{
					MessageDG.ShowError(this, Constant.ApplicationName, e.Message);
					Log.Write(e);
				}

			};
		}

		//#############PAGINATOR
		///// <param name="sender">Sender.</param>
		///// <param name="e">E.</param>
		protected void RightButtonClicked(object sender, EventArgs e)
		{
			// Shifts the page-number labels right by up to _pageButtonQty without passing
			// PageNumber. With 12 pages, labels 1..5 become 6..10, then 8..12 (12-10=2), then
			// stay. Only the labels change; a page loads when a numbered button is clicked.
			int rightDifference = 0;

			if (PageNumber - Convert.ToInt32((hbox2.Children[hbox2.Children.Length - 1] as Gtk.Button).Label) <= _pageButtonQty)
				rightDifference = (PageNumber - Convert.ToInt32((hbox2.Children[hbox2.Children.Length - 1] as Gtk.Button).Label));
			else
				rightDifference = _pageButtonQty;

			for (int c = 0; c < hbox2.Children.Length; c++)
			{
				(hbox2.Children[c] as Gtk.Button).Label = (Convert.ToInt32((hbox2.Children[c] as Gtk.Button).Label) + rightDifference).ToString();
			}
		}

		///// <param name="sender">Sender.</param>
		///// <param name="e">E.</param>
		protected void LeftButtonClicked(object sender, EventArgs e)
		{
			// Shifts labels left by _pageButtonQty, or just far enough to start at 1. Labels 8..12
			// become 3..7 (8-5=3), then 1..5.
			int leftDifference = 0;

			if (Convert.ToInt32((hbox2.Children[0] as Gtk.Button).Label) - _pageButtonQty >= 1)
				leftDifference = _pageButtonQty;
			else if (Convert.ToInt32((hbox2.Children[0] as Gtk.Button).Label) - 1 >= 1)
				leftDifference = (Convert.ToInt32((hbox2.Children[0] as Gtk.Button).Label) - 1);
			else
				leftDifference = 0;

			for (int c = 0; c < hbox2.Children.Length; c++)
			{
				(hbox2.Children[c] as Gtk.Button).Label = (Convert.ToInt32((hbox2.Children[c] as Gtk.Button).Label) - leftDifference).ToString();
			}
		}

		/// <param name="sender">Sender.</param>
		/// <param name="e">E.</param>
		protected void btClickedEvent(object sender, EventArgs e)
		{
			// The label is a 1-based page number, so it is reduced by one for LoadPage; the first
			// row of a non-empty page is then selected.
			if ((sender as Gtk.Button).Label != "")
			{
				gridCustomer.ModifyList(LoadPage(Convert.ToInt32((sender as Gtk.Button).Label) - 1));

			}

			if (gridCustomer.DocumentList.Count > 0)
			{
				gridCustomer.SelectedRow = 0;
			}
		}

		/// <param name="sender">Sender.</param>
		/// <param name="e">E.</param>
		protected void HandleElapsed(object sender, ElapsedEventArgs e)
		{

			// Runs on the timer thread. Example: keys at 0 s and 0.3 s; the tick at 0.78 s sees
			// 0.48 s and waits, and the tick at 0.91 s sees 0.61 s, stops the timer and queues
			// ExecuteFilter on the Gtk main loop.
			if (DateTime.Now.Subtract(ReleseTime).TotalSeconds > 0.5)
			{
				tmr.Stop();
				Gtk.Application.Invoke(delegate {

					ExecuteFilter();
				});
				// Lets the next keystroke start the timer again.
				timerOff = true;
			}
		}

		/// <param name="sender">Sender.</param>
		/// <param name="e">E.</param>
        protected void OnEntrySearchTextChange(object sender, EventArgs e)
        {
			// With SearchByGlassButton set, typing does not filter; only the find image or F2
			// does.
			if (!RalnoRa.Utils.GlobalVars.GlobalXConfigBE.SearchByGlassButton)
			{
		        ReleseTime = DateTime.Now;

		        if (timerOff)
		        {
		            tmr.Start();
		            timerOff = false;
		        }
			}
        }

		//FILTER CUSTOMERS
		private void ExecuteFilter()
		{
			try
			{
				// Blank or whitespace-only text returns to the full list. Other text is matched
				// untrimmed as a case-insensitive substring against twelve fields, from KeyId,
				// Name and Vat through address and phone fields to ContactPhone.
				if (entrySearch.Text.Trim().Equals(""))
				{
					loadFromTmpList = false;
					gridCustomer.ModifyList(LoadPage(0));
					listCustomer.Clear();
					if (gridCustomer.DocumentList.Count > 0)
					{
						gridCustomer.SelectedRow = 0;
					}
				}
				else
				{
					listCustomer.Clear();
					loadFromTmpList = true;
					// Each search starts from listAllCustomer, not from the previous result, so it
					// also replaces a rule filter set by ApplyFilter.
					for (int c = 0; c < listAllCustomer.Count; c++)
					{
						if ((!string.IsNullOrEmpty(listAllCustomer[c].KeyId) && listAllCustomer[c].KeyId.IndexOf(entrySearch.Text, StringComparison.OrdinalIgnoreCase) >= 0) ||
							(!string.IsNullOrEmpty(listAllCustomer[c].Name) && listAllCustomer[c].Name.IndexOf(entrySearch.Text, StringComparison.OrdinalIgnoreCase) >= 0) ||
							(!string.IsNullOrEmpty(listAllCustomer[c].Vat) && listAllCustomer[c].Vat.IndexOf(entrySearch.Text, StringComparison.OrdinalIgnoreCase) >= 0) ||
							(!string.IsNullOrEmpty(listAllCustomer[c].Address) && listAllCustomer[c].Address.IndexOf(entrySearch.Text, StringComparison.OrdinalIgnoreCase) >= 0) ||
							(!string.IsNullOrEmpty(listAllCustomer[c].City) && listAllCustomer[c].City.IndexOf(entrySearch.Text, StringComparison.OrdinalIgnoreCase) >= 0) ||
							(!string.IsNullOrEmpty(listAllCustomer[c].State) && listAllCustomer[c].State.IndexOf(entrySearch.Text, StringComparison.OrdinalIgnoreCase) >= 0) ||
							(!string.IsNullOrEmpty(listAllCustomer[c].PostalCode) && listAllCustomer[c].PostalCode.IndexOf(entrySearch.Text, StringComparison.OrdinalIgnoreCase) >= 0) ||
							(!string.IsNullOrEmpty(listAllCustomer[c].Phone1) && listAllCustomer[c].Phone1.IndexOf(entrySearch.Text, StringComparison.OrdinalIgnoreCase) >= 0) ||
							(!string.IsNullOrEmpty(listAllCustomer[c].Phone2) && listAllCustomer[c].Phone2.IndexOf(entrySearch.Text, StringComparison.OrdinalIgnoreCase) >= 0) ||
							(!string.IsNullOrEmpty(listAllCustomer[c].MobilePhone1) && listAllCustomer[c].MobilePhone1.IndexOf(entrySearch.Text, StringComparison.OrdinalIgnoreCase) >= 0) ||
							(!string.IsNullOrEmpty(listAllCustomer[c].MobilePhone2) && listAllCustomer[c].MobilePhone2.IndexOf(entrySearch.Text, StringComparison.OrdinalIgnoreCase) >= 0) ||
							(!string.IsNullOrEmpty(listAllCustomer[c].ContactPhone) && listAllCustomer[c].ContactPhone.IndexOf(entrySearch.Text, StringComparison.OrdinalIgnoreCase) >= 0)) {
							listCustomer.Add(listAllCustomer[c]);
						}
					}
					gridCustomer.ModifyList(LoadPage(0));
					if (gridCustomer.DocumentList.Count > 0)
					{
						gridCustomer.SelectedRow = 0;
					}
				}

				// Rebuilt so the page buttons match the new row count.
				RefreshPaginator();
			}
			catch (Exception e)
			{
				// Any failure is logged and leaves the grid empty.
				Log.Write(e);
				gridCustomer.ModifyList(new List<Entity>());
			}
		}

		/// <summary>
		/// Page is zero-based: page 2 with 200 rows per page returns rows 400 to 599, and a page
		/// past the end returns an empty list.
		/// </summary>
		private List<Entity> LoadPage(int Page)
		{
			if (loadFromTmpList)
			{
				return listCustomer.Skip(Page * _pageLength).Take(_pageLength).ToList();
			}
			else
			{
				return listAllCustomer.Skip(Page * _pageLength).Take(_pageLength).ToList();
			}
		}

		/// <summary>
		/// Ceiling division: 401 customers give (401+199)/200 = 3 pages, and none give 0.
		/// </summary>
		private void RefreshPaginator()
		{
			if (loadFromTmpList)
				PageNumber = (listCustomer.Count + _pageLength - 1)	/ _pageLength;
			else
				PageNumber = (listAllCustomer.Count + _pageLength - 1) / _pageLength;

			if (vboxBack.Children.Contains(PaginatorWidget))
			{
				vboxBack.Remove(PaginatorWidget);
			}

			// The paginator appears only with more than one page; with one page or none it stays
			// removed.
			if (PageNumber > 1)
			{

				PaginatorWidget = new HBox();
				PaginatorWidget.Homogeneous = false;
				PaginatorWidget.PackStart(new Gtk.Fixed(), true, true, 0);

				LeftButton = new Gtk.Button(new Gtk.Image(new Gdk.Pixbuf(Constant.PathImageControls + "arrow_left.png", ViewUtils.scale(40), ViewUtils.scaleHeight(40))));
				LeftButton.HeightRequest = ViewUtils.scaleHeight(45);
				LeftButton.WidthRequest = ViewUtils.scale(40);
				LeftButton.Clicked += LeftButtonClicked;
				PaginatorWidget.PackStart(LeftButton, false, false, 0);


				hbox2 = new HBox();
				hbox2.Homogeneous= false;

				int _buttonQty = 0;

				// Shows min(PageNumber, _pageButtonQty) buttons, labelled 1 up to that count.
				if (PageNumber <= _pageButtonQty)
					_buttonQty = PageNumber;
				else
					_buttonQty = _pageButtonQty;

				if (_buttonQty > 1)
				{
					for (int c = 0; c < _buttonQty; c++)
					{
						Gtk.Button newbutton = new Gtk.Button();
						newbutton.Label = (c + 1).ToString();
						newbutton.Clicked += btClickedEvent;
						newbutton.WidthRequest = ViewUtils.scale(50);
						newbutton.HeightRequest = ViewUtils.scaleHeight(50);
						hbox2.PackStart(newbutton);
					}
				}
				PaginatorWidget.PackStart(hbox2,false,false,0);

				RightButton = new Gtk.Button(new Gtk.Image(new Gdk.Pixbuf(Constant.PathImageControls + "arrow_right.png", ViewUtils.scale(40), ViewUtils.scaleHeight(40))));
				RightButton.HeightRequest = ViewUtils.scaleHeight(45);
				RightButton.WidthRequest = ViewUtils.scale(40);
				RightButton.Clicked += RightButtonClicked;
				PaginatorWidget.PackStart(RightButton, false, false, 0);

				PaginatorWidget.PackStart(new Gtk.Fixed(), true, true, 0);
				vboxBack.PackStart(PaginatorWidget, false, false, 0);
				// Places the paginator at index 2 among vboxBack's children, between the grid and
				// the button row once the dialog is built.
				vboxBack.ReorderChild(PaginatorWidget, 2);
			}

			// The rebuilt widgets start hidden, so the dialog is shown again.
			this.ShowAll();
		}
	}
}
