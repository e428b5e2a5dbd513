/*
 * Binds one customer record to this window's widgets, in both directions. Entering or picking a
 * key in entryNumber goes through OnKeyIDTextInsert, which loads `customer` from _entityProvider.
 * RaiseCustomerProperties then clears every field with CleanEntrys and refills it from that
 * object, adding balance, points, last purchase and photo. The Get* helpers go the other way: they
 * copy card and document-issuance inputs into the same `customer` and throw an exception with a
 * message for the user when a check fails. The delete handler checks zone objects, the global
 * customer and linked documents before deleting through a cloned database connection. Other
 * handlers open maps, web sites, mail, SMS and on-screen keyboards, sharing `customer`,
 * `currentFocusedObject`, `_photoStream` and `_photoPath`.
 */
using System;
using Gtk;
using RalnoRa.Entities;
using RalnoRa.Data;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Framework;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Business;
using System.IO;

namespace XRest
{
	public partial class CustomerUI : Window
	{
		/// <summary>
		/// Copies card number, expiry date and days left into `customer`. Wherever GetInteger
		/// returns -1 it is stored as 0. If VerifyAssociateCard reports a conflict, the method
		/// throws before anything is assigned, so the stored card number stays as it was.
		/// </summary>
		void GetCustomerConsumptionCard(){
			if (!string.IsNullOrWhiteSpace (entryCustomerCardNumber.Text)) {
				if (CustomerBO.GetInstance().VerifyAssociateCard (customer, entryCustomerCardNumber.GetInteger () == -1 ? 0 : entryCustomerCardNumber.GetInteger ())) {
					throw new Exception (Language.Translate(14141));
				}
				customer.CustomerCardNumber = entryCustomerCardNumber.GetInteger () == -1 ? 0 : entryCustomerCardNumber.GetInteger ();
			}
			DateTime dMonth=new DateTime();
			// A blank or unparsable date leaves the customer's existing expiration date unchanged
			// rather than resetting it.
			if(DateTime.TryParse(entryCustomerCardExpirationDate.Text.Trim(),out dMonth)){
				customer.CustomerCardExpirationDate = dMonth;
			}
			// Days left is always overwritten, even when the field is blank, so a -1 reading
			// becomes 0.
			customer.CustomerCardDays = entryCardDaysLeft.GetInteger()==-1?0:entryCardDaysLeft.GetInteger ();
		}

		/// <summary>
		/// Reads the card code, keeping only digits when the terminal configuration asks for it. A
		/// code that is blank after trimming leaves `customer.CustomerCard` untouched, so clearing
		/// the field does not clear the stored card.
		/// </summary>
		void GetCustomerCard(){
			string strCustomerCard = entryCustomerCard.Text;
			if (IniFile.TerminalConfiguration.ReadNumberOnly) {
				strCustomerCard = StringUtils.GetDigitsFromString (entryCustomerCard.Text);
			}
			// The filtered string is used both for the lookup and for storage, so the stored value
			// matches what later card lookups compare against.
			if (strCustomerCard.Trim () != "") {
				var customerAux = CustomerBO.GetInstance().LoadByCustomerCard (strCustomerCard);
				// A card is rejected only when another customer owns it; the key comparison
				// ignores case and surrounding spaces, so re-saving the same customer with its own
				// card passes.
				if (customerAux != null && customerAux.KeyId.ToUpper ().Trim () != entryNumber.Text.ToUpper ().Trim()) {
					throw new Exception (Language.Translate (14141)+"\n"+customerAux.KeyId+" - "+customerAux.Name+"");
				}
				customer.CustomerCard = strCustomerCard;
			}
		}

