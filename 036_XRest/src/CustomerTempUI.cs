/*
 * Shows a modal-style customer form that can be pre-filled from an existing entity, a VAT web
 * lookup, a postal code lookup or a citizen card read, and that can switch to a customer already
 * in memory with the same VAT. On OK the form is validated and then either hands over an unsaved
 * temporary customer with KeyId "0", or creates or updates a persisted customer, refreshes the
 * in-memory list and notifies other terminals. In both cases it raises editionDoneEvent and sets
 * the customer on MainWindow. All handlers share _currentCustomer, which can be replaced or nulled
 * while the form is open. The contacts and observations sub-dialogs buffer their results in
 * _currentCustomerContacts and _entityObs until OK. The constructor must run Initialize, then
 * Build, then RaiseProperties, because the entries only exist after Build.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using RalnoRa.Business.AddressSearch;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.License;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    /// <summary>
    /// Form that edits one customer's identity, address, country and, in the store programs,
    /// delivery tax item, on top of the OK/Cancel layout provided by CommonFormUI.
    /// </summary>
    public class CustomerTempUI : CommonFormUI
    {
        public delegate void FinishEventHandler(Entity customer);
        /// <summary>
        /// Raised from FormButtonOK_Clicked with the final customer on both the temporary and the
        /// persisted path; exceptions thrown by subscribers are swallowed there. Having no
        /// subscriber also keeps the existing-customer button hidden.
        /// </summary>
        public event FinishEventHandler editionDoneEvent;

        Label labelVat;
        Entry entryName;
        Entry entryVat;
        Entry entryAddress;
        Entry entryPostalCode;
        Entry entryCity;
        Entry entryNeighborhood;
        Entry txtPhone;
       
        ComboBox entryComboCountry;
        ComboBox entryTaxItems;
        /// <summary>
        /// Working copy of the customer: a clone at construction or selection, a fresh Entity on
        /// create, and null once the typed VAT no longer matches a loaded customer, which makes OK
        /// create a new record.
        /// </summary>
        private Entity _currentCustomer;
       
        private EntityProvider _entityProvider;
        private XDctrButtonWT buttonWeb;
        private Window parentWindow;
        private XConfigBE _xconfig;
        /// <summary>
        /// Buffer for the contacts sub-dialog; created on first use, copied into the customer on OK
        /// and reset to null afterwards, or restored if the save fails.
        /// </summary>
        private Entity _currentCustomerContacts;

        /// <summary>
        /// _existingCustomer is true when the VAT typed so far matches an in-memory entity whose
        /// KeyId is not "0"; it drives the visibility and action of the existing-customer button.
        /// </summary>
        bool _isCustomerTemp, _existingCustomer;
        /// <summary>
        /// When set, OK requires name, address, postal code, city and country whatever the
        /// configuration says.
        /// </summary>
        private bool _forceCustomerDataValidation;

        public CustomerTempUI(Window parent, bool isCustomerTemp) : this(parent, isCustomerTemp, new Entity(), "", false) { }
        /// <summary>
        /// Runs the full constructor first, so txtPhone already exists when it receives the phone
        /// number.
        /// </summary>
        public CustomerTempUI(Window parent, bool isCustomerTemp, string mobilePhone) : this(parent, isCustomerTemp, new Entity(), "", false)
        {
            this.txtPhone.Text = mobilePhone;
        }

        /// <summary>
        /// Observations captured when the observations dialog closes, applied to the customer on OK
        /// and then cleared.
        /// </summary>
        string _entityObs = string.Empty;
        public CustomerTempUI(Window parent, bool isCustomerTemp, Entity currentCustomer, string vatSugestion = "", bool forceCustomerDataValidation = false) : base(parent, 700, 600, "XRest.CustomerTempUI", string.Empty)
        {
            parentWindow = parent;
            _isCustomerTemp = isCustomerTemp;
            // The form edits a clone, so the entity that was passed in is not changed while the
            // user edits; the in-memory list only changes through AddEntityToMemory after a save.
            _currentCustomer = currentCustomer.Clone();
            _entityProvider = new EntityProvider();
            _forceCustomerDataValidation = forceCustomerDataValidation;            
            // Initialize must come before Build because Build packs widgets into Content and
            // ContentButtons, and Build must come before RaiseProperties, which writes into the
            // entries.
            Initialize(CommonFormUI.FormType.OkCancelForm, true);
            Build();
            RaiseProperties(_currentCustomer);
        }

        

        #region FUNCTIONS

        /// <summary>
        /// Builds every row of the form top to bottom, wires all button and entry handlers, loads
        /// _xconfig, and shows the window.
        /// </summary>
        void Build()
        {
            this.DeleteEvent += OnDeleteEvent;
            Label labelTitle;
            labelTitle = GetNewLabel(RalnoRa.Utils.Localization.Language.Translate(103), -1, 0, true, SkinUtilsUI.Font.FontSize.H2);
            Content.PackStart(labelTitle, false, false, 6);

            entryName = GetDefaultEntry(30, 400);
            HBox hBoxName = new HBox();
            hBoxName.PackStart(entryName, false, false, 0);
            hBoxName.PackStart(new Fixed(), true, true, 0);
            Content.PackStart(hBoxName, false, false, 5);

            labelVat = GetNewLabel(RalnoRa.Utils.Localization.Language.Translate(2513), -1, 0, true, SkinUtilsUI.Font.FontSize.H2);
            Content.PackStart(labelVat, false, false, 5);

            entryVat = GetDefaultEntry(30, 200);
            HBox hBoxVat = new HBox();
            hBoxVat.PackStart(entryVat, false, false, 0);
            XDctrButtonWT buttonExistingCustomer = GetNewButton(RalnoRa.Utils.Localization.Language.Translate(39957), -1, ButtonType.AddCustomer);
            buttonExistingCustomer.Visible = false;

            // The button and the VAT entry share one scaled height so the row lines up.
            buttonExistingCustomer.HeightRequest = entryVat.HeightRequest = ViewUtils.scaleHeight(30);

            // ShowAll would otherwise reveal the button; this hides it again unless someone
            // listens to editionDoneEvent and the typed VAT matches an existing customer.
            buttonExistingCustomer.Shown += (a, b) =>
            {
                if (editionDoneEvent == null || (buttonExistingCustomer.Visible && !_existingCustomer))
                {
                    buttonExistingCustomer.Visible = false;
                }
                
            };
            hBoxVat.PackStart(buttonExistingCustomer, false, false, 5);

            // The web lookup button is only created and packed when the terminal configuration
            // enables online VAT.
            if (IniFile.TerminalConfiguration.OnlineVat)
            {
                buttonWeb = new XDctrButtonWT(new Gdk.Pixbuf(Constant.PathImageControls + "world.png", ViewUtils.scale(35), ViewUtils.scaleHeight(35)));
                buttonWeb.Clicked += delegate (XDctrButtonWT a)
                {
                    // The lookup only runs while the name entry is empty, so data the user already
                    // typed is not overwritten; otherwise an information message is shown.
                    if (entryName.Text.Trim() == "")
                    {
                        try
                        {

                            // The lookup always uses country code "PT" whatever the country combo
                            // shows. On success it fills name, neighborhood, address, postal code
                            // and city; any exception is only logged.
                            FunctionResponse<Entity> response = VatCheckExtension.GetEntityByVat(new VATCheck("PT", entryVat.Text));
                            if (response != null && !response.Success)
                            {
                                response.ShowErrorMessage(true, false);
                                return;
                            }

                            entryName.Text = response.ResponseData.Name;
                            entryNeighborhood.Text = response.ResponseData.Neighborhood;
                            entryAddress.Text = response.ResponseData.Address;
                            entryPostalCode.Text = response.ResponseData.PostalCode;
                            entryCity.Text = response.ResponseData.City;
                        }
                        catch (Exception ex)
                        {
                            Log.Write(ex);
                        }
                    }
                    else
                    {
                        MessageDG.ShowInfo(this, Constant.ApplicationName, "Não foi possivel obter dados sobre este NIF");
                    }

                };
                hBoxVat.PackStart(buttonWeb, false, false, 5);
            }

            hBoxVat.PackStart(new Fixed(), true, true, 0);

            // Recomputes on every keystroke. An empty field skips the lookup, so _existingCustomer
            // keeps its previous value while the button visibility is still set from it.
            entryVat.Changed += (a, b) =>
                {
                    if (!string.IsNullOrEmpty(entryVat.Text))
                    {
                        _existingCustomer = GlobalVars.GlobalListEntity.Exists(o => String.Equals(o.Vat, entryVat.Text, StringComparison.InvariantCultureIgnoreCase) && o.KeyId != "0");
                    }

                    buttonExistingCustomer.Visible = _existingCustomer;

                    //Not using an existing custumer in customer search. Meaning it shoud clear customer
                    if (!_existingCustomer && _currentCustomer != null && !string.IsNullOrEmpty(_currentCustomer.Vat) && _currentCustomer.Vat != entryVat.Text.Trim())
                    {
                        _currentCustomer = null;
                    }
                };

            // One matching customer is loaded directly, several open a picker list, and none
            // changes nothing. The match here requires the trimmed VAT to be exactly equal and
            // skips KeyId "0" entries.
            buttonExistingCustomer.Clicked += delegate (XDctrButtonWT a)
                {
                    if (_existingCustomer)
                    {
                        List<Entity> customers = GlobalVars.GlobalListEntity.Where(c =>
                        {
                            return c.Vat == entryVat.Text.Trim() && c.KeyId != "0";
                        }).ToList();

                        if (customers != null && customers.Count == 1)
                        {
                            // Cloning keeps edits on the form away from the entity held in
                            // GlobalListEntity until it is saved.
                            _currentCustomer = customers.FirstOrDefault().Clone();
                            this.RaiseProperties(_currentCustomer);
                        }
                        else if (customers != null && customers.Count > 1)
                        {
                            QuickListSearchUI<Entity> quickListSearchUI = new QuickListSearchUI<Entity>(this, customers, QuickSearchTypes.Customers, 800, 600);
                            Entity getSelectedCustomer = quickListSearchUI.GetSelectedItem();
                            if (getSelectedCustomer != null)
                            {
                                _currentCustomer = getSelectedCustomer.Clone();
                                RaiseProperties(_currentCustomer);
                            }
                        }
                    }
                };
            

            Content.PackStart(hBoxVat, false, false, 5);

            Label labelAddress = GetNewLabel(RalnoRa.Utils.Localization.Language.Translate(4302), -1, 0, true, SkinUtilsUI.Font.FontSize.H2);
            Content.PackStart(labelAddress, false, false, 5);

            entryAddress = GetDefaultEntry(30, 500);
            HBox hBoxA = new HBox();
            hBoxA.PackStart(entryAddress, false, false, 0);
            hBoxA.PackStart(new Fixed(), true, true, 0);
            Content.PackStart(hBoxA, false, false, 5);

            HBox hboxNeigBox = new HBox();
            Label labelPostalCode = GetNewLabel(RalnoRa.Utils.Localization.Language.Translate(104), -1, 0, true, SkinUtilsUI.Font.FontSize.H2);
            labelPostalCode.WidthRequest = ViewUtils.scale(290);
            hboxNeigBox.PackStart(labelPostalCode, false, false, 0);
            Fixed fixedNeigBox = new Fixed();
            fixedNeigBox.WidthRequest = ViewUtils.scale(20);
            hboxNeigBox.PackStart(fixedNeigBox, false, false, 0);
            Label labelNeighborhood = GetNewLabel(RalnoRa.Utils.Localization.Language.Translate(4259), -1, 0, true, SkinUtilsUI.Font.FontSize.H2);
            labelNeighborhood.WidthRequest = ViewUtils.scale(300);
            hboxNeigBox.PackStart(labelNeighborhood, false, false, 0);
            Content.PackStart(hboxNeigBox, false, false, 5);

            HBox hBoxB = new HBox();
            entryPostalCode = GetDefaultEntry(30, 160);

            hBoxB.PackStart(entryPostalCode, false, false, 0);

            var buttonFillAddressByPostalcode = new XDctrButtonWT(ButtonType.Search);
            buttonFillAddressByPostalcode.HeightRequest = ViewUtils.scaleHeight(35);
            buttonFillAddressByPostalcode.Text = Language.Translate(33547);//Obter por código postal
            buttonFillAddressByPostalcode.Sensitive = true;
            // Resolves the country ISO code from the combo's visible text, asks the localization
            // layer for an address (a street chooser is passed in for its use), and copies the
            // result into the entries.
            buttonFillAddressByPostalcode.Clicked += delegate (XDctrButtonWT _)
             {
                 IStreetChooser streetChooser = new StreetChooser();
                 string selectedCountry = Localization.GetCountryISOAcronymFromInternationalCountryName(entryComboCountry.ActiveText);
                 FunctionResponse<EntityAddress> response = Localization.GetAddressFromPostalCode(entryPostalCode.Text, streetChooser, selectedCountry);                 
                 // A null response ends the handler silently; a failed one shows its own error
                 // message.
                 if (response == null)
                 {
                     return;
                 }

                 if(!response.Success)
                 {
                     response.ShowErrorMessage(false, false);
                     return;
                 }

                 EntityAddress entityAddress = response.ResponseData;
                 
                GetEntryValues(entityAddress);
             };
            
            hBoxB.PackStart(buttonFillAddressByPostalcode, false, false, 5);
            Fixed fixedB = new Fixed();
            fixedB.WidthRequest = ViewUtils.scale(27);
            hBoxB.PackStart(fixedB, false, false, 0);
            entryNeighborhood = GetDefaultEntry(30, 300);

            hBoxB.PackStart(entryNeighborhood, false, false, 0);

            Content.PackStart(hBoxB, false, false, 5);

            HBox hBoxLocality = new HBox();
            Label labelLocality = GetNewLabel(RalnoRa.Utils.Localization.Language.Translate(4260), -1, 0, true, SkinUtilsUI.Font.FontSize.H2);
            labelLocality.WidthRequest = ViewUtils.scale(290);
            hBoxLocality.PackStart(labelLocality, false, false, 0);
            Fixed fixedLocality = new Fixed();
            fixedLocality.WidthRequest = ViewUtils.scale(20);
            hBoxLocality.PackStart(fixedLocality, false, false, 0);
            Label labelPhone = GetNewLabel(RalnoRa.Utils.Localization.Language.Translate(4310), -1, 0, true, SkinUtilsUI.Font.FontSize.H2);
            labelPhone.WidthRequest = ViewUtils.scale(250);
            hBoxLocality.PackStart(labelPhone, false, false, 0);
            Content.PackStart(hBoxLocality, false, false, 6);

            HBox hBoxC = new HBox();
            entryCity = GetDefaultEntry(30, 290);
            hBoxC.PackStart(entryCity, false, false, 0);
            Fixed fixedC = new Fixed();
            fixedC.WidthRequest = ViewUtils.scale(20);
            hBoxC.PackStart(fixedC, false, false, 0);
            txtPhone = GetDefaultEntry(30, 250);
            hBoxC.PackStart(txtPhone, false, false, 0);
            Content.PackStart(hBoxC, false, false, 6);

            HBox hBoxCountry = new HBox();
            Label labelCountry = GetNewLabel(RalnoRa.Utils.Localization.Language.Translate(4261), -1, 0, true, SkinUtilsUI.Font.FontSize.H2);
            labelCountry.WidthRequest = ViewUtils.scale(300);
            hBoxCountry.PackStart(labelCountry, false, false, 0);
            Fixed fixedD = new Fixed();
            fixedD.WidthRequest = ViewUtils.scale(20);
            hBoxCountry.PackStart(fixedD, false, false, 0);

            // The delivery tax label, like the tax combo below, is only added for the XDStore and
            // XDStoreLight programs.
            if (SolroMex.XDProgram == XDProg.XDStore || SolroMex.XDProgram == XDProg.XDStoreLight)
            {
                Label labelTaxItems = GetNewLabel(RalnoRa.Utils.Localization.Language.Translate(12332), -1, 0, true, SkinUtilsUI.Font.FontSize.H2);
                labelTaxItems.WidthRequest = ViewUtils.scale(300);
                hBoxCountry.PackStart(labelTaxItems, false, false, 0);                
            }

            Content.PackStart(hBoxCountry, false, false, 5);

            int i = 0;
            // The combo rows are built from the dictionary values in enumeration order, so a combo
            // index maps back to the ISO key through Keys.ElementAtOrDefault(index) on OK and in
            // Validate; both rely on that order staying the same.
            string[] countryTableDescriptionTranslated = new string[Localization.GetISO31661Alpha2().Count];
            foreach (KeyValuePair<string, string> countryIso in RalnoRa.Utils.Localization.GetISO31661Alpha2())
            {
                countryTableDescriptionTranslated[i] = countryIso.Value;
                i++;
            }

            HBox hBoxCountryCombo = new HBox();
            entryComboCountry = GetNewCombo(-1);
            entryComboCountry.WidthRequest = ViewUtils.scale(300);
            entryComboCountry.HeightRequest = ViewUtils.scaleHeight(30);
            entryComboCountry.Sensitive = true;
            entryComboCountry.ModifyFg(StateType.Normal, new Gdk.Color(0x00, 0x00, 0x00));//Black
            entryComboCountry.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scale(14)));
            entryComboCountry.Active = Localization.GetCountryPosition();
            foreach (string s in countryTableDescriptionTranslated)
            {
                entryComboCountry.AppendText(s);
            }

            // Set again after the rows are appended, since the combo only has rows to select from
            // at this point.
            entryComboCountry.Active = Localization.GetCountryPosition();
            hBoxCountryCombo.PackStart(entryComboCountry, false, false, 0);
            Fixed fixedCountryCombo = new Fixed();
            fixedCountryCombo.WidthRequest = ViewUtils.scale(20);
            hBoxCountryCombo.PackStart(fixedCountryCombo, false, false, 0);

            // Index to preselect in the tax combo; it stays 0 (the first row) when the customer
            // has no matching tax item.
            int firstPosition = 0;
            ListStore storeTaxItems = new ListStore(typeof(string));

            if (SolroMex.XDProgram == XDProg.XDStore || SolroMex.XDProgram == XDProg.XDStoreLight)
            {
                //Tax Items

                int deliveryFamilyId = GlobalVars.GlobalXConfigBE.DeliveryTaxesGroupId;
                List<ItemBE> deliveryTaxItems = null;
                // Tax items are only listed when a delivery tax group id greater than zero is
                // configured; otherwise the combo shows a single message row.
                if (deliveryFamilyId > 0)
                {
                    deliveryTaxItems = GlobalVars.GlobalListItemBE.Where(o => o.GroupId == deliveryFamilyId).ToList();
                }

                string[] taxItems;
                if (deliveryTaxItems != null)
                {
                    // Row 0 is the 'none' entry and each item row is "KeyId-Description". For
                    // example, items with keys 5 and 8 give rows none, "5-…", "8-…"; a customer
                    // whose DeliveryTaxItemId is 8 gets firstPosition 2.
                    taxItems = new string[deliveryTaxItems.Count + 1];
                    taxItems[0] = Language.Translate(12333);//Nenhum
                    i = 1;
                    foreach (var item in deliveryTaxItems)
                    {
                        taxItems[i] = item.KeyId + "-" + item.Description;
                        if (int.TryParse(item.KeyId, out int taxItemKeyId) && _currentCustomer != null && _currentCustomer.DeliveryTaxItemId == taxItemKeyId)
                        {
                            firstPosition = i;
                        }
                        i++;
                    }
                }
                else
                {
                    taxItems = new string[1];
                    taxItems[0] = Language.Translate(12334);//Aguardando criação do grupo de taxas de entrega
                }


                foreach (string s in taxItems)
                {
                    storeTaxItems.AppendValues(s);
                }
            }

            // The combo is always created, even when it is not packed, so OK can read it; in other
            // programs its store is empty, ActiveText is null and the customer gets
            // DeliveryTaxItemId -1.
            entryTaxItems = GetNewCombo(-1);
            entryTaxItems.Model = storeTaxItems;
            entryTaxItems.WidthRequest = ViewUtils.scale(300);
            entryTaxItems.HeightRequest = ViewUtils.scaleHeight(30);
            entryTaxItems.Sensitive = true;
            entryTaxItems.ModifyFg(StateType.Normal, new Gdk.Color(0x00, 0x00, 0x00));//Black
            entryTaxItems.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scale(14)));
            entryTaxItems.Active = firstPosition;

            if (SolroMex.XDProgram == XDProg.XDStore || SolroMex.XDProgram == XDProg.XDStoreLight)
            {
                hBoxCountryCombo.PackStart(entryTaxItems, false, false, 0);
            }

            Content.PackStart(hBoxCountryCombo, false, false, 5);

            XDctrButtonWT buttonIdCard = GetNewButton("Ler Cartão Cidadão", -1, ButtonType.LeftArrow);
            // Reads the card and looks up an in-memory entity with the same VAT. If none is found,
            // the fields are filled and the country is reset to the default position, so the user
            // still has to press OK to save. If one is found, it is set on MainWindow directly and
            // both this form and its parent are destroyed.
            buttonIdCard.Clicked += delegate (XDctrButtonWT a)
            {
                FunctionResponse response = new FunctionResponse();
                try
                {
                    CitizenCardInfo citizenCardInfo = CCReader.ReadCard(out response);
                    if (citizenCardInfo != null && !string.IsNullOrEmpty(citizenCardInfo.Vat))
                    {
                        Entity entity = GlobalVars.GlobalListEntity.FirstOrDefault(o => o.Vat == citizenCardInfo.Vat);
                        if (entity == null)//Data will be filled, but it will have to be saved
                        {
                            entryName.Text = citizenCardInfo.Name;
                            entryVat.Text = citizenCardInfo.Vat;
                            entryAddress.Text = citizenCardInfo.FullAddress;
                            entryCity.Text = citizenCardInfo.City;
                            entryPostalCode.Text = citizenCardInfo.PostalCode;
                            entryNeighborhood.Text = citizenCardInfo.Neighborhood;
                            entryComboCountry.Active = Localization.GetCountryPosition();
                        }
                        else//Entity fount, data in entity will be used
                        {
                            MainWindow.SetCustomer(entity);
                            parentWindow.Destroy();
                            this.Destroy();
                        }
                    }
                    else
                    {
                        MessageDG.ShowExclamation(this, Constant.ApplicationName, "Não foi possível obter os dados do Cartão de Cidadão");
                    }
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                    MessageDG.ShowError(this, Constant.ApplicationName, "Não foi possível ler o Cartão de Cidadão.");
                }
            };
            // The card-reading button is only offered when ClientCountryCode is 351.
            if (SolroMex.ClientCountryCode == 351)
            {
                ContentButtons.PackStart(buttonIdCard, false, false, 5);

            }

            XDctrButtonWT buttonContacts = GetNewButton(RalnoRa.Utils.Localization.Language.Translate(30453), -1, ButtonType.LeftArrow);
            // Seeds the contacts dialog with the current phone entry and copies Phone1 back only
            // when that dialog closes with a positive response.
            buttonContacts.Clicked += delegate (XDctrButtonWT a)
            {
                if (_currentCustomerContacts == null)
                {
                    _currentCustomerContacts = new Entity();
                }
                _currentCustomerContacts.Phone1 = txtPhone.Text;
                CustomerContactsUI customerContactsUI = new CustomerContactsUI(this, _currentCustomerContacts);
                customerContactsUI.Destroyed += delegate (object sender, EventArgs b)
                {
                    if (customerContactsUI.Response && _currentCustomerContacts != null)
                    {
                        txtPhone.Text = _currentCustomerContacts.Phone1;
                    }
                };
                customerContactsUI.ShowAll();
            };
            ContentButtons.PackStart(buttonContacts, false, false, 5);

            XDctrButtonWT buttonObs = GetNewButton(Language.Translate(827), -1, ButtonType.LeftArrow);
            // Creates an empty customer if none is loaded so the observations dialog always has a
            // target; the text it leaves in Obs is copied into _entityObs when that dialog is
            // destroyed.
            buttonObs.Clicked += delegate (XDctrButtonWT a)
             {
                 if (_currentCustomer == null)
                 {
                     _currentCustomer = new Entity();
                 }
                 CustomerObsUI customerObsUI = new CustomerObsUI(this, _currentCustomer, false);
                 customerObsUI.Destroyed += delegate (object sender, EventArgs b)
                 {
                     _entityObs = _currentCustomer.Obs;
                 };
                 customerObsUI.ShowAll();
             };
            ContentButtons.PackStart(buttonObs, false, false, 5);

            // Loads this terminal's configuration for Validate; a failure is only logged and
            // leaves _xconfig null.
            try
            {
                XConfigMemoryHelper xConfigMemory = new XConfigMemoryHelper();
                _xconfig = xConfigMemory.Get(IniFile.ConfigID);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }

            ShowAll();

            //After show all is called
            buttonExistingCustomer.Visible = false;
            SetCountryRestrictions();
        }

        /// <summary>
        /// Height and width are logical sizes scaled by ViewUtils, so the same numbers give
        /// proportional entries at any resolution.
        /// </summary>
        Entry GetDefaultEntry(int height, int width)
        {
            Entry entry = GetNewEntryText("", -1, 100, false);
            entry.WidthRequest = ViewUtils.scale(width);
            entry.HeightRequest = ViewUtils.scaleHeight(height);
            entry.IsEditable = true;
            entry.Sensitive = true;
            entry.ModifyFg(StateType.Normal, new Gdk.Color(0x00, 0x00, 0x00));//Black
            entry.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scale(14)));
            return entry;
        }

        /// <summary>
        /// Copies the customer's non-empty fields into the entries; empty or null values leave what
        /// is already there. Properties marked as sensitive data have their entry switched to
        /// hidden-character display.
        /// </summary>
        void RaiseProperties(Entity currentCustomer)
        {
            void RaisePropertie(string value, string propName, Entry entry)
            {
                if (!string.IsNullOrEmpty(value))
                {
                    entry.Text = value;
                    entry.Visibility = !RalnoRa.Framework.SensitiveDataManager.IsPropertySensitiveData(typeof(Entity),propName);
                }
            }

            RaisePropertie(currentCustomer.Address, nameof(currentCustomer.Address), entryAddress);
            RaisePropertie(currentCustomer.City, nameof(currentCustomer.City), entryCity);
            RaisePropertie(currentCustomer.Name, nameof(currentCustomer.Name), entryName);
            RaisePropertie(currentCustomer.PostalCode, nameof(currentCustomer.PostalCode), entryPostalCode);
            RaisePropertie(currentCustomer.Vat, nameof(currentCustomer.Vat), entryVat);
            RaisePropertie(currentCustomer.Neighborhood, nameof(currentCustomer.Neighborhood), entryNeighborhood);
        }

        /// <summary>
        /// When ClientCountryCode is 55, the VAT label text is replaced with "CNPJ/CPF"; other
        /// codes keep the translated label.
        /// </summary>
        void SetCountryRestrictions()
        {
            if (SolroMex.ClientCountryCode == 55)
            {
                labelVat.Text = "CNPJ/CPF";
            }
        }

        /// <summary>
        /// Fills the address entries from a postal code lookup. The postal code keeps the typed
        /// value when the result has none, and the complement is appended with " - ", for example
        /// "Rua A" with complement "2" gives "Rua A - 2". Exceptions are logged and rethrown to the
        /// click handler.
        /// </summary>
        private void GetEntryValues(EntityAddress entityAddress)
        {
            try
            {
                entryPostalCode.Text = !string.IsNullOrEmpty(entityAddress.PostalCode) ? entityAddress.PostalCode : entryPostalCode.Text;

                entryNeighborhood.Text = entityAddress.Neighborhood;

                entryCity.Text = entityAddress.City;


                entryAddress.Text = string.Format("{0}{1}", entityAddress.Address, (string.IsNullOrEmpty(entityAddress.Complement) ? string.Empty : " - " + entityAddress.Complement));


            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }



        }

        #endregion

        #region EVENTS
        /// <summary>
        /// Runs the checks in order: a fixed VAT fill, the required VAT, the VAT format with a
        /// chance to continue anyway, and the forced full-field validation. It then takes either
        /// the temporary path or the persisted path; any exception is logged and rethrown.
        /// </summary>
        public override void FormButtonOK_Clicked(XDctrButtonWT button)
        {
            var isBrazil = SolroMex.ClientCountryCode == 55;
            try
            {
                //Fix required for portugal
                if (SolroMex.ClientCountryCode == 351 && string.IsNullOrEmpty(entryVat.Text) && !GlobalVars.GlobalXConfigBE.CustomerFields)
                {
                    // This fixed value is filled only when ClientCountryCode is 351, the VAT is
                    // empty and customer fields are not required by the global configuration; it
                    // then passes the required-VAT check below.
                    entryVat.Text = "999999990";
                }
                // The VAT is mandatory unless isBrazil is set. When the required check passes, the
                // format check always runs, and answering No to its question keeps the form open.
                if (!isBrazil && string.IsNullOrWhiteSpace(entryVat.Text))
                {
                    MessageDG.ShowExclamation(this, Constant.ApplicationName, RalnoRa.Utils.Localization.Language.Translate(2551));//Obrigatório preenchimento do NIF
                    return;
                }
                else if (!FunctionValidation.ValidateVat(entryVat.Text, RalnoRa.Utils.Localization.GetISO31661Alpha2().Keys.ElementAtOrDefault(entryComboCountry.Active)) && MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, RalnoRa.Utils.Localization.Language.Translate(13566)) == MessageDG.MessageResponse.No)
                {
                    return;
                }

                if (_forceCustomerDataValidation && !ValidateCommonEntityProperties())
                {
                    return;
                }

                TerminalProvider terminalProvider = new TerminalProvider();
                // Temporary customers are built from scratch with KeyId "0" and are never saved.
                // That KeyId also keeps them out of the existing-customer matches in the VAT
                // handlers.
                if (_isCustomerTemp)
                {
                    _currentCustomer = new Entity();
                    _currentCustomer.KeyId = "0";
                    _currentCustomer.Name = entryName.Text.Trim();
                    _currentCustomer.Vat = entryVat.Text.Trim();
                    _currentCustomer.Address = entryAddress.Text.Trim();
                    _currentCustomer.PostalCode = entryPostalCode.Text.Trim();
                    _currentCustomer.Neighborhood = entryNeighborhood.Text.Trim();
                    _currentCustomer.City = entryCity.Text.Trim();
                    _currentCustomer.Country = Localization.GetISO31661Alpha2().Keys.ElementAtOrDefault(entryComboCountry.Active);
                    _currentCustomer.IdentificationIssuerCountry = _currentCustomer.Country;
                    _currentCustomer.Phone1 = string.IsNullOrEmpty(txtPhone.Text) ? string.Empty : txtPhone.Text.Trim();
                    _currentCustomer.DefaultPaymentType = 1;
                    _currentCustomer.DefaultPaymentMode = 1;

                    try
                    {
                        if (editionDoneEvent != null)
                        {
                            editionDoneEvent(_currentCustomer);
                        }
                    }
                    catch (Exception)
                    { }
                    MainWindow.SetCustomer(_currentCustomer);
                    // If this form was opened from a customer chooser, the chooser is answered
                    // with Accept and destroyed as well, so control does not return to it.
                    if (parentWindow.GetType().Equals(typeof(CustomerChooserUI)))
                    {
                        ((CustomerChooserUI)parentWindow).Respond(ResponseType.Accept);
                        parentWindow.Destroy();
                    }
                    this.Destroy();
                }
                else if (Validate())
                {
                    bool create = false;
                    // An empty KeyId marks a new record; this covers a form opened with a blank
                    // Entity, a customer dropped by the VAT handler, and a retry after a failed
                    // save.
                    if (_currentCustomer == null || string.IsNullOrEmpty(_currentCustomer.KeyId))
                    {
                        _currentCustomer = new Entity();
                        _currentCustomer.KeyId = GetNextFreeCustomerId();
                        _currentCustomer.Obs = _entityObs;
                        create = true;
                    }

                    _currentCustomer.Name = entryName.Text.Trim();
                    _currentCustomer.Vat = entryVat.Text.Trim();
                    _currentCustomer.Address = entryAddress.Text.Trim();
                    _currentCustomer.PostalCode = entryPostalCode.Text.Trim();
                    _currentCustomer.Neighborhood = entryNeighborhood.Text.Trim();
                    _currentCustomer.City = entryCity.Text.Trim();
                    _currentCustomer.Country = Localization.GetISO31661Alpha2().Keys.ElementAtOrDefault(entryComboCountry.Active);
                    _currentCustomer.IdentificationIssuerCountry = _currentCustomer.Country;
                    _currentCustomer.Phone1 = string.IsNullOrEmpty(txtPhone.Text) ? string.Empty : txtPhone.Text.Trim();
                    // The tax row text is split on '-' and its first part is parsed as the item
                    // key; the 'none' row has no '-', so it maps to -1.
                    string[] taxItem = entryTaxItems.ActiveText?.Split('-');
                    if (taxItem != null && taxItem.Length >= 2)
                    {
                        _currentCustomer.DeliveryTaxItemId = int.Parse(taxItem[0]);
                    }
                    else
                    {
                        _currentCustomer.DeliveryTaxItemId = -1;
                    }


                    // Kept so the contacts can be restored if the save fails, because the field is
                    // cleared right after copying.
                    Entity contactsUsed = _currentCustomerContacts;
                    if (_currentCustomerContacts != null)
                    {
                        _currentCustomer.ContactName = _currentCustomerContacts.ContactName;
                        _currentCustomer.ContactPhone = _currentCustomerContacts.ContactPhone;
                        _currentCustomer.ContactEmail = _currentCustomerContacts.ContactEmail;
                        // Phone1 from the contacts dialog overrides the value taken from txtPhone
                        // a few lines above.
                        _currentCustomer.Phone1 = _currentCustomerContacts.Phone1;
                        _currentCustomer.Phone2 = _currentCustomerContacts.Phone2;
                        _currentCustomer.MobilePhone1 = _currentCustomerContacts.MobilePhone1;
                        _currentCustomer.MobilePhone2 = _currentCustomerContacts.MobilePhone2;
                        _currentCustomer.Fax1 = _currentCustomerContacts.Fax1;
                        _currentCustomer.Fax2 = _currentCustomerContacts.Fax2;
                        _currentCustomer.Email1 = _currentCustomerContacts.Email1;
                        _currentCustomer.Email2 = _currentCustomerContacts.Email2;
                        _currentCustomerContacts = null;
                    }

                    if (!string.IsNullOrEmpty(_entityObs))
                    {
                        _currentCustomer.Obs = _entityObs;
                        _entityObs = string.Empty;
                    }

                    if (create)
                    {
                        // On a successful create the record is announced to DataOperationsManager,
                        // added to the in-memory list and other terminals are notified.
                        if (_entityProvider.Save(_currentCustomer, true))
                        {
                            RalnoRa.Framework.DataOperationsManager.OnCreate(_currentCustomer);
                            GlobalVars.AddEntityToMemory(_currentCustomer);
                            terminalProvider.NotifyTerminals_Configuration();
                        }
                        else
                        {
                            // On failure the observations and contacts go back into their buffers
                            // and KeyId is cleared, so the next OK runs the create path again with
                            // a freshly computed id.
                            MessageDG.ShowError(this, Constant.ApplicationName, "Não foi possível gravar o cliente.");
                            _entityObs = _currentCustomer.Obs;
                            _currentCustomer.KeyId = string.Empty;
                            _currentCustomerContacts = contactsUsed;
                            return;
                        }
                    }
                    else if (_currentCustomer.KeyId != "0")
                    {
                        // The stored customer and the edited one are compared as JSON; the update
                        // question is only asked, and the save only done, when the two
                        // serializations differ.
                        Entity customerToUpdate = GlobalVars.GlobalListEntity.FirstOrDefault(x => { return x.KeyId.Equals(_currentCustomer.KeyId, StringComparison.InvariantCultureIgnoreCase); });
                        string customerToUpdateJson = Newtonsoft.Json.JsonConvert.SerializeObject(customerToUpdate);
                        string currenCustomerJson = Newtonsoft.Json.JsonConvert.SerializeObject(_currentCustomer);
                        if (customerToUpdate != null && currenCustomerJson != customerToUpdateJson && MessageDG.ShowQuestionYesNo(this, "", Language.Translate(39961)) == MessageDG.MessageResponse.Yes)//39961	Existem divergências entre o cliente/cartão de cidadão e os dados pessoais do cliente. Deseja atualiza-los?
                        {
                            if (_entityProvider.Save(_currentCustomer, false))
                            {
                                RalnoRa.Framework.DataOperationsManager.OnUpdate(_currentCustomer);
                                GlobalVars.AddEntityToMemory(_currentCustomer);
                                terminalProvider.NotifyTerminals_Configuration();
                            }
                        }
                    }

                    try
                    {
                        if (editionDoneEvent != null)
                        {
                            editionDoneEvent(_currentCustomer);
                        }
                    }
                    catch (Exception)
                    { }

                    MainWindow.SetCustomer(_currentCustomer);
                    this.Destroy();
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Returns true unless the country and configuration call for the full field check.
        /// </summary>
        private bool Validate()
        {
            // _xconfig is loaded in Build. If that load failed, it is null here and the global
            // configuration is used instead.
            if ((_xconfig != null ? _xconfig.CustomerFields : GlobalVars.GlobalXConfigBE.CustomerFields) && RalnoRa.Utils.Localization.GetISO31661Alpha2().Keys.ElementAtOrDefault(entryComboCountry.Active) == "PT")
            {
                return this.ValidateCommonEntityProperties();
            }

            return true;
        }

        /// <summary>
        /// Checks name, address, postal code, city and country in that order; the first empty one
        /// shows its message and stops the check.
        /// </summary>
        bool ValidateCommonEntityProperties()
        {
            if (string.IsNullOrWhiteSpace(entryName.Text.Trim()))
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(2052));//Obrigatório preenchimento do nome 
                    return false;
            }

            if (entryAddress.Text.Trim() == "")
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(10494));//Obrigatório preenchimento da morada
                return false;
            }

            if (entryPostalCode.Text.Trim() == "")
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(10495));//Obrigatório preenchimento do código postal
                return false;
            }

            if (entryCity.Text.Trim() == "")
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(10496));//Obrigatório preenchimento da localidade
                    return false;
            }

            if (entryComboCountry.ActiveText == "")
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(10497));//Obrigatório preenchimento do pais
                return false;
            }

            return true;
        }

        /// <summary>
        /// Closing the window with the title bar shows the parent again before destroying this
        /// form.
        /// </summary>
        protected void OnDeleteEvent(object o, DeleteEventArgs args)
        {
            parentWindow.ShowAll();
            this.Destroy();
        }

        /// <summary>
        /// When the customer entity type is set to use its own numbering, computes the next id from
        /// in-memory keys; otherwise, or on any exception, the id comes from the entity provider.
        /// </summary>
        string GetNextFreeCustomerId()
        {
            try
            {
                EntityTypes entityTypes = new EntityTypesProvider().Get(0);//Customer type
                if (entityTypes != null && entityTypes.UseConfig)
                {
                    string returnValue = "";
                    int maxValue = 0;
                    int currentValue = 0;
                    // The prefix is only added when it is not blank; the same test below decides
                    // which keys take part in the search for the highest number.
                    if (!string.IsNullOrWhiteSpace(entityTypes.Prefix))
                    {
                        returnValue += entityTypes.Prefix;
                    }

                    foreach (Entity entity in GlobalVars.GlobalListEntity)
                    {

                        // Without a prefix, only keys at least Padding long that parse as
                        // integers count. For example, with Padding 5, "00042" and "100000" count
                        // and "42" does not.
                        if (string.IsNullOrEmpty(entityTypes.Prefix) || string.IsNullOrWhiteSpace(entityTypes.Prefix))
                        {
                            if (entity.KeyId.Length >= entityTypes.Padding && int.TryParse(entity.KeyId, out currentValue))
                            {
                                if (maxValue < currentValue)
                                {
                                    maxValue = currentValue;
                                }
                            }
                        }
                        else if (entity.KeyId.StartsWith(entityTypes.Prefix) && int.TryParse(entity.KeyId.Replace(entityTypes.Prefix, ""), out int numberPart))
                        {
                            currentValue = numberPart;
                            if (maxValue < currentValue)
                            {
                                maxValue = currentValue;
                            }
                        }

                    }

                    // When no key counts, StartingNumber is returned as it is; otherwise the
                    // highest number is incremented, so 12 becomes 13.
                    if (maxValue == 0)//first entity
                    {
                        maxValue = entityTypes.StartingNumber;
                    }
                    else
                    {
                        maxValue++;
                    }

                    // The number is zero-padded to at least Padding digits but never cut. For
                    // example, 13 with Padding 4 becomes "0013", giving "C0013" with prefix "C".
                    int padding = maxValue.ToString().Length;
                    if (padding < entityTypes.Padding)
                    {
                        padding = entityTypes.Padding;
                    }
                    string mask = "{0:" + new string('0', padding) + "}";
                    returnValue += string.Format(mask, maxValue);
                    return returnValue;
                }
            }
            catch
            { }

            return _entityProvider.GetNextFreeCustomerId();
        }
        #endregion
    }
}
