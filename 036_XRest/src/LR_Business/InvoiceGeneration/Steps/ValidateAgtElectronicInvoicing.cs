/*
 * Checks an invoice before it is closed when Angolan electronic invoicing is configured, skipping
 * orders from XDOrders and documents with no cashier flow. A rectification has exactly one related
 * document and a non-empty reference dictionary; for it, the new lines must match the original
 * document's lines one for one and in the same order. The step then validates the customer's VAT
 * number behind a waiting dialog. Each failure appends a message to the response and returns at
 * once, so at most one error is reported.
 */
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class ValidateAgtElectronicInvoicing : IInvoiceStep
    {
        private XRestInvoiceProperties _properties;
        private BoardInvoiceDetails _invoiceDetails;

        public string Identifier => nameof(ValidateAgtElectronicInvoicing);

        public void Setup(IInvoicingEngine context)
        {
            //Setup
            _properties = context.GetProperties<XRestInvoiceProperties>();
            _invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var response = InvoicingEngineResponses.DefaultSuccess();

            //Se não tem a facturação eletrónica AO configurada, não valida nada
            if (!GlobalVars.IsElectronicInvoiceAOConfigured)
            {
                return response;
            }

            //Quando o documento foi criado por XDOrders
            //Quando é cash document
            if (_properties.FromXDOrders || _properties.DocumentType.CashierFlow == (int)RalnoRa.Business.DocumentTypeCashierFlow.None)
            {
                return response;
            }

            //Procurar por retificação
            if (GlobalVars.GlobalListDocRelations != null && GlobalVars.GlobalListDocRelations.Count == 1)
            {
                // Rectification checks run only when the global reference dictionary has entries;
                // a single relation without references goes straight to the VAT check.
                if (GlobalVars.GlobalDictionaryDocumentReferences != null && GlobalVars.GlobalDictionaryDocumentReferences.Count > 0)
                {
                    DocumentHeaderBE orig = GlobalVars.GlobalListDocRelations[0];
                    SalesDocumentProvider sdBo = new SalesDocumentProvider(_properties.DbContext);
                    var linhasDocOrigem = sdBo.GetAllDocumentBodyOf(orig.DocumentTypeId, orig.SerieId, orig.Number, "DocumentsBodys");
                    // A differing line count fails before any per-line check, which also keeps the
                    // index in the loop below valid for both lists.
                    if (linhasDocOrigem.Count != _invoiceDetails.InvoiceDetails.Count)
                    {
                        response.AppendError("As linhas do documento a retificar não coincidem com as linhas do documento original.");
                        return response;
                    }

                    DocumentBodyBE currentRectifiedDetailBE = null;
                    for (int i = 0; i < linhasDocOrigem.Count; i++)
                    {
                        // Line i of the new document must reference line i of the original. For
                        // original lines A and B, new lines referencing B then A fail on the first
                        // pass, as does any line with no reference entry.
                        currentRectifiedDetailBE = _invoiceDetails.InvoiceDetails[i];
                        if (GlobalVars.GlobalDictionaryDocumentReferences.TryGetValue(currentRectifiedDetailBE.Guid, out DocumentReferenceBE docRefBe))
                        {
                            if (docRefBe.OriginDocumentGuid.Equals(orig.Guid) && linhasDocOrigem[i].Guid == docRefBe.OriginBodyGuid)
                            {
                                continue;
                            }
                        }

                        response.AppendError("O documento a retificar não coincidem com documento original.");
                        return response;
                    }
                }
            }

            //Mostra o Ecra de loading e valida o NIF do cliente antes de fechar a venda.
            var ctWaitingDialog = MessageDispatcher.ShowWaitingDialog(Language.Translate(44282), true);

            try
            {
                var validate = AgtDocumentValidator.AngolaVatValidator(_properties.Customer.Vat, false);
                if (!validate.Success)
                {
                    response.AppendError(validate.GetErrorMessage());
                    return response;
                }
            }
            finally
            {
                // Cancelling in finally closes the dialog on success, on a validation error and on
                // an exception; the null check covers ShowWaitingDialog returning no handle.
                ctWaitingDialog?.Cancel();
            }

            return response;
        }
    }
}
