/*
 * Checks a sale document before it is issued and, when its net total passes the document type's
 * limits, either switches to a replacement document type and asks for a retry, or stops the run so
 * the operator can supply customer data. Setup reads the invoice properties, board details and
 * configuration from the engine context, and Execute uses them without null checks, so Setup must
 * run first. Execute runs its checks in a fixed order: banned types, note references, transport
 * places, the value limit, then the full-data and tax-number limits. Blocking failures throw,
 * cases that need operator input return a stop-without-error response, and a clean pass returns
 * the default success.
 */
using System;
using System.Linq;
using Gtk;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Business;
using RalnoRa.Utils;
using static RalnoRa.Utils.Extensions;
using RalnoRa.Utils.Exceptions;
using static RalnoRa.Utils.Localization;
using RalnoRa.Framework;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class CheckDocumentLimitsAndReplacement : IInvoiceStep
    {
        XRestInvoiceProperties _properties;
        BoardInvoiceDetails _invoiceDetails;
        XConfigBE _xConfigBe;

        public string Identifier
        {
            get { return "CheckDocumentLimitsAndReplacement"; }
        }

        public void Setup(IInvoicingEngine context)
        {
            _properties = context.GetProperties<XRestInvoiceProperties>();
            _invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
            _xConfigBe = context.GetProperties<XConfigProperties>().Object;
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var response = InvoicingEngineResponses.DefaultSuccess();

            if (!FunctionValidation.IsSaleDocument(_properties.DocumentType.InvoiceType))
                throw new Exception(Language.Translate(20257));

            // VB and VD are refused under client country code 351 once the session date reaches
            // the cut-off in the condition.
            if ((_properties.DocumentType.InvoiceType == "VB" || _properties.DocumentType.InvoiceType == "VD") &&
                SolroMex.ClientCountryCode == 351 && 
                _xConfigBe.SessionDate >= new DateTime(2013, 1, 1))
                throw new Exception("O Decreto-Lei n.º197/2012, que altera o Código do IVA, evidencia que os sujeitos passivos não podem emitir e entregar documentos de natureza diferente de Factura para titular a transmissão de bens ou prestação de serviços aos respectivos adquirentes ou destinatários, sob pena de aplicação das penalidades legalmente previstas. Este diploma está em vigor desde 1 de Janeiro de 2013, por isso, este documento não poderá ser emitido.");

            // RE and CM are rejected in every country.
            if (_properties.DocumentType.InvoiceType == "RE" || _properties.DocumentType.InvoiceType == "CM")
                throw new Exception(Language.Translate(44493));

            // When a global document reference is set, it replaces the header's DocReference.
            if (!string.IsNullOrEmpty(GlobalVars.GlobalDocRef))
                _invoiceDetails.InvoiceHeader.DocReference = GlobalVars.GlobalDocRef;

            if (_properties.DocumentType.InvoiceType == "NC" || _properties.DocumentType.InvoiceType == "ND")
            { 
                if (SolroMex.ClientCountryCode == 351 || SolroMex.ClientCountryCode == 244) 
                {
                    // alltrue is true only when both global collections are non-empty and every
                    // detail Guid is a key in the reference dictionary; for example, 3 lines with
                    // 2 matching keys gives 3 != 2, so it is false.
                    bool alltrue = false;
                    if (GlobalVars.GlobalListDocRelations != null && GlobalVars.GlobalListDocRelations.Count > 0 && GlobalVars.GlobalDictionaryDocumentReferences != null && GlobalVars.GlobalDictionaryDocumentReferences.Count > 0)
                    {
                        alltrue = _invoiceDetails.InvoiceDetails.Count == _invoiceDetails.InvoiceDetails.Join(GlobalVars.GlobalDictionaryDocumentReferences, d => d.Guid, r => r.Key, (d, r) => d).Count();
                    }

                    // Without full line references and without a valid external key, a non-null
                    // reference dictionary means an error; otherwise local runs open the customer
                    // data screen and the run stops without error.
                    if(!alltrue && !_invoiceDetails.InvoiceHeader.ExternalDocumentPrimaryKey.IsValid)
                    {
                        if(GlobalVars.GlobalDictionaryDocumentReferences != null && !alltrue)
                            throw new DocumentDetailReferenceException(Language.Translate(44496));

                        if (!_properties.FromExternalDevice)
                            ItemsSelectionWT.GetInstance().CUSTOMERDATA();
                        return InvoicingEngineResponses.StopWithNoErrorResponse();
                    }else if (_properties.FromExternalDevice && !(_properties.ContextWindow is ExchangeTableWT))
                    {
                        // Reached when references are complete or the external key is valid, but
                        // an external device calls from outside an ExchangeTableWT window.
                        throw new Exception(Language.Translate(44494));
                    }

                    // Only a dialog result of -3 stores the reason; any other result keeps the
                    // existing EmissionReason and processing continues.
                    var reason = new ReasonUI(Language.Translate(14069), WidgetUtil.GetActiveWindow());

                    if (reason.Run() == -3)
                        _invoiceDetails.InvoiceHeader.EmissionReason = reason.ReasonText;

                    // Both observation fields get the translated text appended, after a newline
                    // only if they already hold text; for example, "A" becomes "A\n" plus the
                    // text.
                    if(_properties.DocumentType.InvoiceType == "NC" && SolroMex.ClientCountryCode == 351)
                    {
                        _invoiceDetails.InvoiceHeader.Obs = (string.IsNullOrWhiteSpace(_invoiceDetails.InvoiceHeader.Obs) ? "" : _invoiceDetails.InvoiceHeader.Obs + "\n") + Language.Translate(33883);
                        _properties.Board.InvoiceObs = (string.IsNullOrWhiteSpace(_properties.Board.InvoiceObs) ? "" : _properties.Board.InvoiceObs + "\n") + Language.Translate(33883);
                    }
                }
            }

            // These transport types under code 351 need both load and unload places; external runs
            // throw a message chosen by whether a context window exists, and local runs open
            // CustomerDataUI.
            if (_properties.DocumentType.InvoiceType == "GR" || _properties.DocumentType.InvoiceType == "GT" || _properties.DocumentType.InvoiceType == "GA" ||
                    _properties.DocumentType.InvoiceType == "GD" || _properties.DocumentType.InvoiceType == "GC")
            {
                if (SolroMex.ClientCountryCode == 351)
                {
                    if (String.IsNullOrEmpty(GlobalVars.LoadPlaceDescription) || String.IsNullOrEmpty(GlobalVars.UnloadPlaceDescription))
                    {
                        if (_properties.FromExternalDevice)
                        {
                            if (_properties.ContextWindow != null)
                                throw new Exception(Language.Translate(44498));
                            else
                                throw new Exception( Language.Translate(44497));
                        }
                        else
                            new CustomerDataUI(WidgetUtil.GetActiveWindow());
                        return InvoicingEngineResponses.StopWithNoErrorResponse();
                    }
                }
            }

            // LimitValue is converted from base currency and rounded to 2 decimals, and only a
            // strictly greater total trips it: a limit of 1000.00 accepts 1000.00 but not 1000.01.
            // FS without a usable replacement and every other type throw.
            if (Math.Round(GlobalVars.GlobalActualCurrency.FromBaseCurrencyToTarget(_properties.DocumentType.LimitValue), 2) < _invoiceDetails.InvoiceHeader.TotalNetAmount)
            {
                // FS with an existing replacement id switches DocumentType, then returns
                // unsuccessful with ShouldRetry set, skipping the later limit checks.
                if ((_properties.DocumentType.InvoiceType == "FS" && _properties.DocumentType.ReplacementDocumentTypeId > 0) && GlobalVars.GlobalListXConfigDocumentsTypes.Exists(o => o.Id == _properties.DocumentType.ReplacementDocumentTypeId))
                {
                    _properties.DocumentType = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(o => o.Id == _properties.DocumentType.ReplacementDocumentTypeId);

                    // An FR replacement is refused if the single payment type or any payment
                    // detail sends to the checking account.
                    if (_properties.DocumentType.InvoiceType == "FR")
                        if ((_properties.PaymentTypeBE != null && _properties.PaymentTypeBE.SendToCheckingAccount) || (_properties.InvoicePaymentDetailsList != null && _properties.InvoicePaymentDetailsList.Any(x => x.PaymentType().SendToCheckingAccount)))
                            throw new Exception(Language.Translate(34141) + "\nDocumento: " + _properties.DocumentType.Description);
                    ItemsSelectionWT.GetInstance().SetDisplayTypeSerie(_properties.DocumentSeries, _properties.DocumentType);
                    response.ResponseData.ShouldRetry = true;
                    response.Success = false;
                    return response;
                }
                else if (_properties.DocumentType.InvoiceType == "FS")
                    throw new Exception("O valor da Fatura Simplificada é superior ao definido no Artigo 40 do CIVA como admissível para emissão deste documento, com este conjunto de artigos e valores.\nTerá que emitir uma Fatura.");
                else throw new Exception("O valor do documento ultrapassa o limite definido nas configurações de documentos.\nNão é possível concluir a operação.");
            }

            // Unlike LimitValue, FullInfoLimit and NifLimit are not converted. NifLimit is only
            // checked when the total does not exceed FullInfoLimit.
            if (Math.Round(_properties.DocumentType.FullInfoLimit, 2) < _invoiceDetails.InvoiceHeader.TotalNetAmount)
            {
                if (!EntityValidator.CustomerMeetsFullFiscalDataRequirements(_properties.Customer))
                {
                    if (!_properties.FromExternalDevice)
                    {
                        // VAT 999999990 opens customer selection; any other customer opens a
                        // temporary editor, preceded by a warning when the VAT is non-blank.
                        if (_properties.Customer.Vat == "999999990")
                            ItemsSelectionWT.GetInstance().CLIE("", null);
                        else
                        {
                            var entity = _properties.Customer;

                            var showWarning = false;
                            if (!string.IsNullOrWhiteSpace(entity?.Vat)) 
                            { 
                                showWarning = true;
                                MessageDispatcher.Show(Language.Translate(47104));
                            }

                            var custUI = new CustomerTempUI(WidgetUtil.GetActiveWindow(), entity.KeyId == "0", entity, "", showWarning);

                            custUI.ShowAll();
                        }
                        return RestartInvoicingProcess(34165);
                    }
                    else
                        return RestartInvoicingProcess(34165);
                }
            }
            else if (Math.Round(_properties.DocumentType.NifLimit, 2) < _invoiceDetails.InvoiceHeader.TotalNetAmount)
            {
                // This tests the context customer's VAT but the global customer's empty VAT;
                // either one asks for a tax number, with a window only for local runs.
                if (_properties.Customer.Vat == "999999990" || GlobalVars.GlobalCustomer.Vat == "")
                {
                    if (!_properties.FromExternalDevice)
                        ItemsSelectionWT.GetInstance().CONTRIBUINTE();
                    return RestartInvoicingProcess(32317);
                }
            }

            return response;
        }

        /// <summary>
        /// Resets the window start request and FCONTA_FLAG. It then throws
        /// ExternalFunctionException with the translated message for pre-payment or
        /// external-function runs, and otherwise returns stop-without-error.
        /// </summary>
        private FunctionResponse<InvoiceStepSummary> RestartInvoicingProcess(int translationId)
        {
            ItemsSelectionWT.GetInstance().mainWindow.SetStartRequest(false);
            MainWindow.FCONTA_FLAG = false;
            if (_properties.PrePayment || _properties.ExternalFunction)
            {
                throw new ExternalFunctionException(Language.Translate(translationId));
            }
            return InvoicingEngineResponses.StopWithNoErrorResponse();
        }
    }
}
