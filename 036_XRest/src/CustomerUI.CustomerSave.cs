using System;
using System.Collections.Generic;
using Gtk;
using RalnoRa;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.License;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using System.Linq;
using RalnoRa.GC.Widgets;
namespace XRest
{
    public partial class CustomerUI : Gtk.Window
    {
        /// <summary>
        /// Acts as a toggle. If the sensitive-data configuration view is already showing, it is
        /// switched off and no dialog opens. Otherwise it builds a small modal dialog whose action
        /// buttons appear only for the matching user permissions. A user with none of those
        /// permissions sees only the close button.
        /// </summary>
        private void SensitivedataConfig_Clicked(XDctrButtonWT button)
        {
            // Hiding the view needs only the flag change and a refresh through
            // RaiseSensitiveDataConfig; nothing is saved on this path.
            if (_sensitiveDataIsVisible)
            {
                _sensitiveDataIsVisible = false;
                RaiseSensitiveDataConfig();
                return;
            }
            // The dialog is transient for this window and modal, so input to the customer form is
            // blocked while it is open. Without decoration there is no title bar, so the buttons
            // below are the only way to close it.
            var dlg = new Gtk.Window("")
            {
                TransientFor = this,
                TypeHint = Gdk.WindowTypeHint.Dialog,
                Decorated = false,
                Modal = true
            };
            dlg.WidthRequest = ViewUtils.scale(300);
            dlg.HeightRequest = ViewUtils.scaleHeight(250);
            dlg.WindowPosition = WindowPosition.CenterOnParent;
            var containerInner = new Fixed();
            // The background container and the VBox get the same scaled 300x250 size as the
            // dialog, so together they fill it.
            SkinUtilsUI.Background.SetFixedBackgroundColor(containerInner, ViewUtils.scale(300), ViewUtils.scaleHeight(250));
            var ebox = new VBox();
            ebox.SetSizeRequest(ViewUtils.scale(300), ViewUtils.scaleHeight(250));
            ebox.BorderWidth = 10;
            containerInner.Put(ebox, 0, 0);
            var hbox = new HBox();
            var btCancel = new XDctrButtonWT(ButtonType.Close);
            // Close only destroys the dialog and leaves every flag and the customer unchanged.
            btCancel.Clicked += a => dlg.Destroy();
            hbox.PackEnd(btCancel, false, false, 5);
            // The close row is packed at the end, so it stays at the bottom while the action
            // buttons added with PackStart stack from the top.
            ebox.PackEnd(hbox, false, false, 5);
            var btClearSensitiveData = new XDctrButtonWT(ButtonType.DataManagement);
            btClearSensitiveData.Image = ResourceManagerUtil.GetPixbuf("32x32.clear_sentitive_data.png");
            btClearSensitiveData.Text = Language.Translate(39920);
            btClearSensitiveData.WidthRequest = ViewUtils.scale(150);
            btClearSensitiveData.HeightRequest = ViewUtils.scaleHeight(45);
            btClearSensitiveData.Clicked += a =>
                                        {
                                            // With no customer loaded there is nothing to forget.
                                            // The return comes before Destroy, so the dialog stays
                                            // open.
                                            if (customer == null)
                                                return;
                                            var clear = false;
                                            // With the GDPR module licensed, the user must confirm
                                            // through GDPRForgetReasonUI, and the typed reason is
                                            // kept on the customer. Without the module, a plain
                                            // yes/no question is enough and no reason is recorded.
                                            if (SolroMex.IsModuleActive(LicenseModules.GDPR))
                                            {
                                                var newModalWindow = new GDPRForgetReasonUI(dlg);
                                                newModalWindow.Run();
                                                if (newModalWindow.Response == MessageDG.MessageResponse.Ok)
                                                {
                                                    clear = true;
                                                    customer.ForgetfulnessReason = newModalWindow.ReasonText;
                                                }
                                            }
                                            else if (MessageDG.ShowQuestionYesNo(dlg, Language.Translate(39917), Language.Translate(39921)) == MessageDG.MessageResponse.Yes)
                                                clear = true;
                                            // Clearing only changes the customer held in memory.
                                            // Setting _clearSentiveData makes the next
                                            // SaveCustomer delete contacts whose Name is
                                            // sensitive. It also loosens the mandatory address
                                            // rules in GetCustomerAdress for existing customers.
                                            if (clear)
                                            {
                                                SensitiveDataManager.ClearSensitiveDataToForget(customer);
                                                RaiseCustomerProperties();
                                                RefreshContactsDataGrid();
                                                _clearSentiveData = clear;
                                            }
                                            // The dialog closes whether or not the user confirmed.
                                            dlg.Destroy();
                                        };
            // Kept in a field, unlike the other buttons. The dialog only opens while
            // _sensitiveDataIsVisible is false, so this click in practice turns the configuration
            // view on.
            sensitiveDataButton = new XDctrButtonWT(ButtonType.DataManagement);
            sensitiveDataButton.WidthRequest = ViewUtils.scale(150);
            sensitiveDataButton.HeightRequest = ViewUtils.scaleHeight(45);
            sensitiveDataButton.Image = ResourceManagerUtil.GetPixbuf("32x32.protection-customer.png");
            sensitiveDataButton.Text = Language.Translate(39939);
            sensitiveDataButton.Clicked += a =>
                                        {
                                            // The dialog is destroyed before the view switches, so
                                            // the refresh runs on the main window alone.
                                            dlg.Destroy();
                                            if (_sensitiveDataIsVisible)
                                                _sensitiveDataIsVisible = false;
                                            else
                                                _sensitiveDataIsVisible = true;
                                            RaiseSensitiveDataConfig();
                                        };
            sensitiveDataViewButton = new XDctrButtonWT(ButtonType.DataManagement);
            sensitiveDataViewButton.WidthRequest = ViewUtils.scale(150);
            sensitiveDataViewButton.HeightRequest = ViewUtils.scaleHeight(45);
            sensitiveDataViewButton.Image = ResourceManagerUtil.GetPixbuf("32x32.protection-customer.png");
            sensitiveDataViewButton.Text = Language.Translate(43424);
            sensitiveDataViewButton.Clicked += a =>
            {
                // As with the forget button, nothing happens and the dialog stays open when no
                // customer is loaded.
                if (customer != null)
                {
                    dlg.Destroy();
                    var dataToShow = SensitiveDataManager.GetSensitiveDataToShow(customer);
                    // The data window is owned by this window rather than by the dialog, which has
                    // just been destroyed.
                    var dataUI = new GDPRShowDataUI(this, dataToShow);
                    dataUI.Run();
                }
            };
            // Buttons are packed in a fixed order: configure, view, forget. Each one checks its
            // own permission name.
            if (_currentUser.CheckActionPermission("SensitiveData_Config"))
            {
                ebox.PackStart(sensitiveDataButton, false, false, 5);
            }
            if (_currentUser.CheckActionPermission("SensitiveData_ShowData"))
            {
                ebox.PackStart(sensitiveDataViewButton, false, false, 5);
            }
            if (_currentUser.CheckActionPermission("SensitiveData_Forget"))
            {
                ebox.PackStart(btClearSensitiveData, false, false, 5);
            }
            dlg.Add(containerInner);
            // The method returns right after showing the dialog; everything after that is driven
            // by the button handlers.
            dlg.ShowAll();
        }
        /// <summary>
        /// Fills cmbTax with delivery tax items whose GroupId equals the configured
        /// DeliveryTaxesGroupId. If that id is 0 or negative, the filter matches nothing and only
        /// the first entry is listed. Row 0 is a translated entry and items follow as
        /// "KeyId-Description", which is the format GetCustomerConfig splits on '-' to read the id
        /// back.
        /// </summary>
        private void showTaxId()
        {
            int deliveryFamilyId = GlobalVars.GlobalXConfigBE.DeliveryTaxesGroupId;
            List<ItemBE> taxList = GlobalVars.GlobalListItemBE.Where(o => o.GroupId == deliveryFamilyId && deliveryFamilyId > 0).ToList();
            string[] lst;
            // Stays 0, the first row, unless a numeric KeyId equals the customer's
            // DeliveryTaxItemId.
            int activeIndex = 0;
            this.cmbTax.Clear();

            if (taxList != null)
            {
                // One extra slot is reserved at index 0, so array index i matches combo row i.
                lst = new string[taxList.Count + 1];
                lst[0] = Language.Translate(12333);
                int i = 1;
                foreach (var s in taxList)
                {
                    lst[i] = s.KeyId + "-" + s.Description;
                    int tmp;
                    // Items with a non-numeric KeyId are listed but can never be preselected.
                    if (int.TryParse(s.KeyId, out tmp))
                    {
                        // customer is dereferenced here, so it must be set whenever the list has
                        // items. For example, KeyIds "5" and "7" with DeliveryTaxItemId 7 give
                        // rows [first, "5-…", "7-…"] and activeIndex 2.
                        if (customer.DeliveryTaxItemId == tmp)
                            activeIndex = i;

                    }
                    i++;
                }
            }
            else
            {
                lst = new string[1];
                lst[0] = Language.Translate(12334);
            }
            // Clearing the combo's cell layout removes renderers packed by earlier calls, so
            // repeated calls do not stack a second text renderer.
            this.cmbTax.Clear();
            // A fresh single-string ListStore with a text renderer bound to column 0 lets the
            // AppendText rows display.
            cmbTax.Model = new Gtk.ListStore(typeof(String));
            var cellText = new Gtk.CellRendererText();
            this.cmbTax.PackStart(cellText, true);
            this.cmbTax.SetAttributes(cellText, "text", 0);

            for (int i = 0; i < lst.Length; i++)
            {
                string s = lst[i];
                this.cmbTax.AppendText(s);
            }
            this.cmbTax.Active = activeIndex;
        }