		/// <summary>
		/// Copies the four issuance checkboxes. DocumentType becomes 0 when the send box is ticked
		/// and -1 otherwise, the same encoding RaiseCustomerProperties reads back.
		/// </summary>
		void GetCustomerIssuanceOfDocuments(){
			customer.AlertMessage = cbAlertMessage.Active;
			customer.ForbiddenDocuments = cbForbiddenDocuments.Active;
			customer.ElectronicInvoice = cbEInvoicing.Active;
			customer.DocumentType = cbSendNFe.Active ? 0 : -1;

			// The checks read properties already on `customer`, not the widgets, so those values
			// must have been copied in before this runs. Each empty field appends one line to the
			// list, and a municipal code of 0 also counts as missing.
			if (customer.DocumentType == 0) {
				string errorMessage = "";
				if (string.IsNullOrWhiteSpace (customer.Name)) {
					errorMessage += "Nome\n"; 
				}
				if (string.IsNullOrWhiteSpace (customer.State)) {
					errorMessage += "Estado\n"; 
				}
				if (string.IsNullOrWhiteSpace (customer.Address)) {
					errorMessage += "Endereço\n"; 
				}
				if (string.IsNullOrWhiteSpace (customer.PortNumber)) {
					errorMessage += "Número da Porta\n"; 
				}
				if (string.IsNullOrWhiteSpace (customer.City)) {
					errorMessage += "Cidade\n"; 
				}
				if (string.IsNullOrWhiteSpace (customer.PostalCode)) {
					errorMessage += "CEP\n"; 	
				}
				if (customer.MunicipalCode == 0) {
					errorMessage += "Município\n"; 	
				}
				if (string.IsNullOrWhiteSpace (customer.Vat)) {
					errorMessage += "CPF/CNPJ\n"; 
				}
				if (!string.IsNullOrWhiteSpace (errorMessage)) {
					throw new Exception ("Para uma correta emissão da NF-e, é necessário que preencha os seguintes campos:\n\n" + errorMessage);
				}
				// A missing identification number only shows an informational message; the method
				// still returns normally and saving can continue.
				if (string.IsNullOrWhiteSpace (customer.IdentificationNumber)) {
					MessageDG.ShowInfo (this, Constant.ApplicationName, "Não preencheu a Inscrição Estadual do cliente. Verifique se não é necessária.");
				}
			}
		}

		/// <summary>
		/// Deletes the loaded customer after a yes/no confirmation. It refuses when the customer is
		/// the global customer or still referenced by zone-area objects, and when documents are
		/// associated it only shows a message. Every exception is logged and nothing is shown to
		/// the user.
		/// </summary>
		protected void OnBtDeleteClicked(XDctrButtonWT sender)
		{
			if (customer != null) {
				if (MessageDG.ShowQuestionYesNo (parentWindow, Constant.ApplicationName, Language.Translate (12109)) == MessageDG.MessageResponse.Yes) {
					try{
						string query = "SELECT count( Id ) as Id " +
							" FROM XConfigsaleZonesAreaObjects " +
							" WHERE CustomerKeyId = '<<CUSTOMERKEYID>>';";
						// The key is escaped with EscapeSqlValue before it is placed inside the
						// quoted literal of the query.
						query = query.Replace ("<<CUSTOMERKEYID>>",EscapeSqlValue (customer.KeyId));
						// The first column of the returned row is the reference count; only 0 lets
						// the deletion proceed.
						int result = Convert.ToInt32(Db.CurrentDatabase.GetDataRow (query)[0].ToString());
						if (!GlobalVars.GlobalCustomer.KeyId.Equals (customer.KeyId) && result == 0)
						{
							// Both the document check and the delete run on a clone of the current
							// database connection.
							var cloneDb = new EntityProvider (Db.CurrentDatabase.Clone ());
							if (!cloneDb.HasDocumentsAssociatedCustomer (customer.KeyId))
							{
								bool deleteAppointment = false;
								var deleteResource = GlobalVars.GlobalListSchedulerResources.FirstOrDefault (x => x.KeyId == customer.SchedulerResource );
								// The question is shown only when the customer is a scheduler
								// resource and VerifyAppointmentsWithSingleResource returns true.
								// Only a "No" answer sets deleteAppointment to true; every other
								// path passes false.
								if (deleteResource != null && new SchedulerResourceProvider ().VerifyAppointmentsWithSingleResource (deleteResource.Id) && MessageDG.ShowQuestionYesNo (this, Language.Translate (32275), Language.Translate (36868)) == MessageDG.MessageResponse.No) {
									deleteAppointment = true;
								}
								// UI and in-memory state change only when Delete returns true; a
								// false return leaves the form as it was and shows no message.
								if (cloneDb.Delete (customer, deleteAppointment)) {
									DataOperationsManager.OnDelete (customer);
									CleanEntrys ();
									// After the fields are cleared, the next free key is proposed
									// so the form is ready for a new customer.
									entryNumber.Text = GetNextFreeCustomerId ();
									GlobalVars.DeleteCustomerInMemory (customer);
								}
							} else
							{
								MessageDG.ShowInfo (this, Constant.ApplicationName, Language.Translate (2552));
							}
						}
						else
						{
							MessageDG.ShowInfo (this, Constant.ApplicationName, Language.Translate (14302, GlobalVars.GlobalTranslateConfigLangBE.Translate()));
						}
					}
					catch( Exception x)	{
						Log.Write (x);
					}
				}
			}
		}

