/*
 * Edits a delivery customer in a modal OK/Cancel form, with contact fields on top and, below them,
 * a pager that shows the customer's addresses one at a time. The constructor reads the delivery
 * configuration and prepares the customer and its address list. It then builds the widgets, moves
 * the primary address to the front and loads the values into the entries. The pager state
 * (_controlIni, _controlFin) and the shared _customerAddress list tie navigation, add, delete and
 * save together: each move first validates the shown address and writes it back through
 * SaveAddress. While the customer is new, typed phone, mobile and VAT values are matched against
 * the in-memory customer list so that an existing record can be loaded instead. Saving stores the
 * extra addresses, deletes removed ones, then saves the customer and adds it to the in-memory
 * list.
 */
using System;
using System.Linq;

namespace XRest
{
    public class DeliveryCustomerUI : CommonFormUI
    {
        /// <summary>
        /// Read once in the constructor. It supplies the default city, the banned postal code
        /// ranges, the postal code lookup switch, the default and mandatory delivery region
        /// settings, and the address type written to each address.
        /// </summary>
        private readonly RalnoRa.Entities.DeliveryConfigBE _deliveryConfiguration;
        private readonly RalnoRa.Data.EntityProvider _entityProvider;
        /// <summary>
        /// Set only by OnButtonNewAddressClicked and cleared by the next SaveAddress, which then
        /// appends a blank address for the pager slot about to be opened.
        /// </summary>
        private bool _isNewAddress;
        private string _phoneNumber;
        /// <summary>
        /// Replaced outright when the user picks an existing customer in ValidateBtShowExisting, so
        /// its Id decides IsNewEntity for every later check.
        /// </summary>
        public RalnoRa.Entities.Entity _customer;
        /// <summary>
        /// Working list of addresses. After OrderAddressList the primary one sits at index 0, and
        /// the pager reads it as _controlIni - 1.
        /// </summary>
        private System.Collections.Generic.List<RalnoRa.Entities.EntityAddress> _customerAddress;
        /// <summary>
        /// Collects addresses of an already saved customer that were removed in this form, so
        /// ManageEntity can delete them from storage. LoadData resets it to empty.
        /// </summary>
        private System.Collections.Generic.List<RalnoRa.Entities.EntityAddress> _customerAddressDeleted;
        private Gtk.Label _lblTitle;
        private Gtk.Label _labelNavegation;
        private Gtk.Entry _entryName;
        private Gtk.Entry _entryObs;
        private Gtk.Entry _entryMobile;
        private Gtk.Entry _entryPhone;
        private Gtk.Entry _entryAddress;
        private Gtk.Entry _entryNumber;
        private Gtk.Entry _entryComplement;
        private Gtk.Entry _entryNeighborhood;
        private Gtk.Entry _entryCity;
        private Gtk.Entry _entryPostalCode;
        private Gtk.Entry _entryCPF;
        private Gtk.Entry _entryEmail;
        private Gtk.Entry _entryReference;
        private Gtk.ComboBox _comboRegion;
        private XDctrButtonWT _btShowExistingPhone;
        private XDctrButtonWT _btShowExistingMobilePhone;
        private XDctrButtonWT _btShowExistingCPF;
        /// <summary>
        /// Placeholder shown in place of the phone eye button while that button is hidden, so the
        /// mobile fields to its right keep their position.
        /// </summary>
        private Dummie _btShowExistingPhoneDummie;
        private readonly XDctrButtonWT _buttonNewAddress = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Add);
        private readonly XDctrButtonWT _buttonDeleteAddress = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Remove);
        /// <summary>
        /// One-based pager state: _controlIni is the address shown and _controlFin the total shown
        /// in the "i / n" label. With no addresses both stay 1.
        /// </summary>
        private int _controlIni = 1 , _controlFin = 1;
        /// <summary>
        /// Mirrors the region combo. Element 0 is the placeholder with Id 0, and each element's
        /// Position equals its combo index, which the region getter and setter rely on.
        /// </summary>
        private System.Collections.Generic.List<ComboRegionStruct> _listCombo;

        public DeliveryCustomerUI(Gtk.Window parentForm, string title, string phoneNumber, RalnoRa.Entities.Entity customerBE, System.Collections.Generic.List<RalnoRa.Entities.EntityAddress> listAddress)
            : base(parentForm, 650, 600, nameof(DeliveryCustomerUI), string.Empty)
        {
            // The configuration and the provider are created before InitializeCustomerData because
            // it asks the provider for the next free customer key. MyBuild comes last because it
            // fills the widgets from the prepared data.
            _deliveryConfiguration = new RalnoRa.DeliveryProvider().DeliveryConfigSelect(1);
            _entityProvider = new RalnoRa.Data.EntityProvider();
            InitializeCustomerData(phoneNumber, customerBE, listAddress);
            Initialize(FormType.OkCancelForm, true);
            MyBuild();
        }

        /// <summary>
        /// With no customer and two addresses passed in, a new customer gets the next free KeyId,
        /// and both addresses are re-keyed to it with only the first marked primary. With a
        /// customer given, only addresses whose EntityKeyId equals its KeyId are kept. A null list
        /// becomes an empty one.
        /// </summary>
        private void InitializeCustomerData(string phoneNumber, RalnoRa.Entities.Entity customerBE, System.Collections.Generic.List<RalnoRa.Entities.EntityAddress> listAddress)
        {
            _phoneNumber = phoneNumber;
            _customer = customerBE;
            _customerAddress = listAddress ?? new System.Collections.Generic.List<RalnoRa.Entities.EntityAddress>();

            if (_customer != null)
            {
                // Drops addresses that belong to other customers, so the pager shows only this
                // customer's addresses.
                _customerAddress = _customerAddress.FindAll(l => l.EntityKeyId == _customer.KeyId);
            }

            if (_customer == null)
            {
                // Only KeyId is set, so the customer still counts as new for IsNewEntity until it
                // is saved.
                _customer = new RalnoRa.Entities.Entity()
                {
                    KeyId = _entityProvider.GetNextFreeCustomerId()
                };
            }

            // Reached when addresses came in for a customer that is not saved yet;
            // UpdateExistingAddressesForNewEntity re-keys clones of them to this customer.
            if (IsNewEntity() && _customerAddress.Any())
            {
                UpdateExistingAddressesForNewEntity();
            }
        }

        private void MyBuild()
        {
            // AddComponents must run first because LoadData writes into the entries it creates.
            // OrderAddressList runs before LoadData so that pager position 1 shows the primary
            // address.
            AddComponents();
            OrderAddressList();
            LoadData();
        }

        /// <summary>
        /// Moves the primary address to the front and keeps the others in order, e.g. [A,
        /// B(primary), C] becomes [B, A, C]. An empty list is left as it is.
        /// </summary>
        private void OrderAddressList()
        {
            if (_customerAddress.Count > 0)
            {
                var address = _customerAddress.First(x => x.PrimaryAddress);
                int index = _customerAddress.IndexOf(address);

                _customerAddress.RemoveAt(index);
                _customerAddress.Insert(0, address);
            }
        }

        private void UpdateExistingAddressesForNewEntity()
        {
            // Each clone is moved to the new customer's key and demoted. The line after the
            // projection then promotes the first one, so exactly one address ends up primary. The
            // caller only gets here when the list is non-empty.
            _customerAddress = _customerAddress.Select(address =>
            {
                RalnoRa.Entities.EntityAddress newAddress = address.Clone();
                newAddress.EntityKeyId = _customer.KeyId;
                newAddress.PrimaryAddress = false;
                return newAddress;
            }).ToList();

            _customerAddress.FirstOrDefault().PrimaryAddress = true;
        }

        /// <summary>
        /// Builds the layout top to bottom: title, contact rows, a separator, the pager row, then
        /// the address rows starting with the postal code. Return moves focus along phone, mobile,
        /// name, VAT, email, notes, postal code, address, number, complement, neighborhood, city,
        /// reference and region. Return on the region combo runs the save.
        /// </summary>
        private void AddComponents()
        {
            var mainVBox = new Gtk.VBox();
            _lblTitle = GetNewLabel(RalnoRa.Utils.Localization.Language.Translate(4235), -1, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            _lblTitle.SetAlignment(0, 0.5f);
            _lblTitle.ModifyFont(Pango.FontDescription.FromString("Sans bold 14"));

            var hboxPhoneMobile = new Gtk.HBox();
            var label = GetDefaultLabel(RalnoRa.Utils.Localization.Language.Translate(4264), 120, 35);
            hboxPhoneMobile.PackStart(label, false, false, 3);
            _entryPhone = GetNewEntryText("", -1, 100, true);
            _entryPhone.SetSizeRequest(RalnoRa.Utils.ViewUtils.scale(160), RalnoRa.Utils.ViewUtils.scaleHeight(30));
            _entryPhone.Xalign = 1;
            hboxPhoneMobile.PackStart(_entryPhone, false, false, 3);
            // Any key other than Return re-runs the partial-match search, so the eye button
            // appears or disappears while the user types.
            _entryPhone.KeyReleaseEvent += (o, args) =>
            {
                if (args.Event.Key == Gdk.Key.Return)
                {
                    _entryMobile.GrabFocus();
                    return;
                }
                
                ValidateBtShowExistingPhoneVisibility();
            };
            _btShowExistingPhone = GetNewButton("", 30, 30, RalnoRa.Utils.ButtonType.Eye);
            // The expose handler fires on first draw and unhooks itself. It hides the eye button
            // that ShowAll made visible whenever the phone field has no matches.
            _btShowExistingPhone.ebBackground.ExposeEvent += ValidateBtShowExistingPhoneVisibility;
            // Without a message, ValidateBtShowExisting opens the picker over all partial matches.
            _btShowExistingPhone.Clicked += _ => ValidateBtShowExisting(_btShowExistingPhone);
            hboxPhoneMobile.PackStart(_btShowExistingPhone, false, false, 3);

            // The width of 36 covers the 30-wide eye button plus 3 of padding on each side, so the
            // row does not shift when the button and this placeholder swap.
            _btShowExistingPhoneDummie = new Dummie { WidthRequest = RalnoRa.Utils.ViewUtils.scale(36) };
            hboxPhoneMobile.PackStart(_btShowExistingPhoneDummie, false, false, 0);

            label = GetDefaultLabel(RalnoRa.Utils.Localization.Language.Translate(4266), 78, 35);
            hboxPhoneMobile.PackStart(label, false, false, 3);
            _entryMobile = GetNewEntryText("", -1, 100, true);
            _entryMobile.SetSizeRequest(RalnoRa.Utils.ViewUtils.scale(160), RalnoRa.Utils.ViewUtils.scaleHeight(30));
            hboxPhoneMobile.PackStart(_entryMobile, false, false, 3);
            _entryMobile.KeyReleaseEvent += (o, args) =>
            {
                if (args.Event.Key == Gdk.Key.Return)
                {
                    _entryName.GrabFocus();
                    return;
                }
                
                ValidateBtShowExistingMobilePhoneVisibility();
            };
            _btShowExistingMobilePhone = GetNewButton("", 30, 30, RalnoRa.Utils.ButtonType.Eye);
            _btShowExistingMobilePhone.ebBackground.ExposeEvent += ValidateBtShowExistingMobilePhoneVisibility;
            _btShowExistingMobilePhone.Clicked += _ => ValidateBtShowExisting(_btShowExistingMobilePhone);
            hboxPhoneMobile.PackStart(_btShowExistingMobilePhone, false, false, 3);

            var hboxName = new Gtk.HBox();
            label = GetDefaultLabel(RalnoRa.Utils.Localization.Language.Translate(4291), 120, 35);
            hboxName.PackStart(label, false, false, 3);
            _entryName = GetNewEntryText("", -1, 100, true);
            _entryName.SetSizeRequest(RalnoRa.Utils.ViewUtils.scale(482), RalnoRa.Utils.ViewUtils.scaleHeight(30));
            hboxName.PackStart(_entryName, false, false, 3);
            _entryName.KeyReleaseEvent += (o, args) =>
            {
                if (args.Event.Key == Gdk.Key.Return)
                {
                    _entryCPF.GrabFocus();
                }
            };

            var hboxNif = new Gtk.HBox();
            label = GetDefaultLabel(RalnoRa.Utils.Localization.Language.Translate(4308), 120, 35);
            hboxNif.PackStart(label, false, false, 3);
            _entryCPF = GetNewEntryText("", -1, 100, true);
            _entryCPF.SetSizeRequest(RalnoRa.Utils.ViewUtils.scale(160), RalnoRa.Utils.ViewUtils.scaleHeight(30));
            _entryCPF.Xalign = 1;
            hboxNif.PackStart(_entryCPF, false, false, 3);
            _entryCPF.KeyReleaseEvent += (o, args) =>
            {
                if (args.Event.Key == Gdk.Key.Return)
                {
                    _entryEmail.GrabFocus();
                    return;
                }
                
                ValidateBtShowExistingCPFVisibility();
            };
            _btShowExistingCPF = GetNewButton("", 35, 35, RalnoRa.Utils.ButtonType.Eye);
            _btShowExistingCPF.ebBackground.ExposeEvent += ValidateBtShowExistingCPFVisibility;
            _btShowExistingCPF.Clicked += _ => ValidateBtShowExisting(_btShowExistingCPF);
            hboxNif.PackStart(_btShowExistingCPF, false, false, 3);

            var hBoxEmail = new Gtk.HBox();
            label = GetDefaultLabel(RalnoRa.Utils.Localization.Language.Translate(30933), 120, 35);
            hBoxEmail.PackStart(label, false, false, 3);
            _entryEmail = GetNewEntryText("", -1, 100, true);
            _entryEmail.SetSizeRequest(RalnoRa.Utils.ViewUtils.scale(482), RalnoRa.Utils.ViewUtils.scaleHeight(30));
            hBoxEmail.PackStart(_entryEmail, false, false, 3);
            _entryEmail.KeyReleaseEvent += (o, args) =>
            {
                if (args.Event.Key == Gdk.Key.Return)
                {
                    _entryObs.GrabFocus();
                }
            };

            var hBoxObs = new Gtk.HBox();
            label = GetDefaultLabel(RalnoRa.Utils.Localization.Language.Translate(10154), 120, 35);
            hBoxObs.PackStart(label, false, false, 3);
            _entryObs = GetNewEntryText("", -1, 100, true);
            _entryObs.SetSizeRequest(RalnoRa.Utils.ViewUtils.scale(482), RalnoRa.Utils.ViewUtils.scaleHeight(30));
            hBoxObs.PackStart(_entryObs, false, false, 3);
            _entryObs.KeyReleaseEvent += (o, args) =>
            {
                if (args.Event.Key == Gdk.Key.Return)
                {
                    _entryPostalCode.GrabFocus();
                }
            };

            var hSeparator = new Gtk.HSeparator();

            var hBoxNavegation = new Gtk.HBox();
            label = GetNewLabel("", -1, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            label.WidthRequest = RalnoRa.Utils.ViewUtils.scale(120);
            // Back and next buttons of the pager. The empty label before them is a spacer 120
            // wide, so the pager lines up with the entries below it.
            var button = new XDctrButtonWT(null, " < ") { HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(35), WidthRequest = 50 };
            button.Clicked += OnButtonBackClicked;
            _labelNavegation = GetNewLabel("", -1, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            _labelNavegation.SetAlignment(0, 0.5f);
            _labelNavegation.ModifyFont(Pango.FontDescription.FromString("Sans 12"));
            var buttonNext = new XDctrButtonWT(null, " > ") { HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(35), WidthRequest = 50 };
            buttonNext.Clicked += OnButtonNextClicked;
            _buttonNewAddress.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(35);
            _buttonNewAddress.Clicked += OnButtonNewAddressClicked;
            _buttonDeleteAddress.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(35);
            _buttonDeleteAddress.Clicked += OnButtonDeleteAddressClicked;
            var labelSpacingKnob = GetNewLabel("", -1, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            labelSpacingKnob.WidthRequest = RalnoRa.Utils.ViewUtils.scale(60);
            hBoxNavegation.PackStart(label, false, false, 3);
            hBoxNavegation.PackStart(button, false, false, 3);
            hBoxNavegation.PackStart(_labelNavegation, false, false, 3);
            hBoxNavegation.PackStart(buttonNext, false, false, 3);
            hBoxNavegation.PackStart(labelSpacingKnob, false, false, 3);
            hBoxNavegation.PackStart(_buttonNewAddress, false, false, 3);
            hBoxNavegation.PackStart(_buttonDeleteAddress, false, false, 3);
            // Runs while the widgets are being built because it depends only on the address count
            // and on whether the customer is new.
            SetupNewAndDeleteButtons();

            var hBoxAddress = new Gtk.HBox();
            label = GetDefaultLabel(RalnoRa.Utils.Localization.Language.Translate(2504), 120, 35);
            hBoxAddress.PackStart(label, false, false, 3);
            _entryAddress = GetNewEntryText("", -1, 100, true);
            _entryAddress.SetSizeRequest(RalnoRa.Utils.ViewUtils.scale(482), RalnoRa.Utils.ViewUtils.scaleHeight(35));
            hBoxAddress.PackStart(_entryAddress, false, false, 3);
            _entryAddress.KeyReleaseEvent += (o, args) =>
            {
                if (args.Event.Key == Gdk.Key.Return)
                {
                    _entryNumber.GrabFocus();
                }
            };

            var hBoxNumberComplement = new Gtk.HBox();
            label = GetDefaultLabel(RalnoRa.Utils.Localization.Language.Translate(4300), 120, 35);
            hBoxNumberComplement.PackStart(label, false, false, 3);
            _entryNumber = GetNewEntryText("", -1, 100, true);
            _entryNumber.SetSizeRequest(RalnoRa.Utils.ViewUtils.scale(80), RalnoRa.Utils.ViewUtils.scaleHeight(30));
            _entryNumber.Xalign = 1;
            hBoxNumberComplement.PackStart(_entryNumber, false, false, 3);
            _entryNumber.KeyReleaseEvent += (o, args) =>
            {
                if (args.Event.Key == Gdk.Key.Return)
                {
                    _entryComplement.GrabFocus();
                }
            };
            label = GetDefaultLabel(RalnoRa.Utils.Localization.Language.Translate(4193), 120, 35);
            hBoxNumberComplement.PackStart(label, false, false, 3);
            _entryComplement = GetNewEntryText("", -1, 100, true);
            _entryComplement.SetSizeRequest(RalnoRa.Utils.ViewUtils.scale(270), RalnoRa.Utils.ViewUtils.scaleHeight(30));
            hBoxNumberComplement.PackStart(_entryComplement, false, false, 3);
            _entryComplement.KeyReleaseEvent += (o, args) =>
            {
                if (args.Event.Key == Gdk.Key.Return)
                {
                    _entryNeighborhood.GrabFocus();
                }
            };

            var hBoxNeighborhood = new Gtk.HBox();
            label = GetDefaultLabel(RalnoRa.Utils.Localization.Language.Translate(4304), 120, 35);
            hBoxNeighborhood.PackStart(label, false, false, 3);
            _entryNeighborhood = GetNewEntryText("", -1, 100, true);
            _entryNeighborhood.SetSizeRequest(RalnoRa.Utils.ViewUtils.scale(160), RalnoRa.Utils.ViewUtils.scaleHeight(30));
            _entryNeighborhood.Xalign = 1;
            _entryNeighborhood.FocusOutEvent += OnNeighborFocusOut;
            hBoxNeighborhood.PackStart(_entryNeighborhood, false, false, 3);
            _entryNeighborhood.KeyReleaseEvent += (o, args) =>
            {
                if (args.Event.Key == Gdk.Key.Return)
                {
                    _entryCity.GrabFocus();
                }
            };
            var lbl = GetDefaultLabel(RalnoRa.Utils.Localization.Language.Translate(2506), 80, 35);
            hBoxNeighborhood.PackStart(lbl, false, false, 3);
            _entryCity = GetNewEntryText("", -1, 100, true);
            _entryCity.SetSizeRequest(RalnoRa.Utils.ViewUtils.scale(230), RalnoRa.Utils.ViewUtils.scaleHeight(30));
            _entryCity.Xalign = 0;
            // The configured city is the default for a blank form. LoadData and UpdateAddress
            // overwrite it whenever an address is shown.
            _entryCity.Text = _deliveryConfiguration.City;
            hBoxNeighborhood.PackStart(_entryCity, false, false, 3);
            _entryCity.KeyReleaseEvent += (o, args) =>
            {
                if (args.Event.Key == Gdk.Key.Return)
                {
                    _entryReference.GrabFocus();
                }
            };

            var hBoxCEP = new Gtk.HBox();
            label = GetDefaultLabel(RalnoRa.Utils.Localization.Language.Translate(4303), 120, 35);
            hBoxCEP.PackStart(label, false, false, 3);
            _entryPostalCode = GetNewEntryText("", -1, 100, true);
            _entryPostalCode.SetSizeRequest(RalnoRa.Utils.ViewUtils.scale(160), RalnoRa.Utils.ViewUtils.scaleHeight(30));
            _entryPostalCode.Xalign = 1;
            hBoxCEP.PackStart(_entryPostalCode, false, false, 3);
            // Online search by postal code. It fills the address fields only on a successful
            // response, shows the response's error otherwise, and does nothing when the response
            // is null.
            var bSerchAddress = new XDctrButtonWT(RalnoRa.Utils.ButtonType.SearchOnline) { HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(35) };
            bSerchAddress.Text = RalnoRa.Utils.Localization.Language.Translate(33547);
            bSerchAddress.Sensitive = true;
            bSerchAddress.Clicked += delegate
            {
                RalnoRa.Business.AddressSearch.IStreetChooser streetChooser = new StreetChooser();

                // The client country code is turned into an ISO acronym for the lookup.
                string country = RalnoRa.Utils.Localization.GetCountryISOAcronymFromClientCountryCode(RalnoRa.Utils.SolroMex.ClientCountryCode);
                var functionResponse = RalnoRa.Utils.Localization.GetAddressFromPostalCode(_entryPostalCode.Text, streetChooser, country);

                if (functionResponse is null)
                {
                    return;
                }

                if (!functionResponse.Success)
                {
                    functionResponse.ShowErrorMessage(false, false);
                    return;
                }

                RalnoRa.Entities.EntityAddress entityAddress = functionResponse.ResponseData;

                GetEntryValues(entityAddress);
            };
            hBoxCEP.PackStart(bSerchAddress, false, false, 3);
            _entryPostalCode.KeyReleaseEvent += (o, args) =>
            {
                if (args.Event.Key == Gdk.Key.Return)
                {
                    _entryAddress.GrabFocus();
                }
            };
            // On leaving the postal code field, eight bare digits get a dash. A code inside a
            // banned range is rejected, cleared and refocused. Otherwise the local lookup may fill
            // street, neighborhood and city, after which the region is matched from the
            // neighborhood.
            _entryPostalCode.FocusOutEvent += (o, args) =>
            {
                FormatEntryCep(ref _entryPostalCode);
                if (!ValidaCep(_entryPostalCode.Text))
                {
                    MessageDG.ShowExclamation(this, RalnoRa.Utils.Localization.Language.Translate(32290), RalnoRa.Utils.Localization.Language.Translate(40620));
                    _entryPostalCode.Text = "";
                    _entryPostalCode.GrabFocus();
                    return;
                }

                if (_deliveryConfiguration.IsFindByCep && !string.IsNullOrEmpty(_entryPostalCode.Text))
                {
                    // ValidaCep already parsed the same digits and returned true, so this
                    // conversion succeeds; e.g. "12345-678" becomes 12345678.
                    int cep = Convert.ToInt32(_entryPostalCode.Text.Replace("-", ""));
                    BuscaCEP(cep);
                    OnNeighborFocusOut(null, null);
                }
            };

            var hBoxReference = new Gtk.HBox();
            label = GetDefaultLabel(RalnoRa.Utils.Localization.Language.Translate(14181), 120, 35);
            hBoxReference.PackStart(label, false, false, 3);
            _entryReference = GetNewEntryText("", -1, 100, true);
            _entryReference.SetSizeRequest(RalnoRa.Utils.ViewUtils.scale(482), RalnoRa.Utils.ViewUtils.scaleHeight(30));
            hBoxReference.PackStart(_entryReference, false, false, 3);
            _entryReference.KeyReleaseEvent += (o, args) =>
            {
                if (args.Event.Key == Gdk.Key.Return)
                {
                    _comboRegion.GrabFocus();
                }
            };

            var hBoxDeliveryRegion = new Gtk.HBox();
            label = GetDefaultLabel(RalnoRa.Utils.Localization.Language.Translate(20236), 120, 35);
            hBoxDeliveryRegion.PackStart(label, false, false, 3);
            // LoadCombo also fills _listCombo, so the combo texts and the list share the same
            // positions.
            _comboRegion = new Gtk.ComboBox(LoadCombo());
            _comboRegion.SetSizeRequest(RalnoRa.Utils.ViewUtils.scale(257), RalnoRa.Utils.ViewUtils.scaleHeight(30));
            hBoxDeliveryRegion.PackStart(_comboRegion, false, false, 3);
            _comboRegion.KeyReleaseEvent += (o, args) =>
            {
                if (args.Event.Key == Gdk.Key.Return)
                {
                    // Return on the last field saves the form as if OK had been pressed.
                    ActionButtonSave();
                }
            };
            var buttonDeliveryRegion = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Plus)
            {
                HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(30),
                Text = "",
            };

            buttonDeliveryRegion.Clicked += OnAddRegionClicked;
            hBoxDeliveryRegion.PackStart(buttonDeliveryRegion, false, false, 3);

            mainVBox.PackStart(_lblTitle, false, false, 1);
            mainVBox.PackStart(new Gtk.Label(), false, false, 3);

            mainVBox.PackStart(hboxPhoneMobile, false, false, 1);
            mainVBox.PackStart(hboxName, false, false, 1);
            mainVBox.PackStart(hboxNif, false, false, 1);
            mainVBox.PackStart(hBoxEmail, false, false, 1);
            mainVBox.PackStart(hBoxObs, false, false, 1);

            mainVBox.PackStart(hSeparator, false, false, 5);
            mainVBox.PackStart(hBoxNavegation, false, false, 5);

            mainVBox.PackStart(hBoxCEP, false, false, 1);
            mainVBox.PackStart(hBoxAddress, false, false, 1);
            mainVBox.PackStart(hBoxNumberComplement, false, false, 1);
            mainVBox.PackStart(hBoxNeighborhood, false, false, 1);
            mainVBox.PackStart(hBoxReference, false, false, 1);
            mainVBox.PackStart(hBoxDeliveryRegion, false, false, 1);

            Content.Add(mainVBox);

            ShowAll();
        }

        /// <summary>
        /// Gives a left-aligned, vertically centered row label at the scaled width and height, in
        /// an 11-point sans font.
        /// </summary>
        private Gtk.Label GetDefaultLabel(string text, int width, int height)
        {
            var label = GetNewLabel(text, -1, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            label.SetAlignment(0, 0.5f);
            label.SetSizeRequest(RalnoRa.Utils.ViewUtils.scale(width), RalnoRa.Utils.ViewUtils.scaleHeight(height));
            label.ModifyFont(Pango.FontDescription.FromString("Sans 11"));
            return label;
        }

        /// <summary>
        /// A new customer with no addresses can neither add nor delete. A single address can be
        /// added to but not deleted. Every other case allows both, including a saved customer with
        /// no addresses.
        /// </summary>
        private void SetupNewAndDeleteButtons()
        {
            if (IsNewEntity() && !_customerAddress.Any())
            {
                _buttonDeleteAddress.Sensitive = false;
                _buttonNewAddress.Sensitive = false;
            }
            else if (_customerAddress.Count == 1)
            {
                _buttonDeleteAddress.Sensitive = false;
                _buttonNewAddress.Sensitive = true;
            }
            else
            {
                _buttonDeleteAddress.Sensitive = true;
                _buttonNewAddress.Sensitive = true;
            }
        }

        /// <summary>
        /// The neighborhood is matched against regions after the found neighborhood is written, so
        /// the region reflects the new text. A complement is appended to the street as " -
        /// complement".
        /// </summary>
        private void GetEntryValues(RalnoRa.Entities.EntityAddress entityAddress)
        {
            try
            {
                // Focus moves to the house number, which the lookup does not fill.
                _entryNumber.GrabFocus();
                // A result without a postal code keeps what the user typed.
                _entryPostalCode.Text = !string.IsNullOrEmpty(entityAddress.PostalCode) ? entityAddress.PostalCode : _entryPostalCode.Text;
                _entryAddress.Text = $"{entityAddress.Address}{(string.IsNullOrEmpty(entityAddress.Complement) ? string.Empty : " - " + entityAddress.Complement)}";
                _entryCity.Text = entityAddress.City;
                _entryNeighborhood.Text = entityAddress.Neighborhood;

                OnNeighborFocusOut(null, null);
            }
            catch (Exception ex)
            {
                // The error is logged and rethrown to the search button handler.
                RalnoRa.Utils.Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Inserts the dash into a bare eight-digit code, e.g. "12345678" becomes "12345-678". Text
        /// that already has a dash, or has another length, is left alone.
        /// </summary>
        private void FormatEntryCep(ref Gtk.Entry entry)
        {
            if (!entry.Text.Contains("-") && entry.Text.Length == 8)
            {
                string c1 = entry.Text.Substring(0, 5);
                string c2 = entry.Text.Substring(5, 3);
                entry.Text = c1 + '-' + c2;
            }
        }

        /// <summary>
        /// Returns false when the code falls inside any of the four configured banned ranges. Each
        /// range is stored as "start;end" and compared inclusively after dashes and dots are
        /// removed. Example: the range "10000-000;19999-999" with the code "12345-678" gives
        /// 10000000 &lt;= 12345678 &lt;= 19999999, so the code is refused. An empty code is
        /// accepted, and any parsing failure, including a range without ";", returns false.
        /// </summary>
        private bool ValidaCep(string _cep)
        {
            try
            {
                if (!string.IsNullOrEmpty(_cep))
                {
                    int iCep = Convert.ToInt32(_cep.Replace("-", ""));
                    string banCep1 = _deliveryConfiguration.BanCep1;
                    string banCep2 = _deliveryConfiguration.BanCep2;
                    string banCep3 = _deliveryConfiguration.BanCep3;
                    string banCep4 = _deliveryConfiguration.BanCep4;

                    // Empty range settings are skipped, so unused slots ban nothing.
                    if (!string.IsNullOrEmpty(banCep1))
                    {
                        string[] ceps = banCep1.Split(';');
                        string _vCep1 = ceps[0].Replace("-", "").Replace(".", "");
                        string _vCep2 = ceps[1].Replace("-", "").Replace(".", "");
                        int iVCep1 = Convert.ToInt32(_vCep1);
                        int iVCep2 = Convert.ToInt32(_vCep2);
                        if (iCep >= iVCep1 && iCep <= iVCep2)
                        {
                            return false;
                        }
                    }

                    if (!string.IsNullOrEmpty(banCep2))
                    {
                        string[] ceps = banCep2.Split(';');
                        string _vCep1 = ceps[0].Replace("-", "").Replace(".", "");
                        string _vCep2 = ceps[1].Replace("-", "").Replace(".", "");
                        int iVCep1 = Convert.ToInt32(_vCep1);
                        int iVCep2 = Convert.ToInt32(_vCep2);
                        if (iCep >= iVCep1 && iCep <= iVCep2)
                        {
                            return false;
                        }
                    }

                    if (!string.IsNullOrEmpty(banCep3))
                    {
                        string[] ceps = banCep3.Split(';');
                        string _vCep1 = ceps[0].Replace("-", "").Replace(".", "");
                        string _vCep2 = ceps[1].Replace("-", "").Replace(".", "");
                        int iVCep1 = Convert.ToInt32(_vCep1);
                        int iVCep2 = Convert.ToInt32(_vCep2);
                        if (iCep >= iVCep1 && iCep <= iVCep2)
                        {
                            return false;
                        }
                    }

                    if (!string.IsNullOrEmpty(banCep4))
                    {
                        string[] ceps = banCep4.Split(';');
                        string _vCep1 = ceps[0].Replace("-", "").Replace(".", "");
                        string _vCep2 = ceps[1].Replace("-", "").Replace(".", "");
                        int iVCep1 = Convert.ToInt32(_vCep1);
                        int iVCep2 = Convert.ToInt32(_vCep2);
                        if (iCep >= iVCep1 && iCep <= iVCep2)
                        {
                            return false;
                        }
                    }

                    return true;
                }
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Queries the local address tables only when log_localidade exists. Each part that comes
        /// back non-empty overwrites its entry, and empty parts leave their entry untouched. Any
        /// exception shows a not-found message instead of propagating.
        /// </summary>
        private void BuscaCEP(int cep)
        {
            try
            {
                if (RalnoRa.Business.DeliveryBO.GetInstance().TableExists("log_localidade"))
                {
                    var prov = new RalnoRa.Business.CustomerAddressBO();
                    string tipoRua = "";
                    string rua = "";
                    string bairro = "";
                    string cidade = "";

                    prov.FindByCep(cep, ref tipoRua, ref rua, ref bairro, ref cidade);

                    if (!string.IsNullOrEmpty(tipoRua))
                    {
                        // The street type and a space begin the address text, and the street name
                        // follows.
                        _entryAddress.Text = tipoRua + " ";
                    }

                    if (!string.IsNullOrEmpty(rua))
                    {
                        _entryAddress.Text += rua;
                    }

                    if (!string.IsNullOrEmpty(bairro))
                    {
                        _entryNeighborhood.Text = bairro;
                    }

                    if (!string.IsNullOrEmpty(cidade))
                    {
                        _entryCity.Text = cidade;
                    }
                }
            }
            catch (Exception)
            {
                MessageDG.ShowInfo(ItemsSelectionWT.GetInstance().mainWindow, "Não encontrado", "Não foi possível encontrar o CEP pesquisado.");
            }
        }

        /// <summary>
        /// Also runs when an existing customer is picked from a match list, so it resets the fields
        /// it owns from _customer and the address list and starts an empty deleted list. For a
        /// saved customer the title carries its KeyId in brackets.
        /// </summary>
        private void LoadData()
        {
            // A phone passed to the constructor is shown and focus goes to the name. For a saved
            // customer the stored phone replaces it right after.
            if (!string.IsNullOrEmpty(_phoneNumber))
            {
                _entryPhone.Text = _phoneNumber;
                _entryName.GrabFocus();
            }

            if (IsNewEntity())
            {
                _lblTitle.Text = RalnoRa.Utils.Localization.Language.Translate(20235);
            }
            else
            {
                _lblTitle.Text = RalnoRa.Utils.Localization.Language.Translate(13505) + $" ({_customer.KeyId})";
                _entryPhone.Text = _customer.Phone1;
                _entryMobile.Text = _customer.MobilePhone1;
                _entryName.Text = _customer.Name;
                _entryCPF.Text = _customer.Vat;
                _entryObs.Text = _customer.Obs;
                _entryEmail.Text = _customer.Email1;
            }
            if (_customerAddress.Count == 0)
            {
                // With no addresses the pager still reads "1 / 1", because the blank form counts
                // as the first address.
                _labelNavegation.Text = "  1 / 1  ";
                _controlFin = 1;
            }
            else
            {
                _controlFin = _customerAddress.Count;
                _labelNavegation.Text = "  " + _controlIni + " / " + _controlFin + "  ";
                // Fills the address rows from the entry at the one-based pager position.
                _entryAddress.Text = _customerAddress[_controlIni - 1].Address;
                _entryNumber.Text = _customerAddress[_controlIni - 1].PortNumber?.ToString();
                _entryNeighborhood.Text = _customerAddress[_controlIni - 1].Neighborhood;
                _entryComplement.Text = _customerAddress[_controlIni - 1].Complement;
                _entryCity.Text = _customerAddress[_controlIni - 1].City;
                _entryPostalCode.Text = _customerAddress[_controlIni - 1].PostalCode;
                _entryReference.Text = _customerAddress[_controlIni - 1].Reference;
                SetComboRegionValue(_customerAddress[_controlIni - 1].DeliveryRegionId);
            }

            // Se não estamos editando uma customerBE, colocamos a região default
            if (IsNewEntity() && _customerAddress.Count == 0)
            {
                // _listCombo is in combo order, so the index IndexOf returns is the row to
                // activate.
                _comboRegion.Active = _listCombo.IndexOf(_listCombo.FirstOrDefault(x => x.Id == _deliveryConfiguration.DefaultDeliveryRegion));
            }

            // Deletions are tracked only from this point, against the customer just loaded.
            _customerAddressDeleted = new System.Collections.Generic.List<RalnoRa.Entities.EntityAddress>();
        }

        /// <summary>
        /// Builds the texts and _listCombo together. Position 0 is a placeholder with Id 0,
        /// followed by each global delivery region at position i + 1 as "description - value". Type
        /// 0 shows the value with the currency mask, and any other type shows it as a whole-number
        /// percentage. Example: a region with Value 10 and Type 1 reads "description - 10%".
        /// </summary>
        private string[] LoadCombo()
        {
            string[] retorno = new string[RalnoRa.Utils.GlobalVars.GlobalListDeliveryRegion.Count + 1];
            _listCombo = new System.Collections.Generic.List<ComboRegionStruct>();
            ComboRegionStruct selected = new ComboRegionStruct { Id = 0, Description = RalnoRa.Utils.Localization.Language.Translate(35397), Value = 0, Type = 0, Position = 0 };
            _listCombo.Add(selected);
            retorno[0] = selected.Description;
            for (int i = 0; i < RalnoRa.Utils.GlobalVars.GlobalListDeliveryRegion.Count; i++)
            {
                selected = new ComboRegionStruct { Id = RalnoRa.Utils.GlobalVars.GlobalListDeliveryRegion[i].Id, Description = RalnoRa.Utils.GlobalVars.GlobalListDeliveryRegion[i].Description, Value = RalnoRa.Utils.GlobalVars.GlobalListDeliveryRegion[i].Value, Type = RalnoRa.Utils.GlobalVars.GlobalListDeliveryRegion[i].Type, Position = i + 1 };
                _listCombo.Add(selected);
                retorno[i + 1] = selected.Description;

                retorno[i + 1] += " - ";
                if (selected.Type == 0)
                {
                    retorno[i + 1] += selected.Value.ToString(RalnoRa.Utils.GlobalVars.GlobalActualCurrency.MaskCurrency(false, true));
                }
                else
                {
                    retorno[i + 1] += selected.Value.ToString("0") + "%";
                }

            }
            return retorno;
        }

        /// <summary>
        /// Maps the combo's active index back to a region Id through Position, and the placeholder
        /// maps to 0. With nothing selected (-1), List.Find on this struct list returns a default
        /// row, so the result is also 0.
        /// </summary>
        private int GetComboRegionValue()
        {
            int retorno = 0;
            if (_listCombo != null && _listCombo.Count > 0)
            {
                retorno = _listCombo.Find(l => l.Position == _comboRegion.Active).Id;
            }
            return retorno;
        }

        /// <summary>
        /// Selects the row whose region has this Id. An unknown Id makes Find return a default row
        /// with Position 0, which selects the placeholder.
        /// </summary>
        private void SetComboRegionValue(int ID)
        {
            if (_listCombo != null && _listCombo.Count > 0)
            {
                _comboRegion.Active = _listCombo.Find(l => l.Id == ID).Position;
            }
        }

        public override void FormButtonOK_Clicked(XDctrButtonWT button)
        {
            ActionButtonSave();
        }

        /// <summary>
        /// Runs the three duplicate checks first, and they look only at exact matches. If the user
        /// accepts one, that customer is loaded into the form and the save stops so the record can
        /// be reviewed. Otherwise client and address validation must both pass before ManageEntity
        /// writes everything and the dialog answers Ok and closes.
        /// </summary>
        private void ActionButtonSave()
        {

            if (ValidateBtShowExisting(_btShowExistingCPF, "Esse nif já existe.\nDeseja usar a ficha do cliente existente"))
            {
                return;
            }

            if (ValidateBtShowExisting(_btShowExistingPhone, "Esse nº de telefone já existe.\nDeseja usar a ficha do cliente existente"))
            {
                return;
            }

            if (ValidateBtShowExisting(_btShowExistingMobilePhone, "Esse nº de telemovel já existe.\nDeseja usar a ficha do cliente existente"))
            {
                return;
            }

            if (!ValidateFieldsClient())
            {
                return;
            }

            if (!ValidateFieldsAddress())
            {
                return;
            }

            ManageEntity();
            Respond(Gtk.ResponseType.Ok);
            Destroy();
        }
        /// <summary>
        /// An address counts as new when no entry in the customer's current AddressList has its Id,
        /// so this must run before ManageEntity replaces that list. Addresses in the deleted list
        /// are removed from storage afterwards.
        /// </summary>
        private void SaveExtraAddress(System.Collections.Generic.List<RalnoRa.Entities.EntityAddress> extraAddresses, System.Collections.Generic.List<RalnoRa.Entities.EntityAddress> extraAddressesDeleted)
        {
            var entityAddressProvider = new RalnoRa.Data.EntityAddressProvider();

            foreach (RalnoRa.Entities.EntityAddress address in extraAddresses)
            {
                var isNew = !_customer.AddressList.Exists(x => x.Id == address.Id);
                RalnoRa.Framework.DataOperationsManager.Save(entityAddressProvider, address, isNew);
            }

            foreach (RalnoRa.Entities.EntityAddress addressDeleted in extraAddressesDeleted)
            {
                RalnoRa.Framework.DataOperationsManager.Delete(entityAddressProvider, addressDeleted);
            }
        }

        /// <summary>
        /// SaveAddress first commits the shown address into _customerAddress so the last edits are
        /// kept. The primary address goes onto the customer through SetAddress and the rest go into
        /// AddressList; the extras are stored before the customer. A new customer gets fixed
        /// defaults and the country key at GetCountryPosition() of GetISO31661Alpha2() before the
        /// insert, while an existing one is updated. The saved customer is then added to the
        /// in-memory customer list.
        /// </summary>
        private void ManageEntity()
        {
            SaveAddress();

            _customer.Phone1 = _entryPhone.Text;
            _customer.MobilePhone1 = _entryMobile.Text;
            _customer.Name = ClearString(_entryName.Text);
            _customer.Obs = ClearString(_entryObs.Text);
            _customer.Vat = _entryCPF.Text;
            _customer.Email1 = _entryEmail.Text;

            var primaryAddress = _customerAddress.FirstOrDefault(x => x.PrimaryAddress);
            var extraAddresses = _customerAddress.Where(x => !x.PrimaryAddress).ToList();

            // Must come before AddressList is cleared below, because SaveExtraAddress reads that
            // list to choose between insert and update.
            SaveExtraAddress(extraAddresses, _customerAddressDeleted);

            _customer.SetAddress(primaryAddress);

            _customer.AddressList.Clear();
            _customer.AddressList.AddRange(extraAddresses);

            if (IsNewEntity())
            {
                _customer.HoldingTax = false;
                _customer.HoldingTaxType = 1;
                _customer.AlertMessage = false;
                _customer.ForbiddenDocuments = false;
                _customer.Inactive = false;
                _customer.DefaultPaymentMode = 1;
                _customer.CustomerCard = string.Empty;
                _customer.Country = RalnoRa.Utils.Localization.GetISO31661Alpha2().Keys.ElementAtOrDefault(RalnoRa.Utils.Localization.GetCountryPosition());
                RalnoRa.Framework.DataOperationsManager.Save(_entityProvider, _customer, true);
            }
            else
            {
                RalnoRa.Framework.DataOperationsManager.Save(_entityProvider, _customer, false);
            }
            RalnoRa.Utils.GlobalVars.AddEntityToMemory(_customer);
        }

        /// <summary>
        /// Cancel closes without saving. Storage writes happen only in ManageEntity.
        /// </summary>
        public override void FormButtonExit_Clicked(XDctrButtonWT button)
        {
            Respond(Gtk.ResponseType.Cancel);
            Destroy();
        }

        /// <summary>
        /// Works only from position 2 onwards. The shown address must pass validation and is
        /// written back before the pager moves, so an invalid address blocks navigation.
        /// </summary>
        private void OnButtonBackClicked(XDctrButtonWT button)
        {
            if (_controlIni > 1)
            {
                if (!ValidateFieldsAddress())
                {
                    return;
                }

                SaveAddress();

                _controlIni--;
                UpdateAddress();
            }
        }

        /// <summary>
        /// Stops at the last address, e.g. at 3 / 3 nothing happens.
        /// </summary>
        private void OnButtonNextClicked(XDctrButtonWT button)
        {
            if (_controlIni < _customerAddress.Count)
            {
                if (!ValidateFieldsAddress())
                {
                    return;
                }

                SaveAddress();

                _controlIni++;
                UpdateAddress();
            }
        }

        /// <summary>
        /// With addresses present, the shown one is validated and saved, and SaveAddress also
        /// appends a blank address because _isNewAddress is set. The pager then jumps to that
        /// address, e.g. 2 / 3 becomes 4 / 4, and the entries are cleared with the default region
        /// selected. With no addresses the entries are only cleared.
        /// </summary>
        private void OnButtonNewAddressClicked(XDctrButtonWT button)
        {
            if (_customerAddress.Count != 0)
            {
                if (!ValidateFieldsAddress())
                {
                    return;
                }

                _isNewAddress = true;

                SaveAddress();

                _controlFin++;
                _controlIni = _controlFin;
                _labelNavegation.Text = "  " + _controlIni + " / " + _controlFin + "  ";
                _entryAddress.Text = "";
                _entryNumber.Text = "";
                _entryNeighborhood.Text = "";
                _entryComplement.Text = "";
                _entryCity.Text = "";
                _entryPostalCode.Text = "";
                _entryReference.Text = "";
                _entryAddress.GrabFocus();

                _comboRegion.Active = _listCombo.IndexOf(_listCombo.FirstOrDefault(x => x.Id == _deliveryConfiguration.DefaultDeliveryRegion));
            }
            else
            {
                UpdateAddress();
            }

            SetupNewAndDeleteButtons();
        }

        /// <summary>
        /// The shown address is saved before the confirmation, so its edits stay in the list even
        /// if the user declines. After a deletion the pager shrinks: deleting 3 of 3 leaves 2 / 2,
        /// and deleting 1 of 3 leaves 1 / 2.
        /// </summary>
        private void OnButtonDeleteAddressClicked(XDctrButtonWT button)
        {
            // With no addresses the form is only cleared and the buttons refreshed.
            if (_customerAddress.Count == 0)
            {
                UpdateAddress();
                SetupNewAndDeleteButtons();
                return;
            }

            SaveAddress();

            if (MessageDG.ShowQuestionYesNo(this, RalnoRa.Utils.Localization.Language.Translate(12103), RalnoRa.Utils.Localization.Language.Translate(42520)) != MessageDG.MessageResponse.Yes)
            {
                return;
            }

            if (_controlIni <= _customerAddress.Count)
            {
                DeleteAddressAtCurrentIndex();
            }

            _controlFin = _customerAddress.Count == 0 ? 1 : _controlFin - 1;
            _controlIni = _controlIni >= 1 && _controlIni <= _controlFin ? _controlIni : _controlIni - 1;

            UpdateAddress();
            SetupNewAndDeleteButtons();
        }

        /// <summary>
        /// Removing the primary address promotes whatever is now at index 0. For a saved customer
        /// the removed address is also queued in _customerAddressDeleted for ManageEntity; for a
        /// new one it is only dropped from the list.
        /// </summary>
        private void DeleteAddressAtCurrentIndex()
        {
            RalnoRa.Entities.EntityAddress currentAddress = _customerAddress[_controlIni - 1];

            if (!currentAddress.PrimaryAddress)
            {
                if (!IsNewEntity())
                {
                    _customerAddressDeleted.Add(currentAddress);
                }
                _customerAddress.Remove(currentAddress);
            }
            else
            {
                _customerAddress.Remove(currentAddress);

                if (_customerAddress.Count > 0)
                {
                    // Update a new primary address if there's any
                    _customerAddress[0].PrimaryAddress = true;
                }

                if (!IsNewEntity())
                {
                    _customerAddressDeleted.Add(currentAddress);
                }
            }
        }

        /// <summary>
        /// After the region dialog closes with Close, the combo rows are rebuilt. Old rows are
        /// removed first, counted by the old _listCombo, because LoadCombo replaces that list.
        /// LoadCombo then refreshes _listCombo, and each row's text is appended in the "description
        /// - value" form. The region with the highest Id is selected last.
        /// </summary>
        private void OnAddRegionClicked(XDctrButtonWT button)
        {
            var dlg = new DeliveryRegionUI(string.Empty, this, Gtk.DialogFlags.DestroyWithParent);
            if (dlg.Run() == (int)Gtk.ResponseType.Close)
            {
                for (int i = 0; i < _listCombo.Count; i++)
                {
                    _comboRegion.RemoveText(0);
                }

                LoadCombo();

                for (int i = 0; i < _listCombo.Count; i++)
                {
                    _comboRegion.AppendText(_listCombo[i].Description + " - " + (_listCombo[i].Type == 0 ? _listCombo[i].Value.ToString(RalnoRa.Utils.GlobalVars.GlobalActualCurrency.MaskCurrency(false, true)) : _listCombo[i].Value.ToString("0") + "%"));
                }
                _comboRegion.ShowAll();
                if (RalnoRa.Utils.GlobalVars.GlobalListDeliveryRegion.Count > 0)
                {
                    SetComboRegionValue(RalnoRa.Utils.GlobalVars.GlobalListDeliveryRegion.Max(l => l.Id));
                }
            }
        }

        /// <summary>
        /// Selects the first row whose upper-cased description contains the cleaned, upper-cased
        /// neighborhood; e.g. "lake" becomes "LAKE" and matches "Lakeside". With no match the
        /// region stays as it was. Postal code lookups also call it, passing null arguments.
        /// </summary>
        private void OnNeighborFocusOut(object o, Gtk.FocusOutEventArgs args)
        {
            if (!string.IsNullOrEmpty(_entryNeighborhood.Text))
            {
                string neighbor = ClearString(_entryNeighborhood.Text);
                var lisTemp = _listCombo.FindAll(l => l.Description.ToUpper().Contains(neighbor));
                if (lisTemp != null && lisTemp.Count > 0)
                {
                    _comboRegion.Active = lisTemp[0].Position;
                }
            }
        }

        /// <summary>
        /// Shows the address at the pager position. With an empty list the entries are cleared but
        /// the region selection is kept.
        /// </summary>
        private void UpdateAddress()
        {
            _labelNavegation.Text = "  " + _controlIni + " / " + _controlFin + "  ";
            if (_customerAddress.Count == 0)
            {
                _entryAddress.Text = "";
                _entryNumber.Text = "";
                _entryNeighborhood.Text = "";
                _entryComplement.Text = "";
                _entryCity.Text = "";
                _entryPostalCode.Text = "";
                _entryReference.Text = "";
            }
            else
            {
                _entryAddress.Text = _customerAddress[_controlIni - 1].Address;
                _entryNumber.Text = _customerAddress[_controlIni - 1].PortNumber?.ToString();
                _entryNeighborhood.Text = _customerAddress[_controlIni - 1].Neighborhood;
                _entryComplement.Text = _customerAddress[_controlIni - 1].Complement;
                _entryCity.Text = _customerAddress[_controlIni - 1].City;
                _entryPostalCode.Text = _customerAddress[_controlIni - 1].PostalCode;
                _entryReference.Text = _customerAddress[_controlIni - 1].Reference;
                SetComboRegionValue(_customerAddress[_controlIni - 1].DeliveryRegionId);

            }
        }

        /// <summary>
        /// Writes the address rows into _customerAddress[_controlIni - 1]. First, an address is
        /// appended in two cases: an empty list makes the form the first, primary address, and a
        /// set _isNewAddress adds a blank non-primary address for the slot the pager opens next.
        /// The empty case relies on _controlIni being 1 whenever the list is empty. The configured
        /// address type is used unless it is -1, which maps to 99.
        /// </summary>
        private void SaveAddress()
        {
            var isNewHolder = !_customerAddress.Any();
            int configAddressType = _deliveryConfiguration.IdAddressType == -1 ? 99 : _deliveryConfiguration.IdAddressType;

            if (isNewHolder || _isNewAddress)
            {
                var entityAddress =
                    new RalnoRa.Entities.EntityAddress
                    {
                        EntityKeyId = _customer?.KeyId,
                    };

                if (!isNewHolder)
                {
                    entityAddress.PrimaryAddress = isNewHolder;
                }
                else
                {
                    entityAddress.Address = ClearString(_entryAddress.Text);
                    entityAddress.PortNumber = ClearString(_entryNumber.Text);
                    entityAddress.Neighborhood = ClearString(_entryNeighborhood.Text);
                    entityAddress.Complement = ClearString(_entryComplement.Text);
                    entityAddress.City = ClearString(_entryCity.Text);
                    entityAddress.PostalCode = _entryPostalCode.Text;
                    entityAddress.Reference = ClearString(_entryReference.Text);
                    entityAddress.DeliveryRegionId = GetComboRegionValue();
                    entityAddress.AddressType = configAddressType;
                    entityAddress.PrimaryAddress = isNewHolder;
                }

                _customerAddress.Add(entityAddress);
                _isNewAddress = false;
            }

            {
                // When _isNewAddress was set, _controlIni still points at the address being left.
                // The form is written into that address, not into the blank one just appended.
                var entityAddress = _customerAddress[_controlIni - 1];
                entityAddress.Address = ClearString(_entryAddress.Text);
                entityAddress.PortNumber = ClearString(_entryNumber.Text);
                entityAddress.Neighborhood = ClearString(_entryNeighborhood.Text);
                entityAddress.Complement = ClearString(_entryComplement.Text);
                entityAddress.City = ClearString(_entryCity.Text);
                entityAddress.PostalCode = _entryPostalCode.Text;
                entityAddress.Reference = ClearString(_entryReference.Text);
                entityAddress.DeliveryRegionId = GetComboRegionValue();
                entityAddress.AddressType = configAddressType;
            }
        }

        /// <summary>
        /// Phone and name are required. The VAT number is optional, but when present it must pass
        /// validation for the client's country code. Only the first failure is reported.
        /// </summary>
        private bool ValidateFieldsClient()
        {
            if (string.IsNullOrEmpty(_entryPhone.Text))
            {
                MessageDG.ShowExclamation(this, RalnoRa.Utils.Localization.Language.Translate(14317), RalnoRa.Utils.Localization.Language.Translate(20154));
                return false;
            }

            if (string.IsNullOrEmpty(_entryName.Text))
            {
                MessageDG.ShowExclamation(this, RalnoRa.Utils.Localization.Language.Translate(14317), RalnoRa.Utils.Localization.Language.Translate(20146));
                return false;
            }

            if (!string.IsNullOrEmpty(_entryCPF.Text))
            {
                string countryCode = RalnoRa.Utils.Localization.GetCountryCode(RalnoRa.Utils.SolroMex.ClientCountryCode);
                if (!RalnoRa.Utils.FunctionValidation.ValidateVat(_entryCPF.Text, countryCode))
                {
                    MessageDG.ShowExclamation(this, RalnoRa.Utils.Localization.Language.Translate(32290), RalnoRa.Utils.Localization.Language.Translate(20147));
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Street and number are required, and the number must parse as an int, so "12A" is
        /// refused. When the configuration forces a delivery region, the placeholder row at index 0
        /// is refused as well.
        /// </summary>
        private bool ValidateFieldsAddress()
        {
            if (string.IsNullOrEmpty(_entryAddress.Text))
            {
                MessageDG.ShowExclamation(this, RalnoRa.Utils.Localization.Language.Translate(14317), RalnoRa.Utils.Localization.Language.Translate(4302) + " " + RalnoRa.Utils.Localization.Language.Translate(14317));
                return false;
            }

            if (string.IsNullOrEmpty(_entryNumber.Text))
            {
                MessageDG.ShowExclamation(this, RalnoRa.Utils.Localization.Language.Translate(14317), RalnoRa.Utils.Localization.Language.Translate(4300) + " " + RalnoRa.Utils.Localization.Language.Translate(14317));
                return false;
            }
            int portNumber;
            if (!int.TryParse(_entryNumber.Text, out portNumber))
            {
                MessageDG.ShowExclamation(this, RalnoRa.Utils.Localization.Language.Translate(63), RalnoRa.Utils.Localization.Language.Translate(20424));
                return false;
            }

            if (_deliveryConfiguration.ForceUseDeliveryRegion && _comboRegion.Active == 0)
            {
                MessageDG.ShowExclamation(this, RalnoRa.Utils.Localization.Language.Translate(63), RalnoRa.Utils.Localization.Language.Translate(46593));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gives "" for null or empty input, otherwise the cleaned text in upper case. Names, notes
        /// and most address parts are stored through this; phone, VAT, email and postal code are
        /// not.
        /// </summary>
        private string ClearString(string strToClear)
        {
            if (string.IsNullOrEmpty(strToClear))
            {
                return "";
            }

            return RalnoRa.Utils.StringUtils.GetClearString(strToClear).ToUpper();
        }

        /// <summary>
        /// Unhooks itself so this entry point searches only on first draw. Later checks come from
        /// key releases and from ValidateBtShowExisting.
        /// </summary>
        private void ValidateBtShowExistingPhoneVisibility(object o, EventArgs args)
        {
            _btShowExistingPhone.ebBackground.ExposeEvent -= ValidateBtShowExistingPhoneVisibility;
            ValidateBtShowExistingPhoneVisibility();
        }

        /// <summary>
        /// Matching is by substring, so typing "912" lists every customer whose phone contains
        /// "912". The exact-match list is stored separately so save can ask only about identical
        /// numbers. Nothing is searched once an existing customer is loaded.
        /// </summary>
        private bool ValidateBtShowExistingPhoneVisibility()
        {
            System.Collections.Generic.List<RalnoRa.Entities.Entity> existingEntities = null;

            if (IsNewEntity() && !string.IsNullOrEmpty(_entryPhone.Text))
            {
                existingEntities = RalnoRa.Utils.GlobalVars.GlobalListEntity.Where(x => !string.IsNullOrEmpty(x.Phone1) && x.Phone1.Contains(_entryPhone.Text)).ToList();
            }

            // A null list makes the comparison false, which hides the button.
            _btShowExistingPhone.Visible = existingEntities?.Count > 0;
            _btShowExistingPhoneDummie.Visible = !_btShowExistingPhone.Visible;
            // Both lists are stored on the button, which is where ValidateBtShowExisting reads
            // them. For a saved customer both are null.
            _btShowExistingPhone.Data["ExistingEntities"] = existingEntities;
            _btShowExistingPhone.Data["ExistingEntitiesFullMatch"] = existingEntities?.Where(x => !string.IsNullOrEmpty(x.Phone1) && x.Phone1.Equals(_entryPhone.Text)).ToList();

            return _btShowExistingPhone.Visible;
        }

        private void ValidateBtShowExistingMobilePhoneVisibility(object o, EventArgs args)
        {
            _btShowExistingMobilePhone.ebBackground.ExposeEvent -= ValidateBtShowExistingMobilePhoneVisibility;
            ValidateBtShowExistingMobilePhoneVisibility();
        }

        /// <summary>
        /// Same search as for the phone, on MobilePhone1, but no placeholder takes the hidden
        /// button's place.
        /// </summary>
        private bool ValidateBtShowExistingMobilePhoneVisibility()
        {
            System.Collections.Generic.List<RalnoRa.Entities.Entity> existingEntities = null;

            if (IsNewEntity() && !string.IsNullOrEmpty(_entryMobile.Text))
            {
                existingEntities = RalnoRa.Utils.GlobalVars.GlobalListEntity.Where(x => !string.IsNullOrEmpty(x.MobilePhone1) && x.MobilePhone1.Contains(_entryMobile.Text)).ToList();
            }

            _btShowExistingMobilePhone.Visible = existingEntities?.Count > 0;
            _btShowExistingMobilePhone.Data["ExistingEntities"] = existingEntities;
            _btShowExistingMobilePhone.Data["ExistingEntitiesFullMatch"] = existingEntities?.Where(x => !string.IsNullOrEmpty(x.MobilePhone1) && x.MobilePhone1.Equals(_entryMobile.Text)).ToList();

            return _btShowExistingMobilePhone.Visible;
        }

        private void ValidateBtShowExistingCPFVisibility(object o, EventArgs args)
        {
            _btShowExistingCPF.ebBackground.ExposeEvent -= ValidateBtShowExistingCPFVisibility;
            ValidateBtShowExistingCPFVisibility();
        }

        /// <summary>
        /// Same search, on the VAT number.
        /// </summary>
        private bool ValidateBtShowExistingCPFVisibility()
        {
            System.Collections.Generic.List<RalnoRa.Entities.Entity> existingEntities = null;

            if (IsNewEntity() && !string.IsNullOrEmpty(_entryCPF.Text))
            {
                existingEntities = RalnoRa.Utils.GlobalVars.GlobalListEntity.Where(x => !string.IsNullOrEmpty(x.Vat) && x.Vat.Contains(_entryCPF.Text)).ToList();
            }

            _btShowExistingCPF.Visible = existingEntities?.Count > 0;
            _btShowExistingCPF.Data["ExistingEntities"] = existingEntities;
            _btShowExistingCPF.Data["ExistingEntitiesFullMatch"] = existingEntities?.Where(x => !string.IsNullOrEmpty(x.Vat) && x.Vat.Equals(_entryCPF.Text)).ToList();

            return _btShowExistingCPF.Visible;
        }

        /// <summary>
        /// Works in two modes and does nothing for a saved customer or a hidden button. Without a
        /// message, from an eye button click, it opens the picker over all partial matches once and
        /// returns false if nothing is picked. With a message, from the save, only exact matches
        /// count: each Yes takes a single match directly or opens the picker for several, and a
        /// cancelled picker asks again. No ends the check with false. Picking a customer loads it
        /// and its full address list and returns true.
        /// </summary>
        private bool ValidateBtShowExisting(XDctrButtonWT button, string message = null)
        {
            if (IsNewEntity() && button.Visible && button.Data["ExistingEntities"] != null && button.Data["ExistingEntities"] is System.Collections.Generic.List<RalnoRa.Entities.Entity>)
            {
                if (string.IsNullOrEmpty(message) || (button.Data["ExistingEntitiesFullMatch"] != null && button.Data["ExistingEntitiesFullMatch"] is System.Collections.Generic.List<RalnoRa.Entities.Entity>))
                {
                    var existingEntities = string.IsNullOrEmpty(message) ? (System.Collections.Generic.List<RalnoRa.Entities.Entity>)button.Data["ExistingEntities"] : (System.Collections.Generic.List<RalnoRa.Entities.Entity>)button.Data["ExistingEntitiesFullMatch"];

                    // Checking Count here covers an empty exact-match list: typing "912" when only
                    // "9123" exists shows the button, but the save asks nothing.
                    while (existingEntities.Count > 0 && (string.IsNullOrEmpty(message) || MessageDG.ShowQuestionYesNo(this, "Atenção", message) == MessageDG.MessageResponse.Yes))
                    {
                        // The loop needs at least one entry, so Count <= 1 means exactly one.
                        // Without a message the picker is used even for a single match.
                        RalnoRa.Entities.Entity entity = existingEntities.Count <= 1 && !string.IsNullOrEmpty(message) ? existingEntities[0] : new QuickListSearchUI<RalnoRa.Entities.Entity>(
                            this,
                            existingEntities,
                            QuickSearchTypes.Customers,
                            800,
                            600
                        ).GetSelectedItem();

                        if (entity != null)
                        {
                            _customer = entity;
                            _customerAddress = entity.AllAddressList;

                            LoadData();

                            // When the picked customer's Id is not 0, IsNewEntity is false, so
                            // these re-runs clear the stored match lists and hide the eye buttons.
                            ValidateBtShowExistingPhoneVisibility();
                            ValidateBtShowExistingMobilePhoneVisibility();
                            ValidateBtShowExistingCPFVisibility();

                            return true;
                        }

                        if (string.IsNullOrEmpty(message)) // condição necessária para Modal Message não ficar no loop caso o usuario clique em No
                        {
                            return false;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// A customer counts as new while its Id is 0, even though InitializeCustomerData already
        /// gave it a KeyId. A null customer also counts as new.
        /// </summary>
        private bool IsNewEntity()
        {
            return _customer is null || _customer?.Id is 0;
        }

        /// <summary>
        /// One combo row. Id is the region's Id (0 for the placeholder), Position is its combo
        /// index, and Type selects how Value is displayed: 0 as currency, otherwise as a
        /// percentage. Because it is a struct, a failed List.Find returns a default row rather than
        /// null.
        /// </summary>
        private struct ComboRegionStruct
        {
            public int Id { get; set; }
            public string Description { get; set; }
            public decimal Value { get; set; }
            public int Type { get; set; }
            public int Position { get; set; }
        }
    }
}
