/*
 * Fills the invoice header in BoardInvoiceDetails with the values later steps read. These are the
 * number and series from the counter, a signature hash built from the hash stored on the counter,
 * the document type's flows, terminal, session and shift, the table, the customer, the dates and
 * the payment type. Setup must run first, because it pulls the four shared property objects from
 * the engine by type, and Execute only writes into them. Execute calls
 * DocumentHeaderBO.ValidateDocumentSerieId before writing any field. It returns the default
 * success response, so any failure leaves as an exception from one of the calls it makes.
 */
using System;
using RalnoRa.Entities;
using RalnoRa.GC.Widgets;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    /// <summary>
    /// Sets up the invoice header general properties.
    /// </summary>
    public class SetupInvoiceHeaderGeneralProperties : IInvoiceStep
    {
        /// <summary>
        /// Source of the number, series id, stored signature hash and description holders written
        /// onto the header.
        /// </summary>
        private XRest.LR_Entity.InvoiceGeneration.InvoiceCounterProperties _counter;
        /// <summary>
        /// Holds the InvoiceHeader that this step writes into.
        /// </summary>
        private XRest.LR_Entity.InvoiceGeneration.BoardInvoiceDetails _invoiceDetails;
        private XRestInvoiceProperties _properties;
        private XConfigProperties _xconfig;

        public string Identifier
        {
            get { return "SetupInvoiceHeaderGeneralProperties"; }
        }

        /// <summary>
        /// Pulls the shared property objects from the engine by type. Execute uses all four without
        /// null checks, so it must not run before Setup.
        /// </summary>
        public void Setup(IInvoicingEngine context)
        {
            _properties = context.GetProperties<XRestInvoiceProperties>();
            _invoiceDetails = context.GetProperties<XRest.LR_Entity.InvoiceGeneration.BoardInvoiceDetails>();
            _xconfig = context.GetProperties<XRest.LR_Entity.InvoiceGeneration.XConfigProperties>();
            _counter = context.GetProperties<XRest.LR_Entity.InvoiceGeneration.InvoiceCounterProperties>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var response = InvoicingEngineResponses.DefaultSuccess();

            //Verificar se o tipo de documento e a serie estão ativos.
            new RalnoRa.Business.DocumentHeaderBO(_properties.DbContext).ValidateDocumentSerieId(_counter.Counter, _invoiceDetails.InvoiceHeader, _properties.DocumentType, _properties.DocumentSeries);

            // Number and series id come from the counter, not from the document series. The
            // signature hash below signs this Number, so these two assignments must stay before
            // it.
            _invoiceDetails.InvoiceHeader.DocumentSeriesId = _counter.Counter.DocumentSeriesId;
            _invoiceDetails.InvoiceHeader.Number = _counter.Counter.Counter;
            //Assinatura digital: criação da assinatura do documento e de seu status atual
            var oSalesSeries = _properties.DocumentSeries.Id.ToString();
            // By default the signature uses the document type key and the series id as text. For
            // example, key FT with series id 7 gives type FT and series "7".
            var oInvoiceType = _properties.DocumentType.KeyId;
            // Only when ClientCountryCode equals 244 does the signature take InvoiceType as its
            // type and use the key followed by the id as its series (FT and 7 give "FT7").
            if (SolroMex.ClientCountryCode == 244)
            {
                oInvoiceType = _properties.DocumentType.InvoiceType;
                oSalesSeries = _properties.DocumentType.KeyId + _properties.DocumentSeries.Id.ToString();
            }
            // The hash covers creation date, OS date, number, the total divided by CurrencyRate
            // and the hash held on the counter. A total of 24.60 at rate 2 signs 12.30, and a
            // CurrencyRate of zero makes the division throw.
            _invoiceDetails.InvoiceHeader.SignatureHashPT = XDCrypt.GetInstance().GetSignatureHash(_invoiceDetails.InvoiceHeader.CreationDate,
                                                                                                   _invoiceDetails.InvoiceHeader.OsDate,
                                                                                                   _invoiceDetails.InvoiceHeader.Number,
                                                                                                   (_invoiceDetails.InvoiceHeader.Total / _invoiceDetails.InvoiceHeader.CurrencyRate),
                                                                                                   _counter.Counter.SignatureHashPT, oInvoiceType, oSalesSeries, 0.52931M);
            // The stamp is computed from the SignatureHashPT just assigned, so these lines must
            // follow the hash line.
            _invoiceDetails.InvoiceHeader.SignatureVersionPT = XDCrypt.GetInstance().GetKeyVersion();
            _invoiceDetails.InvoiceHeader.SignatureStampPT = XDCrypt.GetInstance().GetSignatureStamp(_invoiceDetails.InvoiceHeader.SignatureHashPT);
            _invoiceDetails.InvoiceHeader.InvoiceType = _properties.DocumentType.InvoiceType;
            _invoiceDetails.InvoiceHeader.DocumentKeyId = _properties.DocumentType.KeyId;
            _invoiceDetails.InvoiceHeader.CashierFlow = _properties.DocumentType.CashierFlow;
            _invoiceDetails.InvoiceHeader.CheckingAccountFlow = _properties.DocumentType.CheckingAccountFlow;
            // Terminal and shop come from the terminal's ini configuration, while session and
            // shift come from the XConfig object.
            _invoiceDetails.InvoiceHeader.Terminal = RalnoRa.Utils.IniFile.Terminal;
            _invoiceDetails.InvoiceHeader.Session = _xconfig.Object.Session;
            _invoiceDetails.InvoiceHeader.Shift = _xconfig.Object.Shift;
            // The board id is stored as the sale zone area object, and the number of persons below
            // comes from the same board.
            _invoiceDetails.InvoiceHeader.SaleZoneAreaObjectId = _properties.Board.Id;
            _invoiceDetails.InvoiceHeader.IdShop = IniFile.TerminalConfiguration.IdShop;

            _invoiceDetails.InvoiceHeader.NumberPersons = _properties.Board.NumberPersons;

            _invoiceDetails.InvoiceHeader.DocumentTypeId = _properties.DocumentType.Id;
            _invoiceDetails.InvoiceHeader.DocumentTypeDescriptionHolder = _counter.Counter.DocumentDescriptionHolder;
            // DocumentKeyId was already set from the document type above. This later assignment
            // replaces it with the counter's short description holder, and that is the value the
            // header keeps.
            _invoiceDetails.InvoiceHeader.DocumentKeyId = _counter.Counter.DocumentShortDescriptionHolder;
            _invoiceDetails.InvoiceHeader.SerieId = _properties.DocumentSeries.Id;
            // The due date is never earlier than creation. A global due date two days before
            // CreationDate yields CreationDate, and one three days after it is kept as is.
            _invoiceDetails.InvoiceHeader.DueDate = (GlobalVars.DueDateInvoice < _invoiceDetails.InvoiceHeader.CreationDate) ? _invoiceDetails.InvoiceHeader.CreationDate : GlobalVars.DueDateInvoice;
            // The unload date is computed from both the creation date and the load date just set,
            // so the load date line must run first.
            _invoiceDetails.InvoiceHeader.LoadPlaceDate = GlobalVars.GetLoadPlaceDate(_invoiceDetails.InvoiceHeader.CreationDate);
            _invoiceDetails.InvoiceHeader.UnloadPlaceDate = GlobalVars.GetUnloadPlaceDate(_invoiceDetails.InvoiceHeader.CreationDate, _invoiceDetails.InvoiceHeader.LoadPlaceDate);
            _invoiceDetails.InvoiceHeader.LoadPlaceDescription = GlobalVars.LoadPlaceDescription;
            _invoiceDetails.InvoiceHeader.CarrierDescription = GlobalVars.CarrierDescription;
            _invoiceDetails.InvoiceHeader.UnloadPlaceDescription = GlobalVars.UnloadPlaceDescription;
            // The same user and the same moment are recorded for creation and close.
            _invoiceDetails.InvoiceHeader.CreationUserId = _properties.User.Id;
            _invoiceDetails.InvoiceHeader.CloseUserId = _properties.User.Id;
            _invoiceDetails.InvoiceHeader.CloseDate = _invoiceDetails.InvoiceHeader.CreationDate;
            _invoiceDetails.InvoiceHeader.EntityKeyId = _properties.Customer.KeyId;
            _invoiceDetails.InvoiceHeader.EntityDescription = _properties.Customer.Name;
            _invoiceDetails.InvoiceHeader.EntityAddress = _properties.Customer.Address;
            _invoiceDetails.InvoiceHeader.EntityPostalCode = _properties.Customer.PostalCode;
            _invoiceDetails.InvoiceHeader.EntityCity = _properties.Customer.City;
            _invoiceDetails.InvoiceHeader.EntityState = _properties.Customer.State;
            _invoiceDetails.InvoiceHeader.EntityVat = _properties.Customer.Vat;
            _invoiceDetails.InvoiceHeader.EntityCountry = _properties.Customer.Country;
            // Discount starts as the text "0", rounding as 0 and the customer count as 1, and the
            // document is marked neither a copy nor deleted.
            _invoiceDetails.InvoiceHeader.Discount = "0";
            _invoiceDetails.InvoiceHeader.RoundValue = 0;
            _invoiceDetails.InvoiceHeader.TotalCustomers = 1;
            _invoiceDetails.InvoiceHeader.DocumentCopy = false;
            _invoiceDetails.InvoiceHeader.Deleted = false;
            _invoiceDetails.InvoiceHeader.NumDocCX = IniFile.TerminalConfiguration.NumDocCX;
            //Aplicar Regras Fiscais
            _invoiceDetails.InvoiceHeader.TaxRegionId = (_properties.Customer.RegionId > 0) ? _properties.Customer.RegionId : _xconfig.Object.RegionId;
            //Fluxos de caixa
            _invoiceDetails.InvoiceHeader.PaymentType = _properties.PaymentTypeBE.Id;
            // SetupInvoicePaymentDetails matches payment lines against the PaymentType set above,
            // so this step needs to run before that one.
            _invoiceDetails.InvoiceHeader.PaymentModeId = _properties.PaymentModeId;
            //Atualizar header com relaçoes de fluxo de caixa
            _invoiceDetails.InvoiceHeader.PaymentTypeEntity = _properties.PaymentTypeBE;
            _invoiceDetails.InvoiceHeader.PublicRelationsId = _properties.Board.PublicRelationsId;

            // Only success is returned here. An exception from any call above leaves the header
            // partly filled.
            return response;
        }
    }
}
