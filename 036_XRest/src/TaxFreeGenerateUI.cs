/*
 * Shows a dialog that collects a traveller's identity, residence and address details for a
 * tax-free refund and lists the sale lines eligible for it. The constructor seeds a
 * TaxFreeSummaryData object from the Entity, lets the active tax-free provider adjust it, then
 * builds the widgets, fills the combos and copies the summary data into them through
 * RaiseProperties. The summary data and the widgets are synced both ways: PropertyChanged pushes
 * data into the form, and UpdateTaxFreeSummaryData pulls form values back, with
 * _ignorePropertyChangedEvents stopping the two from feeding each other. On OK the validated
 * values are written into the Entity and wrapped in ExtraInfo; the Response property tells the
 * caller whether OK or Cancel ended the dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Entities.TaxFree;
using RalnoRa.Framework;
using RalnoRa.GC.Widgets;
using RalnoRa.Utils;
using RalnoRa.Business;
using HollyLibrary;

namespace XRest
{
    public class TaxFreeGenerateUI : CommonFormUI
    {
        /// <summary>
        /// Stays null until FormButtonOK_Clicked passes validation, so a null ExtraInfo after the
        /// dialog closes means nothing was confirmed.
        /// </summary>
        private SalesDocumentExtraInfo _extraInfo;
        private readonly TaxFreeSummaryData _taxFreeSummaryData;
        private readonly Entity _entity;
        /// <summary>
        /// Set only while UpdateTaxFreeSummaryData copies widget values into the summary data, so
        /// that change notifications during the copy do not make RaiseProperties overwrite fields
        /// that have not been read yet.
        /// </summary>
        private bool _ignorePropertyChangedEvents;

        public SalesDocumentExtraInfo ExtraInfo
        {
            get { return _extraInfo; }
        }

        public TaxFreeGenerateUI(Window parentForm, Entity entity, List<Tuple<string, DocumentBodyBE>> eligibleProducts)
            : base(parentForm, 800, 600, "TaxFree", "TaxFree")
        {
            _entity = entity;
            if (eligibleProducts != null)
            {
                // Discount lines are dropped and each remaining body is cloned, so the grid shows
                // independent copies rather than the caller's objects; when the argument is null
                // the list stays null and the grid stays empty.
                _eligibleProducts = eligibleProducts.Where(n => n.Item2.ItemType != (int)RalnoRa.ItemTypes.Discount).Select(n => n.Item2.Clone()).ToList();
            }
            _taxFreeSummaryData = new TaxFreeSummaryData
            {
                CustomerName = entity.Name,
                Address = entity.Address,
                PostalCode = entity.PostalCode,
                State = entity.City,
                Country = entity.Country,
                Vat = entity.Vat,
                DocId = entity.IdentificationNumber,
                DocCountry = entity.IdentificationIssuerCountry,
                DateOfBirth = entity.DateOfBirth
            };
            var settings = new TaxFreeSettings();
            var prov = new ConfigProvider();
            prov.Get(settings);
            // Without a provider the summary data keeps only the values copied from the entity and
            // the settings loaded above go unused.
            if (TaxFreeManager.TaxFreeProvider != null)
            {
                IConfig providerSettings = TaxFreeManager.TaxFreeProvider.NewSettingsInstance();
                prov.Get(providerSettings);
                settings.ProviderSettings = providerSettings;
                // Passed by ref, so the provider may replace the summary instance; this is why the
                // PropertyChanged handler is attached only afterwards, to the final object.
                TaxFreeManager.TaxFreeProvider.InitializeSummaryData(settings, ref _taxFreeSummaryData);
            }
            // Attached after provider initialisation because RaiseProperties touches widgets that
            // do not exist until Build runs.
            _taxFreeSummaryData.PropertyChanged += (a, b) => { RaiseProperties(); };
            // Order matters: Build creates the widgets, Fill loads the combo entries, and only
            // then can RaiseProperties select combo indices that exist.
            Initialize(FormType.OkCancelForm, true);
            Build();
            Fill();
            RaiseProperties();
            ShowAll();
        }

        public void RaiseProperties()
        {
            // Returns early while UpdateTaxFreeSummaryData is copying form values into the summary
            // data.
            if (_ignorePropertyChangedEvents) return;
            if (!string.IsNullOrEmpty(_taxFreeSummaryData.Country))
            {
                // FindIndex gives -1 when the code is not in the list, which leaves the combo with
                // no selection and makes Validate reject the form.
                _cmbCustomerCountry.Active = Localization.FreeTaxCountryCodes.FindIndex(x => x.ISO_3166_1_ALPHA_2 == _taxFreeSummaryData.Country);
            }
            else
            {
                // With no stored country, the client's own country is chosen by matching its
                // numeric code against each entry's phone prefix.
                _cmbCustomerCountry.Active = Localization.FreeTaxCountryCodes.FindIndex(x => x.PhonePrefix == SolroMex.ClientCountryCode.ToString());
            }
            _txtName.Text = _taxFreeSummaryData.CustomerName ?? string.Empty;
            // Always resets to the first entry added in Fill.
            _cmbIdentification.Active = 0;
            _txtIdentification.Text = _taxFreeSummaryData.DocId;
            if (!string.IsNullOrEmpty(_taxFreeSummaryData.DocCountry))
            {
                _cmbDocumentCountry.Active = Localization.CountryCodes.FindIndex(x => x.ISO_3166_1_ALPHA_2 == _taxFreeSummaryData.DocCountry);
            }
            else
            {
                _cmbDocumentCountry.Active = Localization.CountryCodes.FindIndex(x => x.PhonePrefix == SolroMex.ClientCountryCode.ToString());
            }
            // An unset or implausible date more than 150 years back, such as DateTime.MinValue, is
            // shown as today instead.
            _cmbBirthDate.CurrentDate = _taxFreeSummaryData.DateOfBirth < DateTime.Now.AddYears(-150) ? DateTime.Now : _taxFreeSummaryData.DateOfBirth;
            _txtVat.Text = _taxFreeSummaryData.Vat;
            _tvAddress.Buffer.Text = _taxFreeSummaryData.Address;
            _txtPostalCode.Text = _taxFreeSummaryData.PostalCode;
            _txtState.Text = _taxFreeSummaryData.State;
            if (_eligibleProducts != null)
            {
                _grid.ModifyList(_eligibleProducts);
            }
        }

        private void Fill()
        {
            // Entries are appended in list order, so a combo's Active index is also the index into
            // FreeTaxCountryCodes or CountryCodes; Validate, the OK handler and
            // UpdateTaxFreeSummaryData all rely on this.
            foreach (CountryCodes countryCode in Localization.FreeTaxCountryCodes)
                _cmbCustomerCountry.AppendText(countryCode.Name);
            foreach (CountryCodes countryCode in Localization.CountryCodes)
                _cmbDocumentCountry.AppendText(countryCode.Name);
            _cmbIdentification.AppendText("Passaporte");
            _cmbIdentification.AppendText("Outro");
        }

        #region Build UI

        private void Build()
        {
            var vbox = new VBox();

            var hbox = new HBox();
            Label label = GetNewLabel("País Residência", 130, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            _cmbCustomerCountry = GetNewCombo(-1, true);
            _cmbCustomerCountry.WidthRequest = ViewUtils.scale(150);

            hbox.PackStart(label, false, false, 5);
            hbox.PackStart(_cmbCustomerCountry, false, false, 5);
            vbox.PackStart(hbox, false, false, 5);

            label = GetNewLabel("Nome", 130, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            _txtName = GetNewEntryText("", -1, 100, true);

            hbox = new HBox();
            hbox.PackStart(label, false, false, 5);
            hbox.PackStart(_txtName, true, true, 5);
            vbox.PackStart(hbox, false, true, 5);

            label = GetNewLabel("Doc. de Identificação", 130, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            _cmbIdentification = GetNewCombo(-1, true);
            _cmbIdentification.WidthRequest = ViewUtils.scale(150);
            _txtIdentification = GetNewEntryText(string.Empty, 150, 100, true);
            var label3 = GetNewLabel("País do Documento", 130, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            _cmbDocumentCountry = GetNewCombo(-1, true);
            _cmbDocumentCountry.WidthRequest = 150;

            hbox = new HBox();
            hbox.PackStart(label, false, false, 5);
            hbox.PackStart(_cmbIdentification, false, false, 5);
            hbox.PackStart(_txtIdentification, false, false, 5);

            hbox.PackEnd(_cmbDocumentCountry, false, false, 5);
            hbox.PackEnd(label3, false, false, 5);
            vbox.PackStart(hbox, false, false, 5);

            var label4 = GetNewLabel("Data de Nascimento", 130, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            _cmbBirthDate = new HDateEdit
            {
                DateTimeFormatType = DateTimeFormatTypeEnum.SQLDate,
                CustomFormat = "yyyy-MM-dd",
                WidthRequest = ViewUtils.scale(150)
            };
            var label1 = GetNewLabel("Contribuinte", 130, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            _txtVat = GetNewEntryText(string.Empty, 150, 100, true);

            hbox = new HBox();
            hbox.PackStart(label4, false, false, 5);
            hbox.PackStart(_cmbBirthDate, false, false, 5);

            hbox.PackEnd(_txtVat, false, false, 5);
            hbox.PackEnd(label1, false, false, 5);
            vbox.PackStart(hbox, false, false, 5);


            var label5 = GetNewLabel("Morada", 130, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            _tvAddress = new TextView();

            hbox = new HBox();
            hbox.PackStart(label5, false, false, 5);
            hbox.PackStart(_tvAddress, true, true, 5);
            vbox.PackStart(hbox, true, true, 5);

            var label2 = GetNewLabel("Código Postal", 130, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            _txtPostalCode = GetNewEntryText(string.Empty, 150, 100, true);

            var label6 = GetNewLabel("Localidade", 130, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            _txtState = GetNewEntryText(string.Empty, 150, 100, true);

            hbox = new HBox();
            hbox.PackStart(label2, false, false, 5);
            hbox.PackStart(_txtPostalCode, false, false, 5);

            hbox.PackEnd(_txtState, false, false, 5);
            hbox.PackEnd(label6, false, false, 5);
            vbox.PackStart(hbox, false, false, 5);

            // The refund total is the sum of TotalTaxAmount over the eligible lines, formatted
            // with two decimals, for example 1.5 and 2.25 give "3.75". It is worked out once here
            // and is not refreshed later.
            var expander = new Expander("Valor de Reembolso ( " + (_eligibleProducts != null ? _eligibleProducts.Sum(x => x.TotalTaxAmount).ToString("0.00") : 0.0000.ToString("0.00")) + " )") { Expanded = true };
            var columns = new[]
            {
                Localization.Language.Translate(33177) + ",ItemKeyId,right, 80",
                Localization.Language.Translate(33903) + ",ItemDescription,right,200",
                Localization.Language.Translate(33904) + ",Quantity,right",
                Localization.Language.Translate(33905) + ",NetPrice,right",
                Localization.Language.Translate(4090) + ",TotalNetAmount,left"
            };
            // Created empty; RaiseProperties loads the eligible products into it.
            _grid = new DataGridList<DocumentBodyBE>(new List<DocumentBodyBE>(), columns);
            expander.Add(_grid);
            expander.Activated += Expander_Activated;
            

            hbox = new HBox();
            hbox.PackStart(expander, true, true, 5);
            vbox.PackStart(hbox, true, true, 0);
            // The null-conditional chain skips the button area when there is no provider, no
            // option list or an empty one.
            if (TaxFreeManager.TaxFreeProvider?.TaxFreeSummaryOptions?.Count > 0)
            {
                var vBoxButtons = new VBox();
                Gtk.HBox hBoxTutton = new HBox();
                foreach (var button in TaxFreeManager.TaxFreeProvider.TaxFreeSummaryOptions)
                {
                    var xbutton = new XDctrButtonWT();
                    xbutton.Text = button.Caption;
                    // Copies the current form values into the summary data first, so the command
                    // runs against what the user has typed rather than the original entity values.
                    xbutton.Clicked += (a) =>
                    {
                        UpdateTaxFreeSummaryData();
                        CommandBroker.Execute(button.CommandID);
                    };
                    // Buttons are laid out three per row: a full row is packed before the fourth
                    // button starts a new one, so seven options give rows of 3, 3 and 1.
                    if (hBoxTutton.Children.Length == 3)
                    {
                        vBoxButtons.PackStart(hBoxTutton, true, true, 5);
                        hBoxTutton = new HBox();
                    }
                    hBoxTutton.PackStart(xbutton, true, true, 5);
                }
                // The last row, partly or fully filled, is packed after the loop because the loop
                // packs a row only when the next button arrives.
                var children = hBoxTutton.Children;
                if (children != null && children.Length > 0)
                {
                    vBoxButtons.PackStart(hBoxTutton);
                }
                vbox.PackStart(vBoxButtons, true, true, 5);
            }
            Content.Add(vbox);
        }

        #endregion

        #region Validations, Setters, Getters

        /// <summary>
        /// Checks run in a fixed order and return the first failing message; an empty string means
        /// the form is valid.
        /// </summary>
        private string Validate()
        {
            if (_cmbCustomerCountry.Active < 0)
                return "País de residencia é obrigatório";
            if (string.IsNullOrEmpty(_txtName.Text))
                return "O nome é obrigatório";
            if (string.IsNullOrEmpty(_txtIdentification.Text))
                return "A identificação é obrigatória";
            if (_cmbDocumentCountry.Active < 0)
                return "País do documento é obrigatório";
            // The birth date must be at least 16 years and at most 150 years before now, so
            // someone born ten years ago fails with the age message.
            if (_cmbBirthDate.CurrentDate > DateTime.Now.AddYears(-16) || _cmbBirthDate.CurrentDate < DateTime.Now.AddYears(-150))
                return "Tem de ser maior de 16 anos";
            // The contribuinte number is required and checked only when the document country is
            // PT; the check uses the client's country code.
            if (Localization.CountryCodes[_cmbDocumentCountry.Active].ISO_3166_1_ALPHA_2 == "PT")
            {
                if (string.IsNullOrEmpty(_txtVat.Text))
                    return "O nº de contribuinte é obrigatório";
                if (!FunctionValidation.ValidateVat(_txtVat.Text, Localization.GetCountryCode(SolroMex.ClientCountryCode)))
                    return "O nº de contribuinte é inválido";
            }
            // The address is trimmed for this check only, so an address of just spaces or newlines
            // is rejected, while a non-blank one is stored untrimmed.
            if (string.IsNullOrEmpty(_tvAddress.Buffer.Text.Trim()))
                return "A morada é obrigatória";
            if (string.IsNullOrEmpty(_txtPostalCode.Text))
                return "O código postal é obrigatório";
            if (string.IsNullOrEmpty(_txtState.Text))
                return "A localidade é obrigatória";
            return string.Empty;
        }

        public override void FormButtonOK_Clicked(XDctrButtonWT button)
        {
            // Nothing is written to the entity unless validation passes; on failure the dialog
            // stays open and shows the message.
            string validateMessage = Validate();
            if (string.IsNullOrEmpty(validateMessage))
            {
                // The entity given to the constructor is changed in place, so the caller sees the
                // new values even without reading ExtraInfo.
                _entity.Country = Localization.FreeTaxCountryCodes[_cmbCustomerCountry.Active].ISO_3166_1_ALPHA_2;
                _entity.IdentificationIssuerCountry = Localization.CountryCodes[_cmbDocumentCountry.Active].ISO_3166_1_ALPHA_2;
                _entity.IdentificationNumber = _txtIdentification.Text.Trim();
                _entity.DateOfBirth = _cmbBirthDate.CurrentDate;
                _entity.Name = _txtName.Text.Trim();
                _entity.Vat = _txtVat.Text.Trim();
                _entity.Address = _tvAddress.Buffer.Text;
                _entity.City = _txtState.Text;
                _entity.PostalCode = _txtPostalCode.Text;
                _extraInfo = new SalesDocumentExtraInfo
                {
                    InvoiceEntity = _entity,
                    CustomerIdentificationNumber = _txtIdentification.Text.Trim(),
                    CustomerResidenceCountry = Localization.FreeTaxCountryCodes[_cmbCustomerCountry.Active].ISO_3166_1_ALPHA_2,
                    CustomerIdentificationIssuerCountry = Localization.CountryCodes[_cmbDocumentCountry.Active].ISO_3166_1_ALPHA_2,
                };
                // Response is set before Destroy so the caller can tell a confirmed close from a
                // cancelled one.
                this.Response = MessageDG.MessageResponse.Ok;
                Destroy();
            }
            else
            {
                MessageDG.ShowExclamation(this, Localization.Language.Translate(63), validateMessage);
            }
        }

        public override void FormButtonExit_Clicked(XDctrButtonWT button) { 
            // Marks the close as cancelled, leaving ExtraInfo null and the entity unchanged.
            this.Response = MessageDG.MessageResponse.Cancel;
            base.FormButtonExit_Clicked(button);
        }
        #endregion

        private void Expander_Activated(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Copies the widget values back into the summary data, the reverse of RaiseProperties; it
        /// does not itself refresh the widgets afterwards.
        /// </summary>
        public void UpdateTaxFreeSummaryData()
        {
            try
            {
                _ignorePropertyChangedEvents = true;
                // With no selection the previous country is kept instead of indexing the list at
                // -1.
                if (_cmbCustomerCountry.Active >= 0)
                {
                    _taxFreeSummaryData.Country = Localization.FreeTaxCountryCodes[_cmbCustomerCountry.Active].ISO_3166_1_ALPHA_2;
                }

                if (_cmbDocumentCountry.Active >= 0)
                {
                    _taxFreeSummaryData.DocCountry = Localization.CountryCodes[_cmbDocumentCountry.Active].ISO_3166_1_ALPHA_2;
                }
                _taxFreeSummaryData.DocId = _txtIdentification.Text.Trim();
                _taxFreeSummaryData.CustomerName = _txtName.Text.Trim();
                _taxFreeSummaryData.Vat = _txtVat.Text.Trim();
                _taxFreeSummaryData.Address = _tvAddress.Buffer.Text;
                _taxFreeSummaryData.State = _txtState.Text;
                _taxFreeSummaryData.PostalCode = _txtPostalCode.Text;
                _taxFreeSummaryData.DateOfBirth = _cmbBirthDate.CurrentDate;
            }
            catch (Exception ex)
            {
                // Errors are shown to the user and swallowed, so the flag reset after this block
                // still runs.
                MessageDG.ShowExclamation(this, Localization.Language.Translate(63), ex.ToString());
            }
            // Cleared outside the try so that later PropertyChanged notifications refresh the form
            // again even if the copy failed.
            _ignorePropertyChangedEvents = false;
        }

        private Gtk.ComboBox _cmbCustomerCountry;
        private EntryXD _txtName;
        private ComboBox _cmbIdentification;
        private EntryXD _txtIdentification;
        private ComboBox _cmbDocumentCountry;
        private HDateEdit _cmbBirthDate;
        private EntryXD _txtVat;
        private TextView _tvAddress;
        private EntryXD _txtPostalCode;
        private EntryXD _txtState;
        private DataGridList<DocumentBodyBE> _grid;
        /// <summary>
        /// Null when the constructor received no product list; otherwise the filtered clones shown
        /// in the grid and summed in the refund header.
        /// </summary>
        private readonly List<DocumentBodyBE> _eligibleProducts;
    }
}
