/*
 * Edits a customer's contacts, the CRM task list and the customer's history entries inside the
 * customer window. Contact form fields are copied into CustomerContact, saved through
 * EntityContactsProvider, mirrored into GlobalVars.GlobalListAllEntityContacts, and the grid is
 * reloaded by the customer number in entryNumber. Picking a contact in the grid fills the form
 * back and hides fields that SensitiveDataManager flags. A modal task window lists, adds, renames
 * and deletes tasks, and on close reloads the history task combo. History entries are edited
 * through a calendar and two combos whose positions index listCustomerTasks and
 * GlobalListEmployee, so each combo's order must match its list.
 */
using System;
namespace XRest {
	using Gtk;
	using System.Collections.Generic;
	using RalnoRa.Entities;
	using RalnoRa.Data;
	using RalnoRa.Utils;
	using RalnoRa.Framework;
	using static RalnoRa.Utils.Localization;
	
	
	public partial class CustomerUI : Gtk.Window {
		
		/// <summary>
		/// A null CustomerContact means a new contact is being entered. A non-null one was set by
		/// OnDataGridCustomerClick and is updated in place.
		/// </summary>
		protected void OnBtSaveContactClicked(XDctrButtonWT sender) {
			try {
				EntityContactsProvider provider = new EntityContactsProvider();
				bool saveNew = false;
				if ((CustomerContact == null)) {
					saveNew = true;
					CustomerContact = new EntityContactsBE();
				}
				// Ties the contact to the customer number in entryNumber, the same key
				// RefreshContactsDataGrid uses to reload the grid.
				CustomerContact.EntityKeyId = entryNumber.Text;
				if ((entryCustomerContactName.Text == "")) {
					// A contact created in this call is dropped again, so the next click still
					// treats the form as a new contact.
					if (saveNew) {
						CustomerContact = null;
					}
					MessageDG.ShowInfo(this, RalnoRa.Utils.Constant.ApplicationName, ((RalnoRa.Utils.Localization.Language.Translate(6002) + "!")));
					return;
				}
				CustomerContact.Name = entryCustomerContactName.Text;
				CustomerContact.Address = entryCustomerContactAddress.Text;
				DateTime validationDate;
				// The birth date is only overwritten when the text parses. Otherwise a new contact
				// keeps its default and an existing one keeps its stored date.
				if (DateTime.TryParse(comboCustomerContactBirthDate.Text, out validationDate)) {
					CustomerContact.BirthDate = validationDate;
				}
				CustomerContact.Email1 = entryCustomerContactEmail1.Text;
				CustomerContact.Email2 = entryCustomerContactEmail2.Text;
				CustomerContact.Email3 = entryCustomerContactEmail3.Text;
				CustomerContact.MobilePhone1 = entryCustomerContactMobilePhone1.Text;
				CustomerContact.MobilePhone2 = entryCustomerContactMobilePhone2.Text;
				CustomerContact.MobilePhone3 = entryCustomerContactMobilePhone3.Text;
				CustomerContact.Obs = textviewCustomerContactObs.Buffer.Text;
				// Combo index 0 stores false and any other index stores true.
				// OnDataGridCustomerClick maps the value back to index 1 or 0.
				CustomerContact.Sex = (cbCustomerContactGender.Active != 0);
				CustomerContact.Title = entryCustomerContactTitle.Text;
				CustomerContact.State = entryCustomerContactState.Text;
				CustomerContact.PostalCode = entryCustomerContactPostalCode.Text;
				CustomerContact.Position = entryCustomerContactPosition.Text;
				CustomerContact.FaceBook = entryCustomerContactFacebook.Text;
				CustomerContact.LinkedIn = entryContactContactLinkedIn.Text;
				CustomerContact.Skype = entryCustomerContactSkype.Text;
				CustomerContact.PicturePath = "";
				// The multi-selection's integer mask is stored as the Bitwise enum.
				// CleanContactEntrys resets it to 0.
				CustomerContact.SensitiveDataLevel = (Bitwise)(_customerContactsSentitiveDataMultiSelection.BitWise);
				// Only a result above zero counts as saved. On any other result the form and
				// CustomerContact are left as they are, so the user can retry.
				if ((provider.Save(CustomerContact, saveNew) > 0)) {
					if (saveNew) {
						// Keeps the global contact cache in step with the database. New contacts
						// are appended, and existing ones replace the entry with the same Id. If
						// no entry matches, FindIndex gives -1 and the cache is left unchanged.
						GlobalVars.GlobalListAllEntityContacts.Add(CustomerContact);
					}
					else {
						int index = GlobalVars.GlobalListAllEntityContacts.FindIndex(((EntityContactsBE X) => (X.Id == CustomerContact.Id)));
						if ((index >= 0)) {
							GlobalVars.GlobalListAllEntityContacts[index] = CustomerContact;
						}
					}
					// Clearing the form and nulling CustomerContact makes the next save create a
					// new contact instead of overwriting this one.
					this.CleanContactEntrys();
					CustomerContact = null;
					this.RefreshContactsDataGrid();
				}
			}
			catch (Exception ex) {
				Log.Write(ex.ToString());
				MessageDG.ShowError(this, "", ex.Message);
			}
		}
		