		/// <summary>
		/// Raises editionDoneEvent with the current customer, which may be null, before closing the
		/// window through onDeleteEvent.
		/// </summary>
		protected void OnBtCloseClicked(XDctrButtonWT sender)
		{
			if (editionDoneEvent != null)
				editionDoneEvent(customer);
			this.onDeleteEvent(this, null);
		}

		/// <summary>
		/// Shared load path for the search dialog, the Enter key, focus-out and the on-screen
		/// keyboard. A non-empty key enables the inputs and fetches the customer; an empty key only
		/// disables the inputs.
		/// </summary>
		protected void OnKeyIDTextInsert(object sender, EventArgs args)
		{
			if (entryNumber.Text != "") {
				EnableDisableEntrys (true);
				customer = _entityProvider.Get (entryNumber.Text);
			}
			else
				EnableDisableEntrys (false);

			// The flag is reset on every load, before RaiseCustomerProperties and
			// RaiseCustomerSensitiveData refill the form.
			_clearSentiveData = false;
			RaiseCustomerProperties ();
			LoadGDPRPanel ();
		}

		/// <summary>
		/// Clears the form first so that fields the customer lacks end up empty, then fills it from
		/// `customer`. With no customer loaded, it only restores the default country and the button
		/// label.
		/// </summary>
		private void RaiseCustomerProperties()
		{
			CleanEntrys ();
			if (customer != null) {
				//total em conta corrente
				decimal totalValue = 0;
				decimal totalPoints = 0;
				DateTime lastPurchase = DateTime.MinValue;
				try{
					// ifnull turns "no documents" into 0001-01-01, the date of DateTime.MinValue,
					// which the check further down uses to leave the field blank. Any query or
					// balance failure is logged, and zeros are shown instead.
					lastPurchase=Convert.ToDateTime(Db.CurrentDatabase.GetDataRow("select ifnull(max(closedate),'0001-01-01') as LastPurchase from documentsHeaders where entitykeyid = '"+EscapeSqlValue(customer.KeyId)+"';")["LastPurchase"].ToString());
					EntityBalance eBalance=_entityProvider.GetEntityBalance(entryNumber.Text.Trim());
					if(eBalance!=null){
						totalValue=eBalance.Balance;
						totalPoints=eBalance.PointsBalance;
					}
				}catch(Exception exc){
					Log.Write(exc.ToString());
				}
				// The balance is converted from the base currency to the current one and shown
				// with two decimals; for example, 12.5 is shown as "12.50".
				entryBalance.Text = GlobalVars.GlobalActualCurrency.FromBaseCurrencyToTarget(totalValue).ToString("0.00");
				entryPoints.Text = totalPoints.ToString("0.00");
				if(lastPurchase.ToString("yyyy-MM-dd")!="0001-01-01")
					entryLastPurchase.Text = lastPurchase.ToString("yyyy-MM-dd HH:mm");

				entryName.Text = customer.Name;
				entryAddress.Text = customer.Address;
				entryAddress2.Text = customer.AddressLine2;
				entryPortNumber.Text = customer.PortNumber;
				entryPostalCode.Text = customer.PostalCode;
				entryNeighborhood.Text = customer.Neighborhood;

				int i = 0;
				// Finds the position of the customer's country code in the list order. Each
				// non-matching entry re-applies the default position, so a code that is not in the
				// list leaves the default country selected.
				foreach( KeyValuePair<string,string> kv in Localization.GetISO31661Alpha2() )
				{
					if (kv.Key == customer.Country) {
						cbCountry.Active = i;
						break;
					}
					cbCountry.Active = Localization.GetCountryPosition();
					++i;
				}
				SetupCustomerAddressStateWidgets ();
				SetupCustomerAddressCityWidgets ();

				entryNif.Text = customer.Vat;
				comboBirthDate.CurrentDate = customer.DateOfBirth;
				entryIdentificationNumber.Text = customer.IdentificationNumber;
				entryPhone1.Text = customer.Phone1;
				entryPhone2.Text = customer.Phone2;
				entryFax1.Text = customer.Fax1;
				entryFax2.Text = customer.Fax2;
				entryMobilePhone1.Text = customer.MobilePhone1;
				entryMobilePhone2.Text = customer.MobilePhone2;
				entryEmail1.Text = customer.Email1;
				entryEmail2.Text = customer.Email2;
				comboCreationDate.Value = customer.CreationDate;
				entryContactName.Text = customer.ContactName;
				entryContactPhone.Text = customer.ContactPhone;
				entryContactEmail.Text = customer.ContactEmail;
				textViewObservations.Buffer.Text = customer.Obs;
				entryNib.Text = customer.BankIdentifierCode;
				entryDiscount.Text = customer.Discount.ToString ();
				entryPassword.Text = customer.Password;
				entryWebSite.Text = customer.WebSite;
				entryFaceBook.Text = customer.FaceBook;
				entryLinkedIn.Text = customer.LinkedIn;
				entrySkype.Text = customer.Skype;
				entryLatitude.Text = customer.Latitude;
				entryReference.Text = customer.Reference;

				// A delivery region that is not found gives -1, which falls back to the first
				// entry.
				int ind = _comboRegions.FindIndex (x => x.Id == customer.DeliveryRegionId);

				cbComboRegion.Active = ind > -1 ? ind : 0;
				entryComplement.Text = customer.Complement;
				entryLongitude.Text = customer.Longitude;
				entryInsurance.Text = customer.Insurance;
				chkIsResource.Active = customer.IsSchedulerResource;
				chkInactive.Active = customer.Inactive;

				RaiseCreditLimitOptionsWidgets ();
				cbHoldingTax.Active = customer.HoldingTax;
				entryHoldingTaxAmount.Text = customer.HoldingTaxAmount.ToString ("0.00");
				cbxHoldingTaxType.Active = customer.HoldingTaxType;
				if (cbFeapBroker != null)
					cbFeapBroker.Active = customer.FEAPBroker;

                cbxCashRegime.Active = customer.CashRegime;

				cbAlertMessage.Active = customer.AlertMessage;
				cbForbiddenDocuments.Active = customer.ForbiddenDocuments;
				cbEInvoicing.Active = customer.ElectronicInvoice;
				cbSendNFe.Active = customer.DocumentType == -1 ? false : true;
				// FindIndex returns -1 for a payment mode that is not in paymentModeList, which
				// leaves no item active.
				cbxPaymentType.Active = paymentModeList.FindIndex(c=>c.Id == customer.DefaultPaymentMode);
				if (customer.PriceLine <= 0) {
					cbxPriceLine.Active = 0;
				} else {
					cbxPriceLine.Active = GetListIndexByPriceTableId (customer.PriceLine);
				}
				// The regions combo has an extra first entry, so list item k sits at position k+1.
				// For example, a region at list index 2 selects position 3, and a region id that
				// is not found gives IndexOf(null) = -1, which selects position 0.
				if (customer.RegionId <= 0) {
					cbxRegionId.Active = 0;
				} else {
					var zone = GlobalVars.GlobalListRegions.SingleOrDefault (o => o.Id == customer.RegionId);
					cbxRegionId.Active = GlobalVars.GlobalListRegions.IndexOf (zone) + 1;
				}
				// When no employee list is loaded, no salesman is selected.
				cbSalesMan.Active = GlobalVars.GlobalListEmployee == null ? -1 : GlobalVars.GlobalListEmployee.FindIndex (e => e.Id == customer.SalesMan);
				// A card number of 0 is shown as empty, matching how GetCustomerConsumptionCard
				// stores a blank entry as 0.
				entryCustomerCardNumber.Text = customer.CustomerCardNumber != 0 ? customer.CustomerCardNumber.ToString () : "";
				entryCustomerCard.Text = customer.CustomerCard;
				// An expiry date of DateTime.MinValue is shown as an empty field.
				entryCustomerCardExpirationDate.Text=customer.CustomerCardExpirationDate.ToString("yyyy-MM-dd")!="0001-01-01"?string.Format("{0:yyyy-MM-dd}",customer.CustomerCardExpirationDate):"";
				entryCardDaysLeft.Text = customer.CustomerCardDays.ToString ();
				entryCarrierDescription.Text = customer.CarrierDescription;
				// The indicator is selected only for country BR with a positive value; otherwise
				// the combo keeps the 0 that CleanEntrys set.
				if(customer.Country == "BR"  && customer.IdentificationNumberInd > 0)
					cbIdentificationNumberInd.Active = RalnoRa.Entities.Brazil.BrazilFiscalConfigBE.IdentificationNumberInd.FindIndex(x=>x.Item1 == customer.IdentificationNumberInd);

				// An entity type that is not found keeps the selection of 0 set by CleanEntrys.
				for (int ls = 0; ls < entitiesTypes.Count; ls++) {
					if (entitiesTypes [ls].Id == customer.EntityType) {
						cbEntitiesTypes.Active = ls; break;
					}
				}

				RaiseAlternativeEntityTypes ();
				// The photo state is reset, and only the file-path branch fills `_photoStream` and
				// `_photoPath` again. That branch scales the image to 100x100 without keeping the
				// aspect ratio and re-encodes it to PNG in memory. Errors in that branch are
				// ignored.
				_photoStream = null;
				_photoPath = string.Empty;
				if (customer.ThumbId != Guid.Empty) {
					PictureResourceManager pictureResource=new PictureResourceManager();
					_photo.Pixbuf = new Gdk.Pixbuf (pictureResource.GetImageStream (customer.ThumbId));
				} else {
					if (!string.IsNullOrEmpty (customer.PicturePath) && System.IO.File.Exists(customer.PicturePath)) {
						try{
							_photo.Pixbuf = new Gdk.Pixbuf(customer.PicturePath,100,100,false); 
							_photoStream = new System.IO.MemoryStream(_photo.Pixbuf.SaveToBuffer("png"));
							_photoPath = customer.PicturePath;

						}catch{}
					} else {
						if (System.IO.File.Exists ($"{Constant.PathImageUsers}default.png")) 
							_photo.Pixbuf = new Gdk.Pixbuf ($"{Constant.PathImageUsers}default.png", 100, 100, false);
						else 
							_photo.Pixbuf = null;
					}
				}
				// A Gender of true selects index 1; false selects index 0.
				cmbGender.Active = customer.Gender ? 1 : 0; 

				if(customer.QeroSubscriber){
					this.btQeroSubscriberClient.Text = "Qero";
				}else{
					this.btQeroSubscriberClient.Text = "Ativar Qero";
				}

				this.showTaxId ();
			} else {
				cbCountry.Active = Localization.GetCountryPosition();
				this.btQeroSubscriberClient.Text = "Ativar Qero";
			}

			// The contacts and history grids are refreshed whether or not a customer was loaded.
			RefreshContactsDataGrid();
			CleanContactEntrys();
			EnableContactEntrys(false);

			RefreshHistoryDataGrid ();
			// Key "0" hides the customer info controls and skips the sensitive-data refresh.
			if (entryNumber.Text.Trim () == "0") CustomerInfoControls (false);
			else 
			{
				CustomerInfoControls (true);
				RaiseCustomerSensitiveData ();
			}

			// Called with a null sender so the credit-limit widgets match the selected limit type
			// after loading.
			OnCbCreditLimitTypesChanged (null, EventArgs.Empty);
		}