        /// <summary>
        /// Closing the window first notifies the terminals of a configuration change, then destroys
        /// the window.
        /// </summary>
        protected void onDeleteEvent(object o, DeleteEventArgs args)
        {
            TerminalProvider terminalProvider = new TerminalProvider();
            terminalProvider.NotifyTerminals_Configuration();
            this.Destroy();
        }

        /// <summary>
        /// Each key in _sensitiveEntityDataDictionary is written with the LevelStatus of its
        /// tuple's first item onto the Entity type's sensitivity settings. A single Save then
        /// persists them all at once.
        /// </summary>
        private void SaveSensitiveDataconfiguration()
        {
            SensitiveData sensitiveData = SensitiveDataManager.GetData(typeof(Entity));

            foreach (var a in _sensitiveEntityDataDictionary)
            {
                sensitiveData.SetSensitiveData(a.Key, a.Value.Item1.LevelStatus);
            }
            sensitiveData.Save();
        }      
        /// <summary>
        /// Runs in two modes. The region check comes first and applies to both. With the
        /// sensitive-data view visible, the button saves that configuration and returns to the
        /// normal view without touching the customer. Otherwise it runs GetCustomer,
        /// ValidateCustomer, MappingCustomer and SaveCustomer in that order. GetCustomer sets the
        /// customer field and isNew, and validation compares the form with stored values before
        /// mapping overwrites them.
        /// </summary>
        protected void OnBtSaveClicked(XDctrButtonWT sender)
        {
            DeliveryProvider deliveryProvider = new DeliveryProvider();
            DeliveryConfigBE deliveryConfig = deliveryProvider.DeliveryConfigSelect(1);

            int comboActive = cbComboRegion.Active;
            // Row 0 of the region combo counts as no region. When the delivery configuration
            // forces a region, saving is refused.
            if (deliveryConfig.ForceUseDeliveryRegion && comboActive == 0)
            {
                MessageDG.ShowExclamation(this, Language.Translate(63), Language.Translate(46593));
                return;
            }
            if (_sensitiveDataIsVisible)
            {
                SaveSensitiveDataconfiguration();
                _sensitiveDataIsVisible = false;
                RaiseSensitiveDataConfig();
                RaiseCustomerSensitiveData();
                return;
            }
            // Many rules, such as a missing name or a bad email, are raised as exceptions and end
            // up in the catch block. There they are logged and shown, and the form keeps its
            // contents for correction. A false return cancels quietly or after the helper's own
            // dialog.
            try
            {
                if (!GetCustomer(out bool isNew))
                    return;
                if (!ValidateCustomer(isNew))
                    return;
                MappingCustomer(isNew);
                if (!SaveCustomer(isNew))
                {
                    // On a failed save the form is not cleared, so the user can retry.
                    MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(2060));
                }
                else
                {
                    // After a successful save the form is reset for the next entry. The fields are
                    // cleared, the customer reference dropped, the number entry set to the next
                    // free id, the contacts grid refreshed, and the first tab selected.
                    CleanEntrys();
                    customer = null;
                    entryNumber.Text = GetNextFreeCustomerId();
                    RefreshContactsDataGrid();
                    if (notebook1.CurrentTab != 0)
                        notebook1.CurrentTab = 0;
                }
            }
            catch (Exception err)
            {
                Log.Write(err);
                MessageDG.ShowInfo(this, Constant.ApplicationName, err.Message);
            }
        }
        /// <summary>
        /// Resolves the customer from the number entry. If a non-blank prefix is configured and the
        /// entry does not already start with it (ignoring case), the prefix is added and the text
        /// uppercased. For example, prefix "c" and entry "12" become "C12", while "c12" is left as
        /// typed.
        /// </summary>
        private bool GetCustomer(out bool isNew)
        {
            isNew = false;
            if (IniFile.CustomersPrefix.Trim() != "" && !entryNumber.Text.Trim().ToUpper().StartsWith(IniFile.CustomersPrefix.Trim().ToUpper()))
                entryNumber.Text = IniFile.CustomersPrefix.Trim().ToUpper() + entryNumber.Text.Trim().ToUpper();
            // A key that already exists loads that customer, and isNew stays false.
            customer = _entityProvider.Get(entryNumber.Text);
            if (customer == null)
            {
                // For an unknown key a new Entity is created. ValidateDuplicateVat may then link
                // it to an existing record by copying Id and KeyId, so isNew is true only if Id is
                // still 0. A false return means the user cancelled.
                customer = new Entity();
                if (!ValidateDuplicateVat())
                    return false;
                isNew = customer.Id == 0;
            }
            return true;
        }
        /// <summary>
        /// Checks run in this order: VAT rules, then the card number for existing customers only,
        /// then the credit-limit form. A credit-limit failure shows its own message. Exceptions
        /// from the VAT check reach the catch in OnBtSaveClicked.
        /// </summary>
        private bool ValidateCustomer(bool isNew)
        {
            if (!ValidateCustomerVat(isNew))
                return false;
            if (!isNew)
            {
                if (!ValidateCustomerCard())
                    return false;
            }
            FunctionResponse res = ValidateCreditLimitOptionsForm();
            if (!res.Success)
            {
                res.ShowErrorMessage();
                return false;
            }
            return true;

        }
        /// <summary>
        /// Copies the form into customer in a fixed order, and any step may throw and leave the
        /// entity partly updated. GetCustomerData runs before GetCustomerAdress assigns Country.
        /// Its Brazil-only checks therefore see the country already on the entity, not the one
        /// selected in the combo.
        /// </summary>
        private void MappingCustomer(bool isNew)
        {
            GetCustomerData();
            GetCustomerAdress(isNew);
            GetCustomerExtraOptions();
            GetCustomerSocialMidia();
            GetCustomerConfig();
            GetCustomerConsumptionCard();
            GetCustomerCard();
            GetCustomerIssuanceOfDocuments();
            RaiseCreditLimitOptionsCustomerProperties();
        }
        /// <summary>
        /// For an existing customer with ChangeCustomerData off and documents recorded under the
        /// stored VAT, the VAT cannot change. For the listed client country codes, when the entered
        /// VAT is empty or equals the literal shown, name or address cannot change while both are
        /// stored. A new customer may need a VAT under the stated conditions. An invalid VAT needs
        /// the user's confirmation, and answering No cancels.
        /// </summary>
        private bool ValidateCustomerVat(bool isNew)
        {
            if (!isNew)
            {
                if (!_xconfig.ChangeCustomerData && HasDocumentsAssociatedVat(customer.Vat))
                {
                    if (entryNif.Text != customer.Vat)
                    {
                        throw new Exception(Language.Translate(2550));
                    }
                    if ((SolroMex.ClientCountryCode == 351 || SolroMex.ClientCountryCode == 244) && (entryNif.Text == "999999990" || string.IsNullOrEmpty(entryNif.Text)) && !string.IsNullOrEmpty(customer.Name) && !string.IsNullOrEmpty(customer.Address) && (entryName.Text != customer.Name || entryAddress.Text != customer.Address))
                    {
                        throw new Exception("Para poder alterar o Nome ou Morada do cliente deve introduzir o respectivo NIF");
                    }
                }
            }
            else
            {
                if (string.IsNullOrEmpty(entryNif.Text) && SolroMex.ClientCountryCode == 351 && _xconfig.CustomerFields)
                {
                    throw new Exception(Language.Translate(2551));
                }
                // The validation uses customer.Country as it is before GetCustomerAdress applies
                // the selected country.
                if (!FunctionValidation.ValidateVat(entryNif.Text, customer.Country))
                {
                    MessageDG.MessageResponse response = MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, Language.Translate(13566));
                    if (response == MessageDG.MessageResponse.No)
                        return false;
                }
            }
            return true;
        }
        /// <summary>
        /// A stored card number of 0 or -1 means no card, so no check runs. A text that does not
        /// parse leaves cardId at 0, so emptying the field on a customer who has a card counts as a
        /// change. A change must be confirmed, and an exception stops the save if
        /// VerifyAssociateCard reports the entered number.
        /// </summary>
        private bool ValidateCustomerCard()
        {
            int cardId = 0;
            int.TryParse(entryCustomerCardNumber.Text, out cardId);

            if (customer.CustomerCardNumber != 0 && customer.CustomerCardNumber != -1)
            {
                if (customer.CustomerCardNumber != cardId)
                {
                    MessageDG.MessageResponse response = MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, Language.Translate(14133));
                    if (response == MessageDG.MessageResponse.No)
                        return false;
                    var verifyCustomerCardNumber = RalnoRa.Business.CustomerBO.GetInstance().VerifyAssociateCard(customer, entryCustomerCardNumber.GetInteger());
                    if (verifyCustomerCardNumber)
                    {
                        throw new Exception(Language.Translate(14141));
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Matches entities in memory whose VAT equals the entered text exactly; an empty entry
        /// skips the search. With several matches, the user may pick one, and closing the picker
        /// without a choice cancels. Declining the first question falls through and creates a new
        /// customer. With one match, Yes links to it. No leads to a second question, where No
        /// cancels and Yes continues as a new customer.
        /// </summary>
        private bool ValidateDuplicateVat()
        {
            List<Entity> customersNif = new List<Entity>();
            if (entryNif.Text != "")
            {
                IEnumerable<Entity> query = GlobalVars.GlobalListEntity.Where(o => o.Vat == entryNif.Text);
                customersNif = query.ToList();
            }
            if (customersNif.Any())
            {
                if (customersNif.Count() > 1)
                {
                    if (MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, Language.Translate(14079)) == MessageDG.MessageResponse.Yes)
                    {
                        QuickListSearchUI<Entity> customers = new QuickListSearchUI<Entity>(this, customersNif, QuickSearchTypes.Customers);
                        Entity selectedCustomer = customers.GetSelectedItem();
                        if (selectedCustomer == null)
                            return false;
                        // Copying Id and KeyId turns the save into an update of the chosen record,
                        // because GetCustomer then computes isNew as false.
                        customer.Id = selectedCustomer.Id;
                        customer.KeyId = selectedCustomer.KeyId;
                        return true;
                    }
                }
                else
                {
                    if (MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, Language.Translate(13565)) == MessageDG.MessageResponse.Yes)
                    {
                        customer.Id = customersNif[0].Id;
                        customer.KeyId = customersNif[0].KeyId;
                        return true;
                    }
                    if (MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, Language.Translate(14251)) == MessageDG.MessageResponse.No)
                        return false;
                }
            }
            return true;
        }
        /// <summary>
        /// The photo is saved before the entity. A successful save is mirrored into the in-memory
        /// list that ValidateDuplicateVat searches. For existing customers, contact cleanup runs
        /// even when the save returned false.
        /// </summary>
        private bool SaveCustomer(bool isNew)
        {
            SavePhoto();
            bool ret = DataOperationsManager.Save(_entityProvider, customer, isNew);
            if (ret)
                GlobalVars.AddEntityToMemory(customer);
            if (!isNew)
            {
                // Runs only when sensitive data was cleared in this session. Each contact whose
                // Name is flagged sensitive is deleted on its own.
                if (_clearSentiveData && listOfCustomersContacts != null && listOfCustomersContacts.Count > 0)
                {
                    for (int i = 0; i < listOfCustomersContacts.Count; i++)
                    {
                        if (SensitiveDataManager.IsPropertySensitiveData(typeof(EntityContactsBE), "Name", listOfCustomersContacts[i]))
                        {
                            new EntityContactsProvider().Delete(listOfCustomersContacts[i]);
                        }
                    }
                }
                CleanContactEntrys();
            }
            return ret;
        }
        #region get Customer Methods
        /// <summary>
        /// KeyId is overwritten only when the entry has text. Types come from the user's selection
        /// when there is one. Otherwise the existing types are kept, and if there are none a single
        /// default type with id 0 is added, so the entity always has at least one type.
        /// </summary>
        private void GetCustomerData()
        {
            if (!string.IsNullOrEmpty(entryNumber.Text))
            {
                customer.KeyId = entryNumber.Text;
            }
            if (_selectedEntityTypes != null && _selectedEntityTypes.Count > 0)
            {
                customer.Types = _selectedEntityTypes;
            }
            else
            {
                if (customer.Types == null || customer.Types.Count == 0)
                {
                    customer.Types = new Dictionary<int, EntityTypes>();
                    customer.Types.Add(0, new EntityTypes() { Id = 0, Description = Language.Translate(4235) });
                }
            }
            // The name is required. It is checked after KeyId and Types were already assigned, so
            // those remain set on the entity when this throws.
            if (string.IsNullOrEmpty(entryName.Text))
            {
                throw new Exception(Language.Translate(2052));
            }
            customer.Name = entryName.Text;
            customer.DateOfBirth = comboBirthDate.CurrentDate;
            customer.Vat = entryNif.Text.Trim();
            customer.IdentificationNumber = entryIdentificationNumber.Text.Trim();
            // Gender is false for combo row 0 and true for any other row, including -1.
            customer.Gender = cmbGender.Active == 0 ? false : true;
            if (customer.Country == "BR" && cbIdentificationNumberInd.Active != -1)
            {
                customer.IdentificationNumberInd = RalnoRa.Entities.Brazil.BrazilFiscalConfigBE.IdentificationNumberInd.ElementAtOrDefault(cbIdentificationNumberInd.Active).Item1;
            }
            customer.MobilePhone1 = entryMobilePhone1.Text;
            customer.MobilePhone2 = entryMobilePhone2.Text;
            // For BR, a non-empty mobile number shorter than 8 characters is rejected. For
            // example, "1234567" throws, while an empty field is allowed.
            if (customer.Country == "BR" && !string.IsNullOrEmpty(customer.MobilePhone1) && customer.MobilePhone1.Length < 8)
            {
                throw new Exception("O número de celular que inseriu é inválido");
            }
            // Emails are optional. A non-empty value must pass emailRegex or the save stops, and
            // an empty value is stored as empty.
            if (!string.IsNullOrEmpty(entryEmail1.Text))
            {
                if (FormatedEntryWT.emailRegex(entryEmail1.Text))
                {
                    customer.Email1 = entryEmail1.Text;
                }
                else
                {
                    throw new Exception(Language.Translate(112));
                }
            }
            else
            {
                customer.Email1 = entryEmail1.Text;
            }
            if (!string.IsNullOrEmpty(entryEmail2.Text))
            {
                if (FormatedEntryWT.emailRegex(entryEmail2.Text))
                {
                    customer.Email2 = entryEmail2.Text;
                }
                else
                {
                    throw new Exception(Language.Translate(112));
                }
            }
            else
            {
                customer.Email2 = entryEmail2.Text;
            }
            customer.Phone1 = entryPhone1.Text;
            customer.Phone2 = entryPhone2.Text;
            if (customer.Country == "BR" && !string.IsNullOrEmpty(customer.Phone1) && customer.Phone1.Length < 8)
            {
                throw new Exception("O número de telefone que inseriu é inválido");
            }
            customer.Fax1 = entryFax1.Text;
            customer.Fax2 = entryFax2.Text;
            customer.CreationDate = comboCreationDate.Value;
        }
        private void GetCustomerAdress(bool isNew)
        {
            // The country comes from cbCountry's index into the key order of the ISO table, so the
            // combo rows must follow that order.
            string activeLanguage = Localization.GetISO31661Alpha2().Keys.ElementAtOrDefault(cbCountry.Active);
            // Strict rules apply when CustomerFields is on and the selected country is "PT" or
            // "AO". For an existing customer, sensitive data must also not have been cleared this
            // session. In that case address and postal code are required, plus either a state
            // selection or a city. Otherwise the fields are copied with no requirement.
            if ((isNew ? _xconfig.CustomerFields : _xconfig.CustomerFields && !_clearSentiveData) && (activeLanguage == "PT" || activeLanguage == "AO"))
            {
                if (!string.IsNullOrEmpty(entryAddress.Text))
                {
                    customer.Address = entryAddress.Text;
                }
                else
                {
                    throw new Exception(Language.Translate(10494));
                }

                customer.AddressLine2 = entryAddress2.Text;
                if (!string.IsNullOrEmpty(entryPostalCode.Text))
                {
                    customer.PostalCode = entryPostalCode.Text;
                }
                else
                {
                    throw new Exception(Language.Translate(10495));
                }
                if (cbState.Active != -1)
                {
                    // ElementAtOrDefault returns a default pair with a null Key when the index is
                    // past the end, which is why Key is tested.
                    KeyValuePair<Tuple<int, string>, List<Tuple<int, string>>> activeState = RalnoRa.Entities.Brazil.BrazilFiscalConfigBE.UFCodes.ElementAtOrDefault(cbState.Active);
                    if (activeState.Key != null)
                    {
                        customer.State = activeState.Key.Item2;
                    }
                }
                else if (!string.IsNullOrEmpty(entryCity.Text))
                {
                    customer.City = entryCity.Text;
                }
                else
                {
                    throw new Exception(Language.Translate(33323));
                }

                // The municipal list is only used when both combos have a selection. Otherwise
                // City comes from the entry and MunicipalCode is reset to 0.
                if (cbMunicipalCode.Active != -1 && cbState.Active != -1)
                {
                    var cityInfo = RalnoRa.Entities.Brazil.BrazilFiscalConfigBE.UFCodes.ElementAtOrDefault(cbState.Active).Value?.ElementAtOrDefault(cbMunicipalCode.Active);
                    if (cityInfo != null)
                    {
                        customer.MunicipalCode = cityInfo.Item1;
                        customer.City = cityInfo.Item2;
                    }
                }
                else
                {
                    customer.City = entryCity.Text;
                    customer.MunicipalCode = 0;
                }
            }
            else
            {
                customer.Address = entryAddress.Text;
                customer.AddressLine2 = entryAddress2.Text;
                customer.PostalCode = entryPostalCode.Text;
                if (cbState.Active != -1)
                {
                    KeyValuePair<Tuple<int, string>, List<Tuple<int, string>>> activeState = RalnoRa.Entities.Brazil.BrazilFiscalConfigBE.UFCodes.ElementAtOrDefault(cbState.Active);
                    if (activeState.Key != null)
                    {
                        customer.State = activeState.Key.Item2;
                    }
                }
                else
                {
                    customer.State = entryState.Text;
                }

                if (cbMunicipalCode.Active != -1 && cbState.Active != -1)
                {
                    var cityInfo = RalnoRa.Entities.Brazil.BrazilFiscalConfigBE.UFCodes.ElementAtOrDefault(cbState.Active).Value?.ElementAtOrDefault(cbMunicipalCode.Active);
                    if (cityInfo != null)
                    {
                        customer.MunicipalCode = cityInfo.Item1;
                        customer.City = cityInfo.Item2;
                    }
                }
                else
                {
                    customer.City = entryCity.Text;
                    customer.MunicipalCode = 0;
                }
            }
            customer.Country = Localization.GetISO31661Alpha2().Keys.ElementAtOrDefault(cbCountry.Active);
            // The chosen country must be a key of the same ISO table, or the translated error is
            // raised.
            if (!Localization.GetISO31661Alpha2().ContainsKey(customer.Country))
            {
                throw new Exception(Language.Translate(10497));
            }
            else if (customer.Country == "BR" && cbMunicipalCode.Active != -1 && cbState.Active != -1)
            {
                // For BR, the municipal code is read again from the UF table using the same two
                // combo indexes.
                customer.MunicipalCode = RalnoRa.Entities.Brazil.BrazilFiscalConfigBE.UFCodes.ElementAt(cbState.Active).Value.ElementAtOrDefault(cbMunicipalCode.Active).Item1;
            }
            customer.PortNumber = entryPortNumber.Text;
            // The region row index maps straight into _comboRegions, so the rows and the list must
            // stay aligned. A value of -1 keeps the previous DeliveryRegionId.
            if (cbComboRegion.Active > -1)
            {
                customer.DeliveryRegionId = _comboRegions[cbComboRegion.Active].Id;
            }
            // With no state selected, State falls back to the entry text in both branches above.
            if (cbState.Active == -1)
            {
                customer.State = entryState.Text;
            }
            customer.Reference = entryReference.Text;
            customer.Complement = entryComplement.Text;
            customer.Neighborhood = entryNeighborhood.Text;
            customer.Latitude = entryLatitude.Text;
            customer.Longitude = entryLongitude.Text;
        }
        private void GetCustomerExtraOptions()
        {
            customer.BankIdentifierCode = entryNib.Text;
            decimal discount = 0m;
            StringUtils.TryGetDecimal(entryDiscount.Text, out discount);
            // A discount is accepted only between 0 and 100 inclusive; otherwise the previous
            // value is kept with no message. For example, "150" leaves Discount unchanged.
            if (discount >= 0 && discount <= 100)
            {
                customer.Discount = discount;
            }
            customer.Password = entryPassword.Text;
            customer.Obs = textViewObservations.Buffer.Text;
            customer.ContactName = entryContactName.Text;
            customer.ContactPhone = entryContactPhone.Text;
            customer.ContactEmail = entryContactEmail.Text;
            customer.IsSchedulerResource = chkIsResource.Active;
            // A scheduler GUID is created once, when the flag is on and none exists. Unticking the
            // flag later does not clear it.
            if (customer.IsSchedulerResource && customer.SchedulerResource == Guid.Empty)
            {
                customer.SchedulerResource = Guid.NewGuid();
            }
            customer.Inactive = chkInactive.Active;
        }
        private void GetCustomerSocialMidia()
        {
            customer.WebSite = entryWebSite.Text;
            customer.FaceBook = entryFaceBook.Text;
            customer.LinkedIn = entryLinkedIn.Text;
            customer.Skype = entrySkype.Text;
        }
        private void GetCustomerConfig()
        {
            // Holding tax and cash regime both require holding tax type row 2. These checks come
            // before any field in this method is assigned.
            if (cbHoldingTax.Active && cbxHoldingTaxType.Active != 2)
            {
                throw new Exception(Language.Translate(14225));
            }
            if (cbxCashRegime.Active == 1 && cbxHoldingTaxType.Active != 2)
                throw new Exception("O Regime de Iva de Caixa apenas e possível para sujeitos passivos de IVA");

            // RegionId is reset first, so row 0 or a missing region leaves 0. Row n maps to
            // GlobalListRegions[n-1]; for example, row 3 reads index 2.
            customer.RegionId = 0;
            if (cbxRegionId.Active > 0)
            {
                var region = GlobalVars.GlobalListRegions.SingleOrDefault(o => o.Id == GlobalVars.GlobalListRegions[cbxRegionId.Active - 1].Id);
                if (region != null)
                {
                    customer.RegionId = region.Id;
                }
            }
            customer.PriceLine = GetPriceTableIdFromComboBox(cbxPriceLine);
            // The payment mode is matched by its description text, and the first match wins. With
            // no match the previous DefaultPaymentMode stays.
            foreach (var pm in paymentModeList)
            {
                if (cbxPaymentType.ActiveText == pm.Description)
                {
                    customer.DefaultPaymentMode = pm.Id;
                    break;
                }
            }
            int saleman;
            // SalesMan changes only when the text parses as an integer.
            if (int.TryParse(txSalesMan.Text, out saleman))
            {
                customer.SalesMan = saleman;
            }

            string[] splistax;
            splistax = new string[0];
            // This reads back the "KeyId-Description" rows built by showTaxId. For example,
            // "5-Delivery" splits to ["5","Delivery"], giving 5. Text with fewer than two parts
            // gives -1, and a first part that is not an integer makes TryParse store 0.
            if (!string.IsNullOrEmpty(cmbTax.ActiveText))
            {
                splistax = cmbTax.ActiveText.Split('-');
            }

            if (splistax.Length >= 2)
            {
                int DeliveryTaxItemId = -1;
                int.TryParse(splistax[0], out DeliveryTaxItemId);
                customer.DeliveryTaxItemId = DeliveryTaxItemId;
            }
            else
            {
                customer.DeliveryTaxItemId = -1;
            }
            customer.HoldingTax = cbHoldingTax.Active;
            decimal holdingAmountParse;
            StringUtils.TryGetDecimal(entryHoldingTaxAmount.Text, out holdingAmountParse);
            customer.HoldingTaxAmount = holdingAmountParse;
            customer.HoldingTaxType = cbxHoldingTaxType.Active;
            customer.CashRegime = cbxCashRegime.Active;
            // FEAPBroker is only read when that combo exists.
            if (cbFeapBroker != null)
                customer.FEAPBroker = cbFeapBroker.ActiveNode.Id;
            customer.CarrierDescription = entryCarrierDescription.Text;
            // DefaultPaymentType is set to 1 whatever the form shows.
            customer.DefaultPaymentType = 1;

        }
        #endregion
    }
}
