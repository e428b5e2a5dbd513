using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Entities.TaxFree;
using RalnoRa.Framework;
using RalnoRa.GC.Utils;
using RalnoRa.Utils;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// The traveller's data of a TaxFree sale, asked before the TaxFree is issued (GlobalVars.TaxFreeSummaryRequest):
    /// the customer's residence, identification document, birth date, VAT number and address, with the sale's eligible
    /// lines and the VAT to refund. Accepted, the data is written to the document's customer and extra info.
    /// </summary>
    public partial class TaxFreeCustomerDataWindow : DXWindow
    {
        private readonly ItemTransactionDocument _document;
        private TaxFreeSummaryData _summaryData;

        public TaxFreeCustomerDataWindow(ItemTransactionDocument saleTransaction, ObservableCollection<SalesDocumentDetail> eligibleDetails, decimal totalRefund, TaxFreeSettings settings)
        {
            new DXToolWindow(this, new DXToolWindowStyle()
            {
                IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/account_book.png",
                IconPathType = UriKind.Absolute
            });

            InitializeComponent();

            _document = saleTransaction;
            Entity entity = saleTransaction.Entity;
            _summaryData = new TaxFreeSummaryData
            {
                CustomerName = entity?.Name,
                Address = entity?.Address,
                PostalCode = entity?.PostalCode,
                State = entity?.City,
                Country = entity?.Country,
                Vat = entity?.Vat,
                DocId = entity?.IdentificationNumber,
                DocCountry = entity?.IdentificationIssuerCountry,
                DateOfBirth = entity?.DateOfBirth ?? DateTime.MinValue
            };
            // The provider may fill in (or replace) the data before it is shown.
            if (TaxFreeManager.TaxFreeProvider != null)
            {
                if (settings != null && settings.ProviderSettings == null)
                {
                    IConfig providerSettings = TaxFreeManager.TaxFreeProvider.NewSettingsInstance();
                    new ConfigProvider().Get(providerSettings);
                    settings.ProviderSettings = providerSettings;
                }
                TaxFreeManager.TaxFreeProvider.InitializeSummaryData(settings, ref _summaryData);

                foreach (MenuButton option in TaxFreeManager.TaxFreeProvider.TaxFreeSummaryOptions ?? new System.Collections.Generic.List<MenuButton>())
                {
                    var button = new Button { Content = option.Caption, MinWidth = 75, Margin = new Thickness(0, 0, 6, 0) };
                    // The command reads the data as typed so far.
                    button.Click += (sender, e) => CommandBroker.Execute(option.CommandID);
                    uiProviderOptions.Children.Add(button);
                }
            }
            // A birth date not set (or more than 150 years back) is shown as today, as the POS does.
            if (_summaryData.DateOfBirth < DateTime.Now.AddYears(-150))
            {
                _summaryData.DateOfBirth = DateTime.Today;
            }

            uiCustomerCountry.ItemsSource = RalnoRa.Utils.Localization.FreeTaxCountryCodes;
            uiDocumentCountry.ItemsSource = RalnoRa.Utils.Localization.CountryCodes;
            // Without a country, the licensed client's country is proposed.
            string clientCountry = RalnoRa.Utils.Localization.CountryCodes.FirstOrDefault(x => x.PhonePrefix == SolroMex.ClientCountryCode.ToString())?.ISO_3166_1_ALPHA_2;
            if (string.IsNullOrEmpty(_summaryData.Country) && RalnoRa.Utils.Localization.FreeTaxCountryCodes.Any(x => x.ISO_3166_1_ALPHA_2 == clientCountry))
                _summaryData.Country = clientCountry;
            if (string.IsNullOrEmpty(_summaryData.DocCountry))
                _summaryData.DocCountry = clientCountry;

            uiEligibleDetails.ItemsSource = eligibleDetails;
            uiTotalRefund.Text = "IVA: " + totalRefund.ToString("N2");
            DataContext = _summaryData;
        }

        /// <summary>The first missing or wrong value, or an empty string when all are right.</summary>
        private string Validate()
        {
            if (string.IsNullOrEmpty(_summaryData.Country))
                return "País de residencia é obrigatório";
            if (string.IsNullOrWhiteSpace(_summaryData.CustomerName))
                return "O nome é obrigatório";
            if (string.IsNullOrWhiteSpace(_summaryData.DocId))
                return "A identificação é obrigatória";
            if (string.IsNullOrEmpty(_summaryData.DocCountry))
                return "País do documento é obrigatório";
            // Between 16 and 150 years old.
            if (_summaryData.DateOfBirth > DateTime.Now.AddYears(-16) || _summaryData.DateOfBirth < DateTime.Now.AddYears(-150))
                return "Tem de ser maior de 16 anos";
            // The VAT number is asked (and checked, against the licensed client's country) only for a Portuguese document.
            if (_summaryData.DocCountry == "PT")
            {
                if (string.IsNullOrWhiteSpace(_summaryData.Vat))
                    return "O nº de contribuinte é obrigatório";
                if (!FunctionValidation.ValidateVat(_summaryData.Vat.Trim(), RalnoRa.Utils.Localization.GetCountryCode(SolroMex.ClientCountryCode)))
                    return "O nº de contribuinte é inválido";
            }
            if (string.IsNullOrWhiteSpace(_summaryData.Address))
                return "A morada é obrigatória";
            if (string.IsNullOrEmpty(_summaryData.PostalCode))
                return "O código postal é obrigatório";
            if (string.IsNullOrEmpty(_summaryData.State))
                return "A localidade é obrigatória";
            return string.Empty;
        }

        private void uiApplyBt_Click(object sender, RoutedEventArgs e)
        {
            string message = Validate();
            if (!string.IsNullOrEmpty(message))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, RalnoRa.Utils.Localization.Language.Translate(63), message);
                return;
            }

            Entity entity = _document.Entity;
            if (entity != null)
            {
                entity.Country = _summaryData.Country;
                entity.IdentificationIssuerCountry = _summaryData.DocCountry;
                entity.IdentificationNumber = _summaryData.DocId.Trim();
                entity.DateOfBirth = _summaryData.DateOfBirth;
                entity.Name = _summaryData.CustomerName.Trim();
                entity.Vat = _summaryData.Vat?.Trim();
                entity.Address = _summaryData.Address;
                entity.City = _summaryData.State;
                entity.PostalCode = _summaryData.PostalCode;
            }
            if (_document.ExtraInfo == null)
                _document.ExtraInfo = new SalesDocumentExtraInfo();
            _document.ExtraInfo.InvoiceEntity = entity;
            _document.ExtraInfo.CustomerIdentificationNumber = _summaryData.DocId.Trim();
            _document.ExtraInfo.CustomerResidenceCountry = _summaryData.Country;
            _document.ExtraInfo.CustomerIdentificationIssuerCountry = _summaryData.DocCountry;

            DialogResult = true;
        }

        private void uiCancelBt_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