		protected void OnBtSearchClicked(XDctrButtonWT sender)
		{
			// The dialog writes into entryNumber, and its OK event goes to OnKeyIDTextInsert, so a
			// picked customer loads through the normal path.
			var customerSelectUI = new CustomerSelectUI(entryNumber, this, null);
			customerSelectUI.OnOKClickEvent += new CustomerSelectUI.OKEventHandler(OnKeyIDTextInsert);
		}

		protected void EntryKeyPress(object sender, Gtk.KeyReleaseEventArgs args)
		{
			if (args.Event.Key == Gdk.Key.Return)
				OnKeyIDTextInsert(sender, args);
		}
		protected void EntryFocusOutHandler(object sender, Gtk.FocusOutEventArgs args)
		{
			// Focus-out reloads only when a customer is loaded and the key was edited; with no
			// customer loaded, leaving the field does nothing.
			if (customer != null && entryNumber.Text != customer.KeyId)
				OnKeyIDTextInsert(sender,args);
		}
		/// <summary>
		/// Requires both coordinates and builds a map search query of the form
		/// "latitude,longitude", for example "38.7,-9.1". Process.Start opens it with the system's
		/// default handler; failures are logged and reported to the user.
		/// </summary>
		protected void OpenBrowser(XDctrButtonWT sender)
		{
			try{

				if (entryLatitude.Text == "") {
					MessageDG.ShowInfo (this,Constant.ApplicationName,Language.Translate (12337));
					return;
				}
				if (entryLongitude.Text == "") {
					MessageDG.ShowInfo (this,Constant.ApplicationName,Language.Translate (12338));
					return;
				}
				if (Environment.OSVersion.Platform == PlatformID.Win32NT || (int) Environment.OSVersion.Platform == 0 || Environment.OSVersion.Platform == PlatformID.Win32Windows || Environment.OSVersion.Platform == PlatformID.WinCE) {
					System.Diagnostics.Process.Start("http://maps.google.com/maps?q=" + entryLatitude.Text + "," + entryLongitude.Text);
				} else{
					System.Diagnostics.Process.Start ("http://maps.google.com/maps?q=" + entryLatitude.Text + "," + entryLongitude.Text);
				}
			}catch(Exception exc){
				Log.Write (exc);
				MessageDG.ShowInfo (this,Constant.ApplicationName,Language.Translate (1499));
			}
		}