		/// <summary>
		/// Toggles the whole contact box, so every contact field is enabled or disabled together.
		/// </summary>
		private void EnableContactEntrys(bool enable) {
			hboxCustomerContacts.Sensitive = enable;
		}
		
		private void CleanContactEntrys() {
			entryCustomerContactName.Text = "";
			entryCustomerContactMobilePhone1.Text = "";
			entryCustomerContactMobilePhone2.Text = "";
			entryCustomerContactMobilePhone3.Text = "";
			entryCustomerContactFacebook.Text = "";
			entryContactContactLinkedIn.Text = "";
			entryCustomerContactSkype.Text = "";
			// The birth date is reset to a fixed default of 1 January 1980 rather than left empty.
			comboCustomerContactBirthDate.CurrentDate = new DateTime(1980, 1, 1);
			entryCustomerContactEmail1.Text = "";
			entryCustomerContactEmail2.Text = "";
			entryCustomerContactEmail3.Text = "";
			entryCustomerContactAddress.Text = "";
			textviewCustomerContactObs.Buffer.Text = "";
			entryCustomerContactPosition.Text = "";
			entryCustomerContactPostalCode.Text = "";
			entryCustomerContactState.Text = "";
			entryCustomerContactTitle.Text = "";
			_customerContactsSentitiveDataMultiSelection.BitWise = 0;
		}
		