		/// <summary>
		/// A blank URL is ignored, and any error from Process.Start is swallowed without a message.
		/// </summary>
		protected void OpenWebSite(string url){
			try{
				if(!string.IsNullOrWhiteSpace(url))
					System.Diagnostics.Process.Start(url);
			}catch(Exception e){}
		}

		/// <summary>
		/// Builds a mailto URI from the address with the subject appended unchanged as a query
		/// parameter; a blank address does nothing.
		/// </summary>
		protected void OpenEmailSender(string mailto,string subject, string body){
			try{
				if(!string.IsNullOrWhiteSpace(mailto))
					System.Diagnostics.Process.Start("mailto:"+mailto+"?subject="+subject);
			}catch(Exception e){}
		}

		protected void ImgPhone_ButtonClickEvent(object o)
		{
			try {
				// Finds the entry named "entry" plus the button's name, for example entryPhone1
				// for a button named Phone1. It searches three containers in turn, and if none
				// matches it passes an empty number to the SMS window.
				var entry = (Entry)WidgetUtil.GetElementByName (customersVBox, "entry" + (o as XDctrButtonWT).Name);
				if (entry == null)
					entry = (Entry)WidgetUtil.GetElementByName (otherInformationVBox, "entry" + (o as XDctrButtonWT).Name);
				if (entry == null)
					entry = (Entry)WidgetUtil.GetElementByName (mainCustomerContactsVBox, "entry" + (o as XDctrButtonWT).Name);
				var sms = new SmsSendUI<Entity> (this, entry == null ? "" : entry.Text.Trim ());
			} catch(Exception x) 
			{
				Console.WriteLine (x);
			}
		}

		/// <summary>
		/// Disables the keyboard button, then enables it again only when the sender's exact type
		/// (subclasses do not match) is one of the editable types and it has focus.
		/// `currentFocusedObject` keeps its last value when no type matches.
		/// </summary>
		protected void ActivateKeyboard(object sender, Gtk.FocusInEventArgs args)
		{
			keyboardButton.Sensitive = false;

			if (sender.GetType () == typeof(EntryXD) && (sender as EntryXD).IsFocus) {
				currentFocusedObject = sender;
				keyboardButton.Sensitive = true;
			}
			if (sender.GetType() == typeof(TextView) && (sender as TextView).IsFocus) {
				currentFocusedObject = sender;
				keyboardButton.Sensitive = true;
			}
			if (sender.GetType() == typeof(FormatedEntryWT) && (sender as FormatedEntryWT).IsFocus) {
				currentFocusedObject = sender;
				keyboardButton.Sensitive = true;
			}
			if (sender.GetType() == typeof(EntryXD) && (sender as EntryXD).IsFocus) {
				currentFocusedObject = sender;
				keyboardButton.Sensitive = true;
			}
		}

		/// <summary>
		/// Works on the widget remembered by ActivateKeyboard. A text-format EntryXD is edited
		/// through a keyboard passed by ref, other formats get a numeric keyboard whose result is
		/// written back, and a TextView gets a modal keyboard.
		/// </summary>
		protected void OpenKeyboard(XDctrButtonWT sender)
		{
			if (currentFocusedObject != null) {
				KeyboardWT keyboard = null;
				if (currentFocusedObject.GetType () == typeof(EntryXD)) {
					EntryXD currentFocusedObjectAux = currentFocusedObject as EntryXD;
					if (currentFocusedObjectAux.Format == EntryXD.FormatType.Text) {
						Entry tmp = currentFocusedObject as EntryXD;		
						keyboard = new KeyboardWT (this, ref tmp, true, true);
					} else {
						XDctrNumericKeyboardWT numericKeyboard=new XDctrNumericKeyboardWT(this, "", false, "");
						decimal value=(decimal)numericKeyboard.Run();
						currentFocusedObjectAux.Text=value.ToString();
					}

					// Only when the text keyboard was created for the entry named "entryNumero"
					// does pressing Enter reload the customer.
					if (currentFocusedObjectAux.Name == "entryNumero" && keyboard != null) {
						keyboard.OnEnterKeyPress+= new KeyboardWT.EnterKeyPressHandler(()=>{
							OnKeyIDTextInsert(this,new EventArgs());
						});
					}
				}

				if (currentFocusedObject.GetType () == typeof(TextView)) {
					TextView textView = currentFocusedObject as TextView;
					keyboard = new KeyboardWT (this, ref textView, true, true);
					keyboard.Modal = true;
				}
			}
		}