		/// <summary>
		/// CustomerContact now refers to the grid's own object, so a later save changes that same
		/// instance and the grid row.
		/// </summary>
		protected void OnDataGridCustomerClick(object sender, EventArgs e) {
			if ((dataGridCustomers.GetSelectedDocument() != null)) {
				CustomerContact = dataGridCustomers.GetSelectedDocument();
				entryCustomerContactName.Text = CustomerContact.Name;
				entryCustomerContactAddress.Text = CustomerContact.Address;
				entryCustomerContactMobilePhone1.Text = CustomerContact.MobilePhone1;
				entryCustomerContactMobilePhone2.Text = CustomerContact.MobilePhone2;
				entryCustomerContactMobilePhone3.Text = CustomerContact.MobilePhone3;
				comboCustomerContactBirthDate.CurrentDate = CustomerContact.BirthDate;
				entryCustomerContactFacebook.Text = CustomerContact.FaceBook;
				entryCustomerContactSkype.Text = CustomerContact.Skype;
				entryContactContactLinkedIn.Text = CustomerContact.LinkedIn;
				entryCustomerContactEmail1.Text = CustomerContact.Email1;
				entryCustomerContactEmail2.Text = CustomerContact.Email2;
				entryCustomerContactEmail3.Text = CustomerContact.Email3;
				textviewCustomerContactObs.Buffer.Text = CustomerContact.Obs;
				cbCustomerContactGender.Active = (CustomerContact.Sex ? 1 : 0);
				entryCustomerContactTitle.Text = CustomerContact.Title;
				entryCustomerContactState.Text = CustomerContact.State;
				entryCustomerContactPostalCode.Text = CustomerContact.PostalCode;
				entryCustomerContactPosition.Text = CustomerContact.Position;
				// Converts the stored Bitwise level back to the integer mask the multi-selection
				// works with.
				_customerContactsSentitiveDataMultiSelection.BitWise = ((int)(CustomerContact.SensitiveDataLevel));
				this.EnableContactEntrys(true);
				// For each widget registered in _sensitiveCustomerContactDataDictionary, asks
				// whether that property is sensitive for this contact. Sensitive widgets are
				// disabled and their content hidden. The checks compare exact types, so a widget
				// of a derived type only gets Sensitive changed.
				foreach (KeyValuePair<string, Gtk.Widget> pair in _sensitiveCustomerContactDataDictionary) {
					bool isSensitiveData = SensitiveDataManager.IsPropertySensitiveData(typeof(EntityContactsBE), pair.Key, CustomerContact, true);
					pair.Value.Sensitive = !(isSensitiveData);
					// For an EntryXD, Visibility false masks the typed characters instead of
					// hiding the widget.
					if (pair.Value.GetType().Equals(typeof(EntryXD))) {
						((EntryXD)(pair.Value)).Visibility = !(isSensitiveData);
					}
					else {
						// For a ComboBox, the CellView child that draws the chosen item is hidden,
						// leaving the combo frame in place.
						if (pair.Value.GetType().Equals(typeof(ComboBox))) {
							(((ComboBox)(pair.Value)).Child as CellView).ChildVisible = !(isSensitiveData);
						}
						else {
							if (pair.Value.GetType().Equals(typeof(TextView))) {
								((TextView)(pair.Value)).ChildVisible = !(isSensitiveData);
							}
							else {
								if (pair.Value.GetType().Equals(typeof(CheckButton))) {
									((CheckButton)(pair.Value)).ChildVisible = !(isSensitiveData);
								}
								else {
									if (pair.Value.GetType().Equals(typeof(HollyLibrary.HDateEdit))) {
										((HollyLibrary.HDateEdit)(pair.Value)).ChildVisible = !(isSensitiveData);
									}
									else {
										if (pair.Value.GetType().Equals(typeof(Image))) {
											((Image)(pair.Value)).ChildVisible = !(isSensitiveData);
										}
									}
								}
							}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// The grid is reloaded from the database only when a customer number exists. Without one
		/// it is just rebound to the list it already holds.
		/// </summary>
		protected void RefreshContactsDataGrid() {
			if ((entryNumber.Text != "")) {
				listOfCustomersContacts = new EntityContactsProvider().GetEntityContactsByEntityKeyId(entryNumber.Text);
				dataGridCustomers.ModifyList(listOfCustomersContacts);
			}
			dataGridCustomers.ReConnectData();
		}
		
		/// <summary>
		/// Builds an undecorated modal window centred on this window and sized through ViewUtils
		/// scaling. It assigns the fields dataGridTasks and entryTaskName, which
		/// OnBtSaveTaskClicked and OnDataGridTaskClick read, so those handlers depend on this
		/// window having been built.
		/// </summary>
		private void CreateTaskUI() {
			Window _taskwindow = new Window(Gtk.WindowType.Toplevel);
			_taskwindow.Decorated = false;
			_taskwindow.WindowPosition = Gtk.WindowPosition.CenterAlways;
			_taskwindow.Modal = true;
			_taskwindow.TransientFor = this;
			_taskwindow.SetSizeRequest(ViewUtils.scale(530), ViewUtils.scaleHeight(500));
			Gtk.Fixed fixedBackground = new Gtk.Fixed();
			SkinUtilsUI.Background.SetFixedBackgroundColor(fixedBackground, RalnoRa.Utils.ViewUtils.scale(530), RalnoRa.Utils.ViewUtils.scaleHeight(500));
			Gtk.VBox vboxInBackground = new Gtk.VBox();
			vboxInBackground.BorderWidth = ((uint)(RalnoRa.Utils.ViewUtils.scaleHeight(15)));
			vboxInBackground.SetSizeRequest(RalnoRa.Utils.ViewUtils.scale(530), RalnoRa.Utils.ViewUtils.scaleHeight(500));
			Gtk.Label labelTaskList = new Gtk.Label(RalnoRa.Utils.Localization.Language.Translate(14083));
			labelTaskList.WidthRequest = RalnoRa.Utils.ViewUtils.scale(450);
			labelTaskList.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(30);
			SkinUtilsUI.Font.SetLabelFont(labelTaskList, false, SkinUtilsUI.Font.FontSize.H1);
			vboxInBackground.PackStart(labelTaskList, false, false, ((uint)(10)));
			fixedBackground.Put(vboxInBackground, 0, 0);
			_taskwindow.Add(fixedBackground);
			RalnoRa.Data.CrmUtilitiesProvider provider = new RalnoRa.Data.CrmUtilitiesProvider();
			// A null result is replaced by an empty list, so ModifyList and later loops over
			// listCustomerTasks always get a list.
			listCustomerTasks = provider.GetAllTasks();
			if ((listCustomerTasks == null)) {
				listCustomerTasks = new System.Collections.Generic.List<CRM_TaskBE>();
			}
			// Each column is given as one comma-separated string: translated header, property
			// name, alignment and width.
			dataGridTasks = new DataGridList<CRM_TaskBE>(new System.Collections.Generic.List<CRM_TaskBE>(), new string[] {
								((RalnoRa.Utils.Localization.Language.Translate(12330) + ",Id,right,50")),
								((RalnoRa.Utils.Localization.Language.Translate(6003) + ",Name,left,200"))});
			dataGridTasks.WidthRequest = RalnoRa.Utils.ViewUtils.scale(450);
			dataGridTasks.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(200);
			dataGridTasks.HeadersClickable = true;
			dataGridTasks.SetSortableAndReordenable(true, true);
			dataGridTasks.SetColumnsResizable(true);
			dataGridTasks.SetTextMargin(30);
			dataGridTasks.SetTextFont(((string)("Bold 10")));
			dataGridTasks.ModifyList(listCustomerTasks);
			vboxInBackground.PackStart(dataGridTasks, false, false, ((uint)(10)));
			HBox box1 = new HBox();
			Label label1 = new Label(RalnoRa.Utils.Localization.Language.Translate(6003));
			label1.Xalign = ((float)(0));
			box1.Add(label1);
			vboxInBackground.PackStart(box1, false, false, ((uint)(0)));
			HBox box2 = new HBox();
			entryTaskName = new EntryXD();
			entryTaskName.WidthRequest = RalnoRa.Utils.ViewUtils.scale(480);
			box2.Add(entryTaskName);
			vboxInBackground.PackStart(box2, false, false, ((uint)(10)));
			// Activating a row loads that task into customerTask and entryTaskName, which switches
			// the save button to rename mode.
			dataGridTasks.RowActivated += new RowActivatedHandler(OnDataGridTaskClick);
			Gtk.HBox buttonBox1 = new HBox();
			XDctrButtonWT btnDetails = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Keyboard);
			btnDetails.HeightRequest = (RalnoRa.Utils.ViewUtils.scaleHeight(40));
			// Opens the on-screen keyboard over the task window, writing into entryTaskName passed
			// by reference.
			btnDetails.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(((XDctrButtonWT a) => {
				new KeyboardWT(_taskwindow, ref entryTaskName, false);
			}));
			XDctrButtonWT btnDelete = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Remove);
			btnDelete.HeightRequest = (RalnoRa.Utils.ViewUtils.scaleHeight(40));
			btnDelete.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(((XDctrButtonWT a) => {
				// Deletion needs both a selected row and a Yes answer. The task is removed from
				// the database first, then from the grid.
				if (((dataGridTasks.GetSelectedDocument() != null) 
							&& (MessageDG.ShowQuestionYesNo(_taskwindow, RalnoRa.Utils.Constant.ApplicationName, RalnoRa.Utils.Localization.Language.Translate(6004)) == MessageDG.MessageResponse.Yes))) {
					new CrmUtilitiesProvider().DeleteTask(dataGridTasks.GetSelectedDocument());
					dataGridTasks.RemoveDocument();
				}
			}));
			XDctrButtonWT btnSave = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Save);
			btnSave.HeightRequest = (RalnoRa.Utils.ViewUtils.scaleHeight(40));
			btnSave.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(this.OnBtSaveTaskClicked);
			XDctrButtonWT btnClose = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Close);
			btnClose.HeightRequest = (RalnoRa.Utils.ViewUtils.scaleHeight(40));
			btnClose.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(((XDctrButtonWT a) => {
				// The history task combo is rebuilt before the window is destroyed, so tasks added
				// or deleted here appear in the history form.
				this.RefreshTaskHistory();
				_taskwindow.Destroy();
				_taskwindow.Dispose();
			}));
			buttonBox1.PackStart(btnDetails, false, false, ((uint)(6)));
			buttonBox1.PackEnd(btnSave, false, false, ((uint)(6)));
			buttonBox1.PackEnd(btnClose, false, false, ((uint)(6)));
			buttonBox1.PackEnd(btnDelete, false, false, ((uint)(6)));
			vboxInBackground.PackEnd(buttonBox1, false, false, ((uint)(0)));
			_taskwindow.ShowAll();
		}
		
		protected void OnBtAddTaskClicked(XDctrButtonWT sender) {
			this.CreateTaskUI();
		}
		
		/// <summary>
		/// A non-null customerTask, set by a row click, renames that task. Otherwise a new task is
		/// created. The empty-name check applies only to new tasks.
		/// </summary>
		protected void OnBtSaveTaskClicked(XDctrButtonWT sender) {
			try {
				RalnoRa.Data.CrmUtilitiesProvider provider = new RalnoRa.Data.CrmUtilitiesProvider();
				if ((customerTask != null)) {
					customerTask.Name = entryTaskName.Text;
					// The grid is rebound before the save so the renamed row shows at once. It is
					// the same object the grid holds.
					dataGridTasks.ReConnectData();
					provider.SaveTask(customerTask, false);
				}
				else {
					customerTask = new CRM_TaskBE();
					if ((entryTaskName.Text == "")) {
						customerTask = null;
						MessageDG.ShowInfo(this, RalnoRa.Utils.Constant.ApplicationName, ((RalnoRa.Utils.Localization.Language.Translate(6005) + "!")));
						return;
					}
					customerTask.Name = entryTaskName.Text;
					provider.SaveTask(customerTask, true);
					// Reads the new task's id back as the highest id in CRM_Task, or 1 if the
					// table is empty. This assumes the row just inserted has the highest id; for
					// example, with ids 1 to 7, the insert gets 8 and max returns 8.
					System.Data.DataRow taskRow = RalnoRa.Data.Db.CurrentDatabase.GetDataRow("select ifnull(max(id),1) from CRM_Task");
					customerTask.Id = System.Convert.ToInt32(taskRow[0].ToString());
					dataGridTasks.DocumentList.Add(customerTask);
					dataGridTasks.ReConnectData();
				}
				// Clearing customerTask afterwards makes the next save create a task again.
				this.CleanTasksEntrys();
				customerTask = null;
			}
			catch (Exception ex) {
				// Errors here are only logged and no message is shown to the user.
				Log.Write(ex.ToString());
			}
		}
		
		protected void OnDataGridTaskClick(object sender, EventArgs e) {
			if ((dataGridTasks.GetSelectedDocument() != null)) {
				customerTask = dataGridTasks.GetSelectedDocument();
				entryTaskName.Text = customerTask.Name;
			}
		}
		
		private void CleanTasksEntrys() {
			if ((entryTaskName != null)) {
				entryTaskName.Text = "";
			}
		}
		
		/// <summary>
		/// Loads the current customer's history into a new grid and fills the user and task combos.
		/// Items are appended in the same order as GlobalListEmployee and listCustomerTasks,
		/// because the save and click handlers use a combo's Active index directly as a list index.
		/// </summary>
		private void CreateHistoryGrid() {
			try {
				if ((customer != null)) {
					listCustomerHistory = new RalnoRa.Data.CrmProvider().GetAllCustomerHistoryTasks(customer.KeyId);
				}
				if ((listCustomerHistory == null)) {
					listCustomerHistory = new System.Collections.Generic.List<CRM_HistoryBE>();
				}
				dataGridCustomerHistory = new DataGridList<CRM_HistoryBE>(new System.Collections.Generic.List<CRM_HistoryBE>(), new string[] {
								((RalnoRa.Utils.Localization.Language.Translate(10151) + ",GetDate,left,100")),
								((RalnoRa.Utils.Localization.Language.Translate(6003) + ",TaskDescription,left,130")),
								((RalnoRa.Utils.Localization.Language.Translate(6006) + ",UserName,left,120")),
								((RalnoRa.Utils.Localization.Language.Translate(2511) + ",Obs,left,180"))});
				dataGridCustomerHistory.WidthRequest = 600;
				dataGridCustomerHistory.HeightRequest = 200;
				dataGridCustomerHistory.HeadersClickable = true;
				dataGridCustomerHistory.SetSortableAndReordenable(true, true);
				dataGridCustomerHistory.SetColumnsResizable(true);
				dataGridCustomerHistory.SetTextMargin(30);
				dataGridCustomerHistory.SetTextFont(((string)("Bold 10")));
				dataGridCustomerHistory.ModifyList(listCustomerHistory);
				dataGridCustomerHistory.RowActivated += new RowActivatedHandler(OnDataGridHistoryClick);
				// Activating a row on the inner TreeView clears the history entry fields.
				// RowActivated on the grid itself fills them from the selected entry.
				dataGridCustomerHistory.TreeView.RowActivated += new RowActivatedHandler(((object a, RowActivatedArgs b) => {
							this.CleanHistoryEntrys();
						}));
				foreach (UserBE user in GlobalVars.GlobalListEmployee) {
					comboHistoryUser.AppendText(user.Name);
				}
				// Tasks are loaded here only if the task window has not already loaded them.
				if ((listCustomerTasks == null)) {
					RalnoRa.Data.CrmUtilitiesProvider provider = new RalnoRa.Data.CrmUtilitiesProvider();
					listCustomerTasks = provider.GetAllTasks();
				}
				foreach (CRM_TaskBE task in listCustomerTasks) {
					comboHistoryTask.AppendText(task.Name);
				}
				// Each calendar change copies the date into entryHistoryDate as yyyy-MM-dd.
				CalendarHistory.DateChanged += new XDctrDateCalendarWT.DateChangedHandler(((System.DateTime a) => {
					entryHistoryDate.Text = CalendarHistory.Value.ToString("yyyy-MM-dd");
					return;
				}));
				hboxGridHistory.Add(dataGridCustomerHistory);
				hboxGridHistory.ShowAll();
			}
			catch (Exception ex) {
				Log.Write(ex.ToString());
			}
		}
		
		/// <summary>
		/// History fields are enabled only once a customer is loaded, because saving needs
		/// customer.KeyId.
		/// </summary>
		protected void OnBtAddHistoryClicked(XDctrButtonWT sender) {
			if ((customer != null)) {
				this.EnableHistoryEntrys(true);
			}
		}
		
		protected void OnBtRemoveHistoryClicked(XDctrButtonWT sender) {
			try {
				// Removal needs a selected row and a Yes answer. The database row is deleted
				// before the grid row.
				if (((dataGridCustomerHistory.GetSelectedDocument() != null) 
							&& (MessageDG.ShowQuestionYesNo(this, RalnoRa.Utils.Constant.ApplicationName, ((RalnoRa.Utils.Localization.Language.Translate(6004) + "?"))) == MessageDG.MessageResponse.Yes))) {
					new CrmProvider().Delete(dataGridCustomerHistory.GetSelectedDocument());
					dataGridCustomerHistory.RemoveDocument();
				}
			}
			catch (Exception ex) {
				Log.Write(ex.ToString());
			}
		}
		
		/// <summary>
		/// A non-null customerHistory, set by OnDataGridHistoryClick, is updated. Otherwise a new
		/// entry is built. The task and user selections are checked only for new entries. In the
		/// update path, an Active of -1 throws when indexing, and the catch below logs it.
		/// </summary>
		protected void OnBtSaveHistoryClicked(XDctrButtonWT sender) {
			try {
				RalnoRa.Data.CrmProvider provider = new RalnoRa.Data.CrmProvider();
				if ((customerHistory != null)) {
					customerHistory.CustomerKeyId = customer.KeyId;
					// Formatting to yyyy-MM-dd and parsing back drops the time of day. For
					// example, a value at 14:30 becomes midnight of the same day.
					customerHistory.Date = Convert.ToDateTime(CalendarHistory.Value.ToString("yyyy-MM-dd"));
					customerHistory.Obs = textviewHistoryObs.Buffer.Text;
					customerHistory.User = GlobalVars.GlobalListEmployee[comboHistoryUser.Active].Id;
					customerHistory.UserName = GlobalVars.GlobalListEmployee[comboHistoryUser.Active].Name;
					// The combo's Active index is used directly as the list index, so this relies
					// on the combo order matching listCustomerTasks.
					customerHistory.Task_Id = listCustomerTasks[comboHistoryTask.Active].Id;
					customerHistory.TaskDescription = listCustomerTasks[comboHistoryTask.Active].Name;
					dataGridCustomerHistory.ReConnectData();
					provider.Save(customerHistory, false);
				}
				else {
					customerHistory = new CRM_HistoryBE();
					if ((comboHistoryTask.Active < 0)) {
						customerHistory = null;
						MessageDG.ShowInfo(this, RalnoRa.Utils.Constant.ApplicationName, ((RalnoRa.Utils.Localization.Language.Translate(6007) + "!")));
						return;
					}
					if ((comboHistoryUser.Active < 0)) {
						customerHistory = null;
						MessageDG.ShowInfo(this, RalnoRa.Utils.Constant.ApplicationName, ((RalnoRa.Utils.Localization.Language.Translate(6008) + "!")));
						return;
					}
					customerHistory.CustomerKeyId = customer.KeyId;
					customerHistory.Date = Convert.ToDateTime(CalendarHistory.Value.ToString("yyyy-MM-dd"));
					customerHistory.Obs = textviewHistoryObs.Buffer.Text;
					customerHistory.User = GlobalVars.GlobalListEmployee[comboHistoryUser.Active].Id;
					customerHistory.UserName = GlobalVars.GlobalListEmployee[comboHistoryUser.Active].Name;
					customerHistory.Task_Id = listCustomerTasks[comboHistoryTask.Active].Id;
					customerHistory.TaskDescription = listCustomerTasks[comboHistoryTask.Active].Name;
					// The new entry is added to the grid before it is saved, so it shows even if
					// the save then throws.
					dataGridCustomerHistory.DocumentList.Add(customerHistory);
					dataGridCustomerHistory.ReConnectData();
					provider.Save(customerHistory, true);
				}
				this.CleanHistoryEntrys();
				customerHistory = null;
			}
			catch (Exception ex) {
				Log.Write(ex.ToString());
			}
		}
		
		/// <summary>
		/// Without a customer the grid is emptied instead of keeping the previous customer's rows.
		/// </summary>
		protected void RefreshHistoryDataGrid() {
			if ((customer != null)) {
				listCustomerHistory = new CrmProvider().GetAllCustomerHistoryTasks(customer.KeyId);
			}
			else {
				listCustomerHistory = new System.Collections.Generic.List<CRM_HistoryBE>();
			}
			dataGridCustomerHistory.ModifyList(listCustomerHistory);
			dataGridCustomerHistory.ReConnectData();
		}
		
		protected void OnDataGridHistoryClick(object sender, EventArgs e) {
			if ((dataGridCustomerHistory.GetSelectedDocument() != null)) {
				customerHistory = dataGridCustomerHistory.GetSelectedDocument();
				entryHistoryDate.Text = customerHistory.Date.ToString("yyyy-MM-dd");
				CalendarHistory.Value = customerHistory.Date;
				// FindIndex returns -1 when the task or user is no longer in its list, which
				// leaves that combo with no item selected.
				comboHistoryTask.Active = listCustomerTasks.FindIndex(((CRM_TaskBE t) => (t.Id == customerHistory.Task_Id)));
				comboHistoryUser.Active = GlobalVars.GlobalListEmployee.FindIndex(((UserBE u) => (u.Id == customerHistory.User)));
				textviewHistoryObs.Buffer.Text = customerHistory.Obs;
			}
		}
		
		/// <summary>
		/// Reloads the tasks and gives the task combo a fresh renderer and a fresh one-column
		/// ListStore filled in list order. This keeps combo indices matching the new
		/// listCustomerTasks. Any error is swallowed without logging.
		/// </summary>
		private void RefreshTaskHistory() {
			try {
				RalnoRa.Data.CrmUtilitiesProvider provider = new RalnoRa.Data.CrmUtilitiesProvider();
				listCustomerTasks = provider.GetAllTasks();
				// Clear removes the combo's cell renderers, so a new text renderer is packed and
				// bound to column 0 before the model is set.
				comboHistoryTask.Clear();
				CellRendererText taskComboRendderer = new CellRendererText();
				comboHistoryTask.PackStart(taskComboRendderer, false);
				comboHistoryTask.AddAttribute(taskComboRendderer, "text", 0);
				ListStore taskListStore = new ListStore(typeof(string));
				comboHistoryTask.Model = taskListStore;
				foreach (CRM_TaskBE task in listCustomerTasks) {
					taskListStore.AppendValues(task.Name);
				}
			}
			catch (Exception) {
			}
		}
		
		/// <summary>
		/// Toggles the whole history box, so all history fields change together.
		/// </summary>
		private void EnableHistoryEntrys(bool enable) {
			vboxHistory.Sensitive = enable;
		}
		
		/// <summary>
		/// Only the date and notes are reset. The task and user combos keep their selection, and
		/// callers null customerHistory themselves.
		/// </summary>
		private void CleanHistoryEntrys() {
			CalendarHistory.Enabled = true;
			entryHistoryDate.Text = "";
			textviewHistoryObs.Buffer.Text = "";
		}
	}
}