		/// <summary>
		/// Switches whether the editable fields accept input; balance and points are always
		/// insensitive because their values are computed.
		/// </summary>
		public void EnableDisableEntrys(bool state)
		{
			entryName.Sensitive = state;
			entryAddress.Sensitive = state;
			entryAddress2.Sensitive = state;
			entryPortNumber.Sensitive = state;
			entryPostalCode.Sensitive = state;
			entryState.Sensitive = state;
			entryCity.Sensitive = state;
			entryNeighborhood.Sensitive = state;
			cbCountry.Sensitive = state;
			entryNif.Sensitive = state;
			entryPhone1.Sensitive = state;
			entryPhone2.Sensitive = state;
			entryFax1.Sensitive = state;
			entryFax2.Sensitive = state;
			entryMobilePhone1.Sensitive = state;
			entryMobilePhone2.Sensitive = state;
			entryEmail1.Sensitive = state;
			entryEmail2.Sensitive = state;
			comboCreationDate.Sensitive = state;
			entryContactName.Sensitive = state;
			entryContactPhone.Sensitive = state;
			entryContactEmail.Sensitive = state;
			textViewObservations.Sensitive = state;
			entryNib.Sensitive = state;
			comboBirthDate.Sensitive=state;
			entryLastPurchase.Sensitive=state;
			// These stay disabled for both states, since they show values derived from the
			// database.
			entryBalance.Sensitive=false;
			entryPoints.Sensitive = false;
			entryDiscount.Sensitive = state;
			entryPassword.Sensitive = state;
			entryWebSite.Sensitive = state;
			entryFaceBook.Sensitive = state;
			entryLinkedIn.Sensitive = state;
			entrySkype.Sensitive = state;
			entryLatitude.Sensitive = state;
			entryLongitude.Sensitive = state;
			entryInsurance.Sensitive = state;
			chkIsResource.Sensitive = state;
			cbState.Sensitive = state;
			cbCountry.Sensitive = state;
			chkInactive.Sensitive = state;
			entryHoldingTaxAmount.Sensitive = state;
			entryCustomerCardNumber.Sensitive = state;
			entryCustomerCard.Sensitive = state;
			_entryLimitAlert.Sensitive = state;
			_cbCreditLimitTypes.Sensitive = state;
		}

		/// <summary>
		/// Resets every input to its default: the default country and delivery region, creation
		/// date now, birth date 1980-01-01, and a new empty set of selected entity types.
		/// </summary>
		public void CleanEntrys()
		{
			entryName.Text = "";
			entryAddress.Text = "";
			entryAddress2.Text = "";
			entryPortNumber.Text = "";
			entryPostalCode.Text = "";
			entryCity.Text = "";
			entryState.Text = "";
			cbState.Active = -1;
			cbMunicipalCode.Active = -1;
			cbIdentificationNumberInd.Active = 0;
			entryNeighborhood.Text = "";
			cbCountry.Active = Localization.GetCountryPosition();
			entryNif.Text = "";
			entryPhone1.Text = "";
			entryPhone2.Text = "";
			entryFax1.Text = "";
			entryFax2.Text = "";
			entryMobilePhone1.Text = "";
			entryMobilePhone2.Text = "";
			entryEmail1.Text = "";
			entryEmail2.Text = "";
			entryComplement.Text = "";
			entryReference.Text = "";
			// If the default delivery region is not in the list, IndexOf(null) gives -1 and no
			// region is selected.
			cbComboRegion.Active = _comboRegions.IndexOf (_comboRegions.FirstOrDefault (x => x.Id == _defaultDeliveryRegionID));
			comboCreationDate.Value = DateTime.Now;
			entryContactName.Text = "";
			entryContactPhone.Text = "";
			entryContactEmail.Text = "";
			textViewObservations.Buffer.Text = "";
			entryNib.Text = "";
			comboBirthDate.CurrentDate=new DateTime(1980,01,01);
			entryIdentificationNumber.Text = "";
			entryLastPurchase.Text="";
			entryBalance.Text="";
			entryPoints.Text = "";
			entryDiscount.Text = "";
			entryPassword.Text = "";
			entryWebSite.Text = "";
			entryFaceBook.Text = string.Empty;
			entryLinkedIn.Text = string.Empty;
			entrySkype.Text = string.Empty;
			entryLatitude.Text = "";
			entryLongitude.Text = "";
			entryInsurance.Text = "";
			chkIsResource.Active = false;
			chkInactive.Active = false;
			entryHoldingTaxAmount.Text = "";
			cbHoldingTax.Active = false;
			cbxHoldingTaxType.Active = 0;
			if(cbFeapBroker!=null)
				cbFeapBroker.Active = 0;
            cbxCashRegime.Active = 0;
			cbAlertMessage.Active = false;
			cbForbiddenDocuments.Active = false;
			cbEInvoicing.Active = false;
			cbSendNFe.Active = false;
			cbxPaymentType.Active = 0;
			cbSalesMan.Active = -1;
			txSalesMan.Text = "";
			entryCustomerCardNumber.Text = "";
			entryCustomerCard.Text = "";
			entryCustomerCardExpirationDate.Text = "";
			entryCardDaysLeft.Text = "";
			entryCarrierDescription.Text = "";
			cbxRegionId.Active = 0;
			cbxPriceLine.Active = 0;
			cbEntitiesTypes.Active = 0;
			cmbGender.Active = 0;
			entryEntityTypes.Text = string.Empty;
			_selectedEntityTypes = new Dictionary<int,EntityTypes>();

			// When the default image file is missing, the previous picture stays on screen while
			// the stream and path are still reset.
			if (File.Exists($"{Constant.PathImageUsers}default.png")) _photo.Pixbuf = new Gdk.Pixbuf($"{Constant.PathImageUsers}default.png", 100, 100, false);
			_photoStream = null;
			_photoPath = string.Empty;
			_entryLimitCredit.Text = "";
			_entryLimitAlert.Text = "";
			_entryDaysLimit.Text = "";
			_cbCreditLimitTypes.Active = 0;
		}

		protected void HandleCashRegimeChanged(object sender, EventArgs e)
		{
			// The cash regime (index 1) is allowed only with holding tax type index 2; any other
			// combination shows a warning and reverts the regime to 0.
			if (cbxHoldingTaxType.Active != 2 && cbxCashRegime.Active == 1)
			{
				MessageDG.ShowExclamation (this, Constant.ApplicationName, "O Regime de Iva de Caixa apenas e possível para sujeitos passivos de IVA");
				cbxCashRegime.Active = 0;
			}
		}
		/// <summary>
		/// Counts rows with this VAT across three document tables and returns true when the count
		/// is non-zero. A blank VAT or the value compared below returns false without running the
		/// query, and any error also returns false.
		/// </summary>
		private bool HasDocumentsAssociatedVat(string vat)
		{
			if (string.IsNullOrWhiteSpace (vat) || vat == "999999990")
				return false;

			try{
				string documentsAssociatedVat = 
					@"select Count(Id) from ( 
						select Id from DocumentsHeaders where EntityVat = '<<ENTITYVAT>>'
						 union all 
						select 	Id from docheaderscanceled where EntityVat = '<<ENTITYVAT>>' 
						 union all  
						select Id from docheadersmanual where EntityVat = '<<ENTITYVAT>>') as tab";

				documentsAssociatedVat = documentsAssociatedVat.Replace ("<<ENTITYVAT>>", EscapeSqlValue (vat));

				if (Convert.ToInt32(Db.CurrentDatabase.GetDataRow(documentsAssociatedVat)[0].ToString()) != 0)
					return true;

				return false;

			}catch(Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Returns an empty string for null; otherwise it doubles each backslash and each single
		/// quote. For example, O'Neil becomes O''Neil, and a\b becomes a\\b.
		/// </summary>
		private static string EscapeSqlValue(string value)
		{
			return value == null ? string.Empty : value.Replace ("\\", "\\\\").Replace ("'", "''");
		}
	}
}
